namespace Geometry
{
    public partial class TextEditorControl
    {
        internal static void SetFillMode(PdfSharp.Drawing.XGraphicsPath path, PdfSharp.Drawing.XFillMode fillMode, int key1, int key2)
        {
            path.FillMode = fillMode;
        }
    }
}
