using System;
using System.Windows.Media.Media3D;
using System.Collections.Generic;
using System.Windows;
using SlimDX.Direct3D9;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on PathRenderer2, copied from Entities2D.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class PathRenderer2
    {
        internal static string SaveXaml(object element, int key1, int key2)
        {
            return System.Windows.Markup.XamlWriter.Save(element);
        }
    }
}
