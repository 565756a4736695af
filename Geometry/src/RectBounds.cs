using System.Windows;

namespace Geometry
{
    internal static class RectBounds
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static bool Intersects(ref Rect rect, Rect other, int key1, int key2)
        {
            return rect.IntersectsWith(other);
        }
    }
}
