/*
 * Defines a disposable logging contract with info, warning and error levels and a location query.
 */
using System;

namespace SolriVo.Core.Services.LoggingService
{
    public interface ILogger : IDisposable
    {
        string GetLoggerLocation();
        void LogInfo(string message);
        /// <summary>
        /// The exception parameter defaults to null, so callers may pass only a message.
        /// </summary>
        void LogError(string message, Exception exception = null);
        void LogWarning(string message, Exception exception = null);
    }
}
