/*
 * Thin static wrappers that each forward to one framework call: disposing a pen, reading a 32-bit
 * integer, reading an element's cursor, starting an XML document and setting a folder dialog's
 * description.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Geometry {
    public partial class MainWindow2 : System.Windows.Window {

        internal static void DisposePen(global::System.Drawing.Pen pen, int key1, int key2) {
            pen.Dispose();
        }

        internal static int ReadInt(global::System.IO.BinaryReader reader, int key1, int key2) {
            // Reads four bytes as a little-endian Int32 and advances the stream; throws
            // EndOfStreamException when fewer than four bytes remain.
            return reader.ReadInt32();
        }

        internal static global::System.Windows.Input.Cursor GetCursor(global::System.Windows.FrameworkElement element, int key1, int key2) {
            return element.Cursor;
        }

        internal static void WriteDocumentStart(global::System.Xml.XmlWriter writer, int key1, int key2) {
            // Writes the XML declaration, so it must come before the root element is written.
            writer.WriteStartDocument();
        }

        internal static void SetDescription(global::System.Windows.Forms.FolderBrowserDialog dialog, string description, int key1, int key2) {
            dialog.Description = description;
        }
    }
}
