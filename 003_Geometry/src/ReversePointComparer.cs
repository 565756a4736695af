using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Orders points by falling X, so every other drill row is visited backwards.
    /// </summary>
    public class ReversePointComparer : IComparer<Point3D>
    {
        public int Compare(Point3D x, Point3D y)
        {
            return y.X.CompareTo(x.X);
        }
    }
}
