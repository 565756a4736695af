/*
 * Builds a toolpath for each layer by sampling points on concentric circles and turning the
 * cutter's position at each point into connected contours. For each layer it resets the layer's
 * patches and regions, computes a cut height, and caches the layer's grid (cell size, column and
 * row counts, per-cell edge lists) in fields. Each circle point is then tested only against edges
 * in the grid cells within the cutter radius. Finished segment groups are raised by currentValue,
 * clamped up to origin.Z and folded into the shared depth minimum, while isBusy stays true and
 * progress text is posted to the document.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class AnimatedPanel : Shape3D
    {
        private void GenerateToolpath()
        {
            // lastReport and reportInterval limit progress messages in the inner loop to one per
            // 100 ms of Environment.TickCount.
            var lastReport = Environment.TickCount;
            const int reportInterval = 100;

            isBusy = true;
            theme.Configure(theme.Diameter(), 1d);

            // A zero diameter stops the run after a message; isBusy is reset here because the
            // normal reset at the end is skipped.
            if (theme.Diameter() == 0d)
            {
                ArcShape.ShowMessage(StringDecoder.DecodeString5(1434660597), 635, 535);
                isBusy = false;
                return;
            }

            // depth starts at double.MaxValue so the first Math.Min against any edge Z replaces
            // it; across all layers it keeps the lowest Z seen.
            depth = double.MaxValue;

            var diameter = theme.Diameter();

            foreach (var layer in layers)
            {
                canvas.GetDocument().NotifyNamedChange(
                    string.Concat(
                        StringDecoder.DecryptString(1890623515),
                        name,
                        StringDecoder.DecodeString2(1906432756),
                        Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432759))));

                Throttle.Wait(250);

                layer.ClearPatches();

                var height = elevation;

                layer.Tolerance(baseLevel);
                layer.Tolerance(origin.Z);

                layer.Solids().Clear();
                layer.Regions().Clear();
                // The layer's regions are rebuilt from attachedNodes every pass, so earlier
                // contents never carry over.
                layer.Regions().AddRange(attachedNodes);

                height = layer.ComputeCutHeight(diameter, height, alignment2);

                var bounds = layer.TotalBounds2D();
                var bounds3D = layer.TotalBounds3D();

                // These fields hold the current layer's grid for the lookups below: offset is the
                // cell size, startIndex the column count, endIndex the row count, and segmentLinks
                // the edges listed per [column][row].
                offset = layer.CellSize();
                startIndex = layer.ColumnCount();
                endIndex = layer.RowCount();
                segmentLinks = layer.CellLists();
                gridCells = layer.SegmentGroups();

                layer.FillColor(color);
                layer.ClearPatches();

                canvas.GetDocument().NotifyNamedChange(
                    string.Concat(
                        StringDecoder.DecodeString(540082151),
                        name,
                        StringDecoder.DecodeString6(224054109),
                        Localizer.Creator.Translate(StringDecoder.DecodeString6(224054108))));

                Contour contour = null;

                // previous starts one unit above the top of the 3D bounds; it is replaced by the
                // first hit and read only by later edges.
                var previous = new Point3D(bounds.X, bounds.Y, bounds3D.Z + bounds3D.SizeZ + 1d);

                var outerRadius = Interpolator.Choose(maximum / 2d, offsetY / 2d, 716, 642) + lineWidth;

                canvas.GetView().Refresh();

                var circles = new List<List<double[]>>();

                // Rings are spaced by minimum, from the chosen start radius up to but not
                // including outerRadius, all centred on (0, 0) at the cut height.
                for (var radius = Interpolator.Choose(theme.Diameter() / 2d, labelSize + minimum - lineWidth, 878, 800);
                    radius < outerRadius;
                    radius += minimum)
                {
                    circles.Add(Tolerances.Circle(0d, 0d, radius, height));
                }

                var done = 0d;
                var total = 0d;

                // total is the number of points over all rings and is the denominator of the
                // progress percentage.
                foreach (var circle in circles)
                {
                    total += circle.Count;
                }

                canvas.GetDocument().NotifyNamedChange(
                    string.Concat(new string[]
                    {
                        StringDecoder.DecodeString(540082151),
                        name,
                        StringDecoder.DecodeString3(1540053431),
                        Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998911)),
                        StringDecoder.DecodeString2(1906432525)
                    }));

                foreach (var circle in circles)
                {
                    var groups = layer.AddSegmentGroup();
                    contour = layer.AppendSegment(contour);

                    foreach (var point in circle)
                    {
                        // done is counted before the suspend check, so a suspended run still
                        // counts the point it stopped on.
                        done++;

                        if (Shape3D.IsSuspended)
                        {
                            // break leaves only this ring's point loop; each following ring then
                            // stops at its first point, and its groups are still post-processed.
                            break;
                        }

                        // Ring points are shifted by origin plus half of maximum and offsetY, so
                        // the rings are centred inside that area.
                        var x = point[0] + origin.X + maximum / 2d;
                        var y = point[1] + origin.Y + offsetY / 2d;

                        var hit = false;
                        var tool = new Box3D(x, y, origin.Z);

                        // The cell window covers the cutter's radius plus one spare cell each way.
                        // Example: x = 10, radius 2, bounds.X = 0, offset 1 gives firstColumn 7
                        // and lastColumn 13, so columns 7 to 12 are scanned unless the column
                        // count is lower.
                        var firstColumn = Math.Max(0, (int)((x - theme.Radius() - bounds.X) / offset) - 1);
                        var firstRow = Math.Max(0, (int)((y - theme.Radius() - bounds.Y) / offset) - 1);
                        var lastColumn = Math.Min(startIndex, (int)((x + theme.Radius() - bounds.X) / offset) + 1);
                        var lastRow = Math.Min(endIndex, (int)((y + theme.Radius() - bounds.Y) / offset) + 1);

                        // A point at or past the far edge would start at the column count;
                        // stepping back one keeps the first index inside the grid.
                        if (firstColumn == startIndex)
                        {
                            firstColumn--;
                        }

                        if (firstRow == endIndex)
                        {
                            firstRow--;
                        }

                        // Widening an empty or inverted range by one makes the loops visit at
                        // least one column and one row.
                        if (lastColumn <= firstColumn)
                        {
                            lastColumn++;
                        }

                        if (lastRow <= firstRow)
                        {
                            lastRow++;
                        }

                        // The flat shortcut only applies when the mill type is Flat and every cell
                        // in the window is filled; one unfilled cell switches it off.
                        var flat = theme.MillType() == TORVITRO.Cam.MillType.Flat;

                        for (var column = firstColumn; column < lastColumn; column++)
                        {
                            for (var row = firstRow; row < lastRow; row++)
                            {
                                if (!layer.CellFilled()[column][row])
                                {
                                    flat = false;
                                }

                                // The first pass clears the visited mark on every edge in the
                                // window, so that in the second pass an edge listed in several
                                // cells is tested only once for this point.
                                if (segmentLinks[column] != null && segmentLinks[column][row] != null)
                                {
                                    foreach (var edge in segmentLinks[column][row])
                                    {
                                        edge.SetVisited(false);
                                    }
                                }
                            }
                        }

                        for (var column = firstColumn; column < lastColumn; column++)
                        {
                            for (var row = firstRow; row < lastRow; row++)
                            {
                                if (segmentLinks[column] != null && segmentLinks[column][row] != null)
                                {
                                    foreach (var edge in segmentLinks[column][row])
                                    {
                                        if (edge.IsVisited())
                                        {
                                            continue;
                                        }

                                        // Collides takes tool by reference and may change it; the
                                        // final tool vector becomes the target point.
                                        if (theme.Cutter().Collides(ref tool, edge))
                                        {
                                            hit = true;

                                            // With the flat shortcut the first colliding edge
                                            // settles the position: its Z is written into the tool
                                            // and the edge, row and column loops all stop.
                                            if (flat)
                                            {
                                                tool.WriteX(edge.Location().Z);
                                                break;
                                            }
                                        }

                                        edge.SetVisited(true);
                                    }
                                }

                                if (Environment.TickCount - lastReport > reportInterval && total > 0d)
                                {
                                    canvas.GetDocument().NotifyNamedChange(
                                        string.Concat(new object[]
                                        {
                                            StringDecoder.DecodeString(540082151),
                                            name,
                                            StringDecoder.DecodeString3(1540053431),
                                            Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998911)),
                                            StringDecoder.DecodeString2(1906432526),
                                            (int)(done / total * 100d),
                                            StringDecoder.DecodeString6(224054104)
                                        }));

                                    Diagnostics2.DoEvents();
                                    lastReport = Environment.TickCount;
                                }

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

                        var target = VectorMath.ToPoint(tool.GetVector());

                        // When nothing is hit and isEnabled is set, the point is kept at origin.Z
                        // and treated as a hit, so the contour continues unbroken.
                        if (!hit && isEnabled)
                        {
                            target = new Point3D(x, y, origin.Z);
                            hit = true;
                        }

                        if (hit)
                        {
                            // The first point of a contour has no predecessor, so it is stored as
                            // a zero-length edge; later points link from previous to the new
                            // target.
                            if (contour.Count == 0)
                            {
                                contour.Add(new ArcEdge(target, target, null));
                            }
                            else
                            {
                                contour.Add(new ArcEdge(previous, target, null));
                            }

                            previous = target;
                        }
                        else if (contour.Count > 0)
                        {
                            // A miss ends the current contour: it is handed to the layer, and the
                            // returned contour takes its place for later hits.
                            contour = layer.AppendSegment(contour);
                        }
                    }

                    // A positive currentValue is added to the Z of each edge's start and end, and
                    // to the center of edges that are not lines, through the Set...X setters.
                    if (currentValue > 0d)
                    {
                        foreach (var group in groups)
                        {
                            foreach (var item in group)
                            {
                                foreach (var edge in item)
                                {
                                    edge.SetStartX(edge.StartPoint().Z + currentValue);
                                    edge.SetEndX(edge.EndPoint().Z + currentValue);

                                    if (!edge.IsLine())
                                    {
                                        edge.SetCenterX(edge.Center().Z + currentValue);
                                    }
                                }
                            }
                        }
                    }

                    // Clamping runs after the currentValue shift, so no endpoint of this ring ends
                    // up below origin.Z.
                    foreach (var group in groups)
                    {
                        foreach (var item in group)
                        {
                            foreach (var edge in item)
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

                    // depth is taken after clamping, so these edges never lower it past origin.Z.
                    foreach (var group in groups)
                    {
                        foreach (var item in group)
                        {
                            foreach (var edge in item)
                            {
                                depth = Math.Min(depth, edge.StartPoint().Z);
                                depth = Math.Min(depth, edge.EndPoint().Z);
                            }
                        }
                    }

                    layer.AddSegmentGroups(groups);

                    // A contour still open at the end of the ring is handed to the layer so its
                    // points are kept.
                    if (contour.Count > 0)
                    {
                        layer.AppendSegment(contour);
                    }
                }

                foreach (var cellGroup in gridCells)
                {
                    for (var index = 0; index < cellGroup.Count; index++)
                    {
                        var cell = cellGroup[index];

                        for (var item = 0; item < cell.Count; item++)
                        {
                            // Empty inner lists are removed; item-- undoes the index shift.
                            // Example: with counts [0, 0, 3], both leading entries are dropped and
                            // the list of 3 is kept.
                            if (cell[item].Count == 0)
                            {
                                cell.RemoveAt(item--);
                            }
                        }
                    }
                }

                layer.ReleaseCells();
            }

            // Both flags are cleared only after every layer has finished, and then the document is
            // notified once.
            isBusy = false;
            isDirty = false;

            canvas.GetDocument().NotifyChange();
        }
    }
}
