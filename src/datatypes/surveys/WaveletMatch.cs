namespace callerel.datatypes.surveys
{
    /// <summary>
    /// The matching applied to a survey's or vintage's wavelet: static shift, phase rotation and
    /// gain.
    /// </summary>
    public class WaveletMatch
    {
        private float m_staticShift;
        private float m_phase;
        private float m_gain;

        public float StaticShift
        {
            get { return m_staticShift; }
            set { m_staticShift = value; }
        }

        public float Phase
        {
            get { return m_phase; }
            set { m_phase = value; }
        }

        public float Gain
        {
            get { return m_gain; }
            set { m_gain = value; }
        }
    }
}
