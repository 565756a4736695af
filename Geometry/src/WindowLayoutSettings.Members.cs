using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on WindowLayoutSettings, copied from WindowLayoutSettings.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class WindowLayoutSettings
    {
        internal static Color MakeColor(byte a, byte b, byte c, byte d, int e, int g)
        {
            // Returns the colour only when g XOR e is 19, and default(Color) otherwise. For
            // example, e = 1 and g = 18 gives 19, so the colour is built.
            switch (g ^ e)
            {
                case 19:
                    return Color.FromArgb(a, b, c, d);
            }
            return default(Color);
        }
    }
}
