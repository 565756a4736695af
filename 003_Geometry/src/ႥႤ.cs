using System.Windows.Controls.Primitives;

namespace Geometry
{
	internal static class ႥႤ
	{
		internal static void Ⴜ(RangeBase range, double value, int key1, int key2)
		{
			range.Value = value;
		}
	}
}
