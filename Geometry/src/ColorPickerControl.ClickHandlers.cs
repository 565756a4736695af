/*
 * Connects this control's routed-event handlers to methods on Player, and keeps toggle-backed
 * settings in the shared PropertyBag2 instance. Each toggle handler resets the first toggle,
 * writes its checked value under a key from StringDecoder, passes the value to Player and saves
 * the bag, though the order of the last steps varies. The last status text is kept in
 * currentSource so RefreshStatus can show it again, and ShowStatusText decides whether
 * PlaylistGrid appears at all. The details and settings panels each pair a panel with a border and
 * switch both together into one of three states. RefreshControlState clears isClosing before
 * calling UpdateControlVisibility, which otherwise returns early.
 */
namespace Geometry
{
    public partial class ColorPickerControl : System.Windows.Controls.ContentControl, System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// This handler and the ones down to HandleMuteCommand each ignore sender and e and make
        /// one argument-free call on Player.
        /// </summary>
        private void HandlePlayCommand(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.EnterMirrorState();
        }
        
        private void HandlePauseCommand(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.EnterOffsetState();
        }

        private void HandleStopCommand(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.RaiseOffsetChanged();
        }

        private void HandleSeekBack(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.EnterTrimState();
        }

        private void HandleSeekForward(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.ShowInitialView();
        }

        private void HandleVolumeUp(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.ShowSecondaryView();
        }

        private void HandleVolumeDown(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.ApplyLayout();
        }
        
        private void HandleMuteCommand(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.ApplyStyle();
        }

        private void ShowNoMediaNotice(object sender, global::System.Windows.RoutedEventArgs e) {
            // The export runs first, then a status message from DocumentManager is always shown;
            // unlike the two handlers below, no stored flag controls it.
            Player.ExportPoints();
            ShowStatusText(global::Geometry.DocumentManager.Instance.GetText(StringDecoder.ResolveCachedString(1265196614)));
        }

