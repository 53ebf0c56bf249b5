namespace SolriVo.Core.Services.LoggingService {
    /// <summary>
    /// Class containing methods for general logging of events
    /// You can implement a delegate to your own logging facilities
    /// if you don't set it, nothing will be done with log messages
    /// </summary>
    public class LoggingService : ILoggingService 
    {
        /// <summary>Sets the Logger property to provided value</summary>
        /// <param name="logger">The logger to use</param>
        public void SetLoggingProvider(ILogger logger) {
            // Same effect as assigning Logger directly. Passing null removes the provider, after
            // which Log's methods drop every message.
            Logger = logger;
        }

        /// <summary>The logging provider. Null if no provider is assigned</summary>
        public ILogger Logger { get; set; }
    }
}
