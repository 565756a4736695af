/*
 * Builds nested offset toolpaths inward from a set of outline paths, pocketing style, using a
 * stack of path lists that still need offsetting. Each popped list is wrapped into shape trees,
 * and each shape is handled one of three ways. A lone closed arc is filled with concentric rings,
 * and a closed arc with one concentric closed hole gets rings down to the hole. Any other shape is
 * offset by a fresh PolygonClipper, its holes are offset and merged in, and the new contours are
 * pushed back for the next pass. The walk stops when the stack empties or the shared isClosed flag
 * is set, and the gathered paths are returned.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class PolygonClipper
    {
        /// <summary>
        /// Returns the paths for the result and refills the horizontalGroups, altCurves and
        /// selectedCurves fields as side outputs. With firstPass and separateFirstPass both set,
        /// first-pass curves go to selectedCurves instead of the result.
        /// </summary>
        private List<SegmentPath> CollectOutline(List<SegmentPath> paths, double toolDiameter, double firstStep, double step, bool keepNested, bool firstPass, bool separateFirstPass)
        {
            // isClosed is shared state that can stop the walk; it is cleared here so that a flag
            // left from an earlier call does not end this one at once.
            isClosed = false;
            double offset = firstPass ? toolDiameter / 2 : firstStep;
            bool firstRing = false;
            List<SegmentPath> result = new List<SegmentPath>();
            horizontalGroups = new List<SegmentPath>();
            altCurves = new List<SegmentPath>();
            // Each stack entry is one generation of contours; popping the newest first works down
            // one shape's nesting before returning to its siblings.
            Stack<List<SegmentPath>> pending = new Stack<List<SegmentPath>>();
            pending.Push(paths);
            selectedCurves = new List<SegmentPath>();
            while (pending.Count > 0)
            {
                if (isClosed)
                {
                    return result;
                }
                // The step is chosen per generation: half the tool on the very first pass,
                // firstStep right after it, and step from then on.
                offset = firstPass ? toolDiameter / 2 : step;
                if (firstRing)
                {
                    offset = firstStep;
                }
                List<SegmentPath> current = pending.Pop();
                // Contours pushed below carry firstPass as their tag, so lists made on the first
                // pass are offset next by firstStep rather than step.
                if (current.Count > 0 && current[0].GetTag() != null && (bool)current[0].GetTag())
                {
                    offset = firstStep;
                }
                List<SceneNode> shapes = WrapAll(current);
                // Without keepNested, the first pass drops every grandchild, so islands inside
                // holes are not machined.
                if (firstPass && !keepNested)
                {
                    foreach (SceneNode shape in shapes)
                    {
                        foreach (SceneNode child in shape.Children)
                        {
                            child.Children.Clear();
                        }
                    }
                }
                // Grandchildren (islands inside holes) are lifted to the top level as separate
                // shapes, so every shape has at most one level of holes.
                List<SceneNode> nested = new List<SceneNode>();
                foreach (SceneNode shape in shapes)
                {
                    foreach (SceneNode child in shape.Children)
                    {
                        if (child.Children.Count > 0)
                        {
                            nested.AddRange(child.Children);
                            child.Children.Clear();
                        }
                    }
                }
                if (nested.Count > 0)
                {
                    shapes.AddRange(nested);
                }
                foreach (SceneNode shape in shapes)
                {
                    // Empty shapes are skipped, and the shared isClosed flag ends the loop before
                    // further work.
                    if (shape.Count <= 0)
                    {
                        continue;
                    }
                    if (isClosed)
                    {
                        break;
                    }
                    // A single closed arc with no holes is filled analytically with circles
                    // instead of polygon offsetting. Its rings are not pushed back, so it is
                    // finished in this one pass.
                    if (shape.First.Value.IsClosed && shape.Children.Count == 0)
                    {
                        Arc2 arc = shape.First.Value;
                        double radius = shape.First.Value.Radius;
                        radius -= toolDiameter / 2;
                        // This replaces selectedCurves, so only entries from the most recent
                        // circle shape and later shapes remain.
                        selectedCurves = new List<SegmentPath>();
                        firstRing = true;
                        List<SegmentPath> rings = new List<SegmentPath>();
                        // firstPass is cleared after the first ring and restored after the loop,
                        // so only the outermost ring counts as first-pass.
                        bool ringsFirstPass = firstPass;
                        // Example: radius 10, tool 2, firstStep 1.5, step 1 gives rings at 9, 7.5,
                        // 6.5, 5.5, 4.5, 3.5, 2.5 and 1.5. The next value, 0.5, is below 1, so the
                        // loop stops.
                        while (radius >= toolDiameter / 2)
                        {
                            SegmentPath ring = new SegmentPath();
                            Point3D center = arc.CenterPoint;
                            // The new arc starts and ends on the same point, radius to the right
                            // of the original center, and keeps the source arc's tag.
                            arc = new Arc2(center.X + radius, center.Y, center.Z, center.X, center.Y, center.Z, center.X + radius, center.Y, center.Z, lastIsClosed, arc.Tag);
                            ring.Add(arc);
                            if (firstPass && separateFirstPass)
                            {
                                selectedCurves.Add(ring.Clone());
                            }
                            else
                            {
                                result.Add(ring.Clone());
                            }
                            horizontalGroups.Add(ring.Clone());
                            if (firstRing)
                            {
                                radius -= firstStep;
                            }
                            else
                            {
                                radius -= step;
                            }
                            firstRing = false;
                            firstPass = false;
                            rings.Add(ring);
                        }
                        firstPass = ringsFirstPass;
                        this.OnCurvesChanged(rings);
                        // Circle rings skip the generic offset and are never pushed onto the
                        // stack.
                        continue;
                    }
                    // This case is an annulus: a closed arc whose single hole is a closed arc at
                    // the same center, judged by ArePointsEqual with the given arguments.
                    if (shape.First.Value.IsClosed && shape.Children.Count == 1 && shape.Children[0].First.Value.IsClosed
                        && ScriptEditorControl.ArePointsEqual(shape.First.Value.CenterPoint, shape.Children[0].First.Value.CenterPoint, 585, 549))
                    {
                        Arc2 outer = shape.First.Value;
                        Arc2 inner = shape.Children[0].First.Value;
                        double radius = shape.First.Value.Radius;
                        // The innermost ring must keep half the tool clear of the hole. When the
                        // first step differs from the regular one, the loop stops a further
                        // firstStep short of that.
                        double limit = inner.Radius + toolDiameter / 2;
                        if (firstStep != step)
                        {
                            limit += firstStep;
                        }
                        radius -= toolDiameter / 2;
                        firstRing = true;
                        selectedCurves = new List<SegmentPath>();
                        List<SegmentPath> rings = new List<SegmentPath>();
                        // resultStart records where this shape's entries begin, so the code below
                        // can tell whether it added any to result.
                        int resultStart = result.Count;
                        bool ringsFirstPass = firstPass;
                        while (radius >= limit)
                        {
                            SegmentPath ring = new SegmentPath();
                            Point3D center = outer.CenterPoint;
                            outer = new Arc2(center.X + radius, center.Y, center.Z, center.X, center.Y, center.Z, center.X + radius, center.Y, center.Z, lastIsClosed, outer.Tag);
                            ring.Add(outer);
                            if (firstPass && separateFirstPass)
                            {
                                selectedCurves.Add(ring.Clone());
                            }
                            else
                            {
                                result.Add(ring.Clone());
                            }
                            horizontalGroups.Add(ring.Clone());
                            if (firstRing)
                            {
                                radius -= firstStep;
                            }
                            else
                            {
                                radius -= step;
                            }
                            firstRing = false;
                            firstPass = false;
                            rings.Add(ring);
                        }
                        // If the stepped rings stopped above limit, one ring is placed exactly at
                        // limit. It goes to result even when the first pass is separated.
                        if (rings.Count > 0 && rings[rings.Count - 1][0].Radius > limit)
                        {
                            radius = limit;
                            SegmentPath ring = new SegmentPath();
                            Point3D center = outer.CenterPoint;
                            outer = new Arc2(center.X + radius, center.Y, center.Z, center.X, center.Y, center.Z, center.X + radius, center.Y, center.Z, lastIsClosed, outer.Tag);
                            ring.Add(outer);
                            result.Add(ring.Clone());
                            rings.Add(ring);
                        }
                        // A last ring is placed at the hole radius plus half the tool unless a
                        // ring already reaches it. Example: outer 10, hole 4, tool 2, equal steps
                        // of 1 give rings 9 to 5, and both top-up rings are skipped.
                        if ((rings.Count > 0 ? rings[rings.Count - 1][0].Radius : radius) > inner.Radius + toolDiameter / 2)
                        {
                            radius = inner.Radius + toolDiameter / 2;
                            SegmentPath ring = new SegmentPath();
                            Point3D center = outer.CenterPoint;
                            outer = new Arc2(center.X + radius, center.Y, center.Z, center.X, center.Y, center.Z, center.X + radius, center.Y, center.Z, lastIsClosed, outer.Tag);
                            ring.Add(outer);
                            result.Add(ring.Clone());
                            rings.Add(ring);
                        }
                        // The last ring this shape added to result moves to selectedCurves.
                        if (result.Count > resultStart)
                        {
                            selectedCurves.Add(result[result.Count - 1]);
                            result.RemoveAt(result.Count - 1);
                        }
                        firstPass = ringsFirstPass;
                        this.OnCurvesChanged(rings);
                        continue;
                    }
                    List<SegmentPath> contours = new List<SegmentPath>();
                    List<ShapeChain> outlines = new List<ShapeChain>();
                    List<ShapeChain> islands = new List<ShapeChain>();
                    firstChild = new PolygonClipper();
                    // A fresh clipper offsets the outer boundary by offset each time, so no state
                    // is kept from the previous shape.
                    firstChild.RebuildFromSegment(shape, offset);
                    outlines.AddRange(firstChild.GetPendingSegments());
                    if (isClosed)
                    {
                        return result;
                    }
                    if (outlines.Count > 0)
                    {
                        foreach (ShapeChain child in shape.Children)
                        {
                            nextStroke = new PolygonClipper();
                            // Holes are offset with the alternate rebuild, which is expected to
                            // grow them outward, and the pieces are gathered as islands.
                            nextStroke.RebuildAltFromSegment(child, offset);
                            islands.AddRange(nextStroke.GetOtherSegments());
                            if (isClosed)
                            {
                                return result;
                            }
                        }
                        // Overlapping hole offsets are combined before they are merged into the
                        // outer contours.
                        if (islands.Count > 1)
                        {
                            islands = Consolidate(islands);
                        }
                        if (islands.Count > 0)
                        {
                            // Islands are cut into the outlines and then emptied, so the island
                            // loop below only sees islands left when no outlines were produced.
                            outlines = MergeContours(outlines, islands);
                            islands.Clear();
                        }
                    }
                    // Offset contours are dropped when CanJoin matches them to the source shape or
                    // ShouldMerge matches them to one of its holes. The index is stepped back
                    // after each removal so the next element is not skipped.
                    if (offset > 0 && !isClosed)
                    {
                        for (int i = 0; i < outlines.Count; i++)
                        {
                            if (this.CanJoin(outlines[i], shape, offset))
                            {
                                outlines.RemoveAt(i--);
                                continue;
                            }
                            foreach (ShapeChain child in shape.Children)
                            {
                                if (this.ShouldMerge(outlines[i], child))
                                {
                                    outlines.RemoveAt(i--);
                                    break;
                                }
                                if (isClosed)
                                {
                                    return result;
                                }
                            }
                        }
                    }
                    foreach (ShapeChain outline in outlines)
                    {
                        if (outline.Count > 0)
                        {
                            // A seam segment is added where the end point and the start point
                            // differ.
                            if (ScriptEditorControl.ArePointsEqual(outline.Last.Value.EndPoint, outline.First.Value.StartPoint, 817, 860))
                            {
                                outline.AddLast(new Arc2(outline.Last.Value.EndPoint, outline.First.Value.StartPoint, null));
                            }
                        }
                        // Each contour is turned into a path, and separate copies go to altCurves
                        // and, for a separated first pass, selectedCurves, so later changes to one
                        // list do not alias the others.
                        contours.Add(outline.ToVertexList());
                        altCurves.Add(outline.ToVertexList().Clone());
                        if (firstPass && separateFirstPass)
                        {
                            selectedCurves.Add(outline.ToVertexList().Clone());
                        }
                    }
                    foreach (ShapeChain island in islands)
                    {
                        if (island.Count > 0)
                        {
                            if (island.Last.Value.EndPoint != island.First.Value.StartPoint)
                            {
                                island.AddLast(new Arc2(island.Last.Value.EndPoint, island.First.Value.StartPoint, null));
                            }
                        }
                        contours.Add(island.ToVertexList());
                        horizontalGroups.Add(island.ToVertexList().Clone());
                        if (firstPass && separateFirstPass)
                        {
                            selectedCurves.Add(island.ToVertexList().Clone());
                        }
                    }
                    // Listeners get this shape's contours before they are tagged and pushed for
                    // further offsetting.
                    this.OnCurvesChanged(contours);
                    foreach (SegmentPath contour in contours)
                    {
                        // The tag records whether these contours came from the first pass. The pop
                        // check reads it to choose firstStep for the next offset.
                        contour.SetTag(firstPass);
                    }
                    if (contours.Count > 0)
                    {
                        // The new contours become the next generation to shrink; a shape that
                        // offsets to nothing ends its branch.
                        pending.Push(contours);
                        if (!(firstPass && separateFirstPass))
                        {
                            // The result gets copies made by CopyPanels, so it does not share path
                            // objects with the pushed contours, which may be modified further.
                            result.AddRange(PanelExtensions.CopyPanels(contours));
                        }
                    }
                }
                // After the first generation, firstRing becomes true for one round so that the
                // next offset uses firstStep, and every later round counts as not the first pass.
                firstRing = firstPass;
                firstPass = false;
            }
            // Reached when no generation is left to offset; an early return happens only through
            // isClosed.
            return result;
        }
    }
}
