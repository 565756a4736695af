/*
 * Samples points along the straight line between two endpoints and uploads them as a GPU vertex
 * segment. SetEndpoints replaces the point list with the start and end, sets IsVisible, then calls
 * OnStateChanged. OnStateChanged releases the previous segment, gets vertices from BuildVertices,
 * and uploads them through Context. OnUpdated rebuilds when the zoom differs from lastScale and
 * sets line-strip topology. The static helpers each perform one operation on their first arguments
 * and ignore the two integer arguments.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using SlimDX;

namespace Geometry
{
    public class SplineCurve2 : ViewBase2
    {
        /// <summary>
        /// This constant is the numerator of the point spacing in BuildVertices.
        /// </summary>
        public static int GetTint() { return 8; }
        public System.Windows.Media.Media3D.Point3D GetIsClosed() { return Points.FirstVertex(); }

        public SplineCurve2(GeometryManager manager)
            : base(manager)
        {
            // With lastScale starting at 1, OnUpdated triggers a rebuild at any zoom level other
            // than 1.
            lastScale = 1;
            
            segmentPoints = new List<Point3D>();

            IsLocked = true;
        }
        public void GetIsVisible()
        {
            Context.ReleaseSegment(Resources);
        }
        protected override void OnStateChanged()
        {
            base.OnStateChanged();
            // The old segment is released before a new one is created, so each rebuild replaces
            // the previous buffer.
            Context.ReleaseSegment(Resources);
            ColoredVertex[] vertices = BuildVertices();

            if (vertices.Length > 1)
            {
                Resources = Context.CreateVertexSegment(vertices.Length, Context.Device().WriteOnlyUsage(), true);

                Context.UploadData<ColoredVertex>(Resources, vertices);
            }
        }
        public override void Refresh()
        {
            base.Refresh();
        }
        double step;
        double lastScale;
        protected override void OnInvalidated()
        {
        }
        private ColoredVertex[] BuildVertices()
        {
            segmentPoints.Clear();
            // Spacing shrinks as zoom grows, for example 8 / 2 gives a step of 4 units.
            step = GetTint() / Context.Device().CurrentCamera().GetZoomLevel();
            var start = Points.FirstVertex();
            var length = PointMath.DistanceBetween(start, Points.LastVertex());
            var direction = PointMath.BearingTo(Points.FirstVertex(), Points.LastVertex());

            segmentPoints.Add(start);

            Point3D
                current = PointMath.PolarOffset(start, direction, step);

            // Points are added only while they stay strictly inside the length, so the end vertex
            // itself is never added. For example, with length 10 and step 4, points fall at 0, 4
            // and 8, and 12 is rejected.
            while (PointMath.DistanceBetween(start, current) < length)
            {
                segmentPoints.Add(current);
                current = PointMath.PolarOffset(current, direction, step);
            }

            // Odd counts are padded by repeating the last point. In the example above, 3 points
            // become 4.
            if (segmentPoints.Count % 2 != 0)
            {
                segmentPoints.Add(segmentPoints[segmentPoints.Count - 1]);
            }

            ColoredVertex[] vertices = new ColoredVertex[segmentPoints.Count];

            for (int i = 0; i < segmentPoints.Count; i++)
            {
                vertices[i] = new ColoredVertex(segmentPoints[i], Tint);
            }

            return vertices;
        }

        public void SetEndpoints(System.Windows.Media.Media3D.Point3D start, System.Windows.Media.Media3D.Point3D end)
        {
            Points.Clear();

            Points.Add(start);
            Points.Add(end);
            // The line is visible when any of the four coordinate reads of start and end returns a
            // nonzero value.
            IsVisible = CoordinateReader.GetXCoordinate(ref start, 650, 749) != 0d || MainWindow.ReadPointY(ref start, 140, 162) != 0d || CoordinateReader.GetXCoordinate(ref end, 251, 156) != 0d || MainWindow.ReadPointY(ref end, 964, 1002) != 0d;

            this.OnStateChanged();
        }
        protected override void OnUpdated()
        {
            if (segmentPoints.Count > 1)
            {
                // A rebuild and the topology change happen only when ArePointsEqual accepts the
                // first and last vertices.
                if (ScriptEditorControl.ArePointsEqual(Points.FirstVertex(), Points.LastVertex(), 490, 391))
                {
                    if (lastScale != Context.Device().CurrentCamera().GetZoomLevel())
                    {
                        this.OnStateChanged();
                    }

                    Context.SetTopology(Resources, Context.Device().LineStripPrimitive());
                }
            }
        }

        private List<Point3D>
            segmentPoints;

        /// <summary>
        /// Each helper below forwards a single property read, assignment, call or operator, and
        /// none of them reads key1 or key2.
        /// </summary>
        internal static int GetLeft(ref System.Drawing.Rectangle rectangle, int key1, int key2)
        {
            return rectangle.Left;
        }

        internal static void CloseWindow(System.Windows.Window window, int key1, int key2)
        {
            window.Close();
        }

        internal static System.Windows.Media.Media3D.Vector3D Scale(System.Windows.Media.Media3D.Vector3D vector, double factor, int key1, int key2)
        {
            return vector * factor;
        }

        internal static void SetText(System.Windows.Controls.TextBlock textBlock, string text, int key1, int key2)
        {
            textBlock.Text = text;
        }

        internal static void SetExpect100Continue(System.Net.ServicePoint servicePoint, bool value, int key1, int key2)
        {
            servicePoint.Expect100Continue = value;
        }

        internal static void AddUnloadedHandler(System.Windows.FrameworkElement element, System.Windows.RoutedEventHandler handler, int key1, int key2)
        {
            element.Unloaded += handler;
        }

        internal static SlimDX.Vector2 Subtract(SlimDX.Vector2 left, SlimDX.Vector2 right, int key1, int key2)
        {
            return left - right;
        }
    }
}
