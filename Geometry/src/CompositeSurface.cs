using System.Windows.Controls;

namespace Geometry
{
    /// <summary>
    /// Helper moved here by the obfuscator. The two trailing ints of the call are ignored.
    /// </summary>
    public static class CompositeSurface
    {
        internal static void SetFontSize(Control control, double size, int key1, int key2)
        {
            control.FontSize = size;
        }
    }
}
