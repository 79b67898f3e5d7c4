using System;
using System.Runtime.Serialization;

using callerel.datatypes.coordsys;
using callerel.generics.intervals;

namespace callerel.datatypes.geometry
{
    /// <summary>
    /// A regular, possibly rotated, map grid: NumI inlines from IStart by NumJ crosslines from
    /// JStart. Grid position (IStart, JStart) sits at world (X, Y). Moving one index along I
    /// moves XInterval along the I axis, which points Angle degrees counter-clockwise from
    /// world X; moving one index along J moves YInterval along the J axis, 90 degrees further
    /// on. So
    ///   x = X + (i - IStart) * XInterval * cos(Angle) - (j - JStart) * YInterval * sin(Angle)
    ///   y = Y + (i - IStart) * XInterval * sin(Angle) + (j - JStart) * YInterval * cos(Angle)
    /// </summary>
    [DataContract]
    [KnownType(typeof(CTCoordSysStrings))]
    [KnownType(typeof(StockLengthUnit))]
    public class GridGeometry
    {
        /// <summary>
        /// How grid positions are tested in GridPtInRange. NoCorners: only the grid's own nodes
        /// (IStart..IEnd by JStart..JEnd) count as in range.
        /// </summary>
        public enum GeoCornerType
        {
            NoCorners = 0
        }

        [DataMember]
        private int m_numI;
        [DataMember]
        private int m_numJ;
        [DataMember]
        private int m_iStart;
        [DataMember]
        private int m_jStart;
        [DataMember]
        private double m_x;
        [DataMember]
        private double m_y;
        [DataMember]
        private double m_xInterval;
        [DataMember]
        private double m_yInterval;
        [DataMember]
        private double m_angle;
        [DataMember]
        private double m_datum;
        [DataMember]
        private ICoordSysInfo m_coordSys;
        [DataMember]
        private ILengthUnit m_xyUnit;

        /// <summary>
        /// The full description: size, start indices, world origin, spacing along I and J,
        /// rotation in degrees, datum, coordinate system and XY unit (both may be null).
        /// </summary>
        public GridGeometry(int numI, int numJ, int startI, int startJ, double x, double y,
                            double xInterval, double yInterval, double angle, double datum,
                            ICoordSysInfo coordSys, ILengthUnit xyUnit)
        {
            m_numI = numI;
            m_numJ = numJ;
            m_iStart = startI;
            m_jStart = startJ;
            m_x = x;
            m_y = y;
            m_xInterval = xInterval;
            m_yInterval = yInterval;
            m_angle = angle;
            m_datum = datum;
            m_coordSys = coordSys;
            m_xyUnit = xyUnit;
        }

        /// <summary>
        /// A grid whose indices start at 0.
        /// </summary>
        public GridGeometry(int numI, int numJ, double x, double y, double xInterval, double yInterval,
                            double angle, double datum, ICoordSysInfo coordSys, ILengthUnit xyUnit)
            : this(numI, numJ, 0, 0, x, y, xInterval, yInterval, angle, datum, coordSys, xyUnit)
        {
        }

        /// <summary>
        /// A grid from its extents, J before I: xMin..xMax is the span of the first to the last
        /// inline along the I axis and yMin..yMax that of the first to the last crossline along
        /// the J axis; the origin is (xMin, yMin). A single inline (or crossline) gets spacing 0.
        /// </summary>
        public GridGeometry(int numJ, int numI, int startJ, int startI, double xMin, double xMax,
                            double yMax, double angle, double yMin)
            : this(numI, numJ, startI, startJ, xMin, yMin,
                   numI > 1 ? (xMax - xMin) / (numI - 1) : 0.0,
                   numJ > 1 ? (yMax - yMin) / (numJ - 1) : 0.0,
                   angle, 0.0, null, null)
        {
        }

        /// <summary>
        /// A grid with unit spacing from its size, start indices (rounded to the nearest
        /// index), origin and rotation.
        /// </summary>
        public GridGeometry(int numI, int numJ, double startI, double startJ, double x, double y, double angle)
            : this(numI, numJ, (int)Math.Round(startI), (int)Math.Round(startJ), x, y, 1.0, 1.0, angle, 0.0, null, null)
        {
        }

        public int NumI
        {
            get { return m_numI; }
        }

        public int NumJ
        {
            get { return m_numJ; }
        }

        public int IStart
        {
            get { return m_iStart; }
        }

        public int JStart
        {
            get { return m_jStart; }
        }

        /// <summary>
        /// The last inline index, IStart + NumI - 1.
        /// </summary>
        public int IEnd
        {
            get { return m_iStart + m_numI - 1; }
        }

        /// <summary>
        /// The last crossline index, JStart + NumJ - 1.
        /// </summary>
        public int JEnd
        {
            get { return m_jStart + m_numJ - 1; }
        }

        /// <summary>
        /// World X of (IStart, JStart).
        /// </summary>
        public double X
        {
            get { return m_x; }
        }

        /// <summary>
        /// World Y of (IStart, JStart).
        /// </summary>
        public double Y
        {
            get { return m_y; }
        }

        /// <summary>
        /// The distance between neighbouring inlines (the step along I).
        /// </summary>
        public double XInterval
        {
            get { return m_xInterval; }
        }

        /// <summary>
        /// The distance between neighbouring crosslines (the step along J).
        /// </summary>
        public double YInterval
        {
            get { return m_yInterval; }
        }

        /// <summary>
        /// The rotation of the I axis from world X, in degrees counter-clockwise.
        /// </summary>
        public double Angle
        {
            get { return m_angle; }
        }

        public double Datum
        {
            get { return m_datum; }
        }

        public ICoordSysInfo CoordSys
        {
            get { return m_coordSys; }
        }

        public ILengthUnit CurXYUnit
        {
            get { return m_xyUnit; }
        }

        /// <summary>
        /// The map from grid indices (i, j) to world (x, y), as given in the class summary.
        /// </summary>
        public AffineTransform2D GridToGeoMatrix
        {
            get
            {
                double rad = m_angle * Math.PI / 180.0;
                double cos = Math.Cos(rad), sin = Math.Sin(rad);
                double m11 = m_xInterval * cos, m12 = -m_yInterval * sin;
                double m21 = m_xInterval * sin, m22 = m_yInterval * cos;
                return new AffineTransform2D(m11, m12, m21, m22,
                                             m_x - m11 * m_iStart - m12 * m_jStart,
                                             m_y - m21 * m_iStart - m22 * m_jStart);
            }
        }

        /// <summary>
        /// IStart..IEnd.
        /// </summary>
        public Interval<int> IGridRange()
        {
            return new Interval<int>(m_iStart, IEnd);
        }

        /// <summary>
        /// JStart..JEnd.
        /// </summary>
        public Interval<int> JGridRange()
        {
            return new Interval<int>(m_jStart, JEnd);
        }

        /// <summary>
        /// Whether (i, j) is a position of the grid, tested as corners says.
        /// </summary>
        public bool GridPtInRange(int i, int j, GeoCornerType corners)
        {
            switch (corners)
            {
                case GeoCornerType.NoCorners:
                    return i >= m_iStart && i <= IEnd && j >= m_jStart && j <= JEnd;
                default:
                    throw new ArgumentOutOfRangeException("corners");
            }
        }
    }
}
