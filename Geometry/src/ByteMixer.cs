using System.IO;
using System.Windows.Controls;
using System.Windows.Input;

namespace Geometry
{
    public static class ByteMixer
    {
        /// <summary>
        /// A cursor drawn from the grid, with its hot spot at (hotX, hotY).
        /// </summary>
        internal static Cursor CreateCursor(Grid grid, int hotX, int hotY)
        {
            return CursorHelper.FromElement(grid, hotX, hotY);
        }

        internal static void ReleaseCursor(Cursor cursor)
        {
            CursorHelper.Release(cursor);
        }

        internal static void RestoreLayout(AvalonDock.DockingManager manager, string path, int key1, int key2)
        {
            manager.RestoreLayout(path);
        }

        internal static void DeleteFile(string path, int key1, int key2)
        {
            File.Delete(path);
        }
    }
}
