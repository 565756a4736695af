/*
 * Links the window's buttons, keys and mouse input to its event fields and to a shared controller
 * object. Activate and Deactivate set isActive, call ApplyVisibilityStates, and then set button
 * enabled states and border visibility, unless isDirty is true. The click handlers raise one event
 * each, through MillTool.InvokeEvent, only when that event has subscribers. The mouse handlers
 * pass the gesture to the controller unless one of seven listed controls reports focus.
 * CreateEventDelegate builds a delegate bound to this window from a handler name.
 */
namespace Geometry {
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

    public partial class CalculatorWindow : System.Windows.Controls.ContentControl, System.Windows.Markup.IComponentConnector {

        /// <summary>
        /// Sets isActive before calling ApplyVisibilityStates. When isDirty is true, the button
        /// states set by earlier calls are left unchanged. NegateButton is set here but never in
        /// Deactivate.
        /// </summary>
        public void Activate() {
            this.isActive = true;
            this.ApplyVisibilityStates();
            if (!this.isDirty) {
                this.ApplyButton.IsEnabled = true;
                this.MemoryClearButton.IsEnabled = false;
                this.NegateButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// When isDirty is true, visibility states are still applied, but the method returns before
        /// any button or border changes.
        /// </summary>
        public void Deactivate() {
            this.isActive = false;
            this.ApplyVisibilityStates();
            if (this.isDirty) {
                return;
            }
            // Both branches disable MemoryClearButton and enable MemoryRecallButton. While
            // exporting, ApplyButton stays enabled, DepthBorder collapses and SizeBorder shows,
            // both through ConicSegment.SetVisibility. The other branch assigns Visibility
            // directly with the two borders swapped.
            if (this.isExporting) {
                this.ApplyButton.IsEnabled = true;
                this.MemoryClearButton.IsEnabled = false;
                this.MemoryRecallButton.IsEnabled = true;
                ConicSegment.SetVisibility(this.DepthBorder, System.Windows.Visibility.Collapsed, 728, 699);
                ConicSegment.SetVisibility(this.SizeBorder, System.Windows.Visibility.Visible, 990, 957);
            }
            else {
                this.ApplyButton.IsEnabled = false;
                this.MemoryClearButton.IsEnabled = false;
                this.MemoryRecallButton.IsEnabled = true;
                this.DepthBorder.Visibility = System.Windows.Visibility.Visible;
                this.SizeBorder.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Each of the six handlers below raises one event field and does nothing when that field
        /// is null, meaning no handler is subscribed. The pairs are Play to dragged, Pause to
        /// dropped, Next to nextRequested, Previous to eightChanged, Shuffle to rendered, and
        /// Repeat to refreshed.
        /// </summary>
        private void OnPlayClicked(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (this.dragged != null) {
                MillTool.InvokeEvent(this.dragged, this, System.EventArgs.Empty, 977, 961);
            }
        }

        private void OnPauseClicked(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (this.dropped != null) {
                MillTool.InvokeEvent(this.dropped, this, System.EventArgs.Empty, 1023, 1007);
            }
        }

        private void OnNextClicked(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (this.nextRequested != null) {
                MillTool.InvokeEvent(this.nextRequested, this, System.EventArgs.Empty, 278, 262);
            }
        }

        private void OnPreviousClicked(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (this.eightChanged != null) {
                MillTool.InvokeEvent(this.eightChanged, this, System.EventArgs.Empty, 245, 229);
            }
        }

        private void OnShuffleClicked(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (this.rendered != null) {
                MillTool.InvokeEvent(this.rendered, this, System.EventArgs.Empty, 562, 546);
            }
        }

        private void OnRepeatClicked(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (this.refreshed != null) {
                MillTool.InvokeEvent(this.refreshed, this, System.EventArgs.Empty, 683, 699);
            }
        }

        /// <summary>
        /// Compares sender by reference against three pairs of buttons. Each button belongs to only
        /// one pair, so a click raises at most one event. closeRequested is called directly rather
        /// than through MillTool.InvokeEvent, and it is skipped when nothing is subscribed.
        /// </summary>
        private void RouteButtonClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (sender == this.EqualsButton || sender == this.ClearButton) {
                if (this.exited != null) {
                    MillTool.InvokeEvent(this.exited, this, System.EventArgs.Empty, 359, 375);
                }
            }
            if (sender == this.MinusButton || sender == this.PlusButton) {
                if (this.entered != null) {
                    MillTool.InvokeEvent(this.entered, this, System.EventArgs.Empty, 182, 166);
                }
            }
            if (sender == this.CloseButton || sender == this.ActionButton) {
                if (this.closeRequested != null) {
                    this.closeRequested(this, System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Passes every key press to the controller with no focus check.
        /// </summary>
        private void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            this.controller.OnShiftKeyDown(sender, e);
        }

        /// <summary>
        /// Passes every key release to the controller, paired with OnPreviewKeyDown.
        /// </summary>
        private void OnPreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            this.controller.OnShiftKeyUp(sender, e);
        }

        /// <summary>
        /// Starts a drag only when none of the seven controls reports focus. Five controls are
        /// tested through Point3DExtensions.IsElementFocused, and ActionButton and Meter through
        /// their IsFocused property. When any test succeeds, the controller never receives the
        /// press.
        /// </summary>
        private void OnPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (Point3DExtensions.IsElementFocused(this.EqualsButton, 465, 491)
                || Point3DExtensions.IsElementFocused(this.ClearButton, 511, 453)
                || Point3DExtensions.IsElementFocused(this.MinusButton, 764, 710)
                || Point3DExtensions.IsElementFocused(this.PlusButton, 325, 383)
                || Point3DExtensions.IsElementFocused(this.CloseButton, 113, 75)
                || this.ActionButton.IsFocused
                || this.Meter.IsFocused) {
                return;
            }
            this.controller.OnDragStarted(sender, e);
        }

        /// <summary>
        /// Uses the same seven-control guard as OnPreviewMouseDown, but ends the drag instead of
        /// starting one.
        /// </summary>
        private void RouteVolumeClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (Point3DExtensions.IsElementFocused(this.EqualsButton, 377, 323)
                || Point3DExtensions.IsElementFocused(this.ClearButton, 230, 220)
                || Point3DExtensions.IsElementFocused(this.MinusButton, 595, 617)
                || Point3DExtensions.IsElementFocused(this.PlusButton, 117, 79)
                || Point3DExtensions.IsElementFocused(this.CloseButton, 156, 166)
                || this.ActionButton.IsFocused
                || this.Meter.IsFocused) {
                return;
            }
            this.controller.OnDragEnded(sender, e);
        }

        /// <summary>
        /// Unlike the button handlers, this guard checks all seven controls through
        /// Point3DExtensions.IsElementFocused. When any of them matches, the move is reported to
        /// the controller as a drag end rather than a move.
        /// </summary>
        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
            System.Windows.Input.MouseButtonEventArgs buttonArgs;
            if (Point3DExtensions.IsElementFocused(this.EqualsButton, 268, 310)
                || Point3DExtensions.IsElementFocused(this.ClearButton, 577, 635)
                || Point3DExtensions.IsElementFocused(this.MinusButton, 641, 699)
                || Point3DExtensions.IsElementFocused(this.PlusButton, 777, 819)
                || Point3DExtensions.IsElementFocused(this.CloseButton, 523, 561)
                || Point3DExtensions.IsElementFocused(this.ActionButton, 280, 290)
                || Point3DExtensions.IsElementFocused(this.Meter, 898, 952)) {
                // OnDragEnded takes button arguments, so they are built from the move event's
                // MouseDevice with timestamp 0 and the left button.
                buttonArgs = new System.Windows.Input.MouseButtonEventArgs(e.MouseDevice, 0, System.Windows.Input.MouseButton.Left);
                this.controller.OnDragEnded(sender, buttonArgs);
                return;
            }
            this.controller.OnDragMoved(sender, e);
        }

        /// <summary>
        /// Starts a pan under the same focus guard that the drag handlers use.
        /// </summary>
        private void RouteSeekClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (Point3DExtensions.IsElementFocused(this.EqualsButton, 766, 708)
                || Point3DExtensions.IsElementFocused(this.ClearButton, 275, 297)
                || Point3DExtensions.IsElementFocused(this.MinusButton, 400, 426)
                || Point3DExtensions.IsElementFocused(this.PlusButton, 327, 381)
                || Point3DExtensions.IsElementFocused(this.CloseButton, 196, 254)
                || this.ActionButton.IsFocused
                || this.Meter.IsFocused) {
                return;
            }
            this.controller.OnPanStarted(sender, e);
        }

        /// <summary>
        /// Ends a pan under the same focus guard, paired with RouteSeekClick.
        /// </summary>
        private void RouteMuteClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (Point3DExtensions.IsElementFocused(this.EqualsButton, 469, 495)
                || Point3DExtensions.IsElementFocused(this.ClearButton, 837, 895)
                || Point3DExtensions.IsElementFocused(this.MinusButton, 825, 771)
                || Point3DExtensions.IsElementFocused(this.PlusButton, 724, 750)
                || Point3DExtensions.IsElementFocused(this.CloseButton, 152, 162)
                || this.ActionButton.IsFocused
                || this.Meter.IsFocused) {
                return;
            }
            this.controller.OnPanEnded(sender, e);
        }

        /// <summary>
        /// Returns the delegate that NativeMethods.CreateDelegateFor builds from the requested
        /// type, this window and the handler name.
        /// </summary>
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return NativeMethods.CreateDelegateFor(delegateType, this, handler, 325, 321);
        }
    }
}
