/*
 * Builds offset copies of a chain of line and arc segments and tidies the joins between
 * neighbouring segments. OffsetChain first splits arcs where they cross a neighbour. It then
 * offsets every segment to both sides: OffsetVertex handles lines, OffsetCapVertex handles large
 * arcs and OffsetJoinVertex handles other arcs. It returns only the positive-side pieces and links
 * both sides to the source segment through Previous and Next. NormalizeChain extends perpendicular
 * line pairs to their meeting point when IntersectsOutline finds no outline edge within the shared
 * radius of it, and closes looped chains.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class MeshSlicer
    {
        /// <summary>
        /// Modifies the chain in place by inserting split pieces and setting ordinals and links,
        /// then returns a new polygon that holds only the offset pieces built with the positive
        /// offset.
        /// </summary>
        private Polygon2 OffsetChain(Polygon2 chain, double offset)
        {
            FileLogger.Acknowledge(StringDecoder.DecodeString4(978986653));

            Polygon2 result = new Polygon2();

            // offset arcs with a radius below this are replaced by straight lines
            double minRadius = radius * 0.01;

            // The bound is re-read every pass, so pieces inserted at i + 1 are paired with their
            // own successor on later iterations.
            for (int i = 0; i < chain.Count - 1; i++)
            {
                ArcSegment firstSeg = chain[i];
                ArcSegment secondSeg = chain[i + 1];

                // Splitting applies only where at least one of the pair is an arc, because two
                // lines are never split here.
                if (!firstSeg.IsArc && !secondSeg.IsArc)
                    continue;

                Point3D[] intersections = firstSeg.IntersectWith(secondSeg);
                foreach (Point3D point in intersections)
                {
                    if (!firstSeg.IsPointInArcRange(point) || !secondSeg.IsPointInArcRange(point))
                        continue;

                    // Intersections at either segment's start are skipped, which keeps the
                    // existing joint from being split again.
                    if (firstSeg.IsNearStartPoint(point) || secondSeg.IsNearStartPoint(point))
                        continue;

                    // The first segment is split at the crossing and its remainder is halved at
                    // its midpoint. The first segment is then trimmed to end at the first half,
                    // and the second half is inserted after it.
                    Polygon2 split = firstSeg.SplitAtPoint(point);
                    Polygon2 halves = split[1].SplitAtPoint(split[1].GetMidpoint());
                    firstSeg.SetEndPoint(halves[0].GetEndPoint());

                    // A second half that would be a large arc is replaced by a straight segment
                    // with the same endpoints.
                    if (halves[1].IsLargeArc)
                    {
                        chain.Insert(i + 1, new ArcSegment(firstSeg.GetEndPoint(), halves[1].GetEndPoint(), null));
                    }
                    else
                    {
                        chain.Insert(i + 1, halves[1]);
                    }
                }
            }

            int ordinal = 0;
            // Each segment gets an index, and both of its offset pieces carry that same index.
            foreach (ArcSegment segment in chain)
            {
                segment.SetOrdinal(ordinal);

                ArcSegment leftSeg = null;
                ArcSegment rightSeg = null;

                // Lines always produce both sides. For arcs, either side can come back null and is
                // then left out.
                if (segment.IsLine())
                {
                    leftSeg = this.OffsetVertex(segment, offset);
                    leftSeg.SetOrdinal(ordinal);
                    result.Add(leftSeg);

                    rightSeg = this.OffsetVertex(segment, -offset);
                    rightSeg.SetOrdinal(ordinal);
                }
                else if (segment.IsLargeArc)
                {
                    leftSeg = this.OffsetCapVertex(segment, offset);
                    if (leftSeg != null)
                    {
                        leftSeg.SetOrdinal(ordinal);
                        result.Add(leftSeg);

                        rightSeg = this.OffsetCapVertex(segment, -offset);
                        if (rightSeg != null)
                            rightSeg.SetOrdinal(ordinal);
                    }
                }
                else
                {
                    leftSeg = this.OffsetJoinVertex(segment, offset);
                    if (leftSeg != null)
                    {
                        leftSeg.SetOrdinal(ordinal);
                        // For example, with radius 5 the threshold is 0.05, so an offset arc of
                        // radius 0.03 becomes a straight segment between the same endpoints.
                        if (leftSeg.Radius < minRadius)
                        {
                            leftSeg = new ArcSegment(leftSeg.GetStartPoint(), leftSeg.GetEndPoint(), null);
                            result.Add(leftSeg);
                            leftSeg.SetOrdinal(ordinal);
                        }
                        else
                        {
                            result.Add(leftSeg);
                        }
                    }

                    rightSeg = this.OffsetJoinVertex(segment, -offset);
                    if (rightSeg != null)
                    {
                        rightSeg.SetOrdinal(ordinal);
                        if (rightSeg.Radius < minRadius)
                        {
                            rightSeg = new ArcSegment(rightSeg.GetStartPoint(), rightSeg.GetEndPoint(), null);
                            rightSeg.SetOrdinal(ordinal);
                        }
                    }
                }

                // Previous holds a clone of the positive-side piece, so it is not the same object
                // that was added to the result. Next holds the negative-side piece directly.
                if (leftSeg != null)
                    segment.Previous = leftSeg.Clone();

                segment.Next = rightSeg;

                // When isClosed is set, the loop stops after the first segment, so only that
                // segment is offset.
                if (isClosed)
                    break;

                ordinal++;
            }

            return result;
        }

        /// <summary>
        /// Shifts both endpoints along the left-hand unit normal (-dy, dx)/length. For example,
        /// (0,0)-&gt;(10,0) with offset 2 becomes (0,2)-&gt;(10,2), and offset -2 gives
        /// (0,-2)-&gt;(10,-2).
        /// </summary>
        private ArcSegment OffsetVertex(ArcSegment segment, double offset)
        {
            Point3D start = segment.GetStartPoint();
            Point3D end = segment.GetEndPoint();

            double dx = end.X - start.X;
            double dy = end.Y - start.Y;

            double hyp = Math.Sqrt(dx * dx + dy * dy);

            double xOffset = -dy / hyp;
            double yOffset = dx / hyp;

            xOffset *= offset;
            yOffset *= offset;

            return new ArcSegment(start.X + xOffset, start.Y + yOffset, start.Z,
                end.X + xOffset, end.Y + yOffset, end.Z, null);
        }

        /// <summary>
        /// Keeps the arc's center and moves both endpoints by the offset along X only.
        /// </summary>
        private ArcSegment OffsetCapVertex(ArcSegment segment, double offset)
        {
            // A non-positive offset yields no piece unless the arc's own radius exceeds the radius
            // field.
            if (offset <= 0 && !(radius < segment.Radius))
            {
                return null;
            }

            Point3D start = segment.GetStartPoint();
            Point3D center = segment.GetCenterPoint();
            Point3D end = segment.GetEndPoint();

            return new ArcSegment(start.X + offset, start.Y, start.Z,
                center.X, center.Y, center.Z,
                end.X + offset, end.Y, end.Z,
                segment.Clockwise, null);
        }

        /// <summary>
        /// Moves each endpoint along its radius away from the center by the offset. The sign flips
        /// for counter-clockwise arcs, so for both directions the same offset sign gives the same
        /// side relative to travel.
        /// </summary>
        private ArcSegment OffsetJoinVertex(ArcSegment segment, double offset)
        {
            // For example, a clockwise arc centred at (0,0) starting at (5,0) with offset 1 starts
            // at (6,0). A counter-clockwise one starts at (4,0).
            double sign = 1;
            if (!segment.Clockwise)
                sign = -1;

            Point3D start = segment.GetStartPoint();
            Point3D center = segment.GetCenterPoint();
            Point3D end = segment.GetEndPoint();

            double dx = start.X - center.X;
            double dy = start.Y - center.Y;
            double hyp = Math.Sqrt(dx * dx + dy * dy);
            double startXOffset = dx / hyp;
            double startYOffset = dy / hyp;
            startXOffset = startXOffset * offset * sign;
            startYOffset = startYOffset * offset * sign;

            dx = end.X - center.X;
            dy = end.Y - center.Y;
            hyp = Math.Sqrt(dx * dx + dy * dy);
            double endXOffset = dx / hyp;
            double endYOffset = dy / hyp;
            endXOffset = endXOffset * offset * sign;
            endYOffset = endYOffset * offset * sign;

            Point3D offsetStart = new Point3D(start.X + startXOffset, start.Y + startYOffset, start.Z);
            Point3D offsetEnd = new Point3D(end.X + endXOffset, end.Y + endYOffset, end.Z);

            // When both moved endpoints pass the IsInsideTriangle test against their original
            // point and the center, no offset piece is produced.
            if (this.IsInsideTriangle(segment.GetStartPoint(), offsetStart, segment.GetCenterPoint())
                && this.IsInsideTriangle(segment.GetEndPoint(), offsetEnd, segment.GetCenterPoint()))
            {
                return null;
            }

            ArcSegment offsetSeg = new ArcSegment(start.X + startXOffset, start.Y + startYOffset, start.Z,
                center.X, center.Y, center.Z,
                end.X + endXOffset, end.Y + endYOffset, end.Z,
                segment.Clockwise, null);

            // An offset that turns into a large arc is discarded.
            if (offsetSeg.IsLargeArc)
            {
                return null;
            }
            return offsetSeg;
        }

        /// <summary>
        /// Chains with fewer than two segments are left untouched.
        /// </summary>
        private void NormalizeChain(Polygon2 chain)
        {
            if (chain.Count < 2)
            {
                return;
            }

            chain[1].Clone();
            if (chain.Count > 1)
            {
                int i = 1;
                // Walks consecutive pairs in order, so each segment is compared with the one after
                // it.
                for (ArcSegment prev = chain[0]; i < chain.Count; i++)
                {
                    ArcSegment next = chain[i];
                    this.AddJoinVertices(prev, next);
                    prev = next;
                }
            }

            this.ThrottleUpdate();

            // For looped chains whose first segment is not a large arc, the last segment's end is
            // set to the first segment's start so the loop closes on that point.
            if (hasLoop && !chain.First().IsLargeArc)
            {
                chain[chain.Count - 1].InitEndPoint(chain[0].GetStartPoint());
                chain[0].InitStartPoint(chain[chain.Count - 1].GetEndPoint());
            }
        }

        /// <summary>
        /// Joins two lines that have a gap between them by moving the first line's end and the
        /// second line's start to their common intersection point.
        /// </summary>
        private void AddJoinVertices(ArcSegment first, ArcSegment second)
        {
            // Pairs whose squared gap is within ParallelTolerance already touch and are left as
            // they are.
            if (!(Point3DExtensions.DistanceSquared(first.GetEndPoint(), second.GetStartPoint()) > CurveGeometry.ParallelTolerance))
            {
                return;
            }

            if (!first.IsLine() || !second.IsLine())
            {
                return;
            }

            bool onFirst = false;
            bool onSecond = false;

            Point3D newPoint = CurveGeometry.IntersectLines(first.GetStartPoint(), first.GetEndPoint(),
                                                            second.GetStartPoint(), second.GetEndPoint(),
                                                            ref onFirst, ref onSecond);

            // The pair is joined only when the lines are perpendicular and IntersectLines reports
            // the same on-segment flag for both.
            if (!this.IsPerpendicular(first, second) || onFirst != onSecond)
            {
                return;
            }

            // The join is applied only when a circle of the shared radius around the new point
            // meets no outline edge.
            if (!IntersectsOutline(newPoint))
            {
                first.InitEndPoint(newPoint);
                second.InitStartPoint(newPoint);
            }
        }

        /// <summary>
        /// Tests the dot product of the two direction vectors against SmallTolerance. The vectors
        /// are not normalized, so the product grows with the segment lengths.
        /// </summary>
        private bool IsPerpendicular(ArcSegment first, ArcSegment second)
        {
            double x1 = first.GetEndPoint().X - first.GetStartPoint().X;
            double y1 = first.GetEndPoint().Y - first.GetStartPoint().Y;
            double x2 = second.GetEndPoint().X - second.GetStartPoint().X;
            double y2 = second.GetEndPoint().Y - second.GetStartPoint().Y;

            // For example, (10,0) and (0,5) give 0 and count as perpendicular, while (10,0) and
            // (1,5) give 10.
            double dot = x1 * x2 + y2 * y1;

            return Math.Abs(dot) < CurveGeometry.SmallTolerance;
        }

        /// <summary>
        /// Returns true as soon as any outline segment near the point meets the circle of the
        /// shared radius around it, at a spot inside that segment's range.
        /// </summary>
        private bool IntersectsOutline(Point3D pntToCheck)
        {
            // The square box of side 2 × radius limits the edgeLookup query to segments that could
            // reach the circle.
            Rect area = new Rect(pntToCheck.X - radius, pntToCheck.Y - radius, 2 * radius, 2 * radius);

            List<ArcSegment> candidates = edgeLookup.Query(area);
            foreach (ArcSegment segment in candidates)
            {
                Point3D[] hits = null;
                if (segment.IsLine())
                {
                    hits = CurveGeometry.IntersectSegmentWithCircle(segment.GetStartPoint(), segment.GetEndPoint(), pntToCheck, radius);
                }
                else
                {
                    // For arcs, the hit points come from ComputeBezierTangentHandles, which is
                    // given the arc's center and radius and the test circle.
                    hits = CurveGeometry.ComputeBezierTangentHandles(segment.GetCenterPoint(), segment.Radius, pntToCheck, radius);
                }

                // Hits outside the segment's own range are ignored, so only real contacts count.
                foreach (Point3D hit in hits)
                {
                    if (segment.IsPointInArcRange(hit))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
