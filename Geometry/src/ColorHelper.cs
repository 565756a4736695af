using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// Colour helpers. The two trailing ints of AreDifferent are ignored.
    /// </summary>
    public static class ColorHelper
    {
        /// <summary>The colour packed as a 32-bit ARGB value.</summary>
        public static int ToArgb(Color color)
        {
            return (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
        }

        internal static bool AreDifferent(Color first, Color second, int key1, int key2)
        {
            return first != second;
        }
    }
}
