using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    // Helpers the obfuscator moved into these classes; the two trailing ints are ignored.

    public partial class OutlinePanel
    {
        internal static void WriteDocumentStart(System.Xml.XmlWriter writer, int key1, int key2)
        {
            writer.WriteStartDocument();
        }
    }

    public partial class ItemSelectionWindow
    {
        internal static double GetMatrixTranslationX(ref Matrix3D matrix, int key1, int key2)
        {
            return matrix.OffsetX;
        }
    }

    public partial class ResourceDisposer
    {
        internal static void WriteTag(BinaryWriter writer, string text, int key1, int key2)
        {
            writer.Write(text);
        }

        internal static void WritePropertyName(BinaryWriter writer, string text, int key1, int key2)
        {
            writer.Write(text);
        }

        internal static void WriteName(BinaryWriter writer, string text, int key1, int key2)
        {
            writer.Write(text);
        }

        internal static void WriteKey(BinaryWriter writer, string text, int key1, int key2)
        {
            writer.Write(text);
        }
    }

    public partial class TickerControl
    {
        internal static System.Drawing.Brush GetControlBrush(int key1, int key2)
        {
            return System.Drawing.SystemBrushes.Control;
        }

        internal static int ReadChar(TextReader reader, int key1, int key2)
        {
            return reader.Read();
        }
    }

    public partial class PathTrace
    {
        internal static void ScaleMatrix(ref Matrix3D matrix, Vector3D scale, int key1, int key2)
        {
            matrix.Scale(scale);
        }

        internal static double ScrollNewValue(ScrollEventArgs e, int key1, int key2)
        {
            return e.NewValue;
        }
    }

    public partial class PropertyBag2
    {
        internal static void SetOrientation(WrapPanel panel, Orientation orientation, int key1, int key2)
        {
            panel.Orientation = orientation;
        }
    }

    public partial class LineRenderer
    {
        internal static void LockImage(D3DImage image, int key1, int key2)
        {
            image.Lock();
        }

        internal static bool IsElementFocused(UIElement element, int key1, int key2)
        {
            return element.IsFocused;
        }
    }

    public partial class ScriptFileList
    {
        internal static UIElementCollection GetChildren(Panel panel, int key1, int key2)
        {
            return panel.Children;
        }

        internal static SlimDX.Vector3 UnprojectPoint(SlimDX.Vector3 vector, float x, float y, float width, float height, float minZ, float maxZ, SlimDX.Matrix worldViewProjection, int key1, int key2)
        {
            return SlimDX.Vector3.Unproject(vector, x, y, width, height, minZ, maxZ, worldViewProjection);
        }
    }

    sealed partial class RenderHost
    {
        internal static void ApplyFontFamily(Control control, FontFamily family, int key1, int key2)
        {
            control.FontFamily = family;
        }

        internal static void InvalidateElement(UIElement element, int key1, int key2)
        {
            element.InvalidateVisual();
        }
    }

    public partial class ArcPattern
    {
        internal static bool IsThreadAlive(Thread thread, int key1, int key2)
        {
            return thread.IsAlive;
        }
    }

    public partial class SceneView
    {
        internal static double GetTotalSeconds(ref TimeSpan span, int key1, int key2)
        {
            return span.TotalSeconds;
        }
    }

    public partial class BufferList
    {
        internal static void LoadResource(object component, Uri locator, int key1, int key2)
        {
            Application.LoadComponent(component, locator);
        }
    }

    public partial class StatusPanel
    {
        internal static void AddGotFocusHandler(UIElement element, RoutedEventHandler handler, int key1, int key2)
        {
            element.GotFocus += handler;
        }
    }

    public partial class PanelSettings
    {
        internal static GridLength GetRowHeight(RowDefinition row, int key1, int key2)
        {
            return row.Height;
        }

        internal static void ApplyDataBits(SerialPort port, int dataBits, int key1, int key2)
        {
            port.DataBits = dataBits;
        }
    }

    public static partial class ConversionHelpers
    {
        internal static IInputElement GetFocusedInput(int key1, int key2)
        {
            return Keyboard.FocusedElement;
        }
    }

    public partial class MotionController
    {
        internal static double GetRangeMaximum(RangeBase range, int key1, int key2)
        {
            return range.Maximum;
        }
    }

    public partial class ResourceList
    {
        internal static void SetHeader(TORVITRO.Script.Script script, string header, int key1, int key2)
        {
            ((TORVITRO.Script.PythonScript)script).Header = header;
        }
    }

    public partial class YPointComparer
    {
        internal static Assimp.ManagedAssimp.Node GetRootNode(Assimp.ManagedAssimp.Scene scene, int key1, int key2)
        {
            return scene.getRootNode();
        }
    }

    public partial class PrioritizedPlacement
    {
        internal static int ReadPort(SerialPort port, byte[] buffer, int offset, int count, int key1, int key2)
        {
            return port.Read(buffer, offset, count);
        }
    }

    public partial class ContentCollection
    {
        internal static double GetActualHeight(FrameworkElement element, int key1, int key2)
        {
            return element.ActualHeight;
        }
    }

    public partial class GeneralOptions
    {
        internal static DateTime ParseDate(string text, int key1, int key2)
        {
            return DateTime.Parse(text);
        }
    }
}

namespace PririTra.Script
{
    public partial class Layer
    {
        internal static double Sin(double angle, int key1, int key2)
        {
            return System.Math.Sin(angle);
        }
    }
}
