/*
 * All four ILogger methods go through Write, which builds one line and appends it under a lock.
 * AppendAllText opens, creates if needed and closes the file on each call, so no handle stays open
 * between lines.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace IXVEVO.CommonTools.CSI
{
    /// <summary>
    /// Appends one timestamped line per call to the log file: level, category and the calling Type.Method.
    /// </summary>
    public class Logger : ILogger
    {
        private readonly string m_logFilePath;
        private readonly object m_lock = new object();

        public Logger(string logFilePath)
        {
            m_logFilePath = logFilePath;
        }

        public void LogInfo(string message, LogCat category)
        {
            Write("INFO", message, category);
        }

        public void LogWarning(string message, LogCat category)
        {
            Write("WARNING", message, category);
        }

        public void LogError(string message, LogCat category)
        {
            Write("ERROR", message, category);
        }

        public void LogError(Exception exception, LogCat category)
        {
            // The exception is logged through ToString, so its type, message and stack trace all
            // go into the entry, which can then span several lines.
            Write("ERROR", exception.ToString(), category);
        }

        private void Write(string level, string message, LogCat category)
        {
            // Frame 0 is Write, frame 1 the Log method, frame 2 its caller.
            var caller = new StackFrame(2).GetMethod();
            string where = caller == null ? "?" : caller.DeclaringType.Name + "." + caller.Name;
            // After the timestamp a line reads like "ERROR [Install] Setup.Run: text", where the
            // category is printed as the enum member's name.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}: {4}",
                                        DateTime.Now, level, category, where, message);
            // The lock belongs to this instance, so it orders appends from this Logger's threads
            // only; another Logger on the same path has its own lock.
            lock (m_lock)
            {
                File.AppendAllText(m_logFilePath, line + Environment.NewLine);
            }
        }
    }
}
