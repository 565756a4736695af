/*
 * Draws a small arrow marker that sits on a path of line and arc segments and points along the
 * path at the marker's single point. OnPointerMove snaps that point to the nearest spot on the
 * segments, and BuildOutline turns it into a four-point arrow whose direction follows the path
 * there. OnStateChanged then uploads three vertex buffers: the arrow as a line strip, a
 * translucent fill from the same points, and a selection box around the arrow. OnInvalidated must
 * run after the arrow is built and before the box, because the box comes from the arrow's bounds.
 * Arrow size follows the camera's unit width, so a zoom change forces a full rebuild.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
namespace Geometry
{
    public class PathOutline : ViewBase2
    {
        /// <summary>
        /// Arrow outline in world coordinates, cleared and refilled by every BuildOutlineVertices
        /// call; it holds either no points or four (tip, one back corner, the other back corner,
        /// tip again).
        /// </summary>
        private PointList outline;
        private SegmentPath segments;
        /// <summary>
        /// Set by Begin and Measure; until it is true, Refresh leaves the buffers alone.
        /// </summary>
        private bool isPlaced;
        /// <summary>
        /// Index of the segment holding the anchor at the last BuildOutline, or 0 when the anchor
        /// lay on no segment.
        /// </summary>
        private int segmentIndex;
        private BufferSlot shadeSlot;
        private BufferSlot handleSlot;
        /// <summary>
        /// Bounds grown by arrowSize on every side; it is both the drawn selection box and the area
        /// HitTest accepts.
        /// </summary>
        private Rect handleBounds;
        /// <summary>
        /// Zoom at the last full rebuild; OnUpdated compares it with the camera's current zoom to
        /// notice zoom changes.
        /// </summary>
        private double lastZoom;
        /// <summary>
        /// Arrow half-length, ten camera units wide, recomputed in each BuildOutline; it also pads
        /// handleBounds.
        /// </summary>
        private double arrowSize;
        public bool GetTint()
        {
            return isPlaced;
        }
        public SegmentPath GetIsClosed()
        {
            return segments;
        }
        public void SetSegments(SegmentPath value)
        {
            segments = value;
        }
        public int GetIsVisible()
        {
            return segmentIndex;
        }
        /// <summary>
        /// Returns the anchor, so at least one point must have been added.
        /// </summary>
        public Point3D GetTag()
        {
            return Points[0];
        }
        public PathOutline(GeometryManager context)
            : base(context)
        {
            this.outline = new PointList();
            IsLocked = true;
            // Capturing the zoom here keeps the first OnUpdated from rebuilding just because no
            // zoom was recorded yet.
            lastZoom = context.Device().CurrentCamera().Zoom();
        }
        public void Begin(Point3D point)
        {
            // Buffers are rebuilt before isPlaced is set, so a Begin call always uploads once even
            // though Refresh would still skip.
            this.AddPoint(point);
            this.OnStateChanged();
            isPlaced = true;
        }
        public void Measure()
        {
            // Segments must be set through SetSegments before this runs, since their Count is read
            // without a null check.
            Point3D previous = default(Point3D);
            if (Points.Count > 0 && segments.Count > 0)
            {
                previous = Points[0];
                // The anchor is first moved to one end of the first segment: to its start when it
                // already matches that start, otherwise to its end.
                if (ScriptEditorControl.ArePointsEqual(Points[0], segments.GetFirst().StartPoint, 650, 743))
                {
                    Points[0] = segments.GetFirst().StartPoint;
                }
                else
                {
                    Points[0] = segments.GetFirst().EndPoint;
                }
                // Passing the original point lets OnPointerMove slide the anchor from that end to
                // the spot on any segment nearest where it was; it stays at the end when no
                // segment offers a closer valid point.
                this.OnPointerMove(previous);
            }
            else
            {
                // With no anchor or no segments there is nothing to snap, so only the buffers are
                // rebuilt.
                this.OnStateChanged();
            }
            isPlaced = true;
        }
        public override void Dispose()
        {
            Context.ReleaseSegment(shadeSlot);
            Context.ReleaseSegment(handleSlot);
            base.Dispose();
        }
        protected override void OnStateChanged()
        {
            ColoredVertex[] vertices = default(ColoredVertex[]);
            base.OnStateChanged();
            lastZoom = Context.Device().CurrentCamera().Zoom();
            // All three old buffers are released first, so each rebuild replaces them instead of
            // adding to them.
            Context.ReleaseSegment(Resources);
            Context.ReleaseSegment(shadeSlot);
            Context.ReleaseSegment(handleSlot);
            vertices = BuildOutlineVertices();
            // Fewer than two vertices means BuildOutline made no arrow, so no outline buffer is
            // created.
            if (vertices.Length > 1)
            {
                Resources = Context.CreateVertexSegment(vertices.Length, Context.Device().WriteOnlyUsage(), false);
                Context.UploadData(Resources, vertices);
            }
            // The fill reuses the outline points built just above, so this call must come after
            // BuildOutlineVertices.
            vertices = BuildShadeVertices();
            if (vertices.Length > 1)
            {
                shadeSlot = Context.CreateVertexSegment(vertices.Length, Context.Device().WriteOnlyUsage(), false);
                Context.UploadData(shadeSlot, vertices);
            }
            // Bounds and handleBounds are recomputed here from the fresh outline;
            // BuildHandleVertices below reads handleBounds, so this order matters.
            OnInvalidated();
            vertices = BuildHandleVertices();
            if (vertices.Length > 1)
            {
                handleSlot = Context.CreateVertexSegment(vertices.Length, Context.Device().WriteOnlyUsage(), false);
                Context.UploadData(handleSlot, vertices);
            }
        }
        public override void Refresh()
        {
            if (isPlaced)
            {
                // Refresh rewrites existing buffers in place rather than reallocating, keeping the
                // same outline, fill, bounds, handle order as OnStateChanged.
                Context.UploadNonEmpty(Resources, BuildOutlineVertices());
                Context.UploadNonEmpty(shadeSlot, BuildShadeVertices());
                // base.Refresh ends in OnInvalidated, which sets handleBounds before the handle is
                // built.
                base.Refresh();
                Context.UploadNonEmpty(handleSlot, BuildHandleVertices());
            }
        }
        protected override void OnInvalidated()
        {
            // With an empty outline the previous Bounds and handleBounds are kept unchanged.
            if (outline.Count > 0)
            {
                double minX = double.MaxValue;
                double minY = double.MaxValue;
                double maxX = double.MinValue;
                double maxY = double.MinValue;
                foreach (Point3D item in outline)
                {
                    Point3D point = item;
                    if (CoordinateReader.GetXCoordinate(ref point, 140, 235) < minX)
                    {
                        minX = CoordinateReader.GetXCoordinate(ref point, 251, 156);
                    }
                    if (CoordinateReader.GetXCoordinate(ref point, 964, 931) > maxX)
                    {
                        maxX = CoordinateReader.GetXCoordinate(ref point, 490, 397);
                    }
                    if (MainWindow.ReadPointY(ref point, 577, 623) < minY)
                    {
                        minY = MainWindow.ReadPointY(ref point, 772, 810);
                    }
                    if (MainWindow.ReadPointY(ref point, 783, 801) > maxY)
                    {
                        maxY = MainWindow.ReadPointY(ref point, 490, 452);
                    }
                }
                // Example: outline X from 0 to 10 and Y from 0 to 5 gives Bounds at (0,0), size 10
                // by 5.
                Bounds = new Rect(minX, minY, maxX - minX, maxY - minY);
                handleBounds = new Rect(Bounds.Location, Bounds.Size);
                // With arrowSize 2 the box above becomes (-2,-2), size 14 by 9, so the handle and
                // hit area sit a little outside the arrow.
                handleBounds.Inflate(arrowSize, arrowSize);
            }
        }
        private ColoredVertex[] BuildOutlineVertices()
        {
            // The outline is regenerated from the current anchor and segments on every call, so
            // Tint or position changes show up here.
            this.outline.Clear();
            this.BuildOutline();
            ColoredVertex[] vertices = new ColoredVertex[this.outline.Count];
            for (int i = 0; i < this.outline.Count; i++)
            {
                vertices[i] = new ColoredVertex(this.outline[i], Tint);
            }
            return vertices;
        }
        private ColoredVertex[] BuildShadeVertices()
        {
            ColoredVertex[] vertices = default(ColoredVertex[]);
            // Fill colour keeps the tint's red, green and blue but uses alpha 0.2, so the filled
            // arrow shows through.
            Color shade = BrushFactory.ColorFromScRgb(0.2f, ScriptEditorWindow2.ReadRed(ref Tint, 97, 6), SpriteList.GetScaledGreen(ref Tint, 372, 319), SpriteList.GetScaledBlue(ref Tint, 620, 636), 275, 277);
            vertices = new ColoredVertex[this.outline.Count];
            for (int i = 0; i < this.outline.Count; i++)
            {
                // Drawn as a triangle strip, the points tip, corner, corner, tip form two
                // triangles covering the same arrow area, filling it.
                vertices[i] = new ColoredVertex(this.outline[i], shade);
            }
            return vertices;
        }
        private ColoredVertex[] BuildHandleVertices()
        {
            // Nine vertices: the first four are translucent corners for a filled box, the last
            // five trace the box edge and return to the top-left corner so a line strip closes it.
            ColoredVertex[] vertices = new ColoredVertex[9];
            Color shade = BrushFactory.ColorFromScRgb(0.2f, ScriptEditorWindow2.ReadRed(ref Tint, 801, 838), SpriteList.GetScaledGreen(ref Tint, 52, 127), SpriteList.GetScaledBlue(ref Tint, 227, 243), 87, 81);
            vertices[0] = new ColoredVertex(PointMath2.AsPoint3D(GeometryBuffer2.GetTopLeft(ref handleBounds, 845, 804)), shade);
            vertices[1] = new ColoredVertex(PointMath2.AsPoint3D(RectEdgeReader.GetTopRight(ref handleBounds, 493, 454)), shade);
            vertices[2] = new ColoredVertex(PointMath2.AsPoint3D(EventRegistry.GetBottomRight(ref handleBounds, 376, 316)), shade);
            vertices[3] = new ColoredVertex(PointMath2.AsPoint3D(HardwareInventory.GetBottomRight(ref handleBounds, 896, 989)), shade);
            vertices[4] = new ColoredVertex(PointMath2.AsPoint3D(GeometryBuffer2.GetTopLeft(ref handleBounds, 104, 1)), Tint);
            vertices[5] = new ColoredVertex(PointMath2.AsPoint3D(RectEdgeReader.GetTopRight(ref handleBounds, 200, 227)), Tint);
            vertices[6] = new ColoredVertex(PointMath2.AsPoint3D(handleBounds.BottomRight), Tint);
            vertices[7] = new ColoredVertex(PointMath2.AsPoint3D(handleBounds.BottomLeft), Tint);
            vertices[8] = new ColoredVertex(PointMath2.AsPoint3D(handleBounds.TopLeft), Tint);
            return vertices;
        }
        protected override void OnUpdated()
        {
            // A zoom change alters the unit width that sizes the arrow, so everything is rebuilt
            // at the new scale.
            if (lastZoom != Context.Device().CurrentCamera().Zoom())
            {
                this.OnStateChanged();
            }
            if (this.outline.Count > 1)
            {
                // Topology is set only when an arrow exists, since the outline and fill buffers
                // are not created without one.
                Context.SetTopology(shadeSlot, Context.Device().TriangleStripPrimitive());
                Context.SetTopology(Resources, Context.Device().LineStripPrimitiveType());
            }
            // The selection box is drawn only for an active or highlighted marker: two fill
            // triangles from vertex 0, then four edge lines from vertex 4.
            if (IsActive || IsHighlighted)
            {
                Context.SetOffsetRange(handleSlot, Context.Device().TriangleStripPrimitive(), 0, 2);
                Context.SetOffsetRange(handleSlot, Context.Device().LineStripPrimitiveType(), 4, 4);
            }
            ViewportBase viewport = Context.Device().CurrentCamera();
            Point topRight = RectEdgeReader.GetTopRight(ref Bounds, 476, 503);
            double x = Line2.GetPointX(ref topRight, 45, 46);
            Point corner = RectEdgeReader.GetTopRight(ref Bounds, 832, 875);
            viewport.ToWorld(x, corner.Y);
        }
        public override bool HitTest(Point3D point)
        {
            // The test is on X and Y only and also stores the result in IsActive, which decides
            // whether OnUpdated draws the box.
            IsActive = handleBounds.Contains(CoordinateReader.GetXCoordinate(ref point, 486, 385), MainWindow.ReadPointY(ref point, 307, 285));
            return IsActive;
        }
        public override PointList CreatePoints()
        {
            PointList points = new PointList();
            // Segments no longer than ten camera units wide add no points, so very short segments
            // get no midpoint or end point here.
            if (segments.Count > 0)
            {
                foreach (Arc2 item in segments)
                {
                    if (item.Length > Context.Device().CurrentCamera().UnitWidth * 10.0)
                    {
                        points.Add(item.ArcMidpoint);
                        points.Add(item.EndPoint);
                    }
                }
                if (segments.Count > 1)
                {
                    // When the last segment ends where the first begins, the shared end point is
                    // added once more after the loop.
                    if (ScriptEditorControl.ArePointsEqual(segments.GetFirst().StartPoint, segments.GetLast().EndPoint, 767, 658))
                    {
                        points.Add(segments.GetLast().EndPoint);
                    }
                }
            }
            return points;
        }
        private void BuildOutline()
        {
            // The arrow is anchored at the first point, so BuildOutline builds nothing without at
            // least one point and a non-empty segment list; an anchor on no segment falls back to segment 0.
            if (Points.Count == 0 || segments.Count == 0)
            {
                return;
            }
            Point3D anchor = Points[0];
            // FindSegmentIndex returns -1 when the anchor is on no segment; segment 0 then
            // supplies the direction.
            segmentIndex = segments.FindSegmentIndex(anchor);
            if (segmentIndex == -1)
            {
                segmentIndex = 0;
            }
            if (segmentIndex >= 0)
            {
                this.outline.Clear();
                double angle = 0.0;
                // For an arc the direction is the tangent, 90 degrees from the centre-to-anchor
                // bearing, turned 180 for counter-clockwise arcs. Example: bearing 300 gives 390,
                // wrapped to 30; counter-clockwise gives 570, wrapped to 210.
                if (segments[segmentIndex].IsCurved)
                {
                    angle = PointMath.BearingTo(segments[segmentIndex].CenterPoint, anchor) + 90.0;
                    if (!segments[segmentIndex].IsClockwise)
                    {
                        angle += 180.0;
                    }
                    if (angle > 360.0)
                    {
                        angle -= 360.0;
                    }
                }
                else if (ScriptEditorControl.ArePointsEqual(segments[segmentIndex].StartPoint, anchor, 115, 30))
                {
                    // A straight segment points from its start toward its end: the first branch
                    // uses the start when it matches the anchor, the second aims from the anchor
                    // to the end point.
                    angle = PointMath.BearingTo(segments[segmentIndex].StartPoint, anchor);
                }
                else
                {
                    angle = PointMath.BearingTo(anchor, segments[segmentIndex].EndPoint);
                }
                // Sizing by the camera's unit width keeps the arrow the same size on screen at any
                // zoom.
                arrowSize = Context.Device().CurrentCamera().UnitWidth * 10.0;
                // The tail lies arrowSize behind the anchor; with arrowSize 10 the tip is 10
                // ahead, the back corners 10 behind and 5 to each side, making an arrow 20 long
                // and 10 wide.
                Point3D tail = PointMath.PolarOffset(anchor, angle, 0.0 - arrowSize);
                this.outline.Add(PointMath.PolarOffset(anchor, angle, arrowSize));
                this.outline.Add(PointMath.PolarOffset(tail, angle + 90.0, arrowSize / 2.0));
                this.outline.Add(PointMath.PolarOffset(tail, angle - 90.0, arrowSize / 2.0));
                this.outline.Add(PointMath.PolarOffset(anchor, angle, arrowSize));
            }
        }
        public override void OnPointerMove(Point3D point)
        {
            Point3D target = point;
            if (segments.Count > 0)
            {
                // The current first vertex is the starting best, so a segment point replaces it
                // only when closer to the target.
                Point3D nearest = Points.FirstVertex();
                double nearestDistance = PointMath.DistanceBetween(nearest, target);
                for (int i = 0; i < segments.Count; i++)
                {
                    Point3D candidate = default(Point3D);
                    bool found = false;
                    // For a full circle the nearest point lies where the line from the target
                    // through the centre meets the circle; the nearer of two hits wins.
                    if (segments[i].IsClosed)
                    {
                        Point3D[] hits = new Line2(target, segments[i].CenterPoint).IntersectCircle(segments[i].CenterPoint, segments[i].Radius);
                        if (hits.Length == 1)
                        {
                            candidate = hits[0];
                            found = true;
                        }
                        else if (hits.Length == 2)
                        {
                            if (PointMath.DistanceBetween(hits[0], target) < PointMath.DistanceBetween(hits[1], target))
                            {
                                candidate = hits[0];
                            }
                            else
                            {
                                candidate = hits[1];
                            }
                            found = true;
                        }
                    }
                    else if (segments[i].IsCurved)
                    {
                        // An arc uses the same line-through-centre hits, but only hits that fall
                        // on the arc itself count.
                        Point3D[] arcHits = new Line2(target, segments[i].CenterPoint).IntersectCircle(segments[i].CenterPoint, segments[i].Radius);
                        if (arcHits.Length == 1)
                        {
                            if (segments[i].ContainsPoint(arcHits[0]))
                            {
                                candidate = arcHits[0];
                                found = true;
                            }
                        }
                        else if (arcHits.Length == 2)
                        {
                            PointList onArc = new PointList();
                            if (segments[i].ContainsPoint(arcHits[0]))
                            {
                                onArc.Add(arcHits[0]);
                            }
                            if (segments[i].ContainsPoint(arcHits[1]))
                            {
                                onArc.Add(arcHits[1]);
                            }
                            if (onArc.Count == 1)
                            {
                                candidate = onArc[0];
                                found = true;
                            }
                            else if (onArc.Count == 2)
                            {
                                if (PointMath.DistanceBetween(onArc[0], target) < PointMath.DistanceBetween(onArc[1], target))
                                {
                                    candidate = onArc[0];
                                }
                                else
                                {
                                    candidate = onArc[1];
                                }
                                found = true;
                            }
                        }
                    }
                    else
                    {
                        // A straight segment uses the perpendicular foot of the target, accepted
                        // only if it falls within the segment.
                        candidate = new Line2(segments[i].StartPoint, segments[i].EndPoint).ProjectPoint(target);
                        found = segments[i].ContainsPoint(candidate);
                    }
                    // Distance is computed even when nothing was found, but only found candidates
                    // can replace the nearest point.
                    double distance = PointMath.DistanceBetween(candidate, target);
                    if (found)
                    {
                        if (distance < nearestDistance)
                        {
                            nearest = candidate;
                            nearestDistance = distance;
                        }
                    }
                }
                // The anchor moves to the nearest valid point, or stays unchanged when no segment
                // gave a closer one.
                Points[0] = nearest;
            }
            // Buffers are rebuilt even when there are no segments, so the view always matches the
            // current anchor.
            OnStateChanged();
        }
        public void ReadFrom(BinaryReader reader)
        {
            // Only the anchor is stored; reading goes through Begin, which appends the point and
            // rebuilds, so it expects a fresh marker.
            Begin(PointSerializer.ReadPointValue(reader));
        }
        public void WriteTo(BinaryWriter writer)
        {
            PointSerializer.WritePoint3D(writer, Points[0]);
        }
        internal static Type ResolveType(RuntimeTypeHandle handle, int first, int second)
        {
            // The two integer arguments are ignored; only the handle decides the result.
            return Type.GetTypeFromHandle(handle);
        }
        internal static string SliceText(string text, int start, int length, int first, int second)
        {
            // The integer pair chooses the operation: when first XOR second is 54 (for example 50
            // and 4) the range is cut out, otherwise it is returned.
            if ((second ^ first) == 54)
            {
                return text.Remove(start, length);
            }
            return text.Substring(start, length);
        }
    }
}
