namespace Geometry
{
	// Helpers the obfuscator moved into these classes; the two trailing ints of each call are
	// ignored.

	public partial class Position3D
	{
		internal static bool TextStartsWith(string text, string prefix, int key1, int key2)
		{
			return text.StartsWith(prefix);
		}
	}

	public partial class Entry
	{
		internal static System.Windows.Forms.ListBox.ObjectCollection GetListItems(System.Windows.Forms.ListBox listBox, int key1, int key2)
		{
			return listBox.Items;
		}
	}

	public partial class StrokeBuilder
	{
		internal static void SetGridColumnSpan(System.Windows.UIElement element, int span, int key1, int key2)
		{
			System.Windows.Controls.Grid.SetColumnSpan(element, span);
		}

		internal static PdfSharp.Drawing.XGraphics CreateXGraphics(System.Drawing.Graphics graphics, PdfSharp.Drawing.XSize size, int key1, int key2)
		{
			return PdfSharp.Drawing.XGraphicsGdi.FromGraphics(graphics, size);
		}
	}

	public partial class TextOverlay
	{
		internal static System.Net.ServicePoint GetServicePoint(System.Net.HttpWebRequest request, int key1, int key2)
		{
			return request.ServicePoint;
		}

		internal static new ICSharpCode.AvalonEdit.Highlighting.HighlightingManager GetNamedColor(int key1, int key2)
		{
			return ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance;
		}
	}

	public partial class XmlPostClient
	{
		internal static System.Collections.IEnumerator GetChildren(System.Collections.IEnumerable children, int key1, int key2)
		{
			return children.GetEnumerator();
		}

		internal static void Refresh(System.Windows.UIElement element, int key1, int key2)
		{
			element.InvalidateVisual();
		}
	}
}

namespace PririTra.Script
{
	public partial class Polygon
	{
		internal static int GetSamplerState(SlimDX.Direct3D9.Device device, int stage, SlimDX.Direct3D9.SamplerState state, int key1, int key2)
		{
			return device.GetSamplerState(stage, state);
		}
	}

	public partial class Line
	{
		internal static System.Net.IWebProxy GetDefaultWebProxy(int key1, int key2)
		{
			return System.Net.WebRequest.DefaultWebProxy;
		}

		/// <summary>
		/// Hides a docked pane (the main window's tree panel when the tree moves into the viewer).
		/// </summary>
		internal static void HidePane(AvalonDock.ManagedContent content, int key1, int key2)
		{
			content.Hide();
		}

		/// <summary>
		/// Hides a pane that is still showing while the main window closes.
		/// </summary>
		internal static void Detach(AvalonDock.ManagedContent content, int key1, int key2)
		{
			content.Hide();
		}
	}
}
