using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

// ReSharper disable once CheckNamespace
namespace Geometry
{
    /// <summary>
    /// Extension / Helper methods for the Vector3D class.
    /// </summary>
    public static partial class VectorGeometry
    {
        /// <summary>
        /// Finds the distance in the XY plane from the point to the line through start and end.
        /// Returns -1 when start and end coincide in the XY plane.
        /// </summary>
        public static double TriangleArea2D(this Vector3D point, Vector3D start, Vector3D end)
        {
            // Exact equality is used here, so nearly coincident endpoints pass and give a very
            // large normal after normalizing.
            if (start.X == end.X && start.Y == end.Y) return -1;

            // The normal is the direction turned a quarter turn, so its dot product with the
            // offset is the perpendicular distance. For start (0,0), end (2,0) and point (1,3):
            // normal (0,-1), offset (-1,-3), result 3.
            Vector3D normal = new Vector3D(end.Y - start.Y, -(end.X - start.X), 0);
            normal = VectorGeometry.Normalized(normal);
            Vector3D offset = new Vector3D(start.X - point.X, start.Y - point.Y, 0);

            return Math.Abs(VectorGeometry.Dot(normal, offset));
        }

        /// <summary>
        /// Projection P of the Point onto the line through start and end, in the XY plane.
        /// Projection formula: Start + ((Point-Start) * (End-Start))/((End-Start)^2)*(End-Start)
        /// Returns the zero vector when start and end coincide.
        /// </summary>
        /// <param name="point">Vector3D</param>
        /// <param name="start">Vector3D</param>
        /// <param name="end">Vector3D</param>
        /// <returns>Vector3D.</returns>
        public static Vector3D LineIntersection2D(this Vector3D point, Vector3D start, Vector3D end)
        {
            Vector3D direction = end - start;
            // Only the XY length is compared against the tolerance. Z is ignored here and dropped
            // from the result.
            if (direction.Magnitude2D() < CurveMath.PointEpsilon)
                return new Vector3D(0, 0, 0);

            // This is the scalar projection numerator. After the division, 0 means start and 1
            // means end. For start (0,0), end (4,0) and point (1,5), the quotient is 0.25 and the
            // result is (1,0,0).
            double quotient = (point.X - start.X) * direction.X + (point.Y - start.Y) * direction.Y;
            quotient /= direction.X * direction.X + direction.Y * direction.Y;

            return new Vector3D(start.X + quotient * direction.X, start.Y + quotient * direction.Y, 0);
        }

        /// <summary>
        /// Gets whether the point lies on the right side of the line from start to end (XY plane).
        /// </summary>
        public static bool ContainsPoint2D(this Vector3D point, Vector3D start, Vector3D end)
        {
            double dx = end.X - start.X;
            double dy = end.Y - start.Y;
            double px = point.X - start.X;
            double py = point.Y - start.Y;

            // This is the negated 2D cross product of direction and offset. For start (0,0), end
            // (1,0) and point (0,1), cal is -1 and the result is false.
            double cal = dy * px - dx * py;

            // Points on the line, or within rounding of it, count as not inside and return false.
            if (cal > 1e-14)
                return true;
            return false;
        }

        /// <summary>
        /// Computes the magnitude (Pythagoras) of an existing Vector3D in the XY plane.
        /// </summary>
        public static double Magnitude2D(this Vector3D vector)
        {
            return Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y);
        }

