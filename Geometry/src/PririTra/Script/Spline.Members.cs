namespace PririTra.Script
{
	/// <summary>
	/// Helpers the obfuscator moved into this class; the two trailing ints of each call are
	/// ignored.
	/// </summary>
	public partial class Spline
	{
		internal static System.Drawing.Color CreateColor(int alpha, int red, int green, int blue, int key1, int key2)
		{
			return System.Drawing.Color.FromArgb(alpha, red, green, blue);
		}

		internal static void AddRow(System.Windows.Controls.RowDefinitionCollection rows, System.Windows.Controls.RowDefinition row, int key1, int key2)
		{
			rows.Add(row);
		}
	}
}
