using System.Windows;

namespace Geometry
{
    internal static class MarginHelper
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static void SetMargin(FrameworkElement element, Thickness margin, int key1, int key2)
        {
            element.Margin = margin;
        }

        internal static SlimDX.Direct3D9.DeviceCaps GetDeviceCaps(SlimDX.Direct3D9.Capabilities caps, int key1, int key2)
        {
            return caps.DeviceCaps;
        }
    }
}
