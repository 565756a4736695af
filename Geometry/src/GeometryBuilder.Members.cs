using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Collections.Concurrent;
using System.IO;
using TORVITRO.Script;
using TORVITRO;
using System.Drawing.Printing;
using System.Security;
using System.Windows.Media;
using System.Windows;

namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on GeometryBuilder, copied from GeometryBuilder.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class GeometryBuilder
    {
        /// <summary>
        /// The two key arguments are ignored; only the value decides the result.
        /// </summary>
        internal static int ComputeAbsolute(int value, int key1, int key2)
        {
            return Math.Abs(value);
        }

        internal static string FormatDouble(ref double value, string format, int key1, int key2)
        {
            return value.ToString(format);
        }
    }
}
