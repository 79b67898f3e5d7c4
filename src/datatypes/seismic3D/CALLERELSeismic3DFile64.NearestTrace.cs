using System;
using callerel.datatypes.geometry;

namespace callerel.datatypes.seismic3D
{
    public partial class CALLERELSeismic3DFile64
    {
        /// <summary>
        /// Which of the four neighbours read by GetArbitraryTraces lies closest to p: 0 is
        /// (floor i, floor j), 1 is (i+1, j), 2 is (i, j+1) and 3 is (i+1, j+1). A fraction of
        /// one half or more goes to the upper neighbour.
        /// </summary>
        private int NearestTrace(IndexD2 p)
        {
            double fracI = p.i - System.Math.Floor(p.i);
            double fracJ = p.j - System.Math.Floor(p.j);
            return (fracI >= 0.5 ? 1 : 0) | (fracJ >= 0.5 ? 2 : 0);
        }
    }
}
