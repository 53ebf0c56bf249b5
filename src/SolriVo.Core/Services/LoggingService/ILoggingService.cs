namespace SolriVo.Core.Services.LoggingService 
{
    /// <summary>
    /// Service providing access to the logging provider
    /// </summary>
    public interface ILoggingService 
    {
        /// <summary>Sets the Logger property to provided value</summary>
        /// <param name="logger">The logger to use</param>
        void SetLoggingProvider(ILogger logger);

        /// <summary>The logging provider. Null if no provider is assigned</summary>
        ILogger Logger { get; set; }
    }
}
