global using CurveMath = Geometry.Tolerances;

using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// The drawing units and the tolerances, sizes and number format that follow them, with the
	/// angle, arc, circle, line and spline helpers the shapes and the motion code share.
	/// Lengths are given in millimetres and converted to the current unit: with inches set, one
	/// millimetre is 1/25.4. Several members are the same value or function under more than one
	/// name, as the callers use them.
	/// </summary>
	// The sizes and defaults below (tolerances, tool size, spacing, safe offset and the rest) are
	// not in the files; their millimetre values are chosen to suit what their callers do with them.
	public static class Tolerances
	{
		private static double millimeter = 1.0;

		private static double unitFactor = 1.0;

		private static string numberFormat = "0.00";

		/// <summary>
		/// One millimetre in the current unit. Dimension arrows, markers and text sizes are
		/// multiples of it.
		/// </summary>
		public static double Millimeter { get { return millimeter; } }

		public static double MillimeterScale { get { return millimeter; } }

		public static double Scale { get { return millimeter; } }

		public static double UnitScale { get { return millimeter; } }

		public static double Unit { get { return millimeter; } }

		public static double UnitLength { get { return millimeter; } }

		public static double ArrowSize { get { return millimeter; } }

		public static double MarkerSize { get { return millimeter; } }

		public static double Size { get { return millimeter; } }

		public static double OneMillimeter { get { return millimeter; } }

		/// <summary>
		/// Millimetres per drawing unit: 1 when the drawing is in millimetres, 25.4 in inches.
		/// </summary>
		public static double UnitFactor { get { return unitFactor; } }

		/// <summary>
		/// Points closer than this count as the same point.
		/// </summary>
		public static double Epsilon { get { return 0.001 * millimeter; } }

		public static double PointEpsilon { get { return Epsilon; } }

		public static double ZeroEpsilon { get { return Epsilon; } }

		public static double LooseEpsilon { get { return 0.01 * millimeter; } }

		public static double Tolerance { get { return 0.01 * millimeter; } }

		public static double MinLength { get { return 0.01 * millimeter; } }

		/// <summary>
		/// Arcs shorter than this that are nearly straight are treated as lines.
		/// </summary>
		public static double MinArcLength { get { return 0.5 * millimeter; } }

		public static double LengthTolerance { get { return MinArcLength; } }

		public static double DefaultToolSize { get { return 3.0 * millimeter; } }

		public static double DefaultStep { get { return 1.0 * millimeter; } }

		public static double DefaultSpacing { get { return DefaultStep; } }

		public static double DefaultLength { get { return 10.0 * millimeter; } }

		public static double SafeOffset { get { return 5.0 * millimeter; } }

		public static double DepthUnit { get { return 1.0 * millimeter; } }

		public static double DefaultHumidity { get { return 1.0 * millimeter; } }

		public static double NormalCut { get { return DefaultHumidity; } }

		/// <summary>
		/// The format numbers are shown with. The main window builds it from a base text and one
		/// suffix per decimal digit after the unit is chosen.
		/// </summary>
		public static string NumberFormat
		{
			get { return numberFormat; }
			set { numberFormat = value; }
		}

		public static string Pattern
		{
			get { return numberFormat; }
			set { numberFormat = value; }
		}

		public static string DecimalFormat { get { return numberFormat; } }

		public static string LengthFormat { get { return numberFormat; } }

		public static string ValueFormat { get { return numberFormat; } }

		public static void UseMillimeters()
		{
			millimeter = 1.0;
			unitFactor = 1.0;
		}

		public static void UseInches()
		{
			millimeter = 1.0 / 25.4;
			unitFactor = 25.4;
		}

		public static void SetMillimeter()
		{
			UseMillimeters();
		}

		public static void SetInch()
		{
			UseInches();
		}

		/// <summary>
		/// The first of the two unit setups, chosen by a stored 1: millimetres.
		/// </summary>
		public static void UseDefaultUnits()
		{
			UseMillimeters();
		}

		public static void UseAlternateUnits()
		{
			UseInches();
		}

		public static void Init()
		{
			UseMillimeters();
		}

		public static void InitAlternate()
		{
			UseInches();
		}

		public static double ToRadians(double degrees)
		{
			return degrees * Math.PI / 180.0;
		}

		public static double DegreesToRadians(double degrees)
		{
			return ToRadians(degrees);
		}

		public static double ToDegrees(double radians)
		{
			return radians * 180.0 / Math.PI;
		}

		public static double RadiansToDegrees(double radians)
		{
			return ToDegrees(radians);
		}

		public static double Abs(double value)
		{
			return Math.Abs(value);
		}

		public static double Absolute(double value)
		{
			return Math.Abs(value);
		}

		public static double Adjust(double value)
		{
			return Math.Abs(value);
		}

		public static double Magnitude(double value)
		{
			return Math.Abs(value);
		}

		public static int Magnitude(int value)
		{
			return Math.Abs(value);
		}

		/// <summary>
		/// The tangent of an angle in radians.
		/// </summary>
		public static double Tan(double radians)
		{
			return Math.Tan(radians);
		}

		public static double Tangent(double radians)
		{
			return Math.Tan(radians);
		}

		/// <summary>
		/// The sine of an angle in radians.
		/// </summary>
		public static double Sine(double radians)
		{
			return Math.Sin(radians);
		}

		public static double CosDegrees(double degrees)
		{
			return Math.Cos(ToRadians(degrees));
		}

		public static double SinDegrees(double degrees)
		{
			return Math.Sin(ToRadians(degrees));
		}

		public static double Cos(double degrees)
		{
			return CosDegrees(degrees);
		}

		public static double Sin(double degrees)
		{
			return SinDegrees(degrees);
		}

		/// <summary>
		/// The angle of the vector (x, y) in radians, as Math.Atan2(y, x).
		/// </summary>
		public static double Atan2(double y, double x)
		{
			return Math.Atan2(y, x);
		}

		public static double Atan2Degrees(double y, double x)
		{
			return ToDegrees(Math.Atan2(y, x));
		}

		public static double Atan2InDegrees(double y, double x)
		{
			return Atan2Degrees(y, x);
		}

		public static double AsinDegrees(double value)
		{
			return ToDegrees(Math.Asin(value));
		}

		public static double ArcSineDegrees(double value)
		{
			return AsinDegrees(value);
		}

		/// <summary>
		/// The same angle in degrees, brought into [0, 360).
		/// </summary>
		public static double NormalizeAngle(double degrees)
		{
			degrees = degrees % 360.0;
			if (degrees < 0.0)
			{
				degrees += 360.0;
			}
			return degrees;
		}

		/// <summary>
		/// The angle of the point seen from the centre, in degrees from the X axis, in [0, 360).
		/// </summary>
		private static double AngleOf(double centerX, double centerY, double x, double y)
		{
			return NormalizeAngle(ToDegrees(Math.Atan2(y - centerY, x - centerX)));
		}

		/// <summary>
		/// The sweep from angle a to angle b in degrees: with counterClockwise the angles increase,
		/// otherwise they decrease. Equal angles give a full turn.
		/// </summary>
		private static double Sweep(double a, double b, bool counterClockwise)
		{
			if (!counterClockwise)
			{
				double c = a;
				a = b;
				b = c;
			}
			if (a < b)
			{
				return b - a;
			}
			return 360.0 - a + b;
		}

		/// <summary>
		/// True when the point's direction from the centre lies on the arc from first to second,
		/// taken in the same sense as the arc's sweep (counterclockwise when the flag is set).
		/// </summary>
		public static bool IsOnArc(Point3D point, Point3D first, Point3D center, Point3D second, bool counterClockwise)
		{
			double start = AngleOf(center.X, center.Y, first.X, first.Y);
			double toPoint = Sweep(start, AngleOf(center.X, center.Y, point.X, point.Y), counterClockwise);
			double toEnd = Sweep(start, AngleOf(center.X, center.Y, second.X, second.Y), counterClockwise);
			return toPoint <= toEnd;
		}

		/// <summary>
		/// Points along the arc from (x1, y1, z1) around (centerX, centerY) to (x2, y2, z2), both
		/// ends included, no more than step apart along the arc; Z changes evenly, so a helix
		/// comes out when the ends differ in Z. The arc runs counterclockwise when the flag is set.
		/// Equal ends give a full circle.
		/// </summary>
		public static List<double[]> ArcPoints(double x1, double y1, double z1, double centerX, double centerY, double x2, double y2, double z2, bool counterClockwise, double step)
		{
			List<double[]> points = new List<double[]>();
			double radius = Math.Sqrt((x1 - centerX) * (x1 - centerX) + (y1 - centerY) * (y1 - centerY));
			double start = AngleOf(centerX, centerY, x1, y1);
			double sweep = Sweep(start, AngleOf(centerX, centerY, x2, y2), counterClockwise);
			double length = radius * ToRadians(sweep);
			int segments = 1;
			if (step > 0.0)
			{
				segments = Math.Max(1, (int)Math.Ceiling(length / step));
			}
			double direction = counterClockwise ? 1.0 : -1.0;
			for (int i = 0; i < segments; i++)
			{
				double angle = ToRadians(start + direction * sweep * i / segments);
				points.Add(new double[] { centerX + radius * Math.Cos(angle), centerY + radius * Math.Sin(angle), z1 + (z2 - z1) * i / segments });
			}
			points.Add(new double[] { x2, y2, z2 });
			return points;
		}

		public static List<double[]> ArcToPoints(double x1, double y1, double z1, double centerX, double centerY, double x2, double y2, double z2, bool counterClockwise, double step)
		{
			return ArcPoints(x1, y1, z1, centerX, centerY, x2, y2, z2, counterClockwise, step);
		}

		public static List<double[]> ComputeArcPoints(double x1, double y1, double z1, double centerX, double centerY, double x2, double y2, double z2, bool counterClockwise, double step)
		{
			return ArcPoints(x1, y1, z1, centerX, centerY, x2, y2, z2, counterClockwise, step);
		}

		public static List<double[]> SplitArc(double x1, double y1, double z1, double centerX, double centerY, double x2, double y2, double z2, bool counterClockwise, double step)
		{
			return ArcPoints(x1, y1, z1, centerX, centerY, x2, y2, z2, counterClockwise, step);
		}

		public static List<double[]> Arc(double x1, double y1, double z1, double centerX, double centerY, double x2, double y2, double z2, bool counterClockwise, double step)
		{
			return ArcPoints(x1, y1, z1, centerX, centerY, x2, y2, z2, counterClockwise, step);
		}

		public static List<double[]> Tessellate(double x1, double y1, double z1, double centerX, double centerY, double x2, double y2, double z2, bool counterClockwise, double step)
		{
			return ArcPoints(x1, y1, z1, centerX, centerY, x2, y2, z2, counterClockwise, step);
		}

		public static List<double[]> TessellateArc(double x1, double y1, double z1, double centerX, double centerY, double x2, double y2, double z2, bool counterClockwise, double step)
		{
			return ArcPoints(x1, y1, z1, centerX, centerY, x2, y2, z2, counterClockwise, step);
		}

		/// <summary>
		/// The full circle around (centerX, centerY) that starts and ends at (x, y, z).
		/// </summary>
		public static List<double[]> TessellateCircle(double x, double y, double z, double centerX, double centerY, double step)
		{
			return ArcPoints(x, y, z, centerX, centerY, x, y, z, true, step);
		}

		public static List<double[]> CirclePoints(double x, double y, double z, double centerX, double centerY, double step)
		{
			return TessellateCircle(x, y, z, centerX, centerY, step);
		}

		/// <summary>
		/// The full circle of the given radius around (centerX, centerY), starting on the X axis
		/// and closed, with points no more than step apart.
		/// </summary>
		public static List<double[]> CirclePoints(double centerX, double centerY, double radius, double step)
		{
			return TessellateCircle(centerX + radius, centerY, 0.0, centerX, centerY, step);
		}

		public static List<double[]> GetCirclePoints(double centerX, double centerY, double radius, double step)
		{
			return CirclePoints(centerX, centerY, radius, step);
		}

		public static List<double[]> CircleToPoints(double centerX, double centerY, double radius, double step)
		{
			return CirclePoints(centerX, centerY, radius, step);
		}

		public static List<double[]> CreateRing(double centerX, double centerY, double radius, double step)
		{
			return CirclePoints(centerX, centerY, radius, step);
		}

		public static List<double[]> Circle(double centerX, double centerY, double radius, double step)
		{
			return CirclePoints(centerX, centerY, radius, step);
		}

		public static List<double[]> CreateCircle(double centerX, double centerY, double radius, double step)
		{
			return CirclePoints(centerX, centerY, radius, step);
		}

		/// <summary>
		/// The points strictly between start and end, evenly spaced no more than step apart; the
		/// caller adds the ends.
		/// </summary>
		public static List<double[]> Subdivide(double[] start, double[] end, double step)
		{
			List<double[]> points = new List<double[]>();
			double length = 0.0;
			for (int i = 0; i < start.Length; i++)
			{
				length += (end[i] - start[i]) * (end[i] - start[i]);
			}
			length = Math.Sqrt(length);
			if (step <= 0.0 || length <= step)
			{
				return points;
			}
			int segments = (int)Math.Ceiling(length / step);
			for (int n = 1; n < segments; n++)
			{
				double[] point = new double[start.Length];
				for (int i = 0; i < start.Length; i++)
				{
					point[i] = start[i] + (end[i] - start[i]) * n / segments;
				}
				points.Add(point);
			}
			return points;
		}

		public static List<double[]> SplitLine(double[] start, double[] end, double step)
		{
			return Subdivide(start, end, step);
		}

		public static List<double[]> DivideLine(double[] start, double[] end, double step)
		{
			return Subdivide(start, end, step);
		}

		/// <summary>
		/// As Subdivide, with the end point added last.
		/// </summary>
		public static List<double[]> Interpolate(double[] start, double[] end, double step)
		{
			List<double[]> points = Subdivide(start, end, step);
			points.Add((double[])end.Clone());
			return points;
		}

		/// <summary>
		/// An Archimedean spiral from the centre out to the radius, growing by pitch each turn,
		/// with points about step apart along it; clockwise when the flag is set. The points are
		/// offsets from the centre, with Z = 0.
		/// </summary>
		public static List<double[]> SpiralPoints(double pitch, double radius, double step, bool clockwise)
		{
			List<double[]> points = new List<double[]>();
			double sign = clockwise ? -1.0 : 1.0;
			double angle = 0.0;
			double r = 0.0;
			points.Add(new double[] { 0.0, 0.0, 0.0 });
			while (pitch > 0.0 && step > 0.0 && r < radius)
			{
				angle += step / Math.Max(r, step);
				r = Math.Min(radius, pitch * angle / (2.0 * Math.PI));
				points.Add(new double[] { r * Math.Cos(angle), sign * r * Math.Sin(angle), 0.0 });
			}
			return points;
		}

		/// <summary>
		/// SpiralPoints with the point spacing never below the given tolerance.
		/// </summary>
		public static List<double[]> GeneratePath(double pitch, double radius, double tolerance, double step, bool clockwise)
		{
			return SpiralPoints(pitch, radius, Math.Max(step, tolerance), clockwise);
		}

		public static List<double[]> GeneratePoints(double pitch, double radius, double tolerance, double step, bool clockwise)
		{
			return GeneratePath(pitch, radius, tolerance, step, clockwise);
		}

		/// <summary>
		/// The centre of the circle through three points in the XY plane, at the first point's Z.
		/// </summary>
		public static Point3D CircleCenter(Point3D first, Point3D second, Point3D third)
		{
			double d = 2.0 * (first.X * (second.Y - third.Y) + second.X * (third.Y - first.Y) + third.X * (first.Y - second.Y));
			double a = first.X * first.X + first.Y * first.Y;
			double b = second.X * second.X + second.Y * second.Y;
			double c = third.X * third.X + third.Y * third.Y;
			double x = (a * (second.Y - third.Y) + b * (third.Y - first.Y) + c * (first.Y - second.Y)) / d;
			double y = (a * (third.X - second.X) + b * (first.X - third.X) + c * (second.X - first.X)) / d;
			return new Point3D(x, y, first.Z);
		}

		public static Point3D Circumcenter(Point3D first, Point3D second, Point3D third)
		{
			return CircleCenter(first, second, third);
		}

		/// <summary>
		/// The intersections of two circles in the XY plane, with Z = 0: none when they do not
		/// meet or one lies inside the other, otherwise two points (equal when they touch).
		/// </summary>
		public static Point3D[] IntersectCircles(Point3D center1, double radius1, Point3D center2, double radius2)
		{
			double dx = center2.X - center1.X;
			double dy = center2.Y - center1.Y;
			double distance = Math.Sqrt(dx * dx + dy * dy);
			if (distance > radius1 + radius2 || distance + Math.Min(radius1, radius2) < Math.Max(radius1, radius2))
			{
				return new Point3D[0];
			}
			double along = (radius1 * radius1 - radius2 * radius2 + distance * distance) / (2.0 * distance);
			double across = Math.Sqrt(Math.Max(0.0, radius1 * radius1 - along * along));
			double midX = center1.X + along * dx / distance;
			double midY = center1.Y + along * dy / distance;
			return new Point3D[]
			{
				new Point3D(midX + across * dy / distance, midY - across * dx / distance, 0.0),
				new Point3D(midX - across * dy / distance, midY + across * dx / distance, 0.0)
			};
		}

		/// <summary>
		/// The point of the array nearest to the given point.
		/// </summary>
		public static Point3D Nearest(Point3D[] points, Point3D point)
		{
			Point3D nearest = points[0];
			double best = (points[0] - point).Length;
			for (int i = 1; i < points.Length; i++)
			{
				double distance = (points[i] - point).Length;
				if (distance < best)
				{
					best = distance;
					nearest = points[i];
				}
			}
			return nearest;
		}

		/// <summary>
		/// The distance in the XY plane from the point to the segment; beyond either end it is the
		/// distance to that end.
		/// </summary>
		public static double DistanceToSegment(Point3D point, Point3D start, Point3D end)
		{
			double dx = end.X - start.X;
			double dy = end.Y - start.Y;
			double closestX = start.X;
			double closestY = start.Y;
			if (dx != 0.0 || dy != 0.0)
			{
				double t = ((point.X - start.X) * dx + (point.Y - start.Y) * dy) / (dx * dx + dy * dy);
				t = Math.Min(Math.Max(0.0, t), 1.0);
				closestX = start.X + t * dx;
				closestY = start.Y + t * dy;
			}
			return Math.Sqrt((point.X - closestX) * (point.X - closestX) + (point.Y - closestY) * (point.Y - closestY));
		}

		/// <summary>
		/// True when the point lies inside the segment's bounding rectangle widened by margin on
		/// every side: the quick test made before the distance to the segment is measured.
		/// </summary>
		public static bool IsNearSegment(Point3D start, Point3D end, Point3D point, double margin)
		{
			return point.X >= Math.Min(start.X, end.X) - margin && point.X <= Math.Max(start.X, end.X) + margin
				&& point.Y >= Math.Min(start.Y, end.Y) - margin && point.Y <= Math.Max(start.Y, end.Y) + margin;
		}

		public static bool IsWithinBounds(Point3D start, Point3D end, Point3D point, double margin)
		{
			return IsNearSegment(start, end, point, margin);
		}

		public static bool IsCollinear(Point3D start, Point3D end, Point3D point, double margin)
		{
			return IsNearSegment(start, end, point, margin);
		}

		/// <summary>
		/// True when a point on the segment's line lies between its ends, within Epsilon.
		/// </summary>
		public static bool IsOnSegment(Point3D start, Point3D end, Point3D point)
		{
			return IsNearSegment(start, end, point, Epsilon);
		}

		public static bool IsBetween(Point3D start, Point3D end, Point3D point)
		{
			return IsOnSegment(start, end, point);
		}

		/// <summary>
		/// Samples drawn along each span of a spline.
		/// </summary>
		private const int SpanSamples = 16;

		/// <summary>
		/// The Bézier curve with the points as its control polygon, from the first point to the
		/// last.
		/// </summary>
		public static List<Point3D> Bezier(IEnumerable<Point3D> controlPoints)
		{
			List<Point3D> control = new List<Point3D>(controlPoints);
			List<Point3D> result = new List<Point3D>();
			if (control.Count < 2)
			{
				result.AddRange(control);
				return result;
			}
			int samples = SpanSamples * (control.Count - 1);
			Point3D[] work = new Point3D[control.Count];
			for (int s = 0; s <= samples; s++)
			{
				double t = (double)s / samples;
				control.CopyTo(work);
				for (int level = control.Count - 1; level > 0; level--)
				{
					for (int i = 0; i < level; i++)
					{
						work[i] = new Point3D(work[i].X + (work[i + 1].X - work[i].X) * t, work[i].Y + (work[i + 1].Y - work[i].Y) * t, work[i].Z + (work[i + 1].Z - work[i].Z) * t);
					}
				}
				result.Add(work[0]);
			}
			return result;
		}

		/// <summary>
		/// The uniform cubic B-spline of the control points, with the end points repeated so the
		/// curve starts at the first point and ends at the last.
		/// </summary>
		public static List<Point3D> BSpline(IEnumerable<Point3D> controlPoints)
		{
			List<Point3D> control = new List<Point3D>(controlPoints);
			List<Point3D> result = new List<Point3D>();
			if (control.Count < 3)
			{
				result.AddRange(control);
				return result;
			}
			List<Point3D> p = new List<Point3D>();
			p.Add(control[0]);
			p.Add(control[0]);
			p.AddRange(control);
			p.Add(control[control.Count - 1]);
			p.Add(control[control.Count - 1]);
			for (int i = 0; i + 3 < p.Count; i++)
			{
				for (int s = (i == 0 ? 0 : 1); s <= SpanSamples; s++)
				{
					double t = (double)s / SpanSamples;
					double b0 = (1 - t) * (1 - t) * (1 - t) / 6.0;
					double b1 = (3 * t * t * t - 6 * t * t + 4) / 6.0;
					double b2 = (-3 * t * t * t + 3 * t * t + 3 * t + 1) / 6.0;
					double b3 = t * t * t / 6.0;
					result.Add(new Point3D(
						b0 * p[i].X + b1 * p[i + 1].X + b2 * p[i + 2].X + b3 * p[i + 3].X,
						b0 * p[i].Y + b1 * p[i + 1].Y + b2 * p[i + 2].Y + b3 * p[i + 3].Y,
						b0 * p[i].Z + b1 * p[i + 1].Z + b2 * p[i + 2].Z + b3 * p[i + 3].Z));
				}
			}
			return result;
		}

		/// <summary>
		/// The Catmull-Rom spline through the points, the end points repeated for the end spans.
		/// </summary>
		public static List<Point3D> CatmullRom(IEnumerable<Point3D> controlPoints)
		{
			List<Point3D> control = new List<Point3D>(controlPoints);
			List<Point3D> result = new List<Point3D>();
			if (control.Count < 3)
			{
				result.AddRange(control);
				return result;
			}
			for (int i = 0; i < control.Count - 1; i++)
			{
				Point3D p0 = control[Math.Max(i - 1, 0)];
				Point3D p1 = control[i];
				Point3D p2 = control[i + 1];
				Point3D p3 = control[Math.Min(i + 2, control.Count - 1)];
				for (int s = (i == 0 ? 0 : 1); s <= SpanSamples; s++)
				{
					double t = (double)s / SpanSamples;
					double t2 = t * t;
					double t3 = t2 * t;
					result.Add(new Point3D(
						0.5 * (2 * p1.X + (p2.X - p0.X) * t + (2 * p0.X - 5 * p1.X + 4 * p2.X - p3.X) * t2 + (3 * p1.X - p0.X - 3 * p2.X + p3.X) * t3),
						0.5 * (2 * p1.Y + (p2.Y - p0.Y) * t + (2 * p0.Y - 5 * p1.Y + 4 * p2.Y - p3.Y) * t2 + (3 * p1.Y - p0.Y - 3 * p2.Y + p3.Y) * t3),
						0.5 * (2 * p1.Z + (p2.Z - p0.Z) * t + (2 * p0.Z - 5 * p1.Z + 4 * p2.Z - p3.Z) * t2 + (3 * p1.Z - p0.Z - 3 * p2.Z + p3.Z) * t3)));
				}
			}
			return result;
		}

		/// <summary>
		/// The Lagrange polynomial through the points, with the point index as the parameter.
		/// </summary>
		public static List<Point3D> Lagrange(IEnumerable<Point3D> controlPoints)
		{
			List<Point3D> control = new List<Point3D>(controlPoints);
			List<Point3D> result = new List<Point3D>();
			if (control.Count < 3)
			{
				result.AddRange(control);
				return result;
			}
			int samples = SpanSamples * (control.Count - 1);
			for (int s = 0; s <= samples; s++)
			{
				double t = (double)s * (control.Count - 1) / samples;
				double x = 0.0, y = 0.0, z = 0.0;
				for (int i = 0; i < control.Count; i++)
				{
					double weight = 1.0;
					for (int j = 0; j < control.Count; j++)
					{
						if (j != i)
						{
							weight *= (t - j) / (i - j);
						}
					}
					x += weight * control[i].X;
					y += weight * control[i].Y;
					z += weight * control[i].Z;
				}
				result.Add(new Point3D(x, y, z));
			}
			return result;
		}

		/// <summary>
		/// The natural cubic spline through the points (zero curvature at both ends), with the
		/// point index as the parameter.
		/// </summary>
		public static List<Point3D> NaturalCubic(IEnumerable<Point3D> controlPoints)
		{
			List<Point3D> control = new List<Point3D>(controlPoints);
			List<Point3D> result = new List<Point3D>();
			if (control.Count < 3)
			{
				result.AddRange(control);
				return result;
			}
			int n = control.Count;
			double[] mx = NaturalSecondDerivatives(control.ConvertAll(p => p.X));
			double[] my = NaturalSecondDerivatives(control.ConvertAll(p => p.Y));
			double[] mz = NaturalSecondDerivatives(control.ConvertAll(p => p.Z));
			for (int i = 0; i < n - 1; i++)
			{
				for (int s = (i == 0 ? 0 : 1); s <= SpanSamples; s++)
				{
					double t = (double)s / SpanSamples;
					result.Add(new Point3D(
						CubicSpan(control[i].X, control[i + 1].X, mx[i], mx[i + 1], t),
						CubicSpan(control[i].Y, control[i + 1].Y, my[i], my[i + 1], t),
						CubicSpan(control[i].Z, control[i + 1].Z, mz[i], mz[i + 1], t)));
				}
			}
			return result;
		}

		/// <summary>
		/// Second derivatives of the natural cubic spline through the values at unit spacing,
		/// solved with the tridiagonal (Thomas) algorithm.
		/// </summary>
		private static double[] NaturalSecondDerivatives(List<double> values)
		{
			int n = values.Count;
			double[] m = new double[n];
			double[] c = new double[n];
			double[] d = new double[n];
			for (int i = 1; i < n - 1; i++)
			{
				double rhs = 6.0 * (values[i + 1] - 2.0 * values[i] + values[i - 1]);
				double denominator = 4.0 - (i > 1 ? c[i - 1] : 0.0);
				c[i] = 1.0 / denominator;
				d[i] = (rhs - (i > 1 ? d[i - 1] : 0.0)) / denominator;
			}
			for (int i = n - 2; i >= 1; i--)
			{
				m[i] = d[i] - c[i] * m[i + 1];
			}
			return m;
		}

		private static double CubicSpan(double y0, double y1, double m0, double m1, double t)
		{
			double u = 1.0 - t;
			return u * y0 + t * y1 + ((u * u * u - u) * m0 + (t * t * t - t) * m1) / 6.0;
		}

		public static List<Point3D> BSplinePoints(IEnumerable<Point3D> controlPoints) { return BSpline(controlPoints); }

		public static List<Point3D> BezierPoints(IEnumerable<Point3D> controlPoints) { return Bezier(controlPoints); }

		public static List<Point3D> CatmullRomPoints(IEnumerable<Point3D> controlPoints) { return CatmullRom(controlPoints); }

		public static List<Point3D> LagrangePoints(IEnumerable<Point3D> controlPoints) { return Lagrange(controlPoints); }

		public static List<Point3D> NaturalCubicPoints(IEnumerable<Point3D> controlPoints) { return NaturalCubic(controlPoints); }

		public static List<Point3D> ComputeBezier(IEnumerable<Point3D> controlPoints) { return Bezier(controlPoints); }

		public static List<Point3D> ComputeBSpline(IEnumerable<Point3D> controlPoints) { return BSpline(controlPoints); }

		public static List<Point3D> ComputeCatmullRom(IEnumerable<Point3D> controlPoints) { return CatmullRom(controlPoints); }

		public static List<Point3D> ComputeLagrange(IEnumerable<Point3D> controlPoints) { return Lagrange(controlPoints); }

		public static List<Point3D> ComputeNaturalCubic(IEnumerable<Point3D> controlPoints) { return NaturalCubic(controlPoints); }

		public static List<Point3D> EvaluateBezier(IEnumerable<Point3D> controlPoints) { return Bezier(controlPoints); }

		public static List<Point3D> EvaluateBSpline(IEnumerable<Point3D> controlPoints) { return BSpline(controlPoints); }

		public static List<Point3D> EvaluateCatmullRom(IEnumerable<Point3D> controlPoints) { return CatmullRom(controlPoints); }

		public static List<Point3D> EvaluateLagrange(IEnumerable<Point3D> controlPoints) { return Lagrange(controlPoints); }

		public static List<Point3D> EvaluateNaturalCubic(IEnumerable<Point3D> controlPoints) { return NaturalCubic(controlPoints); }
	}
}
