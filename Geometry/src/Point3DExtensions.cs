/*
 * Extension methods on WPF Point3D and Vector3D for planar and spatial geometry: point arithmetic,
 * distances, angles, polar offsets and bounding boxes. Planar bearings are in degrees in [0, 360),
 * counted from +X toward smaller Y. OffsetByPolar walks along such a bearing, so it undoes
 * Bearing, and OffsetTowards, OffsetAlongRay and AngularOffset are built on that pair. Angles
 * between vectors come back in radians from Math.Acos. The class holds no state, and
 * CombinedBoundingBox reuses BoundingBox for each list.
 */
using System;
using System.Windows.Media.Media3D;

using System.Collections.Generic;

namespace Geometry
{
	/// <summary>
	/// Extensions for point3D class
	/// </summary>
	public static partial class Point3DExtensions
	{
		public static Point3D Add(this Point3D point, Point3D other)
		{
			return new Point3D(point.X + other.X, point.Y + other.Y, point.Z + other.Z);
		}

		public static Point3D Subtract(this Point3D point, Point3D other)
		{
			return new Point3D(point.X - other.X, point.Y - other.Y, point.Z - other.Z);
		}

		/// <summary>
		/// Uses only X and Y, so points that differ only in Z are at distance 0.
		/// </summary>
		public static double Distance2D(this Point3D point, Point3D other)
		{
			double dx = point.X - other.X;
			double dy = point.Y - other.Y;

			return Math.Sqrt(dx * dx + dy * dy);
		}

		public static double Distance3D(this Point3D point, Point3D other)
		{
			double dx = point.X - other.X;
			double dy = point.Y - other.Y;
			double dz = point.Z - other.Z;

			return Math.Sqrt(dx * dx + dy * dy + dz * dz);
		}

		/// <summary>
		/// Skips the square root, so it can rank distances more cheaply than Distance3D.
		/// </summary>
		public static double DistanceSquared(this Point3D point, Point3D other)
		{
			double dx = point.X - other.X;
			double dy = point.Y - other.Y;
			double dz = point.Z - other.Z;

			return dx * dx + dy * dy + dz * dz;
		}

		/// <summary>
		/// Returns the planar direction from point to other in degrees. Points on the same vertical
		/// or horizontal line are handled first, and identical X and Y give 0.
		/// </summary>
		public static double Bearing(this Point3D point, Point3D other)
		{
			if (point.X == other.X && point.Y == other.Y)
				return 0;
			// Equal X: a larger Y in other gives 270 and a smaller Y gives 90, so 90 points toward
			// decreasing Y.
			if (point.X == other.X)
			{
				if (point.Y < other.Y) return 270;
				return 90;
			}
			if (point.Y == other.Y)
			{
				if (point.X < other.X) return 0;
				return 180;
			}

			double dist = point.Distance2D(other);
			double dy = Math.Abs(other.Y - point.Y);

			double beta;

			// Ratio is the sine of the acute angle between the segment and the X axis. It lies in
			// [0, 1], so Asin yields gamma between 0 and 90 degrees.
			double ratio = dy / dist;
			double gamma = CurveGeometry.ToDegrees(Math.Asin(ratio));

			// Picks the quadrant from the signs of the differences. From (0,0) to (1,1), gamma is
			// 45 if ToDegrees gives 45; X does not decrease and Y grows, so beta = 270 + 45 = 315.
			if (point.X > other.X)
			{
				if (point.Y > other.Y)
				{
					beta = 180 - gamma;
				}
				else
				{
					beta = 180 + gamma;
				}
			}
			else
			{
				if (point.Y < other.Y)
				{
					beta = 270 + (90 - gamma);
				}
				else
				{
					beta = gamma;
				}
			}
			return beta;
		}

		/// <summary>
		/// Planar angle in radians at vertex between the legs to first and second, in [0, π], via
		/// the dot product over the product of the leg lengths. A zero-length leg makes the
		/// quotient 0/0 and the result NaN.
		/// </summary>
		public static double AngleAtVertex(this Point3D vertex, Point3D first, Point3D second)
		{
			double a, b;
			a = first.X - vertex.X;
			b = first.Y - vertex.Y;

			double c, d;
			c = second.X - vertex.X;
			d = second.Y - vertex.Y;

			double a2, c2, b2, d2;
			double cosAlpha;
			double alpha;

			a2 = a * a; c2 = c * c; b2 = b * b; d2 = d * d;
			cosAlpha = (a * c + b * d) / (
				System.Math.Sqrt(a2 + b2) *
				System.Math.Sqrt(c2 + d2));

			alpha = System.Math.Acos(cosAlpha);

			return alpha;
		}

