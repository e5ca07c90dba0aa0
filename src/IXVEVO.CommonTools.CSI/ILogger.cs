/*
 * Logging contract: info, warning and error lines, each tagged with a LogCat; errors also accept
 * an exception.
 */
using System;

namespace IXVEVO.CommonTools.CSI
{
    public interface ILogger
    {
        void LogInfo(string message, LogCat category);
        void LogWarning(string message, LogCat category);
        void LogError(string message, LogCat category);
        void LogError(Exception exception, LogCat category);
    }
}
