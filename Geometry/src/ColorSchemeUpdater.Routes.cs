/*
 * Generates layered toolpaths over each voxel grid by probing a surface along concentric rings.
 * For every grid in segments, BuildRoutes resets the grid and caches its cell size, column and row
 * counts and cell lists into fields. It then builds rings around origin and, for each ring point,
 * casts vertical rays from the cutter's contact points through the mesh faces in the matching cell
 * to find a height. Those heights become Arc2 segments in SegmentPath lists, with corner moves
 * inserted for large height jumps. Each ring's groups are then raised by lastValue, clamped to
 * origin.Z and scanned for the lowest Z into cornerRadius. isBusy is held true across the run, and
 * throttled progress refreshes are sent while it works.
 */
namespace Geometry {
public partial class ColorSchemeUpdater : SketchElement {
    private void BuildRoutes() {
        int lastTick;
        int interval;
        // lastTick and interval throttle progress updates: a refresh is only sent once more than
        // 100 ticks have passed since the last one.
        lastTick = TerrainRenderer.ReadTickCount(1005, 959);

        interval = 100;
        this.isBusy = true;
        // The profile is built before the zero check, so a zero diameter still goes through
        // BuildProfile before the message is shown and the method returns.
        cutter.BuildProfile(cutter.Diameter);
        if (cutter.Diameter == 0) {
            Arc2.ShowMessage(StringDecoder.DecodeString3(1419167293), 364, 303);
            return;
        }

        // Reset once before all grids, so the Math.Min calls further down leave the lowest arc
        // endpoint Z across every grid and ring.
        cornerRadius = double.MaxValue;
        double diameter;
        diameter = cutter.Diameter;

        double maxStep;
        // Height changes larger than twice the cutter diameter are split into separate horizontal
        // and vertical moves. For example, a diameter of 3 gives a limit of 6.
        maxStep = diameter * 2;
        foreach (VoxelGrid grid in segments) {
            Stroke.GetPageManager().RequestNamedRefresh(SyntaxColorizer.JoinFour(StringDecoder.DecryptString(65597359), Label, StringDecoder.DecodeString2(673209407), Localizer.ResourceLookup.Get(StringDecoder.DecodeString2(673209583)), 718, 698));
            DelayHelper.Sleep(250);

            // Clears the grid's earlier fragments, blocks and sections, then refills the sections
            // from segments2 so the layout below starts from the current input.
            grid.ClearFragmentsAndGroups();
            double layoutAngle;
            layoutAngle = angle;
            grid.SetTolerance(this.baseZ);
            grid.SetTolerance(ArcShape3.ExtractZ(ref origin, 464, 433));
            grid.GetBlocks().Clear();
            grid.GetSections().Clear();

            grid.GetSections().AddRange(segments2);
            // ComputeLayout returns the angle that is passed to CurveMath.CreateCircle for every
            // ring of this grid.
            layoutAngle = grid.ComputeLayout(diameter, layoutAngle, drawMode);
            System.Windows.Rect bounds;
            bounds = grid.GetBounds2D();
            System.Windows.Rect scaledBounds;
            scaledBounds = grid.GetBounds2D();
            TableParser.ScaleOrInflateRect(ref scaledBounds, Interpolator.Max(diameter, MeshBuilder.AbsoluteValue(this.gap, 400, 394), 976, 990), Interpolator.Max(diameter, MeshBuilder.AbsoluteValue(this.gap, 396, 406), 105, 103), 579, 543);
            System.Windows.Media.Media3D.Rect3D volume;
            volume = grid.GetBounds3D();
            // The cell size and the column and row counts are copied into fields here. The
            // ray-casting loop turns contact coordinates into cell indices with them.
            minValue = grid.GetCellSize();
            startIndex = grid.GetColumnCount();
            endIndex = grid.GetRowCount();
            edgeGrid = grid.GetCellLists();
            gridVertices = grid.GetPointGroups();
            grid.SetBaseColor(FillColor);
            grid.ClearFragmentsAndGroups();
            Stroke.GetPageManager().RequestNamedRefresh(SyntaxColorizer.JoinFour(StringDecoder.DecodeString2(673209540), Label, StringDecoder.ResolveString2(2082973780), Localizer.ResourceLookup.Get(StringDecoder.ResolveString2(2082973770)), 384, 500));

            SegmentPath path;
            path = null;
            System.Windows.Media.Media3D.Point3D previous;
            // Seeds previous with an XY read from the grid bounds and a Z built from the volume
            // plus one. The first step compares against this height.
            previous = new System.Windows.Media.Media3D.Point3D(ViewItem.ReadRectEdge(ref bounds, 765, 644), ViewItem.ReadRectEdge(ref bounds, 19, 105), MeshBuilder.GetDepth(ref volume, 817, 839) + StateChangedEventArgs.GetDepth(ref volume, 459, 473) + 1);
            System.Windows.Media.Media3D.Point3D hit;
            hit = new System.Windows.Media.Media3D.Point3D();
            double px;
            px = 0;
            double py;
            py = 0;
            double limit;
            // The outer ring radius is bounded by half of radius or lift, plus gap.
            limit = Interpolator.Max(radius / 2, this.lift / 2, 28, 18) + this.gap;
            Stroke.GetScene().Reset();

            System.Collections.Generic.List<System.Collections.Generic.List<double[]>> rings;
            rings = new System.Collections.Generic.List<System.Collections.Generic.List<double[]>>();
            double offset;
            // offset grows by depthScale on each pass. With a start of 3, a step of 2 and a limit
            // of 10, rings are made at 3, 5, 7 and 9, and the ring at 10 is excluded by the strict
            // comparison.
            offset = Interpolator.Max(cutter.Diameter / 2, this.markerSize + depthScale - this.gap, 274, 284);
            while (offset < limit) {
                rings.Add(CurveMath.CreateCircle(0, 0, offset, layoutAngle));
                offset += depthScale;
            }

            double processed, total;
            processed = 0;
            total = 0;
            // total counts every ring point, so processed / total * 100 gives the percent shown.
            // For example, 150 of 300 points gives 50.
            foreach (var ring in rings) {
                total += ring.Count;
            } // foreach

            PageManager pageManager = Stroke.GetPageManager();
            pageManager.RequestNamedRefresh(PathHelper.ConcatAll(new string[] { StringDecoder.ResolveString(1296866912), Label, StringDecoder.DecodeString5(1122166558), Localizer.ResourceLookup.Get(StringDecoder.DecodeString4(877434068)), StringDecoder.DecodeString2(673209406) }, 49, 69));
            System.Collections.Generic.List<System.Windows.Media.Media3D.Point3D[]> hits;
            hits = new System.Collections.Generic.List<System.Windows.Media.Media3D.Point3D[]>(1000);

            System.Collections.Generic.List<System.Collections.Generic.List<SegmentPath>> groups;

            foreach (var ring in rings) {
                // Each ring gets its own group list from the grid, and a fresh path is taken
                // before its first point.
                groups = grid.AddGroupList();
                path = grid.AddPoint(path);
                foreach (var ringPoint in ring) {
                    processed++;
                    // When SketchElement.IsInitialized is true, the rest of this ring's points are
                    // skipped, but the per-ring Z adjustments below still run.
                    if (SketchElement.IsInitialized) {
                        break;
                    } // if

                    // The ring point is offset by origin plus half of radius and half of lift,
                    // which gives the probe position in grid coordinates.
                    px = ringPoint[0] + CoordinateReader.ReadX(ref origin, 881, 790) + radius / 2;
                    py = ringPoint[1] + MainWindow.ReadPointY(ref origin, 135, 169) + this.lift / 2;
                    bool found;
                    found = false;

                    System.Collections.Generic.List<System.Windows.Media.Media3D.Point3D> contacts;
                    contacts = cutter.TransformPoints(new System.Windows.Media.Media3D.Point3D(px, py, 0));
                    System.Windows.Media.Media3D.Point3D target;
                    target = hit;
                    // hits is cleared per ring point. hit is reset to this XY at the last height,
                    // because IntersectRay writes into it by ref.
                    hits.Clear();
                    hit = new System.Windows.Media.Media3D.Point3D(px, py, ArcShape3.ExtractZ(ref previous, 938, 971));

                    foreach (var candidate in contacts) {
                        System.Windows.Media.Media3D.Point3D contact;
                        contact = candidate;
                        System.Windows.Media.Media3D.Point3D rayStart;
                        // The ray runs from 10 above the grid top to 10 below its origin Z, so any
                        // face within the grid's height is crossed.
                        rayStart = new System.Windows.Media.Media3D.Point3D(CoordinateReader.ReadX(ref contact, 1014, 913), MainWindow.ReadPointY(ref contact, 823, 793), grid.GetOriginZ() + grid.GetSizeZ() + 10);
                        System.Windows.Media.Media3D.Point3D rayEnd;
                        rayEnd = new System.Windows.Media.Media3D.Point3D(CoordinateReader.ReadX(ref contact, 481, 390), MainWindow.ReadPointY(ref contact, 4, 42), grid.GetOriginZ() - 10);
                        int firstColumn;
                        // The range covers at most one cell. For example, a contact X of 12.5 with
                        // a left edge of 10 and a cell size of 1 gives column 2, so the loop runs
                        // over column 2 only.
                        firstColumn = ElementEventArgs.Maximum(0, (int)((CoordinateReader.ReadX(ref contact, 903, 992) - ViewItem.ReadRectEdge(ref bounds, 720, 681)) / minValue), 331, 373);
                        int firstRow;
                        firstRow = ElementEventArgs.Maximum(0, (int)((MainWindow.ReadPointY(ref contact, 530, 572) - FolderNode.ReadRectEdge(ref bounds, 263, 324)) / minValue), 621, 595);
                        int lastColumn;
                        lastColumn = RecordListParser.Smallest(startIndex, firstColumn + 1, 696, 734);
                        int lastRow;
                        lastRow = RecordListParser.Smallest(endIndex, firstRow + 1, 434, 468);

                        // allMasked is true only when every cell in the range has its mask set. In
                        // that case scanning stops for this contact as soon as one hit exists.
                        bool allMasked;
                        allMasked = true;
                        for (int column = firstColumn; column < lastColumn; column++) {
                            for (int row = firstRow; row < lastRow; row++) {
                                if (!grid.GetCellMask()[column][row]) {
                                    allMasked = false;
                                    break;
                                } // if
                            }
                        }

                        bool done;
                        done = false;
                        for (int column = firstColumn; column < lastColumn && !done; column++) {
                            for (int row = firstRow; row < lastRow; row++) {
                                if (edgeGrid[column] != null && edgeGrid[column][row] != null) {
                                    System.Windows.Media.Media3D.Point3D best;
                                    best = default(System.Windows.Media.Media3D.Point3D);
                                    bool hasBest;
                                    hasBest = false;

                                    // Every face in the cell is tested, and best keeps the
                                    // intersection with the highest Z. In a masked cell the loop
                                    // stops after the first face that is hit.
                                    foreach (MeshFace face in edgeGrid[column][row]) {
                                        System.Windows.Rect faceBounds;
                                        faceBounds = face.Bounds2D;
                                        // A contact lying exactly on any edge of a face's 2D
                                        // bounds is skipped for that face. Only contacts strictly
                                        // inside reach the ray test.
                                        if (CoordinateReader.ReadX(ref contact, 397, 490) == FolderNode.ReadRectEdge(ref faceBounds, 829, 895)) {
                                            continue;
                                        } // if

                                        if (CoordinateReader.ReadX(ref contact, 236, 139) == RenderBatch.GetRightEdge(ref faceBounds, 200, 135)) {
                                            continue;
                                        } // if

                                        if (MainWindow.ReadPointY(ref contact, 553, 519) == ScriptHost2.ReadRectEdge(ref faceBounds, 638, 585)) {
                                            continue;
                                        } // if

                                        if (MainWindow.ReadPointY(ref contact, 449, 495) == ViewItem.ReadRectEdge(ref faceBounds, 579, 569)) {
                                            continue;
                                        } // if

                                        System.Windows.Rect testBounds;
                                        testBounds = face.Bounds2D;
                                        if (!SelectionWindow.RectContains(ref testBounds, CoordinateReader.ReadX(ref contact, 61, 90), MainWindow.ReadPointY(ref contact, 892, 850), 112, 88)) {
                                            continue;
                                        } // if

                                        if (!face.IntersectRay(rayStart, rayEnd, ref hit)) {
                                            continue;
                                        } // if

                                        if (!hasBest || ArcShape3.ExtractZ(ref best, 1000, 905) < ArcShape3.ExtractZ(ref hit, 542, 639)) {
                                            best = hit;
                                        } // if

                                        hasBest = true;
                                        if (grid.GetCellMask()[column][row]) {
                                            break;
                                        } // if
                                    } // foreach

                                    if (hasBest) {
                                        // Each stored pair holds the cutter contact point and the
                                        // highest surface point found under it.
                                        hits.Add(new System.Windows.Media.Media3D.Point3D[] { contact, best });
                                    } // if
                                } // if

                                // Progress is reported here inside the cell loop, and DoEvents
                                // processes pending UI events before the tick mark is reset.
                                if (TerrainRenderer.ReadTickCount(584, 538) - lastTick > interval) {
                                    PageManager progressManager = Stroke.GetPageManager();
                                    progressManager.RequestNamedRefresh(ShapeChain.JoinParts(new object[] { StringDecoder.ResolveString(1296866912), Label, StringDecoder.DecodeString5(1122166558), Localizer.ResourceLookup.Get(StringDecoder.DecodeString4(877434068)), StringDecoder.DecodeString2(673209586), (int)(processed / total * 100), StringDecoder.ResolveString3(1195819574) }, 971, 930));

                                    BoundsMath.DoEvents();
                                    lastTick = TerrainRenderer.ReadTickCount(936, 1018);
                                } // if

                                if (allMasked && hits.Count > 0) {
                                    done = true;
                                    break;
                                } // if
                            }
                        }
                    }

                    // The first pair starts the choice. A later pair with a higher surface Z
                    // replaces it unless its contact also sits higher and rose more than the
                    // surface did. For example, with target Z 5 and contact Z 1, a pair with
                    // surface 7 and contact 2 is taken (rise 1 ≤ 2), but one with surface 7 and
                    // contact 4 is not (rise 3 > 2).
                    if (hits.Count > 0) {
                        found = true;
                        System.Windows.Media.Media3D.Point3D bestContact;
                        bestContact = hits[0][0];
                        target = new System.Windows.Media.Media3D.Point3D(px, py, ArcShape3.ExtractZ(ref hits[0][1], 945, 976));
                        for (int index = 1; index < hits.Count; index++) {
                            if (ArcShape3.ExtractZ(ref hits[index][1], 244, 149) > ArcShape3.ExtractZ(ref target, 935, 966)) {
                                if (ArcShape3.ExtractZ(ref hits[index][0], 57, 88) > ArcShape3.ExtractZ(ref bestContact, 781, 876)) {
                                    if (ArcShape3.ExtractZ(ref hits[index][0], 962, 931) - ArcShape3.ExtractZ(ref bestContact, 268, 365) <= ArcShape3.ExtractZ(ref hits[index][1], 182, 215) - ArcShape3.ExtractZ(ref target, 907, 1002)) {
                                        target = new System.Windows.Media.Media3D.Point3D(px, py, ArcShape3.ExtractZ(ref hits[index][1], 714, 683));
                                        bestContact = hits[index][0];
                                    } // if
                                } else {
                                    target = new System.Windows.Media.Media3D.Point3D(px, py, ArcShape3.ExtractZ(ref hits[index][1], 584, 553));
                                    bestContact = hits[index][0];
                                } // if
                            } // if
                        }
                    } // if

                    // When nothing was hit and closed is set, the point is still used at origin's
                    // height instead of being dropped.
                    if (!found && this.closed) {
                        target = new System.Windows.Media.Media3D.Point3D(px, py, ArcShape3.ExtractZ(ref origin, 704, 673));
                        found = true;
                    } // if

                    // A missed point ends the current path, and a new one is started only if the
                    // old one already has segments. previous is left unchanged in this case.
                    if (!found) {
                        if (path.Count > 0) {
                            path = grid.AddPoint(path);
                        } // if

                        continue;
                    } // if

                    if (path.Count == 0) {
                        // The first point of a path becomes a zero-length segment, which anchors
                        // the path at target.
                        path.Add(new Arc2(target, target, null));
                    } else if (MeshBuilder.AbsoluteValue(ArcShape3.ExtractZ(ref previous, 644, 741) - ArcShape3.ExtractZ(ref target, 889, 792), 865, 891) > maxStep) {
                        // When descending, the route moves across at the old height and then
                        // drops. For example, from Z 10 to Z 2 with a limit of 6, it goes through
                        // (target X, target Y, 10).
                        if (ArcShape3.ExtractZ(ref previous, 981, 948) > ArcShape3.ExtractZ(ref target, 712, 681)) {
                            System.Windows.Media.Media3D.Point3D corner;
                            corner = new System.Windows.Media.Media3D.Point3D(CoordinateReader.ReadX(ref target, 330, 301), MainWindow.ReadPointY(ref target, 646, 680), ArcShape3.ExtractZ(ref previous, 1011, 914));
                            path.Add(new Arc2(previous, corner, null));
                            path.Add(new Arc2(corner, target, null));
                        } else if (ArcShape3.ExtractZ(ref previous, 222, 191) < ArcShape3.ExtractZ(ref target, 852, 821)) {
                            // When rising, the route climbs straight up at the old XY before
                            // moving across to target.
                            path.Add(new Arc2(previous, new System.Windows.Media.Media3D.Point3D(CoordinateReader.ReadX(ref previous, 744, 655), MainWindow.ReadPointY(ref previous, 434, 412), ArcShape3.ExtractZ(ref target, 431, 462)), null));
                            path.Add(new Arc2(new System.Windows.Media.Media3D.Point3D(CoordinateReader.ReadX(ref previous, 580, 547), MainWindow.ReadPointY(ref previous, 877, 835), ArcShape3.ExtractZ(ref target, 121, 24)), target, null));
                        } // if
                    } else {
                        path.Add(new Arc2(previous, target, null));
                    } // if

                    previous = target;
                }

                // When lastValue is positive, every start and end Z in this ring's groups is
                // raised by it. Arc centers are raised too, except on straight segments.
                if (lastValue > 0) {
                    foreach (var group in groups) {
                        foreach (var segmentPath in group) {
                            foreach (Arc2 arc in segmentPath) {
                                System.Windows.Media.Media3D.Point3D point;
                                point = arc.StartPoint;
                                arc.SetStartCoordinate(ArcShape3.ExtractZ(ref point, 711, 678) + lastValue);
                                point = arc.EndPoint;
                                arc.SetEndCoordinate(ArcShape3.ExtractZ(ref point, 504, 409) + lastValue);
                                if (arc.IsStraight) {
                                    continue;
                                } // if

                                point = arc.CenterPoint;
                                arc.SetCenterCoordinate(ArcShape3.ExtractZ(ref point, 486, 391) + lastValue);
                            } // foreach
                        }
                    }
                } // if

                // Any start or end point below origin.Z is lifted to origin.Z, so no segment goes
                // lower than origin.
                foreach (var group in groups) {
                    foreach (var segmentPath in group) {
                        foreach (Arc2 arc in segmentPath) {
                            System.Windows.Media.Media3D.Point3D point;
                            point = arc.StartPoint;
                            if (point.Z < origin.Z) {
                                arc.SetStartCoordinate(origin.Z);
                            } // if

                            point = arc.EndPoint;
                            if (point.Z < origin.Z) {
                                arc.SetEndCoordinate(origin.Z);
                            } // if
                        } // foreach
                    }
                }

                foreach (var group in groups) {
                    foreach (var segmentPath in group) {
                        foreach (Arc2 arc in segmentPath) {
                            cornerRadius = System.Math.Min(cornerRadius, arc.StartPoint.Z);
                            cornerRadius = System.Math.Min(cornerRadius, arc.EndPoint.Z);
                        } // foreach
                    }
                }

                grid.AddGroups(groups);
                // A path that still has segments at the end of the ring is handed to the grid.
                if (path.Count > 0) {
                    grid.AddPoint(path);
                } // if
            }

            foreach (var vertexGroup in gridVertices) {
                for (int groupIndex = 0; groupIndex < vertexGroup.Count; groupIndex++) {
                    System.Collections.Generic.List<SegmentPath> paths;
                    paths = vertexGroup[groupIndex];
                    for (int pathIndex = 0; pathIndex < paths.Count; pathIndex++) {
                        if (paths[pathIndex].Count == 0) {
                            // Empty paths are removed. Decrementing pathIndex after RemoveAt makes
                            // the next pass check the element that shifted into that slot.
                            paths.RemoveAt(pathIndex--);
                        } // if
                    }
                }
            }

            grid.ClearCellData();
        } // foreach

        // The busy flag is only cleared here after a full run, and dirty is cleared along with it
        // before the final silent refresh.
        this.isBusy = false;
        dirty = false;
        Stroke.GetPageManager().RequestSilentRefresh();
    }
}
}
