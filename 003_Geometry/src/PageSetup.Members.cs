using System;
using System.Globalization;
using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// The helpers built code calls on PageSetup, copied from PageSetup.cs; the rest of the class stays out of the build (not-built.txt).
	/// </summary>
	public partial class PageSetup
	{
		internal static int ParseInt(string text, NumberStyles styles, int key1, int key2)
		{
			return int.Parse(text, styles);
		}
	}
}
