/*
 * Handles input for a settings panel: three text boxes whose numbers are committed on Enter and
 * restored on Escape, a reset button, a footer that shows localized help text while the pointer is
 * over a control, and a focus check that clears highlights. Each commit runs the conversion
 * between AppPaths.BeginUpdate and AppPaths.EndUpdate and stores the result through
 * FontFactory.Api.SetValue. A finally block then rewrites the box from FontFactory.Api.GetDouble,
 * so the box ends showing what the store returns rather than what was typed. ShowHoverHelp and
 * HideHoverHelp share the isResizing flag and footerGrid visibility, setting them in opposite
 * directions.
 */
namespace Geometry
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;

    public partial class SettingsPanel : ContentControl, IComponentConnector
    {
        /// <summary>
        /// Enter commits the typed text and then focuses the panel itself, which takes keyboard
        /// focus out of the text box. Escape discards the edit by reloading the box and also moves
        /// focus to the panel. The event is not marked handled, so other keys reach the box
        /// unchanged.
        /// </summary>
        private void OnFirstValueKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.CommitFirstValue(sender, e);
                this.Focus();
            }
            if (e.Key == Key.Escape)
            {
                // Nothing is written to the store here; only the box text is reset. The double is
                // formatted with ToString, so its format follows the current culture.
                this.firstValueBox.Text = FontFactory.Api.GetDouble(StringDecoder.Decode(1825513886)).ToString();
                this.Focus();
            }
        }

        /// <summary>
        /// The sender and event arguments are not used, which lets the key handler call this
        /// directly with its own arguments.
        /// </summary>
        private void CommitFirstValue(object sender, RoutedEventArgs e)
        {
            object value;
            try
            {
                // The BeginUpdate/EndUpdate pair brackets only the conversion; SetValue runs after
                // EndUpdate.
                AppPaths.BeginUpdate(false);
                // One string in the text is replaced by another before conversion, so the
                // converter sees that normalized form. The second argument passed to ToNumber is
                // 0.
                value = ValueConverter2.ToNumber(this.firstValueBox.Text.Replace(StringDecoder.DecodeString2(673209816), StringDecoder.DecodeString(1266591488)), 0d);
                AppPaths.EndUpdate(false);
                FontFactory.Api.SetValue(StringDecoder.DecodeString4(877434139), value);
            }
            finally
            {
                // Runs whether conversion or storing succeeds or throws, so the box is rewritten
                // from GetDouble after every attempt. If the stored value differs from the typed
                // text, the stored value replaces it.
                this.firstValueBox.Text = FontFactory.Api.GetDouble(StringDecoder.DecodeString2(673209721)).ToString();
            }
        }

        /// <summary>
        /// Same Enter/Escape pattern as OnFirstValueKeyDown, applied to biasBox and
        /// CommitSecondValue.
        /// </summary>
        private void OnSecondValueKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.CommitSecondValue(sender, e);
                this.Focus();
            }
            if (e.Key == Key.Escape)
            {
                this.biasBox.Text = FontFactory.Api.GetDouble(StringDecoder.DecryptString(65597164)).ToString();
                this.Focus();
            }
        }

        /// <summary>
        /// Mirrors CommitFirstValue for biasBox: convert inside the BeginUpdate/EndUpdate pair,
        /// store with SetValue, then refresh the box from GetDouble in finally.
        /// </summary>
        private void CommitSecondValue(object sender, RoutedEventArgs e)
        {
            object value;
            try
            {
                AppPaths.BeginUpdate(false);
                value = ValueConverter2.ToNumber(this.biasBox.Text.Replace(StringDecoder.DecodeString5(1122166635), StringDecoder.Decode(1825513948)), 0d);
                AppPaths.EndUpdate(false);
                FontFactory.Api.SetValue(StringDecoder.DecodeString3(1419167625), value);
            }
            finally
            {
                this.biasBox.Text = FontFactory.Api.GetDouble(StringDecoder.DecodeString5(1122166114)).ToString();
            }
        }

        /// <summary>
        /// Same key handling again, this time for clipBox, committing through CommitThirdValue.
        /// </summary>
        private void OnThirdValueKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.CommitThirdValue(sender, e);
                this.Focus();
            }
            if (e.Key == Key.Escape)
            {
                this.clipBox.Text = FontFactory.Api.GetDouble(StringDecoder.ResolveString2(2082974190)).ToString();
                this.Focus();
            }
        }

        /// <summary>
        /// Mirrors CommitFirstValue for clipBox. Because of the read-back in finally, rejected text
        /// is replaced by whatever GetDouble returns.
        /// </summary>
        private void CommitThirdValue(object sender, RoutedEventArgs e)
        {
            object value;
            try
            {
                AppPaths.BeginUpdate(false);
                value = ValueConverter2.ToNumber(this.clipBox.Text.Replace(StringDecoder.ResolveString3(1195819684), StringDecoder.DecryptString(65597226)), 0d);
                AppPaths.EndUpdate(false);
                FontFactory.Api.SetValue(StringDecoder.DecodeString2(673209720), value);
            }
            finally
            {
                this.clipBox.Text = FontFactory.Api.GetDouble(StringDecoder.ResolveString3(1195819940)).ToString();
            }
        }

        /// <summary>
        /// Delegates entirely to the controller; no box text is refreshed here.
        /// </summary>
        private void OnResetClick(object sender, RoutedEventArgs e)
        {
            this.controller.ApplyModelState();
        }

        /// <summary>
        /// Attached to pointer events of many controls. It shows footerGrid and sets isResizing,
        /// then chooses the label text by comparing sender with each control reference. The checks
        /// are separate if statements, not else-if, so every one is evaluated and the last match
        /// sets the label. A sender that matches none leaves hoverLabel with its previous content.
        /// </summary>
        private void ShowHoverHelp(object sender, MouseEventArgs e)
        {
            this.isResizing = true;
            this.footerGrid.Visibility = Visibility.Visible;
            if (sender == this.ExpandButtonOne)
            {
                // Each branch looks up localized text through Localizer.ResourceLookup.GetString,
                // using a key produced by StringDecoder.
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167624));
            }
            if (sender == this.ButtonOne)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296867117));
            }
            if (sender == this.ActionButtonThree)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167627));
            }
            if (sender == this.ItemToggleFour)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296867116));
            }
            if (sender == this.ItemToggleFive)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167626));
            }
            if (sender == this.ItemToggleSix)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296867123));
            }
            if (sender == this.colorToggle4)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167621));
            }
            if (sender == this.ButtonSix)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296867122));
            }
            if (sender == this.helpButton)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167620));
            }
            if (sender == this.ButtonSeven)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296867121));
            }
            if (sender == this.ExpandButtonThree)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167623));
            }
            if (sender == this.ExpandButtonFour)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296867120));
            }
            if (sender == this.ActionButtonOne)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167622));
            }
            if (sender == this.ActionButtonTwo)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296867127));
            }
            if (sender == this.ItemToggleOne)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167617));
            }
            if (sender == this.ItemToggleTwo)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296867126));
            }
            if (sender == this.ItemToggleThree)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167616));
            }
            if (sender == this.ButtonFour)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296867125));
            }
            if (sender == this.ButtonFive)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167619));
            }
            if (sender == this.effectButton1)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296867124));
            }
            if (sender == this.effectButton2)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167618));
            }
            if (sender == this.effectButton3)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296867131));
            }
            if (sender == this.nextButton)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167645));
            }
            if (sender == this.playButton2)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296867130));
            }
            if (sender == this.stopButton)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167644));
            }
            if (sender == this.playButton)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296867129));
            }
            if (sender == this.muteButton)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167647));
            }
            if (sender == this.previousButton)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296867128));
            }
            if (sender == this.effectButton3)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167646));
            }
            // ExpandToggle is the only control whose help text depends on state: isCancelled
            // selects between two keys.
            if (sender == this.ExpandToggle)
            {
                if (this.isCancelled)
                {
                    this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.DecryptString(65597165));
                }
                else
                {
                    this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString2(2082974189));
                }
            }
            if (sender == this.ItemHost)
            {
                this.hoverLabel.Content = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString3(1195819943));
            }
        }

        /// <summary>
        /// Undoes ShowHoverHelp by clearing isResizing and collapsing footerGrid, which also
        /// removes the footer from layout. hoverLabel keeps its text until the next hover sets it.
        /// </summary>
        private void HideHoverHelp(object sender, MouseEventArgs e)
        {
            this.isResizing = false;
            this.footerGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Clears highlights only once focus has left the whole group: the panel itself, ItemHost,
        /// and six transport buttons.
        /// </summary>
        private void SyncFocusHighlights(object sender, RoutedEventArgs e)
        {
            // ItemHost counts only when it is the element holding keyboard focus, because it is
            // compared with Keyboard.FocusedElement. The panel and the buttons are checked through
            // IsFocused instead.
            if (this.IsFocused
                || Keyboard.FocusedElement == this.ItemHost
                || this.nextButton.IsFocused
                || this.playButton2.IsFocused
                || this.stopButton.IsFocused
                || this.playButton.IsFocused
                || this.muteButton.IsFocused
                || this.previousButton.IsFocused)
            {
                // If any listed element still has focus, the highlight is kept.
                return;
            }
            // Reached only when none of the listed elements has focus; both arguments passed are
            // zero.
            DirectoryHelper.ClearHighlight(0d, 0d);
        }
    }
}
