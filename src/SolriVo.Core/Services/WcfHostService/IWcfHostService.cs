namespace SolriVo.Core.Services.WcfHostService
{
    /// <summary>
    /// Hosts the WCF services.
    /// </summary>
    public interface IWcfHostService
    {
        void Start();
        void Stop();
        int Port { get; set; }
        bool IsRunning { get; }
    }
}
