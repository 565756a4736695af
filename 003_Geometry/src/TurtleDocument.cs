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
        /// The glyph of a character as a BezierPath holding the glyph's polylines as figures.
        /// </summary>
        public BezierPath GetPage(int code)
        {
            BezierPath path = new BezierPath(IntPtr.Zero, (char)code, 0, 0, new Point(0, 0), Spacing, 0);
            foreach (List<Point> polyline in GetGlyph(code).GetLevel())
            {
                path.BeginFigure();
                foreach (Point point in polyline)
                    path.AddPoint(point);
            }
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
