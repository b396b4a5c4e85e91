/*
 * Gives the Lightstreamer client one logger per category, each a thin wrapper over the log4net
 * logger of that name.
 */
using Lightstreamer.DotNet.Logging.Log;

namespace Client.Lightstreamer
{
    /// <summary>The Lightstreamer client's log, through log4net.</summary>
    public class Log4NetLoggerProviderWrapper : ILoggerProvider
    {
        public ILogger GetLogger(string category)
        {
            return new Logger(log4net.LogManager.GetLogger(category));
        }

        class Logger : ILogger
        {
            readonly log4net.ILog log;

            public Logger(log4net.ILog log)
            {
                this.log = log;
            }

            /// <summary>
            /// Only the Info level is forwarded.
            /// </summary>
            public void Info(string message)
            {
                log.Info(message);
            }
        }
    }
}
