/*
 * Handles the playback side of the panel, turning clicks on its buttons into the matching playback
 * events, and sets which controls are enabled and shown from the isBusy and isBusy2 flags.
 * Keyboard input goes straight to filterModel. Mouse presses and moves go to filterModel only
 * while none of the panel's buttons or the progress indicator has focus. InitializeComponent loads
 * the panel's markup once, and CreateEventDelegate builds handlers bound to this instance by name.
 */
namespace Geometry {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using System.Windows.Media.Effects;


    public partial class FilterPanel : System.Windows.Controls.ContentControl, System.Windows.Markup.IComponentConnector
    {

        public void UpdateControlStates()
        {
            // The dirty flag is cleared before any early return, so every call marks the state as
            // handled, even when isBusy2 skips the control updates; UpdateVisibility likewise runs
            // on every call.
            isDirty = false;
            UpdateVisibility();

            // While isBusy2 is set, the enabled and visible states are left as they are.
            if (isBusy2)
            {
                return;
            }

            // In the busy state, KeyButtonOne and KeyButtonThree are enabled, ClearButton is
            // disabled, FrameBorder is collapsed and artistBorder is shown; the idle branch below
            // mostly flips these, though ClearButton stays disabled in both.
            if (isBusy == true)
            {
                ControlEnabler.SetEnabled(KeyButtonOne, true, 168,141);
                ControlEnabler.SetEnabled(ClearButton, false, 551,514);
                ControlEnabler.SetEnabled(KeyButtonThree, true, 936,909);

                ItemComparer.SetVisibility(FrameBorder, Visibility.Collapsed, 1016, 960);
                ItemComparer.SetVisibility(artistBorder, Visibility.Visible, 679, 671);

                return;
            }

            ControlEnabler.SetEnabled(KeyButtonOne, false, 190, 155);
            ClearButton.IsEnabled = false;
            KeyButtonThree.IsEnabled = true;
            FrameBorder.Visibility = Visibility.Visible;
            // Hidden, unlike Collapsed above, keeps artistBorder's layout space while idle.
            artistBorder.Visibility = Visibility.Hidden;
        }

        private void OnPlayClicked(object sender, MouseButtonEventArgs e)
        {

            // The null check skips raising when nothing is subscribed; the five handlers below
            // follow the same pattern for their own events.
            if (PlayRequested != null)
            {
                SettingsStore.RaiseEvent(PlayRequested, this, EventArgs.Empty, 434,464);
            }
        }

        private void OnPauseClicked(object sender, MouseButtonEventArgs e)
        {

            if (PauseRequested != null)
            {
                SettingsStore.RaiseEvent(PauseRequested, this, EventArgs.Empty, 457,427);
            }
        }

        private void OnStopClicked(object sender, MouseButtonEventArgs e)
        {

            if (StopRequested != null)
            {
                SettingsStore.RaiseEvent(StopRequested, this, EventArgs.Empty, 45,79);
            }
        }

        private void OnRewindClicked(object sender, MouseButtonEventArgs e)
        {

            if (RewindRequested != null)
            {
                SettingsStore.RaiseEvent(RewindRequested, this, EventArgs.Empty, 572,606);
            }
        }

        private void OnForwardClicked(object sender, MouseButtonEventArgs e)
        {

            if (ForwardRequested != null)
            {
                SettingsStore.RaiseEvent(ForwardRequested, this, EventArgs.Empty, 444,478);
            }
        }

        private void OnFullscreenClicked(object sender, MouseButtonEventArgs e)
        {

            if (FullscreenRequested != null)
            {
                SettingsStore.RaiseEvent(FullscreenRequested, this, EventArgs.Empty, 481,387);
            }
        }

        private void RouteButtonClick(object sender, MouseButtonEventArgs e)
        {
            // Each button pair maps to one event, so two different buttons can request the same
            // action; the checks are separate ifs rather than else-ifs.
            if (sender == PresetButtonTwo || sender == PresetButtonOne)
            {
                if (PreviousRequested != null)
                {
                    SettingsStore.RaiseEvent(PreviousRequested, this, EventArgs.Empty, 812,846);
                }
            }

            if (sender == PresetButtonFour || sender == stopButton)
            {
                if (NextRequested != null)
                {
                    SettingsStore.RaiseEvent(NextRequested, this, EventArgs.Empty, 855,821);
                }
            }

            if (sender == PresetButtonSix || sender == PresetButtonFive)
            {
                // Unlike the other events, CloseRequested is invoked directly instead of through
                // SettingsStore.RaiseEvent.
                if (CloseRequested != null) CloseRequested(this, EventArgs.Empty);
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            filterModel.HandleKeyDown(sender, e);
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            filterModel.HandleKeyUp(sender, e);
        }

        private void OnStartMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press is ignored while any panel button or the progress indicator has focus, so
            // that clicking a control does not also start a pan; the other mouse handlers use the
            // same guard list.
            if (SheetEntry.IsElementFocused(PresetButtonTwo, 280,348) == true) return;
            if (SheetEntry.IsElementFocused(PresetButtonOne, 546 , 614) == true) return;

            if (SheetEntry.IsElementFocused(PresetButtonFour, 965,897) == true) return;
            if (SheetEntry.IsElementFocused(stopButton, 565,625) == true) return;
            if (SheetEntry.IsElementFocused(PresetButtonSix, 553,621) == true) return;

            if (PresetButtonFive.IsFocused) return;
            if (ProgressIndicator.IsFocused) return;

            filterModel.HandlePanStart(sender, e);
        }

