/*
 * Starts the driver-staging helper through DIFxServiceClient inside a temporary installer folder,
 * then drives it through the client's calls. One test stages an INF into the folder's DriverStore,
 * looks up its path, removes it, and tries a missing INF. The other checks that shutting down ends
 * the helper process on its own.
 */
using System.IO;
using System.Threading;
using IXVEVO.CommonTools.CSI;
using IXVEVO.InstallManager.CSI;
using Xunit;

namespace IXVEVO.InstallManager.Tests
{
    /// <summary>
    /// The driver-staging helper, started and reached the way the program does it.
    /// </summary>
    public class ServiceMarshallerTests
    {
        /// <summary>
        /// Relative to the current directory, which InstallerFolder sets to the temporary copy.
        /// </summary>
        private const string Inf = "Drivers/ixvevo1000.inf";

        [Fact]
        public void DriverPackagesAreStagedFoundAndRemoved()
        {
            using (var folder = new InstallerFolder())
            {
                DIFxServiceClient client = StartHelper(folder);
                try
                {
                    string stored = Path.Combine(folder.Path, "DriverStore", "ixvevo1000.inf");
                    // Zero is the result expected for success; the staged copy is expected under
                    // DriverStore.
                    Assert.Equal(0, client.DIFxDriverPackagePreInstall(Inf));
                    Assert.Equal(stored, client.DIFxDriverPackageGetPath(Inf));
                    Assert.True(File.Exists(stored));

                    Assert.Equal(0, client.DIFxDriverPackageUninstall(Inf));
                    // Once the package is removed, the path lookup is expected to return an empty
                    // string.
                    Assert.Equal("", client.DIFxDriverPackageGetPath(Inf));
                    Assert.False(File.Exists(stored));

                    Assert.Equal(2, client.DIFxDriverPackagePreInstall("Drivers/missing.inf"));
                }
                finally
                {
                    // Runs even when an assert fails, so that no helper stays alive to answer the
                    // next test.
                    client.ShutDownServiceMarshaller();
                    InstallerFolder.WaitForHelperToEnd();
                }
            }
        }

        [Fact]
        public void ShutdownEndsTheHelperProcess()
        {
            using (var folder = new InstallerFolder())
            {
                DIFxServiceClient client = StartHelper(folder);
                // A first call shows that the helper answers before it is shut down.
                Assert.Equal("", client.DIFxDriverPackageGetPath(Inf));
                Assert.NotEmpty(InstallerFolder.HelperProcesses());

                client.ShutDownServiceMarshaller();

                Assert.True(InstallerFolder.WaitForHelperToEnd(), "jalrevioServiceMarshaller is still running");
                // The log must not contain that text, so the helper has to end after shutdown
                // without being forced.
                Assert.DoesNotContain("Attempting to Kill", folder.Read("test.log"));
            }
        }

        private static DIFxServiceClient StartHelper(InstallerFolder folder)
        {
            // Uses a full path so that folder.Read finds this log.
            var logger = new Logger(Path.Combine(folder.Path, "test.log"));
            var client = new DIFxServiceClient(logger, new ServiceMarshallerProcessManager(logger));
            Assert.True(client.StartServiceMarshaller("IXVEVOInstallerEvent"));
            return client;
        }
    }
}
