/*
 * Extension methods for WPF points that add and subtract them, measure distances and angles,
 * offset points by angle and distance, rotate them, take bounding boxes and convert to 3D points.
 * Angles are in degrees in [0, 360), counted counterclockwise on screen from +X with Y growing
 * downward, so 90 means the other point has a smaller Y. AngleTo produces these angles and
 * OffsetPolar consumes them. MoveToward, the rotation helpers and GetBisector each measure an
 * angle from a center, adjust it, and offset from that center.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public static partial class PointExtensions
    {
        public static Point Add(this Point point, Point other)
        {
            return new Point(point.X + other.X, point.Y + other.Y);
        }

        public static Point Subtract(this Point point, Point other)
        {
            return new Point(point.X - other.X, point.Y - other.Y);
        }

        public static double Distance(this Point point, Point other)
        {
            double dx = point.X - other.X;
            double dy = point.Y - other.Y;
            return Math.Sqrt((dx * dx) + (dy * dy));
        }

        /// <summary>
        /// This skips the square root, which suits comparing distances: (0,0) to (3,4) gives 25
        /// where Distance gives 5.
        /// </summary>
        public static double DistanceSquared(this Point point, Point other)
        {
            double dx = point.X - other.X;
            double dy = point.Y - other.Y;
            return (dx * dx) + (dy * dy);
        }

        /// <summary>
        /// Axis-aligned cases return fixed angles first, so the Asin below never divides by a zero
        /// distance; coincident points give 0.
        /// </summary>
        public static double AngleTo(this Point point, Point other)
        {
            if (point.X == other.X)
            {
                if (point.Y == other.Y)
                {
                    return 0;
                }
                return point.Y < other.Y ? 270 : 90;
            }
            if (point.Y == other.Y)
            {
                return point.X < other.X ? 0 : 180;
            }
            double distance = Distance(point, other);
            double dy = Math.Abs(other.Y - point.Y);
            // Asin of |dy|/distance gives the acute angle to the horizontal, 0 to 90, which the
            // quadrant tests map onward. From (0,0): (1,-1) stays 45, (-1,-1) gives 135, (-1,1)
            // gives 225 and (1,1) gives 315.
            double angle = CurveGeometry.ToDegrees(Math.Asin(dy / distance));
            if (point.X > other.X && point.Y > other.Y)
            {
                angle = 180 - angle;
            }
            if (point.X > other.X && point.Y < other.Y)
            {
                angle = 180 + angle;
            }
            if (point.X < other.X && point.Y < other.Y)
            {
                angle = 270 + (90 - angle);
            }
            return angle;
        }

        public static Point Midpoint(this Point point, Point other)
        {
            return new Point((point.X + other.X) / 2, (point.Y + other.Y) / 2);
        }

        /// <summary>
        /// Y is subtracted because screen Y points down, matching AngleTo's convention.
        /// </summary>
        public static Point OffsetPolar(this Point point, double angle, double distance)
        {
            double dx = distance * CurveGeometry.CosDegrees(angle);
            double dy = distance * CurveGeometry.SinDegrees(angle);
            return new Point(point.X + dx, point.Y - dy);
        }

        /// <summary>
        /// The distance is not clamped, so a larger value goes past the target; coincident points
        /// give angle 0 and move along +X.
        /// </summary>
        public static Point MoveToward(this Point point, Point target, double distance)
        {
            return point.OffsetPolar(point.AngleTo(target), distance);
        }

        /// <summary>
        /// Subtracting angle from the current direction turns the point clockwise on screen by that
        /// many degrees at an unchanged distance from center.
        /// </summary>
        public static Point RotateAround(this Point point, double angle, Point center)
        {
            double currentAngle = center.AngleTo(point);
            // The angle is measured from center toward point, and the offset starts at center
            // itself.
            return center.OffsetPolar(-angle + currentAngle, center.Distance(point));
        }

        public static Point RotateAroundReverse(this Point point, double angle, Point center)
        {
            double currentAngle = center.AngleTo(point);
            return center.OffsetPolar(-angle + currentAngle, center.Distance(point));
        }

        public static Point RotateFromOrigin(this Point point, double angle)
        {
            Point origin = new Point(0, 0);
            double currentAngle = origin.AngleTo(point);
            return origin.OffsetPolar(-angle + currentAngle, origin.Distance(point));
        }

        /// <summary>
        /// The extremes start at opposite limits so the first point replaces them all. An empty
        /// list leaves them there, which gives a negative width that the Rect constructor rejects
        /// with an exception.
        /// </summary>
        public static Rect GetBounds(this List<Point> points)
        {
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            foreach (Point current in points)
            {
                if (current.X < minX) minX = current.X;
                if (current.Y < minY) minY = current.Y;
                if (current.X > maxX) maxX = current.X;
                if (current.Y > maxY) maxY = current.Y;
            }
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// An empty outer list yields a zero-size Rect at the origin; otherwise each path's box is
        /// merged with Rect.Union, and an empty inner path throws from GetBounds.
        /// </summary>
        public static Rect GetTotalBounds(this List<List<Point>> paths)
        {
            if (paths.Count == 0) return new Rect();
            Rect bounds = paths[0].GetBounds();
            for (int i = 1; i < paths.Count; i++) bounds.Union(paths[i].GetBounds());
            return bounds;
        }

        /// <summary>
        /// The result lies in the averaged direction from vertex, at point's distance from vertex;
        /// directions 0 and 90 give 45.
        /// </summary>
        public static Point GetBisector(this Point point, Point vertex, Point other)
        {
            double firstAngle = vertex.AngleTo(other);
            double secondAngle = vertex.AngleTo(point);
            // The two direction angles are averaged. Since each is below 360, the mean stays in
            // [0, 360).
            double angle = (firstAngle + secondAngle) / 2;
            if (angle >= 360)
            {
                angle -= 360;
            }
            return vertex.OffsetPolar(angle, vertex.Distance(point));
        }

        public static bool ContainsPoint(this Rect rect, Point point)
        {
            return rect.Contains(point.X, point.Y);
        }

        public static Point3D ToPoint3D(this Point point)
        {
            return new Point3D(point.X, point.Y, 0);
        }
    }
}
