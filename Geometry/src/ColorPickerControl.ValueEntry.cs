/*
 * Handles typed value entry for a color picker: text typed into two boxes is converted to the
 * runtime type of a stored value and committed through ColorModelField, and the box text is then
 * rewritten from the converted result. Every commit sits between AppInfo.BeginUpdate and
 * AppInfo.EndUpdate, and each catch block also calls EndUpdate so that a failed conversion does
 * not leave the begin/end pair open. Digit keys pressed while neither box has focus are routed
 * into InfoValueBox, and the rest of the members switch panel and button visibility, accept
 * dropped DrawingDocument2 data and react to focus moves.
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
        /// Commits InfoValueBox, then moves focus on to InfoValueBox2 with its whole text selected.
        /// Convert.ChangeType throws when the text does not fit the type of pendingValue (for
        /// example "abc" against a double), so CommitPendingValue and the text rewrite are skipped
        /// and only EndUpdate runs.
        /// </summary>
        private void FocusAndSelectText()
        {
            try
            {
                AppInfo.BeginUpdate(false);
                object value = Convert.ChangeType(this.InfoValueBox.Text, this.pendingValue.GetType());
                this.ColorModelField.CommitPendingValue(value, true);
                if (value != this.pendingValue && value != null)
                {
                    this.InfoValueBox.Text = value.ToString();
                }
                AppInfo.EndUpdate(false);
                // Focus goes to the control first; InfoValueBox2 takes focus only when it is
                // visible.
                this.Focus();
                if (this.InfoValueBox2.Visibility == Visibility.Visible)
                {
                    this.InfoValueBox2.SelectionStart = 0;
                    this.InfoValueBox2.SelectionLength = this.InfoValueBox2.Text.Length;
                    this.InfoValueBox2.Focus();
                }
            }
            catch
            {
                AppInfo.EndUpdate(false);
            }
        }

        private void OnEditorKeyDown(object sender, KeyEventArgs e)
        {
            // Tab selects the whole of InfoValueBox2 so the next entry replaces it.
            if (e.Key == Key.Tab)
            {
                this.InfoValueBox2.SelectionStart = 0;
                this.InfoValueBox2.SelectionLength = this.InfoValueBox2.Text.Length;
            }

            // Parsing is skipped for keys that begin or extend a partial number (minus, zero,
            // decimal point), and for every key while the green slider is hidden.
            bool skipParse =
                e.Key == Key.Subtract ||
                e.Key == Key.NumPad0 ||
                e.Key == Key.D0 ||
                e.Key == Key.Decimal ||
                e.Key == Key.OemPeriod ||
                !this.IsGreenSliderShown;

            if (!skipParse)
            {
                // Empty text or text ending in '.' is not parsed yet: with a double target, "1."
                // would convert to 1 and the rewrite below would drop the dot the user just typed.
                if (this.InfoValueBox2.Text.Length <= 0)
                {
                    skipParse = true;
                }
                else if (this.InfoValueBox2.Text[this.InfoValueBox2.Text.Length - 1] == '.')
                {
                    skipParse = true;
                }
                else if (this.InfoValueBox2.Text[this.InfoValueBox2.Text.Length - 1] == '.')
                {
                    skipParse = true;
                }
            }

            if (!skipParse)
            {
                try
                {
                    AppInfo.BeginUpdate(false);
                    // The target type is the runtime type of currentItem, so the meaning of the
                    // text depends on what currentItem holds.
                    object value = Convert.ChangeType(this.InfoValueBox2.Text, this.currentItem.GetType());
                    // Per-key commits pass false; the Return path in RefreshTextFromValue commits
                    // the same text with true.
                    this.ColorModelField.CommitValue(value, false);
                    if (value != this.currentItem && value != null)
                    {
                        this.InfoValueBox2.Text = value.ToString();
                        // The caret jumps to the end after a rewrite, except for navigation and
                        // editing keys, so arrow keys, Delete, Backspace and Tab keep the caret
                        // where the user put it.
                        if (e.Key != Key.Left && e.Key != Key.Right && e.Key != Key.Delete && e.Key != Key.Back && e.Key != Key.Tab)
                        {
                            this.InfoValueBox2.SelectionStart = this.InfoValueBox2.Text.Length;
                            this.InfoValueBox2.SelectionLength = 0;
                        }
                    }
                    AppInfo.EndUpdate(false);
                }
                catch
                {
                    AppInfo.EndUpdate(false);
                }
            }

            // Return commits through RefreshTextFromValue, which also moves focus back to the
            // control; Escape only moves focus and commits nothing beyond the per-key step above.
            if (e.Key == Key.Return)
            {
                this.RefreshTextFromValue();
            }
            if (e.Key == Key.Escape)
            {
                this.Focus();
            }
        }

        /// <summary>
        /// Final commit for InfoValueBox2, run on Return. Focus moves to the control whether the
        /// conversion succeeds or throws.
        /// </summary>
        private void RefreshTextFromValue()
        {
            try
            {
                AppInfo.BeginUpdate(false);
                // The target type comes from currentItem, as in the per-key commit.
                object value = Convert.ChangeType(this.InfoValueBox2.Text, this.currentItem.GetType());
                this.ColorModelField.CommitValue(value, true);
                if (value != this.currentItem && value != null)
                {
                    this.InfoValueBox2.Text = value.ToString();
                }
                AppInfo.EndUpdate(false);
            }
            catch
            {
                AppInfo.EndUpdate(false);
            }
            this.Focus();
        }

        /// <summary>
        /// Starts an entry in InfoValueBox from a key pressed elsewhere in the control. It acts
        /// only while InfoValueBox is visible and neither value box has focus, so keys typed into a
        /// box are never handled twice.
        /// </summary>
        private void RouteKeyToCharacter(object sender, KeyEventArgs e)
        {
            if (this.InfoValueBox.Visibility != Visibility.Visible)
            {
                return;
            }
            if (this.InfoValueBox.IsFocused)
            {
                return;
            }
            if (this.InfoValueBox2.IsFocused)
            {
                return;
            }

            // Top-row and numpad digits map to the same character; minus, plus and decimal point
            // come only from the numpad keys. Any other key is ignored.
            switch (e.Key)
            {
                case Key.D0:
                case Key.NumPad0:
                    this.InsertCharacter('0');
                    break;
                case Key.D1:
                case Key.NumPad1:
                    this.InsertCharacter('1');
                    break;
                case Key.D2:
                case Key.NumPad2:
                    this.InsertCharacter('2');
                    break;
                case Key.D3:
                case Key.NumPad3:
                    this.InsertCharacter('3');
                    break;
                case Key.D4:
                case Key.NumPad4:
                    this.InsertCharacter('4');
                    break;
                case Key.D5:
                case Key.NumPad5:
                    this.InsertCharacter('5');
                    break;
                case Key.D6:
                case Key.NumPad6:
                    this.InsertCharacter('6');
                    break;
                case Key.D7:
                case Key.NumPad7:
                    this.InsertCharacter('7');
                    break;
                case Key.D8:
                case Key.NumPad8:
                    this.InsertCharacter('8');
                    break;
                case Key.D9:
                case Key.NumPad9:
                    this.InsertCharacter('9');
                    break;
                case Key.Subtract:
                    this.InsertCharacter('-');
                    break;
                case Key.Add:
                    this.InsertCharacter('+');
                    break;
                case Key.Decimal:
                    this.InsertCharacter('.');
                    break;
            }
        }

        /// <summary>
        /// Replaces the whole text rather than appending, then places the caret at the end so
        /// further typing extends it: NumPad5 leaves "5" with the caret at index 1.
        /// </summary>
        private void InsertCharacter(char character)
        {
            this.InfoValueBox.Text = character.ToString();
            this.InfoValueBox.Focus();
            this.InfoValueBox.SelectionStart = this.InfoValueBox.Text.Length;
            this.InfoValueBox.SelectionLength = 0;
        }

        /// <summary>
        /// Shows HueResetButton when at least one selected item qualifies. Spline, Circle, Ellipse,
        /// Polyline and Arc qualify on their own, while a Line counts only when more than one item
        /// is selected: one selected Line hides the button, two show it.
        /// </summary>
        private void UpdateListVisibility()
        {
            if (this.ColorModelField.GetDocument().GetSelectedItems().Count == 0)
            {
                this.HueResetButton.Visibility = Visibility.Collapsed;
            }
            if (this.ColorModelField.GetDocument().GetSelectedItems().Count > 0)
            {
                foreach (DrawingItem item in this.ColorModelField.GetDocument().GetSelectedItems())
                {
                    // The && binds only to the Line test, so the selection count does not affect
                    // the other kinds.
                    if ((this.ColorModelField.GetDocument().GetSelectedItems().Count > 1 && item.Transform == ElementKind.Line) ||
                        item.Transform == ElementKind.Spline ||
                        item.Transform == ElementKind.Circle ||
                        item.Transform == ElementKind.Ellipse ||
                        item.Transform == ElementKind.Polyline ||
                        item.Transform == ElementKind.Arc)
                    {
                        this.HueResetButton.Visibility = Visibility.Visible;
                        // Returning here skips UpdateSwatchVisibility; it runs only when the
                        // button ends up collapsed, including when nothing is selected.
                        return;
                    }
                }
                this.HueResetButton.Visibility = Visibility.Collapsed;
            }
            this.UpdateSwatchVisibility();
        }

        /// <summary>
        /// Turns alpha off and hides both the detail toggle and the detail panel.
        /// </summary>
        public void HidePanel()
        {
            this.IsAlphaEnabled = false;
            this.DetailToggle21.Visibility = Visibility.Collapsed;
            this.DetailPanel04.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Differs from SetLayoutExpanded only in turning alpha off and hiding DetailToggle21;
        /// neither method changes DetailPanel04.
        /// </summary>
        public void SetLayoutCollapsed()
        {
            this.IsAlphaEnabled = false;
            this.DetailToggle21.Visibility = Visibility.Collapsed;
            this.OptionButton02.Visibility = Visibility.Visible;
            this.OptionButton04.Visibility = Visibility.Visible;
            this.OptionButton03.Visibility = Visibility.Visible;
        }

        public void SetLayoutExpanded()
        {
            this.IsAlphaEnabled = true;
            this.DetailToggle21.Visibility = Visibility.Visible;
            this.OptionButton02.Visibility = Visibility.Visible;
            this.OptionButton04.Visibility = Visibility.Visible;
            this.OptionButton03.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Copy is offered only when the drag carries a DrawingDocument2, but the drag position is
        /// passed on for every drag-over.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(DrawingDocument2)))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            this.ColorModelField.UpdateDragPosition(e.GetPosition(this), true);
        }

        /// <summary>
        /// A dropped DrawingDocument2 is handed to ColorModelField; any other data is refused with
        /// None.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(DrawingDocument2)))
            {
                e.Effects = DragDropEffects.Copy;
                DrawingDocument2 document = (DrawingDocument2)e.Data.GetData(typeof(DrawingDocument2));
                this.ColorModelField.DropDocument(document);
                return;
            }
            e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// Sorts out where focus landed. Focus on anything other than the control, the five action
        /// buttons, the two value boxes, a Button, a ToggleButton or a MultiSelectTreeView triggers
        /// the beep and stops.
        /// </summary>
        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            IInputElement focused = Keyboard.FocusedElement;
            if (!this.IsFocused &&
                Keyboard.FocusedElement != this.ActionButton01 &&
                Keyboard.FocusedElement != this.ActionButton02 &&
                Keyboard.FocusedElement != this.ActionButton03 &&
                Keyboard.FocusedElement != this.ActionButton04 &&
                Keyboard.FocusedElement != this.ActionButton05 &&
                Keyboard.FocusedElement != this.InfoValueBox &&
                Keyboard.FocusedElement != this.InfoValueBox2 &&
                !(focused is Button) &&
                !(focused is ToggleButton) &&
                !(focused is MultiSelectTreeView))
            {
                Beeper.Beep(0d, 0d);
                return;
            }

            // Of the remaining targets, only a Button or ToggleButton outside the listed action
            // buttons and boxes goes on to OnToggleButtonChecked. Focus on the control itself ends
            // here, since it is neither type.
            if (!(focused is Button) && !(focused is ToggleButton))
            {
                return;
            }
            if (Keyboard.FocusedElement == this.ActionButton01 ||
                Keyboard.FocusedElement == this.ActionButton02 ||
                Keyboard.FocusedElement == this.ActionButton03 ||
                Keyboard.FocusedElement == this.ActionButton04 ||
                Keyboard.FocusedElement == this.ActionButton05 ||
                Keyboard.FocusedElement == this.InfoValueBox ||
                Keyboard.FocusedElement == this.InfoValueBox2)
            {
                return;
            }
            if (focused is MultiSelectTreeView)
            {
                return;
            }
            // The focused element is passed as the sender, not the element that raised the event.
            this.OnToggleButtonChecked(focused, e);
        }

        /// <summary>
        /// DetailPanel04, OptionToggle01 and ObjectHelper are always shown or collapsed together.
        /// </summary>
        public void SetIsOpen(bool value)
        {
            if (value)
            {
                this.DetailPanel04.Visibility = Visibility.Visible;
                this.OptionToggle01.Visibility = Visibility.Visible;
                this.ObjectHelper.Visibility = Visibility.Visible;
                return;
            }
            this.DetailPanel04.Visibility = Visibility.Collapsed;
            this.OptionToggle01.Visibility = Visibility.Collapsed;
            this.ObjectHelper.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The isInitialized flag makes repeat calls return at once, so the markup is loaded into
        /// this instance only on the first call.
        /// </summary>
        public void InitializeComponent()
        {
            if (this.isInitialized)
            {
                return;
            }
            this.isInitialized = true;
            Uri resourceLocator = new Uri(StringDecoder.DecodeString6(224053779), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }
    }
}
