using System;
using System.Threading;

namespace Geometry
{
    /// <summary>
    /// Helpers the obfuscator moved here. The two trailing ints of each call are ignored.
    /// </summary>
    public static class DialogResultReader
    {
        internal static DateTime GetToday(int key1, int key2)
        {
            return DateTime.Today;
        }

        internal static TimeSpan FromMilliseconds(double milliseconds, int key1, int key2)
        {
            return TimeSpan.FromMilliseconds(milliseconds);
        }

        internal static TimeSpan CreateInterval(double milliseconds, int key1, int key2)
        {
            return TimeSpan.FromMilliseconds(milliseconds);
        }

        internal static Thread GetCurrentThread(int key1, int key2)
        {
            return Thread.CurrentThread;
        }

        internal static System.Windows.Forms.DialogResult ShowFolderDialog(System.Windows.Forms.FolderBrowserDialog dialog, int key1, int key2)
        {
            return dialog.ShowDialog();
        }

        internal static System.Windows.Forms.DialogResult ShowDialog(System.Windows.Forms.PrintDialog dialog, int key1, int key2)
        {
            return dialog.ShowDialog();
        }
    }
}
