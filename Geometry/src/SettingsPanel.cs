using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Geometry
{
    public partial class SettingsPanel : ContentControl
    {
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // The resize and loading flags are set before the base layout runs, so the renderer
            // sees them when it handles the new host size.
            this.controller.SetResizing(true);
            this.controller.Model.IsLoading = true;
            base.OnRenderSizeChanged(sizeInfo);
            this.renderer.OnHostSizeChanged(sizeInfo);
        }

        private void OnEngineChanged(object sender, EventArgs e)
        {
            // The viewport is initialized only if a busy period is ending. isBusy is then cleared
            // on every call, so a second DataChanged event does not initialize it again.
            if (this.isBusy)
            {
                this.controller.GetViewport().Initialize();
                this.controller.ApplyModelState();
            }

            this.isBusy = false;
        }

        private void RefreshAsync(object sender, EventArgs e)
        {
            DispatchAction action = new DispatchAction(this.ClearHandlers);
            // The Send priority runs ClearHandlers before any other queued dispatcher work.
            // BeginInvoke still returns at once without waiting for it.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, action);
        }

        private void UpdateStatusText(object sender, EventArgs e)
        {
            ModelView captureView = (ModelView)this.controller.Model;
            bool? capture = this.ItemToggleFour.IsChecked;
            // For a bool?, GetValueOrDefault() && HasValue is true only when the value is exactly
            // true; null and false both give false. The same pattern is used for every toggle
            // below.
            captureView.IsCapturing = capture.GetValueOrDefault() && capture.HasValue;
            ModelView pauseView = (ModelView)this.controller.Model;
            bool? pause = this.ItemToggleFive.IsChecked;
            pauseView.IsPaused = pause.GetValueOrDefault() && pause.HasValue;
            // Each call adds the handlers again, so repeated status updates make OnEngineChanged
            // and RefreshAsync run once per subscription when the event fires.
            ((ModelView)this.controller.Model).DataChanged += this.OnEngineChanged;
            ((ModelView)this.controller.Model).LayoutChanged += this.RefreshAsync;

            string[] parts = new string[5];
            // ElapsedTime is read once for each field. If it changes between reads, the hours,
            // minutes and seconds can come from slightly different moments. Hours is only the
            // hours component of the span, so 26 hours shows as 2.
            TimeSpan hoursTime = ((ModelView)this.controller.Model).ElapsedTime;
            int hours = hoursTime.Hours;
            parts[0] = hours.ToString(StringDecoder.DecryptString(65597152));
            parts[1] = StringDecoder.DecodeString5(1122166645);
            TimeSpan minutesTime = ((ModelView)this.controller.Model).ElapsedTime;
            int minutes = minutesTime.Minutes;
            parts[2] = minutes.ToString(StringDecoder.DecryptString(65597152));
            parts[3] = StringDecoder.DecodeString5(1122166645);
            TimeSpan secondsTime = ((ModelView)this.controller.Model).ElapsedTime;
            int seconds = secondsTime.Seconds;
            parts[4] = seconds.ToString(StringDecoder.DecryptString(65597152));
            this.elapsedText.Text = string.Concat(parts);

            double width = ((ModelView)this.controller.Model).ModelWidth;
            this.remainingText.Text = width.ToString();
        }

        private void ToggleBusyState(object sender, RoutedEventArgs e)
        {
            // WaitOne(50) gives up after 50 ms rather than blocking the UI thread; on timeout the
            // click is undone by flipping ExpandToggle back, so the toggle never shows a state
            // that was not applied. A null (indeterminate) state stays null.
            if (!this.instanceMutex.WaitOne(50))
            {
                bool? current = this.ExpandToggle.IsChecked;
                bool? toggled;
                if (!current.HasValue)
                {
                    toggled = null;
                }
                else
                {
                    toggled = !current.GetValueOrDefault();
                }

                this.ExpandToggle.IsChecked = toggled;
                return;
            }

            // isExporting stops this handler from running again while it is already inside the
            // mutex. The mutex is released on this early return because WaitOne has already
            // succeeded.
            if (this.isExporting)
            {
                this.instanceMutex.ReleaseMutex();
                return;
            }

            this.isExporting = true;
            ToggleButton button = (ToggleButton)sender;
            if (!this.isBusy2)
            {
                ModelView view = this.controller.Model as ModelView;
                bool? isChecked = button.IsChecked;
                if (isChecked.GetValueOrDefault() && isChecked.HasValue)
                {
                    view.Model.Suspend();
                    this.isCancelled = true;
                    this.ExpandButtonOne.IsEnabled = true;
                    this.ButtonOne.IsEnabled = false;
                    this.ExpandButtonThree.IsEnabled = true;
                    this.ButtonSeven.IsEnabled = false;
                    this.LeftBorder2.Visibility = Visibility.Visible;
                    this.RightBorder.Visibility = Visibility.Collapsed;
                    this.frameCount = 0;
                    // These handlers are called with null sender and args, so they must not read
                    // either.
                    this.NoOpFirstClick(null, null);
                    this.NoOpSecondClick(null, null);
                    this.NoOpThirdClick(null, null);
                    this.RefreshFrame();
                    // RunWorkerAsync throws if the worker is already running, hence the IsBusy
                    // check.
                    if (!this.worker.IsBusy)
                    {
                        this.worker.RunWorkerAsync();
                    }
                }
                else
                {
                    // When resuming while isClosing is set, ResetControls runs first. It clears
                    // isClosing and raises PlaybackStarted before the model resumes.
                    if (this.isClosing)
                    {
                        this.ResetControls(sender, e);
                    }

                    view.Model.Resume();
                    this.isCancelled = false;
                    this.ExpandButtonOne.IsEnabled = false;
                    this.ButtonOne.IsEnabled = false;
                    this.ExpandButtonThree.IsEnabled = true;
                    this.ButtonSeven.IsEnabled = true;
                    this.LeftBorder2.Visibility = Visibility.Collapsed;
                    this.RightBorder.Visibility = Visibility.Visible;
                }
            }

            this.ShowHoverHelp(this.ExpandToggle, null);
            this.isExporting = false;
            this.instanceMutex.ReleaseMutex();
        }

        private void StartBackgroundWork(object sender, RoutedEventArgs e)
        {
            if (!this.instanceMutex.WaitOne(50))
            {
                return;
            }

            // Ignore the request when already busy, closing and not active. Every other state
            // starts or restarts the run.
            if (this.isBusy2 && this.isClosing && !this.isActive)
            {
                this.instanceMutex.ReleaseMutex();
                return;
            }

            this.isClosing = true;
            this.isActive = false;
            if (this.isBusy2)
            {
                this.ExpandButtonOne.IsEnabled = false;
                this.ButtonOne.IsEnabled = true;
                this.ActionButtonThree.IsEnabled = true;
                this.ExpandButtonThree.IsEnabled = false;
            }

            this.RefreshFrame();
            if (this.isBusy2)
            {
                this.isCancelled = true;
            }
            else
            {
                this.LeftBorder2.Visibility = Visibility.Visible;
                this.RightBorder.Visibility = Visibility.Collapsed;
            }

            // Stores the start time in milliseconds since system start. TickCount wraps after
            // about 24.9 days, so differences computed from it need unchecked arithmetic.
            this.progress = Environment.TickCount;
            if (this.isBusy2)
            {
                this.isCancelled = true;
                if (!this.worker.IsBusy)
                {
                    this.worker.RunWorkerAsync();
                }
            }

            this.OnFrameRendered(EventArgs.Empty);
            this.instanceMutex.ReleaseMutex();
        }

        private void OnWorkFinished(object sender, RoutedEventArgs e)
        {
            if (!this.instanceMutex.WaitOne(50))
            {
                return;
            }

            // The mutex only keeps these button updates from overlapping with the other handlers.
            // If it is not acquired within 50 ms the finish is dropped.
            this.ExpandButtonOne.IsEnabled = true;
            this.ButtonOne.IsEnabled = false;
            this.ExpandButtonThree.IsEnabled = true;
            this.isActive = true;
            this.OnZoomChanged(EventArgs.Empty);
            this.instanceMutex.ReleaseMutex();
        }

        private void ResetControls(object sender, RoutedEventArgs e)
        {
            this.isClosing = false;
            // ExpandButtonOne stays enabled when either a run or a cancel is pending. isCancelled
            // is cleared only while busy.
            if (this.isBusy2 || this.isCancelled)
            {
                this.ExpandButtonOne.IsEnabled = true;
            }
            else
            {
                this.ExpandButtonOne.IsEnabled = false;
            }

            this.ButtonOne.IsEnabled = false;
            this.ActionButtonThree.IsEnabled = false;
            this.isActive = false;
            if (this.isBusy2)
            {
                this.isCancelled = false;
            }

            this.OnPlaybackStarted(EventArgs.Empty);
        }

        private void OnCancelRequested(object sender, RoutedEventArgs e)
        {
            this.OnPlaybackStopped(EventArgs.Empty);
        }

        private void OnAutoStartToggled(object sender, RoutedEventArgs e)
        {
            if (this.controller.Model != null)
            {
                ViewBase view = this.controller.Model;
                bool? isChecked = this.ItemToggleFour.IsChecked;
                view.IsCapturing = isChecked.GetValueOrDefault() && isChecked.HasValue;
            }

            this.renderer.Invalidate();
            this.SaveFormValues();
        }

        private void OnAutoUpdateToggled(object sender, RoutedEventArgs e)
        {
            if (this.controller.Model != null)
            {
                ViewBase view = this.controller.Model;
                bool? isChecked = this.ItemToggleFive.IsChecked;
                view.IsPaused = isChecked.GetValueOrDefault() && isChecked.HasValue;
            }

            this.renderer.Invalidate();
            this.SaveFormValues();
        }

        private void OnNotifyToggled(object sender, RoutedEventArgs e)
        {
            if (this.controller.Model != null)
            {
                ViewBase view = this.controller.Model;
                bool? isChecked = this.ItemToggleSix.IsChecked;
                view.IsEnabled = isChecked.GetValueOrDefault() && isChecked.HasValue;
            }

            this.renderer.Invalidate();
            this.SaveFormValues();
        }

        private void OnLogToggled(object sender, RoutedEventArgs e)
        {
            if (this.controller.Model != null)
            {
                ViewBase view = this.controller.Model;
                bool? isChecked = this.colorToggle4.IsChecked;
                view.IsHitTestVisible = isChecked.GetValueOrDefault() && isChecked.HasValue;
            }

            this.renderer.Invalidate();
            this.SaveFormValues();
        }

        private void ShowDetailsWindow(object sender, RoutedEventArgs e)
        {
            GalleryWindow window = new GalleryWindow(this.renderer.GetItems());
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            // Window placement and selection are restored from stored settings, with fallbacks of
            // left/top 100, 500x300 and index 0. Manual startup location is needed so Left and Top
            // take effect.
            window.SelectedIndex = FontFactory.Api.GetInt(StringDecoder.DecodeString4(877434149), 0);
            window.Refreshed += this.OnDetailsAccepted;
            window.Closing += this.OnDetailsClosing;
            window.Left = FontFactory.Api.GetDouble(StringDecoder.ResolveString3(1195819934), 100d);
            window.Top = FontFactory.Api.GetDouble(StringDecoder.ResolveString3(1195819937), 100d);
            window.Width = FontFactory.Api.GetDouble(StringDecoder.ResolveString3(1195819936), 500d);
            window.Height = FontFactory.Api.GetDouble(StringDecoder.ResolveString3(1195819939), 300d);
            window.Show();
        }

        private void OnDetailsClosing(object sender, CancelEventArgs e)
        {
            // Only the width is saved under the same key that ShowDetailsWindow reads. Left, Top
            // and Height are written under keys resolved from other values, so the restore may not
            // read back what is saved here.
            FontFactory.Api.SetValue(StringDecoder.DecodeString5(1122166112), ((GalleryWindow)sender).Left);
            FontFactory.Api.SetValue(StringDecoder.ResolveString(1296867112), ((GalleryWindow)sender).Top);
            FontFactory.Api.SetValue(StringDecoder.ResolveString3(1195819936), ((GalleryWindow)sender).Width);
            FontFactory.Api.SetValue(StringDecoder.DecodeString(1266591489), ((GalleryWindow)sender).Height);
        }

        private void OnDetailsAccepted(object sender, EventArgs e)
        {
            // The selected index is saved even when there is no view. Priority is applied before
            // ApplyTheme and UpdateLayoutState so both of them use it.
            FontFactory.Api.SetValue(StringDecoder.ResolveString(1296867119), ((GalleryWindow)sender).SelectedIndex);
            if (this.controller.Model != null)
            {
                this.controller.Model.Priority = ((GalleryWindow)sender).SelectedIndex;
                this.controller.Model.ApplyTheme();
                this.controller.Model.UpdateLayoutState();
                this.renderer.Invalidate();
            }
        }

        private void OnEmptyMouseMove(object sender, MouseEventArgs e)
        {
        }

        private void OnSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.ApplySliderToEngine();
            FontFactory.Api.SetValue(StringDecoder.ResolveString2(2082974185), this.ItemHost.Value);
        }

        public void SetSliderValue(double value)
        {
            this.ItemHost.Value = value;
            this.ApplySliderToEngine();
        }

        public void ApplySliderToEngine()
        {
            if (this.controller.Model == null)
            {
                return;
            }

            // IsRefreshing is on only when the slider is at its maximum; exact equality is enough
            // because the value is set directly.
            this.controller.Model.IsRefreshing = this.ItemHost.Value == this.ItemHost.Maximum;
            // Slider positions below 9 map to zoom = (v + 1) * 10, so 0 gives 10 and 8 gives 90.
            // Positions from 9 upward map to (v - 8) * 100, so 9 gives 100 and 12 gives 400. The
            // result is a percentage-like factor.
            if (this.ItemHost.Value < 9.0)
            {
                this.controller.Model.Zoom = (this.ItemHost.Value + 1.0) * 10.0;
                return;
            }

            this.controller.Model.Zoom = (this.ItemHost.Value - 10.0 + 2.0) * 100.0;
        }

        private void OnProgressReported(object sender, ProgressArgs args)
        {
            // The value is parsed from its string form, so a fractional slider value such as 3.5
            // makes int.Parse throw.
            int scale = int.Parse(args.GetValue().ToString());
            // This mirrors ApplySliderToEngine: the maximum gets a localized label instead of a
            // number, and the other positions use the same two zoom formulas.
            if (scale == this.ItemHost.Maximum)
            {
                args.SetText(Localizer.ResourceLookup.GetText(StringDecoder.ResolveString2(2082974184)));
                return;
            }

            if (scale < 9)
            {
                scale = (scale + 1) * 10;
            }
            else
            {
                scale = (scale - 10 + 2) * 100;
            }

            args.SetText(scale.ToString() + StringDecoder.DecryptString(65597167));
        }

        public void RefreshView()
        {
            this.ResetControls(null, null);
        }

        private void OnRefreshClicked(object sender, RoutedEventArgs e)
        {
            this.RequestRefresh();
        }

        public void RequestRefresh()
        {
            // isInitialized works as a pending flag, so repeated clicks queue at most one
            // ReinitializeView. ClearCurrent resets the flag.
            if (this.isInitialized)
            {
                return;
            }

            this.isInitialized = true;
            DispatchAction action = new DispatchAction(this.ReinitializeView);
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, action);
        }

        private void ClearCurrent()
        {
            // The cast is unchecked: a view that is not a ModelView gives null here and throws on
            // UpdateBounds, leaving isInitialized set.
            ModelView view = this.controller.Model as ModelView;
            view.UpdateBounds();
            this.isInitialized = false;
        }

        private void OnApplyClicked(object sender, RoutedEventArgs e)
        {
            if (!this.instanceMutex.WaitOne(50))
            {
                return;
            }

            this.ExpandButtonThree.IsEnabled = false;
            this.ExpandButtonOne.IsEnabled = false;
            this.ButtonOne.IsEnabled = true;
            this.OnPageChanged(EventArgs.Empty);
            this.instanceMutex.ReleaseMutex();
        }
    }
}
