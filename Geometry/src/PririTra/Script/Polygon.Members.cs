namespace PririTra.Script
{
	public partial class Polygon
	{
		internal static bool IsInDesignMode(System.Windows.DependencyObject element, int key1, int key2)
		{
			return System.ComponentModel.DesignerProperties.GetIsInDesignMode(element);
		}
	}
}
