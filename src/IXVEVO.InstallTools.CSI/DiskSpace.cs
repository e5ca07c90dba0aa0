using System.IO;
using IXVEVO.CommonTools.CSI;

namespace IXVEVO.InstallTools.CSI
{
    /// <summary>
    /// Free space of a drive; a null or empty drive means the current directory's.
    /// </summary>
    public class DiskSpace : IDiskSpace
    {
        private readonly ILogger m_logger;

        public DiskSpace(ILogger logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// Log the free space of the drive the install goes to.
        /// </summary>
        public void SetFreeSpaceReference(string drive)
        {
            m_logger.LogInfo("Free space on " + Root(drive) + " (MB): " + GetFreeSpaceMB(drive), LogCat.InstallManager);
        }

        public double GetFreeSpaceMB(string drive)
        {
            return new DriveInfo(Root(drive)).AvailableFreeSpace / (1024.0 * 1024.0);
        }

        private static string Root(string drive)
        {
            return string.IsNullOrEmpty(drive) ? Path.GetPathRoot(Directory.GetCurrentDirectory()) : drive;
        }
    }
}
