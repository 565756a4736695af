using System.Windows;
using System.Windows.Input;

namespace Geometry
{
    internal static class DialogHost
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static void SetCursor(FrameworkElement element, Cursor cursor, int key1, int key2)
        {
            element.Cursor = cursor;
        }
    }
}
