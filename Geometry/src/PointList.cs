using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The points of a shape or stroke, in drawing order. The first and last point are the start
    /// and end of the stroke under each of the names the shapes use for them.
    /// </summary>
    public class PointList : List<Point3D>
    {
        public PointList()
        {
        }

        public PointList(IEnumerable<Point3D> points) : base(points)
        {
        }

        public Point3D FirstPoint()
        {
            return this[0];
        }

        public Point3D GetFirst()
        {
            return this[0];
        }

        public Point3D First()
        {
            return this[0];
        }

        public Point3D StartPoint()
        {
            return this[0];
        }

        public Point3D GetStartPoint()
        {
            return this[0];
        }

        public Point3D GetStart()
        {
            return this[0];
        }

        public Point3D GetPoint()
        {
            return this[0];
        }

        public Point3D FirstVertex()
        {
            return this[0];
        }

        public Point3D LastPoint()
        {
            return this[Count - 1];
        }

        public Point3D GetLast()
        {
            return this[Count - 1];
        }

        public Point3D Last()
        {
            return this[Count - 1];
        }

        public Point3D EndPoint()
        {
            return this[Count - 1];
        }

        public Point3D GetEndPoint()
        {
            return this[Count - 1];
        }

        public Point3D GetEnd()
        {
            return this[Count - 1];
        }

        public Point3D LastVertex()
        {
            return this[Count - 1];
        }

        /// <summary>
        /// The smallest X, Y and Z over all points: the low corner of their box.
        /// </summary>
        public Point3D GetMin()
        {
            Point3D result = this[0];
            foreach (Point3D point in this)
            {
                result.X = Math.Min(result.X, point.X);
                result.Y = Math.Min(result.Y, point.Y);
                result.Z = Math.Min(result.Z, point.Z);
            }
            return result;
        }

        /// <summary>
        /// The largest X, Y and Z over all points: the high corner of their box.
        /// </summary>
        public Point3D GetMax()
        {
            Point3D result = this[0];
            foreach (Point3D point in this)
            {
                result.X = Math.Max(result.X, point.X);
                result.Y = Math.Max(result.Y, point.Y);
                result.Z = Math.Max(result.Z, point.Z);
            }
            return result;
        }

        public PointList Clone()
        {
            return new PointList(this);
        }

        public PointList ClonePoints()
        {
            return new PointList(this);
        }

        public PointList Copy()
        {
            return new PointList(this);
        }

        public PointList ToPointList()
        {
            return new PointList(this);
        }

        /// <summary>
        /// key1 and key2 are ignored, as in the helpers below.
        /// </summary>
        internal static void AttachClick(ButtonBase button, RoutedEventHandler handler, int key1, int key2)
        {
            button.Click += handler;
        }

        internal static void AddClick(ButtonBase button, RoutedEventHandler handler, int key1, int key2)
        {
            button.Click += handler;
        }

        internal static void DisposeObject(IDisposable target, int key1, int key2)
        {
            target.Dispose();
        }

        internal static object ParseEnum(Type enumType, string value, int key1, int key2)
        {
            return Enum.Parse(enumType, value);
        }

        internal static float GetHardMarginY(System.Drawing.Printing.PageSettings settings, int key1, int key2)
        {
            return settings.HardMarginY;
        }
    }
}
