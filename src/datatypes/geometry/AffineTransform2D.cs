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

        /// <summary>
        /// The map that undoes this one; a degenerate map (e.g. a zero grid spacing) throws.
        /// </summary>
        public AffineTransform2D Inverse()
        {
            double det = m_m11 * m_m22 - m_m12 * m_m21;
            if (det == 0.0 || double.IsNaN(det))
            {
                throw new InvalidOperationException("The transform cannot be inverted");
            }
            double i11 = m_m22 / det, i12 = -m_m12 / det, i21 = -m_m21 / det, i22 = m_m11 / det;
            return new AffineTransform2D(i11, i12, i21, i22, -(i11 * m_dx + i12 * m_dy), -(i21 * m_dx + i22 * m_dy));
        }
    }
}
