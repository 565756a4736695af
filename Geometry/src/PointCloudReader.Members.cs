using System.Windows;
using System.Windows.Input;

namespace Geometry
{
    /// <summary>
    /// Helpers the obfuscator moved into this class; the two trailing ints of each call are
    /// ignored.
    /// </summary>
    public partial class PointCloudReader
    {
        internal static Rect CreateEmptyRect(int key1, int key2)
        {
            return Rect.Empty;
        }

        internal static ModifierKeys ResolveModifiers(int key1, int key2)
        {
            return Keyboard.Modifiers;
        }
    }
}
