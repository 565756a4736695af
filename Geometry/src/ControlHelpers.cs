/*
 * Static pass-through wrappers: Initialize forwards to DispatcherPump.DoEvents, and the others
 * read a font's italic flag or a Matrix3D's M13 element, or subscribe a TextChanged handler.
 */
namespace Geometry
{
    using System.Drawing;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    public static class ControlHelpers
    {
        public static void Initialize()
        {
            DispatcherPump.DoEvents();
        }

        internal static bool IsItalic(Font font, int key1, int key2)
        {
            return font.Italic;
        }

        /// <summary>
        /// Taking the matrix by ref avoids copying the Matrix3D struct on each call.
        /// </summary>
        internal static double GetM13(ref Matrix3D matrix, int key1, int key2)
        {
            return matrix.M13;
        }

        internal static void AddTextChangedHandler(System.Windows.Controls.Primitives.TextBoxBase textBox, System.Windows.Controls.TextChangedEventHandler handler, int key1, int key2)
        {
            textBox.TextChanged += handler;
        }
    }
}
