/*
 * Chains drawing shapes into connected paths by matching endpoints within CurveMath.Tolerance.
 * BuildPath grows one path outward from a start shape, appending or prepending candidates whose
 * start or end meets the path's open ends, and removes what it uses from the caller's candidate
 * list. Flatten collects the outline kinds of shapes from visible element groups. SplitPaths
 * repeatedly takes an unused shape, asks SplitPath for the path around it and may reverse the
 * result, matching either against the renderer layer's shapes or against the given list itself.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class Shape2 : IDisposable, ICloneable, ItemNode
    {
        /// <summary>
        /// Returns the start shape followed and preceded by every candidate that chains to it end
        /// to end; the caller's candidates list is changed in place, and with clone false the
        /// shapes themselves may be flipped by SwapNeighbours.
        /// </summary>
        public static List<Shape2> BuildPath(Shape2 start, List<Shape2> candidates, bool clone = true)
        {
            List<Shape2> path = new List<Shape2>();
            // With clone set, the start enters the path as its Clone2 result, and a null result
            // leaves the path empty.
            if (clone)
            {
                Shape2 copy = (Shape2)start.Clone2();
                if (copy != null)
                {
                    path.Add(copy);
                }
            }
            else if (start != null)
            {
                path.Add(start);
            }
            // Closed, grouped, text, dimension and drill kinds, and arcs whose angles are equal,
            // cannot be extended, so the path is just the start shape.
            if (start is RoundHandle)
            {
                return path;
            }
            if (start is PolylineShape && ((PolylineShape)start).IsClosed())
            {
                return path;
            }
            if (start is SplineCurve && ((SplineCurve)start).GetIsClosed())
            {
                return path;
            }
            if (start is Drill2)
            {
                return path;
            }
            if (start is TextShape)
            {
                return path;
            }
            if (start is SheetPart)
            {
                return path;
            }
            if (start is ShapeGroup2)
            {
                return path;
            }
            if (start is ShapeGroup)
            {
                return path;
            }
            if (start is ArcArrowShape)
            {
                return path;
            }
            if (start is AngleDimension)
            {
                return path;
            }
            if (start is TextLabel)
            {
                return path;
            }
            if (start is ArcShape2 && ((ArcShape2)start).AnglesEqual())
            {
                return path;
            }
            // first and last track the shapes at the two open ends, so matching only ever compares
            // against the current path start and path end.
            Shape2 first = start;
            Shape2 last = start;
            for (int i = 0; i < candidates.Count; i++)
            {
                // Candidates of the excluded kinds are skipped but left in the list, so they stay
                // in candidates on return.
                if (candidates[i] is RoundHandle)
                {
                    continue;
                }
                if (candidates[i] is PolylineShape && ((PolylineShape)candidates[i]).IsClosed())
                {
                    continue;
                }
                if (candidates[i] is SplineCurve && ((SplineCurve)candidates[i]).GetIsClosed())
                {
                    continue;
                }
                if (candidates[i] is Drill2)
                {
                    continue;
                }
                if (candidates[i] is TextShape)
                {
                    continue;
                }
                if (candidates[i] is SheetPart)
                {
                    continue;
                }
                if (candidates[i] is ShapeGroup2)
                {
                    continue;
                }
                if (candidates[i] is ShapeGroup)
                {
                    continue;
                }
                if (candidates[i] is ArcArrowShape)
                {
                    continue;
                }
                if (candidates[i] is AngleDimension)
                {
                    continue;
                }
                if (candidates[i] is TextLabel)
                {
                    continue;
                }
                if (candidates[i] is ArcShape2 && ((ArcShape2)candidates[i]).AnglesEqual())
                {
                    continue;
                }
                // A candidate with the start's GroupId is dropped without joining the path.
                if (candidates[i].GroupId == start.GroupId)
                {
                    candidates.RemoveAt(i);
                    // Setting i to -1 restarts the scan at index 0 after the increment, because
                    // RemoveAt shifted the indices and the moved ends may now match a candidate
                    // passed over earlier; each restart removes one entry, so the loop ends.
                    i = -1;
                    continue;
                }
                Shape2 shape = candidates[i];
                Point3D shapeStart = shape.Points2().GetStartPoint();
                Point3D shapeEnd = shape.Points2().GetEndPoint();
                Point3D pathEnd = last.Points2().GetEndPoint();
                Point3D pathStart;
                // For arcs the endpoints come from the first segment of GetSegments rather than
                // from Points2.
                if (shape is ArcShape2)
                {
                    PointList segment = (shape as ArcShape2).GetSegments()[0];
                    shapeStart = segment.GetStartPoint();
                    shapeEnd = segment.GetEndPoint();
                }
                if (last is ArcShape2)
                {
                    PointList lastSegment = (last as ArcShape2).GetSegments()[0];
                    pathEnd = lastSegment.GetEndPoint();
                }
                if (first is ArcShape2)
                {
                    PointList firstSegment = (first as ArcShape2).GetSegments()[0];
                    pathStart = firstSegment.GetStartPoint();
                }
                else
                {
                    pathStart = first.Points2().GetStartPoint();
                }
                // Shapes with at most one point cannot join a chain and are removed, except arcs
                // whose angles differ, whose ends come from their segments.
                if (shape.Points.Count <= 1)
                {
                    if (!(shape is ArcShape2) || (shape as ArcShape2).AnglesEqual())
                    {
                        candidates.RemoveAt(i);
                        i = -1;
                        continue;
                    }
                }
                // The four tests run in order, so a shape touching both ends attaches at the path
                // end. Example: path ending at (10,0) and candidate (10,0)-(20,0) gives an append;
                // a candidate (30,0)-(20,0) then matches by its end and is flipped before being
                // appended.
                if (PointMath.Distance(shapeStart, pathEnd) < CurveMath.Tolerance)
                {
                    if (clone)
                    {
                        shape = (Shape2)shape.Clone2();
                    }
                    path.Add(shape);
                    last = shape;
                    candidates.RemoveAt(i);
                    i = -1;
                    continue;
                }
                else if (PointMath.Distance(shapeEnd, pathEnd) < CurveMath.Tolerance)
                {
                    if (clone)
                    {
                        shape = (Shape2)shape.Clone2();
                    }
                    // The candidate's end meets the path end, so SwapNeighbours is called on it
                    // before it is appended.
                    shape.SwapNeighbours();
                    path.Add(shape);
                    last = shape;
                    candidates.RemoveAt(i);
                    i = -1;
                    continue;
                }
                else if (PointMath.Distance(shapeStart, pathStart) < CurveMath.Tolerance)
                {
                    if (clone)
                    {
                        shape = (Shape2)shape.Clone2();
                    }
                    // A start touching the path start means the candidate points away from the
                    // path, so it is flipped before being put in front.
                    shape.SwapNeighbours();
                    first = shape;
                    path.Insert(0, shape);
                    candidates.RemoveAt(i);
                    i = -1;
                    continue;
                }
                else if (PointMath.Distance(shapeEnd, pathStart) < CurveMath.Tolerance)
                {
                    if (clone)
                    {
                        shape = (Shape2)shape.Clone2();
                    }
                    // The candidate ends where the path starts, so it goes in front unchanged and
                    // becomes the new first shape.
                    path.Insert(0, shape);
                    first = shape;
                    candidates.RemoveAt(i);
                    i = -1;
                    continue;
                }
            }
            // The path ends once a full pass over candidates finds no match.
            return path;
        }
        /// <summary>
        /// Returns, in group order, the same shape objects from visible groups whose Layout is one
        /// of the eight listed outline kinds.
        /// </summary>
        public static List<Shape2> Flatten(List<ElementGroup> groups)
        {
            List<Shape2> shapes = new List<Shape2>();
            foreach (ElementGroup group in groups)
            {
                if (!group.GetIsVisible())
                {
                    continue;
                }
                foreach (Shape2 shape in group)
                {
                    if (shape.Layout() == ShapeKind.Line
                        || shape.Layout() == ShapeKind.Polyline
                        || shape.Layout() == ShapeKind.Circle
                        || shape.Layout() == ShapeKind.Spline
                        || shape.Layout() == ShapeKind.Arc
                        || shape.Layout() == ShapeKind.Rectangle
                        || shape.Layout() == ShapeKind.Ellipse
                        || shape.Layout() == ShapeKind.Polygon)
                    {
                        shapes.Add(shape);
                    }
                }
            }
            return shapes;
        }
        /// <summary>
        /// Groups shapes into paths; with useDocument, shapes must be non-empty because shapes[0]
        /// supplies the renderer.
        /// </summary>
        public static List<List<Shape2>> SplitPaths(List<Shape2> shapes, bool useDocument)
        {
            List<List<Shape2>> paths = new List<List<Shape2>>();
            if (useDocument)
            {
                // Without a renderer there is no layer to match against, so no paths are returned.
                if (shapes[0].Renderer() == null)
                {
                    return paths;
                }
                List<ElementGroup> groups = shapes[0].Renderer().GetLayer().GetGroups();
                List<Shape2> remaining = new List<Shape2>(shapes);
                // candidates is built once and shared by every SplitPath call in the loop below.
                List<Shape2> candidates = Flatten(groups);
                while (remaining.Count > 0)
                {
                    Shape2 current = remaining[0];
                    remaining.RemoveAt(0);
                    bool isNew = true;
                    // A shape whose GroupId already appears in any found path starts no new path.
                    foreach (List<Shape2> existing in paths)
                    {
                        foreach (Shape2 member in existing)
                        {
                            if (member.GroupId == current.GroupId)
                            {
                                isNew = false;
                                break;
                            }
                        }
                        if (!isNew)
                        {
                            break;
                        }
                    }
                    if (!isNew)
                    {
                        continue;
                    }
                    List<Shape2> found = SplitPath(current, candidates, true);
                    if (found.Count > 1)
                    {
                        // When the first shape's MinPoint and the second's MaxPoint compare equal
                        // under ArePointsEqual with these arguments, the path order is reversed.
                        if (ScriptEditorControl.ArePointsEqual(found[0].MinPoint(), found[1].MaxPoint(), 917, 1017))
                        {
                            found.Reverse();
                        }
                    }
                    if (found.Count > 0)
                    {
                        paths.Add(found);
                    }
                }
            }
            else
            {
                // pending is both the queue of start shapes and the list SplitPath searches, so
                // any shape SplitPath removes from it never starts a path of its own.
                List<Shape2> pending = new List<Shape2>(shapes);
                while (pending.Count > 0)
                {
                    Shape2 current = pending[0];
                    pending.RemoveAt(0);
                    List<Shape2> found = SplitPath(current, pending, true);
                    if (found.Count > 1)
                    {
                        if (ScriptEditorControl.ArePointsEqual(found[0].MinPoint(), found[1].MaxPoint(), 33, 77))
                        {
                            found.Reverse();
                        }
                    }
                    if (found.Count > 0)
                    {
                        paths.Add(found);
                    }
                }
            }
            return paths;
        }
    }
}
