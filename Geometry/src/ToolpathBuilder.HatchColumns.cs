/*
 * Generates a raster toolpath over each voxel grid by sweeping the tool in columns along X and
 * stepping along Y. At every sample it drops vertical rays from the tool's contact points onto the
 * mesh faces stored in the grid cells and takes the highest surface the tool touches. The heights
 * are chained into segment paths, and a much finer Y step is used for a while wherever the height
 * jumps by more than twice the tool diameter. After each column the passes are linked with
 * lead-in, connecting and lead-out moves, reversed on alternate columns, offset by Angle, floored
 * at origin.Z and handed back to the grid. Grid data such as cell size, counts and per-cell face
 * lists is cached in builder fields for each grid and read by the inner loops, while status
 * refreshes and DoEvents run on a timer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ToolpathBuilder : SketchElement
    {
        /// <summary>
        /// The sweep runs on the calling thread. If any layer lays out as a mesh, the whole job
        /// goes to BuildModel(true) instead and no grid is swept.
        /// </summary>
        private void BuildPaths3()
        {
            // Status refreshes and DoEvents run at most once per tickInterval milliseconds of
            // Environment.TickCount, so the message pump is not called on every sample.
            int lastTick = Environment.TickCount;
            int tickInterval = 100;
            isBusy = true;
            // The profile must be built before Diameter is read, because a zero diameter after
            // building stops the method with a message.
            currentTool.BuildProfile(Repeat);
            if (currentTool.Diameter == 0.0)
            {
                MessageBox.Show(StringDecoder.ResolveString(1296866927));
                return;
            }

            foreach (Shape2 layer in Layers)
            {
                if (layer.Layout() == ShapeKind.Mesh)
                {
                    BuildModel(true);
                    return;
                }
            }

            double diameter = currentTool.Diameter;
            // Height differences between neighbouring samples larger than this trigger refinement;
            // for example, a 6 mm tool gives a 12 mm threshold.
            double maxStepZ = diameter * 2.0;

            foreach (VoxelGrid grid in Layers2)
            {
                // The status text combines decoded fragments, the builder's Label and a localized
                // resource; the outline is shown and the UI gets 250 ms before the grid is
                // cleared.
                Stroke.GetPageManager().RequestNamedRefresh(StringDecoder.DecodeString3(1419167264) + Label + StringDecoder.DecryptString(65597276) + Localizer.ResourceLookup.Get(StringDecoder.DecryptString(65597274)));
                grid.SetDrawOutline(true);
                DelayHelper.Wait(250);
                grid.ClearFragmentsAndGroups();
                double step = Speed;
                grid.SetTolerance(origin.Z);
                grid.GetBlocks().Clear();
                grid.GetSections().Clear();
                grid.GetSections().AddRange(Layers);
                // ComputeLayout returns the coarse Y sampling step used for the rest of this grid,
                // with Speed passed as the starting value.
                step = grid.ComputeLayout(diameter, step, Corner);

                Rect bounds = grid.GetBounds2D();
                Rect cutArea = grid.GetBounds2D();
                // Samples outside this widened box yield no hits. Example: bounds spanning X
                // 0..100 with diameter 6 and Tolerance -2 inflate by max(6, 2) = 6, giving
                // -6..106.
                cutArea.Inflate(Math.Max(diameter, Math.Abs(Tolerance)), Math.Max(diameter, Math.Abs(Feed)));
                // These fields are reassigned for every grid and read by the inner loops below, so
                // they must be set before the sweep starts.
                cellSize = grid.GetCellSize();
                columns = grid.GetColumnCount();
                minRow = grid.GetRowCount();
                cellSegments = grid.GetCellLists();
                Edges = grid.GetPointGroups();
                grid.SetBaseColor(FillColor);
                grid.ClearFragmentsAndGroups();
                Stroke.GetPageManager().RequestNamedRefresh(StringDecoder.ResolveString3(1195819721) + Label + StringDecoder.DecodeString(1266591422) + Localizer.ResourceLookup.Get(StringDecoder.DecodeString(1266591307)));

                SegmentPath path = null;
                // The sweep rectangle is the part widened by Tolerance on each side in X and by
                // Feed in Y. For example, origin.X 10, Tolerance 2 and Width 100 give startX 8 and
                // width 104.
                double startX = origin.X - Tolerance;
                double startY = origin.Y - Feed;
                double width = Width + 2.0 * Tolerance;
                double height = Height + 2.0 * Feed;

                // Unless mirrored, the sweep is clipped to the grid's 2D bounds; mirrored sweeps
                // cover the full widened rectangle.
                double minX = IsMirrored ? startX : Math.Max(startX, bounds.Left);
                double minY = IsMirrored ? startY : Math.Max(startY, bounds.Top);
                double maxX = IsMirrored ? startX + width : Math.Min(startX + width, bounds.Right);
                double maxY = IsMirrored ? startY + height : Math.Min(startY + height, bounds.Bottom);

                bool reversed = false;
                // Each entry pairs a tool contact point with the highest surface hit below it; the
                // list is cleared for every sample.
                List<Point3D[]> hits = new List<Point3D[]>(1000);
                double yStep = step;
                double refineSteps = 200.0;
                // Refinement samples at one hundredth of the coarse step, and refineLeft counts
                // how many moves may still be made at that step.
                double fineStep = step / 100.0;
                double refineLeft = refineSteps;
                double progress = 0.0;
                // progress grows by Depth3 per column, so the reported percentage follows X
                // distance swept.
                double progressTotal = maxX - minX;
                Stroke.GetPageManager().RequestNamedRefresh(StringDecoder.DecodeString4(877434076) + Label + StringDecoder.DecodeString(1266591422) + Localizer.ResourceLookup.Get(StringDecoder.DecryptString(65597277)) + StringDecoder.ResolveString(1296866968));

                double posX = minX;
                // Both loops also end as soon as IsInitialized turns true, which can happen while
                // DoEvents is pumping messages.
                while (posX <= maxX && !IsInitialized)
                {
                    // Each column gets its own group list; AddPoint returns the path this column
                    // appends to.
                    List<List<SegmentPath>> groups = grid.AddGroupList();
                    path = grid.AddPoint(path);
                    Point3D last = new Point3D(posX, minX, origin.Z);
                    yStep = step;
                    progress += Depth3;

                    double posY = minY;
                    while (posY <= maxY && !IsInitialized)
                    {
                        bool inside = cutArea.Contains(new Point(posX, posY));
                        bool found = false;
                        Point3D target = new Point3D();
                        hits.Clear();
                        if (inside)
                        {
                            // The tool profile turns the sample centre into the set of points
                            // where the tool can touch the surface.
                            List<Point3D> contacts = currentTool.TransformPoints(new Point3D(posX, posY, 0.0));
                            Point3D hit = new Point3D(posX, posY, last.Z);
                            foreach (Point3D contact in contacts)
                            {
                                // The ray runs from 10 units above the grid's top to 10 units
                                // below its base, so it spans every face in the grid's Z range.
                                Point3D rayStart = new Point3D(contact.X, contact.Y, grid.GetOriginZ() + grid.GetSizeZ() + 10.0);
                                Point3D rayEnd = new Point3D(contact.X, contact.Y, grid.GetOriginZ() - 10.0);
                                // Only the single cell under the contact is scanned, because each
                                // end index is the first index plus one. Example: contact.X 12.5,
                                // bounds.Left 10 and cellSize 1 give column 2. A contact past the
                                // last column gives an end index at or below the first index, so
                                // nothing is scanned.
                                int firstColumn = Math.Max(0, (int)((contact.X - bounds.Left) / cellSize));
                                int firstRow = Math.Max(0, (int)((contact.Y - bounds.Top) / cellSize));
                                int endColumn = Math.Min(columns, firstColumn + 1);
                                int endRow = Math.Min(minRow, firstRow + 1);

                                // When every scanned cell is masked, the search stops at the first
                                // cell that produced a hit.
                                bool cellsFilled = true;
                                for (int col = firstColumn; col < endColumn; col++)
                                {
                                    for (int row = firstRow; row < endRow; row++)
                                    {
                                        if (!grid.GetCellMask()[col][row])
                                        {
                                            cellsFilled = false;
                                            break;
                                        }
                                    }
                                }

                                for (int col = firstColumn; col < endColumn; col++)
                                {
                                    for (int row = firstRow; row < endRow; row++)
                                    {
                                        if (cellSegments[col] != null && cellSegments[col][row] != null)
                                        {
                                            bool hasTop = false;
                                            Point3D top = new Point3D();
                                            foreach (MeshFace face in cellSegments[col][row])
                                            {
                                                Rect faceBounds = face.Bounds2D;
                                                // A contact lying exactly on the edge of a face's 2D
                                                // bounding box is not tested against that face.
                                                if (contact.X == faceBounds.Left || contact.X == faceBounds.Right || contact.Y == faceBounds.Top || contact.Y == faceBounds.Bottom)
                                                    continue;
                                                if (!face.Bounds2D.Contains(contact.X, contact.Y))
                                                    continue;
                                                if (!face.IntersectRay(rayStart, rayEnd, ref hit))
                                                    continue;
                                                // top keeps the highest Z among all faces the ray
                                                // hits in this cell. In a masked cell the first hit
                                                // ends the face scan.
                                                if (!hasTop || top.Z < hit.Z)
                                                    top = hit;
                                                hasTop = true;
                                                if (grid.GetCellMask()[col][row])
                                                    break;
                                            }
                                            if (hasTop)
                                                hits.Add(new Point3D[] { contact, top });
                                        }

                                        // The percentage is progress over progressTotal; for
                                        // example, 25 of 100 units gives 25.
                                        if (Environment.TickCount - lastTick > tickInterval)
                                        {
                                            Stroke.GetPageManager().RequestNamedRefresh(StringDecoder.DecryptString(65597359) + Label + StringDecoder.DecodeString3(1419167283) + Localizer.ResourceLookup.Get(StringDecoder.DecodeString5(1122166757)) + StringDecoder.DecodeString4(877434049) + (int)(progress / progressTotal * 100.0) + StringDecoder.DecodeString2(673209399));
                                            BoundsMath.DoEvents();
                                            lastTick = Environment.TickCount;
                                        }

                                        if (cellsFilled && hits.Count > 0)
                                            break;
                                    }
                                    if (cellsFilled && hits.Count > 0)
                                        break;
                                }
                            }
                        }

                        if (hits.Count > 0)
                        {
                            found = true;
                            // The first hit is the default. A later hit wins when its surface is
                            // higher and its contact point is not higher than the current one, or
                            // rises no more than the surface does. Example: current contact Z 0
                            // with surface 5, next contact Z 1 with surface 7; the contact rise 1
                            // is at most the surface rise 2, so the second hit is taken.
                            Point3D contactPoint = hits[0][0];
                            target = new Point3D(posX, posY, hits[0][1].Z);
                            for (int i = 1; i < hits.Count; i++)
                            {
                                if (hits[i][1].Z > target.Z &&
                                    (!(hits[i][0].Z > contactPoint.Z) || hits[i][0].Z - contactPoint.Z <= hits[i][1].Z - target.Z))
                                {
                                    target = new Point3D(posX, posY, hits[i][1].Z);
                                    contactPoint = hits[i][0];
                                }
                            }
                        }

                        if (!found)
                        {
                            // With no surface here, a non-empty path is closed, a new one is
                            // started and the coarse step is restored, so gaps split the cut.
                            if (path.Count > 0)
                                path = grid.AddPoint(path);
                            yStep = step;
                        }
                        else if (path.Count == 0)
                        {
                            // A zero-length segment anchors the start of a new path at the first
                            // surface point.
                            path.Add(new Arc2(target, target, null));
                            last = target;
                        }
                        else if (Math.Abs(last.Z - target.Z) > maxStepZ)
                        {
                            // If refinement is already running, the jump is accepted as a segment.
                            // Otherwise the step turns fine and posY moves back, so the increment
                            // below resamples at last.Y. Example: step 1 and last.Y 20 give posY
                            // 19.99, and the next sample is at 20.00.
                            if (yStep != step)
                            {
                                path.Add(new Arc2(last, target, null));
                                last = target;
                            }
                            else
                            {
                                yStep = fineStep;
                                posY = last.Y - yStep;
                                refineLeft = refineSteps;
                            }
                        }
                        else if (last != target)
                        {
                            // The post-decrement compares the old value, so 200 moves are made at
                            // the fine step and the next one switches back to coarse;
                            // short-circuiting keeps the counter untouched at the coarse step.
                            if (yStep == fineStep && refineLeft-- == 0.0)
                                yStep = step;
                            path.Add(new Arc2(last, target, null));
                            last = target;
                        }

                        // This keeps the last sample exactly on the far edge. Example: edge 50,
                        // posY 48 and yStep 3 give posY 47, and the increment then lands on 50.
                        if (posY < startY + height && posY + yStep > startY + height)
                            posY = startY + height - yStep;
                        posY += yStep;
                    }

                    if (IsMirrored)
                    {
                        // A column that produced no cut at all gets one straight move at origin.Z
                        // across the full height.
                        if (path.Count == 0 && groups.Count == 1 && groups[0].Count > 0 && ReferenceEquals(groups[0][0], path))
                        {
                            path.Add(new Arc2(new Point3D(posX, startY, origin.Z), new Point3D(posX, startY + height, origin.Z), null));
                        }
                        else
                        {
                            List<SegmentPath> passes = groups[0];
                            // i-- keeps the index on the element that slid into the removed slot.
                            for (int i = 0; i < passes.Count; i++)
                            {
                                if (passes[i].Count == 0)
                                    passes.RemoveAt(i--);
                            }

                            if (passes.Count > 0 && passes[0].Count > 0)
                            {
                                // When the first cut starts past the near edge, the move runs at
                                // origin.Z to one step before it, goes to the cut's Z and then
                                // enters it. The inserts are made in reverse so the final order is
                                // leadIn, approach, plunge.
                                if (passes[0][0].StartPoint.Y > startY)
                                {
                                    Point3D firstStart = passes[0].GetFirst().StartPoint;
                                    Arc2 leadIn = new Arc2(new Point3D(posX, startY, origin.Z), new Point3D(posX, firstStart.Y - step, origin.Z), null);
                                    Arc2 approach = new Arc2(leadIn.EndPoint, new Point3D(leadIn.EndPoint.X, firstStart.Y - step, firstStart.Z), null);
                                    Arc2 plunge = new Arc2(approach.EndPoint, passes[0].GetFirst().StartPoint, null);
                                    passes[0].Insert(0, plunge);
                                    passes[0].Insert(0, approach);
                                    passes[0].Insert(0, leadIn);
                                }

                                // Each gap between passes is bridged by stepping on past the end,
                                // moving to origin.Z, traversing to one step before the next
                                // start, moving to that start's Z and entering it.
                                for (int i = 0; i < passes.Count - 1; i++)
                                {
                                    Point3D end = passes[i].GetLast().EndPoint;
                                    Point3D nextStart = passes[i + 1].GetFirst().StartPoint;
                                    Arc2 exit = new Arc2(end, new Point3D(posX, end.Y + step, end.Z), null);
                                    Arc2 retract = new Arc2(exit.EndPoint, new Point3D(exit.EndPoint.X, exit.EndPoint.Y, origin.Z), null);
                                    Arc2 traverse = new Arc2(retract.EndPoint, new Point3D(retract.EndPoint.X, nextStart.Y - step, origin.Z), null);
                                    Arc2 descend = new Arc2(traverse.EndPoint, new Point3D(traverse.EndPoint.X, traverse.EndPoint.Y, nextStart.Z), null);
                                    Arc2 enter = new Arc2(descend.EndPoint, passes[i + 1].GetFirst().StartPoint, null);
                                    passes[i].Add(exit);
                                    passes[i].Add(retract);
                                    passes[i].Add(traverse);
                                    passes[i].Add(descend);
                                    passes[i].Add(enter);
                                }

                                Point3D lastEnd = passes[passes.Count - 1].GetLast().EndPoint;
                                // A column that ends before the far edge is finished by stepping
                                // on, moving to origin.Z and running to the edge.
                                if (lastEnd.Y < startY + height)
                                {
                                    Arc2 exit = new Arc2(lastEnd, new Point3D(posX, lastEnd.Y + step, lastEnd.Z), null);
                                    Arc2 retract = new Arc2(exit.EndPoint, new Point3D(exit.EndPoint.X, exit.EndPoint.Y, origin.Z), null);
                                    Arc2 leadOut = new Arc2(retract.EndPoint, new Point3D(posX, startY + height, origin.Z), null);
                                    passes[passes.Count - 1].Add(exit);
                                    passes[passes.Count - 1].Add(retract);
                                    passes[passes.Count - 1].Add(leadOut);
                                }
                            }

                            // All the linked passes are merged into one path, so a mirrored column
                            // yields a single continuous path.
                            SegmentPath joined = new SegmentPath();
                            foreach (SegmentPath pass in passes)
                                joined.AddRange(pass);
                            passes.Clear();
                            passes.Add(joined);
                        }
                    }
                    else
                    {
                        List<SegmentPath> passes = groups[0];
                        for (int i = 0; i < passes.Count; i++)
                        {
                            if (passes[i].Count == 0)
                                passes.RemoveAt(i--);
                        }

                        if (passes.Count > 0 && passes[0].Count > 0)
                        {
                            for (int i = 0; i < passes.Count; i++)
                            {
                                // Passes whose gap is at most twice Feed (6 when Feed is 3) are
                                // joined through origin.Z moves instead of being lead in and out
                                // separately.
                                if (i < passes.Count - 1 && PointMath.Distance(passes[i].GetLast().EndPoint, passes[i + 1].GetFirst().StartPoint) <= Feed * 2.0)
                                {
                                    Point3D end = passes[i].GetLast().EndPoint;
                                    passes[i].Add(new Arc2(end, new Point3D(end.X, end.Y, origin.Z), null));
                                    Point3D nextStart = passes[i + 1].GetFirst().StartPoint;
                                    passes[i].Add(new Arc2(passes[i].GetLast().EndPoint, new Point3D(nextStart.X, nextStart.Y, origin.Z), null));
                                    passes[i].Add(new Arc2(passes[i].GetLast().EndPoint, passes[i + 1].GetFirst().StartPoint, null));
                                    passes[i].AddRange(passes[i + 1]);
                                    passes.RemoveAt(i + 1);
                                    // The merged pass is checked again against its new successor.
                                    // It gets lead-in and lead-out segments only once no further
                                    // merge applies.
                                    i--;
                                }
                                else
                                {
                                    Point3D start = passes[i].GetFirst().StartPoint;
                                    // Each remaining pass gets a Feed-long lead-in along -Y before
                                    // its start and a Feed-long lead-out along +Y after its end.
                                    passes[i].Insert(0, new Arc2(new Point3D(start.X, start.Y - Feed, start.Z), start, null));
                                    Point3D end = passes[i].GetLast().EndPoint;
                                    passes[i].Add(new Arc2(end, new Point3D(end.X, end.Y + Feed, end.Z), null));
                                }
                            }
                        }
                    }

                    // reversed flips after each column and starts false, so the first column runs
                    // forward. Unless IsFilled2 is set, every second column has its paths and
                    // their order reversed.
                    if (!IsFilled2 && reversed)
                    {
                        foreach (List<SegmentPath> group in groups)
                        {
                            foreach (SegmentPath segmentPath in group)
                                segmentPath.ReverseSegments(true);
                            group.Reverse();
                        }
                    }

                    // A positive Angle lifts every Z by that amount, including the arc centres of
                    // curved segments.
                    if (Angle > 0.0)
                    {
                        foreach (List<SegmentPath> group in groups)
                        {
                            foreach (SegmentPath segmentPath in group)
                            {
                                foreach (Arc2 arc in segmentPath)
                                {
                                    arc.SetStartCoordinate(arc.StartPoint.Z + Angle);
                                    arc.SetEndCoordinate(arc.EndPoint.Z + Angle);
                                    if (!arc.IsStraight)
                                        arc.SetCenterCoordinate(arc.CenterPoint.Z + Angle);
                                }
                            }
                        }
                    }

                    foreach (List<SegmentPath> group in groups)
                    {
                        foreach (SegmentPath segmentPath in group)
                        {
                            // After merging degenerate segments, any Z below origin.Z is raised to
                            // it, so no point in the output lies below origin.Z.
                            segmentPath.MergeDegenerate();
                            foreach (Arc2 arc in segmentPath)
                            {
                                if (arc.StartPoint.Z < origin.Z)
                                    arc.SetStartCoordinate(origin.Z);
                                if (arc.EndPoint.Z < origin.Z)
                                    arc.SetEndCoordinate(origin.Z);
                            }
                        }
                    }

                    grid.AddGroups(groups);
                    if (path.Count > 0)
                        grid.AddPoint(path);

                    // The same end-clamp as for Y, so the last column falls exactly on origin.X +
                    // Width.
                    if (posX < origin.X + Width && posX + Depth3 > origin.X + Width)
                        posX = origin.X + Width - Depth3;
                    reversed = !reversed;
                    posX += Depth3;
                }

                // Empty paths left in the edge groups are removed, again with j-- so that no
                // element is skipped.
                foreach (List<List<SegmentPath>> edgeGroup in Edges)
                {
                    for (int i = 0; i < edgeGroup.Count; i++)
                    {
                        List<SegmentPath> list = edgeGroup[i];
                        for (int j = 0; j < list.Count; j++)
                        {
                            if (list[j].Count == 0)
                                list.RemoveAt(j--);
                        }
                    }
                }

                grid.ClearCellData();
            }

            // Both flags are cleared and one silent refresh is made after every grid is done.
            isBusy = false;
            isDirty = false;
            Stroke.GetPageManager().RequestSilentRefresh();
        }

        /// <summary>
        /// File.WriteAllText creates the file or overwrites an existing one, writing the whole text
        /// in the given encoding.
        /// </summary>
        internal static void SaveText(string path, string text, System.Text.Encoding encoding, int key1, int key2)
        {
            System.IO.File.WriteAllText(path, text, encoding);
        }
    }
}
