using System;
using System.Windows.Media;

namespace Geometry
{
    public static class Sine
    {
        /// <summary>
        /// The sine of an angle in degrees.
        /// </summary>
        internal static double Evaluate(double degrees, int key1, int key2)
        {
            return CurveGeometry.SinDegrees(degrees);
        }

        /// <summary>
        /// The sine of an angle in radians.
        /// </summary>
        internal static double EvaluateRadians(double radians, int key1, int key2)
        {
            return Math.Sin(radians);
        }

        internal static float GetScR(ref Color color, int key1, int key2)
        {
            return color.ScR;
        }
    }
}
