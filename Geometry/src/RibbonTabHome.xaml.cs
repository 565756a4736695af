/*
 * Builds a status line showing the cursor position and selection size, and turns checks of ribbon
 * toggle buttons into drawing commands on ColorModelField. RefreshSummaryText reads the cursor
 * from ColorModelField, and the selection bounds when the canvas overflows and something is
 * selected, then writes them into StatusText. OnToggleButtonChecked makes the sender the only
 * checked toggle, resets ColorModelField and runs the action tied to the sender.
 * SynchronizeToggles falls back to AlphaToggle as the checked toggle and uses IsValueHidden to
 * block re-entry. OnLoaded calls it before ResetSelection, so the control starts in that state.
 */
namespace Geometry
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public partial class ColorPickerControl : ContentControl
    {
        /// <summary>
        /// Rebuilds StatusText from the cursor coordinates, then appends width and height segments
        /// only when their text differs from the decoded defaults checked at the end.
        /// </summary>
        private void RefreshSummaryText()
        {
            // The brush is read and cast before the IsPreviewActive check, so the cast runs even
            // on calls that then return early.
            ClusterBuilder cluster = (ClusterBuilder)(object)ColorModelField.GetForegroundBrush();

            if (!IsPreviewActive)
                return;

            Point cursor = ColorModelField.GetCursorPosition();
            double x = cursor.X;
            string xText = x.ToString(Tolerances.NumberFormat);

            // The cursor is read a second time for Y, so X and Y come from two separate reads.
            Point cursorY = ColorModelField.GetCursorPosition();
            double y = cursorY.Y;
            string yText = y.ToString(Tolerances.NumberFormat);

            // These decoded defaults stay in place unless the selection branch below replaces them
            // with measured sizes.
            string widthText = StringDecoder.DecodeString3(1540053451);
            string heightText = StringDecoder.ResolveString(1017064632);

            // Both conditions must hold: the canvas must report overflow and the selection must be
            // non-empty, so an empty selection keeps the default texts.
            if ((cluster.GetCanvas() as SelectionCanvas).IsOverflowing() && cluster.GetSelection().Count > 0)
            {
                // The bounds cover the whole selection, so width and height describe its combined
                // extent, not any single item.
                Rect bounds = ModelBase.GetBounds(cluster.GetSelection());
                double width = bounds.Width;
                widthText = width.ToString(Tolerances.NumberFormat);
                double height = bounds.Height;
                heightText = height.ToString(Tolerances.NumberFormat);
            }

            // A prefix is added only when the formatted number doesn't already begin with a minus
            // sign, so negative values keep their own sign.
            if (xText[0] != '-')
                xText = StringDecoder.DecodeString4(1467998816) + xText;

            if (yText[0] != '-')
                yText = StringDecoder.DecryptString(1890623723) + yText;

            // Assigning rather than appending resets the text on every call, so segments from
            // earlier refreshes never pile up.
            StatusText.Text = StringDecoder.DecryptString2(687115269) + xText + StringDecoder.DecodeString(540081709) + yText;

            // The width segment, with a label passed through Localizer.Creator.Localize, is
            // appended only when widthText differs from this decoded value.
            if (widthText != StringDecoder.DecodeString2(1906432652))
            {
                TextBlock tb = StatusText;
                tb.Text = string.Concat(new string[]
                {
                    tb.Text,
                    StringDecoder.DecodeString(540082150),
                    Localizer.Creator.Localize(StringDecoder.DecryptString2(687115508)),
                    StringDecoder.DecodeString5(1434660526),
                    widthText
                });
            }

            // Works like the width check, appending a localized height segment after the width
            // one.
            if (heightText != StringDecoder.DecodeString4(1467998781))
            {
                TextBlock tb = StatusText;
                tb.Text = string.Concat(new string[]
                {
                    tb.Text,
                    StringDecoder.DecryptString(1890623659),
                    Localizer.Creator.Localize(StringDecoder.DecodeString(540081708)),
                    StringDecoder.DecryptString2(687115554),
                    heightText
                });
            }
        }

        /// <summary>
        /// Puts the toggles in their starting state first, then applies ResetSelection's rule for
        /// GridToggle.
        /// </summary>
        private void OnLoaded(object sender, EventArgs e)
        {
            SynchronizeToggles();
            ResetSelection();
        }

        private void OnNoOpEvent(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Sets the isDropOpen flag; EndUpdate clears it again.
        /// </summary>
        private void BeginUpdate()
        {
            isDropOpen = true;
        }

        private void EndUpdate()
        {
            isDropOpen = false;
        }

        /// <summary>
        /// Shared Checked handler. The sender is compared by reference against each control below,
        /// and every comparison is evaluated, so a sender matching several fields would run each
        /// matching action in turn.
        /// </summary>
        private void OnToggleButtonChecked(object sender, RoutedEventArgs e)
        {
            ClearMessage();

            // The cast throws if the sender is not a UIElement.
            UIElement element = (UIElement)sender;
            if (!element.IsFocused)
                element.Focus();

            // The field is reset before the new action runs, so the previous command doesn't carry
            // over into the next one.
            BeginUpdate();
            ColorModelField.Reset();

            // Unchecks every toggle in selectedElements except the sender, which keeps exactly one
            // of them checked when the sender is in the list.
            foreach (ToggleButton toggle in selectedElements)
                toggle.IsChecked = toggle == sender;

            // GreenToggle and BlueToggle are handled apart from selectedElements but follow the
            // same rule: only the sender stays checked.
            GreenToggle.IsChecked = GreenToggle == sender;
            BlueToggle.IsChecked = BlueToggle == sender;

            UpdateSwatchVisibility();

            // AlphaToggle runs SynchronizeToggles, which resets ColorModelField a second time
            // under the IsValueHidden guard.
            if (sender == AlphaToggle)
                SynchronizeToggles();
            if (sender == LegendToggle03)
                ApplyChoice02();
            if (sender == LegendToggle05)
                ApplyChoice03();
            if (sender == FilterToggle01)
                ApplyChoice04();
            if (sender == LegendToggle02)
                ApplyChoice05();
            if (sender == FilterToggle03)
                ApplyChoice06();
            if (sender == FilterToggle02)
                ApplyChoice07();
            if (sender == FilterToggle04)
                ApplyChoice08();
            // FilterToggle05 maps to ApplyChoice09Alt, which calls UseAlignedDimension, while
            // FilterToggle06 maps to ApplyChoice09 and UseSolidHatch.
            if (sender == FilterToggle05)
                ApplyChoice09Alt();
            if (sender == FilterToggle06)
                ApplyChoice09();
            if (sender == FilterToggle07)
                ApplyChoice10();
            if (sender == FilterToggle08)
                ApplyChoice13();
            if (sender == FilterToggle09)
                ApplyChoice14();
            if (sender == DetailToggle01)
                ApplyChoice20();
            if (sender == DetailToggle02)
                SelectFirstOption();
            if (sender == DetailToggle03)
                SelectSecondOption();
            if (sender == DetailToggle04)
                SelectThirdOption();
            if (sender == DetailToggle05)
                ShowSummary();
            if (sender == DetailToggle06)
                HideSummary();
            if (sender == DetailToggle07)
                ResetSummary();
            if (sender == DetailToggle08)
                SaveDraft();
            if (sender == DetailToggle09)
                DiscardDraft();
            if (sender == DetailToggle10)
                PublishDraft();
            if (sender == DetailToggle11)
                ArchiveDraft();
            if (sender == DetailToggle12)
                RestoreDraft();
            if (sender == DetailToggle13)
                PinItem();
            if (sender == DetailToggle14)
                UnpinItem();
            if (sender == DetailToggle15)
                MoveItemUp();
            if (sender == DetailToggle16)
                MoveItemDown();
            if (sender == DetailToggle17)
                OpenItem();
            if (sender == DetailToggle18)
                CloseItem();
            if (sender == DetailToggle19)
                RenameItem();
            if (sender == DetailToggle20)
                DuplicateItem();
            if (sender == DetailToggle21)
                ExportItem();
            // GreenToggle and BlueToggle dispatch through the same chain as the toggles listed
            // earlier.
            if (sender == GreenToggle)
                ImportItem();
            if (sender == BlueToggle)
                ShareItem();
            if (sender == HueResetButton)
                DeleteItem();
            if (sender == OptionButton06)
                SortItems();
            if (sender == OptionButton07)
                FilterItems();
            if (sender == OptionButton02)
                ApplyDefaultSettings();
            if (sender == OptionButton03)
                ValidateSettings();
            if (sender == OptionButton04)
                CheckPermissions();
            if (sender == OptionToggle03)
                SyncSettingsFlags();
            if (sender == OptionToggle04)
                RefreshLayout();
            if (sender == OptionToggle05)
                ExpandPanel();
            if (sender == OptionToggle06)
                CollapsePanel();
            if (sender == OptionToggle07)
                ToggleTheme();
            if (sender == LegendToggle04)
                ApplyChoiceExtraA();
            if (sender == ZoomOutButton)
                ShowOverlay();
            if (sender == FitButton)
                HideOverlay();
            if (sender == LabelsToggle)
                UpdateFlagsAndVisibility();
            if (sender == GridToggle)
                ReloadAll();
            if (sender == CopyButton)
                CommitAllItems();
            if (sender == OptionToggle01)
                SaveDebugFlag();
            if (sender == ObjectHelper)
                SaveVerboseFlag();
            if (sender == ZoomInButton)
                ResetView();
            if (sender == RulersToggle)
                SaveNotificationFlag();
        }

        /// <summary>
        /// Restores AlphaToggle as the only checked toggle in selectedElements. ClearMessage still
        /// runs before the guard, even on calls that return early.
        /// </summary>
        private void SynchronizeToggles()
        {
            ClearMessage();

            if (IsValueHidden)
                return;

            // While Reset runs, IsValueHidden is true, so any nested call to this method made
            // during the reset returns at the guard above.
            IsValueHidden = true;
            ColorModelField.Reset();
            IsValueHidden = false;

            // Only toggles in selectedElements are touched; GreenToggle and BlueToggle keep their
            // state.
            foreach (ToggleButton toggle in selectedElements)
                toggle.IsChecked = toggle == AlphaToggle;
        }

        /// <summary>
        /// IsCursorLocked is false during the call and true afterwards, whatever its value was
        /// before.
        /// </summary>
        private void ResyncToggles()
        {
            IsCursorLocked = false;
            SynchronizeToggles();
            IsCursorLocked = true;
        }

        /// <summary>
        /// GridToggle is unchecked only while IsCursorLocked is true; otherwise this does nothing.
        /// </summary>
        private void ResetSelection()
        {
            if (IsCursorLocked)
                GridToggle.IsChecked = false;
        }

        /// <summary>
        /// Each ApplyChoice method forwards to one ColorModelField call, so which tool a toggle
        /// starts is decided by the dispatch table in OnToggleButtonChecked.
        /// </summary>
        private void ApplyChoice02()
        {
            ColorModelField.ExitCommand();
        }

        private void ApplyChoiceExtraA()
        {
            ColorModelField.ConfirmCommand();
        }

        private void ApplyChoice05()
        {
            ColorModelField.UseCircleTool();
        }

        private void ApplyChoice03()
        {
            ColorModelField.UseDefaultTool();
        }

        private void ApplyChoice04()
        {
            ColorModelField.UsePolylineTool();
        }

        private void ApplyChoice09()
        {
            ColorModelField.UseSolidHatch();
        }

        private void ApplyChoice10()
        {
            ColorModelField.UsePatternHatch();
        }

        private void ApplyChoice08()
        {
            ColorModelField.UseLinearDimension();
        }

        private void ApplyChoice09Alt()
        {
            ColorModelField.UseAlignedDimension();
        }

        private void ApplyChoice13()
        {
            ColorModelField.UseSnapToEnd();
        }

        private void ApplyChoice14()
        {
            ColorModelField.UseSnapToMid();
        }

        private void ApplyChoice06()
        {
            ColorModelField.UseSplineTool();
        }

        private void ApplyChoice07()
        {
            ColorModelField.UseRectangleTool();
        }

        /// <summary>
        /// Reached from DetailToggle01 and starts length input on ColorModelField after the reset
        /// done in the handler.
        /// </summary>
        private void ApplyChoice20()
        {
            ColorModelField.StartLengthInput();
        }
    }
}
