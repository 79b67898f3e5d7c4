using System.Collections.Generic;

namespace callerel.generics.arrays
{
    /// <summary>
    /// Small helpers for one-dimensional arrays.
    /// </summary>
    public static class ArrayUtil
    {
        /// <summary>
        /// Fills the whole array with value.
        /// </summary>
        public static void SetArray<T>(T[] a, T value)
        {
            SetArray<T>(a, value, 0);
        }

        /// <summary>
        /// Fills the array with value from startIndex to the end. A start at or past the end
        /// leaves the array untouched.
        /// </summary>
        public static void SetArray<T>(T[] a, T value, int startIndex)
        {
            for (int i = startIndex; i < a.Length; i++)
            {
                a[i] = value;
            }
        }

        /// <summary>
        /// Copies a list into a new array typed as a base class or interface of its elements.
        /// </summary>
        public static TBase[] ToBaseArray<TDerived, TBase>(IList<TDerived> src) where TDerived : TBase
        {
            TBase[] result = new TBase[src.Count];
            for (int i = 0; i < src.Count; i++)
            {
                result[i] = src[i];
            }
            return result;
        }
    }
}
