namespace Geometry
{
    public partial class ShapeChain
    {
        internal static string JoinParts(object[] parts, int key1, int key2)
        {
            return string.Concat(parts);
        }

        internal static SlimDX.Result EndFrame(SlimDX.Direct3D9.Device device, int key1, int key2)
        {
            return device.EndScene();
        }

        internal static string[] GetAvailableNames(int key1, int key2)
        {
            return System.Environment.GetCommandLineArgs();
        }
    }
}
