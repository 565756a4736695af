/*
 * Turns each stroke's layer surfaces into cutting paths and stores the results as segment groups
 * on that stroke. For each stroke it resets the mesher, computes a cut step, captures the grid
 * layout in instance fields and collects contours from surface layers. Those contours may be
 * offset by Thickness2, then laid out by a RouteGenerator. Every route is simplified and traced
 * point by point through TraceContours, which shares the running start point, segment, timing and
 * progress counters. Each path's groups are then biased, merged and handed back to the stroke, and
 * empty contours are pruned.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;
using PririTra.Script;

namespace Geometry
{
    public partial class ToolpathGenerator : Shape3D
    {
        private void BuildSurface(bool mirror)
        {
            // The progress timer is seeded here and read again after each traced point, so a
            // report goes out at most once per reportInterval ticks.
            int lastReport = Win32Api.Gdi.GetTickCount(531, 527);
            int reportInterval = 100;
            invertAxis = true;
            // The zero-diameter check comes after Configure, so it sees the cutter as set up for
            // this run; on failure the method returns before any stroke is touched.
            cutter.Configure(Repeat, 1.0);
            if (cutter.GetDiameter() == 0.0)
            {
                ArcShape.ShowMessage(StringDecoder.DecodeString4(1467998797), 633, 533);
                return;
            }
            // Gap is set to double.MaxValue before any stroke is processed.
            this.Gap = double.MaxValue;
            double diameter = cutter.GetDiameter();
            foreach (GridMesher current in this.Strokes)
            {
                canvas.GetDocument().NotifyNamedChange(PathBuilder.Concat(StringDecoder.DecodeString6(224054176), name, StringDecoder.Decrypt(957506112), Localizer.Culture.Localize(StringDecoder.Decrypt(957506223)), 96, 62));
                current.IsClosed(false);
                ThreadPause.Sleep(250);
                current.ClearPatches();
                double step = tolerance;
                current.Tolerance(PrintSettings.GetPointZ(ref origin, 226, 209));
                current.Solids().Clear();
                current.Regions().Clear();
                current.Regions().AddRange(this.Layers);
                // The step starts at tolerance and is replaced by the mesher's cut height for this
                // diameter and Travel; SimplifyPath and TraceContours both use it later.
                step = current.ComputeCutHeight(diameter, step, Travel);
                // These calls copy the stroke's grid layout into instance fields, so each stroke
                // overwrites the previous stroke's values.
                bounds2 = current.TotalBounds2D();
                Rect area = current.TotalBounds2D();
                // area is the 2D bounds grown by Thickness2 on each axis, so it can still hold
                // outlines that the thickness offset pushes outward.
                RectOps.Inflate(ref area, this.Thickness2, this.Thickness2, 240, 140);
                Rect3D extent = current.TotalBounds3D();
                cellSize = current.CellSize();
                columnCount = current.ColumnCount();
                currentPass = current.RowCount();
                gridCells = current.CellLists();
                StrokeGroups = current.SegmentGroups();
                current.FillColor(color);
                current.ClearPatches();
                canvas.GetDocument().NotifyNamedChange(PathBuilder.Concat(StringDecoder.Decrypt(957506117), name, StringDecoder.DecodeString4(1467998796), Localizer.Culture.Localize(StringDecoder.DecodeString4(1467998911)), 154, 196));
                Diagnostics2.Refresh();
                Contour segment = null;
                // X and Y come from bounds2, and Z is the sum of two extent values plus 1.0. This
                // start is replaced by each path's first point before tracing.
                Point3D start = new Point3D(SerialController.SelectRectEdge(ref bounds2, 808, 846), StringSplitter.RectY(ref bounds2, 684, 747), BinaryHelpers.GetRect3DZ(ref extent, 257, 332) + Win32Api.Gdi.GetSizeZ(ref extent, 22, 122) + 1.0);
                RouteGenerator routes = new RouteGenerator();
                List<Contour> contours = new List<Contour>();
                foreach (DrawingItem item in this.Layers)
                {
                    // Only surface layers add contours, and their point lists are expanded through
                    // ToAlternateList.
                    if (item.Transform != ElementKind.Surface)
                    {
                        continue;
                    }
                    contours.AddRange(MeshExtensions.ToAlternateList(((SurfaceModel)(object)item).Points));
                }
                foreach (Contour contour in contours)
                {
                    contour.OffsetAll(0.0);
                }
                // A zero thickness skips grouping and offsetting, and the contours go straight to
                // the router.
                if (this.Thickness2 != 0.0)
                {
                    MeshExtensions.ReverseAndSetFlag(contours, IsInverted);
                    List<ShapeGroup3> groups = BoundsMerger.WrapItems(contours);
                    List<Contour> holes = new List<Contour>();
                    List<Contour> outers = new List<Contour>();
                    // Each top-level group gives one outer outline, and each of its direct
                    // children gives a hole.
                    foreach (ShapeGroup3 group in groups)
                    {
                        outers.Add(group.GetOutline());
                        foreach (ShapeGroup3 child in group.Children)
                        {
                            holes.Add(child.GetOutline());
                        }
                    }
                    foreach (Contour outer in outers)
                    {
                        // Outers and holes use opposite sign rules, and the planner always gets a
                        // positive distance. With Thickness2 = 2, outers go through
                        // ProcessSegmentReverse(outer, 2) and keep Discarded, while holes go
                        // through ProcessSegment(hole, 2) and keep Kept; with -2 the roles swap.
                        if (this.Thickness2 < 0.0)
                        {
                            planner.ProcessSegment(outer, -this.Thickness2);
                            routes.Kept().AddRange(planner.Kept());
                        }
                        else
                        {
                            planner.ProcessSegmentReverse(outer, this.Thickness2);
                            routes.Kept().AddRange(planner.Discarded());
                        }
                    }
                    foreach (Contour hole in holes)
                    {
                        if (this.Thickness2 > 0.0)
                        {
                            planner.ProcessSegment(hole, this.Thickness2);
                            routes.Kept().AddRange(planner.Kept());
                        }
                        else
                        {
                            planner.ProcessSegmentReverse(hole, -this.Thickness2);
                            routes.Kept().AddRange(planner.Discarded());
                        }
                    }
                }
                else
                {
                    routes.Kept().AddRange(contours);
                }
                routes.SetAllowShift(true);
                routes.SetMirrorLayout(mirror);
                routes.SetKeepLanes(IsVisible);
                routes.SetUseSmoothing(IsSolid);
                routes.SetSpreadPercent(Weight);
                routes.SetCompactLayout(IsMirrored);
                routes.SetRouteLoops(this.IsLocked);
                routes.SetAlignCenter(IsInverted);
                // Routes are spaced from 0.0 using the cutter diameter and Pitch, after all layout
                // flags above are set.
                routes.BuildRoutesWithSpacing(0.0, cutter.GetDiameter(), Pitch);
                List<Contour> paths = new List<Contour>();
                paths.AddRange(routes.Queued());
                // IsLocked also turned on route loops; in that case pending and discarded routes
                // are cut too, after the queued ones.
                if (this.IsLocked)
                {
                    paths.AddRange(routes.Pending());
                    paths.AddRange(routes.Discarded());
                }
                List<Point3D[]> moves = new List<Point3D[]>(1000);
                double totalPoints = 0.0;
                double processed = 0.0;
                canvas.GetDocument().NotifyNamedChange(MillToolpath.Concat(new string[]
                {
                    StringDecoder.DecodeString6(224054176),
                    name,
                    StringDecoder.DecodeString(540082051),
                    Localizer.Culture.Localize(StringDecoder.DecryptString2(687115690)),
                    StringDecoder.DecodeString5(1434660584)
                }, 560, 543));
                List<List<Point3D>> pointLists = new List<List<Point3D>>();
                // Empty simplified paths are dropped, so every list in pointLists has a first
                // element and totalPoints counts only points that will be traced.
                foreach (Contour path in paths)
                {
                    List<Point3D> points = path.ToPoints();
                    points = this.SimplifyPath(points, step);
                    if (points.Count > 0)
                    {
                        pointLists.Add(points);
                        totalPoints += points.Count;
                    }
                }
                // paths[0] needs at least one path. area is rebuilt from Interpolator.Min of the
                // left and top values of area and the union of path bounds, with width and height
                // taken as the other combined edge minus that left or top.
                if (paths.Count > 0)
                {
                    Rect pathBounds = paths[0].ComputeBounds();
                    for (int i = 1; i < paths.Count; i++)
                    {
                        MotionDevice.Union(ref pathBounds, paths[i].ComputeBounds(), 421, 460);
                    }
                    double left = Interpolator.Min(PolygonShape.RectValue(ref area, 82, 114), PolygonShape.RectValue(ref pathBounds, 790, 822), 176, 254);
                    double top = Interpolator.Min(StringSplitter.RectY(ref area, 615, 545), StringSplitter.RectY(ref pathBounds, 444, 506), 120, 54);
                    double width = PolygonShape.ComputeAngleOrMin(SerialController.SelectRectEdge(ref area, 166, 193), SerialController.SelectRectEdge(ref pathBounds, 467, 436), 947, 936) - left;
                    double height = PolygonShape.ComputeAngleOrMin(StringSplitter.RectY(ref area, 427, 492), StringSplitter.RectY(ref pathBounds, 880, 823), 622, 629) - top;
                    area = new Rect(left, top, width, height);
                }
                Diagnostics2.Refresh();
                foreach (List<Point3D> points in pointLists)
                {
                    // Suspension is checked both here and per point. The inner break leaves only
                    // the current path, which still gets biased, merged and added; this check then
                    // stops before the next path.
                    if (Shape3D.IsSuspended)
                    {
                        break;
                    }
                    // A fresh group list is taken for each path; it is biased, merged and given
                    // back through AddSegmentGroups after tracing.
                    List<List<Contour>> segmentGroups = current.AddSegmentGroup();
                    // segment is carried across paths: AppendSegment here gives the contour that
                    // TraceContours extends by reference for this path.
                    segment = current.AppendSegment(segment);
                    start = points[0];
                    foreach (Point3D item in points)
                    {
                        Point3D point = item;
                        processed++;
                        if (Shape3D.IsSuspended)
                        {
                            break;
                        }
                        // TraceContours gets the point's X and Y, the current start, and the
                        // shared moves list, segment, timer and counters. processed has already
                        // been incremented for this point.
                        this.TraceContours(CurvePath.ExtractX(ref point, 545, 580), ImageLibrary.GetY(ref point, 573, 618), area, moves, current, ref start, PrintSettings.GetPointZ(ref start, 192, 243), ref segment, step, ref lastReport, processed, totalPoints, reportInterval, true);
                        if (Win32Api.Gdi.GetTickCount(112, 108) - lastReport > reportInterval)
                        {
                            canvas.GetDocument().NotifyNamedChange(Dot.JoinParts(new object[]
                            {
                                StringDecoder.Decrypt(957506117),
                                name,
                                StringDecoder.DecodeString6(224054109),
                                Localizer.Culture.Localize(StringDecoder.ResolveString(1017064655)),
                                StringDecoder.DecodeString3(1540053405),
                                (int)(processed / totalPoints * 100.0),
                                StringDecoder.DecodeString4(1467998905)
                            }, 3, 56));
                            Diagnostics2.Refresh();
                            lastReport = Win32Api.Gdi.GetTickCount(85, 73);
                        }
                    }
                    // A positive Bias is added to a coordinate read from every edge's start and
                    // end, and from its center when the edge is not a line.
                    if (Bias > 0.0)
                    {
                        foreach (List<Contour> group in segmentGroups)
                        {
                            foreach (Contour contour in group)
                            {
                                foreach (ArcEdge edge in contour)
                                {
                                    Point3D corner = edge.StartPoint();
                                    edge.SetStartX(PrintSettings.GetPointZ(ref corner, 684, 671) + Bias);
                                    corner = edge.EndPoint();
                                    edge.SetEndX(PrintSettings.GetPointZ(ref corner, 928, 915) + Bias);
                                    if (!edge.IsLine())
                                    {
                                        corner = edge.Center();
                                        edge.SetCenterX(PrintSettings.GetPointZ(ref corner, 208, 227) + Bias);
                                    }
                                }
                            }
                        }
                    }
                    foreach (List<Contour> group in segmentGroups)
                    {
                        foreach (Contour contour in group)
                        {
                            // Only non-empty contours are merged.
                            if (contour.Count > 0)
                            {
                                contour.MergeShortSegments();
                            }
                        }
                    }
                    current.AddSegmentGroups(segmentGroups);
                    // The trailing segment is added only when tracing put something in it.
                    if (segment.Count > 0)
                    {
                        current.AppendSegment(segment);
                    }
                    // Yields once per path.
                    ThreadHelper.Yield();
                }
                current.ReleaseCells();
                foreach (List<List<Contour>> strokeGroup in StrokeGroups)
                {
                    for (int groupIndex = 0; groupIndex < strokeGroup.Count; groupIndex++)
                    {
                        List<Contour> group = strokeGroup[groupIndex];
                        // RemoveAt(index--) moves the index back so the element that slides into
                        // the freed slot is checked next. In [a, empty, empty, b] both empties go,
                        // leaving [a, b].
                        for (int index = 0; index < group.Count; index++)
                        {
                            if (group[index].Count == 0)
                            {
                                group.RemoveAt(index--);
                            }
                        }
                    }
                }
            }
            // These resets and the document notification run once, after all strokes, and also
            // after a suspension break.
            invertAxis = false;
            this.IsEnabled = false;
            canvas.GetDocument().NotifyChange();
        }
    }
}
