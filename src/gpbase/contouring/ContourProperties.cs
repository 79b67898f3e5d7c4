/*
 * Carries the contouring settings and the source file name of a contour file as plain fields
 * behind get/set properties, with no validation or derived values. A reader fills it member by
 * member and a writer emits the same members in the same order. This is why the contour tests can
 * compare a written file with the one read, byte for byte.
 */
using callerel.gpbase.gridding;

namespace callerel.gpbase.contouring
{
    /// <summary>
    /// How a grid is contoured and the contours drawn. The members are listed in the order the
    /// contour file stores them, and their types decide how each is written.
    /// </summary>
    public class ContourProperties
    {
        /// <summary>
        /// In the contour tests' file bytes this is a 4-byte integer; 2 reads back as
        /// (GriddingMethod)2.
        /// </summary>
        private GriddingMethod m_griddingAlgorithm;
        /// <summary>
        /// Flags take one byte each in the file, as BinaryWriter writes a bool.
        /// </summary>
        private bool m_autoContourIntervals;
        /// <summary>
        /// Interval, minimum and maximum are 8-byte doubles, e.g. 12.5 from -100.25 to 880.0 in the
        /// contour tests.
        /// </summary>
        private double m_intervalContour;
        private double m_minContour;
        private double m_maxContour;
        /// <summary>
        /// Stored as a 4-byte int, 5 in the contour tests.
        /// </summary>
        private int m_majorLineEveryNth;
        /// <summary>
        /// Colours are 4-byte unsigned words such as 0xFF0000, kept exactly as given; no channel
        /// order is applied here.
        /// </summary>
        private uint m_majorLineColor;
        /// <summary>
        /// Line weights are 4-byte ints, 3 for major and 1 for minor in the contour tests.
        /// </summary>
        private int m_majorLineWeight;
        private uint m_minorLineColor;
        private int m_minorLineWeight;
        /// <summary>
        /// Each annotation group is a flag, a spacing, a font height and a colour, major first then
        /// minor, each in its own type's width.
        /// </summary>
        private bool m_majorAnnotateShow;
        private double m_majorSpacing;
        private double m_majorAnnotateFontHeightCm;
        private uint m_majorAnnotateFontColor;
        private bool m_minorAnnotateShow;
        private double m_minorSpacing;
        private double m_minorAnnotateFontHeightCm;
        private uint m_minorAnnotateFontColor;

        /// <summary>
        /// The file the contours were made from.
        /// </summary>
        public string m_fileName;

        public GriddingMethod GriddingAlgorithm
        {
            get { return m_griddingAlgorithm; }
            set { m_griddingAlgorithm = value; }
        }

        public bool AutoContourIntervals
        {
            get { return m_autoContourIntervals; }
            set { m_autoContourIntervals = value; }
        }

        public double IntervalContour
        {
            get { return m_intervalContour; }
            set { m_intervalContour = value; }
        }

        public double MinContour
        {
            get { return m_minContour; }
            set { m_minContour = value; }
        }

        public double MaxContour
        {
            get { return m_maxContour; }
            set { m_maxContour = value; }
        }

        public int MajorLineEveryNth
        {
            get { return m_majorLineEveryNth; }
            set { m_majorLineEveryNth = value; }
        }

        public uint MajorLineColor
        {
            get { return m_majorLineColor; }
            set { m_majorLineColor = value; }
        }

        public int MajorLineWeight
        {
            get { return m_majorLineWeight; }
            set { m_majorLineWeight = value; }
        }

        public uint MinorLineColor
        {
            get { return m_minorLineColor; }
            set { m_minorLineColor = value; }
        }

        public int MinorLineWeight
        {
            get { return m_minorLineWeight; }
            set { m_minorLineWeight = value; }
        }

        public bool MajorAnnotateShow
        {
            get { return m_majorAnnotateShow; }
            set { m_majorAnnotateShow = value; }
        }

        public double MajorSpacing
        {
            get { return m_majorSpacing; }
            set { m_majorSpacing = value; }
        }

        public double MajorAnnotateFontHeightCm
        {
            get { return m_majorAnnotateFontHeightCm; }
            set { m_majorAnnotateFontHeightCm = value; }
        }

        public uint MajorAnnotateFontColor
        {
            get { return m_majorAnnotateFontColor; }
            set { m_majorAnnotateFontColor = value; }
        }

        public bool MinorAnnotateShow
        {
            get { return m_minorAnnotateShow; }
            set { m_minorAnnotateShow = value; }
        }

        public double MinorSpacing
        {
            get { return m_minorSpacing; }
            set { m_minorSpacing = value; }
        }

        public double MinorAnnotateFontHeightCm
        {
            get { return m_minorAnnotateFontHeightCm; }
            set { m_minorAnnotateFontHeightCm = value; }
        }

        public uint MinorAnnotateFontColor
        {
            get { return m_minorAnnotateFontColor; }
            set { m_minorAnnotateFontColor = value; }
        }
    }
}
