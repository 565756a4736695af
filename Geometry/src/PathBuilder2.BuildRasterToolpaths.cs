/*
 * Builds raster toolpaths for each layer in Layers by sweeping a probe across the facets of the
 * path nodes, column by column in X and row by row in Y. For each layer, facets are gathered
 * according to Quality, filtered, and placed in a QuadRectNode index. Each probe position queries
 * that index and lets the cutter's Touch adjust the position against nearby facets. Touched
 * positions become segments in the current Polygon2, with finer Y steps at steep height changes.
 * Each column's pieces are then linked by extra moves, optionally reversed, offset and limited to
 * origin.Z, and stored back in the layer, while ShapeElement.Cancel stops both scan loops.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using m3d = System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class PathBuilder2 : ShapeElement
    {
        /// <summary>
        /// Sets IsHidden2 while it runs and clears IsHidden2 and IsClosed2 at the end. The early
        /// returns for a zero probe diameter or a Model3D anchor happen before that reset.
        /// </summary>
        private void BuildRasterToolpaths()
        {
            // lastUpdate and updateInterval throttle progress messages inside the scan. A message
            // is sent only once the value from PathShape.GetRandomSeed has moved more than 100
            // past lastUpdate.
            int lastUpdate = PathShape.GetRandomSeed(416, 439);
            int updateInterval = 100;
            IsHidden2 = true;
            Probe.Setup(Version, 1d);
            // A zero diameter would make the search square and maxStepHeight zero, so the method
            // shows a message and stops before any layer is touched.
            if (Probe.GetDiameter() == 0d)
            {
                MultiSelectTreeView.ShowMessage(StringDecoder.DecodeString2(417595611), 409, 413);
                return;
            }

            // If any node's anchor is ShapeKind.Model3D, the whole raster pass is handed to
            // BuildOutlines(true) instead.
            foreach (PathNode node in pathSegments)
            {
                if (node.GetAnchor() == ShapeKind.Model3D)
                {
                    BuildOutlines(true);
                    return;
                }
            }

            // Height jumps larger than half the probe diameter trigger refinement. For example, a
            // 6 mm diameter gives a 3 mm limit.
            double maxStepHeight = Probe.GetDiameter() / 2d;

            foreach (SceneModel layer in Layers)
            {
                Clock.GetWorkbook().Notify(string.Concat(StringDecoder.DecodeString(1390533164), Label2, StringDecoder.DecodeString4(978986981), DocumentManager.Instance.Translate(StringDecoder.DecodeString4(978986779))));
                layer.Visible = true;
                TimerHelper.Delay(250);
                double coarseStep = tolerance;
                // Resets the layer before filling it: its thickness becomes origin.Z, old shapes
                // and annotations are removed, and the path nodes are added as annotations.
                layer.Thickness = origin.Z;
                layer.Shapes.Clear();
                layer.Annotations.Clear();
                layer.Annotations.AddRange(pathSegments);

                List<Facet> facets = new List<Facet>();
                foreach (PathNode node in pathSegments)
                {
                    // Mode.Outputs takes only output facets, Mode.Anchors only anchor facets, and
                    // Mode.Both takes both sets.
                    if (Quality == Mode.Outputs || Quality == Mode.Both)
                    {
                        foreach (Layer2 output in node.GetOutputs())
                            facets.AddRange(output);
                    }
                    if (Quality == Mode.Anchors || Quality == Mode.Both)
                    {
                        foreach (Layer2 anchor in node.GetAnchors())
                            facets.AddRange(anchor);
                    }
                }

                // A layer with no collected facets is skipped.
                if (facets.Count == 0)
                    continue;
                // The 2D bounds cover every collected facet, including those the filter below
                // leaves out of the index.
                Rect bounds = facets[0].GetBounds2D();
                foreach (Facet facet in facets)
                    bounds.Union(facet.GetBounds2D());

                QuadRectNode<Facet> index = new QuadRectNode<Facet>(bounds, 0);
                foreach (Facet facet in facets)
                {
                    // Only facets with a positive reference Z and at least one vertex at or above
                    // origin.Z go into the index. Facets lying entirely below origin.Z are never
                    // probed.
                    if (facet.GetReference().Z > 0d
                        && (facet.GetVertexA().Z >= origin.Z || facet.GetVertexB().Z >= origin.Z || facet.GetVertexC().Z >= origin.Z))
                    {
                        index.Insert(facet, facet.GetBounds2D());
                    }
                }

                // Paths points at the layer's own path groups, so the cleanup after the column
                // loop edits the layer's data directly.
                Paths = layer.PathGroups;
                layer.FillColor = Material2;
                layer.ClearPending();
                // The scan area is the work area padded by Scale on both X sides and by Step on
                // both Y sides. For example, origin.X 0, OffsetX 100 and Scale 5 give X from -5 to
                // 105.
                double areaLeft = origin.X - Scale;
                double areaTop = origin.Y - Step;
                double areaWidth = OffsetX + 2d * Scale;
                double areaHeight = OffsetY + 2d * Step;
                Clock.GetWorkbook().Notify(string.Concat(StringDecoder.DecodeString4(978986989), Label2, StringDecoder.DecryptString2(920047012), DocumentManager.Instance.Translate(StringDecoder.DecryptString2(920046942))));
                Polygon2 path = null;
                // last starts one unit above the top of boundsCache. The first touched point of
                // each path replaces it, so this start value only acts as a placeholder height.
                m3d.Point3D last = new m3d.Point3D(bounds.Left, bounds.Bottom, boundsCache.Z + boundsCache.SizeZ + 1d);
                // When IsClosed3 is set, the whole padded area is scanned. Otherwise the scan is
                // cut down to where the padded area and the facet bounds overlap.
                double startX = IsClosed3 ? areaLeft : Math.Max(areaLeft, bounds.Left);
                double startY = IsClosed3 ? areaTop : Math.Max(areaTop, bounds.Top);
                double endX = IsClosed3 ? areaLeft + areaWidth : Math.Min(areaLeft + areaWidth, bounds.Right);
                double endY = IsClosed3 ? areaTop + areaHeight : Math.Min(areaTop + areaHeight, bounds.Bottom);
                bool reverse = false;
                double currentStep = coarseStep;
                double refineSteps = 50d;
                // The fine step is one fiftieth of the coarse step. For example, a tolerance of
                // 0.5 gives a fine step of 0.01.
                double fineStep = coarseStep / 50d;
                double refineLeft = refineSteps;
                double done = 0d;
                // total is the X span, and done grows by Thickness for each column. The progress
                // percentage is done / total * 100, so done 25 of total 100 reports 25.
                double total = endX - startX;
                Clock.GetWorkbook().Notify(string.Concat(StringDecoder.DecodeText(1401822840), Label2, StringDecoder.DecryptString4(1188681510), DocumentManager.Instance.Translate(StringDecoder.DecodeString4(978986980)), StringDecoder.DecodeString3(1596659357)));

                for (double x = startX; x <= endX && !ShapeElement.Cancel; x += Thickness)
                {
                    List<List<Polygon2>> group = layer.AddPathGroup();
                    // AddPathItem is given the current path and its return value becomes the
                    // Polygon2 that later touched points are added to.
                    path = layer.AddPathItem(path);
                    done += Thickness;

                    for (double y = startY; y <= endY && !ShapeElement.Cancel; y += currentStep)
                    {
                        SpatialBounds probePosition = new SpatialBounds(x, y, origin.Z);
                        // The index query uses a square the size of the probe diameter around the
                        // probe's XY position.
                        Rect area = new Rect(x - Probe.GetRadius(), y - Probe.GetRadius(), Probe.GetDiameter(), Probe.GetDiameter());
                        bool touched = false;
                        // Every candidate facet is passed to Touch, not just the first hit,
                        // because the position is passed by ref and each call can change it.
                        // touched is true if any call returned true.
                        foreach (Facet facet in index.Query(area))
                        {
                            if (Probe.GetCutter().Touch(ref probePosition, facet))
                                touched = true;
                        }

                        if (PathShape.GetRandomSeed(988, 971) - lastUpdate > updateInterval && total > 0d)
                        {
                            Clock.GetWorkbook().Notify(string.Concat(StringDecoder.DecryptString2(920046935), Label2, StringDecoder.DecodeString4(978986981), DocumentManager.Instance.Translate(StringDecoder.DecodeString3(1596659306)), StringDecoder.ResolveCachedString(1265197037), (int)(done / total * 100d), StringDecoder.DecodeString2(417595610)));
                            ControlHelpers.Initialize();
                            lastUpdate = PathShape.GetRandomSeed(12, 27);
                        }

                        if (touched)
                        {
                            m3d.Point3D point = Point3DExtensions.VectorToPoint(probePosition.GetVector());
                            // The first point of a path is stored as a zero-length segment so that
                            // last has a real position to continue from.
                            if (path.Count == 0)
                            {
                                path.Add(new ArcSegment(point, point, null));
                                last = point;
                            }
                            else if (ArcSegment.ApplyTrig(last.Z - point.Z, 719, 667) > maxStepHeight)
                            {
                                // On the first steep jump while stepping coarsely, the scan
                                // switches to the fine step and moves y back. For example, with
                                // last.Y 10 and a fine step 0.02, y becomes 9.98, and the loop
                                // increment makes the next row 10.0, so the slope is rescanned
                                // finely from the last point.
                                if (currentStep == coarseStep)
                                {
                                    currentStep = fineStep;
                                    y = last.Y - currentStep;
                                    refineLeft = refineSteps;
                                }
                                else
                                {
                                    path.Add(new ArcSegment(last, point, null));
                                    last = point;
                                }
                            }
                            else if (last != point)
                            {
                                // refineLeft is counted down only while on the fine step, and the
                                // post-decrement compares before subtracting. Starting from 50,
                                // the coarse step returns on the 51st accepted fine segment.
                                if (currentStep == fineStep && refineLeft-- == 0d)
                                    currentStep = coarseStep;
                                path.Add(new ArcSegment(last, point, null));
                                last = point;
                            }
                        }
                        else
                        {
                            // Losing contact ends the current path, starts a new one if it has
                            // segments, and always returns to the coarse step.
                            if (path.Count > 0)
                                path = layer.AddPathItem(path);
                            currentStep = coarseStep;
                        }

                        // Makes sure the final row lands exactly on the far Y edge. For example,
                        // with the edge at 100, step 3 and y at 98, y becomes 97, so the next row
                        // is 100.
                        if (y < areaTop + areaHeight && y + currentStep > areaTop + areaHeight)
                            y = areaTop + areaHeight - currentStep;
                    }

                    if (IsClosed3)
                    {
                        // A closed column with no touched points, and only this empty path in its
                        // row, becomes one straight pass across the area at origin.Z.
                        if (path.Count == 0 && group.Count == 1 && group[0].Count > 0 && group[0][0] == path)
                        {
                            path.Add(new ArcSegment(new m3d.Point3D(x, areaTop, origin.Z), new m3d.Point3D(x, areaTop + areaHeight, origin.Z), null));
                        }
                        else
                        {
                            List<Polygon2> pieces = group[0];
                            for (int n = 0; n < pieces.Count; n++)
                            {
                                // Empty pieces are removed first. The n-- makes the loop check the
                                // element that moves into the freed slot.
                                if (pieces[n].Count == 0)
                                    pieces.RemoveAt(n--);
                            }

                            if (pieces.Count > 0 && pieces[0].Count > 0)
                            {
                                // When the first piece starts past areaTop, three moves are
                                // inserted in front of it: along Y at origin.Z to one coarse step
                                // before the start, then in Z to the start height, then onto the
                                // start point. They are inserted in reverse so that they end up in
                                // order.
                                if (pieces[0][0].GetStartPoint().Y > areaTop)
                                {
                                    m3d.Point3D firstStart = pieces[0].First().GetStartPoint();
                                    ArcSegment approach = new ArcSegment(new m3d.Point3D(x, areaTop, origin.Z), new m3d.Point3D(x, firstStart.Y - coarseStep, origin.Z), null);
                                    ArcSegment descend = new ArcSegment(approach.GetEndPoint(), new m3d.Point3D(approach.GetEndPoint().X, firstStart.Y - coarseStep, firstStart.Z), null);
                                    ArcSegment enter = new ArcSegment(descend.GetEndPoint(), firstStart, null);
                                    pieces[0].Insert(0, enter);
                                    pieces[0].Insert(0, descend);
                                    pieces[0].Insert(0, approach);
                                }

                                // Each gap between neighbouring pieces is bridged by five moves:
                                // one coarse step on in Y, change Z to origin.Z, travel to one
                                // coarse step before the next start, change Z to its height, and
                                // enter it.
                                for (int n = 0; n < pieces.Count - 1; n++)
                                {
                                    m3d.Point3D end = pieces[n].Last().GetEndPoint();
                                    m3d.Point3D nextStart = pieces[n + 1].First().GetStartPoint();
                                    ArcSegment leave = new ArcSegment(end, new m3d.Point3D(x, end.Y + coarseStep, end.Z), null);
                                    ArcSegment lift = new ArcSegment(leave.GetEndPoint(), new m3d.Point3D(leave.GetEndPoint().X, leave.GetEndPoint().Y, origin.Z), null);
                                    ArcSegment travel = new ArcSegment(lift.GetEndPoint(), new m3d.Point3D(lift.GetEndPoint().X, nextStart.Y - coarseStep, origin.Z), null);
                                    ArcSegment lower = new ArcSegment(travel.GetEndPoint(), new m3d.Point3D(travel.GetEndPoint().X, travel.GetEndPoint().Y, nextStart.Z), null);
                                    ArcSegment enter = new ArcSegment(lower.GetEndPoint(), nextStart, null);
                                    pieces[n].Add(leave);
                                    pieces[n].Add(lift);
                                    pieces[n].Add(travel);
                                    pieces[n].Add(lower);
                                    pieces[n].Add(enter);
                                }

                                m3d.Point3D lastEnd = pieces[pieces.Count - 1].Last().GetEndPoint();
                                // If the last piece ends before the far edge, it is extended one
                                // coarse step, moved to origin.Z, and run out to the far edge
                                // along the column.
                                if (lastEnd.Y < areaTop + areaHeight)
                                {
                                    ArcSegment leave = new ArcSegment(lastEnd, new m3d.Point3D(x, lastEnd.Y + coarseStep, lastEnd.Z), null);
                                    ArcSegment lift = new ArcSegment(leave.GetEndPoint(), new m3d.Point3D(leave.GetEndPoint().X, leave.GetEndPoint().Y, origin.Z), null);
                                    ArcSegment exit = new ArcSegment(lift.GetEndPoint(), new m3d.Point3D(x, areaTop + areaHeight, origin.Z), null);
                                    pieces[pieces.Count - 1].Add(leave);
                                    pieces[pieces.Count - 1].Add(lift);
                                    pieces[pieces.Count - 1].Add(exit);
                                }
                            }

                            // The pieces of a closed column are merged into one Polygon2, which
                            // replaces them in the first row.
                            Polygon2 joined = new Polygon2();
                            foreach (Polygon2 piece in pieces)
                                joined.AddRange(piece);
                            pieces.Clear();
                            pieces.Add(joined);
                        }
                    }
                    else
                    {
                        List<Polygon2> pieces = group[0];
                        for (int n = 0; n < pieces.Count; n++)
                        {
                            if (pieces[n].Count == 0)
                                pieces.RemoveAt(n--);
                        }

                        if (pieces.Count > 0 && pieces[0].Count > 0)
                        {
                            for (int n = 0; n < pieces.Count; n++)
                            {
                                // Neighbouring pieces no more than 2 * Step apart in 3D are joined
                                // through origin.Z into one piece. The n-- then checks the merged
                                // piece against its new neighbour.
                                if (n < pieces.Count - 1
                                    && Point3DExtensions.Distance3D(pieces[n].Last().GetEndPoint(), pieces[n + 1].First().GetStartPoint()) <= Step * 2d)
                                {
                                    m3d.Point3D end = pieces[n].Last().GetEndPoint();
                                    pieces[n].Add(new ArcSegment(end, new m3d.Point3D(end.X, end.Y, origin.Z), null));
                                    m3d.Point3D nextStart = pieces[n + 1].First().GetStartPoint();
                                    pieces[n].Add(new ArcSegment(pieces[n].Last().GetEndPoint(), new m3d.Point3D(nextStart.X, nextStart.Y, origin.Z), null));
                                    pieces[n].Add(new ArcSegment(pieces[n].Last().GetEndPoint(), pieces[n + 1].First().GetStartPoint(), null));
                                    pieces[n].AddRange(pieces[n + 1]);
                                    pieces.RemoveAt(n + 1);
                                    n--;
                                }
                                else
                                {
                                    // A piece with no close neighbour gets a lead-in starting one
                                    // Step before its start and a lead-out ending one Step after
                                    // its end. Each final piece gets these once.
                                    m3d.Point3D start = pieces[n].First().GetStartPoint();
                                    pieces[n].Insert(0, new ArcSegment(new m3d.Point3D(start.X, start.Y - Step, start.Z), start, null));
                                    m3d.Point3D end = pieces[n].Last().GetEndPoint();
                                    pieces[n].Add(new ArcSegment(end, new m3d.Point3D(end.X, end.Y + Step, end.Z), null));
                                }
                            }
                        }
                    }

                    // reverse flips after every column. Unless IsHidden is set, every other column
                    // has its segments and piece order reversed, so the passes alternate in
                    // direction.
                    if (!IsHidden && reverse)
                    {
                        foreach (List<Polygon2> row in group)
                        {
                            foreach (Polygon2 piece in row)
                                piece.ReverseSegments(true);
                            row.Reverse();
                        }
                    }

                    // This step runs only when Resolution is positive. Each segment's start and
                    // end, and the center for non-line segments, are set from their Z plus
                    // Resolution.
                    if (Resolution > 0d)
                    {
                        foreach (List<Polygon2> row in group)
                        {
                            foreach (Polygon2 piece in row)
                            {
                                foreach (ArcSegment segment in piece)
                                {
                                    segment.SetStartX(segment.GetStartPoint().Z + Resolution);
                                    segment.SetEndX(segment.GetEndPoint().Z + Resolution);
                                    if (!segment.IsLine())
                                        segment.SetCenterX(segment.GetCenterPoint().Z + Resolution);
                                }
                            }
                        }
                    }

                    foreach (List<Polygon2> row in group)
                    {
                        foreach (Polygon2 piece in row)
                        {
                            // Each piece is reduced before the limit check below, so the limit
                            // also applies to the segments that remain after reduction.
                            piece.ReduceWithTimeBudget();
                            foreach (ArcSegment segment in piece)
                            {
                                if (segment.GetStartPoint().Z < origin.Z)
                                    segment.SetStartX(origin.Z);
                                if (segment.GetEndPoint().Z < origin.Z)
                                    segment.SetEndX(origin.Z);
                            }
                        }
                    }

                    // The finished column group is written back to the layer. A path with segments
                    // left after the scan is then handed to AddPathItem once more.
                    layer.RebuildPathGroups(group);
                    if (path.Count > 0)
                        layer.AddPathItem(path);

                    // Like the Y check, this makes the last column land exactly on origin.X +
                    // OffsetX.
                    if (x < origin.X + OffsetX && x + Thickness > origin.X + OffsetX)
                        x = origin.X + OffsetX - Thickness;
                    reverse = !reverse;
                }

                // After all columns, empty polygons are removed from every row of every path group
                // in the layer.
                foreach (List<List<Polygon2>> pathGroup in Paths)
                {
                    foreach (List<Polygon2> row in pathGroup)
                    {
                        for (int n = 0; n < row.Count; n++)
                        {
                            if (row[n].Count == 0)
                                row.RemoveAt(n--);
                        }
                    }
                }

                layer.ReleaseCellGrid();
            }

            // Clears the state flags and hides everything shown through the workbook once all
            // layers are done.
            IsHidden2 = false;
            IsClosed2 = false;
            Clock.GetWorkbook().HideAll();
        }
    }
}
