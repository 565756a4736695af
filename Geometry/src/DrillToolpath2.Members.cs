using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Helpers the obfuscator moved into this class; the two trailing ints of each call are
    /// ignored. The magnitude helpers are the absolute value the callers size offsets and
    /// margins with.
    /// </summary>
    public partial class DrillToolpath2
    {
        internal static double Abs(double value, int key1, int key2)
        {
            return Math.Abs(value);
        }

        internal static double Absolute(double value, int key1, int key2)
        {
            return Math.Abs(value);
        }

        internal static double AbsoluteValue(double value, int key1, int key2)
        {
            return Math.Abs(value);
        }

        internal static double NormalizeValue(double value, int key1, int key2)
        {
            return Math.Abs(value);
        }

        internal static double Normalize(double value, int key1, int key2)
        {
            return Math.Abs(value);
        }

        internal static double CheckValue(double value, int key1, int key2)
        {
            return Math.Abs(value);
        }

        internal static double ToDouble(double value, int key1, int key2)
        {
            return Math.Abs(value);
        }

        internal static double AdjustValue(double value, int key1, int key2)
        {
            return Math.Abs(value);
        }

        internal static double GetMagnitude(double value, int key1, int key2)
        {
            return Math.Abs(value);
        }

        internal static double Scale(double value, int key1, int key2)
        {
            return Math.Abs(value);
        }

        internal static double GetAbsolute(double value, int key1, int key2)
        {
            return Math.Abs(value);
        }

        /// <summary>
        /// A negative extent, as left by an empty sample run, becomes 0 so the box can be built.
        /// </summary>
        internal static double ClampSize(double value, int key1, int key2)
        {
            return Math.Max(0.0, value);
        }

        /// <summary>
        /// Rounds a direction dot product to six places, so nearly parallel edges give exactly 1.
        /// </summary>
        internal static double Round(double value)
        {
            return Math.Round(value, 6);
        }

        internal static void Union(ref Rect3D target, Rect3D other, int key1, int key2)
        {
            target.Union(other);
        }

        internal static void UnionBounds(ref Rect3D target, Rect3D other, int key1, int key2)
        {
            target.Union(other);
        }

        internal static void ExpandBounds(ref Rect3D target, Rect3D other, int key1, int key2)
        {
            target.Union(other);
        }

        internal static float ReadFloat(BinaryReader reader, int key1, int key2)
        {
            return reader.ReadSingle();
        }

        internal static double GetActualWidth(FrameworkElement element, int key1, int key2)
        {
            return element.ActualWidth;
        }

        public void SetCentered(bool value)
        {
            SetSpiral(value);
        }
    }
}
