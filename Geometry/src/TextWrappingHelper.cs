using System.Windows;

namespace Geometry
{
    /// <summary>
    /// Helper moved here by the obfuscator. The two trailing ints of the call are ignored.
    /// </summary>
    public static class TextWrappingHelper
    {
        internal static TextWrapping GetTextWrapping(ConsoleTextBox box, int key1, int key2)
        {
            return box.TextWrapping;
        }
    }
}
