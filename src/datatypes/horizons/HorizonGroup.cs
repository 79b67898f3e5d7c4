using System.Collections.Generic;

namespace callerel.datatypes.horizons
{
    /// <summary>
    /// A named group of horizons. The horizon manager adds each horizon whose GroupIDs hold this
    /// group's ID.
    /// </summary>
    public class HorizonGroup
    {
        private int m_ID;
        private string m_name;
        private string m_comment;
        private List<IHorizon> m_horizons = new List<IHorizon>();

        public int ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Comment
        {
            get { return m_comment; }
            set { m_comment = value; }
        }

        /// <summary>
        /// The member horizons in the order they were added; the live list.
        /// </summary>
        public List<IHorizon> Horizons
        {
            get { return m_horizons; }
        }

        public void Add(IHorizon hrz)
        {
            m_horizons.Add(hrz);
        }
    }
}
