namespace Geometry
{
    public partial class LogViewer
    {
        internal static byte GetRedChannel(ref System.Windows.Media.Color color, int key1, int key2)
        {
            return color.R;
        }

        internal static string ReadTextFile(string path, System.Text.Encoding encoding, int key1, int key2)
        {
            return System.IO.File.ReadAllText(path, encoding);
        }

        internal static void ApplySwapEffect(SlimDX.Direct3D9.PresentParameters parameters, SlimDX.Direct3D9.SwapEffect effect, int key1, int key2)
        {
            parameters.SwapEffect = effect;
        }

        internal static SlimDX.Result SetDeviceClipPlane(SlimDX.Direct3D9.Device device, int index, SlimDX.Plane plane, int key1, int key2)
        {
            return device.SetClipPlane(index, plane);
        }
    }
}
