/*
 * Links a horizon to one 2D seismic survey and a file name through three plain settable
 * properties, with no checks and no defaults other than null.
 */
using callerel.datatypes.surveys;
using callerel.cstring;

namespace callerel.datatypes.horizons
{
    /*
     * Horizon Picks 2D interpretive data object.
     */
    public class HorizonPicks2D : IHorizonPicks2D, IHorizonPicks
    {
        private ISeismicSurvey2D m_survey;
        private string m_fileName;
        /// <summary>
        /// Null until set, and nothing here ties it to the survey.
        /// </summary>
        private IHorizon m_horizon;

        public ISeismicSurvey2D Survey
        {
            get { return m_survey; }
            set { m_survey = value; }
        }
        public string FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }

        public IHorizon Horizon
        {
            get { return m_horizon; }
            set { m_horizon = value; }
        }
    }

}
