/*
 * Declares GDI entry points for glyph outlines, glyph indices, kerning pairs, font selection and
 * object deletion, together with structs that mirror the native records those calls read and
 * write. The struct layouts are sequential so field order and sizes carry over to the native side.
 * The class also holds small internal helpers that take two extra integer keys. Most of them
 * ignore the keys and forward to a framework member, and four of them use the keys to pick between
 * two fields of a Rect3D.
 */
using PdfSharp.Pdf;
using System;
using System.Runtime.InteropServices;

namespace Win32Api
{
    public class Gdi
    {
        /// <summary>
        /// ExactSpelling binds the wide entry point by its exact name. Called with cbBuffer 0 and a
        /// null buffer, it returns the required outline size instead of writing the outline.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern uint GetGlyphOutlineW(IntPtr hdc,
             uint uChar,
             uint uFormat,
             out GLYPHMETRICS lpgm,
             uint cbBuffer,
             IntPtr lpvBuffer,
             ref MAT2 lpmat2);

        /// <summary>
        /// The buffer is declared as an [Out] array, so the caller allocates it and the native call
        /// fills it in place.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Auto, ExactSpelling = false)]
        public static extern uint GetGlyphIndices(IntPtr hdc,
             string text, int size,
             [Out] short[] buffer,
              uint flag);

        /// <summary>
        /// Selects a font or other object into the context; the previous object, returned as an
        /// int, is discarded by GlyphCache.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern int SelectObject(IntPtr hdc, IntPtr hObject);


