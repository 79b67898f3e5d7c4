/*
 * Holds the settings for gridding a mapping grid as plain get/set properties, with no checks or
 * links between them; whatever reads it decides what each combination means.
 */
using callerel.gpbase.gridding;

namespace callerel.datatypes.surveys
{
    /// <summary>
    /// How a mapping grid is gridded: the method, the base grid it starts from, and which picks
    /// and bounds it honours.
    /// </summary>
    public class MappingGridParams
    {
        /// <summary>
        /// A new instance starts with both methods at their enums' zero value and every flag false.
        /// </summary>
        private GriddingMethod m_gridMethod;
        private BaseGridByMethod m_baseGridMethod;
        /// <summary>
        /// The four flags are independent: setting one changes none of the others.
        /// </summary>
        private bool m_useOnlySeedPicks;
        private bool m_useOnlyTimeInBounds;
        private bool m_useOnlyVelocityInBounds;
        private bool m_useFaults;

        public GriddingMethod GridMethod
        {
            get { return m_gridMethod; }
            set { m_gridMethod = value; }
        }

        public BaseGridByMethod BaseGridMethod
        {
            get { return m_baseGridMethod; }
            set { m_baseGridMethod = value; }
        }

        public bool UseOnlySeedPicks
        {
            get { return m_useOnlySeedPicks; }
            set { m_useOnlySeedPicks = value; }
        }

        public bool UseOnlyTimeInBounds
        {
            get { return m_useOnlyTimeInBounds; }
            set { m_useOnlyTimeInBounds = value; }
        }

        public bool UseOnlyVelocityInBounds
        {
            get { return m_useOnlyVelocityInBounds; }
            set { m_useOnlyVelocityInBounds = value; }
        }

        public bool UseFaults
        {
            get { return m_useFaults; }
            set { m_useFaults = value; }
        }
    }
}
