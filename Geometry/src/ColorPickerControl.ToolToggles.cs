/*
 * Builds the status-bar text for this control from the last mouse position and the bounds of the
 * current selection, and routes clicks from its toggle buttons. OnToggleGroupClick gives
 * radio-button behaviour: it checks only the clicked button, then compares the sender against each
 * field to pick a Player tool, mode or handler. SyncToggleStates returns the group to
 * legendFirstToggle, with isAdvancedHidden blocking re-entry while Player.RefreshViewState runs.
 * OnLoaded runs that sync first and then ResetFirstToggle, which acts only while isActive is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
namespace Geometry {
    public partial class ColorPickerControl : ContentControl {
        /// <summary>
        /// Rebuilds StatusLabel from scratch on each call, so text from earlier calls never builds
        /// up.
        /// </summary>
        private void UpdateSummaryText() {
            // The cast runs before the early return, so a scene node that is not a
            // CurvePathBuilder throws InvalidCastException even when the method would otherwise do
            // nothing.
            var builder = (CurvePathBuilder)Player.GetSceneNode();
            // Leaves the label unchanged unless isNotEyedropping is true.
            if (!isNotEyedropping) return;
            // Reads the mouse position separately for X and Y, and formats both with
            // CurveGeometry.DefaultLabel as the format string.
            string x = Player.GetLastMousePosition().X.ToString(CurveGeometry.DefaultLabel);
            string y = Player.GetLastMousePosition().Y.ToString(CurveGeometry.DefaultLabel);
            // Default texts, kept unless the selection check below succeeds.
            string edgeText = StringDecoder.DecryptString(428062858), dimensionText = StringDecoder.DecryptString2(920046895);
            // Edge and dimension texts are replaced only when History reports a selection and
            // Selected has at least one item.
            if (((object)builder.History as CameraController).HasSelection() && builder.Selected.Count > 0) {
                // One bounding rectangle is computed over all selected items and passed by ref to
                // both helpers below.
                Rect bounds = CadObject.ComputeBounds(builder.Selected);
                edgeText = SortKeyComparer.GetRectEdge(ref bounds, 210, 196).ToString(CurveGeometry.DefaultLabel);
                dimensionText = TimelineView.GetRectDimension(ref bounds, 461, 506).ToString(CurveGeometry.DefaultLabel);
            }
            // A coordinate whose text does not start with a minus sign gets a prefix; negative
            // values keep their own sign as the first character.
            if (x[0] != '-') x = StringDecoder.DecodeString(1390533239) + x;
            if (y[0] != '-') y = StringDecoder.DecodeString2(417595543) + y;
            // The coordinate part is always written; the edge and dimension parts below are
            // appended to it.
            StatusLabel.Text = StringDecoder.DecodeString4(978986573) + x + StringDecoder.DecryptString4(1188681363) + y;
            // The edge part is appended only when edgeText differs from this comparison value, so
            // either section can be absent.
            if (edgeText != StringDecoder.DecryptString3(871140242))
                StatusLabel.Text = StatusLabel.Text + StringDecoder.DecryptString4(1188681675) + DocumentManager.Catalog.GetText(StringDecoder.DecodeString4(978986572)) + StringDecoder.DecodeString3(1596659667) + edgeText;
            if (dimensionText != StringDecoder.DecodeString(1390533207))
                StatusLabel.Text = StatusLabel.Text + StringDecoder.DecodeString2(417595848) + DocumentManager.Catalog.GetText(StringDecoder.DecryptString4(1188681362)) + StringDecoder.DecodeString4(978986906) + dimensionText;
        } private void OnLoaded(object sender, EventArgs e) { this.SyncToggleStates(); this.ResetFirstToggle(); } private void OnTick(object sender, EventArgs e) { } private void EnterSuppressSync() { this.isLayoutPending = true; } private void ExitSuppressSync() { this.isLayoutPending = false; } private void OnToggleGroupClick(object sender, RoutedEventArgs e) { this.ClearStatusText(sender, e); if (!Point3DExtensions.IsElementFocused((UIElement)sender, 887, 845)) PropertyBag2.TryFocus((UIElement)sender, 533, 536); this.EnterSuppressSync(); this.Player.RefreshViewState(); foreach (ToggleButton button in this.toggleButtons) button.IsChecked = button == sender;
            // DetailsPanel and DetailsBorder are not in toggleButtons, so they are checked or
            // unchecked here to take part in the same exclusive choice.
            DetailsPanel.IsChecked = DetailsPanel == sender; this.DetailsBorder.IsChecked = this.DetailsBorder == sender; this.UpdateControlVisibility2();
            // The dispatch uses separate if statements that compare references, so every field
            // equal to sender has its action run, in source order. In SyncToggleStates,
            // isAdvancedHidden is true only during RefreshViewState, so a nested call returns at
            // once; afterwards only legendFirstToggle stays checked. RebuildToggleStates clears
            // isActive during the sync, which turns ResetFirstToggle into a no-op if it is reached
            // then. Each InvokeModelAction method forwards to exactly one Player call.
            if (sender == this.legendFirstToggle) this.SyncToggleStates(); if (sender == this.alphaToggle) this.InvokeModelAction01(); if (sender == this.legendFifthToggle) this.InvokeModelAction04(); if (sender == this.CaptionToggle) this.InvokeModelAction05(); if (sender == this.FullscreenToggle) this.InvokeModelAction03(); if (sender == this.group1Toggle3) this.InvokeModelAction12(); if (sender == this.QualityToggle) this.InvokeModelAction13(); if (sender == this.LoopToggle2) this.InvokeModelAction08(); if (sender == this.group1Toggle5) this.InvokeModelAction09(); if (sender == this.group1Toggle6) this.InvokeModelAction06(); if (sender == this.group1Toggle7) this.InvokeModelAction07(); if (sender == this.group1Toggle8) this.InvokeModelAction10(); if (sender == this.group1Toggle9) this.InvokeModelAction11(); if (sender == this.SpeedToggle) this.InvokeModelAction14(); if (sender == this.SubtitleToggle) this.InvokeModelAction15(); if (sender == this.overlayToggleA3) this.InvokeModelAction16(); if (sender == this.overlayToggleA4) this.InvokeModelAction17(); if (sender == this.overlayToggleA5) this.HandlePlayCommand(sender, e); if (sender == this.AudioToggle) this.HandlePauseCommand(sender, e); if (sender == this.overlayToggleA7) this.HandleStopCommand(sender, e); if (sender == this.overlayToggleA8) this.HandleSeekBack(sender, e); if (sender == this.overlayToggleB1) this.HandleSeekForward(sender, e); if (sender == this.overlayToggleB2) this.HandleVolumeUp(sender, e); if (sender == this.overlayToggleB3) this.HandleVolumeDown(sender, e); if (sender == this.ThirdToggle) this.HandleMuteCommand(sender, e); if (sender == this.overlayToggleC1) this.ActivateNextItem(sender, e); if (sender == this.hueToggle) this.ActivatePreviousItem(sender, e); if (sender == this.overlayToggleC3) this.ToggleCaptionsMode(sender, e); if (sender == this.overlayToggleC4) this.ToggleSubtitleMode(sender, e); if (sender == this.overlayToggleC5) this.ToggleFullscreenMode(sender, e); if (sender == this.hsvToggle) this.ToggleQualityMode(sender, e); if (sender == this.overlayToggleC7) this.ToggleEqualizer(sender, e); if (sender == this.hslToggle) this.ToggleNormalize(sender, e); if (sender == this.hexToggle) this.ToggleMiniPlayer(sender, e); if (sender == DetailsPanel) this.ToggleRepeatOne(sender, e); if (sender == this.DetailsBorder) this.ToggleShuffleMode(sender, e); if (sender == PrevButton) this.ToggleDownmix(sender, e); if (sender == this.SettingsPanel) this.MoveToPreviousItem(sender, e); if (sender == SettingsBorder) this.MoveToNextItem(sender, e); if (sender == this.buttonEight) this.ShowNoMediaNotice(sender, e); if (sender == this.zoomOutButton) this.ApplyAutoPlaySetting(sender, e); if (sender == this.buttonNine) this.ApplyRepeatSetting(sender, e); if (sender == this.AutoPlayToggle) OnAutoPlayToggled(sender, e); if (sender == this.panToggle) this.ResetPlaybackView(sender, e); if (sender == this.rotateToggle) this.ClearPlaylistView(sender, e); if (sender == this.selectToggle) this.RefreshPlaylistView(sender, e); if (sender == this.moveToggle) this.RefreshQueueView(sender, e); if (sender == this.FullscreenToggle2) this.InvokeModelAction02(); if (sender == this.saveButton) this.ShowOverlay(sender, e); if (sender == this.StopButton) this.HideOverlay(sender, e); if (sender == this.MuteToggle) this.OnMuteToggled(sender, e); if (sender == this.PlayToggle2) this.ReloadPlaylist(sender, e); if (sender == this.NextButton) this.ReleasePlaylistItems(sender, e); if (sender == this.FirstToggle) this.OnShuffleToggled(sender, e); if (sender == this.PlayToggle) this.OnRepeatToggled(sender, e); if (sender == this.openButton) this.SaveAndRefresh(sender, e); if (sender == this.LoopToggle) this.OnLoopToggled(sender, e); } private void SyncToggleStates() { this.ClearStatusText(this, null); if (this.isAdvancedHidden == true) return; this.isAdvancedHidden = true; this.Player.RefreshViewState(); this.isAdvancedHidden = false; foreach (ToggleButton button in this.toggleButtons) button.IsChecked = button == this.legendFirstToggle; } private void RebuildToggleStates() { this.isActive = false; this.SyncToggleStates(); this.isActive = true; } private void ResetFirstToggle() { if (this.isActive == false) return; PlayToggle2.IsChecked = false; } private void InvokeModelAction01() { this.Player.EnterRotateState(); } private void InvokeModelAction02() { this.Player.EnterScaleState(); } private void InvokeModelAction03() { this.Player.UseArcTool(); } private void InvokeModelAction04() { this.Player.UseSelectTool(); } private void InvokeModelAction05() { this.Player.UseLineTool(); } private void InvokeModelAction06() { this.Player.SetFillModeNone(); } private void InvokeModelAction07() { this.Player.SetFillModeSolid(); } private void InvokeModelAction08() { this.Player.SetCurveModeLinear(); } private void InvokeModelAction09() { this.Player.SetCurveModeCubic(); } private void InvokeModelAction10() { this.Player.SetJoinModeMiter(); } private void InvokeModelAction11() { this.Player.SetJoinModeRound(); } private void InvokeModelAction12() { this.Player.UseSplineTool(); } private void InvokeModelAction13() { this.Player.UseRectTool(); } private void InvokeModelAction14() { this.Player.RaiseLengthChanged(); } private void InvokeModelAction15() { this.Player.RaiseHeightChanged(); } private void InvokeModelAction16() { this.Player.RaiseAngleChanged(); } private void InvokeModelAction17() { this.Player.RaiseRadiusChanged(); }
    }
}
