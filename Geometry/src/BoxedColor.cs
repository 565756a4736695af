using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// Helper moved here by the obfuscator: unboxes a colour value.
    /// </summary>
    public static class BoxedColor
    {
        internal static Color Unbox(object value)
        {
            return (Color)value;
        }
    }
}
