using System;

using callerel.datatypes.coordsys;
using callerel.generics.intervals;

namespace callerel.datatypes.geometry
{
    /// <summary>
    /// A 3D volume with a fourth axis (frequency): NumM values per sample, value m at
    /// GeoWStart + m * WInterval. Indices along the fourth axis run 0..NumM-1.
    /// </summary>
    public class Volume4DGeometry
    {
        private readonly VolumeGeometry m_volGeom;
        private readonly int m_numM;
        private readonly double m_geoWStart;
        private readonly double m_wInterval;
        private readonly SeismicZUnit m_wUnit;

        public Volume4DGeometry(VolumeGeometry volGeom, int numM, double geoWStart, double wInterval, SeismicZUnit wUnit)
        {
            m_volGeom = volGeom;
            m_numM = numM;
            m_geoWStart = geoWStart;
            m_wInterval = wInterval;
            m_wUnit = wUnit;
        }

        public VolumeGeometry VolGeom
        {
            get { return m_volGeom; }
        }

        /// <summary>
        /// The number of values along the fourth axis.
        /// </summary>
        public int NumM
        {
            get { return m_numM; }
        }

        public double GeoWStart
        {
            get { return m_geoWStart; }
        }

        public double WInterval
        {
            get { return m_wInterval; }
        }

        public SeismicZUnit wUnit
        {
            get { return m_wUnit; }
        }

        /// <summary>
        /// 0..NumM-1.
        /// </summary>
        public Interval<int> MGridRange()
        {
            return new Interval<int>(0, m_numM - 1);
        }
    }
}
