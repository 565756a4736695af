using System.Windows.Media.Media3D;

namespace Geometry
{
    internal static class PointMath3
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static double GetX(ref Point3D point, int key1, int key2)
        {
            return point.X;
        }
    }
}
