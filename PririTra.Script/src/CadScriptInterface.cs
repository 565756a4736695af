using System.Globalization;
using System.IO.Ports;
using System.Windows.Controls;
using System.Windows.Threading;
using Geometry;

namespace PririTra.Script
{
    /**
     * The drawing as the scripts see it; the main window keeps it in step with the document.
     */
    public class CadScriptInterface
    {
        private object document;

        private UndoManager undo;

        /// <summary>
        /// How many shapes the scripts have added since the last Reset.
        /// </summary>
        public int count;

        public CadScriptInterface(object document, UndoManager undo)
        {
            this.document = document;
            this.undo = undo;
        }

        /// <summary>
        /// True while the document is a draft.
        /// </summary>
        public bool Draft { get; set; }

        /// <summary>
        /// The 3-D view the scripts draw into.
        /// </summary>
        public object Cad3D { get; set; }

        /// <summary>
        /// The script collection this interface is handed to.
        /// </summary>
        public object Scripts { get; set; }

        /// <summary>
        /// Forgets what the scripts added, after the document changed under them.
        /// </summary>
        public void Reset()
        {
            count = 0;
        }

        internal static string TrimText(string text, int key1, int key2)
        {
            return text.Trim();
        }

        internal static object GetContent(Button button, int key1, int key2)
        {
            return button.Content;
        }

        internal static object GetValue(Button button, int key1, int key2)
        {
            return button.Content;
        }

        internal static string FormatText(string format, float value, int key1, int key2)
        {
            return value.ToString(format, CultureInfo.InvariantCulture);
        }

        internal static string FormatText(string format, object value, int key1, int key2)
        {
            return string.Format(CultureInfo.InvariantCulture, format, value);
        }

        internal static void SetFrameContinue(DispatcherFrame frame, bool value, int key1, int key2)
        {
            frame.Continue = value;
        }

        internal static void SetStopBits(SerialPort port, StopBits stopBits, int key1, int key2)
        {
            port.StopBits = stopBits;
        }
    }
}
