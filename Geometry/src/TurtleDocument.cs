using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// A vector font as VectorFontLoader reads it, under the names the text shapes call, with its
    /// glyphs handed out as BezierPath outlines.
    /// </summary>
    public class TurtleDocument : VectorFontLoader
    {
        public bool ParseDocument(string path)
        {
            return Load(path);
        }

        public string GetName()
        {
            return Title;
        }

        /// <summary>
        /// The advance of a glyph the font lacks.
        /// </summary>
        public double GetLastX()
        {
            return Spacing;
        }

        /// <summary>
        /// The font's design height.
        /// </summary>
        public double GetRowCount()
        {
            return Scale;
        }

        public bool IsSelected()
        {
            return IsVisible;
        }

        public double GetPenX()
        {
            return OriginX;
        }

        /// <summary>
        /// The glyph of a character as a StrokeGlyph (the stroke-font BezierPath the text shapes
        /// cast to) holding the glyph's polylines as open figures, with the glyph's advance as its
        /// origin.
        /// </summary>
        public BezierPath GetPage(int code)
        {
            PathBuilder3 glyph = GetGlyph(code);
            StrokeGlyph path = new StrokeGlyph(code, glyph.GetKind(), glyph.GetContours());
            foreach (List<Point> polyline in glyph.GetLevel())
            {
                for (int i = 0; i + 1 < polyline.Count; i++)
                    path.AddLine(polyline[i].X, polyline[i].Y, polyline[i + 1].X, polyline[i + 1].Y);
            }
            path.SetAnchor(glyph.GetOrigin());
            path.BeginFigure();
            return path;
        }

        public BezierPath GetPage(char character)
        {
            return GetPage((int)character);
        }

        internal static double GetTranslationY(ref Matrix3D matrix, int key1, int key2)
        {
            return matrix.OffsetY;
        }
    }
}
