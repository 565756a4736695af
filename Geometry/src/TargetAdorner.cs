/*
 * Draws a small fixed-size cross at one position, made of two short lines in a line list. One
 * static vertex buffer (`HandleGroup`) and one static zoom are shared by every instance. The
 * buffer is built once, with arms of half-length `Multiplier` / zoom. `OnUpdated` re-uploads it
 * whenever the camera zoom differs from the cached value, then translates to the position plus the
 * camera pan and scales by the zoom. The result is a constant on-screen cross of half-length
 * `Multiplier`.
 */
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Media;

namespace Geometry
{
    public class TargetAdorner : ViewBase2
    {
        /// <summary>
        /// Arm half-length before the zoom divide; with the default 6, each arm reaches 6 units
        /// from the centre on screen.
        /// </summary>
        public static int Multiplier;
        /// <summary>
        /// Zoom the shared buffer was last built for; one rebuild serves every instance.
        /// </summary>
        private static double zoom;

        /// <summary>
        /// Vertex buffer shared by all instances; it holds the colour of whichever instance last
        /// built it.
        /// </summary>
        public static BufferSlot HandleGroup;

        public void SetPosition(Point3D position)
        {
            // Writes the list directly, without a refresh or state change; the next `OnUpdated`
            // reads the new first point.
            Points.Clear();
            Points.Add(position);
        }

        public TargetAdorner(Point3D position, GeometryManager manager)
            : base(manager)
        {
            this.IsLocked = true;
            this.Tint = ColorConverter.GetColor(866, 769);
            this.AddPoint(position);
            OnStateChanged();
        }

        protected override void OnStateChanged()
        {
            base.OnStateChanged();
            Points.First();
            // Only the first instance creates the buffer. It uses the static zoom, which is 1.0
            // until a rebuild, so a different camera zoom is picked up on the first update.
            if (TargetAdorner.HandleGroup.IsEmpty())
            {
                TargetAdorner.HandleGroup = Context.CreateVertexSegment(4, Context.Device().VertexFormat(), true);
                // Example: `Multiplier` 6 at zoom 2 gives halfSize 3, which the zoom scale in
                // `OnUpdated` brings back to 6.
                double halfSize = TargetAdorner.Multiplier / TargetAdorner.zoom;
                Context.UploadData<ColoredVertex>(TargetAdorner.HandleGroup, new ColoredVertex[]
                {
                new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-halfSize, 0.0, 0.0), Tint),
                new ColoredVertex(new System.Windows.Media.Media3D.Point3D(halfSize, 0.0, 0.0), Tint),
                new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0.0, halfSize, 0.0), Tint),
                new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0.0, -halfSize, 0.0), Tint)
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
            // The zoom is cached before computing the size, so the check in `OnUpdated` passes
            // until the camera zooms again.
            TargetAdorner.zoom = Context.Device().Camera().Zoom();
            double halfSize = TargetAdorner.Multiplier / TargetAdorner.zoom;
            // Vertices 0-1 form the horizontal arm and 2-3 the vertical one, the same order as in
            // `OnStateChanged`.
            Context.UploadNonEmpty<ColoredVertex>(TargetAdorner.HandleGroup, new ColoredVertex[]
            {
            new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-halfSize, 0.0, 0.0), Tint),
            new ColoredVertex(new System.Windows.Media.Media3D.Point3D(halfSize, 0.0, 0.0), Tint),
            new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0.0, halfSize, 0.0), Tint),
            new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0.0, -halfSize, 0.0), Tint)
            });
        }

        public static void ClearHandleGroup()
        {
            // Resets the shared buffer for all instances at once.
            TargetAdorner.HandleGroup.Reset();
        }

        protected override void OnUpdated()
        {
            if (IsVisible)
            {
                // Exact comparison: any change in camera zoom re-uploads the shared buffer.
                if (TargetAdorner.zoom != Context.Device().Camera().Zoom())
                {
                    RebuildVertices();
                }
                Point3D position = Points.First();
                Context.Device().PushTransform();
                Context.Device().ResetTransform();
                Context.Device().Translate(position);
                Context.Device().Translate(Context.Device().Camera().Pan());
                // Cancels the 1/zoom in the vertices; z is scaled to 0.
                Context.Device().Scale(TargetAdorner.zoom, TargetAdorner.zoom, 0.0);
                Context.Device().ApplyTransform();
                // The four vertices as a line list give two separate segments forming the cross.
                Context.SetTopology(TargetAdorner.HandleGroup, Context.Device().LineList());
                Context.Device().PopTransform();
            }
        }
        static TargetAdorner()
        {
            TargetAdorner.Multiplier = 6;
            TargetAdorner.zoom = 1.0;
            TargetAdorner.HandleGroup = default(BufferSlot);
        }
    }
}
