using callerel.datatypes.surveys;

namespace callerel.datatypes.horizons
{
    /// <summary>
    /// The picks of a horizon on a 3D survey, held by one pick file. Opening, reading and closing
    /// go straight to the file.
    /// </summary>
    public class HorizonPicks3D : IHorizonPicks3D
    {
        private CALLEREL3DHorizonPickFile m_file;

        public HorizonPicks3D(IHorizon horizon, ISeismicSurvey3D survey, CALLEREL3DHorizonPickFile file)
        {
            m_file = file;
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
