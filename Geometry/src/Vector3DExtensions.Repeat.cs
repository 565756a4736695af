using System;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows;

namespace Geometry
{
    /// <summary>
    /// Helper functions for vectors and points
    /// </summary>
    public static class Vector3DExtensions
    {
        #region Intersection

        /// <summary>
        /// Checks if the projection of this point onto the line through the two given points lies between them
        /// </summary>
        public static bool IntersectsSegment(this Vector3D point, Vector3D start, Vector3D end)
        {
            // t is the position of the projection along start→end: 0 at start, 1 at end. Example:
            // start (0,0,0), end (4,0,0), point (1,5,0) gives t = 4 / 16 = 0.25.
            double t = Vector3D.DotProduct(point - start, end - start) / Vector3D.DotProduct(end - start, end - start);

            if (t > 1.0)
            {
                return(false);
            }
            if (t < 0.0)
            {
                return(false);
            }
            // Both ends are included, so a projection landing exactly on start or end counts as
            // inside.
            return(true);
        }

        /// <summary>
        /// Checks if this point in 3D space lies inside this triangle
        /// </summary>
        public static bool RayIntersectsTriangle(this System.Windows.Media.Media3D.Vector3D point, Edge2 triangle)
        {
            // edgeA, edgeB and toPoint all start at the vertex returned by ႭႥ, so u and v are
            // barycentric weights relative to that vertex.
            var edgeA = triangle.ႭႳ() - triangle.ႭႥ();
            var edgeB = triangle.ႭႣ() - triangle.ႭႥ();
            var toPoint = point - (Vector3D)triangle.ႭႥ();

            var dotAA = Vector3D.DotProduct(edgeA, edgeA);
            var dotAB = Vector3D.DotProduct(edgeA, edgeB);
            var dotAP = Vector3D.DotProduct(edgeA, toPoint);
            var dotBB = Vector3D.DotProduct(edgeB, edgeB);
            var dotBP = Vector3D.DotProduct(edgeB, toPoint);

            // The denominator is zero when the two edges are parallel or one has zero length,
            // meaning the triangle has no area.
            var inverseDenominator = 1 / (dotAA * dotBB - dotAB * dotAB);
            var u = (dotBB * dotAP - dotAB * dotBP) * inverseDenominator;
            var v = (dotAA * dotBP - dotAB * dotAP) * inverseDenominator;

            // The strict comparisons leave out points lying exactly on an edge or a vertex. A
            // point off the triangle's plane is tested by its projection onto that plane.
            return u > 0 && v > 0 && u + v < 1;
        }

        #endregion


        #region Length

        /// <summary>
        /// Returns the 3D vector's length
        /// </summary>
        public static double Length(this Vector3D vector)
        {
            return Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y + vector.Z * vector.Z);
        }

        #endregion


        #region Cross Product

        /// <summary>
        /// Calculates the cross product of two 3D vectors
        /// </summary>
        public static Vector3D CrossProduct(this Vector3D vector, Vector3D other)
        {
            var x = vector.Y * other.Z - vector.Z * other.Y;
            var y = vector.Z * other.X - vector.X * other.Z;
            var z = vector.X * other.Y - vector.Y * other.X;

            return (new Vector3D(x, y, z));
        }

        #endregion


        #region Dot Product

        /// <summary>
        /// Calculates the dot product of two 3D vectors
        /// </summary>
        public static double Dot(this Vector3D vector, Vector3D other)
        {
            return (vector.X * other.X + vector.Y * other.Y + vector.Z * other.Z);
        }

        #endregion

                
        #region Unitize

        /// <summary>
        /// Returns the unitized version of a 3D vector (the vector itself if it is a null vector)
        /// </summary>
        public static Vector3D Normalized(this Vector3D vector)
        {
            if(vector.Length() != 0)
            {
                // The zero vector is returned unchanged instead of dividing by zero.
                return vector / vector.Length();
            }
            else
            {
                return (vector);
            }
        }

        #endregion


        #region 2D

