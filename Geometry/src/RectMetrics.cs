using System.Windows;

namespace Geometry
{
    internal static class RectMetrics
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static double GetRight(ref Rect rect, int key1, int key2)
        {
            return rect.Right;
        }
    }
}
