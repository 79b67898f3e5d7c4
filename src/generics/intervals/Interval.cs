using System;
using System.Collections.Generic;

namespace callerel.generics.intervals
{
    /// <summary>
    /// A closed interval [Min, Max] over a comparable type (int, float, double).
    /// A new Interval made without bounds is empty: nothing lies within it until Min or Max is
    /// set or values are added. It is a reference type so callers can refill a shared interval
    /// in place.
    /// </summary>
    public class Interval<T> where T : IComparable<T>
    {
        private T m_min;
        private T m_max;
        private bool m_isEmpty;

        /// <summary>
        /// An empty interval; WithinInclusive is false for every value.
        /// </summary>
        public Interval()
        {
            m_isEmpty = true;
        }

        public Interval(T min, T max)
        {
            m_min = min;
            m_max = max;
            m_isEmpty = false;
        }

        /// <summary>
        /// The smallest interval holding every value; NaN values are skipped. No values gives
        /// an empty interval.
        /// </summary>
        public Interval(IEnumerable<T> values)
        {
            m_isEmpty = true;
            foreach (T v in values)
            {
                Include(v);
            }
        }

        /// <summary>
        /// Setting either bound makes the interval non-empty.
        /// </summary>
        public T Min
        {
            get { return m_min; }
            set { m_min = value; m_isEmpty = false; }
        }

        public T Max
        {
            get { return m_max; }
            set { m_max = value; m_isEmpty = false; }
        }

        /// <summary>
        /// True when Min &lt;= v &lt;= Max; always false for an empty interval.
        /// </summary>
        public bool WithinInclusive(T v)
        {
            if (m_isEmpty)
            {
                return false;
            }
            return m_min.CompareTo(v) <= 0 && v.CompareTo(m_max) <= 0;
        }

        /// <summary>
        /// Grows the interval to hold every value of a jagged array; NaN values are skipped.
        /// </summary>
        public void Add(T[][] values)
        {
            foreach (T[] row in values)
            {
                foreach (T v in row)
                {
                    Include(v);
                }
            }
        }

        private void Include(T v)
        {
            if (IsNaN(v))
            {
                return;
            }
            if (m_isEmpty)
            {
                m_min = v;
                m_max = v;
                m_isEmpty = false;
                return;
            }
            if (v.CompareTo(m_min) < 0)
            {
                m_min = v;
            }
            if (v.CompareTo(m_max) > 0)
            {
                m_max = v;
            }
        }

        private static bool IsNaN(T v)
        {
            if (v is float f)
            {
                return float.IsNaN(f);
            }
            if (v is double d)
            {
                return double.IsNaN(d);
            }
            return false;
        }
    }
}
