using System.Windows.Controls;
using System.Windows.Markup;

namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on ColorPickerControl, copied from ColorPickerControl.Helpers.cs, ColorPickerControl.StaticConstructor.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class ColorPickerControl
    {
        internal static SlimDX.Vector3 AddVectors(SlimDX.Vector3 left, SlimDX.Vector3 right, int key, int check)
        {
            while ((check ^ key) != 15)
            {
            }
            return left + right;
        }

        internal static void SetFileName( global::Microsoft.Win32.FileDialog dialog,  string fileName,  int keyA,  int keyB)
        {
            // Proceeds only when keyA XOR keyB equals 0x3E. Otherwise the method never returns.
            while ((keyB ^ keyA) != 0x3E)
            {
            }

            dialog.FileName = fileName;
        }

        internal static void SetProxyCredentials( global::System.Net.WebProxy proxy,  global::System.Net.ICredentials credentials,  int keyA,  int keyB)
        {
            // Proceeds only when keyA XOR keyB equals 0x57. Otherwise the method never returns.
            while ((keyB ^ keyA) != 0x57)
            {
            }

            proxy.Credentials = credentials;
        }
    }
}
