/*
 * Clears the area inside closed contours by offsetting them inward again and again, producing
 * nested tool-path contours. A stack holds each level of contours still to be offset. Each pop
 * wraps that level into shape groups. Plain circles and concentric circle pairs are turned
 * straight into rings. Any other group is offset by a fresh BoundsMerger and combined with its
 * offset holes through MergeRegions. Surviving outlines are pushed back as the next level, so a
 * branch ends once a level yields nothing, and the whole loop stops early once BypassChecks turns
 * true. The fields horizontalSegments, discarded and extras are reset at the start of each call
 * and collect contours alongside the returned list.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Building of the offset contours that clear the inside of closed shapes.
    /// </summary>
    public partial class BoundsMerger
    {
        /// <summary>
        /// Builds the nested offset contours that clear the areas enclosed by the given contours.
        /// </summary>
        /// <param name="contours">The contours to clear.</param>
        /// <param name="toolWidth">The width of the tool.</param>
        /// <param name="firstStep">The step used for the first pass.</param>
        /// <param name="step">The step used for the following passes.</param>
        /// <param name="keepIslands">Keeps shapes lying inside holes on the outer pass if true.</param>
        /// <param name="outerPass">Whether or not this is the outermost pass.</param>
        /// <param name="separateOuter">Whether or not the outermost pass is kept apart.</param>
        /// <returns>The resulting list of contours.</returns>
        private List<Contour> BuildOutline(List<Contour> contours, double toolWidth, double firstStep, double step, bool keepIslands, bool outerPass, bool separateOuter)
        {
            // Reset so that a stop flag left over from an earlier call does not end this one
            // before the first pass; the checks below abort as soon as it becomes true.
            BypassChecks = false;
            bool firstRing = false;
            List<Contour> result = new List<Contour>();
            horizontalSegments = new List<Contour>();
            discarded = new List<Contour>();
            // Depth-first work list: each entry is one level of contours still to be offset.
            // Popping takes the most recently pushed level, so one group's inner levels are worked
            // through before its siblings' levels.
            Stack<List<Contour>> pending = new Stack<List<Contour>>();
            pending.Push(contours);
            extras = new List<Contour>();
            while (pending.Count > 0)
            {
                if (BypassChecks) break;
                // Half the tool width on the outermost pass, so the tool edge runs along the
                // contour, otherwise step; the two overrides below switch to firstStep for the
                // pass right after the outermost one.
                double offset = outerPass ? toolWidth / 2d : step;
                if (firstRing) offset = firstStep;
                List<Contour> current = pending.Pop();
                // Contours made on the outer pass carry Tag true, so every sibling level pushed by
                // that pass still gets firstStep after firstRing has been reset by an earlier pop.
                if (current.Count > 0 && current[0].Tag != null && (bool)current[0].Tag)
                    offset = firstStep;
                // Below, a group's Children are treated as its holes, and the Children of those as
                // islands inside the holes.
                List<ShapeGroup3> groups = WrapItems(current);
                // Without keepIslands, the outer pass drops the groups nested in each hole, so
                // shapes inside holes are left out of the clearing.
                if (outerPass && !keepIslands)
                {
                    foreach (ShapeGroup3 group in groups)
                        foreach (ShapeGroup3 child in group.Children)
                            child.Children.Clear();
                }
                // Groups nested inside holes are lifted to top level and taken out of their holes,
                // so each island is cleared as a shape of its own and no group keeps more than two
                // levels.
                List<ShapeGroup3> nested = new List<ShapeGroup3>();
                foreach (ShapeGroup3 group in groups)
                {
                    foreach (ShapeGroup3 child in group.Children)
                    {
                        if (child.Children.Count > 0)
                        {
                            nested.AddRange(child.Children);
                            child.Children.Clear();
                        }
                    }
                }
                if (nested.Count > 0)
                    groups.AddRange(nested);
                foreach (ShapeGroup3 group in groups)
                {
                    if (group.Count <= 0) continue;
                    if (BypassChecks) break;
                    ArcEdge first = group.First.Value;
                    if (first.IsLargeArc && group.Children.Count == 0)
                    {//Plain circle: concentric circles down to the tool radius.
                        ArcEdge edge = first;
                        // Example: radius 10, toolWidth 2, firstStep 1, step 1.5 gives rings at 9,
                        // 8, 6.5, 5, 3.5 and 2; the next value, 0.5, is below the tool radius 1
                        // and ends the loop.
                        double radius = edge.Radius - toolWidth / 2d;
                        bool outerRing = outerPass;
                        firstRing = true;
                        List<Contour> rings = new List<Contour>();
                        while (radius >= toolWidth / 2d)
                        {
                            Contour ring = new Contour();
                            Point3D center = edge.Center();
                            // Start and end points both lie at center.X + radius, with the center
                            // as the middle point, giving one closed arc of the current radius.
                            edge = new ArcEdge(center.X + radius, center.Y, center.Z, center.X, center.Y, center.Z, center.X + radius, center.Y, center.Z, flipWinding, edge.Tag());
                            ring.Add(edge);
                            if (outerRing && separateOuter)
                                extras.Add(ring.Clone());
                            else
                                result.Add(ring.Clone());
                            horizontalSegments.Add(ring.Clone());
                            if (firstRing)
                                radius -= firstStep;
                            else
                                radius -= step;
                            // outerRing is cleared after the first ring, so only the outermost
                            // ring can go to extras when separateOuter is set.
                            firstRing = false;
                            outerRing = false;
                            rings.Add(ring);
                        }
                        // Reports all rings of this circle in one call, after the loop has
                        // finished.
                        OnSegmentsChanged(rings);
                        continue;
                    }
                    if (first.IsLargeArc && group.Children.Count == 1 && group.Children[0].First.Value.IsLargeArc && first.Center() == group.Children[0].First.Value.Center())
                    {//Ring between two concentric circles.
                        ArcEdge outerEdge = first;
                        ArcEdge innerEdge = group.Children[0].First.Value;
                        double radius = outerEdge.Radius;
                        // Example: outer 10, inner 4, toolWidth 2, firstStep 1, step 1.5 gives
                        // minRadius 4 + 1 + 1 = 6. The loop makes rings 9, 8 and 6.5. Ring 6
                        // follows because 6.5 > 6, then ring 5 (inner radius plus tool radius)
                        // because 6 > 5, and ring 5 is moved to extras.
                        double minRadius = innerEdge.Radius + toolWidth / 2d;
                        if (firstStep != step)
                            minRadius += firstStep;
                        radius -= toolWidth / 2d;
                        firstRing = true;
                        int resultStart = result.Count;
                        bool outerRing = outerPass;
                        List<Contour> rings = new List<Contour>();
                        while (radius >= minRadius)
                        {
                            Contour ring = new Contour();
                            Point3D center = outerEdge.Center();
                            outerEdge = new ArcEdge(center.X + radius, center.Y, center.Z, center.X, center.Y, center.Z, center.X + radius, center.Y, center.Z, flipWinding, outerEdge.Tag());
                            ring.Add(outerEdge);
                            if (outerRing && separateOuter)
                                extras.Add(ring.Clone());
                            else
                                result.Add(ring.Clone());
                            horizontalSegments.Add(ring.Clone());
                            if (firstRing)
                                radius -= firstStep;
                            else
                                radius -= step;
                            firstRing = false;
                            outerRing = false;
                            rings.Add(ring);
                        }
                        // Adds one more ring at minRadius when the stepping stopped above it;
                        // unlike the loop's first ring, this one always goes to result.
                        if (rings.Count > 0 && rings[rings.Count - 1][0].Radius > minRadius)
                        {
                            radius = minRadius;
                            Contour ring = new Contour();
                            Point3D center = outerEdge.Center();
                            outerEdge = new ArcEdge(center.X + radius, center.Y, center.Z, center.X, center.Y, center.Z, center.X + radius, center.Y, center.Z, flipWinding, outerEdge.Tag());
                            ring.Add(outerEdge);
                            result.Add(ring.Clone());
                            rings.Add(ring);
                        }
                        // Final ring that runs the tool along the inner circle; if the loop made
                        // no ring, radius still holds the outer radius minus the tool radius for
                        // this comparison.
                        if ((rings.Count > 0 ? rings[rings.Count - 1][0].Radius : radius) > innerEdge.Radius + toolWidth / 2d)
                        {
                            radius = innerEdge.Radius + toolWidth / 2d;
                            Contour ring = new Contour();
                            Point3D center = outerEdge.Center();
                            outerEdge = new ArcEdge(center.X + radius, center.Y, center.Z, center.X, center.Y, center.Z, center.X + radius, center.Y, center.Z, flipWinding, outerEdge.Tag());
                            ring.Add(outerEdge);
                            result.Add(ring.Clone());
                            rings.Add(ring);
                        }
                        // The last ring is moved from result to extras when this group added
                        // at least one ring to result.
                        if (result.Count > resultStart)
                        {
                            extras.Add(result[result.Count - 1]);
                            result.RemoveAt(result.Count - 1);
                        }
                        OnSegmentsChanged(rings);
                        continue;
                    }
                    List<Contour> nextLevel = new List<Contour>();
                    List<Outline> outers = new List<Outline>();
                    List<Outline> holes = new List<Outline>();
                    // Any other shape: a new BoundsMerger offsets the group's outer boundary by
                    // offset, and its Pending list holds the resulting outlines.
                    leftSplitter = new BoundsMerger();
                    leftSplitter.ProcessNode(group, offset);
                    outers.AddRange(leftSplitter.Pending);
                    if (BypassChecks) return result;
                    // Holes are offset only while the outer boundary still yields outlines; each
                    // hole goes through ProcessNodeReverse, and its results are read from Queued.
                    if (outers.Count > 0)
                    {
                        foreach (ShapeGroup3 child in group.Children)
                        {
                            next = new BoundsMerger();
                            next.ProcessNodeReverse(child, offset);
                            holes.AddRange(next.Queued);
                            if (BypassChecks) return result;
                        }
                        // Several hole offsets are first merged into one set by converting to the
                        // standard list form and back, before MergeRegions combines them with the
                        // outer outlines.
                        if (holes.Count > 1)
                            holes = MeshExtensions.ToVariantList(MeshExtensions.MergePolygons(MeshExtensions.ToStandardList(holes)));
                        if (holes.Count > 0)
                        {
                            outers = MergeRegions(outers, holes);
                            holes.Clear();
                        }
                    }
                    if (offset > 0d && !BypassChecks)
                    {//Drop the offsets that come too close to the shape or its holes.
                        for (int index = 0; index < outers.Count; index++)
                        {
                            if (AreClose(outers[index], group, offset))
                            {
                                // Stepping index back after RemoveAt makes the next iteration
                                // check the element that moved into this slot; the same holds for
                                // the removal in the child loop.
                                outers.RemoveAt(index--);
                                continue;
                            }
                            foreach (ShapeGroup3 child in group.Children)
                            {
                                if (CanMerge(outers[index], child))
                                {
                                    outers.RemoveAt(index--);
                                    break;
                                }
                                if (BypassChecks) return result;
                            }
                        }
                    }
                    foreach (Outline outline in outers)
                    {
                        // An outline whose end does not meet its start is closed with an edge from
                        // end to start. Then it goes to nextLevel, and a clone goes to discarded,
                        // plus one to extras on a separated outer pass.
                        if (outline.Count > 0 && outline.Last.Value.EndPoint() != outline.First.Value.StartPoint())
                            outline.AddLast(new ArcEdge(outline.Last.Value.EndPoint(), outline.First.Value.StartPoint(), null));
                        nextLevel.Add(outline.ToContour());
                        discarded.Add(outline.ToContour().Clone());
                        if (outerPass && separateOuter)
                            extras.Add(outline.ToContour().Clone());
                    }
                    foreach (Outline hole in holes)
                    {
                        if (hole.Count > 0 && hole.Last.Value.EndPoint() != hole.First.Value.StartPoint())
                            hole.AddLast(new ArcEdge(hole.Last.Value.EndPoint(), hole.First.Value.StartPoint(), null));
                        nextLevel.Add(hole.ToContour());
                        horizontalSegments.Add(hole.ToContour().Clone());
                        if (outerPass && separateOuter)
                            extras.Add(hole.ToContour().Clone());
                    }
                    OnSegmentsChanged(nextLevel);
                    // Tag records whether this level came from the outer pass; the check on
                    // current[0].Tag reads it when the level is popped.
                    foreach (Contour contour in nextLevel)
                    {
                        contour.Tag = outerPass;
                    }
                    if (nextLevel.Count > 0)
                    {
                        // Pushing the level feeds it back for the next inward offset. On a
                        // separated outer pass these outlines already went to extras, so they stay
                        // out of result.
                        pending.Push(nextLevel);
                        if (!(outerPass && separateOuter))
                            result.AddRange(MeshExtensions.ToAlternateList(nextLevel));
                    }
                }
                // The pass after the outermost one uses firstStep through firstRing; from then on
                // outerPass stays false, and later passes use step unless their level is tagged.
                firstRing = outerPass;
                outerPass = false;
            }
            return result;
        }
    }
}
