/*
 * Builds toolpath geometry for each grid in Layers2. The tool profile is built first. Then each
 * grid is reset and laid out from Layers, mesh outlines are optionally offset by Tolerance, and a
 * DockLayout turns them into segments. Those segments are resampled and traced point by point into
 * the grid through TraceContourLine. Progress text goes to the page manager at most about every
 * 100 ms, with DoEvents calls between steps, and isBusy and isDirty are cleared only after every
 * grid is processed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;
using Geometry;

namespace Geometry
{
    public partial class ToolpathBuilder : SketchElement
    {
        /// <summary>
        /// The locked argument reaches only the DockLayout. Nothing is traced when the tool profile
        /// yields a zero diameter.
        /// </summary>
        private void BuildModel(bool locked)
        {
            // lastTick is passed by ref into TraceContourLine and reset after each progress
            // refresh, so this loop and the tracer share one 100 ms throttle.
            int lastTick = Environment.TickCount;
            int refreshInterval = 100;
            isBusy = true;
            // The profile is built before Diameter is read, because both the zero check and the
            // layout use the diameter it yields.
            currentTool.BuildProfile(Repeat);
            if (currentTool.Diameter == 0d)
            {
                MessageBox.Show(StringDecoder.ResolveString3(1195819566));
                return;
            }

            Margin = double.MaxValue;
            double diameter = currentTool.Diameter;
            foreach (VoxelGrid grid in Layers2)
            {
                Stroke.GetPageManager().RequestNamedRefresh(StringDecoder.DecodeString5(1122166550) + Label + StringDecoder.ResolveString(1296866975) + Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866974)));
                grid.SetDrawOutline(false);
                DelayHelper.Wait(250);
                grid.ClearFragmentsAndGroups();

                // step starts as Speed, but ComputeLayout returns the value that resampling and
                // tracing actually use.
                double step = Speed;
                grid.SetTolerance(origin.Z);
                // Blocks and sections are emptied before Layers is added back, so the layout sees
                // only the current shapes and no duplicates from an earlier build.
                grid.GetBlocks().Clear();
                grid.GetSections().Clear();
                grid.GetSections().AddRange(Layers);
                step = grid.ComputeLayout(diameter, step, Corner);

                bounds2 = grid.GetBounds2D();
                Rect area = grid.GetBounds2D();
                // A negative Tolerance shrinks the area; WPF's Rect.Inflate turns it into
                // Rect.Empty if it would shrink past zero size.
                area.Inflate(Tolerance, Tolerance);
                // These fields are read after ComputeLayout, so they describe the grid as it was
                // just laid out.
                cellSize = grid.GetCellSize();
                columns = grid.GetColumnCount();
                minRow = grid.GetRowCount();
                cellSegments = grid.GetCellLists();
                Edges = grid.GetPointGroups();
                grid.SetBaseColor(FillColor);
                grid.ClearFragmentsAndGroups();
                Stroke.GetPageManager().RequestNamedRefresh(StringDecoder.ResolveString(1296866912) + Label + StringDecoder.ResolveString3(1195819569) + Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819580)));
                BoundsMath.DoEvents();

                SegmentPath currentPath = null;
                DockLayout layout = new DockLayout();
                List<SegmentPath> meshPaths = new List<SegmentPath>();
                // Only shapes whose Layout() is Mesh contribute outlines; other kinds are ignored
                // here.
                foreach (Shape2 shape in Layers)
                {
                    if (shape.Layout() == ShapeKind.Mesh)
                        meshPaths.AddRange(PanelExtensions.CopyPanels(((MeshBody)shape).Points2()));
                }
                foreach (SegmentPath path in meshPaths)
                    path.ScaleSegments(0d);

                if (Tolerance != 0d)
                {
                    PanelExtensions.SetFlipped(meshPaths, IsClosed2);
                    // WrapAll's nodes count as outer boundaries and their direct children as inner
                    // ones; deeper descendants are not collected by these loops.
                    List<SceneNode> nodes = PolygonClipper.WrapAll(meshPaths);
                    List<SegmentPath> innerPaths = new List<SegmentPath>();
                    List<SegmentPath> outerPaths = new List<SegmentPath>();
                    foreach (SceneNode node in nodes)
                    {
                        outerPaths.Add(node.ToPath());
                        foreach (SceneNode child in node.Children)
                            innerPaths.Add(child.ToPath());
                    }
                    foreach (SegmentPath path in outerPaths)
                    {
                        // Outer and inner outlines are offset in opposite senses, and the
                        // magnitude passed is always positive. With Tolerance 2, outer paths go to
                        // BuildAltSegments(path, 2) and inner ones to RebuildFromCurve(path, 2);
                        // with -2 the two roles swap.
                        if (Tolerance < 0d)
                        {
                            offsetter.RebuildFromCurve(path, -Tolerance);
                            layout.GetMainCurves().AddRange(offsetter.GetMainCurves());
                        }
                        else
                        {
                            offsetter.BuildAltSegments(path, Tolerance);
                            layout.GetMainCurves().AddRange(offsetter.GetAltCurves());
                        }
                    }
                    foreach (SegmentPath path in innerPaths)
                    {
                        if (Tolerance > 0d)
                        {
                            offsetter.RebuildFromCurve(path, Tolerance);
                            layout.GetMainCurves().AddRange(offsetter.GetMainCurves());
                        }
                        else
                        {
                            offsetter.BuildAltSegments(path, -Tolerance);
                            layout.GetMainCurves().AddRange(offsetter.GetAltCurves());
                        }
                    }
                }
                else
                {
                    // With zero Tolerance, the copied mesh outlines enter the layout unchanged.
                    layout.GetMainCurves().AddRange(meshPaths);
                }

                // All flags are set before BuildLayout, so this build uses them.
                layout.SetCollapsed(true);
                layout.SetLocked(locked);
                layout.SetFloating(HasBorder);
                layout.SetEnabled(IsTwoSided);
                layout.SetSpacing(Overlap);
                layout.SetVisible(IsFilled2);
                layout.SetDirty(IsHatched);
                layout.SetMerged(IsClosed2);
                layout.BuildLayout(0d, currentTool.Diameter, Depth3);

                List<SegmentPath> paths = new List<SegmentPath>();
                paths.AddRange(layout.GetOtherSegments());
                // Hatching adds the pending and alternate curves on top of the other segments.
                if (IsHatched)
                {
                    paths.AddRange(layout.GetPendingSegments());
                    paths.AddRange(layout.GetAltCurves());
                }

                List<Point3D[]> contours = new List<Point3D[]>(1000);
                double totalPoints = 0d;
                double donePoints = 0d;
                Stroke.GetPageManager().RequestNamedRefresh(StringDecoder.DecodeString5(1122166550) + Label + StringDecoder.ResolveString2(2082973780) + Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591307)) + StringDecoder.DecryptString(65597352));

                List<List<Point3D>> polylines = new List<List<Point3D>>();
                foreach (SegmentPath path in paths)
                {
                    List<Point3D> points = path.GetPoints();
                    // Paths that resample to nothing are dropped, so polyline[0] below always
                    // exists. They still add zero to totalPoints.
                    points = ResamplePolyline(points, step);
                    if (points.Count > 0)
                        polylines.Add(points);
                    totalPoints += points.Count;
                }

                // The area is grown to cover every path as well. For example, an area of
                // (0,0,10,10) with paths spanning x -2..12 and y 1..8 becomes (-2,0,14,10).
                if (paths.Count > 0)
                {
                    Rect pathBounds = paths[0].GetBounds();
                    for (int i = 1; i < paths.Count; i++)
                        pathBounds.Union(paths[i].GetBounds());
                    double left = Math.Min(area.X, pathBounds.X);
                    double top = Math.Min(area.Y, pathBounds.Y);
                    double width = Math.Max(area.Right, pathBounds.Right) - left;
                    double height = Math.Max(area.Bottom, pathBounds.Bottom) - top;
                    area = new Rect(left, top, width, height);
                }

                BoundsMath.DoEvents();
                foreach (List<Point3D> polyline in polylines)
                {
                    // Tracing stops once IsInitialized is true; it is checked before each polyline
                    // and each point. After an inner break, the current polyline's groups are
                    // still shifted, merged and added.
                    if (IsInitialized)
                        break;
                    List<List<SegmentPath>> groups = grid.AddGroupList();
                    // The grid's AddPoint supplies a new currentPath per polyline. It is passed by
                    // ref, so TraceContourLine may replace it.
                    currentPath = grid.AddPoint(currentPath);
                    // position starts at the polyline's first point and is updated by ref as
                    // points are traced. Its starting Z is also passed as a separate value.
                    Point3D position = polyline[0];
                    foreach (Point3D point in polyline)
                    {
                        donePoints++;
                        if (IsInitialized)
                            break;
                        TraceContourLine(point.X, point.Y, area, contours, grid, ref position, position.Z, ref currentPath, step, ref lastTick, donePoints, totalPoints, refreshInterval, true);
                        if (Environment.TickCount - lastTick > refreshInterval)
                        {
                            // The percentage is truncated. For example, 250 of 1000 points shows
                            // 25. totalPoints cannot be zero here because every polyline holds at
                            // least one point.
                            Stroke.GetPageManager().RequestNamedRefresh(StringDecoder.ResolveString(1296866912) + Label + StringDecoder.DecodeString5(1122166558) + Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434068)) + StringDecoder.DecodeString2(673209586) + (int)(donePoints / totalPoints * 100d) + StringDecoder.ResolveString3(1195819574));
                            BoundsMath.DoEvents();
                            lastTick = Environment.TickCount;
                        }
                    }

                    // A positive Angle raises the Z of every arc's start and end, and of its
                    // center only when the arc is not straight.
                    if (Angle > 0d)
                    {
                        foreach (List<SegmentPath> group in groups)
                            foreach (SegmentPath path in group)
                                foreach (Arc2 segment in path)
                                {
                                    segment.SetStartCoordinate(segment.StartPoint.Z + Angle);
                                    segment.SetEndCoordinate(segment.EndPoint.Z + Angle);
                                    if (!segment.IsStraight)
                                        segment.SetCenterCoordinate(segment.CenterPoint.Z + Angle);
                                }
                    }
                    // Degenerate segments are merged after the Z shift, and only in non-empty
                    // paths.
                    foreach (List<SegmentPath> group in groups)
                        foreach (SegmentPath path in group)
                            if (path.Count > 0)
                                path.MergeDegenerate();

                    grid.AddGroups(groups);
                    // The trailing path is stored only if tracing put segments into it.
                    if (currentPath.Count > 0)
                        grid.AddPoint(currentPath);
                    Initializer.Update();
                }

                // Empty paths are pruned from Edges. The j-- after RemoveAt keeps the element that
                // shifted into slot j from being skipped.
                grid.ClearCellData();
                foreach (List<List<SegmentPath>> edgeGroup in Edges)
                {
                    for (int i = 0; i < edgeGroup.Count; i++)
                    {
                        List<SegmentPath> edgeList = edgeGroup[i];
                        for (int j = 0; j < edgeList.Count; j++)
                        {
                            if (edgeList[j].Count == 0)
                                edgeList.RemoveAt(j--);
                        }
                    }
                }
            }

            // The busy and dirty flags are cleared and a silent refresh is requested only after
            // every grid has been processed.
            isBusy = false;
            isDirty = false;
            Stroke.GetPageManager().RequestSilentRefresh();
        }
    }
}
