/*
 * Sets a WPF range control property or clears a Direct3D 9 device, choosing the action by XORing
 * two integer keys.
 */
using System.Windows.Controls.Primitives;

using SlimDX;
using SlimDX.Direct3D9;

namespace Geometry { 
    sealed partial class ColorStop  {
        internal static void ApplyRangeValue(RangeBase target, double value, int key1, int key2) {
            // Only the XOR of the keys matters: key1 1 with key2 40 gives 41 and sets Value, while
            // a result of 42 sets LargeChange.
            switch (key2 ^ key1) {
            case 41:
                target.Value = value;
                return;
            case 42:
                target.LargeChange = value;
                return;
            default:
                while (true) {
                }
            }
        }
        internal static SlimDX.Result ClearDevice(
            Device device,
            ClearFlags flags,
            Color4 color,
            float depth,
            int stencil,
            int key1,
            int key2
        ) {
            // Only an XOR of 62, for example keys 60 and 2, forwards to device.Clear and returns
            // its result.
            switch (key2 ^ key1) {
            case 62:
                return device.Clear(flags, color, depth, stencil);
            default:
                while (true) {
                }
            }
        }
    }
}
