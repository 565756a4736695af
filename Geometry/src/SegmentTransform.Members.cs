namespace Geometry
{
	public partial class SegmentTransform
	{
		internal static PdfSharp.Pdf.PdfPage AddPageToDocument(PdfSharp.Pdf.PdfDocument document, int key1, int key2)
		{
			return document.AddPage();
		}
	}
}
