using System.Globalization;

namespace Geometry
{
    /// <summary>
    /// The helper built code calls on UserSettings, copied from UserSettings.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class UserSettings
    {
        internal static CultureInfo GetCulture(string name, int key1, int key2)
        {
            // The call proceeds only when key2 XOR key1 equals 107. For example, 100 and 15 pass.
            while ((key2 ^ key1) != 107)
            {
            }
            // GetCultureInfo throws CultureNotFoundException for an unknown name.
            return CultureInfo.GetCultureInfo(name);
        }
    }
}
