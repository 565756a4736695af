namespace PririTra.Script
{
	/// <summary>
	/// Helpers the obfuscator moved into this class; the two trailing ints of each call are
	/// ignored.
	/// </summary>
	public partial class Text
	{
		internal static void SetChild(System.Windows.Controls.Border border, System.Windows.UIElement child, int key1, int key2)
		{
			border.Child = child;
		}

		internal static void SetFontSize(System.Windows.Controls.Control control, double size, int key1, int key2)
		{
			control.FontSize = size;
		}

		internal static void ApplyFontSize(System.Windows.Controls.Control control, double size, int key1, int key2)
		{
			control.FontSize = size;
		}

		internal static string ToText(byte[] data, int key1, int key2)
		{
			return System.Text.Encoding.Default.GetString(data);
		}
	}
}
