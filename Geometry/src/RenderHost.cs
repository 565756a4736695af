/*
 * Delegates its own drawing: OnRender lets the base class render first, then passes the
 * DrawingContext to a callback and skips that step when no callback is set.
 */
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
    internal sealed class RenderHost : FrameworkElement
    {
        private RenderCallback renderCallback;

        protected void DrawContent(DrawingContext drawingContext)
        {
            if (renderCallback != null) renderCallback(this, drawingContext);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            DrawContent(drawingContext);
        }
    }
}
