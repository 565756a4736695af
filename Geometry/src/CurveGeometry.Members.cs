using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The names the callers reach through CurveGeometry for the drawing units, tolerances and
    /// the angle, arc and circle helpers that stand in Tolerances (CurveMath).
    /// </summary>
    public static partial class CurveGeometry
    {
        public static double Tolerance { get { return Tolerances.Tolerance; } }

        public static double UnitScale { get { return Tolerances.UnitScale; } }

        /// <summary>
        /// Squared distance below which two points are taken as one.
        /// </summary>
        public static double ParallelTolerance { get { return Tolerances.Epsilon; } }

        public static double SmallTolerance { get { return Tolerances.Epsilon; } }

        public static double LooseTolerance { get { return Tolerances.LooseEpsilon; } }

        /// <summary>
        /// The crossing of the lines through first-second and third-fourth in the XY plane;
        /// onFirst and onSecond tell whether it lies within each segment. Parallel lines have
        /// no crossing: the first point comes back, on neither segment.
        /// </summary>
        public static Point3D IntersectLines(Point3D first, Point3D second, Point3D third, Point3D fourth, ref bool onFirst, ref bool onSecond)
        {
            double dx1 = second.X - first.X;
            double dy1 = second.Y - first.Y;
            double dx2 = fourth.X - third.X;
            double dy2 = fourth.Y - third.Y;
            double denominator = dx1 * dy2 - dy1 * dx2;
            if (Math.Abs(denominator) < ParallelTolerance)
            {
                onFirst = false;
                onSecond = false;
                return first;
            }
            double t = ((third.X - first.X) * dy2 - (third.Y - first.Y) * dx2) / denominator;
            double u = ((third.X - first.X) * dy1 - (third.Y - first.Y) * dx1) / denominator;
            onFirst = t >= 0.0 && t <= 1.0;
            onSecond = u >= 0.0 && u <= 1.0;
            return new Point3D(first.X + t * dx1, first.Y + t * dy1, first.Z + t * (second.Z - first.Z));
        }

        /// <summary>
        /// The format numbers are shown with; set with the unit.
        /// </summary>
        public static string DefaultLabel
        {
            get { return Tolerances.NumberFormat; }
            set { Tolerances.NumberFormat = value; }
        }

        public static void UseMetricUnits()
        {
            Tolerances.UseMillimeters();
        }

        public static void UseInchUnits()
        {
            Tolerances.UseInches();
        }

        public static double ToRadians(double degrees)
        {
            return Tolerances.ToRadians(degrees);
        }

        public static double ToDegrees(double radians)
        {
            return Tolerances.ToDegrees(radians);
        }

        public static double AbsoluteValue(double value)
        {
            return Math.Abs(value);
        }

        public static double SinDegrees(double degrees)
        {
            return Tolerances.SinDegrees(degrees);
        }

        public static double CosDegrees(double degrees)
        {
            return Tolerances.CosDegrees(degrees);
        }

        public static double TanDegrees(double degrees)
        {
            return Math.Tan(Tolerances.ToRadians(degrees));
        }

        public static double ArcCosDegrees(double value)
        {
            return Tolerances.ToDegrees(Math.Acos(value));
        }

        public static double ArcTan2Degrees(double y, double x)
        {
            return Tolerances.Atan2Degrees(y, x);
        }

        /// <summary>
        /// The random number as a table entry of the licence payload: never zero, so that its sign
        /// can carry a flag.
        /// </summary>
        public static int WrapIndex(int value)
        {
            return value % int.MaxValue + 1;
        }

        /// <summary>
        /// The points strictly between start and end, no more than step apart; the caller adds
        /// the end.
        /// </summary>
        public static List<double[]> ResampleCurve(double[] start, double[] end, double step)
        {
            return Tolerances.Subdivide(start, end, step);
        }

        public static List<double[]> InterpolateArc(double x1, double y1, double z1, double centerX, double centerY, double x2, double y2, double z2, bool direction, double step)
        {
            return Tolerances.ArcPoints(x1, y1, z1, centerX, centerY, x2, y2, z2, direction, step);
        }

        public static List<double[]> SampleArc(double x1, double y1, double z1, double centerX, double centerY, double x2, double y2, double z2, bool direction, double step)
        {
            return Tolerances.ArcPoints(x1, y1, z1, centerX, centerY, x2, y2, z2, direction, step);
        }

        /// <summary>
        /// The full circle around (centerX, centerY) that starts and ends at (x, y, z).
        /// </summary>
        public static List<double[]> SampleArcByStep(double x, double y, double z, double centerX, double centerY, double step)
        {
            return Tolerances.TessellateCircle(x, y, z, centerX, centerY, step);
        }

        public static List<double[]> SampleArcCircle(double centerX, double centerY, double radius, double step)
        {
            return Tolerances.CirclePoints(centerX, centerY, radius, step);
        }

        public static bool IsWithinBoundingBox(Point3D start, Point3D end, Point3D point, double margin)
        {
            return Tolerances.IsNearSegment(start, end, point, margin);
        }

        /// <summary>
        /// The distance from the point to the segment from start to end.
        /// </summary>
        public static double ParabolaCoefficient(Point3D point, Point3D start, Point3D end)
        {
            return Tolerances.DistanceToSegment(point, start, end);
        }

        /// <summary>
        /// True when the point (on the line through first and second) lies between them.
        /// </summary>
        public static bool ArePointsInOrder(Point3D first, Point3D second, Point3D point)
        {
            return Tolerances.IsOnSegment(first, second, point);
        }

        /// <summary>
        /// The centre of the circle through the three points.
        /// </summary>
        public static Point3D InterpolateSpline(Point3D first, Point3D second, Point3D third)
        {
            return Tolerances.CircleCenter(first, second, third);
        }

        /// <summary>
        /// The points where two circles meet.
        /// </summary>
        public static Point3D[] ComputeBezierTangentHandles(Point3D center1, double radius1, Point3D center2, double radius2)
        {
            return Tolerances.IntersectCircles(center1, radius1, center2, radius2);
        }

        /// <summary>
        /// The foot of the perpendicular from the point to the line through start and end, in the
        /// XY plane at the point's Z; hit tells whether it falls between start and end.
        /// </summary>
        public static Point3D IntersectLineSegments(Point3D start, Point3D end, Point3D point, ref bool hit)
        {
            double dx = end.X - start.X;
            double dy = end.Y - start.Y;
            double lengthSquared = dx * dx + dy * dy;
            if (lengthSquared == 0)
            {
                hit = false;
                return start;
            }

            double t = ((point.X - start.X) * dx + (point.Y - start.Y) * dy) / lengthSquared;
            hit = t >= 0 && t <= 1;
            return new Point3D(start.X + t * dx, start.Y + t * dy, point.Z);
        }

        /// <summary>
        /// The points where the line through start and end crosses the circle around center, in
        /// the XY plane with Z = 0: none, one when it touches, or two.
        /// </summary>
        public static Point3D[] IntersectSegmentWithCircle(Point3D start, Point3D end, Point3D center, double radius)
        {
            double dx = end.X - start.X;
            double dy = end.Y - start.Y;
            double fx = start.X - center.X;
            double fy = start.Y - center.Y;
            double a = dx * dx + dy * dy;
            double b = 2 * (fx * dx + fy * dy);
            double c = fx * fx + fy * fy - radius * radius;
            double discriminant = b * b - 4 * a * c;
            if (a == 0 || discriminant < 0)
            {
                return new Point3D[0];
            }

            if (discriminant == 0)
            {
                double t = -b / (2 * a);
                return new Point3D[] { new Point3D(start.X + t * dx, start.Y + t * dy, 0) };
            }

            double root = Math.Sqrt(discriminant);
            double t1 = (-b - root) / (2 * a);
            double t2 = (-b + root) / (2 * a);
            return new Point3D[]
            {
                new Point3D(start.X + t1 * dx, start.Y + t1 * dy, 0),
                new Point3D(start.X + t2 * dx, start.Y + t2 * dy, 0)
            };
        }

        public static Point3D[] SegmentCircleIntersections(Point3D start, Point3D end, Point3D center, double radius)
        {
            return IntersectSegmentWithCircle(start, end, center, radius);
        }
    }
}
