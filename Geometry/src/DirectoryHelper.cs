using System.IO;
using PdfSharp.Drawing;

namespace Geometry
{
    /// <summary>
    /// Helpers the obfuscator moved here. The two trailing ints of each call are ignored. Reset,
    /// ClearHighlight and SetPosition put back the position the viewers keep here when focus leaves them.
    /// </summary>
    public static class DirectoryHelper
    {
        public static double X;
        public static double Y;

        internal static void CreateDirectory(string path, int key1, int key2)
        {
            Directory.CreateDirectory(path);
        }

        internal static DirectoryInfo[] GetDirectories(DirectoryInfo directory, int key1, int key2)
        {
            return directory.GetDirectories();
        }

        internal static int IndexOfPart(string text, string part, int key1, int key2)
        {
            return text.IndexOf(part);
        }

        internal static int IndexOf(string text, string part, int key1, int key2)
        {
            return text.IndexOf(part);
        }

        internal static int IndexOfText(string text, string part, int key1, int key2)
        {
            return text.IndexOf(part);
        }

        internal static double ToPoints(XUnit unit, int key1, int key2)
        {
            return unit.Point;
        }

        internal static double ToPointValue(XUnit unit, int key1, int key2)
        {
            return unit.Point;
        }

        internal static XUnit ConvertUnit(XUnit unit, int key1, int key2)
        {
            return XUnit.FromPoint(unit.Point);
        }

        /// <summary>A text size in drawing millimetres as a PDF font's em size in points.</summary>
        public static double ToEmSize(double size)
        {
            return XUnit.FromMillimeter(size).Point;
        }

        internal static string GetTitle(AvalonDock.ManagedContent content, int key1, int key2)
        {
            return content.Title;
        }

        public static void Reset(double x, double y)
        {
            X = x;
            Y = y;
        }

        public static void ClearHighlight(double x, double y)
        {
            X = x;
            Y = y;
        }

        public static void SetPosition(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
