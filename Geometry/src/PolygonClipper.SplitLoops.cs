/*
 * Breaks a closed chain of arcs into smaller chains wherever two of its arcs meet: at end points
 * or start points lying within CurveMath.Tolerance of each other, or at a crossing inside both
 * arcs. SplitRing keeps a stack of chains still to check, sorts each chain's arcs by an edge of
 * their bounds, and sweeps a plane across them so that only arcs whose bounds span the plane are
 * compared. The first meeting found hands the chain to ExtractSubLoop, ExtractLoop or
 * SplitAtIntersection, which move arc nodes into new chains and return the pieces. When there are
 * two pieces they go back on the stack, and a chain with no meeting goes to the result. The
 * helpers treat a chain as circular, wrapping from its last node to its first, and the isClosed
 * member ends both the stack loop and the sweep as soon as it is set.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class PolygonClipper
    {
        /// <summary>
        /// Returns the pieces of ring produced by repeated splitting; ring itself is mutated and
        /// may be among them. Each pass splits at most one meeting, so a chain with several
        /// meetings is split again when its pieces are popped.
        /// </summary>
        private List<ShapeChain> SplitRing(ShapeChain ring)
        {
            Logger.Debug(StringDecoder.ResolveString(1296867218));
            List<ShapeChain> list = new List<ShapeChain>();
            Stack<ShapeChain> stack = new Stack<ShapeChain>();
            // With zero or one arc there is no pair to compare, so the ring is returned unchanged
            // without simplification.
            if (ring.Count < 2)
            {
                list.Add(ring);
                return list;
            }
            stack.Push(ring);
            while (stack.Count > 0 && !isClosed)
            {
                BoundsMath.Tick();
                ShapeChain chain = stack.Pop();
                this.SimplifySegment(chain);
                // A lone closed arc is a complete loop by itself, while any other single arc (or
                // an empty chain) cannot close and is dropped.
                if (chain.Count == 1 && chain.First.Value.IsClosed)
                {
                    list.Add(chain);
                    continue;
                }
                if (chain.Count <= 1)
                {
                    continue;
                }
                chain.Refresh();
                Rect bounds = chain.Bounds;
                // Holds references to the chain's own nodes, so neighbours and wrap-around stay
                // reachable from each entry during the sweep.
                LinkedList<LinkedListNode<Arc2>> linkedList = new LinkedList<LinkedListNode<Arc2>>();
                linkedList.AddLast(chain.First);
                // Insertion sort by ReadRectEdge value, quadratic in arc count: each node goes
                // before the first entry whose key is strictly greater, so equal keys keep their
                // chain order.
                for (LinkedListNode<Arc2> linkedListNode = chain.First.Next; linkedListNode != null; linkedListNode = linkedListNode.Next)
                {
                    bool inserted = false;
                    for (LinkedListNode<LinkedListNode<Arc2>> linkedListNode2 = linkedList.First; linkedListNode2 != null; linkedListNode2 = linkedListNode2.Next)
                    {
                        Rect sortedBounds = linkedListNode2.Value.Value.Bounds;
                        double sortedEdge = FolderNode.ReadRectEdge(ref sortedBounds, 659, 721);
                        Rect nodeBounds = linkedListNode.Value.Bounds;
                        if (sortedEdge > FolderNode.ReadRectEdge(ref nodeBounds, 850, 784))
                        {
                            inserted = true;
                            linkedList.AddBefore(linkedListNode2, linkedListNode);
                            break;
                        }
                    }
                    if (!inserted)
                    {
                        linkedList.AddLast(linkedListNode);
                    }
                }
                BoundsMath.Tick();
                bool sweeping = true;
                // The sweep plane starts at an edge of the whole chain's bounds and only moves
                // forward to later arc edges.
                double maxEdgePlane = ViewItem.ReadRectEdge(ref bounds, 826, 835);
                List<LinkedListNode<Arc2>> activeSegments = new List<LinkedListNode<Arc2>>();
                bool split = false;
                while (sweeping && !isClosed)
                {
                    // Collects the active set: segments whose start edge has been reached by the
                    // sweep and whose right edge it has not passed. The scan stops at the first
                    // segment not yet reached, which only holds because the list is sorted.
                    activeSegments.Clear();
                    for (LinkedListNode<LinkedListNode<Arc2>> linkedListNode3 = linkedList.First; linkedListNode3 != null; linkedListNode3 = linkedListNode3.Next)
                    {
                        Rect startBounds = linkedListNode3.Value.Value.Bounds;
                        if (!(FolderNode.ReadRectEdge(ref startBounds, 523, 585) <= maxEdgePlane))
                        {
                            break;
                        }
                        Rect endBounds = linkedListNode3.Value.Value.Bounds;
                        if (maxEdgePlane <= RenderBatch.GetRightEdge(ref endBounds, 423, 488))
                        {
                            activeSegments.Add(linkedListNode3.Value);
                        }
                    }
                    // Set by a real crossing or by moving the plane; if neither happens, the sweep
                    // ends.
                    bool advanced = false;
                    for (int i = 0; i < activeSegments.Count && !advanced && !split && !isClosed; i++)
                    {
                        LinkedListNode<Arc2> linkedListNode4 = activeSegments[i];
                        Arc2 value = linkedListNode4.Value;
                        for (int j = i + 1; j < activeSegments.Count && !advanced && !isClosed; j++)
                        {
                            LinkedListNode<Arc2> linkedListNode5 = activeSegments[j];
                            Arc2 value2 = linkedListNode5.Value;
                            // Ends that coincide mean the arcs between the two meet again at that
                            // point, forming a sub-loop; the start-point branch below handles the
                            // same case from the other side.
                            if (PointMath.Distance(value.EndPoint, value2.EndPoint) < CurveMath.Tolerance)
                            {
                                // On a closer match the end point is snapped to value2's, and the
                                // neighbouring arc's start is updated to keep the chain connected;
                                // for the last arc the neighbour is the first arc, since the chain
                                // is circular.
                                if (ScriptEditorControl.ArePointsEqual(value.EndPoint, value2.EndPoint, 247, 154))
                                {
                                    value.EndPoint = value2.EndPoint;
                                    if (linkedListNode4.Next != null)
                                    {
                                        linkedListNode4.Next.Value.StartPoint = value.EndPoint;
                                    }
                                    else
                                    {
                                        chain.First.Value.StartPoint = value.EndPoint;
                                    }
                                }
                                List<ShapeChain> subLoopPieces = this.ExtractSubLoop(chain, linkedListNode4, linkedListNode5);
                                // Fewer than two pieces means nothing was cut off, so the search
                                // continues with the next pair and the chain is not marked split.
                                if (subLoopPieces.Count == 2)
                                {
                                    foreach (ShapeChain item in subLoopPieces)
                                    {
                                        stack.Push(item);
                                    }
                                    split = true;
                                    break;
                                }
                            }
                            else if (PointMath.Distance(value.StartPoint, value2.StartPoint) < CurveMath.Tolerance)
                            {
                                // Mirror of the end-point case: the start is snapped and the
                                // previous arc's end, or the last arc's end for the first arc, is
                                // made to match.
                                if (ScriptEditorControl.ArePointsEqual(value.StartPoint, value2.StartPoint, 535, 634))
                                {
                                    value.StartPoint = value2.StartPoint;
                                    if (linkedListNode4.Previous != null)
                                    {
                                        linkedListNode4.Previous.Value.EndPoint = value.StartPoint;
                                    }
                                    else
                                    {
                                        chain.Last.Value.EndPoint = value.StartPoint;
                                    }
                                }
                                List<ShapeChain> loopPieces = this.ExtractLoop(chain, linkedListNode4, linkedListNode5);
                                if (loopPieces.Count == 2)
                                {
                                    foreach (ShapeChain item2 in loopPieces)
                                    {
                                        stack.Push(item2);
                                    }
                                    split = true;
                                    break;
                                }
                            }
                            else
                            {
                                // Only reached when neither the ends nor the starts coincide;
                                // candidate crossings are then filtered so that only points inside
                                // both arcs, and not shared by both as endpoints, can split.
                                Point3D[] points = value.IntersectWith(value2);
                                for (int m = 0; m < points.Length; m++)
                                {
                                    Point3D pos = points[m];
                                    if (value.IsEndpoint(pos) && value2.IsEndpoint(pos))
                                    {
                                        continue;
                                    }
                                    if (!value.ContainsPoint(pos))
                                    {
                                        continue;
                                    }
                                    if (!value2.ContainsPoint(pos))
                                    {
                                        continue;
                                    }
                                    SegmentPath firstPieces = value.SplitAt(pos);
                                    SegmentPath secondPieces = value2.SplitAt(pos);
                                    // If neither arc is actually divided by the point, the
                                    // crossing lies on an end of both arcs and needs no split.
                                    if (firstPieces.Count <= 1 && secondPieces.Count <= 1)
                                    {
                                        continue;
                                    }
                                    // Set before the split result is known, so the pair loops stop
                                    // after this crossing even when fewer than two pieces come
                                    // back.
                                    advanced = true;
                                    List<ShapeChain> crossingPieces = this.SplitAtIntersection(chain, linkedListNode4, linkedListNode5, firstPieces, secondPieces);
                                    if (crossingPieces.Count == 2)
                                    {
                                        foreach (ShapeChain item3 in crossingPieces)
                                        {
                                            stack.Push(item3);
                                        }
                                        split = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // With no meeting at this plane, the plane jumps to the first sorted edge
                    // beyond it; when no arc lies beyond, advanced stays false and the sweep
                    // finishes.
                    if (!advanced)
                    {
                        for (LinkedListNode<LinkedListNode<Arc2>> linkedListNode6 = linkedList.First; linkedListNode6 != null; linkedListNode6 = linkedListNode6.Next)
                        {
                            Rect nextBounds = linkedListNode6.Value.Value.Bounds;
                            if (FolderNode.ReadRectEdge(ref nextBounds, 644, 710) > maxEdgePlane)
                            {
                                Rect planeBounds = linkedListNode6.Value.Value.Bounds;
                                maxEdgePlane = FolderNode.ReadRectEdge(ref planeBounds, 275, 337);
                                advanced = true;
                                break;
                            }
                        }
                    }
                    // Sweeping stops once the chain was split, since its pieces are already on the
                    // stack, or once the plane cannot move further.
                    sweeping = advanced && !split;
                }
                // A chain that survived the whole sweep without a split has no meetings left and
                // is part of the result.
                if (!split)
                {
                    list.Add(chain);
                }
            }
            return list;
        }

        /// <summary>
        /// Used when from and to start at the same point: the arcs from 'from' up to, but not
        /// including, 'to' form a loop, and the rest stay in chain. For arcs A B C D E with from=B
        /// and to=E, the loop is B C D and chain keeps A E; with from=D and to=B the walk wraps,
        /// giving D E A and leaving B C.
        /// </summary>
        private List<ShapeChain> ExtractLoop(ShapeChain chain, LinkedListNode<Arc2> from, LinkedListNode<Arc2> to)
        {
            List<ShapeChain> list = new List<ShapeChain>();
            ShapeChain loop = new ShapeChain();
            LinkedListNode<Arc2> linkedListNode = from;
            // Stops at 'to' or when the chain is empty; if from equals to, nothing moves and only
            // chain is returned.
            while (linkedListNode != to && linkedListNode != null)
            {
                LinkedListNode<Arc2> next = linkedListNode.Next;
                linkedListNode.List.Remove(linkedListNode);
                if (linkedListNode.List == null)
                {
                    loop.AddLast(linkedListNode);
                }
                linkedListNode = next;
                if (linkedListNode == null)
                {
                    linkedListNode = chain.First;
                }
            }
            // Empty pieces are left out, so callers treat a count of two as a real split.
            if (loop.Count > 0)
            {
                list.Add(loop);
            }
            if (chain.Count > 0)
            {
                list.Add(chain);
            }
            return list;
        }

        /// <summary>
        /// Used when from and to end at the same point: the arcs after 'from' through 'to' itself
        /// form the loop. For A B C D E with from=B and to=D, the loop is C D and chain keeps A B
        /// E; if 'to' comes earlier in the chain than 'from', the walk wraps past the last node.
        /// </summary>
        private List<ShapeChain> ExtractSubLoop(ShapeChain chain, LinkedListNode<Arc2> from, LinkedListNode<Arc2> to)
        {
            List<ShapeChain> list = new List<ShapeChain>();
            LinkedListNode<Arc2> linkedListNode = from.Next;
            if (linkedListNode == null)
            {
                linkedListNode = chain.First;
            }
            ShapeChain loop = new ShapeChain();
            while (linkedListNode != to && linkedListNode != null)
            {
                LinkedListNode<Arc2> next = linkedListNode.Next;
                linkedListNode.List.Remove(linkedListNode);
                loop.AddLast(linkedListNode);
                linkedListNode = next;
                if (linkedListNode == null)
                {
                    linkedListNode = chain.First;
                }
            }
            // 'to' closes the sub-loop, since its end meets the end of 'from', so it is moved
            // after the walk stops in front of it.
            to.List.Remove(to);
            loop.AddLast(to);
            if (loop.Count > 0)
            {
                list.Add(loop);
            }
            if (chain.Count > 0)
            {
                list.Add(chain);
            }
            return list;
        }

        /// <summary>
        /// Splits chain at a point where first and second cross, giving two rings that each take
        /// one half of both arcs. chain1 runs first's leading part, second's trailing part, then
        /// the arcs after second back round to first; chain2 mirrors this from second. Both arcs
        /// are left out of the walks and replaced by their parts.
        /// </summary>
        private List<ShapeChain> SplitAtIntersection(ShapeChain chain, LinkedListNode<Arc2> first, LinkedListNode<Arc2> second, SegmentPath firstParts, SegmentPath secondParts)
        {
            List<ShapeChain> list = new List<ShapeChain>();
            // Successors are taken before any node moves, and a missing successor wraps to the
            // chain's first node.
            LinkedListNode<Arc2> afterSecond = second.Next;
            LinkedListNode<Arc2> afterFirst = first.Next;
            if (afterSecond == null)
            {
                afterSecond = chain.First;
            }
            if (afterFirst == null)
            {
                afterFirst = chain.First;
            }
            ShapeChain chain1 = new ShapeChain();
            chain1.AddLast(firstParts[0]);
            // A second part exists only when the crossing is inside that arc; otherwise its single
            // part is enough for the other chain.
            if (secondParts.Count == 2)
            {
                chain1.AddLast(secondParts[1]);
            }
            // Moves the arcs strictly between second and first, in circular order, into chain1.
            LinkedListNode<Arc2> linkedListNode = afterSecond;
            while (linkedListNode != first && linkedListNode != null)
            {
                LinkedListNode<Arc2> next = linkedListNode.Next;
                linkedListNode.List.Remove(linkedListNode);
                chain1.AddLast(linkedListNode);
                linkedListNode = next;
                if (linkedListNode == null)
                {
                    linkedListNode = chain.First;
                }
            }
            ShapeChain chain2 = new ShapeChain();
            chain2.AddLast(secondParts[0]);
            if (firstParts.Count == 2)
            {
                chain2.AddLast(firstParts[1]);
            }
            // Moves the arcs strictly between first and second into chain2; this walk starts after
            // chain1's walk has already taken its nodes out of chain.
            linkedListNode = afterFirst;
            while (linkedListNode != second && linkedListNode != null)
            {
                LinkedListNode<Arc2> next2 = linkedListNode.Next;
                linkedListNode.List.Remove(linkedListNode);
                chain2.AddLast(linkedListNode);
                linkedListNode = next2;
                if (linkedListNode == null)
                {
                    linkedListNode = chain.First;
                }
            }
            // Only the original first and second nodes can remain here, and their parts are
            // already in the two new chains, so chain is emptied.
            chain.Clear();
            if (chain1.Count > 0)
            {
                list.Add(chain1);
            }
            if (chain2.Count > 0)
            {
                list.Add(chain2);
            }
            return list;
        }
    }
}
