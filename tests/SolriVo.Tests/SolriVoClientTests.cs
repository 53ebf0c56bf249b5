/*
 * Drives every ISolriVo operation through net.tcp clients of a host that the whole class shares.
 * It checks session rules, image configuration and acquisition, spectrum, point list and hypermap
 * measurements, spectrometer commands, and the ReturnCodes of failures. Open and Close wrap a
 * session in a WCF channel, MeasureAt runs one spectrum at a beam point, and FaultCode unwraps the
 * code of a fault. Because the host is shared, each test closes its client, so that a connection
 * left open does not turn later sessions into guests.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using SolriVo.Interface;
using SolriVo.Interface.Types;
using Xunit;

namespace SolriVo.Tests
{
    /// <summary>
    /// Each job of ISolriVo, called by a net.tcp client of the service that SolriVo.Host serves.
    /// </summary>
    public class SolriVoClientTests : IClassFixture<RunningHost>
    {
        /// <summary>
        /// The channel index is the energy divided by 5 eV: 1740 / 5 = 348, and 6404 / 5 = 1280.8,
        /// taken as 1281.
        /// </summary>
        private const int SiKaChannel = 348, FeKaChannel = 1281; // 1.740 keV and 6.404 keV at 5 eV per channel
        /// <summary>
        /// One RunningHost, provided through the class fixture, serves every test of this class.
        /// </summary>
        private readonly RunningHost host;
        private readonly ChannelFactory<ISolriVo> factory;

        public SolriVoClientTests(RunningHost host)
        {
            this.host = host;
            factory = host.CreateClientFactory();
        }

        /// <summary>
        /// Each new channel is its own WCF session, which OpenClient then logs in.
        /// </summary>
        private ISolriVo Open()
        {
            var client = factory.CreateChannel();
            client.OpenClient("", "user", "", false, false);
            return client;
        }

        /// <summary>
        /// CloseClient ends the session first; closing the channel then ends the WCF session
        /// itself.
        /// </summary>
        private static void Close(ISolriVo client)
        {
            client.CloseClient();
            ((ICommunicationObject)client).Close();
        }

        /// <summary>
        /// Fails the test unless the call throws a fault carrying ReturnCodes, and returns that
        /// code.
        /// </summary>
        private static ReturnCodes FaultCode(Action call) => Assert.Throws<FaultException<ReturnCodes>>(call).Detail;

        /// <summary>
        /// The steps run in order (set the point, start, poll, read, get), because GetSpectrum only
        /// sees what ReadSpectrum moved into buffer 1.
        /// </summary>
        private static XRaySpectrum MeasureAt(ISolriVo client, int x, int y, int realTime)
        {
            client.ImageSetPoint(x, y);
            client.StartSpectrumMeasurement(1, realTime);
            bool running;
            // Polls without a pause until the measurement ends.
            do client.GetSpectrumMeasureState(1, out running, out _, out _); while (running);
            client.ReadSpectrum(1);
            client.GetSpectrum(1, out var spectrum);
            return spectrum;
        }

        [Fact]
        public void SessionOpensAndCloses()
        {
            var client = Open();
            client.ImageGetConfiguration(out _, out _, out _, out _, out _);
            client.CloseClient();

            // After CloseClient the channel can still be used, but the server answers with
            // InvalidConnection.
            Assert.Equal(ReturnCodes.InvalidConnection, FaultCode(() => client.ImageGetConfiguration(out _, out _, out _, out _, out _)));
            ((ICommunicationObject)client).Close();
        }

        [Fact]
        public void SessionOnAnOpenConnectionDoesNotCloseIt()
        {
            // Both sessions open a connection; the second joins as a guest.
            var owner = Open();
            var guest = Open();

            guest.CloseClient();
            // The guest's CloseClient did not end the connection, so this call still works.
            guest.ImageGetConfiguration(out _, out _, out _, out _, out _);
            Close(owner);

            // Only the owner's close ends the connection, for the guest as well.
            Assert.Equal(ReturnCodes.InvalidConnection, FaultCode(() => guest.ImageGetConfiguration(out _, out _, out _, out _, out _)));
            ((ICommunicationObject)guest).Close();
        }

        [Fact]
        public void ClosingTheChannelClosesTheConnection()
        {
            ((ICommunicationObject)Open()).Close();
            // Gives the server time to handle the end of the dropped channel's session.
            Thread.Sleep(200);

            var next = Open();
            // Had the dropped channel left its connection open, next would be a guest and stay
            // usable after CloseClient; the fault shows the connection was closed.
            next.CloseClient();

            Assert.Equal(ReturnCodes.InvalidConnection, FaultCode(() => next.ImageGetConfiguration(out _, out _, out _, out _, out _)));
            ((ICommunicationObject)next).Close();
            // The server logs that it closed the connection when the WCF session ended without
            // CloseClient.
            Assert.Contains("WCF session closing, calling Garvodor CloseClient", host.Output);
        }

        [Fact]
        public void ImageConfigurationIsKept()
        {
            var client = Open();
            client.ImageSetConfiguration(320, 240, 7, true, true);
            client.ImageGetConfiguration(out var width, out var height, out var dwellTime, out var channel1, out var channel2);
            Close(client);

            // Every value comes back exactly as it was set.
            Assert.Equal(new object[] { 320, 240, 7, true, true }, new object[] { width, height, dwellTime, channel1, channel2 });
        }

        [Fact]
        public void ImageIsAcquiredInTheConfiguredSize()
        {
            var client = Open();
            client.ImageSetConfiguration(64, 48, 5, true, false);
            client.ImageAcquireImage(1, false, out var image, out var imageInfo);

            // A 0 by 0 image cannot be acquired, and the fault is a plain FaultException, not one
            // with ReturnCodes.
            client.ImageSetConfiguration(0, 0, 5, true, false);
            Assert.Throws<FaultException>(() => client.ImageAcquireImage(1, false, out _, out _));
            Close(client);

            Assert.Equal(64, image.Width);
            Assert.Equal(48, image.Height);
            // Pixel size scales with width: 0.25 over 64 pixels, checked to 12 decimal places.
            Assert.Equal(0.25 / 64, imageInfo.PixelSizeX, 12);
        }

        [Fact]
        public void SpectrumDependsOnTheBeamPoint()
        {
            var client = Open();
            client.ImageSetConfiguration(512, 384, 5, true, false);
            var first = MeasureAt(client, 30, 10, 20);
            var second = MeasureAt(client, 60, 10, 20);
            var again = MeasureAt(client, 30, 10, 20);
            Close(client);

            // The same point gives the same spectrum, so the measurement is repeatable.
            Assert.Equal(first.ChannelData, again.ChannelData);
            // Moving x from 30 to 60 changes the count in FeKaChannel.
            Assert.NotEqual(first.ChannelData[FeKaChannel], second.ChannelData[FeKaChannel]);
        }

        [Fact]
        public void SingleSpectrumIsMeasuredReadAndMapped()
        {
            var client = Open();
            // A long real time keeps the measurement running until it is stopped.
            client.StartSpectrumMeasurement(1, 10000);
            client.GetSpectrumMeasureState(1, out var runningAtStart, out var state, out var pulseRate);
            Thread.Sleep(100);
            client.StopSpectrumMeasurement(1);
            client.GetSpectrumMeasureState(1, out var runningAfterStop, out _, out _);
            client.ReadSpectrum(1);
            client.GetSpectrum(1, out var stopped);

            client.StartSpectrumLifeTimeMeasurement(1, 300);
            bool running;
            do client.GetSpectrumMeasureState(1, out running, out _, out _); while (running);
            client.ReadSpectrum(1);
            client.GetSpectrum(1, out var lifeTime);
            Close(client);

            Assert.True(runningAtStart);
            Assert.InRange(state, 0, 10);
            Assert.True(pulseRate > 0);
            Assert.False(runningAfterStop);
            // A RealTime between 100 and 9999 shows the run lasted past the sleep but ended before
            // its set time.
            Assert.InRange(stopped.RealTime, 100, 9999);
            Assert.Equal(4096, stopped.ChannelData.Length);
            Assert.Equal(4096, stopped.ChannelCount);
            Assert.Equal(300, lifeTime.LifeTime);
            // The SiKaChannel count is more than ten times the count 60 channels lower, at channel
            // 288, so a peak is present.
            Assert.True(stopped.ChannelData[SiKaChannel] > 10 * stopped.ChannelData[SiKaChannel - 60]);
            // The live-time run of 300 collects more counts at that channel than the stopped run.
            Assert.True(lifeTime.ChannelData[SiKaChannel] > stopped.ChannelData[SiKaChannel]);
        }

        [Fact]
        public void PointListMeasuresEachCoordinate()
        {
            var coordinates = new[] { new XRayCoordinate { X = 30, Y = 10 }, new XRayCoordinate { X = 60, Y = 10 } };
            var client = Open();
            client.ImageSetConfiguration(512, 384, 5, true, false);
            // A reference spectrum at the second coordinate, taken as a single measurement.
            var atBeam = MeasureAt(client, 60, 10, 20);
            client.StartPointListMeasurement(1, 2, coordinates, 20);
            // Index 1 is the second coordinate, so this spectrum should match atBeam.
            client.GetPointListSpectrum(1, out var second);
            var spectra = client.StartPointListMeasurementEx(1, 2, coordinates, 20).ToArray();
            Close(client);

            Assert.Equal(atBeam.ChannelData, second.ChannelData);
            Assert.Equal(2, spectra.Length);
            Assert.Equal(second.ChannelData, spectra[1].ChannelData);
            // The two points give different spectra, so each coordinate is measured on its own.
            Assert.NotEqual(spectra[0].ChannelData, spectra[1].ChannelData);
        }

        [Fact]
        public void HyperMapIsSavedToAFile()
        {
            // A GUID keeps the file name unique in the temp folder.
            var fileName = Path.Combine(Path.GetTempPath(), $"SolriVo-{Guid.NewGuid()}.xml");
            var client = Open();
            client.ImageSetConfiguration(64, 48, 5, true, false);
            client.HyMapStart(1, 10, 0);
            // Waits for the frame to end, so the map is complete before it is saved.
            client.HyMapStop(true);
            client.HyMapSaveToFile(fileName);
            Close(client);

            var map = File.ReadAllText(fileName);
            File.Delete(fileName);
            // The map records the configured 64 by 48 size and the pixel time of 10.
            Assert.Contains("Width=\"64\" Height=\"48\" PixelTime=\"10\"", map);
            // The sum spectrum lists comma-separated counts with at least one nonzero digit, so it
            // is not all zeros.
            Assert.Matches("<SumSpectrum[^>]*>[0-9,]*[1-9]", map);
        }

        [Fact]
        public void DetectorTypeIsReadFromTheSpectrometerParameters()
        {
            var client = Open();
            var detectorType = client.GetDetectorType();
            Close(client);

            Assert.Equal("XFlash 6|30", detectorType);
        }

        [Fact]
        public void SpectrometerCommandsChangeItsParameters()
        {
            var client = Open();
            // GET answers with the value as text; adding 1000 makes the new value differ from the
            // old one.
            var pulseThroughput = int.Parse(client.SendRclCommand(1, "GET PulseThroughput")) + 1000;
            var answer = client.SendRclCommand(1, $"SET PulseThroughput {pulseThroughput}");
            client.GetSpectrometerConfiguration(1, out var maxEnergy, out var configuredThroughput);
            client.GetSpectrometerParam(1, "PulseThroughput", out var parameter);
            client.GetSpectrometerParams(1, out var parameters);
            Close(client);

            // SET answers with the value now in force.
            Assert.Equal(pulseThroughput.ToString(), answer);
            Assert.Equal(20u, maxEnergy);
            // The configuration, the single parameter and the parameter list all show the new
            // throughput.
            Assert.Equal((uint)pulseThroughput, configuredThroughput);
            Assert.Equal(pulseThroughput, parameter);
            Assert.Contains($"<PulseThroughput>{pulseThroughput}</PulseThroughput>", parameters);
        }

        [Fact]
        public void LibraryFailuresReachTheClientWithTheirCode()
        {
            // OpenClient has not been called yet on this channel.
            var client = factory.CreateChannel();
            // An empty user name is refused at login.
            Assert.Equal(ReturnCodes.ConnectionInvalidLogin, FaultCode(() => client.OpenClient("", "", "", false, false)));
            // The failed login leaves the session without a connection.
            Assert.Equal(ReturnCodes.InvalidConnection, FaultCode(() => client.ReadSpectrum(1)));

            client.OpenClient("", "user", "", false, false);
            Assert.Equal(ReturnCodes.WrongParameter, FaultCode(() => client.ImageSetPoint(-1, 0)));
            // ReadSpectrum never filled buffer 2.
            Assert.Equal(ReturnCodes.InterfaceSpectrumBufferEmpty, FaultCode(() => client.GetSpectrum(2, out _)));
            Assert.Equal(ReturnCodes.InterfaceUnknownValueName, FaultCode(() => client.GetSpectrometerParam(1, "Nothing", out _)));
            // A file in a directory that does not exist cannot be written.
            Assert.Equal(ReturnCodes.FileDoesNotExist, FaultCode(() => client.HyMapSaveToFile("/nonexistent/map.xml")));
            Close(client);
        }
    }
}
