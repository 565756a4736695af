namespace Geometry
{
	public partial class BrowserWindow
	{
		internal static bool ColorsEqual(System.Windows.Media.Color first, System.Windows.Media.Color second, int key1, int key2)
		{
			return first == second;
		}
	}
}
