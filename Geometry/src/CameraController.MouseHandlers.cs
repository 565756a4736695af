/*
 * Handles mouse input and the per-frame refresh for the camera controller. RefreshSelectionView
 * redraws the viewport, pages, axis lines, handles and hover items, and completes an active
 * polyline or curve tool before running the history log and animation clock. The button handlers
 * copy left and right button state into hasPendingChange and isBusy and into the viewport's
 * Running and Enabled flags, gated by Notify and document highlighting. A press records
 * dragStartPoint and restarts Clock2. A release closer than 10 units to that point runs
 * ResetViewState, which clears tool, hover, axis and selection state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class CameraController : BaseTool, CipherBase
    {
        /// <summary>
        /// Does nothing while isAxisVisible is set. The bounds are stored in PathNode.DefaultBounds
        /// before viewport.Reset, so the value saved is the one from before the reset.
        /// </summary>
        public void RefreshSelectionView(object sender, EventArgs e)
        {
            if (isAxisVisible)
            {
                return;
            }
            PathNode.DefaultBounds = viewport.get_Bounds();

            viewport.Reset();
            if (overlay != null)
            {
                overlay.Refresh();
            }
            if (hasPendingUpdate)
            {
                // The enumerator is disposed in finally even if SetSource or SetOffset throws.
                // Each page gets the camera, then either the last mouse offset while Moving or an
                // overlay reset.
                IEnumerator<PageSetup> enumerator = selection.GetPages().GetEnumerator();
                try
                {

                    while (enumerator.MoveNext())
                    {
                        PageSetup current = enumerator.Current;
                        current.SetSource(camera);
                        if (state == DragPhase.Moving)
                        {
                            current.SetOffset(lastMousePosition.X, lastMousePosition.Y);
                        }
                        else
                        {
                            current.ResetOverlay();
                        }
                    }
                }
                finally
                {
                    if (enumerator != null)
                    {
                        enumerator.Dispose();
                    }
                }
            }

            if (host != null)
            {
                host.ValidateBounds();
            }
            legend.ValidateBounds();
            // Axis lines are validated only when a tool is active or isDirty is set, and never
            // during the Selecting phase.
            if ((activeTool2 != null || isDirty) && state != DragPhase.Selecting)
            {
                axisLineX.ValidateBounds();
                axisLineY.ValidateBounds();
            }
            // Merge rule: exactly one selected allows it. More than one with Ctrl held follows
            // isDirty2. Zero, or several without Ctrl, forbids it. Parts are updated before any
            // merge.
            if (selection.IsEnabled)
            {
                if (selection.Selected.Count == 1)
                {
                    PathNode.AllowMerge = true;
                }
                else if (selection.Selected.Count > 1 && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    PathNode.AllowMerge = this.isDirty2;
                }
                else
                {
                    PathNode.AllowMerge = false;
                }
                selection.Parts.Update();
                if (PathNode.AllowMerge)
                {
                    selection.Parts.Merge();
                }
            }
            if (hoveredSeries != null)
            {
                hoveredSeries.Render();
            }
            foreach (PathNode eqn2 in hoverItems)
            {
                eqn2.Render();
            }

            binder.Update();
            if (curve != null)
            {
                curve.Update();
            }
            handleA.ValidateBounds();
            handleB.ValidateBounds();
            edgeHandleA.ValidateBounds();
            edgeHandleB.ValidateBounds();
            // The corner gizmo is validated only while snapping or box-selecting and when no
            // target is set.
            if ((this.isSnapping || this.isBoxSelecting) && !this.hasTarget)
            {
                cornerGizmo.ValidateBounds();
            }
            if (activeTool2 != null)
            {
                // selection.ActiveChild must be non-null whenever a tool is active, since its
                // colour is read here.
                activeTool2.AddColoredPoint(cameraPosition, selection.ActiveChild.GetColor(), activeNode);
            }
            // The tool is fetched again for each check. A curve check therefore sees whatever tool
            // is active after a polyline has been completed.
            if (((CurvePathBuilder)document).GetActiveTool() != null)
            {

                if (((CurvePathBuilder)document).GetActiveTool().GetKind() == ElementKind.Polyline)
                {
                    ((CurvePathBuilder)document).GetActiveTool().Complete();
                }
            }
            if (((CurvePathBuilder)document).GetActiveTool() != null)
            {
                if (((CurvePathBuilder)document).GetActiveTool().GetKind() == ElementKind.Curve)
                {
                    ((CurvePathBuilder)document).GetActiveTool().Complete();
                }
            }
            historyLog.Run();
            animationClock.Render();
        }
        /// <summary>
        /// Disposes the previous hovered series before replacing it. Passing null disposes it and
        /// leaves no hovered series.
        /// </summary>
        private void SetPendingTarget(PathNode target)
        {
            if (hoveredSeries != null)
            {
                hoveredSeries.Dispose();
            }
            hoveredSeries = target;
        }
        public void ResetMouseState(object sender, MouseEventArgs e)
        {
            // Clears both button flags on the controller and the viewport without checking Notify
            // or highlighting.
            viewport.Running = hasPendingChange = false;
            viewport.Enabled = this.isBusy = false;
        }

        public void HandleMouseMove(object sender, MouseEventArgs e)
        {
        }
        public void UpdateButtonStatesOnDown(object sender, MouseButtonEventArgs e)
        {
            // The Down and Up handlers share the same logic. The flags take the button states the
            // event reports, so releasing the left button reads Released and turns Running off.
            if ((!this.Notify) || document.get_IsHighlighted())
            {
                return;
            }
            ViewportBase eqn = viewport;
            bool flag = (hasPendingChange = e.LeftButton == MouseButtonState.Pressed);
            eqn.Running = flag;
            ViewportBase eqn2 = viewport;
            flag = (this.isBusy = e.RightButton == MouseButtonState.Pressed);
            eqn2.Enabled = flag;
        }

        public void UpdateButtonStatesOnUp(object sender, MouseButtonEventArgs e)
        {
            if ((!this.Notify) || document.get_IsHighlighted())
            {
                return;
            }
            ViewportBase eqn = viewport;
            bool flag = (hasPendingChange = e.LeftButton == MouseButtonState.Pressed);
            eqn.Running = flag;
            ViewportBase eqn2 = viewport;
            flag = (this.isBusy = e.RightButton == MouseButtonState.Pressed);
            eqn2.Enabled = flag;
        }
        public void StartDragSelection(object sender, MouseButtonEventArgs e)
        {
            if ((!this.Notify) || document.get_IsHighlighted())
            {
                return;
            }
            // Sets Enabled and isBusy no matter which button was pressed. It also restarts Clock2
            // and records the press point relative to the sender.
            viewport.Enabled = this.isBusy = true;
            Clock2.Restart();
            dragStartPoint = e.GetPosition(sender as Control);
        }
        public void CheckDragThreshold(object sender, MouseButtonEventArgs e)
        {
            if ((!this.Notify) || document.get_IsHighlighted())
            {
                return;
            }
            ViewportBase eqn = viewport;
            // Busy, Enabled and snapping are cleared first, so they end even after a long drag.
            // Example: press at (100,100) and release at (106,108), distance 10, gives no reset.
            // Release at (103,104), distance 5, runs ResetViewState.
            bool flag = this.isBusy = false;
            eqn.Enabled = flag;
            this.isSnapping = false;
            double num = PointExtensions.Distance(e.GetPosition(sender as Control), dragStartPoint);
            if (num >= 10.0)
            {
                return;
            }
            this.ResetViewState();
        }
        public void RefreshViewState()
        {
            // The second pass starts from the state the first one left. A tool that the first pass
            // reset but kept is therefore checked again.
            this.ResetViewState();
            this.ResetViewState();
        }
        /// <summary>
        /// Handles four tool cases. With no tool, selectedItems is cleared. An open stroke (point
        /// count -1 with more than one point) is split at the active child, its last piece becomes
        /// activeItem2, and the tool is reset but kept. A sealed tool with points is reset and
        /// kept. Any other tool is reset and dropped.
        /// </summary>
        void ResetViewState()
        {
            this.Deactivate();
            if (activeTool2 == null)
            {
                selectedItems.Clear();
            }
            else if (activeTool2.GetPointCount() == -1 && activeTool2.GetPoints().Count > 1)
            {
                selection.SuspendUpdates();
                List<PathNode> list = activeTool2.SplitStroke(selection.ActiveChild);
                activeItem2 = list.Last<PathNode>();
                activeTool2.Reset();
            }
            else if (activeTool2.IsSealed() && activeTool2.GetPoints().Count > 0)
            {
                activeTool2.Reset();
            }
            else
            {
                activeTool2.Reset();
                activeTool2 = null;
            }
            // Both axis lines collapse to the origin, so they are zero length.
            axisLineX.SetEndpoints(new Point3D(0.0, 0.0, 0.0), new Point3D(0.0, 0.0, 0.0));
            axisLineY.SetEndpoints(new Point3D(0.0, 0.0, 0.0), new Point3D(0.0, 0.0, 0.0));
            this.SetPendingTarget(null);
            hoverItems.Clear();
            state = DragPhase.Idle;
            curve = null;
            // OnFinished is raised only when no tool remains after the branches above.
            if (activeTool2 == null)
            {
                this.OnFinished(EventArgs.Empty);
            }
            selection.ClearActiveElement();
            binder.NextId();
            previousSegment.Reset();
            isMultiSelect = false;
            isPanning = false;
            historyLog.Active = false;
            Clock2.Restart();
        }
        public void OnMouseWheelZoom(object sender, MouseWheelEventArgs e)
        {
            // This gate checks selection.IsHighlighted, whereas the button handlers check
            // document.get_IsHighlighted().
            if ((!this.Notify) || selection.IsHighlighted)
            {
                return;
            }
            // The raw wheel delta (WPF reports ±120 per notch) goes to Recalculate. Clock2 is then
            // restarted, as after a press.
            viewport.Recalculate(e.Delta, true);
            Clock2.Restart();
        }
    }
}
