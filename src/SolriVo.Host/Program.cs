using System;
using SolriVo.Core.Services;
using SolriVo.Core.Services.EspritApiFactory;
using SolriVo.Core.Services.LoggingService;
using SolriVo.Core.Services.WcfHostService;

namespace SolriVo.Host
{
    /// <summary>
    /// Starts the services of SolriVo and serves ISolriVo on the port given as the first argument until Enter is pressed.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var logger = new ConsoleLogger())
            {
                SolriVos.GetService<ILoggingService>().SetLoggingProvider(logger);
                SolriVos.InitializeServices();
                SolriVos.GetService<IEspritApiFactory>().SetApiVersion(Environment.Is64BitProcess ? EspritApiVersion.x64 : EspritApiVersion.x86);

                var wcfHostService = SolriVos.GetService<IWcfHostService>();
                wcfHostService.Port = int.Parse(args[0]);
                wcfHostService.Start();

                Console.ReadLine();
                wcfHostService.Stop();
            }
        }
    }
}
