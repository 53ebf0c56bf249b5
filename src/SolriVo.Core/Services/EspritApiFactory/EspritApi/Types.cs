using System.Runtime.InteropServices;

namespace SolriVo.Core.Services.EspritApiFactory.EspritApi.Types
{
    /// <summary>
    /// Pack = 1 removes all padding, so changing any field's type or order shifts the offset of
    /// every later field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TFeatureData
    {
        public int SegmentCount;
        public TSegmentList Segments;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TFeatureDataList
    {
        public TFeatureData[] FeatureDatas;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TOpenClientOptions
    {
        public int Version;
        public int GUIMode;
        /// <summary>
        /// A bool without MarshalAs marshals as a 4-byte Win32 BOOL in a struct.
        /// </summary>
        public bool StartNew;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TPoint
    {
        public int X;
        public int Y;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TPointArray
    {
        public TPoint[] Points;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TPointerArray
    {
        public TRTSpectrumHeaderRec[] Pointers;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TRTCalibResults
    {
        public int Version;

        // Calibration values after calibration
        public double CalibLin;         // energy per channel
        public double CalibAbs;         // zero-offset
        public double FWHM;             // Mn-Kalpha width
        public double Fano;             // calculated Fano-factor
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TRTCalibSettings
    {
        public int Version;

        // Calibration settings supplied by caller
        public int Element1;
        /// <summary>
        /// A string field without MarshalAs marshals as a pointer, not inline characters, so it
        /// takes pointer-size bytes in the layout.
        /// </summary>
        public string Line1;
        public double Energy1;          // first calibration energy in eV

        public int Element2;
        public string Line2;
        public double Energy2;          // second calibration energy in eV

        public int MaxTime;             // timeout in sec

        public bool ShowProgress;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TRTEBSDCalibSettings
    {
        public int TiltAngle;
        public int TiltAzimuthAngle;
        public int ScanRotation;
        public int WD;
        public int DetectorAxis;
        public int DetectorTilt;
        public int PhosphorSize;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct TRTHardwareConfiguration
    {
        /// <summary>
        /// Laid out inline as four 32-bit ints, 16 bytes in total.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.I4)]
        public int[] EDSDetector;
        /// <summary>
        /// I1 makes these bools one byte each instead of the 4-byte default.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool EBSD;
        [MarshalAs(UnmanagedType.I1)]
        public bool Raster;
        public int XrayTubes;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TRTImageInfoEx
    {
        public int Magnification;	        // Microscope Magnification
        public double PixelSizeX;		    // Pixel X size [mm]
        public double PixelSizeY;		    // Pixel Y size [mm]
        public double HighVoltage;		    // HV
        public double WorkingDistance;     // WD
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TRTSpectrometerRanges
    {
        /// <summary>
        /// Both arrays are inline blocks of eight 32-bit ints, 32 bytes each.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.I4)]
        public int[] MaxEnergy;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.I4)]
        public int[] PulseThroughPut;
        public int EnergyIndexCount;
        public int PulseIndexCount;
    }

    /// <summary>
    /// Identifier has no CharSet, so it is an inline 25-byte ANSI buffer that holds at most 24
    /// characters plus the terminator. Version follows it directly at offset 25.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TRTSpectrumHeaderRec
    {
        /// <summary>
        /// Spectrum header. Contains all spectrum information except spectrum pulses.
        /// Identifier is an identifier.
        /// Version is the header version.
        /// Size is the sizeof the spectrum header.
        /// DateTime is the time when measurement starts.
        /// ChannelCount is the number of channels in the spectrum.
        /// ChannelOffset is the offset of the first channel.
        /// CalibrationAbs is a value for the absolute energy of the first channel.
        /// CalibrationLin is a value for the keV per channel.
        /// RealTime.
        /// LifeTime is the real measurement time.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 25)]
        public string Identifier;
        public int Version;
        public int Size;
        public double DateTime;
        public int ChannelCount;
        public int ChannelOffset;
        public double CalibrationAbs;
        public double CalibrationLin;
        public double SigmaAbs;
        public double SigmaLin;
        public int RealTime;
        public int LifeTime;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TSegment
    {
        public int Y;
        public int XStart;
        public int XCount;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TSegmentList
    {
        public TSegment[] Segments;
    }
}
