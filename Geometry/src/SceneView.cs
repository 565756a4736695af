/*
 * Builds a four-point quad as two triangles in a layer, with an optional five-vertex line strip
 * tracing its outline. Finish fills the layer from Points, then calls OnStateChanged, which
 * rebuilds the outline buffer. OnUpdate renders the layer and, when enabled, draws the outline.
 * Bounds come from the layer alone.
 */
using System.Windows.Media.Media3D;
using SlimDX;
using System.Windows.Controls.Primitives;

namespace Geometry
{
    public partial class SceneView : ColorSwatch
    {
        Layer2 layer;
        public SceneView(string name, BufferManager bufferManager) : base(name, bufferManager)
        {
            this.Anchor = ShapeKind.Quad;
            this.layer = new Layer2();
        }

        // The border loop is the quad's closed outline: closing it switches the loop on.
        public void SetClosed(bool value)
        {
            this.SetEnabled2(value);
        }

        public override bool Finish()
        {
            Facet A;

            // Triangles 0-1-2 and 2-3-0 share the diagonal 0-2, so together they cover the quad's
            // four corners.
            A = new Facet();
            A.SetVertexA(Points[0]);
            A.SetVertexB(Points[1]);
            A.SetVertexC(Points[2]);
            A.ComputeReference();
            this.layer.Add(A);

            A = new Facet();
            A.SetVertexA(Points[2]);
            A.SetVertexB(Points[3]);
            A.SetVertexC(Points[0]);
            A.ComputeReference();
            this.layer.Add(A);

            this.layer.SetDoubleSided(true);

            this.layer.SetColor(ActiveColor);
            this.layer.Attach(Style, null);
            this.layer.RebuildVertices();

            this.layer.SetIsDirty(false);
            Initialized = true;

            // Called here so the outline buffer is built from the same final points as the
            // triangles.
            OnStateChanged();

            return true;
        }

        override protected void OnStateChanged()
        {
            // The old buffer is released first on every call, so turning the loop off leaves no
            // outline mesh.
            Style.ReleaseMesh(context);
            if (isEnabled)
            {
                // Points[0] repeats as the fifth vertex, so the strip 0-1-2-3-0 draws four edges
                // and closes.
                context = Style.AllocateMesh(5, Style.Device2().GetVertexStride(), false);
                Style.UploadData(context, new ColoredVertex[]{
                    new ColoredVertex(Points[0], tintColor),
                    new ColoredVertex(Points[1], tintColor),
                    new ColoredVertex(Points[2], tintColor),
                    new ColoredVertex(Points[3], tintColor),
                    new ColoredVertex(Points[0], tintColor),
                });
            }
        }

        override protected Rect3D GetBounds3D2()
        {
            return layer.GetBounds();
        }

        override protected void OnUpdate()
        {
            this.layer.Render();
            if (isEnabled)
            {
                Style.SetIndexData(context, Style.Device2().GetLineStripTopology());
            }
        }
    }
}
