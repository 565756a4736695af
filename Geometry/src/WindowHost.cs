/*
 * Turns the inherited point list into triangle faces held in a FaceGroup, which then supplies the
 * element's bounds and follows the element's updates.
 */
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Drawing element built from triangles, three points per face
    /// </summary>
    public class WindowHost : DrawingItem
    {
        private FaceGroup faces;

        public WindowHost(string name, VertexBufferManager manager) : base(name, manager, true)
        {
            Style = ElementKind.Mesh;
            faces = new FaceGroup();
        }

        public override bool Finish()
        {
            // Consecutive triples form one face each: six points give one face from indices 0 to 2
            // and another from 3 to 5.
            for (int i = 0; i < Points.Count; i += 3)
            {
                Edge2 face = new Edge2();
                face.Point1 = Points[i];
                face.Point2 = Points[i + 1];
                face.Point3 = Points[i + 2];
                face.Update();
                faces.Add(face);
            }

            // The group takes its visibility and color first, is bound to the element's context,
            // has its vertices built, and is then flagged dirty.
            faces.IsVisible = true;
            faces.Color = CurrentColor;
            faces.Bind(Context, null);
            faces.BuildVertices();
            faces.IsDirty = true;
            HasMatrix = true;
            return true;
        }

        protected override Rect3D GetBounds3D()
        {
            return faces.GetBounds3D();
        }

        protected override void OnUpdated2()
        {
            // Passes the element's update on to the face group.
            faces.SyncWithOwner();
        }
    }
}
