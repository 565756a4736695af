using System;
using System.Windows;
using SlimDX;
using SlimDX.Direct3D9;
using PdfSharp.Drawing;

namespace Geometry
{
    /// <summary>
    /// Colour constructors and other helpers the obfuscator moved here. The two trailing ints of
    /// each call are ignored.
    /// </summary>
    public static class ColorFactory
    {
        internal static XColor FromArgb(int alpha, int red, int green, int blue, int key1, int key2)
        {
            return XColor.FromArgb(alpha, red, green, blue);
        }

        internal static XColor XColorFromArgb(int alpha, int red, int green, int blue, int key1, int key2)
        {
            return XColor.FromArgb(alpha, red, green, blue);
        }

        internal static System.Windows.Media.Color FromRgb(int red, int green, int blue, int key1, int key2)
        {
            return System.Windows.Media.Color.FromRgb((byte)red, (byte)green, (byte)blue);
        }

        internal static System.Windows.Media.Color ColorFromRgb(int red, int green, int blue, int key1, int key2)
        {
            return System.Windows.Media.Color.FromRgb((byte)red, (byte)green, (byte)blue);
        }

        internal static System.Windows.Media.Color Create(int red, int green, int blue, int key1, int key2)
        {
            return System.Windows.Media.Color.FromRgb((byte)red, (byte)green, (byte)blue);
        }

        internal static System.Windows.Media.Color FromComponents(int red, int green, int blue, int key1, int key2)
        {
            return System.Windows.Media.Color.FromRgb((byte)red, (byte)green, (byte)blue);
        }

        internal static void DrawTransformed(Line line, Vector3[] points, Matrix transform, Color4 color, int key1, int key2)
        {
            line.DrawTransformed(points, transform, color);
        }

        internal static void RotateAxisLocal(MatrixStack stack, Vector3 axis, float angle, int key1, int key2)
        {
            stack.RotateAxisLocal(axis, angle);
        }

        internal static int GetBackBufferWidth(PresentParameters parameters, int key1, int key2)
        {
            return parameters.BackBufferWidth;
        }

        internal static void SetWindowLeft(Window window, double left, int key1, int key2)
        {
            window.Left = left;
        }

        /// <summary>True when the first time is later than the second.</summary>
        internal static bool IsLater(DateTime first, DateTime second, int key1, int key2)
        {
            return first > second;
        }
    }
}
