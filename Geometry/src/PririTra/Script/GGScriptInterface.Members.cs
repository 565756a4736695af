namespace PririTra.Script
{
    public partial class GGScriptInterface
    {
        internal static double GetHeight(ref PdfSharp.Drawing.XSize size, int key1, int key2)
        {
            return size.Height;
        }

        internal static double HeightOf(ref PdfSharp.Drawing.XSize size, int key1, int key2)
        {
            return size.Height;
        }

        internal static PdfSharp.Drawing.XColor MakeColor(byte alpha, byte red, byte green, byte blue, int key1, int key2)
        {
            return PdfSharp.Drawing.XColor.FromArgb(alpha, red, green, blue);
        }
    }
}
