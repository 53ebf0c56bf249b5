/*
 * Runs the console host, serves one client session through it, then presses Enter and checks the
 * start and stop log lines and that no new session can be opened.
 */
using System;
using System.ServiceModel;
using Xunit;

namespace SolriVo.Tests
{
    public class HostTests
    {
        [Fact]
        public void HostServesClientsUntilEnterIsPressed()
        {
            string output;
            // The factory is made before the using block so that it outlives the host and can show
            // that the port is closed.
            var host = new RunningHost();
            var factory = host.CreateClientFactory();
            using (host)
            {
                var client = factory.CreateChannel();
                client.OpenClient("", "user", "", false, false);
                client.GetSpectrometerParam(1, "MaxEnergy", out var maxEnergy);
                client.CloseClient();
                ((ICommunicationObject)client).Close();

                Assert.Equal(20.0, maxEnergy);
                // Output is captured inside the block, before disposal stops the host.
                output = host.Output;
            }

            Assert.Contains($"WcfHostService started on net.tcp://localhost:{host.Port}/SolriVo", output);
            Assert.Contains("WcfHostService stopped", host.Output);
            Assert.ThrowsAny<Exception>(() => factory.CreateChannel().OpenClient("", "user", "", false, false));
        }
    }
}
