using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on CameraController, copied from CameraController.Rebuild.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class CameraController
    {
        internal static bool MatricesEqual(Matrix3D first, Matrix3D second, int key1, int key2)
        {
            return first == second;
        }

        internal static string ReadTextFile(string path, Encoding encoding, int key1, int key2)
        {
            return File.ReadAllText(path, encoding);
        }
    }
}
