namespace Geometry
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    public partial class ViewerControl : ContentControl, IComponentConnector
    {
        #region Events

        private void ResetCamera()
        {
            this.viewModel.ActivateRotateTool();
        }

        private void ToggleWireframe()
        {
            this.viewModel.RequestYawChange();
        }

        private void ToggleAxes()
        {
            this.viewModel.RequestPitchChange();
        }

        private void ApplyDefaultLayout()
        {
            this.viewModel.CutTool();
        }

        private void ToggleLabels()
        {
            this.viewModel.RequestRollChange();
        }

        private void ToggleLegend()
        {
            this.viewModel.PickTool();
        }

        private void ToggleSmoothing()
        {
            this.viewModel.RectXHelper();
        }

        private void ToggleAutoScale()
        {
            this.viewModel.RequestPanChange();
        }

        private void ToggleColorMode()
        {
            this.viewModel.RequestSnapshot();
        }

        private void ToggleSnapToGrid()
        {
            this.viewModel.StartMainTask();
        }

        private void ToggleInvertX()
        {
            this.viewModel.StartSecondaryTask();
        }

        private void ToggleInvertY()
        {
            this.viewModel.StartRangeTask();
        }

        private void ToggleShowHelp()
        {
            this.viewModel.StartExtentTask();
        }

        private void LoadDefaultFile()
        {
            this.viewModel.ShowFirstDialog();
            this.SetCurrentFilePath(Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296867110)));
        }

        /// <summary>
        /// The hint is shown only when the setting is true. A missing setting counts as true.
        /// </summary>
        private void InitializeSettings()
        {
            this.viewModel.ShowSecondDialog();
            if (FontFactory.Api.GetBool(StringDecoder.ResolveString(1296867109), true))
            {
                this.SetCurrentFilePath(Localizer.ResourceLookup.GetString(StringDecoder.DecodeString5(1122166447)));
            }
        }

        private void ApplyPendingChanges()
        {
            this.viewModel.ShowThirdDialog();
            if (FontFactory.Api.GetBool(StringDecoder.ResolveString3(1195819931), true))
            {
                this.SetCurrentFilePath(Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296867108)));
            }
        }

        /// <summary>
        /// IsChecked.Value throws if the toggle is indeterminate, so these toggles must hold true
        /// or false. The value is written to settings before the view model gets it, and Save
        /// persists it only after both.
        /// </summary>
        private void SaveSettings()
        {
            bool? isChecked;
            this.ResetSelectAll();
            FontFactory.Api.SetValue(StringDecoder.DecodeString2(673209606), this.smoothingToggle.IsChecked.Value);
            CanvasController controller = this.viewModel;
            isChecked = this.smoothingToggle.IsChecked;
            controller.SetShowGrid(isChecked.Value);
            FontFactory.Api.Save();
        }

        private void ResetSelection()
        {
            this.viewModel.ActivateMeasureTool();
        }

        private void ClearSelection()
        {
            this.viewModel.ActivatePickTool();
        }

        private void CenterView()
        {
            this.viewModel.ActivateCutTool();
        }

        private void FitToView()
        {
            this.viewModel.ActivateClipTool();
        }

        private void RefreshItems()
        {
            foreach (Shape2 shape in this.viewModel.Target.GetSelection())
            {
                shape.SwapNeighbours();
            }
        }

        /// <summary>
        /// The toggle states are resynced before the view model is marked dirty, so the cursor
        /// update sees the current state.
        /// </summary>
        private void ReloadScene()
        {
            this.ResyncToggleStates();
            this.viewModel.MarkDirty();
            this.UpdateCursor();
        }

        private void RefreshLayout2()
        {
            this.SyncToggleStates();
            this.viewModel.RefreshDisplay();
        }

        /// <summary>
        /// The axes toggle is shown only while the view model reports highlighting, so it follows
        /// this toggle's new state.
        /// </summary>
        private void ApplyGridOptions()
        {
            this.ResetSelectAll();
            FontFactory.Api.SetValue(StringDecoder.DecodeString3(1419167738), this.gridToggle.IsChecked.Value);
            this.viewModel.SetHighlighted(this.gridToggle.IsChecked.Value);
            ScriptItemsWindow.SetVisibility(this.axesToggle, this.viewModel.GetIsHighlighted() ? Visibility.Visible : Visibility.Collapsed, 753, 742);
            FontFactory.Api.Save();
        }

        private void ApplyAxesOptions()
        {
            this.ResetSelectAll();
            FontFactory.Api.SetValue(StringDecoder.DecryptString(65597154), this.axesToggle.IsChecked.Value);
            this.viewModel.SetAnimating(this.axesToggle.IsChecked.Value);
            FontFactory.Api.Save();
        }

        /// <summary>
        /// The setting is saved before the layer changes. Redraw(true) is needed for the layer
        /// change to appear on screen.
        /// </summary>
        private void ApplyLabelOptions()
        {
            this.ResetSelectAll();
            FontFactory.Api.SetValue(StringDecoder.DecodeString2(673209601), this.PrimaryToggle.IsChecked.Value);
            FontFactory.Api.Save();
            this.viewModel.GetLabelLayer().IsEnabled = this.PrimaryToggle.IsChecked.Value;
            this.viewModel.Redraw(true);
        }

        /// <summary>
        /// IsVisible is set on the same label layer that ApplyLabelOptions enables. This toggle
        /// controls visibility, while the other controls whether the layer is enabled.
        /// </summary>
        private void ApplyLegendOptions()
        {
            this.ResetSelectAll();
            FontFactory.Api.SetValue(StringDecoder.ResolveString2(2082974197), this.SecondaryToggle.IsChecked.Value);
            FontFactory.Api.Save();
            this.viewModel.GetLabelLayer().IsVisible = this.SecondaryToggle.IsChecked.Value;
            (this.viewModel.Palette as CamPathBuilder).GetCatalog();
            this.viewModel.Redraw(true);
        }

        private void ShowOverlay()
        {
            this.bridge.ReloadScene();
        }

        private void HideOverlay()
        {
            this.bridge.RebuildScene();
        }

        /// <summary>
        /// Stores the text before checking the hint setting, so ReloadFilePath can replay it later
        /// even while hints are switched off. A null here means ReloadFilePath does nothing.
        /// </summary>
        private void SetCurrentFilePath(string text)
        {
            this.currentFilePath = text;
            // The setting defaults to true when unset. When it is off, the hint grid is always
            // collapsed, and the header and label are left as they were.
            if (!FontFactory.Api.GetBool(StringDecoder.DecodeString(1266591495), true))
            {
                this.emptyStateGrid.Visibility = Visibility.Collapsed;
                return;
            }
            PrintSettings.SetHeader(this.filterGroup, Localizer.ResourceLookup.GetString(StringDecoder.DecryptString(65597155)), 218, 156);
            SplineCurve2.SetText(this.labelJ, text, 266, 274);
            // A null text collapses the grid without calling MatchesName. The grid is shown only
            // for text that matches the name.
            if (text == null || !Drill2.MatchesName(text, StringDecoder.DecodeString2(673209530), 746, 717))
            {
                this.emptyStateGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                ScriptItemsWindow.SetVisibility(this.emptyStateGrid, Visibility.Visible, 838, 849);
            }
        }

        /// <summary>
        /// The grid is collapsed before the path is cleared. After this, ReloadFilePath will not
        /// bring the hint back until a new path is set.
        /// </summary>
        private void ClearCurrentFilePath()
        {
            ScriptItemsWindow.SetVisibility(this.emptyStateGrid, Visibility.Collapsed, 842, 861);
            this.currentFilePath = null;
        }

        /// <summary>
        /// Re-applies the stored hint, for example after the hint setting changes. It does nothing
        /// after ClearCurrentFilePath or after a null hint.
        /// </summary>
        public void ReloadFilePath()
        {
            if (this.currentFilePath != null)
            {
                this.SetCurrentFilePath(this.currentFilePath);
            }
        }

        /// <summary>
        /// This is ignored while the viewModel is disabled. A null shape clears the hint, a line
        /// shape shows its hint, and any other kind leaves the current hint unchanged.
        /// </summary>
        private void UpdateItemVisibility(Shape2 shape)
        {
            if (!this.viewModel.IsEnabled)
            {
                return;
            }
            if (shape == null)
            {
                this.SetCurrentFilePath(null);
                return;
            }
            if (shape.Layout() == ShapeKind.Line)
            {
                this.SetCurrentFilePath(Localizer.ResourceLookup.GetString(StringDecoder.DecodeString(1266591494)));
            }
        }

        private void SelectNextItem()
        {
            this.viewModel.ActivateMoveTool();
        }

        private void SelectPreviousItem()
        {
            this.viewModel.ActivateSelectTool();
        }

        private void MoveItemUp()
        {
            this.viewModel.ActivateLineTool();
        }

        private void MoveItemDown()
        {
            this.viewModel.ActivateRectangleTool();
        }

        private void DuplicateItem()
        {
            this.viewModel.ActivateEllipseTool();
        }

        private void RemoveItem()
        {
            this.viewModel.ActivatePolygonTool();
        }

        private void RenameItem()
        {
            this.viewModel.ActivateTextTool();
        }

        private void LockItem()
        {
            this.viewModel.ActivateArrowTool();
        }

        private void UnlockItem()
        {
            this.viewModel.ActivatePanTool();
        }

        private void ExportItem()
        {
            this.viewModel.ResetTool();
        }

        private void ImportItem()
        {
            this.viewModel.RefreshSelectionState();
        }

        private void EditItem()
        {
            this.viewModel.ResetPageModel();
        }

        /// <summary>
        /// DecimalToggle and toggleC4 are never shown together. HideDetailsPanel hides both.
        /// </summary>
        private void ShowDetailsPanel()
        {
            ScriptItemsWindow.SetVisibility(this.DecimalToggle, Visibility.Visible, 831, 808);
            this.toggleC4.Visibility = Visibility.Collapsed;
        }

        private void ShowGroupsPanel()
        {
            ScriptItemsWindow.SetVisibility(this.DecimalToggle, Visibility.Collapsed, 421, 434);
            this.toggleC4.Visibility = Visibility.Visible;
        }

        private void HideDetailsPanel()
        {
            ScriptItemsWindow.SetVisibility(this.DecimalToggle, Visibility.Collapsed, 510, 489);
            this.toggleC4.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only drill shapes change the panels. A drill with a parent gets the groups panel, and
        /// one without a parent gets the details panel. Button states are updated for every shape
        /// kind.
        /// </summary>
        private void RefreshItemState(Shape2 shape)
        {
            if (shape.Layout() == ShapeKind.Drill)
            {
                Drill2 drill = (Drill2)shape;
                if (drill.Parent != null)
                {
                    this.ShowGroupsPanel();
                }
                else
                {
                    this.ShowDetailsPanel();
                }
            }
            this.UpdateButtonStates();
        }

        private void ReselectItem()
        {
            this.viewModel.CommitEdits();
        }

        private void ClearSelectedItem()
        {
            this.viewModel.FlushEdits();
        }

        /// <summary>
        /// buttonC2 and buttonC3 are never both visible. CollapseFooter hides both.
        /// </summary>
        private void ShowFooter()
        {
            ScriptItemsWindow.SetVisibility(this.buttonC2, Visibility.Visible, 26, 13);
            this.buttonC3.Visibility = Visibility.Collapsed;
        }

        private void HideFooter()
        {
            ScriptItemsWindow.SetVisibility(this.buttonC2, Visibility.Collapsed, 44, 59);
            this.buttonC3.Visibility = Visibility.Visible;
        }

        private void CollapseFooter()
        {
            ScriptItemsWindow.SetVisibility(this.buttonC2, Visibility.Collapsed, 1003, 1020);
            this.buttonC3.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The order of the steps decides the final footer state. With no selection, both buttons
        /// are collapsed. With exactly one selection that includes a text shape, buttonC3 is shown.
        /// With more than one selection, ShowFooter runs last and overrides the text case, so
        /// buttonC2 is shown and buttonC3 is collapsed.
        /// </summary>
        private void RefreshItemsCount()
        {
            if (this.viewModel.Target.GetSelection().Count == 0)
            {
                this.CollapseFooter();
            }
            // CollapseFooter runs again here so that a state left from an earlier selection does
            // not carry over before the text check.
            if (this.viewModel.Target.GetSelection().Count > 0)
            {
                this.CollapseFooter();
                foreach (Shape2 shape in this.viewModel.Target.GetSelection())
                {
                    if (shape.Layout() == ShapeKind.Text)
                    {
                        this.HideFooter();
                        break;
                    }
                }
            }
            // The selection is read again rather than cached. Any count above one ends with the
            // footer shown, whatever the shapes are.
            if (this.viewModel.Target.GetSelection().Count > 1)
            {
                this.ShowFooter();
            }
            this.UpdateButtonStates();
        }

        /// <summary>
        /// The control stays non-interactive until EndEdit. isInteractive makes ApplyEditState skip
        /// its restore during this time.
        /// </summary>
        public void BeginEdit()
        {
            this.isInteractive = true;
            ScriptEditorControl.SetInteractive(this, false, 139, 132);
        }

        /// <summary>
        /// The flag has to be cleared before ApplyEditState, because that method returns early
        /// while isInteractive is true. Reversing these lines would skip the restore.
        /// </summary>
        public void EndEdit()
        {
            this.isInteractive = false;
            ScriptEditorControl.SetInteractive(this, true, 838, 841);
            this.ApplyEditState();
            this.OnDeactivated();
        }

        /// <summary>
        /// Restores the controls that editing hid or disabled. It has no effect while an edit is in
        /// progress.
        /// </summary>
        private void ApplyEditState()
        {
            if (this.isInteractive)
            {
                return;
            }
            ScriptItemsWindow.SetVisibility(this.contentGrid, Visibility.Collapsed, 404, 387);
            ScriptItemsWindow.SetVisibility(this.labelD1, Visibility.Collapsed, 946, 933);
            ScriptItemsWindow.SetVisibility(this.InputTextBox, Visibility.Collapsed, 753, 742);
            ScriptItemsWindow.SetVisibility(this.labelD2, Visibility.Collapsed, 871, 880);
            ScriptItemsWindow.SetVisibility(this.ValueTextBox, Visibility.Collapsed, 25, 14);
            ScriptItemsWindow.SetVisibility(this.borderD1, Visibility.Visible, 834, 853);
            this.isFullscreen = false;
            this.UnlockUpdates();
            // The viewModel may still be null here, so only the view-model flags depend on it. The
            // control-level restore below always runs.
            if (this.viewModel != null)
            {
                this.viewModel.SetSelectable(true);
                this.viewModel.SetReady(true);
            }
            this.InputBorder.IsEnabled = true;
            this.headerBorder.IsEnabled = true;
        }
        #endregion
    }
}