        private void ApplyAutoPlaySetting(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.ExportMesh();
            // GetBoolOrDefault falls back to true, so a missing key still shows the message; only
            // a stored false suppresses it.
            if (PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.ResolveCachedString(1265196786), true)) {
                ShowStatusText(global::Geometry.DocumentManager.Instance.GetText(StringDecoder.DecodeText(1401823117)));
            }
        }
        
        private void ApplyRepeatSetting(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.ExportImage();
            // Uses the same pattern as ApplyAutoPlaySetting: export first, then a message
            // controlled by a flag that defaults to true.
            if (PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString(1390533566), true)) {
                ShowStatusText(global::Geometry.DocumentManager.Instance.GetText(StringDecoder.ResolveCachedString(1265196615)));
            }
        }

        private void OnAutoPlayToggled(object sender, global::System.Windows.RoutedEventArgs e) {
            // ResetFirstToggle runs before the value is stored, as in all five toggle handlers
            // here.
            ResetFirstToggle();
            // IsChecked is a nullable bool, and .Value throws InvalidOperationException if the
            // toggle is indeterminate, so these handlers expect a two-state toggle.
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString(428063099), AutoPlayToggle.IsChecked.Value);
            Player.SetSeriesVisible(AutoPlayToggle.IsChecked.Value);
            PropertyBag2.Instance.Save();
        }
        
        private void ResetPlaybackView(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.UseTextTool();
        }

        private void ClearPlaylistView(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.UseImageTool();
        }

        private void RefreshPlaylistView(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.UseGroupTool();
        }

        private void RefreshQueueView(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.UseHatchTool();
        }

        private void ReleasePlaylistItems(object sender, global::System.Windows.RoutedEventArgs e) {
            // Calls SwapNeighbors on every selected node; an empty selection does nothing.
            foreach (global::Geometry.PathNode node in Player.GetSceneNode().GetSelectedNodes()) {
                node.SwapNeighbors();
            }
        }
        
        private void ReloadPlaylist(object sender, global::System.Windows.RoutedEventArgs e) {
            RebuildToggleStates();
            Player.MarkDirty();
            UpdateCursor();
        }

        private void SaveAndRefresh(object sender, global::System.Windows.RoutedEventArgs e) {
            SyncToggleStates();
            // Toggle states are synced first, then the original sender and event args are passed
            // on to Player.OnLoaded.
            Player.OnLoaded(sender, e);
        }

        private void OnMuteToggled(object sender, global::System.Windows.RoutedEventArgs e) {
            ResetFirstToggle();
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString3(871139954), MuteToggle.IsChecked.Value);
            Player.SetSelectionEnabled(MuteToggle.IsChecked.Value);
            // LoopToggle's visibility follows the value read back from Player.GetSelectionEnabled,
            // not the toggle directly: Visible when it returns true, Collapsed otherwise.
            ConicSegment.SetVisibility(LoopToggle, Player.GetSelectionEnabled() ? global::System.Windows.Visibility.Visible : global::System.Windows.Visibility.Collapsed, 735, 700);
            PropertyBag2.Instance.Save();
        }
        
        private void OnLoopToggled(object sender, global::System.Windows.RoutedEventArgs e) {
            ResetFirstToggle();
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeString3(1596659668), LoopToggle.IsChecked.Value);
            Player.SetTooltipEnabled(LoopToggle.IsChecked.Value);
            PropertyBag2.Instance.Save();
        }

        private void OnShuffleToggled(object sender, global::System.Windows.RoutedEventArgs e) {
            ResetFirstToggle();
            // The stored value comes from FirstToggle, and the bag is saved before the animation
            // clock and the selection view are updated.
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString(428063096), FirstToggle.IsChecked.Value);
            PropertyBag2.Instance.Save();
            Player.GetAnimationClock().SetAutoRefresh(FirstToggle.IsChecked.Value);
            Player.RefreshSelectionView(true);
        }
        
        private void OnRepeatToggled(object sender, global::System.Windows.RoutedEventArgs e) {
            ResetFirstToggle();
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString4(1188681365), PlayToggle.IsChecked.Value);
            PropertyBag2.Instance.Save();
            Player.GetAnimationClock().SetVisible(PlayToggle.IsChecked.Value);
            (Player.GetDocument() as ToolpathGenerator).Sheets2();
            Player.RefreshSelectionView(true);
        }

        private void ShowOverlay(object sender, global::System.Windows.RoutedEventArgs e) {
            viewModel.SaveDocument();
        }

        private void HideOverlay(object sender, global::System.Windows.RoutedEventArgs e) {
            viewModel.LoadDocument();
        }

        /// <summary>
        /// currentSource is set before any visibility check, so even text that stays hidden can be
        /// reapplied later by RefreshStatus.
        /// </summary>
        private void ShowStatusText(string text) {
            currentSource = text;
            // When this flag is stored as false, the grid is collapsed and the header and title
            // are left unchanged; a missing key counts as true.
            if (!PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString4(978986611), true)) {
                PlaylistGrid.Visibility = global::System.Windows.Visibility.Collapsed;
                return;
            }
            // The group header text comes from DocumentManager, and the title gets the passed
            // text, which may be null.
            SplineTool.SetHeader(PlaylistGroup, global::Geometry.DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659669)), 388, 490);
            SweepShape.SetTextValue(PlaylistTitle, text, 742, 713);
            // A null text, or text for which CrossShape.IsDifferent returns false against the
            // decoded string, collapses the grid; any other text shows it.
            if (text == null || !CrossShape.IsDifferent(text, StringDecoder.DecryptString(428062858), 499, 405)) {
                PlaylistGrid.Visibility = global::System.Windows.Visibility.Collapsed;
            } else {
                ConicSegment.SetVisibility(PlaylistGrid, global::System.Windows.Visibility.Visible, 855, 820);
            }
        }

        /// <summary>
        /// Clearing currentSource stops RefreshStatus from bringing the message back.
        /// </summary>
        private void ClearStatusText(object sender, global::System.Windows.RoutedEventArgs e) {
            ConicSegment.SetVisibility(PlaylistGrid, global::System.Windows.Visibility.Collapsed, 196, 167);
            currentSource = null;
        }

        public void RefreshStatus() {
            // Does nothing while currentSource is null, that is, before any message has been shown
            // or after ClearStatusText.
            if (currentSource != null) {
                ShowStatusText(currentSource);
            }
        }

        private void ShowItemDetails(PathNode node) {
            // Acts only in details mode. A null node calls ShowStatusText(null), which stores null
            // and collapses PlaylistGrid whatever the flag says; a node anchored as Reference
            // shows a fixed message; any other node leaves the status unchanged.
            if (Player.IsDetailsMode()) {
                if (node == null) {
                    ShowStatusText(null);
                } else if (node.GetAnchor() == global::Geometry.ShapeKind.Reference) {
                    ShowStatusText(global::Geometry.DocumentManager.Instance.GetText(StringDecoder.DecodeString4(978986610)));
                }
            }
        }

        private void ActivateNextItem(object sender, global::System.Windows.RoutedEventArgs e) {
            // These handlers, down to ToggleDownmix, each forward to a single Player method
            // without using sender or e.
            Player.StartModeSeven();
        }

        private void ActivatePreviousItem(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.StartModeFifteen();
        }

        private void ToggleCaptionsMode(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.StartModeTen();
        }

        private void ToggleSubtitleMode(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.StartModeEleven();
        }

        private void ToggleFullscreenMode(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.StartModeTwelve();
        }

        private void ToggleQualityMode(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.StartModeThirteen();
        }

        private void ToggleEqualizer(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.StartModeEight();
        }

        private void ToggleNormalize(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.StartModeNine();
        }

        private void ToggleMiniPlayer(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.StartModeSixteen();
        }

        private void ToggleRepeatOne(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.SetModeSeventeen();
        }

        private void ToggleShuffleMode(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.ClearSingleSelection();
        }

        private void ToggleDownmix(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.ZoomIn();
        }

        /// <summary>
        /// The three panel methods set these pairs: Show makes the panel visible and collapses the
        /// border, Hide does the reverse, and Reset collapses both.
        /// </summary>
        private void ShowDetailsPanel() {
            ConicSegment.SetVisibility(DetailsPanel, global::System.Windows.Visibility.Visible, 560, 595);
            DetailsBorder.Visibility = global::System.Windows.Visibility.Collapsed;
        }

        private void HideDetailsPanel() {
            ConicSegment.SetVisibility(DetailsPanel, global::System.Windows.Visibility.Collapsed, 965, 934);
            DetailsBorder.Visibility = global::System.Windows.Visibility.Visible;
        }

        private void ResetDetailsPanel() {
            ConicSegment.SetVisibility(DetailsPanel, global::System.Windows.Visibility.Collapsed, 415, 508);
            DetailsBorder.Visibility = global::System.Windows.Visibility.Collapsed;
        }

        private void ApplyItemToDetails(PathNode node) {
            // Only Expiring-anchored nodes change the details panel: a non-null expiry hides it
            // and a null expiry shows it. The `as` cast requires such nodes to be Expirable, or
            // GetExpiry throws on null.
            if (node.GetAnchor() == global::Geometry.ShapeKind.Expiring) {
                Expirable item = node as Expirable;
                if (item.GetExpiry() != null) {
                    HideDetailsPanel();
                } else {
                    ShowDetailsPanel();
                }
            }
            // UpdateControlVisibility2 runs for every node, including those that left the panel
            // unchanged.
            UpdateControlVisibility2();
        }

        private void MoveToPreviousItem(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.ResetSelection2();
        }

        private void MoveToNextItem(object sender, global::System.Windows.RoutedEventArgs e) {
            Player.ClearSelectionCache();
        }
        
        private void ShowSettingsPanel() {
            ConicSegment.SetVisibility(SettingsPanel, global::System.Windows.Visibility.Visible, 601, 570);
            SettingsBorder.Visibility = global::System.Windows.Visibility.Collapsed;
        }

        private void HideSettingsPanel() {
            ConicSegment.SetVisibility(SettingsPanel, global::System.Windows.Visibility.Collapsed, 642, 737);
            SettingsBorder.Visibility = global::System.Windows.Visibility.Visible;
        }

        private void ResetSettingsPanel() {
            ConicSegment.SetVisibility(SettingsPanel, global::System.Windows.Visibility.Collapsed, 165, 198);
            SettingsBorder.Visibility = global::System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Example: 0 selected gives Reset (both collapsed); 1 selected Group node gives Reset then
        /// Hide (border visible); 2 or more selected always end in Show, even after a Group node
        /// has triggered Hide, because the final check runs last.
        /// </summary>
        private void RebuildPlaylistVisibility() {
            // GetSelectedNodes is called again for each check, so every condition reads the
            // current selection.
            if (Player.GetSceneNode().GetSelectedNodes().Count == 0) {
                ResetSettingsPanel();
            }
            if (Player.GetSceneNode().GetSelectedNodes().Count > 0) {
                ResetSettingsPanel();
                foreach (global::Geometry.PathNode node in Player.GetSceneNode().GetSelectedNodes()) {
                    if (node.GetAnchor() == global::Geometry.ShapeKind.Group) {
                        HideSettingsPanel();
                        break;
                    }
                }
            }
            if (Player.GetSceneNode().GetSelectedNodes().Count > 1) {
                ShowSettingsPanel();
            }
            UpdateControlVisibility2();
        }
        
        public void RefreshControlState() {
            // isClosing must be cleared before UpdateControlVisibility, or that call returns
            // without doing anything.
            isClosing = false;
            Allocator.SetElementEnabled(this, true, 738, 711);
            UpdateControlVisibility();
            // OnPageChanged runs last, after the control is enabled and its child visibilities are
            // reset.
            OnPageChanged();
        }

        private void UpdateControlVisibility() {
            // While isClosing is true, no visibility, enabled state or dirty flag is changed.
            if (isClosing) {
                return;
            }
            // Collapses the loading, error, user-name, label and email elements and leaves only
            // ErrorBorder visible.
            LoadingGrid.Visibility = global::System.Windows.Visibility.Collapsed;
            ErrorText.Visibility = global::System.Windows.Visibility.Collapsed;
            UserNameBox.Visibility = global::System.Windows.Visibility.Collapsed;
            LabelText.Visibility = global::System.Windows.Visibility.Collapsed;
            EmailBox.Visibility = global::System.Windows.Visibility.Collapsed;
            ErrorBorder.Visibility = global::System.Windows.Visibility.Visible;
            // isDirty2 is cleared and ExitSuppressSync is called before Player is touched.
            isDirty2 = false;
            ExitSuppressSync();
            // Labels and grid are turned back on only when Player exists; the two borders below
            // are re-enabled either way.
            if (Player != null) {
                Player.SetLabelsVisible(true);
                Player.SetGridVisible(true);
            }
            HeaderBorder.IsEnabled = true;
            ControlsBorder.IsEnabled = true;
        }
    }
}
