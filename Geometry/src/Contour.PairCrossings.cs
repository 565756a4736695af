/*
 * Builds the closed contours produced by combining this contour with another. Both are cloned and
 * cleaned of zero-length edges, large arcs are cut into quarters, and edges that satisfy
 * IsContinuousWith and Intersects are split at each other's end points. Every pair of edges with
 * overlapping bounds is then turned into ContourInfo entries, one list per contour, and each pair
 * of entries shares a Parent object so the two can be linked after MergeSpans. The linked entries
 * are then walked, switching lists at crossings, and each walk that closes becomes a result. The
 * local first/second variables are swapped at every switch, so later ContainsPoint calls test the
 * contour held in second at that moment.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class Contour : List<ArcEdge>
    {
        /// <summary>
        /// Returns an empty list when no pair of edges crosses, touches or has matching end points;
        /// otherwise it returns one contour per closed walk.
        /// </summary>
        protected List<Contour> Combine(Contour other)
        {
            // The result list is returned even when an exception stops the work, and then holds
            // the loops closed before it.
            List<Contour> contours = new List<Contour>();//список контуров
            try
            {
                // Millisecond tick of the last Diagnostics2.DoEvents call; each loop below calls
                // it again once more than 250 ms have passed.
                int lastRefresh = Environment.TickCount;
                Contour first = null;
                Contour second = null;
                // When this contour starts with a large arc and the other does not, the other
                // becomes first; in every other case this one does. An empty contour throws here,
                // which the outer catch logs.
                if (base[0].IsLargeArc && !other[0].IsLargeArc)
                {
                    first = other.Clone();
                    second = this.Clone();
                }
                else
                {
                    first = this.Clone();
                    second = other.Clone();
                }
                first.ComputeNormal();
                second.ComputeNormal();
                //удаляем кривые нулевой длины
                for (int e = 0; e < first.Count; e++)
                {
                    //длина кривой
                    if (first[e].Length() < Tolerances.Epsilon)
                    {
                        // A zero-length edge is dropped by moving the end of its predecessor (the
                        // last edge when it is edge 0) to the dropped edge's end, so the contour
                        // stays joined.
                        if (e > 0)
                            first[e - 1].AssignEnd(first[e].EndPoint());
                        else
                            first[first.Count - 1].AssignEnd(first[e].EndPoint());
                        // e-- keeps the index on the edge that slid into the freed slot, so runs
                        // of zero-length edges are all removed.
                        first.RemoveAt(e--);
                    }
                }
                // Same clean-up for the second contour.
                for (int g = 0; g < second.Count; g++)
                {
                    //длина кривой
                    if (second[g].Length() < Tolerances.Epsilon)
                    {
                        if (g > 0)
                            second[g - 1].AssignEnd(second[g].EndPoint());
                        else
                            second[second.Count - 1].AssignEnd(second[g].EndPoint());
                        second.RemoveAt(g--);
                    }
                }

                //деление на 4 отрезка
                for (int h = 0; h < first.Count; h++)
                {
                    if (first[h].IsLargeArc)
                    {
                        // Each large arc is cut into four parts. When every DivideByLength call
                        // yields two halves: halving gives [a, b], halving a and removing it gives
                        // [a1, a2, b], and halving b at index 2 and removing it gives [a1, a2, b1,
                        // b2].
                        Contour pieces = first[h].DivideByLength(first[h].Length() / 2d);
                        pieces.InsertRange(1, pieces[0].DivideByLength(pieces[0].Length() / 2d));
                        pieces.RemoveAt(0);
                        pieces.InsertRange(3, pieces[2].DivideByLength(pieces[2].Length() / 2d));
                        pieces.RemoveAt(2);
                        first.InsertRange(h + 1, pieces);
                        // The parts go after h and the arc at h is removed. h++ plus the loop
                        // increment then move two places on, to the third part, so only the last
                        // two parts are tested again for IsLargeArc.
                        first.RemoveAt(h++);
                    }
                }
                // Same quartering for the second contour.
                for (int j = 0; j < second.Count; j++)
                {
                    if (second[j].IsLargeArc)
                    {
                        Contour pieces = second[j].DivideByLength(second[j].Length() / 2d);
                        pieces.InsertRange(1, pieces[0].DivideByLength(pieces[0].Length() / 2d));
                        pieces.RemoveAt(0);
                        pieces.InsertRange(3, pieces[2].DivideByLength(pieces[2].Length() / 2d));
                        pieces.RemoveAt(2);
                        second.InsertRange(j + 1, pieces);
                        second.RemoveAt(j++);
                    }
                }
                first.EnsureOrientation(true);
                second.EnsureOrientation(true);

                //пересечение кривых
                for (int l = 0; l < first.Count; l++)
                {
                    // For each edge pair, end points of the second contour's edge that lie near
                    // the first's are snapped onto them, then continuous overlapping edges are
                    // split at each other's end points.
                    for (int m = 0; m < second.Count; m++)
                    {
                        ArcEdge p = first[l];
                        ArcEdge r = second[m];
                        try
                        {
                            // An end point of r within Tolerances.Epsilon of one of p's, but not
                            // equal to it, is moved exactly onto p's. The neighbouring edge in
                            // second (the last edge when m is 0) gets the same point so the
                            // contour stays joined.
                            if (p.StartPoint() != r.StartPoint() && VectorMath.Distance(p.StartPoint(), r.StartPoint()) < Tolerances.Epsilon)
                            {
                                r.AssignStart(p.StartPoint());
                                if (m > 0)
                                    second[m - 1].AssignEnd(r.StartPoint());
                                else
                                    second[second.Count - 1].AssignEnd(r.StartPoint());
                            }
                            if (p.StartPoint() != r.EndPoint() && VectorMath.Distance(p.StartPoint(), r.EndPoint()) < Tolerances.Epsilon)
                            {
                                r.AssignEnd(p.StartPoint());
                                // Moving r's end also moves the start of the next edge, which
                                // wraps to edge 0 after the last one.
                                if (m < second.Count - 1)
                                    second[m + 1].AssignStart(r.EndPoint());
                                else
                                    second[0].AssignStart(r.EndPoint());
                            }
                            if (p.EndPoint() != r.EndPoint() && VectorMath.Distance(p.EndPoint(), r.EndPoint()) < Tolerances.Epsilon)
                            {
                                r.AssignEnd(p.EndPoint());
                                if (m < second.Count - 1)
                                    second[m + 1].AssignStart(r.EndPoint());
                                else
                                    second[0].AssignStart(r.EndPoint());
                            }
                            if (p.EndPoint() != r.StartPoint() && VectorMath.Distance(p.EndPoint(), r.StartPoint()) < Tolerances.Epsilon)
                            {
                                r.AssignStart(p.EndPoint());
                                if (m > 0)
                                    second[m - 1].AssignEnd(r.StartPoint());
                                else
                                    second[second.Count - 1].AssignEnd(r.StartPoint());
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while snapping this pair is logged, and the split test
                            // below still runs.
                            Logger2.Write(ex.Message);
                        }

                        // The pieces are kept in temporary contours that start with the whole
                        // edge. Each split appends its parts at the end and removes the piece, and
                        // v-- makes the loop test the piece that slid into the freed slot.
                        if (p.IsContinuousWith(r) && p.Intersects(r))
                        {
                            //делим кривую
                            Contour splitFirst = new Contour();
                            Contour splitSecond = new Contour();
                            splitFirst.Add(p);
                            splitSecond.Add(r);
                            for (int v = 0; v < splitFirst.Count; v++)
                            {
                                // A piece is split at r's start only when that point lies on it
                                // and is not already one of its ends; r's end is tried only when
                                // the start test fails.
                                if (splitFirst[v].ContainsPoint(r.StartPoint()) && splitFirst[v].StartPoint() != r.StartPoint() && splitFirst[v].EndPoint() != r.StartPoint())
                                {
                                    splitFirst.AddRange(splitFirst[v].SplitAtPoint(r.StartPoint()));
                                    splitFirst.RemoveAt(v);
                                    v--;
                                }
                                else if (splitFirst[v].ContainsPoint(r.EndPoint()) && splitFirst[v].StartPoint() != r.EndPoint() && splitFirst[v].EndPoint() != r.EndPoint())
                                {
                                    splitFirst.AddRange(splitFirst[v].SplitAtPoint(r.EndPoint()));
                                    splitFirst.RemoveAt(v);
                                    v--;
                                }
                            }
                            // Same splitting of r at p's end points.
                            for (int w = 0; w < splitSecond.Count; w++)
                            {
                                if (splitSecond[w].ContainsPoint(p.StartPoint()) && splitSecond[w].StartPoint() != p.StartPoint() && splitSecond[w].EndPoint() != p.StartPoint())
                                {
                                    splitSecond.AddRange(splitSecond[w].SplitAtPoint(p.StartPoint()));
                                    splitSecond.RemoveAt(w);
                                    w--;
                                }
                                else if (splitSecond[w].ContainsPoint(p.EndPoint()) && splitSecond[w].StartPoint() != p.EndPoint() && splitSecond[w].EndPoint() != p.EndPoint())
                                {
                                    splitSecond.AddRange(splitSecond[w].SplitAtPoint(p.EndPoint()));
                                    splitSecond.RemoveAt(w);
                                    w--;
                                }
                            }
                            // More than one piece means p was split. The pieces replace it and l
                            // steps back by one, or stays at 0 when p was edge 0; the remaining m
                            // iterations then read first[l] at that index.
                            if (splitFirst.Count > 1)
                            {
                                first.InsertRange(l + 1, splitFirst);
                                first.RemoveAt(l--);
                                if (l == -1)
                                    l = 0;
                            }
                            // When r was split its pieces replace it, and m is set to
                            // second.Count, which ends the inner loop for this l.
                            if (splitSecond.Count > 1)
                            {
                                second.InsertRange(m + 1, splitSecond);
                                second.RemoveAt(m);
                                m = second.Count;
                            }
                        }
                        // Diagnostics2.DoEvents is called at most once per 250 ms of
                        // Environment.TickCount.
                        if (Environment.TickCount - lastRefresh > 250)
                        {
                            Diagnostics2.DoEvents();
                            lastRefresh = Environment.TickCount;
                        }
                    }
                }

                //точки пересечения контуров
                first.Reset();
                second.Reset();
                // Entries are added in pairs, one to each list, and each pair shares a new Parent
                // object that acts as the key for linking them after MergeSpans.
                List<ContourInfo> firstInfos = new List<ContourInfo>();
                List<ContourInfo> secondInfos = new List<ContourInfo>();
                bool intersected = false;
                for (int i = 0; i < first.Count; i++)
                {
                    for (int j = 0; j < second.Count; j++)
                    {
                        ArcEdge edgeA = first[i];
                        ArcEdge edgeB = second[j];
                        Rect boundsA = edgeA.Bounds();
                        Rect boundsB = edgeB.Bounds();
                        // Only pairs whose Bounds rectangles intersect are examined.
                        if (boundsA.IntersectsWith(boundsB) || boundsB.IntersectsWith(boundsA))
                        {
                            if (!edgeA.IsEqualTo(edgeB))
                            {
                                // IsEqualTo is true when the edges differ, so an identical pair
                                // is only marked Locked at the start point. It does not set
                                // intersected, so Locked entries alone never produce a result.
                                ContourInfo infoA = new ContourInfo { Locked = true, Segment = edgeA, Position = edgeA.StartPoint(), Index = i, Parent = new ContourInfo() };
                                ContourInfo infoB = new ContourInfo { Locked = true, Segment = edgeB, Position = edgeB.StartPoint(), Index = j, Parent = infoA.Parent };
                                firstInfos.Add(infoA);
                                secondInfos.Add(infoB);
                            }
                            else if (edgeA.MatchesEndpoints(edgeB))
                            {
                                // Edges with matching end points form a Dirty pair at the start
                                // point. Dirty entries are never chosen as walk starts, and
                                // reaching one makes the walk jump to its partner's list.
                                ContourInfo infoA = new ContourInfo { Segment = edgeA, Position = edgeA.StartPoint(), Parent = new ContourInfo(), Index = i, Dirty = true };
                                ContourInfo infoB = new ContourInfo { Segment = edgeB, Position = edgeB.StartPoint(), Parent = infoA.Parent, Index = j, Dirty = true };
                                firstInfos.Add(infoA);
                                secondInfos.Add(infoB);
                                intersected = true;
                            }
                            else
                            {
                                // Each intersection point is classified by whether it lies on each
                                // edge (onA, onB) and whether it is an end point of each (endA,
                                // endB).
                                Point3D[] points = edgeA.GetIntersections(edgeB);
                                if (points.Length > 0)
                                {
                                    foreach (Point3D point in points)
                                    {
                                        bool onA = edgeA.ContainsPoint(point);
                                        bool onB = edgeB.ContainsPoint(point);
                                        bool endA = edgeA.IsEndpoint(point);
                                        bool endB = edgeB.IsEndpoint(point);
                                        // A point inside both edges where an arc meets a line may
                                        // be a tangency rather than a crossing.
                                        if (onA && onB && !endA && !endB)
                                        {
                                            //касание дуги и отрезка
                                            if (edgeA.IsArc && edgeB.IsLine())
                                            {
                                                // The dot product of centre-minus-point and
                                                // line-start-minus-point is near zero when the
                                                // radius at the point is perpendicular to the line.
                                                // With both line ends outside the circle the line
                                                // only touches it, so onA is cleared and the point
                                                // is not recorded. Example: centre (0,0), radius 1,
                                                // line from (-1,1) to (1,1), point (0,1); the
                                                // vectors (0,-1) and (-1,0) give a dot product of 0,
                                                // and both ends are about 1.41 away.
                                                Point3D center = edgeA.Center();
                                                Point3D start = edgeB.StartPoint();
                                                double dot = (center.X - point.X) * (start.X - point.X) + (center.Y - point.Y) * (start.Y - point.Y);
                                                if (Math.Abs(dot) < Tolerances.Epsilon
                                                    && VectorMath.Distance(edgeA.Center(), edgeB.StartPoint()) > edgeA.Radius
                                                    && VectorMath.Distance(edgeA.Center(), edgeB.EndPoint()) > edgeA.Radius)
                                                    onA = false;
                                            }
                                            else if (edgeA.IsLine() && edgeB.IsArc)
                                            {
                                                // Same tangency test with the arc and line roles
                                                // swapped; onA is cleared in this case too.
                                                Point3D center = edgeB.Center();
                                                Point3D start = edgeA.StartPoint();
                                                double dot = (center.X - point.X) * (start.X - point.X) + (center.Y - point.Y) * (start.Y - point.Y);
                                                if (Math.Abs(dot) < Tolerances.Epsilon
                                                    && VectorMath.Distance(edgeB.Center(), edgeA.StartPoint()) > edgeB.Radius
                                                    && VectorMath.Distance(edgeB.Center(), edgeA.EndPoint()) > edgeB.Radius)
                                                    onA = false;
                                            }
                                        }
                                        // A point is recorded when it is inside both edges, or
                                        // inside one edge and at the end point (not the start) of
                                        // the other. Points at a start point fall through to the
                                        // two tests below.
                                        if (onA && onB && ((!endA && !endB)
                                            || (!endA && endB && VectorMath.Distance(point, edgeB.EndPoint()) < Tolerances.Epsilon)
                                            || (endA && !endB && VectorMath.Distance(point, edgeA.EndPoint()) < Tolerances.Epsilon)))
                                        {
                                            ContourInfo infoA = new ContourInfo { Segment = edgeA, Position = point, Parent = new ContourInfo(), Index = i };
                                            ContourInfo infoB = new ContourInfo { Segment = edgeB, Position = point, Parent = infoA.Parent, Index = j };
                                            firstInfos.Add(infoA);
                                            secondInfos.Add(infoB);
                                            intersected = true;
                                        }
                                        else if (onA && onB && VectorMath.Distance(edgeA.StartPoint(), edgeB.EndPoint()) < Tolerances.Epsilon)
                                        {
                                            // A's start meeting B's end is recorded at A's start.
                                            ContourInfo infoA = new ContourInfo { Segment = edgeA, Position = edgeA.StartPoint(), Parent = new ContourInfo(), Index = i };
                                            ContourInfo infoB = new ContourInfo { Segment = edgeB, Position = edgeA.StartPoint(), Parent = infoA.Parent, Index = j };
                                            firstInfos.Add(infoA);
                                            secondInfos.Add(infoB);
                                            intersected = true;
                                        }
                                        else if (onA && onB && VectorMath.Distance(edgeB.StartPoint(), edgeA.EndPoint()) < Tolerances.Epsilon)
                                        {
                                            // B's start meeting A's end is recorded at B's start.
                                            ContourInfo infoA = new ContourInfo { Segment = edgeA, Position = edgeB.StartPoint(), Parent = new ContourInfo(), Index = i };
                                            ContourInfo infoB = new ContourInfo { Segment = edgeB, Position = edgeB.StartPoint(), Parent = infoA.Parent, Index = j };
                                            firstInfos.Add(infoA);
                                            secondInfos.Add(infoB);
                                            intersected = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // With no intersection points, edges that touch end to end are
                                    // still paired. A's start on B's end is checked first, then
                                    // A's end on B's start.
                                    Point3D joint = edgeA.StartPoint();
                                    bool touching = false;
                                    if (VectorMath.Distance(edgeA.StartPoint(), edgeB.EndPoint()) < Tolerances.Epsilon)
                                    {
                                        touching = true;
                                    }
                                    else if (VectorMath.Distance(edgeA.EndPoint(), edgeB.StartPoint()) < Tolerances.Epsilon)
                                    {
                                        touching = true;
                                        joint = edgeA.EndPoint();
                                    }
                                    if (touching)
                                    {
                                        ContourInfo infoA = new ContourInfo { Segment = edgeA, Position = joint, Parent = new ContourInfo(), Index = i };
                                        ContourInfo infoB = new ContourInfo { Segment = edgeB, Position = joint, Parent = infoA.Parent, Index = j };
                                        firstInfos.Add(infoA);
                                        secondInfos.Add(infoB);
                                        intersected = true;
                                    }
                                }
                            }
                        }
                        if (Environment.TickCount - lastRefresh > 250)
                        {
                            Diagnostics2.DoEvents();
                            lastRefresh = Environment.TickCount;
                        }
                    }
                }
                // Without any crossing, touch or end point match, the result is the empty list.
                if (!intersected)
                    return contours;

                // The pairing below runs on the lists returned by MergeSpans.
                firstInfos = this.MergeSpans(first, firstInfos);
                secondInfos = this.MergeSpans(second, secondInfos);
                // Entries that still share a Parent key are linked: each entry's Parent becomes
                // its partner in the other list, and the walk later jumps between lists through
                // that partner's Index.
                foreach (ContourInfo entryA in firstInfos)
                {
                    foreach (ContourInfo entryB in secondInfos)
                    {
                        if (entryA.Parent != null && ReferenceEquals(entryA.Parent, entryB.Parent))
                        {
                            entryA.Parent = entryB;
                            entryB.Parent = entryA;
                            if (Environment.TickCount - lastRefresh > 250)
                            {
                                Diagnostics2.DoEvents();
                                lastRefresh = Environment.TickCount;
                            }
                        }
                    }
                }

                //сортировка контуров для boolean
                while (true)
                {
                    // Each pass traces at most one closed contour, starting from an entry that has
                    // not been visited.
                    List<ContourInfo> current = firstInfos;
                    bool found = false;
                    // The search ends once every entry of either list is Selected, or when no
                    // start entry is found.
                    bool allFirstVisited = true;
                    bool allSecondVisited = true;
                    foreach (ContourInfo info in firstInfos)
                    {
                        if (!info.Selected)
                        {
                            allFirstVisited = false;
                            break;
                        }
                    }
                    foreach (ContourInfo info in secondInfos)
                    {
                        if (!info.Selected)
                        {
                            allSecondVisited = false;
                            break;
                        }
                    }
                    int start;
                    // A start is an entry that is not Frozen, Dirty or Selected and whose position
                    // is not inside the contour held in second (first for secondInfos entries).
                    // firstInfos is searched first and secondInfos only if nothing qualifies
                    // there; start then indexes the list held in current.
                    for (start = 0; start < firstInfos.Count; start++)
                    {
                        ContourInfo info = firstInfos[start];
                        if (!info.Frozen && !info.Dirty && !info.Selected && !second.ContainsPoint(info.Position))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (start == firstInfos.Count)
                    {
                        for (start = 0; start < secondInfos.Count; start++)
                        {
                            ContourInfo info = secondInfos[start];
                            if (!info.Frozen && !info.Dirty && !info.Selected && !first.ContainsPoint(info.Position))
                            {
                                found = true;
                                current = secondInfos;
                                break;
                            }
                        }
                    }
                    if (!found || allFirstVisited || allSecondVisited)
                        break;

                    int index = start;
                    Contour loop = new Contour();
                    List<ContourInfo> trace = new List<ContourInfo>();
                    // The visited entries are kept in the loop's tag, in the order their segments
                    // are added.
                    loop.tag = trace;
                    while (true)
                    {
                        ContourInfo entry = current[index];
                        // An entry that is not Enabled just adds its segment.
                        if (!entry.Enabled)
                        {
                            trace.Add(entry);
                            loop.Add(entry.Segment);
                            entry.Selected = true;
                        }
                        else if (entry.Locked)
                        {
                            // A run of Locked entries is taken in order, wrapping at the list end,
                            // until one is already Selected or the loop closes; index is then
                            // stepped back to the last entry taken.
                            while (current[index].Locked && !current[index].Selected && !loop.IsLoopClosed())
                            {
                                trace.Add(current[index]);
                                loop.Add(current[index].Segment);
                                current[index].Selected = true;
                                index++;
                                if (index == current.Count)
                                    index = 0;
                            }
                            index--;
                            if (index == -1)
                                index = current.Count - 1;
                            int next = index + 1;
                            if (next == current.Count)
                                next = 0;
                            // If the entry after the run is Enabled or its segment ends inside
                            // second, the walk jumps to the partner of the last Locked entry and
                            // swaps first/second and the current list.
                            if (current[next].Enabled || second.ContainsPoint(current[next].Segment.EndPoint()))
                            {
                                index = current[index].Parent.Index;
                                Contour swap = first;
                                first = second;
                                second = swap;
                                current = current == firstInfos ? secondInfos : firstInfos;
                            }
                        }
                        else if (entry.Dirty)
                        {
                            // A Dirty entry adds no segment. Its partner is marked Selected, and
                            // the walk continues from the partner's Index in the other list, with
                            // Count wrapping to 0.
                            current[index].Parent.Selected = true;
                            index = current[index].Parent.Index;
                            Contour swap = first;
                            first = second;
                            second = swap;
                            current = current == firstInfos ? secondInfos : firstInfos;
                            if (index == current.Count)
                                index = 0;
                        }
                        else
                        {
                            // At each Enabled crossing the segment is added, and the walk then
                            // jumps to the entry after the partner in the other list, swapping
                            // first/second and the current list.
                            while (current[index].Enabled && !loop.IsLoopClosed())
                            {
                                ContourInfo crossing = current[index];
                                trace.Add(crossing);
                                loop.Add(crossing.Segment);
                                crossing.Selected = true;
                                int previous = index;
                                index = crossing.Parent.Index + 1;
                                Contour swap = first;
                                first = second;
                                second = swap;
                                List<ContourInfo> previousInfos = current;
                                current = current == firstInfos ? secondInfos : firstInfos;
                                if (index == current.Count)
                                    index = 0;
                                bool skipped = false;
                                // A zero-length segment just after the jump whose Bounds2 point
                                // lies inside second is skipped. It and its successor are marked
                                // Selected, the swap is undone, and the walk resumes after the
                                // crossing in the list it came from.
                                if (current[index].Segment.Length() < Tolerances.Epsilon)
                                {
                                    if (second.ContainsPoint(current[index].Segment.Bounds2()))
                                    {
                                        skipped = true;
                                        current[index].Selected = true;
                                        if (index == current.Count - 1)
                                            current[0].Selected = true;
                                        else
                                            current[index + 1].Selected = true;
                                        swap = first;
                                        first = second;
                                        second = swap;
                                        current = current == firstInfos ? secondInfos : firstInfos;
                                        index = previous + 1;
                                        if (index == current.Count)
                                            index = 0;
                                    }
                                }
                                if (!skipped)
                                {
                                    try
                                    {
                                        // When nothing was skipped, the entry after the crossing
                                        // in the list just left is marked Selected, wrapping to
                                        // entry 0; an exception here is only logged.
                                        if (previous < previousInfos.Count - 1)
                                            previousInfos[previous + 1].Selected = true;
                                        else
                                            previousInfos[0].Selected = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger2.Write(ex.Message);
                                    }
                                }
                            }
                            // The crossing run stopped on an entry that is not Enabled. That
                            // entry's segment is added unless the loop has closed or the entry was
                            // already taken.
                            if (!loop.IsLoopClosed() && !current[index].Selected)
                            {
                                loop.Add(current[index].Segment);
                                trace.Add(current[index]);
                                current[index].Selected = true;
                            }
                        }

                        // Advance with wrap-around before the stop tests.
                        index++;
                        if (index == current.Count)
                            index = 0;
                        if (Environment.TickCount - lastRefresh > 250)
                        {
                            Diagnostics2.DoEvents();
                            lastRefresh = Environment.TickCount;
                        }
                        // Logger2.Warn is called when the loop has more segments than both lists
                        // have entries together.
                        if (loop.Count > firstInfos.Count + secondInfos.Count)
                            Logger2.Warn();
                        // The walk stops when it returns to the start in firstInfos, when the loop
                        // closes, when it reaches an entry already Selected, or once the loop is
                        // as long as both lists together, which caps its length.
                        if ((index == start && current == firstInfos)
                            || loop.IsLoopClosed()
                            || current[index].Selected
                            || loop.Count >= firstInfos.Count + secondInfos.Count)
                            break;
                    }
                    // Only a non-empty closed walk becomes a result; the entries of an open walk
                    // stay Selected all the same.
                    if (loop.Count > 0 && loop.IsLoopClosed())
                        contours.Add(loop);
                }

                // Each result gets its normal computed and is Reset before it is returned.
                foreach (Contour contour in contours)
                {
                    contour.ComputeNormal();
                    contour.Reset();
                }
            }
            catch (Exception ex)
            {
                // Any exception in the whole process is logged, and the contours completed so far
                // are returned.
                Logger2.Write(ex.Message);
            }
            return contours;
        }
    }
}
