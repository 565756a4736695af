using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ToolpathGenerator : Shape3D
    {
        /// <summary>
        /// The Horizontal form of GenerateToolpaths: the same drop-cutter scan with rows along X,
        /// stepped by Pitch in Y, instead of columns along Y. Leads, links and exits run along X,
        /// and the margin joined across is Thickness2.
        /// </summary>
        private void GenerateSegments()
        {
            int lastTick = Environment.TickCount;
            int tickInterval = 100;
            invertAxis = true;
            cutter.Prepare(Repeat, 1d);
            if (cutter.Diameter() == 0d)
            {
                ArcShape.ShowMessage(StringDecoder.DecodeString3(1540053321), 32, 76);
                return;
            }

            // If any layer is a mesh, the whole job goes to BuildMesh with rows along X.
            foreach (DrawingItem layer in Layers)
            {
                if (layer.Transform == ElementKind.Mesh)
                {
                    BuildMesh(false);
                    return;
                }
            }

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
                double step = tolerance;
                g.Tolerance(origin.Z);

                g.Solids().Clear();
                g.Regions().Clear();
                g.Regions().AddRange(Layers);
                step = g.ComputeCutHeight(diameter, step, Travel);

                Rect bounds = g.TotalBounds2D();
                Rect3D box = g.TotalBounds3D();
                cellSize = g.CellSize();
                columnCount = g.ColumnCount();
                currentPass = g.RowCount();
                gridCells = g.CellLists();

                StrokeGroups = g.SegmentGroups();
                g.FillColor(color);
                g.ClearPatches();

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
                Point3D lastPoint = new Point3D(bounds.Left, bounds.Bottom, box.Z + box.SizeZ + 1d);

                double minX = IsFlipped ? left : Math.Max(left, bounds.Left);
                double minY = IsFlipped ? bottom : Math.Max(bottom, bounds.Top);
                double maxX = IsFlipped ? left + width : Math.Min(left + width, bounds.Right);
                double maxY = IsFlipped ? bottom + height : Math.Min(bottom + height, bounds.Bottom);

                bool reverse = false;
                double currentStep = step;
                double refineLimit = 50d;
                double fineStep = step / 50d;
                double refineCount = refineLimit;

                double progress = 0d;
                double span = maxY - minY;

                canvas.GetDocument().NotifyNamedChange(string.Concat(new string[]
                {
                    StringDecoder.DecryptString2(687115602),
                    name,
                    StringDecoder.DecodeString4(1467998796),
                    Localizer.Culture.Translate(StringDecoder.DecodeString2(1906432764)),
                    StringDecoder.DecodeString6(224054185)
                }));

                double scanY = minY;
                // Each pass of this loop is one row at scanY. Rows advance by Pitch and alternate
                // direction through reverse, so the passes form a zigzag.
                while (scanY <= maxY && !Shape3D.IsSuspended)
                {
                    List<List<Contour>> groups = g.AddSegmentGroup();
                    path = g.AppendSegment(path);
                    progress += Pitch;
                    double scanX = minX;

                    while (scanX <= maxX && !Shape3D.IsSuspended)
                    {
                        Point3D probePoint = new Point3D(scanX, scanY, origin.Z);
                        bool hit = false;
                        Box3D probe = new Box3D(scanX, scanY, origin.Z);

                        int firstColumn = Math.Max(0, (int)((probePoint.X - radius - bounds.Left) / cellSize) - 1);
                        int firstRow = Math.Max(0, (int)((probePoint.Y - radius - bounds.Top) / cellSize) - 1);
                        int lastColumn = Math.Min(columnCount, (int)((probePoint.X + radius - bounds.Left) / cellSize) + 1);
                        int lastRow = Math.Min(currentPass, (int)((probePoint.Y + radius - bounds.Top) / cellSize) + 1);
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

                        bool flatCell = cutter.GetMillType() == TORVITRO.Cam.MillType.Flat;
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
                            if (path.Count == 0)
                            {
                                path.Add(new ArcEdge(contact, contact, null));
                                lastPoint = contact;
                            }
                            else if (Math.Abs(lastPoint.Z - contact.Z) > radius)
                            {
                                // A steep rise on the coarse step is probed again from the last
                                // contact in fine steps along the row.
                                if (currentStep == step)
                                {
                                    currentStep = fineStep;
                                    scanX = lastPoint.X - currentStep;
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
                            if (path.Count > 0)
                            {
                                path = g.AppendSegment(path);
                            }
                            currentStep = step;
                        }

                        // Keeps the last probe of the row exactly on the far edge.
                        if (scanX < left + width && scanX + currentStep > left + width)
                        {
                            scanX = left + width - currentStep;
                        }
                        scanX += currentStep;
                    }

                    if (IsFlipped)
                    {
                        // A row with no contact at all still gets one straight pass at origin.Z,
                        // covering the full width.
                        if (path.Count == 0 && groups.Count == 1 && groups[0].Count > 0 && ReferenceEquals(groups[0][0], path))
                        {
                            path.Add(new ArcEdge(new Point3D(left, scanY, origin.Z), new Point3D(left + width, scanY, origin.Z), null));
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
                                Point3D firstStart = contours[0].GetFirst().StartPoint();
                                // Lead-in along the row at origin.Z to one step before the first
                                // contact, down to its Z, then into it.
                                if (firstStart.X > left)
                                {
                                    ArcEdge lead = new ArcEdge(new Point3D(left, scanY, origin.Z), new Point3D(firstStart.X - step, scanY, origin.Z), null);
                                    ArcEdge drop = new ArcEdge(lead.EndPoint(), new Point3D(firstStart.X - step, scanY, firstStart.Z), null);
                                    ArcEdge entry = new ArcEdge(drop.EndPoint(), firstStart, null);
                                    contours[0].Insert(0, entry);
                                    contours[0].Insert(0, drop);
                                    contours[0].Insert(0, lead);
                                }

                                // Gaps between contacts in a row are bridged: on one step, up to
                                // origin.Z, across to one step before the next contact, down to
                                // its Z, then into it.
                                for (int n = 0; n < contours.Count - 1; n++)
                                {
                                    Point3D end = contours[n].GetLast().EndPoint();
                                    Point3D nextStart = contours[n + 1].GetFirst().StartPoint();
                                    ArcEdge on = new ArcEdge(end, new Point3D(end.X + step, scanY, end.Z), null);
                                    ArcEdge lift = new ArcEdge(on.EndPoint(), new Point3D(on.EndPoint().X, on.EndPoint().Y, origin.Z), null);
                                    ArcEdge across = new ArcEdge(lift.EndPoint(), new Point3D(nextStart.X - step, scanY, origin.Z), null);
                                    ArcEdge down = new ArcEdge(across.EndPoint(), new Point3D(across.EndPoint().X, across.EndPoint().Y, nextStart.Z), null);
                                    ArcEdge join = new ArcEdge(down.EndPoint(), nextStart, null);
                                    contours[n].Add(on);
                                    contours[n].Add(lift);
                                    contours[n].Add(across);
                                    contours[n].Add(down);
                                    contours[n].Add(join);
                                }

                                Point3D lastEnd = contours[contours.Count - 1].GetLast().EndPoint();
                                // A row that ends before the far edge gets an exit: on one step,
                                // up to origin.Z, then on to the far edge at origin.Z.
                                if (lastEnd.X < left + width)
                                {
                                    ArcEdge on = new ArcEdge(lastEnd, new Point3D(lastEnd.X + step, scanY, lastEnd.Z), null);
                                    ArcEdge lift = new ArcEdge(on.EndPoint(), new Point3D(on.EndPoint().X, on.EndPoint().Y, origin.Z), null);
                                    ArcEdge exit = new ArcEdge(lift.EndPoint(), new Point3D(left + width, scanY, origin.Z), null);
                                    contours[contours.Count - 1].Add(on);
                                    contours[contours.Count - 1].Add(lift);
                                    contours[contours.Count - 1].Add(exit);
                                }
                            }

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
                                // Contours whose gap is at most 2 * Thickness2 are joined through
                                // a move up to origin.Z, a move across and a move down.
                                if (n < contours.Count - 1
                                    && global::Geometry.VectorMath.Distance(contours[n].GetLast().EndPoint(), contours[n + 1].GetFirst().StartPoint()) <= Thickness2 * 2d)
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
                                    // A contour that is not joined gets a lead-in and a lead-out
                                    // of length Thickness2 along X, at the same Z.
                                    Point3D start = contours[n].GetFirst().StartPoint();
                                    contours[n].Insert(0, new ArcEdge(new Point3D(start.X - Thickness2, start.Y, start.Z), start, null));
                                    Point3D end = contours[n].GetLast().EndPoint();
                                    contours[n].Add(new ArcEdge(end, new Point3D(end.X + Thickness2, end.Y, end.Z), null));
                                }
                            }
                        }
                    }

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

                    g.AddSegmentGroups(groups);
                    if (path.Count > 0)
                    {
                        g.AppendSegment(path);
                    }

                    // Same clamp for rows, so one pass lands exactly on origin.Y + Offset.
                    if (scanY < origin.Y + Offset && scanY + Pitch > origin.Y + Offset)
                    {
                        scanY = origin.Y + Offset - Pitch;
                    }
                    reverse = !reverse;
                    scanY += Pitch;
                }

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

                g.ReleaseCells();
            }

            invertAxis = false;
            this.IsEnabled = false;
            canvas.GetDocument().NotifyChange();
        }

        /// <summary>
        /// The Vertical form of DrawHatch: the same raster hatch with columns along Y, stepped by
        /// Pitch in X, instead of rows along X. Leads and links run along Y, and the margin joined
        /// across is rotation.
        /// </summary>
        private void BuildHatchPattern()
        {
            int lastTick = Environment.TickCount;
            int tickInterval = 100;

            invertAxis = true;
            cutter.Configure(50d, 1d);
            if (cutter.ToolRadius() == 0d)
            {
                ArcShape.ShowMessage(StringDecoder.DecodeString4(1467998797), 179, 223);
                return;
            }

            foreach (DrawingItem layer in Layers)
            {
                if (layer.Transform == ElementKind.Mesh)
                {
                    BuildSurface(true);
                    return;
                }
            }

            double radius = cutter.ToolRadius();
            double maxStep = radius * 2d;

            foreach (GridMesher mesher in Strokes)
            {
                canvas.GetDocument().NotifyNamedChange(string.Concat(StringDecoder.DecodeString5(1434660596), name, StringDecoder.DecodeString3(1540053431), Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053400))));
                mesher.IsClosed(true);
                Throttle.Wait(250);
                double step = tolerance;
                mesher.Tolerance(origin.Z);
                mesher.Solids().Clear();
                mesher.Regions().Clear();
                mesher.Regions().AddRange(Layers);
                step = mesher.ComputeCutHeight(radius, step, Travel);

                Rect bounds = mesher.TotalBounds2D();
                Rect hitArea = mesher.TotalBounds2D();
                hitArea.Inflate(Math.Max(radius, Math.Abs(Thickness2)), Math.Max(radius, Math.Abs(rotation)));
                Rect3D bounds3D = mesher.TotalBounds3D();

                cellSize = mesher.CellSize();
                columnCount = mesher.ColumnCount();
                currentPass = mesher.RowCount();
                gridCells = mesher.CellLists();
                StrokeGroups = mesher.SegmentGroups();
                mesher.FillColor(base.color);
                mesher.ClearPatches();

                double left = origin.X - Thickness2;
                double top = origin.Y - rotation;
                double width = Margin + 2d * Thickness2;
                double height = Offset + 2d * rotation;
                canvas.GetDocument().NotifyNamedChange(string.Concat(StringDecoder.DecodeString2(1906432738), name, StringDecoder.DecodeString5(1434660363), Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660356))));

                Contour current = null;
                Point3D lastPoint = new Point3D(bounds.Left, bounds.Top, bounds3D.Z + bounds3D.SizeZ + 1d);
                Point3D probe = default(Point3D);
                double px = 0d;
                double py = 0d;
                double startX = IsFlipped ? left : Math.Max(left, bounds.Left);
                double startY = IsFlipped ? top : Math.Max(top, bounds.Top);
                double endX = IsFlipped ? left + width : Math.Min(left + width, bounds.Right);
                double endY = IsFlipped ? top + height : Math.Min(top + height, bounds.Bottom);
                bool reverse = false;
                double stepY = step;
                double refineCount = 200d;
                double fineStep = step / 100d;
                double refineLeft = refineCount;
                List<Point3D[]> hits = new List<Point3D[]>(1000);
                double progress = 0d;
                // Progress is reported as the share of the X range covered.
                double total = endX - startX;
                canvas.GetDocument().NotifyNamedChange(string.Concat(StringDecoder.DecodeString3(1540053436), name, StringDecoder.DecodeString5(1434660363), Localizer.Creator.Translate(StringDecoder.Decrypt(957506231)), StringDecoder.DecryptString(1890623491)));

                px = startX;
                // Each pass of this loop is one column at px, stepped by Pitch.
                while (px <= endX && !Shape3D.IsSuspended)
                {
                    List<List<Contour>> groups = mesher.AddSegmentGroup();
                    current = mesher.AppendSegment(current);
                    progress += Pitch;

                    py = startY;
                    while (py <= endY && !Shape3D.IsSuspended)
                    {
                        bool inside = hitArea.Contains(new Point(px, py));
                        bool hasHit = false;
                        Point3D target = probe;
                        hits.Clear();

                        if (inside)
                        {
                            List<Point3D> samples = cutter.SamplePoints(new Point3D(px, py, 0d));
                            probe = new Point3D(px, py, lastPoint.Z);

                            foreach (Point3D sample in samples)
                            {
                                Point3D above = new Point3D(sample.X, sample.Y, origin.Z + Density);
                                Point3D below = new Point3D(sample.X, sample.Y, origin.Z);
                                int firstColumn = Math.Max(0, (int)((sample.X - bounds.Left) / cellSize));
                                int firstRow = Math.Max(0, (int)((sample.Y - bounds.Top) / cellSize));
                                int lastColumn = Math.Min(columnCount, firstColumn + 1);
                                int lastRow = Math.Min(currentPass, firstRow + 1);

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
                                            foreach (Edge2 edge in gridCells[column][row])
                                            {
                                                Rect edgeBounds = edge.Bounds();
                                                if (sample.X == edgeBounds.Left || sample.X == edgeBounds.Right
                                                    || sample.Y == edgeBounds.Top || sample.Y == edgeBounds.Bottom)
                                                    continue;

                                                Rect area = edge.Bounds();
                                                if (!area.Contains(sample.X, sample.Y))
                                                    continue;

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

                            if (hits.Count > 0)
                            {
                                hasHit = true;
                                Point3D highest = hits[0][0];
                                target = new Point3D(px, py, hits[0][1].Z);
                                for (int n = 1; n < hits.Count; n++)
                                {
                                    if (hits[n][1].Z > target.Z
                                        && (hits[n][0].Z <= highest.Z || hits[n][0].Z - highest.Z <= hits[n][1].Z - target.Z))
                                    {
                                        target = new Point3D(px, py, hits[n][1].Z);
                                        highest = hits[n][0];
                                    }
                                }
                            }
                        }

                        if (!hasHit)
                        {
                            if (current.Count > 0)
                                current = mesher.AppendSegment(current);
                            stepY = step;
                        }
                        else if (current.Count == 0)
                        {
                            current.Add(new ArcEdge(target, target, null));
                            lastPoint = target;
                        }
                        else if (Math.Abs(lastPoint.Z - target.Z) > maxStep)
                        {
                            // On the first steep jump the scan steps back to just past the last
                            // point and rescans the column finely.
                            if (stepY == step)
                            {
                                stepY = fineStep;
                                py = lastPoint.Y - stepY;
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
                            if (stepY == fineStep && refineLeft-- == 0d)
                                stepY = step;
                            current.Add(new ArcEdge(lastPoint, target, null));
                            lastPoint = target;
                        }

                        // Keeps the last sample from overshooting the region's far Y edge.
                        if (py < top + height && py + stepY > top + height)
                            py = top + height - stepY;
                        py += stepY;
                    }

                    if (IsFlipped)
                    {
                        // An empty column when flipped still gets one full-height move at origin
                        // height.
                        if (current.Count == 0 && groups.Count == 1 && groups[0].Count > 0 && ReferenceEquals(groups[0][0], current))
                        {
                            current.Add(new ArcEdge(new Point3D(px, top, origin.Z), new Point3D(px, top + height, origin.Z), null));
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
                                Point3D start = contours[0][0].StartPoint();
                                // Leads in from the near Y edge at origin height, drops one step
                                // before the first point, then enters the cut.
                                if (start.Y > top)
                                {
                                    Point3D first = contours[0].GetFirst().StartPoint();
                                    ArcEdge lead = new ArcEdge(new Point3D(px, top, origin.Z), new Point3D(px, first.Y - step, origin.Z), null);
                                    ArcEdge rise = new ArcEdge(lead.EndPoint(), new Point3D(px, first.Y - step, first.Z), null);
                                    ArcEdge entry = new ArcEdge(rise.EndPoint(), contours[0].GetFirst().StartPoint(), null);
                                    contours[0].Insert(0, entry);
                                    contours[0].Insert(0, rise);
                                    contours[0].Insert(0, lead);
                                }

                                for (int n = 0; n < contours.Count - 1; n++)
                                {
                                    Point3D tail = contours[n].GetLast().EndPoint();
                                    ArcEdge exit = new ArcEdge(tail, new Point3D(px, tail.Y + step, tail.Z), null);
                                    ArcEdge lift = new ArcEdge(exit.EndPoint(), new Point3D(exit.EndPoint().X, exit.EndPoint().Y, origin.Z), null);
                                    Point3D next = contours[n + 1].GetFirst().StartPoint();
                                    ArcEdge travel = new ArcEdge(lift.EndPoint(), new Point3D(px, next.Y - step, origin.Z), null);
                                    ArcEdge drop = new ArcEdge(travel.EndPoint(), new Point3D(travel.EndPoint().X, travel.EndPoint().Y, next.Z), null);
                                    ArcEdge entry = new ArcEdge(drop.EndPoint(), contours[n + 1].GetFirst().StartPoint(), null);
                                    contours[n].Add(exit);
                                    contours[n].Add(lift);
                                    contours[n].Add(travel);
                                    contours[n].Add(drop);
                                    contours[n].Add(entry);
                                }

                                Point3D end = contours[contours.Count - 1].GetLast().EndPoint();
                                // Runs out to the far Y edge at origin height when the column
                                // ends early.
                                if (end.Y < top + height)
                                {
                                    ArcEdge exit = new ArcEdge(end, new Point3D(px, end.Y + step, end.Z), null);
                                    ArcEdge lift = new ArcEdge(exit.EndPoint(), new Point3D(exit.EndPoint().X, exit.EndPoint().Y, origin.Z), null);
                                    ArcEdge travel = new ArcEdge(lift.EndPoint(), new Point3D(px, top + height, origin.Z), null);
                                    contours[contours.Count - 1].Add(exit);
                                    contours[contours.Count - 1].Add(lift);
                                    contours[contours.Count - 1].Add(travel);
                                }
                            }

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
                                // Contours whose ends are within twice rotation are merged through
                                // a move via origin height.
                                if (n < contours.Count - 1
                                    && VectorMath.Distance(contours[n].GetLast().EndPoint(), contours[n + 1].GetFirst().StartPoint()) <= rotation * 2d)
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

                                Point3D first = contours[n].GetFirst().StartPoint();
                                // Adds a lead-in and lead-out of rotation along Y at the end
                                // heights.
                                contours[n].Insert(0, new ArcEdge(new Point3D(first.X, first.Y - rotation, first.Z), first, null));
                                Point3D last = contours[n].GetLast().EndPoint();
                                contours[n].Add(new ArcEdge(last, new Point3D(last.X, last.Y + rotation, last.Z), null));
                            }
                        }
                    }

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
                                    edge.SetStartX(edge.StartPoint().Z + Bias);
                                    edge.SetEndX(edge.EndPoint().Z + Bias);
                                }
                            }
                        }
                    }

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

                    mesher.AddSegmentGroups(groups);
                    if (current.Count > 0)
                        mesher.AppendSegment(current);

                    // Aligns the last column to land exactly on the far X edge of the region.
                    if (px < origin.X + Margin && px + Pitch > origin.X + Margin)
                        px = origin.X + Margin - Pitch;
                    reverse = !reverse;
                    px += Pitch;
                }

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

                mesher.ReleaseCells();
            }

            invertAxis = false;
            IsEnabled = false;
            canvas.GetDocument().NotifyChange();
        }
    }
}
