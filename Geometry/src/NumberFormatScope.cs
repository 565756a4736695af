using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Geometry
{
	/// <summary>
	/// Numbers formatted between Enter and Leave use the invariant culture, so a dimension label
	/// always has a point as its decimal separator. Leave restores the culture Enter replaced.
	/// </summary>
	internal static class NumberFormatScope
	{
		private static readonly Stack<CultureInfo> saved = new Stack<CultureInfo>();

		internal static void Enter()
		{
			saved.Push(Thread.CurrentThread.CurrentCulture);
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		}

		internal static void Leave()
		{
			Thread.CurrentThread.CurrentCulture = saved.Pop();
		}
	}
}
