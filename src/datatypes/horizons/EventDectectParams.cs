namespace callerel.datatypes.horizons
{
    /// <summary>
    /// A horizon's auto-tracking settings: the amplitude and correlation tests with their
    /// thresholds and windows, the event picked and the picking mode.
    /// </summary>
    public class EventDectectParams
    {
        /// <summary>
        /// The event tracked (stored as an Int32 code and kept as read).
        /// </summary>
        public enum EventDetectType : int
        {
        }

        /// <summary>
        /// How the tracker picks (stored as an Int32 code and kept as read).
        /// </summary>
        public enum PickMode : int
        {
        }

        private bool m_amplitudeTest;
        private float m_ampThreshholdMax;
        private float m_ampThreshholdMin;
        private bool m_correlationTest;
        private float m_corrThreshhold;
        private int m_corrWndLen;
        private EventDetectType m_pickType;
        private bool m_fineGrain;
        private int m_guideWndLen;
        private float m_invAmplitude;
        private PickMode m_mode;

        public bool AmplitudeTest
        {
            get { return m_amplitudeTest; }
            set { m_amplitudeTest = value; }
        }

        public float AmpThreshholdMax
        {
            get { return m_ampThreshholdMax; }
            set { m_ampThreshholdMax = value; }
        }

        public float AmpThreshholdMin
        {
            get { return m_ampThreshholdMin; }
            set { m_ampThreshholdMin = value; }
        }

        public bool CorrelationTest
        {
            get { return m_correlationTest; }
            set { m_correlationTest = value; }
        }

        public float CorrThreshhold
        {
            get { return m_corrThreshhold; }
            set { m_corrThreshhold = value; }
        }

        public int CorrWndLen
        {
            get { return m_corrWndLen; }
            set { m_corrWndLen = value; }
        }

        public EventDetectType PickType
        {
            get { return m_pickType; }
            set { m_pickType = value; }
        }

        public bool FineGrain
        {
            get { return m_fineGrain; }
            set { m_fineGrain = value; }
        }

        public int GuideWndLen
        {
            get { return m_guideWndLen; }
            set { m_guideWndLen = value; }
        }

        public float InvAmplitude
        {
            get { return m_invAmplitude; }
            set { m_invAmplitude = value; }
        }

        public PickMode Mode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }
    }
}
