/*
 * Keeps the panel's layout in step with edit requests: ApplyEditorState reads the flags on each
 * EditRequestArgs and toggles the panels, action buttons, value boxes and IsEnabled to match.
 * LockControls and the end of OnSelectionChanged act as a pair: the first turns off
 * ColorModelField readiness and the two borders, and the second turns them back on. SwitchMode
 * resets the action area and then shows a translated label or collapses the area. The handlers
 * share the fields isBusy, isClosing, isInteractive, isDropOpen, invertY, pendingValue and
 * currentItem, and isBusy alone decides IsEnabled in most paths.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Geometry
{
    public partial class ColorPickerControl : ContentControl, IComponentConnector
    {
        /// <summary>
        /// The flags are tested in a fixed priority order, so only the first matching branch runs.
        /// For example, args with both IsCaretMoved and IsCancelled set only make isClosing true.
        /// </summary>
        private void ApplyEditorState(object sender, EditRequestArgs args)
        {
            // Caret moves and line breaks only record isClosing and return before
            // UpdateSwatchVisibility. That value is read later to decide whether ViewModelHost
            // gets hidden.
            if (args.IsCaretMoved)
            {
                isClosing = true;
                return;
            }
            if (args.IsLineBreak)
            {
                isClosing = false;
                return;
            }

            if (args.IsPreview)
            {
                Focus();
            }
            else if (args.IsCancelled)
            {
                // With a range, its status is applied first. Without one, the details panel is
                // reset instead. Both paths then refresh the list, its visibility and validation
                // in the same order.
                if (args.Range != null)
                {
                    ApplyItemStatus(args.Range);
                    RefreshItemList();
                    UpdateListVisibility();
                    ValidateItem(args.Range);
                }
                else
                {
                    ResetDetailsPanel();
                    RefreshItemList();
                    UpdateListVisibility();
                    ValidateItem(null);
                }
                RefreshSummaryText();
            }
            else if (!args.IsRequested)
            {
                IsEnabled = !isBusy;
                if (args.IsHandled)
                    ColorModelField.Reset();
                if (!isBusy)
                    OnPlaybackStopped();

                // In the not-requested path, KeepUndo shows the waiting layout and hands Message
                // to ShowWaitMessage, which also locks the controls.
                if (args.KeepUndo)
                {
                    InfoBorder.Visibility = Visibility.Collapsed;
                    ContentGrid.Visibility = Visibility.Visible;
                    InfoBorder2.Visibility = Visibility.Visible;
                    ShowWaitMessage(args.Message);
                }
                else
                {
                    UpdateSectionVisibility();
                    ResetDetailsPanel();
                    // ViewModelHost stays visible when the last caret move left isClosing true.
                    if (!isClosing)
                        ViewModelHost.Visibility = Visibility.Collapsed;
                }
            }
            else if (args.IsSuccess)
            {
                if (!isInteractive)
                {
                    ContentGrid.Visibility = Visibility.Collapsed;
                    ColorModelField.SetShowGrid(true);
                }
                if (ViewModelHost.Visibility != Visibility.Visible)
                    ViewModelHost.Visibility = Visibility.Visible;
                ViewModelHost.SetText(args.Message);
                // If isInteractive is false and ActionButton04 is collapsed, the control is
                // disabled even when isBusy is false.
                IsEnabled = (isInteractive || ActionButton04.Visibility == Visibility.Visible) && !isBusy;
                // The message text is set before DoEvents and OnPlaybackStarted run, the same
                // order ShowWaitMessage uses.
                ThreadHelper.DoEvents();
                OnPlaybackStarted();
            }
            else if (args.KeepUndo)
            {
                // For a requested but unsuccessful KeepUndo, ActionButton04 is the only action
                // button left visible. With no message, the controls are locked without showing
                // ViewModelHost.
                InfoBorder.Visibility = Visibility.Collapsed;
                ActionButton04.Visibility = Visibility.Visible;
                ActionButton01.Visibility = Visibility.Collapsed;
                ActionButton02.Visibility = Visibility.Collapsed;
                ActionButton03.Visibility = Visibility.Collapsed;
                ActionButton05.Visibility = Visibility.Collapsed;
                InfoBorder2.Visibility = Visibility.Visible;
                ContentGrid.Visibility = Visibility.Visible;
                if (args.Message != null)
                    ShowWaitMessage(args.Message);
                else
                    LockControls();
            }
            else
            {
                BeginUpdate();
                IsEnabled = !isBusy;
                // Each action button follows one flag, except that ClearsSelection drives both
                // ActionButton01 and ActionButton02.
                ActionButton01.Visibility = args.ClearsSelection ? Visibility.Visible : Visibility.Collapsed;
                ActionButton02.Visibility = args.ClearsSelection ? Visibility.Visible : Visibility.Collapsed;
                ActionButton03.Visibility = args.IsRefresh ? Visibility.Visible : Visibility.Collapsed;
                ActionButton04.Visibility = args.KeepUndo ? Visibility.Visible : Visibility.Collapsed;
                ActionButton05.Visibility = args.ForceRedraw ? Visibility.Visible : Visibility.Collapsed;

                // InfoBorder2 is shown exactly when at least one action button is visible.
                bool showActions = args.ClearsSelection || args.IsRefresh || args.KeepUndo || args.ForceRedraw;
                InfoBorder2.Visibility = showActions ? Visibility.Visible : Visibility.Collapsed;
                InfoLabelText.Text = args.Text;
                InfoLabelText.Visibility = Visibility.Visible;
                ContentGrid.Visibility = Visibility.Visible;

                // The value box only appears for a non-null Tag, which is also kept in
                // pendingValue with invertY set. A null Tag just hides the box and leaves
                // pendingValue as it was.
                if (args.Tag != null)
                {
                    InfoValueBox.Text = FormatValue(args.Tag);
                    InfoValueBox.Visibility = Visibility.Visible;
                    invertY = true;
                    pendingValue = args.Tag;
                }
                else
                {
                    InfoValueBox.Visibility = Visibility.Collapsed;
                }

                // Source works the same way: it is kept in currentItem, and its label goes into
                // errorText.
                if (args.Source != null)
                {
                    InfoValueBox2.Text = FormatValue(args.Source);
                    InfoValueBox2.Visibility = Visibility.Visible;
                    errorText.Text = args.Label;
                    errorText.Visibility = Visibility.Visible;
                    IsGreenSliderShown = true;
                    currentItem = args.Source;
                }
                else
                {
                    errorText.Visibility = Visibility.Collapsed;
                    InfoValueBox2.Visibility = Visibility.Collapsed;
                }

                ColorModelField.SetShowGrid(false);
            }

            // Every branch reaches this line except the two early returns for caret moves and line
            // breaks.
            UpdateSwatchVisibility();
        }

        private void ShowWaitMessage(string message)
        {
            // If the message equals the decoded string, ViewModelHost is neither shown nor
            // updated, but the controls are still locked.
            if (message != StringDecoder.DecodeString5(1434660460))
            {
                ViewModelHost.Visibility = Visibility.Visible;
                ViewModelHost.SetText(message);
                ThreadHelper.DoEvents();
                OnPlaybackStarted();
            }
            LockControls();
        }

        /// <summary>
        /// Undone by the end of OnSelectionChanged, which sets SetIsReady(true) and re-enables both
        /// borders.
        /// </summary>
        private void LockControls()
        {
            IsEnabled = !isBusy;
            // This method and OnSelectionChanged check ColorModelField for null, while the click
            // handlers call it directly.
            if (ColorModelField != null)
                ColorModelField.SetIsReady(false);
            HoverBorder.IsEnabled = false;
            OverlayBorder.IsEnabled = false;
        }

        /// <summary>
        /// The value must be non-null, because it falls through to value.ToString(). Both callers
        /// check for null first. Only double, int and float use Tolerances.NumberFormat, and any
        /// other value uses ToString().
        /// </summary>
        private static string FormatValue(object value)
        {
            if (Converter.IsNumeric(value))
            {
                if (value is double)
                    return ((double)value).ToString(Tolerances.NumberFormat);
                if (value is int)
                    return ((int)value).ToString(Tolerances.NumberFormat);
                if (value is float)
                    return ((float)value).ToString(Tolerances.NumberFormat);
            }
            return value.ToString();
        }

        private void OnBrowseClick(object sender, RoutedEventArgs e)
        {
            ColorModelField.HandleStateChange();
        }

        private void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            // Each visible value box gets its own refresh step, and then ExecutePipeline runs in
            // every case.
            if (InfoValueBox.Visibility == Visibility.Visible)
                FocusAndSelectText();
            if (InfoValueBox2.Visibility == Visibility.Visible)
                RefreshTextFromValue();
            RefreshPresenter();
        }

        private void RefreshPresenter()
        {
            ColorModelField.ExecutePipeline();
        }

        private void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (ColorModelField != null)
            {
                // The depth shape is taken before RouteCommand runs and activated after it. Every
                // shape returned by IsOverLimit is then activated as well.
                Shape3D active = null;
                if (ColorModelField.GetBorderBrush() != null && ColorModelField.GetBorderBrush().GetDepth() != null)
                    active = ColorModelField.GetBorderBrush().GetDepth();

                ColorModelField.RouteCommand();
                if (active != null)
                    active.Activate();

                // GetBorderBrush is called here with the same null check used above.
                if (ColorModelField.GetBorderBrush() != null)
                    foreach (Shape3D shape in ColorModelField.GetBorderBrush().IsOverLimit())
                        shape.Activate();

                ColorModelField.SetIsReady(true);
                HoverBorder.IsEnabled = true;
                OverlayBorder.IsEnabled = true;
            }
            // OnViewChanged runs even when ColorModelField is null.
            OnViewChanged();
        }

        private void OnMouseDown2(object sender, MouseButtonEventArgs e)
        {
            // A mouse press reuses the selection handler with a new, empty RoutedEventArgs.
            OnSelectionChanged(sender, new RoutedEventArgs());
        }

        private void OnExpandClick(object sender, RoutedEventArgs e)
        {
            ColorModelField.DispatchCommand();
        }

        private void SwitchMode(string mode)
        {
            // When the KeepUndo layout is fully shown, meaning ContentGrid, InfoBorder2 and
            // ActionButton04 are all visible, the method leaves it unchanged.
            if (ContentGrid.Visibility == Visibility.Visible
                && InfoBorder2.Visibility == Visibility.Visible
                && ActionButton04.Visibility == Visibility.Visible)
                return;

            invertY = false;
            IsRedSliderShown = true;
            ActionButton01.Visibility = Visibility.Collapsed;
            ActionButton03.Visibility = Visibility.Collapsed;
            ActionButton04.Visibility = Visibility.Collapsed;
            ActionButton05.Visibility = Visibility.Collapsed;
            InfoBorder2.Visibility = Visibility.Collapsed;
            InfoValueBox.Visibility = Visibility.Collapsed;

            // A non-null mode that differs from the decoded string is translated and shown as the
            // label. Null, or that string, falls through to the collapse path.
            if (mode != null && mode != StringDecoder.DecodeString2(1906432652))
            {
                InfoLabelText.Text = Localizer.Creator.Translate((object)mode);
                InfoLabelText.Visibility = Visibility.Visible;
                ContentGrid.Visibility = Visibility.Visible;
                return;
            }

            // The collapse is skipped while isDropOpen is set.
            if (!IsRedSliderShown || isDropOpen)
                return;

            InfoLabelText.Visibility = Visibility.Collapsed;
            ContentGrid.Visibility = Visibility.Collapsed;
            IsRedSliderShown = false;
            ColorModelField.SetShowGrid(true);
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving with the mouse collapses the label and grid through SwitchMode(null), unless
            // the drop is open.
            if (!isDropOpen)
                SwitchMode(null);
        }
    }
}
