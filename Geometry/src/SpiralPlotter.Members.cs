using PdfSharp.Drawing;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on SpiralPlotter, copied from SpiralPlotter.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class SpiralPlotter
    {
        internal static string[] ReadLines(string path, int b, int c)
        {
            return File.ReadAllLines(path);
        }
    }
}
