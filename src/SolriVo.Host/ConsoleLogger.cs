/*
 * Implements ILogger by sending info, warning and error messages through one static writer that
 * prints a local timestamp, level and message, plus any exception, to the console.
 */
using System;
using SolriVo.Core.Services.LoggingService;

namespace SolriVo.Host
{
    /// <summary>
    /// Writes the log to the console.
    /// </summary>
    public class ConsoleLogger : ILogger
    {
        public string GetLoggerLocation() => "Console";

        public void LogInfo(string message) => Write("INFO", message, null);

        public void LogWarning(string message, Exception exception = null) => Write("WARNING", message, exception);

        public void LogError(string message, Exception exception = null) => Write("ERROR", message, exception);

        public void Dispose() => Console.Out.Flush();

        private static void Write(string level, string message, Exception exception)
        {
            Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {message}");
            // A null exception, which info messages always pass, adds no second line.
            if (exception != null)
                Console.WriteLine(exception);
        }
    }
}
