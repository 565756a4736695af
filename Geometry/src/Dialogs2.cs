using Microsoft.Win32;

namespace Geometry
{
    /// <summary>
    /// Sets the filter of the file dialogs. The two trailing ints of each call are ignored.
    /// </summary>
    public static class Dialogs2
    {
        internal static void SetFilter(FileDialog dialog, string filter, int key1, int key2)
        {
            dialog.Filter = filter;
        }

        internal static void SetDialogString(SaveFileDialog dialog, string filter, int key1, int key2)
        {
            dialog.Filter = filter;
        }
    }
}
