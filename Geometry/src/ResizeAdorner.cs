/*
 * Draws a square resize handle at one origin point: a filled inner square, plus an outline that is
 * shown when the handle is active or when `outlineOnlyWhenActive` is false. Every instance shares
 * one static vertex buffer (`sharedSlot`), one static `zoom` and one static `baseBounds`
 * rectangle. The buffer is created on the first `OnStateChanged` and re-uploaded by `OnUpdated`
 * whenever the camera zoom changes. `baseBounds` is the handle's box centred on zero. `GetBounds`
 * shifts it to the origin, and `HitTest` tests against the shifted result. Sizes are built at
 * 1/zoom and scaled back by zoom, so the handle keeps its on-screen size.
 */
using System;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
    public class ResizeAdorner : ViewBase2
    {
        /// <summary>
        /// Zoom the shared buffer and `baseBounds` were last computed for; shared by all instances,
        /// so one rebuild serves them all.
        /// </summary>
        private static double zoom;

        /// <summary>
        /// When true, the outline is drawn only while the handle is active; `SetNeedsUpdate` sets
        /// it.
        /// </summary>
        private bool outlineOnlyWhenActive;
        private static BufferSlot sharedSlot;
        /// <summary>
        /// Handle box centred on (0,0), recomputed by `OnInvalidated`; `GetBounds` offsets it to
        /// each instance's origin.
        /// </summary>
        private static Rect baseBounds;

        public static Color CornerColor;

        public static Color EdgeColor;

        public static int BaseSize()
        {
            return 3;
        }

        public Point3D Origin()
        {
            return Points.First();
        }

        public void SetOrigin(Point3D origin)
        {
            // Replaces the origin in place and refreshes, which recomputes `baseBounds`.
            this.Points[0] = origin;
            Refresh();
        }

        public override Rect GetBounds()
        {
            Point3D originX = Points.First();
            Point3D originY = Points.First();
            // The stored `Bounds` is what `HitTest` reads, so it reflects the origin as of the
            // last call here.
            Bounds = Rect.Offset(ResizeAdorner.baseBounds, CoordinateReader.ReadPointX(ref originX, 866, 773), MainWindow.ReadPointY(ref originY, 828, 786));
            return Bounds;
        }

        public void SetNeedsUpdate(bool value)
        {
            this.outlineOnlyWhenActive = value;
        }

        public static void ClearSharedGroup()
        {
            // Once the slot reports empty, the next `OnUpdated` or `OnStateChanged` recreates and
            // re-uploads it.
            ResizeAdorner.sharedSlot.Reset();
        }

        static ResizeAdorner()
        {
            ResizeAdorner.zoom = 1.0;
            ResizeAdorner.baseBounds = default(System.Windows.Rect);
            ResizeAdorner.CornerColor = PlotSeries.PickColor(279, 256);
            ResizeAdorner.EdgeColor = System.Windows.Media.Colors.Blue;
        }

        public ResizeAdorner(GeometryManager manager)
            : base(manager)
        {
            this.outlineOnlyWhenActive = true;
        }

        public ResizeAdorner(Point3D origin, GeometryManager manager)
            : base(manager)
        {
            outlineOnlyWhenActive = true;
            this.AddPoint(origin);
            OnStateChanged();
        }

        public ResizeAdorner(Point3D origin, GeometryManager manager, object tag)
            : base(manager)
        {
            this.outlineOnlyWhenActive = true;
            this.Tag = tag;
            this.AddPoint(origin);
            OnStateChanged();
        }

        protected override void OnStateChanged()
        {
            ColoredVertex[] vertices;
            base.OnStateChanged();
            // Only the first instance to reach here creates the buffer; the vertex count comes
            // from `CreateVertices`, currently 9.
            if (ResizeAdorner.sharedSlot.IsEmpty())
            {
                vertices = CreateVertices();
                ResizeAdorner.sharedSlot = Context.CreateVertexSegment(vertices.Length, Context.Device().VertexFormat(), true);
                Context.UploadData<ColoredVertex>(ResizeAdorner.sharedSlot, vertices);
            }
            // Recomputes `baseBounds` for the current static zoom.
            OnInvalidated();
        }

        public override void Refresh()
        {
            base.Refresh();
            OnInvalidated();
        }

        protected override void OnInvalidated()
        {
            // Example: at zoom 2, border is 0.5 and size is 1.5, so `baseBounds` runs from (-2,-2)
            // with width and height 4.
            double border = 1.0 / ResizeAdorner.zoom;
            double size = ResizeAdorner.BaseSize() / ResizeAdorner.zoom;
            ResizeAdorner.baseBounds = new System.Windows.Rect(-(size + border), -(size + border), 2.0 * (size + border), 2.0 * (size + border));
        }

        private void RebuildVertices()
        {
            Context.UploadNonEmpty<ColoredVertex>(ResizeAdorner.sharedSlot, CreateVertices());
            OnInvalidated();
        }

        private ColoredVertex[] CreateVertices()
        {
            // Sets the shared zoom as a side effect, so every caller that builds vertices also
            // updates the value `OnUpdated` compares against.
            ResizeAdorner.zoom = Context.Device().Camera().Zoom();
            // Inner square half-side is 3 / zoom; outline half-side is 5 / zoom.
            double inner = ResizeAdorner.BaseSize() / ResizeAdorner.zoom;
            double outer = (ResizeAdorner.BaseSize() + 2) / ResizeAdorner.zoom;
            // Vertices 0-3 are the corner-coloured square in strip order. Vertices 4-8 trace the
            // edge-coloured outline, and the last vertex repeats the first so the line strip
            // closes.
            return new ColoredVertex[]
            {
            new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-inner, inner, 0.0), ResizeAdorner.CornerColor),
            new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-inner, -inner, 0.0), ResizeAdorner.CornerColor),
            new ColoredVertex(new System.Windows.Media.Media3D.Point3D(inner, inner, 0.0), ResizeAdorner.CornerColor),
            new ColoredVertex(new System.Windows.Media.Media3D.Point3D(inner, -inner, 0.0), ResizeAdorner.CornerColor),
            new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-outer, -outer, 0.0), EdgeColor),
            new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-outer, outer, 0.0), EdgeColor),
            new ColoredVertex(new System.Windows.Media.Media3D.Point3D(outer, outer, 0.0), EdgeColor),
            new ColoredVertex(new System.Windows.Media.Media3D.Point3D(outer, -outer, 0.0), EdgeColor),
            new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-outer, -outer, 0.0), EdgeColor)
            };
        }

        protected override void OnUpdated()
        {
            // Recreates the shared buffer if it was reset, before it is used below.
            if (ResizeAdorner.sharedSlot.IsEmpty())
            {
                OnStateChanged();
            }
            if (ResizeAdorner.zoom != Context.Device().Camera().Zoom())
            {
                RebuildVertices();
            }
            Point3D origin = Points.First();
            Context.Device().PushTransform();
            Context.Device().ResetTransform();
            Context.Device().Translate(origin);
            Context.Device().Translate(Context.Device().Camera().Pan());
            // Scaling by the shared zoom cancels the 1/zoom in the vertices.
            Context.Device().Scale(ResizeAdorner.zoom, ResizeAdorner.zoom, 0.0);
            Context.Device().ApplyTransform();
            if (IsActive || !this.outlineOnlyWhenActive)
            {
                // Starting at vertex 0, 2 matches the two triangles of the four-vertex strip,
                // which make the filled square.
                Context.SetOffsetRange(ResizeAdorner.sharedSlot, Context.Device().TriangleStrip(), 0, 2);
                // Starting at vertex 4, 4 matches the four sides of the five-vertex closed
                // outline.
                Context.SetOffsetRange(ResizeAdorner.sharedSlot, Context.Device().LineStrip(), 4, 4);
            }
            else
            {
                Context.SetOffsetRange(ResizeAdorner.sharedSlot, Context.Device().TriangleStrip(), 0, 2);
            }
            Context.Device().PopTransform();
        }

        public override bool HitTest(Point3D point)
        {
            // Hits on the exact origin or anywhere inside the stored `Bounds`; x is read through
            // `CoordinateReader` and y directly.
            return ScriptEditorControl.ArePointsEqual(point, Origin(), 434, 478) || this.Bounds.Contains(CoordinateReader.ReadPointX(ref point, 640, 743), point.Y);
        }
    }
}
