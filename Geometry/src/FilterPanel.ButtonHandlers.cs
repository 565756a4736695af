#pragma warning disable 1591

namespace Geometry
{
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    
    
    /// <summary>
    /// FilterPanel
    /// </summary>
    public partial class FilterPanel : System.Windows.Controls.ContentControl, System.Windows.Markup.IComponentConnector
    {
        
        /// <summary>
        /// OnRenderSizeChanged
        /// </summary>
        protected override void OnRenderSizeChanged(System.Windows.SizeChangedInfo sizeInfo)
        {
            // Layout and the tool are marked dirty before the base call and the host resize, so
            // any redraw triggered during the resize sees the new size.
            this.filterModel.SetLayoutDirty(true);
            this.filterModel.GetActiveTool().SetNeedsRedraw(true);
            base.OnRenderSizeChanged(sizeInfo);
            this.contentHost.UpdateSize(sizeInfo);
        }
        
        /// <summary>
        /// OnOptionChanged
        /// </summary>
        private void OnOptionChanged(object sender, System.EventArgs e)
        {
            // The active editor is cleared only if the panel was active. The flag is then cleared,
            // so repeated stop events do no extra redraw.
            if (this.isActive)
            {
                this.filterModel.GetBuilder().ClearActiveEditor();
                this.filterModel.Redraw();
            }
            this.isActive = false;
        }
        
        /// <summary>
        /// QueueRefresh
        /// </summary>
        private void QueueRefresh(object sender, System.EventArgs e)
        {
            FilterPanel.DispatchWorkItem callback;
            callback = new FilterPanel.DispatchWorkItem(this.HandleLoaded);
            // Send is the highest dispatcher priority, so the queued callback runs ahead of
            // pending input and render work.
            global::Geometry.Vector3Extensions.GetDispatcher(this, 359, 344).BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, callback);
        }
        
        /// <summary>
        /// UpdateSummaryText
        /// </summary>
        private void UpdateSummaryText(object sender, System.EventArgs e)
        {
            // Nullable bool: only an explicit true enables the option, and an indeterminate (null)
            // checkbox counts as off.
            this.filterModel.GetActiveTool().SetAutoSave(this.FourthToggle.IsChecked.GetValueOrDefault() && this.FourthToggle.IsChecked.HasValue);
            this.filterModel.GetActiveTool().SetNotify(this.FifthToggle.IsChecked.GetValueOrDefault() && this.FifthToggle.IsChecked.HasValue);
            // A new handler is added on every call. If this method runs more than once on the same
            // tool, the handlers pile up and fire repeatedly.
            this.filterModel.GetActiveTool().AddStopped(new EventHandler(this.OnOptionChanged));
            this.filterModel.GetActiveTool().AddStarted(new EventHandler(this.QueueRefresh));
            // Elapsed is read fresh for each component, so the three parts can come from slightly
            // different instants while the run advances.
            System.TimeSpan hoursSpan = this.filterModel.GetActiveTool().Elapsed();
            int hours = global::Geometry.SecondSampleEntries.GetTimeComponent(ref hoursSpan, 165, 228);
            System.TimeSpan minutesSpan = this.filterModel.GetActiveTool().Elapsed();
            int minutes = global::Geometry.ImageAsset.GetMinutes(ref minutesSpan, 419, 390);
            System.TimeSpan secondsSpan = this.filterModel.GetActiveTool().Elapsed();
            int seconds = global::Geometry.SecondSampleEntries.GetTimeComponent(ref secondsSpan, 22, 84);
            durationText.Text = global::Geometry.FormatHelper.FormatNumber(ref hours, global::Geometry.StringDecoder.DecodeString5(1434660759), 162, 147) + global::Geometry.StringDecoder.DecodeString6(224054222) + global::Geometry.FormatHelper.FormatNumber(ref minutes, global::Geometry.StringDecoder.DecodeString5(1434660759), 622, 607) + global::Geometry.StringDecoder.DecodeString6(224054222) + global::Geometry.FormatHelper.FormatNumber(ref seconds, global::Geometry.StringDecoder.DecodeString5(1434660759), 97, 80);
            seekHintText.Text = this.filterModel.GetActiveTool().Progress().ToString();
        }
        
