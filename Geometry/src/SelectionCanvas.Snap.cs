/*
 * Moves a cursor position onto nearby drawing features and shows visual cues for whichever snap
 * took effect. ComputeSnapPoint first picks a reference point. It then applies angle and axis
 * snaps relative to that reference and to the zero axes. Next it searches sample points, item
 * points, tracker points and pairwise intersections for X and Y alignments within a tolerance that
 * depends on scale. The matching tests measure `box`, while the result is built up in `point`,
 * which starts as the passed coordinates. Along the way it positions and shows StartHandle,
 * EndHandle, LeftMarker, RightMarker and XAxis, and in Idle mode it hides the two handles before
 * returning.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class SelectionCanvas : StyledTextControl, IEditable
    {
        /// <summary>
        /// Returns the given x,y moved onto whichever snap targets apply. The steps run in a fixed
        /// order, and a later snap overwrites any coordinate set by an earlier one. forceSnap opens
        /// both snap gates no matter the view mode or tool state.
        /// </summary>
        private Point ComputeSnapPoint(double x, double y, bool forceSnap = false)
        {
            Point point = new Point(x, y);
            // The viewport origin is the reference for the angle and alignment snaps unless
            // PrimaryNode provides one below.
            Point reference = ViewportOrigin;

            // PrimaryNode supplies the reference only when nothing is highlighted, ItemCount is
            // not -1 and the node has at least two vertices. ItemCount 0 takes handle 1; otherwise
            // the handle just before ItemCount is used, so ItemCount 3 reads handle 2.
            if (!IsHighlighted && ItemCount != -1 && PrimaryNode != null && PrimaryNode.VertexCount() > 1)
            {
                if (ItemCount == 0)
                {
                    reference = VectorMath.ToPointXY(PrimaryNode.GetHandlePoint(1));
                }
                else
                {
                    reference = VectorMath.ToPointXY(PrimaryNode.GetHandlePoint(ItemCount - 1));
                }
            }

            // The tolerance shrinks as the default scale grows: at scale 2 it is 5 units, at scale
            // 0.5 it is 20.
            double tolerance = 10d / BackgroundBrush.GetDefaultScale();
            bool snapped = false;

            // The first snap block runs when snapping is forced, a drawing, editing or layered
            // measuring mode is active, or any tool, highlight, primary node or selection is
            // present.
            if (forceSnap
                || (CurrentViewMode == ViewState.Measuring && ViewCamera.GetLayers().Count > 0)
                || CurrentViewMode == ViewState.Drawing
                || CurrentViewMode == ViewState.Editing
                || DragTracker != null
                || ArmTrigger != null
                || IsHighlighted
                || PrimaryNode != null
                || Selection != null)
            {
                // While ArmTrigger is on its first step, only the zero axes attract the point; the
                // angle and reference alignments are skipped.
                if (ArmTrigger != null && ArmTrigger.GetCurrentStep() == 0)
                {
                    if (Math.Abs(box.X) < tolerance)
                    {
                        point = new Point(0d, point.Y);
                        snapped = true;
                    }
                    if (Math.Abs(box.Y) < tolerance)
                    {
                        point = new Point(point.X, 0d);
                        snapped = true;
                    }
                }
                else
                {
                    // Each diagonal test keeps the distance from the reference but sets the
                    // direction to the exact bearing when `box` lies within 5 degrees of it.
                    if (Math.Abs(PointMath.BearingTo(reference, box) - 45d) < 5d)
                    {
                        point = PointMath.PolarOffset(reference, 45d, PointMath.DistanceBetween(reference, box));
                        snapped = true;
                    }
                    if (Math.Abs(PointMath.BearingTo(reference, box) - 135d) < 5d)
                    {
                        point = PointMath.PolarOffset(reference, 135d, PointMath.DistanceBetween(reference, box));
                        snapped = true;
                    }
                    if (Math.Abs(PointMath.BearingTo(reference, box) - 225d) < 5d)
                    {
                        point = PointMath.PolarOffset(reference, 225d, PointMath.DistanceBetween(reference, box));
                        snapped = true;
                    }
                    if (Math.Abs(PointMath.BearingTo(reference, box) - 315d) < 5d)
                    {
                        point = PointMath.PolarOffset(reference, 315d, PointMath.DistanceBetween(reference, box));
                        snapped = true;
                    }
                    // Aligning with the reference replaces a single coordinate, so it can override
                    // one coordinate of a diagonal result and keep the other.
                    if (Math.Abs(box.Y - reference.Y) < tolerance)
                    {
                        point = new Point(point.X, reference.Y);
                        snapped = true;
                    }
                    if (Math.Abs(box.X - reference.X) < tolerance)
                    {
                        point = new Point(reference.X, point.Y);
                        snapped = true;
                    }
                    // The zero-axis tests come last, so they win over the diagonal and reference
                    // snaps for the coordinate they set.
                    if (Math.Abs(box.X) < tolerance)
                    {
                        point = new Point(0d, point.Y);
                        snapped = true;
                    }
                    if (Math.Abs(box.Y) < tolerance)
                    {
                        point = new Point(point.X, 0d);
                        snapped = true;
                    }
                }
            }

            // These handles appear only when a coordinate came out exactly zero, not for snaps to
            // a diagonal or to the reference.
            if (snapped)
            {
                if (point.X == 0d)
                {
                    StartHandle.PlaceAt(PointMath.AsPoint3D(point));
                    StartHandle.Visible(true);
                }
                // A point at the origin sets both coordinates to zero, but EndHandle is skipped
                // once StartHandle is visible, so only StartHandle shows.
                if (point.Y == 0d && !StartHandle.Visible())
                {
                    EndHandle.PlaceAt(PointMath.AsPoint3D(point));
                    EndHandle.Visible(true);
                }
            }

            // snapPoint is read only when hasBoth is true; hasX and hasY record whether an X or a
            // Y coordinate was found to adopt.
            Point3D snapPoint = new Point3D();
            bool hasX = false;
            bool hasY = false;
            bool hasBoth = false;

            if (NodeList.Count > 0 || ArmTrigger != null)
            {
                // snapX and snapY hold the coordinates to adopt. bestY is the Y distance of the
                // current X match, and bestX is the X distance of the current Y match. Every scan
                // below shares these, so the closest candidate over all sources wins.
                double snapX = double.MaxValue;
                double snapY = double.MaxValue;
                double bestX = double.MaxValue;
                double bestY = double.MaxValue;
                Point3D xSource = new Point3D();
                Point3D ySource = new Point3D();

                if (ArmTrigger != null)
                {
                    foreach (Point3D candidate in ArmTrigger.GetSamplePoints())
                    {
                        // Among candidates whose X is within tolerance, the one nearest in Y wins.
                        // With box (100,50) and tolerance 5, the candidates (102,80) and (97,60)
                        // both qualify; Y gaps of 30 and 10 make snapX 97. Because the test is a
                        // strict less-than, a tie keeps the earlier candidate.
                        if (Math.Abs(candidate.X - box.X) < tolerance && Math.Abs(candidate.Y - box.Y) < bestY)
                        {
                            bestY = Math.Abs(candidate.Y - box.Y);
                            snapX = candidate.X;
                            xSource = candidate;
                            hasX = true;
                        }
                        if (Math.Abs(candidate.Y - box.Y) < tolerance && Math.Abs(candidate.X - box.X) < bestX)
                        {
                            bestX = Math.Abs(candidate.X - box.X);
                            snapY = candidate.Y;
                            ySource = candidate;
                            hasY = true;
                        }
                    }
                }
                else
                {
                    // Without ArmTrigger, every other item's points are candidates; PrimaryNode is
                    // left out of this pass.
                    foreach (DrawingItem item in NodeList)
                    {
                        if (item == PrimaryNode)
                        {
                            continue;
                        }
                        foreach (Point3D candidate in item.GetPoints(-1))
                        {
                            if (Math.Abs(candidate.X - box.X) < tolerance && Math.Abs(candidate.Y - box.Y) < bestY)
                            {
                                bestY = Math.Abs(candidate.Y - box.Y);
                                snapX = candidate.X;
                                xSource = candidate;
                                hasX = true;
                            }
                            if (Math.Abs(candidate.Y - box.Y) < tolerance && Math.Abs(candidate.X - box.X) < bestX)
                            {
                                bestX = Math.Abs(candidate.X - box.X);
                                snapY = candidate.Y;
                                ySource = candidate;
                                hasY = true;
                            }
                        }
                    }
                }

                // Tracker points compete against the same running best values rather than
                // replacing earlier matches.
                if (DragTracker != null)
                {
                    foreach (Point3D candidate in DragTracker.GetPoints())
                    {
                        if (Math.Abs(candidate.X - box.X) < tolerance && Math.Abs(candidate.Y - box.Y) < bestY)
                        {
                            bestY = Math.Abs(candidate.Y - box.Y);
                            snapX = candidate.X;
                            xSource = candidate;
                            hasX = true;
                        }
                        if (Math.Abs(candidate.Y - box.Y) < tolerance && Math.Abs(candidate.X - box.X) < bestX)
                        {
                            bestX = Math.Abs(candidate.X - box.X);
                            snapY = candidate.Y;
                            ySource = candidate;
                            hasY = true;
                        }
                    }
                }
                else if (forceSnap
                    || (CurrentViewMode == ViewState.Measuring && ViewCamera.GetLayers().Count > 0)
                    || CurrentViewMode == ViewState.Drawing
                    || CurrentViewMode == ViewState.Editing
                    || ArmTrigger != null
                    || Selection != null
                    || IsHighlighted
                    || PrimaryNode != null)
                {
                    // With no DragTracker, this pass also covers PrimaryNode and runs alongside
                    // the ArmTrigger scan when ArmTrigger is set.
                    foreach (DrawingItem item in NodeList)
                    {
                        // While highlighted, items in the brush's selected set are excluded, and
                        // so is RootNode when there is no Selection.
                        if (IsHighlighted && ((ReferenceEquals(item, RootNode) && Selection == null) || ForegroundBrush.GetSelectedDrawingItems().Contains(item)))
                        {
                            continue;
                        }
                        // PrimaryNode's points are requested with ItemCount, while other items get
                        // -1 as in the earlier pass.
                        int index = PrimaryNode == item ? ItemCount : -1;
                        foreach (Point3D candidate in item.GetPoints(index))
                        {
                            if (Math.Abs(candidate.X - box.X) < tolerance && Math.Abs(candidate.Y - box.Y) < bestY)
                            {
                                bestY = Math.Abs(candidate.Y - box.Y);
                                snapX = candidate.X;
                                xSource = candidate;
                                hasX = true;
                            }
                            if (Math.Abs(candidate.Y - box.Y) < tolerance && Math.Abs(candidate.X - box.X) < bestX)
                            {
                                bestX = Math.Abs(candidate.X - box.X);
                                snapY = candidate.Y;
                                ySource = candidate;
                                hasY = true;
                            }
                        }
                    }
                }

                // The perpendicular snap is only tried when no axis matched and ArmTrigger is
                // TickerLabel on an LineItem. The cursor is projected onto the line through the
                // first ArmTrigger point perpendicular to the shape's corner diagonal. It is
                // accepted only within tolerance.
                if (!hasX && !hasY && ReferenceEquals(ArmTrigger, TickerLabel) && SecondaryNode != null
                    && SecondaryNode is LineItem && ArmTrigger.GetPoints().Count > 0)
                {
                    // The perpendicular snap is skipped when Width equals exactly any of the
                    // listed values.
                    double width = SecondaryNode.Width;
                    if (width != 0d && width != 45d && width != 90d && width != 135d
                        && width != 225d && width != 270d && width != 315d && width != 360d)
                    {
                        Point3D origin = ArmTrigger.GetPoints()[0];
                        Line2 edge = new Line2(SecondaryNode.MinCorner, SecondaryNode.MaxCorner);
                        Line2 perpendicular = edge.PerpendicularThrough(origin);
                        Point3D cursor = new Point3D(point.X, point.Y, 0d);
                        // The projection is stored even when it falls outside tolerance. It is
                        // ignored in that case because hasBoth stays false, and it can be replaced
                        // further down.
                        snapPoint = perpendicular.ProjectPoint(cursor);
                        if (VectorMath.DistanceBetween(cursor, snapPoint) < tolerance)
                        {
                            hasBoth = true;
                        }
                    }
                }

                // The intersection search runs only if the perpendicular snap failed and at least
                // one axis is still unmatched. If both axes already matched earlier, this block is
                // skipped, hasBoth stays false and the per-axis branch below handles them.
                if (!hasBoth && (!hasX || !hasY))
                {
                    // Every ordered pair of distinct items is tested, so each pair is intersected
                    // twice. Splines, labels, chain segments, ArcShape4 items and polylines with
                    // more than 50 points are excluded on both sides.
                    for (int first = 0; first < NodeList.Count; first++)
                    {
                        DrawingItem firstItem = NodeList[first];
                        if (firstItem is SplineShape || firstItem is LabelShape || firstItem is ChainSegment || firstItem is ArcShape4
                            || (firstItem is PolylineItem && firstItem.Points.Count > 50))
                        {
                            continue;
                        }
                        for (int second = 0; second < NodeList.Count; second++)
                        {
                            DrawingItem secondItem = NodeList[second];
                            if (secondItem is SplineShape || secondItem is LabelShape || secondItem is ChainSegment || secondItem is ArcShape4
                                || (secondItem is PolylineItem && secondItem.Points.Count > 50))
                            {
                                continue;
                            }
                            if (first == second)
                            {
                                continue;
                            }
                            List<Point3D> intersections = firstItem.GetIntersectionPoints(secondItem);
                            foreach (Point3D candidate in intersections)
                            {
                                if (Math.Abs(candidate.X - box.X) < tolerance && Math.Abs(candidate.Y - box.Y) < bestY)
                                {
                                    bestY = Math.Abs(candidate.Y - box.Y);
                                    snapX = candidate.X;
                                    xSource = candidate;
                                    hasX = true;
                                }
                                if (Math.Abs(candidate.Y - box.Y) < tolerance && Math.Abs(candidate.X - box.X) < bestX)
                                {
                                    bestX = Math.Abs(candidate.X - box.X);
                                    snapY = candidate.Y;
                                    ySource = candidate;
                                    hasY = true;
                                }
                            }
                        }
                    }

                    // The combined point can take its X and Y from different sources, such as one
                    // item's vertex and another pair's intersection.
                    hasBoth = hasX && hasY;
                    if (hasBoth)
                    {
                        snapPoint = new Point3D(snapX, snapY, 0d);
                    }
                }

                // A combined snap shows only StartHandle, at the snapped point itself, with no
                // guide markers.
                if (hasBoth)
                {
                    point = new Point(snapPoint.X, snapPoint.Y);
                    StartHandle.PlaceAt(snapPoint);
                    StartHandle.Visible(true);
                }
                else
                {
                    if (hasX)
                    {
                        point = new Point(snapX, point.Y);
                        // LeftMarker runs from the source of the X match to the point before any Y
                        // snap is applied, because the Y branch runs after it.
                        LeftMarker.SetEndpoints(xSource, PointMath.AsPoint3D(point));
                        LeftMarker.Visible(true);
                        StartHandle.PlaceAt(xSource);
                        StartHandle.Visible(true);
                    }
                    if (hasY)
                    {
                        // The Y match shows RightMarker and EndHandle, with EndHandle placed at
                        // the source candidate rather than at the snapped point.
                        point = new Point(point.X, snapY);
                        RightMarker.SetEndpoints(ySource, PointMath.AsPoint3D(point));
                        RightMarker.Visible(true);
                        EndHandle.PlaceAt(ySource);
                        EndHandle.Visible(true);
                    }
                }

                // XAxis follows the final point whenever any snap in this search applied; the
                // angle and zero-axis snaps alone do not show it.
                if (hasX || hasY || hasBoth)
                {
                    XAxis.PlaceAt(PointMath.AsPoint3D(point));
                    XAxis.Visible(true);
                }
            }

            // Idle mode hides the two handles even if this call just showed them. The markers and
            // XAxis are left as they are.
            if (CurrentViewMode == ViewState.Idle)
            {
                EndHandle.Visible(false);
                StartHandle.Visible(false);
            }

            // In this method the only hiding of cues is the Idle step above; in every other mode
            // cues are only ever turned visible.
            return point;
        }
    }
}
