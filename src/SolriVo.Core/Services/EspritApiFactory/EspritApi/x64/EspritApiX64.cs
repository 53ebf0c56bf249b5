/*
 * Implements IEspritApi for 64-bit processes by forwarding every call, with arguments and results
 * unchanged, to the static P/Invoke declarations in Nativex64. The class keeps no state. The
 * connectionId that OpenClient writes out is the only link between calls: the caller passes it
 * into each later call and finally into CloseClient. ReturnCodes values go back to the caller
 * without being checked here. Most string and bool arguments are marshaled as the native
 * declarations set them, as ANSI char pointers and single bytes.
 */
using SolriVo.Interface.Types;
using SolriVo.Interface.Types.NativeEspritApi;
using XRaySpectrum = SolriVo.Interface.Types.NativeEspritApi.XRaySpectrum;
using XRayCoordinate = SolriVo.Interface.Types.NativeEspritApi.XRayCoordinate;
using System.Text;

namespace SolriVo.Core.Services.EspritApiFactory.EspritApi.x64
{
    /// <summary>
    /// Has no fields, so one instance can serve any number of connections, and each method's only
    /// work is the marshaling that Nativex64 declares.
    /// </summary>
    public class EspritApiX64 : IEspritApi
    {
        public ReturnCodes CloseClient(uint connectionId)
        {
            return Nativex64.CloseClient(connectionId);
        }

        /// <summary>
        /// Reads a result after StartPointListMeasurement. The marshaler fills the XRaySpectrum out
        /// struct on return, and bufferSize is forwarded unchanged for the native side to use.
        /// </summary>
        public ReturnCodes GetPointListSpectrum(uint connectionId, int index, out XRaySpectrum spectrum, int bufferSize)
        {
            return Nativex64.GetPointListSpectrum(connectionId, index, out spectrum, bufferSize);
        }

        public ReturnCodes GetSpectrometerConfiguration(uint connectionId, int SPU, out uint maxEnergy, out uint pulseThroughput)
        {
            return Nativex64.GetSpectrometerConfiguration(connectionId, SPU, out maxEnergy, out pulseThroughput);
        }

        /// <summary>
        /// The default of 0 for unused applies only to calls made through this class type, because
        /// C# binds optional values from the static type of the call. A call through IEspritApi
        /// uses that interface's own default.
        /// </summary>
        public ReturnCodes GetSpectrometerParam(uint connectionId, int SPU, string name, string type, out double value, int unused = 0)
        {
            return Nativex64.GetSpectrometerParam(connectionId, SPU, name, type, out value, unused);
        }

        /// <summary>
        /// bufferSize is passed by reference, so the native call can write a size back. The
        /// StringBuilder becomes an ANSI buffer, so its capacity should be at least the bufferSize
        /// passed in.
        /// </summary>
        public ReturnCodes GetSpectrometerParams(uint connectionId, int SPU, StringBuilder buffer, ref int bufferSize)
        {
            return Nativex64.GetSpectrometerParams(connectionId, SPU, buffer, ref bufferSize);
        }

        public ReturnCodes GetSpectrum(uint connectionId, int index, out XRaySpectrum spectrum, int bufferSize)
        {
            return Nativex64.GetSpectrum(connectionId, index, out spectrum, bufferSize);
        }

        /// <summary>
        /// Reports on a measurement begun by StartSpectrumMeasurement or
        /// StartSpectrumLifeTimeMeasurement. running crosses the boundary as one byte.
        /// </summary>
        public ReturnCodes GetSpectrumMeasureState(uint connectionId, int SPU, out bool running, out double state, out double pulseRate)
        {
            return Nativex64.GetSpectrumMeasureState(connectionId, SPU, out running, out state, out pulseRate);
        }

        public ReturnCodes HyMapSaveToFile(uint connectionId, string fileName)
        {
            return Nativex64.HyMapSaveToFile(connectionId, fileName);
        }

        /// <summary>
        /// Begins the run that HyMapStop ends and HyMapSaveToFile writes out. pixelTime and
        /// realTime pass through untouched.
        /// </summary>
        public ReturnCodes HyMapStart(uint connectionId, int SPU, int pixelTime, int realTime)
        {
            return Nativex64.HyMapStart(connectionId, SPU, pixelTime, realTime);
        }

