/*
 * Holds a packet's id, size, payload, checksum and label, and supplies static helpers that wrap an
 * array clone, a provider-aware double conversion and two WPF property assignments.
 */
namespace Geometry
{
	/// <summary>
	/// Plain record; ToString lists every field for display.
	/// </summary>
	internal sealed class PackageHeader
	{
		public uint Id;
		public uint Size;
		public byte[] Payload;
		public uint Checksum;
		public string Label = StringDecoder.ResolveCachedString(1265196957);

		public override string ToString()
		{
			// Label is passed before Checksum, so the format's placeholders follow that order;
			// Payload prints as its array type name, not its bytes.
			return string.Format(StringDecoder.DecryptString4(1188681640), Id, Size, Payload, Label, Checksum);
		}

		internal static object CloneArray(System.Array source, int key1, int key2)
		{
			// Array.Clone makes a shallow copy, with a new array holding the same element
			// references.
			return source.Clone();
		}

		internal static double ConvertToDouble(object value, System.IFormatProvider provider, int key1, int key2)
		{
			return System.Convert.ToDouble(value, provider);
		}

		internal static void SetDecoratorChild(System.Windows.Controls.Decorator decorator, System.Windows.UIElement child, int key1, int key2)
		{
			decorator.Child = child;
		}

		internal static void SetPanelBackground(System.Windows.Controls.Panel panel, System.Windows.Media.Brush brush, int key1, int key2)
		{
			panel.Background = brush;
		}
	}
}
