using System;

namespace Geometry
{
	public partial class RectangleShape
	{
		internal static DateTime CurrentTime(int key1, int key2)
		{
			return DateTime.Now;
		}

		internal static string FormatDouble(ref double value, string format, int key1, int key2)
		{
			return value.ToString(format);
		}
	}
}
