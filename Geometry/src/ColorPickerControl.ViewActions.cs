/*
 * Connects UI actions on the color picker to the ColorModelField model, saves toggle states
 * through SettingsStore2.FieldAccessor, and shows or hides a message panel and several paired
 * controls. Most handlers only pass the call on to ColorModelField. The settings handlers follow
 * one pattern: ResetSelection, store a checkbox value under a key, push that value to the model,
 * then Save. The last message shown is kept in the caption field, which lets ReshowLastMessage
 * display it again until ClearMessage sets it to null. Visibility is changed either through
 * ItemComparer.SetVisibility or by setting the Visibility property directly.
 */
namespace Geometry
{
    using System.CodeDom.Compiler;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Runtime.InteropServices.ComTypes;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interop;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;

    public partial class ColorPickerControl : ContentControl, IComponentConnector
    {
        /// <summary>
        /// Passes the call straight to ColorModelField.StartAngleInput and adds no checks or state;
        /// the next several handlers work the same way for other model calls.
        /// </summary>
        private void SelectFirstOption()
        {
            this.ColorModelField.StartAngleInput();
        }

        private void SelectSecondOption()
        {
            this.ColorModelField.StartOffsetInput();
        }

        private void SelectThirdOption()
        {
            this.ColorModelField.StartRadiusInput();
        }

        /// <summary>
        /// Applies the model's last command; HideSummary is its counterpart and cancels that
        /// command.
        /// </summary>
        private void ShowSummary()
        {
            this.ColorModelField.ApplyLastCommand();
        }

        private void HideSummary()
        {
            this.ColorModelField.CancelLastCommand();
        }

        private void ResetSummary()
        {
            this.ColorModelField.StartDistanceInput();
        }

        private void SaveDraft()
        {
            this.ColorModelField.CommitDrawing();
        }

        /// <summary>
        /// These four handlers only ask the model to report a fault; none of them writes to the
        /// message panel here.
        /// </summary>
        private void DiscardDraft()
        {
            this.ColorModelField.ReportFirstFault();
        }

        private void PublishDraft()
        {
            this.ColorModelField.ReportSecondFault();
        }

        private void ArchiveDraft()
        {
            this.ColorModelField.ReportCoordinateFault();
        }

        private void RestoreDraft()
        {
            this.ColorModelField.ReportRangeFault();
        }

        /// <summary>
        /// The model reports a load error and a localized message is then always shown, unlike the
        /// next two handlers, which show their message only when a setting allows it.
        /// </summary>
        private void ApplyDefaultSettings()
        {
            this.ColorModelField.ShowLoadError();
            this.ShowMessage(Localizer.Creator.GetText(StringDecoder.Decrypt(957506508)));
        }

        private void ValidateSettings()
        {
            this.ColorModelField.ShowSaveError();
            // The setting is read with a default of true, so the message still appears when the
            // key has never been stored.
            if (SettingsStore2.FieldAccessor.GetValue<bool>(StringDecoder.Decrypt(957506511), true))
            {
                this.ShowMessage(Localizer.Creator.GetText(StringDecoder.DecodeString6(224053780)));
            }
        }

        private void CheckPermissions()
        {
            this.ColorModelField.ShowExportError();
            if (SettingsStore2.FieldAccessor.GetValue<bool>(StringDecoder.DecodeString4(1467999200), true))
            {
                this.ShowMessage(Localizer.Creator.GetText(StringDecoder.Decrypt(957506510)));
            }
        }

        /// <summary>
        /// ResetSelection runs first, then the checkbox value is stored and applied.
        /// IsChecked.Value throws InvalidOperationException if the toggle is indeterminate, so the
        /// toggle must be two-state. Save comes last so that the stored file matches the model.
        /// </summary>
        private void SyncSettingsFlags()
        {
            this.ResetSelection();
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString3(1540053000), this.OptionToggle03.IsChecked.Value);
            this.ColorModelField.SetIsPinned(this.OptionToggle03.IsChecked.Value);
            SettingsStore2.FieldAccessor.Save();
        }

        /// <summary>
        /// Each of these four handlers selects one tool on the model: move, rotate, scale or
        /// mirror.
        /// </summary>
        private void RefreshLayout()
        {
            this.ColorModelField.UseMoveTool();
        }

