/*
 * Orders segment paths by a value read from the last point of each path's first element, and holds
 * thin helpers that each forward to one WPF or SlimDX call. The two trailing integer arguments are
 * ignored by every helper except StartFrame, where they choose the call.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
namespace Geometry
{
    public partial class PointXComparer : System.Collections.Generic.IComparer<SegmentPath>
    {
        public int Compare(SegmentPath x, SegmentPath y)
        {
            Point3D a = x[0].GetLast();
            // The x path's value comes through CoordinateReader.ReadX, and the y path's value for
            // the less-than test is read the same way.
            double firstX = CoordinateReader.ReadX(ref a, 469, 434);
            Point3D b = y[0].GetLast();
            if (firstX < CoordinateReader.ReadX(ref b, 741, 642))
            {
                return -1;
            }
            Point3D c = x[0].GetLast();
            double secondX = CoordinateReader.ReadX(ref c, 69, 34);
            Point3D d = y[0].GetLast();
            // The greater-than test reads x again but compares it with y's raw X field.
            if (secondX > d.X)
            {
                return 1;
            }
            // Neither test fired, so the two paths sort as equal.
            return 0;
        }

        internal static double ReadMatrixM12(ref Matrix3D matrix, int key1, int key2)
        {
            return matrix.M12;
        }

        internal static void TransformRect(ref Rect rect, System.Windows.Media.Matrix matrix, int key1, int key2)
        {
            // Rect is a struct, so passing it by ref lets the transform change the caller's copy.
            rect.Transform(matrix);
        }

        internal static void SetMargin(System.Windows.FrameworkElement element, System.Windows.Thickness margin, int key1, int key2)
        {
            element.Margin = margin;
        }

        internal static System.Windows.Point MultiplyPoint(System.Windows.Point point, System.Windows.Media.Matrix matrix, int key1, int key2)
        {
            return System.Windows.Point.Multiply(point, matrix);
        }

        internal static SlimDX.Result StartFrame(SlimDX.Direct3D9.Device device, int key1, int key2)
        {
            // XOR of the keys picks the call: for example, 64 and 14 give 78, so the frame is
            // presented; any other result begins a scene.
            if ((key2 ^ key1) == 78)
            {
                return device.Present();
            }
            return device.BeginScene();
        }

        internal static int GetStringLength(string text, int key1, int key2)
        {
            return text.Length;
        }

        internal static string ConcatToString(object first, object second, int unused1, int unused2)
        {
            // The string.Concat object overload treats a null argument as an empty string.
            return string.Concat(first, second);
        }
    }
}
