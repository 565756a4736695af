namespace Geometry
{
	public static partial class Point3DExtensions
	{
		internal static bool IsElementFocused(System.Windows.UIElement element, int key1, int key2)
		{
			return element.IsFocused;
		}
	}
}
