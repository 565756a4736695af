using System;
using System.Windows.Controls.Primitives;
using SlimDX;

namespace Geometry
{
    /// <summary>
    /// The script panel of the main window: it tells its listeners when it has been refreshed.
    /// The static members are helpers the obfuscator moved here; their two trailing ints are
    /// ignored.
    /// </summary>
    public class TreeEditorView
    {
        private EventHandler changed;

        public void UpdateChangeHandler(EventHandler handler)
        {
            changed += handler;
        }

        public void Refresh()
        {
            if (changed != null)
                changed(this, EventArgs.Empty);
        }

        internal static double SignOf(double value, int key1, int key2)
        {
            return Math.Sign(value);
        }

        internal static double GetMaximum(RangeBase range, int key1, int key2)
        {
            return range.Maximum;
        }

        internal static Matrix CreateLookAt(Vector3 eye, Vector3 target, Vector3 up, int key1, int key2)
        {
            return Matrix.LookAtLH(eye, target, up);
        }
    }
}
