/*
 * Combines two closed outlines of line and arc segments by finding where their boundaries cross
 * and tracing new closed outlines along pieces of both. CombinePolylines wraps each outline's
 * segments in a linked list of GraphNode and nudges axis-aligned segments of the first outline
 * that overlap a segment of the second. It then records each proper crossing as a pair of linked
 * GraphNode nodes and calls InsertIntersections on both lists, which splits segments at those
 * crossings and tags the pieces Inside or Outside against the other outline. The trace walks the
 * first list from an unmarked Inside node, hops to the other list at each crossing, and marks
 * every visited node until it returns to its start. The nodes are shared mutable state, so the
 * steps must run in this order, and the marks left by one trace keep later traces from reusing
 * nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class OutlineClipper
    {
        /// <summary>
        /// Returns null when no proper crossing is found. Otherwise it returns the traced outlines,
        /// and this list is empty if no Inside crossing can start a trace.
        /// </summary>
        public static List<Outline2> CombinePolylines(Outline2 first, Outline2 second)
        {
            // Becomes true only for a crossing that passes all four checks in the second pass. It
            // decides between returning null and going on to the trace.
            bool hasCrossings = false;

            LinkedList<GraphNode> firstNodes = ToSegmentList(first);
            LinkedList<GraphNode> secondNodes = ToSegmentList(second);
            for (LinkedListNode<GraphNode> node = firstNodes.First; node != null; node = node.Next)
            {
                GraphNode current = node.Value;
                for (LinkedListNode<GraphNode> otherNode = secondNodes.First; otherNode != null; otherNode = otherNode.Next)
                {
                    GraphNode other = otherNode.Value;
                    Rect bounds = current.Payload.GetBounds();
                    Rect otherBounds = other.Payload.GetBounds();
                    // Quick rejection: a pair whose bounding rectangles neither contain one
                    // another nor intersect cannot touch, so the more costly overlap and
                    // intersection tests are skipped.
                    if (!bounds.Contains(otherBounds) && !otherBounds.Contains(bounds) && !bounds.IntersectsWith(otherBounds))
                    {
                        continue;
                    }

                    ArcSegment segment = current.Payload;
                    if (!segment.OverlapsWith(other.Payload))
                    {
                        continue;
                    }

                    FileLogger.Acknowledge(StringDecoder.DecryptString(428063200));
                    // A vertical segment of the first outline that overlaps a segment of the
                    // second is moved right by twice CurveGeometry.Tolerance. The neighbouring
                    // segments' shared endpoints follow it so the outline stays connected. With a
                    // Tolerance of 0.001, (5,0)-(5,4) becomes (5.002,0)-(5.002,4).
                    if (segment.GetStartPoint().X == segment.GetEndPoint().X)
                    {
                        Point3D start = segment.GetStartPoint();
                        segment.SetStartPoint(new Point3D(start.X + CurveGeometry.Tolerance * 2, start.Y, start.Z));
                        Point3D end = segment.GetEndPoint();
                        segment.SetEndPoint(new Point3D(end.X + CurveGeometry.Tolerance * 2, end.Y, end.Z));

                        // The outline is treated as closed, so the first segment's predecessor is
                        // the last list entry. Likewise, the last segment's successor is the first
                        // entry.
                        if (node.Previous != null)
                        {
                            node.Previous.Value.Payload.SetEndPoint(segment.GetStartPoint());
                        }
                        else
                        {
                            firstNodes.Last.Value.Payload.SetEndPoint(segment.GetStartPoint());
                        }
                        if (node.Next != null)
                        {
                            node.Next.Value.Payload.SetStartPoint(segment.GetEndPoint());
                        }
                        else
                        {
                            firstNodes.First.Value.Payload.SetStartPoint(segment.GetEndPoint());
                        }
                    }

                    // This test runs on the points after any vertical nudge. A segment whose two
                    // ends share both X and Y is therefore moved in both directions, and a
                    // horizontal segment is moved up by twice the tolerance.
                    if (segment.GetStartPoint().Y == segment.GetEndPoint().Y)
                    {
                        Point3D start = segment.GetStartPoint();
                        segment.SetStartPoint(new Point3D(start.X, start.Y + CurveGeometry.Tolerance * 2, start.Z));
                        Point3D end = segment.GetEndPoint();
                        segment.SetEndPoint(new Point3D(end.X, end.Y + CurveGeometry.Tolerance * 2, end.Z));

                        if (node.Previous != null)
                        {
                            node.Previous.Value.Payload.SetEndPoint(segment.GetStartPoint());
                        }
                        else
                        {
                            firstNodes.Last.Value.Payload.SetEndPoint(segment.GetStartPoint());
                        }
                        if (node.Next != null)
                        {
                            node.Next.Value.Payload.SetStartPoint(segment.GetEndPoint());
                        }
                        else
                        {
                            firstNodes.First.Value.Payload.SetStartPoint(segment.GetEndPoint());
                        }
                    }
                }
            }

            // The bounds are computed again in this pass because the nudges above may have moved
            // segments of the first outline.
            for (LinkedListNode<GraphNode> node = firstNodes.First; node != null; node = node.Next)
            {
                GraphNode current = node.Value;
                for (LinkedListNode<GraphNode> otherNode = secondNodes.First; otherNode != null; otherNode = otherNode.Next)
                {
                    GraphNode other = otherNode.Value;
                    Rect bounds = current.Payload.GetBounds();
                    Rect otherBounds = other.Payload.GetBounds();
                    if (!bounds.Contains(otherBounds) && !otherBounds.Contains(bounds) && !bounds.IntersectsWith(otherBounds))
                    {
                        continue;
                    }

                    ArcSegment segment = current.Payload;
                    ArcSegment otherSegment = other.Payload;
                    foreach (Point3D crossing in segment.IntersectWith(otherSegment))
                    {
                        bool onSegment = segment.ContainsPoint(crossing);
                        bool onOther = otherSegment.ContainsPoint(crossing);
                        bool nearSegmentEnd = segment.IsNearEndPoint(crossing);
                        bool nearOtherEnd = otherSegment.IsNearEndPoint(crossing);
                        // A crossing is recorded only if it lies on both segments and away from
                        // every endpoint. Crossings at vertices, and segments that merely touch
                        // end to end, add no nodes.
                        if (onSegment && onOther && !nearSegmentEnd && !nearOtherEnd)
                        {
                            // The two nodes sit at the same point, one for each list, and each is
                            // the other's Parent. The trace later uses this link to hop between
                            // the lists.
                            GraphNode crossingNode = new GraphNode(node, crossing);
                            GraphNode otherCrossingNode = new GraphNode(otherNode, crossing);
                            crossingNode.Parent = otherCrossingNode;
                            otherCrossingNode.Parent = crossingNode;
                            hasCrossings = true;
                        }
                    }
                }
            }

            if (!hasCrossings)
            {
                return null;
            }

            // Both lists are split only after every crossing is recorded. Each list is tagged
            // against the opposite input outline.
            InsertIntersections(firstNodes, second);
            InsertIntersections(secondNodes, first);
            List<Outline2> list = new List<Outline2>();
            // Each pass traces one outline. The loop ends only through the return when no start
            // node remains.
            while (true)
            {
                Outline2 outline = new Outline2();
                LinkedListNode<GraphNode> startNode = firstNodes.First;
                // Only a crossing whose preceding piece of the first outline lies inside the
                // second outline is tagged Inside, and each traced outline begins at one. When no
                // unmarked Inside crossing is left, every combined boundary has been traced.
                while (startNode != null && (startNode.Value.IsMarked || !startNode.Value.IsLeaf || startNode.Value.Tag != NodeKind.Inside))
                {
                    startNode = startNode.Next;
                }
                if (startNode == null)
                {
                    return list;
                }

                // Every trace starts on the first list. currentList records which list the walker
                // is on, so wrap-around and hops use the right list.
                LinkedList<GraphNode> currentList = firstNodes;
                LinkedListNode<GraphNode> walker = startNode;
                do
                {
                    // Each visited piece is appended and marked, which stops a later trace from
                    // starting at it.
                    outline.AddLast(walker.Value.Payload);
                    walker.Value.IsMarked = true;
                    if (walker.Value.IsLeaf)
                    {
                        GraphNode partner = walker.Value.Parent;
                        // At a crossing the walk hops to the partner node in the other list. The
                        // search below is needed because the stored list node may lie before the
                        // partner that was later inserted after it. A partner whose piece is a
                        // large arc or sweeps 359 degrees or more was not inserted, so the walk
                        // goes to the head of the list it switches to instead.
                        if (partner.Payload.IsLargeArc || partner.Payload.IsArc && partner.Payload.SweepAngle >= 359)
                        {
                            partner = (currentList == firstNodes ? secondNodes : firstNodes).First.Value;
                        }
                        walker = walker.Value.Parent.ListNode;
                        currentList = currentList == firstNodes ? secondNodes : firstNodes;
                        while (walker.Value != partner)
                        {
                            walker = walker.Next ?? currentList.First;
                        }
                        // The piece just taken from the crossing node is swapped for the partner's
                        // piece. From a crossing, the outline therefore continues along the other
                        // outline.
                        outline.RemoveLast();
                        outline.AddLast(walker.Value.Payload);
                        walker.Value.IsMarked = true;
                    }
                    // The walker advances and wraps at the end of the list. The trace closes when
                    // it reaches startNode again.
                    walker = walker.Next ?? currentList.First;
                }
                while (walker != startNode);

                if (outline.Count > 0)
                {
                    // Smoothing runs on a fresh OutlineClipper instance before the outline is
                    // kept.
                    OutlineClipper clipper = new OutlineClipper();
                    clipper.SmoothPolyline(outline);
                    list.Add(outline);
                }
            }
        }

        /// <summary>
        /// Wraps each segment of the outline in a GraphNode, keeping outline order. An empty
        /// outline gives an empty list.
        /// </summary>
        protected static LinkedList<GraphNode> ToSegmentList(Outline2 outline)
        {
            LinkedList<GraphNode> nodes = new LinkedList<GraphNode>();
            foreach (ArcSegment item in outline)
            {
                nodes.AddLast(new GraphNode(item));
            }
            return nodes;
        }

        /// <summary>
        /// Splits every segment that received crossing children and inserts the pieces after it in
        /// outline order. Each inserted piece is tagged Inside if the piece before it lies inside
        /// the other outline, and Outside otherwise.
        /// </summary>
        protected static void InsertIntersections(LinkedList<GraphNode> nodes, Outline2 other)
        {
            // Because node moves onto each inserted piece, the loop continues after the last piece
            // of a split segment.
            for (LinkedListNode<GraphNode> node = nodes.First; node != null; node = node.Next)
            {
                if (node.Value.ChildNodes == null || node.Value.ChildNodes.Count <= 0)
                {
                    continue;
                }

                node.Value.SortChildren();
                List<GraphNode> children = node.Value.ChildNodes;
                // A segment flagged IsLargeArc is rebuilt here as a chain of arcs around the same
                // center and direction rather than through SplitAtPoint.
                if (node.Value.Payload.IsLargeArc)
                {
                    LinkedListNode<GraphNode> arcNode = node;
                    Point3D center = node.Value.Payload.GetCenterPoint();
                    // The seam is the point on the arc's circle straight right of the center along
                    // X.
                    Point3D seam = new Point3D(center.X + node.Value.Payload.Radius, center.Y, center.Z);
                    bool clockwise = node.Value.Payload.Clockwise;
                    ArcSegment arc = node.Value.Payload;
                    for (int i = 0; i < children.Count - 1; i++)
                    {
                        // Each child's arc runs from its own point to the next child's point. The
                        // last child's arc ends at the original arc's start, and the node keeps
                        // the span from the start to the first child.
                        children[i].Payload = new ArcSegment(children[i].Position, arc.GetCenterPoint(), children[i + 1].Position, clockwise);
                    }
                    children[children.Count - 1].Payload = new ArcSegment(children[children.Count - 1].Position, arc.GetCenterPoint(), arc.GetStartPoint(), clockwise);
                    node.Value.Payload = new ArcSegment(arc.GetStartPoint(), arc.GetCenterPoint(), children[0].Payload.GetStartPoint(), clockwise);
                    bool touchesSeam = false;
                    foreach (GraphNode child in children)
                    {
                        if (child.Position == seam)
                        {
                            touchesSeam = true;
                        }
                        // Children whose rebuilt piece is still a large arc, or sweeps 359 degrees
                        // or more, are not inserted. This is the case that the trace's fallback to
                        // the head of the list handles.
                        if (child.Payload.IsLargeArc)
                        {
                            continue;
                        }
                        if (child.Payload.SweepAngle >= 359)
                        {
                            continue;
                        }
                        LinkedListNode<GraphNode> inserted = nodes.AddAfter(node, child);
                        // Each inserted piece is tagged by whether the midpoint of the piece
                        // before it lies inside the other outline.
                        if (other.ContainsPoint(node.Value.Payload.GetMidpoint()))
                        {
                            inserted.Value.Tag = NodeKind.Inside;
                        }
                        else
                        {
                            inserted.Value.Tag = NodeKind.Outside;
                        }
                        node = inserted;
                    }
                    if (touchesSeam)
                    {
                        continue;
                    }
                    // When no child lies on the seam and the chain ends where the original node
                    // starts, the last piece is extended to the node's end point. The node is then
                    // reduced to a zero-length segment at that point.
                    if (arcNode.Value.Payload.GetStartPoint() == node.Value.Payload.GetEndPoint())
                    {
                        node.Value.Payload.SetEndPoint(arcNode.Value.Payload.GetEndPoint());
                        arcNode.Value.Payload = new ArcSegment(arcNode.Value.Payload.GetEndPoint(), arcNode.Value.Payload.GetEndPoint());
                    }
                    continue;
                }

                // Example: a line (0,0)-(10,0) with children at x=3 then x=7 splits into 0..3 and
                // 3..10, then splits the 3..10 remainder into 3..7 and 7..10. The 3..7 piece is
                // tagged by the midpoint (1.5,0) of the 0..3 piece.
                foreach (GraphNode item in children)
                {
                    // Each split uses the current node, which is the remainder after earlier cuts,
                    // because node advances to the inserted piece. If the split does not give two
                    // parts, the child is not inserted.
                    Polygon2 parts = node.Value.Payload.SplitAtPoint(item.Position);
                    // parts[0] stays on the current node and parts[1] goes to the child. The
                    // crossing node therefore carries the piece that begins at the crossing.
                    if (parts.Count == 2)
                    {
                        LinkedListNode<GraphNode> inserted = nodes.AddAfter(node, item);
                        node.Value.Payload = parts[0];
                        inserted.Value.Payload = parts[1];
                        if (other.ContainsPoint(node.Value.Payload.GetMidpoint()))
                        {
                            inserted.Value.Tag = NodeKind.Inside;
                        }
                        else
                        {
                            inserted.Value.Tag = NodeKind.Outside;
                        }
                        node = inserted;
                    }
                }
            }
        }
    }
}
