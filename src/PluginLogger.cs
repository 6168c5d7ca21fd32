/*
 * Routes all of the plugin's static log calls through one shared instance, so every Log call
 * reaches the same Logger.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.SytaRen.PAX.Droid
{
    class PluginLogger
    {
        private Logger logger;
        static PluginLogger pluginLogger = new PluginLogger();

        public PluginLogger()
        {
            logger = new Logger();
        }

        /// <summary>
        /// Forwards the service to that shared Logger, so it applies to every later Log call.
        /// </summary>
        public static void SetLogService(ILogService logService)
        {
            pluginLogger.logger.SetLogService(logService);
        }

        public static void Log(LoggingLevel loggingLevel, string message)
        {
            pluginLogger.logger.Log(loggingLevel, message);
        }
    }
}
