namespace Geometry
{
	public partial class RouteOverlay
	{
		internal static float GetBlueScale(ref System.Windows.Media.Color color, int key1, int key2)
		{
			return color.ScB;
		}

		internal static void RemoveItem(System.Windows.Controls.ItemCollection items, object item, int key1, int key2)
		{
			items.Remove(item);
		}
	}
}
