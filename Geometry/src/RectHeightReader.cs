namespace Geometry
{
    /// <summary>
    /// Colour text of the property cells; the conversion itself is ConversionHelpers'.
    /// </summary>
    public static class RectHeightReader
    {
        public static System.Drawing.Color ParseColor(string text)
        {
            return ConversionHelpers.ParseColor(text);
        }

        public static string FormatColor(System.Drawing.Color color)
        {
            return ConversionHelpers.FormatColor(color);
        }
    }
}
