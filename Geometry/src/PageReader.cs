using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// Helper moved here by the obfuscator. The two trailing ints of the call are ignored.
    /// </summary>
    public static class PageReader
    {
        internal static void SetFontFamily(TextBlock block, FontFamily family, int key1, int key2)
        {
            block.FontFamily = family;
        }
    }
}
