/*
 * Runs a step-by-step interaction in which the shared `state` field records the current DragPhase.
 * The prompt methods set that phase, sometimes point `curve` at a layer and reset it, and then ask
 * for input or show a prompt. RunStateMachine later reads the same `state` to finish the phase. It
 * completes a curve, applies stored offsets, adds a toolpath operation through `binder`, or
 * collects points from `selection`. UpdateStep and AdvanceStep reset the view for operation and
 * export phases. AttachModel and AttachDataset move the event handlers from the previous
 * `selection` or `binder` to the new one, so a prompt method has to run before RunStateMachine can
 * act on its phase.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class CameraController : BaseTool, CipherBase
    {
        /// <summary>
        /// Starts the Axis phase: `curve` is pointed at axisModel and axisModel is reset, so
        /// RunStateMachine's Axis case calls Complete on the object reset here.
        /// </summary>
        public void ShowInitialView()
        {
            // `state` is set before the request because RunStateMachine, UpdateStep and
            // AdvanceStep all pick their case from it.
            state = DragPhase.Axis;
            curve = axisModel;
            axisModel.Reset();
            this.RequestInput(new Hit
                {
                    Message = DocumentManager.Instance.GetString(StringDecoder.DecodeString(1390533535)),
                    CanSelect = true,
                    ShowAxis = true
                });
        }

        /// <summary>
        /// Same pattern as ShowInitialView for the Angle phase, using angleTrack as the curve that
        /// RunStateMachine completes.
        /// </summary>
        public void ShowSecondaryView()
        {
            state = DragPhase.Angle;
            curve = angleTrack;
            angleTrack.Reset();
            this.RequestInput(new Hit
                {
                    Message = DocumentManager.Instance.GetString(StringDecoder.DecodeString4(978986534)),
                    CanSelect = true,
                    ShowAxis = true
                });
        }

        /// <summary>
        /// Starts the Translate phase without changing `curve`. The message is joined from three
        /// pieces, and the middle piece is not passed through GetString. angleSpin and offsetY are
        /// also the arguments to TranslateItems in RunStateMachine, so the prompt shows the values
        /// that will be applied.
        /// </summary>
        public void ApplyLayout()
        {
            state = DragPhase.Translate;
            this.RequestInput(new Hit
                {
                    Message = DocumentManager.Instance.GetString(StringDecoder.ResolveCachedString(1265196588))
                              + StringDecoder.ResolveCachedString(1265196676)
                              + DocumentManager.Instance.GetString(StringDecoder.ResolveCachedString(1265196589)),
                    Hint = DocumentManager.Instance.GetString(StringDecoder.DecodeString3(1596659644)),
                    CanSelect = true,
                    ShowAxis = true,
                    FirstValue = angleSpin,
                    SecondValue = offsetY
                });
        }

        /// <summary>
        /// Offset-phase version of ApplyLayout: depthOffset and scaleY fill the prompt and are
        /// later passed to OffsetItems for the selected items.
        /// </summary>
        public void ApplyStyle()
        {
            state = DragPhase.Offset;
            this.RequestInput(new Hit
                {
                    Message = DocumentManager.Instance.GetString(StringDecoder.DecodeString(1390533535))
                              + StringDecoder.DecodeString(1390533125)
                              + DocumentManager.Instance.GetString(StringDecoder.DecodeString(1390533534)),
                    Hint = DocumentManager.Instance.GetString(StringDecoder.DecryptString(428063017)),
                    CanSelect = true,
                    ShowAxis = true,
                    FirstValue = depthOffset,
                    SecondValue = scaleY
                });
        }

        /// <summary>
        /// Starts the Grid phase; the reset goes through `curve` after it is assigned, so it resets
        /// gridLayer itself.
        /// </summary>
        public void ShowLabels()
        {
            state = DragPhase.Grid;
            curve = gridLayer;
            curve.Reset();
            this.RequestInput(new Hit
            {
                Message = DocumentManager.Instance.GetString(StringDecoder.DecodeString3(1596659645)),
                CanSelect = true,
                ShowAxis = true,
            });
        }

        /// <summary>
        /// Starts the Label phase on labelLayer, whose editor result and settings are read by
        /// RunStateMachine's Label case.
        /// </summary>
        public void HideLabels()
        {
            state = DragPhase.Label;
            curve = labelLayer;
            labelLayer.Reset();
            this.RequestInput(new Hit
            {
                Message = DocumentManager.Instance.GetString(StringDecoder.DecryptString(428063022)),
                CanSelect = true,
                ShowAxis = true,
            });
        }

        /// <summary>
        /// Delegates to the current model and leaves `state` unchanged.
        /// </summary>
        public void ZoomIn()
        {
            selection.ArrangeDefault();
        }

        /// <summary>
        /// Clears the selection, then enters the Points phase. RunStateMachine calls this again
        /// when no points are collected, which repeats the prompt in the same phase.
        /// </summary>
        public void ExportPoints()
        {
            selection.ClearSelection();
            state = DragPhase.Points;
            this.ShowPrompt(StringDecoder.DecodeString3(1596659646), false, false, true, true);
        }

        /// <summary>
        /// Mesh counterpart of ExportPoints, also called again by RunStateMachine when the mesh
        /// collection is empty.
        /// </summary>
        public void ExportMesh()
        {
            selection.ClearSelection();
            state = DragPhase.Mesh;
            this.ShowPrompt(StringDecoder.DecryptString(428063023), false, false, true, true);
        }

        /// <summary>
        /// Image counterpart of ExportPoints, also called again by RunStateMachine when the image
        /// collection is empty.
        /// </summary>
        public void ExportImage()
        {
            selection.ClearSelection();
            state = DragPhase.Image;
            this.ShowPrompt(StringDecoder.DecryptString4(1188681469), false, false, true, true);
        }

        /// <summary>
        /// Moves the four handlers from the previous model to `model`. Removing them first means a
        /// model attached twice ends with one subscription per event, not two. It also hands over
        /// currentStyle, caches the model's Parts in `elements`, and sets this controller as its
        /// History.
        /// </summary>
        void AttachModel(CurvePathBuilder model)
        {
            // On the first attach `selection` is null, so there is nothing to unsubscribe.
            if (selection != null)
            {
                selection.Changed -= OnModelRefreshed;
                selection.Updated -= OnModelUpdated;
                selection.Moved -= OnModelClosed;
                selection.Invalidated -= HandleNotification;
            }

            selection = model;
            model.Style = currentStyle;
            elements = model.Parts;
            model.Changed += OnModelRefreshed;
            model.Updated += OnModelUpdated;
            model.Moved += OnModelClosed;
            model.Invalidated += HandleNotification;
            model.History = this;
        }

        /// <summary>
        /// Refreshes the preview only when one exists and autoRefresh is true; otherwise the update
        /// is ignored.
        /// </summary>
        void OnModelUpdated(object sender, System.EventArgs e)
        {
            if (preview != null && autoRefresh == true) preview.Refresh();
        }

        /// <summary>
        /// Same refresh guard as OnModelUpdated, used for the model's Changed event and the
        /// generator's refreshed event.
        /// </summary>
        void OnModelRefreshed(object sender, System.EventArgs e)
        {
            if (preview != null && autoRefresh == true) preview.Refresh();
        }

        /// <summary>
        /// A Moved event from the model cancels the whole tool rather than the current phase alone.
        /// </summary>
        void OnModelClosed(object sender, EventArgs e)
        {
            this.Cancel();
        }

        /// <summary>
        /// Does nothing when `generator` is already `binder`, so attaching the same generator again
        /// adds no duplicate handlers.
        /// </summary>
        void AttachDataset(ToolpathGenerator generator)
        {
            if (generator != binder)
            {
                if (binder != null)
                {
                    binder.RemoveRefreshedHandler(OnModelRefreshed);
                    // AddSheetAddedHandler takes the handler off the modified event.
                    binder.AddSheetAddedHandler(OnModelUpdated);
                    binder.RemoveUpdatedHandler(HandleNotification);
                    binder.RemoveSheetsChangedHandler(HandleTick);
                }

                binder = generator;
                generator.Filter(sheetFilter);
                // The cast needs the generator to be a Workbook; any other type throws
                // InvalidCastException before the new handlers are added.
                groupNodes = ((Workbook)generator).Sheets2();

                generator.AddRefreshedHandler(OnModelRefreshed);
                generator.AddModifiedHandler(OnModelUpdated);
                generator.AddUpdatedHandler(HandleNotification);
                generator.AddSheetsChangedHandler(HandleTick);
            }
        }

        /// <summary>
        /// Resets the view only in operation and export phases. Axis, Angle, Offset, Translate,
        /// Grid, Label and Group are left as they are.
        /// </summary>
        public void UpdateStep()
        {
            DragPhase phase = state;

            switch (phase)
            {
                case DragPhase.Pocket:
                case DragPhase.Slot:
                case DragPhase.Plasma:
                case DragPhase.Mill:
                case DragPhase.Boring:
                case DragPhase.FaceMill:
                case DragPhase.Contour:
                case DragPhase.Sequence:
                case DragPhase.Points:
                case DragPhase.Mesh:
                case DragPhase.Image:
                    this.ResetViewState();
                    break;
            }
        }

        /// <summary>
        /// Operation phases move `binder` to its next id, and export phases clear the model's
        /// active element. Every phase, including ones matched by neither group, then resets the
        /// view, refreshes the workspace and ends its wait.
        /// </summary>
        public void AdvanceStep()
        {
            DragPhase phase = state;

            switch (phase)
            {
                case DragPhase.Pocket:
                case DragPhase.Slot:
                case DragPhase.Plasma:
                case DragPhase.Mill:
                case DragPhase.Boring:
                case DragPhase.FaceMill:
                case DragPhase.Contour:
                case DragPhase.Sequence:
                    binder.NextId();
                    break;

                case DragPhase.Points:
                case DragPhase.Mesh:
                case DragPhase.Image:
                    selection.ClearActiveElement();
                    break;
            }

            this.ResetViewState();
            workspace.Refresh();
            workspace.EndWait();
        }

        /// <summary>
        /// Finishes whatever phase `state` holds; a phase without a case here does nothing.
        /// </summary>
        public void RunStateMachine()
        {
            // Stays null in every phase that neither adds an operation nor collects points.
            List<Point3D> points = null;

            DragPhase phase = state;

            switch (phase)
            {
                // Completes the curve that ShowInitialView set up; the status text is not passed
                // through GetString here.
                case DragPhase.Axis:
                    curve.Complete();
                    this.SetStatus(StringDecoder.DecryptString(428063020));
                    break;

                case DragPhase.Angle:
                    curve.Complete();
                    this.SetStatus(StringDecoder.ResolveCachedString(1265196579));
                    break;

                // Applies the values shown by ApplyStyle to the currently selected items.
                case DragPhase.Offset:
                    selection.OffsetItems(selection.Selected, depthOffset, scaleY);
                    break;

                // Applies the values shown by ApplyLayout to the currently selected items.
                case DragPhase.Translate:
                    selection.TranslateItems(selection.Selected, angleSpin, offsetY);
                    break;

                // Unlike the other operation cases, the result of SelectedItems is discarded and
                // StartModeSeven always follows.
                case DragPhase.Pocket:
                    workspace.BeginWait();
                    binder.AddPocketOperation(selection, false);
                    binder.SelectedItems();
                    workspace.EndWait();
                    this.StartModeSeven();
                    break;

                // BeginWait and EndWait bracket the generator work. A non-empty result goes to
                // historyLog with a status message. A null list or a list with Count 0 restarts
                // through StartModeNine. Plasma, Mill, Boring, FaceMill and Contour follow this
                // same shape, each with its own restart method.
                case DragPhase.Slot:
                    workspace.BeginWait();
                    binder.AddSlotOperation(selection, false);
                    points = binder.SelectedItems();
                    workspace.EndWait();
                    if (points != null && points.Count > 0)
                    {
                        historyLog.SetPoints(points, true);
                        this.SetStatus(DocumentManager.Instance.GetString(StringDecoder.ResolveCachedString(1265196578)));
                    }
                    else
                    {
                        this.StartModeNine();
                    }
                    break;

                // The Slot pattern, restarting through StartModeTen when no points come back.
                case DragPhase.Plasma:
                    workspace.BeginWait();
                    binder.AddPlasmaOperation(selection, false);
                    points = binder.SelectedItems();
                    workspace.EndWait();
                    if (points != null && points.Count > 0)
                    {
                        historyLog.SetPoints(points, true);
                        this.SetStatus(DocumentManager.Instance.GetString(StringDecoder.DecryptString2(920046739)));
                    }
                    else
                    {
                        this.StartModeTen();
                    }
                    break;

                // The Slot pattern, restarting through StartModeEleven when no points come back.
                case DragPhase.Mill:
                    workspace.BeginWait();
                    binder.AddMillOperation(selection, false);
                    points = binder.SelectedItems();
                    workspace.EndWait();
                    if (points != null && points.Count > 0)
                    {
                        historyLog.SetPoints(points, true);
                        this.SetStatus(DocumentManager.Instance.GetString(StringDecoder.DecodeText(1401823199)));
                    }
                    else
                    {
                        this.StartModeEleven();
                    }
                    break;

                // The Slot pattern, restarting through StartModeTwelve when no points come back.
                case DragPhase.Boring:
                    workspace.BeginWait();
                    binder.AddBoringOperation(selection, false);
                    points = binder.SelectedItems();
                    workspace.EndWait();
                    if (points != null && points.Count > 0)
                    {
                        historyLog.SetPoints(points, true);
                        this.SetStatus(DocumentManager.Instance.GetString(StringDecoder.DecodeString2(417595661)));
                    }
                    else
                    {
                        this.StartModeTwelve();
                    }
                    break;

                // The Slot pattern, restarting through StartModeThirteen when no points come back.
                case DragPhase.FaceMill:
                    workspace.BeginWait();
                    binder.AddFaceMillOperation(selection, false);
                    points = binder.SelectedItems();
                    workspace.EndWait();
                    if (points != null && points.Count > 0)
                    {
                        historyLog.SetPoints(points, true);
                        this.SetStatus(DocumentManager.Instance.GetString(StringDecoder.DecodeString4(978986533)));
                    }
                    else
                    {
                        this.StartModeThirteen();
                    }
                    break;

                // The Slot pattern, restarting through StartModeSixteen when no points come back.
                case DragPhase.Contour:
                    workspace.BeginWait();
                    binder.AddContourOperation(selection, false);
                    points = binder.SelectedItems();
                    workspace.EndWait();
                    if (points != null && points.Count > 0)
                    {
                        historyLog.SetPoints(points, true);
                        this.SetStatus(DocumentManager.Instance.GetString(StringDecoder.DecodeString3(1596659647)));
                    }
                    else
                    {
                        this.StartModeSixteen();
                    }
                    break;

                // `workspace` is cast through object to CurvePathBuilder, which throws
                // InvalidCastException unless the workspace is that type.
                case DragPhase.Sequence:
                    ((CurvePathBuilder)(object)workspace).SetActive(false);
                    break;

                // Completes gridLayer, which ShowLabels placed in `curve`.
                case DragPhase.Grid:
                    curve.Complete();
                    this.SetStatus(StringDecoder.DecryptString2(920046738));
                    break;

                // Arranges the selection with labelLayer's settings only when ShowEditor returns
                // true. Box selection is turned off whether or not that happens.
                case DragPhase.Label:
                    curve.Complete();
                    if (labelLayer.ShowEditor())
                    {
                        selection.ArrangeGrid(labelLayer.GetChildren(), labelLayer.IsActive(), labelLayer.GetSpacing(), labelLayer.IsDone(), labelLayer.GetMargin());
                    }
                    this.isBoxSelecting = false;
                    break;

                // On an empty or null result ExportPoints runs again, clearing the selection and
                // prompting once more in the Points phase.
                case DragPhase.Points:
                    workspace.BeginWait();
                    selection.ShowPrimaryView(false);
                    points = selection.CollectPoints();
                    workspace.EndWait();
                    if (points != null && points.Count > 0)
                    {
                        historyLog.SetPoints(points, true);
                        this.SetStatus(DocumentManager.Instance.GetString(StringDecoder.DecodeString4(978986533)));
                    }
                    else
                    {
                        this.ExportPoints();
                    }
                    break;

                // Adds the grouped items to the overlay. The status appears whenever the overlay
                // holds any shapes, including shapes that were there before this call.
                case DragPhase.Group:
                    overlay.Shapes.AddRange(selection.GroupSelectedItems());
                    if (overlay.Shapes.Count > 0)
                    {
                        this.SetStatus(StringDecoder.DecodeText(1401823184));
                    }
                    break;

                // Same flow as the Points case, using the secondary view and restarting through
                // ExportMesh.
                case DragPhase.Mesh:
                    workspace.BeginWait();
                    selection.ShowSecondaryView(false);
                    points = selection.CollectPoints();
                    workspace.EndWait();
                    if (points != null && points.Count > 0)
                    {
                        historyLog.SetPoints(points, true);
                        this.SetStatus(DocumentManager.Instance.GetString(StringDecoder.DecodeString4(978986533)));
                    }
                    else
                    {
                        this.ExportMesh();
                    }
                    break;

                // Same flow as the Points case, using the tertiary view and restarting through
                // ExportImage.
                case DragPhase.Image:
                    workspace.BeginWait();
                    selection.ShowTertiaryView(false);
                    points = selection.CollectPoints();
                    workspace.EndWait();
                    if (points != null && points.Count > 0)
                    {
                        historyLog.SetPoints(points, true);
                        this.SetStatus(DocumentManager.Instance.GetString(StringDecoder.DecodeString4(978986533)));
                    }
                    else
                    {
                        this.ExportImage();
                    }
                    break;
            }
        }
    }
}
