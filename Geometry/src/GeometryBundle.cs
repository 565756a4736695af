/*
 * Holds six corner positions and three texture coordinates as public fields. Its static helpers
 * each forward to a single framework call: filling a GDI+ rectangle, adding time spans, checking a
 * D3DImage front buffer, or queuing work on a dispatcher.
 */
namespace Geometry {
    using System;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Windows.Forms;
    using PdfSharp.Pdf;
    using SlimDX;
    using SlimDX.Direct3D9;
    using Color = System.Windows.Media.Color;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Win32Api;
    using PdfSharp.Pdf.Content;

    public class GeometryBundle {
        public Vector3 Corner1;
        public Vector3 Corner2;
        public Vector3 Corner3;
        public Vector3 Corner4;
        public Vector3 Corner5;
        public Vector3 Corner6;
        public Vector2 UvA;
        public Vector2 UvB;
        public Vector2 UvC;

        #region
        internal static void FillRectangle(System.Drawing.Graphics graphics, System.Drawing.Brush brush, int x, int y, int width, int height, int key1, int key2) {
            graphics.FillRectangle(brush, x, y, width, height);
        }

        internal static System.TimeSpan AddDurations(System.TimeSpan first, System.TimeSpan second, int key1, int key2) {
            // TimeSpan addition throws OverflowException when the sum exceeds TimeSpan's range.
            return first + second;
        }

        internal static bool IsFrontBufferReady(System.Windows.Interop.D3DImage image, int key1, int key2) {
            // Returns false while no Direct3D front buffer is available to present.
            return image.IsFrontBufferAvailable;
        }

        internal static System.Windows.Threading.DispatcherOperation InvokeAsync(System.Windows.Threading.Dispatcher dispatcher, System.Windows.Threading.DispatcherPriority priority, System.Delegate method, int key1, int key2) {
            // Returns at once; the delegate runs later on the dispatcher's thread at the given
            // priority, and the returned operation tracks its progress.
            return dispatcher.BeginInvoke(priority, method);
        }
        #endregion

    }
}
