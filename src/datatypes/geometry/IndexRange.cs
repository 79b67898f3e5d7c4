using System;
using System.Collections;
using System.Collections.Generic;

using callerel.datatypes.surface;
using callerel.generics.intervals;

namespace callerel.datatypes.geometry
{
    /// <summary>
    /// An N-dimensional box of indices (inline, crossline, sample, frequency ...), inclusive in
    /// all indices, with a step per dimension. Enumerating it yields the (i, j) grid positions
    /// of dimensions 0 and 1 only, row by row: i outer, j fastest, each stepped by its Incr.
    /// A range can also be limited by a mask (only the positions whose bit is set are visited)
    /// or be an explicit list of positions (a 1-D path), visited in list order.
    /// </summary>
    public class IndexRange : IEnumerable<Index2>
    {
        private readonly int[] m_start;
        private readonly int[] m_end;
        private readonly int[] m_incr;
        private readonly int m_fixedDim = -1;
        private readonly BitSurface m_mask;
        private readonly IList<Index2> m_ptList;

        /// <summary>
        /// A 2-D range over a rectangle with unit steps.
        /// </summary>
        public IndexRange(IndexRect rect)
            : this(new Index(new int[] { rect.StartI, rect.StartJ }), new Index(new int[] { rect.EndI, rect.EndJ }), new Index(new int[] { 1, 1 }))
        {
        }

        /// <summary>
        /// A range from start to end inclusive; the number of dimensions is start's length. A
        /// dimension whose increment is not given steps by 1.
        /// </summary>
        public IndexRange(Index start, Index end, Index incr)
        {
            int dims = start.Length;
            m_start = new int[dims];
            m_end = new int[dims];
            m_incr = new int[dims];
            for (int d = 0; d < dims; d++)
            {
                m_start[d] = start[d];
                m_end[d] = end[d];
                m_incr[d] = (incr != null && d < incr.Length) ? incr[d] : 1;
            }
        }

        /// <summary>
        /// A range with one dimension held fixed at its start index: e.g. fixedDim 2 gives a
        /// single-sample slice over the inline/crossline footprint.
        /// </summary>
        public IndexRange(Index start, Index end, Index incr, int fixedDim)
            : this(start, end, incr)
        {
            m_fixedDim = fixedDim;
            m_end[fixedDim] = m_start[fixedDim];
        }

        /// <summary>
        /// A range limited to the positions whose bit is set in mask. The mask is indexed by
        /// grid position, so it must cover the range's inline/crossline footprint.
        /// </summary>
        public IndexRange(Index start, Index end, Index incr, BitSurface mask)
            : this(start, end, incr)
        {
            m_mask = mask;
        }

        /// <summary>
        /// A 1-D path of grid positions, visited in list order. Start and End are the corners of
        /// the positions' bounding rectangle.
        /// </summary>
        public IndexRange(IList<Index2> ptList)
        {
            m_start = new int[] { int.MaxValue, int.MaxValue };
            m_end = new int[] { int.MinValue, int.MinValue };
            m_incr = new int[] { 1, 1 };
            foreach (Index2 p in ptList)
            {
                m_start[0] = Math.Min(m_start[0], p.i);
                m_start[1] = Math.Min(m_start[1], p.j);
                m_end[0] = Math.Max(m_end[0], p.i);
                m_end[1] = Math.Max(m_end[1], p.j);
            }
            m_ptList = new List<Index2>(ptList).AsReadOnly();
        }

        private IndexRange(int[] start, int[] end, int[] incr, int fixedDim, BitSurface mask, IList<Index2> ptList)
        {
            m_start = start;
            m_end = end;
            m_incr = incr;
            m_fixedDim = fixedDim;
            m_mask = mask;
            m_ptList = ptList;
        }

        /// <summary>
        /// The first corner, inclusive.
        /// </summary>
        public Index Start
        {
            get { return new Index(m_start); }
        }

        /// <summary>
        /// The last corner, inclusive.
        /// </summary>
        public Index End
        {
            get { return new Index(m_end); }
        }

        /// <summary>
        /// The step along each dimension.
        /// </summary>
        public Index Incr
        {
            get { return new Index(m_incr); }
        }

        public int Dims
        {
            get { return m_start.Length; }
        }

        /// <summary>
        /// The positions the range is limited to; null means every position.
        /// </summary>
        public BitSurface Mask
        {
            get { return m_mask; }
        }

        /// <summary>
        /// The explicit positions of a path range; null for a box range.
        /// </summary>
        public IList<Index2> PtList
        {
            get { return m_ptList; }
        }

        /// <summary>
        /// The number of indices along dim: (End - Start) / Incr + 1, or 0 when End is before
        /// Start. For a range starting at 100 with 50 indices and step 1, End is 149.
        /// </summary>
        public int this[int dim]
        {
            get
            {
                if (m_end[dim] < m_start[dim])
                {
                    return 0;
                }
                return (m_end[dim] - m_start[dim]) / m_incr[dim] + 1;
            }
        }

        /// <summary>
        /// The number of positions the enumerator yields.
        /// </summary>
        public int IterateCount
        {
            get
            {
                if (m_ptList != null)
                {
                    return m_ptList.Count;
                }
                if (m_mask == null)
                {
                    return this[0] * this[1];
                }
                int n = 0;
                foreach (Index2 p in this)
                {
                    n++;
                }
                return n;
            }
        }

        /// <summary>
        /// Start[dim]..End[dim] as an interval.
        /// </summary>
        public Interval<int> Range(int dim)
        {
            return new Interval<int>(m_start[dim], m_end[dim]);
        }

        /// <summary>
        /// A new range whose dimension k is dimension dims[k] of r; dimensions not listed are
        /// dropped. The mask and point list go with it only while dimensions 0 and 1 stay first.
        /// </summary>
        public static IndexRange ReorderDimensions(IndexRange r, int[] dims)
        {
            int[] start = new int[dims.Length];
            int[] end = new int[dims.Length];
            int[] incr = new int[dims.Length];
            int fixedDim = -1;
            for (int k = 0; k < dims.Length; k++)
            {
                int d = dims[k];
                start[k] = r.m_start[d];
                end[k] = r.m_end[d];
                incr[k] = r.m_incr[d];
                if (d == r.m_fixedDim)
                {
                    fixedDim = k;
                }
            }
            bool sameFootprint = dims[0] == 0 && dims[1] == 1;
            return new IndexRange(start, end, incr, fixedDim,
                                  sameFootprint ? r.m_mask : null,
                                  sameFootprint ? r.m_ptList : null);
        }

        public IEnumerator<Index2> GetEnumerator()
        {
            if (m_ptList != null)
            {
                foreach (Index2 p in m_ptList)
                {
                    yield return p;
                }
                yield break;
            }
            for (int i = m_start[0]; i <= m_end[0]; i += m_incr[0])
            {
                for (int j = m_start[1]; j <= m_end[1]; j += m_incr[1])
                {
                    if (m_mask == null || m_mask[i, j])
                    {
                        yield return new Index2(i, j);
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
