namespace PririTra.Script
{
    /// <summary>
    /// Helpers the obfuscator moved into this class; the two trailing ints of each call are
    /// ignored.
    /// </summary>
    public partial class Polygon3D
    {
        internal static double Ceiling(double value, int key1, int key2)
        {
            return System.Math.Ceiling(value);
        }

        /// <summary>
        /// The step counts of the motion planner are rounded to the nearest whole step.
        /// </summary>
        internal static double RoundStep(double value, int key1, int key2)
        {
            return System.Math.Round(value);
        }

        internal static byte GetBlue(ref System.Windows.Media.Color color, int key1, int key2)
        {
            return color.B;
        }

        internal static float FontSizeOf(System.Drawing.Font font, int key1, int key2)
        {
            return font.Size;
        }

        internal static System.Net.IWebProxy GetDefaultProxy(int key1, int key2)
        {
            return System.Net.WebRequest.DefaultWebProxy;
        }
    }
}
