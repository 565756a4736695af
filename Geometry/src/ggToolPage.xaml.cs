using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Geometry {

    public partial class CalculatorWindow {

        private void QueueLoadedUpdate(object sender, EventArgs e) {
            // Send priority runs OnActivate ahead of any pending input or render work on the
            // dispatcher.
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(this.OnActivate));
        }

        private void RefreshStatusText(object sender, EventArgs e) {
            FilterOptions renderer = this.controller.Renderer;
            renderer.IsActive(this.KeypadToggle01.IsChecked == true);
            FilterOptions pausedRenderer = this.controller.Renderer;
            pausedRenderer.IsPaused(this.KeypadToggle02.IsChecked == true);
            // Handlers are added each time this runs. Every call adds another subscription to
            // Invalidated and Rendered.
            this.controller.Renderer.AddInvalidated(new EventHandler(this.OnDeferredRefresh));
            this.controller.Renderer.AddRendered(new EventHandler(this.QueueLoadedUpdate));
            // Elapsed time is shown as hours, minutes and seconds, each formatted with the same
            // format string and joined by the same separator.
            this.FrameValue.Text = string.Concat(
                this.controller.Renderer.Elapsed().Hours.ToString(StringDecoder.DecryptString(428063097)),
                StringDecoder.ResolveCachedString(1265196949),
                this.controller.Renderer.Elapsed().Minutes.ToString(StringDecoder.DecryptString(428063097)),
                StringDecoder.ResolveCachedString(1265196949),
                this.controller.Renderer.Elapsed().Seconds.ToString(StringDecoder.DecryptString(428063097)));
            this.TimeValue.Text = this.controller.Renderer.DataScale().ToString();
        }

        private void OnToggleClick(object sender, RoutedEventArgs e) {
            // The gate is held for at most one handler at a time. If it cannot be taken within 50
            // ms, the click is undone by flipping the toggle back, so the button never shows a
            // state that was not applied. Every path that does take the gate reaches the
            // ReleaseMutex call at the end.
            if (!this.gate.WaitOne(50)) {
                this.ModeToggle.IsChecked = !this.ModeToggle.IsChecked;
                return;
            }
            // This is a re-entrancy guard. Calling ApplyStateChanges or ShowResultLabel below can
            // raise this handler again on the same thread, which already owns the gate. The flag
            // makes that nested call skip straight to releasing.
            if (!this.isInitialized2) {
                this.isInitialized2 = true;
                ToggleButton toggle = (ToggleButton)sender;
                if (!this.isActive) {
                    SurfacePlot plot = (object)this.controller.Renderer as SurfacePlot;
                    if (toggle.IsChecked == true) {
                        plot.DataSource().Start();
                        this.isExporting = true;
                        this.ApplyButton.IsEnabled = true;
                        this.MemoryClearButton.IsEnabled = false;
                        this.MemoryRecallButton.IsEnabled = true;
                        this.KeypadButton05.IsEnabled = false;
                        this.SizeBorder.Visibility = Visibility.Visible;
                        this.DepthBorder.Visibility = Visibility.Collapsed;
                        // Order matters here. The counter and the three handlers below reset the
                        // display before BeginRefresh and the worker start, so the new run begins
                        // from cleared values.
                        cel = 0;
                        this.HandleClearClick(null, null);
                        this.HandleSecondClick(null, null);
                        this.HandleThirdClick(null, null);
                        BeginRefresh();
                        // RunWorkerAsync throws if the worker is already running, so it is started
                        // only when idle.
                        if (!this.evaluationWorker.IsBusy) {
                            this.evaluationWorker.RunWorkerAsync();
                        }
                    } else {
                        // Pending changes are applied before the data source stops, so the stopped
                        // state is final.
                        if (this.isDirty) {
                            this.ApplyStateChanges(sender, e);
                        }
                        plot.DataSource().Stop();
                        this.isExporting = false;
                        this.ApplyButton.IsEnabled = false;
                        this.MemoryClearButton.IsEnabled = false;
                        this.MemoryRecallButton.IsEnabled = true;
                        this.KeypadButton05.IsEnabled = true;
                        this.SizeBorder.Visibility = Visibility.Collapsed;
                        this.DepthBorder.Visibility = Visibility.Visible;
                    }
                }
                this.ShowResultLabel(this.ModeToggle, null);
                this.isInitialized2 = false;
            }
            this.gate.ReleaseMutex();
        }

        private void StartWorkerClick(object sender, RoutedEventArgs e) {
            if (!this.gate.WaitOne(50)) {
                return;
            }
            // Start proceeds unless the playback is active, dirty and not reset. After
            // OnResetClick sets isActive2, starting is allowed again while dirty.
            if (!this.isActive || !this.isDirty || this.isActive2) {
                this.isDirty = true;
                this.isActive2 = false;
                if (this.isActive) {
                    this.ApplyButton.IsEnabled = false;
                    this.MemoryClearButton.IsEnabled = true;
                    this.NegateButton.IsEnabled = true;
                    this.MemoryRecallButton.IsEnabled = false;
                }
                BeginRefresh();
                if (this.isActive) {
                    this.isExporting = true;
                } else {
                    this.SizeBorder.Visibility = Visibility.Visible;
                    this.DepthBorder.Visibility = Visibility.Collapsed;
                }
                // The frame count is reseeded on every start, with arguments 1021 and 1002.
                this.frameCount = PathShape.GetRandomSeed(1021, 1002);
                if (this.isActive) {
                    this.isExporting = true;
                    if (!this.evaluationWorker.IsBusy) {
                        this.evaluationWorker.RunWorkerAsync();
                    }
                }
                this.OnPlaybackStarted(EventArgs.Empty);
            }
            this.gate.ReleaseMutex();
        }

        private void OnResetClick(object sender, RoutedEventArgs e) {
            if (!this.gate.WaitOne(50)) {
                return;
            }
            this.ApplyButton.IsEnabled = true;
            this.MemoryClearButton.IsEnabled = false;
            this.MemoryRecallButton.IsEnabled = true;
            this.isActive2 = true;
            this.OnFrameChanged(EventArgs.Empty);
            this.gate.ReleaseMutex();
        }

        private void ApplyStateChanges(object sender, RoutedEventArgs e) {
            this.isDirty = false;
            // Apply stays enabled after a stop only if the playback is active or still exporting.
            // isExporting is cleared only in the active case.
            if (this.isActive || this.isExporting) {
                this.ApplyButton.IsEnabled = true;
            } else {
                this.ApplyButton.IsEnabled = false;
            }
            this.MemoryClearButton.IsEnabled = false;
            this.NegateButton.IsEnabled = false;
            this.isActive2 = false;
            if (this.isActive) {
                this.isExporting = false;
            }
            this.OnPlaybackStopped(EventArgs.Empty);
        }

        private void OnCancelClick(object sender, RoutedEventArgs e) {
            this.OnPlaybackPaused(EventArgs.Empty);
        }

        private void OnOptionAChecked(object sender, RoutedEventArgs e) {
            // The option handlers run even while no renderer exists. The setting is then only
            // saved, and it is applied by RefreshStatusText once a renderer is available.
            if (this.controller.Renderer != null) {
                FilterOptions renderer = this.controller.Renderer;
                renderer.IsActive(this.KeypadToggle01.IsChecked == true);
            }
            this.calculatorState.UpdateCounts();
            this.SaveSettings();
        }

        private void OnOptionBChecked(object sender, RoutedEventArgs e) {
            if (this.controller.Renderer != null) {
                FilterOptions renderer = this.controller.Renderer;
                renderer.IsPaused(this.KeypadToggle02.IsChecked == true);
            }
            this.calculatorState.UpdateCounts();
            this.SaveSettings();
        }

        private void OnOptionCChecked(object sender, RoutedEventArgs e) {
            if (this.controller.Renderer != null) {
                FilterOptions renderer = this.controller.Renderer;
                renderer.IsInteractive(this.GuideToggle.IsChecked == true);
            }
            this.calculatorState.UpdateCounts();
            this.SaveSettings();
        }

        private void OnOptionDChecked(object sender, RoutedEventArgs e) {
            if (this.controller.Renderer != null) {
                FilterOptions renderer = this.controller.Renderer;
                renderer.ShowGrid(this.KeypadToggle04.IsChecked == true);
            }
            this.calculatorState.UpdateCounts();
            this.SaveSettings();
        }

        private void OpenDetailWindow(object sender, RoutedEventArgs e) {
            BrowserWindow window = new BrowserWindow(this.calculatorState.GetItems());
            // Manual placement is required, or WPF ignores the Left and Top values set below.
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            // Each stored value falls back to a default when absent: selection 0, position (100,
            // 100), size 500 × 300.
            window.SelectedIndex = PropertyBag2.Instance.GetIntOrDefault(StringDecoder.DecodeString2(417595763), 0);
            window.Changed += new EventHandler(this.OnDetailWindowLoaded);
            window.Closing += new CancelEventHandler(this.OnDetailWindowClosing);
            window.Left = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986613), 100d);
            window.Top = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986612), 100d);
            window.Width = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986619), 500d);
            window.Height = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986618), 300d);
            window.Show();
        }

        /// <summary>
        /// Geometry is saved while the window is closing, before it is disposed, so the next
        /// OpenDetailWindow restores it.
        /// </summary>
        private void OnDetailWindowClosing(object sender, CancelEventArgs e) {
            BrowserWindow window = (BrowserWindow)sender;
            PropertyBag2.Instance.SetValue(StringDecoder.ResolveCachedString(1265196670), (object)window.Left);
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeString(1390533562), (object)window.Top);
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeString4(978986619), (object)window.Width);
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString2(920046843), (object)window.Height);
        }

        private void OnDetailWindowLoaded(object sender, EventArgs e) {
            // The selection is stored even without a renderer. It is applied to the renderer only
            // when one exists.
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeString(1390533557), (object)((BrowserWindow)sender).SelectedIndex);
            if (this.controller.Renderer != null) {
                this.controller.Renderer.Priority(((BrowserWindow)sender).SelectedIndex);
                this.controller.Renderer.LoadColors();
                this.controller.Renderer.OnUpdate();
                this.calculatorState.UpdateCounts();
            }
        }

        private void OnSliderMouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
        }

        private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            this.UpdateSliderSetting();
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeText(1401823105), (object)this.Meter.Value);
        }

        public void SetSliderValue(double value) {
            this.Meter.Value = value;
            this.UpdateSliderSetting();
        }

        public void UpdateSliderSetting() {
            if (this.controller.Renderer == null) {
                return;
            }
            // The top slider position enables the renderer's unbounded mode. There, the scale
            // factor set below is the value for that position.
            this.controller.Renderer.IsEnabled(this.Meter.Value == this.Meter.Maximum);
            // The slider maps to speed in two linear pieces. Values 0–8 give (v+1)·10, so 0→10 and
            // 8→90. Values from 9 up give (v−8)·100, so 9→100 and 10→200. The mapping steps by 10
            // below 9 and by 100 from there.
            if (this.Meter.Value < 9d) {
                this.controller.Renderer.ScaleFactor((this.Meter.Value + 1d) * 10d);
                return;
            }
            this.controller.Renderer.ScaleFactor((this.Meter.Value - 10d + 2d) * 100d);
        }

        /// <summary>
        /// This mirrors the mapping in UpdateSliderSetting for the tooltip text. Both must change
        /// together. The content must parse as an int, or int.Parse throws. The maximum shows a
        /// translated label instead of a number.
        /// </summary>
        private void ComputeAndNotify(object sender, ContentEventArgs e) {
            int value = int.Parse(e.GetContent().ToString());
            if (value == this.Meter.Maximum) {
                e.SetContent(DocumentManager.Catalog.Translate((object)StringDecoder.DecodeText(1401823106)));
                return;
            }
            if (value < 9) {
                value = (value + 1) * 10;
            } else {
                value = (value - 10 + 2) * 100;
            }
            e.SetContent(value.ToString() + StringDecoder.DecryptString(428063101));
        }

        public void ReloadItems() {
            this.ApplyStateChanges(null, null);
        }

        private void OnReloadClick(object sender, RoutedEventArgs e) {
            this.ShowDetailAsync();
        }

        public void ShowDetailAsync() {
            // Only one refresh is queued at a time. The flag is cleared in ResetCurrentItem after
            // bounds are recalculated, so further requests are dropped until then.
            if (this.isInitialized) {
                return;
            }
            this.isInitialized = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(this.RefreshView));
        }

        private void ResetCurrentItem() {
            // The renderer must be a SurfacePlot here. Otherwise plot is null and the call throws,
            // leaving isInitialized set.
            SurfacePlot plot = (object)this.controller.Renderer as SurfacePlot;
            plot.RecalculateBounds();
            this.isInitialized = false;
        }

        private void OnRefreshClick(object sender, RoutedEventArgs e) {
            if (!this.gate.WaitOne(50)) {
                return;
            }
            this.MemoryRecallButton.IsEnabled = false;
            this.ApplyButton.IsEnabled = false;
            this.MemoryClearButton.IsEnabled = true;
            // The buttons are switched before the event is raised, so listeners see the recording
            // state while the gate is held.
            this.OnRecordingStarted(EventArgs.Empty);
            this.gate.ReleaseMutex();
        }

        private void OnSaveClick(object sender, RoutedEventArgs e) {
            if (!this.gate.WaitOne(50)) {
                return;
            }
            this.MemoryRecallButton.IsEnabled = false;
            this.ApplyButton.IsEnabled = false;
            this.MemoryClearButton.IsEnabled = true;
            this.OnReset(EventArgs.Empty);
            this.gate.ReleaseMutex();
        }
    }
}
