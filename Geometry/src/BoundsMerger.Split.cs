namespace Geometry
{
    using System.Collections.Generic;
    using System.Windows.Media.Media3D;

    /// <summary>
    /// Splitting an offset path where it touches or crosses itself, as the other version's clipper
    /// does for its outlines (OutlineClipper.SplitLoops.cs): the loops it falls into, each of
    /// which becomes one contour of the offset.
    /// </summary>
    public partial class BoundsMerger
    {
        private List<Outline> SplitPath(Outline outline)
        {
            List<Outline> list;

            FileLogger.Acknowledge(StringDecoder.DecryptString(428063203));
            list = new List<Outline>();
            Stack<Outline> stack = new Stack<Outline>();

            // An outline with fewer than two segments cannot touch itself, so it is returned
            // unchanged.
            if (outline.Count < 2)
            {
                list.Add(outline);

                return list;
            }

            stack.Push(outline);

            while (stack.Count > 0 && !this.BypassChecks)
            {
                ControlHelpers.Initialize();
                Outline contour = stack.Pop();
                this.SimplifyNodes(contour);
                // A single large arc is kept as a closed outline in its own right, while any other
                // one-segment contour is dropped.
                if (contour.Count == 1 && contour.First.Value.IsLargeArc)
                {
                    list.Add(contour);
                    continue;
                }

                if (contour.Count <= 1)
                {
                    continue;
                }

                contour.UpdateBounds();
                System.Windows.Rect rect = contour.ReadBounds();
                LinkedList<LinkedListNode<ArcEdge>> sweepList = new LinkedList<LinkedListNode<ArcEdge>>();

                sweepList.AddLast(contour.First);

                LinkedListNode<ArcEdge> item = contour.First.Next;

                while (item != null)
                {
                    LinkedListNode<LinkedListNode<ArcEdge>> node = sweepList.First;
                    bool insertedBefore = false;

                    while (node != null)
                    {
                        System.Windows.Rect nodeBounds = node.Value.Value.Bounds();
                        System.Windows.Rect itemBounds = item.Value.Bounds();
                        // Insertion sort on the X value of each segment's bounds keeps sweepList
                        // ordered, so the sweep below can stop at the first segment whose X lies
                        // past the scan line.
                        if (NodeComparer.GetRectX(ref nodeBounds, 340, 358) > NodeComparer.GetRectX(ref itemBounds, 247, 197))
                        {
                            insertedBefore = true;
                            sweepList.AddBefore(node, item);
                            // Setting the cursor to the last node makes the following node.Next
                            // null, which ends the scan once the item has been inserted, so each
                            // segment goes into the sweep list exactly once.
                            node = sweepList.Last;
                        }

                        node = node.Next;
                    }

                    if (!insertedBefore)
                    {
                        sweepList.AddLast(item);
                    }

                    item = item.Next;
                }

                ControlHelpers.Initialize();
                bool keepSweeping = true;
                double yd = TimelineView.GetRectDimension(ref rect, 456, 510);
                List<LinkedListNode<ArcEdge>> activeSegments = new List<LinkedListNode<ArcEdge>>();
                bool wasSplit = false;

                while (keepSweeping && !this.BypassChecks)
                {
                    activeSegments.Clear();

                    for (LinkedListNode<LinkedListNode<ArcEdge>> node = sweepList.First; node != null; node = node.Next)
                    {
                        System.Windows.Rect bounds = node.Value.Value.Bounds();
                        // A segment is active when the scan line yd falls between its X value and
                        // its right edge.
                        if (NodeComparer.GetRectX(ref bounds, 688, 642) <= yd)
                        {
                            System.Windows.Rect bounds2 = node.Value.Value.Bounds();
                            if (yd <= RectExtents.GetRight(ref bounds2, 103, 47))
                            {
                                activeSegments.Add(node.Value);
                            }
                        }
                        else
                        {
                            // Segments are ordered by X, so once one starts past the scan line,
                            // none of the later ones can be active either.
                            break;
                        }
                    }

                    bool madeProgress = false;

                    for (int k = 0; k < activeSegments.Count && !madeProgress && !wasSplit && !this.BypassChecks; k++)
                    {
                        LinkedListNode<ArcEdge> node4 = activeSegments[k];
                        ArcEdge gx = node4.Value;

                        for (int m = k + 1; m < activeSegments.Count && !madeProgress && !this.BypassChecks; m++)
                        {
                            LinkedListNode<ArcEdge> node5 = activeSegments[m];
                            ArcEdge gy = node5.Value;

                            if (Point3DExtensions.Distance3D(gx.EndPoint(), gy.EndPoint()) < CurveGeometry.Tolerance)
                            {
                                if (ItemEditorWindow.PointsDiffer(gx.EndPoint(), gy.EndPoint(), 951, 963))
                                {
                                    // Snapping gx's end onto gy's end makes the two points exactly
                                    // equal, so later checks see the joint as closed.
                                    gx.EndPoint(gy.EndPoint());

                                    // The next segment's start must follow the moved end point, or
                                    // the outline would gain a gap. For the last segment, the next
                                    // one wraps round to contour.First.
                                    if (node4.Next != null)
                                    {
                                        node4.Next.Value.SetStartPoint(gx.EndPoint());
                                    }
                                    else
                                    {
                                        contour.First.Value.SetStartPoint(gx.EndPoint());
                                    }
                                }

                                // The two results are pushed back onto the stack rather than added
                                // to the output, so each part is split again until no touching or
                                // crossing remains.
                                List<Outline> contour_potential = this.ExtractOutline(contour, node4, node5);

                                // A count of 2 means the cut really divided the outline. Any other
                                // result leaves the contour whole, and the sweep goes on.
                                if (contour_potential.Count == 2)
                                {
                                    foreach (var part in contour_potential)
                                        stack.Push(part);

                                    wasSplit = true;
                                    break;
                                }
                            }
                            else if (Point3DExtensions.Distance3D(gx.StartPoint(), gy.StartPoint()) < CurveGeometry.Tolerance)
                            {
                                if (ItemEditorWindow.PointsDiffer(gx.StartPoint(), gy.StartPoint(), 111, 27))
                                {
                                    gx.SetStartPoint(gy.StartPoint());
                                    if (node4.Previous != null)
                                    {
                                        node4.Previous.Value.EndPoint(gx.StartPoint());
                                    }
                                    else
                                    {
                                        contour.Last.Value.EndPoint(gx.StartPoint());
                                    }
                                }

                                List<Outline> contour_potential = this.ExtractHull(contour, node4, node5);
                                if (contour_potential.Count == 2)
                                {
                                    foreach (var part in contour_potential)
                                        stack.Push(part);

                                    wasSplit = true;
                                    break;
                                }
                            }
                            else
                            {
                                Point3D[] intersections = gx.GetIntersections(gy);

                                foreach (Point3D point in intersections)
                                {
                                    // A crossing that lies at an end point of both segments is a
                                    // shared joint, not a self-intersection, so it is skipped.
                                    if (gx.IsEndpoint(point) && gy.IsEndpoint(point))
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

                                    Contour firstParts = gx.SplitAtPoint(point);
                                    Contour secondParts = gy.SplitAtPoint(point);
                                    // A split only counts if at least one segment was actually cut
                                    // into two pieces. A point that falls on both end points
                                    // yields single-piece results.
                                    if (firstParts.Count > 1 || secondParts.Count > 1)
                                    {
                                        // madeProgress stops both pair loops, so after a cut no further
                                        // pairs are tested against the changed list.
                                        madeProgress = true;

                                        List<Outline> merged_potential = this.MergeContours(contour, node4, node5, firstParts, secondParts);

                                        if (merged_potential.Count == 2)
                                        {
                                            foreach (var part in merged_potential)
                                                stack.Push(part);

                                            wasSplit = true;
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
                        for (LinkedListNode<LinkedListNode<ArcEdge>> node = sweepList.First; node != null; node = node.Next)
                        {
                            System.Windows.Rect bounds = node.Value.Value.Bounds();
                            if (NodeComparer.GetRectX(ref bounds, 538, 552) > yd)
                            {
                                System.Windows.Rect nextBounds = node.Value.Value.Bounds();
                                yd = NodeComparer.GetRectX(ref nextBounds, 448, 498);
                                madeProgress = true;
                                break;
                            }
                        }
                    }

                    // The sweep repeats while the scan line advanced or a cut was tried, but it
                    // ends as soon as the contour has been split.
                    keepSweeping = madeProgress && !wasSplit;
                }

                // Only a contour that was never split is final output. Split contours survive only
                // through their pieces on the stack.
                if (!wasSplit)
                {
                    list.Add(contour);
                }
            }

            return list;
        }

        private List<Outline> ExtractHull(Outline outline, LinkedListNode<ArcEdge> start, LinkedListNode<ArcEdge> end)
        {
            List<Outline> list;

            Outline hull;

            list = new List<Outline>();
            LinkedListNode<ArcEdge> startNode = start;

            hull = new Outline();

            // The walk runs from start up to, but not including, end, and wraps to outline.First
            // past the tail. The removed nodes form the hull, and what remains in outline is the
            // second part.
            LinkedListNode<ArcEdge> linkedListNode2 = startNode;
            while (linkedListNode2 != end && linkedListNode2 != null)
            {
                LinkedListNode<ArcEdge> next = linkedListNode2.Next;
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

        private List<Outline> ExtractOutline(Outline outline, LinkedListNode<ArcEdge> start, LinkedListNode<ArcEdge> end)
        {
            List<Outline> list;

            list = new List<Outline>();
            // The walk begins after start, wraps from the tail back to the head, and takes end as
            // well. The segments between the two snapped end points become a loop of their own.
            LinkedListNode<ArcEdge> linkedListNode = start.Next;
            if (linkedListNode == null)
            {
                linkedListNode = outline.First;
            }

            Outline e2 = new Outline();
            LinkedListNode<ArcEdge> next;
            LinkedListNode<ArcEdge> current = linkedListNode;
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

            // end is moved last because the loop stops before reaching it.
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

        /// <summary>
        /// Builds two outlines at a crossing point. The first holds the first piece of first, the
        /// second piece of second, and the segments after second up to first. The second outline
        /// holds the mirror image of that.
        /// </summary>
        private List<Outline> MergeContours(Outline outline, LinkedListNode<ArcEdge> first, LinkedListNode<ArcEdge> second, Contour firstParts, Contour secondParts)
        {
            List<Outline> list;
            Outline item95;

            Outline item80;

            list = new List<Outline>();
            LinkedListNode<ArcEdge> next = second.Next;
            LinkedListNode<ArcEdge> current = first.Next;
            // Successors wrap to outline.First so that a crossing on the last segment still closes
            // its loop.
            if (next == null)
            {
                next = outline.First;
            }
            if (current == null)
            {
                current = outline.First;
            }

            item95 = new Outline();

            item95.AddLast(firstParts[0]);
            if (secondParts.Count == 2)
            {
                item95.AddLast(secondParts[1]);
            }

            LinkedListNode<ArcEdge> current95 = next;
            while (current95 != first && current95 != null)
            {
                LinkedListNode<ArcEdge> next2 = current95.Next;
                current95.List.Remove(current95);
                item95.AddLast(current95);

                current95 = next2;
                if (current95 == null)
                {
                    current95 = outline.First;
                }
            }

            item80 = new Outline();
            item80.AddLast(secondParts[0]);
            if (firstParts.Count == 2)
            {
                item80.AddLast(firstParts[1]);
            }

            LinkedListNode<ArcEdge> current80 = current;
            while (current80 != second && current80 != null)
            {
                LinkedListNode<ArcEdge> next3 = current80.Next;
                current80.List.Remove(current80);
                item80.AddLast(current80);

                current80 = next3;
                if (current80 == null)
                {
                    current80 = outline.First;
                }
            }

            // Every useful segment has already been moved into item95 or item80. Clearing drops
            // the two cut segments, which were replaced by their pieces.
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
    }
}
