/*
 * Declares a second, larger set of platform-invoke entry points into the native library named in
 * rtdll. It covers image configuration and acquisition, point-list and feature-list spectra with
 * quantification and saving, SEM beam, detector and stage control, EDS detector positioning,
 * hyper-mapping, and EBSD acquisition, calibration, export and camera settings. Every function
 * takes the connection id as CID and returns a raw int status. No calling convention is specified,
 * so the platform default applies, and bool parameters without MarshalAs travel as four-byte Win32
 * BOOL values. Text results come back through VBByRefStr strings or a caller-allocated IntPtr,
 * each paired with a size argument.
 */
using System;
using System.Runtime.InteropServices;

namespace SolriVo.Core.Services.EspritApiFactory.EspritApi.Types
{
    /// <summary>
    /// Holds only static externs that return plain int codes rather than an enum, so callers
    /// interpret the status values themselves.
    /// </summary>
    public class EspritFunctions
    {
        #region Fields

        /// <summary>
        /// The library is looked up on the first call to any method here. If the file is missing,
        /// that first call raises DllNotFoundException.
        /// </summary>
        const string rtdll = "Garvodor.API.Esprit64.DLL";

        #endregion
        
        /// <summary>
        /// The size fields and both channel flags are ref, so C# requires them to be assigned
        /// before the call; their values are sent in and may be overwritten on return. Ch1 and Ch2
        /// cross as four-byte BOOLs.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int ImageGetConfiguration(UInt32 CID, ref Int32 Width, ref Int32 Height, 
            ref Int32 Average, ref bool Ch1, ref bool Ch2);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int ImageSetConfiguration(UInt32 CID, Int32 Width, Int32 Height, 
            Int32 Average, bool Ch1, bool Ch2);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int ImageSetExternalScan(UInt32 CID, bool UseExternalScan);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int ImageAquireImage(UInt32 CID, Int32 Ch, bool ShowProgress, Object Buffer,ref Int32 BufSize, 
            TRTImageInfoEx ImgInfo);