		/// <summary>
		/// Angle in radians, in [0, π], between the directions from vertex to first and to second.
		/// It takes Acos of the dot product of the two direction vectors after each is normalized.
		/// </summary>
		public static double AngleBetweenVectorsAt(this Point3D vertex, Point3D first, Point3D second)
		{
			System.Windows.Media.Media3D.Vector3D vector3D1 = new System.Windows.Media.Media3D.Vector3D(first.X - vertex.X, first.Y - vertex.Y, first.Z - vertex.Z);
			if (first.X != 0 || first.Y != 0 || first.Z != 0)
				vector3D1.Normalize();
			System.Windows.Media.Media3D.Vector3D vector3D2 = new System.Windows.Media.Media3D.Vector3D(second.X - vertex.X, second.Y - vertex.Y, second.Z - vertex.Z);
			if (second.X != 0 || second.Y != 0 || second.Z != 0)
				vector3D2.Normalize();
			return Math.Acos(System.Windows.Media.Media3D.Vector3D.DotProduct(vector3D1, vector3D2));
		}

		public static double AngleFromDirections(this Point3D vertex, Vector3D first, Vector3D second)
		{
			System.Windows.Media.Media3D.Vector3D vector3D1 = new System.Windows.Media.Media3D.Vector3D(first.X - vertex.X, first.Y - vertex.Y, first.Z - vertex.Z);
			if (first.X != 0 || first.Y != 0 || first.Z != 0)
				vector3D1.Normalize();
			System.Windows.Media.Media3D.Vector3D vector3D2 = new System.Windows.Media.Media3D.Vector3D(second.X - vertex.X, second.Y - vertex.Y, second.Z - vertex.Z);
			if (second.X != 0 || second.Y != 0 || second.Z != 0)
				vector3D2.Normalize();
			return Math.Acos(System.Windows.Media.Media3D.Vector3D.DotProduct(vector3D1, vector3D2));
		}

		/// <summary>
		/// Treats both points as position vectors from the origin. An all-zero input is left
		/// unnormalized, so its dot product is 0 and the result is π/2.
		/// </summary>
		public static double AngleOfVectors(this Point3D point, Point3D other)
		{
			System.Windows.Media.Media3D.Vector3D vector3D1 = new System.Windows.Media.Media3D.Vector3D(point.X, point.Y, point.Z);
			if (point.X != 0 || point.Y != 0 || point.Z != 0)
				vector3D1.Normalize();
			System.Windows.Media.Media3D.Vector3D vector3D2 = new System.Windows.Media.Media3D.Vector3D(other.X, other.Y, other.Z);
			if (other.X != 0 || other.Y != 0 || other.Z != 0)
				vector3D2.Normalize();
			return Math.Acos(System.Windows.Media.Media3D.Vector3D.DotProduct(vector3D1, vector3D2));
		}

		/// <summary>
		/// Same computation as AngleOfVectors for Vector3D inputs; a zero vector likewise yields
		/// π/2.
		/// </summary>
		public static double AngleBetweenVectors(this Vector3D vector, Vector3D other)
		{
			System.Windows.Media.Media3D.Vector3D vector3D1 = new System.Windows.Media.Media3D.Vector3D(vector.X, vector.Y, vector.Z);
			if (vector.X != 0 || vector.Y != 0 || vector.Z != 0)
				vector3D1.Normalize();
			System.Windows.Media.Media3D.Vector3D vector3D2 = new System.Windows.Media.Media3D.Vector3D(other.X, other.Y, other.Z);
			if (other.X != 0 || other.Y != 0 || other.Z != 0)
				vector3D2.Normalize();
			return Math.Acos(System.Windows.Media.Media3D.Vector3D.DotProduct(vector3D1, vector3D2));
		}


		/// <summary>
		/// Averages X and Y only; the result's Z is always 0.
		/// </summary>
		public static Point3D Midpoint(this Point3D point, Point3D other)
		{
			return new Point3D((point.X + other.X) / 2, (point.Y + other.Y) / 2, 0);
		}

		/// <summary>
		/// Returns the unit cross product of the two normalized direction vectors. If first or
		/// second is all zero, it returns the other normalized direction instead.
		/// </summary>
		public static Point3D Bisector(this Point3D origin, Point3D first, Point3D second)
		{
			Vector3D v1 = new Vector3D(first.X - origin.X, first.Y - origin.Y, first.Z - origin.Z);
			Vector3D v2 = new Vector3D(second.X - origin.X, second.Y - origin.Y, second.Z - origin.Z);

			if (first.X != 0 || first.Y != 0 || first.Z != 0)
				v1.Normalize();
			if (second.X != 0 || second.Y != 0 || second.Z != 0)
				v2.Normalize();

			if (first.X == 0 && first.Y == 0 && first.Z == 0)
				return v2.VectorToPoint();
			if (second.X == 0 && second.Y == 0 && second.Z == 0)
				return v1.VectorToPoint();

			Vector3D v3 = Vector3D.CrossProduct(v1, v2);
			v3.Normalize();
			return v3.VectorToPoint();
		}

