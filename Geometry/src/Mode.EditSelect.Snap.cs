/*
 * Turns a pointer position into a snapped corner point for drawing and editing, and places guide
 * markers for whichever snaps applied. It first locks the point to diagonal rays or to horizontal
 * and vertical lines through a base point, or to the coordinate axes. Then it searches tool
 * points, points of the selected items and their mutual intersections for one whose X or Y lies
 * within a zoom-scaled tolerance. Because each stage writes over pointerPoint, a later snap
 * overrides an earlier one on the same coordinate. The method reads controller state such as the
 * drag phase, selection and active tools, and writes the handle and axis-line fields. It only ever
 * shows those markers, apart from hiding the two edge handles when no drag is in progress.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class CameraController : BaseTool, CipherBase
    {
        /// <summary>
        /// Returns the snapped point. All proximity tests measure lastMousePosition, not the
        /// arguments, but each snap writes its result into pointerPoint.
        /// </summary>
        private Point ComputeCornerPoint(double pointerX, double pointerY, bool forceSnap = false)
        {
            Point pointerPoint = new Point(pointerX, pointerY);

            // The base point for angle and alignment snapping is snapOrigin, unless an item with
            // more than one edge is being edited at index activeIndex2. In that case it is a
            // neighbouring segment point: index 1 when editing point 0, otherwise the previous
            // point.
            Point basePoint = snapOrigin;
            if (!TextHelper && activeIndex2 != -1 && activeItem != null && activeItem.EdgeCount() > 1)
            {
                if (activeIndex2 == 0)
                {
                    basePoint = Point3DExtensions.ToPoint(activeItem.GetSegmentPoint(1));
                }
                else
                {
                    basePoint = Point3DExtensions.ToPoint(activeItem.GetSegmentPoint(activeIndex2 - 1));
                }
            }

            // The tolerance is a fixed 10 screen units converted to drawing units. At zoom 2 that
            // is 5 units, and at zoom 0.5 it is 20.
            double snapValue = 10d / viewport.GetZoom();

            bool angleSnapped = false;

            // Angle and axis snapping runs only while something is being drawn, moved, copied or
            // edited, or when the caller forces it.
            if (forceSnap
                || (state == DragPhase.Drawing && overlay.GetSelectedItems().Count > 0)
                || state == DragPhase.Moving
                || state == DragPhase.Copying
                || activeTool != null
                || activeTool2 != null
                || TextHelper
                || activeItem != null
                || curve != null)
            {
                // When activeTool2 has no points yet, no base point is meaningful, so only the X=0
                // and Y=0 axes are tested.
                if (activeTool2 != null && activeTool2.GetPointCount() == 0)
                {
                    if (Math.Abs(lastMousePosition.X) < snapValue)
                    {
                        pointerPoint = new Point(0d, pointerPoint.Y);
                        angleSnapped = true;
                    }
                    if (Math.Abs(lastMousePosition.Y) < snapValue)
                    {
                        pointerPoint = new Point(pointerPoint.X, 0d);
                        angleSnapped = true;
                    }
                }
                else
                {
                    // The loop tests the diagonals 45, 135, 225 and 315 degrees. These are 90
                    // degrees apart, so at most one lies within the 5-degree window. On a match
                    // the point moves onto that ray at the pointer's distance from the base.
                    for (double angle = 45; angle < 360; angle += 90)
                    {
                        if (Math.Abs(PointExtensions.AngleTo(basePoint, lastMousePosition) - angle) < 5d)
                        {
                            pointerPoint = PointExtensions.OffsetPolar(basePoint, angle, PointExtensions.Distance(basePoint, lastMousePosition));
                            angleSnapped = true;
                        }
                    }

                    // Horizontal and vertical alignment with the base point comes after the
                    // diagonal snap, so it replaces one coordinate of a diagonal result. The axis
                    // checks after it can override both.
                    if (Math.Abs(lastMousePosition.Y - basePoint.Y) < snapValue)
                    {
                        pointerPoint = new Point(pointerPoint.X, basePoint.Y);
                        angleSnapped = true;
                    }
                    if (Math.Abs(lastMousePosition.X - basePoint.X) < snapValue)
                    {
                        pointerPoint = new Point(basePoint.X, pointerPoint.Y);
                        angleSnapped = true;
                    }
                    if (Math.Abs(lastMousePosition.X) < snapValue)
                    {
                        pointerPoint = new Point(0d, pointerPoint.Y);
                        angleSnapped = true;
                    }
                    if (Math.Abs(lastMousePosition.Y) < snapValue)
                    {
                        pointerPoint = new Point(pointerPoint.X, 0d);
                        angleSnapped = true;
                    }
                }
            }

            // A marker goes on an axis hit: edgeHandleA when X is exactly 0. edgeHandleB is used
            // for Y = 0 only if edgeHandleA is not already visible, so a point at the origin shows
            // one marker.
            if (angleSnapped)
            {
                if (pointerPoint.X == 0d)
                {
                    edgeHandleA.SetPosition(PointExtensions.ToPoint3D(pointerPoint));
                    edgeHandleA.SetVisible(true);
                }
                if (pointerPoint.Y == 0d && !edgeHandleA.IsVisible())
                {
                    edgeHandleB.SetPosition(PointExtensions.ToPoint3D(pointerPoint));
                    edgeHandleB.SetVisible(true);
                }
            }

            // projectedPoint holds the single target shown when both coordinates, or the
            // perpendicular line, snap together.
            Point3D projectedPoint = default(Point3D);
            bool snappedX = false;
            bool snappedY = false;
            bool snappedToLine = false;

            if (selectedItems.Count > 0 || activeTool2 != null)
            {
                // bestDx and bestDy are shared by every candidate source below, so a later source
                // wins only with a candidate closer than all earlier ones. For example, with the
                // mouse at (100,100) and a tolerance of 5, the candidate (103,150) sets bestDy to
                // 50. Then (98,120) replaces it with bestDy 20, giving snapX 98.
                double snapX = double.MaxValue;
                double snapY = double.MaxValue;
                double bestDx = double.MaxValue;
                double bestDy = double.MaxValue;
                Point3D sourceX = default(Point3D);
                Point3D sourceY = default(Point3D);

                // The X snap takes a candidate whose X is within tolerance and whose Y is the
                // nearest so far. The Y snap mirrors this, so the two may come from different
                // candidates.
                if (activeTool2 != null)
                {
                    foreach (Point3D candidate in activeTool2.GetCandidatePoints())
                    {
                        if (Math.Abs(candidate.X - lastMousePosition.X) < snapValue && Math.Abs(candidate.Y - lastMousePosition.Y) < bestDy)
                        {
                            bestDy = Math.Abs(candidate.Y - lastMousePosition.Y);
                            snapX = candidate.X;
                            sourceX = candidate;
                            snappedX = true;
                        }
                        if (Math.Abs(candidate.Y - lastMousePosition.Y) < snapValue && Math.Abs(candidate.X - lastMousePosition.X) < bestDx)
                        {
                            bestDx = Math.Abs(candidate.X - lastMousePosition.X);
                            snapY = candidate.Y;
                            sourceY = candidate;
                            snappedY = true;
                        }
                    }
                }
                else
                {
                    // The active item is skipped here entirely, and in text mode so are the nodes
                    // Utilities reports as excluded.
                    foreach (PathNode node in selectedItems)
                    {
                        if (node == activeItem)
                            continue;
                        if (TextHelper && Utilities.GetExcludedNodes().Contains(node))
                            continue;

                        foreach (Point3D candidate in node.GetPoints(-1))
                        {
                            if (Math.Abs(candidate.X - lastMousePosition.X) < snapValue && Math.Abs(candidate.Y - lastMousePosition.Y) < bestDy)
                            {
                                bestDy = Math.Abs(candidate.Y - lastMousePosition.Y);
                                snapX = candidate.X;
                                sourceX = candidate;
                                snappedX = true;
                            }
                            if (Math.Abs(candidate.Y - lastMousePosition.Y) < snapValue && Math.Abs(candidate.X - lastMousePosition.X) < bestDx)
                            {
                                bestDx = Math.Abs(candidate.X - lastMousePosition.X);
                                snapY = candidate.Y;
                                sourceY = candidate;
                                snappedY = true;
                            }
                        }
                    }
                }

                // Reference points of activeTool take the place of the second pass over the
                // selection, rather than adding to it.
                if (activeTool != null)
                {
                    foreach (Point3D candidate in activeTool.GetReferencePoints())
                    {
                        if (Math.Abs(candidate.X - lastMousePosition.X) < snapValue && Math.Abs(candidate.Y - lastMousePosition.Y) < bestDy)
                        {
                            bestDy = Math.Abs(candidate.Y - lastMousePosition.Y);
                            snapX = candidate.X;
                            sourceX = candidate;
                            snappedX = true;
                        }
                        if (Math.Abs(candidate.Y - lastMousePosition.Y) < snapValue && Math.Abs(candidate.X - lastMousePosition.X) < bestDx)
                        {
                            bestDx = Math.Abs(candidate.X - lastMousePosition.X);
                            snapY = candidate.Y;
                            sourceY = candidate;
                            snappedY = true;
                        }
                    }
                }
                else if (forceSnap
                    || (state == DragPhase.Drawing && overlay.GetSelectedItems().Count > 0)
                    || state == DragPhase.Moving
                    || state == DragPhase.Copying
                    || activeTool2 != null
                    || curve != null
                    || TextHelper
                    || activeItem != null)
                {
                    foreach (PathNode node in selectedItems)
                    {
                        if (TextHelper && node == activeNode && curve == null)
                            continue;
                        if (TextHelper && Utilities.GetExcludedNodes().Contains(node))
                            continue;

                        // For the active item this pass passes activeIndex2 to GetPoints. Every
                        // other node gets -1, as in the first pass.
                        int skipIndex = node == activeItem ? activeIndex2 : -1;
                        foreach (Point3D candidate in node.GetPoints(skipIndex))
                        {
                            if (Math.Abs(candidate.X - lastMousePosition.X) < snapValue && Math.Abs(candidate.Y - lastMousePosition.Y) < bestDy)
                            {
                                bestDy = Math.Abs(candidate.Y - lastMousePosition.Y);
                                snapX = candidate.X;
                                sourceX = candidate;
                                snappedX = true;
                            }
                            if (Math.Abs(candidate.Y - lastMousePosition.Y) < snapValue && Math.Abs(candidate.X - lastMousePosition.X) < bestDx)
                            {
                                bestDx = Math.Abs(candidate.X - lastMousePosition.X);
                                snapY = candidate.Y;
                                sourceY = candidate;
                                snappedY = true;
                            }
                        }
                    }
                }

                // The perpendicular snap is tried only when nothing aligned on either axis and an
                // angled SweepShape is involved.
                if (!snappedX && !snappedY && activeTool2 == previousSegment && activeItem2 != null && activeItem2 is SweepShape && activeTool2.GetVertices().Count > 0)
                {
                    // The angles listed here skip the perpendicular snap. Only an angle outside
                    // the list gives a line worth projecting onto.
                    if (activeItem2.GetAngle() != 0d
                        && activeItem2.GetAngle() != 45d
                        && activeItem2.GetAngle() != 90d
                        && activeItem2.GetAngle() != 135d
                        && activeItem2.GetAngle() != 225d
                        && activeItem2.GetAngle() != 270d
                        && activeItem2.GetAngle() != 315d
                        && activeItem2.GetAngle() != 360d)
                    {
                        // A line is built through the shape's min and max points, and a
                        // perpendicular to it through the tool's first vertex. The pointer is
                        // projected onto that perpendicular and accepted if it lies within
                        // tolerance.
                        Point3D origin = activeTool2.GetVertices()[0];
                        SlopeLine slope = new SlopeLine(activeItem2.GetMinPoint(), activeItem2.GetMaxPoint());
                        SlopeLine perpendicular = slope.ToPerpendicularLine(origin);
                        Point3D pointer3D = new Point3D(pointerPoint.X, pointerPoint.Y, 0d);
                        projectedPoint = perpendicular.ProjectPoint(pointer3D);
                        if (Point3DExtensions.Distance3D(pointer3D, projectedPoint) < snapValue)
                        {
                            pointerPoint = new Point(projectedPoint.X, projectedPoint.Y);
                            snappedToLine = true;
                        }
                    }
                }

                // Intersections are searched only while at least one axis is still unsnapped.
                // Their candidates compete with the same bestDx and bestDy as above.
                if (!(snappedX && snappedY))
                {
                    for (int first = 0; first < selectedItems.Count; first++)
                    {
                        PathNode firstNode = selectedItems[first];
                        // Curve, text, outline and arc types are left out, as are path shapes with
                        // more than 50 points. This bounds the pairwise intersection work, which
                        // is quadratic in the selection size.
                        if (firstNode is SplineCurve || firstNode is TextElement || firstNode is NativeOutline || firstNode is ArcShape2
                            || (firstNode is PathShape && firstNode.GetPointSet().Count > 50))
                            continue;

                        // Ordered pairs are visited, so each pair of items is intersected twice,
                        // once in each direction.
                        for (int second = 0; second < selectedItems.Count; second++)
                        {
                            PathNode secondNode = selectedItems[second];
                            if (secondNode is SplineCurve || secondNode is TextElement || secondNode is NativeOutline || secondNode is ArcShape2
                                || (secondNode is PathShape && secondNode.GetPointSet().Count > 50))
                                continue;
                            if (first == second)
                                continue;

                            List<Point3D> intersections = firstNode.GetIntersectionPoints(secondNode);
                            foreach (Point3D candidate in intersections)
                            {
                                if (Math.Abs(candidate.X - lastMousePosition.X) < snapValue && Math.Abs(candidate.Y - lastMousePosition.Y) < bestDy)
                                {
                                    bestDy = Math.Abs(candidate.Y - lastMousePosition.Y);
                                    snapX = candidate.X;
                                    sourceX = candidate;
                                    snappedX = true;
                                }
                                if (Math.Abs(candidate.Y - lastMousePosition.Y) < snapValue && Math.Abs(candidate.X - lastMousePosition.X) < bestDx)
                                {
                                    bestDx = Math.Abs(candidate.X - lastMousePosition.X);
                                    snapY = candidate.Y;
                                    sourceY = candidate;
                                    snappedY = true;
                                }
                            }
                        }
                    }

                    // snappedToLine is recomputed here from the X and Y results, replacing any
                    // value set by the perpendicular snap. A point aligned on both axes becomes
                    // the single target (snapX, snapY).
                    snappedToLine = snappedX && snappedY;
                    if (snappedToLine)
                    {
                        projectedPoint = new Point3D(snapX, snapY, 0d);
                    }
                }

                // A combined snap shows one marker at the target. Separate axis snaps draw a guide
                // line from the source point to the pointer, with edgeHandleA for X and
                // edgeHandleB for Y.
                if (snappedToLine)
                {
                    edgeHandleA.SetPosition(projectedPoint);
                    edgeHandleA.SetVisible(true);
                }
                else
                {
                    if (snappedX)
                    {
                        pointerPoint = new Point(snapX, pointerPoint.Y);
                        axisLineX.SetEndpoints(sourceX, PointExtensions.ToPoint3D(pointerPoint));
                        axisLineX.SetVisible(true);
                        edgeHandleA.SetPosition(sourceX);
                        edgeHandleA.SetVisible(true);
                    }
                    if (snappedY)
                    {
                        pointerPoint = new Point(pointerPoint.X, snapY);
                        axisLineY.SetEndpoints(sourceY, PointExtensions.ToPoint3D(pointerPoint));
                        axisLineY.SetVisible(true);
                        edgeHandleB.SetPosition(sourceY);
                        edgeHandleB.SetVisible(true);
                    }
                }

                // handleA marks the final snapped pointer whenever any point snap took effect.
                if (snappedX || snappedY || snappedToLine)
                {
                    handleA.SetPosition(PointExtensions.ToPoint3D(pointerPoint));
                    handleA.SetVisible(true);
                }
            }

            // With no drag in progress, the edge handles are hidden even if set above, while the
            // axis lines and handleA are left as they are.
            if (state == DragPhase.None)
            {
                edgeHandleB.SetVisible(false);
                edgeHandleA.SetVisible(false);
            }
            return pointerPoint;
        }
    }
}
