using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using SlimDX;
using System.Drawing;
using System.IO;

namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on PromptShape, copied from SpinningShape.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class PromptShape
    {
        internal static string GetNameOrExtension(FileSystemInfo info, int key1, int key2)
        {
            // Returns the extension only when key1 XOR key2 equals 61. Otherwise the full path is
            // returned.
            return (key1 ^ key2) == 61 ? info.Extension : info.FullName;
        }
    }
}
