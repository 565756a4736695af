namespace Geometry
{
    public partial class PathGeometry
    {
        /// <summary>
        /// The glyph outline as StrokeBuilder, the other copy of this class, which ToolpathMesh
        /// reads: the same handle, code, sizes, origin and advances, the contours point for point
        /// and the kerning values.
        /// </summary>
        public static implicit operator StrokeBuilder(PathGeometry glyph)
        {
            StrokeBuilder builder = new StrokeBuilder(glyph.handle, (char)glyph.kind, glyph.Width, glyph.Height, glyph.origin, glyph.angle, glyph.level);
            foreach (System.Collections.Generic.List<System.Windows.Point> contour in glyph.Contours)
            {
                builder.StartStroke();
                foreach (System.Windows.Point point in contour)
                    builder.AddPoint(point);
            }
            foreach (System.Collections.Generic.KeyValuePair<int, double> value in glyph.cachedValues)
                builder.SetValue(value.Key, value.Value);
            return builder;
        }

        internal static double SquareRoot(double value, int key1, int key2)
        {
            return System.Math.Sqrt(value);
        }

        internal static int AddChildElement(System.Windows.Controls.UIElementCollection children, System.Windows.UIElement element, int key1, int key2)
        {
            return children.Add(element);
        }
    }
}
