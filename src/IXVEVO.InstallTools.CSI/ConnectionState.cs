/*
 * Records the latest connection state by overwriting a file with the enum member's name, then logs
 * it.
 */
using System.IO;
using IXVEVO.CommonTools.CSI;
using IXVEVO.CommonTypes.CSI;

namespace IXVEVO.InstallTools.CSI
{
    /// <summary>
    /// Publishes the connection state by writing its name to a file.
    /// </summary>
    public class ConnectionState : IConnectionState
    {
        private readonly ILogger m_logger;
        private readonly string m_file;

        public ConnectionState(ILogger logger, string file)
        {
            m_logger = logger;
            m_file = file;
        }

        public void SetState(ConnectionStatusType state)
        {
            // WriteAllText replaces the whole file, so it holds only the newest state, such as
            // "ConnectionStatusIniting"; if the write throws, no log line follows.
            File.WriteAllText(m_file, state.ToString());
            m_logger.LogInfo("Connection state: " + state, LogCat.InstallManager);
        }
    }
}
