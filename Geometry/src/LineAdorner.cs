/*
 * Draws an arrowhead: a three-vertex triangle pointing along +x, rotated by the angle from the
 * first point to the last and placed at the first point. Vertex buffers are shared by colour
 * through three static, index-aligned lists: `slots`, `colors` and `zooms`. All instances with the
 * same `Tint` draw from one slot. `OnStateChanged` adds a colour's entry the first time that
 * colour is seen. `OnUpdated` rebuilds a slot when its recorded zoom differs from the camera's,
 * and it re-adds a missing entry after `ClearCache` has emptied the lists. Like the other
 * adorners, the shape is built at 1/zoom and then scaled by zoom, so it keeps a constant on-screen
 * size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Media;

namespace Geometry
{
    public class LineAdorner : ViewBase2
    {
        private double angle;
        private double halfSize;
        /// <summary>
        /// Buffer per distinct colour; entry i belongs to `colors[i]` and was built at `zooms[i]`.
        /// </summary>
        private static List<BufferSlot> slots;
        private static List<Color> colors;
        /// <summary>
        /// Zoom each slot was last uploaded at; checked in `OnUpdated` to decide on a rebuild.
        /// </summary>
        private static List<double> zooms;

        public static int HandleCount()
        {
            return 4;
        }

        public static void ClearCache()
        {
            // All three lists must be cleared together to stay index-aligned; afterwards every
            // instance's lookup returns -1 and recreates its entry on the next update.
            LineAdorner.colors.Clear();
            LineAdorner.slots.Clear();
            LineAdorner.zooms.Clear();
        }

        static LineAdorner()
        {
            LineAdorner.slots = new System.Collections.Generic.List<BufferSlot>();
            LineAdorner.colors = new System.Collections.Generic.List<System.Windows.Media.Color>();
            LineAdorner.zooms = new System.Collections.Generic.List<double>();
        }

        public LineAdorner(GeometryManager manager)
            : base(manager)
        {

        }

        public LineAdorner(Point3D start, Point3D end, Color color, GeometryManager manager)
            : base(manager)
        {
            this.Tint = color;
            this.AddPoint(start);
            this.AddPoint(end);
            OnStateChanged();
        }

        protected override void OnStateChanged()
        {
            base.OnStateChanged();
            Point3D start = Points.First();
            // Half-extent of the hit box is (4 + 2) / zoom. At zoom 2 that is 3, giving a square
            // from x-4 to x+4, with side 2*3+2 = 8, centred on the start point.
            double size = (LineAdorner.HandleCount() + 2) / (double)Context.Device().Camera().Zoom();
            Bounds = new System.Windows.Rect(CoordinateReader.ReadPointX(ref start, 866, 773) - size - 1.0, (double)MainWindow.ReadPointY(ref start, 828, 786) - size - 1.0, 2.0 * size + 2.0, 2.0 * size + 2.0);
            // Negated angle from the first to the last point, converted to degrees, so the
            // arrowhead turns to face along the line.
            this.angle = CurveMath.ToDegrees(-PointMath.GetAngle(Points.First(), Points.Last()));
            // Only the first adorner of a colour creates a buffer; later ones reuse it, which
            // keeps the three lists free of duplicate colours.
            if (!LineAdorner.colors.Contains(this.Tint))
            {
                BufferSlot slot = Context.CreateVertexSegment(3, Context.Device().VertexFormat(), true);
                Context.UploadData<ColoredVertex>(slot, this.CreateVertices());
                LineAdorner.slots.Add(slot);
                LineAdorner.colors.Add(this.Tint);
                // Appended last, so the colour, slot and zoom for one entry share the same index.
                LineAdorner.zooms.Add((double)Context.Device().Camera().Zoom());
            }
        }

        public override void Refresh()
        {
            base.Refresh();
        }

        protected override void OnInvalidated()
        {

        }

        private void RebuildVertices()
        {
            // The colour is known to be present here, because `OnUpdated` calls this only after
            // finding its index.
            int index = LineAdorner.colors.IndexOf(this.Tint);
            Context.UploadNonEmpty<ColoredVertex>(LineAdorner.slots[index], CreateVertices());
            // Recording the zoom stops every other instance of this colour from rebuilding the
            // same slot again in this frame.
            LineAdorner.zooms[index] = (double)Context.Device().Camera().Zoom();
        }

        private ColoredVertex[] CreateVertices()
        {
            // Half-size 4 / zoom; after the zoom scale in `OnUpdated`, the arrowhead spans 8 units
            // from its tip back to its base.
            this.halfSize = LineAdorner.HandleCount() / Context.Device().Camera().Zoom();
            return new ColoredVertex[]
            {
            new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-this.halfSize, this.halfSize, 0.0), this.Tint),
            new ColoredVertex(new System.Windows.Media.Media3D.Point3D(this.halfSize, 0.0, 0.0), this.Tint),
            new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-this.halfSize, -this.halfSize, 0.0), this.Tint)
            };
        }

        protected override void OnUpdated()
        {
            int index = LineAdorner.colors.IndexOf(this.Tint);
            // A -1 index means the cache was cleared or this colour was never registered, so
            // `OnStateChanged` rebuilds the entry and drawing waits for the next update.
            if (index == -1)
            {
                OnStateChanged();
            }
            else
            {
                if (LineAdorner.zooms[index] != (double)Context.Device().Camera().Zoom())
                {
                    RebuildVertices();
                }
                BufferSlot slot = LineAdorner.slots[index];
                Point3D start = Points.First();
                Context.Device().PushTransform();
                Context.Device().ResetTransform();
                // Rotates about the z axis by the angle worked out in `OnStateChanged`.
                Context.Device().Rotate(0.0, 0.0, 1.0, this.angle);
                Context.Device().Translate(start);
                Context.Device().Translate(Context.Device().Camera().Pan());
                // Cancels the 1/zoom in the vertex coordinates; z is scaled to 0, flattening the
                // shape onto the plane.
                Context.Device().Scale((double)Context.Device().Camera().Zoom(), (double)Context.Device().Camera().Zoom(), 0.0);
                Context.Device().ApplyTransform();
                // Three vertices as a triangle strip make exactly one filled triangle.
                Context.SetTopology(slot, Context.Device().TriangleStrip());
                Context.Device().PopTransform();
            }
        }
    }
}
