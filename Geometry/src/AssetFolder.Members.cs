namespace Geometry
{
	public partial class AssetFolder
	{
		internal static void AddPolygon(PdfSharp.Drawing.XGraphicsPath path, PdfSharp.Drawing.XPoint[] points, int key1, int key2)
		{
			path.AddPolygon(points);
		}
	}
}
