using System.Windows;

namespace Geometry
{
    public static class StringSplitter
    {
        internal static string[] Split(string text, char[] separators, int key1, int key2)
        {
            return text.Split(separators);
        }

        internal static void SetElement(byte[] buffer, byte value, int index, int key1, int key2)
        {
            buffer[index] = value;
        }

        internal static double GetRectY(ref Rect rect, int key1, int key2)
        {
            return rect.Y;
        }

        internal static double RectY(ref Rect rect, int key1, int key2)
        {
            return rect.Y;
        }

        internal static double RectTop(ref Rect rect, int key1, int key2)
        {
            return rect.Top;
        }

        internal static double RectEdge(ref Rect rect, int key1, int key2)
        {
            return rect.Bottom;
        }

        internal static double GetRectEdge(ref Rect rect, int key1, int key2)
        {
            return rect.Bottom;
        }
    }
}
