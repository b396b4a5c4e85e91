/*
 * Defines a leveled logging interface and an NLog implementation. Its six level methods all call
 * one Write, which decides how the value is passed on.
 */
using NLog;

namespace Daltetec.Common.Logging
{
    public interface ICommonLogger
    {
        void Error<T>(T value);
        void Info<T>(T value);
        void Debug<T>(T value);
        void Warn<T>(T value);
        void Fatal<T>(T value);
        void Trace<T>(T value);
    }

    /// <summary>
    /// Writes through the NLog logger of the given name (targets in NLog.config).
    /// </summary>
    public class NlogLogger : ICommonLogger
    {
        private readonly NLog.Logger logger;

        public NlogLogger(string name)
        {
            logger = LogManager.GetLogger(name);
        }

        public void Error<T>(T value) { Write(NLog.LogLevel.Error, value); }
        public void Info<T>(T value) { Write(NLog.LogLevel.Info, value); }
        public void Debug<T>(T value) { Write(NLog.LogLevel.Debug, value); }
        public void Warn<T>(T value) { Write(NLog.LogLevel.Warn, value); }
        public void Fatal<T>(T value) { Write(NLog.LogLevel.Fatal, value); }
        public void Trace<T>(T value) { Write(NLog.LogLevel.Trace, value); }

        private void Write<T>(NLog.LogLevel level, T value)
        {
            // An exception goes to NLog as the exception object with its Message as text, so
            // layouts can render it. Any other value is logged by its ToString, and null as a null
            // message.
            if (value is System.Exception exception)
            {
                logger.Log(level, exception, exception.Message);
            }
            else
            {
                logger.Log(level, value?.ToString());
            }
        }
    }
}
