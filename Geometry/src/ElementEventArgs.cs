/*
 * Carries one ElementEntry as event data. Like its neighbours, it offers static wrappers that run
 * a single call only when check XOR key matches a fixed value, and otherwise return a default or
 * do nothing.
 */
using System;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class ElementEventArgs : EventArgs
	{
		public ElementEntry Element;

		[SecuritySafeCritical]
		static ElementEventArgs()
		{
			Bootstrap.Initialize();
		}

		/// <summary>
		/// value is passed by ref but only formatted, never assigned. A mismatched pair returns
		/// null instead of a string.
		/// </summary>
		internal static string FormatValue(ref int value, string format, int key, int check)
		{
			switch (check ^ key)
			{
			case 62:
				return value.ToString(format);
			default:
				return null;
			}
		}

		/// <summary>
		/// On a mismatch this returns 0 rather than the larger argument, so callers cannot tell
		/// that result from a true maximum of 0.
		/// </summary>
		internal static int Maximum(int first, int second, int key, int check)
		{
			switch (check ^ key)
			{
			case 62:
				return Math.Max(first, second);
			default:
				return 0;
			}
		}

		internal static System.Windows.Forms.ListBox.ObjectCollection GetItems(System.Windows.Forms.ListBox listBox, int key, int check)
		{
			switch (check ^ key)
			{
			case 62:
				return listBox.Items;
			default:
				return default(System.Windows.Forms.ListBox.ObjectCollection);
			}
		}

		internal static DependencyObject GetParent(FrameworkElement element, int key, int check)
		{
			switch (check ^ key)
			{
			case 53:
				return element.Parent;
			default:
				return default(DependencyObject);
			}
		}

		/// <summary>
		/// On a match this empties the builder and returns that same builder. On a mismatch it
		/// returns null and leaves the builder's contents untouched.
		/// </summary>
		internal static StringBuilder ClearText(StringBuilder builder, int key, int check)
		{
			switch (check ^ key)
			{
			case 100:
				return builder.Clear();
			default:
				return default(StringBuilder);
			}
		}

		internal static Point3D ConvertToPoint3D(PririTra.Script.Point point, int key, int check)
		{
			switch (check ^ key)
			{
			case 28:
				return point.ToPoint3D();
			default:
				return default(Point3D);
			}
		}

		internal static void AttachKeyDown(UIElement element, KeyEventHandler handler, int key, int check)
		{
			if ((check ^ key) == 52)
			{
				element.KeyDown += handler;
			}
		}
	}
}
