using System.Runtime.Serialization;

namespace callerel.datatypes.coordsys
{
    /// <summary>
    /// The domain of a seismic vertical axis (two-way time or depth) with the time and depth
    /// units that go with it. Either unit may be absent (null).
    /// </summary>
    [DataContract]
    [KnownType(typeof(StockLengthUnit))]
    public class SeismicZUnit
    {
        /// <summary>
        /// The vertical domains, persisted as int. TIME, TWT and tWay all name two-way time;
        /// DEPTH and TVD name true vertical depth.
        /// </summary>
        public enum ZUnit
        {
            TIME = 0,
            TWT = TIME,
            tWay = TIME,
            DEPTH = 1,
            TVD = DEPTH
        }

        [DataMember]
        private ZUnit m_unit;
        [DataMember]
        private ILengthUnit m_depthUnit;
        [DataMember]
        private SeismicTimeUnit m_timeUnit;

        /// <summary>
        /// The depth unit comes before the time unit.
        /// </summary>
        public SeismicZUnit(ZUnit u, StockLengthUnit depthUnit, SeismicTimeUnit timeUnit)
        {
            m_unit = u;
            m_depthUnit = depthUnit;
            m_timeUnit = timeUnit;
        }

        /// <summary>
        /// A domain with a time unit and no depth unit.
        /// </summary>
        public SeismicZUnit(ZUnit u, SeismicTimeUnit timeUnit)
            : this(u, null, timeUnit)
        {
        }

        public ZUnit Unit
        {
            get { return m_unit; }
        }

        public SeismicTimeUnit TimeUnit
        {
            get { return m_timeUnit; }
        }

        public ILengthUnit DepthUnit
        {
            get { return m_depthUnit; }
        }
    }
}
