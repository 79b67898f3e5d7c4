using System.Runtime.Serialization;

namespace callerel.datatypes.coordsys
{
    /// <summary>
    /// The unit of seismic time. The unit is persisted as the int of its TimeUnit value.
    /// </summary>
    [DataContract]
    public class SeismicTimeUnit
    {
        public enum TimeUnit
        {
            milliseconds = 0
        }

        [DataMember]
        private TimeUnit m_unit;

        public SeismicTimeUnit(TimeUnit u)
        {
            m_unit = u;
        }

        public TimeUnit Unit
        {
            get { return m_unit; }
        }
    }
}