        /// <summary>
        /// Returns the length of the vector in the XY plane
        /// </summary>
        public static double Length2D(this Vector3D vector)
        {
            return Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y);
        }

        /// <summary>
        /// Returns the unit of the 2D vector
        /// </summary>
        public static Vector3D Normalized2D(this Vector3D vector)
        {
            if(vector.Length2D() != 0)
            {
                // Only the XY length is divided out, and Z is divided by it too, so the result has
                // unit XY length but its full 3D length can exceed 1.
                return vector / vector.Length2D();
            }
            else
            {
                return (vector);
            }
        }

        /// <summary>
        /// Returns the orthogonal vector of the given 2d vector
        /// </summary>
        public static Vector3D Perpendicular(this Vector3D vector)
        {
            // This turns XY by 90 degrees counterclockwise and keeps Z. For example, (1,0,z)
            // becomes (0,1,z).
            return (new Vector3D(-vector.Y, vector.X, vector.Z));
        }

        #endregion

        #region Basic Transforms

        /// <summary>
        /// Rotates a 2D point/vector using the given cosine and sine
        /// </summary>
        public static Vector3D RotateXY(this Vector3D vector, double cos, double sin)
        {
            // This rotates counterclockwise in XY and leaves Z unchanged. With cos 0 and sin 1,
            // (1,0,z) becomes (0,1,z).
            return (new Vector3D(-vector.Y * sin + vector.X * cos, vector.X * sin + vector.Y * cos, vector.Z));
        }

        /// <summary>
        /// The angle is in radians, and a positive angle rotates counterclockwise.
        /// </summary>
        public static Vector3D RotateInPlane(this Vector3D vector, double angle)
        {
            return (RotateXY(vector, Math.Cos(angle), Math.Sin(angle)));
        }


        /// <summary>
        /// Rotates a 3D Point/Vector around the x - axis
        /// </summary>
        public static Vector3D RotateX(this Vector3D vector, double angle)
        {
            // All three axis rotations take the angle in radians and follow the right-hand rule,
            // so RotateZ(π/2) maps (1,0,0) to (0,1,0).
            return ApplyMatrix(vector, 1, 0, 0, 0, Math.Cos(angle), -Math.Sin(angle), 0, Math.Sin(angle), Math.Cos(angle));
        }

        /// <summary>
        /// Rotates a 3D Point/Vector around the y - axis
        /// </summary>
        public static Vector3D RotateY(this Vector3D vector, double angle)
        {
            return ApplyMatrix(vector, Math.Cos(angle), 0, Math.Sin(angle), 0, 1, 0, -Math.Sin(angle), 0, Math.Cos(angle));
        }

        /// <summary>
        /// Rotates a 3D Point/Vector around the z - axis
        /// </summary>
        public static Vector3D RotateZ(this Vector3D vector, double angle)
        {
            return ApplyMatrix(vector, Math.Cos(angle), -Math.Sin(angle), 0, Math.Sin(angle), Math.Cos(angle), 0, 0, 0, 1);
        }

        /// <summary>
        /// The matrix is given row by row and multiplies the vector as a column, so m11, m12 and
        /// m13 produce the new X.
        /// </summary>
        public static Vector3D ApplyMatrix(this Vector3D vector, double m11, double m12, double m13,
                                                double m21, double m22, double m23,
                                                double m31, double m32, double m33)
        {
            var x = m11 * vector.X + m12 * vector.Y + m13 * vector.Z;
            var y = m21 * vector.X + m22 * vector.Y + m23 * vector.Z;
            var z = m31 * vector.X + m32 * vector.Y + m33 * vector.Z;

            return new Vector3D(x, y, z);
        }

        #endregion
        


        #region Distance

        /// <summary>
        /// Returns the distance between two points in the XY plane
        /// </summary>
        public static double DistanceTo(this Vector3D point, Vector3D other)
        {
            var difference = point - other;
            // Z differences are ignored, so points stacked vertically are at distance 0.
            return (difference.Length2D());
        }
        #endregion


        #region Nearest Side

        /// <summary>
        /// Returns the distance of this point from the line through the two given points in the XY plane,
        /// or -1 if the two points coincide
        /// </summary>
        public static double DistanceFromLine(this Vector3D point, Vector3D start, Vector3D end)
        {
            // -1 marks the case where start and end coincide in XY. Callers must tell it apart
            // from a real distance.
            if (start.X == end.X && start.Y == end.Y)
                return (-1);

            Vector3D normal = new Vector3D(end.Y - start.Y, -(end.X - start.X), 0);
            normal = normal.Normalized();
            Vector3D offset = new Vector3D(start.X - point.X, start.Y - point.Y, 0);

            // Example: start (0,0), end (2,0), point (1,3). The normal is (0,-1) and the offset is
            // (-1,-3), so the distance is 3.
            return (Math.Abs(Dot(normal, offset)));
        }

        #endregion


        #region Nearest Point

        /// <summary>
        /// Returns the projection of the given 3D point on a 3D line
        /// </summary>
        public static Vector3D ClosestPointOnLine(this Vector3D point, Vector3D start, Vector3D end)
        {
            Vector3D direction = end - start;
            // t is not clamped, so the result can lie beyond start or end on the extended line.
            double t = Dot(point - start, direction) / Dot(direction, direction);

            return start + t * direction;
        }

        #endregion
        

        #region Projection 2D

        /// <summary>
        /// Returns the projection of this point onto the line through the two given points in the XY plane
        /// </summary>
        public static Vector3D IntersectLines(this Vector3D point, Vector3D start, Vector3D end)
        {
            Vector3D direction = end - start;

            // A segment shorter than Tolerances.Epsilon in XY gives the origin instead of a
            // projection.
            if (direction.Length2D() >= Tolerances.Epsilon)
            {
                double t;

                t = (point.X - start.X) * direction.X + (point.Y - start.Y) * direction.Y;
                t /= (direction.X * direction.X + direction.Y * direction.Y);

                double x = start.X + t * direction.X;
                double y = start.Y + t * direction.Y;
                // The projected point always has Z = 0, whatever the Z of the inputs.
                return (new Vector3D(x, y, 0));
            }
            else
                return (new Vector3D(0, 0, 0));
        }

        #endregion


        #region Side

        /// <summary>
        /// Returns true if this point lies on the right of the directed line from start to end in the XY plane
        /// </summary>
        public static bool LinesIntersect(this Vector3D point, Vector3D start, Vector3D end)
        {
            double dx = end.X - start.X, dy = end.Y - start.Y, offsetX, normalX, normalY;

            offsetX = point.X - start.X;
            normalX = dy;
            normalY = -(dx);

            // This is the dot product with the right-hand normal (dy, -dx). Example: start (0,0),
            // end (1,0), point (0,-1) gives 1, which is on the right.
            double result = offsetX * normalX + normalY * (point.Y - start.Y);

            // Points on the line, within 1e-14, count as not on the right.
            if (result > 1e-14) 
                return (true);

            return (false);
        }

        #endregion


        #region  Degenerate - axis

        /// <summary>
        /// Returns true if the vector has no extent in the XY plane
        /// </summary>
        public static bool IsDegenerate(this Vector3D vector)
        {
            // Z is ignored here. A component exactly equal to Tolerances.Epsilon still counts as
            // no extent.
            if ((System.Math.Abs(vector.X) > Tolerances.Epsilon) || (System.Math.Abs(vector.Y) > Tolerances.Epsilon))
                return false;
            else
                return true;
        }

        /// <summary>
        /// Returns true if the vector lies on the x-axis
        /// </summary>
        public static bool IsOnAxis(this Vector3D vector)
        {
            if (System.Math.Abs(vector.Y) < Tolerances.Epsilon && System.Math.Abs(vector.Z) < Tolerances.Epsilon)
                return true;
            else
                return false;
        }


        /// <summary>
        /// Returns true if the given 3d vector lies on the y-axis
        /// </summary>
        public static bool IsAligned(this Vector3D vector)
        {
            if (System.Math.Abs(vector.X) < Tolerances.Epsilon && System.Math.Abs(vector.Z) < Tolerances.Epsilon)
                return true;
            else
                return false;
        }

        #endregion


        /// <summary>
        /// Returns the interpolation point on the line
        /// </summary>
        public static Vector3D InterpolateZ(this Vector3D point, Vector3D start, Vector3D end)
        {
            double t;

            // Dividing by the larger of the XY differences keeps t well conditioned. Example:
            // start (0,0,10), end (4,2,20) and point X = 1 give t = 0.25, so Z = 12.5.
            if (Math.Abs(end.X - start.X) > Math.Abs(end.Y - start.Y))
                t = (point.X - start.X) / (end.X - start.X);
            else
                t = (point.Y - start.Y) / (end.Y - start.Y);

            // Only Z is replaced. X and Y of the point are kept as given, even if the point is off
            // the line.
            point.Z = start.Z + t * (end.Z - start.Z);

            return (point);
        }
    }
}
