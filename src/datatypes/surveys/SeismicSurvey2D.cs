/*
 * Describes a 2D seismic survey: a path geometry with per-trace mini headers, processing versions,
 * a wavelet match and identifying names. Bounding boxes, distances, Min and Max are all answered
 * from the path geometry. m_geom must therefore be set through MainGeometry before any of them is
 * used. The AABB and OBB setters ignore their value.
 */
using callerel.datatypes;
using callerel.datatypes.coordsys;
using callerel.datatypes.geometry;
using callerel.datatypes.seismic;
using System;
using System.Collections.Generic;

namespace callerel.datatypes.surveys
{
    public class SeismicSurvey2D : ISeismicSurvey2D
    {
        protected Path2DGeometry m_geom;

        public double TraceIndexToParametricDistance(double traceIndex)
        {
            return Double.NaN;
        }

        public double ParametricDistanceToTraceIndex(double parametricDistance)
        {
            // Converts through the path's parametric form, returning a path index as a double.
            return m_geom.ParametricPath.DistToPathIndex(parametricDistance);
        }

        public bool LoadedOriginalGeometry
        {
            get
            {
                // True when the path has fewer points than there are trace headers; throws if
                // either m_geom or the trace header array is unset.
                return m_geom.NumPoints < TraceHeaders.Length;
            }
        }



        #region ISeismicSurvey2D Members

        protected int m_activeVersion;
        protected List<VersionRecord> m_mainVersions;
        protected WaveletMatch m_waveMatch;

        public MiniTraceHeader2D[] TraceHeaders { get => m_traceHeaders; set => m_traceHeaders = value; }
        protected MiniTraceHeader2D[] m_traceHeaders;

        public Path2DGeometry MainGeometry
        {
            get
            {
                return m_geom;
            }

            set
            {
                m_geom = value;
            }
        }

        public int ActiveVersion
        {
            get
            {
                return m_activeVersion;
            }

            set
            {
                m_activeVersion = value;
            }
        }

        public List<VersionRecord> MainVersions
        {
            get
            {
                return m_mainVersions;
            }

            set
            {
                m_mainVersions = value;
            }
        }

        public WaveletMatch MatchParams
        {
            get
            {
                return m_waveMatch;
            }

            set
            {
                m_waveMatch = value;
            }
        }

        #endregion

        #region ISeismicSurvey Members

        /// <summary>
        /// Computed from the geometry on every read; the setter discards its value, so the box
        /// always follows the path.
        /// </summary>
        public GeoRect AABB
        {
            get
            {
                return m_geom.AABB;
            }
            set
            {
                // do nothing
            }
        }

        protected float m_datum;
        public float Datum
        {
            get
            {
                return m_datum;
            }
            set
            {
                m_datum = value;
            }
        }

        protected int m_ID;
        public int ID
        {
            get
            {
                return m_ID;
            }
            set
            {
                m_ID = value;
            }
        }

        protected string m_strID;
        public string StrID
        {
            get
            {
                return m_strID;
            }
            set
            {
                m_strID = value;
            }
        }

        protected string m_name;
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        protected callerel.datatypes.coordsys.SeismicZUnit.ZUnit m_zunit;

        public OrientedBox OBB
        {
            get
            {
                return m_geom.OBB;
            }
            set
            {
            }
        }

        /// <summary>
        /// Only a getter is offered; m_zunit is protected, so a derived type sets it.
        /// </summary>
        public SeismicZUnit.ZUnit zUnit
        {
            get { return m_zunit; }
        }

        #endregion

        public GeoObjEnum GeoObjType
        {
            get
            {
                return GeoObjEnum.SeismicSurvey2D;
            }
        }

        /// <summary>
        /// Measures against the path's bounding box rather than the line itself.
        /// </summary>
        public double GetDistanceSquared(double[] point)
        {
            return this.AABB.GetDistanceSquared(point);
        }

        protected string m_vintageName;
        public string VintageName
        {
            get
            {
                return m_vintageName;
            }
            set
            {
                m_vintageName = value;
            }
        }

        #region IBoxed Members

        /// <summary>
        /// Min and Max read and write the corner arrays of the box that AABB returns.
        /// </summary>
        public double[] Max
        {
            get
            {
                return this.AABB.Max;
            }
            set
            {
                this.AABB.Max = value;
            }
        }

        public double[] Min
        {
            get
            {
                return this.AABB.Min;
            }
            set
            {
                this.AABB.Min = value;
            }
        }

        #endregion
    }

}
