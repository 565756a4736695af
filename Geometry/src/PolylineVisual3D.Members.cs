using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on PolylineVisual3D, copied from PolylineVisual3D.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class PolylineVisual3D
    {
        internal static bool StringEquals(string first, string second, int key1, int key2)
        {
            return first == second;
        }
    }
}
