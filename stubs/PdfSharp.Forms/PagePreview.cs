// Stand-in for PdfSharp.Forms.PagePreview, the Windows Forms preview control of the GDI+ build of
// PDFsharp 1.x, which PDFsharp 6.2.4's core build lacks. The program only creates it and keeps a
// RenderEvent handler of its type; it shows nothing.
using PdfSharp.Drawing;

namespace PdfSharp.Forms
{
	public class PagePreview
	{
		/// <summary>Draws a page onto the given graphics.</summary>
		public delegate void RenderEvent(XGraphics gfx);
	}
}
