/*
 * Builds and caches outline geometry for the characters of one font, working through GDI on a
 * private device context. The constructor creates a graphics object on a 1×1 bitmap, takes its
 * device context and a font handle, and loads the font's kerning pairs once. Dispose releases
 * those handles. GetGlyph is the entry point: for a character not yet stored, CreateGlyph asks GDI
 * for the native outline, has the native library turn it into points tagged by contour, and groups
 * those points into contours. It also attaches kerning amounts for pairs in which the character
 * comes second. Later requests return the stored instance.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Drawing;
using Win32Api;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace Geometry
{
    public class GlyphCache : IDisposable
    {
        private const uint GGO_NATIVE = 2;

        private Font font;
        /// <summary>
        /// Built glyphs keyed by character code; GetGlyph adds an entry on first request and never
        /// removes one.
        /// </summary>
        private Dictionary<int, PathGeometry> glyphs;
        private double currentContour;
        private bool smoothContours;
        /// <summary>
        /// Device context taken from graphics; it stays IntPtr.Zero if GetHdc throws, and every
        /// later GDI call then receives that zero handle.
        /// </summary>
        private IntPtr hdc;
        private IntPtr hFont;
        private Graphics graphics;
        /// <summary>
        /// Filled once during construction; CreateGlyph scans the whole array for each newly built
        /// glyph.
        /// </summary>
        private KERNINGPAIR[] kerningPairs;

        public KERNINGPAIR[] KerningPairs()
        {
            return kerningPairs;
        }

        public GlyphCache(Font font)
        {
            this.glyphs = 
                new Dictionary<int, PathGeometry>();
            this.font = font;
            this.currentContour = 0;
            this.smoothContours = false;
            Bitmap bitmap = new Bitmap( 1, 1);
            this.graphics = Graphics.FromImage(bitmap);
            bitmap.Dispose();
            hdc = IntPtr.Zero;
            // A failure to obtain the context is only traced, so construction continues.
            try
            {
                hdc = graphics.GetHdc();
            }
            catch (Exception ex)
            {
                ConversionHelpers.WriteTrace(ex.Message);
            }
            this.hFont = font.ToHfont();
            // Runs after hFont is set, because LoadKerningPairs selects that handle into the
            // context.
            LoadKerningPairs();
        }

        public void Dispose()
        {
            Gdi.DeleteObject(hFont);
            // The context is handed back before the Graphics is disposed, as GetHdc requires a
            // matching ReleaseHdc.
            this.graphics.ReleaseHdc(hdc);
            graphics.Dispose();
        }

        
        private void LoadKerningPairs()
        {            
            Gdi.SelectObject(hdc, hFont);           
            // Called with zero pairs and no buffer, it returns the font's total pair count, which
            // sizes both the array and the unmanaged buffer; for example, 3 pairs of 8 bytes each
            // need 24 bytes.
            int count = Gdi.GetKerningPairs(hdc, 0, IntPtr.Zero);
            kerningPairs = new KERNINGPAIR[count];
            IntPtr buffer = Marshal.AllocHGlobal(count * Marshal.SizeOf(typeof(KERNINGPAIR)));
            // The second call fills the buffer and returns how many pairs it wrote, and that count
            // bounds the copy loop.
            count = Gdi.GetKerningPairs(hdc, count, buffer);
            int offset = 0;
            
            int size = Marshal.SizeOf(typeof(KERNINGPAIR));
            for(int i = 0; i < count; i++)
            {
                // Each pair is read at a byte offset growing by the struct size; a pointer is
                // taken from ToInt64, so any address width is handled.
                kerningPairs[i] = (KERNINGPAIR)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + offset),
                    typeof(KERNINGPAIR));
                offset += size;
            }
            // The managed array now holds copies of every pair, so the unmanaged buffer can be
            // freed.
            Marshal.FreeHGlobal(buffer);
        }

        private PathGeometry CreateGlyph(char character)
        {
            PathGeometry glyph = null;
            GLYPHMETRICS metrics =
                new GLYPHMETRICS();
            // MAT2 entries are 16.16 fixed values, so value 1 with fract 0 is 1.0, and this
            // identity matrix returns outlines unscaled and unrotated.
            MAT2 matrix = new MAT2();
            matrix.eM11 = new FIXED { value = 1 };
            matrix.eM12 = new FIXED() { value = 0 };
            matrix.eM21 = new FIXED() { value = 0 };
            matrix.eM22 = new FIXED() { value = 1 };
            uint pointCount = 0;
            Gdi.SelectObject(hdc, this.hFont);
            // With a zero size and no buffer, this returns the byte count the native outline needs
            // and fills metrics.
            int bufferSize = (int)Gdi.GetGlyphOutlineW(hdc, character, GGO_NATIVE, out metrics, 0, IntPtr.Zero, ref matrix);
            IntPtr buffer = Marshal.AllocHGlobal(bufferSize);
            // The second call writes the outline itself into the allocated buffer.
            Gdi.GetGlyphOutlineW(hdc, character, GGO_NATIVE, out metrics, (uint)bufferSize, buffer, ref matrix);
            glyph = new PathGeometry(this.hdc,
                character, metrics.gmBlackBoxX, metrics.gmBlackBoxY, 
                new System.Windows.Point(metrics.gmptGlyphOrigin.x, metrics.gmptGlyphOrigin.y),
                metrics.gmCellIncX, metrics.gmCellIncY);
            // The native library converts the outline buffer into an array of points, each tagged
            // with a contour index, and reports their count; that array is copied below and then
            // released with FreeGlyphCoordinates.
            IntPtr coordinates = NativeMethods.GetT2Outline(hdc, buffer, (uint)bufferSize, out pointCount);
            int offset = 0;
            int size = Marshal.SizeOf(typeof(GPOINT));
            GPOINT[] points = new GPOINT[pointCount];
            for (int i = 0; i < pointCount; i++)
            {
                points[i] = (GPOINT)Marshal.PtrToStructure(new IntPtr((coordinates.ToInt64() + offset)),
                    typeof(GPOINT));
                offset += size;
            }
            NativeMethods.FreeGlyphCoordinates(coordinates);
            Marshal.FreeHGlobal(buffer);
            // Points arrive grouped by contour index, and contour starts at 1 to match the first
            // group. A change of index closes the open contour and begins a new one before the
            // point is added, so indices 1,1,2,2 give two contours of two points each.
            int contour = 1;
            glyph.BeginContour();
            for (int i = 0; i < points.Length; i++)
            {
                if (contour != points[i].ContourIndex)
                {
                    glyph.NormalizeContourEnds();
                    glyph.BeginContour();
                }
                glyph.AddPoint(
                    new System.Windows.Point(points[i].x, points[i].y));
                if (contour != points[i].ContourIndex)
                {
                    contour = 
                        points[i].ContourIndex;
                }
            }
            // Closes the last contour, which the loop leaves open.
            glyph.NormalizeContourEnds();
            if (this.smoothContours)
            {
                glyph.SmoothContours();
            }
            // When no points are reported, the loop never runs and only the contour begun before
            // it remains, empty; clearing it leaves the glyph with no contours.
            if (glyph.GetContours().Count == 1)
            {
                if (glyph.GetContours()[0].Count == 0)
                {
                    glyph.GetContours().Clear();
                }
            }
            // Each pair whose second character is this one stores its kerning amount through
            // SetCachedValue, keyed by the pair's first character.
            if (kerningPairs != null)
            {
                for (int i = 0; i < kerningPairs.Length; i++)
                {
                    if (kerningPairs[i].wSecond == (short)character)
                    {
                        glyph.SetCachedValue(kerningPairs[i].wFirst, kerningPairs[i].iKernAmount);
                    }
                }
            }
            return glyph;
        }

        /// <summary>
        /// Builds a glyph only on its first request; later calls return the same PathGeometry
        /// instance, so changes made to it are seen by every caller.
        /// </summary>
        public PathGeometry GetGlyph(char character)
        {
            if(!this.glyphs.ContainsKey(character))
            {
                this.glyphs.Add(character, CreateGlyph(character));
            }
            return this.glyphs[character];
        }

        /// <summary>
        /// Both key arguments are ignored; the result is the range's current Value.
        /// </summary>
        internal static double GetRangeValue(System.Windows.Controls.Primitives.RangeBase range, int key1, int key2)
        {
            return range.Value;
        }

        /// <summary>
        /// Both key arguments are ignored; the result is Rect3D.Contains for the point.
        /// </summary>
        internal static bool Rect3DContains(ref System.Windows.Media.Media3D.Rect3D rect, System.Windows.Media.Media3D.Point3D point, int key1, int key2)
        {
            return rect.Contains(point);
        }
    }
}
