namespace Geometry
{
  public partial class ScrollModel
    {
        internal static void SetOrientation(PdfSharp.Pdf.PdfPage page, PdfSharp.PageOrientation orientation, int key1, int key2)
        {
            page.Orientation = orientation;
        }
    }
}
