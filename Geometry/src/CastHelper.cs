using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Geometry
{
    public static class CastHelper
    {
        internal static object GetTag(FrameworkElement element, int key1, int key2)
        {
            return element.Tag;
        }

        /// <summary>
        /// The object the item stands for, kept in its Tag.
        /// </summary>
        internal static object GetItemData(FrameworkElement item, int key1, int key2)
        {
            return item.Tag;
        }

        internal static void SetRenderState(SlimDX.Direct3D9.Device device, SlimDX.Direct3D9.RenderState state, int value, int key1, int key2)
        {
            device.SetRenderState(state, value);
        }

        internal static void SetShapeBrush(System.Windows.Shapes.Shape shape, SolidColorBrush brush, int key1, int key2)
        {
            shape.Fill = brush;
        }
    }
}
