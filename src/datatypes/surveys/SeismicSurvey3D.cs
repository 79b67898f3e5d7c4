/*
 * Stores a 3D seismic survey: its grid geometry, main and timeslice version records, active
 * version, wavelet matching values and the IGeoObj identity. The MainGeometry setter is the only
 * member with logic. It rebuilds the oriented box from the geometry, so OBB follows every geometry
 * assignment. A later OBB assignment replaces that box until MainGeometry is set again. The
 * axis-aligned box is independent of both, and GetDistanceSquared, Min and Max all go through it.
 * The interpretation reader fills the main and timeslice lists in pairs, so index i in both refers
 * to the same stored version.
 */
using System.Collections.Generic;
using callerel.datatypes.geometry;
using callerel.datatypes.surveys;
using callerel.datatypes.coordsys;


namespace callerel.datatypes.surveys
{
    public class SeismicSurvey3D : ISeismicSurvey3D
    {
        protected GridGeometry m_geom;
        /// <summary>
        /// Both version lists start empty rather than null, so callers can add records without
        /// setting them first. The setters swap in the caller's list without copying it.
        /// </summary>
        protected List<VersionRecord> m_mainVersions = new List<VersionRecord>();
        protected List<VersionRecord> m_timesliceVersions = new List<VersionRecord>();
        /// <summary>
        /// Holds whatever Int32 was stored; no check ties it to the number of version records.
        /// </summary>
        protected int m_activeVersion;
        protected WaveletMatch m_waveMatch;

        // overrides for IGeoObj

        protected GeoRect m_aabb;
        protected OrientedBox m_obb;
        protected float m_datum;
        protected int m_ID;
        protected string m_strID;
        protected string m_name;
        protected SeismicZUnit.ZUnit m_zunit;

        // overrides for the ISeismicSurvey

        public GridGeometry MainGeometry
        {
            get { return m_geom; }
            // Assigning the geometry also replaces m_obb, so the oriented box always matches the
            // latest geometry assignment.
            set
            {
                m_geom = value;
                // The index rectangle is built from the start indices and counts, for example
                // IStart 100, JStart 200, NumI 50, NumJ 80. It is passed with GridToGeoMatrix,
                // which places it through the geometry's grid-to-geo transform.
                m_obb = new OrientedBox(new GeoRect(m_geom.IStart, m_geom.JStart, m_geom.NumI, m_geom.NumJ),
                                                     m_geom.GridToGeoMatrix);
            }
        }

        public List<VersionRecord> TimesliceVersions
        {
            get { return m_timesliceVersions; }
            set { m_timesliceVersions = value; }
        }

        public int ActiveVersion
        {
            get { return m_activeVersion; }
            set { m_activeVersion = value; }
        }

        public List<VersionRecord> MainVersions
        {
            get { return m_mainVersions; }
            set { m_mainVersions = value; }
        }

        public WaveletMatch MatchParams
        {
            get { return m_waveMatch; }
            set { m_waveMatch = value; }
        }

        //override from IGeoObj
        public GeoRect AABB
        {
            get { return m_aabb; }
            set { m_aabb = value; }
        }

        public float Datum
        {
            get { return m_datum; }
            set { m_datum = value; }
        }

        public int ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        public string StrID
        {
            get { return m_strID; }
            set { m_strID = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public OrientedBox OBB
        {
            get
            {
                return m_obb;
            }
            // Overrides the box computed by MainGeometry until the geometry is assigned again.
            set { m_obb = value; }
        }

        /// <summary>
        /// Read-only, and m_zunit is never assigned in this class.
        /// </summary>
        public SeismicZUnit.ZUnit zUnit
        {
            get { return m_zunit; }
        }

        public GeoObjEnum GeoObjType
        {
            get { return GeoObjEnum.Seismic3D; }
        }
        #region IBoxed Members

        public double GetDistanceSquared(double[] point)
        {
            // Uses the axis-aligned box, not the oriented box built from the geometry.
            return m_aabb.GetDistanceSquared(point);
        }

        public double[] Max
        {
            get { return m_aabb.Max; }
            // Writes straight into m_aabb and does not change m_obb or the geometry.
            set { m_aabb.Max = value; }
        }

        public double[] Min
        {
            get { return m_aabb.Min; }
            set { m_aabb.Min = value; }
        }

        #endregion
    }
}
