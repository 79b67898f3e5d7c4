using System;

using callerel.datatypes.geometry;

namespace callerel.datatypes.surface
{
    /// <summary>
    /// The shapes a surface array can have relative to a grid. View_NONE (= None) means the
    /// array matches none of them.
    /// </summary>
    public enum GridSurfView
    {
        View_NONE = 0,
        None = View_NONE,
        /// <summary>The array covers the requested rectangle: data[0][0] is its first corner.</summary>
        View_RECT = 1,
        /// <summary>The array covers the whole grid: data[0][0] is (IStart, JStart).</summary>
        View_GRID = 2
    }

    /// <summary>
    /// A surface array (one value per grid position, e.g. a horizon or a slice) tied to grid
    /// indices. From the array's shape it works out whether the array covers the requested
    /// rectangle or the whole grid, and so the offsets that map grid indices onto array
    /// indices: data[i - OffsetI][j - OffsetJ].
    /// </summary>
    public class GeoRefSurfaceView
    {
        private readonly float[][] m_data;
        private readonly GridSurfView m_viewType = GridSurfView.View_NONE;
        private readonly int m_offsetI;
        private readonly int m_offsetJ;
        private float m_zShift;

        /// <summary>
        /// An array sized rect.NumI x rect.NumJ is a view of the rectangle; otherwise one sized
        /// grid.NumI x grid.NumJ is a view of the whole grid. Any other shape (or no array) gives
        /// ViewType View_NONE.
        /// </summary>
        public GeoRefSurfaceView(GridGeometry grid, IndexRect rect, float[][] data)
        {
            m_data = data;
            if (HasShape(data, rect.NumI, rect.NumJ))
            {
                m_viewType = GridSurfView.View_RECT;
                m_offsetI = rect.StartI;
                m_offsetJ = rect.StartJ;
            }
            else if (grid != null && HasShape(data, grid.NumI, grid.NumJ))
            {
                m_viewType = GridSurfView.View_GRID;
                m_offsetI = grid.IStart;
                m_offsetJ = grid.JStart;
            }
        }

        public GridSurfView ViewType
        {
            get { return m_viewType; }
        }

        public int OffsetI
        {
            get { return m_offsetI; }
        }

        public int OffsetJ
        {
            get { return m_offsetJ; }
        }

        /// <summary>
        /// A static shift that goes with the surface values; the view does not apply it.
        /// </summary>
        public float ZShift
        {
            get { return m_zShift; }
            set { m_zShift = value; }
        }

        public float[][] Data
        {
            get { return m_data; }
        }

        private static bool HasShape(float[][] data, int numI, int numJ)
        {
            if (data == null || numI <= 0 || numJ <= 0 || data.Length != numI)
            {
                return false;
            }
            foreach (float[] row in data)
            {
                if (row == null || row.Length != numJ)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
