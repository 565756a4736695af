/*
 * Turns the surface children of this series into cutter toolpaths, one mesher in segments at a
 * time. For each mesher it loads the children as regions and copies the mesher's cell grid into
 * the shared fields offset, columnCount, rowCount, grid and chunkGroups. It then offsets the
 * surface contours, runs contourBuilder, clips the result and flattens it into point passes. Each
 * point is probed against the grid edges near the cutter to build ArcEdge paths. The strokes are
 * then post-processed and handed back to the mesher. The probing loop depends on the grid fields
 * set earlier in the same mesher iteration.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class Bar3DSeries : Shape3D
    {
        /// <summary>
        /// Needs clipSettings, segments, children and canvas set up before the call; it blocks
        /// until contourBuilder finishes and sends progress text to the document while it works.
        /// </summary>
        private void GenerateToolpath()
        {
            // lastTick and tickInterval space out the progress messages in the probing loop: a
            // message is sent only when more than tickInterval ticks have passed since lastTick.
            int lastTick = Win32Api.Gdi.GetTickCount(984, 964);
            int tickInterval = 100;
            isBusy = true;
            // Configure is given the current diameter before the check below, so the zero test
            // runs against the settings after this call.
            clipSettings.Configure(clipSettings.GetDiameter(), 1d);
            // With a zero diameter there is no cutter to probe with, so a message is shown and
            // nothing is generated for any mesher.
            if (clipSettings.GetDiameter() == 0d)
            {
                ArcShape.ShowMessage(StringDecoder.DecryptString2(687115603), 913, 1021);
                return;
            }

            // Read once and reused for ComputeCutHeight, for the bounds inflation, and as the
            // minimum run length in the eraser pass.
            double diameter = clipSettings.GetDiameter();
            foreach (GridMesher mesher in segments)
            {
                canvas.GetDocument().NotifyNamedChange(PathBuilder.Concat(StringDecoder.DecodeString2(1906432738), name, StringDecoder.DecodeString5(1434660363), Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660357)), 321, 287));
                // Pauses through Throttle.Wait(250) after the status message and before the mesher
                // is rebuilt.
                Throttle.Wait(250);
                mesher.ClearPatches();
                // cutDepth starts at thickness, is replaced by ComputeCutHeight's result, and is
                // later passed to FlattenPath for every contour.
                double cutDepth = thickness;
                // The tolerance is the larger of originZ and origin's Z.
                mesher.Tolerance(Interpolator.Max(originZ, PrintSettings.GetPointZ(ref origin, 571, 520), 504, 438));
                // Solids and regions are reset and refilled from children, so every mesher starts
                // from the same regions.
                mesher.Solids().Clear();
                mesher.Regions().Clear();
                mesher.Regions().AddRange(children);
                cutDepth = mesher.ComputeCutHeight(diameter, cutDepth, alignment2);
                // bounds stays unexpanded; the probing loop measures x and y from its left edge
                // and top to find grid cells.
                Rect bounds = mesher.TotalBounds2D();
                Rect expanded = mesher.TotalBounds2D();
                // Inflated on each axis by the larger of diameter and |centerOffset|; with
                // diameter 6 and centerOffset -8 that is 8 on each side.
                RectOps.Inflate(ref expanded, Interpolator.Max(diameter, DrillToolpath2.Absolute(centerOffset, 529, 524), 220, 146), Interpolator.Max(diameter, DrillToolpath2.Absolute(centerOffset, 334, 339), 121, 55), 559, 595);
                mesher.TotalBounds3D();
                // These fields describe the mesher's grid: offset is the cell size, and
                // grid[column][row] holds the edges of one cell. A column or a cell entry may be
                // null, which the probing loop checks for.
                offset = mesher.CellSize();
                columnCount = mesher.ColumnCount();
                rowCount = mesher.RowCount();
                grid = mesher.CellLists();
                chunkGroups = mesher.SegmentGroups();
                mesher.FillColor(color);
                mesher.ClearPatches();
                canvas.GetDocument().NotifyNamedChange(PathBuilder.Concat(StringDecoder.DecodeString3(1540053436), name, StringDecoder.DecodeString(540082051), Localizer.Creator.Translate(StringDecoder.DecodeString(540082049)), 411, 453));

                // path stays null until AppendSegment assigns it at the start of the first pass;
                // the later code reads path.Count.
                Contour path = null;
                Point3D previous = default(Point3D);
                Point3D current = default(Point3D);
                Box3D probe = new Box3D();
                double x = 0d;
                double y = 0d;
                List<Contour> contours = new List<Contour>();
                // Only children whose Transform is ElementKind.Surface contribute contours, taken
                // from their Points.
                foreach (DrawingItem item in children)
                {
                    if (item.Transform == ElementKind.Surface)
                    {
                        contours.AddRange(MeshExtensions.ToAlternateList(((SurfaceModel)item).Points));
                    }
                }

                foreach (Contour contour in contours)
                {
                    contour.OffsetAll(0d);
                }

                // A non-zero centerOffset offsets outlines and holes by |centerOffset| with
                // opposite calls. If it is negative, outlines go through ProcessSegment and keep
                // Kept(), while holes go through ProcessSegmentReverse and keep Discarded(). A
                // positive offset swaps the two. For example, with -2 each outline becomes
                // ProcessSegment(outline, 2).
                if (centerOffset != 0d)
                {
                    MeshExtensions.ReverseAndSetFlag(contours, enabled);
                    // Top-level groups are taken as outlines and their direct Children as holes;
                    // deeper levels of nesting are not read here.
                    List<ShapeGroup3> groups = BoundsMerger.WrapItems(contours);
                    List<Contour> holes = new List<Contour>();
                    List<Contour> outlines = new List<Contour>();
                    foreach (ShapeGroup3 group in groups)
                    {
                        outlines.Add(group.GetContour());
                        foreach (ShapeGroup3 child in group.Children)
                        {
                            holes.Add(child.GetContour());
                        }
                    }

                    // The source contours are cleared so that only the offset results continue.
                    contours.Clear();
                    foreach (Contour outline in outlines)
                    {
                        if (centerOffset < 0d)
                        {
                            fillBuilder.ProcessSegment(outline, -centerOffset);
                            contours.AddRange(fillBuilder.Kept());
                        }
                        else
                        {
                            fillBuilder.ProcessSegmentReverse(outline, centerOffset);
                            contours.AddRange(fillBuilder.Discarded());
                        }
                    }

                    foreach (Contour hole in holes)
                    {
                        if (centerOffset > 0d)
                        {
                            fillBuilder.ProcessSegment(hole, centerOffset);
                            contours.AddRange(fillBuilder.Kept());
                        }
                        else
                        {
                            fillBuilder.ProcessSegmentReverse(hole, -centerOffset);
                            contours.AddRange(fillBuilder.Discarded());
                        }
                    }
                }

                MeshExtensions.ReverseAndSetFlag(contours, enabled);
                // RunAsync starts the builder, and the loop below pumps events until IsEnabled()
                // returns false. While Shape3D.IsSuspended is set, Flush is called on every turn
                // of the loop.
                contourBuilder.RunAsync(contours, 0d, opacity, true);
                while (contourBuilder.IsEnabled())
                {
                    Diagnostics2.ProcessEvents();
                    if (Shape3D.IsSuspended)
                    {
                        contourBuilder.Flush();
                    }
                }

                // The builder's Discarded() output is what gets clipped and turned into passes.
                List<Contour> clipped = ApplyClipping(contourBuilder.Discarded());
                // These drive the progress percentage: with 200 points in total and 50 done, the
                // message shows (int)(50 / 200 * 100) = 25.
                double totalPoints = 0d;
                double donePoints = 0d;
                canvas.GetDocument().NotifyNamedChange(MillToolpath.Concat(new string[]
                {
                    StringDecoder.DecryptString2(687115602),
                    name,
                    StringDecoder.DecodeString4(1467998796),
                    Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432764)),
                    StringDecoder.DecodeString6(224054185)
                }, 376, 343));

                List<List<Point3D>> passes = new List<List<Point3D>>();
                foreach (Contour contour in clipped)
                {
                    List<Point3D> points = contour.ToPoints();
                    // Each contour is flattened against cutDepth; contours that come back empty
                    // add no pass, and they add nothing to totalPoints.
                    points = FlattenPath(points, cutDepth);
                    if (points.Count > 0)
                    {
                        passes.Add(points);
                    }
                    totalPoints += points.Count;
                }

                // Suspension ends the remaining passes of this mesher, but ReleaseCells still runs
                // for it and the outer loop moves on to the next mesher.
                foreach (List<Point3D> pass in passes)
                {
                    if (Shape3D.IsSuspended)
                    {
                        break;
                    }

                    // Each pass gets a fresh segment group from the mesher, and AppendSegment
                    // starts a fresh path for it.
                    List<List<Contour>> strokes = mesher.AddSegmentGroup();
                    path = mesher.AppendSegment(path);
                    foreach (Point3D sample in pass)
                    {
                        // donePoints counts the sample before the suspension check, so the
                        // percentage includes a sample that was abandoned.
                        donePoints++;
                        if (Shape3D.IsSuspended)
                        {
                            break;
                        }

                        Point3D target = sample;
                        x = CurvePath.ExtractX(ref target, 709, 672);
                        y = ImageLibrary.GetY(ref target, 790, 833);
                        bool hit = false;
                        // The probe starts at the sample's x and y at origin's Z. Collides takes
                        // it by ref, and its final position becomes current.
                        probe = new Box3D(x, y, PrintSettings.GetPointZ(ref origin, 953, 906));
                        // The raw bounds come from the cutter radius around x and y, measured from
                        // the bounds' left edge and top, divided by offset and padded by one cell.
                        // With x=12, radius 3, left edge 0 and offset 2, firstColumn's raw value
                        // is (int)(9/2)-1 = 3 and lastColumn's is (int)(15/2)+1 = 8, giving
                        // columns 3 to 7.
                        int firstColumn = SphereMeshBuilder.Larger(0, (int)((x - clipSettings.GetRadius() - SerialController.SelectRectEdge(ref bounds, 408, 510)) / offset) - 1, 599, 598);
                        int firstRow = SphereMeshBuilder.Larger(0, (int)((y - clipSettings.GetRadius() - ItemComparer.GetRectTop(ref bounds, 922, 926)) / offset) - 1, 562, 563);
                        int lastColumn = SegmentList.SmallerOf(columnCount, (int)((x + clipSettings.GetRadius() - SerialController.SelectRectEdge(ref bounds, 651, 749)) / offset) + 1, 238, 133);
                        int lastRow = SegmentList.SmallerOf(rowCount, (int)((y + clipSettings.GetRadius() - ItemComparer.GetRectTop(ref bounds, 628, 624)) / offset) + 1, 888, 787);
                        // A first index equal to the count is moved back one so that it stays
                        // inside the grid.
                        if (firstColumn == columnCount)
                        {
                            firstColumn--;
                        }
                        if (firstRow == rowCount)
                        {
                            firstRow--;
                        }
                        // An empty or inverted range has its upper bound raised by one.
                        if (lastColumn <= firstColumn)
                        {
                            lastColumn++;
                        }
                        if (lastRow <= firstRow)
                        {
                            lastRow++;
                        }

                        // flatBottom is true only for a flat mill, and it is cleared if any cell
                        // in the range is not marked in CellFilled(). When it holds, the first
                        // colliding edge fixes the probe height from that edge's point and the
                        // scan stops. Otherwise every edge in the range is tested.
                        bool flatBottom = clipSettings.GetMillType() == TORVITRO.Cam.MillType.Flat;
                        for (int column = firstColumn; column < lastColumn; column++)
                        {
                            for (int row = firstRow; row < lastRow; row++)
                            {
                                // This first sweep clears the checked flag on every edge in range;
                                // the second sweep sets it after testing, so an edge listed in
                                // several cells is tested once per sample.
                                if (!mesher.CellFilled()[column][row])
                                {
                                    flatBottom = false;
                                }
                                if (grid[column] != null && grid[column][row] != null)
                                {
                                    foreach (Edge2 edge in grid[column][row])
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
                                if (grid[column] != null && grid[column][row] != null)
                                {
                                    foreach (Edge2 edge in grid[column][row])
                                    {
                                        if (edge.IsChecked())
                                        {
                                            continue;
                                        }
                                        if (clipSettings.GetCutter().Collides(ref probe, edge))
                                        {
                                            hit = true;
                                            if (flatBottom)
                                            {
                                                Point3D edgePoint = edge.GetPoint();
                                                probe.WriteX(PrintSettings.GetPointZ(ref edgePoint, 585, 634));
                                                break;
                                            }
                                        }
                                        edge.SetChecked(true);
                                    }
                                }

                                // Progress is sent only when totalPoints is positive and the tick
                                // gap is exceeded; ProcessEvents keeps the UI responsive during
                                // long passes.
                                if (Win32Api.Gdi.GetTickCount(57, 37) - lastTick > tickInterval && totalPoints > 0d)
                                {
                                    canvas.GetDocument().NotifyNamedChange(PririTra.Script.Dot.Concat(new object[]
                                    {
                                        StringDecoder.DecodeString2(1906432738),
                                        name,
                                        StringDecoder.DecryptString(1890623512),
                                        Localizer.Creator.Translate(StringDecoder.DecodeString(540082049)),
                                        StringDecoder.DecryptString2(687115605),
                                        (int)(donePoints / totalPoints * 100d),
                                        StringDecoder.DecodeString5(1434660358)
                                    }, 61, 6));
                                    Diagnostics2.ProcessEvents();
                                    lastTick = Win32Api.Gdi.GetTickCount(852, 840);
                                }

                                // A flat-bottom hit ends both the row loop and the column loop.
                                if (hit && flatBottom)
                                {
                                    break;
                                }
                            }

                            if (hit && flatBottom)
                            {
                                break;
                            }
                        }

                        current = VectorMath.ToPoint(probe.GetVector());
                        // With focusable set, a sample that hits nothing is still placed at
                        // origin's Z and counted as a hit.
                        if (!hit && focusable)
                        {
                            current = new Point3D(x, y, PrintSettings.GetPointZ(ref origin, 214, 229));
                            hit = true;
                        }

                        // A miss closes a non-empty path and starts a new one through
                        // AppendSegment, so gaps split the cut. A miss while the path is empty
                        // changes nothing.
                        if (!hit)
                        {
                            if (path.Count > 0)
                            {
                                path = mesher.AppendSegment(path);
                            }
                        }
                        else if (path.Count != 0)
                        {
                            path.Add(new ArcEdge(previous, current, null));
                            previous = current;
                        }
                        else
                        {
                            // The first point of a path is stored as a zero-length edge from
                            // current to current, so the next hit has a previous point to join.
                            path.Add(new ArcEdge(current, current, null));
                            previous = current;
                        }
                    }

                    // A positive SubdivideSegment is added to each edge's start and end value, and
                    // to the centre value of arcs; line edges have no centre value to change.
                    if (SubdivideSegment > 0d)
                    {
                        foreach (List<Contour> stroke in strokes)
                        {
                            foreach (Contour segment in stroke)
                            {
                                foreach (ArcEdge edge in segment)
                                {
                                    Point3D point = edge.StartPoint();
                                    edge.SetStartX(PrintSettings.GetPointZ(ref point, 599, 612) + SubdivideSegment);
                                    point = edge.EndPoint();
                                    edge.SetEndX(PrintSettings.GetPointZ(ref point, 771, 816) + SubdivideSegment);
                                    if (!edge.IsLine())
                                    {
                                        point = edge.Center();
                                        edge.SetCenterX(PrintSettings.GetPointZ(ref point, 654, 701) + SubdivideSegment);
                                    }
                                }
                            }
                        }
                    }

                    foreach (List<Contour> stroke in strokes)
                    {
                        foreach (Contour segment in stroke)
                        {
                            // Neighbouring edges at one Z whose start, end and next end share an X
                            // or a Y are joined. For example, (0,0,5)→(1,0,5)→(2,0,5) becomes
                            // (0,0,5)→(2,0,5). The index is stepped back so that the merged edge
                            // is tested again against the following one.
                            for (int index = 0; index < segment.Count - 1; index++)
                            {
                                Point3D start = segment[index].StartPoint();
                                Point3D end = segment[index].EndPoint();
                                Point3D nextEnd = segment[index + 1].EndPoint();
                                if (PrintSettings.GetPointZ(ref start, 495, 476) != PrintSettings.GetPointZ(ref end, 536, 555))
                                {
                                    continue;
                                }
                                if (PrintSettings.GetPointZ(ref end, 961, 1010) != PrintSettings.GetPointZ(ref nextEnd, 368, 323))
                                {
                                    continue;
                                }

                                bool alignedX = CurvePath.ExtractX(ref start, 83, 54) == CurvePath.ExtractX(ref end, 78, 43)
                                    && CurvePath.ExtractX(ref start, 2, 103) == CurvePath.ExtractX(ref nextEnd, 534, 627);
                                bool alignedY = ImageLibrary.GetY(ref start, 462, 409) == ImageLibrary.GetY(ref end, 788, 835)
                                    && ImageLibrary.GetY(ref start, 891, 812) == ImageLibrary.GetY(ref nextEnd, 534, 577);
                                if (alignedX || alignedY)
                                {
                                    segment[index].EndPoint(segment[index + 1].EndPoint());
                                    segment.RemoveAt(index + 1);
                                    index--;
                                }
                            }
                        }

                        // Eraser mode groups consecutive edges whose end Z equals runZ and adds up
                        // their ArcLength. When Z changes, a run shorter than diameter has its
                        // edges set to keptZ; otherwise keptZ takes that run's Z. With diameter 6
                        // and keptZ 0, a run at Z -2 of length 4 is raised to 0. The first run
                        // starts with keptZ equal to its own Z, so it never changes. The loop
                        // stops at Count - 3, and a run still open at the end is left as it is.
                        if (isEraser)
                        {
                            foreach (Contour run in stroke)
                            {
                                if (run.Count <= 0)
                                {
                                    continue;
                                }

                                int runStart = 0;
                                double runLength = run[0].ArcLength();
                                Point3D point = run[0].EndPoint();
                                double runZ = PrintSettings.GetPointZ(ref point, 259, 304);
                                point = run[0].EndPoint();
                                double keptZ = PrintSettings.GetPointZ(ref point, 646, 693);
                                for (int index = 1; index < run.Count - 3; index++)
                                {
                                    point = run[index].EndPoint();
                                    if (PrintSettings.GetPointZ(ref point, 53, 6) == runZ)
                                    {
                                        runLength += run[index].ArcLength();
                                        continue;
                                    }

                                    if (runLength < diameter)
                                    {
                                        for (int lowered = runStart; lowered < index; lowered++)
                                        {
                                            run[lowered].SetStartX(keptZ);
                                            run[lowered].SetEndX(keptZ);
                                        }
                                    }
                                    else
                                    {
                                        keptZ = runZ;
                                    }

                                    runLength = run[index].ArcLength();
                                    runStart = index;
                                    point = run[index].EndPoint();
                                    runZ = PrintSettings.GetPointZ(ref point, 230, 213);
                                }
                            }
                        }
                    }

                    foreach (List<Contour> stroke in strokes)
                    {
                        foreach (Contour segment in stroke)
                        {
                            if (segment.Count <= 0)
                            {
                                continue;
                            }

                            // After MergeShortSegments, any start or end below origin's Z is
                            // lifted to origin's Z, so no edge goes below it.
                            segment.MergeShortSegments();
                            foreach (ArcEdge edge in segment)
                            {
                                Point3D point = edge.StartPoint();
                                if (PrintSettings.GetPointZ(ref point, 800, 787) < PrintSettings.GetPointZ(ref origin, 990, 1005))
                                {
                                    edge.SetStartX(PrintSettings.GetPointZ(ref origin, 331, 376));
                                }
                                point = edge.EndPoint();
                                if (PrintSettings.GetPointZ(ref point, 779, 824) < PrintSettings.GetPointZ(ref origin, 131, 176))
                                {
                                    edge.SetEndX(PrintSettings.GetPointZ(ref origin, 193, 242));
                                }
                            }
                        }
                    }

                    for (int strokeIndex = 0; strokeIndex < strokes.Count; strokeIndex++)
                    {
                        for (int segmentIndex = 0; segmentIndex < strokes[strokeIndex].Count; segmentIndex++)
                        {
                            Contour segment = strokes[strokeIndex][segmentIndex];
                            // Only segments with at least two edges whose last end returns to
                            // within Tolerances.Epsilon of the first start are kept. The
                            // post-decrement keeps the index on the element that moves into the
                            // removed slot.
                            if (segment.Count < 2 || VectorMath.Distance(segment.GetFirst().StartPoint(), segment.GetLast().EndPoint()) > Tolerances.Epsilon)
                            {
                                strokes[strokeIndex].RemoveAt(segmentIndex--);
                            }
                        }
                    }

                    // The processed strokes go back to the mesher, followed by the pass's last
                    // path if it has any edges.
                    mesher.AddSegmentGroups(strokes);
                    if (path.Count > 0)
                    {
                        mesher.AppendSegment(path);
                    }

                    // After each pass, empty contours are removed from every list in the chunk
                    // groups taken from the mesher.
                    foreach (List<List<Contour>> chunk in chunkGroups)
                    {
                        for (int listIndex = 0; listIndex < chunk.Count; listIndex++)
                        {
                            List<Contour> list = chunk[listIndex];
                            for (int itemIndex = 0; itemIndex < list.Count; itemIndex++)
                            {
                                if (list[itemIndex].Count == 0)
                                {
                                    list.RemoveAt(itemIndex--);
                                }
                            }
                        }
                    }
                }

                // The mesher's cells are released after its passes, even when suspension cut them
                // short.
                mesher.ReleaseCells();
            }

            // The busy and dirty flags are cleared and the document is notified only after every
            // mesher has been processed.
            isBusy = false;
            isDirty = false;
            canvas.GetDocument().NotifyChange();
        }
    }
}
