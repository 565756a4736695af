/*
 * Runs the controller's edit-mode workflow. The Start and Show methods set currentMode, and some
 * of them also point connectorTarget at a runner, reset it and raise a state-changed notification.
 * RunWorkflow then performs the action for whatever mode is current. DispatchStateAction and
 * ExecuteStateMachine clear that mode's state afterwards. The two subscription helpers connect the
 * page model and the path builder to the redraw, sync and status handlers, and they store those
 * objects in canvasModel and commander, which every later step relies on. A Start method must run
 * before RunWorkflow because the Main, Secondary, Preview and Export cases call Freeze on the
 * connectorTarget it selected.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class CanvasController : ColorPickerBase, IViewportHost
    {
        /// <summary>
        /// Switches to Main mode and makes taskRunner the connectorTarget. Resetting it here means
        /// RunWorkflow's Main case freezes a runner that starts from a clean state rather than one
        /// left over from an earlier run. IsRefresh and ForceUpdate are both set so that listeners
        /// refresh even if nothing else in the args changed.
        /// </summary>
        public void StartMainTask()
        {
            this.currentMode = EditMode.Main;
            this.connectorTarget = this.taskRunner;
            this.taskRunner.Reset();
            ColorChangedArgs args = new ColorChangedArgs();
            args.Text = Localizer.ResourceLookup.GetTranslation("Main–Window");
            args.IsRefresh = true;
            args.ForceUpdate = true;
            this.OnStateChanged(args);
        }
        /// <summary>
        /// Does the same as StartMainTask, but uses progressRunner and Secondary mode, so
        /// RunWorkflow's Secondary case freezes progressRunner.
        /// </summary>
        public void StartSecondaryTask()
        {
            this.currentMode = EditMode.Secondary;
            this.connectorTarget = this.progressRunner;
            this.progressRunner.Reset();
            ColorChangedArgs args = new ColorChangedArgs();
            args.Text = Localizer.ResourceLookup.GetTranslation("Управление–3D");
            args.IsRefresh = true;
            args.ForceUpdate = true;
            this.OnStateChanged(args);
        }
        /// <summary>
        /// Leaves connectorTarget unchanged, because the Range case in RunWorkflow never uses it.
        /// The args carry lastScaleY as Payload and lastSkew as OldValue, so listeners see the
        /// values that ScaleShapes will later receive. The title is built by
        /// SyntaxColorizer.JoinThree from two translated strings, an image file name and two
        /// integers.
        /// </summary>
        public void StartRangeTask()
        {
            this.currentMode = EditMode.Range;
            ColorChangedArgs args = new ColorChangedArgs();
            args.Text = SyntaxColorizer.JoinThree(Localizer.ResourceLookup.GetTranslation("Г–54-1, Поворачиваемый–резец"), "Headstock.png", Localizer.ResourceLookup.GetTranslation("Ⴀ.ႥႣႷ"), 899, 927);
            args.Description = Localizer.ResourceLookup.GetTranslation("Создание–коррекций–длины–инструментов–путём-касания");
            args.IsRefresh = true;
            args.ForceUpdate = true;
            args.Payload = this.lastScaleY;
            args.OldValue = this.lastSkew;
            this.OnStateChanged(args);
        }
        /// <summary>
        /// Works like StartRangeTask, but puts extentX into Payload and extentY into OldValue, the
        /// pair that MoveShapes uses in RunWorkflow's Extent case.
        /// </summary>
        public void StartExtentTask()
        {
            this.currentMode = EditMode.Extent;
            ColorChangedArgs args = new ColorChangedArgs();
            args.Text = SyntaxColorizer.JoinThree(Localizer.ResourceLookup.GetTranslation("Главное–окно"), "Headstock.png", Localizer.ResourceLookup.GetTranslation("Ⴀ.ႥႣႷ"), 945, 941);
            args.Description = Localizer.ResourceLookup.GetTranslation("База–данных–инструментов");
            args.IsRefresh = true;
            args.ForceUpdate = true;
            args.Payload = this.extentX;
            args.OldValue = this.extentY;
            this.OnStateChanged(args);
        }
        /// <summary>
        /// Assigns gridState first and then resets it through connectorTarget, so the object reset
        /// here is the one that RunWorkflow's Preview case later freezes.
        /// </summary>
        public void StartPreviewTask()
        {
            this.currentMode = EditMode.Preview;
            this.connectorTarget = this.gridState;
            this.connectorTarget.Reset();
            ColorChangedArgs args = new ColorChangedArgs();
            args.Text = Localizer.ResourceLookup.GetTranslation("База–данных–инструментов");
            args.IsRefresh = true;
            args.ForceUpdate = true;
            this.OnStateChanged(args);
        }
        /// <summary>
        /// Makes reportSource the connectorTarget and resets it. The Export case in RunWorkflow
        /// reads ShowOptions and the layout values directly from reportSource rather than from
        /// connectorTarget.
        /// </summary>
        public void StartExportTask()
        {
            this.currentMode = EditMode.Export;
            this.connectorTarget = this.reportSource;
            this.reportSource.Reset();
            ColorChangedArgs args = new ColorChangedArgs();
            args.Text = Localizer.ResourceLookup.GetTranslation("Последовательный–порядок");
            args.IsRefresh = true;
            args.ForceUpdate = true;
            this.OnStateChanged(args);
        }
        /// <summary>
        /// Only delegates to the current canvasModel and does not change mode or raise any event.
        /// </summary>
        public void ResetPageModel()
        {
            this.canvasModel.ConvertChainsToPolylines();
        }
        /// <summary>
        /// Clears the selection before entering Change mode so that no earlier selection carries
        /// into the new edit. RunWorkflow calls this method again when a Change step yields no
        /// points, which re-enters the same mode. The key passed to RaiseDetailed is not run
        /// through the localizer.
        /// </summary>
        public void ShowFirstDialog()
        {
            this.canvasModel.DeselectAll();
            this.currentMode = EditMode.Change;
            this.RaiseDetailed("Горячие–клавиши", false, false, true, true);
        }
        /// <summary>
        /// Same pattern as ShowFirstDialog, but for Transform mode. RunWorkflow's Transform case
        /// falls back to this method.
        /// </summary>
        public void ShowSecondDialog()
        {
            this.canvasModel.DeselectAll();
            this.currentMode = EditMode.Transform;
            this.RaiseDetailed("Привязка–вкл./выкл.", false, false, true, true);
        }
        /// <summary>
        /// Same pattern as ShowFirstDialog, but for Style mode. RunWorkflow's Style case falls back
        /// to this method.
        /// </summary>
        public void ShowThirdDialog()
        {
            this.canvasModel.DeselectAll();
            this.currentMode = EditMode.Style;
            this.RaiseDetailed("О–Ⴀ‐‐CAD/CAM", false, false, true, true);
        }
        /// <summary>
        /// Installs model as canvasModel and gives it PointerStart and this controller. It caches
        /// the model's group list in eventSource and registers the invalidated, changed, activated
        /// and status handlers. New EventHandler instances built from the same method and target
        /// compare equal, so the removal calls can match handlers added by an earlier call. The
        /// model is dereferenced after the null check, so a null argument fails at
        /// SetGeometryManager.
        /// </summary>
        private void SubscribePageModel(LayoutState model)
        {
            if (model != null)
            {
                model.UnsubscribeInvalidated(new EventHandler(this.OnPageModelUpdated));
                model.UnsubscribeChanged(new EventHandler(this.OnPageModelChanged));
                model.UnsubscribeActivated(new EventHandler(this.OnPageModelClosed));
            }
            this.canvasModel = model;
            model.SetGeometryManager(this.PointerStart);
            this.eventSource = model.GetGroupList();
            model.SubscribeInvalidated(new EventHandler(this.OnPageModelUpdated));
            model.SubscribeChanged(new EventHandler(this.OnPageModelChanged));
            model.SubscribeActivated(new EventHandler(this.OnPageModelClosed));
            model.AddStateChangedHandler(new ColorChangedHandler(this.OnStatusChanged));
            model.SetController(this);
        }
        /// <summary>
        /// Asks for a redraw only when a Display exists and the controller is initialized, so
        /// events raised during start-up are ignored.
        /// </summary>
        private void OnPageModelChanged(object sender, EventArgs e)
        {
            if (this.Display != null & this.IsInitialized)
                this.Display.RequestRedraw();
        }
        /// <summary>
        /// Uses the same guard as OnPageModelChanged. Both the invalidated and the changed
        /// notifications end in a single redraw request.
        /// </summary>
        private void OnPageModelUpdated(object sender, EventArgs e)
        {
            if (this.Display != null & this.IsInitialized)
                this.Display.RequestRedraw();
        }
        /// <summary>
        /// The model's activated notification leads to a full SyncModel instead of a redraw.
        /// </summary>
        private void OnPageModelClosed(object sender, EventArgs e)
        {
            this.SyncModel();
        }
        /// <summary>
        /// Does nothing when source is already the commander, which avoids registering handlers on
        /// it a second time. Otherwise the method stores it, hands it PointerEnd and reads its
        /// pages into layers. The cast to PageManager throws InvalidCastException if source is not
        /// a PageManager.
        /// </summary>
        private void SubscribeListSource(CamPathBuilder source)
        {
            if (source != this.commander)
            {
                if (source != null)
                {
                    source.RemoveLoaded(new EventHandler(this.OnPageModelUpdated));
                    source.AddInvalidated(new EventHandler(this.OnPageModelChanged));
                    source.RemoveRefreshed(new ColorChangedHandler(this.OnStatusChanged));
                    source.RemoveMoved(new EventHandler(this.OnIdle));
                }
                this.commander = source;
                source.SetTemplate(this.PointerEnd);
                this.layers = ((PageManager)source).GetPages();
                source.AddLoaded(new EventHandler(this.OnPageModelUpdated));
                source.RemoveInvalidated(new EventHandler(this.OnPageModelChanged));
                source.AddRefreshed(new ColorChangedHandler(this.OnStatusChanged));
                source.AddMoved(new EventHandler(this.OnIdle));
            }
        }
        /// <summary>
        /// Clears state only in the seven drawing modes and the three dialog modes. Main,
        /// Secondary, Range, Extent, Preview, Export and Collect are left untouched.
        /// </summary>
        public void DispatchStateAction()
        {
            switch (this.currentMode)
            {
                case EditMode.Move:
                case EditMode.Arrow:
                case EditMode.Line:
                case EditMode.Rectangle:
                case EditMode.Ellipse:
                case EditMode.Polygon:
                case EditMode.Pan:
                case EditMode.Change:
                case EditMode.Transform:
                case EditMode.Style:
                    this.ClearState();
                    return;
            }
        }
        /// <summary>
        /// Drawing modes advance the commander's id, and dialog modes clear the model's current
        /// element. Every mode, including those not listed, then clears state and updates and
        /// redraws Target.
        /// </summary>
        public void ExecuteStateMachine()
        {
            switch (this.currentMode)
            {
                case EditMode.Move:
                case EditMode.Arrow:
                case EditMode.Line:
                case EditMode.Rectangle:
                case EditMode.Ellipse:
                case EditMode.Polygon:
                case EditMode.Pan:
                    this.commander.NextId();
                    break;
                case EditMode.Change:
                case EditMode.Transform:
                case EditMode.Style:
                    this.canvasModel.ClearCurrentElement();
                    break;
            }
            this.ClearState();
            this.Target.UpdateAndRedraw();
        }
        /// <summary>
        /// Each drawing case applies one commander operation to canvasModel and then reads the
        /// dirty points. If GetDirty returns three points, they go to gridBuilder with true, a
        /// status text is raised and the method returns without reactivating the tool. If it
        /// returns null or an empty list, the tool for the same mode is activated again. Change,
        /// Transform and Style follow the same pattern using canvasModel's own points. Main,
        /// Secondary, Preview and Export freeze connectorTarget, and modes not listed do nothing.
        /// </summary>
        public void RunWorkflow()
        {
            // Starts as null and is filled by exactly one case. Main, Secondary, Range, Extent,
            // Preview, Export and Collect never read it.
            List<Point3D> points = null;
            switch (this.currentMode)
            {
                case EditMode.Line:
                    {
                        this.commander.ApplyFacing(this.canvasModel);
                        points = this.commander.GetDirty();
                        // A null result and an empty list both fall through to reactivating the
                        // tool.
                        if (points != null)
                        {
                            if (points.Count > 0)
                            {
                                this.gridBuilder.SetPoints(points, true);
                                this.RaiseTextChanged(Localizer.ResourceLookup.GetTranslation("МеаЅурить_МеЅду_2мЯ_ПрЯмымЯ_-_FF0ƒF"));
                                return;
                            }
                        }
                        this.ActivateLineTool();
                        break;
                    }

                case EditMode.Rectangle:
                    {
                        this.commander.ApplyRoughing(this.canvasModel);
                        points = this.commander.GetDirty();
                        if (points != null)
                        {
                            if (points.Count > 0)
                            {
                                this.gridBuilder.SetPoints(points, true);
                                this.RaiseTextChanged(Localizer.ResourceLookup.GetTranslation("МеаЅурить_Ⴈ,РаЅÑтÑ—Ñ_Ͻ,угол_МеЅду_3мЯ_ПрЯмымЯ_-_AЅМdámč°"));
                                return;
                            }
                        }
                        this.ActivateRectangleTool();
                        break;
                    }

                // Move is the only drawing case that ignores the dirty points. It calls GetDirty
                // and discards the result, then always reactivates the move tool.
                case EditMode.Move:
                    {
                        this.commander.Commit(this.canvasModel);
                        this.commander.GetDirty();
                        this.ActivateMoveTool();
                        break;
                    }

                case EditMode.Ellipse:
                    {
                        this.commander.ApplyThreading(this.canvasModel);
                        points = this.commander.GetDirty();
                        if (points != null)
                        {
                            if (points.Count > 0)
                            {
                                this.gridBuilder.SetPoints(points, true);
                                this.RaiseTextChanged(Localizer.ResourceLookup.GetTranslation("МеаЅурить_ЅÑ‚ÑmåŠꞑṉůmåŠꞑ_кЯординаНДÑ_2мЯ_ÌŽчеĆĄđmĆ_Ⴈ†Å«Ä«Ő‚Ğ릎‹Ñ‚е–a"));
                                return;
                            }
                        }
                        this.ActivateEllipseTool();
                        break;
                    }

                case EditMode.Arrow:
                    {
                        this.commander.ApplyEngraving(this.canvasModel);
                        points = this.commander.GetDirty();
                        if (points != null)
                        {
                            if (points.Count > 0)
                            {
                                this.gridBuilder.SetPoints(points, true);
                                this.RaiseTextChanged(Localizer.ResourceLookup.GetTranslation("МеаЅурить_Ⴈ,РаВΝђ120Ñ€Ñ„ÐŒá°›DŜ—ϯ—᥯—ᥰ—ᥱ—Ζ—ᥲ—ᥳ—ᥴ—є—᥷—᥸–₯ЅуЅтоÑâ€ºâ€“a"));
                                return;
                            }
                        }
                        this.ActivateArrowTool();
                        break;
                    }

                case EditMode.Pan:
                    {
                        this.commander.ApplyProfile(this.canvasModel);
                        points = this.commander.GetDirty();
                        if (points != null)
                        {
                            if (points.Count > 0)
                            {
                                this.gridBuilder.SetPoints(points, true);
                                this.RaiseTextChanged(Localizer.ResourceLookup.GetTranslation("МеаЅурить_Ⴈ,РаВΝђ120Ñ€Ñ„ÐŒá°›DŜ—ϯ—᥯—ᥰ—ᥱ—Ζ—ᥲ—ᥳ—ᥴ—є—᥷—᥸–₯ЅуЅтоÑâ€ºâ€“a"));
                                return;
                            }
                        }
                        this.ActivatePanTool();
                        break;
                    }

                case EditMode.Polygon:
                    {
                        this.commander.ApplyBoring(this.canvasModel);
                        points = this.commander.GetDirty();
                        if (points != null)
                        {
                            if (points.Count > 0)
                            {
                                this.gridBuilder.SetPoints(points, true);
                                this.RaiseTextChanged(Localizer.ResourceLookup.GetTranslation("МеаЅурить_Ⴈ,РаЅÑтÑ—Ñ_Ͻ,угол_2м–a"));
                                return;
                            }
                        }
                        this.ActivatePolygonTool();
                        break;
                    }

                // The points here come from canvasModel rather than the commander. When there are
                // none, ShowFirstDialog deselects everything and stays in Change mode.
                case EditMode.Change:
                    {
                        this.canvasModel.ApplyCurrentChange();
                        points = this.canvasModel.GetPoints();
                        if (points != null)
                        {
                            if (points.Count > 0)
                            {
                                this.gridBuilder.SetPoints(points, true);
                                this.RaiseTextChanged(Localizer.ResourceLookup.GetTranslation("МеаЅурить_Ⴈ,РаЅÑтÑ—Ñ_Ͻ,угоЅфт–a"));
                                return;
                            }
                        }
                        this.ShowFirstDialog();
                        break;
                    }

                // Uses the same flow as Change, but with the current transform. An empty result
                // falls back to ShowSecondDialog.
                case EditMode.Transform:
                    {
                        this.canvasModel.ApplyCurrentTransform();
                        points = this.canvasModel.GetPoints();
                        if (points != null)
                        {
                            if (points.Count > 0)
                            {
                                this.gridBuilder.SetPoints(points, true);
                                this.RaiseTextChanged(Localizer.ResourceLookup.GetTranslation("МеаЅурить_Ⴈ,РаВΝђ120Ñ€Ñ„ÐŒá°›DŜ—ϯ—᥯—ᥰ—ᥱ—Ζ—ᥲ—ᥳ—ᥴ—є—᥷—᥸–₯ЅуЅтоÑâ€ºâ€“a"));
                                return;
                            }
                        }
                        this.ShowSecondDialog();
                        break;
                    }

                // Uses the same flow as Change, but with the current style. An empty result falls
                // back to ShowThirdDialog.
                case EditMode.Style:
                    {
                        this.canvasModel.ApplyCurrentStyle();
                        points = this.canvasModel.GetPoints();
                        if (points != null)
                        {
                            if (points.Count > 0)
                            {
                                this.gridBuilder.SetPoints(points, true);
                                this.RaiseTextChanged(Localizer.ResourceLookup.GetTranslation("МеаЅурить_Ⴈ,РаЅÑтÑ—Ñ_Ͻ,угол_Ⴀ,_отÑ“ÐºÐ»Ð¾Ð½ÐµĐ½Ð½Ñ‹Ð¹_ÐžÑ‚_2м_–a"));
                                return;
                            }
                        }
                        this.ShowThirdDialog();
                        break;
                    }

                // Freezes whatever connectorTarget currently is, which is taskRunner after
                // StartMainTask. The status string is raised as is, without being localized.
                case EditMode.Main:
                    {
                        this.connectorTarget.Freeze();
                        this.RaiseTextChanged("МеаЅурить_ÐµÐ·ÑŒĐ½Ñ‹Ð¹_РаЅÑтÑ—Ñ_Ͻ,угол_в_3D");
                        break;
                    }

                // Freezes progressRunner when StartSecondaryTask set it. The fixed status text is
                // not localized.
                case EditMode.Secondary:
                    {
                        this.connectorTarget.Freeze();
                        this.RaiseTextChanged("Secondary–Task–Status");
                        break;
                    }

                // Range and Extent replay the values that StartRangeTask and StartExtentTask put
                // into the status args as Payload and OldValue. Both read their first argument
                // from the same canvasModel.GetSelectionList() call.
                case EditMode.Range:
                    {
                        this.canvasModel.ScaleShapes(this.canvasModel.GetSelectionList(), this.lastScaleY, this.lastSkew);
                        break;
                    }

                case EditMode.Extent:
                    {
                        this.canvasModel.MoveShapes(this.canvasModel.GetSelectionList(), this.extentX, this.extentY);
                        break;
                    }

                // Freezes gridState as set by StartPreviewTask, then raises a fixed, unlocalized
                // status text.
                case EditMode.Preview:
                    {
                        this.connectorTarget.Freeze();
                        this.RaiseTextChanged("Preview–Task–Status");
                        break;
                    }

                // Freezes reportSource before showing the options, so its settings stay as they
                // are while being read.
                case EditMode.Export:
                    {
                        this.connectorTarget.Freeze();
                        // The grid is arranged only when ShowOptions returns true. The children,
                        // ZIndex, Width, Column and Height are all read from reportSource at that
                        // moment.
                        if (this.reportSource.ShowOptions())
                        {
                            this.canvasModel.ArrangeGrid(this.reportSource.GetChildren(), this.reportSource.ZIndex, this.reportSource.Width, this.reportSource.Column, this.reportSource.Height);
                        }
                        // Cleared whether or not the options were accepted, so a cancelled dialog
                        // also ends the busy state.
                        this.isBusy2 = false;
                        break;
                    }

                // Appends copies of the selection, grouped, to cameraController.Items, which is
                // not cleared here. Items therefore build up across runs.
                case EditMode.Collect:
                    {
                        this.cameraController.Items.AddRange(this.canvasModel.CopySelectionByGroup());
                        // The count includes items from earlier runs, so the message can appear
                        // even when this call added nothing. For example, two earlier items plus
                        // zero new ones still gives a count of 2.
                        if (this.cameraController.Items.Count > 0)
                        {
                            this.RaiseTextChanged("Изменить_ГеоЅÑмеÑтрию.");
                        }
                        break;
                    }
            }
        }
    }
}
