/*
 * Builds toolpath rows for each voxel grid by raster scanning. At every sample point on a row, the
 * tool's contact points are ray cast down onto the mesh faces stored per grid cell, and the
 * highest acceptable surface hit becomes the next path point. Rows run along X and are spaced
 * Depth3 apart in Y; after a large Z jump the X step drops to a fine step, and it returns to the
 * coarse step later. Each finished row is linked into connected paths with approach, lift, travel
 * and lower moves, optionally reversed for alternating direction, raised by Angle and floored at
 * origin Z, then stored in the grid. The grid's cell size, counts, per-cell face lists and edge
 * groups are copied into builder fields at the start of each grid, and the scan reads them from
 * there.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ToolpathBuilder : SketchElement
    {
        /// <summary>
        /// Runs the whole pass synchronously and processes pending events through
        /// BoundsMath.ProcessEvents whenever progress is reported. isBusy and isDirty are cleared
        /// only after every grid has been processed.
        /// </summary>
        private void BuildContours()
        {
            // lastTick and tickInterval throttle progress messages, so a refresh is sent only when
            // more than 100 ticks have passed since the last one.
            int lastTick = TerrainRenderer.ReadTickCount(559, 637);
            int tickInterval = 100;

            isBusy = true;
            // Diameter is read only after BuildProfile has run. A zero diameter stops the pass
            // with a message before any grid is touched.
            currentTool.BuildProfile(50d);
            if (currentTool.Diameter == 0d)
            {
                Arc2.ShowMessage(StringDecoder.ResolveString3(1195819566), 748, 687);
                return;
            }

            // If any layer reports ShapeKind.Mesh, the whole call goes to BuildModel(false) and no
            // raster scan is done.
            foreach (Shape2 shape in Layers)
            {
                if (shape.Layout() == ShapeKind.Mesh)
                {
                    BuildModel(false);
                    return;
                }
            }

            double diameter = currentTool.Diameter;
            // A Z change between consecutive path points larger than twice the tool diameter
            // counts as a jump; for example, diameter 6 gives a limit of 12.
            double jumpLimit = diameter * 2d;

            // Each grid is processed on its own, and the builder fields cellSize, columns, minRow,
            // cellSegments and Edges are overwritten for each grid.
            foreach (VoxelGrid grid in Layers2)
            {
                Stroke.GetPageManager().RequestNamedRefresh(SyntaxColorizer.JoinFour(StringDecoder.DecryptString(65597359), Label, StringDecoder.DecodeString2(673209407), Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209583)), 862, 810));

                grid.SetDrawOutline(true);
                DelayHelper.Pause(250);
                double step = Speed;
                grid.SetTolerance(ArcShape3.ExtractZ(ref origin, 324, 293));

                // Blocks and sections are cleared and the sections are refilled from Layers, so
                // ComputeLayout works on the current layers only. Its result replaces Speed as the
                // coarse X step for this grid.
                grid.GetBlocks().Clear();
                grid.GetSections().Clear();
                grid.GetSections().AddRange(Layers);
                step = grid.ComputeLayout(diameter, step, Corner);

                Rect bounds = grid.GetBounds2D();
                Rect probeBounds = grid.GetBounds2D();
                // probeBounds is the grid's 2D bounds passed through ScaleOrInflateRect with two
                // amounts: the larger of the diameter and |Tolerance|, and the larger of the
                // diameter and |Feed|. Sample points outside it are never ray cast.
                TableParser.ScaleOrInflateRect(ref probeBounds, Interpolator.Max(diameter, MeshBuilder.AbsoluteValue(Tolerance, 926, 900), 244, 250), Interpolator.Max(diameter, MeshBuilder.AbsoluteValue(Feed, 39, 61), 673, 687), 519, 603);

                Rect3D bounds3D = grid.GetBounds3D();
                // These grid values drive the cell lookup in the scan: a contact maps to the
                // column (x minus bounds edge) / cellSize truncated, and to a row the same way.
                cellSize = grid.GetCellSize();
                columns = grid.GetColumnCount();
                minRow = grid.GetRowCount();
                cellSegments = grid.GetCellLists();

                // Edges holds the grid's point groups, and empty paths in it are pruned after the
                // last row.
                Edges = grid.GetPointGroups();
                grid.SetBaseColor(FillColor);
                grid.ClearFragmentsAndGroups();

                // The scan area is the Width by Height rectangle at origin, widened by Tolerance
                // on both X sides and by Feed on both Y sides. For example, origin X 0, Width 100
                // and Tolerance 2 give left -2 and width 104.
                double left = CoordinateReader.ReadX(ref origin, 1001, 910) - Tolerance;
                double top = MainWindow.ReadPointY(ref origin, 68, 106) - Feed;
                double width = Width + 2d * Tolerance;
                double height = Height + 2d * Feed;
                Stroke.GetPageManager().RequestNamedRefresh(SyntaxColorizer.JoinFour(StringDecoder.DecodeString3(1419167264), Label, StringDecoder.DecryptString(65597276), Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597277)), 7, 115));

                SegmentPath path = null;
                // previous is the last accepted path point. It is seeded from a corner edge of
                // bounds and from depths read off bounds3D plus 1. It is reset only per grid, not
                // between rows.
                Point3D previous = new Point3D(ViewItem.ReadRectEdge(ref bounds, 34, 91), ViewItem.ReadRectEdge(ref bounds, 415, 485), MeshBuilder.GetDepth(ref bounds3D, 941, 987) + StateChangedEventArgs.GetDepth(ref bounds3D, 1013, 999) + 1d);

                // hitPoint receives each ray intersection. target starts from it but is used only
                // when a hit sets found.
                Point3D hitPoint = default(Point3D);
                double scanX = 0d;
                double scanY = 0d;

                // Mirrored mode scans the full margin rectangle. Otherwise each limit combines the
                // margin edge with the matching edge of the grid's bounds through Interpolator.Max
                // and PanelExtensions.Atan2OrMin.
                double startX = IsMirrored ? left : Interpolator.Max(left, ViewItem.ReadRectEdge(ref bounds, 163, 218), 334, 320);
                double startY = IsMirrored ? top : Interpolator.Max(top, FolderNode.ReadRectEdge(ref bounds, 898, 961), 751, 737);
                double endX = IsMirrored ? left + width : PanelExtensions.Atan2OrMin(left + width, RenderBatch.GetRightEdge(ref bounds, 156, 211), 89, 85);
                double endY = IsMirrored ? top + height : PanelExtensions.Atan2OrMin(top + height, ViewItem.ReadRectEdge(ref bounds, 686, 724), 780, 768);

                bool reverseRow = false;
                double stepX = step;
                // fineStep is one hundredth of the coarse step; for example, step 1 gives fineStep
                // 0.01. fineRemaining counts down from fineSteps while in fine mode.
                double fineSteps = 200d;
                double fineStep = step / 100d;
                double fineRemaining = fineSteps;
                List<Point3D[]> hits = new List<Point3D[]>(1000);

                double rowsDone = 0d;
                // Progress is rowsDone / rowsTotal * 100, and rowsDone grows by Depth3 at the
                // start of each row. For example, a span of 50 with Depth3 5 reports 10 percent
                // during the first row.
                double rowsTotal = endY - startY;
                Stroke.GetPageManager().RequestNamedRefresh(PathHelper.Concat(new string[]
                {
                    StringDecoder.DecodeString2(673209540),
                    Label,
                    StringDecoder.DecryptString(65597276),
                    Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866919)),
                    StringDecoder.Decode(1825513694)
                }, 228, 144));

                scanY = startY;
                // Rows advance in Y by Depth3 until they pass endY. SketchElement.IsInitialized
                // turning true ends both loops early.
                while (scanY <= endY && !SketchElement.IsInitialized)
                {
                    // Each row gets a fresh group list from the grid. AddPoint is called with the
                    // current path, and its result becomes the path this row appends to.
                    List<List<SegmentPath>> groups = grid.AddGroupList();
                    path = grid.AddPoint(path);
                    rowsDone += Depth3;

                    scanX = startX;
                    while (scanX <= endX && !SketchElement.IsInitialized)
                    {
                        // Only points inside probeBounds are ray cast. All other points are
                        // treated as misses.
                        bool inside = Connector.RectContains(ref probeBounds, new Point(scanX, scanY), 244, 131);
                        bool found = false;
                        Point3D target = hitPoint;
                        hits.Clear();

                        if (inside)
                        {
                            // The tool turns the sample point into contact points. Each contact is
                            // tested separately against the faces of the cell under it.
                            List<Point3D> contacts = currentTool.TransformPoints(new Point3D(scanX, scanY, 0d));
                            hitPoint = new Point3D(scanX, scanY, ArcShape3.ExtractZ(ref previous, 846, 815));

                            foreach (Point3D contactPoint in contacts)
                            {
                                Point3D contact = contactPoint;
                                // The ray runs straight down, from Pitch above origin Z to origin
                                // Z, at the contact's X and Y.
                                Point3D rayStart = new Point3D(CoordinateReader.ReadX(ref contact, 641, 742), MainWindow.ReadPointY(ref contact, 383, 337), ArcShape3.ExtractZ(ref origin, 956, 989) + Pitch);
                                Point3D rayEnd = new Point3D(CoordinateReader.ReadX(ref contact, 191, 216), MainWindow.ReadPointY(ref contact, 454, 488), ArcShape3.ExtractZ(ref origin, 944, 977));

                                // The start indices are clamped at 0, and the end indices are
                                // capped at columns and minRow. The loops therefore cover at most
                                // one cell, and none when the contact lies past the last column or
                                // row. For example, cellSize 2, edge 0 and contact X 7 give column
                                // 3 only.
                                int firstColumn = ElementEventArgs.Maximum(0, (int)((CoordinateReader.ReadX(ref contact, 563, 596) - ViewItem.ReadRectEdge(ref bounds, 591, 566)) / cellSize), 416, 414);
                                int firstRow = ElementEventArgs.Maximum(0, (int)((MainWindow.ReadPointY(ref contact, 531, 573) - FolderNode.ReadRectEdge(ref bounds, 957, 1022)) / cellSize), 183, 137);
                                int lastColumn = RecordListParser.Smallest(columns, firstColumn + 1, 736, 646);
                                int lastRow = RecordListParser.Smallest(minRow, firstRow + 1, 881, 791);

                                // allFilled is true when the mask marks the cell. Together with at
                                // least one hit, it ends the cell loops early.
                                bool allFilled = true;
                                for (int cellColumn = firstColumn; cellColumn < lastColumn; cellColumn++)
                                {
                                    for (int cellRow = firstRow; cellRow < lastRow; cellRow++)
                                    {
                                        if (!grid.GetCellMask()[cellColumn][cellRow])
                                        {
                                            allFilled = false;
                                            break;
                                        }
                                    }
                                }

                                for (int cellColumn = firstColumn; cellColumn < lastColumn; cellColumn++)
                                {
                                    for (int cellRow = firstRow; cellRow < lastRow; cellRow++)
                                    {
                                        // Cells with no face list add no hit.
                                        if (cellSegments[cellColumn] != null && cellSegments[cellColumn][cellRow] != null)
                                        {
                                            Point3D highest = default(Point3D);
                                            bool hit = false;
                                            foreach (MeshFace face in cellSegments[cellColumn][cellRow])
                                            {
                                                Rect faceBounds = face.Bounds2D;
                                                // A contact lying exactly on an edge value of the
                                                // face's 2D bounds is skipped for that face. A
                                                // contact outside those bounds is skipped next.
                                                if (CoordinateReader.ReadX(ref contact, 753, 662) == FolderNode.ReadRectEdge(ref faceBounds, 649, 715)) continue;
                                                if (CoordinateReader.ReadX(ref contact, 1014, 913) == RenderBatch.GetRightEdge(ref faceBounds, 911, 960)) continue;
                                                if (MainWindow.ReadPointY(ref contact, 365, 323) == faceBounds.Top) continue;
                                                if (MainWindow.ReadPointY(ref contact, 884, 858) == ViewItem.ReadRectEdge(ref faceBounds, 816, 842)) continue;

                                                Rect testBounds = face.Bounds2D;
                                                if (!SelectionWindow.RectContains(ref testBounds, CoordinateReader.ReadX(ref contact, 972, 939), MainWindow.ReadPointY(ref contact, 683, 645), 255, 215)) continue;
                                                // IntersectRay writes the hit into hitPoint. Among
                                                // the cell's faces, the hit with the greatest Z is
                                                // kept, and in a masked cell the first hit ends the
                                                // face loop.
                                                if (!face.IntersectRay(rayStart, rayEnd, ref hitPoint)) continue;

                                                if (!hit || ArcShape3.ExtractZ(ref highest, 469, 436) < ArcShape3.ExtractZ(ref hitPoint, 62, 95))
                                                {
                                                    highest = hitPoint;
                                                }
                                                hit = true;
                                                if (grid.GetCellMask()[cellColumn][cellRow]) break;
                                            }
                                            if (hit)
                                            {
                                                hits.Add(new Point3D[] { contact, highest });
                                            }
                                        }

                                        // Progress is reported at most once per tickInterval, and
                                        // pending events are processed at the same time.
                                        if (TerrainRenderer.ReadTickCount(82, 0) - lastTick > tickInterval)
                                        {
                                            Stroke.GetPageManager().RequestNamedRefresh(ShapeChain.JoinParts(new object[]
                                            {
                                                StringDecoder.ResolveString3(1195819721),
                                                Label,
                                                StringDecoder.ResolveString(1296866975),
                                                Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513670)),
                                                StringDecoder.ResolveString2(2082973707),
                                                (int)(rowsDone / rowsTotal * 100d),
                                                StringDecoder.DecodeString(1266591308)
                                            }, 96, 9));
                                            BoundsMath.ProcessEvents();
                                            lastTick = TerrainRenderer.ReadTickCount(45, 127);
                                        }

                                        if (allFilled && hits.Count > 0) break;
                                    }
                                    if (allFilled && hits.Count > 0) break;
                                }
                            }

                            // Each hit pairs a contact point with its surface point, and the first
                            // pair seeds target. A later pair replaces it only if its surface Z is
                            // higher and its contact Z rose no more than its surface Z did. For
                            // example, with target Z 5 and contact Z 0, a hit at surface 7 with
                            // contact 1 is taken (1 <= 2), but one with contact 3 is not.
                            if (hits.Count > 0)
                            {
                                found = true;
                                Point3D bestContact = hits[0][0];
                                target = new Point3D(scanX, scanY, ArcShape3.ExtractZ(ref hits[0][1], 728, 697));
                                for (int index = 1; index < hits.Count; index++)
                                {
                                    if (ArcShape3.ExtractZ(ref hits[index][1], 697, 728) > ArcShape3.ExtractZ(ref target, 360, 265))
                                    {
                                        if (!(ArcShape3.ExtractZ(ref hits[index][0], 708, 677) > ArcShape3.ExtractZ(ref bestContact, 74, 43))
                                            || ArcShape3.ExtractZ(ref hits[index][0], 866, 771) - ArcShape3.ExtractZ(ref bestContact, 985, 952) <= ArcShape3.ExtractZ(ref hits[index][1], 1021, 924) - ArcShape3.ExtractZ(ref target, 449, 416))
                                        {
                                            target = new Point3D(scanX, scanY, ArcShape3.ExtractZ(ref hits[index][1], 596, 565));
                                            bestContact = hits[index][0];
                                        }
                                    }
                                }
                            }
                        }

                        // A miss closes a non-empty path through grid.AddPoint, so the next hit
                        // starts a new path. It also drops back to the coarse step.
                        if (!found)
                        {
                            if (path.Count > 0)
                            {
                                path = grid.AddPoint(path);
                            }
                            stepX = step;
                        }
                        else if (path.Count == 0)
                        {
                            // The first hit of a path is stored as a zero-length segment at target
                            // and becomes previous.
                            path.Add(new Arc2(target, target, null));
                            previous = target;
                        }
                        else if (MeshBuilder.AbsoluteValue(ArcShape3.ExtractZ(ref previous, 366, 271) - ArcShape3.ExtractZ(ref target, 818, 851), 996, 1022) > jumpLimit)
                        {
                            // A jump found at the coarse step is not stored; instead scanX is set
                            // one fine step before previous.X, so after the increment below the
                            // scan resumes at previous.X. For example, previous X 10 and step 1
                            // give samples 10, then 10.01. When already at the fine step, the jump
                            // is stored as a segment.
                            if (stepX != step)
                            {
                                path.Add(new Arc2(previous, target, null));
                                previous = target;
                            }
                            else
                            {
                                stepX = fineStep;
                                scanX = CoordinateReader.ReadX(ref previous, 377, 286) - stepX;
                                fineRemaining = fineSteps;
                            }
                        }
                        else if (ScriptEditorControl.ArePointsEqual(previous, target, 829, 848))
                        {
                            // Points are appended here only when
                            // ScriptEditorControl.ArePointsEqual accepts previous and target;
                            // otherwise the point is dropped and previous stays. fineRemaining is
                            // compared before its decrement, so with fineSteps 200 the coarse step
                            // returns on the 201st pass through this branch.
                            if (stepX == fineStep && fineRemaining-- == 0d)
                            {
                                stepX = step;
                            }
                            path.Add(new Arc2(previous, target, null));
                            previous = target;
                        }

                        // The last step of a row is shortened so a sample lands exactly on the
                        // right margin edge. For example, edge 10, scanX 9.5 and step 1 give scanX
                        // 9, then 10.
                        if (scanX < left + width && scanX + stepX > left + width)
                        {
                            scanX = left + width - stepX;
                        }
                        scanX += stepX;
                    }

                    // Mirrored rows are joined into one path across the full margin width, with
                    // the moves between pieces made at origin Z.
                    if (IsMirrored)
                    {
                        // A row whose only path is the empty current path gets a single straight
                        // segment from left to right at origin Z.
                        if (path.Count == 0 && groups.Count == 1 && groups[0].Count > 0 && ReferenceEquals(groups[0][0], path))
                        {
                            path.Add(new Arc2(new Point3D(left, scanY, ArcShape3.ExtractZ(ref origin, 26, 123)), new Point3D(left + width, scanY, ArcShape3.ExtractZ(ref origin, 602, 571)), null));
                        }
                        else
                        {
                            List<SegmentPath> rowPaths = groups[0];
                            for (int index = 0; index < rowPaths.Count; index++)
                            {
                                // Empty paths are removed, and the index steps back so the
                                // following path is not skipped.
                                if (rowPaths[index].Count == 0)
                                {
                                    rowPaths.RemoveAt(index--);
                                }
                            }

                            if (rowPaths.Count > 0 && rowPaths[0].Count > 0)
                            {
                                Point3D point = rowPaths[0][0].StartPoint;
                                // If the first piece starts right of the left edge, three moves
                                // are prepended: along origin Z to one step before the piece, down
                                // to its Z, then into its start.
                                if (CoordinateReader.ReadX(ref point, 891, 796) > left)
                                {
                                    Point3D leadStart = new Point3D(left, scanY, ArcShape3.ExtractZ(ref origin, 652, 749));
                                    Point3D first = rowPaths[0].GetFirst().StartPoint;
                                    Arc2 approach = new Arc2(leadStart, new Point3D(CoordinateReader.ReadX(ref first, 592, 567) - step, scanY, ArcShape3.ExtractZ(ref origin, 154, 251)), null);
                                    Arc2 drop = new Arc2(approach.EndPoint, new Point3D(CoordinateReader.ReadX(ref first, 985, 958) - step, scanY, ArcShape3.ExtractZ(ref first, 848, 817)), null);
                                    Arc2 entry = new Arc2(drop.EndPoint, rowPaths[0].GetFirst().StartPoint, null);
                                    rowPaths[0].Insert(0, entry);
                                    rowPaths[0].Insert(0, drop);
                                    rowPaths[0].Insert(0, approach);
                                }

                                // Between neighbouring pieces, five moves are appended to the
                                // earlier one: one step forward at its Z, up to origin Z, across
                                // to one step before the next piece, down to that piece's Z, then
                                // into its start.
                                for (int index = 0; index < rowPaths.Count - 1; index++)
                                {
                                    Point3D end = rowPaths[index].GetLast().EndPoint;
                                    Arc2 exit = new Arc2(end, new Point3D(CoordinateReader.ReadX(ref end, 434, 469) + step, scanY, ArcShape3.ExtractZ(ref end, 273, 368)), null);
                                    Point3D exitEnd = exit.EndPoint;
                                    Arc2 lift = new Arc2(exitEnd, new Point3D(CoordinateReader.ReadX(ref exitEnd, 960, 935), MainWindow.ReadPointY(ref exitEnd, 1008, 990), ArcShape3.ExtractZ(ref origin, 882, 787)), null);
                                    Point3D next = rowPaths[index + 1].GetFirst().StartPoint;
                                    Arc2 travel = new Arc2(lift.EndPoint, new Point3D(CoordinateReader.ReadX(ref next, 481, 390) - step, scanY, ArcShape3.ExtractZ(ref origin, 494, 399)), null);
                                    Point3D travelEnd = travel.EndPoint;
                                    Arc2 lower = new Arc2(travelEnd, new Point3D(CoordinateReader.ReadX(ref travelEnd, 370, 277), MainWindow.ReadPointY(ref travelEnd, 827, 789), ArcShape3.ExtractZ(ref next, 852, 821)), null);
                                    Arc2 enter = new Arc2(lower.EndPoint, rowPaths[index + 1].GetFirst().StartPoint, null);
                                    rowPaths[index].Add(exit);
                                    rowPaths[index].Add(lift);
                                    rowPaths[index].Add(travel);
                                    rowPaths[index].Add(lower);
                                    rowPaths[index].Add(enter);
                                }

                                Point3D last = rowPaths[rowPaths.Count - 1].GetLast().EndPoint;
                                // A row ending short of the right edge gets an exit step, a lift
                                // to origin Z and a move to the right edge.
                                if (CoordinateReader.ReadX(ref last, 777, 878) < left + width)
                                {
                                    Arc2 finalExit = new Arc2(last, new Point3D(CoordinateReader.ReadX(ref last, 38, 65) + step, scanY, ArcShape3.ExtractZ(ref last, 520, 617)), null);
                                    Point3D finalExitEnd = finalExit.EndPoint;
                                    Arc2 finalLift = new Arc2(finalExitEnd, new Point3D(CoordinateReader.ReadX(ref finalExitEnd, 45, 74), MainWindow.ReadPointY(ref finalExitEnd, 574, 528), ArcShape3.ExtractZ(ref origin, 147, 242)), null);
                                    Arc2 finalTravel = new Arc2(finalLift.EndPoint, new Point3D(left + width, scanY, ArcShape3.ExtractZ(ref origin, 950, 983)), null);
                                    rowPaths[rowPaths.Count - 1].Add(finalExit);
                                    rowPaths[rowPaths.Count - 1].Add(finalLift);
                                    rowPaths[rowPaths.Count - 1].Add(finalTravel);
                                }
                            }

                            // All pieces are concatenated in order, and the row's list is replaced
                            // by that single path.
                            SegmentPath joined = new SegmentPath();
                            foreach (SegmentPath part in rowPaths)
                            {
                                joined.AddRange(part);
                            }
                            rowPaths.Clear();
                            rowPaths.Add(joined);
                        }
                    }
                    else
                    {
                        // Unmirrored rows keep separate paths but merge neighbours that lie close
                        // together.
                        List<SegmentPath> rowPaths = groups[0];
                        for (int index = 0; index < rowPaths.Count; index++)
                        {
                            if (rowPaths[index].Count == 0)
                            {
                                rowPaths.RemoveAt(index--);
                            }
                        }

                        if (rowPaths.Count > 0 && rowPaths[0].Count > 0)
                        {
                            for (int index = 0; index < rowPaths.Count; index++)
                            {
                                // Two neighbouring paths with a gap of at most 2 * Tolerance are
                                // bridged by a lift to origin Z, a move at origin Z over the next
                                // start and a drop onto it. The next path is appended and removed,
                                // and the index steps back so the merged path is compared with its
                                // new neighbour. For example, Tolerance 0.5 bridges gaps up to 1.
                                if (index < rowPaths.Count - 1 && PointMath.Distance(rowPaths[index].GetLast().EndPoint, rowPaths[index + 1].GetFirst().StartPoint) <= Tolerance * 2d)
                                {
                                    Point3D end = rowPaths[index].GetLast().EndPoint;
                                    rowPaths[index].Add(new Arc2(end, new Point3D(CoordinateReader.ReadX(ref end, 367, 264), MainWindow.ReadPointY(ref end, 663, 697), ArcShape3.ExtractZ(ref origin, 288, 321)), null));
                                    Point3D next = rowPaths[index + 1].GetFirst().StartPoint;
                                    rowPaths[index].Add(new Arc2(rowPaths[index].GetLast().EndPoint, new Point3D(CoordinateReader.ReadX(ref next, 897, 998), MainWindow.ReadPointY(ref next, 606, 624), ArcShape3.ExtractZ(ref origin, 888, 793)), null));
                                    rowPaths[index].Add(new Arc2(rowPaths[index].GetLast().EndPoint, rowPaths[index + 1].GetFirst().StartPoint, null));
                                    rowPaths[index].AddRange(rowPaths[index + 1]);
                                    rowPaths.RemoveAt(index + 1);
                                    index--;
                                }
                                else
                                {
                                    // A path that is not merged forward gets a lead-in from
                                    // Tolerance before its first X and a lead-out to Tolerance
                                    // past its last X, both at the same Y and Z.
                                    Point3D first = rowPaths[index].GetFirst().StartPoint;
                                    rowPaths[index].Insert(0, new Arc2(new Point3D(CoordinateReader.ReadX(ref first, 282, 381) - Tolerance, MainWindow.ReadPointY(ref first, 92, 114), ArcShape3.ExtractZ(ref first, 257, 352)), first, null));
                                    Point3D end = rowPaths[index].GetLast().EndPoint;
                                    rowPaths[index].Add(new Arc2(end, new Point3D(CoordinateReader.ReadX(ref end, 55, 80) + Tolerance, MainWindow.ReadPointY(ref end, 518, 552), end.Z), null));
                                }
                            }
                        }
                    }

                    // reverseRow is false for the first row, so every second row has its segments
                    // and its path order reversed, unless IsFilled2 is set.
                    if (!IsFilled2 && reverseRow)
                    {
                        foreach (List<SegmentPath> group in groups)
                        {
                            foreach (SegmentPath segments in group)
                            {
                                segments.ReverseSegments(true);
                            }
                            group.Reverse();
                        }
                    }

                    // A positive Angle raises both ends of every segment in Z by that amount.
                    if (Angle > 0d)
                    {
                        foreach (List<SegmentPath> group in groups)
                        {
                            foreach (SegmentPath segments in group)
                            {
                                foreach (Arc2 segment in segments)
                                {
                                    segment.SetStartCoordinate(segment.StartPoint.Z + Angle);
                                    segment.SetEndCoordinate(segment.EndPoint.Z + Angle);
                                }
                            }
                        }
                    }

                    foreach (List<SegmentPath> group in groups)
                    {
                        foreach (SegmentPath segments in group)
                        {
                            // After MergeDegenerate, any segment end below origin Z is raised to
                            // origin Z, so no path dips below it.
                            segments.MergeDegenerate();
                            foreach (Arc2 segment in segments)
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

                    // The row's groups go to the grid, and a non-empty open path is passed to
                    // AddPoint again.
                    grid.AddGroups(groups);
                    if (path.Count > 0)
                    {
                        grid.AddPoint(path);
                    }

                    // The row just below the top edge is moved so that the next row lands exactly
                    // on origin.Y + Height. For example, origin Y 0, Height 10 and Depth3 3 give
                    // rows 0, 3, 6, 9, 10.
                    if (scanY < origin.Y + Height && scanY + Depth3 > origin.Y + Height)
                    {
                        scanY = origin.Y + Height - Depth3;
                    }
                    // reverseRow flips on every row and drives the alternating reversal above.
                    reverseRow = !reverseRow;
                    scanY += Depth3;
                }

                // Empty paths left in Edges are pruned in each group list, using the same index
                // step-back as the row cleanup.
                foreach (List<List<SegmentPath>> edgeGroup in Edges)
                {
                    for (int groupIndex = 0; groupIndex < edgeGroup.Count; groupIndex++)
                    {
                        List<SegmentPath> edgeList = edgeGroup[groupIndex];
                        for (int pathIndex = 0; pathIndex < edgeList.Count; pathIndex++)
                        {
                            if (edgeList[pathIndex].Count == 0)
                            {
                                edgeList.RemoveAt(pathIndex--);
                            }
                        }
                    }
                }

                // Per-cell data is cleared once all of this grid's rows are done.
                grid.ClearCellData();
            }

            // The status flags are cleared and a silent refresh is requested only after every grid
            // has been processed.
            isBusy = false;
            isDirty = false;
            Stroke.GetPageManager().RequestSilentRefresh();
        }
    }
}
