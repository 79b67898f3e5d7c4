using System;

using callerel.datatypes.coordsys;
using callerel.generics.intervals;

namespace callerel.datatypes.geometry
{
    /// <summary>
    /// A 2D seismic section: a path on the map with NumK samples per trace, sample k at depth
    /// or time GeoZStart + k * ZInterval.
    /// </summary>
    public class Section2DGeometry
    {
        private readonly Path2DGeometry m_pathGeom;
        private readonly int m_numK;
        private readonly double m_geoZStart;
        private readonly double m_zInterval;
        private readonly SeismicZUnit m_zUnit;

        public Section2DGeometry(Path2DGeometry path, int numK, double geoZStart, double zInterval, SeismicZUnit zUnit)
        {
            m_pathGeom = path;
            m_numK = numK;
            m_geoZStart = geoZStart;
            m_zInterval = zInterval;
            m_zUnit = zUnit;
        }

        public Path2DGeometry PathGeom
        {
            get { return m_pathGeom; }
        }

        public int NumK
        {
            get { return m_numK; }
        }

        public double GeoZStart
        {
            get { return m_geoZStart; }
        }

        public double ZInterval
        {
            get { return m_zInterval; }
        }

        public SeismicZUnit zUnit
        {
            get { return m_zUnit; }
        }

        /// <summary>
        /// 0..NumK-1.
        /// </summary>
        public Interval<int> KGridRange()
        {
            return new Interval<int>(0, m_numK - 1);
        }
    }
}
