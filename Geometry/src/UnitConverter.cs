using PdfSharp.Drawing;

namespace Geometry
{
    public static class UnitConverter
    {
        /// <summary>
        /// A length in inches as a PDFsharp unit, as GridColumnHelper.FromMillimeter gives one for
        /// millimetres; the callers take its points or hand it to the page as is.
        /// </summary>
        internal static XUnit FromInch(double inches, int key1, int key2)
        {
            return XUnit.FromInch(inches);
        }
    }
}
