using System.ComponentModel;

using callerel.datatypes.geometry;
using callerel.generics.intervals;

namespace callerel.datatypes.horizons
{
    /// <summary>
    /// Tells listeners which picks of a 3D horizon changed. Range is the changed cells, or null
    /// when the changed points need not form a rectangle; ValueRange is the span of the new values,
    /// or null for an erase.
    /// </summary>
    public class Horizon3DPickChangedEventArgs : PropertyChangedEventArgs
    {
        private IndexRange m_range;
        private Interval<float> m_valueRange;

        public Horizon3DPickChangedEventArgs(string propertyName, IndexRange range, Interval<float> valueRange)
            : base(propertyName)
        {
            m_range = range;
            m_valueRange = valueRange;
        }

        public IndexRange Range
        {
            get { return m_range; }
        }

        public Interval<float> ValueRange
        {
            get { return m_valueRange; }
        }
    }
}
