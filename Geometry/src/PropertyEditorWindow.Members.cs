using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Helpers the obfuscator moved into this class; the two trailing ints of each call are
    /// ignored.
    /// </summary>
    public partial class PropertyEditorWindow
    {
        internal static double ReadPointY(ref Point3D point, int key1, int key2)
        {
            return point.Y;
        }

        internal static char GetCharAt(string text, int index, int key1, int key2)
        {
            return text[index];
        }
    }
}
