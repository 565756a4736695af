/*
 * Event data with a position, payload, source and optional tag; Handled starts false for handlers
 * to set.
 */
using System;

namespace Geometry
{
	public class ValueChangedArgs : EventArgs
	{
		public int Index;

		public object Payload;

		public object Tag;

		public object Source;

		public bool Handled;

		public ValueChangedArgs(int index, object payload, object source, object tag)
		{
			this.Index = index;
			this.Payload = payload;
			this.Source = source;
			this.Handled = false;
			Tag = tag;
		}

		public ValueChangedArgs(int index, object payload, object source)
		{
			this.Index = index;
			this.Payload = payload;
			this.Source = source;
			// Tag stays null with this constructor.
			Handled = false;
		}

		internal static double ReadDoubleValue(System.IO.BinaryReader reader, int key1, int key2)
		{
			// Reads eight bytes from the reader's current position as a double; the two int
			// arguments do not change the result.
			return reader.ReadDouble();
		}

		/// <summary>The brush comments are coloured with in the G-code views.</summary>
		internal static System.Windows.Media.SolidColorBrush GetStatusBrush(int key1, int key2)
		{
			// Returns the shared green brush whatever the arguments are.
			return System.Windows.Media.Brushes.Green;
		}
	}
}
