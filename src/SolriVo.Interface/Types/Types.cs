using System.Runtime.InteropServices;

namespace SolriVo.Interface.Types
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ImageInfo
    {
        public int Magnification;           // Microscope Magnification
        public double PixelSizeX;           // Pixel X size [mm]
        public double PixelSizeY;           // Pixel Y size [mm]
        public double HighVoltage;          // HV
        public double WorkingDistance;      // WD
    }

    /// <summary>
    /// A spectrum: the header of the native record and its channel counts.
    /// </summary>
    public class XRaySpectrum
    {
        public string Identifier { get; set; }
        public int Version { get; set; }
        public int Size { get; set; }
        public double DateTime { get; set; }
        public int ChannelCount { get; set; }
        public int ChannelOffset { get; set; }
        public double CalibrationAbs { get; set; }
        public double CalibrationLin { get; set; }
        public double SigmaAbs { get; set; }
        public double SigmaLin { get; set; }
        public int RealTime { get; set; }
        public int LifeTime { get; set; }
        public int[] ChannelData { get; set; }
    }

    /// <summary>
    /// A point of the image where a spectrum is measured.
    /// </summary>
    public class XRayCoordinate
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
}
