/*
 * Handles mouse input and the redraw pass for a drawing canvas, sharing state between its
 * handlers. The button handlers copy the left and right button states into IsDragging and IsDirty,
 * and mirror them into BackgroundBrush.IsCapturing and IsEnabled. OnRightButtonDown stores
 * LastPoint, and OnRightButtonUp compares the release position against it to decide whether to
 * call ClearState. ClearState tears down the arm trigger, the markers, the focused node and the
 * items, then asks the surface to refresh. OnDetach repaints every layer in a fixed order.
 */
using Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Point = System.Windows.Point;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class SelectionCanvas : StyledTextControl, IEditable
    {

        /// <summary>
        /// Does nothing while NeedsRefresh is true; otherwise repaints background, settings,
        /// panels, markers, selection layering, items, axes, handles, overlays, active child,
        /// wireframe and hints, in that order.
        /// </summary>
        public void OnDetach(object sender, EventArgs e)
        {
            if (NeedsRefresh)
                return;

            // The view bounds are read before BackgroundBrush.Reset runs, so DefaultBounds
            // receives the value from before the reset.
            DrawingItem.DefaultBounds = BackgroundBrush.ViewBounds;
            BackgroundBrush.Reset();

            if (ColorScheme != null)
                ColorScheme.RebuildLines();

            if (IsPinned)
            {
                foreach (PrintSettings settings in ActiveTool.GetRootGroup())
                {
                    settings.Canvas = SceneCanvas;
                    // In view mode 23, each settings item is translated by coordinates read
                    // through box; in any other mode its drawing is cleared.
                    if (CurrentViewMode == (ViewState)23)
                        settings.Translate(MotionDevice.ReadPointX(ref box, 704, 676), Utilities.GetY(ref box, 749, 685));
                    else
                        settings.ClearDrawing();
                }
            }

            if (SidePanel != null)
                SidePanel.Redraw();

            HudOverlay.Redraw();

            // Markers are repainted only when an arm trigger exists or the pointer is hovering,
            // and never in view mode 1.
            if ((ArmTrigger != null || IsHovering) && CurrentViewMode != (ViewState)1)
            {
                LeftMarker.Redraw();
                RightMarker.Redraw();
            }

            if (ActiveTool.HasSelection())
            {
                bool allowOverlap;
                // With one selected item, overlap is allowed; with three items and Control held,
                // it follows IsLoaded; with three items and no Control, it is false.
                if (ActiveTool.GetSelectedDrawingItems().Count == 1)
                    allowOverlap = true;
                else if (ActiveTool.GetSelectedDrawingItems().Count > 1 && (ZigzagPattern.ReadModifierKeys(192, 194) & ModifierKeys.Control) == ModifierKeys.Control)
                    allowOverlap = IsLoaded;
                else
                    allowOverlap = false;

                DrawingItem.AllowOverlap = allowOverlap;
                // Layers are arranged on every pass, and ResetAll runs afterwards only when
                // overlap was allowed.
                ActiveTool.GetItemLayers().ArrangeAll();
                if (DrawingItem.AllowOverlap)
                    ActiveTool.GetItemLayers().ResetAll();
            }

            if (RootItem != null)
                RootItem.Refresh2();

            foreach (DrawingItem item in ItemList)
                item.Refresh2();

            DataSource.ArrangeFrame();

            if (Selection != null)
                Selection.Render();

            XAxis.Redraw();
            YAxis.Redraw();
            StartHandle.Redraw();
            EndHandle.Redraw();

            if ((IsEnabledState || IsLocked) && !IsAnimating)
                ActiveOverlay.Redraw();

            if (ArmTrigger != null)
                ArmTrigger.PaintPoint(CameraTarget, ActiveTool.GetTargetLayer().GetLayerColor(), RootNode);

            // A direct cast, so it throws InvalidCastException if ForegroundBrush is not a
            // ClusterBuilder.
            ClusterBuilder builder = (ClusterBuilder)(object)ForegroundBrush;
            // The active child is drawn only when its kind is 13 or 18.
            if (builder.GetActiveChild() != null && builder.GetActiveChild().GetElementKind() == (ElementKind)13)
                builder.GetActiveChild().DrawIfVisible();

            if (builder.GetActiveChild() != null && builder.GetActiveChild().GetElementKind() == (ElementKind)18)
                builder.GetActiveChild().DrawIfVisible();

            WireframeLayer.Draw();
            Hint.DrawStrokes();
        }

        /// <summary>
        /// Disposes the previous root before replacing it, so passing null just disposes it and
        /// clears RootItem.
        /// </summary>
        private void SetFocusedNode(DrawingItem node)
        {
            if (RootItem != null)
                RootItem.Dispose();
            RootItem = node;
        }

        public void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {   
            // Each chained assignment writes the same value to the field and to the matching brush
            // flag.
            BackgroundBrush.IsCapturing = (IsDragging = false);
            BackgroundBrush.IsEnabled = (IsDirty = false);
        }

        public void OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        public void OnLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The mouse handlers ignore input unless isBusy is true and no foreground operation is
            // running.
            if (!isBusy)
                return;

            if (ForegroundBrush.IsOperationRunning())
                return;

            // After a press, IsDragging is true only if the left button is down, and IsDirty only
            // if the right button is down.
            BackgroundBrush.IsCapturing = (IsDragging = (AngleMeasureTool.GetLeftButtonState(e, 474, 471) == MouseButtonState.Pressed));
            BackgroundBrush.IsEnabled = (IsDirty = (ActivationWindow.GetRightButtonState(e, 276, 313) == MouseButtonState.Pressed));
        }

        public void OnLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!isBusy)
                return;

            if (ForegroundBrush.IsOperationRunning())
                return;

            // Reads the same states on release, so the released button's flag falls back to false.
            BackgroundBrush.IsCapturing = (IsDragging = (AngleMeasureTool.GetLeftButtonState(e, 128, 141) == MouseButtonState.Pressed));
            BackgroundBrush.IsEnabled = (IsDirty = (ActivationWindow.GetRightButtonState(e, 782, 803) == MouseButtonState.Pressed));

        }

        public void OnRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!isBusy)
                return;

            if (ForegroundBrush.IsOperationRunning())
                return;

            BackgroundBrush.IsEnabled = (IsDirty = true);
            Surface.RequestRefresh();
            // The press position is kept so OnRightButtonUp can measure how far the pointer moved.
            LastPoint = MousePositionHelper.GetMousePosition(e, sender as Control, 255, 128);
        }


        public void OnRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!isBusy)
                return;

            if (ForegroundBrush.IsOperationRunning())
                return;

            BackgroundBrush.IsEnabled = (IsDirty = false);
            IsEnabledState = false;

            double distance = PointMath.DistanceBetween(MousePositionHelper.GetMousePosition(e, sender as Control, 594, 557), LastPoint);
            // Pressing at (100,100) and releasing at (103,104) gives 5, which clears state;
            // releasing at (106,108) gives exactly 10, which does not.
            if (distance < 10d)
                ClearState();
        }

        public void Reset()
        {
            ClearState();
            ClearState();
        }


        private void ClearState()
        {
            RequestClear();

            if (ArmTrigger != null)
            {
                // A trigger at step -1 with more than one point keeps its last queried segment as
                // SecondaryNode and is reset but kept. An aborted trigger with points is also
                // kept. Any other trigger is reset and dropped.
                if (ArmTrigger.CurrentStep == -1 && ArmTrigger.Points.Count > 1)
                {
                    ActiveTool.RequestRedraw();
                    List<DrawingItem> segments = ArmTrigger.QuerySegments(ActiveTool.GetTargetLayer());
                    // Last throws InvalidOperationException if the query returns no segments.
                    SecondaryNode = segments.Last();
                    ArmTrigger.Reset();
                }
                else if (ArmTrigger.IsAborted && ArmTrigger.Points.Count > 0)
                {
                    ArmTrigger.Reset();
                }
                else
                {
                    ArmTrigger.Reset();
                    ArmTrigger = null;
                }
            }
            else
                NodeList.Clear();

            // Both markers collapse to the origin.
            LeftMarker.SetEndpoints(new Point3D(0, 0, 0), new Point3D(0, 0, 0));
            RightMarker.SetEndpoints(new Point3D(0, 0, 0), new Point3D(0, 0, 0));

            SetFocusedNode(null);
            ItemList.Clear();
            CurrentViewMode = 0;
            Selection = null;

            // The background-changed event is raised only when no trigger survived the branches
            // above.
            if (ArmTrigger == null)
                OnBackgroundChanged(EventArgs.Empty);

            ActiveTool.ClearActiveEditor();
            DataSource.NextInstanceId();
            TickerLabel.ClearPoints();

            ShowTitle = false;
            ShowTicks = false;

            WireframeLayer.SetIsActive(false);

            Surface.RequestRefresh();
        }

        public void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!isBusy)
                return;

            if (ActiveTool.IsOperationRunning())
                return;

            // Unlike the button handlers, this guard checks ActiveTool rather than
            // ForegroundBrush.
            BackgroundBrush.RecalculateUnitScale(RecordCollection.GetWheelDelta(e, 517, 575), true);
            Surface.RequestRefresh();
        }
    }
}
