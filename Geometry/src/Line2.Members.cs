using System;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The names the tools call the line by (they stand in the repeat copy Line2.cs), handed on
    /// to the members of this class; DistanceTo comes from that copy.
    /// </summary>
    public partial class Line2
    {
        public bool IsDegenerate
        {
            get
            {
                return this.NoIntersection;
            }
        }

        public Point3D ReflectPoint(Point3D point)
        {
            return this.Reflect(point);
        }

        public Point3D IntersectWith(Line2 other)
        {
            return this.Intersect(other);
        }

        public double DistanceTo(Point3D point)
        {
            // Distance is |y - m x - k| / sqrt(1 + m²). For example, point (0,0) and line y = x +
            // 1 give 1/√2.
            if (this.IsVertical) return Math.Abs(point.X - this.Intercept);
            double d = Math.Sqrt(1 + this.Slope * this.Slope);
            return Math.Abs((point.Y - this.Slope * point.X - this.Intercept) / d);
        }

        public static Point3D[] LineCircleIntersection(Point3D start, Point3D end, Point3D center, double radius)
        {
            return IntersectLineCircle(start, end, center, radius);
        }

        internal static double GetPointX(ref System.Windows.Point point, int key1, int key2)
        {
            return point.X;
        }

        internal static string JoinStrings(object first, object second, object third, int key1, int key2)
        {
            return string.Concat(first, second, third);
        }

        internal static void RemoveItemAt(ItemCollection items, int index, int key1, int key2)
        {
            items.RemoveAt(index);
        }

        internal static Point3D TransformPoint(Point3D point, Matrix3D matrix, int key1, int key2)
        {
            return matrix.Transform(point);
        }
    }
}
