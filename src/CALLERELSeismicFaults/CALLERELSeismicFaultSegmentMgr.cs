using callerel.datatypes.faults;

namespace callerel.CALLERELSeismicFaults
{
    /// <summary>
    /// The fault-segment manager of one interpretation, keyed by the interpretation's name (its
    /// folder path), where the fault files named in the metadata live.
    /// </summary>
    public class CALLERELSeismicFaultSegmentMgr : IFaultSegmentMgr
    {
        private string m_interpName;

        public CALLERELSeismicFaultSegmentMgr(string interpName)
        {
            m_interpName = interpName;
        }

        public string InterpName
        {
            get { return m_interpName; }
        }
    }
}
