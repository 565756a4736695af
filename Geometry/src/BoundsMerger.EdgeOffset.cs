/*
 * Builds an offset copy of the edge list held in current and then repairs the joints between
 * neighbouring offset pieces. BuildPath shifts each edge by the offset. Straight edges move
 * sideways, arcs keep their centre and change radius, and large arcs become full circles. Each
 * piece carries its source index in current as its priority. ResolveIntersections then walks
 * adjacent pairs of that outline, including the closing last/first pair, and merges, trims or
 * bridges them. It looks current up by those priorities, so the indices must still match current
 * when it runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class BoundsMerger
    {
        /// <summary>
        /// Returns one offset piece per usable edge, in the same order as current. Pieces that
        /// collapse are skipped rather than replaced, so the outline can be shorter than current.
        /// </summary>
        private Outline BuildPath(
          double offset,
          bool inside)
        {
            Logger2.Debug(StringDecoder.DecodeString(540081783));
            Outline outline = new Outline();
            // An empty current gives an empty outline, which ResolveIntersections returns from at
            // once.
            if (current.Count != 0)
            {
                // Counts every edge in current, including skipped ones, so each piece's priority
                // is the index of its source edge.
                int edgeIndex = 0;
                foreach (ArcEdge edge in current)
                {
                    if (edge.IsLargeArc)
                    {
                        Point3D point;
                        if (inside)
                        {
                            // Inside offsets shrink the circle by the adjusted offset. If nothing
                            // positive is left, the circle vanishes and no piece is added.
                            double shrunk = edge.Radius - Tolerances.Adjust(offset);
                            if (shrunk <= 0.0)
                            {
                                edgeIndex++;
                                continue;
                            }
                            // The point lies on the ray from the centre through the edge's start
                            // point, at the new radius.
                            point = VectorMath.PointAtDistance(edge.Center(), edge.StartPoint(), shrunk);
                        }
                        else
                            point = VectorMath.PointAtDistance(edge.Center(), edge.StartPoint(), edge.Radius + Tolerances.Adjust(offset));
                        // Start and end are the same point, so the piece stays a closed circle
                        // around the original centre.
                        outline.AddLast(new PrioritizedPlacement(point, edge.Center(), point, edge.IsClockwise, edgeIndex++));
                    }
                    else if (edge.IsArc)
                    {
                        // Clockwise arcs shrink and counterclockwise arcs grow. For example,
                        // radius 10 with offset 2 gives 8 when clockwise and 12 otherwise.
                        double radius = edge.IsClockwise ? edge.Radius - offset : edge.Radius + offset;
                        Point3D start = VectorMath.PointAtDistance(edge.Center(), edge.StartPoint(), radius);
                        Point3D end = VectorMath.PointAtDistance(edge.Center(), edge.EndPoint(), radius);
                        PrioritizedPlacement arc = new PrioritizedPlacement(start, edge.Center(), end, edge.IsClockwise, edgeIndex++);
                        // An offset larger than a clockwise arc's radius collapses it, so arcs
                        // with no positive radius are dropped (arc.Radius is a distance, never
                        // negative). The index counter still advances, so later priorities stay
                        // aligned with current.
                        if (radius > 0.0)
                            outline.AddLast(arc);
                    }
                    else
                    {
                        // The offset direction is the edge direction turned by 90 degrees and kept
                        // within 0 to 360. For example, a sweep angle of 300 gives 390, which
                        // becomes 30.
                        double angle = edge.SweepAngle + 90.0;
                        if (angle >= 360.0)
                            angle -= 360.0;
                        // Both endpoints move the same distance in that direction, so the line
                        // stays parallel to the source edge.
                        PrioritizedPlacement line = new PrioritizedPlacement(VectorMath.PolarPoint(edge.StartPoint(), angle, offset), VectorMath.PolarPoint(edge.EndPoint(), angle, offset), edgeIndex++);
                        outline.AddLast(line);
                    }
                }
            }
            return outline;
        }

        private void ResolveIntersections(
          Outline outline,
          bool inside,
          double depth)
        {
            Logger2.Debug(StringDecoder.DecodeString6(224053947));
            // With fewer than two pieces there is no joint to repair.
            if (outline.Count <= 1)
                return;
            // The length and gap limits scale with the radius field, and Tolerances.Epsilon is
            // also passed in as the lower value. The deviation limit uses a smaller fraction of
            // the radius.
            double minLength = Interpolator.Max(Tolerances.Epsilon, 0.05 * radius, 331, 261);
            double maxDeviation = Interpolator.Max(Tolerances.Epsilon, 0.01 * radius, 118, 56);
            double minGap = Interpolator.Max(Tolerances.Epsilon, 0.05 * radius, 388, 458);
            // The outline stores ArcEdge nodes, but every value read below is cast to
            // PrioritizedPlacement, the type BuildPath adds.
            LinkedListNode<ArcEdge> linkedListNode1 = outline.First;
            LinkedListNode<ArcEdge> linkedListNode2 = linkedListNode1.Next;
            try
            {
                bool advancePair = true;
                bool beforeWrap = true;
                bool keepLooping = true;
                // keepLooping lags beforeWrap by one step. After the list wraps to the last/first pair, that
                // pair is handled once more before the loop exits.
                while (keepLooping && !BypassChecks)
                {
                    // advancePair false means the pair was merged and the current node must be compared
                    // again with its new neighbour.
                    advancePair = true;
                    PrioritizedPlacement first = (PrioritizedPlacement)linkedListNode1.Value;
                    PrioritizedPlacement second = (PrioritizedPlacement)linkedListNode2.Value;
                    double gap = VectorMath.Distance(first.EndPoint(), second.StartPoint());
                    // Pairs whose end and start lie within minLength are left untouched.
                    if (gap > minLength)
                    {
                        if (first.IsLine() && second.IsLine())
                        {
                            // Lines with the same direction are joined into one. The first line
                            // takes the second's end point, and the second node is removed.
                            if (first.SweepAngle == second.SweepAngle)
                            {
                                first.EndPoint(second.EndPoint());
                                outline.Remove(linkedListNode2);
                                linkedListNode2 = linkedListNode1.Next;
                                advancePair = false;
                            }
                            else
                            {
                                // Only a single crossing is handled here. Any other count leaves
                                // the pair unchanged.
                                Point3D[] crossings = first.GetIntersections(second);
                                if (crossings.Length == 1)
                                {
                                    bool onFirst = first.ContainsPoint(crossings[0]);
                                    bool onSecond = second.ContainsPoint(crossings[0]);
                                    // If the crossing lies on neither line, the corner is filled.
                                    // Wide gaps get an arc centred on the source vertex, which is
                                    // current[second.Priority].StartPoint(), and narrow gaps get a
                                    // straight connector.
                                    if (!onFirst && !onSecond)
                                    {
                                        if (gap > minGap)
                                        {
                                            // The bridge's direction is flipWinding for outside
                                            // offsets and its inverse for inside ones.
                                            PrioritizedPlacement bridge = new PrioritizedPlacement(first.EndPoint(), current[second.Priority].StartPoint(), second.StartPoint(), inside ? !flipWinding : flipWinding);
                                            // Arcs that are large, too short or sweep more than
                                            // 350 degrees are replaced by a straight connector.
                                            if (!bridge.IsLargeArc && bridge.Length() > minLength && (!bridge.IsArc || bridge.SweepAngle <= 350.0))
                                                outline.AddAfter(linkedListNode1, bridge);
                                            else
                                                outline.AddAfter(linkedListNode1, new PrioritizedPlacement(first.EndPoint(), second.StartPoint()));
                                        }
                                        else
                                            outline.AddAfter(linkedListNode1, new PrioritizedPlacement(first.EndPoint(), second.StartPoint()));
                                    }
                                    else if (onFirst && onSecond && !second.IsAlongDirection(crossings[0]))
                                    {
                                        // When the crossing lies on both lines, both are trimmed
                                        // to meet there.
                                        first.EndPoint(crossings[0]);
                                        second.StartPoint(crossings[0]);
                                    }
                                    else
                                        outline.AddAfter(linkedListNode1, new PrioritizedPlacement(first.EndPoint(), second.StartPoint()));
                                }
                            }
                        }
                        else if (first.IsArc && second.IsArc && first.Radius == second.Radius && first.IsClockwise == second.IsClockwise && PathBuilder2.PointsEqual(first.Center(), second.Center(), 865, 797))
                        {
                            // Arcs with the same centre, radius and direction are parts of one
                            // circle, so they merge like collinear lines.
                            first.EndPoint(second.EndPoint());
                            outline.Remove(linkedListNode2);
                            linkedListNode2 = linkedListNode1.Next;
                            advancePair = false;
                        }
                        else
                        {
                            Point3D[] crossings = first.GetIntersections(second);
                            // With no crossing and a wide gap, an unusable bridge is not swapped
                            // for a line. Instead the second piece's start is moved onto the first
                            // piece's end.
                            if (crossings.Length == 0)
                            {
                                if (gap > minGap)
                                {
                                    PrioritizedPlacement bridge = new PrioritizedPlacement(first.EndPoint(), current[second.Priority].StartPoint(), second.StartPoint(), inside ? !flipWinding : flipWinding);
                                    if (bridge.IsLargeArc || !(bridge.Length() > minLength) || bridge.IsArc && bridge.SweepAngle > 350.0)
                                        linkedListNode2.Value.StartPoint(linkedListNode1.Value.EndPoint());
                                    else
                                        outline.AddAfter(linkedListNode1, bridge);
                                }
                                else
                                    outline.AddAfter(linkedListNode1, new PrioritizedPlacement(first.EndPoint(), second.StartPoint()));
                            }
                            else
                            {
                                Point3D crossing = crossings[0];
                                // With two crossings, the one nearer the first piece's end point
                                // is used.
                                if (crossings.Length == 2 && VectorMath.Distance(first.EndPoint(), crossing) > VectorMath.Distance(first.EndPoint(), crossings[1]))
                                    crossing = crossings[1];
                                bool onFirst = first.ContainsPoint(crossing);
                                bool onSecond = second.ContainsPoint(crossing);
                                if (onFirst && onSecond)
                                {
                                    first.EndPoint(crossing);
                                    second.StartPoint(crossing);
                                    // Trimming can leave the first arc sweeping almost a full
                                    // turn. Above 355 degrees it is replaced by a straight line
                                    // between its new endpoints.
                                    if (first.IsArc && first.SweepAngle > 355.0)
                                        linkedListNode1.Value = new PrioritizedPlacement(first.StartPoint(), first.EndPoint());
                                }
                                else if (!onFirst && !onSecond)
                                {
                                    if (gap > minGap)
                                    {
                                        PrioritizedPlacement bridge = new PrioritizedPlacement(first.EndPoint(), current[second.Priority].StartPoint(), second.StartPoint(), inside ? !flipWinding : flipWinding);
                                        // An acceptable bridge is kept as an arc only if the point
                                        // from Bounds2 lies more than maxDeviation from its chord
                                        // midpoint. Otherwise the chord is used.
                                        if (bridge.IsLargeArc || !(bridge.Length() > minLength) || bridge.IsArc && bridge.SweepAngle > 350.0)
                                            linkedListNode2.Value.StartPoint(linkedListNode1.Value.EndPoint());
                                        else if (VectorMath.Distance(bridge.Bounds2(), VectorMath.Midpoint(bridge.StartPoint(), bridge.EndPoint())) > maxDeviation)
                                            outline.AddAfter(linkedListNode1, bridge);
                                        else
                                            outline.AddAfter(linkedListNode1, new PrioritizedPlacement(bridge.StartPoint(), bridge.EndPoint()));
                                    }
                                    else
                                        outline.AddAfter(linkedListNode1, new PrioritizedPlacement(first.EndPoint(), second.StartPoint()));
                                }
                                else
                                    outline.AddAfter(linkedListNode1, new PrioritizedPlacement(first.EndPoint(), second.StartPoint()));
                            }
                        }
                    }
                    // Moving to the old second node skips any bridge just inserted after the first
                    // node, so bridges are never compared again.
                    if (advancePair)
                    {
                        linkedListNode1 = linkedListNode2;
                        linkedListNode2 = linkedListNode2.Next;
                    }
                    keepLooping = beforeWrap;
                    // At the end of the list, processing wraps to the last/first pair to close the
                    // contour, and beforeWrap is cleared so that wrap happens once.
                    if (linkedListNode2 == null)
                    {
                        linkedListNode1 = outline.Last;
                        linkedListNode2 = outline.First;
                        beforeWrap = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the walk and is logged. The outline keeps whatever changes
                // were already made.
                Logger2.Error(new object[] { ex.Message });
            }
        }
    }
}
