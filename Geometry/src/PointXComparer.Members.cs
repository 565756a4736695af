namespace Geometry
{
    /// <summary>
    /// Helpers the obfuscator moved into this class; the two trailing ints of each call are
    /// ignored.
    /// </summary>
    public partial class PointXComparer
    {
        internal static System.Windows.MessageBoxResult ShowMessage(string text, int key1, int key2)
        {
            return System.Windows.MessageBox.Show(text);
        }

        internal static void SetLightType(ref SlimDX.Direct3D9.Light light, SlimDX.Direct3D9.LightType type, int key1, int key2)
        {
            light.Type = type;
        }
    }
}
