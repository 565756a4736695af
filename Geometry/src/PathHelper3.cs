using Microsoft.Win32;

namespace Geometry
{
    /// <summary>
    /// Helper moved here by the obfuscator. The two trailing ints of the call are ignored.
    /// </summary>
    public static class PathHelper3
    {
        internal static string GetFilter(OpenFileDialog dialog, int key1, int key2)
        {
            return dialog.Filter;
        }
    }
}
