/*
 * Models a drawing item with an on/off state that runs a hook when it is switched on. It also
 * offers static helpers that wrap color, string format, infinity and print-page calls. SetEnabled
 * routes through UpdateState, which holds IsActive.
 */
using ICSharpCode.AvalonEdit.Document;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Windows.Media;

namespace Geometry
{
    public class ThemedControl : DrawingItem
    {
        public void SetEnabled(bool value) { UpdateState(value); }

        protected bool IsActive;

        protected ResourceHandle Context2;

        protected System.Windows.Media.Color BackgroundColor;

        public ThemedControl(string name, VertexBufferManager manager) : base(name, manager, true) { BackgroundColor = SubmitEventArgs.GetColor(777, 891); }

        protected void UpdateState(bool value)
        {
            // Only a real change acts, so passing the current value again does nothing.
            if (value != IsActive)
            {
                if (value)
                {
                    // Runs before IsActive is set, so an override still sees false; switching off
                    // calls no hook.
                    OnStateChanged();
                }
                IsActive = value;
            }
        }

        protected virtual void OnStateChanged() { }

        /// <summary>
        /// The key arguments do not affect the result here or in the helpers below.
        /// </summary>
        internal static byte ReadRed(ref System.Drawing.Color color, int key1, int key2)
        {
            return color.R;
        }

        internal static System.Drawing.StringFormat GetDefaultStringFormat(int key1, int key2)
        {
            return System.Drawing.StringFormat.GenericDefault;
        }

        internal static bool IsInfinite(double value, int key1, int key2)
        {
            return double.IsInfinity(value);
        }

        internal static void AttachPrintPage(PrintDocument document, PrintPageEventHandler handler, int key1, int key2)
        {
            // Each call adds another subscription, so attaching the same handler twice makes it
            // run twice per page.
            document.PrintPage += handler;
        }
    }
}
