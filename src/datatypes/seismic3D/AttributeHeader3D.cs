namespace callerel.datatypes.seismic3D
{
    /// <summary>
    /// Descriptive header of a 3D attribute surface: the attribute's names and window, the
    /// horizons and times it was computed between, the survey, and the range of its values.
    /// MinValue and MaxValue are NaN when no node holds a value.
    /// </summary>
    public class AttributeHeader3D
    {
        private string m_prefix;
        private string m_name;
        private string m_window;
        private int m_analysisType;
        private string m_horizonName1;
        private string m_horizonName2;
        private float m_time1;
        private float m_time2;
        private float m_minValue = float.NaN;
        private float m_maxValue = float.NaN;
        private string m_surveyName;

        public string Prefix
        {
            get { return m_prefix; }
            set { m_prefix = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Window
        {
            get { return m_window; }
            set { m_window = value; }
        }

        public int AnalysisType
        {
            get { return m_analysisType; }
            set { m_analysisType = value; }
        }

        public string HorizonName1
        {
            get { return m_horizonName1; }
            set { m_horizonName1 = value; }
        }

        public string HorizonName2
        {
            get { return m_horizonName2; }
            set { m_horizonName2 = value; }
        }

        public float Time1
        {
            get { return m_time1; }
            set { m_time1 = value; }
        }

        public float Time2
        {
            get { return m_time2; }
            set { m_time2 = value; }
        }

        public float MinValue
        {
            get { return m_minValue; }
            set { m_minValue = value; }
        }

        public float MaxValue
        {
            get { return m_maxValue; }
            set { m_maxValue = value; }
        }

        public string SurveyName
        {
            get { return m_surveyName; }
            set { m_surveyName = value; }
        }
    }
}
