using System;
using System.IO;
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
        private static readonly string BuildFolder = System.IO.Path.GetFullPath(System.IO.Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "build"));

        private readonly string m_previousDirectory = Environment.CurrentDirectory;

        public InstallerFolder(string dataFolder = null)
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "imtest-" + Guid.NewGuid().ToString("N"));
            Copy(BuildFolder, Path);
            if (dataFolder != null)
            {
                Copy(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", dataFolder), Path);
            }
            Environment.CurrentDirectory = Path;
        }

        public string Path { get; private set; }

        public string Read(string relativePath)
        {
            string file = System.IO.Path.Combine(Path, relativePath);
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = m_previousDirectory;
            try
            {
                Directory.Delete(Path, true);
            }
            catch (IOException)
            {
            }
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dir.Replace(from, to));
            }
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                File.Copy(file, file.Replace(from, to), true);
            }
        }
    }
}
