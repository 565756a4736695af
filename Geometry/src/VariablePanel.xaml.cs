/*
 * Code-behind handlers for a content control that reports hover help and turns typed text into a
 * value. OnControlMouseEnter compares the hovered sender against the control's named buttons,
 * toggles and panels, and sends the matching decoded text to ShowStatusText. OnValueKeyUp converts
 * UserNameBox's text to the type taken from pendingValue and hands the result to Player.SetValue.
 * It does this between AppPaths.BeginUpdate and EndUpdate, then writes the converted value back
 * into the box. OnValueKeyUp and OnValueKeyDown both call ResetInputState when editing ends.
 */
using System;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows;

namespace Geometry
{
    public partial class ColorPickerControl : System.Windows.Controls.ContentControl, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Each sender test is a separate if statement rather than an else chain. A sender that
        /// matches no named element shows no status text.
        /// </summary>
        private void OnControlMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // While isLayoutPending is set, hovering shows nothing at all.
            if (isLayoutPending) return;
            if (sender == openButton) ShowStatusText(StringDecoder.DecryptString4(1188681364));
            if (sender == PlayToggle2) ShowStatusText(StringDecoder.DecryptString4(1188681367));
            if (sender == saveButton) ShowStatusText(StringDecoder.DecryptString4(1188681366));
            if (sender == StopButton) ShowStatusText(StringDecoder.DecryptString4(1188681353));
            if (sender == MuteToggle) ShowStatusText(StringDecoder.DecryptString4(1188681352));
            if (sender == LoopToggle) ShowStatusText(StringDecoder.DecryptString4(1188681355));
            if (sender == FirstToggle) ShowStatusText(StringDecoder.DecryptString4(1188681354));
            if (sender == PlayToggle) ShowStatusText(StringDecoder.DecryptString4(1188681357));
            if (sender == FullscreenToggle2) ShowStatusText(StringDecoder.DecryptString4(1188681356));
            if (sender == alphaToggle) ShowStatusText(StringDecoder.DecryptString4(1188681359));
            if (sender == legendFifthToggle) ShowStatusText(StringDecoder.DecryptString4(1188681358));
            if (sender == CaptionToggle) ShowStatusText(StringDecoder.DecryptString4(1188681345));
            if (sender == FullscreenToggle) ShowStatusText(StringDecoder.DecryptString4(1188681344));
            if (sender == group1Toggle3) ShowStatusText(StringDecoder.DecryptString4(1188681347));
            if (sender == QualityToggle) ShowStatusText(StringDecoder.DecryptString4(1188681346));
            if (sender == LoopToggle2) ShowStatusText(StringDecoder.DecryptString4(1188681349));
            if (sender == group1Toggle5) ShowStatusText(StringDecoder.DecryptString4(1188681348));
            if (sender == group1Toggle6) ShowStatusText(StringDecoder.DecryptString4(1188681351));
            if (sender == group1Toggle7) ShowStatusText(StringDecoder.DecryptString4(1188681350));
            if (sender == group1Toggle8) ShowStatusText(StringDecoder.DecryptString4(1188681401));
            if (sender == group1Toggle9) ShowStatusText(StringDecoder.DecryptString4(1188681400));
            if (sender == SpeedToggle) ShowStatusText(StringDecoder.DecryptString4(1188681403));
            if (sender == SubtitleToggle) ShowStatusText(StringDecoder.DecryptString4(1188681402));
            if (sender == overlayToggleA3) ShowStatusText(StringDecoder.DecryptString4(1188681405));
            if (sender == overlayToggleA4) ShowStatusText(StringDecoder.DecryptString4(1188681404));
            if (sender == overlayToggleA5) ShowStatusText(StringDecoder.DecryptString4(1188681407));
            if (sender == AudioToggle) ShowStatusText(StringDecoder.DecryptString4(1188681406));
            if (sender == overlayToggleA7) ShowStatusText(StringDecoder.DecryptString4(1188681393));
            if (sender == overlayToggleA8) ShowStatusText(StringDecoder.DecryptString4(1188681392));
            if (sender == overlayToggleB1) ShowStatusText(StringDecoder.DecryptString4(1188681395));
            if (sender == overlayToggleB2) ShowStatusText(StringDecoder.DecryptString4(1188681394));
            if (sender == overlayToggleB3) ShowStatusText(StringDecoder.DecryptString4(1188681397));
            if (sender == ThirdToggle) ShowStatusText(StringDecoder.DecryptString4(1188681396));
            if (sender == overlayToggleC1) ShowStatusText(StringDecoder.DecryptString4(1188681399));
            if (sender == hueToggle) ShowStatusText(StringDecoder.DecryptString4(1188681398));
            if (sender == overlayToggleC3) ShowStatusText(StringDecoder.DecryptString4(1188681385));
            if (sender == overlayToggleC4) ShowStatusText(StringDecoder.DecryptString4(1188681387));
            if (sender == overlayToggleC5) ShowStatusText(StringDecoder.DecryptString4(1188681386));
            if (sender == hsvToggle) ShowStatusText(StringDecoder.DecryptString4(1188681389));
            if (sender == overlayToggleC7) ShowStatusText(StringDecoder.DecryptString4(1188681388));
            if (sender == hslToggle) ShowStatusText(StringDecoder.DecryptString4(1188681391));
            if (sender == hexToggle) ShowStatusText(StringDecoder.DecryptString4(1188681390));
            if (sender == DetailsPanel) ShowStatusText(StringDecoder.DecryptString4(1188681377));
            if (sender == DetailsBorder) ShowStatusText(StringDecoder.DecryptString4(1188681376));
            if (sender == PrevButton) ShowStatusText(StringDecoder.DecryptString4(1188681379));
            if (sender == SettingsPanel) ShowStatusText(StringDecoder.DecryptString4(1188681381));
            if (sender == SettingsBorder) ShowStatusText(StringDecoder.DecryptString4(1188681380));
            if (sender == buttonEight) ShowStatusText(StringDecoder.DecryptString4(1188681383));
            if (sender == zoomOutButton) ShowStatusText(StringDecoder.DecryptString4(1188681382));
            if (sender == buttonNine) ShowStatusText(StringDecoder.DecryptString4(1188681049));
            // Only the AutoPlayToggle text depends on runtime state. Player.IsAlternateMode()
            // picks which of two decoded strings is shown.
            if (sender == AutoPlayToggle) ShowStatusText(Player.IsAlternateMode() ? StringDecoder.DecodeString(1390533561) : StringDecoder.DecodeString2(417595769));
            // The remaining toggles and NextButton take their text from DecodeString2 rather than
            // DecryptString4.
            if (sender == panToggle) ShowStatusText(StringDecoder.DecodeString2(417595768));
            if (sender == rotateToggle) ShowStatusText(StringDecoder.DecodeString2(417595771));
            if (sender == selectToggle) ShowStatusText(StringDecoder.DecodeString2(417595773));
            if (sender == moveToggle) ShowStatusText(StringDecoder.DecodeString2(417595772));
            if (sender == NextButton) ShowStatusText(StringDecoder.DecodeString2(417595775));
        }

        /// <summary>
        /// Conversion runs only while isCommitting is true. It is skipped for a minus, either zero
        /// key, or either decimal key, and when the text ends in '.'. Typing "2." therefore leaves
        /// the box as typed until a later key is released.
        /// </summary>
        private void OnValueKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Subtract && e.Key != System.Windows.Input.Key.NumPad0
                && e.Key != System.Windows.Input.Key.D0
                && e.Key != System.Windows.Input.Key.Decimal && e.Key != System.Windows.Input.Key.OemPeriod
                && isCommitting
                && (UserNameBox.Text.Length == 0 || UserNameBox.Text[UserNameBox.Text.Length - 1] != '.'))
            {

                // Any exception from the conversion or from Player.SetValue is caught and
                // discarded. The box then keeps the text the user typed.
                try
                {
                    // BeginUpdate is paired with the EndUpdate in the finally block, so the update
                    // is closed even when conversion throws.
                    AppPaths.BeginUpdate(false);
                    // The target type comes from pendingValue through MillTool.GetObjectType, so
                    // the text is converted to match the pending value's kind.
                    object number = DigitChecker.ConvertValue(UserNameBox.Text, MillTool.GetObjectType(pendingValue, 272, 256), 859, 839);
                    // The value is passed to the player before the text box is touched. The
                    // write-back below does not change what was applied.
                    Player.SetValue(number, false);
                    // The box is rewritten only when conversion returns a non-null object other
                    // than the reference held in pendingValue.
                    if (number != this.pendingValue && number != null)
                    {
                        // The box then shows the value's own string form, which can differ from
                        // what was typed.
                        UserNameBox.Text = number.ToString();

                        // For Left, Right, Delete and Backspace the caret stays where the user put
                        // it, so they can keep navigating or deleting in place.
                        if (!(e.Key == System.Windows.Input.Key.Left || e.Key == System.Windows.Input.Key.Right ||
                            e.Key == System.Windows.Input.Key.Delete || e.Key == System.Windows.Input.Key.Back))
                        {
                            // Any other key puts the caret at the end of the rewritten text with
                            // nothing selected.
                            UserNameBox.SelectionStart = UserNameBox.Text.Length;
                            UserNameBox.SelectionLength = 0;
                        }
                    }
                }
                catch 
                  {
                }
                finally
                {
                    // EndUpdate runs whether or not the conversion succeeded.
                    AppPaths.EndUpdate(false);
                }
			}
            // Return or Tab ends editing and resets the input state. This happens even when the
            // conversion above was skipped.
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Tab)
            {
                ResetInputState();
            }
            // Escape moves focus from the text box to the control itself. It does not restore or
            // reset the text.
            if (e.Key == System.Windows.Input.Key.Escape) { this.Focus(); }
        }

        /// <summary>
        /// Tab also resets the input state on key down, because after Tab navigation the key-up may
        /// reach another element. ResetInputState can therefore run twice for one Tab press.
        /// </summary>
        private void OnValueKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Tab)
            {
                ResetInputState();
            }

        }

    }

}
