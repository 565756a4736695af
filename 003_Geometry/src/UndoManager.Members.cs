namespace Geometry
{
	public partial class UndoManager
	{
		internal static void DrawFilledPolygon(PdfSharp.Drawing.XGraphics graphics, PdfSharp.Drawing.XBrush brush, PdfSharp.Drawing.XPoint[] points, PdfSharp.Drawing.XFillMode fillMode, int key1, int key2)
		{
			graphics.DrawPolygon(brush, points, fillMode);
		}
	}
}
