/*
 * Orders Point3D values by descending X, so the largest X sorts first, and treats equal X as equal
 * whatever Y and Z are. GetY reads the Y coordinate of the given PdfSharp point.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Geometry
{
    public class PointXDescendingComparer : System.Collections.Generic.IComparer<System.Windows.Media.Media3D.Point3D>
    {
        public int Compare(System.Windows.Media.Media3D.Point3D x, System.Windows.Media.Media3D.Point3D y)
        {
            if (x.X == y.X)
            {
                return 0;
            }
            if (x.X > y.X)
            {
                return -1;
            }
            return 1;
        }

        internal static double GetY(ref PdfSharp.Drawing.XPoint point, int key1, int key2)
        {
            return point.Y;
        }
    }
}
