/*
 * Combines two closed outlines by wrapping each in a linked list of GraphNode objects, finding
 * where their segments cross, splitting segments at those crossings and walking across both lists
 * to trace the combined contours. CombineContours drives the whole process. It first nudges
 * touching axis-aligned segments of the first outline and records crossing pairs, then calls
 * InsertIntersections on both lists, then alternates between the lists at each crossing. The
 * GraphNode objects are the shared state: their Parent links, Children, Tag and IsVisited flags
 * carry results from detection into the walk. InsertIntersections must therefore run after
 * detection and before the walk.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry {
    public partial class BoundsMerger {

        /// <summary>
        /// Returns null when no proper crossing is found. Otherwise it returns a list of outlines,
        /// which is empty if no crossing node of the first outline is tagged Inside.
        /// </summary>
        public static List<Outline> CombineContours(Outline first, Outline second) {
            // Set only by the second pass; it decides between the null result and the merge.
            var found = false;
            var firstNodes = WrapVertices(first);
            var secondNodes = WrapVertices(second);
            // First pass: each segment of the first outline whose bounds overlap a second-outline
            // segment it is continuous with gets shifted by twice Epsilon; the second outline is
            // never moved here.
            var node = firstNodes.First;
            while (node != null) {
                var firstNode = node.Value;
                var other = secondNodes.First;
                while (other != null) {
                    var secondNode = other.Value;
                    var firstBounds = firstNode.Segment.Bounds();
                    var secondBounds = secondNode.Segment.Bounds();
                    // Bounds overlap is checked in both directions before the IsContinuousWith
                    // test.
                    if ((firstBounds.IntersectsWith(secondBounds) || secondBounds.IntersectsWith(firstBounds)) && firstNode.Segment.IsContinuousWith(secondNode.Segment)) {
                        var edge = firstNode.Segment;
                        Logger2.Log("intersection found");
                        // Example: a vertical segment (3,0)-(3,5) becomes (3+2ε,0)-(3+2ε,5). The
                        // previous segment's end is then set to (3+2ε,0) and the next segment's
                        // start to (3+2ε,5), so neighbouring segments still meet.
                        if (edge.StartPoint().X == edge.EndPoint().X) {
                            edge.StartPoint(new Point3D(edge.StartPoint().X + Tolerances.Epsilon * 2, edge.StartPoint().Y, edge.StartPoint().Z));
                            edge.EndPoint(new Point3D(edge.EndPoint().X + Tolerances.Epsilon * 2, edge.EndPoint().Y, edge.EndPoint().Z));
                            // For the first node the previous segment is the last one in the list,
                            // and for the last node the next segment is the first, treating the
                            // outline as closed.
                            if (node.Previous != null)
                                node.Previous.Value.Segment.EndPoint(edge.StartPoint());
                            else
                                firstNodes.Last.Value.Segment.EndPoint(edge.StartPoint());
                            if (node.Next != null)
                                node.Next.Value.Segment.StartPoint(edge.EndPoint());
                            else
                                firstNodes.First.Value.Segment.StartPoint(edge.EndPoint());
                        }
                        // Tested after any X shift, on the updated points; a segment whose start
                        // equals its end passes both tests and is moved in both X and Y.
                        if (edge.StartPoint().Y == edge.EndPoint().Y) {
                            edge.StartPoint(new Point3D(edge.StartPoint().X, edge.StartPoint().Y + Tolerances.Epsilon * 2, edge.StartPoint().Z));
                            edge.EndPoint(new Point3D(edge.EndPoint().X, edge.EndPoint().Y + Tolerances.Epsilon * 2, edge.EndPoint().Z));
                            if (node.Previous != null)
                                node.Previous.Value.Segment.EndPoint(edge.StartPoint());
                            else
                                firstNodes.Last.Value.Segment.EndPoint(edge.StartPoint());
                            if (node.Next != null)
                                node.Next.Value.Segment.StartPoint(edge.EndPoint());
                            else
                                firstNodes.First.Value.Segment.StartPoint(edge.EndPoint());
                        }
                    }
                    other = other.Next;
                }
                node = node.Next;
            }
            // Second pass: each crossing strictly inside both segments gets a pair of new nodes,
            // one built from each list node.
            node = firstNodes.First;
            while (node != null) {
                var firstNode = node.Value;
                var other = secondNodes.First;
                while (other != null) {
                    var secondNode = other.Value;
                    var firstBounds = firstNode.Segment.Bounds();
                    var secondBounds = secondNode.Segment.Bounds();
                    if (firstBounds.IntersectsWith(secondBounds) || secondBounds.IntersectsWith(firstBounds)) {
                        var firstEdge = firstNode.Segment;
                        var secondEdge = secondNode.Segment;
                        var points = firstEdge.GetIntersections(secondEdge);
                        foreach (var point in points) {
                            var onFirst = firstEdge.ContainsPoint(point);
                            var onSecond = secondEdge.ContainsPoint(point);
                            var endOfFirst = firstEdge.IsEndpoint(point);
                            var endOfSecond = secondEdge.IsEndpoint(point);
                            // A point is kept only if it lies on both segments and is an endpoint
                            // of neither, so outlines that touch only at vertices produce no
                            // crossing and the method returns null.
                            if (!onFirst)
                                continue;
                            if (!onSecond)
                                continue;
                            if (endOfFirst)
                                continue;
                            if (endOfSecond)
                                continue;
                            var firstCross = new GraphNode(node, point);
                            var secondCross = new GraphNode(other, point);
                            // The two nodes point at each other through Parent, which the walk
                            // later follows to change lists.
                            firstCross.Parent = secondCross;
                            secondCross.Parent = firstCross;
                            found = true;
                        }
                    }
                    other = other.Next;
                }
                node = node.Next;
            }
            if (!found)
                return null;
            // Each list is split against the opposite outline, which also sets the Inside or
            // Outside tag of every inserted node.
            InsertIntersections(firstNodes, second);
            InsertIntersections(secondNodes, first);
            List<Outline> result = new List<Outline>();
            while (true) {
                Outline outline = new Outline();
                // Each traced outline starts at the first unvisited crossing node of the first
                // list that is tagged Inside; when none remain, the collected outlines are
                // returned.
                var start = firstNodes.First;
                while (start != null && (start.Value.IsVisited || !start.Value.IsChild || start.Value.Tag != NodeKind.Inside))
                    start = start.Next;
                if (start == null)
                    return result;
                // list tracks which list current belongs to, so that wrap-around goes to the head
                // of the right one.
                var list = firstNodes;
                var current = start;
                do {
                    outline.AddLast(current.Value.Segment);
                    current.Value.IsVisited = true;
                    // Only crossing nodes switch the walk to the other list; other nodes just
                    // advance within their own list.
                    if (current.Value.IsChild) {
                        var partner = current.Value.Parent;
                        // Jumps to the partner's list node, then searches forward with wrap-around
                        // until it reaches the partner itself. A partner whose piece is a large arc
                        // or sweeps 359 degrees or more was not inserted, so the walk goes to the
                        // head of the list it switches to instead.
                        if (partner.Segment.IsLargeArc || partner.Segment.IsArc && partner.Segment.SweepAngle >= 359)
                            partner = (list == firstNodes ? secondNodes : firstNodes).First.Value;
                        // Uses Parent rather than partner, since partner may have been replaced by
                        // the other list's head.
                        current = current.Value.Parent.ListNode;
                        list = list == firstNodes ? secondNodes : firstNodes;
                        while (current.Value != partner) {
                            current = current.Next;
                            if (current == null)
                                current = list.First;
                        }
                        // The crossing contributes its partner's segment instead of its own.
                        outline.RemoveLast();
                        outline.AddLast(current.Value.Segment);
                        current.Value.IsVisited = true;
                    }
                    // The loop ends only when the walk comes back to start, which lies in the
                    // first list.
                    current = current.Next;
                    if (current == null)
                        current = list.First;
                } while (current != start);
                // SimplifyNodes runs on a fresh BoundsMerger instance before the outline is kept.
                if (outline.Count > 0) {
                    var merger = new BoundsMerger();
                    merger.SimplifyNodes(outline);
                    result.Add(outline);
                }
            }
        }
        /// <summary>
        /// Gives every edge its own GraphNode in outline order, so crossings and visit flags can be
        /// attached per segment.
        /// </summary>
        protected static LinkedList<GraphNode> WrapVertices(Outline outline) {
            var result = new LinkedList<GraphNode>();
            foreach (var edge in outline)
                result.AddLast(new GraphNode(edge));
            return result;
        }
        /// <summary>
        /// Splits each segment that has crossing children, inserts the children after it and tags
        /// each inserted node. The tag comes from testing the bounds of the segment before it
        /// against the other outline with SplitAt. Large arcs and straight segments are cut in
        /// different ways.
        /// </summary>
        protected static void InsertIntersections(LinkedList<GraphNode> nodes, Outline other) {
            var node = nodes.First;
            while (node != null) {
                if (node.Value.Children != null && node.Value.Children.Count > 0) {
                    node.Value.SortChildren();
                    var children = node.Value.Children;
                    if (node.Value.Segment.IsLargeArc) {
                        var original = node;
                        // zeroAngle is the point on the circle at the center plus the radius along
                        // X; a child exactly there sets passesZero.
                        var zeroAngle = new Point3D(node.Value.Segment.Center().X + node.Value.Segment.Radius, node.Value.Segment.Center().Y, node.Value.Segment.Center().Z);
                        var clockwise = node.Value.Segment.IsClockwise;
                        var arc = node.Value.Segment;
                        // Each child gets an arc with the same center and direction, running from
                        // its position to the next child's position. The last child's arc ends at
                        // the original start point, and the original node keeps the arc from its
                        // start to the first child.
                        for (var index = 0; index < children.Count - 1; index++)
                            children[index].Segment = new ArcEdge(children[index].Position, arc.Center(), children[index + 1].Position, clockwise, null);
                        children[children.Count - 1].Segment = new ArcEdge(children[children.Count - 1].Position, arc.Center(), arc.StartPoint(), clockwise, null);
                        node.Value.Segment = new ArcEdge(arc.StartPoint(), arc.Center(), children[0].Segment.StartPoint(), clockwise, null);
                        var passesZero = false;
                        foreach (var child in children) {
                            if (child.Position == zeroAngle)
                                passesZero = true;
                            if (child.Segment.IsLargeArc)
                                continue;
                            if (!(child.Segment.SweepAngle < 359))
                                continue;
                            var inserted = nodes.AddAfter(node, child);
                            // The tag is judged from the segment just before the inserted node:
                            // the original piece for the first child, and the previously inserted
                            // child after that.
                            if (other.SplitAt(node.Value.Segment.Bounds2()))
                                inserted.Value.Tag = NodeKind.Inside;
                            else
                                inserted.Value.Tag = NodeKind.Outside;
                            // Moving node to the inserted child places the next insertion after
                            // it.
                            node = inserted;
                        }
                        // Without a child at angle zero, the original start may meet the last
                        // node's end. In that case that node is extended to the original's end,
                        // and the original becomes an arc built from its own end point twice.
                        if (!passesZero) {
                            if (original.Value.Segment.StartPoint() == node.Value.Segment.EndPoint()) {
                                node.Value.Segment.EndPoint(original.Value.Segment.EndPoint());
                                original.Value.Segment = new ArcEdge(original.Value.Segment.EndPoint(), original.Value.Segment.EndPoint(), null);
                            }
                        }
                    } else {
                        // After sorting, each later child is cut from the segment held by the last
                        // inserted node, because node moves forward after every insertion.
                        foreach (var child in children) {
                            // A straight segment is cut at the crossing. The child is inserted,
                            // tagged and node moves on only when the cut gives exactly two parts.
                            var parts = node.Value.Segment.SplitByLine(child.Position);
                            if (parts.Count == 2) {
                                var inserted = nodes.AddAfter(node, child);
                                // parts[0] stays on the existing node and parts[1] goes to the new
                                // one.
                                node.Value.Segment = parts[0];
                                inserted.Value.Segment = parts[1];
                                if (other.SplitAt(node.Value.Segment.Bounds2()))
                                    inserted.Value.Tag = NodeKind.Inside;
                                else
                                    inserted.Value.Tag = NodeKind.Outside;
                                node = inserted;
                            }
                        }
                    }
                }
                // node is now the last inserted one, so newly added nodes are not processed again.
                node = node.Next;
            }
        }
    }
}
