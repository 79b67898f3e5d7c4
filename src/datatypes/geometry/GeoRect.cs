using System;

using callerel.generics.intervals;

namespace callerel.datatypes.geometry
{
    /// <summary>
    /// An axis-aligned rectangle given by its lower corner Min {x, y} and upper corner Max
    /// {x, y}. It is used both in world coordinates and in grid index space.
    /// </summary>
    public class GeoRect
    {
        private double[] m_min;
        private double[] m_max;

        /// <summary>
        /// The rectangle from (x, y) spanning width along X and height along Y.
        /// </summary>
        public GeoRect(double x, double y, double width, double height)
        {
            m_min = new double[] { x, y };
            m_max = new double[] { x + width, y + height };
        }

        /// <summary>
        /// The rectangle spanning xRange along X and yRange along Y.
        /// </summary>
        public GeoRect(Interval<double> xRange, Interval<double> yRange)
        {
            m_min = new double[] { xRange.Min, yRange.Min };
            m_max = new double[] { xRange.Max, yRange.Max };
        }

        /// <summary>
        /// The lower corner {x, y}.
        /// </summary>
        public double[] Min
        {
            get { return m_min; }
            set { m_min = value; }
        }

        /// <summary>
        /// The upper corner {x, y}.
        /// </summary>
        public double[] Max
        {
            get { return m_max; }
            set { m_max = value; }
        }

        /// <summary>
        /// The squared distance from point to the nearest point of the rectangle; 0 inside or
        /// on the border.
        /// </summary>
        public double GetDistanceSquared(double[] point)
        {
            double sum = 0.0;
            int dims = Math.Min(point.Length, Math.Min(m_min.Length, m_max.Length));
            for (int d = 0; d < dims; d++)
            {
                double delta = 0.0;
                if (point[d] < m_min[d])
                {
                    delta = m_min[d] - point[d];
                }
                else if (point[d] > m_max[d])
                {
                    delta = point[d] - m_max[d];
                }
                sum += delta * delta;
            }
            return sum;
        }
    }
}
