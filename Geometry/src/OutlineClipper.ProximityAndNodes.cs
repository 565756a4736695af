using System.Collections.Generic;
using System.Windows;

namespace Geometry {
    /// <summary>
    /// Clips, sorts and arranges outlines built from segments.
    /// </summary>
    public partial class OutlineClipper {
        /// <summary>
        /// Sweeps along X over both outlines and checks whether any segment of the
        /// first lies within the tolerance of a segment of the second.
        /// </summary>
        private bool ResolveCollision(Outline2 first, Outline2 second, double tolerance) {
            // The pair test uses a tolerance 10% smaller than the one the sweep is given, so a
            // tolerance of 1.0 accepts only segments closer than 0.9.
            double tightTolerance = tolerance - tolerance * 0.1;
            Rect firstBounds = first.Bounds;
            Rect secondBounds = second.Bounds;
            // The sweep starts at the larger of the two left edges, so nothing to the left of both
            // outlines' overlap is examined.
            double sweepX = AngleMath.Max(NodeComparer.GetRectX(ref firstBounds, 444, 398),
                                          NodeComparer.GetRectX(ref secondBounds, 890, 840), 464, 434);
            Polygon2 firstCandidates = new Polygon2();
            Polygon2 secondCandidates = new Polygon2();
            // Each pass rebuilds both candidate lists from scratch; a cancel request ends the loop
            // with no contact reported.
            while (!CancelRequested) {
                firstCandidates.Clear();
                secondCandidates.Clear();
                // Segments crossing the sweep line
                foreach (ArcSegment segment in first) {
                    Rect bounds = segment.GetBounds();
                    if (NodeComparer.GetRectX(ref bounds, 377, 331) <= sweepX
                        && RectHelper.GetRight(ref bounds, 373, 317) >= sweepX) firstCandidates.Add(segment);
                }
                foreach (ArcSegment segment in second) {
                    Rect bounds = segment.GetBounds();
                    // Segments of the second outline are tested against a line shifted left by the
                    // full tolerance, so the two outlines are not sampled at the same X.
                    if (NodeComparer.GetRectX(ref bounds, 838, 884) <= sweepX - tolerance
                        && RectHelper.GetRight(ref bounds, 293, 365) >= sweepX - tolerance) secondCandidates.Add(segment);
                }
                foreach (ArcSegment a in firstCandidates) {
                    foreach (ArcSegment b in secondCandidates) {
                        // Any single pair within the tighter tolerance is enough to report
                        // contact.
                        if (a.HasClearPathTo(b, tightTolerance)) return true;
                    }
                }
                // Move the sweep line to the next segment start
                double nextX = 0d;
                bool found = false;
                foreach (ArcSegment segment in first) {
                    Rect bounds = segment.GetBounds();
                    if (NodeComparer.GetRectX(ref bounds, 633, 587) > sweepX) {
                        nextX = NodeComparer.GetRectX(ref bounds, 982, 996);
                        found = true;
                        break;
                    }
                }
                foreach (ArcSegment segment in second) {
                    Rect bounds = segment.GetBounds();
                    if (NodeComparer.GetRectX(ref bounds, 399, 445) + tolerance > sweepX) {
                        // The next sweep position is the nearer of the first later start in each
                        // outline, the second's shifted by the tolerance; each loop stops at the
                        // first segment in stored order whose start lies past the line, which need
                        // not be the smallest such start.
                        if (!found || bounds.X + tolerance < nextX) nextX = bounds.X + tolerance;
                        found = true;
                        break;
                    }
                }
                // When neither outline has a segment starting past the line, the sweep ends and no
                // contact is reported.
                if (!found) return false;
                sweepX = nextX;
            }
            return false;
        }

        /// <summary>
        /// Returns the outline with its segments sorted by their bounds.
        /// </summary>
        private Outline2 SortByPosition(Outline2 outline) {
            Polygon2 segments = outline.ToSegmentList();
            // Sorting a separate segment list leaves the order of the given outline untouched.
            segments.Sort(new RectBoundsComparer());
            return segments.ToChain();
        }

        /// <summary>
        /// Wraps each outline into a scene node and merges the nodes.
        /// </summary>
        public static List<OutlineNode> WrapBands(List<Outline2> outlines) {
            List<OutlineNode> nodes = new List<OutlineNode>();
            foreach (Outline2 outline in outlines) { nodes.Add(new OutlineNode(outline)); }
            // Merging runs on the whole list after every node is created, so it can change the
            // list that is returned.
            NodeMerger.MergeNodes(nodes);
            return nodes;
        }

        /// <summary>
        /// Wraps each polygon into a scene node and merges the nodes.
        /// </summary>
        public static List<OutlineNode> WrapGroups(List<Polygon2> polygons) {
            List<OutlineNode> nodes = new List<OutlineNode>();
            foreach (Polygon2 polygon in polygons) { nodes.Add(new OutlineNode(polygon.ToChain())); }
            NodeMerger.MergeNodes(nodes);
            return nodes;
        }

        /// <summary>
        /// Collects the polygons of all scene nodes.
        /// </summary>
        public static List<Polygon2> FlattenWrappers(List<OutlineNode> nodes, bool flag = true) {
            List<Polygon2> polygons = new List<Polygon2>();
            foreach (OutlineNode node in nodes) { polygons.AddRange(node.IsClosed(flag)); }
            return polygons;
        }

        /// <summary>
        /// Collects the polygons of all scene nodes using both flags.
        /// </summary>
        public static List<Polygon2> FlattenWrappersWithFlags(List<OutlineNode> nodes, bool flag, bool secondFlag = true) {
            List<Polygon2> polygons = new List<Polygon2>();
            foreach (OutlineNode node in nodes) { polygons.AddRange(node.CollectSegmentsWithFlag(flag, secondFlag)); }
            return polygons;
        }

        /// <summary>
        /// Arranges the polygons by offsetting their segments.
        /// </summary>
        public List<Polygon2> Arrange(List<Polygon2> polygons, double first, double second, double third, bool flag) {
            // Both trailing options of the offset call are always set here; callers only choose
            // the three distances and the first flag.
            return this.OffsetSegments(polygons, first, second, third, flag, true, true);
        }
    }
}
