using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// Helpers the obfuscator moved into this class; the two trailing ints of each call are
    /// ignored.
    /// </summary>
    public partial class SpriteRenderer
    {
        internal static object GetHeaderContent(HeaderedItemsControl control, int key1, int key2)
        {
            return control.Header;
        }

        internal static Point ToScreenPoint(Visual visual, Point point, int key1, int key2)
        {
            return visual.PointToScreen(point);
        }

        internal static string FormatFloat(ref float value, string format, int key1, int key2)
        {
            return value.ToString(format);
        }
    }
}
