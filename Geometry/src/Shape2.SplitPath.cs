/*
 * Builds a chain of open shapes that join end to end, starting from one shape and drawing matches
 * out of a candidate list. The start shape, or its copy, seeds the result, and the loop grows it
 * at the tail or the head, whichever a candidate's endpoint touches. Matched, degenerate and
 * same-group candidates are removed from the caller's list as it goes. When clone is true, every
 * shape added is a copy, and all of them get Commit once the chain is done.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class Shape2 : IDisposable, ICloneable, ItemNode
    {
        public static List<Shape2> SplitPath(Shape2 start, List<Shape2> candidates, bool clone = true)
        {
            List<Shape2> result = new List<Shape2>();
            if (clone)
            {
                Shape2 copy = (Shape2)start.Clone2();
                if (copy != null)
                {
                    result.Add(copy);
                }
            }
            else if (start != null)
            {
                result.Add(start);
            }

            // Closed, grouped, annotation, drill and handle shapes cannot join a path, so such a
            // start returns only itself or its copy.
            if (start is RoundHandle
                || (start is PolylineShape && ((PolylineShape)start).IsClosed())
                || (start is SplineCurve && ((SplineCurve)start).GetIsClosed())
                || start is Drill2
                || start is TextShape
                || start is SheetPart
                || start is ShapeGroup2
                || start is ShapeGroup
                || start is ArcArrowShape
                || start is AngleDimension
                || start is TextLabel
                || (start is ArcShape2 && ((ArcShape2)start).AnglesEqual()))
            {
                return result;
            }

            Shape2 head = start;
            Shape2 tail = start;
            // After any removal, i is set to -1 so the scan restarts at index 0, because the new
            // head or tail may now touch a candidate that was skipped before. Each restart removes
            // one candidate, so the loop ends. With start A from (0,0) to (1,0) and candidates [C
            // from (2,0) to (3,0), B from (1,0) to (2,0)], C is skipped, B is appended, then C is
            // appended, giving [A,B,C].
            for (int i = 0; i < candidates.Count; i++)
            {
                Shape2 candidate = candidates[i];
                // Candidates of the excluded kinds stay in the list untouched and are never
                // chained.
                if (candidate is RoundHandle
                    || (candidate is PolylineShape && ((PolylineShape)candidate).IsClosed())
                    || (candidate is SplineCurve && ((SplineCurve)candidate).GetIsClosed())
                    || candidate is Drill2
                    || candidate is TextShape
                    || candidate is SheetPart
                    || candidate is ShapeGroup2
                    || candidate is ShapeGroup
                    || candidate is ArcArrowShape
                    || candidate is AngleDimension
                    || candidate is TextLabel
                    || (candidate is ArcShape2 && ((ArcShape2)candidate).AnglesEqual()))
                {
                    continue;
                }

                // A candidate in the start's group is dropped from the candidate list without
                // being added to the result.
                if (candidate.GroupId == start.GroupId)
                {
                    candidates.RemoveAt(i);
                    i = -1;
                    continue;
                }

                Point3D first = candidate.Points2().FirstVertex();
                Point3D last = candidate.Points2().LastVertex();
                Point3D tailEnd = tail.Points2().LastVertex();
                Point3D headStart = head.Points2().FirstVertex();
                // Arc endpoints come from the first of their segments rather than from Points2.
                if (candidate is ArcShape2)
                {
                    PointList segment = (candidate as ArcShape2).GetSegments()[0];
                    first = segment.FirstVertex();
                    last = segment.LastVertex();
                }
                if (tail is ArcShape2)
                {
                    PointList tailSegment = (tail as ArcShape2).GetSegments()[0];
                    tailEnd = tailSegment.LastVertex();
                }
                if (head is ArcShape2)
                {
                    PointList headSegment = (head as ArcShape2).GetSegments()[0];
                    headStart = headSegment.FirstVertex();
                }

                // A candidate with at most one point is dropped, unless it is an arc whose angles
                // differ.
                if (candidate.Points.Count <= 1
                    && (!(candidate is ArcShape2) || (candidate as ArcShape2).AnglesEqual()))
                {
                    candidates.RemoveAt(i);
                    i = -1;
                    continue;
                }

                // Ends count as touching when closer than CurveMath.PointEpsilon; the tail is tried before
                // the head, and first ends before last.
                if (PointMath.DistanceBetween(first, tailEnd) < CurveMath.PointEpsilon)
                {
                    if (clone)
                    {
                        candidate = (Shape2)candidate.Clone2();
                    }
                    result.Add(candidate);
                    tail = candidate;
                    candidates.RemoveAt(i);
                    i = -1;
                }
                else if (PointMath.DistanceBetween(last, tailEnd) < CurveMath.PointEpsilon)
                {
                    if (clone)
                    {
                        candidate = (Shape2)candidate.Clone2();
                    }
                    // SwapNeighbours is called in the two cases where the candidate joins against
                    // the chain's direction: its last end meets the tail, or its first end meets
                    // the head.
                    candidate.SwapNeighbours();
                    result.Add(candidate);
                    tail = candidate;
                    candidates.RemoveAt(i);
                    i = -1;
                }
                else if (PointMath.DistanceBetween(first, headStart) < CurveMath.PointEpsilon)
                {
                    if (clone)
                    {
                        candidate = (Shape2)candidate.Clone2();
                    }
                    candidate.SwapNeighbours();
                    head = candidate;
                    // Inserting at index 0 keeps the result ordered from head to tail.
                    result.Insert(0, candidate);
                    candidates.RemoveAt(i);
                    i = -1;
                }
                else if (PointMath.DistanceBetween(last, headStart) < CurveMath.PointEpsilon)
                {
                    if (clone)
                    {
                        candidate = (Shape2)candidate.Clone2();
                    }
                    result.Insert(0, candidate);
                    head = candidate;
                    candidates.RemoveAt(i);
                    i = -1;
                }
            }

            // Commit runs only on the copies; with clone false, the shapes are returned without
            // it.
            if (clone)
            {
                foreach (Shape2 shape in result)
                {
                    shape.Commit();
                }
            }
            return result;
        }
    }
}
