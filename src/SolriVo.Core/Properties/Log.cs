using System;
using SolriVo.Core.Services;
using SolriVo.Core.Services.LoggingService;

namespace SolriVo.Core.Properties 
{
    /// <summary>
    /// Class containing convenience methods for using the LoggingService
    /// </summary>
    public static class Log 
    {
        /// <summary>
        /// Gets the LoggingService.
        /// </summary>
        private static ILoggingService LoggingService => SolriVos.GetService<ILoggingService>();

        /// <summary>
        /// Logs a message on info level
        /// </summary>
        /// <param name="logMessage">Message to log</param>
        public static void Info(string logMessage) 
        {
            // The service is resolved anew on every call, so a container set later through
            // SolriVos.SetLocationProvider takes effect here. With no provider assigned, Logger is
            // null and the message is dropped without error.
            LoggingService.Logger?.LogInfo(logMessage);
        }

        /// <summary>
        /// Logs a message on warning level
        /// </summary>
        /// <param name="logMessage">Message to log</param>
        /// <param name="exception">Optional exception to log</param>
        public static void Warning(string logMessage, Exception exception = null) 
        {
            // A null exception is passed to the provider as is; without a provider nothing
            // happens.
            LoggingService.Logger?.LogWarning(logMessage, exception);
        }

        /// <summary>
        /// Logs a message on error level
        /// </summary>
        /// <param name="logMessage">Message to log</param>
        /// <param name="exception">Optional exception to log</param>
        public static void Error(string logMessage, Exception exception = null) 
        {
            LoggingService.Logger?.LogError(logMessage, exception);
        }
    }
}
