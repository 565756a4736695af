global using NumberConverter = Geometry.ValueConverter;

namespace Geometry
{
	/// <summary>
	/// Reads numbers from text the way ValueConverter does: text that is no number gives the
	/// default.
	/// </summary>
	internal static class NumberParser
	{
		internal static double ToDouble(object value, double defaultValue)
		{
			return ValueConverter.ToDouble(value, defaultValue);
		}

		internal static int ToInteger(string text, int defaultValue)
		{
			return ValueConverter.ToInt32(text, defaultValue);
		}
	}
}
