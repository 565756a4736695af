/*
 * Orders segment paths by a value read through MainWindow.ReadPointY from the last point of each
 * path's first element, returning -1, 1 or 0.
 */
using System.Collections.Generic;
namespace Geometry
{
    public class PointYComparer : System.Collections.Generic.IComparer<SegmentPath>
    {
        public int Compare(SegmentPath x, SegmentPath y)
        {
            System.Windows.Media.Media3D.Point3D a = x[0].GetLast();
            double firstY = MainWindow.ReadPointY(ref a, 636, 594);
            System.Windows.Media.Media3D.Point3D b = y[0].GetLast();
            if (firstY < MainWindow.ReadPointY(ref b, 331, 357))
            {
                return -1;
            }
            System.Windows.Media.Media3D.Point3D c = x[0].GetLast();
            double secondY = MainWindow.ReadPointY(ref c, 596, 634);
            System.Windows.Media.Media3D.Point3D d = y[0].GetLast();
            // The greater-than test compares the value read for x with y's raw Y field, not with a
            // ReadPointY result.
            if (secondY > d.Y)
            {
                return 1;
            }
            return 0;
        }
    }
}
