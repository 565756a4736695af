using System.Windows;

namespace Geometry
{
    internal static class RectHelper
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static double GetRight(ref Rect rect, int key1, int key2)
        {
            return rect.Right;
        }

        internal static bool Overlaps(ref Rect rect, Rect other, int key1, int key2)
        {
            return rect.IntersectsWith(other);
        }

        internal static bool Intersects(ref Rect rect, Rect other, int key1, int key2)
        {
            return rect.IntersectsWith(other);
        }

        internal static bool IntersectsWith(ref Rect rect, Rect other, int key1, int key2)
        {
            return rect.IntersectsWith(other);
        }
    }
}
