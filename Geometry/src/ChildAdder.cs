using System.Windows;
using System.Windows.Media;

namespace Geometry
{
	internal static class ChildAdder
	{
		internal static void SetTransform(UIElement element, Transform transform, int key1, int key2)
		{
			element.RenderTransform = transform;
		}
	}
}
