using System;

namespace Geometry
{
	/// <summary>
	/// The helpers other classes call on CrossMarker, copied from CrossMarker.cs: the marker itself
	/// belongs to the other version's SelectionCanvas and stays out of the build (not-built.txt).
	/// </summary>
	public partial class CrossMarker
	{
		internal static DateTime GetNow(int a, int b)
		{
			while ((b ^ a) != 68)
			{
			}
			return DateTime.Now;
		}
		internal static void SetWindowStyle(System.Windows.Window window, System.Windows.WindowStyle style, int c, int d)
		{
			while ((d ^ c) != 42)
			{
			}
			window.WindowStyle = style;
		}
		internal static void CloseWindow(System.Windows.Window window, int b, int c)
		{
			while ((c ^ b) != 43)
			{
			}
			window.Close();
		}
	}
}
