namespace Geometry
{
	public partial class CylinderMeshBuilder
	{
		internal static void AlignElement(System.Windows.FrameworkElement element, System.Windows.HorizontalAlignment alignment, int key1, int key2)
		{
			element.HorizontalAlignment = alignment;
		}

		internal static string FormatText(string format, object value, int key1, int key2)
		{
			return string.Format(format, value);
		}
	}
}
