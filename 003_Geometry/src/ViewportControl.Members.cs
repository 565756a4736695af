using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ViewportControl
    {
        internal static string ParseText(string text, int key1, int key2)
        {
            return text.Trim();
        }

        internal static void AddFocusHandler(UIElement element, RoutedEventHandler handler, int key1, int key2)
        {
            element.GotFocus += handler;
        }

        internal static SlimDX.Matrix CreatePerspective(float width, float height, float nearPlane, float farPlane, int key1, int key2)
        {
            return SlimDX.Matrix.PerspectiveLH(width, height, nearPlane, farPlane);
        }
    }
}
