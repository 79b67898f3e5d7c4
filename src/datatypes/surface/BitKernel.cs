namespace callerel.datatypes.surface
{
    /// <summary>
    /// A window of bits centred on a grid position, e.g. the overlap window a trace block
    /// reads around itself. Its sides are odd, so the window reaches HalfKernelSize positions
    /// either side of the centre: bit [0, 0] is the centre, [-h, -h] a corner. All bits start
    /// set.
    /// </summary>
    public class BitKernel : BitSurface
    {
        /// <summary>
        /// A square window of side 2 * halfKernel + 1.
        /// </summary>
        public BitKernel(int halfKernel)
            : this(2 * halfKernel + 1, 2 * halfKernel + 1)
        {
        }

        /// <summary>
        /// A window of ni by nj positions; both must be odd and positive.
        /// </summary>
        public BitKernel(int ni, int nj)
            : base(-(ni / 2), -(nj / 2), ni, nj)
        {
            for (int i = -(ni / 2); i <= ni / 2; i++)
            {
                for (int j = -(nj / 2); j <= nj / 2; j++)
                {
                    this[i, j] = true;
                }
            }
        }

        /// <summary>
        /// The window's dimensions along inline and crossline.
        /// </summary>
        public void GetSize(out int ni, out int nj)
        {
            ni = NumI;
            nj = NumJ;
        }

        /// <summary>
        /// The full width of the window along inline, 2 * HalfKernelSize() + 1.
        /// </summary>
        public int KernelSize()
        {
            return NumI;
        }

        /// <summary>
        /// How far the window reaches either side of its centre along inline.
        /// </summary>
        public int HalfKernelSize()
        {
            return NumI / 2;
        }
    }
}
