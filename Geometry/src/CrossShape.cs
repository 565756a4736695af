/*
 * Draws a crosshair as two very long line arms through one point, stored as four vertices in this
 * instance's own buffer. The constructor suspends the element, sets the single point to the origin
 * and calls RaiseChanged, which allocates the buffer once. OnBoundsChanged rebuilds the vertices
 * whenever the view zoom differs from the stored scale, then draws them translated to the point
 * and scaled by that zoom. The vertices are divided by the zoom and then scaled back up, so the
 * arms keep the same on-screen length.
 */
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows;

namespace Geometry
{
    public partial class CrossShape : ChartElement
    {
        private double scale = 1d;

        public CrossShape(BufferManager context) : base(context)
        {
            color = OperationList.GetColor(535, 617);
            isSuspended = true;
            points.Clear();
            AddPoint(new Point3D(0d, 0d, 0d));
            RaiseChanged();
        }

        protected override void RaiseChanged()
        {
            base.RaiseChanged();
            if (!resources.IsEmpty)
            {
                return;
            }

            resources = context.AllocateMesh(4, context.Device2().VertexFormat(), true);
            // At construction scale is still 1. If the zoom is not 1, the first OnBoundsChanged
            // rebuilds the buffer. For example, width 800 gives a half width of 8,000,000.
            double halfWidth = context.Device2().Width * 10000 / scale;
            double halfHeight = context.Device2().Height * 10000 / scale;
            context.UploadData<ColoredVertex>(resources, BuildVertices(halfWidth, halfHeight));
        }

        public override void Refresh()
        {
            base.Refresh();
            bounds = Layer3.ComputeBounds(973, 1021);
        }

        protected override void OnInvalidated()
        {
        }

        private void UpdateBuffer()
        {
            scale = context.Device2().View().Zoom();
            // At zoom 4 the half width becomes 2,000,000, and Scale(4) maps it back to 8,000,000.
            double halfWidth = context.Device2().Width * 10000 / scale;
            double halfHeight = context.Device2().Height * 10000 / scale;
            context.UploadIndexData<ColoredVertex>(resources, BuildVertices(halfWidth, halfHeight));
        }

        private ColoredVertex[] BuildVertices(double halfWidth, double halfHeight)
        {
            ColoredVertex[] vertices = new ColoredVertex[4];
            // Vertices 0 and 1 form the horizontal arm, and vertices 2 and 3 form the vertical
            // arm.
            vertices[0] = new ColoredVertex(new Point3D(-halfWidth, 0d, 0d), color);
            vertices[1] = new ColoredVertex(new Point3D(halfWidth, 0d, 0d), color);
            vertices[2] = new ColoredVertex(new Point3D(0d, halfHeight, 0d), color);
            vertices[3] = new ColoredVertex(new Point3D(0d, -halfHeight, 0d), color);
            return vertices;
        }

        protected override void OnBoundsChanged()
        {
            // A hidden cross neither rebuilds nor draws, so its buffer can lag behind the zoom
            // until it is visible again.
            if (!isVisible)
            {
                return;
            }

            if (scale != context.Device2().View().Zoom())
            {
                UpdateBuffer();
            }

            Point3D position = points.GetFirst();
            context.Device2().PushMatrix();
            context.Device2().LoadIdentity();
            context.Device2().Translate(position);
            context.Device2().Translate(context.Device2().View().Center());
            context.Device2().Scale(scale, scale, 0d);
            context.Device2().ApplyTransform();

            context.SetIndexData(resources, context.Device2().LinePrimitive());
            context.Device2().PopMatrix();
        }
    }
}
