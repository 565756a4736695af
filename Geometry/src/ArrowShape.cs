/*
 * Draws a filled triangular arrowhead at the first point of a two-point element, turned to face
 * along the bearing from the first point to the second. Triangle buffers are shared between
 * instances through three static lists, keyed by color, so each distinct color gets one buffer.
 * RaiseChanged works out the bounds and angle and allocates a buffer the first time a color
 * appears. OnBoundsChanged finds the buffer for the color, rebuilds it if the zoom has changed,
 * and draws it under a rotate, translate and scale transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows;

namespace Geometry
{
    /// <summary>
    /// Sub Arrow Class
    /// </summary>
    public class ArrowShape : ChartElement
    {
        private double angle;
        private double halfSize;
        /// <summary>
        /// These three lists run in parallel: index i in each one refers to the same color's buffer
        /// and the zoom it was built at, so they must be added to and cleared together.
        /// </summary>
        private static List<BufferSlice> buffers = new List<BufferSlice>();
        private static List<Color> bufferColors = new List<Color>();
        private static List<double> bufferScales = new List<double>();

        public static int SideCount()
        {
            return 4;
        }

        public static void ClearCache()
        {
            bufferColors.Clear();
            buffers.Clear();
            bufferScales.Clear();
        }

        public ArrowShape(BufferManager context) : base(context)
        {
        }

        public ArrowShape(Point3D start, Point3D end, Color color, BufferManager context) : base(context)
        {
            this.color = color;
            AddPoint(start);
            AddPoint(end);
            RaiseChanged();
        }

        protected override void RaiseChanged()
        {
            base.RaiseChanged();
            Point3D position = points.GetFirst();
            // With SideCount 4, size is 6 divided by the zoom. At zoom 2, size is 3, so the bounds
            // start at (x-4, y-4) and are 8 units wide and high.
            double size = (SideCount() + 2) / context.Device2().View().Zoom();
            bounds = new Rect(position.X - size - 1d, position.Y - size - 1d, 2d * size + 2d, 2d * size + 2d);

            angle = CurveGeometry.ToRadians(-Point3DExtensions.Bearing(points.GetFirst(), points.GetSecond()));
            // A color that already has a buffer reuses it, so no new mesh is allocated for a
            // second arrow of the same color.
            if (bufferColors.Contains(color))
            {
                return;
            }

            BufferSlice slice = context.AllocateMesh(3, context.Device2().VertexFormat(), true);
            context.UploadData<ColoredVertex>(slice, BuildVertices());
            buffers.Add(slice);
            bufferColors.Add(color);
            bufferScales.Add(context.Device2().View().Zoom());
        }

        public override void Refresh()
        {
            base.Refresh();
        }

        protected override void OnInvalidated()
        {
        }

        private void UpdateBuffer()
        {
            // This is only reached from OnBoundsChanged after the index has been checked against
            // -1. The rebuild changes the buffer shared by every arrow of this color.
            int index = bufferColors.IndexOf(color);
            BufferSlice slice = buffers[index];
            bufferScales[index] = context.Device2().View().Zoom();
            context.UploadIndexData<ColoredVertex>(slice, BuildVertices());
        }

        private ColoredVertex[] BuildVertices()
        {
            // halfSize is 4 divided by the zoom. At zoom 2 the triangle is (-2,2), (2,0), (-2,-2),
            // with its tip on +X, and the rotation by angle then turns it.
            halfSize = SideCount() / context.Device2().View().Zoom();
            ColoredVertex[] vertices = new ColoredVertex[3];
            vertices[0] = new ColoredVertex(new Point3D(-halfSize, halfSize, 0d), color);
            vertices[1] = new ColoredVertex(new Point3D(halfSize, 0d, 0d), color);
            vertices[2] = new ColoredVertex(new Point3D(-halfSize, -halfSize, 0d), color);
            return vertices;
        }

        protected override void OnBoundsChanged()
        {
            int index = bufferColors.IndexOf(color);
            // ClearCache can empty the lists while arrows still exist. In that case the buffer is
            // rebuilt here, and nothing is drawn on this pass.
            if (index == -1)
            {
                RaiseChanged();
                return;
            }

            if (bufferScales[index] != context.Device2().View().Zoom())
            {
                UpdateBuffer();
            }

            BufferSlice slice = buffers[index];
            Point3D position = points.GetFirst();
            context.Device2().PushMatrix();
            context.Device2().LoadIdentity();
            context.Device2().Rotate(0d, 0d, 1d, angle);
            context.Device2().Translate(position);
            context.Device2().Translate(context.Device2().View().Center());
            context.Device2().Scale(context.Device2().View().Zoom(), context.Device2().View().Zoom(), 0d);
            context.Device2().ApplyTransform();

            context.SetIndexData(slice, context.Device2().FillPrimitive());
            context.Device2().PopMatrix();
        }
    }
}