        /// <summary>
        /// OnToggleClicked
        /// </summary>
        private void OnToggleClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.Primitives.ToggleButton toggle;
            SurfacePlot2 plot;
            // The mutex is awaited for at most 50 ms. If it is not acquired, the click is undone
            // by flipping the toggle back, so the toggle never shows a state that was not applied.
            // No release is needed on that path because nothing was acquired.
            if (!SettingsStore.WaitForSignal(this.instanceMutex, 50, 326, 325))
            {
                this.ExpandToggle.IsChecked = !this.ExpandToggle.IsChecked;
                return;
            }
            // Reentrancy guard: changing the toggle state inside this handler can raise the
            // handler again, and isShuffled stops that nested call from starting or stopping the
            // run a second time.
            if (!this.isShuffled)
            {
                this.isShuffled = true;
                toggle = ((System.Windows.Controls.Primitives.ToggleButton)(sender));
                // The toggle drives the run only when isDirty is false. Otherwise it still
                // refreshes the preset and releases the mutex.
                if (!this.isDirty)
                {
                    // Assumes the active tool is a SurfacePlot2. Any other tool makes plot null
                    // and Model() throws.
                    plot = (this.filterModel.GetActiveTool() as SurfacePlot2);
                    if (toggle.IsChecked.GetValueOrDefault() && toggle.IsChecked.HasValue)
                    {
                        plot.Model().Start();
                        this.isBusy = true;
                        ControlEnabler.SetEnabled(this.KeyButtonOne, true, 719, 746);
                        ControlEnabler.SetEnabled(this.ClearButton, false, 858, 895);
                        ControlEnabler.SetEnabled(this.KeyButtonThree, true, 817, 788);
                        ControlEnabler.SetEnabled(this.FourthButton, false, 439, 402);
                        ItemComparer.SetVisibility(this.artistBorder, System.Windows.Visibility.Visible, 229, 221);
                        ItemComparer.SetVisibility(this.FrameBorder, System.Windows.Visibility.Collapsed, 946, 906);
                        // The retry count is reset before the loaded handlers run, so each fresh
                        // start begins counting from zero.
                        this.retryCount = 0;
                        HandleFirstLoaded(null, null);
                        this.HandleSecondLoaded(null, null);
                        this.HandleThirdLoaded(null, null);
                        this.BeginRefresh2();
                        // The worker is started only when idle, because BackgroundWorker throws if
                        // RunWorkerAsync is called while it is busy.
                        if (!EnableHelper.IsWorkerBusy(this.worker, 866, 786))
                        {
                            CursorManager.RunWorker(this.worker, 742, 720);
                        }
                    }
                    else
                    {
                        // A running session is stopped first, so the button and flag state from
                        // OnStopClicked is in place before the model stops.
                        if (this.isBusy2)
                        {
                            this.OnStopClicked(sender, e);
                        }
                        plot.Model().Stop();
                        this.isBusy = false;
                        ControlEnabler.SetEnabled(this.KeyButtonOne, false, 127, 90);
                        ControlEnabler.SetEnabled(this.ClearButton, false, 176, 149);
                        ControlEnabler.SetEnabled(this.KeyButtonThree, true, 536, 573);
                        ControlEnabler.SetEnabled(this.FourthButton, true, 81, 116);
                        this.artistBorder.Visibility = System.Windows.Visibility.Collapsed;
                        this.FrameBorder.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                this.UpdateSelectedPreset(this.ExpandToggle, null);
                this.isShuffled = false;
            }
            // Reached on both the guarded and the reentrant path, so every successful wait is
            // matched by exactly one release.
            this.instanceMutex.ReleaseMutex();
        }
        
        /// <summary>
        /// OnStartClicked
        /// </summary>
        private void OnStartClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (SettingsStore.WaitForSignal(this.instanceMutex, 50, 616, 619))
            {
                // The early exit must release the mutex itself, because it returns before the
                // release at the end.
                if (this.isDirty && this.isBusy2 && !isDragging)
                {
                    this.instanceMutex.ReleaseMutex();
                    return;
                }
                this.isBusy2 = true;
                // Starting clears isDragging, the flag that OnCancelClicked sets; with isDirty and
                // isBusy2 set, only a set isDragging lets a later start run again.
                isDragging = false;
                if (this.isDirty)
                {
                    ControlEnabler.SetEnabled(this.KeyButtonOne, false, 997, 960);
                    ControlEnabler.SetEnabled(this.ClearButton, true, 297, 268);
                    ControlEnabler.SetEnabled(this.KeyButtonSeven, true, 27, 62);
                    ControlEnabler.SetEnabled(this.KeyButtonThree, false, 129, 164);
                }
                this.BeginRefresh2();
                if (this.isDirty)
                {
                    this.isBusy = true;
                }
                else
                {
                    ItemComparer.SetVisibility(this.artistBorder, System.Windows.Visibility.Visible, 10, 50);
                    ItemComparer.SetVisibility(this.FrameBorder, System.Windows.Visibility.Collapsed, 232, 208);
                }
                // The start time is recorded before the page-loaded notification, so listeners see
                // the new value.
                this.volumeLevel = Win32Api.Gdi.GetTime(511, 483);
                if (this.isDirty)
                {
                    this.isBusy = true;
                    // Same idle check as in OnToggleClicked, so a second RunWorkerAsync is never
                    // issued.
                    if (!this.worker.IsBusy)
                    {
                        this.worker.RunWorkerAsync();
                    }
                }
                this.OnPageLoaded(System.EventArgs.Empty);
                this.instanceMutex.ReleaseMutex();
            }
        }
        
