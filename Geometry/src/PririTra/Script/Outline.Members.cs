namespace PririTra.Script
{
	/// <summary>
	/// Helpers the obfuscator moved into this class; the two trailing ints of each call are
	/// ignored.
	/// </summary>
	public partial class Outline
	{
		internal static void AttachMouseLeave(System.Windows.UIElement element, System.Windows.Input.MouseEventHandler handler, int key1, int key2)
		{
			element.MouseLeave += handler;
		}

		internal static SlimDX.Matrix GetTransform(SlimDX.Direct3D9.Device device, SlimDX.Direct3D9.TransformState state, int key1, int key2)
		{
			return device.GetTransform(state);
		}

		internal static void SetWindowTop(System.Windows.Window window, double top, int key1, int key2)
		{
			window.Top = top;
		}
	}
}