        /// <summary>
        /// This overload marshals a managed array in both directions, so the array length must be
        /// at least cPairs.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern int GetKerningPairs(IntPtr hdc,
            int cPairs, [In, Out] KERNINGPAIR[] lpkrnpair);

        /// <summary>
        /// This overload takes an unmanaged buffer the caller allocates and reads. With cPairs 0
        /// and a zero pointer it returns the font's total pair count.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern int GetKerningPairs(IntPtr hdc,
             int cPairs,
             IntPtr lpvBuffer);


        [DllImport("gdi32.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern bool DeleteObject(IntPtr objectHandle);

        /// <summary>
        /// The keys are ignored, and this helper and the four that follow all return
        /// Environment.TickCount: milliseconds since system start, which wraps to negative after
        /// about 24.9 days.
        /// </summary>
        internal static int GetTickCount(int key1, int key2)
        {
            return Environment.TickCount;
        }

        internal static int TickCount(int key1, int key2)
        {
            return Environment.TickCount;
        }

        internal static int CurrentTickCount(int key1, int key2)
        {
            return Environment.TickCount;
        }

        internal static int GetTime(int key1, int key2)
        {
            return Environment.TickCount;
        }

        internal static int GetInstanceId(int key1, int key2)
        {
            return Environment.TickCount;
        }

        /// <summary>
        /// The keys are ignored; this uses the Unicode lowercase category test.
        /// </summary>
        internal static bool IsLowerCase(char c, int key1, int key2)
        {
            return char.IsLower(c);
        }

        /// <summary>
        /// The keys are ignored; it writes count bytes from buffer starting at offset.
        /// </summary>
        internal static void WriteStream(System.IO.Stream stream, byte[] buffer, int offset, int count, int key1, int key2)
        {
            stream.Write(buffer, offset, count);
        }

        /// <summary>
        /// The keys are ignored; this disposes the line once per call.
        /// </summary>
        internal static void DisposeLine(SlimDX.Direct3D9.Line line, int key1, int key2)
        {
            line.Dispose();
        }

        /// <summary>
        /// The vector is passed by ref so the struct is not copied; the keys are ignored.
        /// </summary>
        internal static double GetY(ref System.Windows.Media.Media3D.Vector3D vector, int key1, int key2)
        {
            return vector.Y;
        }

        internal static double GetRectY(ref System.Windows.Media.Media3D.Rect3D rect, int key1, int key2)
        {
            return rect.Y;
        }

        /// <summary>
        /// This helper and the next return SizeZ, the box's depth along Z, and ignore the keys.
        /// </summary>
        internal static double GetSizeZ(ref System.Windows.Media.Media3D.Rect3D rect, int key1, int key2)
        {
            return rect.SizeZ;
        }

        internal static double GetRect3DSizeZ(ref System.Windows.Media.Media3D.Rect3D rect, int key1, int key2)
        {
            return rect.SizeZ;
        }

        /// <summary>The key pair selects the value: Y when key1 XOR key2 is 107, SizeZ otherwise.</summary>
        internal static double GetRectComponent(ref System.Windows.Media.Media3D.Rect3D rect, int key1, int key2)
        {
            if ((key2 ^ key1) == 107)
            {
                return rect.Y;
            }
            return rect.SizeZ;
        }

        /// <summary>The key pair selects the value: Y when key1 XOR key2 is 107, SizeZ otherwise.</summary>
        internal static double GetRectSize(ref System.Windows.Media.Media3D.Rect3D rect, int key1, int key2)
        {
            if ((key2 ^ key1) == 107)
            {
                return rect.Y;
            }
            return rect.SizeZ;
        }

        /// <summary>The key pair selects the value: Y when key1 XOR key2 is 107, SizeZ otherwise.</summary>
        internal static double GetRectValue(ref System.Windows.Media.Media3D.Rect3D rect, int key1, int key2)
        {
            if ((key2 ^ key1) == 107)
            {
                return rect.Y;
            }
            return rect.SizeZ;
        }

        /// <summary>The key pair selects the value: Y when key1 XOR key2 is 107, SizeZ otherwise.</summary>
        internal static double Ⴃ(ref System.Windows.Media.Media3D.Rect3D rect, int key1, int key2)
        {
            if ((key2 ^ key1) == 107)
            {
                return rect.Y;
            }
            return rect.SizeZ;
        }
    }
    /// <summary>
    /// Native kerning record: the two 16-bit character codes of a pair and the spacing adjustment
    /// in logical units, 8 bytes in sequence.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct KERNINGPAIR
    {

        public short wFirst;
        public short wSecond;
        public int iKernAmount;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TTPOLYGONHEADER
    {
        public int ByteCount;
        public int dwType;
        [MarshalAs(UnmanagedType.Struct)]
        public POINTFX pfxStart;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TTPOLYCURVEHEADER
    {
        public short wType;
        public short cpfx;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct FIXED
    {
        public short fract;
        public short value;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct MAT2
    {
        [MarshalAs(UnmanagedType.Struct)]
        public FIXED eM11;
        [MarshalAs(UnmanagedType.Struct)]
        public FIXED eM12;
        [MarshalAs(UnmanagedType.Struct)]
        public FIXED eM21;
        [MarshalAs(UnmanagedType.Struct)]
        public FIXED eM22;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct POINT
    {

        public int x;
        public int y;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct GPOINT
    {
        public int x;
        public int y;
        public int ContourIndex;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct POINTFX
    {
        [MarshalAs(UnmanagedType.Struct)]
        public FIXED x;
        [MarshalAs(UnmanagedType.Struct)]
        public FIXED y;
    }
    /// <summary>
    /// Leading field order and sizes must match the native glyph metrics record, since
    /// GetGlyphOutlineW writes into it directly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct GLYPHMETRICS
    {

        /// <summary>
        /// Width and height of the smallest box enclosing the glyph's outline.
        /// </summary>
        public int gmBlackBoxX;
        public int gmBlackBoxY;
        [MarshalAs(UnmanagedType.Struct)]
        public POINT gmptGlyphOrigin;
        /// <summary>
        /// Advance from this glyph's origin to the next glyph's origin.
        /// </summary>
        public short gmCellIncX;
        public short gmCellIncY;
        [MarshalAs(UnmanagedType.Struct)]
        public POINTFX fxgmptGlyphOrigin;
    }
}
