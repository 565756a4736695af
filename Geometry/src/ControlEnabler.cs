global using BorderHelper2 = Geometry.ControlEnabler;
global using ControlState = Geometry.ControlEnabler;

using System.Windows;

namespace Geometry
{
	internal static class ControlEnabler
	{
		internal static void SetEnabled(UIElement element, bool enabled, int key1, int key2)
		{
			element.IsEnabled = enabled;
		}

		internal static void SetIsEnabled(UIElement element, bool enabled, int key1, int key2)
		{
			element.IsEnabled = enabled;
		}

		internal static void SetElementEnabled(UIElement element, bool enabled, int key1, int key2)
		{
			element.IsEnabled = enabled;
		}

		internal static Rect UnionRects(Rect first, Rect second, int key1, int key2)
		{
			return Rect.Union(first, second);
		}
	}
}
