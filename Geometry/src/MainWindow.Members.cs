using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Small helpers the obfuscator moved into this class; the two trailing ints of each call are ignored.
    /// </summary>
    public partial class MainWindow
    {
        internal static double ReadPointY(ref Point3D point, int key1, int key2)
        {
            return point.Y;
        }

        internal static ItemCollection GetItems(ItemsControl control, int key1, int key2)
        {
            return control.Items;
        }

        internal static double MeasureExtent(FormattedText text, int key1, int key2)
        {
            return text.Width;
        }
    }
}
