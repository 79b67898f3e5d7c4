using System;

namespace callerel.datatypes.geometry
{
    /// <summary>
    /// An affine map of the plane: x' = M11 x + M12 y + Dx, y' = M21 x + M22 y + Dy. A grid's
    /// GridToGeoMatrix maps (i, j) grid indices to world (x, y).
    /// </summary>
    public class AffineTransform2D
    {
        private readonly double m_m11, m_m12, m_m21, m_m22, m_dx, m_dy;

        public AffineTransform2D(double m11, double m12, double m21, double m22, double dx, double dy)
        {
            m_m11 = m11;
            m_m12 = m12;
            m_m21 = m21;
            m_m22 = m22;
            m_dx = dx;
            m_dy = dy;
        }

        /// <summary>
        /// The image of (x, y).
        /// </summary>
        public GeoPoint Transform(double x, double y)
        {
            return new GeoPoint(m_m11 * x + m_m12 * y + m_dx, m_m21 * x + m_m22 * y + m_dy);
        }
    }
}
