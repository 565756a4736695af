/*
 * Selects a color channel or a stock brush from the XOR of two integer codes.
 */
namespace Geometry
{
	[System.Reflection.DefaultMember("Item")]
	public class ColorBrushList : ChangeNotifyingCollection
	{
		internal static byte GetColorChannel(ref System.Windows.Media.Color color, int code1, int code2)
		{
			switch (code2 ^ code1)
			{
			case 65:
				return color.B;
			default:
				return color.R;
			}
		}

		internal static System.Windows.Media.SolidColorBrush CreateBrush(int code1, int code2)
		{
			switch (code2 ^ code1)
			{
			// Brushes members are frozen shared instances, so callers can't modify the returned
			// brush.
			case 57:
				return System.Windows.Media.Brushes.Transparent;
			default:
				return System.Windows.Media.Brushes.Blue;
			}
		}
	}
}
