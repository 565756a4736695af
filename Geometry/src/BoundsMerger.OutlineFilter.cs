/*
 * Filters a list of candidate outlines against the current shape and decides whether two outlines'
 * edges cross. MergeAll drops empty outlines, then outlines outside the current bounds, tiny ones
 * and single-edge ones, and, when not kept inside, overlapping ones. It then sorts the survivors
 * by position and removes any that cross or come near the current chain before simplifying the
 * rest. CanMerge does the crossing test that MergeAll relies on. BypassChecks is read at several
 * points and cuts each routine short when set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class BoundsMerger
    {
        /// <summary>
        /// Sweeps across both outlines from left to right and reports whether
        /// any of their edges truly cross each other
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <returns></returns>
        private bool CanMerge(Outline first, Outline second)
        {
            Rect firstBounds = first.ReadBounds();
            Rect secondBounds = second.ReadBounds();
            if (!(secondBounds.Contains(firstBounds) || firstBounds.Contains(secondBounds) || firstBounds.IntersectsWith(secondBounds)))
            {
                return false;
            }

            // The sweep starts at the larger left edge, since neither outline has edges left of
            // its own bounds that could meet the other.
            double sweep = Math.Max(firstBounds.X, secondBounds.X);

            // Starting at true lets the first pass run; each later pass runs only if the previous
            // one found an edge starting right of the sweep.
            bool found = true;
            Contour firstEdges = new Contour();
            Contour secondEdges = new Contour();
            while (found)
            {
                if (BypassChecks)
                {
                    return false;
                }

                // The lists are reused between passes, so they must be emptied before they are
                // refilled.
                firstEdges.Clear();
                secondEdges.Clear();

                // Edges that straddle the sweep line
                foreach (ArcEdge edge in first)
                {
                    Rect edgeBounds = edge.Bounds();
                    if (edgeBounds.X <= sweep && edgeBounds.Right >= sweep)
                    {
                        firstEdges.Add(edge);
                    }
                }

                foreach (ArcEdge edge in second)
                {
                    Rect edgeBounds = edge.Bounds();
                    if (edgeBounds.X <= sweep && edgeBounds.Right >= sweep)
                    {
                        secondEdges.Add(edge);
                    }
                }

                foreach (ArcEdge firstEdge in firstEdges)
                {
                    foreach (ArcEdge secondEdge in secondEdges)
                    {
                        Point3D[] crossings = firstEdge.GetIntersections(secondEdge);
                        foreach (Point3D point in crossings)
                        {
                            // A point that is an endpoint of both edges counts as touching at a
                            // shared vertex, not as a crossing.
                            if (firstEdge.IsEndpoint(point) && secondEdge.IsEndpoint(point))
                            {
                                continue;
                            }

                            // Returning at the first point that lies on both edges is enough to
                            // prove the outlines cross.
                            if (firstEdge.ContainsPoint(point) && secondEdge.ContainsPoint(point))
                            {
                                return true;
                            }
                        }
                    }
                }

                // Move the sweep line on to the next edge start
                double next = 0d;
                // Each outline offers at most one candidate, the first edge in enumeration order
                // whose left edge lies past the sweep. The search therefore assumes the edges are
                // ordered by position.
                found = false;
                foreach (ArcEdge edge in first)
                {
                    Rect edgeBounds = edge.Bounds();
                    if (edgeBounds.X > sweep)
                    {
                        next = edgeBounds.X;
                        found = true;
                        break;
                    }
                }

                foreach (ArcEdge edge in second)
                {
                    Rect edgeBounds = edge.Bounds();
                    if (edgeBounds.X > sweep)
                    {
                        // The smaller of the two candidates wins. For example, candidates at 5 and
                        // 3 move the sweep to 3.
                        if (!found || edgeBounds.X < next)
                        {
                            next = edgeBounds.X;
                        }
                        found = true;
                        break;
                    }
                }

                // Next is always greater than sweep, so the sweep only moves right and the loop
                // ends once no edge starts further right.
                sweep = next;
            }

            return false;
        }

        public static bool Merge(Outline first, Outline second)
        {
            // A fresh instance is used, so CanMerge sees only the state a new BoundsMerger starts
            // with.
            BoundsMerger merger = new BoundsMerger();
            return merger.CanMerge(first, second);
        }

        /// <summary>
        /// Removes empty, tiny and conflicting outlines and simplifies the rest
        /// </summary>
        /// <param name="outlines"></param>
        /// <param name="keepInsideCurrent"></param>
        private void MergeAll(List<Outline> outlines, bool keepInsideCurrent)
        {
            Logger.Log(StringDecoder.DecodeString3(1540053166));

            // After each RemoveAt, the index is stepped back so the element that shifted into that
            // slot is also checked. The other filter loops follow the same rule.
            for (int index = 0; index < outlines.Count; index++)
            {
                if (outlines[index].Count == 0)
                {
                    outlines.RemoveAt(index--);
                }
            }

            if (outlines.Count == 0)
            {
                return;
            }

            // A single full circle big enough for the tool needs no work
            if (outlines.Count == 1 && outlines[0].First.Value.IsLargeArc && outlines[0].First.Value.Radius >= radius / 2d)
            {
                return;
            }

            if (keepInsideCurrent)
            {
                Rect currentBounds;
                for (int index = 0; index < outlines.Count; index++)
                {
                    Rect bounds = outlines[index].ReadBounds();
                    // The current bounds are read again on every pass rather than once before the
                    // loop.
                    currentBounds = current.ComputeBounds();
                    if (bounds.Width > currentBounds.Width)
                    {
                        outlines.RemoveAt(index--);
                        continue;
                    }

                    if (bounds.Height > currentBounds.Height)
                    {
                        outlines.RemoveAt(index--);
                        continue;
                    }

                    if (!current.ComputeBounds().Contains(bounds))
                    {
                        outlines.RemoveAt(index--);
                    }
                }
            }

            if (BypassChecks)
            {
                return;
            }

            // The minimum area is a sixth of a circle of the tool radius. For example, radius 6
            // gives 36π/6, about 18.85.
            double minimumArea = radius * radius * Math.PI / 6d;

            for (int index = 0; index < outlines.Count; index++)
            {
                outlines[index].ReadBounds();
                // The absolute value makes the test the same for outlines of either winding
                // direction.
                if (Math.Abs(outlines[index].ComputeSignedArea()) < minimumArea)
                {
                    outlines.RemoveAt(index--);
                }
            }

            for (int index = 0; index < outlines.Count; index++)
            {
                if (outlines[index].Count == 1)
                {
                    outlines.RemoveAt(index--);
                }
            }

            // Overlap removal runs only when outlines are not bound to the current shape and at
            // least two remain.
            if (!keepInsideCurrent && outlines.Count > 1)
            {
                List<Outline> remaining = RemoveOverlaps(outlines);
                outlines.Clear();
                outlines.AddRange(remaining);
            }

            // The current shape is turned into a chain and sorted once, and then it is compared
            // against every outline.
            Outline chain = current.ToChain();
            Outline sortedCurrent = SortByPosition(chain);
            List<Outline> sorted = new List<Outline>();

            for (int index = 0; index < outlines.Count; index++)
            {
                Outline sortedOutline = SortByPosition(outlines[index]);
                sorted.Add(sortedOutline);
                ViewRefresher.Refresh();
                // Outlines with 1000 or more edges skip the crossing test and are always kept.
                if (sortedOutline.Count >= 1000)
                {
                    continue;
                }

                if (CanMerge(sortedOutline, sortedCurrent))
                {
                    // Removing at the same index from both lists keeps sorted and outlines
                    // aligned, which the next loop depends on when it indexes both.
                    sorted.RemoveAt(index);
                    outlines.RemoveAt(index--);
                }
            }

            if (BypassChecks)
            {
                return;
            }

            for (int index = 0; index < outlines.Count; index++)
            {
                ViewRefresher.Refresh();
                if (sorted[index].Count >= 1000)
                {
                    continue;
                }

                // Outlines that lie within the radius distance of the current chain are removed,
                // even when they do not cross it.
                if (HasOverlap(sorted[index], sortedCurrent, radius))
                {
                    sorted.RemoveAt(index);
                    outlines.RemoveAt(index--);
                }
            }

            // Only the outlines left after every filter are simplified.
            for (int index = 0; index < outlines.Count; index++)
            {
                SimplifyNodes(outlines[index]);
            }
        }

        /// <summary>
        /// Sorts both outlines by position and tests them for overlap within the given distance, in
        /// the same way MergeAll tests outlines against the current chain.
        /// </summary>
        private bool AreClose(Outline first, Outline second, double distance)
        {
            Outline sortedFirst = SortByPosition(first);
            Outline sortedSecond = SortByPosition(second);
            return HasOverlap(sortedFirst, sortedSecond, distance);
        }
    }
}
