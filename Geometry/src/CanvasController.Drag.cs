/*
 * Handles one pointer step of a canvas drag. DragSelection converts the screen position to a world
 * point, snaps it or passes it through TraceOutline, hit-tests pages and shapes under it, and then
 * acts according to currentMode. In the default mode it either drags one vertex of a single
 * selected shape, forwards the move to an active handle, or moves the unlocked selection, which
 * starts only after the pointer passes a distance threshold. Each call's step is measured from
 * cursorPosition3D, which the method rewrites at the end of every pass. Fields such as isBusy,
 * isChanged, hoverNode and selectedIndex carry drag state between calls and are not cleared here.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using SlimDX;

namespace Geometry
{
    public partial class CanvasController : ColorPickerBase, IViewportHost
    {
        /// <summary>
        /// Handles one pointer move during a drag. It exits without changes unless the controller is
        /// ready, isDirty2 is clear, and IsSuspended is set.
        /// </summary>
        public void DragSelection(Point position, bool constrain = false)
        {
            if (!isReady)
            {
                return;
            }

            CommandOptions.GetModifierKeys(278, 335);
            CommandOptions.GetModifierKeys(978, 907);

            if (isDirty2)
            {
                return;
            }
            if (!IsSuspended)
            {
                return;
            }

            // hasPendingEdit is cleared first and rebuilt during this pass by the selection probe,
            // a vertex grab and the final dragNode check.
            hasPendingEdit = false;
            // The raw screen position goes to Model twice: once as the pointer position and once
            // converted to worldPoint, which drives every hit test below.
            Model.SetPointerPosition(Line2.GetPointX(ref position, 166, 165), CoordinateReader.GetY(ref position, 765, 648));

            Vector2 worldPoint = Model.ScreenToWorld(Line2.GetPointX(ref position, 477, 478), CoordinateReader.GetY(ref position, 434, 455));

            // anchorPoint starts at the unsnapped world point. The snapping or TraceOutline step
            // later replaces it, and its final value becomes cursorPosition3D.
            ClickBinder2.SetPointX(ref anchorPoint, worldPoint.X, 6, 51);
            NavigatorPanel.SetPointY(ref anchorPoint, worldPoint.Y, 745, 752);

            // Shape2.DefaultMargin is static and is recomputed from the current zoom on every
            // move.
            Shape2.DefaultMargin = PanelExtensions.Atan2OrMin(5.0, 5.0 * Display.GetSettings().GetZoom(), 845, 833);

            // cameraLeft, cameraRight, both meshes and the guide are reset or hidden at the start
            // of each move. Nothing shown by a previous move stays visible unless it is shown
            // again below.
            cameraLeft.SetEndpoints(new Point3D(0, 0, 0), new Point3D(0, 0, 0));
            cameraRight.SetEndpoints(new Point3D(0, 0, 0), new Point3D(0, 0, 0));

            cameraLeft.SetIsVisible(false);
            cameraRight.SetIsVisible(false);

            leftMesh.SetIsVisible(false);
            rightMesh.SetIsVisible(false);

            horizontalGuide.SetIsVisible(false);

            // activeGroup ends as the first segment, in page order, of a visible page whose
            // HitTest contains worldPoint, or null if there is none. The found flag stops the page
            // loop after the first hit.
            activeGroup = null;
            foreach (DrillOperationList page in ((PageManager)commander).GetPages())
            {
                bool found = false;

                if (page.IsVisible())
                {
                    foreach (ViewBase2 segment in page.Segments())
                    {
                        if (segment.HitTest(new Point3D(worldPoint.X, worldPoint.Y, 0)))
                        {
                            activeGroup = segment;
                            found = true;
                            break;
                        }
                    }
                }
                if (found)
                {
                    break;
                }
            }

            double X = Line2.GetPointX(ref anchorPoint, 56, 59);
            double Y = CoordinateReader.GetY(ref anchorPoint, 236, 153);

            // The guide is shown only in edit mode, and it is moved only where a snapped position
            // is computed.
            horizontalGuide.SetIsVisible(this.isEditMode);

            leftMesh.SetIsVisible(false);
            rightMesh.SetIsVisible(false);

            if (this.isEditMode && this.isHovering)
            {
                //snap the mouse location to nearest snap interval
                X = (int)(Line2.GetPointX(ref anchorPoint, 454, 453) / GetViewportScale()) * GetViewportScale();
                Y = (int)(CoordinateReader.GetY(ref anchorPoint, 116, 1) / GetViewportScale()) * GetViewportScale();

                // The int cast truncates toward zero, so this step corrects the result to the
                // nearest multiple using the sign. With scale 10 and X 27, (int)2.7 gives 20; the
                // gap of 7 exceeds 5 and X is positive, so X becomes 30. For -27 the cast gives
                // -20, and the step gives -30. A gap of exactly half, as at 25, stays at 20.
                if (CurveMath.Abs(Line2.GetPointX(ref anchorPoint, 14, 13) - X) > GetViewportScale() / 2)
                {
                    if (Line2.GetPointX(ref anchorPoint, 975, 972) < 0)
                    {
                        X -= GetViewportScale();
                    }
                    else
                    {
                        X += GetViewportScale();
                    }
                }

                // The same rounding is applied to Y.
                if (CurveMath.Abs(CoordinateReader.GetY(ref anchorPoint, 1019, 910) - Y) > GetViewportScale() / 2)
                {
                    if (CoordinateReader.GetY(ref anchorPoint, 769, 884) < 0)
                    {
                        Y -= GetViewportScale();
                    }
                    else
                    {
                        Y += GetViewportScale();
                    }
                }

                anchorPoint = new Point(X, Y);

                horizontalGuide.SetPosition(new Point3D(X, Y, 0));
            }
            else
            {
                // Outside snapping, anchorPoint comes from TraceOutline, which receives the
                // constrain flag.
                anchorPoint = this.TraceOutline(X, Y, constrain);
            }

            // hitPoint is the unsnapped world point. The default mode may replace it with
            // startPoint on its first dragging move.
            Point3D hitPoint = new Point3D(worldPoint.X, worldPoint.Y, 0);

            // When hasErrors or isBusy2 is set, the move only redraws the marquee from StartPoint
            // to the anchor and empties collectedItems. No hit testing or dragging happens,
            // although the cursor, tool and connector updates after this block still run.
            if (this.hasErrors || this.isBusy2)
            {
                marquee.BuildOutline(new Rect(StartPoint, anchorPoint));
                collectedItems.Clear();
            }
            else if (isDirtyX == false)
            {
                // This branch runs only when isDirtyX is false. It clears hover state and rebuilds
                // dragNode from scratch.
                canvasModel.ClearHover();
                dragNode = null;

                // Hover hit testing is skipped while a handle is active. Groups and their shapes
                // are walked from last to first, and each visited shape's loaded flag is
                // rewritten; it is set true only on a hit.
                if (activeHandle == null)
                {
                    Boolean hitFound = false;
                    for (int groupIndex = eventSource.Count - 1; groupIndex >= 0; groupIndex--)
                    {
                        ElementGroup group = eventSource[groupIndex];

                        if (!group.GetIsVisible())
                        {
                            continue;
                        }

                        for (LinkedListNode<Shape2> node = group.Last; node != null; node = node.Previous)
                        {
                            Shape2 shape = node.Value;

                            // Once a hit is found, the remaining shapes are marked not loaded
                            // without being tested.
                            if (hitFound)
                            {
                                shape.IsLoaded(false);
                                continue;
                            }

                            Rect bounds = shape.ClipBounds();

                            // The bounds check rejects a shape before the full HitTest runs.
                            if (!SelectionWindow.RectContains(ref bounds, worldPoint.X, worldPoint.Y, 65, 105))
                            {
                                shape.IsLoaded(false);
                                continue;
                            }

                            shape.IsLoaded(shape.HitTest(hitPoint));

                            if (!shape.IsLoaded())
                            {
                                continue;
                            }

                            // dragNode keeps the latest hit. When isDirtyY is set, hitFound stays
                            // false, so testing continues and dragNode ends as the last hit in
                            // this reverse walk.
                            dragNode = shape;

                            // A composite is collected through CollectRecursively instead of being
                            // added directly. The Contains check covers only the shape itself.
                            if (!collectedItems.Contains(shape))
                            {
                                if (shape.Layout() == ShapeKind.Composite)
                                {
                                    this.CollectRecursively(shape as CompositeShape);
                                }
                                else
                                {
                                    collectedItems.Add(shape);
                                }
                            }

                            hitFound = !isDirtyY;
                        }
                    }
                }

                // hasPendingEdit becomes true if any selected shape has a vertex near hitPoint;
                // FindNearestIndex returns -1 when it finds none.
                foreach (Shape2 selected in canvasModel.GetSelection())
                {
                    this.hasPendingEdit |= selected.FindNearestIndex(hitPoint) != -1;
                }

                // delta is the anchor's step since the previous call, because cursorPosition3D
                // still holds the anchor that call left.
                Point3D delta = new Point3D(Line2.GetPointX(ref anchorPoint, 1003, 1000) - CoordinateReader.GetX(ref cursorPosition3D, 263, 352), CoordinateReader.GetY(ref anchorPoint, 337, 292) - MainWindow.ReadPointY(ref cursorPosition3D, 312, 278), 0);

                // Only Link, Extend and the two connector modes act here. The listed drawing and
                // view modes do nothing, and every other mode falls to the drag logic in default.
                switch (currentMode)
                {
                    case EditMode.Link:
                        // The snap target is looked up for dragNode, which is null when nothing
                        // was hit.
                        this.SetPreviewNode(canvasModel.FindSnapTarget(dragNode, new Point3D(Line2.GetPointX(ref anchorPoint, 919, 916), CoordinateReader.GetY(ref anchorPoint, 860, 809), 0), false));
                        break;
                    case EditMode.Extend:
                        // Extend creates pendingNodes only when exactly one shape is selected,
                        // placing them at depthOffset and the anchor.
                        if (canvasModel.GetSelection().Count == 1)
                        {
                            pendingNodes = canvasModel.CreateNodesAt(depthOffset, new Point3D(Line2.GetPointX(ref anchorPoint, 67, 64), CoordinateReader.GetY(ref anchorPoint, 34, 87), 0), false);
                        }
                        break;
                    case EditMode.ConnectStart:
                        connectorTarget.Populate(dragNode);
                        break;
                    case EditMode.ConnectDrag:
                        // ConnectDrag selects between the anchor and the position argument as it
                        // was passed in.
                        connectorTarget.SelectBetween(new Point3D(Line2.GetPointX(ref anchorPoint, 615, 612), CoordinateReader.GetY(ref anchorPoint, 28, 105), 0), new Point3D(Line2.GetPointX(ref position, 893, 894), CoordinateReader.GetY(ref position, 665, 748), 0));
                        break;
                    case EditMode.Insert:
                    case EditMode.Measure:
                    case EditMode.Pan:
                    case EditMode.Zoom:
                    case EditMode.Text:
                    case EditMode.Rectangle:
                    case EditMode.Line:
                    case EditMode.Polygon:
                    case EditMode.Circle:
                    case EditMode.Polyline:
                    case EditMode.Spline:
                    case EditMode.Arc:
                    case EditMode.Ellipse:
                        break;
                    default:
                        // Dragging needs isDirtyY and a nonzero step. A zero delta leaves
                        // everything untouched, including isDirty.
                        if (!isDirtyY)
                        {
                            break;
                        }
                        if (CoordinateReader.GetX(ref delta, 69, 34) == 0 && MainWindow.ReadPointY(ref delta, 241, 223) == 0)
                        {
                            break;
                        }

                        // isDirty is set once a real step happens. The dragNode check at the end
                        // reads it.
                        isDirty = true;

                        // On the first dragging move isCanvasFocused is still false, so hitPoint
                        // is taken from startPoint instead of the current pointer.
                        if (!this.isCanvasFocused)
                        {
                            hitPoint = new Point3D(Line2.GetPointX(ref startPoint, 848, 851), CoordinateReader.GetY(ref startPoint, 772, 881), 0);
                        }
                        this.isCanvasFocused = true;

                        // Vertex editing is tried only when no handle is active and the Control
                        // key is up.
                        if (activeHandle == null && (CommandOptions.GetModifierKeys(612, 573) & ModifierKeys.Control) != ModifierKeys.Control)
                        {
                            // A vertex is grabbed only when exactly one unlocked shape is
                            // selected, that shape is not a composite, and the vertex is not
                            // vertex 0 of a circle.
                            if (canvasModel.GetSelection().Count == 1)
                            {
                                Shape2 candidate = canvasModel.GetSelection()[0];

                                if (!candidate.Renderer().GetIsLocked())
                                {
                                    int index = candidate.FindNearestIndex(hitPoint);

                                    if (index != -1 && candidate.Layout() != ShapeKind.Composite && (candidate.Layout() != ShapeKind.Circle || index != 0))
                                    {
                                        hoverNode = candidate;
                                        selectedIndex = index;
                                        this.hasPendingEdit = true;
                                    }
                                }
                            }

                            // hoverNode and selectedIndex are fields that are not cleared here, so
                            // a vertex grabbed on an earlier move keeps being dragged. Clearing
                            // isCanvasFocused makes the check below end this move once the vertex
                            // is set, so the selection is not moved as well.
                            if (hoverNode != null && selectedIndex != -1 && !hoverNode.Renderer().GetIsLocked())
                            {
                                this.isCanvasFocused = false;

                                // When snapping or tracing has moved the anchor off the raw world
                                // point, delta is recomputed as the anchor minus the vertex's
                                // current point. The vertex then lands on the anchor instead of
                                // moving by the step.
                                if (Line2.GetPointX(ref anchorPoint, 784, 787) != worldPoint.X || CoordinateReader.GetY(ref anchorPoint, 724, 673) != worldPoint.Y)
                                {
                                    Point3D handlePoint = hoverNode.GetPoint(selectedIndex);
                                    delta = new Point3D(Line2.GetPointX(ref anchorPoint, 466, 465) - CoordinateReader.GetX(ref handlePoint, 815, 840), CoordinateReader.GetY(ref anchorPoint, 970, 959) - MainWindow.ReadPointY(ref handlePoint, 9, 39), 0);
                                }

                                hoverNode.Refresh();
                                hoverNode.SetPoint(selectedIndex, delta);
                            }
                        }

                        if (!this.isCanvasFocused)
                        {
                            break;
                        }

                        // This is the drag threshold. The first pass only records cameraPosition
                        // and sets isBusy. Later passes wait until the pointer's world point is
                        // more than 1 unit from cameraPosition.
                        if (!isChanged && !isBusy)
                        {
                            isBusy = true;
                            cameraPosition = cursorPosition3D;
                            break;
                        }

                        if (!isChanged)
                        {
                            Vector2 pointer = Model.ScreenToWorld(Line2.GetPointX(ref position, 1006, 1005), CoordinateReader.GetY(ref position, 396, 505));
                            Point3D pointerPoint = new Point3D(pointer.X, pointer.Y, 0);

                            if (PointMath.Distance(cameraPosition, pointerPoint) > 1)
                            {
                                isChanged = true;
                                // This sum reduces to cameraPosition's X and Y, so the anchor
                                // jumps back to the recorded position and the next step is
                                // measured from there. For example, anchor (12, 7) and
                                // cameraPosition (10, 5) give 12 + (10 - 12) = 10 and 7 + (5 - 7)
                                // = 5.
                                anchorPoint = new Point(Line2.GetPointX(ref anchorPoint, 735, 732) + (CoordinateReader.GetX(ref cameraPosition, 183, 208) - Line2.GetPointX(ref anchorPoint, 713, 714)), CoordinateReader.GetY(ref anchorPoint, 237, 152) + (MainWindow.ReadPointY(ref cameraPosition, 277, 315) - CoordinateReader.GetY(ref anchorPoint, 746, 671)));
                            }
                            break;
                        }

                        // An active handle takes the move instead of the selection, but only when
                        // isSuspended is set or the handle is a PathOutline.
                        if (activeHandle != null)
                        {
                            if (this.isSuspended || activeHandle is PathOutline)
                            {
                                activeHandle.OnPointerMove(new Point3D(anchorPoint.X, anchorPoint.Y, 0));
                            }
                            break;
                        }

                        //move
                        Point target = anchorPoint;
                        Point3D origin = cursorPosition3D;

                        // In snapping mode, the step is chosen so that a selected point lands on
                        // the snapped target.
                        if (this.isEditMode && this.isHovering)
                        {
                            int pointIndex = -1;
                            // MinValue marks that no shape has supplied a delta yet.
                            delta = new Point3D(double.MinValue, double.MinValue, 0);

                            foreach (Shape2 shape in canvasModel.GetSelection())
                            {
                                // The first selected shape with a vertex near origin sets delta
                                // and ends the loop. Each shape without such a vertex overwrites
                                // delta from Transform, so the last of those wins unless a vertex
                                // is found.
                                pointIndex = shape.FindNearestIndex(origin);

                                if (pointIndex > -1)
                                {
                                    Point3D nearest = shape.GetPoint(pointIndex);
                                    delta = new Point3D(Line2.GetPointX(ref target, 753, 754) - CoordinateReader.GetX(ref nearest, 846, 809), CoordinateReader.GetY(ref target, 89, 44) - MainWindow.ReadPointY(ref nearest, 298, 260), 0);
                                    break;
                                }

                                Point3D projected = shape.Transform(origin);
                                delta = new Point3D(Line2.GetPointX(ref target, 714, 713) - CoordinateReader.GetX(ref projected, 853, 818), CoordinateReader.GetY(ref target, 453, 432) - MainWindow.ReadPointY(ref projected, 582, 616), 0);
                            }

                            // If no vertex is near origin, the first selected shape's vertex 0 is
                            // shifted by the current delta and snapped with the same rounding as
                            // above. delta is then rebuilt so that this vertex lands on the
                            // snapped target.
                            if (pointIndex == -1 && canvasModel.GetSelection().Count > 0)
                            {
                                origin = canvasModel.GetSelection()[0].GetPoint(0);
                                origin = new Point3D(CoordinateReader.GetX(ref origin, 597, 562) + CoordinateReader.GetX(ref delta, 963, 932), MainWindow.ReadPointY(ref origin, 909, 931) + MainWindow.ReadPointY(ref delta, 887, 857), 0);

                                ClickBinder2.SetPointX(ref target, (int)(CoordinateReader.GetX(ref origin, 178, 213) / GetViewportScale()) * GetViewportScale(), 875, 862);
                                NavigatorPanel.SetPointY(ref target, (int)(MainWindow.ReadPointY(ref origin, 179, 157) / GetViewportScale()) * GetViewportScale(), 1010, 1003);

                                if (CurveMath.Abs(CoordinateReader.GetX(ref origin, 1019, 924) - Line2.GetPointX(ref target, 629, 630)) > GetViewportScale() / 2)
                                {
                                    if (CoordinateReader.GetX(ref origin, 368, 279) < 0)
                                    {
                                        ClickBinder2.SetPointX(ref target, Line2.GetPointX(ref target, 425, 426) - GetViewportScale(), 191, 138);
                                    }
                                    else
                                    {
                                        ClickBinder2.SetPointX(ref target, Line2.GetPointX(ref target, 294, 293) + GetViewportScale(), 302, 283);
                                    }
                                }

                                if (CurveMath.Abs(MainWindow.ReadPointY(ref origin, 274, 316) - CoordinateReader.GetY(ref target, 32, 85)) > GetViewportScale() / 2)
                                {
                                    if (MainWindow.ReadPointY(ref origin, 254, 208) < 0)
                                    {
                                        NavigatorPanel.SetPointY(ref target, CoordinateReader.GetY(ref target, 354, 279) - GetViewportScale(), 939, 946);
                                    }
                                    else
                                    {
                                        NavigatorPanel.SetPointY(ref target, CoordinateReader.GetY(ref target, 183, 194) + GetViewportScale(), 677, 700);
                                    }
                                }

                                horizontalGuide.SetPosition(new Point3D(Line2.GetPointX(ref target, 377, 378), CoordinateReader.GetY(ref target, 820, 833), 0));

                                origin = canvasModel.GetSelection()[0].GetPoint(0);
                                delta = new Point3D(Line2.GetPointX(ref target, 337, 338) - CoordinateReader.GetX(ref origin, 306, 341), CoordinateReader.GetY(ref target, 139, 254) - MainWindow.ReadPointY(ref origin, 842, 868), 0);
                            }

                            // Each unlocked shape is refreshed and then translated by delta toward
                            // destination. Locked shapes stay where they are.
                            Point3D destination = new Point3D(Line2.GetPointX(ref target, 1004, 1007), target.Y, 0);

                            foreach (Shape2 shape in canvasModel.GetSelection())
                            {
                                if (!shape.Renderer().GetIsLocked())
                                {
                                    shape.Refresh();
                                    shape.Translate3(delta, destination);
                                }
                            }
                        }
                        else
                        {
                            // Without snapping, the first vertex found near origin sets delta to
                            // bring that vertex onto target and marks a pending edit.
                            foreach (Shape2 shape in canvasModel.GetSelection())
                            {
                                int index = shape.FindNearestIndex(origin);

                                if (index > -1)
                                {
                                    Point3D nearest = shape.GetPoint(index);
                                    delta = new Point3D(target.X - nearest.X, target.Y - nearest.Y, 0);
                                    this.hasPendingEdit = true;
                                    break;
                                }
                            }

                            // The hit-test fallback is skipped whenever hasPendingEdit is already
                            // true, including when the selection probe earlier in this pass set
                            // it. If neither search matches, delta keeps the step computed before
                            // the switch.
                            if (!this.hasPendingEdit)
                            {
                                foreach (Shape2 shape in canvasModel.GetSelection())
                                {
                                    if (shape.HitTest(origin))
                                    {
                                        Point3D projected = shape.Transform(origin);
                                        delta = new Point3D(target.X - projected.X, target.Y - projected.Y, 0);
                                        break;
                                    }
                                }
                            }

                            Point3D destination = new Point3D(target.X, target.Y, 0);

                            foreach (Shape2 shape in canvasModel.GetSelection())
                            {
                                if (!shape.Renderer().GetIsLocked())
                                {
                                    shape.Refresh();
                                    shape.Translate3(delta, destination);
                                }
                            }
                        }
                        break;
                }

                // Invalidate runs for every mode handled in this branch.
                canvasModel.Invalidate();
            }

            // cursorPosition3D is stored here so that the next call's step is measured from this
            // anchor.
            cursorPosition3D = new Point3D(anchorPoint.X, anchorPoint.Y, 0);

            // The tool and the connector each receive the new cursor and dragNode. A non-null
            // result from either is raised through OnStateChanged.
            if (activeTool != null)
            {
                ColorChangedArgs toolArgs = activeTool.UpdatePointer(cursorPosition3D, dragNode);
                if (toolArgs != null)
                {
                    this.OnStateChanged(toolArgs);
                }
            }

            if (connectorTarget != null)
            {
                ColorChangedArgs connectorArgs = connectorTarget.CreateMarkerAt(cursorPosition3D, dragNode);
                if (connectorArgs != null)
                {
                    this.OnStateChanged(connectorArgs);
                }
            }

            // When something was hit, hasPendingEdit is reset and then set true only if a mesh is
            // visible, dragNode is near the cursor, and either isDirty is clear or dragNode is not
            // hoverNode.
            if (dragNode != null)
            {
                this.hasPendingEdit = false;

                if ((leftMesh.GetIsVisible() || rightMesh.GetIsVisible()) && dragNode.IsNear(cursorPosition3D))
                {
                    if (!isDirty || !object.ReferenceEquals(dragNode, hoverNode))
                    {
                        this.hasPendingEdit = true;
                    }
                }
            }

            // Display is refreshed on every call that gets past the opening guards.
            Display.Refresh();
        }
    }
}
