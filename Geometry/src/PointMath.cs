using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// Static point helpers, called in the static form of Point3DExtensions and PointExtensions.
	/// Angles are degrees in the screen-style bearing of Point3DExtensions.Bearing, except
	/// GetAngle, which gives radians.
	/// </summary>
	public static class PointMath
	{
		public static double Distance(Point3D point, Point3D other)
		{
			return point.Distance3D(other);
		}

		public static double Distance(System.Windows.Point point, System.Windows.Point other)
		{
			return point.Distance(other);
		}

		public static double Distance2D(Point3D point, Point3D other)
		{
			return point.Distance2D(other);
		}

		public static double HorizontalDistance(Point3D point, Point3D other)
		{
			return point.Distance2D(other);
		}

		public static double DistanceSquared(Point3D point, Point3D other)
		{
			return point.DistanceSquared(other);
		}

		public static double DistanceBetween(Point3D point, Point3D other)
		{
			return point.Distance3D(other);
		}

		public static Rect TotalBounds(List<List<System.Windows.Point>> paths)
		{
			return paths.GetTotalBounds();
		}

		public static double DistanceBetween(System.Windows.Point point, System.Windows.Point other)
		{
			return point.Distance(other);
		}

		public static double Angle(Point3D point, Point3D other)
		{
			return point.Bearing(other);
		}

		public static double Angle(System.Windows.Point point, System.Windows.Point other)
		{
			return point.AngleTo(other);
		}

		public static double AngleOf(Point3D point, Point3D other)
		{
			return point.Bearing(other);
		}

		public static double AngleBetween(Point3D point, Point3D other)
		{
			return point.Bearing(other);
		}

		public static double BearingTo(Point3D point, Point3D other)
		{
			return point.Bearing(other);
		}

		public static double BearingTo(System.Windows.Point point, System.Windows.Point other)
		{
			return point.AngleTo(other);
		}

		/// <summary>
		/// Radians, as Math.Atan2 gives them for the direction from point to other.
		/// </summary>
		public static double GetAngle(Point3D point, Point3D other)
		{
			return Math.Atan2(other.Y - point.Y, other.X - point.X);
		}

		public static Point3D Polar(Point3D point, double angle, double distance)
		{
			return point.OffsetByPolar(angle, distance);
		}

		public static Point3D PolarPoint(Point3D point, double angle, double distance)
		{
			return point.OffsetByPolar(angle, distance);
		}

		public static Point3D PointAtAngle(Point3D point, double angle, double distance)
		{
			return point.OffsetByPolar(angle, distance);
		}

		public static Point3D PointOnCircle(Point3D center, double angle, double radius)
		{
			return center.OffsetByPolar(angle, radius);
		}

		public static Point3D Offset(Point3D point, double angle, double distance)
		{
			return point.OffsetByPolar(angle, distance);
		}

		public static Point3D At(Point3D point, double angle, double distance)
		{
			return point.OffsetByPolar(angle, distance);
		}

		public static Point3D PolarOffset(Point3D point, double angle, double distance)
		{
			return point.OffsetByPolar(angle, distance);
		}

		public static System.Windows.Point PolarOffset(System.Windows.Point point, double angle, double distance)
		{
			return point.OffsetPolar(angle, distance);
		}

		public static Point3D PointToward(Point3D point, Point3D target, double distance)
		{
			return point.OffsetTowards(target, distance);
		}

		public static Point3D PointAlong(Point3D point, Point3D target, double distance)
		{
			return point.OffsetTowards(target, distance);
		}

		public static Point3D MoveAlong(Point3D point, Point3D target, double distance)
		{
			return point.OffsetTowards(target, distance);
		}

		public static Point3D Offset(Point3D point, Point3D target, double distance)
		{
			return point.OffsetTowards(target, distance);
		}

		public static Point3D OffsetToward(Point3D point, Point3D target, double distance)
		{
			return point.OffsetTowards(target, distance);
		}

		/// <summary>
		/// The point on the circle about center whose radius runs through through.
		/// </summary>
		public static Point3D OnRadius(Point3D center, Point3D through, double radius)
		{
			return center.OffsetByPolar(center.Bearing(through), radius);
		}

		public static System.Windows.Point PointOnRadius(System.Windows.Point center, System.Windows.Point through, double radius)
		{
			return center.OffsetPolar(center.AngleTo(through), radius);
		}

		/// <summary>
		/// Turns point about center by -angle degrees, keeping its distance from center.
		/// </summary>
		public static Point3D Rotate(Point3D center, double angle, Point3D point)
		{
			return center.OffsetAlongRay(angle, point);
		}

		/// <summary>
		/// The point one unit from point toward target.
		/// </summary>
		public static Point3D UnitDirection(Point3D point, Point3D target)
		{
			return point.OffsetTowards(target, 1.0);
		}

		/// <summary>
		/// Callers take the result as the start of a marker that points at other, so it is the
		/// midpoint between the two.
		/// </summary>
		public static Point3D Direction(Point3D point, Point3D other)
		{
			return point.Midpoint(other);
		}

		public static Point3D Midpoint(Point3D point, Point3D other)
		{
			return point.Midpoint(other);
		}

		public static System.Windows.Point Midpoint(System.Windows.Point point, System.Windows.Point other)
		{
			return point.Midpoint(other);
		}

		public static System.Windows.Point MidPoint(System.Windows.Point point, System.Windows.Point other)
		{
			return point.Midpoint(other);
		}

		public static System.Windows.Point Halfway(System.Windows.Point point, System.Windows.Point other)
		{
			return point.Midpoint(other);
		}

		public static Point3D Halfway(Point3D point, Point3D other)
		{
			return point.Midpoint(other);
		}

		public static Point3D Combine(Point3D point, Point3D other)
		{
			return point.Midpoint(other);
		}

		/// <summary>
		/// Keeps the dragged point in the plane of the handle it started from.
		/// </summary>
		public static Point3D Constrain(Point3D origin, Point3D point)
		{
			return new Point3D(point.X, point.Y, origin.Z);
		}

		public static Point3D Copy(Point3D point)
		{
			return point.Copy();
		}

		public static Point3D Clone(Point3D point)
		{
			return point.Copy();
		}

		public static Point3D At(Point3D point)
		{
			return point.Copy();
		}

		public static Point3D ToPoint3D(System.Windows.Point point)
		{
			return point.ToPoint3D();
		}

		public static Point3D AsPoint3D(System.Windows.Point point)
		{
			return point.ToPoint3D();
		}

		public static Point3D ToPoint3D(Vector3D vector)
		{
			return vector.VectorToPoint();
		}

		public static Point3D ToPoint(Vector3D vector)
		{
			return vector.VectorToPoint();
		}

		public static Point3D AsPoint3D(Vector3D vector)
		{
			return vector.VectorToPoint();
		}

		public static System.Windows.Point ToPoint(Point3D point)
		{
			return point.ToPoint();
		}

		public static System.Windows.Point ToPoint2D(Point3D point)
		{
			return point.ToPoint();
		}

		public static System.Windows.Point ToPathPoint(Point3D point)
		{
			return point.ToPoint();
		}

		public static Vector3D ToVector(Point3D point)
		{
			return point.ToVector();
		}

		public static Vector3D AsVector(Point3D point)
		{
			return point.ToVector();
		}

		public static double Length(Vector3D vector)
		{
			return vector.VectorLength();
		}

		public static double Magnitude(Vector3D vector)
		{
			return vector.VectorLength();
		}

		public static double LengthOf(Vector3D vector)
		{
			return vector.VectorLength();
		}

		/// <summary>
		/// The normal of the plane through the three points, by the right-hand rule from first to
		/// second; not normalized.
		/// </summary>
		public static Vector3D Normal(Point3D origin, Point3D first, Point3D second)
		{
			return Vector3D.CrossProduct(first - origin, second - origin);
		}

		public static Vector3D Normalize(Vector3D vector)
		{
			vector.Normalize();
			return vector;
		}

		public static bool Contains(Rect rect, Point3D point)
		{
			return rect.ContainsPoint(point);
		}

		public static bool ContainsPoint(Rect rect, Point3D point)
		{
			return rect.ContainsPoint(point);
		}

		public static Rect3D GetBounds(List<Point3D> points)
		{
			return points.BoundingBox();
		}

		public static Rect3D BoundsOf(List<Point3D> points)
		{
			return points.BoundingBox();
		}

		internal static CultureInfo GetCurrentCulture(Thread thread, int key1, int key2)
		{
			return thread.CurrentCulture;
		}

		internal static void ClearSelection(ListBox listBox, int key1, int key2)
		{
			listBox.UnselectAll();
		}

		internal static MessageBoxResult ShowMessage(string text, string caption, MessageBoxButton button, int key1, int key2)
		{
			return MessageBox.Show(text, caption, button);
		}

		internal static void AddTextChangedHandler(ICSharpCode.AvalonEdit.TextEditor editor, EventHandler handler, int key1, int key2)
		{
			editor.TextChanged += handler;
		}

		internal static void SetFontFamily(Window window, FontFamily fontFamily, int key1, int key2)
		{
			window.FontFamily = fontFamily;
		}
	}
}
