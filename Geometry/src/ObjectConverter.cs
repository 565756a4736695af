global using AlignmentHelper = Geometry.ObjectConverter;
global using ColorParser = Geometry.ObjectConverter;

using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using MediaColorConverter = System.Windows.Media.ColorConverter;

namespace Geometry
{
	/// <summary>
	/// Conversions of property values and text to colours, the table of named colours, and a few
	/// element helpers the obfuscator moved here.
	/// </summary>
	internal static class ObjectConverter
	{
		private static Color[] namedColors;

		private static string[] colorNames;

		/// <summary>
		/// A colour is returned as it is; anything else is read from its text, which may be a
		/// colour name or a #RRGGBB / #AARRGGBB code.
		/// </summary>
		internal static Color ToColor(object value)
		{
			if (value is Color)
			{
				return (Color)value;
			}
			return (Color)MediaColorConverter.ConvertFromString(value.ToString());
		}

		internal static Color ToColor(string text, Color fallback)
		{
			return ParseColor(text, fallback);
		}

		internal static Color Parse(object value)
		{
			return ToColor(value);
		}

		internal static Color FromObject(object value)
		{
			return ToColor(value);
		}

		internal static Color AsColor(object value)
		{
			return ToColor(value);
		}

		/// <summary>
		/// Text that is no colour gives the fallback.
		/// </summary>
		internal static Color ParseColor(string text, Color fallback)
		{
			try
			{
				object color = MediaColorConverter.ConvertFromString(text);
				if (color is Color)
				{
					return (Color)color;
				}
			}
			catch (System.FormatException)
			{
			}
			return fallback;
		}

		internal static Color ParseMediaColor(string text)
		{
			return (Color)MediaColorConverter.ConvertFromString(text);
		}

		/// <summary>
		/// The named colours of System.Windows.Media.Colors, in the order GetColorNames lists
		/// their names.
		/// </summary>
		internal static Color[] GetColors()
		{
			if (namedColors == null)
			{
				List<Color> colors = new List<Color>();
				List<string> names = new List<string>();
				foreach (PropertyInfo property in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
				{
					colors.Add((Color)property.GetValue(null, null));
					names.Add(property.Name);
				}
				namedColors = colors.ToArray();
				colorNames = names.ToArray();
			}
			return namedColors;
		}

		internal static Color[] GetNamedColors()
		{
			return GetColors();
		}

		internal static string[] GetColorNames()
		{
			GetColors();
			return colorNames;
		}

		internal static byte ReadByte(BinaryReader reader, int key1, int key2)
		{
			return reader.ReadByte();
		}

		internal static void SetVerticalAlignment(FrameworkElement element, VerticalAlignment alignment, int key1, int key2)
		{
			element.VerticalAlignment = alignment;
		}

		internal static void AddScrollHandler(ScrollBar scrollBar, ScrollEventHandler handler, int key1, int key2)
		{
			scrollBar.Scroll += handler;
		}

		/// <summary>
		/// Numbers in the files read this way always use a point as the decimal separator.
		/// </summary>
		internal static double ParseDouble(string text, int key1, int key2)
		{
			return double.Parse(text, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Turns received bytes into text with the system's default code page.
		/// </summary>
		internal static string DecodeBytes(byte[] data, int key1, int key2)
		{
			return Encoding.Default.GetString(data);
		}
	}
}
