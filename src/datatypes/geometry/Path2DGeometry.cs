using System;

using callerel.datatypes.coordsys;
using callerel.generics.intervals;

namespace callerel.datatypes.geometry
{
    /// <summary>
    /// The map path of a 2D line: its points in order (point n is at path index n), datum,
    /// coordinate system and XY unit.
    /// </summary>
    public class Path2DGeometry
    {
        private readonly GeoPoint[] m_pts;
        private readonly double m_datum;
        private readonly ICoordSysInfo m_coordSys;
        private readonly ILengthUnit m_xyUnit;
        private readonly ParametricPath m_parametricPath;

        public Path2DGeometry(GeoPoint[] pts, double datum, ICoordSysInfo coordSys, ILengthUnit xyUnit)
        {
            m_pts = (GeoPoint[])pts.Clone();
            m_datum = datum;
            m_coordSys = coordSys;
            m_xyUnit = xyUnit;
            m_parametricPath = new ParametricPath(m_pts);
        }

        public ICoordSysInfo CoordSys
        {
            get { return m_coordSys; }
        }

        public ILengthUnit CurXYUnit
        {
            get { return m_xyUnit; }
        }

        public double Datum
        {
            get { return m_datum; }
        }

        /// <summary>
        /// The number of path points.
        /// </summary>
        public int NumPoints
        {
            get { return m_pts.Length; }
        }

        /// <summary>
        /// The path points as given.
        /// </summary>
        public GeoPoint[] OriginalPts
        {
            get { return m_pts; }
        }

        /// <summary>
        /// The path parameterised by distance along it.
        /// </summary>
        public ParametricPath ParametricPath
        {
            get { return m_parametricPath; }
        }

        /// <summary>
        /// The smallest axis-aligned rectangle holding every point.
        /// </summary>
        public GeoRect AABB
        {
            get
            {
                double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
                foreach (GeoPoint p in m_pts)
                {
                    minX = Math.Min(minX, p.X);
                    minY = Math.Min(minY, p.Y);
                    maxX = Math.Max(maxX, p.X);
                    maxY = Math.Max(maxY, p.Y);
                }
                return new GeoRect(new Interval<double>(minX, maxX), new Interval<double>(minY, maxY));
            }
        }

        /// <summary>
        /// The box holding every point, aligned with the line from the first to the last point
        /// (axis-aligned when those coincide).
        /// </summary>
        public OrientedBox OBB
        {
            get
            {
                GeoPoint first = m_pts[0], last = m_pts[m_pts.Length - 1];
                double dx = last.X - first.X, dy = last.Y - first.Y;
                double len = Math.Sqrt(dx * dx + dy * dy);
                double cos = len > 0.0 ? dx / len : 1.0, sin = len > 0.0 ? dy / len : 0.0;
                // Local frame: u along the line, v to its left, origin at the first point.
                double minU = double.MaxValue, minV = double.MaxValue, maxU = double.MinValue, maxV = double.MinValue;
                foreach (GeoPoint p in m_pts)
                {
                    double u = (p.X - first.X) * cos + (p.Y - first.Y) * sin;
                    double v = -(p.X - first.X) * sin + (p.Y - first.Y) * cos;
                    minU = Math.Min(minU, u);
                    minV = Math.Min(minV, v);
                    maxU = Math.Max(maxU, u);
                    maxV = Math.Max(maxV, v);
                }
                AffineTransform2D toWorld = new AffineTransform2D(cos, -sin, sin, cos, first.X, first.Y);
                return new OrientedBox(new GeoRect(new Interval<double>(minU, maxU), new Interval<double>(minV, maxV)), toWorld);
            }
        }

        /// <summary>
        /// The valid path (trace) indices, 0..NumPoints-1.
        /// </summary>
        public Interval<int> IndexRange()
        {
            return new Interval<int>(0, m_pts.Length - 1);
        }
    }

    /// <summary>
    /// A polyline parameterised by distance along it, from 0 at the first point to Length at
    /// the last.
    /// </summary>
    public class ParametricPath
    {
        private readonly double[] m_cumDist;

        public ParametricPath(GeoPoint[] pts)
        {
            m_cumDist = new double[pts.Length];
            for (int n = 1; n < pts.Length; n++)
            {
                double dx = pts[n].X - pts[n - 1].X, dy = pts[n].Y - pts[n - 1].Y;
                m_cumDist[n] = m_cumDist[n - 1] + Math.Sqrt(dx * dx + dy * dy);
            }
        }

        /// <summary>
        /// The distance along the path from the first point to the last.
        /// </summary>
        public double Length
        {
            get { return m_cumDist.Length == 0 ? 0.0 : m_cumDist[m_cumDist.Length - 1]; }
        }

        /// <summary>
        /// The fractional path index at distance d along the path, interpolated linearly within
        /// the segment d falls in (a point repeated in place takes the later index). NaN when d
        /// is off the path (below 0, beyond Length, or an empty path).
        /// </summary>
        public double DistToPathIndex(double d)
        {
            int n = m_cumDist.Length;
            if (n == 0 || double.IsNaN(d) || d < 0.0 || d > Length)
            {
                return double.NaN;
            }
            if (n == 1)
            {
                return 0.0;
            }
            // First point whose distance is at or past d.
            int hi = Array.BinarySearch(m_cumDist, d);
            if (hi >= 0)
            {
                while (hi + 1 < n && m_cumDist[hi + 1] == d)
                {
                    hi++;
                }
                return hi;
            }
            hi = ~hi;
            int lo = hi - 1;
            double seg = m_cumDist[hi] - m_cumDist[lo];
            return lo + (d - m_cumDist[lo]) / seg;
        }
    }
}
