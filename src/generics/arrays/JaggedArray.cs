namespace callerel.generics.arrays
{
    /// <summary>
    /// Allocation, filling and shape checks for jagged (array of arrays) buffers.
    /// </summary>
    public static class JaggedArray
    {
        /// <summary>
        /// Allocates n0 rows of n1 elements each.
        /// </summary>
        public static T[][] Allocate<T>(int n0, int n1)
        {
            T[][] a = new T[n0][];
            for (int i = 0; i < n0; i++)
            {
                a[i] = new T[n1];
            }
            return a;
        }

        /// <summary>
        /// Allocates an n0 x n1 x n2 cube of arrays.
        /// </summary>
        public static T[][][] Allocate<T>(int n0, int n1, int n2)
        {
            T[][][] a = new T[n0][][];
            for (int i = 0; i < n0; i++)
            {
                a[i] = Allocate<T>(n1, n2);
            }
            return a;
        }

        /// <summary>
        /// Sets every element of every row to value.
        /// </summary>
        public static void SetAllValues<T>(T[][] a, T value)
        {
            foreach (T[] row in a)
            {
                ArrayUtil.SetArray<T>(row, value);
            }
        }

        /// <summary>
        /// True when the array has n0 rows, each of length n1.
        /// </summary>
        public static bool DimsEqualTo<T>(T[][] a, int n0, int n1)
        {
            if (a == null || a.Length != n0)
            {
                return false;
            }
            foreach (T[] row in a)
            {
                if (row == null || row.Length != n1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when the array is n0 x n1 x n2 in all its rows.
        /// </summary>
        public static bool DimsEqualTo<T>(T[][][] a, int n0, int n1, int n2)
        {
            if (a == null || a.Length != n0)
            {
                return false;
            }
            foreach (T[][] plane in a)
            {
                if (!DimsEqualTo<T>(plane, n1, n2))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