        /// <summary>
        /// OnCancelClicked
        /// </summary>
        private void OnCancelClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (SettingsStore.WaitForSignal(this.instanceMutex, 50, 604, 607))
            {
                global::Geometry.ControlEnabler.SetEnabled(this.KeyButtonOne, true, 448, 485);
                global::Geometry.ControlEnabler.SetEnabled(this.ClearButton, false, 29, 56);
                global::Geometry.ControlEnabler.SetEnabled(this.KeyButtonThree, true, 618, 591);
                // Setting isDragging lets the next OnStartClicked proceed even while isBusy2 and
                // isDirty are still set.
                isDragging = true;
                this.OnPlayRequested(System.EventArgs.Empty);
                this.instanceMutex.ReleaseMutex();
            }
        }
        
        /// <summary>
        /// OnStopClicked
        /// </summary>
        private void OnStopClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            // No mutex is taken here, because this is called from OnToggleClicked while it already
            // holds the mutex and from StopWork. KeyButtonOne stays enabled if the run can still
            // be restarted.
            this.isBusy2 = false;
            if (this.isDirty || this.isBusy)
            {
                global::Geometry.ControlEnabler.SetEnabled(this.KeyButtonOne, true, 860, 889);
            }
            else
            {
                global::Geometry.ControlEnabler.SetEnabled(this.KeyButtonOne, false, 751, 714);
            }
            global::Geometry.ControlEnabler.SetEnabled(this.ClearButton, false, 774, 803);
            global::Geometry.ControlEnabler.SetEnabled(this.KeyButtonSeven, false, 628, 593);
            isDragging = false;
            if (this.isDirty)
            {
                this.isBusy = false;
            }
            this.OnPageUnloaded(System.EventArgs.Empty);
        }
        
        /// <summary>
        /// OnCloseClicked
        /// </summary>
        private void OnCloseClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnZoomChanged(System.EventArgs.Empty);
        }
        
        /// <summary>
        /// OnAutoSaveChecked
        /// </summary>
        private void OnAutoSaveChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // The option is pushed to the tool only when one exists. The refresh and save still
            // run, so the setting is kept for later.
            if ( !( this.filterModel.GetActiveTool() == null))
            {
                this.filterModel.GetActiveTool().SetAutoSave(this.FourthToggle.IsChecked.GetValueOrDefault() && this.FourthToggle.IsChecked.HasValue);
            }
            this.contentHost.Refresh();
            this.SaveSettings();
        }
        
        /// <summary>
        /// OnNotifyChecked
        /// </summary>
        private void OnNotifyChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if ( !( this.filterModel.GetActiveTool() == null))
            {
                this.filterModel.GetActiveTool().SetNotify(this.FifthToggle.IsChecked.GetValueOrDefault() && this.FifthToggle.IsChecked.HasValue);
            }
            this.contentHost.Refresh();
            this.SaveSettings();
        }
        
        /// <summary>
        /// OnLoggingChecked
        /// </summary>
        private void OnLoggingChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if ( !( this.filterModel.GetActiveTool() == null))
            {
                this.filterModel.GetActiveTool().SetLogging(this.OptionToggleSix.IsChecked.GetValueOrDefault() && this.OptionToggleSix.IsChecked.HasValue);
            }
            this.contentHost.Refresh();
            this.SaveSettings();
        }
        
        /// <summary>
        /// OnVerboseChecked
        /// </summary>
        private void OnVerboseChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if ( !( this.filterModel.GetActiveTool() == null))
            {
                this.filterModel.GetActiveTool().SetVerbose(this.OptionToggleSeven.IsChecked.GetValueOrDefault() && this.OptionToggleSeven.IsChecked.HasValue);
            }
            this.contentHost.Refresh();
            this.SaveSettings();
        }
        
        /// <summary>
        /// OpenDetailsWindow
        /// </summary>
        private void OpenDetailsWindow(object sender, System.Windows.RoutedEventArgs e)
        {
            global::Geometry.MainWindow2 detailsWindow;
            detailsWindow = new MainWindow2(this.contentHost.GetDetails());
            global::Geometry.WindowLayoutSettings.SetStartupLocation(detailsWindow, System.Windows.WindowStartupLocation.Manual, 892, 849);
            // Each stored setting has a default (index 0, position 100/100, size 500 x 300) so the
            // first open works without saved values.
            detailsWindow.SelectedIndex = global::Geometry.SettingsStore2.FieldAccessor.GetInt(global::Geometry.StringDecoder.ResolveString(1017064820), 0);
            // StateChanged fires on minimize and maximize, not only on close, so the selected
            // index is saved and applied on each state change.
            detailsWindow.StateChanged += new System.EventHandler(this.OnDetailsWindowClosed);
            KeyValueList.SubscribeClosing(detailsWindow, new System.ComponentModel.CancelEventHandler(this.OnWindowClosing), 224, 240);
            global::Geometry.FileInfoHelper.SetLeft(detailsWindow, global::Geometry.SettingsStore2.FieldAccessor.GetDouble(global::Geometry.StringDecoder.DecodeString4(1467999194), 100d), 26, 65);
            global::Geometry.ClusterBuilder.SetTop(detailsWindow, global::Geometry.SettingsStore2.FieldAccessor.GetDouble(global::Geometry.StringDecoder.DecodeString4(1467999193), 100d), 47, 71);
            detailsWindow.Width = global::Geometry.SettingsStore2.FieldAccessor.GetDouble(global::Geometry.StringDecoder.DecodeString4(1467999192), 500d);
            detailsWindow.Height = global::Geometry.SettingsStore2.FieldAccessor.GetDouble(global::Geometry.StringDecoder.DecodeString4(1467999191), 300d);
            detailsWindow.Show();
        }
        
        /// <summary>
        /// OnWindowClosing
        /// </summary>
        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Position and size are saved on closing, while the window is still readable, so the
            // next OpenDetailsWindow restores them.
            global::Geometry.SettingsStore2.FieldAccessor.SetValue(global::Geometry.StringDecoder.DecodeString6(224053772), ((((object)(global::Geometry.ValueStore.GetLeft(((MainWindow2)(sender)), 883, 883))))));
            global::Geometry.SettingsStore2.FieldAccessor.SetValue(global::Geometry.StringDecoder.Decrypt(957506507), ((((object)(ArcTool.GetWindowPosition(((MainWindow2)(sender)), 316, 342))))));
            global::Geometry.SettingsStore2.FieldAccessor.SetValue(global::Geometry.StringDecoder.DecodeString4(1467999192), ((((object)(global::Geometry.BindingHelper.GetWidth(((MainWindow2)(sender)), 125, 70))))));
            global::Geometry.SettingsStore2.FieldAccessor.SetValue(global::Geometry.StringDecoder.DecryptString2(687115466), ((((object)(((MainWindow2)(sender)).Height)))));
        }
        
        /// <summary>
        /// OnDetailsWindowClosed
        /// </summary>
        private void OnDetailsWindowClosed(object sender, System.EventArgs e)
        {
            global::Geometry.SettingsStore2.FieldAccessor.SetValue(global::Geometry.StringDecoder.Decrypt(957506506), ((((object)(((MainWindow2)(sender)).SelectedIndex)))));
            // The index is always saved; it is applied to the tool only when one is active.
            if ( !( this.filterModel.GetActiveTool() == null))
            {
                this.filterModel.GetActiveTool().SetSelectedIndex(((MainWindow2)(sender)).SelectedIndex);
                this.filterModel.GetActiveTool().ApplyDefaultColors();
                this.filterModel.GetActiveTool().OnRendered();
                this.contentHost.Refresh();
            }
        }
        
        /// <summary>
        /// OnMouseMoveIgnored
        /// </summary>
        private void OnMouseMoveIgnored(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }
        
        /// <summary>
        /// OnSliderValueChanged
        /// </summary>
        private void OnSliderValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            this.UpdateSliderDisplay();
            // The raw slider position is stored, not the mapped rate, so restoring it through
            // SetSliderValue reproduces the same rate.
            global::Geometry.SettingsStore2.FieldAccessor.SetValue(global::Geometry.StringDecoder.DecodeString(540081637), ((((object)(global::Geometry.TextStyle.GetRangeValue(this.ProgressIndicator, 751, 746))))));
        }
        
        /// <summary>
        /// Metoda SetSliderValue
        /// </summary>
        public void SetSliderValue(double value)
        {
            // The display is updated explicitly as well, so the tool rate follows even if setting
            // the value raises no change event.
            global::Geometry.ColorStop.ApplyRangeValue(this.ProgressIndicator, value, 818, 795);
            this.UpdateSliderDisplay();
        }
        
        /// <summary>
        /// Metoda UpdateSliderDisplay
        /// </summary>
        public void UpdateSliderDisplay()
        {
            if (this.filterModel.GetActiveTool() == null)
            {
                return;
            }
            // The speed value serves as a sentinel: when it sits at the slider's range limit the
            // tool runs unlimited, and the rate set below is then only a fallback.
            this.filterModel.GetActiveTool().SetUnlimited(global::Geometry.TextStyle.GetRangeValue(this.ProgressIndicator, 52, 49) == PririTra.Script.Shape.GetRangeLimit(this.ProgressIndicator, 99, 27));
            // Rate mapping has two bands. Below 9 it goes in steps of 10 (0 -> 10, 8 -> 90); from
            // 9 up it goes in steps of 100 (9 -> 100, 10 -> 200, 12 -> 400). Keep this in step
            // with ReportStatus, which shows the same numbers.
            if (global::Geometry.TextStyle.GetRangeValue(this.ProgressIndicator, 344, 349) < 9d)
            {
                this.filterModel.GetActiveTool().SetRate((global::Geometry.TextStyle.GetRangeValue(this.ProgressIndicator, 362, 367) + 1d) * 10d);
                return;
            }
            // This reads Value directly rather than through GetRangeValue; both must refer to the
            // same slider value or the two bands will disagree.
            this.filterModel.GetActiveTool().SetRate((this.ProgressIndicator.Value - 10d + 2d) * 100d);
        }
        
        /// <summary>
        /// ReportStatus
        /// </summary>
        private void ReportStatus(object sender, DelegateCombiner e)
        {
            int value;
            value = StatusIndicator.ParseInt(ImageAsset.ObjectToString(e.GetValue(), 184, 221), 357, 370);
            // At the range limit a translated label is shown instead of a number, matching the
            // unlimited mode set in UpdateSliderDisplay.
            if (value == PririTra.Script.Shape.GetRangeLimit(this.ProgressIndicator, 847, 823))
            {
                e.SetText(global::Geometry.Localizer.Creator.Translate((object)(global::Geometry.StringDecoder.DecodeString(540081636))));
                return;
            }
            // Same two-band mapping as UpdateSliderDisplay, so the text shows the rate the tool
            // will actually use: 3 -> 40, 11 -> 300.
            if (value < 9)
            {
                value = (value + 1) * 10;
            }
            else
            {
                value = (value - 10 + 2) * 100;
            }
            e.SetText(value.ToString() + global::Geometry.StringDecoder.DecodeString5(1434660753));
        }
        
        /// <summary>
        /// Metoda StopWork
        /// </summary>
        public void StopWork()
        {
            this.OnStopClicked(null, null);
        }
        
        /// <summary>
        /// OnRetryClicked
        /// </summary>
        private void OnRetryClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.BeginRefresh();
        }
        
        /// <summary>
        /// Metoda BeginRefresh
        /// </summary>
        public void BeginRefresh()
        {
            FilterPanel.DispatchWorkItem callback;
            // isFullscreen acts as a pending flag, so repeated requests queue only one ResetView
            // until ResetSession clears it.
            if (!this.isFullscreen)
            {
                this.isFullscreen = true;
                callback = new FilterPanel.DispatchWorkItem(this.ResetView);
                global::Geometry.Vector3Extensions.GetDispatcher(this, 83, 108).BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, callback);
            }
        }
        
        /// <summary>
        /// ResetSession
        /// </summary>
        private void ResetSession()
        {
            SurfacePlot2 plot;
            // Same SurfacePlot2 assumption as the toggle handler. The pending flag is cleared only
            // after UpdateBounds returns, so an exception there leaves it set and blocks further
            // BeginRefresh calls.
            plot = (this.filterModel.GetActiveTool() as SurfacePlot2);
            plot.UpdateBounds();
            this.isFullscreen = false;
        }
        
        /// <summary>
        /// OnPauseClicked
        /// </summary>
        private void OnPauseClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Pause disables start and key buttons but enables ClearButton, which is the only way
            // on from the paused state.
            if (SettingsStore.WaitForSignal(this.instanceMutex, 50, 569, 570))
            {
                global::Geometry.ControlEnabler.SetEnabled(this.KeyButtonThree, false, 446, 411);
                global::Geometry.ControlEnabler.SetEnabled(this.KeyButtonOne, false, 324, 353);
                this.ClearButton.IsEnabled = true;
                this.OnVolumeChanged(System.EventArgs.Empty);
                this.instanceMutex.ReleaseMutex();
            }
        }
    }
}

#pragma warning restore 1591
