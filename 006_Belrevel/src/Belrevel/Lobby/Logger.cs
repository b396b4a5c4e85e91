/*
 * Lets lobby code log at six severity levels through static calls that all go to one NLog-backed
 * logger.
 */
using Daltetec.Common.Logging;

namespace Belrevel.Lobby
{
    public static class Logger
    {
        /// <summary>
        /// The logger is built once, when the class is first used, with the name taken from
        /// StaticData.
        /// </summary>
        private static NlogLogger loggerInstance = new NlogLogger(StaticData.LoggerName);
        private static ICommonLogger logger { get { return loggerInstance; } }

        public static void Error<T>(T ex) { logger.Error<T>(ex); }

        public static void Info<T>(T ex) { logger.Info<T>(ex); }

        public static void Debug<T>(T ex) { logger.Debug<T>(ex); }

        public static void Warn<T>(T ex) { logger.Warn<T>(ex); }

        public static void Fatal<T>(T ex) { logger.Fatal<T>(ex); }
        public static void Trace<T>(T ex) { logger.Trace<T>(ex); }
    }
}
