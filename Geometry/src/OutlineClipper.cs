/*
 * Builds offset outlines on the left and right of a path and tidies chains of line and arc
 * segments. AppendLeftOutline and AppendRightOutline each copy and simplify the path through
 * Initialize, offset it with a sign chosen by flipSide, then pass the result through
 * ResolveIntersections, Split and ReduceClusters before storing segment lists that LeftOutline and
 * RightOutline expose. Initialize empties both of those lists on every call, so only the results
 * of the latest Append call remain. Refresh sets a cancel flag and stops any slicer that is
 * assigned, and Reset clears that flag and empties the stored results.
 */
using System.Collections.Generic;

namespace Geometry {
    public partial class OutlineClipper {
        /// <summary>
        /// Initialize sets this to the offset passed in. SimplifyPath and SmoothPolyline scale
        /// their minimum segment length from it.
        /// </summary>
        private double tolerance;
        /// <summary>
        /// A simplified clone of the input path, so simplifying never edits the caller's segments.
        /// </summary>
        private Polygon2 contour;
        /// <summary>
        /// Set when the simplified contour HasSingleSegment. It swaps the sign of the offset used
        /// for each side.
        /// </summary>
        private bool flipSide;
        /// <summary>
        /// Holds the left-side result, exposed as LeftOutline.
        /// </summary>
        private List<Polygon2> horizontalSegments;
        private List<Polygon2> rightOutline;
        private List<Outline2> leftPolylines;
        private List<Outline2> rightPolylines;
        private List<Polygon2> contours;
        /// <summary>
        /// Refresh sets this to true and Reset sets it back to false.
        /// </summary>
        protected bool CancelRequested;
        private bool isDisabled;
        private MeshSlicer leftSlicer;
        private MeshSlicer endCap;
        private List<Polygon2> scratchOutline;
        // The working-scale weight and the small-spacing limit are the ones PolygonClipper sets
        // up (DefaultWeight, DefaultSpacing); this version names them MinimumTolerance and
        // MaximumTolerance.
        public static double MinimumTolerance {
            get { return PolygonClipper.DefaultWeight; }
            set { PolygonClipper.DefaultWeight = value; }
        }
        public static double MaximumTolerance {
            get { return PolygonClipper.DefaultSpacing; }
            set { PolygonClipper.DefaultSpacing = value; }
        }

        public event System.EventHandler<PolygonListEventArgs> Changed;

        protected void RaiseChanged(List<Polygon2> items) {
            if (Changed != null) {
                Changed(this, new PolygonListEventArgs(items));
            }
        }

        /// <summary>
        /// The single-item list is built even when no handler is attached.
        /// </summary>
        protected void RaiseItemChanged(Polygon2 item) {
            List<Polygon2> items = new List<Polygon2>();
            items.Add(item);
            if (Changed != null) {
                Changed(this, new PolygonListEventArgs(items));
            }
        }

        public List<Polygon2> LeftOutline {
            get { return horizontalSegments; }
        }

        public List<Polygon2> RightOutline {
            get { return rightOutline; }
        }

        public bool IsEnabled {
            get { return !isDisabled; }
        }

        public List<Polygon2> ScratchOutline {
            get { return scratchOutline; }
        }

        public OutlineClipper() {
            horizontalSegments = new List<Polygon2>();
            rightOutline = new List<Polygon2>();
            contours = new List<Polygon2>();
        }

        /// <summary>
        /// The flag is set before the OnRebuild hook runs, so an override can already see the
        /// request to cancel.
        /// </summary>
        public void Refresh() {
            CancelRequested = true;
            OnRebuild();
            if (leftSlicer != null) {
                leftSlicer.Cancel();
            }
            if (endCap != null) {
                endCap.Cancel();
            }
        }

        protected virtual void OnRebuild() {
        }