        private void OnSeekMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (SheetEntry.IsElementFocused(PresetButtonTwo, 394,462) == true) return;
            if (SheetEntry.IsElementFocused(PresetButtonOne, 760,700) == true) return;

            if (SheetEntry.IsElementFocused(PresetButtonFour, 639,571) == true) return;
            if (SheetEntry.IsElementFocused(stopButton, 734,666) == true) return;
            if (SheetEntry.IsElementFocused(PresetButtonSix, 75,15) == true) return;

            if (PresetButtonFive.IsFocused) return;
            if (ProgressIndicator.IsFocused) return;

            filterModel.HandlePanEnd(sender, e);
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The checks short-circuit, so the first focused control found stops the rest from
            // running.
            bool focused = SheetEntry.IsElementFocused(PresetButtonTwo, 198,130)
                || SheetEntry.IsElementFocused(PresetButtonOne, 163,231)
                || SheetEntry.IsElementFocused(PresetButtonFour, 733,665)
                || SheetEntry.IsElementFocused(stopButton, 548,608)
                || SheetEntry.IsElementFocused(PresetButtonSix, 614,546)
                || SheetEntry.IsElementFocused(PresetButtonFive, 347,287)
                || SheetEntry.IsElementFocused(ProgressIndicator, 583,515);

            if (!focused)
            {
                filterModel.HandleMouseMove(sender, e);
                return;
            }

            // When a control has focus, the move does not reach HandleMouseMove; instead a
            // left-button event with timestamp 0 is built and sent to HandlePanEnd, which ends any
            // pan in progress while the pointer is over a focused control.
            var args = new MouseButtonEventArgs
                (e.MouseDevice, 0, MouseButton.Left);
            filterModel.HandlePanEnd(sender, args);
        }
 
        private void OnLoadMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (SheetEntry.IsElementFocused(PresetButtonTwo, 1015,947) == true) return;
            if (SheetEntry.IsElementFocused(PresetButtonOne, 930,998) == true) return;

            if (SheetEntry.IsElementFocused(PresetButtonFour, 692,752) == true) return;
            if (SheetEntry.IsElementFocused(stopButton, 390,450) == true) return;
            if (SheetEntry.IsElementFocused(PresetButtonSix, 932,992) == true) return;

            if (PresetButtonFive.IsFocused) return;
            if (ProgressIndicator.IsFocused) return;

            // Right-button presses go to a separate model handler from the pan start and end
            // above.
            filterModel.HandleRightButtonDown(sender, e);
        }

        private void OnExitMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (SheetEntry.IsElementFocused(PresetButtonTwo, 127,59) == true) return;
            if (SheetEntry.IsElementFocused(PresetButtonOne, 794, 862) == true) return;

            if (SheetEntry.IsElementFocused(PresetButtonFour, 623,555) == true) return;
            if (SheetEntry.IsElementFocused(stopButton, 202,142) == true) return;
            if (SheetEntry.IsElementFocused(PresetButtonSix, 537,605) == true) return;

            if (PresetButtonFive.IsFocused) return;
            if (ProgressIndicator.IsFocused) return;

            filterModel.HandleRightButtonUp(sender, e);
        }

        /// <summary>
        /// The isComponentLoaded flag makes repeat calls return at once, and because it is set
        /// before loading, a call made while loading is in progress is skipped as well.
        /// </summary>
        public void InitializeComponent()
        {
            if (isComponentLoaded)
            {
                return;
            }
            isComponentLoaded = true;
            System.Uri resourceLocater = new System.Uri(global::Geometry.StringDecoder.ResolveString(1017064825), System.UriKind.Relative);

            global::Geometry.GraphNode.InitializeComponent(this, resourceLocater,489,427);
        }

        /// <summary>
        /// Binds the handler named by the string to this panel with the requested delegate type,
        /// and returns the result as an untyped Delegate.
        /// </summary>
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler)
        {
            return global::Geometry.TrackSurface.CreateHandler(delegateType,
this, handler,418,467);


        }
    }
}
