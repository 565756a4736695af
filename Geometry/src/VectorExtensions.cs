/*
 * Static extension helpers for SlimDX Vector3 math: a 3x3 linear transform with no translation,
 * straight-line and squared distance, a planar bearing and an XY midpoint, plus conversion from
 * WPF Vector3D. The internal methods are thin forwards to Marshal.SizeOf, a color's alpha,
 * TextReader.ReadLine, Rect.Union and Control.Padding.
 */
using System;
using System.Linq;
using SlimDX;
using System.Drawing;

namespace Geometry
{
    public static partial class VectorExtensions
    {
        /// <summary>
        /// Uses only the upper-left 3x3 block, so translation in M41..M43 is dropped; each output
        /// component is the dot product of the vector with one matrix row (M11, M12, M13 for X).
        /// </summary>
        public static Vector3 TransformPoint3x3(this Vector3 vector, Matrix matrix)
        {
            Vector3 result = new Vector3();
            result.X = vector.X * matrix.M11 + vector.Y * matrix.M12 + vector.Z * matrix.M13;
            result.Y = vector.X * matrix.M21 + vector.Y * matrix.M22 + vector.Z * matrix.M23;
            result.Z = vector.X * matrix.M31 + vector.Y * matrix.M32 + vector.Z * matrix.M33;

            return result;
        }

        /// <summary>
        /// Same arithmetic as TransformPoint3x3, with the matrix as the receiver instead of the
        /// vector.
        /// </summary>
        public static Vector3 TransformPointFromMatrix(this Matrix matrix, Vector3 vector)
        {
            Vector3 result = new Vector3();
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

            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Skips the square root, which suits comparisons; (0,0,0) to (3,4,0) gives 25 where
        /// DistanceTo gives 5.
        /// </summary>
        public static float DistanceSquared(this Vector3 from, Vector3 to)
        {
            float dx, dy, dz;
            dx = from.X - to.X;
            dy = from.Y - to.Y;
            dz = from.Z - to.Z;

            return (dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Returns degrees in [0, 360) in the XY plane only, ignoring Z; a target with the same X
        /// and Y as the origin gives 0.
        /// </summary>
        public static float GetBearing(this Vector3 from, Vector3 to)
        {
            float distance, dy;
            float angle;
            if (from.X == to.X)
            {
                if (from.Y == to.Y)
                {
                    return 0;
                }
                else
                {
                    // The angle grows toward lower Y: a target straight below in Y gives 90, above
                    // gives 270.
                    angle = (from.Y >= to.Y) ? 90 : 270;
                }
                return angle;
            }
            else if (from.Y == to.Y)
            {
                // A target with greater X gives 0, with smaller X gives 180.
                angle = (from.X >= to.X) ? 180 : 0;
                return angle;
            }
            else
            {
                distance = DistanceTo(new Vector3(from.X, from.Y, 0), new Vector3(to.X, to.Y, 0));
                dy = Math.Abs(to.Y - from.Y);
                // Asin of |dy| over the planar distance yields the acute angle to the X axis, 0 to
                // 90, which the branches below map by quadrant; from (0,0) to (1,-1) stays 45, to
                // (1,1) becomes 270 + 45 = 315.
                angle = (float)(Math.Asin(dy / distance) * 180 / Math.PI);

                if (from.X > to.X && from.Y > to.Y)
                {
                    angle = 180 - angle;
                }
                else if (from.X > to.X && from.Y < to.Y)
                {
                    angle = 180 + angle;
                }
                else if (from.X < to.X && from.Y < to.Y)
                {
                    angle = 270 + (90 - angle);
                }

                return angle;
            }
        }

        public static Vector3 Midpoint(this Vector3 from, Vector3 to)
        {
            // Z is set to 0 rather than averaged.
            return new Vector3((from.X + to.X) / 2, (from.Y + to.Y) / 2, 0);
        }

        public static Vector3 ToVector3(this System.Windows.Media.Media3D.Vector3D vector)
        {
            // Each double component is narrowed to float, which can lose precision.
            return new Vector3((float)vector.X, (float)vector.Y, (float)vector.Z);
        }

        internal static int SizeOf(Type type, int key1, int key2)
        {
            return System.Runtime.InteropServices.Marshal.SizeOf(type);
        }

        internal static byte GetAlpha(ref System.Windows.Media.Color color, int key1, int key2)
        {
            return color.A;
        }

        internal static string ReadNextLine(System.IO.TextReader reader, int key1, int key2)
        {
            return reader.ReadLine();
        }

        internal static void ExpandToInclude(ref System.Windows.Rect rect, System.Windows.Rect other, int key1, int key2)
        {
            rect.Union(other);
        }

        internal static void SetPadding(System.Windows.Controls.Control control, System.Windows.Thickness padding, int key1, int key2)
        {
            control.Padding = padding;
        }
    }
}
