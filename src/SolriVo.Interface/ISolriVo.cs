/*
 * Declares the session-based WCF contract through which a client drives the spectrometer and its
 * microscope, and every operation may fault with a ReturnCodes detail. A session starts with
 * OpenClient and ends with CloseClient, and the tests expect calls outside that span to fault with
 * InvalidConnection. A spectrum is taken by starting a measurement, polling
 * GetSpectrumMeasureState until it is no longer running, then calling ReadSpectrum and
 * GetSpectrum. Point lists and hypermaps follow their own start calls.
 */
using System.Collections.Generic;
using System.Drawing;
using System.ServiceModel;
using SolriVo.Interface.Types;

namespace SolriVo.Interface
{
    /// <summary>
    /// The WCF contract of SolriVo: the EDS spectrometer and its microscope, one session per client.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface ISolriVo
    {
        /// <summary>
        /// Must come before the other operations of a session; in the tests an empty username
        /// faults with ConnectionInvalidLogin.
        /// </summary>
        [OperationContract, FaultContract(typeof(ReturnCodes))]
        void OpenClient(string server, string username, string password, bool startNew, bool showGui);

        [OperationContract, FaultContract(typeof(ReturnCodes))]
        void ImageGetConfiguration(out int width, out int height, out int dwellTimeMicroseconds, out bool channel1Enabled, out bool channel2Enabled);

        /// <summary>
        /// The width and height set here size the bitmap of ImageAcquireImage; with a 0 by 0 size,
        /// that call fails with a plain FaultException rather than a ReturnCodes fault.
        /// </summary>
        [OperationContract, FaultContract(typeof(ReturnCodes))]
        void ImageSetConfiguration(int width, int height, int dwellTimeMicroseconds, bool channel1Enabled, bool channel2Enabled);

        [OperationContract, FaultContract(typeof(ReturnCodes))]
        void ImageAcquireImage(int channel, bool showProgress, out Bitmap image, out ImageInfo imageInfo);

        /// <summary>
        /// Moves the beam to a pixel of the configured image for the next spectrum measurement; a
        /// negative x faults with WrongParameter.
        /// </summary>
        [OperationContract, FaultContract(typeof(ReturnCodes))]
        void ImageSetPoint(int x, int y);

        [OperationContract, FaultContract(typeof(ReturnCodes))]
        void StartSpectrumLifeTimeMeasurement(int SPU, int liveTime);

        [OperationContract, FaultContract(typeof(ReturnCodes))]
        void StartSpectrumMeasurement(int SPU, int realTime);

        [OperationContract, FaultContract(typeof(ReturnCodes))]
        void GetSpectrumMeasureState(int SPU, out bool running, out double state, out double pulseRate);

        [OperationContract, FaultContract(typeof(ReturnCodes))]
        void StopSpectrumMeasurement(int SPU);

        /// <summary>
        /// Takes the finished spectrum of the SPU into the buffer that GetSpectrum reads, so it
        /// must come between the measurement and GetSpectrum.
        /// </summary>
        [OperationContract, FaultContract(typeof(ReturnCodes))]
        void ReadSpectrum(int SPU);

        [OperationContract, FaultContract(typeof(ReturnCodes))]
        void GetSpectrum(int index, out XRaySpectrum spectrum);

        [OperationContract, FaultContract(typeof(ReturnCodes))]
        void StartPointListMeasurement(int SPU, int segmentCount, XRayCoordinate[] xrayCoordinates, int collectionTimeMilliseconds);

        /// <summary>
        /// The index is zero-based into the coordinates given to StartPointListMeasurement, so
        /// index 1 returns the spectrum of the second point.
        /// </summary>
        [OperationContract, FaultContract(typeof(ReturnCodes))]
        void GetPointListSpectrum(int index, out XRaySpectrum spectrum);

        /// <summary>
        /// Returns one spectrum per coordinate, in the order the coordinates were given.
        /// </summary>
        [OperationContract, FaultContract(typeof(ReturnCodes))]
        IEnumerable<XRaySpectrum> StartPointListMeasurementEx(int SPU, int segmentCount, XRayCoordinate[] xrayCoordinates, int collectionTimeMilliseconds);

        [OperationContract, FaultContract(typeof(ReturnCodes))]
        void HyMapStart(int SPU, int pixelTime, int realTime);

        [OperationContract, FaultContract(typeof(ReturnCodes))]
        void HyMapStop(bool waitForFrameEnd);

        [OperationContract, FaultContract(typeof(ReturnCodes))]
        void HyMapSaveToFile(string fileName);

        [OperationContract, FaultContract(typeof(ReturnCodes))]
        string GetDetectorType();

        [OperationContract, FaultContract(typeof(ReturnCodes))]
        string SendRclCommand(int SPU, string command);

        [OperationContract, FaultContract(typeof(ReturnCodes))]
        void GetSpectrometerConfiguration(int SPU, out uint maxEnergy, out uint pulseThroughput);

        [OperationContract, FaultContract(typeof(ReturnCodes))]
        void GetSpectrometerParam(int SPU, string name, out double value);

        [OperationContract, FaultContract(typeof(ReturnCodes))]
        void GetSpectrometerParams(int SPU, out string spectrometerParameters);

        /// <summary>
        /// Closing a session that joined a connection opened by another session leaves that
        /// connection open.
        /// </summary>
        [OperationContract, FaultContract(typeof(ReturnCodes))]
        void CloseClient();
    }
}
