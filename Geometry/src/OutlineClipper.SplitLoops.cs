/*
 * Splits a closed contour of arc segments into smaller contours wherever it touches or crosses
 * itself. Split works through a stack of contours. For each one it smooths the contour, sorts its
 * segments by the value GetRectX returns and moves a scan line through that order, testing pairs
 * of segments that span the line. A pair whose end points or start points coincide is cut out by
 * ExtractOutline or ExtractHull, and a crossing pair is cut at the crossing by MergeContours. Each
 * of these moves nodes out of the shared contour, and when two pieces result, both go back on the
 * stack. Contours that get through a full sweep without a cut are returned, and AreOverlapping
 * separately checks two outlines by bounds and then by CanMerge.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media.Media3D;

    public partial class OutlineClipper
    {
        // Methods
        private List<Outline2> Split(Outline2 outline)
        {
            // The stack holds contours still to examine, and the pieces of any cut are pushed back
            // onto it, so a contour that touches itself several times is split once per pass until
            // no contact remains.
            List<Outline2> list;

            FileLogger.Acknowledge(StringDecoder.DecryptString(428063203));
            list = new List<Outline2>();
            Stack<Outline2> stack = new Stack<Outline2>();

            // An outline with fewer than two segments is returned as it is, without smoothing or
            // sweeping.
            if (outline.Count < 2)
            {
                list.Add(outline);

                return list;
            }

            stack.Push(outline);

            // When CancelRequested is set the worklist stops, and contours still on the stack are
            // left out of the result.
            while (stack.Count > 0 && !this.CancelRequested)
            {
                ControlHelpers.Initialize();
                Outline2 contour = stack.Pop();
                this.SmoothPolyline(contour);
                // After smoothing, a lone large-arc segment is kept as its own contour, while any
                // other one-segment contour, or an empty one, is dropped.
                if (contour.Count == 1 && contour.First.Value.IsLargeArc)
                {
                    list.Add(contour);
                    continue;
                }

                if (contour.Count <= 1)
                {
                    continue;
                }

                // ResetGeometry runs before Bounds is read so that rect reflects the smoothed
                // segments; rect is used only to place the first scan line.
                contour.ResetGeometry();
                System.Windows.Rect rect = contour.Bounds;
                // sweepList holds the contour's own nodes rather than copies, so the nodes passed
                // to the Extract and Merge methods are the live nodes in contour.
                LinkedList<LinkedListNode<ArcSegment>> sweepList = new LinkedList<LinkedListNode<ArcSegment>>();

                sweepList.AddLast(contour.First);

                LinkedListNode<ArcSegment> item = contour.First.Next;

                while (item != null)
                {
                    LinkedListNode<LinkedListNode<ArcSegment>> node = sweepList.First;
                    bool inserted = false;

                    while (node != null)
                    {
                        System.Windows.Rect nodeBounds = node.Value.Value.GetBounds();
                        System.Windows.Rect itemBounds = item.Value.GetBounds();
                        // Insertion sort on the X value of each segment's bounds keeps sweepList
                        // ordered, so the sweep below can stop at the first segment whose X lies
                        // past the scan line.
                        if (NodeComparer.GetRectX(ref nodeBounds, 340, 358) > NodeComparer.GetRectX(ref itemBounds, 247, 197))
                        {
                            inserted = true;
                            sweepList.AddBefore(node, item);
                            // Jumping to Last makes the following node.Next null, which ends the
                            // inner loop after one insertion. Example: with X values 1 and 4 in
                            // the list, an item at 3 goes before 4, but an item at 4 is not
                            // strictly smaller, so it is appended and ties keep their contour
                            // order.
                            node = sweepList.Last;
                        }

                        node = node.Next;
                    }

                    if (!inserted)
                    {
                        sweepList.AddLast(item);
                    }

                    item = item.Next;
                }

                ControlHelpers.Initialize();
                bool keepSweeping = true;
                // yd is the scan-line position, and it only moves forward, to later GetRectX
                // values in sweepList.
                double yd = TimelineView.GetRectDimension(ref rect, 456, 510);
                List<LinkedListNode<ArcSegment>> activeSegments = new List<LinkedListNode<ArcSegment>>();
                bool contourSplit = false;

                while (keepSweeping && !this.CancelRequested)
                {
                    activeSegments.Clear();

                    // A segment is active when yd lies between its GetRectX value and its GetRight
                    // value, both ends included; because sweepList is sorted, the first segment
                    // starting past yd ends this scan.
                    for (LinkedListNode<LinkedListNode<ArcSegment>> node = sweepList.First; node != null; node = node.Next)
                    {
                        System.Windows.Rect bounds = node.Value.Value.GetBounds();
                        if (NodeComparer.GetRectX(ref bounds, 688, 642) <= yd)
                        {
                            System.Windows.Rect bounds2 = node.Value.Value.GetBounds();
                            if (yd <= RectExtents.GetRight(ref bounds2, 103, 47))
                            {
                                activeSegments.Add(node.Value);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }

                    bool madeProgress = false;

                    // Each unordered pair of active segments is tested once per pass, and a cut
                    // ends all the loops so that the next pass works on the updated contour.
                    for (int k = 0; k < activeSegments.Count && !madeProgress && !contourSplit && !this.CancelRequested; k++)
                    {
                        LinkedListNode<ArcSegment> node4 = activeSegments[k];
                        ArcSegment gx = node4.Value;

                        for (int m = k + 1; m < activeSegments.Count && !madeProgress && !this.CancelRequested; m++)
                        {
                            LinkedListNode<ArcSegment> node5 = activeSegments[m];
                            ArcSegment gy = node5.Value;

                            // Two segments ending at nearly the same point mean the contour passes
                            // through that point twice, so the segments after gx through gy form a
                            // closed loop.
                            if (Point3DExtensions.Distance3D(gx.GetEndPoint(), gy.GetEndPoint()) < CurveGeometry.Tolerance)
                            {
                                // When the ends are close but not equal, gx is snapped to gy's end
                                // and the next segment's start follows, wrapping to the first
                                // segment when gx is last, so the contour stays joined before it
                                // is cut.
                                if (ItemEditorWindow.PointsDiffer(gx.GetEndPoint(), gy.GetEndPoint(), 951, 963))
                                {
                                    gx.SetEndPoint(gy.GetEndPoint());

                                    if (node4.Next != null)
                                    {
                                        node4.Next.Value.SetStartPoint(gx.GetEndPoint());
                                    }
                                    else
                                    {
                                        contour.First.Value.SetStartPoint(gx.GetEndPoint());
                                    }
                                }

                                List<Outline2> contour_potential = this.ExtractOutline(contour, node4, node5);

                                // Only a cut that yields two non-empty contours counts; both
                                // pieces are pushed for their own sweep, and this contour is not
                                // added to the result.
                                if (contour_potential.Count == 2)
                                {
                                    foreach (var part in contour_potential)
                                        stack.Push(part);

                                    contourSplit = true;
                                    break;
                                }
                            }
                            else if (Point3DExtensions.Distance3D(gx.GetStartPoint(), gy.GetStartPoint()) < CurveGeometry.Tolerance)
                            {
                                // Start points that nearly meet are handled from the other side:
                                // gx's start is snapped to gy's, and the previous segment's end
                                // follows, wrapping to the last segment.
                                if (ItemEditorWindow.PointsDiffer(gx.GetStartPoint(), gy.GetStartPoint(), 111, 27))
                                {
                                    gx.SetStartPoint(gy.GetStartPoint());
                                    if (node4.Previous != null)
                                    {
                                        node4.Previous.Value.SetEndPoint(gx.GetStartPoint());
                                    }
                                    else
                                    {
                                        contour.Last.Value.SetEndPoint(gx.GetStartPoint());
                                    }
                                }

                                // ExtractHull cuts out the run from gx up to, but not including,
                                // gy, which closes because gx and gy begin at the same point.
                                List<Outline2> contour_potential = this.ExtractHull(contour, node4, node5);
                                if (contour_potential.Count == 2)
                                {
                                    foreach (var part in contour_potential)
                                        stack.Push(part);

                                    contourSplit = true;
                                    break;
                                }
                            }
                            else
                            {
                                // Since neither the ends nor the starts meet, the pair is tested
                                // for a crossing.
                                Point3D[] intersections = gx.IntersectWith(gy);

                                foreach (Point3D point in intersections)
                                {
                                    // A point near an end of both segments is a shared vertex
                                    // rather than a crossing, and a point outside either segment
                                    // is ignored.
                                    if (gx.IsNearEndPoint(point) && gy.IsNearEndPoint(point))
                                    {
                                        continue;
                                    }

                                    if (!gx.ContainsPoint(point))
                                    {
                                        continue;
                                    }

                                    if (!gy.ContainsPoint(point))
                                    {
                                        continue;
                                    }

                                    // Each segment is cut at the point, and MergeContours rejoins
                                    // the pieces into two contours that meet there.
                                    Polygon2 firstParts = gx.SplitAtPoint(point);
                                    Polygon2 secondParts = gy.SplitAtPoint(point);
                                    if (firstParts.Count > 1 || secondParts.Count > 1)
                                    {
                                        // madeProgress stops both pair loops, so after a cut no further
                                        // pairs are tested against the changed list.
                                        madeProgress = true;

                                        List<Outline2> merged_potential = this.MergeContours(contour, node4, node5, firstParts, secondParts);

                                        if (merged_potential.Count == 2)
                                        {
                                            foreach (var part in merged_potential)
                                                stack.Push(part);

                                            contourSplit = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // When nothing was cut in this pass, the scan line moves to the X value of the
                    // first segment beyond it. If no such segment exists, madeProgress stays false and
                    // the sweep ends.
                    if (!madeProgress)
                    {
                        for (LinkedListNode<LinkedListNode<ArcSegment>> node = sweepList.First; node != null; node = node.Next)
                        {
                            System.Windows.Rect bounds = node.Value.Value.GetBounds();
                            if (NodeComparer.GetRectX(ref bounds, 538, 552) > yd)
                            {
                                System.Windows.Rect nextBounds = node.Value.Value.GetBounds();
                                // Example: with sorted GetRectX values 0, 2 and 5 and yd at 2, the
                                // scan line moves to 5.
                                yd = NodeComparer.GetRectX(ref nextBounds, 448, 498);
                                madeProgress = true;
                                break;
                            }
                        }
                    }

                    // The sweep goes on after a segment was split without a two-part result, or
                    // after the scan line moved; it stops once the contour is split or the line
                    // cannot move further.
                    keepSweeping = madeProgress && !contourSplit;
                }

                // A contour that finishes its sweep uncut, including one stopped by cancellation,
                // is kept as a finished piece.
                if (!contourSplit)
                {
                    list.Add(contour);
                }
            }

            return list;
        }

        private List<Outline2> ExtractHull(Outline2 outline, LinkedListNode<ArcSegment> start, LinkedListNode<ArcSegment> end)
        {
            List<Outline2> list;

            Outline2 hull;

            // Walks from start and treats the contour as circular by wrapping to First, moving
            // every node up to but not including end into hull; end and the nodes after it stay in
            // outline.
            list = new List<Outline2>();
            LinkedListNode<ArcSegment> startNode = start;

            hull = new Outline2();

            LinkedListNode<ArcSegment> linkedListNode2 = startNode;
            while (linkedListNode2 != end && linkedListNode2 != null)
            {
                LinkedListNode<ArcSegment> next = linkedListNode2.Next;
                // Remove detaches the node, so its List is null afterwards and every removed node
                // is appended to hull.
                linkedListNode2.List.Remove(linkedListNode2);
                if (linkedListNode2.List == null)
                {
                    hull.AddLast(linkedListNode2);
                }

                linkedListNode2 = next;
                if (linkedListNode2 == null)
                {
                    linkedListNode2 = outline.First;
                }
            }

            // Empty pieces are left out, so a two-item result means both hull and the remainder
            // are non-empty, which is the only case Split accepts.
            if (hull.Count > 0)
            {
                list.Add(hull);
            }

            if (outline.Count > 0)
            {
                list.Add(outline);
            }

            return list;
        }

        private List<Outline2> ExtractOutline(Outline2 outline, LinkedListNode<ArcSegment> start, LinkedListNode<ArcSegment> end)
        {
            List<Outline2> list;

            list = new List<Outline2>();
            // The run starts after start, wrapping to First when start is the last node, so start
            // itself stays in outline.
            LinkedListNode<ArcSegment> linkedListNode = start.Next;
            if (linkedListNode == null)
            {
                linkedListNode = outline.First;
            }

            Outline2 e2 = new Outline2();
            LinkedListNode<ArcSegment> next;
            LinkedListNode<ArcSegment> current = linkedListNode;
            while (current != end && current != null)
            {
                next = current.Next;
                current.List.Remove(current);
                e2.AddLast(current);
                current = next;
                if (current == null)
                {
                    current = outline.First;
                }
            }

            // end is moved last, so e2 runs from the segment after start through end, and that
            // loop closes because start and end finish at the same point.
            end.List.Remove(end);
            e2.AddLast(end);

            if (e2.Count > 0)
            {
                list.Add(e2);
            }

            if (outline.Count > 0)
            {
                list.Add(outline);
            }

            return list;
        }

        private List<Outline2> MergeContours(Outline2 outline, LinkedListNode<ArcSegment> first, LinkedListNode<ArcSegment> second, Polygon2 firstParts, Polygon2 secondParts)
        {
            List<Outline2> list;
            Outline2 item95;

            Outline2 item80;

            list = new List<Outline2>();
            // Both walks begin after a crossed segment and wrap to First, treating the contour as
            // circular; if the stop node comes next, a walk adds nothing.
            LinkedListNode<ArcSegment> next = second.Next;
            LinkedListNode<ArcSegment> current = first.Next;
            if (next == null)
            {
                next = outline.First;
            }
            if (current == null)
            {
                current = outline.First;
            }

            item95 = new Outline2();

            // item95 starts with the first piece of the first segment and then takes the second
            // segment's later piece when that segment was split in two; after that it takes the
            // nodes after second up to first.
            item95.AddLast(firstParts[0]);
            if (secondParts.Count == 2)
            {
                item95.AddLast(secondParts[1]);
            }

            LinkedListNode<ArcSegment> current95 = next;
            while (current95 != first && current95 != null)
            {
                LinkedListNode<ArcSegment> next2 = current95.Next;
                current95.List.Remove(current95);
                item95.AddLast(current95);

                current95 = next2;
                if (current95 == null)
                {
                    current95 = outline.First;
                }
            }

            // item80 mirrors this with the first piece of the second segment and the first
            // segment's later piece, followed by the nodes after first up to second.
            item80 = new Outline2();
            item80.AddLast(secondParts[0]);
            if (firstParts.Count == 2)
            {
                item80.AddLast(firstParts[1]);
            }

            LinkedListNode<ArcSegment> current80 = current;
            while (current80 != second && current80 != null)
            {
                LinkedListNode<ArcSegment> next3 = current80.Next;
                current80.List.Remove(current80);
                item80.AddLast(current80);

                current80 = next3;
                if (current80 == null)
                {
                    current80 = outline.First;
                }
            }

            // Clear drops what is left in outline, including the original first and second nodes,
            // which the pieces in firstParts and secondParts replace in the results.
            outline.Clear();
            if (item95.Count > 0)
            {
                list.Add(item95);
            }
            if (item80.Count > 0)
            {
                list.Add(item80);
            }

            return list;
        }

        private bool AreOverlapping(Outline2 first, Outline2 second)
        {
            // Bounds act as a quick filter: the outlines are ordered by SortByPosition and passed
            // to CanMerge only when one box contains the other or the two intersect, and disjoint
            // boxes return false at once.
            System.Windows.Rect rect = first.Bounds;
            System.Windows.Rect rect2 = second.Bounds;

            if (Route.RectContains(ref rect, rect2, 504, 501)
                || Route.RectContains(ref rect2, rect, 804, 809)
                || RectHelper.IntersectsWith(ref rect, rect2, 652, 711))
            {
                Outline2 a1 = this.SortByPosition(first);
                Outline2 a2 = this.SortByPosition(second);
                return this.CanMerge(a1, a2);
            }

            return false;
        }
    }
}
