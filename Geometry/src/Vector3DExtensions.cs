/*
 * Extension methods on the WPF Vector3D struct for vector arithmetic, rotations, projections and
 * point tests against segments and triangles. Many of them work only in the XY plane, ignoring Z
 * or forcing it to zero. Several compare against CurveGeometry.Tolerance rather than exact zero.
 * The methods share no state: RotateZ builds on RotateXY, the axis rotations build on Transform,
 * and the planar helpers build on PlanarLength. The last few internal helpers pass straight
 * through to WPF system colors, Direct3D9 settings, Process.Start and text decoding.
 */
using System;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows;
using SlimDX.Direct3D9;
using System.Windows.Controls;
using System.Drawing;
using System.Windows.Markup;
using System.Diagnostics;

namespace Geometry
{
	public static class Vector3DExtensions
    {
        /// <summary>
        /// Computes the projection parameter t = (p−s)·(e−s)/|e−s|² and returns true when 0 ≤ t ≤
        /// 1, so the test includes the endpoints. For example, s=(0,0,0), e=(2,0,0) and p=(1,5,0)
        /// give t=0.5, which returns true. When start equals end, t is NaN, both comparisons fail,
        /// and the method returns true.
        /// </summary>
        public static bool IntersectsPlaneSegment(this Vector3D point, Vector3D start, Vector3D end)
        {
            double ratio = Vector3D.DotProduct(point - start, end - start) / Vector3D.DotProduct(end - start, end - start);
            if (ratio < 0) return false;
            if (ratio > 1) return false;

            return true;
        }

        /// <summary>
        /// Barycentric test that solves toPoint = u·AC + w·AB from the 2×2 dot-product system. The
        /// strict inequalities make points on edges or vertices return false. For example,
        /// A=(0,0,0), B=(1,0,0), C=(0,1,0) and point (0.2,0.3,0) give u=0.3 and w=0.2; their sum of
        /// 0.5 is below 1, so the result is true.
        /// </summary>
        public static bool IntersectsTriangle(this Vector3D point, Facet facet)
        {
            var edgeAC = facet.GetVertexC() - facet.GetVertexA();
            var edgeAB = facet.GetVertexB() - facet.GetVertexA();
            var toPoint = point - Point3DExtensions.ToVector(facet.GetVertexA());

            var dotAcAc = Vector3D.DotProduct(edgeAC, edgeAC);
            var dotAcAb = Vector3D.DotProduct(edgeAC, edgeAB);
            var dotAcPoint = Vector3D.DotProduct(edgeAC, toPoint);
            var dotAbAb = Vector3D.DotProduct(edgeAB, edgeAB);
            var dotAbPoint = Vector3D.DotProduct(edgeAB, toPoint);

            // The denominator |AC|²|AB|² − (AC·AB)² is zero when the two edges are parallel, which
            // gives an infinite or NaN factor.
            var inverseDenominator = 1 / (dotAcAc * dotAbAb - dotAcAb * dotAcAb);

            var u = (dotAbAb * dotAcPoint - dotAcAb * dotAbPoint) * inverseDenominator;
            var w = (dotAcAc * dotAbPoint - dotAcAb * dotAcPoint) * inverseDenominator;

            if (u <= 0) return false;
            if (w <= 0) return false;

            return (u + w < 1.0);


        }

        public static double Magnitude(this Vector3D vector)
        {
            return Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y + vector.Z * vector.Z);
        }

        public static Vector3D Cross(this Vector3D vector, Vector3D other)
        {
            return new Vector3D(vector.Y * other.Z - vector.Z * other.Y, vector.Z * other.X - vector.X * other.Z, vector.X * other.Y - vector.Y * other.X);
        }

        public static double Dot(this Vector3D vector, Vector3D other)
        {
            return vector.X * other.X + vector.Y * other.Y + vector.Z * other.Z;
        }

        /// <summary>
        /// A zero vector is returned unchanged so that it is never divided by zero; the check is
        /// exact, so very short vectors are still divided.
        /// </summary>
        public static Vector3D Normalized(this Vector3D vector)
        {
            if (Magnitude(vector) == 0) return vector;
            return vector / Magnitude(vector);
        }

