/*
 * Handles text entry, layout visibility, keyboard, drag-and-drop and focus for ViewerControl. Text
 * in InputTextBox or ValueTextBox is converted to the runtime type of selectedItem or cachedValue
 * and passed to viewModel as a rotation or scale. Each update runs between AppPaths.SuspendRefresh
 * and ResumeRefresh. Digit keys pressed while neither text box has focus start a new entry in
 * InputTextBox. The layout methods share the isPanelOpen flag. Focus changes either reset
 * DirectoryHelper or are forwarded to OnToggleGroupChecked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Geometry
{
    public partial class ViewerControl : ContentControl
    {
        #region --- Input ---

        /// <summary>
        /// Applies InputTextBox as a rotation with the true flag and writes the converted value
        /// back as text when it differs. Focus then moves to the control, and to a fully selected
        /// ValueTextBox when that box is visible.
        /// </summary>
        private void InitializeInput()
        {
            try
            {
                // ResumeRefresh in the finally block pairs with this call, so refresh resumes even
                // when the conversion throws.
                AppPaths.SuspendRefresh(false);
                // Conversion targets the runtime type of selectedItem; any parse or cast failure
                // jumps to the empty catch and skips the update, but the focus moves below run.
                object value = Convert.ChangeType(InputTextBox.Text, selectedItem.GetType());
                viewModel.UpdateRotation(value, true);

                if (value != selectedItem && value != null)
                    InputTextBox.Text = value.ToString();
            }
            catch
            {
            }
            finally
            {
                AppPaths.ResumeRefresh(false);
            }

            // Runs whether or not the update succeeded, so focus always leaves InputTextBox.
            this.Focus();

            if (ValueTextBox.Visibility == Visibility.Visible)
            {
                // Selecting the whole text means the next keystroke replaces the value instead of
                // appending to it.
                ValueTextBox.SelectionStart = 0;
                ValueTextBox.SelectionLength = ValueTextBox.Text.Length;
                ValueTextBox.Focus();
            }
        }

        /// <summary>
        /// Commits ValueTextBox as a scale with the true flag. HandleKeyDown calls it on Return,
        /// while live keystrokes there pass false. A failed conversion leaves the text unchanged
        /// but still moves focus away.
        /// </summary>
        private void CommitValue()
        {
            try
            {
                AppPaths.SuspendRefresh(false);
                object value = Convert.ChangeType(ValueTextBox.Text, cachedValue.GetType());
                viewModel.UpdateScale(value, true);

                if (value != cachedValue && value != null)
                    ValueTextBox.Text = value.ToString();
            }
            catch
            {
            }
            finally
            {
                AppPaths.ResumeRefresh(false);
            }

            this.Focus();
        }

        /// <summary>
        /// Replaces the whole text with the one character and puts the caret after it. Pressing 5
        /// leaves "5", and later keys typed into the now-focused box extend it.
        /// </summary>
        private void AppendCharacter(char character)
        {
            InputTextBox.Text = character.ToString();
            InputTextBox.Focus();
            InputTextBox.SelectionStart = InputTextBox.Text.Length;
            InputTextBox.SelectionLength = 0;
        }

        #endregion

        #region --- Layout ---

        /// <summary>
        /// DropdownButton becomes visible as soon as any shape is an Ellipse, Arc, Circle, Spline
        /// or Polyline, or is a Line when there is more than one shape. For example, [Line] alone
        /// collapses it, and [Line, Circle] shows it at the first shape.
        /// </summary>
        private void UpdateDropdown()
        {
            if (viewModel.Target.GetShapes().Count == 0)
                DropdownButton.Visibility = Visibility.Collapsed;

            if (viewModel.Target.GetShapes().Count > 0)
            {
                foreach (Shape2 shape in viewModel.Target.GetShapes())
                {
                    if (viewModel.Target.GetShapes().Count > 1 && shape.Layout() == ShapeKind.Line)
                    {
                        DropdownButton.Visibility = Visibility.Visible;
                        // These early returns skip UpdateButtonStates, so button states refresh
                        // only when the list is empty or no shape qualifies.
                        return;
                    }

                    if (shape.Layout() == ShapeKind.Ellipse ||
                        shape.Layout() == ShapeKind.Arc ||
                        shape.Layout() == ShapeKind.Circle ||
                        shape.Layout() == ShapeKind.Spline ||
                        shape.Layout() == ShapeKind.Polyline)
                    {
                        DropdownButton.Visibility = Visibility.Visible;
                        return;
                    }
                }

                DropdownButton.Visibility = Visibility.Collapsed;
            }

            UpdateButtonStates();
        }

        /// <summary>
        /// Unlike ShowCompactLayout, this collapses ResultPanel and leaves the expand and spin
        /// buttons as they are.
        /// </summary>
        public void HidePanel()
        {
            isPanelOpen = false;
            PopupToggle.Visibility = Visibility.Collapsed;
            ResultPanel.Visibility = Visibility.Collapsed;
        }

        public void ShowCompactLayout()
        {
            isPanelOpen = false;
            PopupToggle.Visibility = Visibility.Collapsed;
            ExpandButton.Visibility = Visibility.Visible;
            SpinUpButton.Visibility = Visibility.Visible;
            SpinDownButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Differs from ShowCompactLayout only in setting isPanelOpen and showing PopupToggle.
        /// </summary>
        public void ShowExpandedLayout()
        {
            isPanelOpen = true;
            PopupToggle.Visibility = Visibility.Visible;
            ExpandButton.Visibility = Visibility.Visible;
            SpinUpButton.Visibility = Visibility.Visible;
            SpinDownButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows or hides ResultPanel and both toggles together, without touching isPanelOpen.
        /// </summary>
        public void SetPanelExpanded(bool bExpanded)
        {
            if (bExpanded == true)
            {
                ResultPanel.Visibility = Visibility.Visible;
                PrimaryToggle.Visibility = Visibility.Visible;
                SecondaryToggle.Visibility = Visibility.Visible;
            }
            else
            {
                ResultPanel.Visibility = Visibility.Collapsed;
                PrimaryToggle.Visibility = Visibility.Collapsed;
                SecondaryToggle.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region --- Event ---

        #region KeyDown

        /// <summary>
        /// Applies ValueTextBox as a live scale with the false flag on each key. Return then
        /// commits it with true, and Escape moves focus to the control without committing.
        /// </summary>
        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                // The second assignment overrides the first, which leaves the caret at the end of
                // the text.
                ValueTextBox.SelectionStart = 0;
                ValueTextBox.SelectionStart = ValueTextBox.Text.Length;
            }

            // Keys that can leave a partial number are skipped, and so is everything when invertY
            // is false. With a floating-point cachedValue, writing "1.0" back could turn it into
            // "1".
            bool bSkip = e.Key == Key.Subtract ||
                         e.Key == Key.NumPad0 ||
                         e.Key == Key.D0 ||
                         e.Key == Key.Decimal ||
                         e.Key == Key.OemPeriod ||
                         !invertY;

            if (!bSkip)
            {
                // A trailing dot is kept as typed. Converting "3." and writing the value back
                // could drop the dot before the next digit arrives.
                bSkip = ValueTextBox.Text.Length <= 0 ||
                        ValueTextBox.Text[ValueTextBox.Text.Length - 1] == '.';
            }

            if (!bSkip)
            {
                try
                {
                    AppPaths.SuspendRefresh(false);
                    object value = Convert.ChangeType(ValueTextBox.Text, cachedValue.GetType());
                    viewModel.UpdateScale(value, false);

                    if (value != cachedValue && value != null)
                    {
                        ValueTextBox.Text = value.ToString();

                        // Navigation and editing keys keep their caret position, and any other key
                        // sends the caret to the end of the reformatted text.
                        if (e.Key != Key.Left &&
                            e.Key != Key.Right &&
                            e.Key != Key.Delete &&
                            e.Key != Key.Back &&
                            e.Key != Key.Tab)
                        {
                            ValueTextBox.SelectionStart = ValueTextBox.Text.Length;
                            ValueTextBox.SelectionLength = 0;
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    AppPaths.ResumeRefresh(false);
                }
            }

            if (e.Key == Key.Return)
                CommitValue();

            if (e.Key == Key.Escape)
                this.Focus();
        }

        /// <summary>
        /// Runs only while InputTextBox is visible and neither text box has focus, so keys already
        /// going into a box are not handled twice.
        /// </summary>
        private void HandleNumpadKey(object sender, KeyEventArgs e)
        {
            if (InputTextBox.Visibility != Visibility.Visible) return;
            if (InputTextBox.IsFocused) return;
            if (ValueTextBox.IsFocused) return;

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
                // Minus, plus and decimal are taken only from the numeric keypad, while digits
                // come from either row.
                case Key.Subtract:
                    AppendCharacter('-');
                    break;
                case Key.Add:
                    AppendCharacter('+');
                    break;
                case Key.Decimal:
                    AppendCharacter('.');
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Drag & Drop

        /// <summary>
        /// The copy effect is allowed only for Document3 data. DragSelection still receives the
        /// pointer position relative to this control on every drag-over, whatever is being dragged.
        /// </summary>
        private void HandleDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(Document3)) == true)
                e.Effects = DragDropEffects.Copy;
            else
                e.Effects = DragDropEffects.None;

            viewModel.DragSelection(e.GetPosition(this), true);
        }

        /// <summary>
        /// A dropped Document3 is passed to DuplicateSelection. Other data is refused with no
        /// effect.
        /// </summary>
        private void HandleDrop(object sender, DragEventArgs e)
        {
            Document3 pDragItem;

            if (e.Data.GetDataPresent(typeof(Document3)) == true)
            {
                e.Effects = DragDropEffects.Copy;
                pDragItem = (Document3)e.Data.GetData(typeof(Document3));
                viewModel.DuplicateSelection(pDragItem);
                return;
            }

            e.Effects = DragDropEffects.None;
        }

        #endregion

        #region Focus

        /// <summary>
        /// Focus landing anywhere outside this control, the named buttons and text boxes, buttons,
        /// toggle buttons or a MultiSelectTreeView calls DirectoryHelper.Reset(0, 0).
        /// </summary>
        private void HandleGotFocus(object sender, RoutedEventArgs e)
        {
            IInputElement focused = Keyboard.FocusedElement;

            bool bKnown = this.IsFocused ||
                          focused == OkButton ||
                          focused == CancelButton ||
                          focused == UndoButton ||
                          focused == RedoButton ||
                          focused == ClearButton ||
                          focused == InputTextBox ||
                          focused == ValueTextBox ||
                          focused is Button ||
                          focused is ToggleButton ||
                          focused is MultiSelectTreeView;

            if (!bKnown)
            {
                DirectoryHelper.Reset(0d, 0d);
                return;
            }

            // From here on, only Button or ToggleButton focus continues.
            if (!(focused is Button) && !(focused is ToggleButton))
                return;

            // The named controls return quietly, so only other buttons reach the next call. For
            // example, an unnamed ToggleButton is forwarded, while OkButton is not.
            if (focused == OkButton ||
                focused == CancelButton ||
                focused == UndoButton ||
                focused == RedoButton ||
                focused == ClearButton ||
                focused == InputTextBox ||
                focused == ValueTextBox ||
                focused is MultiSelectTreeView)
                return;

            OnToggleGroupChecked(focused, e);
        }

        #endregion

        #endregion
    }
}
