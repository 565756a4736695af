using System.Drawing;

namespace Geometry
{
    /// <summary>
    /// The glyph outlines and kerning pairs of a font, for the 3-D text of the font host. The
    /// outlines are GlyphCache's; GetGlyphPath hands a glyph on as a BezierPath.
    /// </summary>
    public class FontWrapper
    {
        private readonly GlyphCache cache;

        public FontWrapper(Font font)
        {
            cache = new GlyphCache(font);
        }

        public Win32Api.KERNINGPAIR[] GetKerningPairs()
        {
            return cache.KerningPairs();
        }

        /// <summary>
        /// The glyph's outline as a BezierPath: the same header values and the same contours, each
        /// closed back to its first point.
        /// </summary>
        public BezierPath GetGlyphPath(char character)
        {
            PathGeometry glyph = cache.GetGlyph(character);
            BezierPath path = new BezierPath(System.IntPtr.Zero, character, glyph.GetWidth(), glyph.GetHeight(), glyph.GetOrigin(), glyph.GetAngle(), glyph.GetLevel());
            foreach (System.Collections.Generic.List<System.Windows.Point> contour in glyph.GetContours())
            {
                path.BeginFigure();
                foreach (System.Windows.Point point in contour)
                    path.AddPoint(point);
                path.CloseFigure();
            }
            return path;
        }
    }
}
