using System.Runtime.Serialization;

namespace callerel.datatypes.coordsys
{
    /// <summary>
    /// A coordinate system kept as its three init strings. The strings are an opaque, ordered
    /// triple: each file format stores its own kinds of string (datum/projection/ellipsoid,
    /// projection/geographic/transform, WKT ...) and gets them back in the same order.
    /// </summary>
    [DataContract]
    public class CTCoordSysStrings : ICoordSysInfo
    {
        [DataMember]
        private string m_s1;
        [DataMember]
        private string m_s2;
        [DataMember]
        private string m_s3;

        public CTCoordSysStrings(string s1, string s2, string s3)
        {
            m_s1 = s1;
            m_s2 = s2;
            m_s3 = s3;
        }

        public void CTransJrInitStrings(ref string s1, ref string s2, ref string s3)
        {
            s1 = m_s1;
            s2 = m_s2;
            s3 = m_s3;
        }
    }
}
