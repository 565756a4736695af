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
        private static Dictionary<string, int> readKeys;

        /// <summary>
        /// Two readers keep their own key tables under this one name, the angle dimension's
        /// (AngleDimension.ReadExtra) and the drilling operation's (DrillScript.OnReadExtra).
        /// Each builds its table when it reads null and then looks the key up in the table it
        /// has just set, so a table is handed out once after it is set and neither reader is
        /// given the other's.
        /// </summary>
        public static Dictionary<string, int> ReadKeys
        {
            get
            {
                Dictionary<string, int> keys = readKeys;
                readKeys = null;
                return keys;
            }
            set { readKeys = value; }
        }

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
