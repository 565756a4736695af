/*
 * Projects the flat outlines of the Surface children onto each GridMesher's triangle edges and
 * turns them into stepped 3D toolpaths. PlotDrawing runs the whole pass for every mesher in
 * segments. It collects and optionally offsets the contours, runs contourBuilder and clips the
 * result, flattens the outlines into point lists, and probes the mesher's cell grid downward at
 * each point to find a height. Those heights are chained into ArcEdge paths, which are tidied,
 * filtered to closed loops and handed back to the mesher. The pass reports progress to the canvas
 * document as it goes and leaves the grid fields (offset, columnCount, rowCount, grid,
 * chunkGroups) holding the last mesher's values.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class Bar3DSeries : Shape3D
    {
        /// <summary>
        /// Runs synchronously but pumps events while it waits and while it probes, so the UI stays
        /// responsive; isBusy marks the pass in progress and isDirty is cleared at the end.
        /// </summary>
        private void PlotDrawing()
        {
            // lastTick and refreshInterval throttle the progress messages: a new one is sent only
            // once TickCount has moved more than 100 past the last report.
            int lastTick = Win32Api.Gdi.TickCount(114, 110);
            int refreshInterval = 100;
            isBusy = true;
            // Spacing is re-applied through SetSpacing before it is checked, and a zero spacing
            // stops the whole method before any mesher is touched.
            clipSettings.SetSpacing(clipSettings.Spacing(), 1d);
            if (clipSettings.Spacing() == 0d)
            {
                ArcShape.ShowMessage(StringDecoder.DecodeString4(1467998797), 700, 720);
                return;
            }

            double step = clipSettings.Spacing();
            // maxStep is twice the spacing; for example a spacing of 0.5 gives 1.0. A height
            // change between neighbouring path points larger than this is drawn as two straight
            // moves rather than one slanted edge.
            double maxStep = step * 2d;

            foreach (GridMesher mesher in segments)
            {
                // Status message for the start of this mesher's pass, built from decoded text, the
                // series name and a translated word.
                canvas.GetDocument().NotifyNamedChange(MessageFactory.Concat(StringDecoder.DecodeString3(1540053436), name, StringDecoder.DecodeString(540082051), Localizer.Creator.Translate(StringDecoder.DecodeString(540082050)), 269, 339));
                UiThread.Wait(250);
                mesher.ClearPatches();
                // cutHeight starts as thickness and is replaced by the mesher's own value, which
                // depends on the step and alignment2; FlattenPath later uses it for every clipped
                // contour.
                double cutHeight = this.thickness;
                mesher.Tolerance(Interpolator.Max(this.originZ, PrintSettings.GetPointZ(ref origin, 125, 78), 876, 802));
                mesher.Solids().Clear();
                mesher.Regions().Clear();
                // The mesher's regions are refilled from this series' children, so each mesher
                // works from the same source items.
                mesher.Regions().AddRange(this.children);
                cutHeight = mesher.ComputeCutHeight(step, cutHeight, alignment2);
                Rect bounds = mesher.TotalBounds2D();
                Rect margin = mesher.TotalBounds2D();
                // margin is the 2D bounds grown on both axes by the larger of the step and the
                // absolute centerOffset.
                RectOps.Inflate(ref margin, Interpolator.Max(step, DrillToolpath2.Abs(this.centerOffset, 35, 62), 932, 1002), Interpolator.Max(step, DrillToolpath2.Abs(this.centerOffset, 840, 853), 606, 528), 629, 521);
                mesher.TotalBounds3D();
                // These fields cache the mesher's grid layout and per-cell edge lists; the probe
                // loop below reads them to map a sample's X and Y to cell indices.
                offset = mesher.CellSize();
                columnCount = mesher.ColumnCount();
                rowCount = mesher.RowCount();
                grid = mesher.CellLists();
                chunkGroups = mesher.SegmentGroups();
                mesher.FillColor(base.color);
                mesher.ClearPatches();
                canvas.GetDocument().NotifyNamedChange(MessageFactory.Concat(StringDecoder.DecodeString2(1906432738), name, StringDecoder.DecodeString5(1434660363), Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660356)), 490, 436));

                // path, last and hit carry state from one polyline point to the next: the open
                // path being built, the last accepted height point, and the most recent
                // intersection.
                Contour path = null;
                Point3D last = default(Point3D);
                Point3D hit = default(Point3D);
                double x = 0d;
                double y = 0d;
                List<Contour> contours = new List<Contour>();
                // Only children whose Transform is ElementKind.Surface contribute outlines; they
                // are cast to SurfaceModel, and their point lists are turned into contours.
                foreach (DrawingItem item in this.children)
                {
                    if (item.Transform == ElementKind.Surface)
                        contours.AddRange(MeshExtensions.ToAlternateList(((SurfaceModel)item).Points));
                }
                foreach (Contour contour in contours)
                {
                    // Each contour gets a zero offset before any grouping or clipping.
                    contour.OffsetAll(0d);
                }

                // With a nonzero centerOffset, the contours are nested into outer shapes and their
                // direct child holes, and every piece is offset by the absolute value. A negative
                // offset keeps the ProcessSegment result for outers and the ProcessSegmentReverse
                // result for holes; a positive offset swaps the two.
                if (this.centerOffset != 0d)
                {
                    MeshExtensions.ReverseAndSetFlag(contours, enabled);
                    List<ShapeGroup3> groups = BoundsMerger.WrapItems(contours);
                    List<Contour> holes = new List<Contour>();
                    List<Contour> outers = new List<Contour>();
                    foreach (ShapeGroup3 group in groups)
                    {
                        outers.Add(group.ToContour());
                        foreach (ShapeGroup3 child in group.Children)
                        {
                            holes.Add(child.ToContour());
                        }
                    }
                    // The original list is emptied here and refilled only with the offset results,
                    // so unprocessed contours do not reach the builder.
                    contours.Clear();
                    foreach (Contour outer in outers)
                    {
                        if (this.centerOffset < 0d)
                        {
                            fillBuilder.ProcessSegment(outer, -this.centerOffset);
                            contours.AddRange(fillBuilder.Kept());
                        }
                        else
                        {
                            fillBuilder.ProcessSegmentReverse(outer, this.centerOffset);
                            contours.AddRange(fillBuilder.Discarded());
                        }
                    }
                    foreach (Contour hole in holes)
                    {
                        if (this.centerOffset > 0d)
                        {
                            fillBuilder.ProcessSegment(hole, this.centerOffset);
                            contours.AddRange(fillBuilder.Kept());
                        }
                        else
                        {
                            fillBuilder.ProcessSegmentReverse(hole, -this.centerOffset);
                            contours.AddRange(fillBuilder.Discarded());
                        }
                    }
                }

                // ReverseAndSetFlag is applied again, this time to whatever set is handed to
                // contourBuilder.
                MeshExtensions.ReverseAndSetFlag(contours, enabled);
                contourBuilder.RunAsync(contours, 0d, opacity, true);
                // Busy-waits for the asynchronous build to finish while pumping events; if the
                // shape is suspended, Flush is called so the wait can end.
                while (contourBuilder.IsEnabled())
                {
                    Diagnostics2.DoEvents();
                    if (Shape3D.IsSuspended)
                        contourBuilder.Flush();
                }

                // The builder's Discarded output, not its Kept output, is what gets clipped and
                // turned into toolpaths.
                List<Contour> clipped = this.ApplyClipping(contourBuilder.Discarded());
                // totalPoints and donePoints drive the percentage in the progress message; for
                // example, 250 points done out of 1000 reports 25.
                double totalPoints = 0d;
                double donePoints = 0d;
                canvas.GetDocument().NotifyNamedChange(MillToolpath.Concat(new string[]
                {
                    StringDecoder.ResolveString(1017064643),
                    name,
                    StringDecoder.DecryptString2(687115600),
                    Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660356)),
                    StringDecoder.Decrypt(957506122)
                }, 833, 878));

                List<List<Point3D>> polylines = new List<List<Point3D>>();
                foreach (Contour contour in clipped)
                {
                    List<Point3D> points = contour.ToPoints();
                    points = this.FlattenPath(points, cutHeight);
                    // Flattened contours with no points are skipped, but their count of zero still
                    // goes into totalPoints, so the total is unchanged by them.
                    if (points.Count > 0)
                        polylines.Add(points);
                    totalPoints += points.Count;
                }

                // hits holds (sample, highest intersection) pairs for one polyline point and is
                // cleared before each point.
                List<Point3D[]> hits = new List<Point3D[]>(1000);
                foreach (List<Point3D> polyline in polylines)
                {
                    if (Shape3D.IsSuspended)
                        break;
                    // Each polyline gets its own segment group, and the current path is passed to
                    // AppendSegment, which returns the path that the points below are appended to.
                    List<List<Contour>> segmentGroups = mesher.AddSegmentGroup();
                    path = mesher.AppendSegment(path);

                    foreach (Point3D polylinePoint in polyline)
                    {
                        donePoints++;
                        if (Shape3D.IsSuspended)
                            break;
                        Point3D current = polylinePoint;
                        x = CurvePath.ExtractX(ref current, 26, 127);
                        y = ImageLibrary.GetY(ref current, 550, 625);
                        bool found = false;
                        List<Point3D> samples = clipSettings.SamplePoints(new Point3D(x, y, 0d));
                        // target starts as the previous hit. hit is then reset to this point's X
                        // and Y at the last accepted height, and it stays so if no intersection
                        // overwrites it.
                        Point3D target = hit;
                        hits.Clear();
                        hit = new Point3D(x, y, PrintSettings.GetPointZ(ref last, 547, 528));

                        // clipSettings can expand one path point into several sample points, and
                        // the highest valid hit among them decides the height.
                        foreach (Point3D samplePoint in samples)
                        {
                            Point3D sample = samplePoint;
                            // The probe is a vertical segment from 10 above the mesher's top
                            // (OriginZ plus SizeZ) to 10 below OriginZ, so it crosses every
                            // triangle the mesher holds.
                            Point3D top = new Point3D(CurvePath.ExtractX(ref sample, 317, 344), ImageLibrary.GetY(ref sample, 610, 565), mesher.OriginZ() + mesher.SizeZ() + 10d);
                            Point3D bottom = new Point3D(CurvePath.ExtractX(ref sample, 497, 404), ImageLibrary.GetY(ref sample, 893, 810), mesher.OriginZ() - 10d);
                            // Cell indices come from the sample's distance past a bounds edge
                            // divided by the cell size, truncated; for example, x 12.3, edge 10
                            // and offset 1 give column 2. With the following lines this gives a
                            // window of at most one column and one row.
                            int firstColumn = SphereMeshBuilder.Larger(0, (int)((CurvePath.ExtractX(ref sample, 315, 350) - SerialController.SelectRectEdge(ref bounds, 852, 818)) / offset), 878, 879);
                            int firstRow = SphereMeshBuilder.Larger(0, (int)((ImageLibrary.GetY(ref sample, 16, 71) - ItemComparer.GetRectTop(ref bounds, 673, 677)) / offset), 661, 660);
                            int lastColumn = SegmentList.SmallerOf(columnCount, firstColumn + 1, 899, 1000);
                            int lastRow = SegmentList.SmallerOf(rowCount, firstRow + 1, 663, 764);

                            // allFilled is true when every cell in the window is marked filled; in
                            // that case the scan stops at the first cell that produces a hit.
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
                                    // Cells with no edge list are skipped, but the progress check
                                    // below still runs for them.
                                    if (grid[column] != null && grid[column][row] != null)
                                    {
                                        Point3D highest = default(Point3D);
                                        bool hasHit = false;
                                        foreach (Edge2 edge in grid[column][row])
                                        {
                                            Rect edgeBounds = edge.Bounds();
                                            // An edge is skipped when the sample's X or Y equals
                                            // one of the edges of that edge's bounding rectangle,
                                            // or when the rectangle does not contain the sample;
                                            // only edges whose box properly surrounds the sample
                                            // are intersected.
                                            if (CurvePath.ExtractX(ref sample, 822, 851) == PolygonShape.RectValue(ref edgeBounds, 524, 556))
                                                continue;
                                            if (CurvePath.ExtractX(ref sample, 504, 413) == SerialController.SelectRectEdge(ref edgeBounds, 967, 928))
                                                continue;
                                            if (ImageLibrary.GetY(ref sample, 262, 337) == StringSplitter.RectEdge(ref edgeBounds, 978, 916))
                                                continue;
                                            if (ImageLibrary.GetY(ref sample, 776, 863) == StringSplitter.RectEdge(ref edgeBounds, 220, 155))
                                                continue;
                                            Rect testBounds = edge.Bounds();
                                            if (!LabelShape.ContainsPoint(ref testBounds, CurvePath.ExtractX(ref sample, 573, 600), ImageLibrary.GetY(ref sample, 941, 1018), 36, 42))
                                                continue;
                                            // Intersect writes the crossing point into hit; edges
                                            // the probe misses are ignored.
                                            if (!edge.Intersect(top, bottom, ref hit))
                                                continue;

                                            // A hit lying on any of the triangle's three sides
                                            // (A-B, B-C or A-C) is rejected, so only crossings
                                            // strictly inside a face count.
                                            bool onEdge = false;
                                            ArcEdge side = new ArcEdge(edge.PointA(), edge.PointB(), null);
                                            if (side.ContainsPoint(hit))
                                                onEdge = true;
                                            if (!onEdge)
                                            {
                                                side = new ArcEdge(edge.PointB(), edge.PointC(), null);
                                                if (side.ContainsPoint(hit))
                                                    onEdge = true;
                                            }
                                            if (!onEdge)
                                            {
                                                side = new ArcEdge(edge.PointA(), edge.PointC(), null);
                                                if (side.ContainsPoint(hit))
                                                    onEdge = true;
                                            }
                                            if (onEdge)
                                                continue;

                                            // Among the accepted hits in this cell, the one with
                                            // the greatest Z is kept.
                                            if (!hasHit)
                                                highest = hit;
                                            else if (PrintSettings.GetPointZ(ref highest, 482, 465) < PrintSettings.GetPointZ(ref hit, 925, 942))
                                                highest = hit;
                                            hasHit = true;
                                            // In a filled cell, the first accepted hit ends the
                                            // edge scan.
                                            if (mesher.CellFilled()[column][row])
                                                break;
                                        }
                                        if (hasHit)
                                            hits.Add(new Point3D[] { sample, highest });
                                    }

                                    // Progress is reported at most once per refresh interval. The
                                    // message includes the completed percentage, and events are
                                    // pumped so the UI can redraw.
                                    if (Win32Api.Gdi.TickCount(330, 342) - lastTick > refreshInterval)
                                    {
                                        canvas.GetDocument().NotifyNamedChange(PririTra.Script.Dot.Concat(new object[]
                                        {
                                            StringDecoder.DecryptString(1890623515),
                                            name,
                                            StringDecoder.ResolveString(1017064642),
                                            Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053437)),
                                            StringDecoder.DecodeString4(1467998739),
                                            (int)(donePoints / totalPoints * 100d),
                                            StringDecoder.DecodeString2(1906432765)
                                        }, 650, 689));
                                        Diagnostics2.DoEvents();
                                        lastTick = Win32Api.Gdi.TickCount(222, 194);
                                    }
                                    if (allFilled && hits.Count > 0)
                                        break;
                                }
                                if (allFilled && hits.Count > 0)
                                    break;
                            }
                        }

                        // The first pair seeds target and reference. A later hit replaces them
                        // only if it is higher, and only when its sample is not higher than the
                        // reference or the sample rose no more than the hit did. Example:
                        // reference sample Z 0, target 5; a hit at 7 from a sample at 1 wins (1 ≤
                        // 2); the same hit from a sample at 3 does not.
                        if (hits.Count > 0)
                        {
                            found = true;
                            Point3D reference = hits[0][0];
                            target = new Point3D(x, y, PrintSettings.GetPointZ(ref hits[0][1], 220, 239));
                            for (int index = 1; index < hits.Count; index++)
                            {
                                if (PrintSettings.GetPointZ(ref hits[index][1], 639, 588) > PrintSettings.GetPointZ(ref target, 231, 212))
                                {
                                    if (!(PrintSettings.GetPointZ(ref hits[index][0], 983, 996) > PrintSettings.GetPointZ(ref reference, 95, 108)))
                                    {
                                        target = new Point3D(x, y, PrintSettings.GetPointZ(ref hits[index][1], 636, 591));
                                        reference = hits[index][0];
                                    }
                                    else if (PrintSettings.GetPointZ(ref hits[index][0], 926, 941) - PrintSettings.GetPointZ(ref reference, 808, 795) <= PrintSettings.GetPointZ(ref hits[index][1], 150, 165) - PrintSettings.GetPointZ(ref target, 937, 922))
                                    {
                                        target = new Point3D(x, y, PrintSettings.GetPointZ(ref hits[index][1], 530, 545));
                                        reference = hits[index][0];
                                    }
                                }
                            }
                        }

                        if (found)
                        {
                            // An empty path starts with a zero-length edge at the target, so the
                            // first real move has a start point.
                            if (path.Count == 0)
                            {
                                path.Add(new ArcEdge(target, target, null));
                            }
                            else if (DrillToolpath2.Abs(PrintSettings.GetPointZ(ref last, 440, 395) - PrintSettings.GetPointZ(ref target, 259, 304), 684, 689) > maxStep)
                            {
                                if (PrintSettings.GetPointZ(ref last, 619, 600) > PrintSettings.GetPointZ(ref target, 488, 475))
                                {
                                    Point3D above = new Point3D(CurvePath.ExtractX(ref target, 1001, 908), ImageLibrary.GetY(ref target, 396, 475), PrintSettings.GetPointZ(ref last, 109, 94));
                                    path.Add(new ArcEdge(last, above, null));
                                    path.Add(new ArcEdge(above, target, null));
                                }
                                else if (PrintSettings.GetPointZ(ref last, 315, 264) < PrintSettings.GetPointZ(ref target, 101, 86))
                                {
                                    Point3D raised = new Point3D(CurvePath.ExtractX(ref last, 685, 712), ImageLibrary.GetY(ref last, 227, 180), PrintSettings.GetPointZ(ref target, 878, 861));
                                    path.Add(new ArcEdge(last, raised, null));
                                    path.Add(new ArcEdge(raised, target, null));
                                }
                            }
                            else
                            {
                                path.Add(new ArcEdge(last, target, null));
                            }
                            // last advances only when a height was found, so a missed point does
                            // not reset the reference height.
                            last = target;
                        }
                        else if (path.Count > 0)
                        {
                            // A point with no hit ends the current run: the path is handed to
                            // AppendSegment and a fresh one continues, leaving a gap.
                            path = mesher.AppendSegment(path);
                        }
                    }

                    // A positive SubdivideSegment is added to the Z of every edge's start and end,
                    // and to the center of non-line edges, writing the results through the Set...X
                    // setters.
                    if (this.SubdivideSegment > 0d)
                    {
                        foreach (List<Contour> group in segmentGroups)
                        {
                            foreach (Contour contour in group)
                            {
                                foreach (ArcEdge edge in contour)
                                {
                                    Point3D corner = edge.StartPoint();
                                    edge.SetStartX(PrintSettings.GetPointZ(ref corner, 399, 444) + this.SubdivideSegment);
                                    corner = edge.EndPoint();
                                    edge.SetEndX(PrintSettings.GetPointZ(ref corner, 574, 525) + this.SubdivideSegment);
                                    if (!edge.IsLine())
                                    {
                                        corner = edge.Center();
                                        edge.SetCenterX(PrintSettings.GetPointZ(ref corner, 14, 61) + this.SubdivideSegment);
                                    }
                                }
                            }
                        }
                    }

                    foreach (List<Contour> group in segmentGroups)
                    {
                        foreach (Contour contour in group)
                        {
                            // Two consecutive edges are merged when all three points share one Z
                            // and either all share X or all share Y. The first edge is stretched
                            // to the second's end, the second is removed, and index steps back so
                            // the merged edge is tested against its new neighbour.
                            for (int index = 0; index < contour.Count - 1; index++)
                            {
                                Point3D start = contour[index].StartPoint();
                                Point3D end = contour[index].EndPoint();
                                Point3D nextEnd = contour[index + 1].EndPoint();
                                if (PrintSettings.GetPointZ(ref start, 991, 1004) != PrintSettings.GetPointZ(ref end, 1009, 962))
                                    continue;
                                if (PrintSettings.GetPointZ(ref end, 202, 249) != PrintSettings.GetPointZ(ref nextEnd, 655, 700))
                                    continue;
                                bool sameX = CurvePath.ExtractX(ref start, 819, 854) == CurvePath.ExtractX(ref end, 34, 71)
                                    && CurvePath.ExtractX(ref start, 430, 459) == CurvePath.ExtractX(ref nextEnd, 940, 969);
                                if (!sameX)
                                {
                                    if (ImageLibrary.GetY(ref start, 567, 608) != ImageLibrary.GetY(ref end, 919, 960))
                                        continue;
                                    if (ImageLibrary.GetY(ref start, 740, 691) != ImageLibrary.GetY(ref nextEnd, 354, 309))
                                        continue;
                                }
                                contour[index].EndPoint(contour[index + 1].EndPoint());
                                contour.RemoveAt(index + 1);
                                index--;
                            }
                        }

                        // For eraser series, short height runs are levelled. Consecutive edges
                        // whose end Z matches the run level form a run; a run shorter than step is
                        // set to the last long run's level. Example: step 1, a 0.4-long run at Z 2
                        // between long runs at Z 3 is set to Z 3.
                        if (isEraser)
                        {
                            foreach (Contour contour in group)
                            {
                                if (contour.Count <= 0)
                                    continue;
                                int runStart = 0;
                                double runLength = contour[0].ArcLength();
                                Point3D corner = contour[0].EndPoint();
                                double runLevel = PrintSettings.GetPointZ(ref corner, 30, 45);
                                corner = contour[0].EndPoint();
                                double previousLevel = PrintSettings.GetPointZ(ref corner, 756, 711);
                                for (int index = 1; index < contour.Count - 3; index++)
                                {
                                    corner = contour[index].EndPoint();
                                    if (PrintSettings.GetPointZ(ref corner, 342, 357) == runLevel)
                                    {
                                        runLength += contour[index].ArcLength();
                                        continue;
                                    }
                                    if (runLength < step)
                                    {
                                        for (int flat = runStart; flat < index; flat++)
                                        {
                                            contour[flat].SetStartX(previousLevel);
                                            contour[flat].SetEndX(previousLevel);
                                        }
                                    }
                                    else
                                    {
                                        previousLevel = runLevel;
                                    }
                                    runLength = contour[index].ArcLength();
                                    runStart = index;
                                    corner = contour[index].EndPoint();
                                    runLevel = PrintSettings.GetPointZ(ref corner, 336, 355);
                                }
                            }
                        }
                    }

                    foreach (List<Contour> group in segmentGroups)
                    {
                        foreach (Contour contour in group)
                        {
                            if (contour.Count <= 0)
                                continue;
                            // After MergeShortSegments, any start or end below origin.Z is raised
                            // to origin.Z, so no edge in these groups ends below the origin
                            // height.
                            contour.MergeShortSegments();
                            foreach (ArcEdge edge in contour)
                            {
                                Point3D corner = edge.StartPoint();
                                if (corner.Z < origin.Z)
                                    edge.SetStartX(origin.Z);
                                corner = edge.EndPoint();
                                if (corner.Z < origin.Z)
                                    edge.SetEndX(origin.Z);
                            }
                        }
                    }

                    // Only closed contours survive. A contour with fewer than two edges, or whose
                    // last end lies more than Tolerances.Epsilon from its first start, is removed,
                    // and the index steps back to stay aligned.
                    for (int groupIndex = 0; groupIndex < segmentGroups.Count; groupIndex++)
                    {
                        for (int contourIndex = 0; contourIndex < segmentGroups[groupIndex].Count; contourIndex++)
                        {
                            if (segmentGroups[groupIndex][contourIndex].Count < 2)
                            {
                                segmentGroups[groupIndex].RemoveAt(contourIndex--);
                            }
                            else if (VectorMath.Distance(segmentGroups[groupIndex][contourIndex].GetFirst().StartPoint(), segmentGroups[groupIndex][contourIndex].GetLast().EndPoint()) > Tolerances.Epsilon)
                            {
                                segmentGroups[groupIndex].RemoveAt(contourIndex--);
                            }
                        }
                    }

                    // The cleaned groups go to the mesher, and a non-empty open path is appended
                    // as well.
                    mesher.AddSegmentGroups(segmentGroups);
                    if (path.Count > 0)
                        mesher.AppendSegment(path);
                }

                // Empty contours are removed from every list in chunkGroups, which were taken from
                // the mesher before this pass.
                foreach (List<List<Contour>> chunk in chunkGroups)
                {
                    for (int listIndex = 0; listIndex < chunk.Count; listIndex++)
                    {
                        List<Contour> list = chunk[listIndex];
                        for (int index = 0; index < list.Count; index++)
                        {
                            if (list[index].Count == 0)
                                list.RemoveAt(index--);
                        }
                    }
                }
                // The mesher's cell data is released once its polylines are processed and before
                // the next mesher starts.
                mesher.ReleaseCells();
            }

            // Clearing isBusy and isDirty and sending a final change notification marks the
            // drawing as up to date.
            isBusy = false;
            isDirty = false;
            canvas.GetDocument().NotifyChange();
        }
    }
}
