using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// Helpers moved here by the obfuscator. The two trailing ints of each call are ignored.
    /// </summary>
    public static class ConicSurface
    {
        internal static void SetSelectedValue(ComboBox box, string value, int key1, int key2)
        {
            box.SelectedValue = value;
        }

        internal static double GetTextHeight(FormattedText text, int key1, int key2)
        {
            return text.Height;
        }
    }
}
