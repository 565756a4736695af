using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Windows;

namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on ShapeBase, copied from ShapeBase.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class ShapeBase
    {
        internal static void CloseWindow(System.Windows.Window window, int key1, int key2)
        {
            window.Close();
        }
    }
}
