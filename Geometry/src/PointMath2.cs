using System;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// Static 2-D point helpers, called in the static form of PointExtensions (angles in its
	/// degrees), plus two TimeSpan readers.
	/// </summary>
	public static class PointMath2
	{
		public static double Distance(Point point, Point other)
		{
			return point.Distance(other);
		}

		public static double Angle(Point point, Point other)
		{
			return point.AngleTo(other);
		}

		public static double AngleTo(Point point, Point other)
		{
			return point.AngleTo(other);
		}

		public static Point Midpoint(Point point, Point other)
		{
			return point.Midpoint(other);
		}

		public static Point Polar(Point point, double angle, double distance)
		{
			return point.OffsetPolar(angle, distance);
		}

		public static Point PolarPoint(Point point, double angle, double distance)
		{
			return point.OffsetPolar(angle, distance);
		}

		/// <summary>
		/// The point on the circle about center whose radius runs through through.
		/// </summary>
		public static Point PointOnRadius(Point center, Point through, double radius)
		{
			return center.OffsetPolar(center.AngleTo(through), radius);
		}

		public static Point3D ToPoint3D(Point point)
		{
			return point.ToPoint3D();
		}

		public static Point3D AsPoint3D(Point point)
		{
			return point.ToPoint3D();
		}

		internal static int GetSeconds(ref TimeSpan span, int key1, int key2)
		{
			return span.Seconds;
		}

		internal static int SecondsOf(ref TimeSpan span, int key1, int key2)
		{
			return span.Seconds;
		}
	}
}
