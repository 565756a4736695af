using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using SlimDX;

namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on TrajectoryView, copied from TrajectoryView.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class TrajectoryView
    {
        internal static char DecodeChar(string text, int index, int key1, int key2)
        {
            return text[index];
        }
    }
}
