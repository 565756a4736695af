namespace Geometry
{
    using System.Windows;

    public partial class ScriptItemsWindow
    {
        internal static void SetVisibility(UIElement element, Visibility value, int key1, int key2)
        {
            element.Visibility = value;
        }

        internal static bool IsRectChanged(Rect first, Rect second, int key1, int key2)
        {
            return first != second;
        }
    }
}
