/*
 * Clips one outline against another by wrapping each outline's segments in a linked list of graph
 * nodes and walking between the two lists. A first pass shifts subject edges that are continuous
 * with a clip edge by twice the tolerance, re-joining neighbouring segments so the ring stays
 * closed. A second pass finds crossings strictly inside both edges and creates paired nodes that
 * reference each other through Parent. With crossings found, both lists get their intersection
 * nodes inserted. Unvisited entering nodes then seed walks that switch lists at each crossing, and
 * each walk yields one simplified outline.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;
namespace Geometry
{
    public partial class BoundsMerger
    {
        /// <summary>
        /// Returns null, not an empty list, when no accepted crossing exists. Edges reached through
        /// the wrapped nodes are moved in place by the first pass.
        /// </summary>
        public static List<Outline> Clip(Outline subject, Outline clip)
        {
            // Set only when an intersection point passes all four filters in the second pass; it
            // alone decides the null return.
            bool found = false;
            LinkedList<GraphNode> subjectNodes = WrapVertices(subject);
            LinkedList<GraphNode> clipNodes = WrapVertices(clip);
            // First pass: nudges subject edges that touch clip edges so the crossing search below
            // does not meet them lying exactly on top of each other.
            for (var node = subjectNodes.First; node != null; node = node.Next)
            {
                var subjectNode = node.Value;
                for (var other = clipNodes.First; other != null; other = other.Next)
                {
                    var clipNode = other.Value;
                    // A cheap bounding-box test that skips pairs whose boxes do not meet before
                    // the continuity or intersection tests run.
                    if (!(subjectNode.Segment.Bounds().IntersectsWith(clipNode.Segment.Bounds())
                        || clipNode.Segment.Bounds().IntersectsWith(subjectNode.Segment.Bounds())
                        || subjectNode.Segment.Bounds().IntersectsWith(clipNode.Segment.Bounds())))
                    {
                        continue;
                    }
                    var edge = subjectNode.Segment;
                    var otherEdge = clipNode.Segment;
                    if (!edge.IsContinuousWith(otherEdge))
                    {
                        continue;
                    }
                    Logger2.Write(StringDecoder.DecodeString6(224053946));
                    // A vertical edge is moved in X. For example, with x = 5 it becomes x = 5 +
                    // 2·Epsilon at both ends.
                    if (edge.StartPoint().X == edge.EndPoint().X)
                    {
                        edge.StartPoint(new Point3D(edge.StartPoint().X + Tolerances.Epsilon * 2, edge.StartPoint().Y, edge.StartPoint().Z));
                        edge.EndPoint(new Point3D(edge.EndPoint().X + Tolerances.Epsilon * 2, edge.EndPoint().Y, edge.EndPoint().Z));
                        // The previous segment's end and the next segment's start are moved to
                        // match, so the chain stays connected. At either end of the list the
                        // neighbour wraps to Last or First, treating the list as a ring.
                        if (node.Previous != null)
                        {
                            node.Previous.Value.Segment.EndPoint(edge.StartPoint());
                        }
                        else
                        {
                            subjectNodes.Last.Value.Segment.EndPoint(edge.StartPoint());
                        }
                        if (node.Next != null)
                        {
                            node.Next.Value.Segment.StartPoint(edge.EndPoint());
                        }
                        else
                        {
                            subjectNodes.First.Value.Segment.StartPoint(edge.EndPoint());
                        }
                    }
                    // A horizontal edge is moved in Y in the same way. An edge whose ends match in
                    // both X and Y passes both tests and is shifted diagonally.
                    if (edge.StartPoint().Y == edge.EndPoint().Y)
                    {
                        edge.StartPoint(new Point3D(edge.StartPoint().X, edge.StartPoint().Y + Tolerances.Epsilon * 2, edge.StartPoint().Z));
                        edge.EndPoint(new Point3D(edge.EndPoint().X, edge.EndPoint().Y + Tolerances.Epsilon * 2, edge.EndPoint().Z));
                        if (node.Previous != null)
                        {
                            node.Previous.Value.Segment.EndPoint(edge.StartPoint());
                        }
                        else
                        {
                            subjectNodes.Last.Value.Segment.EndPoint(edge.StartPoint());
                        }
                        if (node.Next != null)
                        {
                            node.Next.Value.Segment.StartPoint(edge.EndPoint());
                        }
                        else
                        {
                            subjectNodes.First.Value.Segment.StartPoint(edge.EndPoint());
                        }
                    }
                }
            }
            // Second pass: runs over the nudged geometry and pairs each accepted intersection with
            // a node on each side.
            for (var node = subjectNodes.First; node != null; node = node.Next)
            {
                var subjectNode = node.Value;
                for (var other = clipNodes.First; other != null; other = other.Next)
                {
                    var clipNode = other.Value;
                    if (!(subjectNode.Segment.Bounds().IntersectsWith(clipNode.Segment.Bounds())
                        || clipNode.Segment.Bounds().IntersectsWith(subjectNode.Segment.Bounds())
                        || subjectNode.Segment.Bounds().IntersectsWith(clipNode.Segment.Bounds())))
                    {
                        continue;
                    }
                    var subjectEdge = subjectNode.Segment;
                    var clipEdge = clipNode.Segment;
                    var intersections = subjectEdge.GetIntersections(clipEdge);
                    foreach (var point in intersections)
                    {
                        var onSubject = subjectEdge.ContainsPoint(point);
                        var onClip = clipEdge.ContainsPoint(point);
                        var subjectEnd = subjectEdge.IsEndpoint(point);
                        var clipEnd = clipEdge.IsEndpoint(point);
                        // A point is kept only if it lies on both edges and is an endpoint of
                        // neither, so vertices that merely touch do not count as crossings.
                        if (!onSubject)
                        {
                            continue;
                        }
                        if (!onClip)
                        {
                            continue;
                        }
                        if (subjectEnd)
                        {
                            continue;
                        }
                        if (clipEnd)
                        {
                            continue;
                        }
                        // Each new node records the list position it came from. The mutual Parent
                        // links let the traversal jump from one list to the matching point in the
                        // other.
                        var subjectCross = new GraphNode(node, point);
                        var clipCross = new GraphNode(other, point);
                        subjectCross.Parent = clipCross;
                        clipCross.Parent = subjectCross;
                        found = true;
                    }
                }
            }
            if (!found)
            {
                return null;
            }
            // Both lists must have their intersection nodes in place before any traversal starts.
            InsertIntersections(subjectNodes, clip);
            InsertIntersections(clipNodes, subject);
            var result = new List<Outline>();
            // Each iteration builds one outline. The loop ends only when the subject list has no
            // unvisited child node tagged Entering left.
            while (true)
            {
                var outline = new Outline();
                var start = subjectNodes.First;
                for (; start != null; start = start.Next)
                {
                    if (start.Value.IsVisited)
                    {
                        continue;
                    }
                    if (!start.Value.IsChild)
                    {
                        continue;
                    }
                    if (start.Value.Tag == NodeKind.Entering)
                    {
                        break;
                    }
                }
                if (start == null)
                {
                    return result;
                }
                // Records which ring the walker is in, so wrap-around uses the right list's First.
                LinkedList<GraphNode> current = subjectNodes;
                var walker = start;
                do
                {
                    outline.AddLast(walker.Value.Segment);
                    walker.Value.IsVisited = true;
                    if (walker.Value.IsChild)
                    {
                        // The walker normally stops at the crossing's partner. When the partner's
                        // segment is a large arc, or an arc sweeping 359 degrees or more, it goes
                        // instead to the first node of the list being entered.
                        GraphNode target = walker.Value.Parent;
                        if (target.Segment.IsLargeArc || target.Segment.IsArc && target.Segment.SweepAngle >= 359)
                        {
                            target = (current != subjectNodes ? subjectNodes : clipNodes).First.Value;
                        }
                        walker = walker.Value.Parent.ListNode;
                        current = current != subjectNodes ? subjectNodes : clipNodes;
                        while (walker.Value != target)
                        {
                            // Advances with wrap-around until the target node is reached in the
                            // newly current list.
                            walker = walker.Next ?? current.First;
                        }
                        // Replaces the segment just added at the crossing with the segment where
                        // the walker landed.
                        outline.RemoveLast();
                        outline.AddLast(walker.Value.Segment);
                        walker.Value.IsVisited = true;
                    }
                    // Steps forward around the ring. The walk closes once it comes back to its
                    // starting node.
                    walker = walker.Next ?? current.First;
                }
                while (walker != start);
                // Only outlines that collected segments are simplified and added to the result.
                if (outline.Count > 0)
                {
                    var merger = new BoundsMerger();
                    merger.SimplifyNodes(outline);
                    result.Add(outline);
                }
            }
        }
    }
}
