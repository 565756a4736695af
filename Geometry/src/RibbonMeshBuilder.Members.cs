namespace Geometry
{
	public partial class RibbonMeshBuilder
	{
		internal static System.Text.Encoding GetAsciiEncoding(int key1, int key2)
		{
			return System.Text.Encoding.ASCII;
		}
	}
}
