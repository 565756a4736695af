namespace Geometry
{
    /// <summary>
    /// Helpers the obfuscator moved into this class; the two trailing ints of each call are
    /// ignored.
    /// </summary>
    public partial class GridRenderer
    {
        internal static string GetFontSource(System.Windows.Media.FontFamily fontFamily, int key1, int key2)
        {
            return fontFamily.Source;
        }

        internal static void SetImageSource(System.Windows.Controls.Image image, System.Windows.Media.ImageSource source, int key1, int key2)
        {
            image.Source = source;
        }

        internal static string ReadXmlValue(System.Xml.XmlReader reader, int key1, int key2)
        {
            return reader.Value;
        }
    }
}
