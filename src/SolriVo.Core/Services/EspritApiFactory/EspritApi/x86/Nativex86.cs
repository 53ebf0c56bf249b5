using SolriVo.Interface.Types;
using SolriVo.Interface.Types.NativeEspritApi;
using XRaySpectrum = SolriVo.Interface.Types.NativeEspritApi.XRaySpectrum;
using XRayCoordinate = SolriVo.Interface.Types.NativeEspritApi.XRayCoordinate;
using System.Runtime.InteropServices;
using System.Text;

namespace SolriVo.Core.Services.EspritApiFactory.EspritApi.x86
{
    /// <summary>
    /// Imports the native Garvodor Esprit API
    /// </summary>
    internal class Nativex86
    {
        #region Constant & Declares

        /// <summary>
        /// The DLL is resolved by name when an import is first called, not when the class loads, so
        /// a missing DLL shows up as DllNotFoundException on that first call. It only loads into a
        /// 32-bit process; Nativex64 imports the 64-bit counterpart. No CallingConvention is set,
        /// so every entry point uses the platform default, which is stdcall on 32-bit Windows. No
        /// CharSet is set, so strings without an explicit MarshalAs are marshaled as ANSI, the same
        /// as the LPStr ones. The file name of HyMapSaveToFile is one of these. Every bool here,
        /// including WaitForFrameEnd of HyMapStop, is marked U1 and crosses as a single byte.
        /// StringBuilder arguments are LPStr: the native side writes into a buffer sized by the
        /// builder's capacity, and the size passed with it should not exceed that capacity. The
        /// byte array of ImageAquireImage is In, Out, so native writes reach the caller's array.
        /// The coordinate array of StartPointListMeasurement is In only, so native changes to it
        /// are not copied back.
        /// </summary>
        private const string DllName = "Garvodor.API.Esprit86.dll";

        /// <summary>
        /// Query the list of available servers
        /// Call first with zero buffer_size in order to find the necessary buffer_size
        /// Then call with new defined buffer and new buffer_size
        /// </summary>
        [DllImport(DllName)]
        public static extern int QueryServers([MarshalAs(UnmanagedType.LPStr)]StringBuilder serverName, int bufferSize);

        /// <summary>
        /// Open a new client connection to the Esprit server
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes OpenClient([MarshalAs(UnmanagedType.LPStr)]string server, [MarshalAs(UnmanagedType.LPStr)]string username, [MarshalAs(UnmanagedType.LPStr)]string password, [MarshalAs(UnmanagedType.U1)]bool startNew, [MarshalAs(UnmanagedType.U1)]bool showGui, out uint connectionId);

        /// <summary>
        /// Close client connection. The last closing client will send a global system "close" to the server
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes CloseClient(uint connectionId);


        /// <summary>
        /// Image: Get configuration
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes ImageGetConfiguration(uint connectionId, out int width, out int height, out int average, [MarshalAs(UnmanagedType.U1)]out bool channel1Enabled, [MarshalAs(UnmanagedType.U1)]out bool channel2Enabled);

        /// <summary>
        /// Image: Set configuration
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes ImageSetConfiguration(uint connectionId, int width, int height, int average, [MarshalAs(UnmanagedType.U1)]bool channel1Enabled, [MarshalAs(UnmanagedType.U1)]bool channel2Enabled);

        /// <summary>
        /// Image: Collect image, starts collection and waits for finish. The image data must be copied to an application buffer
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes ImageAquireImage(uint connectionId, int channel, [MarshalAs(UnmanagedType.U1)]bool showProgress,
            [In, Out, MarshalAs(UnmanagedType.LPArray)]byte[] buffer, ref int bufferSize, out ImageInfo imageInfo);

        /// <summary>
        /// Image: Move Stage
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes ImageSetPoint(uint connectionId, int x, int y);

        /// <summary>
        /// Single spectrum: Start
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes StartSpectrumLifeTimeMeasurement(uint connectionId, int SPU, int lifeTime);

        /// <summary>
        /// Single spectrum: Start with known collection time
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes StartSpectrumMeasurement(uint connectionId, int SPU, int realTime);

        /// <summary>
        /// Single spectrum: Returns state of a running measurement
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes GetSpectrumMeasureState(uint connectionId, int SPU, [MarshalAs(UnmanagedType.U1)]out bool running, out double state, out double pulseRate);

        /// <summary>
        /// Single spectrum: Stop. This method stop the collection started befor, responding the last measured spectrum
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes StopSpectrumMeasurement(uint connectionId, int SPU);

        /// <summary>
        /// Single spectrum: Read from spectrometer
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes ReadSpectrum(uint connectionId, int SPU);

        /// <summary>
        /// Single spectrum: Get Spectrum
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes GetSpectrum(uint connectionId, int index, out XRaySpectrum spectrum, int bufferSize);

        /// <summary>
        /// Point list: Start measurement
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes StartPointListMeasurement(uint connectionId, int SPU, int segmentCount,
            [In, MarshalAs(UnmanagedType.LPArray)]XRayCoordinate[] xRayCoordinate, int collectionTimeMilliseconds);

        /// <summary>
        /// Point list: Get spectrum
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes GetPointListSpectrum(uint connectionId, int index, out XRaySpectrum spectrum, int bufferSize);

        /// <summary>
        /// Spectrometer: Send raw command string
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes SendRCLCommand(uint connectionId, int SPU, [MarshalAs(UnmanagedType.LPStr)]string command, [MarshalAs(UnmanagedType.LPStr)]StringBuilder answer, int answerSize);

        /// <summary>
        /// Spectrometer: Read Digital-Pulse/Analog-Pulse Converter configuration
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes GetSpectrometerConfiguration(uint connectionId, int SPU, out uint maxEnergy, out uint pulseThroughput);

        /// <summary>
        /// Spectrometer: Get parameter single
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes GetSpectrometerParam(uint connectionId, int SPU, [MarshalAs(UnmanagedType.LPStr)]string name, [MarshalAs(UnmanagedType.LPStr)]string type, out double value, int unused = 0);

        /// <summary>
        /// Spectrometer: Get spectrometer parameters as CSV
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes GetSpectrometerParams(uint connectionId, int SPU, [MarshalAs(UnmanagedType.LPStr)]StringBuilder buffer, ref int bufferSize);

        /// <summary>
        /// Measurement: Hyper Map / Imaging an element: Start
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes HyMapStart(uint connectionId, int SPU, int pixelTime, int realTime);

        /// <summary>
        /// Measurement: Hyper Map / Imaging an element: Stop
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes HyMapStop(uint connectionId, [MarshalAs(UnmanagedType.U1)]bool WaitForFrameEnd);

        /// <summary>
        /// Measurement: Hyper Map / Imaging an element: Save collected data to a new SPX file
        /// </summary>
        [DllImport(DllName)]
        public static extern ReturnCodes HyMapSaveToFile(uint connectionId, string fileName);

        #endregion Constant & Declares
    }
}
