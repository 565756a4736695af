using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml;

namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on SvgImporter, copied from SvgImporter.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class SvgImporter
    {
        internal static object ExecuteScript(TORVITRO.Script.Script script, string code, int key1, int key2)
        {
            return script.Execute(code);
        }

        internal static object CallScript(TORVITRO.Script.Script script, string name, int key1, int key2)
        {
            return script.Call(name);
        }
    }
}
