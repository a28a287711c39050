// Array helpers.
using System;

namespace Utilities
{
    public static class ArrayUtil
    {
        // Sets every element back to its default value
        public static void Clear<T>(T[] array)
        {
            Array.Clear(array, 0, array.Length);
        }
    }
}
