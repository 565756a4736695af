/*
 * Draws a square handle at a point: a filled inner square and a surrounding outline, both stored
 * in one static nine-vertex buffer that all markers share. BuildVertices reads the current zoom
 * into the static scale, and OnInvalidated then derives the static, origin-centered baseBounds
 * from it, so that order matters in RaiseChanged and UpdateBuffer. GetBounds shifts baseBounds to
 * the marker's position. OnBoundsChanged allocates the buffer if it was released and rebuilds it
 * when the zoom changes. It then always draws the fill, and draws the outline only when the marker
 * is dirty or inactive.
 */
using System;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows;

namespace Geometry
{
    public class ShapeMarker : ChartElement
    {
        private static double scale = 1;

        /// <summary>
        /// When this is false, the outline is drawn even if the marker is not dirty.
        /// </summary>
        private bool active = true;
        private static BufferSlice buffer;

        /// <summary>
        /// Bounds
        /// </summary>
        private static Rect baseBounds;

        public static Color FillColor = Marker.ResolveColor(484, 409);

        public static Color AccentColor = Colors.Blue;

        public ShapeMarker(BufferManager context) : base(context)
        {
        }

        public ShapeMarker(Point3D position, BufferManager context) : base(context)
        {
            AddPoint(position);
            RaiseChanged();
        }

        public ShapeMarker(Point3D position, BufferManager context, object tag) : base(context)
        {
            this.tag = tag;
            AddPoint(position);
            RaiseChanged();
        }

        public static int BaseRadius()
        {
            return 3;
        }

        public Point3D GetPosition()
        {
            return points.GetFirst();
        }

        public void SetPosition(Point3D position)
        {
            // This assumes the marker already holds a point. Refresh then recalculates baseBounds.
            points[0] = position;
            Refresh();
        }

        public override Rect GetBounds()
        {
            Point3D position = points.GetFirst();
            // baseBounds is centered on the origin, so adding the position gives the rectangle in
            // world coordinates.
            bounds = Rect.Offset(baseBounds, position.X, position.Y);
            return bounds;
        }

        public void SetActive(bool active)
        {
            this.active = active;
        }

        public static void ReleaseBuffer()
        {
            buffer.Reset();
        }

        protected override void RaiseChanged()
        {
            base.RaiseChanged();
            // Only the first marker, or the first one after ReleaseBuffer, allocates the shared
            // buffer. Later markers just recompute the bounds.
            if (buffer.IsEmpty)
            {
                ColoredVertex[] vertices = BuildVertices();
                buffer = context.AllocateMesh(vertices.Length, context.Device2().VertexFormat(), true);
                context.UploadData<ColoredVertex>(buffer, vertices);
            }
            OnInvalidated();
        }

        public override void Refresh()
        {
            base.Refresh();
            OnInvalidated();
        }

        protected override void OnInvalidated()
        {
            // At zoom 1, inner is 3 and border is 1, giving (-4,-4) with size 8 by 8. At zoom 2
            // the result is (-2,-2) with size 4 by 4.
            double inner = BaseRadius() / scale;
            double border = 1d / scale;
            baseBounds = new Rect(-(inner + border), -(inner + border), 2d * (inner + border), 2d * (inner + border));
        }

        private void UpdateBuffer()
        {
            context.UploadIndexData<ColoredVertex>(buffer, BuildVertices());
            OnInvalidated();
        }

        private ColoredVertex[] BuildVertices()
        {
            // Setting scale here means OnBoundsChanged stops rebuilding until the zoom changes
            // again.
            scale = context.Device2().View().Zoom();
            double inner = BaseRadius() / scale;
            // The outline sits 2 units outside the fill, so at zoom 1 the fill is at 3 and the
            // outline at 5.
            double outer = (BaseRadius() + 2) / scale;

            ColoredVertex[] vertices = new ColoredVertex[9];
            vertices[0] = new ColoredVertex(new Point3D(-inner, inner, 0d), FillColor);
            vertices[1] = new ColoredVertex(new Point3D(-inner, -inner, 0d), FillColor);
            vertices[2] = new ColoredVertex(new Point3D(inner, inner, 0d), FillColor);
            vertices[3] = new ColoredVertex(new Point3D(inner, -inner, 0d), FillColor);
            // Vertex 8 repeats vertex 4, which closes the outline ring.
            vertices[4] = new ColoredVertex(new Point3D(-outer, -outer, 0d), AccentColor);
            vertices[5] = new ColoredVertex(new Point3D(-outer, outer, 0d), AccentColor);
            vertices[6] = new ColoredVertex(new Point3D(outer, outer, 0d), AccentColor);
            vertices[7] = new ColoredVertex(new Point3D(outer, -outer, 0d), AccentColor);
            vertices[8] = new ColoredVertex(new Point3D(-outer, -outer, 0d), AccentColor);
            return vertices;
        }

        protected override void OnBoundsChanged()
        {
            if (buffer.IsEmpty)
            {
                RaiseChanged();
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

            // The fill range starts at vertex 0, the inner square. The outline range below starts
            // at vertex 4, the outer ring.
            context.SetVertexRange(buffer, context.Device2().FillPrimitive(), 0, 2);
            if (isDirty || !active)
            {
                context.SetVertexRange(buffer, context.Device2().OutlinePrimitive(), 4, 4);
            }

            context.Device2().PopMatrix();
        }

        public override bool ContainsPoint(Point3D point)
        {
            // An exact match on the position counts as a hit. Otherwise the test uses the bounds
            // field as last assigned, which GetBounds refreshes from the current position.
            if (point == GetPosition())
            {
                return true;
            }
            return bounds.Contains(point.X, point.Y);
        }
    }
}
