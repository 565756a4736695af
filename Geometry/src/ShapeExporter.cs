/*
 * Groups the shape's points into consecutive triples, makes a triangle face from each with its
 * normal recomputed, and adds them to one render batch owned by the shape. Commit then sets the
 * batch filled in the shape's fill color, attaches it to the shape's context, rebuilds its buffers
 * and shows it. Bounds and invalidation go to that same batch, so they cover only faces added by
 * Commit.
 */
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class ShapeExporter : Shape2
    {
        private RenderBatch batch;

        public ShapeExporter(string name, GeometryManager manager) : base(name, manager, true)
        {
            LayoutState = ShapeKind.TriangleMesh;
            batch = new RenderBatch();
        }

        public override bool Commit()
        {
            MeshFace face;
            // Points past the last full triple are skipped; for example, 7 points give faces from
            // points 0–2 and 3–5, and point 6 is dropped.
            for (int i = 0; i + 2 < Points.Count; i = i + 3)
            {
                face = new MeshFace();
                face.VertexA = Points[i];
                face.VertexB = Points[i + 1];
                face.VertexC = Points[i + 2];
                face.UpdateNormal();
                batch.Add(face);
            }

            batch.SetFilled(true);
            batch.SetColor(FillColor);
            batch.Attach(Context, null);
            batch.RebuildBuffers();

            batch.SetVisible(true);

            Enabled = true;
            return true;
        }

        protected override Rect3D GetBounds3D()
        {
            return batch.ComputeBounds();
        }

        protected override void OnInvalidate()
        {
            batch.UpdateBuffer();
        }

        internal static string GetFontName(System.Drawing.Font font, int key1, int key2)
        {
            return font.Name;
        }

        internal static IInputElement HitTest(UIElement element, Point point, int key1, int key2)
        {
            return element.InputHitTest(point);
        }
    }
}
