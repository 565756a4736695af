/*
 * Keeps settings in a string-keyed dictionary, and each new store starts with one entry set to
 * 0.0. Clone copies every entry into a fresh store. The other static members pass their arguments
 * straight to sorting, byte parsing, waiting on a handle, naming a serial port and raising events.
 */
using System;
using System.Collections.Generic;
using System.Security;

namespace Geometry
{
	public class SettingsStore
	{
		private Dictionary<string,object> values;
		[System.Runtime.CompilerServices.SpecialName]
		public Dictionary<string, object> Values()
		{
			return values;
		}
		public SettingsStore()
		{
			values = new Dictionary<string, object>();
			values[StringDecoder.DecodeString4(1467999169)] = 0.0;
		}
		/// <summary>
		/// The new store's constructor has already set the seeded key, so the source's value for
		/// that key overwrites it. Object values are copied as references and stay shared.
		/// </summary>
		public SettingsStore Clone()
		{
			SettingsStore dbp = new SettingsStore ();
			foreach(string s in values.Keys)
			{
				dbp.Values()[s] = values[s];
			}
			return dbp;
		}
		internal static void RaiseEvent(EventHandler handler, object sender, EventArgs args, int keyA, int keyB)
		{
			handler(sender, args);
		}
		internal static void SortArray(Array items, System.Collections.IComparer comparer, int keyA, int keyB)
		{
			Array.Sort(items, comparer);
		}
		internal static byte ParseByte(string text, System.Globalization.NumberStyles styles, int keyA, int keyB)
		{
			return byte.Parse(text, styles);
		}
		internal static bool WaitForSignal(System.Threading.WaitHandle handle, int timeout, int keyA, int keyB)
		{
			// Returns false if the handle is not signalled within timeout milliseconds.
			return handle.WaitOne(timeout);
		}
		internal static void SetPortName(System.IO.Ports.SerialPort port, string name, int keyA, int keyB)
		{
			port.PortName = name;
		}

		/// <summary>
		/// The application's settings store.
		/// </summary>
		public static FontFactory BindingHelper
		{
			get { return FontFactory.Api; }
		}

		/// <summary>
		/// Returns the same dictionary as Values(), so changes made through either one affect this
		/// store.
		/// </summary>
		public Dictionary<string, object> GetValues()
		{
			return values;
		}
	}
}