        public ReturnCodes HyMapStop(uint connectionId, bool WaitForFrameEnd)
        {
            return Nativex64.HyMapStop(connectionId, WaitForFrameEnd);
        }

        /// <summary>
        /// buffer is marshaled In and Out, so bytes the native side writes are copied back into the
        /// caller's array. bufferSize is by reference so a size can flow back, and the array should
        /// hold at least bufferSize bytes.
        /// </summary>
        public ReturnCodes ImageAquireImage(uint connectionId, int channel, bool showProgress, byte[] buffer, ref int bufferSize, out ImageInfo imageInfo)
        {
            return Nativex64.ImageAquireImage(connectionId, channel, showProgress, buffer, ref bufferSize, out imageInfo);
        }

        public ReturnCodes ImageGetConfiguration(uint connectionId, out int width, out int height, out int average, out bool channel1Enabled, out bool channel2Enabled)
        {
            return Nativex64.ImageGetConfiguration(connectionId, out width, out height, out average, out channel1Enabled, out channel2Enabled);
        }

        public ReturnCodes ImageSetConfiguration(uint connectionId, int width, int height, int average, bool channel1Enabled, bool channel2Enabled)
        {
            return Nativex64.ImageSetConfiguration(connectionId, width, height, average, channel1Enabled, channel2Enabled);
        }

        public ReturnCodes ImageSetPoint(uint connectionId, int x, int y)
        {
            return Nativex64.ImageSetPoint(connectionId, x, y);
        }

        /// <summary>
        /// The connectionId written here is the first argument that every other method in this
        /// class takes.
        /// </summary>
        public ReturnCodes OpenClient(string server, string username, string password, bool startNew, bool showGui, out uint connectionId)
        {
            return Nativex64.OpenClient(server, username, password, startNew, showGui, out connectionId);
        }

        /// <summary>
        /// Returns a plain int rather than ReturnCodes. Callers size the buffer with a first call
        /// at bufferSize 0 and then call again with a StringBuilder of the reported size.
        /// </summary>
        public int QueryServers(StringBuilder serverName, int bufferSize)
        {
            return Nativex64.QueryServers(serverName, bufferSize);
        }

        public ReturnCodes ReadSpectrum(uint connectionId, int SPU)
        {
            return Nativex64.ReadSpectrum(connectionId, SPU);
        }

        /// <summary>
        /// answer receives the reply as ANSI text, and its capacity should be at least answerSize
        /// so the native side stays inside the marshaled buffer.
        /// </summary>
        public ReturnCodes SendRCLCommand(uint connectionId, int SPU, string command, StringBuilder answer, int answerSize)
        {
            return Nativex64.SendRCLCommand(connectionId, SPU, command, answer, answerSize);
        }

        /// <summary>
        /// The coordinate array is marshaled In only, so the native side's changes never come back.
        /// segmentCount travels apart from the array, and nothing here compares it with
        /// xRayCoordinate.Length; for example, 5 with a 3-element array is forwarded as is.
        /// </summary>
        public ReturnCodes StartPointListMeasurement(uint connectionId, int SPU, int segmentCount, XRayCoordinate[] xRayCoordinate, int collectionTimeMilliseconds)
        {
            return Nativex64.StartPointListMeasurement(connectionId, SPU, segmentCount, xRayCoordinate, collectionTimeMilliseconds);
        }

        public ReturnCodes StartSpectrumLifeTimeMeasurement(uint connectionId, int SPU, int lifeTime)
        {
            return Nativex64.StartSpectrumLifeTimeMeasurement(connectionId, SPU, lifeTime);
        }

        public ReturnCodes StartSpectrumMeasurement(uint connectionId, int SPU, int realTime)
        {
            return Nativex64.StartSpectrumMeasurement(connectionId, SPU, realTime);
        }

        public ReturnCodes StopSpectrumMeasurement(uint connectionId, int SPU)
        {
            return Nativex64.StopSpectrumMeasurement(connectionId, SPU);
        }
    }
}
