namespace Geometry
{
    public partial class PrinterPropertyAdapter
    {
        internal static PdfSharp.Drawing.XSize ComputePageSize(PdfSharp.Drawing.XGraphics graphics, int key1, int key2)
        {
            return graphics.PageSize;
        }
    }
}
