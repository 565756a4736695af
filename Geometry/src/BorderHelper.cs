using System.Windows.Controls;

namespace Geometry
{
    /// <summary>
    /// Helpers moved here by the obfuscator: they set an element's width and a console box's
    /// horizontal scroll bar. The two trailing ints of each call are ignored.
    /// </summary>
    public static class BorderHelper
    {
        internal static void SetWidth(System.Windows.FrameworkElement element, double width, int key1, int key2)
        {
            element.Width = width;
        }

        internal static void SetHorizontalScrollBarVisibility(ConsoleTextBox box, ScrollBarVisibility visibility, int key1, int key2)
        {
            box.HorizontalScrollBarVisibility = visibility;
        }
    }
}
