using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Helper moved here by the obfuscator. The two trailing ints of the call are ignored.
    /// </summary>
    public static class ArcHelper
    {
        /// <summary>The step from the first point to the second.</summary>
        internal static Vector3D VectorBetween(Point3D from, Point3D to, int key1, int key2)
        {
            return to - from;
        }
    }
}
