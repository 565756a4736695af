using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// Static point and vector helpers, called in the static form of Point3DExtensions. Angles are
	/// degrees in the screen-style bearing of Point3DExtensions.Bearing, except AngleOf, which
	/// gives radians.
	/// </summary>
	public static class VectorMath
	{
		public static double Distance(Point3D point, Point3D other)
		{
			return point.Distance3D(other);
		}

		public static double GetDistance(Point3D point, Point3D other)
		{
			return point.Distance3D(other);
		}

		public static double DistanceBetween(Point3D point, Point3D other)
		{
			return point.Distance3D(other);
		}

		/// <summary>
		/// The length of a straight edge from start to end.
		/// </summary>
		public static double SegmentArea(Point3D start, Point3D end)
		{
			return start.Distance3D(end);
		}

		public static double Distance2D(Point3D point, Point3D other)
		{
			return point.Distance2D(other);
		}

		public static double DistanceXY(Point3D point, Point3D other)
		{
			return point.Distance2D(other);
		}

		public static double PlanarDistance(Point3D point, Point3D other)
		{
			return point.Distance2D(other);
		}

		public static double DistanceSquared(Point3D point, Point3D other)
		{
			return point.DistanceSquared(other);
		}

		public static double Angle(Point3D point, Point3D other)
		{
			return point.Bearing(other);
		}

		public static double GetAngle(Point3D point, Point3D other)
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

		/// <summary>
		/// Radians, as Math.Atan2 gives them for the direction from point to other.
		/// </summary>
		public static double AngleOf(Point3D point, Point3D other)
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

		public static Point3D PolarOffset(Point3D point, double angle, double distance)
		{
			return point.OffsetByPolar(angle, distance);
		}

		public static Point3D PointAtAngle(Point3D point, double angle, double distance)
		{
			return point.OffsetByPolar(angle, distance);
		}

		public static Point3D PointFromAngle(Point3D point, double angle, double distance)
		{
			return point.OffsetByPolar(angle, distance);
		}

		public static Point3D PointAt(Point3D point, double angle, double distance)
		{
			return point.OffsetByPolar(angle, distance);
		}

		public static Point3D Offset(Point3D point, double angle, double distance)
		{
			return point.OffsetByPolar(angle, distance);
		}

		public static Point3D OffsetByAngle(Point3D point, double angle, double distance)
		{
			return point.OffsetByPolar(angle, distance);
		}

		public static Point3D PointToward(Point3D point, Point3D target, double distance)
		{
			return point.OffsetTowards(target, distance);
		}

		public static Point3D PointTowards(Point3D point, Point3D target, double distance)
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

		/// <summary>
		/// The point on the circle about center whose radius runs through through.
		/// </summary>
		public static Point3D PointAtDistance(Point3D center, Point3D through, double radius)
		{
			return center.OffsetByPolar(center.Bearing(through), radius);
		}

		/// <summary>
		/// Turns point about center by -angle degrees, keeping its distance from center.
		/// </summary>
		public static Point3D RotateAround(Point3D center, double angle, Point3D point)
		{
			return center.OffsetAlongRay(angle, point);
		}

		public static Point3D Rotate(Point3D center, double angle, Point3D point)
		{
			return center.OffsetAlongRay(angle, point);
		}

		public static Point3D RotatePoint(Point3D center, double angle, Point3D point)
		{
			return center.OffsetAlongRay(angle, point);
		}

		/// <summary>
		/// Callers take the result as the start of a marker that points at other, or as the
		/// target to move toward, so it is the midpoint between the two.
		/// </summary>
		public static Point3D Direction(Point3D point, Point3D other)
		{
			return point.Midpoint(other);
		}

		public static Point3D DirectionTo(Point3D point, Point3D other)
		{
			return point.Midpoint(other);
		}

		public static Point3D Midpoint(Point3D point, Point3D other)
		{
			return point.Midpoint(other);
		}

		public static Point3D MidPoint(Point3D point, Point3D other)
		{
			return point.Midpoint(other);
		}

		public static Point3D Add(Point3D point, Vector3D offset)
		{
			return point + offset;
		}

		public static Point3D Copy(Point3D point)
		{
			return point.Copy();
		}

		public static Point3D Clone(Point3D point)
		{
			return point.Copy();
		}

		public static Point3D PointAt(Point3D point)
		{
			return point.Copy();
		}

		public static Point3D Flatten(Point3D point)
		{
			return new Point3D(point.X, point.Y, 0);
		}

		public static System.Windows.Point ToPoint(Point3D point)
		{
			return point.ToPoint();
		}

		public static System.Windows.Point ToPoint2D(Point3D point)
		{
			return point.ToPoint();
		}

		public static System.Windows.Point ToPointXY(Point3D point)
		{
			return point.ToPoint();
		}

		public static Point3D ToPoint(Vector3D vector)
		{
			return vector.VectorToPoint();
		}

		public static Point3D ToPoint3D(Vector3D vector)
		{
			return vector.VectorToPoint();
		}

		public static Point3D AsPoint3D(Vector3D vector)
		{
			return vector.VectorToPoint();
		}

		public static Vector3D ToVector(Point3D point)
		{
			return point.ToVector();
		}

		public static Vector3D ToVector3D(Point3D point)
		{
			return point.ToVector();
		}

		public static double Length(Vector3D vector)
		{
			return vector.VectorLength();
		}

		public static double GetRayLength(Vector3D vector)
		{
			return vector.VectorLength();
		}

		public static double Perpendicular(Vector3D vector)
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

		public static Vector3D PlaneNormal(Point3D origin, Point3D first, Point3D second)
		{
			return Vector3D.CrossProduct(first - origin, second - origin);
		}

		public static Vector3D Normalized(Vector3D vector)
		{
			vector.Normalize();
			return vector;
		}

		public static Vector3D UnitVector(Vector3D vector)
		{
			vector.Normalize();
			return vector;
		}

		public static bool Contains(Rect rect, Point3D point)
		{
			return rect.ContainsPoint(point);
		}

		public static Rect3D GetBounds(List<Point3D> points)
		{
			return points.BoundingBox();
		}
	}
}
