/*
 * Draws antialiased lines through a Direct3D 9 Line object, maps the base class's thickness calls
 * onto the line's width, and skips drawing and disposal once the line has been released.
 */
using System;
using SlimDX;
using Win32Api;
using SlimDX.Direct3D9;

namespace Geometry {
    public class D3dLineRenderer: LineRenderer {
        D3DDevice device;
        Line line;

        public override double Thickness() {
            return this.line.Width;
        }

        public override void SetThickness(double thickness) {
            // Width is a float, so the double thickness loses precision when stored.
            this.line.Width = (float)thickness;
        }

        public D3dLineRenderer(D3DFontHost host): base(host) {
            // Throws InvalidCastException unless the host is a D3DDevice.
            this.device = (D3DDevice)host;
            this.line = new Line(this.device.GetWidth());
            this.line.Antialias = true;
            this.line.GLLines = true;
        }

        public override void Dispose() {
            if (this.line == null) {
            } else {
                Gdi.Ⴓ(this.line, 335, 266);
            }

            // Clearing the field makes later Dispose calls and DrawPrimitives calls do nothing.
            this.line = null;
        }

        public override void DrawPrimitives(Vector3[] points, Matrix transform, SlimDX.Color4 color) {
            if (this.line == null) {
            } else {
                ColorFactory.Ⴐ(this.line, points, transform, color, 523, 551);
            }
        }
        #region
        /// <summary>
        /// The angle is in radians.
        /// </summary>
        internal static double Tangent(double angle, int key1, int key2) {
            return Math.Tan(angle);
        }
        #endregion
    }
}
