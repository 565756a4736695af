/*
 * Handles keyboard, drag-and-drop and focus input for an editing control whose two text boxes,
 * UserNameBox and EmailBox, hold typed values. Each edit converts the box text with
 * Convert.ChangeType to the runtime type of pendingValue or currentValue and hands it to Player
 * between AppPaths.BeginUpdate and EndUpdate, and every catch also calls EndUpdate.
 * OnNumPadKeyDown starts an edit in UserNameBox when a digit or sign key is pressed outside both
 * boxes. OnInputKeyDown converts EmailBox text live and commits it through CommitValue on Return.
 * The remaining handlers show or hide buttons from the scene selection and CodeChecker rules,
 * accept dropped DiagramDocument data and route focus changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace Geometry
{
    public partial class ColorPickerControl : ContentControl, IComponentConnector
    {
        /// <summary>
        /// Converts UserNameBox text to pendingValue's runtime type and passes it to
        /// Player.UpdateCamera. The != compares object references, so a newly boxed result rewrites
        /// the box in normalized form; for example "05" converted to int shows as "5". It then
        /// returns focus to the control and, if EmailBox is visible, selects all of EmailBox and
        /// focuses it.
        /// </summary>
        private void ResetInputState()
        {
            try
            {
                AppPaths.BeginUpdate(false);
                object value = Convert.ChangeType(UserNameBox.Text, pendingValue.GetType());
                Player.UpdateCamera(value, true);
                if (value != pendingValue && value != null)
                {
                    UserNameBox.Text = value.ToString();
                }
                AppPaths.EndUpdate(false);
                Focus();
                if (EmailBox.Visibility == Visibility.Visible)
                {
                    EmailBox.SelectionStart = 0;
                    EmailBox.SelectionLength = EmailBox.Text.Length;
                    EmailBox.Focus();
                }
            }
            catch
            {
                // A failed conversion, such as "abc" to int, only closes the update here, so focus
                // and the EmailBox selection are left unchanged.
                AppPaths.EndUpdate(false);
            }
        }

        private void OnInputKeyDown(object sender, KeyEventArgs e)
        {
            // Tab selects the whole EmailBox text but still falls through to the live conversion
            // below.
            if (e.Key == Key.Tab)
            {
                EmailBox.SelectionStart = 0;
                EmailBox.SelectionLength = EmailBox.Text.Length;
            }

            // Minus, zero, decimal and period keys skip live conversion, as does any key when
            // canEdit is false. For a double, converting "1.0" would give 1 and rewrite the box as
            // "1", so skipping D0 keeps "1.0" while the user goes on to type "1.05".
            bool convert = e.Key != Key.Subtract
                && e.Key != Key.NumPad0
                && e.Key != Key.D0
                && e.Key != Key.Decimal
                && e.Key != Key.OemPeriod
                && canEdit;
            if (convert)
            {
                // Conversion also needs a non-empty EmailBox whose last character is not a period.
                // This keeps a trailing decimal point while the fraction is still being typed.
                convert = EmailBox.Text.Length > 0 && EmailBox.Text[EmailBox.Text.Length - 1] != '.';
            }

            if (convert)
            {
                try
                {
                    // BeginUpdate and EndUpdate bracket the change. If ChangeType or UpdateOverlay
                    // throws, the catch swallows the exception and still closes the update.
                    AppPaths.BeginUpdate(false);
                    object value = Convert.ChangeType(EmailBox.Text, currentValue.GetType());
                    // The live update passes false, while CommitValue passes true for the same
                    // value.
                    Player.UpdateOverlay(value, false);
                    if (value != currentValue && value != null)
                    {
                        EmailBox.Text = value.ToString();
                        // For typing keys the caret is put at the end of the rewritten text.
                        // Arrow, Delete, Backspace and Tab keys leave the selection as the text
                        // assignment left it.
                        if (e.Key != Key.Left
                            && e.Key != Key.Right
                            && e.Key != Key.Delete
                            && e.Key != Key.Back
                            && e.Key != Key.Tab)
                        {
                            EmailBox.SelectionStart = EmailBox.Text.Length;
                            EmailBox.SelectionLength = 0;
                        }
                    }
                    AppPaths.EndUpdate(false);
                }
                catch
                {
                    AppPaths.EndUpdate(false);
                }
            }

            // Return is not excluded above, so the value can reach UpdateOverlay twice: once from
            // the live block with false, then from CommitValue with true. Escape only moves focus
            // back to the control, without committing.
            if (e.Key == Key.Return)
            {
                CommitValue();
            }
            if (e.Key == Key.Escape)
            {
                Focus();
            }
        }

        /// <summary>
        /// Converts the EmailBox text to the runtime type of currentValue, so the result has the
        /// same type as the value being edited. If currentValue is null, GetType throws and the
        /// catch skips the update, but focus still moves away.
        /// </summary>
        private void CommitValue()
        {
            try
            {
                AppPaths.BeginUpdate(false);
                object value = Convert.ChangeType(EmailBox.Text, currentValue.GetType());
                Player.UpdateOverlay(value, true);
                if (value != currentValue && value != null)
                {
                    EmailBox.Text = value.ToString();
                }
                AppPaths.EndUpdate(false);
            }
            catch
            {
                AppPaths.EndUpdate(false);
            }
            Focus();
        }

        /// <summary>
        /// Acts only while UserNameBox is visible and neither text box has focus, so keys typed
        /// inside a box are never intercepted here.
        /// </summary>
        private void OnNumPadKeyDown(object sender, KeyEventArgs e)
        {
            if (UserNameBox.Visibility != Visibility.Visible)
            {
                return;
            }
            if (UserNameBox.IsFocused)
            {
                return;
            }
            if (EmailBox.IsFocused)
            {
                return;
            }

            // Top-row and numeric-pad digits map to the same character. Minus, plus and the
            // decimal point come only from numeric-pad keys, and all other keys are ignored.
            switch (e.Key)
            {
                case Key.D0:
                case Key.NumPad0:
                    AppendCharacter('0');
                    break;
                case Key.D1:
                case Key.NumPad1:
                    AppendCharacter('1');
                    break;
                case Key.D2:
                case Key.NumPad2:
                    AppendCharacter('2');
                    break;
                case Key.D3:
                case Key.NumPad3:
                    AppendCharacter('3');
                    break;
                case Key.D4:
                case Key.NumPad4:
                    AppendCharacter('4');
                    break;
                case Key.D5:
                case Key.NumPad5:
                    AppendCharacter('5');
                    break;
                case Key.D6:
                case Key.NumPad6:
                    AppendCharacter('6');
                    break;
                case Key.D7:
                case Key.NumPad7:
                    AppendCharacter('7');
                    break;
                case Key.D8:
                case Key.NumPad8:
                    AppendCharacter('8');
                    break;
                case Key.D9:
                case Key.NumPad9:
                    AppendCharacter('9');
                    break;
                case Key.Subtract:
                    AppendCharacter('-');
                    break;
                case Key.Add:
                    AppendCharacter('+');
                    break;
                case Key.Decimal:
                    AppendCharacter('.');
                    break;
            }
        }

        /// <summary>
        /// Replaces the entire UserNameBox text with the one character rather than adding to it. It
        /// then focuses the box with the caret after that character, so pressing NumPad5 leaves "5"
        /// with the caret at 1 and the next keystrokes continue in the box.
        /// </summary>
        private void AppendCharacter(char character)
        {
            UserNameBox.Text = character.ToString();
            UserNameBox.Focus();
            UserNameBox.SelectionStart = UserNameBox.Text.Length;
            UserNameBox.SelectionLength = 0;
        }

        /// <summary>
        /// PrevButton is shown when any selected node is a Polyline, Circle, Ellipse, Text or Arc,
        /// or is a Line while more than one node is selected. One selected Line hides it, while two
        /// selected Lines show it.
        /// </summary>
        private void UpdateButtonVisibility()
        {
            if (Player.GetSceneNode().GetSelectedNodes().Count == 0)
            {
                PrevButton.Visibility = Visibility.Collapsed;
            }

            if (Player.GetSceneNode().GetSelectedNodes().Count > 0)
            {
                foreach (PathNode node in Player.GetSceneNode().GetSelectedNodes())
                {
                    ElementKind kind = node.GetAnchor();
                    if ((kind == ElementKind.Line && Player.GetSceneNode().GetSelectedNodes().Count > 1)
                        || kind == ElementKind.Polyline
                        || kind == ElementKind.Circle
                        || kind == ElementKind.Ellipse
                        || kind == ElementKind.Text
                        || kind == ElementKind.Arc)
                    {
                        PrevButton.Visibility = Visibility.Visible;
                        // Returning here skips UpdateControlVisibility2, so that call only runs
                        // when PrevButton ends up collapsed.
                        return;
                    }
                }
                PrevButton.Visibility = Visibility.Collapsed;
            }

            UpdateControlVisibility2();
        }

        /// <summary>
        /// The three CodeChecker rules are applied in order, so later rules override earlier ones.
        /// Nothing here makes FirstToggle, PlayToggle or ControlPanel visible again.
        /// </summary>
        public void RefreshLayout2()
        {
            if (CodeChecker.Instance.ValidateRuleSixteen())
            {
                hasPendingRedraw = false;
                hexToggle.Visibility = Visibility.Collapsed;
            }
            else
            {
                FirstToggle.Visibility = Visibility.Collapsed;
                PlayToggle.Visibility = Visibility.Collapsed;
                ControlPanel.Visibility = Visibility.Collapsed;
            }

            // Sets hasPendingRedraw and shows hexToggle unless isExpanded is true.
            if (CodeChecker.Instance.ValidateRuleEighteen())
            {
                hasPendingRedraw = true;
                if (!isExpanded)
                {
                    hexToggle.Visibility = Visibility.Visible;
                }
            }

            // Checked last, so when this rule holds, hexToggle and ControlPanel stay hidden
            // whatever the earlier rules set.
            if (CodeChecker.Instance.ValidateRuleSeventeen())
            {
                hexToggle.Visibility = Visibility.Collapsed;
                ControlPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only DiagramDocument data gets the Copy effect, but the pointer position goes to
        /// Player.HandleMouseMove on every drag-over, whatever the data type.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(DiagramDocument)))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            Player.HandleMouseMove(e.GetPosition(this), true);
        }

        /// <summary>
        /// Rejects drops without a DiagramDocument; otherwise Player is rebuilt from the dropped
        /// document.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(DiagramDocument)))
            {
                e.Effects = DragDropEffects.None;
                return;
            }
            e.Effects = DragDropEffects.Copy;
            DiagramDocument document = (DiagramDocument)e.Data.GetData(typeof(DiagramDocument));
            Player.Rebuild(document);
        }

        private void OnControlGotFocus(object sender, RoutedEventArgs e)
        {
            IInputElement focused = Keyboard.FocusedElement;

            // Counts as handled when the control itself, one of its named buttons or text boxes,
            // or any Button, ToggleButton or MultiSelectTreeView holds keyboard focus.
            bool handled = IsFocused
                || focused == NextButton2
                || focused == PrevButton2
                || focused == RepeatButton
                || focused == ShuffleButton
                || focused == MuteButton
                || focused == UserNameBox
                || focused == EmailBox
                || focused is Button
                || focused is ToggleButton
                || focused is MultiSelectTreeView;
            if (!handled)
            {
                // Focus moved somewhere outside these elements, so the offset is reset to the
                // origin.
                Bootstrap.SetOffset(0d, 0d);
                return;
            }

            if (!(focused is Button) && !(focused is ToggleButton))
            {
                return;
            }

            // The control's own named buttons are excluded, so only other Button and ToggleButton
            // elements reach OnToggleGroupClick.
            if (focused == NextButton2
                || focused == PrevButton2
                || focused == RepeatButton
                || focused == ShuffleButton
                || focused == MuteButton
                || focused == UserNameBox
                || focused == EmailBox
                || focused is MultiSelectTreeView)
            {
                return;
            }

            OnToggleGroupClick(focused, e);
        }
    }
}
