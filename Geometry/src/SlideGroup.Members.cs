using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Windows.Media.Media3D;
using SlimDX.Direct3D9;

namespace Geometry
{
	/// <summary>
	/// The helpers built code calls on SlideGroup, copied from SlideGroup.cs; the rest of the class stays out of the build (not-built.txt).
	/// </summary>
	public partial class SlideGroup
	{
		internal static string Concatenate(string first, string second, string third, string fourth, int check1, int check2)
		{
			return first + second + third + fourth;
		}

		internal static Delegate CombineDelegates(Delegate first, Delegate second, int check1, int check2)
		{
			return Delegate.Combine(first, second);
		}

		internal static object ItemAt(ArrayList list, int index, int check1, int check2)
		{
			return list[index];
		}
	}
}
