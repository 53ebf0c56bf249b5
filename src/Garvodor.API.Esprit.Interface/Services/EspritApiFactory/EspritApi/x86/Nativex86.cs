/*
 * Declares platform-invoke entry points into a native Esprit library for connecting to a server,
 * configuring and acquiring images, running and reading spectrum and point-list measurements,
 * querying spectrometer settings and controlling hyper-mapping. Every call after OpenClient takes
 * the connectionId it returns, and CloseClient takes that same id. All imports use StdCall with
 * ANSI strings and return ReturnCodes, except QueryServers, which returns an int count. Most
 * booleans are marshaled as single bytes. Caller-allocated text and image buffers are passed
 * together with their sizes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using SolriVo.Interface.Types;
using SolriVo.Interface.Types.NativeEspritApi;

namespace SolriVo.Core.Services.EspritApiFactory.EspritApi.x86
{
    /// <summary>
    /// Holds only static extern declarations, so nothing is constructed. Each method call goes
    /// straight to the native library named by DllName.
    /// </summary>
    internal class Nativex86
    {
        /// <summary>
        /// The runtime resolves this library on the first call to any method here, not when the
        /// class loads. A missing file therefore surfaces as a DllNotFoundException at that first
        /// call.
        /// </summary>
        private const string DllName = "Garvodor.API.Esprit.dll";

        /// <summary>
        /// Query the current servers
        /// </summary>
        /// <param name="serverName">
        /// A reference to a string that will hold the name of the server. 
        /// If the server name is null then its the local machine.
        /// </param>
        /// <param name="bufferSize">The size of the serverName string buffer.</param>
        /// <returns>
        /// Returns the number of servers.
        /// </returns>
        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int QueryServers([MarshalAs(UnmanagedType.LPStr)] StringBuilder serverName, int bufferSize);

        /// <summary>
        /// With CharSet.Ansi and LPStr, the three strings are sent as null-terminated ANSI text,
        /// and startNew and showGui go as one-byte booleans. The native side writes connectionId,
        /// which identifies the connection in every later call, including CloseClient.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes OpenClient([MarshalAs(UnmanagedType.LPStr)] String server, [MarshalAs(UnmanagedType.LPStr)] String username, [MarshalAs(UnmanagedType.LPStr)] String password, [MarshalAs(UnmanagedType.U1)] Boolean startNew, [MarshalAs(UnmanagedType.U1)] Boolean showGui, out UInt32 connectionId);

        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes CloseClient(UInt32 connectionId);

        /// <summary>
        /// All five results are out parameters, so their initial values are not sent. The two
        /// channel flags come back as one-byte booleans.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes ImageGetConfiguration(UInt32 connectionId, out Int32 width, out Int32 height, out Int32 average, [MarshalAs(UnmanagedType.U1)] out Boolean channel1Enabled, [MarshalAs(UnmanagedType.U1)] out Boolean channel2Enabled);

        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes ImageSetConfiguration(UInt32 connectionId, Int32 width, Int32 height, Int32 average, [MarshalAs(UnmanagedType.U1)] Boolean channel1Enabled, [MarshalAs(UnmanagedType.U1)] Boolean channel2Enabled);

        /// <summary>
        /// Byte arrays are blittable, so buffer is pinned rather than copied and the native side
        /// writes image data directly into it. bufferSize goes in as the array capacity and may
        /// come back changed. imageInfo is returned as an out struct.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes ImageAquireImage(uint connectionId, Int32 channel, [MarshalAs(UnmanagedType.U1)] Boolean showProgress,
                                                          [Out, In, MarshalAs(UnmanagedType.LPArray)] Byte[] buffer, ref Int32 bufferSize, out ImageInfo imageInfo);

        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes ImageSetPoint(uint connectionId, int x, int y);

        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes StartSpectrumLifeTimeMeasurement(UInt32 connectionId, Int32 SPU, Int32 lifeTime);

        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes StartSpectrumMeasurement(UInt32 connectionId, Int32 SPU, Int32 realTime);

        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes GetSpectrumMeasureState(uint connectionId, Int32 SPU, [MarshalAs(UnmanagedType.U1)] out Boolean running, out double state, out double pulseRate);

        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes StopSpectrumMeasurement(uint connectionId, Int32 SPU);

        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes ReadSpectrum(UInt32 connectionId, Int32 SPU);

        /// <summary>
        /// The out struct is marshaled through an unmanaged block the size of XRaySpectrum's
        /// layout, so bufferSize must not describe more bytes than that block holds. The same rule
        /// applies to GetPointListSpectrum.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes GetSpectrum(UInt32 connectionId, Int32 index,  [Out] out XRaySpectrum spectrum, int bufferSize);

        /// <summary>
        /// segmentCount is passed separately from the array, so it must not exceed
        /// xRayCoordinate.Length. The array is marked In only, so results are not expected back in
        /// it.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes StartPointListMeasurement(UInt32 connectionId, Int32 SPU, Int32 segmentCount,
                                                                   [In, MarshalAs(UnmanagedType.LPArray)]XRayCoordinate[] xRayCoordinate,
                                                                   Int32 collectionTimeMilliseconds);

        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes GetPointListSpectrum(UInt32 connectionId, Int32 index,  [Out] out XRaySpectrum spectrum, int bufferSize);
        
        /// <summary>
        /// The marshaler sizes the native answer buffer from the StringBuilder's Capacity. answer
        /// must therefore be created with a capacity of at least answerSize.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes SendRCLCommand(UInt32 connectionId, Int32 SPU,[MarshalAs(UnmanagedType.LPStr)] String command, [MarshalAs(UnmanagedType.LPStr)] StringBuilder answer, Int32 answerSize);
        
        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes GetSpectrometerConfiguration(UInt32 connectionId, Int32 SPU, [Out] out UInt32 maxEnergy, [Out] out UInt32 pulseThroughput);

        /// <summary>
        /// The trailing unused argument defaults to 0. Callers can supply only name, type and
        /// value, and the native side still receives six arguments.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes GetSpectrometerParam(UInt32 connectionId, Int32 SPU, [MarshalAs(UnmanagedType.LPStr)]String name, [MarshalAs(UnmanagedType.LPStr)] String type, [Out] out double value, int unused = 0);

        /// <summary>
        /// bufferSize is passed by reference, so it goes in as the StringBuilder's usable capacity
        /// and may be changed by the native side on return.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes GetSpectrometerParams(UInt32 connectionId, Int32 SPU, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, ref int bufferSize);

        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes HyMapStart(UInt32 connectionId, Int32 SPU, int pixelTime, int realTime);

        /// <summary>
        /// WaitForFrameEnd has no MarshalAs attribute. Unlike the one-byte booleans elsewhere in
        /// this class, it is marshaled as a four-byte Win32 BOOL.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes HyMapStop(UInt32 connectionId, bool WaitForFrameEnd);

        /// <summary>
        /// fileName has no explicit MarshalAs, but the attribute's CharSet.Ansi still sends it as
        /// an ANSI string.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ReturnCodes HyMapSaveToFile(UInt32 connectionId, String fileName);

    }
}
