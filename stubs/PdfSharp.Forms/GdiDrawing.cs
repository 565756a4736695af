// Stand-ins for the GDI+ calls XGraphics.FromGraphics and XImage.FromGdiPlusImage of the GDI+
// build of PDFsharp 1.x, which PDFsharp 6.2.4's core build lacks. Static members cannot be added
// to the package's types, so the callers name these classes instead.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Pdf;

namespace PdfSharp.Drawing
{
	public static class XGraphicsGdi
	{
		/// <summary>
		/// The core build cannot draw onto a System.Drawing.Graphics: the result is a graphics of
		/// the given page size (in points) on a page of a document that is never saved, so it
		/// accepts every call and nothing reaches the printer.
		/// </summary>
		public static XGraphics FromGraphics(Graphics graphics, XSize size)
		{
			PdfPage page = new PdfDocument().AddPage();
			page.Width = XUnit.FromPoint(size.Width);
			page.Height = XUnit.FromPoint(size.Height);
			return XGraphics.FromPdfPage(page);
		}
	}

	public static class XImageGdi
	{
		/// <summary>The image, passed to PDFsharp as PNG.</summary>
		public static XImage FromGdiPlusImage(Image image)
		{
			// Left open: the XImage keeps the stream.
			MemoryStream stream = new MemoryStream();
			image.Save(stream, ImageFormat.Png);
			stream.Position = 0;
			return XImage.FromStream(stream);
		}
	}
}
