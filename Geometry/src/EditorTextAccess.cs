using System.Windows.Media.Imaging;

namespace Geometry
{
    internal static class EditorTextAccess
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static string GetText(ICSharpCode.AvalonEdit.TextEditor editor, int key1, int key2)
        {
            return editor.Text;
        }

        internal static void BeginImageInit(BitmapImage bitmap, int key1, int key2)
        {
            bitmap.BeginInit();
        }
    }
}
