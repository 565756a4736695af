namespace Geometry
{
	public partial class BranchGenerator
	{
		internal static int ParseInt(string value, int key1, int key2)
		{
			return int.Parse(value);
		}

		internal static System.Windows.Visibility GetVisibility(System.Windows.UIElement element, int key1, int key2)
		{
			return element.Visibility;
		}

		internal static string TrimText(string text, int key1, int key2)
		{
			return text.Trim();
		}

		internal static void ConfigureFileDialog(Microsoft.Win32.FileDialog dialog, string filter, int key1, int key2)
		{
			dialog.Filter = filter;
		}
	}
}
