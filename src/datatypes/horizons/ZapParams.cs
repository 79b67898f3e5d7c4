/*
 * Holds a horizon's ZAP settings as plain fields behind get/set properties, with no checks and no
 * derived values, so every value, including a negative window or an unnamed fault-mode code, is
 * read back exactly as it was set.
 */
namespace callerel.datatypes.horizons
{
    /// <summary>
    /// A horizon's ZAP settings: what is shown and snapped, how faults are handled, and the
    /// correlation and search windows.
    /// </summary>
    public class ZapParams
    {
        /// <summary>
        /// How faults are handled (stored as an Int32 code and kept as read).
        /// </summary>
        public enum ZapFaultMode : int
        {
        }

        private bool m_showResults;
        private bool m_snapOutput;
        private bool m_updateDisplay;
        private bool m_useSubSampleFaultPlane;
        /// <summary>
        /// Until it is set, this field holds code 0. Because ZapFaultMode names no values, any
        /// Int32 code read in is kept without being checked.
        /// </summary>
        private ZapFaultMode m_faultMode;
        /// <summary>
        /// Both windows are doubles, unlike the int CorrWndLen of the auto-tracking settings, so a
        /// fractional window is kept as set and read back unchanged.
        /// </summary>
        private double m_corrWnd;
        private double m_searchWnd;
        private int m_faultBlurFactor;
        private int m_score;

        public bool ShowResults
        {
            get { return m_showResults; }
            set { m_showResults = value; }
        }

        public bool SnapOutput
        {
            get { return m_snapOutput; }
            set { m_snapOutput = value; }
        }

        public bool UpdateDisplay
        {
            get { return m_updateDisplay; }
            set { m_updateDisplay = value; }
        }

        public bool UseSubSampleFaultPlane
        {
            get { return m_useSubSampleFaultPlane; }
            set { m_useSubSampleFaultPlane = value; }
        }

        public ZapFaultMode FaultMode
        {
            get { return m_faultMode; }
            set { m_faultMode = value; }
        }

        public double CorrWnd
        {
            get { return m_corrWnd; }
            set { m_corrWnd = value; }
        }

        public double SearchWnd
        {
            get { return m_searchWnd; }
            set { m_searchWnd = value; }
        }

        public int FaultBlurFactor
        {
            get { return m_faultBlurFactor; }
            set { m_faultBlurFactor = value; }
        }

        public int Score
        {
            get { return m_score; }
            set { m_score = value; }
        }
    }
}
