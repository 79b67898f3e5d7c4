using System;
using System.Runtime.Serialization;

using callerel.datatypes.coordsys;
using callerel.generics.intervals;

namespace callerel.datatypes.geometry
{
    /// <summary>
    /// A 3D volume: a map grid with NumK samples per trace, sample k at depth or time
    /// GeoZStart + k * ZInterval. Sample indices run 0..NumK-1.
    /// </summary>
    [DataContract]
    public class VolumeGeometry
    {
        [DataMember]
        private GridGeometry m_gridGeom;
        [DataMember]
        private int m_numK;
        [DataMember]
        private double m_geoZStart;
        [DataMember]
        private double m_zInterval;
        [DataMember]
        private SeismicZUnit m_zUnit;

        public VolumeGeometry(GridGeometry grid, int numK, double geoZStart, double zInterval, SeismicZUnit zUnit)
        {
            m_gridGeom = grid;
            m_numK = numK;
            m_geoZStart = geoZStart;
            m_zInterval = zInterval;
            m_zUnit = zUnit;
        }

        /// <summary>
        /// A copy of other (the grid and units, which do not change, are shared).
        /// </summary>
        public VolumeGeometry(VolumeGeometry other)
            : this(other.m_gridGeom, other.m_numK, other.m_geoZStart, other.m_zInterval, other.m_zUnit)
        {
        }

        public GridGeometry GridGeom
        {
            get { return m_gridGeom; }
        }

        /// <summary>
        /// The number of samples per trace.
        /// </summary>
        public int NumK
        {
            get { return m_numK; }
        }

        /// <summary>
        /// The depth or time of sample 0.
        /// </summary>
        public double GeoZStart
        {
            get { return m_geoZStart; }
        }

        /// <summary>
        /// The sample interval.
        /// </summary>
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

        /// <summary>
        /// The nearest sample index of depth or time z, (z - GeoZStart) / ZInterval rounded.
        /// It is not clamped: z outside the volume gives an index outside KGridRange.
        /// </summary>
        public int GeoToKIndex(double z)
        {
            return (int)Math.Floor((z - m_geoZStart) / m_zInterval + 0.5);
        }
    }
}
