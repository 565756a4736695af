/*
 * Keeps a filter panel's controls in step with a plotted item and with stored settings.
 * ApplyItemState reads the item's flags, zoom, model entries and sample count. From these it sets
 * the visibility and enabled state of the panel's toggles, buttons and wrap panels, and caches two
 * results in fields. InitializeHandlers waits for the panel to report usable sizes and hands those
 * sizes, the filter model and the image source to the content host. It then subscribes the mouse,
 * keyboard and model-change handlers and loads the settings into the view. LoadSettingsIntoView
 * and SaveSettings move toggle and number values between the controls and
 * SettingsStore2.FieldAccessor.
 */
namespace Geometry {
    using System;
    using System.CodeDom.Compiler;
    using System.Windows;
    
    
    public partial class FilterPanel : System.Windows.Controls.ContentControl, System.Windows.Markup.IComponentConnector {
        
        #region Methods
        
        /// <summary>
        /// Pushes an item's state into the panel; a null item leaves every control untouched. Each
        /// visibility change is guarded by a read of the current visibility, so a control is only
        /// set when its state would change.
        /// </summary>
        private void ApplyItemState(SurfacePlot2 item) {
            if ((item == null)) {
                return;
            }
            // IsChecked is only written when it differs from IsRunning, so an unchanged state does
            // not reassign the toggle.
            if ((this.ExpandToggle.IsChecked != item.IsRunning())) {
                this.ExpandToggle.IsChecked = new System.Nullable<bool>(item.IsRunning());
            }
            // Each flag has a paired show and hide check: OptionToggleTwo follows IsSorted, and
            // OptionToggleThree below follows IsGrouped.
            if ((item.IsSorted() 
                        && (SettingsPage.GetVisibility(this.OptionToggleTwo, 932, 947) == System.Windows.Visibility.Collapsed))) {
                ItemComparer.SetVisibility(this.OptionToggleTwo, System.Windows.Visibility.Visible, 123, 67);
            }
            if (((item.IsSorted() == false) 
                        && (SettingsPage.GetVisibility(this.OptionToggleTwo, 550, 561) == System.Windows.Visibility.Visible))) {
                ItemComparer.SetVisibility(this.OptionToggleTwo, System.Windows.Visibility.Collapsed, 519, 575);
            }
            if ((item.IsGrouped() 
                        && (SettingsPage.GetVisibility(this.OptionToggleThree, 144, 135) == System.Windows.Visibility.Collapsed))) {
                ItemComparer.SetVisibility(this.OptionToggleThree, System.Windows.Visibility.Visible, 15, 55);
            }
            if (((item.IsGrouped() == false) 
                        && (SettingsPage.GetVisibility(this.OptionToggleThree, 255, 232) == System.Windows.Visibility.Visible))) {
                ItemComparer.SetVisibility(this.OptionToggleThree, System.Windows.Visibility.Collapsed, 715, 755);
            }
            // topProgress is shown when either flag is set and hidden only when both are clear.
            if (((item.IsSorted() || item.IsGrouped()) 
                        && (SettingsPage.GetVisibility(this.topProgress, 761, 750) == System.Windows.Visibility.Collapsed))) {
                ItemComparer.SetVisibility(this.topProgress, System.Windows.Visibility.Visible, 39, 31);
            }
            if ((((item.IsSorted() == false) 
                        && (item.IsGrouped() == false)) 
                        && (SettingsPage.GetVisibility(this.topProgress, 479, 456) == System.Windows.Visibility.Visible))) {
                ItemComparer.SetVisibility(this.topProgress, System.Windows.Visibility.Collapsed, 130, 186);
            }
            // FirstToggle and rightProgress share one condition, but only FirstToggle's current
            // visibility is read, so rightProgress changes only when FirstToggle does.
            if ((item.IsLocked() 
                        && (SettingsPage.GetVisibility(this.FirstToggle, 431, 440) == System.Windows.Visibility.Collapsed))) {
                ItemComparer.SetVisibility(this.FirstToggle, System.Windows.Visibility.Visible, 124, 68);
                ItemComparer.SetVisibility(this.rightProgress, System.Windows.Visibility.Visible, 250, 194);
            }
            if (((item.IsLocked() == false) 
                        && (SettingsPage.GetVisibility(this.FirstToggle, 723, 708) == System.Windows.Visibility.Visible))) {
                ItemComparer.SetVisibility(this.FirstToggle, System.Windows.Visibility.Collapsed, 382, 326);
                ItemComparer.SetVisibility(this.rightProgress, System.Windows.Visibility.Collapsed, 490, 466);
            }
            // StatusText is hidden at a zoom of exactly 0.0 and shown for any other value,
            // negatives included.
            if (((item.Zoom() == 0.0) 
                        && (SettingsPage.GetVisibility(this.StatusText, 925, 906) == System.Windows.Visibility.Visible))) {
                ItemComparer.SetVisibility(this.StatusText, System.Windows.Visibility.Collapsed, 533, 557);
            }
            if (((item.Zoom() != 0.0) 
                        && (SettingsPage.GetVisibility(this.StatusText, 479, 456) == System.Windows.Visibility.Collapsed))) {
                ItemComparer.SetVisibility(this.StatusText, System.Windows.Visibility.Visible, 176, 136);
            }
            // Set when at least one model entry has a YDirection above -1. It then decides the
            // visibility of the two wrap panels and KeyButtonSix below.
            bool hasVisibleKey = false;
            // The count is read again on each pass. An entry with YDirection above -1 shows the
            // key button whose name matches its LookupName, and any other entry hides it; for
            // example, 0 shows and -1 hides. A null name, or a name matching none of the three,
            // leaves the buttons as they are. When several entries share a name, the last one
            // decides.
            for (int index = 0; (index < item.Model().GetItemCount()); index = (index + 1)) {
                ViewportSettings setting = item.Model().GetItem(index);
                if ((setting.YDirection > -1)) {
                    hasVisibleKey = true;
                    string visibleName = setting.LookupName;
                    if ((visibleName != null)) {
                        if (ArcSegment.StringsEqual(visibleName, StringDecoder.DecodeString6(224053970), 793, 875)) {
                            ItemComparer.SetVisibility(this.KeyButtonTen, System.Windows.Visibility.Visible, 1015, 975);
                        }
                        else if (ArcSegment.StringsEqual(visibleName, StringDecoder.ResolveString(1017064753), 900, 1014)) {
                            ItemComparer.SetVisibility(this.KeyButtonEleven, System.Windows.Visibility.Visible, 43, 19);
                        }
                        else if (ArcSegment.StringsEqual(visibleName, StringDecoder.DecodeString3(1540053192), 363, 281)) {
                            ItemComparer.SetVisibility(this.KeyButtonTwelve, System.Windows.Visibility.Visible, 68, 124);
                        }
                    }
                }
                else {
                    string hiddenName = setting.LookupName;
                    if ((hiddenName != null)) {
                        if (ArcSegment.StringsEqual(hiddenName, StringDecoder.DecodeString6(224053970), 633, 523)) {
                            ItemComparer.SetVisibility(this.KeyButtonTen, System.Windows.Visibility.Collapsed, 119, 79);
                        }
                        else if (ArcSegment.StringsEqual(hiddenName, StringDecoder.ResolveString(1017064753), 449, 435)) {
                            ItemComparer.SetVisibility(this.KeyButtonEleven, System.Windows.Visibility.Collapsed, 988, 996);
                        }
                        else if (ArcSegment.StringsEqual(hiddenName, StringDecoder.DecodeString3(1540053192), 529, 611)) {
                            ItemComparer.SetVisibility(this.KeyButtonTwelve, System.Windows.Visibility.Collapsed, 269, 309);
                        }
                    }
                }
            }
            // With an empty model the loop never sets the flag, so all three controls are
            // collapsed.
            if (hasVisibleKey) {
                ItemComparer.SetVisibility(this.FirstWrapPanel, System.Windows.Visibility.Visible, 729, 737);
                ItemComparer.SetVisibility(this.SecondWrapPanel, System.Windows.Visibility.Visible, 652, 692);
                ItemComparer.SetVisibility(this.KeyButtonSix, System.Windows.Visibility.Visible, 701, 645);
            }
            else {
                ItemComparer.SetVisibility(this.FirstWrapPanel, System.Windows.Visibility.Collapsed, 284, 292);
                ItemComparer.SetVisibility(this.SecondWrapPanel, System.Windows.Visibility.Collapsed, 163, 155);
                ItemComparer.SetVisibility(this.KeyButtonSix, System.Windows.Visibility.Collapsed, 205, 245);
            }
            // IsReady and HasData are cached in fields before the enabled-state logic below runs.
            this.isBusy2 = item.IsReady();
            isDragging = item.HasData();
            // Not ready and at the last sample, for example SampleCount 5 with retryCount 4. This
            // branch sets only its own buttons and returns, so the ready and not-ready rules below
            // are skipped and the other buttons keep their previous enabled state.
            if (((item.IsReady() == false) 
                        && (this.retryCount == (item.SampleCount() - 1)))) {
                ControlEnabler.SetEnabled(this.ClearButton, false, 698, 671);
                ControlEnabler.SetEnabled(this.KeyButtonOne, false, 686, 651);
                ControlEnabler.SetEnabled(this.KeyButtonThree, true, 761, 732);
                ControlEnabler.SetEnabled(this.ApplyButton, true, 563, 534);
                ControlEnabler.SetEnabled(this.KeyButtonSix, true, 978, 1015);
                this.KeyButtonTen.IsEnabled = true;
                this.KeyButtonEleven.IsEnabled = true;
                this.KeyButtonTwelve.IsEnabled = true;
                return;
            }
            // Ready: every button listed here is disabled except ClearButton.
            if (item.IsReady()) {
                this.KeyButtonThree.IsEnabled = false;
                this.resetButton.IsEnabled = false;
                this.ApplyButton.IsEnabled = false;
                this.KeyButtonSix.IsEnabled = false;
                this.KeyButtonTen.IsEnabled = false;
                this.KeyButtonEleven.IsEnabled = false;
                this.KeyButtonTwelve.IsEnabled = false;
                this.ClearButton.IsEnabled = true;
                this.KeyButtonOne.IsEnabled = false;
                this.FourthButton.IsEnabled = false;
            }
            else if ((item.IsReady() == false)) {
                this.KeyButtonThree.IsEnabled = (this.retryCount > 0);
                this.ClearButton.IsEnabled = false;
                this.resetButton.IsEnabled = item.IsRunning();
                this.ApplyButton.IsEnabled = item.IsRunning();
                this.KeyButtonSix.IsEnabled = item.IsRunning();
                this.KeyButtonTen.IsEnabled = item.IsRunning();
                this.KeyButtonEleven.IsEnabled = item.IsRunning();
                this.KeyButtonTwelve.IsEnabled = item.IsRunning();
                this.FirstToggle.IsEnabled = item.IsRunning();
                this.FirstButton.IsEnabled = item.IsRunning();
                this.KeyButtonNine.IsEnabled = item.IsRunning();
                this.FourthButton.IsEnabled = true;
                // KeyButtonOne is only switched on here, for example with SampleCount 5 and
                // retryCount 2. When the condition fails, this branch leaves its state unchanged.
                if ((item.IsRunning() 
                            && (this.retryCount < (item.SampleCount() - 1)))) {
                    this.KeyButtonOne.IsEnabled = true;
                }
            }
        }
        
