using System;
using System.IO;
using System.Windows.Controls;
using PdfSharp.Drawing;

namespace Geometry
{
    /// <summary>
    /// Helpers the obfuscator moved here. The two trailing ints of each call are ignored. Lengths
    /// in the drawing are millimetres; PDF output takes them as XUnit.
    /// </summary>
    public static class GridColumnHelper
    {
        internal static XUnit FromMillimeter(double millimeters, int key1, int key2)
        {
            return XUnit.FromMillimeter(millimeters);
        }

        /// <summary>A text size in drawing millimetres as a PDF length.</summary>
        internal static XUnit ToUnit(double size, int key1, int key2)
        {
            return XUnit.FromMillimeter(size);
        }

        public static double RoundValue(double value)
        {
            return Math.Round(value);
        }

        internal static ColumnDefinition GetColumn(ColumnDefinitionCollection columns, int index, int key1, int key2)
        {
            return columns[index];
        }

        internal static ColumnDefinition GetColumnAt(ColumnDefinitionCollection columns, int index, int key1, int key2)
        {
            return columns[index];
        }

        internal static DateTime GetWriteTime(FileInfo file, int key1, int key2)
        {
            return file.LastWriteTime;
        }

        /// <summary>
        /// Brings the window's layout up to date before its stored settings are applied.
        /// </summary>
        public static void Apply(System.Windows.Window window)
        {
            window.UpdateLayout();
        }

        /// <summary>
        /// Brings the window's layout up to date before its state is stored.
        /// </summary>
        public static void UpdateWindowLayout(System.Windows.Window window)
        {
            window.UpdateLayout();
        }
    }
}
