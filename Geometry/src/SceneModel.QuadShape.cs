/*
 * Turns four corner points into a filled quad made of two triangles, bound to the vertex buffer
 * context, plus an optional outline mesh. Finish builds the triangles and then calls
 * OnStateChanged, which rebuilds the outline whenever the shape is active. Bounds and later
 * updates go through the same face group.
 */
using System.Windows.Media.Media3D;


namespace Geometry
{
    public class SceneModel : ThemedControl
    {
        private FaceGroup faces;

        public SceneModel(string name, VertexBufferManager context)
            : base(name, context)
        {
            this.Style = ElementKind.Quad;
            this.faces = new FaceGroup();
        }
        public override bool Finish()
        {
            // First triangle uses corners 0, 1 and 2; the second uses 2, 3 and 0, so the two
            // triangles share the 0–2 diagonal and together cover the quad.
            Edge2 line = new Edge2();
            line.SetPoint1(Points[0]);
            line.SetPoint2(Points[1]);
            line.SetPoint3(Points[2]);
            line.Close();
            this.faces.Add(line);
            line = new Edge2();
            line.SetPoint1(Points[2]);
            line.SetPoint2(Points[3]);
            line.SetPoint3(Points[0]);
            line.Close();
            this.faces.Add(line);
            this.faces.IsVisible = true;
            this.faces.Color = CurrentColor;
            this.faces.Bind(Context, null);
            this.faces.BuildVertices();
            this.faces.IsDirty = false;
            HasMatrix = true;
            this.OnStateChanged();
            return true;
        }
        protected override void OnStateChanged()
        {
            // The old outline is dropped before any rebuild, so turning the shape inactive leaves
            // no outline behind.
            Context.RemoveMesh(Context2);
            if (IsActive)
            {
                Context2 = Context.CreatePointMesh(5, Context.Context().GetLineFormat(), false);
                // Points[0] is repeated as the fifth vertex so the strip returns to its start and
                // closes the outline, which matches the count of 5 passed above.
                Context.SetVertexData<ColoredVertex>(Context2, new ColoredVertex[] {
			new ColoredVertex(Points[0], BackgroundColor),
			new ColoredVertex(Points[1], BackgroundColor),
			new ColoredVertex(Points[2], BackgroundColor),
			new ColoredVertex(Points[3], BackgroundColor),
			new ColoredVertex(Points[0], BackgroundColor)});
            }
        }

        protected override System.Windows.Media.Media3D.Rect3D GetBounds3D()
        {
            return faces.GetBounds3D();
        }
        protected override void OnUpdated2()
        {
            faces.SyncWithOwner();
            if (IsActive)
            {
                Context.SetIndexRange(Context2, Context.Context().GetIndexCount());
            }
        }
    }
}
