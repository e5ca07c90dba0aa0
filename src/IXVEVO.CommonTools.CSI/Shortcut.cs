/*
 * Deletes one file from a folder, retrying on IOException with half-second pauses and logging each
 * result through the injected ILogger.
 */
using System.IO;
using System.Threading;

namespace IXVEVO.CommonTools.CSI
{
    public class Shortcut
    {
        private readonly ILogger m_logger;

        public Shortcut(ILogger logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// Delete a shortcut from a folder, trying again up to retries more times while it is held.
        /// </summary>
        public void DeleteShortcut(string folderPath, string shortcutName, int retries)
        {
            string path = Path.Combine(folderPath, shortcutName);
            // With retries 2 there are at most three attempts and two 500 ms pauses; retries of 0
            // or below mean a single attempt.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    // A file that does not exist counts as done and logs nothing.
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                        m_logger.LogInfo("Deleted shortcut " + path, LogCat.InstallManager);
                    }
                    return;
                }
                catch (IOException ex)
                {
                    // Only IOException is retried; other exceptions leave the method. Each failed
                    // attempt logs a warning, and after the last one the method returns without
                    // throwing.
                    m_logger.LogWarning("Could not delete shortcut " + path + ": " + ex.Message, LogCat.InstallManager);
                    if (attempt >= retries)
                    {
                        return;
                    }
                    Thread.Sleep(500);
                }
            }
        }
    }
}
