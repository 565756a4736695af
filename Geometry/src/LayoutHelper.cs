using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	internal static class LayoutHelper
	{
		internal static void SetControlBackground(Control control, Brush brush, int key1, int key2)
		{
			control.Background = brush;
		}

		internal static void ApplyBrush(Control control, Brush brush, int key1, int key2)
		{
			control.Background = brush;
		}

		internal static void SetBackground(Control control, Brush brush, int key1, int key2)
		{
			control.Background = brush;
		}

		/// <summary>
		/// Each caller passes a freshly created panel and null, before it wires the panel's events.
		/// </summary>
		internal static void AssignValue(FrameworkElement element, object value, int key1, int key2)
		{
			element.DataContext = value;
		}

		internal static void Assign(FrameworkElement element, object value, int key1, int key2)
		{
			element.DataContext = value;
		}

		internal static void ApplyValue(FrameworkElement element, object value, int key1, int key2)
		{
			element.DataContext = value;
		}

		/// <summary>
		/// The angle, in radians, whose cosine is the given value.
		/// </summary>
		internal static double Evaluate(double value, int key1, int key2)
		{
			return Math.Acos(value);
		}

		internal static bool IsEmpty(ref Rect3D bounds, int key1, int key2)
		{
			return bounds.IsEmpty;
		}
	}
}
