using System.Windows;

namespace Geometry
{
    public partial class ScriptHost2
    {
        /// <summary>
        /// The start options as ListDialogWindow reads them; see StartOptions.
        /// </summary>
        internal static StartOptions GetSettings()
        {
            return new StartOptions();
        }

        /// <summary>
        /// The window style the program was started with is read from its command line, as
        /// AppSettings gives it to the other windows.
        /// </summary>
        internal class StartOptions
        {
            public string DialogStyle
            {
                get { return AppSettings.GetEnvironment(); }
            }
        }

        internal static double GetRectEdge(ref Rect rect, int key1, int key2)
        {
            return rect.Top;
        }

        internal static double ReadRectEdge(ref Rect rect, int key1, int key2)
        {
            return rect.Top;
        }

        internal static double GetRectY(ref Rect rect, int key1, int key2)
        {
            return rect.Y;
        }

        internal static string GetSelectedPath(System.Windows.Forms.FolderBrowserDialog dialog, int key1, int key2)
        {
            return dialog.SelectedPath;
        }
    }
}
