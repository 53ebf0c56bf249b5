/*
 * Runs the host's Main on its own thread with Console input and output replaced, so tests can read
 * its log and stop it. The constructor picks a free port, starts Main and waits for the start
 * message. Dispose releases the fake Enter key, joins the thread and restores the console.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using SolriVo.Core.Services;
using SolriVo.Core.Services.LoggingService;
using SolriVo.Host;
using SolriVo.Interface;

namespace SolriVo.Tests
{
    /// <summary>
    /// Runs SolriVo.Host's Program on a free port, its console redirected, until disposed (Enter is pressed).
    /// </summary>
    public sealed class RunningHost : IDisposable
    {
        private readonly TextReader consoleIn = Console.In;
        private readonly TextWriter consoleOut = Console.Out;
        private readonly EnterKey enterKey = new EnterKey();
        private readonly StringWriter output = new StringWriter();
        private readonly Thread thread;

        public int Port { get; }
        public string Output { get { lock (output) return output.ToString(); } }

        public RunningHost()
        {
            // Port 0 lets the OS choose a free loopback port; the listener is stopped so the host
            // can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Console.SetIn(enterKey);
            // Synchronized because the host thread writes while tests read Output.
            Console.SetOut(TextWriter.Synchronized(output));
            thread = new Thread(() => Program.Main(new[] { Port.ToString() }));
            thread.Start();
            // Also stops waiting if Main ends early, for example by throwing, so the constructor
            // cannot hang.
            while (!Output.Contains("WcfHostService started") && thread.IsAlive)
                Thread.Sleep(10);
        }

        public ChannelFactory<ISolriVo> CreateClientFactory()
        {
            var binding = new NetTcpBinding { MaxReceivedMessageSize = int.MaxValue, ReaderQuotas = XmlDictionaryReaderQuotas.Max };
            return new ChannelFactory<ISolriVo>(binding, new EndpointAddress($"net.tcp://localhost:{Port}/SolriVo"));
        }

        public void Dispose()
        {
            // Lets EnterKey.ReadLine return, so Main stops the service and returns.
            enterKey.Pressed.Set();
            thread.Join();
            // Main has already disposed its ConsoleLogger, so the service must stop pointing at
            // it.
            SolriVos.GetService<ILoggingService>().SetLoggingProvider(null);
            Console.SetIn(consoleIn);
            Console.SetOut(consoleOut);
        }

        private class EnterKey : TextReader
        {
            public readonly ManualResetEventSlim Pressed = new ManualResetEventSlim();

            /// <summary>
            /// Blocks until Pressed is set, then returns an empty line as if Enter had been
            /// pressed.
            /// </summary>
            public override string ReadLine()
            {
                Pressed.Wait();
                return "";
            }
        }
    }
}
