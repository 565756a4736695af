/*
 * Extension methods for SlimDX vectors: rotating a vector by a matrix's upper 3x3, distances, a
 * planar bearing, a planar midpoint, and conversion from a WPF Vector3D. BearingTo reuses
 * DistanceTo on copies flattened to Z = 0.
 */
using System.Windows.Media.Media3D;

using SlimDX;
using PririTra.Script;
namespace Geometry
{
    public static partial class Vector3Extensions
    {
        public static Vector3 TransformNormal(this Vector3 vector, Matrix matrix)
        {
            // Each component is the dot product of the vector with one matrix row; the fourth row
            // and column, including translation, are never read.
            Vector3 result;
            result.X = vector.X * matrix.M11 + vector.Y * matrix.M12 + vector.Z * matrix.M13;
            result.Y = vector.X * matrix.M21 + vector.Y * matrix.M22 + vector.Z * matrix.M23;
            result.Z = vector.X * matrix.M31 + vector.Y * matrix.M32 + vector.Z * matrix.M33;
            return result;
        }

        /// <summary>
        /// Same arithmetic as TransformNormal, with the matrix as the extended argument.
        /// </summary>
        public static Vector3 TransformVector(this Matrix matrix, Vector3 vector)
        {
            Vector3 result;
            result.X = vector.X * matrix.M11 + vector.Y * matrix.M12 + vector.Z * matrix.M13;
            result.Y = vector.X * matrix.M21 + vector.Y * matrix.M22 + vector.Z * matrix.M23;
            result.Z = vector.X * matrix.M31 + vector.Y * matrix.M32 + vector.Z * matrix.M33;
            return result;
        }

        public static float DistanceTo(this Vector3 from, Vector3 to)
        {
            float dx, dy, dz;
            dx = from.X - to.X;
            dy = from.Y - to.Y;
            dz = from.Z - to.Z;
            return (float)Numeric.Sqrt(dx * dx + dy * dy + dz * dz, 220, 173);
        }

        public static float DistanceSquared(this Vector3 from, Vector3 to)
        {
            float dx, dy, dz;
            dx = from.X - to.X;
            dy = from.Y - to.Y;
            dz = from.Z - to.Z;
            // Skips the square root; since squaring keeps order for non-negative values, comparing
            // squared distances ranks points the same as DistanceTo.
            return dx*dx + dy*dy + dz*dz;
        }

        public static float BearingTo(this Vector3 from, Vector3 to)
        {
            // Works only in the XY plane; Z is ignored. Coincident XY points give 0.
            if ((from.X == to.X) && (from.Y == to.Y))
                return 0;

            // Vertical line: for example, from (0,0) to (0,5) returns 270.
            if (from.X == to.X)
            {
                if (from.Y < to.Y)
                    return 270;
                else
                    return 90;
            }

            if (from.Y == to.Y)
            {
                if (from.X < to.X)
                    return 0;
                else
                    return 180;
            }

            // Reached only when neither axis matches, so distance is non-zero and the ratio below
            // cannot divide by zero.
            float distance = Vector3Extensions.DistanceTo(new Vector3(from.X, from.Y, 0), new Vector3(to.X, to.Y, 0));
            float dy = ListEditorWindow.AbsoluteValue(to.Y - from.Y, 588, 620);

            float angle = (float)Tolerances.Ⴃ(Numeric.Ⴈ(dy / distance, 643, 753));

            if ((from.X > to.X) && (from.Y > to.Y))
            {
                return 180 - angle;
            }

            if ((from.X > to.X) && (from.Y < to.Y))
            {
                return 180 + angle;
            }

            if ((from.X < to.X) && (from.Y < to.Y))
            {
                return 270 + (90 - angle);
            }

            // Reached for from.X < to.X with from.Y > to.Y, the one quadrant returned unadjusted.
            return angle;
        }

        public static Vector3 Midpoint(this Vector3 from, Vector3 to)
        {
            // Z is set to 0, not averaged, so the midpoint always lies in the XY plane.
            Vector3 result = new Vector3((from.X + to.X) / 2, (from.Y + to.Y) / 2, 0);
            return result;
        }

        public static Vector3 ToSlimDXVector(this Vector3D vector)
        {
            // Double components are narrowed to float, which can lose precision.
            Vector3 v = new Vector3((float)vector.X, (float)vector.Y, (float)vector.Z);
            return v;
        }
    }
}
