global using NavigationHelper = Geometry.Validator;

using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// Orders points by ascending X; rows of a drill pattern are sorted with it in one direction.
	/// It also holds the colour comparisons, a label helper and the theme switch that the
	/// obfuscator moved here.
	/// </summary>
	internal class Validator : IComparer<Point3D>
	{
		public int Compare(Point3D first, Point3D second)
		{
			if (first.X == second.X)
			{
				return 0;
			}
			if (first.X < second.X)
			{
				return -1;
			}
			return 1;
		}

		internal static bool ColorsDiffer(Color first, Color second, int key1, int key2)
		{
			return first != second;
		}

		internal static bool IsDifferentColor(Color first, Color second, int key1, int key2)
		{
			return first != second;
		}

		internal static bool Differs(Color first, Color second, int key1, int key2)
		{
			return first != second;
		}

		internal static bool NotEqual(Color first, Color second, int key1, int key2)
		{
			return first != second;
		}

		internal static bool ColorChanged(Color first, Color second, int key1, int key2)
		{
			return first != second;
		}

		internal static bool ColorsEqual(Color first, Color second, int key1, int key2)
		{
			return first == second;
		}

		internal static bool Matches(Color first, Color second, int key1, int key2)
		{
			return first == second;
		}

		internal static bool CheckColor(Color first, Color second, int key1, int key2)
		{
			return first != second;
		}

		internal static void SetBorderBrush(Control control, Brush brush, int key1, int key2)
		{
			control.BorderBrush = brush;
		}

		/// <summary>
		/// Switches the docking theme to the one at the given address.
		/// </summary>
		internal static void Navigate(Uri theme, int key1, int key2)
		{
			AvalonDock.ThemeFactory.ChangeTheme(theme);
		}

		internal static void LoadTheme(Uri theme, int key1, int key2)
		{
			AvalonDock.ThemeFactory.ChangeTheme(theme);
		}
	}
}
