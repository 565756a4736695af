using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;

namespace Geometry
{
    /// <summary>
    /// The report file's "$UNIT" section: its pairs are read up to the empty line that ends the
    /// section and are not kept. The static members are helpers the obfuscator moved here; their
    /// two trailing ints are ignored.
    /// </summary>
    public class WindowHelper : Section
    {
        public WindowHelper(ReportDocument document)
            : base(document)
        {
        }

        public override void Read(StreamReader reader)
        {
            ReadCurrentLine(reader);
            while (CurrentLine != null && CurrentLine != "")
            {
                ReadCurrentLine(reader);
            }
        }

        internal static void RemoveTextChangedHandler(ICSharpCode.AvalonEdit.TextEditor editor, EventHandler handler, int key1, int key2)
        {
            editor.TextChanged -= handler;
        }

        internal static int GetPixelWidth(D3DImage image, int key1, int key2)
        {
            return image.PixelWidth;
        }

        /// <summary>Brings a minimised or maximised window back to its normal size.</summary>
        public static void Restore(Window window)
        {
            window.WindowState = WindowState.Normal;
        }

        internal static void SetDependencyValue(DependencyObject target, DependencyProperty property, object value, int key1, int key2)
        {
            target.SetValue(property, value);
        }
    }
}
