using TORVITRO;
using PririTra;
using PririTra.Script;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ChartSeries3D : Shape3D
    {
        /// <summary>
        /// The contour build for cutters other than ball and flat, as AnimatedPanel's
        /// BuildContours: the walk of BuildToolpath, but each step probes the cutter's footprint
        /// points straight down through the edges under them and takes the highest contact. A
        /// rise or drop of more than twice the diameter is cut as a level move and a plunge.
        /// </summary>
        private void BuildContours()
        {
            int lastTick = Win32Api.Gdi.GetTickCount(675, 703);
            int progressInterval = 100;
            // Stays true for the whole build and is reset only after every mesher is done; the
            // early return on a zero diameter leaves it set.
            this.cancelRequested = true;
            this.seriesStyle.SetDiameter(this.seriesStyle.GetDiameter(), 1.0);
            // A zero diameter would make the tool reach no cells and produce no cut, so the build
            // stops before any mesher is touched.
            if (this.seriesStyle.GetDiameter() == 0.0)
            {
                ArcShape.ShowMessage(StringDecoder.DecodeString5(1434660597), 530, 638);
                return;
            }
            // Starts at double.MaxValue so that the first edge endpoint read in the depth scan
            // always replaces it.
            this.depth = double.MaxValue;
            double toolDiameter = this.seriesStyle.GetDiameter();
            double toolDiameter2 = toolDiameter * 2;
            foreach (GridMesher mesher in this.bars)
            {
                this.canvas.GetDocument().NotifyNamedChange(MessageFactory.Concat(StringDecoder.DecryptString(1890623515), this.name, StringDecoder.DecodeString2(1906432756), Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432759)), 105, 55));
                UiHelper.Sleep(250);
                mesher.ClearPatches();
                // Seeds the cut height from lastRatio; ComputeCutHeight below gets it as a
                // starting value and returns the one the path uses.
                double cutHeight = this.lastRatio;
                mesher.Tolerance(this.lineWidth);
                mesher.Tolerance(PrintSettings.GetPointZ(ref this.origin, 330, 377));
                mesher.Solids().Clear();
                mesher.Regions().Clear();
                mesher.Regions().AddRange(this.features);
                cutHeight = mesher.ComputeCutHeight(toolDiameter, cutHeight, this.endStyle);
                Rect bounds = mesher.TotalBounds2D();
                // Inflated is a separate copy of the bounds; cell indices below are measured from
                // the uninflated bounds.
                Rect inflated = mesher.TotalBounds2D();
                RectOps.Inflate(ref inflated, Interpolator.Combine(toolDiameter, DrillToolpath2.Scale(this.margin, 849, 844), 733, 659), Interpolator.Combine(toolDiameter, DrillToolpath2.Scale(this.margin, 1015, 1002), 414, 464), 627, 527);
                Rect3D bounds3D = mesher.TotalBounds3D();
                this.opacity = mesher.CellSize();
                this.columnCount = mesher.ColumnCount();
                this.rowCount = mesher.RowCount();
                this.edgeBuckets = mesher.CellLists();
                this.faceLayers = mesher.SegmentGroups();
                mesher.FillColor(this.color);
                mesher.ClearPatches();
                this.canvas.GetDocument().NotifyNamedChange(MessageFactory.Concat(StringDecoder.DecodeString(540082151), this.name, StringDecoder.DecodeString6(224054109), Localizer.Creator.Translate(StringDecoder.DecodeString6(224054108)), 776, 854));
                Contour contour = null;
                // Starts the rapid point at a bounds corner, one unit above the top of the 3D
                // bounds, so the first real move comes down from clear height.
                Point3D lastPoint = new Point3D(SerialController.SelectRectEdge(ref bounds, 878, 776), StringSplitter.GetRectY(ref bounds, 577, 518), BinaryHelpers.GetRect3DZ(ref bounds3D, 470, 411) + Win32Api.Gdi.GetSizeZ(ref bounds3D, 227, 143) + 1.0);
                Point3D contactPoint = new Point3D();
                double x = 0.0;
                double y = 0.0;
                Interpolator.Combine(this.endAngle / 2.0, this.depth2 / 2.0, 625, 575);
                // The path step follows the drawing unit, 0.001 in millimetres and 0.0001
                // otherwise.
                double step = this.canvas.GetSettings().GetUnit() == TORVITRO.GraphicsUnit.Millimeter ? 0.001 : 0.0001;
                List<double[]> path = Tolerances.GeneratePath(this.lastDepth, this.endAngle / 2.0 + this.margin, step, cutHeight, false);
                Point3D start = new Point3D(0.0, 0.0, 0.0);
                if (this.cornerRadius > 0.0)
                {
                    // With a positive cornerRadius, leading path points closer than that radius to
                    // the origin are dropped, so the cut starts outside that circle.
                    while (path.Count > 0 && VectorMath.Distance(start, new Point3D(path[0][0], path[0][1], 0.0)) < this.cornerRadius)
                    {
                        path.RemoveAt(0);
                    }
                }
                double done = 0.0;
                double total = path.Count;
                Document2 document = this.canvas.GetDocument();
                string[] parts = new string[5];
                parts[0] = StringDecoder.DecodeString(540082151);
                parts[1] = this.name;
                parts[2] = StringDecoder.DecodeString3(1540053431);
                parts[3] = Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998911));
                parts[4] = StringDecoder.DecodeString2(1906432525);
                document.NotifyNamedChange(MillToolpath.Concat(parts, 649, 678));
                // The group is made before the first contour is appended, so contours appended
                // during the walk belong to it.
                List<List<Contour>> groups = mesher.AddSegmentGroup();
                contour = mesher.AppendSegment(contour);
                foreach (double[] pathPoint in path)
                {
                    // Counted before the abort check, so the progress ratio includes the step on
                    // which the walk stops.
                    done++;
                    if (Shape3D.IsSuspended)
                    {
                        break;
                    }
                    x = pathPoint[0] + CurvePath.ExtractX(ref this.origin, 152, 253) + this.endAngle / 2.0;
                    y = pathPoint[1] + ImageLibrary.GetY(ref this.origin, 290, 373) + this.depth2 / 2.0;
                    bool hit = false;
                    List<Point3D> footprint = this.seriesStyle.GetFootprint(new Point3D(x, y, 0.0));
                    Point3D position = contactPoint;
                    List<Point3D[]> preview = new List<Point3D[]>();
                    // contactPoint is reset to the step at the previous height before the
                    // footprint is probed; Intersect overwrites it through ref.
                    contactPoint = new Point3D(x, y, lastPoint.Z);
                    foreach (Point3D foot in footprint)
                    {
                        // The probe line runs from 10 units above the mesher's top to 10 units
                        // below its base, so any surface in it is crossed.
                        Point3D top = new Point3D(foot.X, foot.Y, mesher.OriginZ() + mesher.SizeZ() + 10.0);
                        Point3D bottom = new Point3D(foot.X, foot.Y, mesher.OriginZ() - 10.0);
                        int firstColumn = Math.Max(0, (int)((foot.X - bounds.X) / this.opacity));
                        int firstRow = Math.Max(0, (int)((foot.Y - bounds.Top) / this.opacity));
                        int lastColumn = Math.Min(this.columnCount, firstColumn + 1);
                        int lastRow = Math.Min(this.rowCount, firstRow + 1);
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
                                if (this.edgeBuckets[column] != null && this.edgeBuckets[column][row] != null)
                                {
                                    Point3D highest = new Point3D();
                                    bool touched = false;
                                    foreach (Edge2 edge in this.edgeBuckets[column][row])
                                    {
                                        Rect edgeBounds = edge.GetBounds();
                                        // Points lying exactly on an edge's left, right or top
                                        // bound are skipped.
                                        if (foot.X == edgeBounds.Right || foot.X == edgeBounds.X || foot.Y == edgeBounds.Y)
                                        {
                                            continue;
                                        }
                                        if (!edgeBounds.Contains(foot.X, foot.Y))
                                        {
                                            continue;
                                        }
                                        if (!edge.Intersect(top, bottom, ref contactPoint))
                                        {
                                            continue;
                                        }
                                        if (!touched || highest.Z < contactPoint.Z)
                                        {
                                            highest = contactPoint;
                                        }
                                        touched = true;
                                        if (mesher.CellFilled()[column][row])
                                        {
                                            break;
                                        }
                                    }
                                    if (touched)
                                    {
                                        preview.Add(new Point3D[] { foot, highest });
                                    }
                                }
                                // Progress is sent at most once per progressInterval ticks, and
                                // never when the path is empty.
                                if (Win32Api.Gdi.GetTickCount(298, 310) - lastTick > progressInterval && total > 0.0)
                                {
                                    object[] progress = new object[7];
                                    progress[0] = StringDecoder.DecodeString2(1906432738);
                                    progress[1] = this.name;
                                    progress[2] = StringDecoder.DecryptString(1890623512);
                                    progress[3] = Localizer.Creator.Translate(StringDecoder.DecodeString(540082049));
                                    progress[4] = StringDecoder.DecryptString2(687115605);
                                    progress[5] = (int)(done / total * 100.0);
                                    progress[6] = StringDecoder.DecodeString5(1434660358);
                                    this.canvas.GetDocument().NotifyNamedChange(PririTra.Script.Dot.Concat(progress, 637, 582));
                                    Diagnostics2.DoEvents();
                                    lastTick = Win32Api.Gdi.GetTickCount(362, 374);
                                }
                                // Over filled cells the first contact ends the search for this
                                // footprint point.
                                if (allFilled && preview.Count > 0)
                                {
                                    break;
                                }
                            }
                            if (allFilled && preview.Count > 0)
                            {
                                break;
                            }
                        }
                    }
                    if (preview.Count > 0)
                    {
                        hit = true;
                        Point3D best = preview[0][0];
                        position = new Point3D(x, y, preview[0][1].Z);
                        for (int n = 1; n < preview.Count; n++)
                        {
                            if (preview[n][1].Z > position.Z)
                            {
                                // A higher contact under a higher footprint point is taken only
                                // if the point rises no more than the contact does.
                                if (preview[n][0].Z > best.Z)
                                {
                                    if (preview[n][0].Z - best.Z <= preview[n][1].Z - position.Z)
                                    {
                                        position = new Point3D(x, y, preview[n][1].Z);
                                        best = preview[n][0];
                                    }
                                }
                                else
                                {
                                    position = new Point3D(x, y, preview[n][1].Z);
                                    best = preview[n][0];
                                }
                            }
                        }
                    }
                    // When hidden, a step that touches nothing still counts as a hit at the
                    // origin's height, so the contour stays unbroken.
                    if (!hit && this.isHidden)
                    {
                        position = new Point3D(x, y, PrintSettings.GetPointZ(ref this.origin, 70, 117));
                        hit = true;
                    }
                    if (hit)
                    {
                        // The first edge of a contour has zero length, at the hit point.
                        if (contour.Count == 0)
                        {
                            contour.Add(new ArcEdge(position, position, null));
                        }
                        else if (Math.Abs(lastPoint.Z - position.Z) > toolDiameter2)
                        {
                            // Going down, the tool travels level at the old height and then
                            // drops; going up, it rises in place and then travels level.
                            if (lastPoint.Z > position.Z)
                            {
                                Point3D corner = new Point3D(position.X, position.Y, lastPoint.Z);
                                contour.Add(new ArcEdge(lastPoint, corner, null));
                                contour.Add(new ArcEdge(corner, position, null));
                            }
                            else if (lastPoint.Z < position.Z)
                            {
                                Point3D corner = new Point3D(lastPoint.X, lastPoint.Y, position.Z);
                                contour.Add(new ArcEdge(lastPoint, corner, null));
                                contour.Add(new ArcEdge(corner, position, null));
                            }
                        }
                        else
                        {
                            contour.Add(new ArcEdge(lastPoint, position, null));
                        }
                        lastPoint = position;
                    }
                    else if (contour.Count > 0)
                    {
                        contour = mesher.AppendSegment(contour);
                    }
                }
                // Shifts start, end and, for arcs, centre values by cachedDepth; straight edges
                // have no centre.
                if (this.cachedDepth > 0.0)
                {
                    foreach (List<Contour> group in groups)
                    {
                        foreach (Contour item in group)
                        {
                            foreach (ArcEdge edge in item)
                            {
                                Point3D startPoint = edge.StartPoint();
                                edge.SetStartX(PrintSettings.GetPointZ(ref startPoint, 745, 730) + this.cachedDepth);
                                Point3D endPoint = edge.EndPoint();
                                edge.SetEndX(PrintSettings.GetPointZ(ref endPoint, 1020, 975) + this.cachedDepth);
                                if (!edge.IsLine())
                                {
                                    Point3D center = edge.Center();
                                    edge.SetCenterX(PrintSettings.GetPointZ(ref center, 534, 549) + this.cachedDepth);
                                }
                            }
                        }
                    }
                }
                foreach (List<Contour> group in groups)
                {
                    foreach (Contour item in group)
                    {
                        // Short segments are merged before clamping, so clamping uses the merged
                        // endpoints.
                        item.MergeShortSegments();
                        foreach (ArcEdge edge in item)
                        {
                            Point3D point = edge.StartPoint();
                            // Endpoints below the origin's height are lifted to it, so no edge
                            // goes deeper than that floor.
                            if (PrintSettings.GetPointZ(ref point, 817, 770) < PrintSettings.GetPointZ(ref this.origin, 978, 993))
                            {
                                edge.SetStartX(PrintSettings.GetPointZ(ref this.origin, 786, 801));
                            }
                            point = edge.EndPoint();
                            if (PrintSettings.GetPointZ(ref point, 252, 207) < PrintSettings.GetPointZ(ref this.origin, 340, 359))
                            {
                                edge.SetEndX(PrintSettings.GetPointZ(ref this.origin, 447, 396));
                            }
                        }
                    }
                }
                // Runs after the offset and clamp, so depth records the lowest height actually cut
                // over all meshers.
                foreach (List<Contour> group in groups)
                {
                    foreach (Contour item in group)
                    {
                        foreach (ArcEdge edge in item)
                        {
                            this.depth = Math.Min(this.depth, edge.StartPoint().Z);
                            this.depth = Math.Min(this.depth, edge.EndPoint().Z);
                        }
                    }
                }
                mesher.AddSegmentGroups(groups);
                // The last contour is added only if it holds edges, so an empty one is never
                // appended.
                if (contour.Count > 0)
                {
                    mesher.AppendSegment(contour);
                }
                foreach (List<List<Contour>> layer in this.faceLayers)
                {
                    for (int layerIndex = 0; layerIndex < layer.Count; layerIndex++)
                    {
                        List<Contour> contours = layer[layerIndex];
                        for (int index = 0; index < contours.Count; index++)
                        {
                            if (contours[index].Count == 0)
                            {
                                // Decrements index after removal so the item that moves into that
                                // slot is still checked.
                                contours.RemoveAt(index--);
                            }
                        }
                    }
                }
                // Cells are released only after every use of the buckets and layers taken from
                // this mesher.
                mesher.ReleaseCells();
            }
            this.cancelRequested = false;
            this.isDirty = false;
            this.canvas.GetDocument().NotifyChange();
        }
    }
}
