using System;

namespace Geometry
{
    /// <summary>
    /// Shallow copies of arrays. The two trailing ints of each call are ignored.
    /// </summary>
    public static class ArrayCloner
    {
        internal static object Copy(object array, int key1, int key2)
        {
            return ((Array)array).Clone();
        }

        internal static object Clone(Array array, int key1, int key2)
        {
            return array.Clone();
        }

        internal static string[] CloneArray(string[] array, int key1, int key2)
        {
            return (string[])array.Clone();
        }
    }
}
