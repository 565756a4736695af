/*
 * Generates raster toolpaths by dropping the cutter onto meshed geometry column by column and
 * chaining the contact points into contours. For each mesher in Strokes it rebuilds the mesher's
 * regions from Layers, caches the grid size and per-cell edge lists in fields, then walks X by
 * Pitch and Y by an adaptive step, testing the cutter profile only against edges in grid cells
 * near the probe. Contacts collect in Contour objects obtained from the mesher. Each finished
 * column is linked with travel moves, optionally reversed for zigzag, offset by Bias, floored at
 * origin.Z and handed back to the mesher. Progress messages go to the canvas document throughout,
 * and the method returns before touching any mesher when the cutter has zero diameter or any layer
 * is a mesh.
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
        /// When Shape3D.IsSuspended becomes true, both scan loops stop and the current column is
        /// still post-processed. Later meshers get no columns but still go through their setup and
        /// cleanup steps.
        /// </summary>
        private void GenerateToolpaths()
        {
            // Progress reporting is throttled to at most one message per tickInterval milliseconds
            // (100), measured with Environment.TickCount.
            int lastTick = Environment.TickCount;
            int tickInterval = 100;
            invertAxis = true;
            cutter.Prepare(Repeat, 1d);
            // With a zero diameter the user is shown a message and no mesher is processed.
            if (cutter.Diameter() == 0d)
            {
                ArcShape.ShowMessage(StringDecoder.DecodeString3(1540053321), 32, 76);
                return;
            }

            // If any layer is a mesh, the whole job goes to BuildMesh(true) and the column scan
            // never runs.
            foreach (DrawingItem layer in Layers)
            {
                if (layer.Transform == ElementKind.Mesh)
                {
                    BuildMesh(true);
                    return;
                }
            }

            // radius sets how far the cell search window extends around each probe, and it is also
            // the Z jump that switches sampling to the fine step.
            double diameter = cutter.Diameter();
            double radius = cutter.Diameter() / 2d;

            foreach (GridMesher g in Strokes)
            {
                canvas.GetDocument().NotifyNamedChange(string.Concat(
                    StringDecoder.DecryptString(1890623515),
                    name,
                    StringDecoder.DecodeString2(1906432756),
                    Localizer.Culture.Translate(StringDecoder.DecodeString2(1906432759))));

                g.IsClosed(true);
                Throttle.Sleep(250);
                // step starts as tolerance, but ComputeCutHeight below replaces it; that result is
                // the coarse Y step along each column.
                double step = tolerance;
                g.Tolerance(origin.Z);

                // The mesher's solids and regions are cleared and its regions refilled from Layers
                // on every run, before any bounds or cells are read.
                g.Solids().Clear();
                g.Regions().Clear();
                g.Regions().AddRange(Layers);
                step = g.ComputeCutHeight(diameter, step, Travel);

                // Grid data is cached in fields for the probe loop: by the index arithmetic below,
                // cell (column, row) starts at X bounds.Left + column*cellSize and Y bounds.Top +
                // row*cellSize, and gridCells[column][row] holds that cell's edges.
                Rect bounds = g.TotalBounds2D();
                Rect3D box = g.TotalBounds3D();
                cellSize = g.CellSize();
                columnCount = g.ColumnCount();
                currentPass = g.RowCount();
                gridCells = g.CellLists();

                // StrokeGroups refers to the mesher's segment groups, which the cleanup after the
                // X loop walks.
                StrokeGroups = g.SegmentGroups();
                g.FillColor(color);
                g.ClearPatches();

                // The scan window extends Thickness2 past origin.X and past origin.X + Margin, and
                // rotation past origin.Y and origin.Y + Offset; e.g. origin.X 0, Margin 100,
                // Thickness2 5 gives left -5 and width 110.
                double left = origin.X - Thickness2;
                double bottom = origin.Y - rotation;
                double width = Margin + 2d * Thickness2;
                double height = Offset + 2d * rotation;

                canvas.GetDocument().NotifyNamedChange(string.Concat(
                    StringDecoder.ResolveString(1017064643),
                    name,
                    StringDecoder.DecryptString(1890623512),
                    Localizer.Culture.Translate(StringDecoder.DecryptString(1890623506))));

                Contour path = null;
                // lastPoint starts 1 unit above the top of the mesh's 3D box; the first contact of
                // a path overwrites it.
                Point3D lastPoint = new Point3D(bounds.Left, bounds.Bottom, box.Z + box.SizeZ + 1d);

                // When IsFlipped the full window is scanned; otherwise it is clipped to the mesh's
                // 2D bounds.
                double minX = IsFlipped ? left : Math.Max(left, bounds.Left);
                double minY = IsFlipped ? bottom : Math.Max(bottom, bounds.Top);
                double maxX = IsFlipped ? left + width : Math.Min(left + width, bounds.Right);
                double maxY = IsFlipped ? bottom + height : Math.Min(bottom + height, bounds.Bottom);

                // reverse toggles after every column so alternate columns can run in opposite
                // directions.
                bool reverse = false;
                double currentStep = step;
                double refineLimit = 50d;
                // Fine sampling uses step/50, e.g. a step of 1 gives 0.02; refineCount counts
                // accepted fine contacts before the coarse step returns.
                double fineStep = step / 50d;
                double refineCount = refineLimit;

                double progress = 0d;
                // span is the X distance behind the progress percentage; progress grows by Pitch
                // per column.
                double span = maxX - minX;

                canvas.GetDocument().NotifyNamedChange(string.Concat(new string[]
                {
                    StringDecoder.DecryptString2(687115602),
                    name,
                    StringDecoder.DecodeString4(1467998796),
                    Localizer.Culture.Translate(StringDecoder.DecodeString2(1906432764)),
                    StringDecoder.DecodeString6(224054185)
                }));

                double scanX = minX;
                while (scanX <= maxX && !Shape3D.IsSuspended)
                {
                    // groups is this column's new group; contacts are added to the contour
                    // AppendSegment returns, which the IsFlipped branch later compares with
                    // groups[0][0].
                    List<List<Contour>> groups = g.AddSegmentGroup();
                    path = g.AppendSegment(path);
                    progress += Pitch;
                    double scanY = minY;

                    while (scanY <= maxY && !Shape3D.IsSuspended)
                    {
                        Point3D probePoint = new Point3D(scanX, scanY, origin.Z);
                        bool hit = false;
                        // probe is passed by ref to Collides, and its vector becomes the contact
                        // point after a hit.
                        Box3D probe = new Box3D(scanX, scanY, origin.Z);

                        // The window covers the cutter footprint plus one cell on each side,
                        // clamped to the grid: x 12, radius 2, bounds.Left 0, cellSize 5 gives
                        // columns from (10/5)-1 = 1 up to, but not including, (14/5)+1 = 3.
                        int firstColumn = Math.Max(0, (int)((probePoint.X - radius - bounds.Left) / cellSize) - 1);
                        int firstRow = Math.Max(0, (int)((probePoint.Y - radius - bounds.Top) / cellSize) - 1);
                        int lastColumn = Math.Min(columnCount, (int)((probePoint.X + radius - bounds.Left) / cellSize) + 1);
                        int lastRow = Math.Min(currentPass, (int)((probePoint.Y + radius - bounds.Top) / cellSize) + 1);
                        // A first index equal to the grid size is pulled back to the last cell and
                        // an empty range is widened by one, so a probe at the grid's far edge
                        // still tests the last cell.
                        if (firstColumn == columnCount)
                        {
                            firstColumn--;
                        }
                        if (firstRow == currentPass)
                        {
                            firstRow--;
                        }
                        if (lastColumn <= firstColumn)
                        {
                            lastColumn++;
                        }
                        if (lastRow <= firstRow)
                        {
                            lastRow++;
                        }

                        // A flat cutter may stop at the first colliding edge only if every cell in
                        // the window is filled; one unfilled cell forces a full search.
                        bool flatCell = cutter.GetMillType() == TORVITRO.Cam.MillType.Flat;
                        // The first pass clears the checked flag of every edge in the window, so
                        // the second pass tests each edge once per probe even when it is listed in
                        // several cells.
                        for (int column = firstColumn; column < lastColumn; column++)
                        {
                            for (int row = firstRow; row < lastRow; row++)
                            {
                                if (!g.CellFilled()[column][row])
                                {
                                    flatCell = false;
                                }
                                if (gridCells[column] != null && gridCells[column][row] != null)
                                {
                                    foreach (Edge2 edge in gridCells[column][row])
                                    {
                                        edge.SetChecked(false);
                                    }
                                }
                            }
                        }

                        for (int column = firstColumn; column < lastColumn; column++)
                        {
                            for (int row = firstRow; row < lastRow; row++)
                            {
                                if (gridCells[column] != null && gridCells[column][row] != null)
                                {
                                    foreach (Edge2 edge in gridCells[column][row])
                                    {
                                        if (edge.IsChecked())
                                        {
                                            continue;
                                        }
                                        // For a flat cutter over filled cells, the first hit's Z
                                        // is written into the probe and the edge search ends;
                                        // otherwise every unchecked edge goes through Collides.
                                        if (cutter.Profile().Collides(ref probe, edge))
                                        {
                                            hit = true;
                                            if (flatCell)
                                            {
                                                probe.WriteX(edge.GetPoint().Z);
                                                break;
                                            }
                                        }
                                        edge.SetChecked(true);
                                    }
                                }

                                // Progress is sent from inside the cell loop so long probes still
                                // update: progress 100 of span 200 shows 50 percent, and span > 0
                                // avoids dividing by zero. DoEvents lets the UI process messages
                                // meanwhile.
                                if (Environment.TickCount - lastTick > tickInterval && span > 0d)
                                {
                                    canvas.GetDocument().NotifyNamedChange(string.Concat(new object[]
                                    {
                                        StringDecoder.DecryptString(1890623515),
                                        name,
                                        StringDecoder.ResolveString(1017064642),
                                        Localizer.Culture.Translate(StringDecoder.DecodeString3(1540053437)),
                                        StringDecoder.DecodeString4(1467998739),
                                        (int)(progress / span * 100d),
                                        StringDecoder.DecodeString2(1906432765)
                                    }));
                                    Diagnostics2.DoEvents();
                                    lastTick = Environment.TickCount;
                                }

                                // After a flat-cutter hit the remaining rows and columns of the
                                // window are left untested.
                                if (hit && flatCell)
                                {
                                    break;
                                }
                            }
                            if (hit && flatCell)
                            {
                                break;
                            }
                        }

                        if (hit)
                        {
                            Point3D contact = global::Geometry.VectorMath.ToPoint(probe.GetVector());
                            // The first contact of a path is stored as a zero-length edge so later
                            // contacts chain from lastPoint.
                            if (path.Count == 0)
                            {
                                path.Add(new ArcEdge(contact, contact, null));
                                lastPoint = contact;
                            }
                            else if (Math.Abs(lastPoint.Z - contact.Z) > radius)
                            {
                                // In coarse mode a Z jump over the radius records nothing and
                                // backs scanY up to lastPoint.Y - fineStep, so sampling resumes at
                                // lastPoint.Y in fine steps: lastPoint.Y 4, fineStep 0.02 gives
                                // 3.98, then 4.00, 4.02. In fine mode the jump is accepted as an
                                // edge.
                                if (currentStep == step)
                                {
                                    currentStep = fineStep;
                                    scanY = lastPoint.Y - currentStep;
                                    refineCount = refineLimit;
                                }
                                else
                                {
                                    path.Add(new ArcEdge(lastPoint, contact, null));
                                    lastPoint = contact;
                                }
                            }
                            else if (lastPoint != contact)
                            {
                                // refineCount is tested before it is decremented, so starting at
                                // 50 the coarse step returns on the 51st accepted fine contact; a
                                // contact equal to lastPoint adds nothing.
                                if (currentStep == fineStep && refineCount-- == 0d)
                                {
                                    currentStep = step;
                                }
                                path.Add(new ArcEdge(lastPoint, contact, null));
                                lastPoint = contact;
                            }
                        }
                        else
                        {
                            // A miss ends the current path: a non-empty one is passed to
                            // AppendSegment and replaced by its return, and the step goes back to
                            // coarse.
                            if (path.Count > 0)
                            {
                                path = g.AppendSegment(path);
                            }
                            currentStep = step;
                        }

                        // The last sample lands exactly on the window top: top 10, scanY 9.3, step
                        // 1 sets scanY to 9, which the increment turns into 10.
                        if (scanY < bottom + height && scanY + currentStep > bottom + height)
                        {
                            scanY = bottom + height - currentStep;
                        }
                        scanY += currentStep;
                    }

                    if (IsFlipped)
                    {
                        // A column with no contact, whose group holds only the empty path, becomes
                        // one straight pass along the whole window at origin.Z.
                        if (path.Count == 0 && groups.Count == 1 && groups[0].Count > 0 && ReferenceEquals(groups[0][0], path))
                        {
                            path.Add(new ArcEdge(new Point3D(scanX, bottom, origin.Z), new Point3D(scanX, bottom + height, origin.Z), null));
                        }
                        else
                        {
                            // Empty contours are removed first; n-- keeps the index on the element
                            // that shifted into the removed slot.
                            List<Contour> contours = groups[0];
                            for (int n = 0; n < contours.Count; n++)
                            {
                                if (contours[n].Count == 0)
                                {
                                    contours.RemoveAt(n--);
                                }
                            }

                            if (contours.Count > 0 && contours[0].Count > 0)
                            {
                                // If the first contact is above the window bottom, a lead-in
                                // travels at origin.Z to one step short of it, drops to its Z,
                                // then moves onto it. Inserting at index 0 in reverse leaves the
                                // order lead, drop, entry. With bottom 0, contact Y 10 and step 1,
                                // the travel ends at Y 9.
                                Point3D firstStart = contours[0].GetFirst().StartPoint();
                                if (firstStart.Y > bottom)
                                {
                                    ArcEdge lead = new ArcEdge(new Point3D(scanX, bottom, origin.Z), new Point3D(scanX, firstStart.Y - step, origin.Z), null);
                                    ArcEdge drop = new ArcEdge(lead.EndPoint(), new Point3D(lead.EndPoint().X, firstStart.Y - step, firstStart.Z), null);
                                    ArcEdge entry = new ArcEdge(drop.EndPoint(), firstStart, null);
                                    contours[0].Insert(0, entry);
                                    contours[0].Insert(0, drop);
                                    contours[0].Insert(0, lead);
                                }

                                // Each contour is linked to the next: one step further in Y at its
                                // end Z, lift to origin.Z, travel to one step before the next
                                // start, lower to that start's Z, then join it.
                                for (int n = 0; n < contours.Count - 1; n++)
                                {
                                    Point3D end = contours[n].GetLast().EndPoint();
                                    Point3D nextStart = contours[n + 1].GetFirst().StartPoint();
                                    ArcEdge up = new ArcEdge(end, new Point3D(scanX, end.Y + step, end.Z), null);
                                    ArcEdge lift = new ArcEdge(up.EndPoint(), new Point3D(up.EndPoint().X, up.EndPoint().Y, origin.Z), null);
                                    ArcEdge across = new ArcEdge(lift.EndPoint(), new Point3D(lift.EndPoint().X, nextStart.Y - step, origin.Z), null);
                                    ArcEdge down = new ArcEdge(across.EndPoint(), new Point3D(across.EndPoint().X, across.EndPoint().Y, nextStart.Z), null);
                                    ArcEdge join = new ArcEdge(down.EndPoint(), nextStart, null);
                                    contours[n].Add(up);
                                    contours[n].Add(lift);
                                    contours[n].Add(across);
                                    contours[n].Add(down);
                                    contours[n].Add(join);
                                }

                                // If the column ends short of the window top, it climbs one step,
                                // lifts to origin.Z and travels to the top at scanX.
                                Point3D lastEnd = contours[contours.Count - 1].GetLast().EndPoint();
                                if (lastEnd.Y < bottom + height)
                                {
                                    ArcEdge up = new ArcEdge(lastEnd, new Point3D(scanX, lastEnd.Y + step, lastEnd.Z), null);
                                    ArcEdge lift = new ArcEdge(up.EndPoint(), new Point3D(up.EndPoint().X, up.EndPoint().Y, origin.Z), null);
                                    ArcEdge exit = new ArcEdge(lift.EndPoint(), new Point3D(scanX, bottom + height, origin.Z), null);
                                    contours[contours.Count - 1].Add(up);
                                    contours[contours.Count - 1].Add(lift);
                                    contours[contours.Count - 1].Add(exit);
                                }
                            }

                            // All contours of the column are concatenated, so each flipped column
                            // becomes a single continuous contour.
                            Contour merged = new Contour();
                            foreach (Contour contour in contours)
                            {
                                merged.AddRange(contour);
                            }
                            contours.Clear();
                            contours.Add(merged);
                        }
                    }
                    else
                    {
                        List<Contour> contours = groups[0];
                        for (int n = 0; n < contours.Count; n++)
                        {
                            if (contours[n].Count == 0)
                            {
                                contours.RemoveAt(n--);
                            }
                        }

                        if (contours.Count > 0 && contours[0].Count > 0)
                        {
                            for (int n = 0; n < contours.Count; n++)
                            {
                                // Contours whose gap is at most 2*rotation are joined by a rise to
                                // origin.Z, a traverse above the next start and a plunge onto it.
                                // The next contour's edges are appended and it is removed, and n--
                                // checks the merged contour against the following one.
                                if (n < contours.Count - 1
                                    && global::Geometry.VectorMath.Distance(contours[n].GetLast().EndPoint(), contours[n + 1].GetFirst().StartPoint()) <= rotation * 2d)
                                {
                                    Point3D end = contours[n].GetLast().EndPoint();
                                    contours[n].Add(new ArcEdge(end, new Point3D(end.X, end.Y, origin.Z), null));
                                    Point3D nextStart = contours[n + 1].GetFirst().StartPoint();
                                    contours[n].Add(new ArcEdge(contours[n].GetLast().EndPoint(), new Point3D(nextStart.X, nextStart.Y, origin.Z), null));
                                    contours[n].Add(new ArcEdge(contours[n].GetLast().EndPoint(), nextStart, null));
                                    contours[n].AddRange(contours[n + 1]);
                                    contours.RemoveAt(n + 1);
                                    n--;
                                }
                                else
                                {
                                    // A contour not merged with its successor gets a lead-in from
                                    // rotation below its start and a lead-out to rotation beyond
                                    // its end, both in Y at constant Z.
                                    Point3D start = contours[n].GetFirst().StartPoint();
                                    contours[n].Insert(0, new ArcEdge(new Point3D(start.X, start.Y - rotation, start.Z), start, null));
                                    Point3D end = contours[n].GetLast().EndPoint();
                                    contours[n].Add(new ArcEdge(end, new Point3D(end.X, end.Y + rotation, end.Z), null));
                                }
                            }
                        }
                    }

                    // Every second column has its contours and their order reversed, giving a
                    // zigzag; when IsMirrored all columns keep the scan direction.
                    if (!IsMirrored && reverse)
                    {
                        foreach (List<Contour> group in groups)
                        {
                            foreach (Contour contour in group)
                            {
                                contour.ReverseDirection(true);
                            }
                            group.Reverse();
                        }
                    }

                    // A positive Bias is added to each edge's start and end Z, and to the centre Z
                    // of edges that are not lines; the sums go to SetStartX, SetEndX and
                    // SetCenterX.
                    if (Bias > 0d)
                    {
                        foreach (List<Contour> group in groups)
                        {
                            foreach (Contour contour in group)
                            {
                                foreach (ArcEdge edge in contour)
                                {
                                    edge.SetStartX(edge.StartPoint().Z + Bias);
                                    edge.SetEndX(edge.EndPoint().Z + Bias);
                                    if (!edge.IsLine())
                                    {
                                        edge.SetCenterX(edge.Center().Z + Bias);
                                    }
                                }
                            }
                        }
                    }

                    foreach (List<Contour> group in groups)
                    {
                        foreach (Contour contour in group)
                        {
                            // After MergeShortSegments, any start or end Z below origin.Z is
                            // replaced by origin.Z through SetStartX and SetEndX.
                            contour.MergeShortSegments();
                            foreach (ArcEdge edge in contour)
                            {
                                if (edge.StartPoint().Z < origin.Z)
                                {
                                    edge.SetStartX(origin.Z);
                                }
                                if (edge.EndPoint().Z < origin.Z)
                                {
                                    edge.SetEndX(origin.Z);
                                }
                            }
                        }
                    }

                    // The finished column goes to the mesher, and a path still holding edges is
                    // passed to AppendSegment.
                    g.AddSegmentGroups(groups);
                    if (path.Count > 0)
                    {
                        g.AppendSegment(path);
                    }

                    // As for Y, the last column lands exactly on origin.X + Margin: origin.X 0,
                    // Margin 100, Pitch 3, scanX 99 sets 97, and the increment gives 100.
                    if (scanX < origin.X + Margin && scanX + Pitch > origin.X + Margin)
                    {
                        scanX = origin.X + Margin - Pitch;
                    }
                    reverse = !reverse;
                    scanX += Pitch;
                }

                // After the scan, empty contours are dropped from every group of the mesher, so
                // only contours with edges remain.
                foreach (List<List<Contour>> strokeGroup in StrokeGroups)
                {
                    for (int n = 0; n < strokeGroup.Count; n++)
                    {
                        List<Contour> contours = strokeGroup[n];
                        for (int m = 0; m < contours.Count; m++)
                        {
                            if (contours[m].Count == 0)
                            {
                                contours.RemoveAt(m--);
                            }
                        }
                    }
                }

                // The mesher's cell data is released once its columns are done.
                g.ReleaseCells();
            }

            // After all meshers, the generator disables itself and notifies the document once.
            invertAxis = false;
            this.IsEnabled = false;
            canvas.GetDocument().NotifyChange();
        }
    }
}
