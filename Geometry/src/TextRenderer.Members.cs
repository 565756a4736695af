namespace Geometry
{
    /// <summary>
    /// Helpers the obfuscator moved into this class; the two trailing ints of each call are
    /// ignored.
    /// </summary>
    public partial class TextRenderer
    {
        internal static void SetReadOnly(System.Windows.Controls.TextBox textBox, bool value, int key1, int key2)
        {
            textBox.IsReadOnly = value;
        }

        internal static string GetText(System.Windows.Controls.TextBlock textBlock, int key1, int key2)
        {
            return textBlock.Text;
        }

        internal static void UnsubscribeCreated(System.IO.FileSystemWatcher watcher, System.IO.FileSystemEventHandler handler, int key1, int key2)
        {
            watcher.Created -= handler;
        }

        internal static System.Windows.Media.Color GetNamedColor(int key1, int key2)
        {
            return System.Windows.Media.Colors.Magenta;
        }
    }
}
