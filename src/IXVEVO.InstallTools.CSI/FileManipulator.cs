/*
 * Schedules removal of a directory at the next Windows start by writing a RunOnceEx command under
 * HKEY_LOCAL_MACHINE, then logs either the success or the exception.
 */
using System;
using Microsoft.Win32;
using IXVEVO.CommonTools.CSI;

namespace IXVEVO.InstallTools.CSI
{
    public class FileManipulator : IFileManipulator
    {
        private const string RunOnceExKey = @"Software\Microsoft\Windows\CurrentVersion\RunOnceEx\0001";

        private readonly ILogger m_logger;

        public FileManipulator(ILogger logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// Write a RunOnceEx entry that removes the directory at the next start; false when the registry refuses.
        /// </summary>
        public bool RunOnceExRmDirOnReboot(string directory)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RunOnceExKey))
                {
                    // The value name carries the directory, so each directory gets its own entry
                    // and repeating one overwrites it; the quotes keep paths with spaces whole,
                    // and /s /q removes the whole tree without asking.
                    key.SetValue("RmDir " + directory, "cmd.exe /c rmdir /s /q \"" + directory + "\"");
                }
                m_logger.LogInfo("Directory " + directory + " will be removed on reboot.", LogCat.InstallManager);
                return true;
            }
            catch (Exception ex)
            {
                m_logger.LogError(ex, LogCat.InstallManager);
                return false;
            }
        }
    }
}
