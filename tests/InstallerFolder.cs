using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.InstallManager.Tests
{
    /// <summary>
    /// A fresh copy of the installer folder (the build output) in a temporary directory, made the
    /// current directory as the program expects, with the files of a Data subfolder laid over it.
    /// </summary>
    public sealed class InstallerFolder : IDisposable
    {
        /// <summary>
        /// The build folder sits four levels above the test output directory.
        /// </summary>
        private static readonly string BuildFolder = System.IO.Path.GetFullPath(System.IO.Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "build"));

        /// <summary>
        /// The field initializer runs before the constructor changes the current directory, so this
        /// is the directory Dispose restores.
        /// </summary>
        private readonly string m_previousDirectory = Environment.CurrentDirectory;

        public InstallerFolder(string dataFolder = null)
        {
            // Each instance gets its own folder, so files written by one test never reach another.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "imtest-" + Guid.NewGuid().ToString("N"));
            Copy(BuildFolder, Path);
            if (dataFolder != null)
            {
                // Copied after the build output with overwrite on, so Data files replace build
                // files of the same name.
                Copy(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", dataFolder), Path);
            }
            // The current directory belongs to the whole process, which is why the assembly turns
            // off parallel tests.
            Environment.CurrentDirectory = Path;
        }

        public string Path { get; private set; }

        public string Read(string relativePath)
        {
            string file = System.IO.Path.Combine(Path, relativePath);
            // A file that was never written reads as empty rather than throwing.
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }

        /// <summary>
        /// Replace text in a file of the folder, e.g. to change the config for one test.
        /// </summary>
        public void Edit(string relativePath, string from, string to)
        {
            string file = System.IO.Path.Combine(Path, relativePath);
            string text = File.ReadAllText(file);
            // Fails the test if the text is absent, so an edit that matches nothing cannot pass
            // silently.
            Assert.Contains(from, text);
            File.WriteAllText(file, text.Replace(from, to));
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = m_previousDirectory;
            // A driver-staging helper still running would answer the next test's pipe.
            foreach (int pid in HelperProcesses())
            {
                try
                {
                    Process.GetProcessById(pid).Kill();
                }
                catch (Exception)
                {
                }
            }
            // Polls at most 60 times 500 ms, about 30 seconds.
            WaitForHelperToEnd();
            try
            {
                // An IOException here leaves the folder behind instead of failing the test.
                Directory.Delete(Path, true);
            }
            catch (IOException)
            {
            }
        }

        public static bool WaitForHelperToEnd()
        {
            for (int i = 0; i < 60 && HelperProcesses().Length > 0; i++)
            {
                Thread.Sleep(500);
            }
            return HelperProcesses().Length == 0;
        }

        /// <summary>
        /// Mono runs the helper as "mono-sgen jalrevioServiceMarshaller.exe ...", so it has no process of
        /// that name: look for it in the command lines.
        /// </summary>
        public static int[] HelperProcesses()
        {
            var pids = new System.Collections.Generic.List<int>();
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                try
                {
                    // Entries that vanish or cannot be read between listing and reading are
                    // skipped by the catch.
                    if (File.ReadAllText(System.IO.Path.Combine(dir, "cmdline")).Contains("jalrevioServiceMarshaller.exe"))
                    {
                        pids.Add(int.Parse(System.IO.Path.GetFileName(dir)));
                    }
                }
                catch (Exception)
                {
                }
            }
            return pids.ToArray();
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            {
                // Replace swaps the source prefix for the target; this assumes that prefix does
                // not occur again later in the path.
                Directory.CreateDirectory(dir.Replace(from, to));
            }
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                File.Copy(file, file.Replace(from, to), true);
            }
        }
    }
}
