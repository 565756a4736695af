namespace Geometry
{
	internal sealed partial class DepthComparer
	{
		/// <summary>
		/// A helper the obfuscator moved into this class: the generated wiring hooks commit
		/// handlers on focus loss through it (key XOR 99); with 98 the layer list takes its
		/// GotFocus handler off an item it discards.
		/// </summary>
		internal static void ToggleFocusHandler(System.Windows.UIElement element, System.Windows.RoutedEventHandler handler, int key1, int key2)
		{
			if ((key1 ^ key2) == 98)
			{
				element.GotFocus -= handler;
				return;
			}
			element.LostFocus += handler;
		}
	}
}
