using System.Windows;

namespace Geometry
{
    /// <summary>
    /// Helper moved here by the obfuscator. The two trailing ints of the call are ignored.
    /// </summary>
    public static class RectOps
    {
        internal static void Inflate(ref Rect rect, double width, double height, int key1, int key2)
        {
            rect.Inflate(width, height);
        }
    }
}
