using SlimDX;
using SlimDX.Direct3D9;

namespace Geometry
{
    public partial class OrbitCamera
    {
        /// <summary>
        /// True switches to the perspective projection, false to the orthographic one.
        /// </summary>
        public void SetMoving(bool value)
        {
            if (value)
            {
                this.get_ZoomX();
            }
            else
            {
                this.get_ZoomY();
            }
        }

        internal static Result CheckDeviceLevel(Device device, int key1, int key2)
        {
            return device.TestCooperativeLevel();
        }

        internal static Result ApplyRotation(MatrixStack stack, float yaw, float pitch, float roll, int key1, int key2)
        {
            return stack.RotateYawPitchRoll(yaw, pitch, roll);
        }
    }
}
