using System;
using System.Windows.Controls;
using PdfSharp.Drawing;

namespace Geometry
{
    /// <summary>
    /// The slider of the settings panel, and numeric and drawing helpers moved here (their two
    /// trailing ints are ignored).
    /// </summary>
    public class AngleMath : Slider
    {
        /// <summary>
        /// Height differences below this count as level.
        /// </summary>
        public static double LevelTolerance = 1E-06;

        internal static double Round(double value, int digits, int key1, int key2)
        {
            return Math.Round(value, digits);
        }

        internal static double RoundToDigits(double value, int digits, int key1, int key2)
        {
            return Math.Round(value, digits);
        }

        internal static double Max(double first, double second, int key1, int key2)
        {
            return Math.Max(first, second);
        }

        internal static double MaxOf(double first, double second, int key1, int key2)
        {
            return Math.Max(first, second);
        }

        /// <summary>
        /// The value, but no more than limit.
        /// </summary>
        internal static double Evaluate(double value, double limit, int key1, int key2)
        {
            return Math.Min(value, limit);
        }

        public static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        /// <summary>
        /// Radians to degrees, the unit a Quaternion takes.
        /// </summary>
        public static double ToDegrees(double radians)
        {
            return radians * 180.0 / Math.PI;
        }

        internal static void DrawPolygon(XGraphics graphics, XPen pen, XPoint[] points, int key1, int key2)
        {
            graphics.DrawPolygon(pen, points);
        }

        internal static void StrokePolygon(XGraphics graphics, XPen pen, XPoint[] points, int key1, int key2)
        {
            graphics.DrawPolygon(pen, points);
        }
    }
}
