using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The route and hatch line generator of the contour-based document version. Only the
    /// helpers moved into it are written here (their two trailing ints are ignored); the
    /// generator itself is OrthogonalRouter of the polygon-based version and is not copied.
    /// </summary>
    public class RouteGenerator
    {
        /// <summary>
        /// Writes a section or tag name as a length-prefixed string.
        /// </summary>
        internal static void WriteLabel(BinaryWriter writer, string label, int key1, int key2)
        {
            writer.Write(label);
        }

        internal static double ReadSizeX(ref Rect3D rect, int key1, int key2)
        {
            return rect.SizeX;
        }
    }
}
