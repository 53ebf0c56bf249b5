/*
 * Exposes one spectrometer connection as a WCF session service. OpenClient stores a connectionId
 * that each later call passes to the IEspritApi taken from the factory at construction.
 * ThrowOnFailure turns every ReturnCodes result other than Success into a FaultException. An
 * AutoMapper configuration converts native spectra into interface spectra and interface
 * coordinates into native one-pixel segments. Image width and height are cached from the
 * configuration calls to size the acquisition buffer. Dispose closes the connection only when this
 * instance opened it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Xml;
using AutoMapper;
using SolriVo.Core.Properties;
using SolriVo.Core.Services.EspritApiFactory;
using SolriVo.Core.Services.EspritApiFactory.EspritApi;
using SolriVo.Interface;
using SolriVo.Interface.Types;
using XRaySpectrum = SolriVo.Interface.Types.NativeEspritApi.XRaySpectrum;
using XRayCoordinate = SolriVo.Interface.Types.NativeEspritApi.XRayCoordinate;

namespace SolriVo.Core.Services.SolriVo
{
    /// <summary>
    /// PerSession with ConcurrencyMode.Single gives each client session its own instance and
    /// handles that session's calls one at a time, so instance fields such as connectionId serve a
    /// single session.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single, UseSynchronizationContext = true)]
    public class SolriVo : ISolriVo, IDisposable
    {
        /// <summary>
        /// Resolved through SolriVos.GetService on every access; in the code shown only the
        /// constructor reads it.
        /// </summary>
        private IEspritApiFactory espritApiFactory => SolriVos.GetService<IEspritApiFactory>();

        /// <summary>
        /// Updated by ImageGetConfiguration and ImageSetConfiguration. Until one of them succeeds,
        /// ImageAcquireImage allocates 8192*8192+20000 = 67,128,864 bytes.
        /// </summary>
        private int width = 8192;
        private int height = 8192;
        /// <summary>
        /// Stays 0 until OpenClient writes it; CloseClient treats 0 as having no connection to
        /// close.
        /// </summary>
        private uint connectionId = 0;
        /// <summary>
        /// True only when OpenClient got Success. An already existing connection is used, but
        /// CloseClient leaves it open.
        /// </summary>
        private bool connectionOpenedByUs = false;
        /// <summary>
        /// Set by CloseClient even when it skips the native close, so Dispose(true) never calls
        /// CloseClient a second time.
        /// </summary>
        private bool isClosed = false;
        private readonly IEspritApi iEspritApi;
        private readonly IMapper mapper;

        public SolriVo()
        {
            Log.Info("Creating SolriVo...");
            
            iEspritApi = espritApiFactory.CreateEspritApi();
            
            var configuration = new MapperConfiguration(cfg =>
            {
                // ChannelData is built by CopyNativeChannelData; the remaining destination members
                // are filled by matching names.
                cfg.CreateMap<XRaySpectrum, Interface.Types.XRaySpectrum>()
                    .ForMember(dest => dest.ChannelData, opts => opts.MapFrom(src => CopyNativeChannelData(src)));

                // Each interface coordinate becomes a one-pixel segment: X=100 maps to XStart=100,
                // XCount=1, and the remaining members match by name.
                cfg.CreateMap<Interface.Types.XRayCoordinate, XRayCoordinate>()
                    .ForMember(dest => dest.XStart, opts => opts.MapFrom(src => src.X))
                    .ForMember(dest => dest.XCount, opts => opts.MapFrom(src => 1));
            });

            // Throws here, during construction, if any destination member of either map is left
            // unmapped, rather than at the first Map call.
            configuration.AssertConfigurationIsValid();
            mapper = configuration.CreateMapper();

            Log.Info("SolriVo created");
        }

        /// <summary>
        /// Copies the first 4096 entries into a fresh array. A source buffer shorter than 4096
        /// makes Array.Copy throw.
        /// </summary>
        private static int[] CopyNativeChannelData(XRaySpectrum native)
        {
            var result = new int[4096];
            Array.Copy(native.buffer, result, result.Length);
            return result;
        }

        /// <summary>
        /// The fault carries the code itself, and its message shows both the enum name and its
        /// numeric value.
        /// </summary>
        private void ThrowOnFailure(ReturnCodes returnCode)
        {
            if (returnCode != ReturnCodes.Success)
                throw new FaultException<ReturnCodes>(returnCode, $"Unhandled Garvodor error: {returnCode}({(int)returnCode})");
        }

        public virtual void OpenClient(string server, string username, string password, bool startNew, bool showGui)
        {
            // connectionId is overwritten through the out parameter before the result is checked,
            // even when the call then faults.
            var result = iEspritApi.OpenClient(server, username, password, startNew, showGui, out connectionId);

            connectionOpenedByUs = result == ReturnCodes.Success;

            if (result != ReturnCodes.Success && result != ReturnCodes.ConnectionAlreadyExitstOrIdExitst) // connection already existing/active
            {
                Log.Warning($"OpenClient failed, result={result}");
                throw new FaultException<ReturnCodes>(result);
            }

            Log.Info($"OpenClient successful, connectionid={connectionId}, connectionOpenedByUs={connectionOpenedByUs}");
        }

        public virtual void ImageGetConfiguration(out int width, out int height, out int dwellTimeMicroseconds, out bool channel1Enabled, out bool channel2Enabled)
        {
            // The cache is updated only after ThrowOnFailure passes, because a failing call throws
            // before these assignments.
            ThrowOnFailure(iEspritApi.ImageGetConfiguration(connectionId, out width, out height, out dwellTimeMicroseconds, out channel1Enabled, out channel2Enabled));

            this.width = width;
            this.height = height;
        }

        public virtual void ImageSetConfiguration(int width, int height, int dwellTimeMicroseconds, bool channel1Enabled, bool channel2Enabled)
        {
            // Caches the requested sizes rather than values read back from the device.
            ThrowOnFailure(iEspritApi.ImageSetConfiguration(connectionId, width, height, dwellTimeMicroseconds, channel1Enabled, channel2Enabled));
            this.width = width;
            this.height = height;
        }

        public virtual void ImageAcquireImage(int channel, bool showProgress, out Bitmap image, out ImageInfo imageInfo)
        {
            Log.Info("Acquiring Image");

            if (width <= 0 || height <= 0)
                throw new FaultException($"Invalid image size: {width}x{height}");

            // checked makes an oversized product throw OverflowException instead of wrapping:
            // 50000x50000 is 2.5e9, which is above int.MaxValue.
            var buffer = new byte[checked((width * height) + 20000)];  //arbitrary, needed for BMP footer
            int size = buffer.Length;

            ThrowOnFailure(iEspritApi.ImageAquireImage(connectionId, channel, showProgress, buffer, ref size, out imageInfo));

            // Bytes 2 to 5 of a BMP header hold the file size, little-endian. For example, bytes
            // 36 00 10 00 give 0x00100036 = 1,048,630, so the stream covers only the bitmap and
            // not the rest of the buffer.
            var fileSize = (buffer[5] << 24) + (buffer[4] << 16) + (buffer[3] << 8) + buffer[2];
            var ms = new MemoryStream(buffer, 0, fileSize);
            image = new Bitmap(ms);
        }

        public virtual void ImageSetPoint(int x, int y)
        {
            ThrowOnFailure(iEspritApi.ImageSetPoint(connectionId, x, y));
        }

        public virtual void StartSpectrumLifeTimeMeasurement(int SPU, int liveTime)
        {
            ThrowOnFailure(iEspritApi.StartSpectrumLifeTimeMeasurement(connectionId, SPU, liveTime));
        }

        public virtual void StartSpectrumMeasurement(int SPU, int realTime)
        {
            ThrowOnFailure(iEspritApi.StartSpectrumMeasurement(connectionId, SPU, realTime));
        }

        public virtual void GetSpectrumMeasureState(int SPU, out bool running, out double state, out double pulseRate)
        {
            ThrowOnFailure(iEspritApi.GetSpectrumMeasureState(connectionId, SPU, out running, out state, out pulseRate));
        }

        public virtual void StopSpectrumMeasurement(int SPU)
        {
            ThrowOnFailure(iEspritApi.StopSpectrumMeasurement(connectionId, SPU));
        }

        public virtual void ReadSpectrum(int SPU)
        {
            ThrowOnFailure(iEspritApi.ReadSpectrum(connectionId, SPU));
        }

        public virtual void GetSpectrum(int index, out Interface.Types.XRaySpectrum spectrum)
        {
            XRaySpectrum nativeSpectrum;
            // The size argument is the marshaled size of the native struct.
            ThrowOnFailure(iEspritApi.GetSpectrum(connectionId, index, out nativeSpectrum, Marshal.SizeOf(typeof(XRaySpectrum))));

            spectrum = mapper.Map<Interface.Types.XRaySpectrum>(nativeSpectrum);
        }

        public virtual void StartPointListMeasurement(int SPU, int segmentCount, Interface.Types.XRayCoordinate[] xrayCoordinates, int collectionTimeMilliseconds)
        {
            Log.Info($"Capturing {xrayCoordinates.Length} XRays");

            // Maps element by element, turning each point into a one-pixel segment through the
            // coordinate map.
            var nativeXRayCoordinates = mapper.Map<XRayCoordinate[]>(xrayCoordinates);

            // segmentCount is forwarded as given and is not derived from the array length.
            ThrowOnFailure(iEspritApi.StartPointListMeasurement(connectionId, SPU, segmentCount, nativeXRayCoordinates, collectionTimeMilliseconds));
        }

        public virtual void GetPointListSpectrum(int index, out Interface.Types.XRaySpectrum spectrum)
        {
            XRaySpectrum nativeSpectrum;
            ThrowOnFailure(iEspritApi.GetPointListSpectrum(connectionId, index, out nativeSpectrum, Marshal.SizeOf(typeof(XRaySpectrum))));
            spectrum = mapper.Map<Interface.Types.XRaySpectrum>(nativeSpectrum);
        }
        
        /// <summary>
        /// Because this is an iterator, nothing runs, including the measurement start, until
        /// enumeration begins. Each step then fetches one spectrum for indices 0 to Length-1, so a
        /// caller that stops early leaves the later spectra unfetched.
        /// </summary>
        public virtual IEnumerable<Interface.Types.XRaySpectrum> StartPointListMeasurementEx(int SPU, int segmentCount, Interface.Types.XRayCoordinate[] xrayCoordinates, int collectionTimeMilliseconds)
        {
            StartPointListMeasurement(SPU, segmentCount, xrayCoordinates, collectionTimeMilliseconds);

            for (int index = 0; index < xrayCoordinates.Length; index++)
            {
                Interface.Types.XRaySpectrum spectrum;
                GetPointListSpectrum(index, out spectrum);

                yield return spectrum;
            }
        }

        public virtual void HyMapStart(int SPU, int pixelTime, int realTime)
        {
            ThrowOnFailure(iEspritApi.HyMapStart(connectionId, SPU, pixelTime, realTime));
        }

        public virtual void HyMapStop(bool waitForFrameEnd)
        {
            ThrowOnFailure(iEspritApi.HyMapStop(connectionId, waitForFrameEnd));
        }

        public virtual void HyMapSaveToFile(string fileName)
        {
            ThrowOnFailure(iEspritApi.HyMapSaveToFile(connectionId, fileName));
        }

        /// <summary>
        /// Reads the parameter XML of SPU 1. Malformed XML is logged and rethrown, and a missing
        /// root or missing detector node returns null.
        /// </summary>
        public virtual string GetDetectorType()
        {
            string xmlString;
            GetSpectrometerParams(1, out xmlString);
            XmlDocument xml = new XmlDocument();

            try
            {
                xml.LoadXml(xmlString);
            }
            catch (Exception)
            {
                Log.Error("Invalid XML: " + xmlString);
                throw;
            }

            XmlNode xmlNode = xml.DocumentElement;
            if (xmlNode == null)
                return null;

            // Searches anywhere for TRTHeaderedClass, takes its ClassInstance child whose Type
            // attribute is TRTDetectorHeader, and returns the text of that instance's Type
            // element.
            XmlNode node = xmlNode.SelectSingleNode("//TRTHeaderedClass/ClassInstance[@Type='TRTDetectorHeader']/Type");
            if (node == null)
                return null;

            return node.InnerText;
        }

        public virtual string SendRclCommand(int SPU, string command)
        {
            // Its capacity of 1024 is passed as the answer size, which bounds the reply.
            var answer = new StringBuilder(1024);

            ThrowOnFailure(iEspritApi.SendRCLCommand(connectionId, SPU, command, answer, answer.Capacity));

            return answer.ToString();
        }

        public virtual void GetSpectrometerConfiguration(int SPU, out uint maxEnergy, out uint pulseThroughput)
        {
            ThrowOnFailure(iEspritApi.GetSpectrometerConfiguration(connectionId, SPU, out maxEnergy, out pulseThroughput));
        }

        public virtual void GetSpectrometerParam(int SPU, string name, out double value)
        {
            ThrowOnFailure(iEspritApi.GetSpectrometerParam(connectionId, SPU, name, "Double", out value));
        }

        public virtual void GetSpectrometerParams(int SPU, out string spectrometerParameters)
        {
            // Capacity 50000 is passed in size. The value left in size after the call decides how
            // many characters ToString returns.
            var result = new StringBuilder(50000);
            int size = result.Capacity;

            ThrowOnFailure(iEspritApi.GetSpectrometerParams(connectionId, SPU, result, ref size));

            spectrometerParameters = result.ToString(0, size);
        }

        public virtual void CloseClient()
        {
            // Set before any check, so a skipped or failing close still stops Dispose from
            // retrying.
            isClosed = true;
            if (connectionId == 0 || !connectionOpenedByUs)
            {
                Log.Info("CloseClient ignored (connection not opened by us)");
                return;
            }

            var result = iEspritApi.CloseClient(connectionId);
            // The fields are cleared before ThrowOnFailure, so the instance holds no connection
            // even when the close fails.
            connectionId = 0;
            connectionOpenedByUs = false;

            ThrowOnFailure(result);

            Log.Info($"CloseClient successful");
        }

        #region IDisposable

        public void Dispose()
        {
            // Suppressing finalization first means the finalizer never runs Dispose(false) after
            // an explicit Dispose.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// The finalizer path, where disposing is false, makes no native call and only raises
        /// Trace.Fail under a debugger. The disposing path calls CloseClient unless it already ran.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                if (Debugger.IsAttached)
                {
                    Trace.Fail("Failure to dispose the GarvodorInterface is a bug that will probably lead to garvodor connection problems.");
                }
                return;
            }
            if (isClosed)
            {
                return;
            }
            Log.Info("Garvodor hardware adapter / WCF session closing, calling Garvodor CloseClient to cleanup.");
            CloseClient();
        }

        ~SolriVo()
        {
            Dispose(false);
        }

        #endregion IDisposable
    }
}
