namespace callerel.datatypes.seismic
{
    /// <summary>
    /// The short trace header a 2dg geometry file keeps for each trace of a line: the distance
    /// along the line, the trace's ordinal and its trace number.
    /// </summary>
    public class MiniTraceHeader2D
    {
        private float m_distance;
        private int m_ord;
        private int m_trno;

        public MiniTraceHeader2D(float distance, int ord, int trno)
        {
            m_distance = distance;
            m_ord = ord;
            m_trno = trno;
        }

        public float Distance
        {
            get { return m_distance; }
        }

        public int Ord
        {
            get { return m_ord; }
        }

        public int TrNo
        {
            get { return m_trno; }
        }
    }
}
