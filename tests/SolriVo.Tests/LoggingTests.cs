/*
 * Checks that Log forwards info, warning and error messages to the provider set on the logging
 * service, and drops them once the provider is null.
 */
using System;
using System.Collections.Generic;
using SolriVo.Core.Properties;
using SolriVo.Core.Services;
using SolriVo.Core.Services.LoggingService;
using Xunit;

namespace SolriVo.Tests
{
    /// <summary>
    /// A logger that keeps what it is given.
    /// </summary>
    public class RecordingLogger : ILogger
    {
        public List<string> Lines { get; } = new List<string>();
        public string GetLoggerLocation() => "memory";
        public void LogInfo(string message) => Lines.Add("info " + message);
        /// <summary>
        /// With a null exception the line ends in a space, as in "error msg "; the test always
        /// passes an exception.
        /// </summary>
        public void LogError(string message, Exception exception = null) => Lines.Add($"error {message} {exception?.Message}");
        public void LogWarning(string message, Exception exception = null) => Lines.Add($"warning {message} {exception?.Message}");
        public void Dispose() { }
    }

    public class LoggingTests
    {
        [Fact]
        public void LogReachesTheProviderAndIsDroppedWithoutOne()
        {
            var loggingService = SolriVos.GetService<ILoggingService>();
            var logger = new RecordingLogger();
            try
            {
                loggingService.SetLoggingProvider(logger);
                Log.Info("one");
                Log.Warning("two", new InvalidOperationException("w"));
                Log.Error("three", new InvalidOperationException("e"));

                // From here Log has no provider, so the next message must not reach the recorder.
                loggingService.SetLoggingProvider(null);
                Log.Info("dropped");
            }
            finally
            {
                // Clears the provider even when a call or assertion fails, so later tests do not
                // log into this recorder.
                loggingService.SetLoggingProvider(null);
            }

            // Exactly three lines are expected, so "dropped" must be absent.
            Assert.Equal(new[] { "info one", "warning two w", "error three e" }, logger.Lines);
        }
    }
}
