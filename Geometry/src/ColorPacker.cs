using System.Windows.Media;

namespace Geometry
{
    public static class ColorPacker
    {
        /// <summary>
        /// The colour as one 32-bit ARGB value, alpha in the high byte, as vertex colours take it.
        /// </summary>
        public static int ToInt(Color color)
        {
            return (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
        }
    }
}
