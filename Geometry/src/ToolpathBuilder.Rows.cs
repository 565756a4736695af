/*
 * Builds raster toolpaths for the current tool over each grid in Layers2, unless any layer reports
 * a Mesh layout, in which case BuildMesh does the work instead. For each grid it lays out the
 * cells, then walks rows in Y and samples points in X, testing the tool against the mesh faces in
 * nearby cells to find where it comes to rest. Resting points are chained into SegmentPath
 * objects: a miss ends the current path, and a large Z jump switches to a finer X step. Each row
 * is then linked with connecting moves, reversed on alternate rows unless IsFilled2 is set,
 * shifted and clamped in Z, and passed to the grid. The per-grid fields cellSize, columns, minRow,
 * cellSegments and Edges carry the layout between the steps, and both scan loops stop once
 * SketchElement.IsInitialized becomes true.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ToolpathBuilder : SketchElement
    {
        /// <summary>
        /// Runs the whole toolpath build for all grids, posting status text through the page
        /// manager and ending with a silent refresh.
        /// </summary>
        private void BuildPaths()
        {
            // Tick reading taken now so the first progress update waits until progressInterval
            // (100 ms) has passed.
            int lastTick = TerrainRenderer.ReadTickCount(231, 181);
            int progressInterval = 100;
            isBusy = true;
            // The tool profile must be built before Diameter is read, because the zero check and
            // the radius below both depend on it.
            currentTool.BuildProfile(Repeat);
            // A zero diameter stops the build after a message, before any grid is touched.
            if (currentTool.Diameter == 0d)
            {
                Arc2.ShowMessage(StringDecoder.DecryptString(65597346), 629, 566);
                return;
            }

            // A single Mesh layer hands the whole build to BuildMesh(false), so no raster paths
            // are made at all.
            foreach (Shape2 layer in Layers)
            {
                if (layer.Layout() == ShapeKind.Mesh)
                {
                    BuildMesh(false);
                    return;
                }
            }

            double diameter = currentTool.Diameter;
            // The radius sets how far around each sample point the cell search reaches.
            double radius = currentTool.Diameter / 2d;

            // Each grid is rebuilt from scratch: its blocks and sections are cleared and refilled
            // from Layers before the layout is computed.
            foreach (VoxelGrid grid in Layers2)
            {
                Stroke.GetPageManager().RequestNamedRefresh(SyntaxColorizer.JoinFour(StringDecoder.DecodeString4(877434076), Label, StringDecoder.Decode(1825513677), Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513693)), 805, 849));
                grid.SetDrawOutline(true);
                DelayHelper.Sleep(250);
                double step = Speed;
                grid.SetTolerance(ArcShape3.ExtractZ(ref origin, 980, 949));
                grid.GetBlocks().Clear();
                grid.GetSections().Clear();
                grid.GetSections().AddRange(Layers);
                // ComputeLayout gets the diameter, the Speed value and Corner, and returns the X
                // step used for the scan; the cell data read next comes from this layout.
                step = grid.ComputeLayout(diameter, step, Corner);

                Rect bounds = grid.GetBounds2D();
                Rect3D bounds3D = grid.GetBounds3D();
                // These fields are overwritten for every grid, so they only describe the grid
                // currently being processed.
                cellSize = grid.GetCellSize();
                columns = grid.GetColumnCount();
                minRow = grid.GetRowCount();
                cellSegments = grid.GetCellLists();
                Edges = grid.GetPointGroups();
                grid.SetBaseColor(FillColor);
                grid.ClearFragmentsAndGroups();

                // The scan rectangle is origin widened by Tolerance on the left and right and by
                // Feed on the bottom and top; for example, with Tolerance 2 and Width 100, the X
                // range spans 104 units starting 2 units left of origin.
                double left = CoordinateReader.ReadX(ref origin, 106, 13) - Tolerance;
                double bottom = MainWindow.ReadPointY(ref origin, 652, 674) - Feed;
                double width = Width + 2d * Tolerance;
                double height = Height + 2d * Feed;
                Stroke.GetPageManager().RequestNamedRefresh(SyntaxColorizer.JoinFour(StringDecoder.DecodeString(1266591420), Label, StringDecoder.DecodeString4(877434067), Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434068)), 131, 247));

                SegmentPath current = null;
                // The starting last point sits at the 2D bounds position with a Z made from two
                // depth readings of the 3D bounds plus one, so the first contact of a path is
                // compared against a point above it.
                Point3D lastPoint = new Point3D(ViewItem.ReadRectEdge(ref bounds, 35, 90), ViewItem.ReadRectEdge(ref bounds, 318, 324), MeshBuilder.GetDepth(ref bounds3D, 856, 814) + StateChangedEventArgs.GetDepth(ref bounds3D, 822, 804) + 1d);

                // When mirrored, the scan covers the full widened rectangle; otherwise each edge
                // is combined with the grid's 2D bounds edge through the helper calls.
                double startX = IsMirrored ? left : Interpolator.MaxOf(left, ViewItem.ReadRectEdge(ref bounds, 300, 341), 762, 756);
                double startY = IsMirrored ? bottom : Interpolator.MaxOf(bottom, FolderNode.ReadRectEdge(ref bounds, 552, 619), 467, 477);
                double endX = IsMirrored ? left + width : PanelExtensions.Atan2OrMin(left + width, RenderBatch.GetRightEdge(ref bounds, 99, 44), 906, 902);
                double endY = IsMirrored ? bottom + height : PanelExtensions.Atan2OrMin(bottom + height, ViewItem.ReadRectEdge(ref bounds, 309, 335), 1011, 1023);

                // Toggled after every row; rows where it is true are reversed at the end of the
                // row when IsFilled2 is false.
                bool reversed = false;
                double stepX = step;
                double stepCount = 50d;
                // The fine step is one fiftieth of the coarse step, and fineStepsLeft counts how
                // long fine mode may last before the coarse step returns.
                double fineStep = step / 50d;
                double fineStepsLeft = stepCount;
                double progress = 0d;
                double span = endY - startY;

                string[] parts = new string[]
                {
                    StringDecoder.ResolveString3(1195819721),
                    Label,
                    StringDecoder.ResolveString(1296866975),
                    Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513670)),
                    StringDecoder.ResolveString2(2082973883)
                };
                Stroke.GetPageManager().RequestNamedRefresh(PathHelper.Concat(parts, 473, 429));

                // Rows advance by Depth3, and progress grows by the same amount, so progress
                // divided by span gives the fraction of rows already done.
                double posY = startY;
                while (posY <= endY && !SketchElement.IsInitialized)
                {
                    // Each row gets a new group list from the grid, and AddPoint starts a new
                    // current path before the X scan begins.
                    List<List<SegmentPath>> groups = grid.AddGroupList();
                    current = grid.AddPoint(current);
                    progress += Depth3;

                    double posX = startX;
                    while (posX <= endX && !SketchElement.IsInitialized)
                    {
                        // Every sample starts at origin's Z, and the probe box is the value the
                        // tool test adjusts when it meets a face.
                        Point3D start = new Point3D(posX, posY, ArcShape3.ExtractZ(ref origin, 192, 161));
                        bool hit = false;
                        Point3D target = start;
                        Box3D probe = new Box3D(posX, posY, ArcShape3.ExtractZ(ref origin, 561, 592));

                        // The cell range covers the tool's reach, X minus radius to X plus radius,
                        // converted to cells relative to the bounds edge and widened by one cell
                        // on each side; for example, with X 10, radius 3, edge 0 and cellSize 2,
                        // (10 - 3) / 2 truncates to 3, giving a first column of 2.
                        int firstColumn = ElementEventArgs.Maximum(0, (int)((CoordinateReader.ReadX(ref start, 269, 362) - radius - ViewItem.ReadRectEdge(ref bounds, 338, 299)) / cellSize) - 1, 528, 558);
                        int firstRow = ElementEventArgs.Maximum(0, (int)((MainWindow.ReadPointY(ref start, 642, 684) - radius - FolderNode.ReadRectEdge(ref bounds, 267, 328)) / cellSize) - 1, 683, 661);
                        int lastColumn = RecordListParser.Smallest(columns, (int)((CoordinateReader.ReadX(ref start, 347, 316) + radius - ViewItem.ReadRectEdge(ref bounds, 200, 177)) / cellSize) + 1, 566, 592);
                        int lastRow = RecordListParser.Smallest(minRow, (int)((MainWindow.ReadPointY(ref start, 711, 745) + radius - FolderNode.ReadRectEdge(ref bounds, 207, 140)) / cellSize) + 1, 621, 523);

                        // These adjustments keep the start below the count and make the range at
                        // least one cell wide, so the loops below always visit a cell.
                        if (firstColumn == columns)
                        {
                            firstColumn--;
                        }
                        if (firstRow == minRow)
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

                        // A flat tool may stop at the first face it meets, but only if every cell
                        // in range passes the grid's cell mask; one failing cell turns this
                        // shortcut off.
                        bool flat = currentTool.get_Style() == TORVITRO.Cam.MillType.Flat;
                        for (int column = firstColumn; column < lastColumn; column++)
                        {
                            for (int row = firstRow; row < lastRow; row++)
                            {
                                if (!grid.GetCellMask()[column][row])
                                {
                                    flat = false;
                                }
                                // IsVisible is cleared on every face in range first, so a face
                                // listed in several cells is tested only once in the pass below.
                                if (cellSegments[column] != null && cellSegments[column][row] != null)
                                {
                                    foreach (MeshFace face in cellSegments[column][row])
                                    {
                                        face.IsVisible = false;
                                    }
                                }
                            }
                        }

                        // The second pass tests each untested face against the probe and marks it
                        // as tested, so faces shared between cells are skipped after their first
                        // test.
                        for (int column = firstColumn; column < lastColumn; column++)
                        {
                            for (int row = firstRow; row < lastRow; row++)
                            {
                                if (cellSegments[column] != null && cellSegments[column][row] != null)
                                {
                                    foreach (MeshFace face in cellSegments[column][row])
                                    {
                                        if (face.IsVisible)
                                        {
                                            continue;
                                        }
                                        // StepCandidate updates the probe by reference; a true
                                        // result means this face set the tool position.
                                        if (currentTool.get_Segment().StepCandidate(ref probe, face))
                                        {
                                            hit = true;
                                            // In flat mode the Z of the face's first vertex is
                                            // written into the probe and the face search stops at
                                            // once.
                                            if (flat)
                                            {
                                                Point3D vertex = face.VertexA;
                                                probe.WriteX(ArcShape3.ExtractZ(ref vertex, 486, 391));
                                                break;
                                            }
                                        }
                                        face.IsVisible = true;
                                    }
                                }

                                // Status is throttled to one update every 100 ms; the percent is
                                // progress over span, for example 5 over 20 gives 25, and span
                                // must be positive so the division is defined.
                                if (TerrainRenderer.ReadTickCount(618, 568) - lastTick > progressInterval && span > 0d)
                                {
                                    object[] status = new object[]
                                    {
                                        StringDecoder.DecodeString4(877434076),
                                        Label,
                                        StringDecoder.DecodeString(1266591422),
                                        Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597277)),
                                        StringDecoder.ResolveString(1296866926),
                                        (int)(progress / span * 100d),
                                        StringDecoder.Decode(1825513692)
                                    };
                                    Stroke.GetPageManager().RequestNamedRefresh(ShapeChain.JoinParts(status, 922, 1011));
                                    BoundsMath.ProcessEvents();
                                    lastTick = TerrainRenderer.ReadTickCount(915, 961);
                                }

                                // The flat early exit has to leave both the row loop and the
                                // column loop.
                                if (hit && flat)
                                {
                                    break;
                                }
                            }
                            if (hit && flat)
                            {
                                break;
                            }
                        }

                        // A hit extends the current path; a miss closes it so the next hit starts
                        // a new one.
                        if (hit)
                        {
                            target = PointMath.ToPoint(probe.GetVector());
                            // The first point of a path is stored as a zero-length segment so
                            // later segments have a start to join.
                            if (current.Count == 0)
                            {
                                current.Add(new Arc2(target, target, null));
                                lastPoint = target;
                            }
                            else if (MeshBuilder.AbsoluteValue(ArcShape3.ExtractZ(ref lastPoint, 692, 725) - ArcShape3.ExtractZ(ref target, 29, 124), 812, 822) > radius)
                            {
                                // On a Z jump larger than the radius in coarse mode, the scan
                                // rewinds to lastPoint X minus the fine step; the posX += stepX at
                                // the end of the loop then lands exactly on lastPoint X, so the
                                // gap is scanned again in fine steps.
                                if (stepX == step)
                                {
                                    stepX = fineStep;
                                    posX = CoordinateReader.ReadX(ref lastPoint, 343, 304) - stepX;
                                    fineStepsLeft = stepCount;
                                }
                                else
                                {
                                    current.Add(new Arc2(lastPoint, target, null));
                                    lastPoint = target;
                                }
                            }
                            else if (ScriptEditorControl.ArePointsEqual(lastPoint, target, 1003, 902))
                            {
                                // fineStepsLeft is decremented only in fine mode, and the check
                                // uses the old value, so with 50 the coarse step returns on the
                                // 51st such step.
                                if (stepX == fineStep && fineStepsLeft-- == 0d)
                                {
                                    stepX = step;
                                }
                                current.Add(new Arc2(lastPoint, target, null));
                                lastPoint = target;
                            }
                        }
                        else
                        {
                            // A miss closes a non-empty path by starting a new one and always
                            // returns to the coarse step.
                            if (current.Count > 0)
                            {
                                current = grid.AddPoint(current);
                            }
                            stepX = step;
                        }

                        // The last sample is pulled onto the right edge: with an edge at 100, posX
                        // 97 and step 5, posX becomes 95 and then 100.
                        if (posX < left + width && posX + stepX > left + width)
                        {
                            posX = left + width - stepX;
                        }
                        posX += stepX;
                    }

                    // In mirrored mode each row ends as a single path running from the left edge
                    // to the right edge.
                    if (IsMirrored)
                    {
                        // When nothing was cut in the row and the only path is the empty current
                        // one, that path becomes one straight move across the full width at
                        // origin's Z.
                        if (current.Count == 0 && groups.Count == 1 && groups[0].Count > 0 && ReferenceEquals(groups[0][0], current))
                        {
                            current.Add(new Arc2(new Point3D(left, posY, ArcShape3.ExtractZ(ref origin, 650, 747)), new Point3D(left + width, posY, ArcShape3.ExtractZ(ref origin, 205, 172)), null));
                        }
                        else
                        {
                            // Empty paths are removed first; the index is stepped back after each
                            // removal so the next path is not skipped.
                            List<SegmentPath> paths = groups[0];
                            for (int i = 0; i < paths.Count; i++)
                            {
                                if (paths[i].Count == 0)
                                {
                                    paths.RemoveAt(i--);
                                }
                            }

                            // If cutting starts right of the left edge, moves are added before it:
                            // from the left edge at origin's Z to one step before the entry, down
                            // to the entry's Z, then into the entry point.
                            if (paths.Count > 0 && paths[0].Count > 0)
                            {
                                Point3D first = paths[0][0].StartPoint;
                                if (CoordinateReader.ReadX(ref first, 37, 66) > left)
                                {
                                    Point3D entry = paths[0].GetFirst().StartPoint;
                                    Arc2 approach = new Arc2(new Point3D(left, posY, ArcShape3.ExtractZ(ref origin, 314, 347)), new Point3D(CoordinateReader.ReadX(ref entry, 156, 251) - step, posY, ArcShape3.ExtractZ(ref origin, 90, 59)), null);
                                    Arc2 descent = new Arc2(approach.EndPoint, new Point3D(CoordinateReader.ReadX(ref entry, 561, 598) - step, posY, ArcShape3.ExtractZ(ref entry, 349, 316)), null);
                                    Arc2 enter = new Arc2(descent.EndPoint, paths[0].GetFirst().StartPoint, null);
                                    // Inserting at index 0 in reverse order leaves the moves
                                    // ordered approach, descent, enter.
                                    paths[0].Insert(0, enter);
                                    paths[0].Insert(0, descent);
                                    paths[0].Insert(0, approach);
                                }

                                // Between neighbouring paths the tool moves one step forward at
                                // its Z, rises to origin's Z, travels to one step before the next
                                // start, drops to that start's Z and enters it.
                                for (int i = 0; i < paths.Count - 1; i++)
                                {
                                    Point3D pathEnd = paths[i].GetLast().EndPoint;
                                    Arc2 leave = new Arc2(pathEnd, new Point3D(CoordinateReader.ReadX(ref pathEnd, 319, 344) + step, posY, ArcShape3.ExtractZ(ref pathEnd, 818, 851)), null);
                                    Point3D leaveEnd = leave.EndPoint;
                                    Arc2 lift = new Arc2(leaveEnd, new Point3D(CoordinateReader.ReadX(ref leaveEnd, 507, 412), MainWindow.ReadPointY(ref leaveEnd, 179, 157), ArcShape3.ExtractZ(ref origin, 455, 422)), null);
                                    Point3D nextStart = paths[i + 1].GetFirst().StartPoint;
                                    Arc2 travel = new Arc2(lift.EndPoint, new Point3D(CoordinateReader.ReadX(ref nextStart, 939, 972) - step, posY, ArcShape3.ExtractZ(ref origin, 789, 884)), null);
                                    Point3D travelEnd = travel.EndPoint;
                                    Arc2 plunge = new Arc2(travelEnd, new Point3D(CoordinateReader.ReadX(ref travelEnd, 979, 948), MainWindow.ReadPointY(ref travelEnd, 487, 457), ArcShape3.ExtractZ(ref nextStart, 384, 481)), null);
                                    Arc2 enter = new Arc2(plunge.EndPoint, paths[i + 1].GetFirst().StartPoint, null);
                                    paths[i].Add(leave);
                                    paths[i].Add(lift);
                                    paths[i].Add(travel);
                                    paths[i].Add(plunge);
                                    paths[i].Add(enter);
                                }

                                // If the last path ends before the right edge, it moves one step
                                // forward, rises to origin's Z and travels at that Z to the edge.
                                Point3D finalEnd = paths[paths.Count - 1].GetLast().EndPoint;
                                if (CoordinateReader.ReadX(ref finalEnd, 471, 432) < left + width)
                                {
                                    Arc2 leave = new Arc2(finalEnd, new Point3D(CoordinateReader.ReadX(ref finalEnd, 712, 687) + step, posY, ArcShape3.ExtractZ(ref finalEnd, 117, 20)), null);
                                    Point3D leaveEnd = leave.EndPoint;
                                    Arc2 lift = new Arc2(leaveEnd, new Point3D(CoordinateReader.ReadX(ref leaveEnd, 290, 325), MainWindow.ReadPointY(ref leaveEnd, 110, 64), ArcShape3.ExtractZ(ref origin, 92, 61)), null);
                                    Arc2 exitMove = new Arc2(lift.EndPoint, new Point3D(left + width, posY, ArcShape3.ExtractZ(ref origin, 140, 237)), null);
                                    paths[paths.Count - 1].Add(leave);
                                    paths[paths.Count - 1].Add(lift);
                                    paths[paths.Count - 1].Add(exitMove);
                                }
                            }

                            // All pieces are joined into one path that replaces the row's list.
                            SegmentPath merged = new SegmentPath();
                            foreach (SegmentPath path in paths)
                            {
                                merged.AddRange(path);
                            }
                            paths.Clear();
                            paths.Add(merged);
                        }
                    }
                    else
                    {
                        // Without mirroring, empty paths are dropped the same way, and each
                        // remaining path gets short lead moves or is joined to its neighbour.
                        List<SegmentPath> paths = groups[0];
                        for (int i = 0; i < paths.Count; i++)
                        {
                            if (paths[i].Count == 0)
                            {
                                paths.RemoveAt(i--);
                            }
                        }

                        if (paths.Count > 0 && paths[0].Count > 0)
                        {
                            for (int i = 0; i < paths.Count; i++)
                            {
                                // Paths whose ends lie within twice Tolerance are bridged by a
                                // rise to origin's Z, a move above the next start and a drop onto
                                // it; for example, with Tolerance 0.5, ends 0.5 apart are joined
                                // because 0.5 is at most 1.
                                if (i < paths.Count - 1 && PointMath.Distance(paths[i].GetLast().EndPoint, paths[i + 1].GetFirst().StartPoint) <= Tolerance * 2d)
                                {
                                    Point3D pathEnd = paths[i].GetLast().EndPoint;
                                    paths[i].Add(new Arc2(pathEnd, new Point3D(CoordinateReader.ReadX(ref pathEnd, 65, 38), MainWindow.ReadPointY(ref pathEnd, 873, 839), ArcShape3.ExtractZ(ref origin, 201, 168)), null));
                                    Point3D nextStart = paths[i + 1].GetFirst().StartPoint;
                                    paths[i].Add(new Arc2(paths[i].GetLast().EndPoint, new Point3D(CoordinateReader.ReadX(ref nextStart, 1014, 913), MainWindow.ReadPointY(ref nextStart, 641, 687), ArcShape3.ExtractZ(ref origin, 982, 951)), null));
                                    paths[i].Add(new Arc2(paths[i].GetLast().EndPoint, paths[i + 1].GetFirst().StartPoint, null));
                                    paths[i].AddRange(paths[i + 1]);
                                    paths.RemoveAt(i + 1);
                                    // Stepping the index back makes the merged path be checked
                                    // again against the path that now follows it.
                                    i--;
                                    continue;
                                }

                                // Unbridged paths get a lead-in starting Tolerance to the left and
                                // a lead-out ending Tolerance to the right, both at the path's own
                                // Y and Z.
                                Point3D pathStart = paths[i].GetFirst().StartPoint;
                                paths[i].Insert(0, new Arc2(new Point3D(CoordinateReader.ReadX(ref pathStart, 685, 714) - Tolerance, MainWindow.ReadPointY(ref pathStart, 872, 838), ArcShape3.ExtractZ(ref pathStart, 581, 548)), paths[i].GetFirst().StartPoint, null));
                                Point3D lastEnd = paths[i].GetLast().EndPoint;
                                paths[i].Add(new Arc2(lastEnd, new Point3D(CoordinateReader.ReadX(ref lastEnd, 642, 741) + Tolerance, MainWindow.ReadPointY(ref lastEnd, 132, 170), ArcShape3.ExtractZ(ref lastEnd, 491, 394)), null));
                            }
                        }
                    }

                    // Reversing each path and the order of paths in the group makes alternate rows
                    // run the other way, since reversed starts false and flips after every row.
                    if (!IsFilled2 && reversed)
                    {
                        foreach (List<SegmentPath> group in groups)
                        {
                            foreach (SegmentPath path in group)
                            {
                                path.ReverseSegments(true);
                            }
                            group.Reverse();
                        }
                    }

                    // A positive Angle is added to the Z of every segment end in the row.
                    if (Angle > 0d)
                    {
                        foreach (List<SegmentPath> group in groups)
                        {
                            foreach (SegmentPath path in group)
                            {
                                foreach (Arc2 segment in path)
                                {
                                    segment.SetStartCoordinate(segment.StartPoint.Z + Angle);
                                    segment.SetEndCoordinate(segment.EndPoint.Z + Angle);
                                }
                            }
                        }
                    }

                    // The Z floor is applied after the Angle shift, so no end of any segment in
                    // the row ends up below origin's Z.
                    foreach (List<SegmentPath> group in groups)
                    {
                        foreach (SegmentPath path in group)
                        {
                            path.MergeDegenerate();
                            foreach (Arc2 segment in path)
                            {
                                if (segment.StartPoint.Z < origin.Z)
                                {
                                    segment.SetStartCoordinate(origin.Z);
                                }
                                if (segment.EndPoint.Z < origin.Z)
                                {
                                    segment.SetEndCoordinate(origin.Z);
                                }
                            }
                        }
                    }

                    // The finished row goes to the grid, and a non-empty current path is also
                    // passed to AddPoint.
                    grid.AddGroups(groups);
                    if (current.Count > 0)
                    {
                        grid.AddPoint(current);
                    }

                    // The last row is pulled onto origin Y plus Height the same way the last
                    // column is pulled onto the right edge.
                    if (posY < origin.Y + Height && posY + Depth3 > origin.Y + Height)
                    {
                        posY = origin.Y + Height - Depth3;
                    }
                    reversed = !reversed;
                    posY += Depth3;
                }

                // After all rows, empty paths are removed from every edge group, with the index
                // stepped back after each removal.
                foreach (List<List<SegmentPath>> edgeGroup in Edges)
                {
                    for (int i = 0; i < edgeGroup.Count; i++)
                    {
                        List<SegmentPath> edgePaths = edgeGroup[i];
                        for (int j = 0; j < edgePaths.Count; j++)
                        {
                            if (edgePaths[j].Count == 0)
                            {
                                edgePaths.RemoveAt(j--);
                            }
                        }
                    }
                }
                // Cell data is cleared only after this grid's scan is finished, since the face
                // lookups above depend on it.
                grid.ClearCellData();
            }

            // The busy and dirty flags are reset only when every grid has been processed.
            isBusy = false;
            isDirty = false;
            Stroke.GetPageManager().RequestSilentRefresh();
        }
    }
}
