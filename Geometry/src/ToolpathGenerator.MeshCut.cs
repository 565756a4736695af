/*
 * Turns the drawing's surface layers into cutter toolpaths for each mesher in Strokes and stores
 * the resulting segment groups back in that mesher. For each mesher it resets the grid, computes a
 * cut height, and caches the grid state in fields. Surface contours are then offset by Thickness2
 * (outlines and holes in opposite directions), routed into ordered paths with the cutter diameter
 * and Pitch, and simplified. Each path is fed point by point to BuildCutMoves, which builds
 * segments against the mesher while progress messages are throttled by tick count. The run stops
 * early when Shape3D.IsSuspended is set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media.Media3D;
using System.Drawing.Imaging;

using System.Windows;

namespace Geometry
{
    public partial class ToolpathGenerator : Shape3D
    {
        /// <summary>
        /// The mirror flag is passed only to the router's mirror layout setting; invertAxis is set
        /// for the duration of the build and cleared at the end together with IsEnabled.
        /// </summary>
        private void BuildMesh(bool mirror)
        {
            // lastTick and interval throttle progress notifications; lastTick is also passed by
            // ref into BuildCutMoves, which can move it forward.
            int lastTick, interval;

            lastTick = Win32Api.Gdi.TickCount(15, 19);
            interval = 100;

            invertAxis = true;
            cutter.Setup(Repeat, 1d);
            // A zero diameter would make routing spacing and cut height meaningless, so the user
            // is shown a message and nothing is built.
            if (cutter.Diameter() == 0d)
            {
                ArcShape.ShowMessage(StringDecoder.DecodeString(540082043), 123, 23);
                return;
            }

            Gap = double.MaxValue;
            double diameter = cutter.Diameter();
            foreach (GridMesher mesher in Strokes)
            {
                canvas.GetDocument().NotifyNamedChange(PathBuilder.Concat(StringDecoder.DecodeString5(1434660596), name, StringDecoder.DecodeString3(1540053431), Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053400)), 704, 670));
                mesher.IsClosed(false);
                WaitHelper.Sleep(250);
                mesher.ClearPatches();
                // step starts as the tolerance field but is replaced by ComputeCutHeight below,
                // and that result drives both path simplification and BuildCutMoves.
                double step = tolerance;
                mesher.Tolerance(PrintSettings.GetPointZ(ref origin, 44, 31));
                mesher.Solids().Clear();
                mesher.Regions().Clear();
                // Regions are reloaded from Layers before ComputeCutHeight and the bounds queries
                // run.
                mesher.Regions().AddRange(Layers);
                step = mesher.ComputeCutHeight(diameter, step, Travel);
                bounds2 = mesher.TotalBounds2D();
                Rect area = mesher.TotalBounds2D();
                // area is the mesher's 2D bounds grown by Thickness2 on each side, so offset
                // contours still fall inside it; later it is widened again to cover the routes.
                Canvas2.InflateRect(ref area, Thickness2, Thickness2, 706, 702);
                Rect3D extent = mesher.TotalBounds3D();
                // These grid values are cached in fields of this class so other members can read
                // the current mesher's grid while its paths are processed.
                cellSize = mesher.CellSize();
                columnCount = mesher.ColumnCount();
                currentPass = mesher.RowCount();
                gridCells = mesher.CellLists();
                StrokeGroups = mesher.SegmentGroups();
                mesher.FillColor(color);
                mesher.ClearPatches();
                canvas.GetDocument().NotifyNamedChange(PathBuilder.Concat(StringDecoder.DecodeString3(1540053436), name, StringDecoder.DecodeString(540082051), Localizer.Creator.Translate(StringDecoder.DecodeString(540082049)), 281, 327));
                Diagnostics2.Update();

                Contour current = null;
                // The start position takes X and Y from bounds2, and its Z is the extent's Z plus
                // its Z size plus 1.
                Point3D position = new Point3D(SerialController.SelectRectEdge(ref bounds2, 194, 164), StringSplitter.GetRectY(ref bounds2, 277, 338), BinaryHelpers.GetRect3DZ(ref extent, 581, 520) + Win32Api.Gdi.GetRect3DSizeZ(ref extent, 453, 425) + 1d);

                RouteGenerator router = new RouteGenerator();
                List<Contour> contours = new List<Contour>();
                foreach (DrawingItem item in Layers)
                {
                    // Only items whose Transform is ShapeKind.Surface contribute contours; every
                    // other layer item is ignored here.
                    if (item.Transform == ShapeKind.Surface)
                        contours.AddRange(MeshExtensions.ToAlternateList(((SurfaceModel)item).Points));
                }

                foreach (Contour contour in contours)
                    contour.OffsetAll(0d);

                // With zero thickness the contours go to the router unchanged; otherwise they are
                // nested into outlines and holes first.
                if (Thickness2 != 0d)
                {
                    BoundsMerger merger = new BoundsMerger();
                    MeshExtensions.ReverseAndSetFlag(contours, IsInverted);
                    // WrapItems groups contours into outer shapes with their enclosed children,
                    // which are treated as holes and offset in the opposite direction.
                    List<ShapeGroup3> shapeGroups = BoundsMerger.WrapItems(contours);
                    List<Contour> holes = new List<Contour>();
                    List<Contour> outlines = new List<Contour>();
                    foreach (ShapeGroup3 shapeGroup in shapeGroups)
                    {
                        outlines.Add(shapeGroup.ToContour());
                        foreach (ShapeGroup3 child in shapeGroup.Children)
                            holes.Add(child.ToContour());
                    }

                    foreach (Contour outline in outlines)
                    {
                        // The sign of Thickness2 decides which merger output is kept: for
                        // Thickness2 = -2 an outline goes through ProcessSegment(outline, 2) and
                        // its Kept list is used, while for Thickness2 = 2 it goes through
                        // ProcessSegmentReverse(outline, 2) and its Discarded list is used.
                        if (Thickness2 < 0d)
                        {
                            merger.ProcessSegment(outline, -Thickness2);
                            router.Kept().AddRange(merger.Kept());
                        }
                        else
                        {
                            merger.ProcessSegmentReverse(outline, Thickness2);
                            router.Kept().AddRange(merger.Discarded());
                        }
                    }

                    foreach (Contour hole in holes)
                    {
                        // Holes get the mirror image of the outline rule, so a positive Thickness2
                        // uses ProcessSegment and Kept for holes but the reverse call for
                        // outlines.
                        if (Thickness2 > 0d)
                        {
                            merger.ProcessSegment(hole, Thickness2);
                            router.Kept().AddRange(merger.Kept());
                        }
                        else
                        {
                            merger.ProcessSegmentReverse(hole, -Thickness2);
                            router.Kept().AddRange(merger.Discarded());
                        }
                    }
                }
                else
                {
                    router.Kept().AddRange(contours);
                }

                router.SetAllowShift(true);
                router.SetMirrorLayout(mirror);
                router.SetKeepLanes(IsVisible);
                router.SetUseSmoothing(IsSolid);
                router.SetSpreadPercent(Weight);
                router.SetCompactLayout(IsMirrored);
                router.SetRouteLoops(IsLocked);
                router.SetAlignCenter(IsInverted);
                // Route spacing uses the cutter diameter and Pitch.
                router.BuildRoutesWithSpacing(0d, cutter.Diameter(), Pitch);

                List<Contour> routes = new List<Contour>();
                routes.AddRange(router.Queued());
                // When IsLocked is set, pending and discarded routes are cut too, not only the
                // queued ones.
                if (IsLocked)
                {
                    routes.AddRange(router.Pending());
                    routes.AddRange(router.Discarded());
                }

                double totalPoints = 0d;
                double donePoints = 0d;
                Document2 document = canvas.GetDocument();
                string[] parts = new string[5];
                parts[0] = StringDecoder.DecodeString6(224054176);
                parts[1] = name;
                parts[2] = StringDecoder.DecodeString(540082051);
                parts[3] = Localizer.Creator.Translate(StringDecoder.DecryptString2(687115690));
                parts[4] = StringDecoder.DecodeString5(1434660584);
                document.NotifyNamedChange(MillToolpath.Concat(parts, 44, 3));

                List<List<Point3D>> paths = new List<List<Point3D>>();
                foreach (Contour route in routes)
                {
                    List<Point3D> points = route.ToPoints();
                    points = SimplifyPath(points, step);
                    // Empty paths are skipped, so every path processed below has a first point;
                    // only non-empty paths add to totalPoints.
                    if (points.Count > 0)
                        paths.Add(points);
                    totalPoints += points.Count;
                }

                // The cutting area is widened so it also takes in the combined bounds of all
                // routes; left and top become the smaller of the two rectangles' values, and width
                // and height are measured from that new corner.
                if (routes.Count > 0)
                {
                    Rect routeBounds = routes[0].ComputeBounds();
                    for (int routeIndex = 1; routeIndex < routes.Count; routeIndex++)
                        MotionDevice.UnionRect(ref routeBounds, routes[routeIndex].ComputeBounds(), 306, 347);

                    double left = Interpolator.MinOf(PolygonShape.RectValue(ref area, 157, 189), PolygonShape.RectValue(ref routeBounds, 210, 242), 966, 904);
                    double top = Interpolator.MinOf(StringSplitter.GetRectY(ref area, 194, 132), StringSplitter.GetRectY(ref routeBounds, 989, 923), 241, 191);
                    double width = PolygonShape.ComputeAngleOrMin(SerialController.SelectRectEdge(ref area, 55, 80), SerialController.SelectRectEdge(ref routeBounds, 423, 448), 680, 691) - left;
                    double height = PolygonShape.ComputeAngleOrMin(StringSplitter.GetRectY(ref area, 179, 244), StringSplitter.GetRectY(ref routeBounds, 399, 456), 812, 823) - top;
                    area = new Rect(left, top, width, height);
                }

                Diagnostics2.Update();
                foreach (List<Point3D> path in paths)
                {
                    // A suspension stops further paths, but cleanup of empty contours for this
                    // mesher still runs after the loop.
                    if (Shape3D.IsSuspended)
                        break;

                    List<List<Contour>> segmentGroups = mesher.AddSegmentGroup();
                    // current carries the open contour across paths: it is appended to the mesher,
                    // extended by BuildCutMoves through ref, and appended once more at the end if
                    // it holds edges.
                    current = mesher.AppendSegment(current);
                    // position jumps to the path's first point so BuildCutMoves starts each path
                    // from there rather than from the previous path's end.
                    position = path[0];
                    foreach (Point3D pathPoint in path)
                    {
                        Point3D point = pathPoint;
                        donePoints++;
                        if (Shape3D.IsSuspended)
                            break;

                        // Each point is cut at the current position's Z; BuildCutMoves receives
                        // the area, the step and the progress counters.
                        BuildCutMoves(CurvePath.ExtractX(ref point, 107, 14), ImageLibrary.GetY(ref point, 40, 127), area, mesher, ref position, PrintSettings.GetPointZ(ref position, 556, 543), ref current, step, ref lastTick, donePoints, totalPoints, interval, true);

                        // Progress is posted at most once per interval of 100 ticks; lastTick is
                        // reset after each report.
                        if (Win32Api.Gdi.TickCount(400, 396) - lastTick > interval)
                        {
                            Document2 progressDocument = canvas.GetDocument();
                            object[] progress = new object[7];
                            progress[0] = StringDecoder.DecodeString(540082151);
                            progress[1] = name;
                            progress[2] = StringDecoder.DecodeString3(1540053431);
                            progress[3] = Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998911));
                            progress[4] = StringDecoder.DecodeString2(1906432526);
                            // totalPoints is at least 1 here because this loop only runs for
                            // non-empty paths, so for 150 of 600 points the percent is 25.
                            progress[5] = (int)(donePoints / totalPoints * 100d);
                            progress[6] = StringDecoder.DecodeString6(224054104);
                            progressDocument.NotifyNamedChange(PririTra.Script.Dot.Concat(progress, 673, 666));
                            Diagnostics2.Update();
                            lastTick = Win32Api.Gdi.TickCount(5, 25);
                        }
                    }

                    // A positive Bias is added to the value read from each edge's start and end
                    // through GetPointZ, and for arcs also to the center, before the groups are
                    // stored.
                    if (Bias > 0d)
                    {
                        foreach (List<Contour> segmentGroup in segmentGroups)
                        {
                            foreach (Contour segment in segmentGroup)
                            {
                                foreach (ArcEdge edge in segment)
                                {
                                    Point3D start = edge.StartPoint();
                                    edge.SetStartX(PrintSettings.GetPointZ(ref start, 208, 227) + Bias);
                                    Point3D end = edge.EndPoint();
                                    edge.SetEndX(PrintSettings.GetPointZ(ref end, 481, 466) + Bias);
                                    if (!edge.IsLine())
                                    {
                                        Point3D center = edge.Center();
                                        edge.SetCenterX(PrintSettings.GetPointZ(ref center, 373, 326) + Bias);
                                    }
                                }
                            }
                        }
                    }

                    foreach (List<Contour> mergeGroup in segmentGroups)
                    {
                        foreach (Contour mergeContour in mergeGroup)
                        {
                            // Empty contours are skipped because MergeShortSegments is only called
                            // on contours with edges.
                            if (mergeContour.Count > 0)
                                mergeContour.MergeShortSegments();
                        }
                    }

                    // The adjusted groups go to the mesher after biasing and merging, so stored
                    // segments already include both.
                    mesher.AddSegmentGroups(segmentGroups);
                    if (current.Count > 0)
                        mesher.AppendSegment(current);
                    ThreadHelper.Yield();
                }

                mesher.ReleaseCells();
                foreach (List<List<Contour>> strokeGroup in StrokeGroups)
                {
                    for (int groupIndex = 0; groupIndex < strokeGroup.Count; groupIndex++)
                    {
                        List<Contour> list = strokeGroup[groupIndex];
                        // Empty contours are removed in place; index-- keeps the loop from
                        // skipping the element that shifts into the removed slot.
                        for (int index = 0; index < list.Count; index++)
                        {
                            if (list[index].Count == 0)
                                list.RemoveAt(index--);
                        }
                    }
                }
            }

            // The document is notified after the flags are cleared so listeners see the finished
            // state.
            invertAxis = false;
            IsEnabled = false;
            canvas.GetDocument().NotifyChange();
        }
    }
}
