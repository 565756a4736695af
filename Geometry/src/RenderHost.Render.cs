/*
 * RenderHost draws by passing WPF's OnRender drawing context to an optional callback that outside
 * code supplies.
 */
using System.Windows;
using System.Windows.Media;


namespace Geometry
{
    sealed partial class RenderHost: FrameworkElement
    {
        RenderCallback renderCallback;
        
        
        protected void RenderCore(DrawingContext drawingContext)
        {
            // When no callback is set, nothing extra is drawn.
            if (renderCallback != null)
            {
                renderCallback(this, drawingContext);
            }
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            RenderCore(drawingContext);
        }
    }
}
