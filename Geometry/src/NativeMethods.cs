/*
 * Declares two native entry points: one turns a glyph outline buffer into contour-tagged points,
 * and the other frees that point array.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;


namespace Geometry
{
    public static partial class NativeMethods
    {
        [DllImport("truetype.dll")]
        public static extern void FreeGlyphCoordinates(IntPtr coordinates);
        [DllImport("truetype.dll")]
        public static extern IntPtr GetT2Outline(IntPtr hdc, IntPtr buffer, uint bufferSize, out uint pointCount);
    }
}
