/*
 * Sorts its items in two passes and wraps framework calls: saving PDF graphics state, absolute
 * value, serial port speed, reflective construction and event attachment.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Geometry
{
	[System.Reflection.DefaultMember("Item")]
	public class PdfGraphicsList : ChangeNotifyingCollection
	{
		public override void Sort()
		{
			base.Sort();
			if (List.Count <= 1)
			{
				return;
			}
			Array items = ToArray();
			Sample.SortArray(items, new NumericComparer(), 849, 799);
			Clear();
			CopyTo(items);
		}

		internal static PdfSharp.Drawing.XGraphicsState SaveState(PdfSharp.Drawing.XGraphics graphics, int code1, int code2)
		{
			// The returned state is the token to pass to XGraphics.Restore to undo later
			// transforms and clips.
			return graphics.Save();
		}

		internal static float GetAbsolute(float value, int code1, int code2)
		{
			return Math.Abs(value);
		}

		internal static void SetBaudRate(System.IO.Ports.SerialPort port, int baudRate, int code1, int code2)
		{
			port.BaudRate = baudRate;
		}

		internal static object CreateInstance(Type type, BindingFlags flags, Binder binder, object[] args, CultureInfo culture, int code1, int code2)
		{
			// The binder chooses among constructors matching flags and args; no match throws
			// MissingMethodException.
			return Activator.CreateInstance(type, flags, binder, args, culture);
		}

		internal static void AddHandler(EventInfo eventInfo, object target, Delegate handler, int code1, int code2)
		{
			eventInfo.AddEventHandler(target, handler);
		}
	}
}
