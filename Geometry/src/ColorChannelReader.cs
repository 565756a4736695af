using System;
using System.Windows.Media;

namespace Geometry
{
    internal static class ColorChannelReader
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static byte GetRed(ref Color color, int key1, int key2)
        {
            return color.R;
        }

        /// <summary>
        /// The date as text in the current culture, the form DateTime.Parse reads back.
        /// </summary>
        internal static string FormatDate(ref DateTime date, int key1, int key2)
        {
            return date.ToString();
        }

        internal static void RemoveItem(System.Windows.Controls.ItemCollection items, object item, int key1, int key2)
        {
            items.Remove(item);
        }

        internal static void SetCloseable(AvalonDock.ManagedContent content, bool closeable, int key1, int key2)
        {
            content.IsCloseable = closeable;
        }
    }
}
