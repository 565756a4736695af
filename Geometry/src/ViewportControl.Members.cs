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
    }
}
