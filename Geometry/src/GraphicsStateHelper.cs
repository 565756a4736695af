using PdfSharp.Drawing;

namespace Geometry
{
	internal static class GraphicsStateHelper
	{
		internal static XGraphicsState Save(XGraphics graphics, int key1, int key2)
		{
			return graphics.Save();
		}
	}
}
