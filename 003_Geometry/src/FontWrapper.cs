using System.Drawing;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// The glyph outlines and kerning pairs of a font, for the 3-D text of the font host. The
    /// outlines are GlyphCache's; GetGlyphPath hands a glyph on as a BezierPath of flattened
    /// figures.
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

        public BezierPath GetGlyphPath(char character)
        {
            BezierPath path = new BezierPath(System.IntPtr.Zero, character, 0, 0, new System.Windows.Point(), 0, 0);
            PathGeometry outline = cache.GetGlyph(character).GetFlattenedPathGeometry();
            foreach (PathFigure figure in outline.Figures)
            {
                path.BeginFigure();
                path.AddPoint(figure.StartPoint);
                foreach (System.Windows.Media.PathSegment segment in figure.Segments)
                {
                    LineSegment line = segment as LineSegment;
                    if (line != null)
                        path.AddPoint(line.Point);
                    PolyLineSegment lines = segment as PolyLineSegment;
                    if (lines != null)
                    {
                        foreach (System.Windows.Point point in lines.Points)
                            path.AddPoint(point);
                    }
                }
                path.CloseFigure();
            }
            return path;
        }
    }
}
