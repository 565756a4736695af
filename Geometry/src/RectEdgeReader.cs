using System.Windows;

namespace Geometry
{
    public static class RectEdgeReader
    {
        internal static Point GetTopRight(ref Rect rect, int key1, int key2)
        {
            return rect.TopRight;
        }
    }
}