        /// <summary>
        /// Each list is checked for null because some lists are only created by an Append call or
        /// by Initialize.
        /// </summary>
        public void Reset() {
            CancelRequested = false;
            if (leftPolylines != null) {
                leftPolylines.Clear();
            }
            if (rightPolylines != null) {
                rightPolylines.Clear();
            }
            if (horizontalSegments != null) {
                horizontalSegments.Clear();
            }
            if (rightOutline != null) {
                rightOutline.Clear();
            }
            if (scratchOutline != null) {
                scratchOutline.Clear();
            }
        }

        public void AppendLeftOutline(Polygon2 path, double offset) {
            // Called on the caller's path, not on the clone that Initialize makes.
            path.IsClosed2(false);
            // A false result means the offset is zero, and Initialize has already stored the
            // unoffset path on both sides.
            if (!Initialize(path, offset)) {
                return;
            }
            Outline2 outline = null;
            // The left side normally offsets by the negative distance. A single-segment contour
            // flips it to the positive distance, and AppendRightOutline does the reverse.
            if (flipSide) {
                outline = BuildOffset(offset, true);
            } else {
                outline = BuildOffset(-offset, true);
            }
            leftPolylines = new List<Outline2>();
            leftPolylines.Add(outline);
            // An empty offset returns with horizontalSegments left empty, because Initialize
            // cleared it.
            if (outline.Count == 0) {
                return;
            }
            ResolveIntersections(outline, true, offset);
            // Split replaces the one-item list with the pieces that remain after
            // ResolveIntersections.
            leftPolylines = Split(outline);
            ReduceClusters(leftPolylines, true);
            foreach (Outline2 polyline in leftPolylines) {
                horizontalSegments.Add(polyline.ToSegmentList());
            }
        }

        public void AppendRightOutline(Polygon2 path, double offset) {
            path.IsClosed2(false);
            if (!Initialize(path, offset)) {
                return;
            }
            Outline2 outline = null;
            if (flipSide) {
                outline = BuildOffset(-offset, false);
            } else {
                outline = BuildOffset(offset, false);
            }
            ResolveIntersections(outline, false, offset);
            rightPolylines = Split(outline);
            ReduceClusters(rightPolylines, false);
            foreach (Outline2 polyline in rightPolylines) {
                rightOutline.Add(polyline.ToSegmentList());
            }
        }

        /// <summary>
        /// Clears both output lists before returning, whatever the offset.
        /// </summary>
        private bool Initialize(Polygon2 path, double offset) {
            contour = path.Clone();
            tolerance = offset;
            SimplifyPath(contour);
            flipSide = contour.HasSingleSegment();
            horizontalSegments.Clear();
            rightOutline.Clear();
            // With a zero offset there is nothing to move. Both sides get the original,
            // unsimplified path, and false stops the caller.
            if (offset != 0) {
                return true;
            }
            rightOutline.Add(path);
            horizontalSegments.Add(path);
            leftPolylines = new List<Outline2>();
            leftPolylines.Add(path.ToChain());
            rightPolylines = new List<Outline2>();
            rightPolylines.Add(path.ToChain());
            return false;
        }

        /// <summary>
        /// Paths with fewer than two segments are left as they are.
        /// </summary>
        protected void SimplifyPath(Polygon2 path) {
            if (path.Count < 2) {
                return;
            }
            // This is built from CurveGeometry.Tolerance and one percent of the offset. For an
            // offset of 10, that percentage is 0.1.
            double minLength = AngleMath.Max(CurveGeometry.Tolerance, 0.01 * tolerance, 449, 419);
            // The last segment is left out of this loop because it has no following segment to
            // absorb it.
            for (int i = 0; i < path.Count - 1; i++) {
                ArcSegment segment = path[i];
                if (segment.IsLine() && segment.GetLength() < minLength) {
                    // The short line's start moves onto the next segment so the chain stays
                    // joined. The decrement makes the loop look again at the index the next
                    // segment now holds.
                    path[i + 1].SetStartPoint(segment.GetStartPoint());
                    path.RemoveAt(i--);
                } else if (segment.IsArc && segment.SweepAngle > 359) {
                    path[i] = new ArcSegment(segment.GetStartPoint(), segment.GetEndPoint(), null);
                    i--;
                }
            }
            if (path.Count > 1) {
                ArcSegment last = path[path.Count - 1];
                if (last.IsLine() && last.GetLength() < minLength) {
                    // The final short line hands its start to the first segment, which treats the
                    // path as a loop.
                    path[0].SetStartPoint(last.GetStartPoint());
                    path.RemoveAt(path.Count - 1);
                } else if (last.IsArc && last.SweepAngle > 359) {
                    path[path.Count - 1] = new ArcSegment(last.GetStartPoint(), last.GetEndPoint(), null);
                }
            }
            // Any zero-length segment still left at the end is dropped.
            if (path.Count > 0 && path[path.Count - 1].GetLength() == 0) {
                path.RemoveAt(path.Count - 1);
            }
        }

