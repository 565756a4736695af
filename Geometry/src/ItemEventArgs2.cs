/*
 * Carries the folder and the document involved in a FileManager item event, plus internal helpers
 * that each perform one WPF or SlimDX call or property read. Each helper acts only when its two
 * trailing integers XOR to that helper's constant; any other pair makes it loop forever without
 * returning.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace Geometry
{
	public class ItemEventArgs2 : EventArgs
	{
		private DocumentFolder item;
		private DrawingDocument2 source;
		public DocumentFolder GetItem()
		{
			return this.item;
		}
		public void SetItem(DocumentFolder value)
		{
			this.item = value;
		}
		public DrawingDocument2 GetSource()
		{
			return this.source;
		}
		public void SetSource(DrawingDocument2 value)
		{
			this.source = value;
		}
		public ItemEventArgs2()
		{
		}
		/// <summary>
		/// Calls BeginInit only when c ^ b is 76; for example b = 5, c = 73 gives 76 and
		/// initialization begins.
		/// </summary>
		internal static void BeginImageInit(BitmapImage a, int b, int c)
		{
			switch(c ^ b)
			{
			case 76:
				a.BeginInit();
				break;
			default:
				while(true)
				{
				}
			}
		}
		/// <summary>
		/// Returns the typeface's FontFamily when c ^ b is 36.
		/// </summary>
		internal static FontFamily GetFontFamily(Typeface a, int b, int c)
		{
			switch(c ^ b)
			{
			case 36:
				return a.FontFamily;
			default:
				while(true)
				{
				}
			}
		}
		/// <summary>
		/// Assigns the visibility when d ^ c is 75.
		/// </summary>
		internal static void SetVisibility(UIElement a, Visibility b, int c, int d)
		{
			switch(d ^ c)
			{
			case 75:
				a.Visibility = b;
				break;
			default:
				while(true)
				{
				}
			}
		}
		/// <summary>
		/// Returns the DeviceCaps flags when c ^ b is 90.
		/// </summary>
		internal static SlimDX.Direct3D9.DeviceCaps GetDeviceCaps(SlimDX.Direct3D9.Capabilities a, int b, int c)
		{
			switch(c ^ b)
			{
			case 90:
				return a.DeviceCaps;
			default:
				while(true)
				{
				}
			}
		}
		/// <summary>
		/// Returns the drag payload when c ^ b is 43.
		/// </summary>
		internal static IDataObject GetDragData(DragEventArgs a, int b, int c)
		{
			switch(c ^ b)
			{
			case 43:
				return a.Data;
			default:
				while(true)
				{
				}
			}
		}
	}
}
