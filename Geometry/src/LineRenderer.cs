/*
 * Base line renderer whose defaults draw nothing, report a thickness of 1 and ignore thickness
 * changes; subclasses override DrawPrimitives, the thickness methods and Dispose. Draw builds the
 * transform from two host matrices and passes points, transform and colour to DrawPrimitives, so a
 * subclass can draw without reading the host itself.
 */
using System;
using SlimDX;
using Win32Api;
using SlimDX.Direct3D9;
using System.Windows;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Windows.Interop;

namespace Geometry {
    public class LineRenderer: IDisposable {
        D3DFontHost host;

        public virtual double Thickness() {
            return 1;
        }

        public virtual void SetThickness(double thickness) {
        }

        public LineRenderer(D3DFontHost host) {
            this.host = host;
        }

        public virtual void Dispose() {
        }

        public virtual void DrawPrimitives(Vector3[] points, Matrix transform, SlimDX.Color4 color) {
        }

        public void Draw(Vector3[] points, SlimDX.Color4 color) {
            // SlimDX matrices use row vectors, so the first matrix's transform is applied before
            // the second's.
            Matrix transform = Matrix.Multiply(this.host.ႨႨႥ(), this.host.ႨႨႣ());
            this.DrawPrimitives(points, transform, color);
        }
        #region
        internal static System.Drawing.Region[] MeasureCharacterRegions(System.Drawing.Graphics graphics, string text, System.Drawing.Font font, System.Drawing.RectangleF layout, System.Drawing.StringFormat format, int key1, int key2) {
            // Returns one region for each character range set on the format, and an empty array
            // when no ranges are set.
            return graphics.MeasureCharacterRanges(text, font, layout, format);
        }

        internal static System.String ReadText(System.IO.BinaryReader reader, int key1, int key2) {
            // Reads a string prefixed with its 7-bit encoded byte length, and throws
            // EndOfStreamException if the stream ends early.
            return reader.ReadString();
        }

        internal static void InvalidateRegion(System.Windows.Forms.Control control, System.Drawing.Rectangle area, int key1, int key2) {
            control.Invalidate(area);
        }

        internal static bool RectsDiffer(System.Windows.Rect first, System.Windows.Rect second, int key1, int key2) {
            return first != second;
        }

        internal static void SetMinWidth(System.Windows.FrameworkElement element, System.Double width, int key1, int key2) {
            element.MinWidth = width;
        }

        internal static void ReleaseDeviceContext(System.Drawing.Graphics graphics, IntPtr hdc, int key1, int key2) {
            // Must be paired with an earlier GetHdc on the same Graphics, which can't be drawn on
            // until the handle is released.
            graphics.ReleaseHdc(hdc);
        }
        #endregion
    }
}
