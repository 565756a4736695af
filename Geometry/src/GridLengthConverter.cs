using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace Geometry
{
    public static class GridLengthConverter
    {
        internal static void AttachMouseUp(UIElement element, MouseButtonEventHandler handler, int key1, int key2)
        {
            element.MouseUp += handler;
        }

        internal static IntPtr GetHandle(HwndSource source, int key1, int key2)
        {
            return source.Handle;
        }
    }
}
