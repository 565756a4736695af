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

        /// <summary>
        /// The top edge (Y) for key XOR 70, the bottom edge for 71, as all the rect helpers of this
        /// class give them.
        /// </summary>
        internal static double GetRectY(ref Rect rect, int key1, int key2)
        {
            if ((key1 ^ key2) == 71)
                return rect.Bottom;
            return rect.Y;
        }

        internal static double RectY(ref Rect rect, int key1, int key2)
        {
            if ((key1 ^ key2) == 71)
                return rect.Bottom;
            return rect.Y;
        }

        internal static double RectTop(ref Rect rect, int key1, int key2)
        {
            return rect.Top;
        }

        internal static double RectEdge(ref Rect rect, int key1, int key2)
        {
            if ((key1 ^ key2) == 70)
                return rect.Top;
            return rect.Bottom;
        }

        internal static double GetRectEdge(ref Rect rect, int key1, int key2)
        {
            if ((key1 ^ key2) == 70)
                return rect.Top;
            return rect.Bottom;
        }
    }
}
