/*
 * Event arguments that carry a single untyped Value, which receivers must cast to the type they
 * expect. The class also holds static helpers that each return a color, a named-color flag or an
 * unprojected point when two integer keys XOR to a matching case.
 */
using System;
using System.Windows.Media;



namespace Geometry
{

    public class ValueChangedEventArgs : EventArgs
    {
        public object Value;

        [System.Security.SecuritySafeCritical]
        static ValueChangedEventArgs()
        {
            Bootstrap.Init();
        }

        /// <summary>
        /// key1 XOR key2 from 98 to 110 selects one of thirteen WPF colors. For example, key1 96
        /// and key2 2 give 98, which returns Transparent.
        /// </summary>
        internal static Color MapColor(int key1, int key2)
        {
            while (true)
            {
                switch (key2 ^ key1)
                {
                    case 98: return Colors.Transparent;
                    case 99: return Colors.White;
                    case 100: return Colors.DarkSalmon;
                    case 101: return Colors.SeaShell;
                    case 102: return Colors.NavajoWhite;
                    case 103: return Colors.Orange;
                    case 104: return Colors.Cornsilk;
                    case 105: return Colors.Beige;
                    case 106: return Colors.LightGoldenrodYellow;
                    case 107: return Colors.LawnGreen;
                    case 108: return Colors.PaleGreen;
                    case 109: return Colors.Cyan;
                    case 110: return Colors.Navy;
                }
            }
        }
        /// <summary>
        /// The color is passed by reference but only read. Its IsNamedColor flag is returned when
        /// the keys XOR to 9.
        /// </summary>
        internal static bool IsNamedColorMatch(ref System.Drawing.Color color, 
            int key1, int key2)
        {
            while (true)
            {
                switch (key2 ^ key1)
                {
                    case 9: return color.IsNamedColor;
                }
            }
        }
        /// <summary>
        /// Forwards to SlimDX Vector3.Unproject with the viewport rectangle, depth range and
        /// combined matrix when the keys XOR to 39.
        /// </summary>
        internal static SlimDX.Vector3 UnprojectPoint(SlimDX.Vector3 vector,
            float x, float y, float width, float height, float minZ, float maxZ, SlimDX.Matrix worldViewProjection, int key1, int key2)
        {
            while (true)
            {
                switch (key2 ^ key1)
                {
                    case 39: return SlimDX.Vector3.Unproject(vector, x, y, width, height, minZ, maxZ, worldViewProjection);
                }
            }
        }
    }
}
