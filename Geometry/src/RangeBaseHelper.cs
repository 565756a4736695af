using System.Windows.Controls.Primitives;

namespace Geometry
{
	internal static class RangeBaseHelper
	{
		/// <summary>
		/// The slider's minimum for key XOR 1, its value for 0: the viewer sets the minimum to 0
		/// next to the maximum, then moves the scroll slider to its end.
		/// </summary>
		internal static void Ⴜ(RangeBase range, double value, int key1, int key2)
		{
			if ((key1 ^ key2) == 1)
			{
				range.Minimum = value;
				return;
			}
			range.Value = value;
		}
	}
}
