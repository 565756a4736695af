using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
    public static class ClickBinder
    {
        internal static int GetBackBufferHeight(SlimDX.Direct3D9.PresentParameters parameters, int key1, int key2)
        {
            return parameters.BackBufferHeight;
        }

        internal static void AddClick(MenuItem item, RoutedEventHandler handler, int key1, int key2)
        {
            item.Click += handler;
        }
    }
}
