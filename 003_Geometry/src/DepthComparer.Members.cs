namespace Geometry
{
	internal sealed partial class DepthComparer
	{
		/// <summary>
		/// A helper the obfuscator moved into this class (the generated wiring hooks commit
		/// handlers on focus loss through it); the two trailing ints are ignored.
		/// </summary>
		internal static void ToggleFocusHandler(System.Windows.UIElement element, System.Windows.RoutedEventHandler handler, int key1, int key2)
		{
			element.LostFocus += handler;
		}
	}
}
