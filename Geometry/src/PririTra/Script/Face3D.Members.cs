using System.Windows;
using System.Windows.Controls;

namespace PririTra.Script
{
    /// <summary>
    /// Helpers the obfuscator moved into this class; the two trailing ints of each call are
    /// ignored.
    /// </summary>
    public partial class Face3D
    {
        internal static Rect EmptyRectangle(int key1, int key2)
        {
            return Rect.Empty;
        }

        internal static Rect EmptyRect(int key1, int key2)
        {
            return Rect.Empty;
        }

        internal static Rect GetEmptyRect(int key1, int key2)
        {
            return Rect.Empty;
        }

        internal static Rect GetEmptyBounds(int key1, int key2)
        {
            return Rect.Empty;
        }

        internal static object CopyArray(System.Array array, int key1, int key2)
        {
            return array.Clone();
        }

        internal static object CloneArray(System.Array array, int key1, int key2)
        {
            return array.Clone();
        }

        internal static object Copy(System.Array array, int key1, int key2)
        {
            return array.Clone();
        }

        internal static ItemCollection GetItems(ItemsControl control, int key1, int key2)
        {
            return control.Items;
        }

        internal static void ApplyHeight(FrameworkElement element, double height, int key1, int key2)
        {
            element.MaxHeight = height;
        }

        internal static void SetMaxHeight(FrameworkElement element, double height, int key1, int key2)
        {
            element.MaxHeight = height;
        }
    }
}