        /// <summary>
        /// Computes the length (Pythagoras) of an existing Vector3D.
        /// </summary>
        public static double Magnitude(this Vector3D vector)
        {
            return Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y + vector.Z * vector.Z);
        }

        /// <summary>
        /// This method is used to return the 'CrossProduct'.
        /// </summary>
        public static Vector3D CrossProduct(this Vector3D vector, Vector3D other)
        {
            double a, b, c;

            a = vector.Y * other.Z - vector.Z * other.Y;
            b = vector.Z * other.X - vector.X * other.Z;
            c = vector.X * other.Y - vector.Y * other.X;

            return new Vector3D(a, b, c);
        }

        /// <summary>
        /// This method is used to return the 'DotProduct'.
        /// </summary>
        public static double Dot(this Vector3D vector, Vector3D other)
        {
            return vector.X * other.X + vector.Y * other.Y + vector.Z * other.Z;
        }

        /// <summary>
        /// Gets whether the point lies inside the triangle of the face (barycentric test).
        /// </summary>
        public static bool IntersectsTriangle(this Vector3D point, MeshFace face)
        {
            Vector3D edgeC = face.VertexC - face.VertexA;
            Vector3D edgeB = face.VertexB - face.VertexA;
            Vector3D offset = point - (Vector3D)face.VertexA;

            double dotCC = VectorGeometry.Dot(edgeC, edgeC), dotCB = VectorGeometry.Dot(edgeC, edgeB), dotCO = VectorGeometry.Dot(edgeC, offset);
            double dotBB = VectorGeometry.Dot(edgeB, edgeB), dotBO = VectorGeometry.Dot(edgeB, offset);

            // Collinear vertices make this denominator zero. The strict comparisons below then
            // reject most such cases.
            double invDenom = 1 / (dotCC * dotBB - dotCB * dotCB);

            double u = (dotBB * dotCO - dotCB * dotBO) * invDenom, v = (dotCC * dotBO - dotCB * dotCO) * invDenom;

            // Strict comparisons exclude points lying exactly on an edge or vertex.
            if (u > 0 && v > 0)
                return u + v < 1;
            else
                return false;
        }

        /// <summary>
        /// Gets whether the projection of the point onto the segment falls between start and end.
        /// </summary>
        public static bool IntersectsPlane(this Vector3D point, Vector3D start, Vector3D end)
        {
            // t is the position along the segment: 0 at start, 1 at end, both included. If start
            // equals end, t is NaN, both tests fail, and the method returns true.
            double t = VectorGeometry.Dot(point - start, end - start) / Vector3D.DotProduct(end - start, end - start);
            if (t > 1)
                return false;
            if (t < 0)
                return false;
            return true;
        }

        /// <summary>
        /// Copies a vector to a length of 1 in the XY plane.
        /// </summary>
        public static Vector3D Normalized2D(this Vector3D vector)
        {
            // A zero XY length returns the vector unchanged. Z is divided as well, so the 3D
            // length can differ from 1.
            if (vector.Magnitude2D() != 0) return vector / vector.Magnitude2D();
            else return vector;
        }

        /// <summary>
        /// Copies a vector to a length of 1.
        /// </summary>
        public static Vector3D Normalized(this Vector3D vector)
        {
            // The zero vector is returned as is rather than dividing by zero.
            if (VectorGeometry.Magnitude(vector) != 0) return vector / VectorGeometry.Magnitude(vector);
            else return vector;
        }

        public static Vector3D ClosestPointOnLine(this Vector3D point, Vector3D start, Vector3D end)
        {
            Vector3D direction = end - start;
            // There is no guard for start equal to end. The factor is then NaN and so is every
            // component.
            double factor = (VectorGeometry.Dot(point - start, direction) / VectorGeometry.Dot(direction, direction));
            return start + factor * direction;
        }

        /// <summary>
        /// Distance in the XY plane.
        /// </summary>
        public static double DistanceTo(this Vector3D vector, Vector3D other)
        {
            return (vector - other).Magnitude2D();
        }

        /// <summary>
        /// Rotates the vector by 90 degrees around Z axis.
        /// </summary>
        public static Vector3D Perpendicular(this Vector3D vector)
        {
            // This is a counterclockwise quarter turn in XY, with Z kept as it is.
            return new Vector3D(-vector.Y, vector.X, vector.Z);
        }

        /// <summary>
        /// RotateBy
        /// </summary>
        /// <param name="rotation"></param>
        /// <param name="tilt"></param>
        /// <returns></returns>
        public static Vector3D RotateXY(this Vector3D vector, double rotation, double tilt)
        {
            // rotation and tilt act as cosine and sine. For (1,0,z) with rotation 0 and tilt 1,
            // the result is (0,1,z). Z is never changed.
            return new Vector3D(-vector.Y * tilt + vector.X * rotation, vector.X * tilt + vector.Y * rotation, vector.Z);
        }

        /// <summary>
        /// Rotates the vector in the XY plane by the angle.
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static Vector3D RotateInPlane(this Vector3D vector, double angle)
        {
            return VectorGeometry.RotateXY(vector, Math.Cos(angle), Math.Sin(angle));
        }

        /// <summary>
        /// RotateByX
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static Vector3D RotateAboutX(this Vector3D vector, double angle)
        {
            // The arguments are matrix rows: the first three give the new X, the next three Y, the
            // last three Z. Positive angles turn Y toward Z.
            return VectorGeometry.Transform(vector, 1, 0, 0, 0, Math.Cos(angle), -Math.Sin(angle), 0, Math.Sin(angle), Math.Cos(angle));
        }

        /// <summary>
        /// RotateByY
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static Vector3D RotateAboutY(this Vector3D vector, double angle)
        {
            // Positive angles turn Z toward X.
            return VectorGeometry.Transform(vector, Math.Cos(angle), 0, Math.Sin(angle), 0, 1, 0, -Math.Sin(angle), 0, Math.Cos(angle));
        }

        /// <summary>
        /// RotateByZ
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static Vector3D RotateAboutZ(this Vector3D vector, double angle)
        {
            // This gives the same XY result as RotateInPlane with Z left unchanged.
            return VectorGeometry.Transform(vector, Math.Cos(angle), -Math.Sin(angle), 0, Math.Sin(angle), Math.Cos(angle), 0, 0, 0, 1);
        }

        public static Vector3D Transform(this Vector3D vector, double X1, double X2, double X3, double Y1, double Y2, double Y3, double Z1, double Z2, double Z3)
        {
            // Each output component is the dot product of the vector with one row.
            return new Vector3D((vector.X * X1 + vector.Y * X2 + vector.Z * X3), (vector.X * Y1 + vector.Y * Y2 + vector.Z * Y3), (vector.X * Z1 + vector.Y * Z2 + vector.Z * Z3));
        }

        /// <summary>Gets whether both the X and Y components are within the tolerance of zero.</summary>
        public static bool IsDegenerate(this Vector3D vector)
        {
            // The tolerance is inclusive, so a component exactly equal to PointEpsilon still counts as zero.
            if (Math.Abs(vector.X) > CurveMath.PointEpsilon) return false;
            if (Math.Abs(vector.Y) > CurveMath.PointEpsilon) return false;
            return true;
        }

        /// <summary>Gets whether both the Y and Z components are within the tolerance of zero.</summary>
        public static bool IsOnPlaneZ(this Vector3D vector)
        {
            return Math.Abs(vector.Y) < CurveMath.PointEpsilon && Math.Abs(vector.Z) < CurveMath.PointEpsilon;
        }

        /// <summary>Gets whether both the X and Z components are within the tolerance of zero.</summary>
        public static bool IsNearIdentity(this Vector3D vector)
        {
            return Math.Abs(vector.X) < CurveMath.PointEpsilon && Math.Abs(vector.Z) < CurveMath.PointEpsilon;
        }

        /// <summary>
        /// Sets the Z of the point by interpolating along the segment from start to end,
        /// using the axis in which the segment extends further.
        /// </summary>
        public static Vector3D ClipToPlane(this Vector3D point, Vector3D start, Vector3D end)
        {
            double t;
            // Dividing by the longer XY extent keeps t well conditioned. If start and end share X
            // and Y, t is NaN and so is Z. For start (0,0,0), end (4,1,10) and point X 1: t is
            // 0.25 and Z is 2.5.
            if (Math.Abs(end.X - start.X) > Math.Abs(end.Y - start.Y))
                t = (point.X - start.X) / (end.X - start.X);
            else
                t = (point.Y - start.Y) / (end.Y - start.Y);

            // t is not clamped, so points beyond the segment get an extrapolated Z.
            point.Z = start.Z + t * (end.Z - start.Z);
            // Vector3D is a struct, so only the returned copy carries the new Z. The caller's
            // variable is unchanged.
            return point;
        }
    }
}
