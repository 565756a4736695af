/*
 * Clips two outlines against each other and returns the contours traced through their crossings,
 * or null when no crossing is found. Both outlines become linked lists of GraphNode segments. A
 * first pass moves overlapping segments of the first list by twice CurveGeometry.Tolerance and
 * re-joins their neighbours. A second pass turns each crossing that lies inside both segments into
 * two GraphNodes whose Parent fields point at each other. After InsertIntersections runs on both
 * lists, a walk follows one list, switches lists at each leaf, closes a contour on returning to
 * its start, and smooths it before adding it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class OutlineClipper
    {
        /// <summary>
        /// Returns null, not an empty list, when the second pass accepts no crossing, so callers
        /// must check for null before using the result.
        /// </summary>
        public static List<Outline2> ClipPolygons(Outline2 first, Outline2 second)
        {
            // Set only in the second pass, when at least one crossing passes both the on-segment
            // test and the not-near-an-end test.
            bool foundIntersection = false;
            var firstNodes = ToSegmentList(first);
            var secondNodes = ToSegmentList(second);

            // First pass: every segment of the first list is checked against every segment of the
            // second, so the cost grows with the product of their counts. Only segments of the
            // first list are moved.
            LinkedListNode<GraphNode> node = firstNodes.First;
            for (; node != null; node = node.Next)
            {
                var firstNode = node.Value;
                LinkedListNode<GraphNode> otherNode = secondNodes.First;
                for (; otherNode != null; otherNode = otherNode.Next)
                {
                    var secondNode = otherNode.Value;
                    Rect firstBounds = firstNode.Payload.GetBounds();
                    Rect secondBounds = secondNode.Payload.GetBounds();
                    Rect overlapBounds = firstNode.Payload.GetBounds();
                    // Cheap bounds pre-check: a pair is skipped only when all three helper calls
                    // return false. Any single true sends it on to the exact overlap test.
                    if (Route.RectContains(ref firstBounds, secondNode.Payload.GetBounds(), 825, 820) == false &&
                        Route.RectContains(ref secondBounds, firstNode.Payload.GetBounds(), 954, 951) == false &&
                        RectHelper.Intersects(ref overlapBounds, secondNode.Payload.GetBounds(), 138, 193) == false)
                    {
                        continue;
                    }

                    ArcSegment segment = firstNode.Payload;
                    ArcSegment otherSegment = secondNode.Payload;
                    // Pairs whose segments do not overlap get no nudge here and are left to the
                    // crossing search in the second pass.
                    if (segment.OverlapsWith(otherSegment) == false)
                    {
                        continue;
                    }

                    FileLogger.Acknowledge(StringDecoder.DecodeString3(1596659583));

                    Point3D startPoint = segment.GetStartPoint();
                    Point3D endPoint = segment.GetEndPoint();
                    // When both ends give the same first-coordinate value, both ends are shifted
                    // by twice the tolerance on that coordinate. If Tolerance were 0.001, an end
                    // at 5 would move to 5.002. The other two coordinates are rebuilt from the
                    // same point.
                    if (ScriptPanel2.ReadPointX(ref startPoint, 842, 879) ==
                        ScriptPanel2.ReadPointX(ref endPoint, 877, 840))
                    {
                        startPoint = segment.GetStartPoint();
                        segment.SetStartPoint(new Point3D(ScriptPanel2.ReadPointX(ref startPoint, 172, 137) + CurveGeometry.Tolerance * 2,
                            PropertyEditorWindow.ReadPointY(ref startPoint, 137, 185),
                            PageSummaryComparer.GetZ(ref startPoint, 925, 1008)));

                        endPoint = segment.GetEndPoint();
                        segment.SetEndPoint(new Point3D(ScriptPanel2.ReadPointX(ref endPoint, 414, 443) + CurveGeometry.Tolerance * 2,
                            PropertyEditorWindow.ReadPointY(ref endPoint, 916, 932),
                            PageSummaryComparer.GetZ(ref endPoint, 460, 417)));

                        // Moving the ends would leave gaps, so the neighbours are re-attached: the
                        // previous segment's end and the next segment's start take the new points.
                        // The list is treated as a closed ring, so the head's predecessor is the
                        // tail and the tail's successor is the head.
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

                    // Ends are re-read because the block above may have moved them. The second
                    // nudge, on the second coordinate, runs only when both ends report the same
                    // second-coordinate value; otherwise this pair is finished.
                    startPoint = segment.GetStartPoint();
                    endPoint = segment.GetEndPoint();
                    if (PropertyEditorWindow.ReadPointY(ref startPoint, 969, 1017) !=
                        PropertyEditorWindow.ReadPointY(ref endPoint, 655, 703))
                    {
                        continue;
                    }

                    startPoint = segment.GetStartPoint();
                    segment.SetStartPoint(new Point3D(ScriptPanel2.ReadPointX(ref startPoint, 812, 777),
                        PropertyEditorWindow.ReadPointY(ref startPoint, 116, 68) + CurveGeometry.Tolerance * 2,
                        PageSummaryComparer.GetZ(ref startPoint, 399, 482)));

                    endPoint = segment.GetEndPoint();
                    segment.SetEndPoint(new Point3D(ScriptPanel2.ReadPointX(ref endPoint, 950, 915),
                        PropertyEditorWindow.ReadPointY(ref endPoint, 777, 825) + CurveGeometry.Tolerance * 2,
                        PageSummaryComparer.GetZ(ref endPoint, 355, 270)));

                    // Same ring-wise re-attachment as above, so the neighbours also follow the
                    // second shift.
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

            // Second pass: it runs over the already nudged segments, so crossings are computed
            // against the moved geometry.
            node = firstNodes.First;
            for (; node != null; node = node.Next)
            {
                GraphNode firstNode = node.Value;
                LinkedListNode<GraphNode> otherNode = secondNodes.First;
                for (; otherNode != null; otherNode = otherNode.Next)
                {
                    GraphNode secondNode = otherNode.Value;
                    Rect firstBounds = firstNode.Payload.GetBounds();
                    Rect secondBounds = secondNode.Payload.GetBounds();
                    Rect overlapBounds = firstNode.Payload.GetBounds();
                    if (Route.RectContains(ref firstBounds, secondNode.Payload.GetBounds(), 82, 95) == false &&
                        Route.RectContains(ref secondBounds, firstNode.Payload.GetBounds(), 907, 902) == false &&
                        RectHelper.Intersects(ref overlapBounds, secondNode.Payload.GetBounds(), 796, 855) == false)
                    {
                        continue;
                    }

                    ArcSegment segment = firstNode.Payload;
                    ArcSegment otherSegment = secondNode.Payload;
                    Point3D[] crossings = segment.IntersectWith(otherSegment);
                    foreach (Point3D crossing in crossings)
                    {
                        bool onSegment = segment.ContainsPoint(crossing);
                        bool onOtherSegment = otherSegment.ContainsPoint(crossing);
                        bool nearSegmentEnd = segment.IsNearEndPoint(crossing);
                        bool nearOtherEnd = otherSegment.IsNearEndPoint(crossing);
                        // A crossing counts only if it lies on both segments and is not near an
                        // end of either one. Hits at or near a vertex are dropped, so touching
                        // vertices create no crossing nodes.
                        if (onSegment == false || onOtherSegment == false)
                        {
                            continue;
                        }
                        if (nearSegmentEnd || nearOtherEnd)
                        {
                            continue;
                        }

                        // Each accepted crossing yields one node per outline, built from the list
                        // node of its segment and paired through Parent. The tracing loop uses
                        // this pairing to switch lists.
                        var firstCrossing = new GraphNode(node, crossing);
                        var secondCrossing = new GraphNode(otherNode, crossing);
                        firstCrossing.Parent = secondCrossing;
                        secondCrossing.Parent = firstCrossing;
                        foundIntersection = true;
                    }
                }
            }

            if (foundIntersection == false)
            {
                return null;
            }

            // Reached only when a crossing was found. It is called once per list, each time with
            // the other outline, before any node is marked or walked.
            InsertIntersections(firstNodes, second);
            InsertIntersections(secondNodes, first);

            List<Outline2> results = new List<Outline2>();
            // One contour is traced per round. The loop ends when no unmarked leaf node tagged
            // Outside is left in firstNodes.
            while (true)
            {
                Outline2 outline = new Outline2();

                // A contour starts at the first node of the first list that is unmarked, is a
                // leaf, and has a Tag other than Inside.
                LinkedListNode<GraphNode> startNode = firstNodes.First;
                for (; startNode != null; startNode = startNode.Next)
                {
                    if (startNode.Value.IsMarked)
                    {
                        continue;
                    }

                    if (startNode.Value.IsLeaf == false)
                    {
                        continue;
                    }
                    if (startNode.Value.Tag == NodeKind.Inside)
                    {
                        continue;
                    }
                    break;
                }

                // When no such start is left, every usable leaf has been walked and the outer loop
                // ends.
                if (startNode == null)
                {
                    break;
                }

                // Every walk begins in the first list. currentList records which list the walk is
                // in, so a wrap-around goes back to the right head.
                LinkedList<GraphNode> currentList = firstNodes;
                node = startNode;
                do
                {
                    outline.AddLast(node.Value.Payload);
                    node.Value.IsMarked = true;

                    if (node.Value.IsLeaf)
                    {
                        // At a crossing the walk jumps to the partner node and carries on in the
                        // other list. If the partner's payload is a large arc or sweeps 359
                        // degrees or more, InsertIntersections left it out, so the walk goes to
                        // the head of the list it switches to instead.
                        GraphNode target = node.Value.Parent;
                        if (target.Payload.IsLargeArc || target.Payload.IsArc && target.Payload.SweepAngle >= 359)
                        {
                            target = (currentList == firstNodes ? secondNodes : firstNodes).First.Value;
                        }

                        // The walk resumes from the partner's list node and steps forward,
                        // wrapping at the end of the list it switched to, until it reaches target.
                        // When target is the partner itself, the inner loop exits at once.
                        node = node.Value.Parent.ListNode;
                        currentList = currentList == firstNodes ? secondNodes : firstNodes;

                        while (node.Value != target)
                        {
                            node = node.Next;
                            if (node == null)
                            {
                                node = currentList.First;
                            }
                        }

                        // The payload just added for the leaf is replaced by the target's payload,
                        // so the contour holds the segment reached after the switch.
                        outline.RemoveLast();
                        outline.AddLast(node.Value.Payload);
                        node.Value.IsMarked = true;
                    }

                    // Advance with wrap-around. The contour closes only when the walk comes back
                    // to startNode.
                    node = node.Next;
                    if (node == null)
                    {
                        node = currentList.First;
                    }
                }
                while (node != startNode);

                if (outline.Count > 0)
                {
                    // SmoothPolyline is an instance method, so a new clipper is created for each
                    // contour. The outline is smoothed before it is added to the results.
                    var clipper = new OutlineClipper();
                    clipper.SmoothPolyline(outline);
                    results.Add(outline);
                }
            }

            return results;
        }
    }
}
