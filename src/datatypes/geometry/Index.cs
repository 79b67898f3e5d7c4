namespace callerel.datatypes.geometry
{
    /// <summary>
    /// An N-dimensional integer index (inline, crossline, sample, frequency ...). Used both for
    /// positions and for per-dimension increments.
    /// </summary>
    public class Index
    {
        private readonly int[] m_components;

        /// <summary>
        /// One value per dimension; the array is copied.
        /// </summary>
        public Index(int[] components)
        {
            m_components = (int[])components.Clone();
        }

        /// <summary>
        /// The component along dimension dim.
        /// </summary>
        public int this[int dim]
        {
            get { return m_components[dim]; }
        }

        /// <summary>
        /// The number of dimensions.
        /// </summary>
        public int Length
        {
            get { return m_components.Length; }
        }

        /// <summary>
        /// The inline (dimension 0) component.
        /// </summary>
        public int i
        {
            get { return m_components[0]; }
        }

        /// <summary>
        /// The crossline (dimension 1) component.
        /// </summary>
        public int j
        {
            get { return m_components[1]; }
        }

        /// <summary>
        /// A grid position seen as a two-dimensional index.
        /// </summary>
        public static implicit operator Index(Index2 p)
        {
            return new Index(new int[] { p.i, p.j });
        }
    }

    /// <summary>
    /// The inline and crossline grid index of one position.
    /// </summary>
    public struct Index2
    {
        private readonly int m_i;
        private readonly int m_j;

        public Index2(int i, int j)
        {
            m_i = i;
            m_j = j;
        }

        public int i
        {
            get { return m_i; }
        }

        public int j
        {
            get { return m_j; }
        }
    }

    /// <summary>
    /// A fractional grid position, e.g. a point between traces for interpolation.
    /// </summary>
    public struct IndexD2
    {
        private readonly double m_i;
        private readonly double m_j;

        public IndexD2(double i, double j)
        {
            m_i = i;
            m_j = j;
        }

        public double i
        {
            get { return m_i; }
        }

        public double j
        {
            get { return m_j; }
        }
    }
}
