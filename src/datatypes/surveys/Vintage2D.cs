using System.Collections.Generic;

namespace callerel.datatypes.surveys
{
    /// <summary>
    /// A vintage of 2D lines: its name, symbol, datum (NaN when not set), wavelet matching and
    /// colour, and the 2D surveys attached to it.
    /// </summary>
    public class Vintage2D
    {
        public string m_symbol;

        private string m_name;
        private float m_datum;
        private WaveletMatch m_waveMatch;
        private uint m_color;
        private List<ISeismicSurvey2D> m_surveys = new List<ISeismicSurvey2D>();

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public float Datum
        {
            get { return m_datum; }
            set { m_datum = value; }
        }

        public WaveletMatch WaveMatch
        {
            get { return m_waveMatch; }
            set { m_waveMatch = value; }
        }

        public uint Color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        /// <summary>
        /// The attached surveys in the order they were added; the live list.
        /// </summary>
        public List<ISeismicSurvey2D> Surveys
        {
            get { return m_surveys; }
        }

        public void Add(ISeismicSurvey2D survey)
        {
            m_surveys.Add(survey);
        }
    }
}
