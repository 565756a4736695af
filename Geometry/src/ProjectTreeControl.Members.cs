using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using PririTra.Script;
using Microsoft.Win32;

namespace Geometry
{
	/// <summary>
	/// The helpers built code calls on ProjectTreeControl, copied from ProjectTreeControl.cs; the rest of the class stays out of the build (not-built.txt).
	/// </summary>
	public partial class ProjectTreeControl
	{
		internal static float ReadFloat(BinaryReader reader, int key1, int key2)
		{
			return reader.ReadSingle();
		}

		internal static void SetX(ref System.Windows.Point point, double x, int key1, int key2)
		{
			point.X = x;
		}
	}
}
