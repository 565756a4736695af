/*
 * Builds a raster hatch toolpath by dropping the cutter onto grid-meshed edges, unless a layer is
 * a mesh, in which case BuildSurface takes over. For each mesher in Strokes it scans rows in Y at
 * Pitch spacing and positions in X at a computed step. At each position the cutter's sample points
 * are cast vertically onto the edges in the matching grid cell, and the highest usable contact
 * becomes the next point of the current Contour. No contact starts a new contour through
 * AppendSegment, and a large Z jump switches to a finer X step. After each row, its contours are
 * linked with lead, lift and travel moves, reversed on alternate rows unless IsMirrored, raised by
 * Bias, and handed back with AddSegmentGroups.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ToolpathGenerator : Shape3D
    {
        /// <summary>
        /// Runs synchronously, pumping UI events through Diagnostics2.DoEvents while scanning, and
        /// ends by disabling the generator and notifying the document.
        /// </summary>
        private void DrawHatch()
        {
            // Progress text is refreshed at most once per tickInterval milliseconds, measured with
            // Environment.TickCount.
            int lastTick = Environment.TickCount;
            int tickInterval = 100;

            invertAxis = true;
            cutter.Configure(50d, 1d);
            // A zero tool radius gives nothing to sample, so the method shows a message and stops
            // before any mesher is touched.
            if (cutter.ToolRadius() == 0d)
            {
                ArcShape.ShowMessage(StringDecoder.DecodeString4(1467998797), 179, 223);
                return;
            }

            // One mesh layer is enough to hand the whole job to BuildSurface; no hatch rows are
            // produced in that case.
            foreach (DrawingItem layer in Layers)
            {
                if (layer.Transform == ElementKind.Mesh)
                {
                    BuildSurface(false);
                    return;
                }
            }

            double radius = cutter.ToolRadius();
            // Neighbouring contacts whose Z differs by more than the tool diameter count as a
            // steep jump and trigger the fine-step refinement below.
            double maxStep = radius * 2d;

            foreach (GridMesher mesher in Strokes)
            {
                canvas.GetDocument().NotifyNamedChange(string.Concat(StringDecoder.DecodeString5(1434660596), name, StringDecoder.DecodeString3(1540053431), Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053400))));
                mesher.IsClosed(true);
                Throttle.Wait(250);
                // The X step starts at tolerance and is then replaced by whatever ComputeCutHeight
                // returns for this radius and Travel.
                double step = tolerance;
                mesher.Tolerance(origin.Z);
                mesher.Solids().Clear();
                mesher.Regions().Clear();
                mesher.Regions().AddRange(Layers);
                step = mesher.ComputeCutHeight(radius, step, Travel);

                Rect bounds = mesher.TotalBounds2D();
                Rect hitArea = mesher.TotalBounds2D();
                // The hit area is the 2D mesh bounds grown by at least the tool radius on each
                // axis, or by Thickness2 horizontally and rotation vertically if larger, so
                // positions just outside the mesh can still touch its border with the cutter.
                hitArea.Inflate(Math.Max(radius, Math.Abs(Thickness2)), Math.Max(radius, Math.Abs(rotation)));
                Rect3D bounds3D = mesher.TotalBounds3D();

                // These shared fields cache the mesher's grid for the sampling loop: cell size,
                // column count, row count (held in currentPass), per-cell edge lists and the
                // segment groups that receive finished rows.
                cellSize = mesher.CellSize();
                columnCount = mesher.ColumnCount();
                currentPass = mesher.RowCount();
                gridCells = mesher.CellLists();
                StrokeGroups = mesher.SegmentGroups();
                mesher.FillColor(base.color);
                mesher.ClearPatches();

                // The scan window is centred on origin and padded by Thickness2 on X and rotation
                // on Y; width and height are Margin and Offset plus both pads.
                double left = origin.X - Thickness2;
                double top = origin.Y - rotation;
                double width = Margin + 2d * Thickness2;
                double height = Offset + 2d * rotation;
                canvas.GetDocument().NotifyNamedChange(string.Concat(StringDecoder.DecodeString2(1906432738), name, StringDecoder.DecodeString5(1434660363), Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660356))));

                Contour current = null;
                // lastPoint starts 1 unit above the mesh's top Z, so the first probe height is
                // above any surface.
                Point3D lastPoint = new Point3D(bounds.Left, bounds.Top, bounds3D.Z + bounds3D.SizeZ + 1d);
                Point3D probe = default(Point3D);
                double px = 0d;
                double py = 0d;
                // With IsFlipped the full window is scanned even where it lies outside the mesh;
                // otherwise it is clipped to the mesh bounds.
                double startX = IsFlipped ? left : Math.Max(left, bounds.Left);
                double startY = IsFlipped ? top : Math.Max(top, bounds.Top);
                double endX = IsFlipped ? left + width : Math.Min(left + width, bounds.Right);
                double endY = IsFlipped ? top + height : Math.Min(top + height, bounds.Bottom);
                bool reverse = false;
                double stepX = step;
                double refineCount = 200d;
                // Refinement mode steps at one hundredth of the normal step and stays in that mode
                // for about refineCount edges before returning to the normal step.
                double fineStep = step / 100d;
                double refineLeft = refineCount;
                List<Point3D[]> hits = new List<Point3D[]>(1000);
                double progress = 0d;
                double total = endY - startY;
                canvas.GetDocument().NotifyNamedChange(string.Concat(StringDecoder.DecodeString3(1540053436), name, StringDecoder.DecodeString5(1434660363), Localizer.Creator.Translate(StringDecoder.Decrypt(957506231)), StringDecoder.DecryptString(1890623491)));

                py = startY;
                // Shape3D.IsSuspended is checked in both loops so a cancel stops the scan within one
                // sample.
                while (py <= endY && !Shape3D.IsSuspended)
                {
                    // Each row gets a fresh group list from the mesher, and the current contour is
                    // re-appended so the row's edges start a new segment.
                    List<List<Contour>> groups = mesher.AddSegmentGroup();
                    current = mesher.AppendSegment(current);
                    // progress advances by Pitch per row; divided by total (endY - startY) it
                    // yields the percentage shown in the status text.
                    progress += Pitch;

                    px = startX;
                    while (px <= endX && !Shape3D.IsSuspended)
                    {
                        bool inside = hitArea.Contains(new Point(px, py));
                        bool hasHit = false;
                        // target keeps the previous probe value until a hit replaces it; positions
                        // without a hit never use it, because hasHit stays false.
                        Point3D target = probe;
                        hits.Clear();

                        if (inside)
                        {
                            // The cutter supplies several sample points around (px, py); each is
                            // tested separately and the best result per sample is kept in hits.
                            List<Point3D> samples = cutter.SamplePoints(new Point3D(px, py, 0d));
                            probe = new Point3D(px, py, lastPoint.Z);

                            foreach (Point3D sample in samples)
                            {
                                // Every sample is cast along a vertical segment from origin.Z +
                                // Density down to origin.Z.
                                Point3D above = new Point3D(sample.X, sample.Y, origin.Z + Density);
                                Point3D below = new Point3D(sample.X, sample.Y, origin.Z);
                                // The sample maps to one grid cell: floor of its offset from the
                                // bounds over cellSize, clamped at zero. With cellSize 2 and an
                                // offset of 5.3 that is column 2; the upper limits make each loop
                                // cover only that cell, or none past the last column or row.
                                int firstColumn = Math.Max(0, (int)((sample.X - bounds.Left) / cellSize));
                                int firstRow = Math.Max(0, (int)((sample.Y - bounds.Top) / cellSize));
                                int lastColumn = Math.Min(columnCount, firstColumn + 1);
                                int lastRow = Math.Min(currentPass, firstRow + 1);

                                // allFilled is true only if the covered cell is marked filled; in
                                // that case the search stops at the first edge that yields a
                                // contact.
                                bool allFilled = true;
                                for (int column = firstColumn; column < lastColumn; column++)
                                {
                                    for (int row = firstRow; row < lastRow; row++)
                                    {
                                        if (!mesher.CellFilled()[column][row])
                                        {
                                            allFilled = false;
                                            break;
                                        }
                                    }
                                }

                                for (int column = firstColumn; column < lastColumn; column++)
                                {
                                    for (int row = firstRow; row < lastRow; row++)
                                    {
                                        if (gridCells[column] != null && gridCells[column][row] != null)
                                        {
                                            Point3D best = default(Point3D);
                                            bool found = false;
                                            // Among the edges listed for the cell, the highest
                                            // intersection with the vertical segment wins, since
                                            // the cutter must rest on the topmost surface.
                                            foreach (Edge2 edge in gridCells[column][row])
                                            {
                                                Rect edgeBounds = edge.Bounds();
                                                // Samples lying exactly on an edge's bounding-box
                                                // border are skipped for that edge.
                                                if (sample.X == edgeBounds.Left || sample.X == edgeBounds.Right
                                                    || sample.Y == edgeBounds.Top || sample.Y == edgeBounds.Bottom)
                                                    continue;

                                                Rect area = edge.Bounds();
                                                if (!area.Contains(sample.X, sample.Y))
                                                    continue;

                                                // TryIntersect writes the intersection point into
                                                // probe through the ref parameter; probe therefore
                                                // also carries the last contact into the next
                                                // position.
                                                if (!edge.TryIntersect(above, below, ref probe))
                                                    continue;

                                                if (!found || best.Z < probe.Z)
                                                    best = probe;
                                                found = true;

                                                if (mesher.CellFilled()[column][row])
                                                    break;
                                            }

                                            if (found)
                                                hits.Add(new Point3D[] { sample, best });
                                        }

                                        // Within the cell loops, the status text is refreshed and
                                        // DoEvents is run once the tick interval has passed, so
                                        // the UI stays responsive during long scans.
                                        if (Environment.TickCount - lastTick > tickInterval)
                                        {
                                            canvas.GetDocument().NotifyNamedChange(string.Concat(StringDecoder.DecodeString4(1467998786), name, StringDecoder.Decrypt(957506112), Localizer.Creator.Translate(StringDecoder.DecryptString(1890623506)), StringDecoder.DecodeString(540082119), (int)(progress / total * 100d), StringDecoder.DecryptString2(687115701)));
                                            Diagnostics2.DoEvents();
                                            lastTick = Environment.TickCount;
                                        }

                                        if (allFilled && hits.Count > 0)
                                            break;
                                    }

                                    if (allFilled && hits.Count > 0)
                                        break;
                                }
                            }

                            // The first hit seeds target, with X and Y always the scan position,
                            // never the sample's own coordinates.
                            if (hits.Count > 0)
                            {
                                hasHit = true;
                                Point3D highest = hits[0][0];
                                target = new Point3D(px, py, hits[0][1].Z);
                                for (int n = 1; n < hits.Count; n++)
                                {
                                    // A later hit replaces the current choice only if its surface
                                    // is higher and its sample Z does not rise more than its
                                    // surface does relative to the current choice. So a sample 0.2
                                    // higher on a surface 0.5 higher wins, while one 0.6 higher on
                                    // a surface 0.5 higher does not.
                                    if (hits[n][1].Z > target.Z
                                        && (hits[n][0].Z <= highest.Z || hits[n][0].Z - highest.Z <= hits[n][1].Z - target.Z))
                                    {
                                        target = new Point3D(px, py, hits[n][1].Z);
                                        highest = hits[n][0];
                                    }
                                }
                            }
                        }

                        // Without a contact the open contour is closed off by starting a new one,
                        // leaving a gap in the row, and the normal step is restored.
                        if (!hasHit)
                        {
                            if (current.Count > 0)
                                current = mesher.AppendSegment(current);
                            stepX = step;
                        }
                        else if (current.Count == 0)
                        {
                            // The first point of a contour is stored as a zero-length edge so that
                            // lastPoint and the contour's start are set together.
                            current.Add(new ArcEdge(target, target, null));
                            lastPoint = target;
                        }
                        else if (Math.Abs(lastPoint.Z - target.Z) > maxStep)
                        {
                            // On the first steep jump the scan backs up to lastPoint.X minus the
                            // fine step; after the increment below it resumes at lastPoint.X and
                            // walks the jump in fine steps. A jump still steep while refining is
                            // accepted as a direct edge.
                            if (stepX == step)
                            {
                                stepX = fineStep;
                                px = lastPoint.X - stepX;
                                refineLeft = refineCount;
                            }
                            else
                            {
                                current.Add(new ArcEdge(lastPoint, target, null));
                                lastPoint = target;
                            }
                        }
                        else if (lastPoint != target)
                        {
                            // The post-decrement compares before decrementing: starting from
                            // refineCount 200, the normal step returns on the 201st added edge.
                            // Positions equal to lastPoint add nothing and do not count.
                            if (stepX == fineStep && refineLeft-- == 0d)
                                stepX = step;
                            current.Add(new ArcEdge(lastPoint, target, null));
                            lastPoint = target;
                        }

                        // Snaps the last step onto the window's right edge. With the edge at 10,
                        // px 9.5 and step 1, px becomes 9 and then 10, so that edge is always
                        // sampled when the loop reaches it.
                        if (px < left + width && px + stepX > left + width)
                            px = left + width - stepX;
                        px += stepX;
                    }

                    if (IsFlipped)
                    {
                        // If the row's only contour is the still-empty current one, no position
                        // made contact, and one straight edge at origin.Z spans the full width.
                        if (current.Count == 0 && groups.Count == 1 && groups[0].Count > 0 && ReferenceEquals(groups[0][0], current))
                        {
                            current.Add(new ArcEdge(new Point3D(left, py, origin.Z), new Point3D(left + width, py, origin.Z), null));
                        }
                        else
                        {
                            // Empty contours are removed first; n-- keeps the index on the element
                            // that slid into the removed slot.
                            List<Contour> contours = groups[0];
                            for (int n = 0; n < contours.Count; n++)
                            {
                                if (contours[n].Count == 0)
                                    contours.RemoveAt(n--);
                            }

                            if (contours.Count > 0 && contours[0].Count > 0)
                            {
                                Point3D start = contours[0][0].StartPoint();
                                // If cutting starts after the window's left edge, the path enters
                                // from the left at origin.Z, moves vertically at one step before
                                // the first point, then steps onto it. Inserting at index 0 in
                                // reverse order yields lead, rise, entry.
                                if (start.X > left)
                                {
                                    Point3D first = contours[0].GetFirst().StartPoint();
                                    ArcEdge lead = new ArcEdge(new Point3D(left, py, origin.Z), new Point3D(first.X - step, py, origin.Z), null);
                                    ArcEdge rise = new ArcEdge(lead.EndPoint(), new Point3D(first.X - step, py, first.Z), null);
                                    ArcEdge entry = new ArcEdge(rise.EndPoint(), contours[0].GetFirst().StartPoint(), null);
                                    contours[0].Insert(0, entry);
                                    contours[0].Insert(0, rise);
                                    contours[0].Insert(0, lead);
                                }

                                // Each gap between consecutive contours gets five edges: one step
                                // forward at the cut depth, vertical to origin.Z, travel to one
                                // step before the next contour, vertical to its Z, and entry onto
                                // its first point.
                                for (int n = 0; n < contours.Count - 1; n++)
                                {
                                    Point3D tail = contours[n].GetLast().EndPoint();
                                    ArcEdge exit = new ArcEdge(tail, new Point3D(tail.X + step, py, tail.Z), null);
                                    ArcEdge lift = new ArcEdge(exit.EndPoint(), new Point3D(exit.EndPoint().X, exit.EndPoint().Y, origin.Z), null);
                                    Point3D next = contours[n + 1].GetFirst().StartPoint();
                                    ArcEdge travel = new ArcEdge(lift.EndPoint(), new Point3D(next.X - step, py, origin.Z), null);
                                    ArcEdge drop = new ArcEdge(travel.EndPoint(), new Point3D(travel.EndPoint().X, travel.EndPoint().Y, next.Z), null);
                                    ArcEdge entry = new ArcEdge(drop.EndPoint(), contours[n + 1].GetFirst().StartPoint(), null);
                                    contours[n].Add(exit);
                                    contours[n].Add(lift);
                                    contours[n].Add(travel);
                                    contours[n].Add(drop);
                                    contours[n].Add(entry);
                                }

                                // A row that ends before the right edge exits one step forward,
                                // moves to origin.Z and travels to the edge, so each flipped row
                                // spans the whole width.
                                Point3D end = contours[contours.Count - 1].GetLast().EndPoint();
                                if (end.X < left + width)
                                {
                                    ArcEdge exit = new ArcEdge(end, new Point3D(end.X + step, py, end.Z), null);
                                    ArcEdge lift = new ArcEdge(exit.EndPoint(), new Point3D(exit.EndPoint().X, exit.EndPoint().Y, origin.Z), null);
                                    ArcEdge travel = new ArcEdge(lift.EndPoint(), new Point3D(left + width, py, origin.Z), null);
                                    contours[contours.Count - 1].Add(exit);
                                    contours[contours.Count - 1].Add(lift);
                                    contours[contours.Count - 1].Add(travel);
                                }
                            }

                            // The linked contours become one contour, leaving exactly one
                            // continuous path for the row.
                            Contour joined = new Contour();
                            foreach (Contour contour in contours)
                                joined.AddRange(contour);
                            contours.Clear();
                            contours.Add(joined);
                        }
                    }
                    else
                    {
                        List<Contour> contours = groups[0];
                        for (int n = 0; n < contours.Count; n++)
                        {
                            if (contours[n].Count == 0)
                                contours.RemoveAt(n--);
                        }

                        if (contours.Count > 0 && contours[0].Count > 0)
                        {
                            for (int n = 0; n < contours.Count; n++)
                            {
                                // Neighbouring contours no more than 2 * Thickness2 apart are
                                // merged by moving vertically to origin.Z, across to the next
                                // start and onto it; n-- retries the merged contour against its
                                // new neighbour.
                                if (n < contours.Count - 1
                                    && VectorMath.Distance(contours[n].GetLast().EndPoint(), contours[n + 1].GetFirst().StartPoint()) <= Thickness2 * 2d)
                                {
                                    Point3D tail = contours[n].GetLast().EndPoint();
                                    contours[n].Add(new ArcEdge(tail, new Point3D(tail.X, tail.Y, origin.Z), null));
                                    Point3D next = contours[n + 1].GetFirst().StartPoint();
                                    contours[n].Add(new ArcEdge(contours[n].GetLast().EndPoint(), new Point3D(next.X, next.Y, origin.Z), null));
                                    contours[n].Add(new ArcEdge(contours[n].GetLast().EndPoint(), contours[n + 1].GetFirst().StartPoint(), null));
                                    contours[n].AddRange(contours[n + 1]);
                                    contours.RemoveAt(n + 1);
                                    n--;
                                    continue;
                                }

                                // Unmerged contours get a Thickness2-long horizontal lead-in
                                // before their start and lead-out after their end, both at the
                                // endpoint's own Z.
                                Point3D first = contours[n].GetFirst().StartPoint();
                                contours[n].Insert(0, new ArcEdge(new Point3D(first.X - Thickness2, first.Y, first.Z), first, null));
                                Point3D last = contours[n].GetLast().EndPoint();
                                contours[n].Add(new ArcEdge(last, new Point3D(last.X + Thickness2, last.Y, last.Z), null));
                            }
                        }
                    }

                    // reverse alternates per row and starts false, so every second row has its
                    // contours and their order reversed, giving a zigzag path unless IsMirrored is
                    // set.
                    if (!IsMirrored && reverse)
                    {
                        foreach (List<Contour> group in groups)
                        {
                            foreach (Contour contour in group)
                                contour.ReverseDirection(true);
                            group.Reverse();
                        }
                    }

                    if (Bias > 0d)
                    {
                        foreach (List<Contour> group in groups)
                        {
                            foreach (Contour contour in group)
                            {
                                foreach (ArcEdge edge in contour)
                                {
                                    // For a positive Bias, each endpoint's Z plus Bias is passed
                                    // to SetStartX and SetEndX.
                                    edge.SetStartX(edge.StartPoint().Z + Bias);
                                    edge.SetEndX(edge.EndPoint().Z + Bias);
                                }
                            }
                        }
                    }

                    // After MergeShortSegments, any endpoint whose Z is below origin.Z has
                    // origin.Z passed to SetStartX or SetEndX.
                    foreach (List<Contour> group in groups)
                    {
                        foreach (Contour contour in group)
                        {
                            contour.MergeShortSegments();
                            foreach (ArcEdge edge in contour)
                            {
                                if (edge.StartPoint().Z < origin.Z)
                                    edge.SetStartX(origin.Z);
                                if (edge.EndPoint().Z < origin.Z)
                                    edge.SetEndX(origin.Z);
                            }
                        }
                    }

                    // If the current contour still holds edges after the row is stored, it is
                    // appended again so the next row does not extend it.
                    mesher.AddSegmentGroups(groups);
                    if (current.Count > 0)
                        mesher.AppendSegment(current);

                    // Snaps the last row onto origin.Y + Offset, as was done for X with the right
                    // edge.
                    if (py < origin.Y + Offset && py + Pitch > origin.Y + Offset)
                        py = origin.Y + Offset - Pitch;
                    reverse = !reverse;
                    py += Pitch;
                }

                // Removes contours that are still empty from every group the mesher holds, so
                // later consumers see only non-empty paths.
                foreach (List<List<Contour>> strokeGroup in StrokeGroups)
                {
                    for (int n = 0; n < strokeGroup.Count; n++)
                    {
                        List<Contour> contours = strokeGroup[n];
                        for (int q = 0; q < contours.Count; q++)
                        {
                            if (contours[q].Count == 0)
                                contours.RemoveAt(q--);
                        }
                    }
                }

                // The mesher's cell data is released once the mesher's rows are finished.
                mesher.ReleaseCells();
            }

            // These resets are reached only after every mesher has been scanned; the two early
            // returns above leave invertAxis set to true.
            invertAxis = false;
            IsEnabled = false;
            canvas.GetDocument().NotifyChange();
        }
    }
}
