using System;
using System.Collections;
using System.Collections.Generic;

namespace callerel.datatypes.geometry
{
    /// <summary>
    /// A rectangle of grid indices, inclusive in both directions. Enumerating it yields every
    /// (i, j) inside, row by row: i outer, j fastest. An empty rectangle (start past end) yields
    /// nothing. Two rectangles are equal when their four bounds are.
    /// </summary>
    public class IndexRect : IEnumerable<Index2>, IEquatable<IndexRect>
    {
        private readonly int m_startI;
        private readonly int m_startJ;
        private readonly int m_endI;
        private readonly int m_endJ;

        public IndexRect(int startI, int startJ, int endI, int endJ)
        {
            m_startI = startI;
            m_startJ = startJ;
            m_endI = endI;
            m_endJ = endJ;
        }

        /// <summary>
        /// The whole grid: IStart..IEnd by JStart..JEnd.
        /// </summary>
        public IndexRect(GridGeometry g)
            : this(g.IStart, g.JStart, g.IEnd, g.JEnd)
        {
        }

        /// <summary>
        /// The inline/crossline footprint (dimensions 0 and 1) of a range of any dimension.
        /// </summary>
        public IndexRect(IndexRange r)
            : this(r.Start[0], r.Start[1], r.End[0], r.End[1])
        {
        }

        public int StartI
        {
            get { return m_startI; }
        }

        public int StartJ
        {
            get { return m_startJ; }
        }

        public int EndI
        {
            get { return m_endI; }
        }

        public int EndJ
        {
            get { return m_endJ; }
        }

        /// <summary>
        /// The number of inline indices, EndI - StartI + 1 (0 when empty).
        /// </summary>
        public int NumI
        {
            get { return Math.Max(0, m_endI - m_startI + 1); }
        }

        /// <summary>
        /// The number of crossline indices, EndJ - StartJ + 1 (0 when empty).
        /// </summary>
        public int NumJ
        {
            get { return Math.Max(0, m_endJ - m_startJ + 1); }
        }

        public bool IsEmpty
        {
            get { return m_startI > m_endI || m_startJ > m_endJ; }
        }

        public bool Contains(int i, int j)
        {
            return WithinIRange(i) && withinJRange(j);
        }

        public bool WithinIRange(int i)
        {
            return m_startI <= i && i <= m_endI;
        }

        public bool withinJRange(int j)
        {
            return m_startJ <= j && j <= m_endJ;
        }

        /// <summary>
        /// The overlap of two rectangles. Never null; IsEmpty tells when they do not overlap.
        /// </summary>
        public static IndexRect Intersect(IndexRect a, IndexRect b)
        {
            return new IndexRect(Math.Max(a.m_startI, b.m_startI), Math.Max(a.m_startJ, b.m_startJ),
                                 Math.Min(a.m_endI, b.m_endI), Math.Min(a.m_endJ, b.m_endJ));
        }

        /// <summary>
        /// Rectangles covering the ring of width halfKernel just outside rect, corners included,
        /// without overlap: a band above (all of its width plus the corners), one below, and one
        /// on each side spanning rect's own inline range. A halfKernel of 0 or less gives none.
        /// </summary>
        public static IEnumerable<IndexRect> GetApronRects(IndexRect rect, int halfKernel)
        {
            List<IndexRect> aprons = new List<IndexRect>();
            if (halfKernel <= 0 || rect.IsEmpty)
            {
                return aprons;
            }
            int outStartJ = rect.m_startJ - halfKernel;
            int outEndJ = rect.m_endJ + halfKernel;
            aprons.Add(new IndexRect(rect.m_startI - halfKernel, outStartJ, rect.m_startI - 1, outEndJ));
            aprons.Add(new IndexRect(rect.m_endI + 1, outStartJ, rect.m_endI + halfKernel, outEndJ));
            aprons.Add(new IndexRect(rect.m_startI, outStartJ, rect.m_endI, rect.m_startJ - 1));
            aprons.Add(new IndexRect(rect.m_startI, rect.m_endJ + 1, rect.m_endI, outEndJ));
            return aprons;
        }

        public bool Equals(IndexRect other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            return m_startI == other.m_startI && m_startJ == other.m_startJ &&
                   m_endI == other.m_endI && m_endJ == other.m_endJ;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IndexRect);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int h = m_startI;
                h = h * 397 ^ m_startJ;
                h = h * 397 ^ m_endI;
                h = h * 397 ^ m_endJ;
                return h;
            }
        }

        public IEnumerator<Index2> GetEnumerator()
        {
            for (int i = m_startI; i <= m_endI; i++)
            {
                for (int j = m_startJ; j <= m_endJ; j++)
                {
                    yield return new Index2(i, j);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The inclusive loop bounds of a rectangle, handed to column workers:
    /// for (i = StartI; i &lt;= EndI; i++) for (j = StartJ; j &lt;= EndJ; j++).
    /// </summary>
    public struct DexIter
    {
        private readonly int m_startI;
        private readonly int m_endI;
        private readonly int m_startJ;
        private readonly int m_endJ;

        public DexIter(IndexRect rect)
        {
            m_startI = rect.StartI;
            m_endI = rect.EndI;
            m_startJ = rect.StartJ;
            m_endJ = rect.EndJ;
        }

        public int StartI
        {
            get { return m_startI; }
        }

        public int EndI
        {
            get { return m_endI; }
        }

        public int StartJ
        {
            get { return m_startJ; }
        }

        public int EndJ
        {
            get { return m_endJ; }
        }
    }
}