		public static Point3D RayIntersectionPoint(this Point3D origin, Vector3D first, Vector3D second)
		{
			Vector3D v1 = new Vector3D(first.X - origin.X, first.Y - origin.Y, first.Z - origin.Z);
			Vector3D v2 = new Vector3D(second.X - origin.X, second.Y - origin.Y, second.Z - origin.Z);

			if (first.X != 0 || first.Y != 0 || first.Z != 0)
				v1.Normalize();
			if (second.X != 0 || second.Y != 0 || second.Z != 0)
				v2.Normalize();

			if (first.X == 0 && first.Y == 0 && first.Z == 0)
				return v2.VectorToPoint();
			if (second.X == 0 && second.Y == 0 && second.Z == 0)
				return v1.VectorToPoint();

			Vector3D v3 = Vector3D.CrossProduct(v1, v2);
			v3.Normalize();
			return v3.VectorToPoint();
		}

		/// <summary>
		/// Returns the unit cross product of the two points taken as position vectors. If either
		/// point is all zero, it returns the other point normalized.
		/// </summary>
		public static Point3D ArcMidpoint(this Point3D point, Point3D other)
		{
			Vector3D v1 = new Vector3D(point.X, point.Y, point.Z);
			Vector3D v2 = new Vector3D(other.X, other.Y, other.Z);

			if (point.X != 0 || point.Y != 0 || point.Z != 0)
				v1.Normalize();
			if (other.X != 0 || other.Y != 0 || other.Z != 0)
				v2.Normalize();

			if (point.X == 0 && point.Y == 0 && point.Z == 0)
				return v2.VectorToPoint();
			if (other.X == 0 && other.Y == 0 && other.Z == 0)
				return v1.VectorToPoint();

			Vector3D v3 = Vector3D.CrossProduct(v1, v2);
			v3.Normalize();
			return v3.VectorToPoint();
		}

		/// <summary>
		/// Same as ArcMidpoint but without normalizing the inputs. An all-zero input returns the
		/// other vector at its original length.
		/// </summary>
		public static Point3D VectorBisector(this Vector3D vector, Vector3D other)
		{
			Vector3D v1 = new Vector3D(vector.X, vector.Y, vector.Z);
			Vector3D v2 = new Vector3D(other.X, other.Y, other.Z);

			if (vector.X == 0 && vector.Y == 0 && vector.Z == 0)
				return v2.VectorToPoint();
			if (other.X == 0 && other.Y == 0 && other.Z == 0)
				return v1.VectorToPoint();

			Vector3D v3 = Vector3D.CrossProduct(v1, v2);
			v3.Normalize();
			return v3.VectorToPoint();
		}

		/// <summary>
		/// Moves distance along a bearing in degrees. Y is reduced by the sine term, which matches
		/// the orientation of Bearing. From (0,0), angle 90 and distance 10 give (0,-10,0). Z is
		/// reset to 0.
		/// </summary>
		public static Point3D OffsetByPolar(this Point3D point, double angle, double distance)
		{
			double ddx = (distance * CurveGeometry.CosDegrees(angle));
			double ddy = (distance * CurveGeometry.SinDegrees(angle));

			return new Point3D(point.X + ddx, point.Y - ddy, 0);
		}

		/// <summary>
		/// Identical X and Y give bearing 0, so the point then moves along +X.
		/// </summary>
		public static Point3D OffsetTowards(this Point3D point, Point3D target, double distance)
		{
			return point.OffsetByPolar(point.Bearing(target), distance);
		}

		/// <summary>
		/// Differs from OffsetByPolar only in adding the sine term, so positive angles move toward
		/// larger Y.
		/// </summary>
		public static Point3D OffsetPlanar(this Point3D point, double angle, double distance)
		{
			double ddx = (distance * CurveGeometry.CosDegrees(angle));
			double ddy = (distance * CurveGeometry.SinDegrees(angle));

			return new Point3D(point.X + ddx, point.Y + ddy, 0);
		}

		/// <summary>
		/// Rotates target about point while keeping the 3D distance. Point (0,0,0), target (10,0,0)
		/// and angle 90 give bearing 0 - 90 = -90, which maps to (0,10,0).
		/// </summary>
		public static Point3D OffsetAlongRay(this Point3D point, double angle, Point3D target)
		{
			double a = point.Bearing(target);

			return point.OffsetByPolar(-angle + a, point.Distance3D(target));
		}

