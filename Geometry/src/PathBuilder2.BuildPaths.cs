/*
 * Generates raster tool paths for each layer by sweeping a probe of Probe's diameter over facets
 * taken from pathSegments, row by row in Y and step by step in X. The build stops early when the
 * probe has no diameter, and hands the whole job to BuildOutlines when any node anchors a contour.
 * For each layer it gathers facets and indexes them by 2D bounds in a BinaryRectNode tree. At each
 * grid point it queries that tree and lets the cutter find a contact point; contacts are chained
 * into Polygon2 paths kept in the layer's path groups. Each finished row is joined or given
 * lead-ins, optionally reversed, offset, reduced and floored at origin.Z before being written back
 * to the layer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class PathBuilder2 : ShapeElement
    {
        private void BuildPaths()
        {
            // Environment.TickCount counts milliseconds, so the progress message and the
            // ControlHelpers.Initialize call in the scan loop run at most about once every 100 ms.
            int lastTick = Environment.TickCount;
            int updateInterval = 100;

            IsHidden2 = true;

            Probe.Configure(Version, 1d);

            // A zero diameter would make the probe rectangle empty and maxStepZ zero, so a message
            // is shown and nothing is built; IsHidden2 stays set on this return.
            if (Probe.GetDiameter() == 0d)
            {
                MessageBox.Show(StringDecoder.DecryptString2(920046943));

                return;
            }

            // One node whose anchor is ElementKind.Contour is enough to send the whole build to
            // BuildOutlines(false), and no layer is raster-scanned.
            foreach (PathNode node in pathSegments)
            {
                if (node.GetAnchor() == ElementKind.Contour)
                {
                    BuildOutlines(false);

                    return;
                }
            }

            // A contact whose Z differs from the previous contact by more than half the probe
            // diameter counts as steep; for example, a diameter of 6 gives a limit of 3.
            double maxStepZ = Probe.GetDiameter() / 2d;

            foreach (SceneModel layer in Layers)
            {
                Clock.GetWorkbook().Notify(string.Concat(StringDecoder.ResolveCachedString(1265197026), Label2, StringDecoder.DecodeString(1390533167), DocumentManager.Instance.GetText(StringDecoder.DecodeString(1390533166))));

                layer.Visible = true;
                TimerHelper.Delay(250);

                double tol = tolerance;

                // Each layer is reset before scanning: thickness is set to origin.Z, old shapes
                // and annotations are dropped, and the current pathSegments become its
                // annotations.
                layer.Thickness = origin.Z;
                layer.Shapes.Clear();
                layer.Annotations.Clear();
                layer.Annotations.AddRange(pathSegments);

                List<Facet> facets = new List<Facet>();

                foreach (PathNode node in pathSegments)
                {
                    // Quality selects the facet sources: Outputs, Anchors or Both. Any other mode
                    // leaves the list empty, and the layer is skipped below.
                    if (Quality == Mode.Outputs || Quality == Mode.Both)
                    {
                        foreach (Layer2 output in node.GetOutputs())
                        {
                            facets.AddRange(output);
                        }
                    }

                    if (Quality == Mode.Anchors || Quality == Mode.Both)
                    {
                        foreach (Layer2 anchor in node.GetAnchors())
                        {
                            facets.AddRange(anchor);
                        }
                    }
                }

                // A layer with no collected facets is skipped, since facets[0] seeds the bounds.
                if (facets.Count == 0)
                {
                    continue;
                }

                // These bounds cover every collected facet, including those filtered out of the
                // index below; they size the tree root and, unless IsClosed3 is set, clip the scan
                // area.
                Rect bounds = facets[0].GetBounds2D();

                foreach (Facet facet in facets)
                {
                    bounds.Union(facet.GetBounds2D());
                }

                BinaryRectNode<Facet> index = new BinaryRectNode<Facet>(bounds, 0);

                foreach (Facet facet in facets)
                {
                    // Only facets whose reference point has positive Z and that have at least one
                    // vertex at or above origin.Z are indexed; the rest are never offered to the
                    // cutter.
                    if (facet.GetReference().Z > 0d
                        && (facet.GetVertexA().Z >= origin.Z || facet.GetVertexB().Z >= origin.Z || facet.GetVertexC().Z >= origin.Z))
                    {
                        index.Insert(facet, facet.GetBounds2D());
                    }
                }

                // Paths refers to this layer's PathGroups, which the row loop fills and the
                // cleanup after it prunes.
                Paths = layer.PathGroups;

                layer.FillColor = Material2;
                layer.ClearPending();

                // The nominal area is the origin/OffsetX/OffsetY rectangle widened by Scale on
                // each side in X and by Step on each side in Y; for example, origin.X 0, OffsetX
                // 100 and Scale 5 span -5 to 105.
                double startX = origin.X - Scale;
                double startY = origin.Y - Step;
                double width = OffsetX + 2d * Scale;
                double height = OffsetY + 2d * Step;

                Clock.GetWorkbook().Notify(string.Concat(StringDecoder.DecodeString(1390533164), Label2, StringDecoder.DecodeString4(978986981), DocumentManager.Instance.GetText(StringDecoder.DecodeString4(978986980))));

                Polygon2 current = null;
                // lastPoint starts one unit above the top of boundsCache; the first contact added
                // to an empty path replaces it.
                Point3D lastPoint = new Point3D(bounds.X, bounds.Bottom, boundsCache.Z + boundsCache.SizeZ + 1d);
                SpatialBounds probeBounds = new SpatialBounds();
                double posX = 0d;
                double posY = 0d;

                // With IsClosed3 the whole widened area is scanned; otherwise the scan is clipped
                // to the facet bounds, so empty margins are not probed.
                double firstX = IsClosed3 ? startX : Math.Max(startX, bounds.X);
                double firstY = IsClosed3 ? startY : Math.Max(startY, bounds.Y);
                double endX = IsClosed3 ? startX + width : Math.Min(startX + width, bounds.Right);
                double endY = IsClosed3 ? startY + height : Math.Min(startY + height, bounds.Bottom);

                // reverse flips after every row, so every second row is reversed below when
                // IsHidden is false.
                bool reverse = false;
                double stepX = tol;
                double fineSteps = 50d;
                // Fine mode steps at tol / 50; for example, tol 0.5 gives 0.01, so 50 fine steps
                // span one coarse step.
                double fineStep = tol / 50d;
                double fineCount = fineSteps;
                double progress = 0d;
                // totalY is the denominator of the progress percentage; it is zero for a
                // single-row scan, which the progress check guards against.
                double totalY = endY - firstY;

                Clock.GetWorkbook().Notify(string.Concat(StringDecoder.DecryptString4(1188681504), Label2, StringDecoder.DecryptString(428062736), DocumentManager.Instance.GetText(StringDecoder.DecodeString(1390533337)), StringDecoder.DecryptString3(871140118)));

                posY = firstY;

                while (posY <= endY && !ShapeElement.AbortRequested)
                {
                    List<List<Polygon2>> rowGroups = layer.AddPathGroup();

                    // AddPathItem(current) supplies the path that this row's contacts are appended
                    // to.
                    current = layer.AddPathItem(current);
                    // progress grows by Thickness per row begun; for example, with totalY 20 and
                    // Thickness 0.5, the tenth row reports 25%.
                    progress += Thickness;
                    posX = firstX;

                    while (posX <= endX && !ShapeElement.AbortRequested)
                    {
                        bool hit = false;
                        Point3D contactPoint = new Point3D(posX, posY, origin.Z);

                        probeBounds = new SpatialBounds(posX, posY, origin.Z);
                        // The query rectangle is the probe's square footprint centred on (posX,
                        // posY), one diameter wide, so only facets whose 2D bounds overlap it
                        // reach the cutter test.
                        Rect probeRect = new Rect(posX - Probe.GetRadius(), posY - Probe.GetRadius(), Probe.GetDiameter(), Probe.GetDiameter());

                        // Every candidate is tested even after a hit; probeBounds is passed by
                        // ref, so the contact read afterwards reflects all of these calls.
                        foreach (Facet facet in index.Query(probeRect))
                        {
                            if (Probe.GetCutter().Intersects(ref probeBounds, facet))
                            {
                                hit = true;
                            }
                        }

                        if (Environment.TickCount - lastTick > updateInterval && totalY > 0d)
                        {
                            Clock.GetWorkbook().Notify(string.Concat(StringDecoder.DecodeString4(978986989), Label2, StringDecoder.DecodeString(1390533167), DocumentManager.Instance.GetText(StringDecoder.DecryptString3(871140100)), StringDecoder.DecodeText(1401822809), (int)(progress / totalY * 100d), StringDecoder.DecryptString2(920047022)));

                            ControlHelpers.Initialize();

                            lastTick = Environment.TickCount;
                        }

                        // A miss ends the current run: a non-empty path is closed off by starting
                        // a new item, and fine stepping returns to the coarse step.
                        if (!hit)
                        {
                            if (current.Count > 0)
                            {
                                current = layer.AddPathItem(current);
                            }

                            stepX = tol;
                        }
                        else
                        {
                            contactPoint = Point3DExtensions.VectorToPoint(probeBounds.GetVector());

                            // An empty path starts with a zero-length segment at the contact, so
                            // later segments have a start to chain from.
                            if (current.Count == 0)
                            {
                                current.Add(new ArcSegment(contactPoint, contactPoint, null));
                                lastPoint = contactPoint;
                            }
                            else if (Math.Abs(lastPoint.Z - contactPoint.Z) > maxStepZ)
                            {
                                // On a steep jump while stepping coarsely, nothing is recorded.
                                // posX is rewound one fine step before lastPoint.X, so after the
                                // increment below the scan resumes exactly at lastPoint.X in fine
                                // mode, with a budget of 50 steps.
                                if (stepX == tol)
                                {
                                    // steep change: go back and scan this stretch with fine steps
                                    stepX = fineStep;
                                    posX = lastPoint.X - stepX;
                                    fineCount = fineSteps;
                                }
                                else
                                {
                                    // Already in fine mode, the steep segment is accepted as it
                                    // is.
                                    current.Add(new ArcSegment(lastPoint, contactPoint, null));
                                    lastPoint = contactPoint;
                                }
                            }
                            else if (lastPoint != contactPoint)
                            {
                                // fineCount is decremented only in fine mode, because &&
                                // short-circuits; counting down from 50, the 51st gentle fine-step
                                // segment returns to the coarse step. A contact equal to lastPoint
                                // adds nothing.
                                if (stepX == fineStep && fineCount-- == 0d)
                                {
                                    stepX = tol;
                                }

                                current.Add(new ArcSegment(lastPoint, contactPoint, null));
                                lastPoint = contactPoint;
                            }
                        }

                        // This lands the last step exactly on the right edge of the widened area;
                        // for example, with the edge at 10, posX 9.8 and step 0.5, posX becomes
                        // 9.5 and then 10.
                        if (posX < startX + width && posX + stepX > startX + width)
                        {
                            posX = startX + width - stepX;
                        }

                        posX += stepX;
                    }

                    if (IsClosed3)
                    {
                        // A row with no contact, whose only group holds just the untouched current
                        // path, becomes one flat segment across the full width at origin.Z.
                        if (current.Count == 0 && rowGroups.Count == 1 && rowGroups[0].Count > 0 && object.ReferenceEquals(rowGroups[0][0], current))
                        {
                            current.Add(new ArcSegment(new Point3D(startX, posY, origin.Z), new Point3D(startX + width, posY, origin.Z), null));
                        }
                        else
                        {
                            List<Polygon2> rowPaths = rowGroups[0];

                            // The n-- after RemoveAt keeps the index on the element that shifted
                            // into the removed slot.
                            for (int n = 0; n < rowPaths.Count; n++)
                            {
                                if (rowPaths[n].Count == 0)
                                {
                                    rowPaths.RemoveAt(n--);
                                }
                            }

                            if (rowPaths.Count > 0 && rowPaths[0].Count > 0)
                            {
                                // When the first path starts right of the edge, a lead-in is
                                // added: from the left edge at origin.Z to tol before the entry,
                                // down to the entry's Z, then onto the entry. Inserting at index 0
                                // in reverse order leaves them as approach, descend, join.
                                if (rowPaths[0][0].GetStartPoint().X > startX)
                                {
                                    Point3D entry = rowPaths[0].First().GetStartPoint();

                                    ArcSegment approach = new ArcSegment(new Point3D(startX, posY, origin.Z), new Point3D(entry.X - tol, posY, origin.Z), null);
                                    ArcSegment descend = new ArcSegment(approach.GetEndPoint(), new Point3D(entry.X - tol, posY, entry.Z), null);
                                    ArcSegment join = new ArcSegment(descend.GetEndPoint(), entry, null);

                                    rowPaths[0].Insert(0, join);
                                    rowPaths[0].Insert(0, descend);
                                    rowPaths[0].Insert(0, approach);
                                }

                                // Each gap between neighbouring paths is bridged by five segments:
                                // tol forward at the exit Z, over to origin.Z, along to tol before
                                // the next start, over to its Z, then into it.
                                for (int n = 0; n < rowPaths.Count - 1; n++)
                                {
                                    Point3D exit = rowPaths[n].Last().GetEndPoint();
                                    Point3D next = rowPaths[n + 1].First().GetStartPoint();

                                    ArcSegment leave = new ArcSegment(exit, new Point3D(exit.X + tol, posY, exit.Z), null);
                                    ArcSegment rise = new ArcSegment(leave.GetEndPoint(), new Point3D(leave.GetEndPoint().X, leave.GetEndPoint().Y, origin.Z), null);
                                    ArcSegment travel = new ArcSegment(rise.GetEndPoint(), new Point3D(next.X - tol, posY, origin.Z), null);
                                    ArcSegment lower = new ArcSegment(travel.GetEndPoint(), new Point3D(travel.GetEndPoint().X, travel.GetEndPoint().Y, next.Z), null);
                                    ArcSegment enter = new ArcSegment(lower.GetEndPoint(), next, null);

                                    rowPaths[n].Add(leave);
                                    rowPaths[n].Add(rise);
                                    rowPaths[n].Add(travel);
                                    rowPaths[n].Add(lower);
                                    rowPaths[n].Add(enter);
                                }

                                Point3D lastEnd = rowPaths[rowPaths.Count - 1].Last().GetEndPoint();

                                // A last path that ends short of the right edge is carried on to
                                // that edge at origin.Z.
                                if (lastEnd.X < startX + width)
                                {
                                    ArcSegment leave = new ArcSegment(lastEnd, new Point3D(lastEnd.X + tol, posY, lastEnd.Z), null);
                                    ArcSegment rise = new ArcSegment(leave.GetEndPoint(), new Point3D(leave.GetEndPoint().X, leave.GetEndPoint().Y, origin.Z), null);
                                    ArcSegment travel = new ArcSegment(rise.GetEndPoint(), new Point3D(startX + width, posY, origin.Z), null);

                                    rowPaths[rowPaths.Count - 1].Add(leave);
                                    rowPaths[rowPaths.Count - 1].Add(rise);
                                    rowPaths[rowPaths.Count - 1].Add(travel);
                                }
                            }

                            // All paths, with their bridges, become one Polygon2 that replaces the
                            // row's contents.
                            Polygon2 merged = new Polygon2();

                            foreach (Polygon2 path in rowPaths)
                            {
                                merged.AddRange(path);
                            }

                            rowPaths.Clear();
                            rowPaths.Add(merged);
                        }
                    }
                    else
                    {
                        List<Polygon2> rowPaths = rowGroups[0];

                        for (int n = 0; n < rowPaths.Count; n++)
                        {
                            if (rowPaths[n].Count == 0)
                            {
                                rowPaths.RemoveAt(n--);
                            }
                        }

                        if (rowPaths.Count > 0 && rowPaths[0].Count > 0)
                        {
                            for (int n = 0; n < rowPaths.Count; n++)
                            {
                                Polygon2 path = rowPaths[n];

                                // A path whose end lies within 2 * Scale, in 3D distance, of the
                                // next start is joined to it through origin.Z and absorbs it; n--
                                // retries the grown path against its new neighbour. For example,
                                // with Scale 1, an end at (3, y, 0.2) and a start at (4.5, y, 0.3)
                                // are about 1.50 apart, so they join.
                                if (n < rowPaths.Count - 1 && Point3DExtensions.Distance3D(path.Last().GetEndPoint(), rowPaths[n + 1].First().GetStartPoint()) <= Scale * 2d)
                                {
                                    Polygon2 next = rowPaths[n + 1];

                                    path.Add(new ArcSegment(path.Last().GetEndPoint(), new Point3D(path.Last().GetEndPoint().X, path.Last().GetEndPoint().Y, origin.Z), null));
                                    path.Add(new ArcSegment(path.Last().GetEndPoint(), new Point3D(next.First().GetStartPoint().X, next.First().GetStartPoint().Y, origin.Z), null));
                                    path.Add(new ArcSegment(path.Last().GetEndPoint(), next.First().GetStartPoint(), null));
                                    path.AddRange(next);

                                    rowPaths.RemoveAt(n + 1);
                                    n--;
                                }
                                else
                                {
                                    // A path with no near neighbour gets a lead-in and a lead-out
                                    // of length Scale along X, at the Z of its own ends.
                                    Point3D start = path.First().GetStartPoint();
                                    path.Insert(0, new ArcSegment(new Point3D(start.X - Scale, start.Y, start.Z), start, null));

                                    Point3D end = path.Last().GetEndPoint();
                                    path.Add(new ArcSegment(end, new Point3D(end.X + Scale, end.Y, end.Z), null));
                                }
                            }
                        }
                    }

                    if (!IsHidden && reverse)
                    {
                        // Reversal flips each path's segments and the order of paths in each
                        // group.
                        foreach (List<Polygon2> group in rowGroups)
                        {
                            foreach (Polygon2 path in group)
                            {
                                path.ReverseSegments(true);
                            }

                            group.Reverse();
                        }
                    }

                    // For positive Resolution, each endpoint's Z plus Resolution is passed to
                    // SetStartX and SetEndX before reduction and the floor check below.
                    if (Resolution > 0d)
                    {
                        foreach (List<Polygon2> group in rowGroups)
                        {
                            foreach (Polygon2 path in group)
                            {
                                foreach (ArcSegment segment in path)
                                {
                                    segment.SetStartX(segment.GetStartPoint().Z + Resolution);
                                    segment.SetEndX(segment.GetEndPoint().Z + Resolution);
                                }
                            }
                        }
                    }

                    foreach (List<Polygon2> group in rowGroups)
                    {
                        foreach (Polygon2 path in group)
                        {
                            // After reduction, any endpoint whose Z is below origin.Z has origin.Z
                            // passed to SetStartX or SetEndX.
                            path.ReduceWithTimeBudget();

                            foreach (ArcSegment segment in path)
                            {
                                if (segment.GetStartPoint().Z < origin.Z)
                                {
                                    segment.SetStartX(origin.Z);
                                }

                                if (segment.GetEndPoint().Z < origin.Z)
                                {
                                    segment.SetEndX(origin.Z);
                                }
                            }
                        }
                    }

                    layer.RebuildPathGroups(rowGroups);

                    // A current path still holding segments after the row is written back is added
                    // as a path item.
                    if (current.Count > 0)
                    {
                        layer.AddPathItem(current);
                    }

                    // The last row lands exactly on origin.Y + OffsetY; for example, with origin.Y
                    // 0, OffsetY 10, Thickness 0.75 and posY 9.75, posY becomes 9.25 and then 10.
                    if (posY < origin.Y + OffsetY && posY + Thickness > origin.Y + OffsetY)
                    {
                        posY = origin.Y + OffsetY - Thickness;
                    }

                    reverse = !reverse;
                    posY += Thickness;
                }

                // After the scan, empty polygons left in any row of the layer's path groups are
                // removed; k-- keeps the index on the shifted element.
                foreach (List<List<Polygon2>> group in Paths)
                {
                    for (int n = 0; n < group.Count; n++)
                    {
                        List<Polygon2> row = group[n];

                        for (int k = 0; k < row.Count; k++)
                        {
                            if (row[k].Count == 0)
                            {
                                row.RemoveAt(k--);
                            }
                        }
                    }
                }

                layer.ReleaseCellGrid();
            }

            // These flags are cleared and the workbook hidden only once every layer has been
            // processed.
            IsHidden2 = false;
            IsClosed2 = false;

            Clock.GetWorkbook().HideAll();
        }
    }
}