        private void ExpandPanel()
        {
            this.ColorModelField.UseRotateTool();
        }

        private void CollapsePanel()
        {
            this.ColorModelField.UseScaleTool();
        }

        private void ToggleTheme()
        {
            this.ColorModelField.UseMirrorTool();
        }

        /// <summary>
        /// Calls Flip on each item in the foreground brush's item list.
        /// </summary>
        private void CommitAllItems()
        {
            foreach (DrawingItem current in this.ColorModelField.GetForegroundBrush().GetItems())
            {
                current.Flip();
            }
        }

        /// <summary>
        /// Order: the toggles are synchronized, then the model is marked dirty, then the cursor is
        /// refreshed.
        /// </summary>
        private void ReloadAll()
        {
            this.ResyncToggles();
            this.ColorModelField.MarkDirty();
            this.RefreshCursor();
        }

        private void ResetView()
        {
            this.SynchronizeToggles();
            this.ColorModelField.ResetViewport();
        }

        /// <summary>
        /// RulersToggle visibility comes from what GetIsBusy returns after SetIsBusy, not from the
        /// checkbox itself. For example, if LabelsToggle is unchecked, SetIsBusy(false) is called,
        /// and if GetIsBusy then returns false the toggle is collapsed.
        /// </summary>
        private void UpdateFlagsAndVisibility()
        {
            this.ResetSelection();
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString2(1906432827), this.LabelsToggle.IsChecked.Value);
            this.ColorModelField.SetIsBusy(this.LabelsToggle.IsChecked.Value);
            ItemComparer.SetVisibility(this.RulersToggle, this.ColorModelField.GetIsBusy() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed, 0x36D, 0x355);
            SettingsStore2.FieldAccessor.Save();
        }

        /// <summary>
        /// Same pattern as SyncSettingsFlags, using RulersToggle's value for the model's dirty-view
        /// flag.
        /// </summary>
        private void SaveNotificationFlag()
        {
            this.ResetSelection();
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString5(1434660757), this.RulersToggle.IsChecked.Value);
            this.ColorModelField.SetIsDirtyView(this.RulersToggle.IsChecked.Value);
            SettingsStore2.FieldAccessor.Save();
        }

        /// <summary>
        /// Here Save runs before the model is updated, and Redraw(true) afterwards makes the
        /// auto-refresh change visible.
        /// </summary>
        private void SaveDebugFlag()
        {
            this.ResetSelection();
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString3(1540053001), this.OptionToggle01.IsChecked.Value);
            SettingsStore2.FieldAccessor.Save();
            this.ColorModelField.GetHint().SetAutoRefresh(this.OptionToggle01.IsChecked.Value);
            this.ColorModelField.Redraw(true);
        }

        /// <summary>
        /// The border brush must be an OperationSet at this point. Otherwise the as-cast returns
        /// null and the GetSheets call throws.
        /// </summary>
        private void SaveVerboseFlag()
        {
            this.ResetSelection();
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString(540081707), this.ObjectHelper.IsChecked.Value);
            SettingsStore2.FieldAccessor.Save();
            this.ColorModelField.GetHint().SetOutlineEnabled(this.ObjectHelper.IsChecked.Value);
            (this.ColorModelField.GetBorderBrush() as OperationSet).GetSheets();
            this.ColorModelField.Redraw(true);
        }

        /// <summary>
        /// The two overlay handlers apply or revert pending changes on RedLevel.
        /// </summary>
        private void ShowOverlay()
        {
            this.RedLevel.ApplyChanges();
        }

        private void HideOverlay()
        {
            this.RedLevel.RevertChanges();
        }

        /// <summary>
        /// The caption is stored before the setting is checked, so a message hidden now can still
        /// be shown later by ReshowLastMessage.
        /// </summary>
        private void ShowMessage(string message)
        {
            this.caption = message;
            // When this setting is false, the panel is collapsed and the header and label keep
            // their old text.
            if (!SettingsStore2.FieldAccessor.GetValue<bool>(StringDecoder.DecryptString2(687115511), true))
            {
                this.DetailGrid.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            AppSettings2.SetHeader(this.DetailGroupBox, Localizer.Creator.GetText(StringDecoder.DecodeString5(1434660758)), 0xCF, 0xCD);
            LanguageProvider.SetTextValue(this.DetailLabelText, message, 0x375, 0x353);
            // A null message and a message equal to the fixed comparison string both collapse the
            // grid, even though the label text has already been set.
            if (message != null && Gauge.NotEquals(message, StringDecoder.DecodeString3(1540053451), 0x3CA, 0x3A2))
            {
                ItemComparer.SetVisibility(this.DetailGrid, System.Windows.Visibility.Visible, 0x3D0, 0x3E8);
            }
            else
            {
                this.DetailGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Clearing caption turns ReshowLastMessage into a no-op until ShowMessage runs again.
        /// </summary>
        private void ClearMessage()
        {
            ItemComparer.SetVisibility(this.DetailGrid, System.Windows.Visibility.Collapsed, 0x2FD, 0x2C5);
            this.caption = null;
        }

        /// <summary>
        /// Runs ShowMessage again with the stored text, so the display setting and localized header
        /// are read afresh each time.
        /// </summary>
        public void ReshowLastMessage()
        {
            if (this.caption != null)
            {
                this.ShowMessage(this.caption);
            }
        }

        /// <summary>
        /// Does nothing unless the model reports overflow. A null item then collapses the panel and
        /// stores a null caption. Image items show a localized message, and other kinds leave the
        /// panel as it is.
        /// </summary>
        private void ValidateItem(DrawingItem item)
        {
            if (!this.ColorModelField.IsOverflowing())
            {
                return;
            }
            if (item == null)
            {
                this.ShowMessage(null);
                return;
            }
            if (item.Transform == ElementKind.Image)
            {
                this.ShowMessage(Localizer.Creator.GetText(StringDecoder.DecryptString2(687115510)));
            }
        }

        /// <summary>
        /// The next eleven handlers each switch the model into one mode or action, such as select,
        /// idle, rotation, scaling, translation, extrusion, editing, insertion, deletion,
        /// completion, commit or pause.
        /// </summary>
        private void PinItem()
        {
            this.ColorModelField.SwitchToSelectMode();
        }

        private void UnpinItem()
        {
            this.ColorModelField.SwitchToIdleMode();
        }

        private void MoveItemUp()
        {
            this.ColorModelField.BeginRotation();
        }

        private void MoveItemDown()
        {
            this.ColorModelField.BeginScaling();
        }

        private void OpenItem()
        {
            this.ColorModelField.BeginTranslation();
        }

        private void CloseItem()
        {
            this.ColorModelField.BeginExtrusion();
        }

        private void RenameItem()
        {
            this.ColorModelField.BeginEditing();
        }

        private void DuplicateItem()
        {
            this.ColorModelField.BeginInsertion();
        }

        private void ExportItem()
        {
            this.ColorModelField.BeginDeletion();
        }

        private void ImportItem()
        {
            this.ColorModelField.MarkComplete();
        }

        private void ShareItem()
        {
            this.ColorModelField.CommitSelection();
        }

        private void DeleteItem()
        {
            this.ColorModelField.PauseRecording();
        }

        /// <summary>
        /// These three methods set the GreenToggle/BlueToggle pair: green shown and blue hidden,
        /// the reverse, or both hidden.
        /// </summary>
        private void ShowDetailsPanel()
        {
            ItemComparer.SetVisibility(this.GreenToggle, System.Windows.Visibility.Visible, 0x1E9, 0x1D1);
            this.BlueToggle.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void HideDetailsPanel()
        {
            ItemComparer.SetVisibility(this.GreenToggle, System.Windows.Visibility.Collapsed, 0x204, 0x23C);
            this.BlueToggle.Visibility = System.Windows.Visibility.Visible;
        }

        private void ResetDetailsPanel()
        {
            ItemComparer.SetVisibility(this.GreenToggle, System.Windows.Visibility.Collapsed, 0x389, 0x3B1);
            this.BlueToggle.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Only Text items change the pair, and they must be ChainSegment instances or the cast
        /// throws InvalidCastException. A segment with a parent shows BlueToggle, and one without a
        /// parent shows GreenToggle. UpdateSwatchVisibility runs for every item, and item must not
        /// be null.
        /// </summary>
        private void ApplyItemStatus(DrawingItem item)
        {
            if (item.Transform == ElementKind.Text)
            {
                ChainSegment segment = (ChainSegment) item;
                if (segment.Parent() != null)
                {
                    this.HideDetailsPanel();
                }
                else
                {
                    this.ShowDetailsPanel();
                }
            }
            this.UpdateSwatchVisibility();
        }

        private void SortItems()
        {
            this.ColorModelField.ResetSelector();
        }

        private void FilterItems()
        {
            this.ColorModelField.FinishSelector();
        }

        /// <summary>
        /// These three methods set the OptionButton06/07 pair in the same three ways as the toggle
        /// pair above.
        /// </summary>
        private void ShowEmptyState()
        {
            ItemComparer.SetVisibility(this.OptionButton06, System.Windows.Visibility.Visible, 0x21, 0x19);
            OptionButton07.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void HideEmptyState()
        {
            ItemComparer.SetVisibility(this.OptionButton06, System.Windows.Visibility.Collapsed, 0x200, 0x238);
            OptionButton07.Visibility = System.Windows.Visibility.Visible;
        }

        private void ResetEmptyState()
        {
            ItemComparer.SetVisibility(this.OptionButton06, System.Windows.Visibility.Collapsed, 0x2E9, 0x2D1);
            OptionButton07.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// The checks run in order, and later ones override earlier ones. With 0 items both buttons
        /// stay collapsed. With 1 item both are collapsed, unless that item is a Group, in which
        /// case 07 is shown. With 2 or more items ShowEmptyState wins, showing 06 and hiding 07
        /// whatever the item kinds are.
        /// </summary>
        private void RefreshItemList()
        {
            if (this.ColorModelField.GetForegroundBrush().GetItems().Count == 0)
            {
                this.ResetEmptyState();
            }
            if (this.ColorModelField.GetForegroundBrush().GetItems().Count > 0)
            {
                this.ResetEmptyState();
                foreach (DrawingItem current in this.ColorModelField.GetForegroundBrush().GetItems())
                {
                    if (current.Transform == ElementKind.Group)
                    {
                        this.HideEmptyState();
                        break;
                    }
                }
            }
            if (this.ColorModelField.GetForegroundBrush().GetItems().Count > 1)
            {
                this.ShowEmptyState();
            }
            this.UpdateSwatchVisibility();
        }

        /// <summary>
        /// isBusy is cleared first because UpdateSectionVisibility returns early while it is true.
        /// The control is then enabled and playback-stopped handling runs.
        /// </summary>
        public void InitializeView()
        {
            this.isBusy = false;
            ItemListEventArgs.SetEnabled(this, true, 0x387, 0x3A4);
            this.UpdateSectionVisibility();
            this.OnPlaybackStopped();
        }

        /// <summary>
        /// While busy nothing changes. Otherwise the content, info and error elements are
        /// collapsed, only InfoBorder stays visible, and interaction is turned off before
        /// EndUpdate.
        /// </summary>
        private void UpdateSectionVisibility()
        {
            if (this.isBusy)
            {
                return;
            }
            ItemComparer.SetVisibility(this.ContentGrid, System.Windows.Visibility.Collapsed, 0x87, 0xBF);
            ItemComparer.SetVisibility(this.InfoLabelText, System.Windows.Visibility.Collapsed, 0x3C2, 0x3FA);
            ItemComparer.SetVisibility(this.InfoValueBox, System.Windows.Visibility.Collapsed, 0xF7, 0xCF);
            ItemComparer.SetVisibility(this.errorText, System.Windows.Visibility.Collapsed, 0xBC, 0x84);
            ItemComparer.SetVisibility(this.InfoValueBox2, System.Windows.Visibility.Collapsed, 0x1A7, 0x19F);
            ItemComparer.SetVisibility(this.InfoBorder, System.Windows.Visibility.Visible, 0xC0, 0xF8);
            this.isInteractive = false;
            this.EndUpdate();
            // The null check lets this method run when no model is set. The two borders below are
            // enabled in either case.
            if (this.ColorModelField != null)
            {
                this.ColorModelField.SetShowGrid(true);
                this.ColorModelField.SetIsReady(true);
            }
            this.HoverBorder.IsEnabled = true;
            this.OverlayBorder.IsEnabled = true;
        }
    }
}