		/// <summary>
		/// An empty list leaves every bound at its sentinel. Each bound is then reset to 0, giving
		/// a zero-size box at the origin rather than Rect3D.Empty. A single point gives a zero-size
		/// box at that point.
		/// </summary>
		public static System.Windows.Media.Media3D.Rect3D BoundingBox(this List<Point3D> points)
		{
			Point3D pt;
			double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
			double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;

			foreach (Point3D point in points)
			{
				pt = point;
				if (pt.X < minX) minX = pt.X;
				if (pt.Y < minY) minY = pt.Y;
				if (pt.Z < minZ) minZ = pt.Z;
				if (pt.X > maxX) maxX = pt.X;
				if (pt.Y > maxY) maxY = pt.Y;
				if (pt.Z > maxZ) maxZ = pt.Z;
			}

			if (minX == double.MaxValue) minX = 0;
			if (maxX == double.MinValue) maxX = 0;
			if (minY == double.MaxValue) minY = 0;
			if (maxY == double.MinValue) maxY = 0;
			if (minZ == double.MaxValue) minZ = 0;
			if (maxZ == double.MinValue) maxZ = 0;

			return new System.Windows.Media.Media3D.Rect3D(minX, minY, minZ, maxX - minX, maxY - minY, maxZ - minZ);
		}

		/// <summary>
		/// pointLists must hold at least one list, or indexing [0] throws. An empty inner list
		/// contributes a box at the origin, which stretches the union to include (0,0,0).
		/// </summary>
		public static System.Windows.Media.Media3D.Rect3D CombinedBoundingBox(this List<List<Point3D>> pointLists)
		{
			System.Windows.Media.Media3D.Rect3D rect = pointLists[0].BoundingBox();
			for (int i = 1; i < pointLists.Count; i++)
			{
				// Rect3D is a struct, so Union updates only this local copy, which is then
				// returned.
				rect.Union(pointLists[i].BoundingBox());
			}

			return rect;
		}

		/// <summary>
		/// Adds the bearings of reference and of point as seen from center, then places a point at
		/// that bearing at point's 3D distance from center. Bearings of 90 and 300 sum to 390,
		/// which wraps to 30. Each bearing is below 360, so one subtraction keeps the sum in [0,
		/// 360).
		/// </summary>
		public static Point3D AngularOffset(this Point3D point, Point3D center, Point3D reference)
		{
			double angle;
			angle = center.Bearing(reference);
			double alpha = center.Bearing(point);
			angle = angle + alpha;
			if (angle >= 360)
				angle = angle - 360;

			return center.OffsetByPolar(angle, center.Distance3D(point));
		}


		/// <summary>
		/// Tests only X and Y; Z plays no part.
		/// </summary>
		public static bool ContainsPoint(this System.Windows.Rect rect, Point3D point)
		{
			return rect.Contains(point.X, point.Y);
		}

		public static Point3D Copy(this Point3D point)
		{
			return new Point3D(point.X, point.Y, point.Z);
		}

		/// <summary>
		/// Drops Z.
		/// </summary>
		public static System.Windows.Point ToPoint(this Point3D point)
		{
			return new System.Windows.Point(point.X, point.Y);
		}

		public static Vector3D ToVector(this Point3D point)
		{
			return new Vector3D(point.X, point.Y, point.Z);
		}

		public static Point3D VectorToPoint(this Vector3D vector)
		{
			return new Point3D(vector.X, vector.Y, vector.Z);
		}

		/// <summary>
		/// Treats both points as vectors from the origin.
		/// </summary>
		public static double DotProduct(this Point3D point, Point3D other)
		{
			return (point.X * other.X + point.Y * other.Y + point.Z * other.Z);
		}

		public static double DotWithVector(this Point3D point, Vector3D vector)
		{
			return (point.X * vector.X + point.Y * vector.Y + point.Z * vector.Z);
		}

		public static double Magnitude(this Point3D point)
		{
			return Math.Sqrt(DotProduct(point, point));
		}

		public static double VectorLength(this Vector3D vector)
		{
			return System.Math.Sqrt(Vector3D.DotProduct(vector, vector));
		}

		/// <summary>
		/// Uses the WPF Point3D subtraction, which yields Vector3D edges. Swapping first and second
		/// flips the normal. Collinear points give a zero cross product, which Normalize cannot
		/// bring to unit length.
		/// </summary>
		public static Point3D UnitNormal(this Point3D origin, Point3D first, Point3D second)
		{
			Vector3D v1 = first - origin;
			Vector3D v2 = second - origin;

			Vector3D v3 = Vector3D.CrossProduct(v1, v2);
			v3.Normalize();
			return v3.VectorToPoint();
		}

		/// <summary>
		/// Scales about the origin, not about any other point.
		/// </summary>
		public static Point3D Scale(this Point3D point, double factor)
		{
			return new Point3D(point.X * factor, point.Y * factor, point.Z * factor);
		}
	}
}
