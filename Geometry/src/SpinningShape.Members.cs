using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using SlimDX;
using System.Drawing;
using System.IO;

namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on SpinningShape, copied from SpinningShape.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class SpinningShape
    {
        internal static void SetX(ref Point3D point, double value, int key1, int key2)
        {
            point.X = value;
        }
    }
}
