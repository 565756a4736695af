using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on HatchPattern, copied from HatchPattern.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class HatchPattern
    {
        internal static string JoinParts(string[] parts, int key1, int key2)
        {
            return string.Concat(parts);
        }

        internal static void SetControlWidth(System.Windows.Forms.Control control, int width, int key1, int key2)
        {
            control.Width = width;
        }

        internal static bool RectContains(ref Rect rect, double x, double y, int key1, int key2)
        {
            return rect.Contains(x, y);
        }

        internal static string ReadAttribute(System.Xml.XmlReader reader, string attribute, int key1, int key2)
        {
            return reader.GetAttribute(attribute);
        }

        internal static string[] SplitText(string text, char[] separators, StringSplitOptions options, int key1, int key2)
        {
            return text.Split(separators, options);
        }
    }
}
