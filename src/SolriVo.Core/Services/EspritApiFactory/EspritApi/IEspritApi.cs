/*
 * Defines the operations on a connection. OpenClient yields a connectionId, and every other member
 * except QueryServers takes it as its first argument. Results come back as ReturnCodes, while data
 * comes back through out or ref parameters, or through caller-supplied buffers sized by an
 * explicit argument. Image members configure, acquire and position the beam. Spectrum members
 * start, poll, stop, read and fetch measurements, usually choosing a unit by SPU. Point-list and
 * HyMap members run measurements over coordinates or over a map.
 */
using System.Text;
using SolriVo.Interface.Types;
using XRaySpectrum = SolriVo.Interface.Types.NativeEspritApi.XRaySpectrum;
using XRayCoordinate = SolriVo.Interface.Types.NativeEspritApi.XRayCoordinate;

namespace SolriVo.Core.Services.EspritApiFactory.EspritApi
{
    public interface IEspritApi
    {
        /// <summary>
        /// Unlike the other members this returns a plain int rather than ReturnCodes, and fills the
        /// caller's StringBuilder up to bufferSize.
        /// </summary>
        int QueryServers(StringBuilder serverName, int bufferSize);

        /// <summary>
        /// SolriVo treats both Success and ConnectionAlreadyExitstOrIdExitst as giving a usable
        /// connectionId, and only the first as a connection it must close itself.
        /// </summary>
        ReturnCodes OpenClient(
           string server,
           string username,
           string password,
           bool startNew,
           bool showGui,
           out uint connectionId);

        ReturnCodes CloseClient(uint connectionId);

        ReturnCodes ImageGetConfiguration(
                    uint connectionId,
                    out int width,
                    out int height,
                    out int average,
                    out bool channel1Enabled,
                    out bool channel2Enabled);

        ReturnCodes ImageSetConfiguration(
                    uint connectionId,
                    int width,
                    int height,
                    int average,
                    bool channel1Enabled,
                    bool channel2Enabled);

        /// <summary>
        /// SolriVo passes the full buffer length in bufferSize, expects a BMP file image in buffer,
        /// and reads the file length from that data rather than from bufferSize.
        /// </summary>
        ReturnCodes ImageAquireImage(
                    uint connectionId,
                    int channel,
                    bool showProgress,
                    byte[] buffer,
                    ref int bufferSize,
                    out ImageInfo imageInfo);

        ReturnCodes ImageSetPoint(
                uint connectionId,
                int x,
                int y);
        
        ReturnCodes StartSpectrumLifeTimeMeasurement(
                    uint connectionId,
                    int SPU,
                    int lifeTime);

        ReturnCodes StartSpectrumMeasurement(
                    uint connectionId,
                    int SPU,
                    int realTime);

        ReturnCodes GetSpectrumMeasureState(
                    uint connectionId,
                    int SPU,
                    out bool running,
                    out double state,
                    out double pulseRate);

        ReturnCodes StopSpectrumMeasurement(
                    uint connectionId,
                    int SPU);

        ReturnCodes ReadSpectrum(
                    uint connectionId,
                    int SPU);

        /// <summary>
        /// SolriVo passes Marshal.SizeOf of the native XRaySpectrum as bufferSize, so the size
        /// describes the out struct itself.
        /// </summary>
        ReturnCodes GetSpectrum(
                    uint connectionId,
                    int index,
                    out XRaySpectrum spectrum,
                    int bufferSize);
        
        /// <summary>
        /// xRayCoordinate holds native segments, and segmentCount is passed separately from the
        /// array length. GetPointListSpectrum later fetches one result per index.
        /// </summary>
        ReturnCodes StartPointListMeasurement(
                    uint connectionId,
                    int SPU,
                    int segmentCount,
                    XRayCoordinate[] xRayCoordinate,
                    int collectionTimeMilliseconds);

        ReturnCodes GetPointListSpectrum(
                    uint connectionId,
                    int index,
                    out XRaySpectrum spectrum,
                    int bufferSize);

        /// <summary>
        /// answerSize is the capacity of the answer builder; SolriVo passes 1024.
        /// </summary>
        ReturnCodes SendRCLCommand(
            uint connectionId,
            int SPU,
            string command,
            StringBuilder answer,
            int answerSize);

        ReturnCodes GetSpectrometerConfiguration(
                    uint connectionId,
                    int SPU,
                    out uint maxEnergy,
                    out uint pulseThroughput);

        /// <summary>
        /// SolriVo always passes "Double" as type and leaves unused at its default of 0.
        /// </summary>
        ReturnCodes GetSpectrometerParam(
                    uint connectionId,
                    int SPU,
                    string name,
                    string type,
                    out double value,
                    int unused = 0);

        /// <summary>
        /// bufferSize goes in as the builder's capacity, and SolriVo reads it back as the number of
        /// characters to take from buffer.
        /// </summary>
        ReturnCodes GetSpectrometerParams(
            uint connectionId,
            int SPU,
            StringBuilder buffer,
            ref int bufferSize);

        ReturnCodes HyMapStart(
            uint connectionId,
            int SPU,
            int pixelTime,
            int realTime);

        ReturnCodes HyMapStop(
            uint connectionId,
            bool WaitForFrameEnd);

        ReturnCodes HyMapSaveToFile(
            uint connectionId,
            string fileName);
    }
}
