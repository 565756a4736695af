using System;
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    // Helpers the obfuscator moved into these classes; the two trailing ints are ignored.

    public partial class PathShape
    {
        internal static int GetRandomSeed(int key1, int key2)
        {
            return Environment.TickCount;
        }
    }

    public partial class RouteConnector2
    {
        internal static int GetTextLength(string text, int key1, int key2)
        {
            return text.Length;
        }
    }

    public partial class PathTrace
    {
        internal static bool PointsDiffer(Point3D first, Point3D second, int key1, int key2)
        {
            return first != second;
        }
    }

    public partial class PageSettings2
    {
        internal static string SkipChars(string text, int count, int key1, int key2)
        {
            return text.Substring(count);
        }
    }

    internal partial class ViewportNode
    {
        internal static Key GetKey(KeyEventArgs e, int key1, int key2)
        {
            return e.Key;
        }
    }

    public partial class RootFinder
    {
        internal static byte GetBlue(ref Color color, int key1, int key2)
        {
            return color.B;
        }

        internal static double GetRangeValue(RangeBase range, int key1, int key2)
        {
            return range.Value;
        }
    }

    public partial class PrioritizedPlacement
    {
        internal static void WriteInt(BinaryWriter writer, int value, int key1, int key2)
        {
            writer.Write(value);
        }
    }

    public partial class ZigzagPattern
    {
        internal static ModifierKeys ReadModifierKeys(int key1, int key2)
        {
            return Keyboard.Modifiers;
        }
    }

    public partial class YPointComparer
    {
        internal static string ConcatObjects(object[] values, int key1, int key2)
        {
            return string.Concat(values);
        }

        internal static int IndexOfSubstring(string text, string value, int key1, int key2)
        {
            return text.IndexOf(value);
        }
    }

    public partial class ChangeNotifyingCollection
    {
        internal static string ItemToString(object value, int key1, int key2)
        {
            return value.ToString();
        }
    }

    public partial class SortedCollection
    {
        internal static bool ContainsText(string text, string value, int key1, int key2)
        {
            return text.Contains(value);
        }
    }

    public partial class ColorSwatch
    {
        internal static double GetActualWidth(FrameworkElement element, int key1, int key2)
        {
            return element.ActualWidth;
        }
    }

    public partial class PanelSettings
    {
        internal static void WriteXmlValue(System.Xml.XmlWriter writer, string name, string value, int key1, int key2)
        {
            writer.WriteAttributeString(name, value);
        }
    }

    public partial class PropertyEditorWindow2
    {
        internal static void SetPointX(ref Point point, double value, int key1, int key2)
        {
            point.X = value;
        }
    }

    public partial class ScriptFileList
    {
        internal static void SetPointY(ref Point point, double value, int key1, int key2)
        {
            point.Y = value;
        }

        internal static SlimDX.Matrix MultiplyMatrices(SlimDX.Matrix first, SlimDX.Matrix second, int key1, int key2)
        {
            return first * second;
        }
    }

    public partial class CrossMarker
    {
        internal static DateTime CurrentTime(int key1, int key2)
        {
            return DateTime.Now;
        }

        internal static DateTime GetCurrentTime(int key1, int key2)
        {
            return DateTime.Now;
        }

        internal static DateTime Now(int key1, int key2)
        {
            return DateTime.Now;
        }
    }

    public partial struct ColoredVertex
    {
        public static int SizeInBytes()
        {
            return Stride;
        }
    }

    public partial class ModelExporter
    {
        internal static byte[] ReadBlock(BinaryReader reader, int count, int key1, int key2)
        {
            return reader.ReadBytes(count);
        }
    }

    public static partial class NativeMethods
    {
        internal static Delegate CreateDelegateFor(Type delegateType, object target, string method, int key1, int key2)
        {
            return Delegate.CreateDelegate(delegateType, target, method);
        }
    }

    public partial class DocumentExporter
    {
        internal static TimeSpan ToTimeSpan(double milliseconds, int key1, int key2)
        {
            return TimeSpan.FromMilliseconds(milliseconds);
        }

        internal static System.Windows.Media.Color GetNamedColor(int key1, int key2)
        {
            return System.Windows.Media.Colors.Black;
        }
    }
}

namespace PririTra.Script
{
    public partial class Layer
    {
        internal static double Sine(double angle, int key1, int key2)
        {
            return Math.Sin(angle);
        }

        internal static double SineOf(double angle, int key1, int key2)
        {
            return Math.Sin(angle);
        }

        internal static void SetPointY(ref System.Windows.Media.Media3D.Point3D point, double value, int key1, int key2)
        {
            point.Y = value;
        }
    }
}
