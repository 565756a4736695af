/*
 * Draws a small diamond outline at a point, using one static four-vertex buffer and one static
 * scale shared by every instance. RaiseChanged allocates that buffer only while it is empty, and
 * ReleaseBuffer resets it so that the next RaiseChanged allocates it again. Because scale is
 * static, the first visible instance to see a new zoom rebuilds the buffer for all instances, and
 * the others then find scale already matches. Drawing translates to the point and scales by the
 * zoom, so the diamond keeps a constant screen size.
 */
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows;

namespace Geometry
{
    public class DiamondShape : ChartElement
    {
        public static int Size = 6;
        private static double scale = 1;
        public static BufferSlice VertexBuffer = default(BufferSlice);

        public DiamondShape(Point3D position, BufferManager context) : base(context)
        {
            isSuspended = true;
            color = OperationList.GetColor(902, 1016);
            AddPoint(position);
            RaiseChanged();
        }

        /// <summary>
        /// This only replaces the stored point and does not call Refresh or RaiseChanged, so the
        /// new position is picked up on the next draw.
        /// </summary>
        public void SetPosition(Point3D position)
        {
            points.Clear();
            points.Add(position);
        }

        protected override void RaiseChanged()
        {
            base.RaiseChanged();
            if (!VertexBuffer.IsEmpty)
            {
                return;
            }

            VertexBuffer = context.AllocateMesh(4, context.Device2().VertexFormat(), true);
            // Before any zoom change scale is 1, so halfSize equals Size, which is 6.
            double halfSize = Size / scale;
            context.UploadData<ColoredVertex>(VertexBuffer, BuildVertices(halfSize));
        }

        public override void Refresh()
        {
            base.Refresh();
            bounds = Layer3.ComputeBounds(660, 676);
        }

        protected override void OnInvalidated()
        {
        }

        private void UpdateBuffer()
        {
            scale = context.Device2().View().Zoom();
            // At zoom 3, halfSize is 2, and Scale(3) brings the corners back to 6 units from the
            // center.
            double halfSize = Size / scale;
            context.UploadIndexData<ColoredVertex>(VertexBuffer, BuildVertices(halfSize));
        }

        private ColoredVertex[] BuildVertices(double halfSize)
        {
            ColoredVertex[] vertices = new ColoredVertex[4];
            // These are the four corners on the axes: left, right, top and bottom.
            vertices[0] = new ColoredVertex(new Point3D(-halfSize, 0d, 0d), color);
            vertices[1] = new ColoredVertex(new Point3D(halfSize, 0d, 0d), color);
            vertices[2] = new ColoredVertex(new Point3D(0d, halfSize, 0d), color);
            vertices[3] = new ColoredVertex(new Point3D(0d, -halfSize, 0d), color);
            return vertices;
        }

        public static void ReleaseBuffer()
        {
            // This affects every DiamondShape, because the buffer is static.
            VertexBuffer.Reset();
        }

        protected override void OnBoundsChanged()
        {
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

            context.SetIndexData(VertexBuffer, context.Device2().LinePrimitive());
            context.Device2().PopMatrix();
        }
    }
}