        protected void SmoothPolyline(Outline2 outline) {
            if (outline.Count < 2) {
                return;
            }
            // Five percent of the offset here, so an offset of 10 gives a candidate of 0.5.
            double minLength = AngleMath.Max(CurveGeometry.Tolerance, 0.05 * tolerance, 527, 621);
            LinkedListNode<ArcSegment> node = outline.First;
            while (node != null && outline.Count > 0) {
                ArcSegment segment = node.Value;
                // Large arcs are removed unless they are the only segment. Removing the tail node
                // carries on from the first node.
                if (segment.IsLargeArc && outline.Count != 1) {
                    LinkedListNode<ArcSegment> next = node.Next;
                    if (next == null) {
                        next = outline.First;
                    }
                    outline.Remove(node);
                    node = next;
                } else if (!segment.IsLargeArc && segment.IsArc
                        && Point3DExtensions.Distance3D(segment.GetMidpoint(), Point3DExtensions.Midpoint(segment.GetStartPoint(), segment.GetEndPoint())) < segment.GetLength() * 0.05
                        && segment.GetLength() < CurveGeometry.UnitScale) {
                    segment = new ArcSegment(segment.GetStartPoint(), segment.GetEndPoint(), null);
                    node.Value = segment;
                    // A chord below the minimum length is merged into the following node, which
                    // wraps to the first node. It merges only when that node is a line, or when
                    // both are arcs with centres within tolerance.
                    if (segment.GetLength() < minLength) {
                        LinkedListNode<ArcSegment> neighbour = node.Next;
                        if (neighbour == null) {
                            neighbour = outline.First;
                        }
                        if (neighbour != null && neighbour.Value.IsLine()) {
                            neighbour.Value.SetStartPoint(segment.GetStartPoint());
                            outline.Remove(node);
                            node = neighbour;
                        } else if (node.Value.IsArc && neighbour.Value.IsArc
                                && Point3DExtensions.Distance3D(node.Value.GetCenterPoint(), neighbour.Value.GetCenterPoint()) < CurveGeometry.Tolerance) {
                            neighbour.Value.SetStartPoint(segment.GetStartPoint());
                            outline.Remove(node);
                            node = neighbour;
                        }
                        node = node.Next;
                    } else {
                        node = node.Next;
                    }
                } else {
                    // Lines and arcs that fail the flatness test are kept. Only a large arc left
                    // alone is rebuilt as an Edge3D between the same end points.
                    if (segment.IsLargeArc) {
                        segment = new Edge3D(segment.GetStartPoint(), segment.GetEndPoint());
                        node.Value = segment;
                    }
                    node = node.Next;
                }
                // After any removal or replacement, the previous end point is snapped to the
                // current start point so neighbouring segments still meet.
                if (node != null && node.Previous != null
                        && ItemEditorWindow.PointsDiffer(node.Previous.Value.GetEndPoint(), node.Value.GetStartPoint(), 317, 329)) {
                    node.Previous.Value.SetEndPoint(node.Value.GetStartPoint());
                }
            }
            // Closes the loop by snapping the last segment's end to the first segment's start.
            if (outline.Count > 1) {
                outline.Last.Value.SetEndPoint(outline.First.Value.GetStartPoint());
            }
        }
    }
}
