using System;

namespace callerel.datatypes.geometry
{
    /// <summary>
    /// A rectangle in some local space (e.g. grid index space) placed in the world by an affine
    /// map, so in the world it may be rotated. Kept as its four world corners.
    /// </summary>
    public class OrientedBox
    {
        private readonly GeoPoint[] m_corners;

        /// <summary>
        /// The box of localBox as placed by toWorld. The corners run (Min), (Max x, Min y),
        /// (Max), (Min x, Max y) of the local box.
        /// </summary>
        public OrientedBox(GeoRect localBox, AffineTransform2D toWorld)
        {
            double x0 = localBox.Min[0], y0 = localBox.Min[1], x1 = localBox.Max[0], y1 = localBox.Max[1];
            m_corners = new GeoPoint[]
            {
                toWorld.Transform(x0, y0),
                toWorld.Transform(x1, y0),
                toWorld.Transform(x1, y1),
                toWorld.Transform(x0, y1)
            };
        }
    }
}
