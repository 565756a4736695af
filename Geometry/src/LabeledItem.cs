/*
 * Holds a label, a value string and a symbol character, and Clone copies all three fields into a
 * new LabeledItem. The parameterless constructor takes its text from StringDecoder and uses a '\0'
 * symbol. Static helpers read a thread's culture and the current local time, and subscribe a
 * PreviewMouseDown handler.
 */
using System.Threading;
using System.Windows;

namespace Geometry
{
	public class LabeledItem : System.ICloneable
	{
		private string label;

		private string value;

		private char symbol;

		public LabeledItem(string label, string value, char symbol)
		{
			this.label = label;
			this.value = value;
			this.symbol = symbol;
		}

		public LabeledItem() : this(StringDecoder.ResolveCachedString(1265196957), StringDecoder.DecryptString3(871140242), '\0')
		{
		}

		public LabeledItem(string label, string value) : this(label, value, '\0')
		{
		}

		public virtual object Clone()
		{
			return new LabeledItem(this.label, this.value, this.symbol);
		}

		internal static System.Globalization.CultureInfo GetCurrentCulture(Thread thread, int key, int check)
		{
			return thread.CurrentCulture;
		}

		internal static System.DateTime GetNow(int key, int check)
		{
			return System.DateTime.Now;
		}

		internal static void AddPreviewMouseDown(UIElement element, System.Windows.Input.MouseButtonEventHandler handler, int key, int check)
		{
			element.PreviewMouseDown += handler;
		}
	}
}
