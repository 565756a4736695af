using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// Helper moved here by the obfuscator: unboxes a colour value.
    /// </summary>
    public static class ႠႷ
    {
        internal static Color Ⴄ(object value)
        {
            return (Color)value;
        }
    }
}
