using System.Runtime.InteropServices;

namespace SolriVo.Interface.Types.NativeEspritApi
{
    /// <summary>
    /// The native spectrum record: the spectrum header followed by 4096 channels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct XRaySpectrum
    {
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
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public int[] buffer;
    }

    /// <summary>
    /// The native line segment of a point list.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct XRayCoordinate
    {
        public int Y;
        public int XStart;
        public int XCount;
    }
}
