/*
 * Turns the shape's sections into toolpaths, one layer grid at a time, and stores the resulting
 * segment paths back into each grid. For each grid it reloads Sections, computes a sampling step,
 * and caches the grid's cell size, column and row counts, per-cell face lists and point groups in
 * fields that the sampling loop reads. It then collects mesh outlines, optionally offsets them by
 * Stroke3, and hands them to Outer for partitioning, waiting until Outer finishes. The resulting
 * curves are flattened into sample points, and each sample is probed against the faces in nearby
 * cells to find a tool position; consecutive hits are chained into paths. The produced groups are
 * post-processed (Z offset, merging, run flattening, clamping, pruning) before the grid's cell
 * data is cleared. IsBusy2 stays true while this runs and is cleared on both exits.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry {
    public partial class DrawingShape : SketchElement {
        /// <summary>
        /// Takes lastTick as the base for throttling progress reports, which fire when more than
        /// reportInterval ticks have passed since the last one.
        /// </summary>
        private void GenerateToolpaths() {
            int lastTick = TerrainRenderer.ReadTickCount(232, 186);
            int reportInterval = 100;
            IsBusy2 = true;
            // The profile is built from Options.Diameter before the zero check, so it also runs
            // when the method then bails out.
            Options.BuildProfile(Options.Diameter);

            // A zero tool diameter stops everything before any layer is touched; IsBusy2 must be
            // reset here because the normal reset at the end is skipped.
            if (Options.Diameter == 0.0) {
                Arc2.ShowMessage(StringDecoder.DecodeString(1266591421), 518, 581);
                IsBusy2 = false;
                return;
            }

            double diameter = Options.Diameter;
            Point3D point;

            foreach (var grid in Layers) {
                Stroke.Pages().RequestNamedRefresh(SyntaxColorizer.JoinFour(StringDecoder.DecodeString3(1419167264), Label, StringDecoder.DecryptString(65597276), Localizer.ResourceLookup.ToText(StringDecoder.DecryptString(65597274)), 178, 198));

                DelayHelper.Wait(250);
                grid.ClearFragmentsAndGroups();
                // This starting value is replaced by ComputeLayout's result, and that result is
                // the spacing later passed to FlattenCurve.
                double step = lightIntensity;
                grid.SetTolerance(Interpolator.Combine(Thickness, ArcShape3.ExtractZ(ref origin, 645, 740), 259, 269));

                grid.GetBlocks().Clear();
                grid.GetSections().Clear();
                grid.GetSections().AddRange(Sections);
                step = grid.ComputeLayout(diameter, step, anchor);

                Rect bounds = grid.GetBounds2D();
                Rect margin = grid.GetBounds2D();
                TableParser.ScaleOrInflateRect(ref margin, Interpolator.Combine(diameter, MeshBuilder.AbsoluteValue(Stroke3, 526, 532), 570, 564), Interpolator.Combine(diameter, MeshBuilder.AbsoluteValue(Stroke3, 205, 215), 317, 307), 854, 778);

                grid.GetBounds3D();
                // These fields describe the current grid's cell layout and are read by the
                // per-sample cell-range arithmetic and face lookups below, so they must be set
                // before sampling starts.
                opacity = grid.GetCellSize();
                hoverIndex = grid.GetColumnCount();
                selectedIndex = grid.GetRowCount();
                pendingSegments = grid.GetCellLists();

                nestedElements = grid.GetPointGroups();

                grid.SetBaseColor(FillColor);
                grid.ClearFragmentsAndGroups();

                Stroke.Pages().RequestNamedRefresh(SyntaxColorizer.JoinFour(StringDecoder.DecodeString2(673209540), Label, StringDecoder.ResolveString2(2082973780), Localizer.ResourceLookup.ToText(StringDecoder.ResolveString2(2082973770)), 551, 595));

                SegmentPath currentPath = null;
                Point3D previous = new Point3D();

                Point3D toolPoint = new Point3D();
                Box3D probe = new Box3D();
                double x = 0;
                double y = 0;

                var outlines = new List<SegmentPath>();

                foreach (var shape in Sections) {
                    // Only sections whose Layout is ShapeKind.Mesh contribute outlines; all others
                    // are skipped.
                    if (shape.Layout() != ShapeKind.Mesh) {
                        continue;
                    }
                    outlines.AddRange(PanelExtensions.CopyPanels(((MeshBody)shape).Points2()));
                }

                foreach (var outline in outlines) {
                    outline.ScaleSegments(0.0);
                }

                // With a nonzero Stroke3 the outlines are regrouped into nodes (each one a border
                // with child holes) and every border and hole is rebuilt at distance |Stroke3|.
                // Holes get the opposite treatment from borders: with Stroke3 = -2, borders go
                // through RebuildFromCurve(border, 2) and holes through BuildAltSegments(hole, 2),
                // and a positive value swaps the two.
                if (Stroke3 != 0.0) {
                    PanelExtensions.SetFlipped(outlines, IsClosed3);
                    List<SceneNode> nodes = PolygonClipper.WrapAll(outlines);
                    var holes = new List<SegmentPath>();
                    var borders = new List<SegmentPath>();

                    foreach (var node in nodes) {
                        borders.Add(node.ToPath());

                        foreach (var child in node.Children) {
                            holes.Add(child.ToPath());
                        }
                    }

                    // Emptied here because the offset results replace the original outlines rather
                    // than being added to them.
                    outlines.Clear();

                    foreach (var border in borders) {
                        if (Stroke3 < 0.0) {
                            Inner.RebuildFromCurve(border, -Stroke3);
                            outlines.AddRange(Inner.GetMainCurves());
                        } else {
                            Inner.BuildAltSegments(border, Stroke3);
                            outlines.AddRange(Inner.GetAltCurves());
                        }
                    }

                    foreach (var hole in holes) {
                        if (Stroke3 > 0.0) {
                            Inner.RebuildFromCurve(hole, Stroke3);
                            outlines.AddRange(Inner.GetMainCurves());
                        } else {
                            Inner.BuildAltSegments(hole, -Stroke3);
                            outlines.AddRange(Inner.GetAltCurves());
                        }
                    }
                }

                PanelExtensions.SetFlipped(outlines, IsClosed3);
                // Partitioning runs asynchronously, so its curves are read only after the wait
                // loop below ends.
                Outer.PartitionAsync(outlines, 0.0, Depth4, true);

                // Spins while Outer reports unlocked, calling BoundsMath.ProcessEvents on each
                // pass and Outer.Refresh whenever SketchElement.IsInitialized is set.
                while (Outer.IsUnlocked()) {
                    BoundsMath.ProcessEvents();
                    if (SketchElement.IsInitialized) {
                        Outer.Refresh();
                    }
                }

                List<SegmentPath> curves = ApplyStyle(Outer.GetAltCurves());
                double totalPoints = 0.0;
                double processedPoints = 0.0;

                Stroke.Pages().RequestNamedRefresh(PathHelper.Concat(new string[] {
                    StringDecoder.DecodeString(1266591420),
                    Label,
                    StringDecoder.ResolveString3(1195819569),
                    Localizer.ResourceLookup.ToText(StringDecoder.DecodeString3(1419167266)),
                    StringDecoder.DecodeString5(1122166549)
                }, 505, 397));

                // Curves that flatten to no points are not sampled, but totalPoints is the
                // denominator of the progress percentage.
                var pointLists = new List<List<Point3D>>();
                foreach (var curve in curves) {
                    List<Point3D> points = curve.ToPoints();
                    points = FlattenCurve(points, step);
                    if (points.Count > 0) {
                        pointLists.Add(points);
                    }
                    totalPoints += points.Count;
                }

                foreach (var points in pointLists) {
                    // SketchElement.IsInitialized ends sampling for the rest of this layer's
                    // curves. The loops after this one still run for the groups of any curve that
                    // was already started.
                    if (SketchElement.IsInitialized) {
                        break;
                    }

                    // Each curve gets its own group list and a fresh current path from the grid;
                    // the groups are post-processed and handed back through AddGroups at the end
                    // of this iteration.
                    List<List<SegmentPath>> groups = grid.AddGroupList();
                    currentPath = grid.AddPoint(currentPath);

                    foreach (var sample in points) {
                        processedPoints++;
                        if (SketchElement.IsInitialized) {
                            break;
                        }

                        point = sample;
                        x = CoordinateReader.ReadX(ref point, 984, 959);
                        y = MainWindow.ReadPointY(ref point, 325, 363);
                        bool hit = false;
                        // The probe starts at the sample's X and Y at origin Z. StepCandidate may
                        // move it as faces are tested, and its final vector becomes the tool
                        // point.
                        probe = new Box3D(x, y, ArcShape3.ExtractZ(ref origin, 475, 442));

                        // The cell window covers the tool radius around the sample, widened by one
                        // cell on each side. For example, x = 10, radius 3, a bounds edge at 0 and
                        // cell size 2 give column (7/2) - 1 = 2 as the start and (13/2) + 1 = 7 as
                        // the end before clamping to 0 and the column count.
                        int minColumn = ElementEventArgs.Maximum(0, (int)((x - Options.Radius - ViewItem.ReadRectEdge(ref bounds, 875, 786)) / opacity) - 1, 14, 48);
                        int minRow = ElementEventArgs.Maximum(0, (int)((y - Options.Radius - FolderNode.ReadRectEdge(ref bounds, 575, 636)) / opacity) - 1, 474, 484);
                        int maxColumn = RecordListParser.Smallest(hoverIndex, (int)((x + Options.Radius - ViewItem.ReadRectEdge(ref bounds, 753, 648)) / opacity) + 1, 712, 686);
                        int maxRow = RecordListParser.Smallest(selectedIndex, (int)((y + Options.Radius - FolderNode.ReadRectEdge(ref bounds, 571, 632)) / opacity) + 1, 901, 995);

                        // When a start index equals the count it is pulled back by one, and an end
                        // not past its start is pushed forward, so each window spans at least one
                        // index in each direction.
                        if (minColumn == hoverIndex) {
                            minColumn--;
                        }
                        if (minRow == selectedIndex) {
                            minRow--;
                        }
                        if (maxColumn <= minColumn) {
                            maxColumn++;
                        }
                        if (maxRow <= minRow) {
                            maxRow++;
                        }

                        // A flat-style cut can stop at the first hit, but only if every cell in
                        // the window is set in the cell mask; one unset cell turns this shortcut
                        // off for the sample.
                        bool flatCut = Options.get_Style() == TORVITRO.Cam.MillType.Flat;

                        for (int column = minColumn; column < maxColumn; column++) {
                            for (int row = minRow; row < maxRow; row++) {
                                if (!grid.GetCellMask()[column][row]) {
                                    flatCut = false;
                                }

                                // First pass: every face in the window is marked not visible. The
                                // second pass uses IsVisible as a "tested already" flag, so a face
                                // listed in several cells is probed once per sample.
                                if (pendingSegments[column] != null && pendingSegments[column][row] != null) {
                                    foreach (var face in pendingSegments[column][row]) {
                                        face.IsVisible = false;
                                    }
                                }
                            }
                        }

                        for (int column = minColumn; column < maxColumn; column++) {
                            for (int row = minRow; row < maxRow; row++) {
                                if (pendingSegments[column] != null && pendingSegments[column][row] != null) {
                                    foreach (var face in pendingSegments[column][row]) {
                                        if (face.IsVisible) {
                                            continue;
                                        }

                                        // For a flat cut, the first face that StepCandidate
                                        // accepts ends the search; the Z of that face's VertexA is
                                        // passed to probe.WriteX, and both loops are left.
                                        if (Options.get_Segment().StepCandidate(ref probe, face)) {
                                            hit = true;
                                            if (flatCut) {
                                                point = face.VertexA;
                                                probe.WriteX(ArcShape3.ExtractZ(ref point, 176, 209));
                                                break;
                                            }
                                        }

                                        face.IsVisible = true;
                                    }
                                }

                                // Progress is reported as processedPoints / totalPoints * 100
                                // truncated to an int, so 250 of 1000 points shows 25. The
                                // totalPoints check avoids dividing by zero.
                                if (TerrainRenderer.ReadTickCount(252, 174) - lastTick > reportInterval && totalPoints > 0.0) {
                                    Stroke.Pages().RequestNamedRefresh(ShapeChain.JoinParts(new object[] {
                                        StringDecoder.DecodeString3(1419167264),
                                        Label,
                                        StringDecoder.Decode(1825513677),
                                        Localizer.ResourceLookup.ToText(StringDecoder.ResolveString2(2082973770)),
                                        StringDecoder.DecodeString(1266591419),
                                        (int)(processedPoints / totalPoints * 100.0),
                                        StringDecoder.DecryptString(65597275)
                                    }, 281, 368));
                                    BoundsMath.ProcessEvents();
                                    lastTick = TerrainRenderer.ReadTickCount(503, 421);
                                }

                                if (hit && flatCut) {
                                    break;
                                }
                            }

                            if (hit && flatCut) {
                                break;
                            }
                        }

                        toolPoint = PointMath.ToPoint(probe.GetVector());
                        // With IsEnabled, a sample that touched no face still yields a point at
                        // its own X and Y and origin Z, so the path continues through it instead
                        // of breaking.
                        if (!hit && IsEnabled) {
                            toolPoint = new Point3D(x, y, ArcShape3.ExtractZ(ref origin, 552, 585));
                            hit = true;
                        }

                        if (hit) {
                            // The first hit of a path becomes a zero-length segment from the point
                            // to itself; later hits link the previous tool point to the new one.
                            if (currentPath.Count == 0) {
                                currentPath.Add(new Arc2(toolPoint, toolPoint, null));
                            } else {
                                currentPath.Add(new Arc2(previous, toolPoint, null));
                            }
                            previous = toolPoint;
                        } else if (currentPath.Count > 0) {
                            currentPath = grid.AddPoint(currentPath);
                        }
                    }

                    // A positive thickness raises the Z of every start and end point by that
                    // amount. Arc segments also get their centre raised so the arc keeps its
                    // shape.
                    if (thickness > 0.0) {
                        foreach (var group in groups) {
                            foreach (var path in group) {
                                foreach (var segment in path) {
                                    point = segment.StartPoint;
                                    segment.SetStartCoordinate(ArcShape3.ExtractZ(ref point, 469, 436) + thickness);
                                    point = segment.EndPoint;
                                    segment.SetEndCoordinate(ArcShape3.ExtractZ(ref point, 577, 544) + thickness);
                                    if (!segment.IsStraight) {
                                        point = segment.CenterPoint;
                                        segment.SetCenterCoordinate(ArcShape3.ExtractZ(ref point, 335, 302) + thickness);
                                    }
                                }
                            }
                        }
                    }

                    // Joins neighbouring segments at one Z that continue along the same constant X
                    // or constant Y. For example, (0,0,5)->(1,0,5) followed by (1,0,5)->(2,0,5)
                    // becomes (0,0,5)->(2,0,5), and i-- re-checks the extended segment against its
                    // new neighbour.
                    foreach (var group in groups) {
                        foreach (var path in group) {
                            for (int i = 0; i < path.Count - 1; i++) {
                                point = path[i].StartPoint;
                                double startZ = ArcShape3.ExtractZ(ref point, 966, 935);
                                point = path[i].EndPoint;
                                if (startZ != ArcShape3.ExtractZ(ref point, 309, 340)) {
                                    continue;
                                }

                                point = path[i].EndPoint;
                                double endZ = ArcShape3.ExtractZ(ref point, 150, 247);
                                point = path[i + 1].EndPoint;
                                if (endZ != ArcShape3.ExtractZ(ref point, 304, 337)) {
                                    continue;
                                }

                                point = path[i].StartPoint;
                                double startX = CoordinateReader.ReadX(ref point, 172, 203);
                                point = path[i].EndPoint;
                                bool alongX = startX == CoordinateReader.ReadX(ref point, 780, 875);
                                if (alongX) {
                                    point = path[i].StartPoint;
                                    startX = CoordinateReader.ReadX(ref point, 89, 62);
                                    point = path[i + 1].EndPoint;
                                    alongX = startX == CoordinateReader.ReadX(ref point, 925, 1018);
                                }

                                if (!alongX) {
                                    point = path[i].StartPoint;
                                    double startY = MainWindow.ReadPointY(ref point, 168, 134);
                                    point = path[i].EndPoint;
                                    if (startY != MainWindow.ReadPointY(ref point, 176, 158)) {
                                        continue;
                                    }

                                    point = path[i].StartPoint;
                                    startY = MainWindow.ReadPointY(ref point, 110, 64);
                                    point = path[i + 1].EndPoint;
                                    if (startY != MainWindow.ReadPointY(ref point, 190, 144)) {
                                        continue;
                                    }
                                }

                                path[i].EndPoint = path[i + 1].EndPoint;
                                path.RemoveAt(i + 1);
                                i--;
                            }
                        }

                        // Run flattening applies only when IsLocked3 is set.
                        if (!IsLocked3) {
                            continue;
                        }

                        foreach (var path in group) {
                            if (path.Count <= 0) {
                                continue;
                            }

                            // Segments are grouped into runs that share an end Z. A run shorter
                            // than the tool diameter is pushed to previousZ, the Z of the last run
                            // that was long enough. For example, with diameter 6, a run of length
                            // 4 at Z = 2 between runs at Z = 0 is set to Z = 0.
                            int runStart = 0;
                            double runLength = path[0].Extent;
                            point = path[0].EndPoint;
                            double runZ = ArcShape3.ExtractZ(ref point, 505, 408);
                            point = path[0].EndPoint;
                            double previousZ = ArcShape3.ExtractZ(ref point, 747, 650);

                            // The upper bound of the loop leaves the last segments of the path out
                            // of run checking.
                            for (int i = 1; i < path.Count - 3; i++) {
                                point = path[i].EndPoint;
                                if (ArcShape3.ExtractZ(ref point, 255, 158) == runZ) {
                                    runLength += path[i].Extent;
                                    continue;
                                }

                                if (runLength < diameter) {
                                    for (int j = runStart; j < i; j++) {
                                        path[j].SetStartCoordinate(previousZ);
                                        path[j].SetEndCoordinate(previousZ);
                                    }
                                } else {
                                    previousZ = runZ;
                                }

                                runLength = path[i].Extent;
                                runStart = i;
                                point = path[i].EndPoint;
                                runZ = ArcShape3.ExtractZ(ref point, 111, 14);
                            }
                        }
                    }

                    foreach (var group in groups) {
                        foreach (var path in group) {
                            if (path.Count <= 0) {
                                continue;
                            }

                            // After merging degenerate segments, any start or end Z below origin Z
                            // is raised to origin Z, so no point ends up lower than the origin.
                            path.MergeDegenerate();
                            foreach (var segment in path) {
                                point = segment.StartPoint;
                                if (ArcShape3.ExtractZ(ref point, 868, 773) < ArcShape3.ExtractZ(ref origin, 687, 718)) {
                                    segment.SetStartCoordinate(ArcShape3.ExtractZ(ref origin, 998, 903));
                                }

                                point = segment.EndPoint;
                                if (ArcShape3.ExtractZ(ref point, 1000, 905) < ArcShape3.ExtractZ(ref origin, 119, 22)) {
                                    segment.SetEndCoordinate(ArcShape3.ExtractZ(ref origin, 317, 348));
                                }
                            }
                        }
                    }

                    // Keeps only paths with at least two segments whose last end lies within
                    // CurveMath.Tolerance of their first start. Shorter paths and paths that do
                    // not close are removed, with j-- compensating for the removal.
                    for (int i = 0; i < groups.Count; i++) {
                        for (int j = 0; j < groups[i].Count; j++) {
                            if (groups[i][j].Count < 2) {
                                groups[i].RemoveAt(j--);
                            } else if (PointMath.Distance(groups[i][j].GetFirst().StartPoint, groups[i][j].GetLast().EndPoint) > CurveMath.Tolerance) {
                                groups[i].RemoveAt(j--);
                            }
                        }
                    }

                    grid.AddGroups(groups);
                    // The open path still being built when sampling ended is stored only if it has
                    // segments.
                    if (currentPath.Count > 0) {
                        grid.AddPoint(currentPath);
                    }

                    // Empty paths left in the cached point groups are removed after each curve.
                    // The index is stepped back after each removal.
                    foreach (var pointGroup in nestedElements) {
                        for (int i = 0; i < pointGroup.Count; i++) {
                            List<SegmentPath> paths = pointGroup[i];
                            for (int j = 0; j < paths.Count; j++) {
                                if (paths[j].Count == 0) {
                                    paths.RemoveAt(j--);
                                }
                            }
                        }
                    }
                }

                // Per-cell data is released once all of this layer's curves are done, before the
                // next grid is processed.
                grid.ClearCellData();
            }

            // All layers are finished. The busy and changed flags are cleared, and the pages get a
            // refresh without a status message.
            IsBusy2 = false;
            HasChanged = false;
            Stroke.Pages().RequestSilentRefresh();
        }
    }
}
