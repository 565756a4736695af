/*
 * Handles the canvas's mouse input and redraw. RefreshSelection re-measures and redraws the
 * guides, selection frame, pending nodes and active tool whenever it is raised, unless isLocked is
 * set. The mouse handlers copy the button states into both Model.IsDragging/IsTracking and the
 * isDirtyY/isDirtyX fields. ClearState finishes or drops the current tool operation and resets the
 * temporary editing state. Most handlers do nothing until isReady is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Input;
using System.Windows.Controls;

namespace Geometry
{
    public partial class CanvasController : ColorPickerBase, IViewportHost
    {
        #region Event handlers

        /// <summary>
        /// Returns at once while isLocked, so nothing is validated or measured in that state.
        /// </summary>
        public void RefreshSelection(object sender, EventArgs e)
        {
            if (isLocked)
            {
                return;
            }

            // Set on every refresh before Model.Validate and all the measuring below.
            Shape2.DefaultBounds = Model.ViewRect;
            Model.Validate();
            if (ColorHolder != null)
            {
                ColorHolder.Refresh();
            }

            if (isInitialized)
            {
                foreach (PrintSettings settings in canvasModel.GetStyles())
                {
                    settings.Source = anchor;

                    // In Move mode each style is shifted by anchorPoint. In any other mode its
                    // visual is detached instead.
                    if (currentMode == EditMode.Move)
                        settings.Translate(anchorPoint.X, anchorPoint.Y);
                    else
                        settings.DetachVisual();
                }
            }

            if (actionBar != null)
                actionBar.Measure();

            boundsTracker.Measure();

            // The camera guides are measured only when a tool is active or isDirty is set, and
            // never in Select mode.
            if ((activeTool != null || isDirty) && currentMode != EditMode.Select)
            {
                cameraLeft.Measure();
                cameraRight.Measure();
            }

            if (canvasModel.HasSelection())
            {
                int selectedCount = canvasModel.GetSelection().Count;
                // Loops are allowed for exactly one selected shape, or for several when Control is
                // held and RectYHelper is true. For example, three shapes selected without Control
                // gives false, so the frame is updated but not expanded.
                Shape2.AllowLoops = selectedCount == 1
                    || (selectedCount > 1 && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && RectYHelper);
                canvasModel.GetSelectionFrame().Update();
                if (Shape2.AllowLoops)
                    canvasModel.GetSelectionFrame().Expand();
            }

            if (pivotNode != null)
            {
                pivotNode.UpdateLayout();
            }

            foreach (Shape2 visual in pendingNodes)
            {
                visual.UpdateLayout();
            }

            commander.SelectNext();

            if (connectorTarget != null)
                connectorTarget.Release();

            horizontalGuide.Measure();
            rightCamera.Measure();
            leftMesh.Measure();
            rightMesh.Measure();
            // The marquee is measured when hasErrors or isBusy2 is set, unless isDirty3 is set.
            if ((hasErrors || isBusy2) && !isDirty3)
            {
                marquee.Measure();
            }
            if (activeTool != null)
            {
                activeTool.Draw(cursorPosition3D, canvasModel.GetActiveLayer().GetColor(), dragNode);
            }

            // The cast through object throws InvalidCastException if Target is not a LayoutState.
            // A selected Label or Dimension shape has its layout refreshed.
            LayoutState layout = (LayoutState)(object)Target;
            if (layout.GetSelected() != null && layout.GetSelected().Layout() == ShapeKind.Label)
            {
                layout.GetSelected().UpdateLayout();
            }
            if (layout.GetSelected() != null && layout.GetSelected().Layout() == ShapeKind.Dimension)
            {
                layout.GetSelected().UpdateLayout();
            }

            gridBuilder.Redraw();
            labelLayer.Draw();
        }

        /// <summary>
        /// Disposes the previous preview before replacing it. Passing null only disposes it.
        /// </summary>
        private void SetPreviewNode(Shape2 node)
        {
            if (pivotNode != null)
                pivotNode.Dispose();
            pivotNode = node;
        }

        public void OnCanvasMouseLeave(object sender, MouseEventArgs e)
        {
            // Each chained assignment clears the model flag and its matching field together.
            Model.IsDragging = isDirtyY = false;
            Model.IsTracking = isDirtyX = false;
        }

        public void OnCanvasMouseEnter(object sender, MouseEventArgs e)
        {
        }

        public void OnCanvasMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!isReady)
                return;

            // Reads the button states at the time of the event, so releasing the left button while
            // the right is held leaves tracking on.
            Model.IsDragging = isDirtyY = e.LeftButton == MouseButtonState.Pressed;
            Model.IsTracking = isDirtyX = e.RightButton == MouseButtonState.Pressed;
        }

        public void OnCanvasMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!isReady)
                return;

            Model.IsDragging = isDirtyY = e.LeftButton == MouseButtonState.Pressed;
            Model.IsTracking = isDirtyX = e.RightButton == MouseButtonState.Pressed;
        }

        public void OnCanvasRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!isReady)
                return;

            Model.IsTracking = isDirtyX = true;

            Display.Invalidate();

            dragStart = e.GetPosition(sender as Control);
        }

        public void OnCanvasRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!isReady)
                return;

            Model.IsTracking = isDirtyX = false;
            hasErrors = false;
            // hasErrors is cleared on every release. A movement under 10 units between press and
            // release counts as a click and cancels through ClearState; a longer drag keeps the
            // state.
            double distance = PointMath2.Distance(e.GetPosition(sender as Control), dragStart);
            if (distance < 10)
            {
                ClearState();
            }
        }

        #endregion

        #region Shared methods

        /// <summary>
        /// The first call may keep activeTool after committing or resetting it. The second pass can
        /// then reach the branch that sets it to null.
        /// </summary>
        public void ResetView()
        {
            ClearState();
            ClearState();
        }

        private void ClearState()
        {
            RaiseQuietly();
            if (activeTool != null)
            {
                // A tool at step -1 with more than one point is committed. The state is
                // snapshotted, shapes are created on the active layer, and the last one gets
                // focus; Last() throws if CreateShapes returns an empty list.
                if (activeTool.GetStep() == -1 && activeTool.GetPoints().Count > 1)
                {
                    canvasModel.SnapshotState();
                    System.Collections.Generic.List<Shape2> visuals = activeTool.CreateShapes(canvasModel.GetActiveLayer());
                    focusNode = visuals.Last();
                    activeTool.Reset();
                }
                else if (activeTool.IsComplete() && activeTool.GetPoints().Count > 0)
                {
                    // A completed tool with points is reset but kept for the next shape.
                    activeTool.Reset();
                }
                else
                {
                    // Any other tool state discards the tool.
                    activeTool.Reset();
                    activeTool = null;
                }
            }
            else
            {
                // With no tool, only the collected items are cleared.
                collectedItems.Clear();
            }

            // Both camera guides collapse to a zero-length segment at the origin.
            cameraLeft.SetEndpoints(new Point3D(0, 0, 0), new Point3D(0, 0, 0));
            cameraRight.SetEndpoints(new Point3D(0, 0, 0), new Point3D(0, 0, 0));

            SetPreviewNode(null);
            pendingNodes.Clear();

            currentMode = EditMode.None;
            connectorTarget = null;
            // Dismissal is raised only when no tool remains after the steps above.
            if (activeTool == null)
                OnDismissed(EventArgs.Empty);

            canvasModel.ClearCurrentElement();
            commander.NextId();
            anchorShape.Reset();
            isChanged = isBusy = false;
            gridBuilder.IsActive = false;
            Display.Invalidate();
        }

        public void OnCanvasMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!isReady)
                return;

            // Scales by the raw wheel delta, then redraws.
            Model.Rescale(e.Delta, true);
            Display.Invalidate();
        }
        #endregion
    }
}
