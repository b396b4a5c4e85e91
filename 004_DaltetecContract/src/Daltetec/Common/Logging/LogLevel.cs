/*
 * Provides ordered logging severities and a check that decides whether a message at a given level
 * passes the current threshold.
 */
namespace Daltetec.Common.Logging
{
    public static class LogLevelExtensions
    {
        public static bool CanLog(this LogLevel currentLevel, LogLevel logLevel)
        {
            // Off as the threshold blocks everything; otherwise Warn (4) passes an Info (3)
            // threshold but Debug (2) does not.
            if (currentLevel == LogLevel.Off)
            {
                return false;
            }
            if (logLevel >= currentLevel)
            {
                return true;
            }
            return false;
        }
    }

    public enum LogLevel
    {
        Off = 0,
        Trace = 1,
        Debug = 2,
        Info = 3,
        Warn = 4,
        Error = 5,
        Fatal = 6
    }
}
