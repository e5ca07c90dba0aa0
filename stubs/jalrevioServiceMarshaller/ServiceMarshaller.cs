// Stand-in for the product's driver-staging helper, jalrevioServiceMarshaller.exe: instead of Windows'
// driver store (DIFx) it copies INF files into a DriverStore folder under the current directory.
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;

namespace IXVEVO.InstallManager.CSI
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ServiceMarshaller : IDIFxServiceMarshaller
    {
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_FILE_NOT_FOUND = 2;

        private static readonly ManualResetEvent m_shutdownRequested = new ManualResetEvent(false);
        private readonly string m_driverStore = Path.Combine(Environment.CurrentDirectory, "DriverStore");
        // Mono's net.pipe listener serves one connection per pipe instance and closes its Unix socket after
        // each reply; a client connecting before the next instance listens is reset. Unlinking the socket
        // before replying makes the client's Connect wait for the next instance instead.
        private static readonly string m_pipeSocket = Path.Combine(Path.GetTempPath(), "CoreFxPipe_DIFxService");

        public static int Main(string[] args)
        {
            Console.WriteLine("jalrevioServiceMarshaller started, event name: " + (args.Length > 0 ? args[0] : ""));
            var host = new ServiceHost(new ServiceMarshaller(), new Uri("net.pipe://localhost"));
            host.AddServiceEndpoint(typeof(IDIFxServiceMarshaller),
                                    new NetNamedPipeBinding { TransferMode = TransferMode.Streamed }, "DIFxService");
            host.Open();
            Console.WriteLine("Listening at net.pipe://localhost/DIFxService");

            // The helper lives as long as the installer that started it: it ends when asked or when that
            // process is gone (its parent, read from /proc on this machine).
            string parentProcess = "/proc/" + File.ReadAllText("/proc/self/stat").Split(')')[1].Split(' ')[2];
            while (!m_shutdownRequested.WaitOne(1000) && Directory.Exists(parentProcess))
            {
            }
            // Let the reply to ShutdownService go out before closing.
            Thread.Sleep(500);
            try
            {
                host.Close(TimeSpan.FromSeconds(5));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Close failed, aborting: " + ex.Message);
                host.Abort();
            }
            Console.WriteLine("jalrevioServiceMarshaller stopped");
            return 0;
        }

        public string DIFxServiceDriverPackageGetPath(string infName)
        {
            File.Delete(m_pipeSocket);
            string stored = StoredPath(infName);
            string result = File.Exists(stored) ? stored : "";
            Console.WriteLine("GetPath " + infName + ": " + result);
            return result;
        }

        public int DIFxServiceDriverPackagePreInstall(string infName)
        {
            File.Delete(m_pipeSocket);
            if (!File.Exists(infName))
            {
                Console.WriteLine("PreInstall " + infName + ": not found");
                return ERROR_FILE_NOT_FOUND;
            }
            Directory.CreateDirectory(m_driverStore);
            File.Copy(infName, StoredPath(infName), true);
            Console.WriteLine("PreInstall " + infName + ": stored as " + StoredPath(infName));
            return ERROR_SUCCESS;
        }

        public int DIFxServiceDriverPackageUninstall(string infName)
        {
            File.Delete(m_pipeSocket);
            string stored = StoredPath(infName);
            if (!File.Exists(stored))
            {
                Console.WriteLine("Uninstall " + infName + ": not in the store");
                return ERROR_FILE_NOT_FOUND;
            }
            File.Delete(stored);
            Console.WriteLine("Uninstall " + infName + ": removed " + stored);
            return ERROR_SUCCESS;
        }

        public void ShutdownService()
        {
            File.Delete(m_pipeSocket);
            Console.WriteLine("ShutdownService requested");
            m_shutdownRequested.Set();
        }

        public bool CheckStatus()
        {
            File.Delete(m_pipeSocket);
            Console.WriteLine("CheckStatus");
            return true;
        }

        private string StoredPath(string infName)
        {
            return Path.Combine(m_driverStore, Path.GetFileName(infName));
        }
    }
}
