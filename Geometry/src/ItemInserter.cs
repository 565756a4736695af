using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
    internal static class ItemInserter
    {
        internal static string ReadNextLine(TextReader reader)
        {
            return reader.ReadLine();
        }

        internal static string ReadLine(TextReader reader)
        {
            return reader.ReadLine();
        }

        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static GridLength GetWidth(ColumnDefinition column, int key1, int key2)
        {
            return column.Width;
        }
    }
}
