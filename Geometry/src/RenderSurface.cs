/*
 * A FrameworkElement that draws nothing itself: OnRender runs the base rendering, then hands the
 * DrawingContext to renderHandler when one is set. Static helpers read one matrix component and
 * close a writer.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    internal sealed class RenderSurface : FrameworkElement
    {
        private RenderContentHandler renderHandler;

        protected void RenderContent(DrawingContext drawingContext)
        {
            // With no handler set, the element renders empty.
            if (this.renderHandler != null)
            {
                this.renderHandler.Invoke(this, drawingContext);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            this.RenderContent(drawingContext);
        }

        internal static double SelectMatrixComponent(ref Matrix3D matrix, int key1, int key2)
        {
            // Picks M32 only when the XOR of the keys is 51, otherwise M11; for example 1 ^ 50 =
            // 51 gives M32.
            return (key2 ^ key1) == 51 ? matrix.M32 : matrix.M11;
        }

        internal static void CloseWriter(TextWriter writer, int key1, int key2)
        {
            writer.Close();
        }
    }
}
