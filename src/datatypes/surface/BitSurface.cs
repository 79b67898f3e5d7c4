using System;
using System.Collections;

namespace callerel.datatypes.surface
{
    /// <summary>
    /// A rectangle of on/off bits over grid positions, e.g. which picks are auto-picked or
    /// which positions a range is limited to. It knows its origin: this[i, j] is the bit of
    /// position (i, j), stored at (i - OriginI, j - OriginJ). A surface laid over an array
    /// (origin 0) is indexed like the array; one laid over the grid is indexed by grid index.
    /// </summary>
    public class BitSurface
    {
        private readonly int m_originI;
        private readonly int m_originJ;
        private readonly int m_numI;
        private readonly int m_numJ;
        private readonly BitArray m_bits;

        /// <summary>
        /// numI by numJ bits, all clear, covering grid positions originI.. and originJ..
        /// </summary>
        public BitSurface(int originI, int originJ, int numI, int numJ)
        {
            m_originI = originI;
            m_originJ = originJ;
            m_numI = numI;
            m_numJ = numJ;
            m_bits = new BitArray(numI * numJ);
        }

        public int NumI
        {
            get { return m_numI; }
        }

        public int NumJ
        {
            get { return m_numJ; }
        }

        /// <summary>
        /// The bit of position (i, j); a position outside the surface throws.
        /// </summary>
        public bool this[int i, int j]
        {
            get { return m_bits[Offset(i, j)]; }
            set { m_bits[Offset(i, j)] = value; }
        }

        /// <summary>
        /// True when (i, j) lies on the surface.
        /// </summary>
        private bool Covers(int i, int j)
        {
            return i >= m_originI && i < m_originI + m_numI && j >= m_originJ && j < m_originJ + m_numJ;
        }

        private int Offset(int i, int j)
        {
            if (!Covers(i, j))
            {
                throw new IndexOutOfRangeException(String.Format("({0}, {1}) is outside the bit surface", i, j));
            }
            return (i - m_originI) * m_numJ + (j - m_originJ);
        }

        /// <summary>
        /// The bits row by row (i outer, j fastest); null for a null surface.
        /// </summary>
        public static implicit operator bool[](BitSurface s)
        {
            if (s == null)
            {
                return null;
            }
            bool[] flat = new bool[s.m_bits.Length];
            s.m_bits.CopyTo(flat, 0);
            return flat;
        }
    }
}
