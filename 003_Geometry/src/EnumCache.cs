using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Lookup tables that the readers build on first use, and a few readers.
    /// </summary>
    public static class EnumCache
    {
        public static Dictionary<string, int> ReadKeys { get; set; }

        public static Dictionary<string, int> PropertyKeys { get; set; }

        public static Dictionary<string, int> ElementKeys { get; set; }

        internal static int GetRenderState(SlimDX.Direct3D9.Device device, SlimDX.Direct3D9.RenderState state, int key1, int key2)
        {
            return device.GetRenderState(state);
        }

        internal static int GetProgressPercentage(ProgressChangedEventArgs e, int key1, int key2)
        {
            return e.ProgressPercentage;
        }

        /// <summary>
        /// The Y scale, M22.
        /// </summary>
        internal static double GetMatrixValue(ref Matrix3D matrix, int key1, int key2)
        {
            return matrix.M22;
        }
    }
}
