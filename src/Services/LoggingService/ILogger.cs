using System;

namespace SolriVo.Core.Services.LoggingService
{
    public interface ILoggingService
    {
        ILogger Logger { get; }
        void SetLoggingProvider(ILogger logger);
    }

    public interface ILogger : IDisposable
    {
        string GetLoggerLocation();
        void LogInfo(string message);
        void LogError(string message, Exception exception = null);
        void LogWarning(string message, Exception exception = null);
    }
}
