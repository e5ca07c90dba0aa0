using System.IO;
using Xunit;

namespace IXVEVO.InstallManager.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void InstallerFolderHoldsTheProgram()
        {
            using (var folder = new InstallerFolder())
            {
                Assert.True(File.Exists(Path.Combine(folder.Path, "InstallManager.exe")));
            }
        }
    }
}
