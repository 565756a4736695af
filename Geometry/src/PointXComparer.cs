/*
 * Orders Point3D values by ascending X alone, so points with equal X compare as equal whatever
 * their Y and Z.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class PointXComparer : IComparer<Point3D>
    {
        public int Compare(Point3D x, Point3D y)
        {
            if (x.X == y.X)
            {
                return 0;
            }
            if (x.X < y.X)
            {
                return -1;
            }
            return 1;
        }
    }
}
