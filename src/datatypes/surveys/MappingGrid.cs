/*
 * Holds one mapping grid: its grid geometry, identity, gridding parameters and the wrapping
 * polygon of boundary vertices, exposed through IMappingGrid. Every property except zUnit and
 * GeoObjType is a plain field wrapper. Setting Geometry derives nothing, so the AABB and OBB must
 * be assigned separately. The IBoxed members GetDistanceSquared, Min and Max all go through
 * m_aabb, so spatial queries use only the axis-aligned box and never the polygon or the oriented
 * box.
 */
using callerel.datatypes.geometry;
using callerel.datatypes.surveys;
using callerel.datatypes.coordsys;

namespace callerel.datatypes.surveys
{
    public class MappingGrid : IMappingGrid
    {
        // overrides for IGeoObj

        protected GridGeometry m_geom;
        protected GeoRect m_aabb;
        protected OrientedBox m_obb;
        /// <summary>
        /// Boundary vertices in the order stored; the interpretation reader fills them as X, Y
        /// pairs of doubles.
        /// </summary>
        protected GeoPoint[] m_wrappingPolygon;
        protected float m_datum;
        protected int m_ID;
        protected string m_strID;
        protected string m_name;
        /// <summary>
        /// Nothing in this class assigns it, and zUnit has no setter.
        /// </summary>
        protected SeismicZUnit.ZUnit m_zunit;

        //overrides for IMappingGrid types

        private MappingGridParams m_params;
        
        //override from IGeoObj
        public GridGeometry Geometry
        {
            get { return m_geom; }
            set { m_geom = value; }
        }

        /// <summary>
        /// Stores and returns the caller's array reference as is.
        /// </summary>
        public GeoPoint[] WrappingPolygon
        {
            get { return m_wrappingPolygon; }
            set { m_wrappingPolygon = value; }
        }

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
            get { return m_obb; }
            set { m_obb = value; }
        }

        public SeismicZUnit.ZUnit zUnit
        {
            get { return m_zunit; }
        }

        public GeoObjEnum GeoObjType
        {
            // Fixed for this type, so callers can tell a mapping grid from other geo objects
            // without casting.
            get { return GeoObjEnum.MappingGrid; }
        }

        public MappingGridParams Params
        {
            get { return m_params; }
            set { m_params = value; }
        }

        #region IBoxed Members

        /// <summary>
        /// Distance is measured to the axis-aligned box only, not to the wrapping polygon or the
        /// oriented box.
        /// </summary>
        public double GetDistanceSquared(double[] point)
        {
            return m_aabb.GetDistanceSquared(point);
        }

        public double[] Max
        {
            get { return m_aabb.Max; }
            // Setting Max or Min writes straight into the stored AABB.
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
