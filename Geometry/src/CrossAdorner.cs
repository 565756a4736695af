/*
 * Draws a fixed-size crosshair on a single point: one horizontal and one vertical line, held in
 * the vertex buffer `Resources`. The buffer is created once in `OnStateChanged`. `OnUpdated`
 * rebuilds it whenever the camera zoom differs from the cached `zoom`. Vertex coordinates are
 * divided by the zoom and the draw transform scales them back up by it, so the cross keeps the
 * same on-screen size at any zoom. The static helpers at the end stand apart from the drawing and
 * work only on their arguments.
 */
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using System.Windows;

namespace Geometry
{
    public class CrossAdorner : ViewBase2
    {
        /// <summary>
        /// Camera zoom the vertex buffer was last built for; it starts at 1.0, so the first
        /// `OnUpdated` rebuilds the buffer whenever the camera is at another zoom.
        /// </summary>
        private double zoom;

        public CrossAdorner(GeometryManager manager)
            : base(manager)
        {
            this.zoom = 1.0;
            this.Tint = ColorConverter.GetColor(866, 769);
            this.IsLocked = true;
            // The point list is emptied before the one anchor is added, so `Points.First()` in
            // `OnUpdated` is always this origin.
            Points.Clear();
            this.AddPoint(new Point3D(0.0, 0.0, 0.0));
            OnStateChanged();
        }

        protected override void OnStateChanged()
        {
            base.OnStateChanged();
            Points.First();
            if (Resources.IsEmpty())
            {
                // Four vertices: indices 0-1 form the horizontal line and 2-3 the vertical one,
                // drawn later as a line list.
                Resources = Context.CreateVertexSegment(4, Context.Device().VertexFormat(), true);
                // Example: viewport width 800 at zoom 1 gives halfWidth 8,000,000, so each arm
                // runs far past any visible edge.
                double halfWidth = Context.Device().ViewportWidth() * 10000.0 / this.zoom;
                double halfHeight = Context.Device().ViewportHeight() * 10000.0 / this.zoom;
                Context.UploadData<ColoredVertex>(Resources, new ColoredVertex[]
                {
                new ColoredVertex(new Point3D(-halfWidth, 0.0, 0.0), Tint),
                new ColoredVertex(new Point3D(halfWidth, 0.0, 0.0), Tint),
                new ColoredVertex(new Point3D(0.0, halfHeight, 0.0), Tint),
                new ColoredVertex(new Point3D(0.0, -halfHeight, 0.0), Tint)
                });
            }
        }

        public override void Refresh()
        {
            base.Refresh();
            Bounds = PointCloudReader.CreateEmptyRect(828, 865);
        }

        protected override void OnInvalidated()
        {

        }

        private void RebuildVertices()
        {
            // Caches the current zoom first, so the comparison in `OnUpdated` matches until the
            // camera zooms again.
            zoom = Context.Device().Camera().Zoom();
            double halfWidth = Context.Device().ViewportWidth() * 10000.0 / this.zoom;
            double halfHeight = Context.Device().ViewportHeight() * 10000.0 / this.zoom;
            // Reuses the existing buffer rather than creating a new one; the four vertices keep
            // the same order as in `OnStateChanged`.
            Context.UploadNonEmpty<ColoredVertex>(Resources, new ColoredVertex[]
            {
            new ColoredVertex(new Point3D(-halfWidth, 0.0, 0.0), Tint),
            new ColoredVertex(new Point3D(halfWidth, 0.0, 0.0), Tint),
            new ColoredVertex(new Point3D(0.0, halfHeight, 0.0), Tint),
            new ColoredVertex(new Point3D(0.0, -halfHeight, 0.0), Tint)
            });
        }

        protected override void OnUpdated()
        {
            if (IsVisible)
            {
                // Exact comparison of doubles: any change in camera zoom triggers a re-upload.
                if (this.zoom != Context.Device().Camera().Zoom())
                {
                    RebuildVertices();
                }
                Point3D center = Points.First();
                Context.Device().PushTransform();
                Context.Device().ResetTransform();
                // Moves to the anchor point, then offsets by the camera pan.
                Context.Device().Translate(center);
                Context.Device().Translate(Context.Device().Camera().Pan());
                // Scaling by `zoom` cancels the 1/zoom built into the vertices, which keeps the
                // cross at a constant size; z is scaled to 0.
                Context.Device().Scale(this.zoom, this.zoom, 0.0);
                Context.Device().ApplyTransform();
                Context.SetTopology(Resources, Context.Device().LineList());
                // Restores the transform pushed above, so later adorners draw with the caller's
                // transform.
                Context.Device().PopTransform();
            }
        }
        internal static void SetSelectionStart(TextBox textBox, int start, int key1, int key2)
        {
            textBox.SelectionStart = start;
        }

        internal static void ClearIfMatch(System.Collections.CollectionBase collection, int key1, int key2)
        {
            collection.Clear();
        }

        internal static double GetThicknessSide(ref Thickness thickness, int key1, int key2)
        {
            // The side is picked by the XOR of the two keys. For example, key1 1 and key2 32 give
            // 33, which returns Top, and any result other than 33, 34 or 35 returns Left.
            switch (key2 ^ key1)
            {
                case 33:
                    return thickness.Top;
                case 34:
                    return thickness.Right;
                case 35:
                    return thickness.Bottom;
                default:
                    return thickness.Left;
            }
        }
    }
}
