/*
 * Processes one pointer move over the view. After four guard flags pass, it converts the screen
 * point to world space, hides the axis lines and handles, and looks for a segment of a selected
 * sheet under the pointer. The position is then grid-snapped or passed through ComputeCornerPoint.
 * Next it either resizes the box rectangle or recomputes hover hits, and a switch on state routes
 * the move to picking, curve work, a single-point edit or a translation of the whole selection.
 * cameraPosition holds the previous move's position for every delta and takes the new one only
 * near the end, before tool and curve hits are shown and Clock2.Update runs.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Media3D;

    public partial class CameraController : BaseTool, CipherBase
    {
        /// <summary>
        /// this method is used while the mouse moves over the view: it snaps the position,
        /// updates the hover state and drags the selected points or shapes
        /// </summary>
        /// <param name="position"></param>
        /// <param name="snap"></param>
        public void HandleMouseMove(Point position, bool snap = false)
        {
            // When any guard returns, nothing is touched: cameraPosition, the gizmos and hover
            // flags keep their values from the last processed move.
            if (!this.Notify)
                return;
            if (selection.IsSuspended())
                return;
            if (this.isLocked)
                return;
            if (!isTracking)
                return;

            // hasSelection is recomputed on every move from edge proximity and the later drag
            // checks, so it reflects only this move.
            this.hasSelection = false;
            viewport.UpdatePosition(position.X, position.Y);
            SlimDX.Vector2 world = viewport.ToWorld(position.X, position.Y);
            lastMousePosition.X = world.X;
            lastMousePosition.Y = world.Y;
            // The marker scale follows zoom but is capped at 5; for example zoom 0.5 gives a scale
            // of 2.5 and a height of 6.25, while zoom 2 gives a scale of 5 and a height of 25.
            PathNode.DefaultScale = Math.Min(5.0, 5.0 * Clock2.GetView().GetZoom());
            PathNode.DefaultHeight = PathNode.DefaultScale * PathNode.DefaultScale;
            // Both axis lines collapse to the origin and are hidden, so no guide from the previous
            // move is left on screen.
            axisLineX.SetEndpoints(new Point3D(0.0, 0.0, 0.0), new Point3D(0.0, 0.0, 0.0));
            axisLineY.SetEndpoints(new Point3D(0.0, 0.0, 0.0), new Point3D(0.0, 0.0, 0.0));
            axisLineX.SetVisible(false);
            axisLineY.SetVisible(false);
            edgeHandleA.SetVisible(false);
            edgeHandleB.SetVisible(false);
            handleA.SetVisible(false);
            activeHandle = null;
            // Only selected sheets are searched, and the first segment containing the raw world
            // point becomes activeHandle; it stays null when none matches.
            foreach (OperationList operations in ((Workbook)binder).Sheets2())
            {
                bool found = false;
                if (operations.Selected())
                {
                    foreach (ChartElement segment in operations.Segments())
                    {
                        if (segment.ContainsPoint(new Point3D(world.X, world.Y, 0.0)))
                        {
                            activeHandle = segment;
                            found = true;
                            break;
                        }
                    }
                }
                // The inner break leaves only the segment loop, so this flag is needed to stop
                // scanning further sheets.
                if (found)
                    break;
            }

            double snappedX = lastMousePosition.X;
            double snappedY = lastMousePosition.Y;
            handleA.SetVisible(this.isCameraLinked);
            edgeHandleA.SetVisible(false);
            edgeHandleB.SetVisible(false);
            if (this.isCameraLinked && this.isAnimating)
            {
                // Rounds to the nearest multiple of GetXScale: the int cast truncates toward zero,
                // then a remainder above half a step moves one step away from zero. With a step of
                // 10, 27 gives 20 then 30, -27 gives -20 then -30, and 24 stays 20. Y uses the
                // same GetXScale step.
                snappedX = (int)(lastMousePosition.X / this.GetXScale()) * this.GetXScale();
                snappedY = (int)(lastMousePosition.Y / this.GetXScale()) * this.GetXScale();
                if (CurveGeometry.AbsoluteValue(lastMousePosition.X - snappedX) > this.GetXScale() / 2.0)
                {
                    if (lastMousePosition.X < 0.0)
                        snappedX -= this.GetXScale();
                    else
                        snappedX += this.GetXScale();
                }
                if (CurveGeometry.AbsoluteValue(lastMousePosition.Y - snappedY) > this.GetXScale() / 2.0)
                {
                    if (lastMousePosition.Y < 0.0)
                        snappedY -= this.GetXScale();
                    else
                        snappedY += this.GetXScale();
                }
                lastMousePosition = new Point(snappedX, snappedY);
                handleA.SetPosition(new Point3D(snappedX, snappedY, 0.0));
            }
            else
            {
                // Without grid snapping, the point comes from ComputeCornerPoint, fed the
                // unsnapped world position and the caller's snap flag.
                lastMousePosition = this.ComputeCornerPoint(snappedX, snappedY, snap);
            }

            // Hit tests use the raw world point, not the snapped or corner position held in
            // lastMousePosition.
            Point3D hitPoint = new Point3D(world.X, world.Y, 0.0);
            // While snapping or box selecting, the rectangle spans dragStart to the current
            // position and selectedItems is emptied on each move; no hover or drag logic runs.
            if (this.isSnapping || this.isBoxSelecting)
            {
                cornerGizmo.SetBounds(new Rect(dragStart, lastMousePosition));
                selectedItems.Clear();
            }
            else if (!this.isBusy)
            {
                selection.ClearHover();
                activeNode = null;
                if (activeTool == null)
                {
                    bool hitFound = false;
                    // Layers run from last to first and nodes from last to first, so the topmost
                    // element is tested first. Once hitFound is set, each remaining node gets
                    // SetLocked(false).
                    for (int index = elements.Count - 1; index >= 0; index--)
                    {
                        Layer3 layer = elements[index];
                        if (!layer.IsVisible)
                            continue;
                        for (LinkedListNode<PathNode> layerNode = layer.Last; layerNode != null; layerNode = layerNode.Previous)
                        {
                            PathNode item = layerNode.Value;
                            if (!hitFound)
                            {
                                Rect bounds = item.GetViewBounds();
                                // The cheap bounds check filters nodes before the exact
                                // ContainsPoint test.
                                if (bounds.Contains(world.X, world.Y))
                                {
                                    // The locked flag is set to the exact hit result, so a node
                                    // whose bounds contain the point but whose shape does not ends
                                    // up unlocked.
                                    item.SetLocked(item.ContainsPoint(hitPoint));
                                    if (item.GetLocked())
                                    {
                                        activeNode = item;
                                        if (!selectedItems.Contains(item))
                                        {
                                            // A composite shape is expanded through CollectNodes
                                            // instead of being added itself.
                                            if (item.GetAnchor() == ShapeKind.Composite)
                                                this.CollectNodes(item as CompositeShape);
                                            else
                                                selectedItems.Add(item);
                                        }
                                        // While hasPendingChange is true, hitFound stays false, so
                                        // nodes further down are tested as well and a later hit
                                        // replaces activeNode.
                                        hitFound = !hasPendingChange;
                                    }
                                    // Skipping ahead keeps the locked value just set instead of
                                    // clearing it below.
                                    continue;
                                }
                            }
                            item.SetLocked(false);
                        }
                    }
                }

                // True when any selected node has an edge near the raw pointer.
                foreach (PathNode selected in selection.GetSelected())
                    this.hasSelection |= selected.FindNearestEdge(hitPoint) != -1;

                // Movement since the last processed move, measured from the snapped or corner
                // position.
                Point3D delta = new Point3D(lastMousePosition.X - cameraPosition.X, lastMousePosition.Y - cameraPosition.Y, 0.0);
                switch (state)
                {
                    case DragPhase.PickTarget:
                        // Picking phases only update the candidate target or hovered items at the
                        // current position.
                        this.SetPendingTarget(selection.FindTarget(activeNode, new Point3D(lastMousePosition.X, lastMousePosition.Y, 0.0), false));
                        break;
                    case DragPhase.PickAngle:
                        hoverItems = selection.FindHovered(anglePhase, new Point3D(lastMousePosition.X, lastMousePosition.Y, 0.0), false);
                        break;
                    case DragPhase.CurvePick:
                        curve.SetActive(activeNode);
                        break;
                    case DragPhase.CurveStretch:
                        curve.Stretch(new Point3D(lastMousePosition.X, lastMousePosition.Y, 0.0), new Point3D(position.X, position.Y, 0.0));
                        break;
                    // These phases do no dragging here; the move only refreshes hover state and
                    // reaches selection.Update.
                    case DragPhase.PickSource:
                    case DragPhase.Dimension:
                    case DragPhase.Text:
                    case DragPhase.Hatch:
                    case DragPhase.Chamfer:
                    case DragPhase.Scale:
                    case DragPhase.Rotate:
                    case DragPhase.Extend:
                    case DragPhase.Mirror:
                    case DragPhase.Fillet:
                    case DragPhase.Measure:
                    case DragPhase.Offset:
                    case DragPhase.Trim:
                        break;
                    default:
                        // Dragging needs a pending change and a nonzero movement since the
                        // previous position.
                        if (hasPendingChange && (delta.X != 0.0 || delta.Y != 0.0))
                        {
                            isDirty = true;
                            // TextHelper is false on the first drag move, so that move tests edges
                            // at dragStart, where the press happened, rather than at the current
                            // pointer.
                            if (!this.TextHelper)
                                hitPoint = new Point3D(dragStart.X, dragStart.Y, 0.0);
                            this.TextHelper = true;
                            // Holding Control skips single-point editing and goes straight to
                            // translation.
                            if (activeTool == null && (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                            {
                                if (selection.GetSelected().Count == 1)
                                {
                                    PathNode single = selection.GetSelected()[0];
                                    if (!single.GetHostCanvas().IsLocked)
                                    {
                                        int edge = single.FindNearestEdge(hitPoint);
                                        // A composite is never point-edited, and edge 0 of a Line
                                        // is left to the translation path below.
                                        if (edge != -1 && single.GetAnchor() != ShapeKind.Composite && (single.GetAnchor() != ShapeKind.Line || edge != 0))
                                        {
                                            activeItem = single;
                                            activeIndex2 = edge;
                                            this.hasSelection = true;
                                        }
                                    }
                                }
                                // activeItem and activeIndex2 are fields, so a point grabbed on an
                                // earlier move keeps being edited even when the single-selection
                                // check above no longer passes. Clearing TextHelper stops the
                                // translation block from also running.
                                if (activeItem != null && activeIndex2 != -1 && !activeItem.GetHostCanvas().IsLocked)
                                {
                                    this.TextHelper = false;
                                    // When the position was snapped or corner-adjusted, delta
                                    // becomes the offset from the point's current location, so the
                                    // point lands exactly on the adjusted position; otherwise the
                                    // plain movement delta is used.
                                    if (lastMousePosition.X != world.X || lastMousePosition.Y != world.Y)
                                    {
                                        Point3D point = activeItem.GetSegmentPoint(activeIndex2);
                                        delta = new Point3D(lastMousePosition.X - point.X, lastMousePosition.Y - point.Y, 0.0);
                                    }
                                    activeItem.Refresh();
                                    activeItem.OnPointChanged(activeIndex2, delta);
                                }
                            }

                            if (this.TextHelper)
                            {
                                // Translation starts with a threshold. The first move records
                                // selectionStart. Later moves wait until the pointer is more than
                                // 1 world unit from it. Then lastMousePosition is set back to
                                // selectionStart, so the next delta covers the whole movement from
                                // the start.
                                if (!isMultiSelect && !isPanning)
                                {
                                    isPanning = true;
                                    selectionStart = cameraPosition;
                                }
                                else if (!isMultiSelect)
                                {
                                    SlimDX.Vector2 current = viewport.ToWorld(position.X, position.Y);
                                    Point3D currentPoint = new Point3D(current.X, current.Y, 0.0);
                                    if (Point3DExtensions.Distance3D(selectionStart, currentPoint) > 1.0)
                                    {
                                        isMultiSelect = true;
                                        lastMousePosition = new Point(lastMousePosition.X + (selectionStart.X - lastMousePosition.X), lastMousePosition.Y + (selectionStart.Y - lastMousePosition.Y));
                                    }
                                }
                                else if (activeTool != null)
                                {
                                    // The tool receives the pointer only when attached or when it
                                    // is a RouteOverlay.
                                    if (this.isAttached || activeTool is RouteOverlay)
                                        activeTool.OnPointerMoved(new Point3D(lastMousePosition.X, lastMousePosition.Y, 0.0));
                                }
                                else
                                {
                                    Point target = lastMousePosition;
                                    Point3D origin = cameraPosition;
                                    // Grid mode: delta runs from the selection's grab point to the
                                    // snapped target.
                                    if (this.isCameraLinked && this.isAnimating)
                                    {
                                        int edgeIndex = -1;
                                        delta = new Point3D(double.MinValue, double.MinValue, 0.0);
                                        foreach (PathNode node in selection.GetSelected())
                                        {
                                            // The first selected node with an edge near the
                                            // previous position decides delta; otherwise delta
                                            // comes from the last node's Transform2 projection of
                                            // that position.
                                            edgeIndex = node.FindNearestEdge(origin);
                                            if (edgeIndex > -1)
                                            {
                                                Point3D segmentPoint = node.GetSegmentPoint(edgeIndex);
                                                delta = new Point3D(target.X - segmentPoint.X, target.Y - segmentPoint.Y, 0.0);
                                                break;
                                            }
                                            Point3D projected = node.Transform2(origin);
                                            delta = new Point3D(target.X - projected.X, target.Y - projected.Y, 0.0);
                                        }
                                        // With no edge grabbed, the first node's first segment
                                        // point, shifted by delta, is rounded to the grid the same
                                        // way as above. delta is then recomputed so that this
                                        // point lands on the grid, and the whole selection moves
                                        // by that amount.
                                        if (edgeIndex == -1 && selection.GetSelected().Count > 0)
                                        {
                                            origin = selection.GetSelected()[0].GetSegmentPoint(0);
                                            origin = new Point3D(origin.X + delta.X, origin.Y + delta.Y, 0.0);
                                            target.X = (int)(origin.X / this.GetXScale()) * this.GetXScale();
                                            target.Y = (int)(origin.Y / this.GetXScale()) * this.GetXScale();
                                            if (CurveGeometry.AbsoluteValue(origin.X - target.X) > this.GetXScale() / 2.0)
                                            {
                                                if (origin.X < 0.0)
                                                    target.X -= this.GetXScale();
                                                else
                                                    target.X += this.GetXScale();
                                            }
                                            if (CurveGeometry.AbsoluteValue(origin.Y - target.Y) > this.GetXScale() / 2.0)
                                            {
                                                if (origin.Y < 0.0)
                                                    target.Y -= this.GetXScale();
                                                else
                                                    target.Y += this.GetXScale();
                                            }
                                            handleA.SetPosition(new Point3D(target.X, target.Y, 0.0));
                                            origin = selection.GetSelected()[0].GetSegmentPoint(0);
                                            delta = new Point3D(target.X - origin.X, target.Y - origin.Y, 0.0);
                                        }
                                        Point3D destination = new Point3D(target.X, target.Y, 0.0);
                                        // Each node on an unlocked canvas is refreshed, then reset
                                        // with the same delta and destination; nodes on locked
                                        // canvases stay in place.
                                        foreach (PathNode node in selection.GetSelected())
                                        {
                                            if (!node.GetHostCanvas().IsLocked)
                                            {
                                                node.Refresh();
                                                node.ResetWithPoints(delta, destination);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Free mode prefers an edge near the previous position.
                                        // Failing that, it uses the first node containing that
                                        // position. If neither matches, delta stays the plain
                                        // movement since the last move.
                                        foreach (PathNode node in selection.GetSelected())
                                        {
                                            int edgeIndex = node.FindNearestEdge(origin);
                                            if (edgeIndex > -1)
                                            {
                                                Point3D segmentPoint = node.GetSegmentPoint(edgeIndex);
                                                delta = new Point3D(target.X - segmentPoint.X, target.Y - segmentPoint.Y, 0.0);
                                                this.hasSelection = true;
                                                break;
                                            }
                                        }
                                        if (!this.hasSelection)
                                        {
                                            foreach (PathNode node in selection.GetSelected())
                                            {
                                                if (node.ContainsPoint(origin))
                                                {
                                                    Point3D projected = node.Transform2(origin);
                                                    delta = new Point3D(target.X - projected.X, target.Y - projected.Y, 0.0);
                                                    break;
                                                }
                                            }
                                        }
                                        Point3D destination = new Point3D(target.X, target.Y, 0.0);
                                        foreach (PathNode node in selection.GetSelected())
                                        {
                                            if (!node.GetHostCanvas().IsLocked)
                                            {
                                                node.Refresh();
                                                node.ResetWithPoints(delta, destination);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
                // Runs after every move outside box selection, including the no-op phases.
                selection.Update();
            }

            // Stored last, so the next move's delta and the hit tests below use this position.
            cameraPosition = new Point3D(lastMousePosition.X, lastMousePosition.Y, 0.0);
            if (activeTool2 != null)
            {
                // Both the tool and the curve may show a hit on the same move, each passed the
                // current hover node.
                Hit toolHit = activeTool2.HitTest(cameraPosition, activeNode);
                if (toolHit != null)
                    this.ShowHit(toolHit);
            }
            if (curve != null)
            {
                Hit curveHit = curve.FindHit(cameraPosition, activeNode);
                if (curveHit != null)
                    this.ShowHit(curveHit);
            }
            if (activeNode != null)
            {
                this.hasSelection = false;
                // The edge handles were hidden earlier in this move, so they count here only if
                // shown again during it. hasSelection is then true when the hover node is near the
                // position, unless that node is the item already being dragged.
                if ((edgeHandleA.IsVisible() || edgeHandleB.IsVisible()) && activeNode.IsNear(cameraPosition))
                {
                    if (!isDirty || activeNode != activeItem)
                        this.hasSelection = true;
                }
            }
            // Called once at the end of every move that passed the guards.
            Clock2.Update();
        }
    }
}
