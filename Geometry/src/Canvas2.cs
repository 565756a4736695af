using System.Windows;

namespace Geometry
{
    internal static class Canvas2
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static void InflateRect(ref Rect rect, double width, double height, int key1, int key2)
        {
            rect.Inflate(width, height);
        }
    }
}
