/*
 * Draws a two-point line segment in 3D that can snap as a tangent to circles and arcs. Clicks go
 * to AddPoint, which either hands them to the base tool or, when the modifier bit is set and the
 * picked node is a circle or arc, places the ends on tangent points worked out by
 * UpdateTangentPoints and ComputeCircleTangent. AddColoredPoint redraws a two-vertex preview into
 * the buffer slice held in options, and after a plain first point it also draws an angle and
 * distance label. The node, flag and point fields carry the tangent state between calls, and
 * ResetPointCount clears it. Once two points exist the tool marks itself finished, and SplitStroke
 * turns those points into one SweepShape.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class CurveTool : PathRendererBase
    {
        /// <summary>
        /// Draws the angle and distance label in AddColoredPoint; it is created in the constructor
        /// and released in Dispose.
        /// </summary>
        private TextRendererBase textRenderer;

        /// <summary>
        /// Circle or arc picked by the first snapping click; while it is set, UpdateTangentPoints
        /// measures from it instead of from base.points, and it is cleared once the segment reaches
        /// two points.
        /// </summary>
        private PathNode firstNode;

        /// <summary>
        /// Set by the second click and used as a guard, so that later snapping clicks do not
        /// replace it; cleared together with firstNode.
        /// </summary>
        private PathNode secondNode;

        /// <summary>
        /// Set by the first snapping click and cleared only in ResetPointCount, not when the
        /// segment completes; while true, the preview stays in tangent mode and startPoint is not
        /// overwritten from base.points[0].
        /// </summary>
        private bool hasFirst;

        /// <summary>
        /// Current tangent start; when no candidate qualifies, it keeps its previous value.
        /// </summary>
        private Point3D startPoint;

        /// <summary>
        /// Current tangent end, written by the same methods as startPoint and copied with it into
        /// base.points by AddPoint.
        /// </summary>
        private Point3D endPoint;

        /// <summary>
        /// Raw location of the first snapping click, used to choose which of two candidates on the
        /// first circle is meant.
        /// </summary>
        private Point3D firstClick;

        public CurveTool(BufferManager manager)
            : base(manager)
        {
            // Reserves room for exactly two vertices, the two ends of the preview line; both sit
            // at the origin until the first preview upload.
            this.options = manager.AllocateMesh(2, manager.Device2().ColoredVertexSize(), false);
            BufferManager bufferManager = manager;
            BufferSlice slice = this.options;
            ColoredVertex[] vertices = new ColoredVertex[] { new ColoredVertex(new Point3D(0, 0, 0), StrokeRenderer.SelectNamedColor(699, 648)), new ColoredVertex(new Point3D(0, 0, 0), StrokeRenderer.SelectNamedColor(98, 81)) };
            bufferManager.UploadData<ColoredVertex>(slice, vertices);
            this.isSealed = true;
            this.pointCount = 2;
            // The font name and size come from the shared property bag, and the size falls back to
            // 8 when none is stored.
            this.textRenderer = manager.Device2().CreateTextRenderer(new System.Drawing.Font(PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecodeString2(417595679), StringDecoder.DecodeText(1401823138)), PropertyBag2.Instance.GetFloat(StringDecoder.DecodeString2(417595678), 8f)));
        }

        public override void Dispose()
        {
            // The text renderer is owned by this tool, so it is released before the base class
            // releases its own resources.
            this.textRenderer.Dispose();
            base.Dispose();
        }

        protected override void ResetPointCount()
        {
            BufferManager bufferManager = this.context;
            BufferSlice slice = this.options;
            // Puts both preview vertices back at the origin, so no line from the previous segment
            // is left in the buffer.
            ColoredVertex[] vertices = new ColoredVertex[] { new ColoredVertex(new Point3D(0, 0, 0), StrokeRenderer.SelectNamedColor(168, 155)), new ColoredVertex(new Point3D(0, 0, 0), StrokeRenderer.SelectNamedColor(817, 770)) };
            bufferManager.UploadIndexData<ColoredVertex>(slice, vertices);
            // This is the only place hasFirst is cleared, so tangent preview mode lasts until the
            // next reset.
            this.hasFirst = false;
            this.firstNode = null;
            this.secondNode = null;
            this.isSealed = true;
            this.startPoint = new Point3D();
            this.endPoint = new Point3D();
        }

        public override void AddPoint(Point3D point, PathNode node)
        {
            // Snapping needs the bit with value 2 in the modifier state and a circle or arc node;
            // a null node never snaps.
            bool snapToCurve = ((int)PointCloudReader.ResolveModifiers(713, 688) & 2) > 0
                && node != null
                && (node.GetAnchor() == ElementKind.Circle || node.GetAnchor() == ElementKind.Arc);
            if (snapToCurve)
            {
                // A snapping click counts as the first only while no node is held and the base
                // path is empty; after a plain first point it takes the next branch instead.
                if (this.firstNode == null && base.points.Count == 0)
                {
                    this.firstNode = node;
                    this.hasFirst = true;
                    this.firstClick = point;
                    this.UpdateTangentPoints(point, node);
                    base.points.Clear();
                    // Only the start is stored for now; the end follows the cursor through the
                    // preview.
                    base.points.Add(this.startPoint);
                }
                else if (this.secondNode == null)
                {
                    // Also reached after a plain first point: UpdateTangentPoints then starts from
                    // base.points[0] and puts endPoint on a tangent of this node, giving a
                    // point-to-circle line.
                    this.secondNode = node;
                    this.UpdateTangentPoints(point, node);
                    base.points.Clear();
                    base.points.Add(this.startPoint);
                    base.points.Add(this.endPoint);
                }
            }
            else if (this.firstNode != null)
            {
                // A non-snapping click after a snapped start ends the segment at the click, or on
                // a common tangent when node is another circle or arc; node may be null here.
                if (this.secondNode == null)
                {
                    this.secondNode = node;
                }
                this.UpdateTangentPoints(point, node);
                base.points.Clear();
                base.points.Add(this.startPoint);
                base.points.Add(this.endPoint);
            }
            else
            {
                base.AddPoint(point, node);
            }
            // Whichever branch ran, two points complete the segment; the nodes are cleared, but
            // hasFirst and the start and end points stay.
            if (base.points.Count == 2)
            {
                this.isFinished = true;
                this.firstNode = null;
                this.secondNode = null;
            }
        }

        public override void AddColoredPoint(Point3D point, Color color, PathNode node)
        {
            // Tangent preview is used when a snapped start exists or the modifier is held right
            // now.
            if (this.hasFirst || ((int)PointCloudReader.ResolveModifiers(21, 108) & 2) > 0)
            {
                // The cursor drives the tangent computation; with no node held and an empty path
                // it returns early, so the last start and end, or the origin after a reset, are
                // uploaded again.
                this.UpdateTangentPoints(point, node);
                BufferManager bufferManager = this.context;
                BufferSlice slice = this.options;
                ColoredVertex[] vertices = new ColoredVertex[] { new ColoredVertex(this.startPoint, color), new ColoredVertex(this.endPoint, color) };
                bufferManager.UploadIndexData<ColoredVertex>(slice, vertices);
            }
            else
            {
                if (base.points.Count == 0)
                {
                    // With no point placed there is nothing to draw, and SetIndexData is skipped.
                    return;
                }
                if (base.points.Count == 1)
                {
                    BufferManager bufferManager = this.context;
                    BufferSlice slice = this.options;
                    ColoredVertex[] vertices = new ColoredVertex[] { new ColoredVertex(base.points.LastPoint(), color), new ColoredVertex(point, color) };
                    bufferManager.UploadIndexData<ColoredVertex>(slice, vertices);
                    // The label sits 5 units right of and below the cursor's screen projection.
                    SlimDX.Vector2 screen = this.context.Device2().Camera().ProjectToScreen(ScriptPanel2.ReadPointX(ref point, 304, 277), PropertyEditorWindow.ReadPointY(ref point, 614, 598));
                    Point3D labelPosition = new Point3D((double)(screen.X + 5f), (double)(screen.Y + 5f), 0);
                    // The angle is 360 minus the bearing, rounded to two decimals: a bearing of 90
                    // shows 270, and a bearing of 0 gives 360, which the next check turns into 0.
                    double angle = TORVITRO.Motion.MotionScript.RoundValue(360 - Point3DExtensions.Bearing(base.points.LastPoint(), point), 2, 714, 650);
                    if (angle == 360)
                    {
                        angle = 0;
                    }
                    // This is the full 3D distance between the points, not a screen distance.
                    double distance = Point3DExtensions.Distance3D(base.points.LastPoint(), point);
                    // The label joins the angle, a separator and the formatted distance, in the
                    // property bag's label colour or black.
                    this.textRenderer.DrawText(ShapeBody.JoinThree(angle.ToString(), StringDecoder.DecryptString2(920046816), GeometryBuilder.FormatDouble(ref distance, CurveGeometry.DefaultLabel, 415, 445), 953, 961), PropertyBag2.Instance.GetColorOrDefault(StringDecoder.DecodeText(1401823139), Colors.Black), labelPosition);
                }
            }
            // When two or more plain points exist, only this line runs, submitting the buffer as
            // it stands.
            this.context.SetIndexData(this.options, this.context.Device2().LinePrimitive());
        }

        /// <summary>
        /// Works in two modes: with firstNode set, it moves startPoint onto the first circle or arc
        /// (or hands a second curve to ComputeCircleTangent); otherwise it starts from the path and
        /// places endPoint.
        /// </summary>
        private void UpdateTangentPoints(Point3D point, PathNode node)
        {
            if (this.firstNode != null)
            {
                // Only a different circle or arc than the first one gives a circle-to-circle
                // tangent; the first node clicked again falls through.
                if (node != null && (object)node != (object)this.firstNode && (node.GetAnchor() == ElementKind.Circle || node.GetAnchor() == ElementKind.Arc))
                {
                    this.ComputeCircleTangent(point, node);
                    return;
                }
                // In this branch the end simply follows the cursor, and only the start is fitted
                // to the first curve.
                this.endPoint = point;
                if (this.firstNode.GetAnchor() == ElementKind.Circle)
                {
                    // A circle's centre is point 0 of its point set, while an arc's centre is
                    // point 1.
                    Point3D center = this.firstNode.GetPointSet()[0];
                    double radius = ((BallNode)this.firstNode).GetRadius();
                    Point3D middle = Point3DExtensions.Midpoint(center, point);
                    // The handle call takes the first circle and the midpoint between its centre
                    // and the cursor; its result is treated as zero, one or two candidates.
                    Point3D[] candidates = CurveGeometry.ComputeBezierHandles(center, radius, middle, Point3DExtensions.Distance3D(middle, center));
                    if (candidates.Length <= 0)
                    {
                        return;
                    }
                    // With two candidates, the one nearer the first click becomes the start.
                    if (candidates.Length == 2 && Point3DExtensions.Distance3D(candidates[0], this.firstClick) > Point3DExtensions.Distance3D(candidates[1], this.firstClick))
                    {
                        this.startPoint = candidates[1];
                    }
                    else
                    {
                        this.startPoint = candidates[0];
                    }
                }
                else if (this.firstNode.GetAnchor() == ElementKind.Arc)
                {
                    Point3D center = this.firstNode.GetPointSet()[1];
                    // The value of Rotation() serves as the arc's radius.
                    double radius = ((ArcShape)this.firstNode).Rotation();
                    Point3D middle = Point3DExtensions.Midpoint(center, point);
                    Point3D[] candidates = CurveGeometry.ComputeBezierHandles(center, radius, middle, Point3DExtensions.Distance3D(middle, center));
                    List<Point3D> onArc = new List<Point3D>();
                    foreach (Point3D candidate in candidates)
                    {
                        // Only candidates that HitTest accepts on the arc are kept.
                        if (this.firstNode.HitTest(candidate))
                        {
                            onArc.Add(candidate);
                        }
                    }
                    if (onArc.Count <= 0)
                    {
                        return;
                    }
                    // For an arc, the tie is broken by closeness to the current point rather than
                    // to firstClick.
                    if (onArc.Count == 2 && Point3DExtensions.Distance3D(onArc[0], point) > Point3DExtensions.Distance3D(onArc[1], point))
                    {
                        this.startPoint = onArc[1];
                    }
                    else
                    {
                        this.startPoint = onArc[0];
                    }
                }
                // Returns so that the path-based logic below is never applied while a first node
                // is held.
                return;
            }
            if (base.points == null)
            {
                return;
            }
            if (base.points.Count <= 0)
            {
                return;
            }
            if (!this.hasFirst)
            {
                // Without a snapped start, the line runs from the first placed point.
                this.startPoint = base.points[0];
            }
            if (node != null && node.GetAnchor() == ElementKind.Circle)
            {
                Point3D center = node.GetPointSet()[0];
                double radius = ((BallNode)node).GetRadius();
                // The midpoint is taken from the fixed start, so the end is fitted to a tangent
                // running from startPoint to this circle.
                Point3D middle = Point3DExtensions.Midpoint(center, this.startPoint);
                Point3D[] candidates = CurveGeometry.ComputeBezierHandles(center, radius, middle, Point3DExtensions.Distance3D(middle, center));
                if (candidates.Length <= 0)
                {
                    return;
                }
                // Of two candidates, the one nearer the cursor becomes the end.
                if (candidates.Length == 2 && Point3DExtensions.Distance3D(candidates[0], point) > Point3DExtensions.Distance3D(candidates[1], point))
                {
                    this.endPoint = candidates[1];
                }
                else
                {
                    this.endPoint = candidates[0];
                }
            }
            else if (node != null && node.GetAnchor() == ElementKind.Arc)
            {
                Point3D center = node.GetPointSet()[1];
                double radius = ((ArcShape)node).Rotation();
                Point3D middle = Point3DExtensions.Midpoint(center, this.startPoint);
                Point3D[] candidates = CurveGeometry.ComputeBezierHandles(center, radius, middle, Point3DExtensions.Distance3D(middle, center));
                List<Point3D> onArc = new List<Point3D>();
                foreach (Point3D candidate in candidates)
                {
                    if (node.HitTest(candidate))
                    {
                        onArc.Add(candidate);
                    }
                }
                if (onArc.Count <= 0)
                {
                    return;
                }
                if (onArc.Count == 2 && Point3DExtensions.Distance3D(onArc[0], point) > Point3DExtensions.Distance3D(onArc[1], point))
                {
                    this.endPoint = onArc[1];
                }
                else
                {
                    this.endPoint = onArc[0];
                }
            }
            else
            {
                // When the node is not a circle or arc, the end is the cursor itself.
                this.endPoint = point;
            }
        }

        /// <summary>
        /// Fits a line touching both curves, with its ends on parallel radii; arcs use point 1 and
        /// Rotation(), and a node that is neither keeps a zero centre and radius.
        /// </summary>
        private void ComputeCircleTangent(Point3D point, PathNode node)
        {
            Point3D firstCenter = new Point3D();
            Point3D secondCenter = new Point3D();
            double firstRadius = 0;
            double secondRadius = 0;
            if (this.firstNode.GetAnchor() == ElementKind.Circle)
            {
                firstCenter = this.firstNode.GetPointSet()[0];
                firstRadius = ((BallNode)this.firstNode).GetRadius();
            }
            else if (this.firstNode.GetAnchor() == ElementKind.Arc)
            {
                firstCenter = this.firstNode.GetPointSet()[1];
                firstRadius = ((ArcShape)this.firstNode).Rotation();
            }
            if (node.GetAnchor() == ElementKind.Circle)
            {
                secondCenter = node.GetPointSet()[0];
                secondRadius = ((BallNode)node).GetRadius();
            }
            else if (node.GetAnchor() == ElementKind.Arc)
            {
                secondCenter = node.GetPointSet()[1];
                secondRadius = ((ArcShape)node).Rotation();
            }
            Point3D middle = Point3DExtensions.Midpoint(firstCenter, secondCenter);
            // Equal radii: the start is a quarter turn either side of the centre line, so with
            // centres (0,0) and (10,0), radius 2 and a first click near (0,2), the line runs from
            // (0,2) to (10,2).
            if (firstRadius == secondRadius)
            {
                Point3D[] candidates = new Point3D[2];
                candidates[0] = Point3DExtensions.OffsetByPolar(firstCenter, Point3DExtensions.Bearing(firstCenter, secondCenter) + 90, firstRadius);
                candidates[1] = Point3DExtensions.OffsetByPolar(firstCenter, Point3DExtensions.Bearing(firstCenter, secondCenter) - 90, firstRadius);
                this.startPoint = CurveGeometry.FindClosestVertex(candidates, this.firstClick);
                this.endPoint = Point3DExtensions.OffsetByPolar(secondCenter, Point3DExtensions.Bearing(firstCenter, this.startPoint), secondRadius);
            }
            else if (firstRadius > secondRadius)
            {
                // First circle larger: the handles use the radius difference around the first
                // centre, the one nearest firstClick gives a direction, and its crossing with the
                // full circle becomes the start.
                Point3D[] handles = CurveGeometry.ComputeBezierHandles(firstCenter, firstRadius - secondRadius, middle, Point3DExtensions.Distance3D(firstCenter, middle));
                Point3D nearest = CurveGeometry.FindClosestVertex(handles, this.firstClick);
                Point3D[] crossings = SlopeLine.IntersectLineWithCircle(firstCenter, nearest, firstCenter, firstRadius);
                this.startPoint = CurveGeometry.FindClosestVertex(crossings, this.firstClick);
                // The end uses the same bearing from the second centre, which keeps the two radii
                // parallel.
                this.endPoint = Point3DExtensions.OffsetByPolar(secondCenter, Point3DExtensions.Bearing(firstCenter, this.startPoint), secondRadius);
            }
            else
            {
                // Mirror case around the larger second circle, choosing by the cursor point
                // instead of firstClick; the start is derived from the end afterwards.
                Point3D[] handles = CurveGeometry.ComputeBezierHandles(secondCenter, secondRadius - firstRadius, middle, Point3DExtensions.Distance3D(secondCenter, middle));
                Point3D nearest = CurveGeometry.FindClosestVertex(handles, point);
                // The centre argument passed here is secondCenter, matching the circle the handles
                // were built around.
                Point3D[] crossings = SlopeLine.IntersectLineWithCircle(secondCenter, nearest, secondCenter, secondRadius);
                this.endPoint = CurveGeometry.FindClosestVertex(crossings, point);
                this.startPoint = Point3DExtensions.OffsetByPolar(firstCenter, Point3DExtensions.Bearing(secondCenter, this.endPoint), firstRadius);
            }
        }

        public override List<PathNode> SplitStroke(Layer3 layer)
        {
            // Always returns exactly one shape holding all current points, filled with the layer's
            // colour.
            List<PathNode> result = new List<PathNode>();
            SweepShape shape = new SweepShape(StringDecoder.DecodeString(1390533207), this.context, true);
            shape.GetPointSet().AddRange(base.points);
            shape.SetFillColor(layer.FillColor);
            shape.Finish();
            shape.ApplyHostCanvas(layer);
            result.Add(shape);
            return result;
        }

        public override Hit FinishSegment()
        {
            // Gives a prompt only while exactly one point is placed; its value is fixed at 0.
            if (base.points.Count != 1)
            {
                return null;
            }
            Hit hit = new Hit();
            hit.Text = DocumentManager.Catalog.GetText(StringDecoder.DecodeString4(978986587));
            hit.Visible = true;
            hit.Value = 0;
            return hit;
        }

        public override Hit BeginSegment(Point3D point, PathNode node)
        {
            // Hovering a circle or arc gives a prompt with no value set, whatever the point count.
            if (node != null && (node.GetAnchor() == ElementKind.Circle || node.GetAnchor() == ElementKind.Arc))
            {
                Hit curveHit = new Hit();
                curveHit.Text = DocumentManager.Catalog.GetText(StringDecoder.ResolveCachedString(1265196638));
                curveHit.Visible = true;
                return curveHit;
            }
            if (base.points.Count != 1)
            {
                return null;
            }
            Hit hit = new Hit();
            hit.Text = DocumentManager.Catalog.GetText(StringDecoder.ResolveCachedString(1265196633));
            hit.Visible = true;
            // With one point placed, the value is the 3D distance from it to the cursor.
            hit.Value = Point3DExtensions.Distance3D(base.points[0], point);
            return hit;
        }

        [System.Security.SecuritySafeCritical]
        static CurveTool()
        {
            StringDecoder.Initialize();
        }
    }
}
