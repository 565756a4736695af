/*
 * Breaks a closed outline of line and arc segments into loops that no longer touch or overlap
 * themselves, then turns each loop into contours. Loops wait on a stack: each popped loop gets a
 * fresh spatial index of its segments, and each segment is tested against nearby non-adjacent
 * ones. On the first touching or overlapping pair, the loop is cut into two smaller loops that are
 * pushed back. A loop with no such pair is kept as a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Geometry {
    public partial class MeshSlicer {
        /// <summary>
        /// Output is the contours of every loop from FindPaths, concatenated in the order FindPaths
        /// returns the loops.
        /// </summary>
        List<Polygon2> ExpandPaths(Polygon2 polygon) {
            List<Polygon2> paths = FindPaths(polygon);
            List<Polygon2> result = new List<Polygon2>();

            foreach (Polygon2 path in paths)
                result.AddRange(BuildContours(path));

            return result;
        }

        /// <summary>
        /// Ordinals are treated as indexes into the polygon being examined. Each split builds two
        /// pieces whose sizes add up to at most the parent's size, and each piece is smaller than
        /// its parent, so the loop ends.
        /// </summary>
        List<Polygon2> FindPaths(Polygon2 polygon) {
            List<Polygon2> result = new List<Polygon2>();
            bool split = false;
            QuadRectNode<ArcSegment> index = null;

            Stack<Polygon2> pending = new Stack<Polygon2>();
            pending.Push(polygon);

            while (pending.Count > 0) {
                Polygon2 current = pending.Pop();
                // The index is rebuilt for each popped polygon because the candidates and ordinals
                // must refer to that polygon's own segments.
                index = BuildPointIndex(current);
                split = false;
                int i = 0;

                // The loop stops once split is set, because current has already been replaced by
                // its pieces on the stack.
                for (; i < current.Count && !split; ++i) {
                    ArcSegment first = current[i];

                    List<ArcSegment> candidates = index.Query(first.GetBounds());

                    foreach (ArcSegment second in candidates) {
                        // A segment never pairs with itself or its neighbours. Ordinals 0 and
                        // Count-1 also count as neighbours because the outline is closed.
                        if (first.GetOrdinal() == second.GetOrdinal())
                            continue;

                        if (first.GetOrdinal() + 1 == second.GetOrdinal())
                            continue;

                        if (first.GetOrdinal() - 1 == second.GetOrdinal())
                            continue;

                        if (first.GetOrdinal() == 0 && second.GetOrdinal() == current.Count - 1)
                            continue;

                        if (second.GetOrdinal() == 0 && first.GetOrdinal() == current.Count - 1)
                            continue;

                        // Only pairs of the same kind are tested: two lines or two arcs.
                        if (first.IsLine() != second.IsLine())
                            continue;

                        // The end of first touches the start of a later, non-adjacent segment, so
                        // the outline pinches. With 6 segments, first 1 and second 4 give inner =
                        // 2,3 and outer = 0,1,4,5.
                        if (Point3DExtensions.DistanceSquared(first.GetEndPoint(), second.GetStartPoint()) < CurveGeometry.ParallelTolerance) {
                            split = true;

                            Polygon2 inner = new Polygon2();
                            Polygon2 outer = new Polygon2();

                            if (first.GetOrdinal() < second.GetOrdinal()) {
                                int l = first.GetOrdinal() + 1;

                                while (l < second.GetOrdinal()) {
                                    inner.Add(current[l]);
                                    l++;
                                }

                                pending.Push(inner);

                                int m = 0;

                                while (m < first.GetOrdinal() + 1) {
                                    outer.Add(current[m]);
                                    m++;
                                }

                                int n = second.GetOrdinal();

                                while (n < current.Count) {
                                    outer.Add(current[n]);
                                    n++;
                                }
                            }
                            else {
                                // In the wrapped case, with 6 segments, first 4 and second 1 give
                                // inner = 5,0 and outer = 1,2,3,4.
                                int l = first.GetOrdinal() + 1;

                                while (l < current.Count) {
                                    inner.Add(current[l]);
                                    l++;
                                }

                                int m = 0;

                                while (m < second.GetOrdinal()) {
                                    inner.Add(current[m]);
                                    m++;
                                }

                                pending.Push(inner);

                                int n = second.GetOrdinal();

                                while (n < first.GetOrdinal() + 1) {
                                    outer.Add(current[n]);
                                    n++;
                                }
                            }

                            // Outer is pushed last, so it is the next polygon popped.
                            pending.Push(outer);
                            // This leaves only the candidate loop. The outer loop ends through its
                            // split condition.
                            break;
                        }

                        if (!IsLeftOf(first, second))
                            continue;

                        if (!AreParallel(first, second))
                            continue;

                        // From here on, only same-kind segments that lie to one side of each other
                        // and run parallel are considered. A split happens only if one segment's
                        // start falls within the other's range. When it is second's range that
                        // contains first's start, from and to are swapped.
                        int from = first.GetOrdinal();
                        int to = second.GetOrdinal();
                        split = false;

                        if (first.IsPointInArcRange(second.GetStartPoint())) {
                            split = true;
                        }
                        else if (second.IsPointInArcRange(first.GetStartPoint())) {
                            split = true;
                            from = second.GetOrdinal();
                            to = first.GetOrdinal();
                        }

                        if (!split)
                            continue;

                        Polygon2 outside = new Polygon2();

                        if (from < to) {
                            // A new bridging segment joins the two overlapping segments. The
                            // remaining segments run from after to, wrapping past the end, up to
                            // before from. With 6 segments, from 1 and to 4 leave segments 5,0.
                            outside.Add(new ArcSegment(first.GetStartPoint(), second.GetEndPoint(), null));

                            int y = to + 1;

                            while (y < current.Count) {
                                outside.Add(current[y]);
                                y++;
                            }

                            int z = 0;

                            while (z < from) {
                                outside.Add(current[z]);
                                z++;
                            }
                        }
                        else {
                            outside.Add(new ArcSegment(second.GetStartPoint(), first.GetEndPoint(), null));

                            int y = to + 1;

                            while (y < from) {
                                outside.Add(current[y]);
                                y++;
                            }
                        }

                        pending.Push(outside);

                        // Inside gets the opposite bridge plus the segments between from and to.
                        // With from 1 and to 4, that is segments 2,3. In the else branch, it runs
                        // from after from, wrapping through the end, up to before to.
                        Polygon2 inside = new Polygon2();

                        if (from < to) {
                            inside.Add(new ArcSegment(second.GetStartPoint(), first.GetEndPoint(), null));

                            int y = from + 1;

                            while (y < to) {
                                inside.Add(current[y]);
                                y++;
                            }
                        }
                        else {
                            inside.Add(new ArcSegment(first.GetStartPoint(), second.GetEndPoint(), null));

                            int y = from + 1;

                            while (y < current.Count) {
                                inside.Add(current[y]);
                                y++;
                            }

                            int z = 0;

                            while (z < to) {
                                inside.Add(current[z]);
                                z++;
                            }
                        }

                        pending.Push(inside);
                        break;
                    }
                }

                // Only a polygon in which no pair triggered a split becomes a result.
                if (!split)
                    result.Add(current);
            }

            return result;
        }
    }
}
