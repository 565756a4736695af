/*
 * Routes mouse and keyboard input for the viewer control. On a preview mouse-down, the sender is
 * compared against the control's toggle and button fields, and each match passes a mode string to
 * SetEditorMode, unless hasError is set. On a preview key-down during a drag, the text in
 * InputTextBox is converted and handed to the view model's UpdateRotation inside a
 * BeginEdit/EndEdit bracket. A converted value that is non-null and differs from selectedItem is
 * written back into the box. Return, Tab and Escape then commit the input or pull focus back to
 * the control.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Geometry
{
    public partial class ViewerControl : System.Windows.Controls.ContentControl
    {
        /// <summary>
        /// Each check is its own if, not an else-if, and compares sender by reference. If one
        /// object were stored in several of these fields, SetEditorMode would run once per matching
        /// field, in the order written. An unmatched sender changes nothing.
        /// </summary>
        private void OnPreviewMouseDown(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // While hasError is true, the method returns at once, so no button or toggle can
            // change the editor mode.
            if (this.hasError)
            {
                return;
            }
            // From here to the end of the method, each branch maps exactly one control to one
            // fixed mode string.
            if (sender == this.buttonA1)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166440));
            }
            if (sender == this.expandToggle)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166441));
            }
            if (sender == this.applyButton)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166442));
            }
            if (sender == this.buttonA3)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166443));
            }
            if (sender == this.gridToggle)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166452));
            }
            if (sender == this.axesToggle)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166453));
            }
            if (sender == this.PrimaryToggle)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166454));
            }
            if (sender == this.SecondaryToggle)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166455));
            }
            if (sender == this.toggleE4)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166448));
            }
            if (sender == this.colorToggle)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166449));
            }
            if (sender == this.toggleE5)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166450));
            }
            if (sender == this.toggleF1)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166451));
            }
            if (sender == this.toggleE2)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166460));
            }
            if (sender == this.toggleF3)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166461));
            }
            if (sender == this.toggleF2)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166462));
            }
            if (sender == this.SelectorToggle)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166463));
            }
            if (sender == this.toggleF5)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166456));
            }
            if (sender == this.toggleF6)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166457));
            }
            if (sender == this.toggleF7)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166458));
            }
            if (sender == this.toggleF8)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166459));
            }
            if (sender == this.toggleF9)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166404));
            }
            if (sender == this.toggleG1)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166405));
            }
            if (sender == this.toggleG2)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166406));
            }
            if (sender == this.toggleG3)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166407));
            }
            if (sender == this.toggleG4)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166400));
            }
            if (sender == this.toggleG5)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166401));
            }
            if (sender == this.toggleG6)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166402));
            }
            if (sender == this.toggleG7)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166403));
            }
            if (sender == this.ModeToggle)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166412));
            }
            if (sender == this.toggleH1)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166413));
            }
            if (sender == this.toggleH2)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166414));
            }
            if (sender == this.symbolToggle)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166415));
            }
            if (sender == this.toggleH4)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166408));
            }
            if (sender == this.ViewToggle)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166409));
            }
            if (sender == this.toggleI2)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166410));
            }
            if (sender == this.toggleI3)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166411));
            }
            if (sender == this.HistoryToggle)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166420));
            }
            if (sender == this.toggleI5)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166421));
            }
            if (sender == this.toggleI6)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166422));
            }
            if (sender == this.toggleI7)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166423));
            }
            if (sender == this.toggleI8)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166416));
            }
            if (sender == this.PopupToggle)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166417));
            }
            if (sender == this.DecimalToggle)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166418));
            }
            if (sender == this.toggleC4)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166419));
            }
            if (sender == this.DropdownButton)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166428));
            }
            if (sender == this.buttonC2)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166429));
            }
            if (sender == this.buttonC3)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166430));
            }
            if (sender == this.ExpandButton)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166431));
            }
            if (sender == this.SpinDownButton)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166424));
            }
            if (sender == this.SpinUpButton)
            {
                this.SetEditorMode(StringDecoder.DecodeString5(1122166425));
            }
            // smoothingToggle is the only control whose mode string depends on state rather than
            // being fixed.
            if (sender == this.smoothingToggle)
            {
                // The view model's GetShowGrid result chooses which of the two mode strings is
                // passed on, so the same click can select different modes.
                if (this.viewModel.GetShowGrid())
                {
                    this.SetEditorMode(StringDecoder.DecodeString(1266591493));
                }
                else
                {
                    this.SetEditorMode(StringDecoder.DecodeString3(1419167733));
                }
            }
            // This branch and the ones after it take their mode strings from DecodeString3 instead
            // of DecodeString5.
            if (sender == this.toggleB4)
            {
                this.SetEditorMode(StringDecoder.DecodeString3(1419167732));
            }
            if (sender == this.toggleB5)
            {
                this.SetEditorMode(StringDecoder.DecodeString3(1419167735));
            }
            if (sender == this.toggleC1)
            {
                this.SetEditorMode(StringDecoder.DecodeString3(1419167734));
            }
            if (sender == this.toggleC2)
            {
                this.SetEditorMode(StringDecoder.DecodeString3(1419167729));
            }
            if (sender == this.buttonB1)
            {
                this.SetEditorMode(StringDecoder.DecodeString3(1419167728));
            }
        }

        /// <summary>
        /// Live conversion of InputTextBox runs only while isDragging is true and the key, as read
        /// by ViewportNode.GetKey, is none of Subtract, NumPad0, D0, Decimal or OemPeriod. The
        /// Return, Tab and Escape checks further down run on every key, dragging or not.
        /// </summary>
        private void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Each GetKey result is compared against one excluded key. If any one matches, or
            // isDragging is false, the whole conversion block is skipped.
            if (ViewportNode.GetKey(e, 685, 673) != System.Windows.Input.Key.Subtract
                && ViewportNode.GetKey(e, 128, 140) != System.Windows.Input.Key.NumPad0
                && ViewportNode.GetKey(e, 397, 385) != System.Windows.Input.Key.D0
                && ViewportNode.GetKey(e, 644, 648) != System.Windows.Input.Key.Decimal
                && ViewportNode.GetKey(e, 48, 60) != System.Windows.Input.Key.OemPeriod
                && this.isDragging)
            {
                // canConvert is true when the text is empty, or when it is non-empty and its last
                // character is not '.'. The || short-circuits on empty text, so CharAt is never
                // called with index -1. The same last character is tested twice. Worked cases: ""
                // gives true, "3." gives false, and "3.5" gives true.
                bool canConvert = RouteConnector2.GetTextLength(ImageMeasureWindow.GetText(this.InputTextBox, 327, 296), 87, 26) == 0
                    || (RouteConnector2.GetTextLength(ImageMeasureWindow.GetText(this.InputTextBox, 593, 574), 8, 69) > 0
                        && CircularArc.CharAt(ImageMeasureWindow.GetText(this.InputTextBox, 10, 101), RouteConnector2.GetTextLength(ImageMeasureWindow.GetText(this.InputTextBox, 726, 697), 495, 418) - 1, 847, 894) != '.'
                        && CircularArc.CharAt(ImageMeasureWindow.GetText(this.InputTextBox, 607, 560), RouteConnector2.GetTextLength(ImageMeasureWindow.GetText(this.InputTextBox, 848, 831), 34, 111) - 1, 194, 243) != '.');
                // When the text ends in a point, nothing below runs for this key, so ConvertValue
                // never receives it and the box is left as typed.
                if (canConvert)
                {
                    try
                    {
                        // BeginEdit and EndEdit bracket the change. If ConvertValue or UpdateRotation
                        // throws, the catch below swallows the exception and the finally still
                        // runs EndEdit.
                        AppPaths.BeginEdit(false);
                        // The text is converted using the type that HatchEntity.GetObjectType
                        // reports for selectedItem, so the conversion follows whatever item is
                        // currently selected.
                        object value = ScriptEditorWindow2.ConvertValue(ImageMeasureWindow.GetText(this.InputTextBox, 277, 378), HatchEntity.GetObjectType(this.selectedItem, 468, 478), 857, 857);
                        // UpdateRotation receives the result before the null check below, so a
                        // null conversion result is still passed to the view model.
                        this.viewModel.UpdateRotation(value, false);
                        // The != here compares object references. The box is rewritten only when
                        // conversion produced a non-null object other than selectedItem itself.
                        if (value != this.selectedItem && value != null)
                        {
                            // Replacing Text puts the converted value's ToString form into the
                            // box, which can differ from what was typed.
                            this.InputTextBox.Text = value.ToString();
                            // For Left, Right, Delete and Back, the caret is left where it ends up
                            // after Text is set. For any other key, the caret is moved to the end
                            // with nothing selected.
                            if (e.Key != System.Windows.Input.Key.Left
                                && e.Key != System.Windows.Input.Key.Right
                                && e.Key != System.Windows.Input.Key.Delete
                                && e.Key != System.Windows.Input.Key.Back)
                            {
                                // Putting the caret at Text.Length means the next typed character
                                // is appended after the rewritten value.
                                this.InputTextBox.SelectionStart = this.InputTextBox.Text.Length;
                                this.InputTextBox.SelectionLength = 0;
                            }
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        AppPaths.EndEdit(false);
                    }
                }
            }
            // Return and Tab are read straight from e.Key, not through GetKey. They call
            // InitializeInput after any conversion above has finished.
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Tab)
            {
                this.InitializeInput();
            }
            // Escape does not restore any earlier text. It only moves keyboard focus to the
            // control itself.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Focus();
            }
        }

        /// <summary>
        /// Only Tab, read through ViewportNode.GetKey, leads to InitializeInput here; every other
        /// key is ignored.
        /// </summary>
        private void OnTabKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (ViewportNode.GetKey(e, 916, 920) == System.Windows.Input.Key.Tab)
            {
                this.InitializeInput();
            }
        }
    }
}
