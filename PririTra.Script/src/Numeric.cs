global using Numeric = PririTra.Script.Numeric;

using System;
using System.Globalization;

namespace PririTra.Script
{
	/// <summary>
	/// Number helpers. Text is read with a point as the decimal separator whatever the machine's
	/// culture, as the drawing exchange files write it.
	/// </summary>
	internal static class Numeric
	{
		internal static double ParseDouble(string text, int key1, int key2)
		{
			return double.Parse(text, CultureInfo.InvariantCulture);
		}

		internal static double Parse(string text, int key1, int key2)
		{
			return double.Parse(text, CultureInfo.InvariantCulture);
		}

		internal static double Sqrt(double value, int key1, int key2)
		{
			return Math.Sqrt(value);
		}

		/// <summary>
		/// The angle, in radians, whose sine is the given value.
		/// </summary>
		internal static double Asin(double value, int key1, int key2)
		{
			return Math.Asin(value);
		}
	}
}
