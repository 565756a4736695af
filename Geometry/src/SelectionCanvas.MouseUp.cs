/*
 * Handles mouse release and mouse movement over the 3d window. On release it ends any drag and
 * builds a selection rectangle from ViewportOrigin and the released anchor. If IsEnabledState is
 * set, it fits the view to that rectangle; otherwise it runs the edit that CurrentViewMode calls
 * for through ActiveTool, mostly inside ForegroundBrush transactions, and many modes fall back to
 * SelectInRect when they lack the selection they need. Every release that passes the guards then
 * resets markers, handles, hover and node state and redraws the surface. Mouse move only forwards
 * the position to HandlePointerInput under the same guards.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace Geometry
{

    /// <summary>
    /// The 3d edit control class
    /// </summary>
    public partial class SelectionCanvas : StyledTextControl, IEditable
    {

        #region Mouse

        /// <summary>
        /// Is run, when the mouse button is released in the 3d window of this control
        /// </summary>
        public void OnCanvasMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The handler returns at once unless isBusy is true, or while the active tool is
            // processing, so in those cases none of the reset at the end runs either.
            if (isBusy == false) return;
            if (ActiveTool.IsProcessing() == true) return;
            ViewBase view = BackgroundBrush;
            bool capturing;
            // Dragging and capture are cleared on both the control and the view before any mode
            // logic runs.
            IsDragging = capturing = false;
            view.IsCapturing = capturing;
            // The sender is passed on as a Control, or as null when it is not one; the result of
            // ConvertToWorld is not kept here.
            System.Windows.Point position = MousePositionHelper.GetPosition(e, sender as System.Windows.Controls.Control, 524, 627);
            BackgroundBrush.ConvertToWorld(MotionDevice.GetX(ref position, 143, 235), Utilities.GetY(ref position, 447, 511));
            ViewportAnchor = box;
            // A WPF Rect built from two points takes their smaller and larger coordinates as its
            // corners, so the rectangle is the same whichever direction the drag went.
            Rect selectionRect = new Rect(ViewportOrigin, ViewportAnchor);
            // Any dragged object is unhighlighted first, and DragTracker is cleared after this
            // block whatever its type, so the next press starts without a stale drag object.
            if (DragTracker != null)
            {
                DragTracker.Highlighted(false);
                // Sheets are reloaded only when the dragged object was a PathTrace or LeadMarker and
                // a DataSource exists.
                if (DataSource != null && (DragTracker is PathTrace || DragTracker is LeadMarker))
                    DataSource.GetSheets();
            }
            DragTracker = null;
            // While hovering, every selected item is deselected and refreshed between
            // SuspendUpdates and ResumeUpdates, so the foreground updates once after the loop
            // rather than once per item. SecondaryNode takes PrimaryNode here, before PrimaryNode
            // is cleared near the end.
            if (IsHovering == true)
            {
                IsHovering = false;
                ForegroundBrush.SuspendUpdates();
                foreach (DrawingItem item in ActiveTool.GetSelectedDrawingItems())
                {
                    item.OnDeselected();
                    item.Refresh3();
                }
                ForegroundBrush.ResumeUpdates();
                SecondaryNode = PrimaryNode;
            }
            if (IsEnabledState == true)
            {
                // The viewport changes only if both measured dimensions exceed 1e-5, so a click
                // with no drag, or a rectangle such as 0 by 40, leaves the view as it is;
                // IsAnimating is set in either case.
                if (KeyboardToolWindow.GetRectWidth(ref selectionRect, 112, 7) > 1e-5
                    && PolygonShape.RectValue(ref selectionRect, 160, 129) > 1e-5)
                    BackgroundBrush.ApplyViewport(selectionRect);
                IsAnimating = true;
            }
            else
            {
                // The preview is reset before the mode is handled, so no mode sees a leftover
                // preview.
                ActiveTool.ResetPreview();
                switch (CurrentViewMode)
                {
                    case ViewState.None:
                        // With no mode active, a rectangle selection happens only while IsLocked
                        // is true.
                        if (IsLocked == true)
                            SelectInRect(selectionRect);
                        break;
                    case ViewState.EditSecondaryPoint:
                        ActiveTool.EditSecondaryPoint(CameraTarget);
                        break;
                    case ViewState.EditPoint:
                        ActiveTool.EditPoint(CameraTarget);
                        break;
                    // SplitByRatio, Route and both smoothing modes need exactly two selected
                    // items; with any other count the release does nothing. Each runs its
                    // operation between BeginTransaction and CommitTransaction.
                    case ViewState.SplitByRatio:
                        if (ActiveTool.GetSelectedDrawingItems().Count == 2)
                        {
                            ForegroundBrush.BeginTransaction();
                            ActiveTool.SplitByRatio(StrokeWidth);
                            ForegroundBrush.CommitTransaction();
                        }
                        break;
                    case ViewState.Route:
                        if (ActiveTool.GetSelectedDrawingItems().Count == 2)
                        {
                            ForegroundBrush.BeginTransaction();
                            ActiveTool.GetRoute(Opacity);
                            ForegroundBrush.CommitTransaction();
                        }
                        break;
                    // SmoothClosed and SmoothOpen call the same method and differ only in the
                    // boolean passed.
                    case ViewState.SmoothClosed:
                        if (ActiveTool.GetSelectedDrawingItems().Count == 2)
                        {
                            ForegroundBrush.BeginTransaction();
                            ActiveTool.SmoothPoints(Padding, true);
                            ForegroundBrush.CommitTransaction();
                        }
                        break;
                    case ViewState.SmoothOpen:
                        if (ActiveTool.GetSelectedDrawingItems().Count == 2)
                        {
                            ForegroundBrush.BeginTransaction();
                            ActiveTool.SmoothPoints(Padding, false);
                            ForegroundBrush.CommitTransaction();
                        }
                        break;
                    // FindClosest and SplitEdges need exactly one selected item; FindClosest makes
                    // the node it returns the focused node.
                    case ViewState.FindClosest:
                        if (ActiveTool.GetSelectedDrawingItems().Count == 1)
                        {
                            ForegroundBrush.BeginTransaction();
                            SetFocusedNode(ActiveTool.FindClosestNode(RootNode, CameraTarget, true));
                            ForegroundBrush.CommitTransaction();
                        }
                        break;
                    case ViewState.SplitEdges:
                        if (ActiveTool.GetSelectedDrawingItems().Count == 1)
                        {
                            ForegroundBrush.BeginTransaction();
                            ActiveTool.SplitEdges(CameraTarget);
                            ForegroundBrush.CommitTransaction();
                        }
                        break;
                    case ViewState.Draw:
                    case ViewState.DrawContinuous:
                        // The release point is fed to the selection, and any cursor request it
                        // yields is raised through OnActionRequested before the code checks
                        // whether the shape is complete.
                        Selection.TryStart(CameraTarget);
                        EditRequestArgs request = Selection.GetCursor();
                        if (request != null)
                            OnActionRequested(request);
                        if (Selection.IsReady == true)
                        {
                            ForegroundBrush.BeginTransaction();
                            ForegroundBrush.SuspendUpdates();
                            // Each cloned shape goes on the ShapeGroup2 held in its Tag, or else
                            // on the active layer. The selection is then detached and the layers
                            // refreshed, all within one transaction with updates suspended.
                            List<DrawingItem> shapes = Selection.CloneShapes();
                            foreach (DrawingItem shape in shapes)
                            {
                                if (shape.Tag is ShapeGroup2)
                                    shape.Layer = (ShapeGroup2)shape.Tag;
                                else
                                    shape.Layer = ActiveTool.GetActiveLayer();
                            }
                            Selection.Attach(null);
                            ActiveTool.RefreshLayers();
                            ForegroundBrush.ResumeUpdates();
                            ForegroundBrush.CommitTransaction();
                            // Draw mode calls ReportFirstFault. Continuous drawing clears state
                            // when snapped and calls ReportSecondFault otherwise. Both IsSnapped
                            // and IsLocked are reset afterwards.
                            if (CurrentViewMode == ViewState.Draw)
                                ReportFirstFault();
                            else if (IsSnapped == true)
                                ClearState();
                            else
                                ReportSecondFault();
                            IsSnapped = false;
                            IsLocked = false;
                        }
                        else
                            SelectInRect(selectionRect);
                        break;
                    case ViewState.SelectCrossing:
                    case ViewState.SelectWindow:
                        SelectInRect(selectionRect);
                        break;
                    case ViewState.Slice:
                        // Slicing needs selected items and a non-empty ItemList. The first
                        // SliceAtHeight call passes true; if it returns items they are applied and
                        // ItemList is recomputed with false, otherwise the list is emptied.
                        if (ActiveTool.GetSelectedDrawingItems().Count > 0 && ItemList.Count > 0)
                        {
                            ItemList = ActiveTool.SliceAtHeight(Margin, CameraTarget, true);
                            if (ItemList.Count > 0)
                            {
                                ActiveTool.ApplySlices(ItemList);
                                ItemList = ActiveTool.SliceAtHeight(Margin, CameraTarget, false);
                            }
                            else
                                ItemList.Clear();
                        }
                        break;
                    case ViewState.MoveOrigin:
                        // The offset negates the two values read from CameraTarget and sets z to
                        // 0; the cut uses it before the origin is moved.
                        Point3D offset = new Point3D(-CurvePath.ExtractX(ref CameraTarget, 206, 171), -ImageLibrary.GetY(ref CameraTarget, 196, 147), 0d);
                        ActiveTool.CutAtPoint(offset, false);
                        // The new origin is derived from the current Origin3D and the offset, and
                        // DataSource is refreshed after it is set.
                        Point3D origin = ArcShape4.ToPoint3D(Vector3DExtensions.PointsToVector(BackgroundBrush.Origin3D, offset, 515, 538), 705, 761);
                        BackgroundBrush.Origin3D = origin;
                        DataSource.Refresh();
                        break;
                    case ViewState.Repeat:
                        // While the selection is pending, the level comes from ColumnCount. The
                        // rotated repeat runs only once the selection is ready, and the value of
                        // Pan.IsPending() is stored back in ColumnCount for the next release.
                        if (Selection.IsPending == true)
                        {
                            Pan.SetLevel(ColumnCount);
                            Selection.TryStart(CameraTarget);
                            if (Selection.IsReady == true)
                                ActiveTool.RepeatRotated(Selection.CloneShapes(), Pan.IsReady(), Pan.IsPending());
                            ColumnCount = Pan.IsPending();
                            IsLocked = false;
                        }
                        else
                            SelectInRect(selectionRect);
                        break;
                    // Copy and Move only update the selection on release.
                    case ViewState.Copy:
                    case ViewState.Move:
                        SelectInRect(selectionRect);
                        break;
                    case ViewState.OperationsExclusive:
                    case ViewState.Operations:
                        // With nothing selected, a rectangle selection is tried first, and the
                        // operations run only if it selected something; the exclusive flag is true
                        // only in OperationsExclusive mode.
                        if (ActiveTool.GetSelectedDrawingItems().Count > 0)
                            DataSource.ApplyOperations(ActiveTool, CurrentViewMode == ViewState.OperationsExclusive);
                        else
                        {
                            SelectInRect(selectionRect);
                            if (ActiveTool.GetSelectedDrawingItems().Count > 0)
                                DataSource.ApplyOperations(ActiveTool, CurrentViewMode == ViewState.OperationsExclusive);
                        }
                        break;
                    // These modes only update the selection on release.
                    case ViewState.Mirror:
                    case ViewState.Scale:
                    case ViewState.Align:
                    case ViewState.Rotate:
                    case ViewState.Trim:
                    case ViewState.Extend:
                    case ViewState.Fillet:
                    case ViewState.Offset:
                    case ViewState.Array:
                        SelectInRect(selectionRect);
                        break;
                    case ViewState.Merge:
                        // With exactly two selected items, the first pair is merged. The item at
                        // index 1 of the selection, read after the merge, is held across
                        // ClearState and then selected again.
                        if (ActiveTool.GetSelectedDrawingItems().Count == 2)
                        {
                            ActiveTool.MergeFirstPair();
                            DrawingItem remaining = ActiveTool.GetSelectedDrawingItems()[1];
                            ClearState();
                            ActiveTool.SelectItem(remaining);
                        }
                        break;
                    case ViewState.PlaceDocument:
                        // The camera origin is set and applied to its layers before the dialog
                        // opens, so the dialog sees the placed layers. Only confirming it inserts
                        // the document, unlocks, returns to ViewState.None and refreshes all
                        // files; cancelling leaves the moved origin in place.
                        if (ViewCamera.Layers.Count > 0)
                        {
                            ViewCamera.Origin = CameraTarget;
                            ViewCamera.ApplyOriginToLayers();
                            ParameterEditorWindow editor = new ParameterEditorWindow(ViewCamera);
                            if (editor.ShowDialog() == true)
                            {
                                ActiveTool.InsertDocument(ViewCamera);
                                IsLocked = false;
                                CurrentViewMode = ViewState.None;
                                RequestClear();
                                FileManager.Instance.RefreshAll();
                            }
                        }
                        else
                            SelectInRect(selectionRect);
                        break;
                }
            }
            // Both markers collapse to the zero point, and each handle then copies its marker's
            // active state and visibility.
            LeftMarker.SetEndpoints(new Point3D(0d, 0d, 0d), new Point3D(0d, 0d, 0d));
            RightMarker.SetEndpoints(new Point3D(0d, 0d, 0d), new Point3D(0d, 0d, 0d));
            StartHandle.SetActive(LeftMarker.IsActive());
            StartHandle.Visible(((ViewElement)LeftMarker).Visible());
            EndHandle.SetActive(RightMarker.IsActive());
            EndHandle.Visible(((ViewElement)RightMarker).Visible());
            // NodeList is kept while ArmTrigger is set.
            if (ArmTrigger == null)
                NodeList.Clear();
            PrimaryNode = null;
            IsHighlighted = false;
            ShowTitle = false;
            ShowTicks = false;
            ItemCount = -1;
            // Hover is cleared on the tool, and the surface is redrawn once at the end, after
            // every state change above.
            ActiveTool.ClearHover();
            Surface.Redraw();
        }

        /// <summary>
        /// Is run, when the mouse is moved in the 3d window of this control
        /// </summary>
        public void OnCanvasMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Moves follow the same guards as release, and HandlePointerInput is called with
            // false.
            if (isBusy == false) return;
            if (ActiveTool.IsProcessing() == true) return;
            HandlePointerInput(MousePositionHelper.GetPosition(e, sender as System.Windows.Controls.Control, 696, 711), false);
        }

        #endregion
    }
}
