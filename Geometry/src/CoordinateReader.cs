using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Coordinate getters the obfuscator moved out of the point types. The two trailing ints of
    /// each call are ignored.
    /// </summary>
    public static class CoordinateReader
    {
        internal static double ReadX(ref Point3D point, int key1, int key2)
        {
            return point.X;
        }

        internal static double ReadPointX(ref Point3D point, int key1, int key2)
        {
            return point.X;
        }

        internal static double GetX(ref Point3D point, int key1, int key2)
        {
            return point.X;
        }

        internal static double GetXCoordinate(ref Point3D point, int key1, int key2)
        {
            return point.X;
        }

        internal static double GetPoint3DX(ref Point3D point, int key1, int key2)
        {
            return point.X;
        }

        internal static double GetY(ref Point point, int key1, int key2)
        {
            return point.Y;
        }

        internal static double ReadCoordinate(ref Point point, int key1, int key2)
        {
            return point.Y;
        }

        internal static double GetPointY(ref Point point, int key1, int key2)
        {
            return point.Y;
        }
    }
}
