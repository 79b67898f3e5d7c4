namespace callerel.datatypes.seismic2D
{
    /// <summary>
    /// Header of one trace of a 2D line: shot and CMP numbers, deviation distance, datum
    /// elevation, the trace's gain values and its original trace number. The 64-bit metadata
    /// block stores one per trace (SeisFile2D.Io64BitMetadata); m_maxAbsAmp is the gain that
    /// turns the stored samples back into amplitudes.
    /// </summary>
    public class TraceHeader2D
    {
        private int m_shot;
        private int m_cmp;
        private double m_deviationDistance;
        private double m_datumElev;

        /// <summary>
        /// Peak absolute amplitude of the trace; stored samples are scaled against it.
        /// </summary>
        public double m_maxAbsAmp;
        public double m_RMSAmp;
        public uint m_trace;

        /// <summary>
        /// The argument order is not the order of the file: the gain comes first.
        /// </summary>
        public TraceHeader2D(double maxAbsAmp, int shot, int cmp, double deviationDistance, double datumElev, double rmsAmp, uint trace)
        {
            m_maxAbsAmp = maxAbsAmp;
            m_shot = shot;
            m_cmp = cmp;
            m_deviationDistance = deviationDistance;
            m_datumElev = datumElev;
            m_RMSAmp = rmsAmp;
            m_trace = trace;
        }

        public int Shot
        {
            get { return m_shot; }
        }

        public int CMP
        {
            get { return m_cmp; }
        }

        /// <summary>
        /// Distance of the trace off the line's path.
        /// </summary>
        public double DeviationDistance
        {
            get { return m_deviationDistance; }
        }

        public double DatumElev
        {
            get { return m_datumElev; }
        }
    }
}
