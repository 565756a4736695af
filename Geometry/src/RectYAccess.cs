using System.Windows;

namespace Geometry
{
    internal static class RectYAccess
    {
        /// <summary>
        /// The lower edge, where the outline's last two corners lie. key1 and key2 are ignored.
        /// </summary>
        internal static double GetY(ref Rect rect, int key1, int key2)
        {
            return rect.Bottom;
        }
    }
}
