using System.Windows;
using System.Windows.Controls.Primitives;

namespace Geometry
{
    public partial class EntityEventArgs
    {
        internal static void SetSelectedIndex(Selector selector, int index, int key1, int key2)
        {
            selector.SelectedIndex = index;
        }

        internal static void SetOpacity(UIElement element, double value, int key1, int key2)
        {
            element.Opacity = value;
        }
    }
}
