using System.Windows;

namespace Geometry
{
    public partial class ScriptHost2
    {
        internal static double GetRectEdge(ref Rect rect, int key1, int key2)
        {
            return rect.Top;
        }

        internal static double ReadRectEdge(ref Rect rect, int key1, int key2)
        {
            return rect.Top;
        }

        internal static double Ⴅ(ref Rect rect, int key1, int key2)
        {
            return rect.Y;
        }

        internal static string Ⴜ(System.Windows.Forms.FolderBrowserDialog dialog, int key1, int key2)
        {
            return dialog.SelectedPath;
        }
    }
}
