using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The page outline as the item-based canvases show it: a GridPattern sheet on the canvas's
    /// vertex buffers, with the page's frame colour, margins and oriented size. Moved over from
    /// the other version's copy of this class (PrintSettings.cs), where the sheet was drawn the
    /// same way.
    /// </summary>
    public partial class PrintSettings
    {
        GridPattern drawing;
        VertexBufferManager canvas;

        /// <summary>
        /// Rebuilds the outline only when a different canvas is assigned; setting null removes the
        /// current outline.
        /// </summary>
        public VertexBufferManager Canvas {
            set {
                if (canvas != value) {
                    canvas = value;
                    UpdateDrawing();
                }
            }
        }

        /// <summary>
        /// Always rebuilds from scratch so the outline reflects the current colour, origin and
        /// effective size.
        /// </summary>
        private void UpdateDrawing() {
            if (canvas == null) {
                ReleaseSheet();
                return;
            }

            // The old outline is disposed first so only one is ever held per settings object.
            if (drawing != null)
                ReleaseSheet();

            this.drawing = new GridPattern(canvas);

            // All properties are set before Activate so the outline is shown with its final
            // values.
            this.drawing.Color(this.frameColor);
            this.drawing.Anchor = new Point3D(this.marginX, this.marginY, 0);

            this.drawing.Width = this.OrientedWidth;
            this.drawing.Height = this.OrientedHeight;
            this.drawing.Activate();
        }

        private void ReleaseSheet() {
            if (drawing != null) {
                drawing.Dispose();
                drawing = null;
            }
        }
    }
}