        /// <summary>
        /// Takes the same inputs as ImageAquireImage minus ShowProgress, with Options inserted
        /// before BufSize. P/Invoke binds arguments purely by position, so this order must match
        /// the native signature exactly.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int ImageAquireImageEx(UInt32 CID, Int32 Ch, Object Buffer, 
            Int32 Options, ref Int32 BufSize, TRTImageInfoEx ImgInfo);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int ImageGetFieldWidth(UInt32 CID, ref double FieldWidth );

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int ImageSetPoint(UInt32 CID, int X, int Y);

        /// <summary>
        /// SegmentCount is sent independently of LineSegments, and nothing on the managed side
        /// checks that the two agree.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int StartPointListMeasurement(UInt32 CID, int SPU, int SegmentCount, TSegmentList LineSegments, int RealTime);

        /// <summary>
        /// Same arguments as StartPointListMeasurement plus a trailing IsFirst flag, which crosses
        /// as a four-byte BOOL.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int StartPointListMeasurementDirect(UInt32 CID, int SPU, int SegmentCount, TSegmentList LineSegments, int RealTime, bool IsFirst);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int GetPointListSpectrum(UInt32 CID, int Index, TRTSpectrumHeaderRec SpectrumBuf, int BufSize);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int GetPointListSpectrumDirect(UInt32 CID, int Index, TRTSpectrumHeaderRec SpectrumBuf, int BufSize);

        /// <summary>
        /// ResultBuf uses VBByRefStr, so the native side receives an ANSI buffer sized from the
        /// string passed in, and the text is copied back into a new string afterwards. Initialise
        /// ResultBuf with at least ResultBufSize characters, for example new string(' ', 4096) with
        /// ResultBufSize 4096.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int QuantifyPointListSpectrum(UInt32 CID, int Index, string MethodName, string Params, 
            [MarshalAs(UnmanagedType.VBByRefStr)] ref string ResultBuf, int ResultBufSize, TRTSpectrumHeaderRec SpectrumBuf, int BufSize);

        /// <summary>
        /// Buffer is passed as a 32-bit integer value, not as an array or pointer, and FileName
        /// goes as an ANSI string.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int SavePointListSpectrum(UInt32 CID, int Buffer, string FileName);

        /// <summary>
        /// PixelTimes is a blittable int array, so it is pinned and passed as a pointer to its
        /// first element. Nothing ties FeatureCount to PixelTimes.Length, so the caller keeps them
        /// consistent.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int StartFeatureListMeasurement(UInt32 CID, int SPU, int FeatureCount, TFeatureDataList Features, int[] PixelTimes);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int GetFeatureListSpectrum(UInt32 CID, int Index, TRTSpectrumHeaderRec SpectrumBuf, int BufSize);

        /// <summary>
        /// ResultBuf follows the same VBByRefStr sizing rule as in QuantifyPointListSpectrum.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int QuantifyFeatureListSpectrum(UInt32 CID, int Index, string MethodName, string Params, [MarshalAs(UnmanagedType.VBByRefStr)] ref string ResultBuf, int ResultBufSize, TRTSpectrumHeaderRec SpectrumBuf, int BufSize);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int SaveFeatureListSpectrum(UInt32 CID, int Buffer, string FileName);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int SetSEMData(uint CID, double Magnification, double HighVoltage, double WorkingDistance);

        /// <summary>
        /// These getters use ref rather than out, so C# requires each variable to be assigned
        /// before the call even though the native side may replace its value. The same applies to
        /// the other ref-based SEM getters.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int GetSEMData(uint CID, ref double Magnification, ref double HighVoltage, ref double WorkingDistance);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int GetSEMBCData(uint CID, ref double Brightness, ref double Contrast);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int SetSEMBCData(uint CID, double Brightness, double Contrast);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int GetSEMProbeCurrent(uint CID, ref double ProbeCurrent);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int SetSEMProbeCurrent(uint CID, double ProbeCurrent);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int GetSEMSpotSize(uint CID, ref double SpotSize);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int SetSEMSpotSize(uint CID, double SpotSize);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int SetSEMDetector(uint CID, int Channel, string DetectorName);

        /// <summary>
        /// DetectorName uses VBByRefStr, so pass a string of at least BufSize characters to give
        /// the native side room to write the name.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)] 
        public static extern int GetSEMDetector(uint CID, int Channel, [MarshalAs(UnmanagedType.VBByRefStr)] ref string DetectorName, int BufSize);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int SetSEMStageData(uint CID, double XPos, double YPos, double ZPos, double Tilt, double Rotation);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int GetSEMStageData(uint CID, ref double XPos, ref double YPos, ref double ZPos, ref double Tilt, ref double Rotation);

        /// <summary>
        /// Ten ref doubles arrive in min/max pairs for X, Y, Z, tilt and rotation, and each must be
        /// assigned before the call. Because all ten share one type, passing them in the wrong
        /// order compiles without error and mixes up the axes.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)] 
        public static extern int GetSEMStageRange(uint CID, ref double Xmin, ref double Xmax, ref double Ymin, ref double Ymax, ref double Zmin, ref double Zmax, ref double Tmin, ref double Tmax, ref double Rmin, ref double Rmax);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int GetSEMStageState(uint CID, ref int State);

        /// <summary>
        /// Capabilities here, and Info in GetSEMInfo, follow the VBByRefStr rule: the string passed
        /// in must already hold at least BufSize characters.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)] 
        public static extern int GetSEMCapabilities(uint CID, [MarshalAs(UnmanagedType.VBByRefStr)] ref string Capabilities, int BufSize);

        [DllImport(rtdll, CharSet = CharSet.Ansi)] 
        public static extern int GetSEMInfo(uint CID, [MarshalAs(UnmanagedType.VBByRefStr)] ref string Info, int BufSize);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int SetSEMExternalOn(uint CID);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int SetSEMExternalOff(uint CID);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int ResetSEMCommunication(uint CID);

        /// <summary>
        /// Each of the three flags is marshaled as a four-byte BOOL.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int SwitchSEMOff(uint CID, bool HVOff, bool BeamCurrentOff, bool BeamBlank);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EDSSetDetectorPosition(uint CID, int Detector, int Position);

        /// <summary>
        /// Position is out, so unlike the ref-based SEM getters, no initial value is needed or
        /// sent.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EDSGetDetectorPosition(uint CID, int Detector, out int Position);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int HyMapStart(uint CID, int SPU, int PixelTime, int RealTime);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int HyMapStartEx(uint CID, int SPU, int PixelTime, int RealTime, TFeatureData Region);

        /// <summary>
        /// Unlike HyMapStart and HyMapStartEx, this takes no RealTime argument. Profile is sent as
        /// an ANSI string after the Region.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int HyMapStartWithProfile(uint CID, int SPU, int PixelTime, TFeatureData Region, string Profile);

        /// <summary>
        /// Profiles is a VBByRefStr, so the string passed in must hold at least BufSize characters.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDGetAcquisitionProfiles(uint CID, [MarshalAs(UnmanagedType.VBByRefStr)] ref string Profiles, int BufSize);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDSelectAcquisitionProfile(uint CID, string Profile);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDStartAcquisition(uint CID);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDStartAcquisitionWithProfile(uint CID, string Profile);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDStopAcquisition(uint CID);

        /// <summary>
        /// All five results are out parameters, so one call returns the current line, both
        /// percentages and both running flags. The two flags come back as four-byte BOOLs.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDGetAcquisitionState(uint CID, out int CurrentLine, out int PercentReady, out int IndexingPercentReady, out bool AcquisitionRunning, out bool IndexingRunning);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDSaveToFile(uint CID, string FileName, bool WithEdx, bool WithPatterns);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDExportData(uint CID, string BaseFileName, int ExportOptions);

        /// <summary>
        /// The caller allocates and frees Buffer, for example with Marshal.AllocHGlobal. BufferSize
        /// goes in as its byte size and may change on return, and the marshaler does no bounds
        /// checking on the raw pointer.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDExportDataBuffer(uint CID, IntPtr Buffer, ref int BufferSize, int ExportOptions);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDExportResults(uint CID, string BaseFileName);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDGetDetectorPosition(uint CID, out double Position);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDSetDetectorPosition(uint CID, double Position, double Speed);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDStartCalibration(uint CID, TRTEBSDCalibSettings Settings);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDStopCalibration(uint CID);

        /// <summary>
        /// All three values are out, so none needs initialising. Running comes back as a four-byte
        /// BOOL.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDGetCalibrationState(uint CID, out int CurrentLine, out int PercentReady, out bool Running);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDSaveEBSPImageFromPosition(uint CID, string aBaseFilename, int X, int Y);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDSetExposureTime(uint CID, int ExposureTime);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDGetExposureTime(uint CID, out int ExposureTime);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDGetImageConfiguration(uint CID, out int Width, out int Height);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDGetCameraConfiguration(uint CID, out int Width, out int Height);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDSetGain(uint CID, int Value);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDGetGain(uint CID, out int Value);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDGetTilt(uint CID, out double Value);

        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDGetAvailablePatternFormatCount(uint CID, out int Count);

        /// <summary>
        /// FormatIndex is a plain int with no managed range check, so any value reaches the native
        /// side unchanged. EBSDGetAvailablePatternFormatCount is the declared way to obtain the
        /// count of formats.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDGetAvailablePatternFormat(uint CID, int FormatIndex, out int Width, out int Height);
        
        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDSetPatternFormat(uint CID, int FormatIndex);

        /// <summary>
        /// Value crosses as a four-byte BOOL.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDSetPattern16bitMode(uint CID, bool Value);

        /// <summary>
        /// Time is out, so the variable need not be assigned before the call.
        /// </summary>
        [DllImport(rtdll, CharSet = CharSet.Ansi)]
        public static extern int EBSDGetEstimatedMappingTime(uint CID, out int Time);
    }
}
