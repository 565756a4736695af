using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
    /// <summary>
    /// The slider of the filter panel. AddSizeChanged is a helper moved here; its two trailing
    /// ints are ignored.
    /// </summary>
    public class LayoutSlot : Slider
    {
        internal static void AddSizeChanged(FrameworkElement element, SizeChangedEventHandler handler, int key1, int key2)
        {
            element.SizeChanged += handler;
        }

        internal static void AddSizeChangedHandler(FrameworkElement element, SizeChangedEventHandler handler, int key1, int key2)
        {
            element.SizeChanged += handler;
        }
    }
}
