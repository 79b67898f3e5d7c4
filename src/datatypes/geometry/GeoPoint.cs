using System;
using System.Runtime.InteropServices;

namespace callerel.datatypes.geometry
{
    /// <summary>
    /// A world (map) position. Laid out as two doubles, X then Y, so arrays of points can be
    /// copied to and from raw buffers of 16 bytes per point.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GeoPoint
    {
        public double X;
        public double Y;

        public GeoPoint(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