        public static double PlanarLength(this Vector3D vector)
        {
            return Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y);
        }
        /// <summary>
        /// Divides all three components, Z included, by the XY length, so the XY part becomes unit
        /// length while Z is scaled as well.
        /// </summary>
        public static Vector3D PlanarNormalized(this Vector3D vector)
        {
            if (PlanarLength(vector) == 0) return vector;
            return vector / PlanarLength(vector);
        }

        /// <summary>
        /// Turns the XY part 90° counterclockwise and keeps Z; for example, (1,0,z) becomes
        /// (0,1,z).
        /// </summary>
        public static Vector3D PerpendicularXY(this Vector3D vector)
        {
            return new Vector3D(-vector.Y, vector.X, vector.Z);
        }

        /// <summary>
        /// Standard 2D rotation using a cosine and sine supplied by the caller; a positive angle
        /// turns counterclockwise and Z is unchanged.
        /// </summary>
        public static Vector3D RotateXY(this Vector3D vector, double cos, double sin)
        {
            return new Vector3D(-vector.Y * sin + vector.X * cos, vector.X * sin + vector.Y * cos, vector.Z);
        }

        public static Vector3D RotateZ(this Vector3D vector, double angle)
        {
            return RotateXY(vector, Math.Cos(angle), Math.Sin(angle));
        }

        /// <summary>
        /// Angles are in radians; the nine arguments to Transform are a row-major 3×3 matrix.
        /// </summary>
        public static Vector3D RotateAroundX(this Vector3D vector, double angle)
        {
            return Vector3DExtensions.Transform(vector, 1, 0, 0, 0, Math.Cos(angle), -Math.Sin(angle), 0, Math.Sin(angle), Math.Cos(angle));
        }

        public static Vector3D RotateAroundY(this Vector3D vector, double angle)
        {
            return Vector3DExtensions.Transform(vector, Math.Cos(angle), 0, Math.Sin(angle), 0, 1, 0, -Math.Sin(angle), 0, Math.Cos(angle));
        }

        public static Vector3D RotateAroundZ(this Vector3D vector, double angle)
        {
            return Vector3DExtensions.Transform(vector, Math.Cos(angle), -Math.Sin(angle), 0, Math.Sin(angle), Math.Cos(angle), 0, 0, 0, 1);
        }

        /// <summary>
        /// Each output component is the dot product of one matrix row with the vector, which is
        /// M·v.
        /// </summary>
        public static Vector3D Transform(this Vector3D vector, double m11, double m12, double m13, double m21, double m22, double m23, double m31, double m32, double m33)
        {
            var x = m11 * vector.X + m12 * vector.Y + m13 * vector.Z;
            var y = m21 * vector.X + m22 * vector.Y + m23 * vector.Z;
            var z = m31 * vector.X + m32 * vector.Y + m33 * vector.Z;

            return new Vector3D(x, y, z);
        }


        public static double PlanarDistance(this Vector3D vector, Vector3D other)
        {
            return (vector - other).PlanarLength();
        }

        /// <summary>
        /// Returns the perpendicular XY distance from the point to the infinite line through start
        /// and end, or −1 when start and end coincide in XY. For example, start (0,0), end (2,0)
        /// and point (1,3) give the normal (0,−1,0) and the offset (−1,−3,0), so the result is 3.
        /// </summary>
        public static double PlanarTriangleArea(this Vector3D point, Vector3D start, Vector3D end)
        {
            if (end.X == start.X && end.Y == start.Y) return -1;

            Vector3D normal = Vector3DExtensions.Normalized(new Vector3D(end.Y - start.Y, -(end.X - start.X), 0));
            Vector3D offset = new Vector3D(start.X - point.X, start.Y - point.Y, 0);
            return Math.Abs(Vector3DExtensions.Dot(normal, offset));
        }

        /// <summary>
        /// The factor is not clamped, so the result can lie beyond the segment; a zero-length
        /// segment yields NaN components.
        /// </summary>
        public static Vector3D ProjectOntoLine(this Vector3D point, Vector3D start, Vector3D end)
        {
            Vector3D direction = end - start;
            double factor = Vector3DExtensions.Dot(point - start, direction) / Vector3DExtensions.Dot(direction, direction);
            return start + factor * direction;
        }

        /// <summary>
        /// Projects onto the line in XY only and returns Z as 0; the origin is returned when the
        /// segment's XY length is below tolerance.
        /// </summary>
        public static Vector3D IntersectLines(this Vector3D point, Vector3D start, Vector3D end)
        {
            Vector3D direction = end - start;
            double x, y;
            if (direction.PlanarLength() < CurveGeometry.Tolerance) return new Vector3D(0, 0, 0);
            {
                var factor = (point.X - start.X) * direction.X + (point.Y - start.Y) * direction.Y;
                factor /= direction.X * direction.X + direction.Y * direction.Y;
                x = start.X + factor * direction.X;
                y = start.Y + factor * direction.Y;
            }
            return new Vector3D(x, y, 0);
        }

        public static bool IntersectsInPlane(this Vector3D point, Vector3D start, Vector3D end)
        {
            var deltaY = end.Y - start.Y;
            var offsetX = point.X - start.X;
            var negatedDeltaX = -(end.X - start.X);
            var offsetY = point.Y - start.Y;
            // This is the negated 2D cross product of direction and offset, so a positive value
            // means the point is to the right of start→end. For example, s=(0,0), e=(1,0) and
            // p=(0,−1) give side=1, which returns true; the 1e-14 threshold excludes
            // near-collinear points.
            var side = deltaY * offsetX + negatedDeltaX * offsetY;
            return side > 1.0E-14;
        }


        /// <summary>
        /// True when X and Y are both within tolerance; Z is not checked.
        /// </summary>
        public static bool IsNonDegenerate(this Vector3D vector)
        {
            if (Math.Abs(vector.X) > CurveGeometry.Tolerance) return false;
            if (Math.Abs(vector.Y) > CurveGeometry.Tolerance) return false;
            return true;
        }

        /// <summary>
        /// True when Y and Z are both within tolerance, so the vector lies along the X axis
        /// whatever its X value.
        /// </summary>
        public static bool IsOnXYPlane(this Vector3D vector)
        {
            if (!(Math.Abs(vector.Y) < CurveGeometry.Tolerance)) return false;
            if (!(Math.Abs(vector.Z) < CurveGeometry.Tolerance)) return false;
            return true;
        }

        /// <summary>
        /// True when X and Z are both within tolerance, so the vector lies along the Y axis.
        /// </summary>
        public static bool IsAlignedWithAxis(this Vector3D vector)
        {
            if (!(Math.Abs(vector.X) < CurveGeometry.Tolerance)) return false;
            if (!(Math.Abs(vector.Z) < CurveGeometry.Tolerance)) return false;
            return true;
        }

        internal static SolidColorBrush GetHighlightTextBrush(int keyA, int keyB)
        {
            return System.Windows.SystemColors.HighlightTextBrush;
        }


        public static Vector3D InterpolateZ(this Vector3D point, Vector3D start, Vector3D end)
        {
            double ratio;
            // The ratio is taken along the axis with the larger extent to avoid dividing by a
            // small delta. For example, s=(0,0,0), e=(4,1,8) and p.X=1 give ratio 0.25 and Z=2. If
            // start and end share X and Y, the result is NaN.
            if (Math.Abs(end.X - start.X) > Math.Abs(end.Y - start.Y))
                ratio = (point.X - start.X) / (end.X - start.X);
            else
                ratio = (point.Y - start.Y) / (end.Y - start.Y);

            // Vector3D is a struct, so only this local copy changes; the caller receives the
            // updated copy through the return value.
            point.Z = start.Z + ratio * (end.Z - start.Z);

            return point;
        }

        /// <summary>
        /// Sets the format the device uses when it creates its depth-stencil buffer automatically.
        /// </summary>
        internal static void SetDepthStencilFormat(PresentParameters presentParameters, Format format, int keyA, int keyB)
        {
            presentParameters.AutoDepthStencilFormat = format;
        }

        internal static void SetMaterial(Device device, SlimDX.Direct3D9.Material material, int keyA, int keyB)
        {
            device.Material = material;
        }
        internal static Process StartProcess(string fileName, string arguments, int keyA, int keyB)
        {
            return Process.Start(fileName, arguments);
        }

	    internal static string DecodeBytes(System.Text.Encoding encoding, byte[] bytes, int key1, int key2)
	    {
	        return encoding.GetString(bytes);
	    }

	    /// <summary>
	    /// The result points from second to first.
	    /// </summary>
	    internal static Vector3D PointsToVector(Point3D first, Point3D second, int key1, int key2)
	    {
	        return first - second;
	    }
    }
}
