using System.Collections;
using System.Collections.Generic;

namespace callerel.datatypes.surveys
{
    /// <summary>
    /// One layer of the storage: the objects of one kind, in the order of the layer's comparer.
    /// </summary>
    public interface IGeoObjLayer : IEnumerable
    {
    }

    /// <summary>
    /// A bag kept sorted by a comparer. Items that compare equal keep the order they were added
    /// in, and the same item may be added more than once.
    /// </summary>
    public class GeoObjLayer<T> : IGeoObjLayer, IEnumerable<T>
    {
        private List<T> m_items = new List<T>();
        private IComparer<T> m_comparer;

        public GeoObjLayer(IComparer<T> comparer)
        {
            m_comparer = comparer;
        }

        /// <summary>
        /// Inserts the item after every item that does not sort after it.
        /// </summary>
        public void Add(T item)
        {
            m_items.Insert(UpperBound(item), item);
        }

        public void AddMany(IEnumerable<T> items)
        {
            foreach (T item in items)
                Add(item);
        }

        /// <summary>
        /// Removes one occurrence of this very item (not merely one with an equal sort key).
        /// Returns false when the layer does not hold it.
        /// </summary>
        public bool Remove(T item)
        {
            for (int i = UpperBound(item) - 1; i >= 0 && m_comparer.Compare(m_items[i], item) == 0; i--)
            {
                if (EqualityComparer<T>.Default.Equals(m_items[i], item))
                {
                    m_items.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        /// <summary>
        /// The index of the first item that sorts after item.
        /// </summary>
        private int UpperBound(T item)
        {
            int lo = 0;
            int hi = m_items.Count;
            while (lo < hi)
            {
                int mid = lo + (hi - lo) / 2;
                if (m_comparer.Compare(m_items[mid], item) <= 0)
                    lo = mid + 1;
                else
                    hi = mid;
            }
            return lo;
        }
    }

    /// <summary>
    /// The 3D surveys of the storage.
    /// </summary>
    public class Seismic3DLayer : GeoObjLayer<ISeismicSurvey3D>
    {
        public Seismic3DLayer(IComparer<ISeismicSurvey3D> comparer)
            : base(comparer)
        {
        }
    }

    /// <summary>
    /// The 2D surveys of the storage.
    /// </summary>
    public class Seismic2DLayer : GeoObjLayer<ISeismicSurvey2D>
    {
        public Seismic2DLayer(IComparer<ISeismicSurvey2D> comparer)
            : base(comparer)
        {
        }
    }

    /// <summary>
    /// The mapping grids of the storage.
    /// </summary>
    public class MappingGridLayer : GeoObjLayer<IMappingGrid>
    {
        public MappingGridLayer(IComparer<IMappingGrid> comparer)
            : base(comparer)
        {
        }
    }
}
