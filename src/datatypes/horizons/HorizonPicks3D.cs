using callerel.datatypes.surveys;

namespace callerel.datatypes.horizons
{
    /// <summary>
    /// Joins a horizon and a 3D survey with the pick file that holds the horizon's picks on that
    /// survey. Opening, reading and closing go straight to the file.
    /// </summary>
    public class HorizonPicks3D : IHorizonPicks3D
    {
        private IHorizon m_horizon;
        private ISeismicSurvey3D m_survey;
        private CALLEREL3DHorizonPickFile m_file;

        public HorizonPicks3D(IHorizon horizon, ISeismicSurvey3D survey, CALLEREL3DHorizonPickFile file)
        {
            m_horizon = horizon;
            m_survey = survey;
            m_file = file;
        }

        public IHorizon Horizon
        {
            get { return m_horizon; }
        }

        public ISeismicSurvey3D Survey
        {
            get { return m_survey; }
        }

        public string FileName
        {
            get { return m_file.FullPath; }
        }

        public void Open(bool readOnly)
        {
            m_file.Open(readOnly);
        }

        /// <summary>
        /// The file reports whether the pick was auto-picked; callers of this interface are told
        /// instead whether the pick is unset.
        /// </summary>
        public float GetPick(int iline, int xline, out bool isNull)
        {
            bool isAutoPicked;
            float pick = m_file.GetPick(iline, xline, out isAutoPicked);
            isNull = float.IsNaN(pick);
            return pick;
        }

        public void Close()
        {
            m_file.Close();
        }
    }
}
