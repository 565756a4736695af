using System.Windows;

namespace Geometry
{
    /// <summary>
    /// Helper moved here by the obfuscator. The two trailing ints of the call are ignored.
    /// </summary>
    public static class RectExtents
    {
        internal static double GetRight(ref Rect rect, int key1, int key2)
        {
            return rect.Right;
        }
    }
}
