using System.IO.Ports;

namespace Geometry
{
    internal static class BoundsOps
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static SlimDX.Matrix RotationZ(float angle, int key1, int key2)
        {
            return SlimDX.Matrix.RotationZ(angle);
        }

        internal static void SetBaudRate(SerialPort port, int baudRate, int key1, int key2)
        {
            port.BaudRate = baudRate;
        }
    }
}