        /// <summary>
        /// Waits until the panel has usable sizes, then wires up the content host and the input
        /// handlers and loads the settings. Each call adds another subscription to every event, so
        /// a second call makes each handler run twice per event.
        /// </summary>
        public void InitializeHandlers() {
            System.DateTime start = CrossMarker.GetNow(2, 70);
            // Loops while either size value is invalid or zero, calling ThreadHelper.DoEvents on
            // each pass. After more than 25 seconds it stops waiting and goes on with whatever
            // sizes are current.
            while ((HeightMapRenderer.IsInvalidValue(PositionComparer.GetElementSize(this, 915, 953), 321, 365) 
                        || (HeightMapRenderer.IsInvalidValue(PositionComparer.GetElementSize(this, 353, 328), 607, 627) 
                        || ((PositionComparer.GetElementSize(this, 906, 931) == 0.0) 
                        || (PositionComparer.GetElementSize(this, 676, 654) == 0.0))))) {
                ThreadHelper.DoEvents();
                System.TimeSpan waited = PathHelper.Subtract(CrossMarker.GetNow(913, 981), start, 169, 255);
                if ((DocumentExporter.GetTotalSeconds(ref waited, 226, 141) > 25.0)) {
                    break;
                }
            }
            // The size values are truncated to int for the host; for example, 640.7 becomes 640.
            this.contentHost.SetSize(((int)(PositionComparer.GetElementSize(this, 755, 729))), ((int)(PositionComparer.GetElementSize(this, 354, 331))));
            this.contentHost.SetModel(this.filterModel);
            this.contentHost.SetImageSource(this.imageSource);
            this.PreviewMouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnLoadMouseDown);
            this.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnStartMouseDown);
            this.PreviewMouseRightButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.OnExitMouseDown);
            this.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.OnSeekMouseDown);
            this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnStartMouseDown);
            this.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.OnSeekMouseDown);
            // Wheel, enter and leave events go straight to the filter model, while the other mouse
            // and key events go to this panel's own handlers.
            this.MouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.filterModel.HandleMouseWheel);
            this.MouseEnter += new System.Windows.Input.MouseEventHandler(this.filterModel.HandleMouseEnter);
            this.MouseLeave += new System.Windows.Input.MouseEventHandler(this.filterModel.HandleMouseLeave);
            this.MouseMove += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseMove);
            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.OnKeyDown);
            this.PreviewKeyUp += new System.Windows.Input.KeyEventHandler(this.OnKeyUp);
            // Each change the filter model raises refreshes the summary text through
            // UpdateSummaryText.
            this.filterModel.AddChanged(new System.EventHandler(this.UpdateSummaryText));
            // Settings are loaded last, after the host and the handlers are in place.
            this.LoadSettingsIntoView();
        }
        
        /// <summary>
        /// Copies stored settings into the controls, passing a default with each read: true, true,
        /// true and false for the toggles, and 9, 297, 210, 10, 0, 0 and 0 for the numbers.
        /// </summary>
        public void LoadSettingsIntoView() {
            double startValue;
            double inputValue;
            double stepValue;
            double firstValue;
            double secondValue;
            double thirdValue;
            this.FourthToggle.IsChecked = new System.Nullable<bool>(SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString5(1434660752), true));
            this.FifthToggle.IsChecked = new System.Nullable<bool>(SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString(540081639), true));
            this.OptionToggleSix.IsChecked = new System.Nullable<bool>(SettingsStore2.FieldAccessor.GetBool(StringDecoder.Decrypt(957506504), true));
            this.OptionToggleSeven.IsChecked = new System.Nullable<bool>(SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecryptString2(687115369), false));
            ColorStop.ApplyRangeValue(this.ProgressIndicator, SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecryptString(1890623867), 9.0), 673, 648);
            startValue = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString6(224053773), 297.0);
            // Numbers are shown with double.ToString, so the text follows the current culture;
            // 297.0 appears as 297.
            ColorPickerControl2.SetTextValue(this.startBox, startValue.ToString(), 155, 242);
            inputValue = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecryptString2(687115464), 210.0);
            ColorPickerControl2.SetTextValue(this.InputBox, inputValue.ToString(), 153, 240);
            stepValue = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString2(1906432823), 10.0);
            ColorPickerControl2.SetTextValue(this.stepBox, stepValue.ToString(), 996, 909);
            firstValue = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString(540081638), 0.0);
            ColorPickerControl2.SetTextValue(this.FirstValueBox, firstValue.ToString(), 186, 211);
            secondValue = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString4(1467999195), 0.0);
            // SecondValueBox and ThirdValueBox get their Text set directly instead of through
            // ColorPickerControl2.SetTextValue.
            this.SecondValueBox.Text = secondValue.ToString();
            thirdValue = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString2(1906432822), 0.0);
            this.ThirdValueBox.Text = thirdValue.ToString();
        }
        
        /// <summary>
        /// Delegates entirely to the content host's Refresh.
        /// </summary>
        public void ReloadItems() {
            this.contentHost.Refresh();
        }
        
        /// <summary>
        /// Writes the toggle and number settings, then calls Save once, after all values are set.
        /// </summary>
        public void SaveSettings() {
            // Comparing IsChecked with true stores false for both unchecked and indeterminate
            // (null) toggles.
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecryptString2(687115467), ((object)((this.FourthToggle.IsChecked == true))));
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.ResolveString(1017064821), ((object)((this.FifthToggle.IsChecked == true))));
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecryptString(1890623864), ((object)((this.OptionToggleSix.IsChecked == true))));
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString2(1906432817), ((object)((this.OptionToggleSeven.IsChecked == true))));
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString5(1434660686), ((object)(TextStyle.GetRangeValue(this.ProgressIndicator, 81, 84))));
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString3(1540052999), ((object)(Converter.ToDouble(((object)(ViewBase.GetText(this.startBox, 312, 373))), 
                                297.0))));
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecryptString2(687115464), ((object)(Converter.ToDouble(((object)(ViewBase.GetText(this.InputBox, 533, 600))), 
                                210.0))));
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString3(1540052992), ((object)(Converter.ToDouble(((object)(this.stepBox.Text)), 10.0))));
            // Saving comes last so that every SetValue above is included.
            SettingsStore2.FieldAccessor.Save();
        }
        
        private void OnPanelMouseDragIdle(object sender, System.Windows.Input.MouseEventArgs e) {
        }
        
        private void OnPanelMouseReleaseIdle(object sender, System.Windows.Input.MouseEventArgs e) {
        }
        #endregion Methods
    }
}
