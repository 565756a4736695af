using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
    public static class ItemsHelper
    {
        internal static void RemoveAt(IList items, int index, int key1, int key2)
        {
            items.RemoveAt(index);
        }

        internal static void AddElement(UIElementCollection children, UIElement element, int key1, int key2)
        {
            children.Add(element);
        }

        internal static void AddChild(UIElementCollection children, UIElement element, int key1, int key2)
        {
            children.Add(element);
        }
    }
}
