using System.Windows.Media;

namespace Geometry
{
	/// <summary>
	/// Draws the content of a render surface into its drawing context.
	/// </summary>
	public delegate void RenderContentHandler(object sender, DrawingContext drawingContext);
}
