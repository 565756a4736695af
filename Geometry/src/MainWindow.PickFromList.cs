/*
 * Runs settings-driven parts of the main window: two selection dialogs, start-up layout, unit
 * defaults and shutdown. Each dialog fills the ModeBox of an OverlayWindow, hides its cancel
 * button and reads the choice back after ShowDialog returns. PickFromList passes the chosen
 * language to the localizer. ShowOptionsDialog writes a 0/1 value to settingsStore and then calls
 * ApplyDefaults, which ApplyLayout also calls while loading. ApplyLayout reads fonts, scales,
 * colors, theme and recent files from settingsStore, and OnClosing saves state and releases each
 * service before the window closes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using PririTra.Script;

namespace Geometry
{
	public partial class MainWindow2 : Window
	{
        private void PickFromList()
        {
            // currentScriptName is reset before the isReady check, so the field changes even when
            // the dialog is never shown.
            this.currentScriptName = StringDecoder.DecryptString4(1188681626);
            if (!this.isReady)
            {
                return;
            }
            OverlayWindow dialog = new OverlayWindow();
            ShapeGroup.SetContent(dialog.StatusLabel, StringDecoder.DecodeString(1390533381), 220, 142);
            // The cancel button is collapsed, so the dialog can only be confirmed and a selection
            // is always read afterwards.
            ConicSegment.SetVisibility(dialog.CancelButton, Visibility.Collapsed, 53, 86);
            object[] names = this.localizer.GetLanguages().GetNames();
            for (int i = 0; i < names.Length; i++)
            {
                string item = (string)names[i];
                ElementSearch.AddItem(Face3D.GetItems(dialog.ModeBox, 389, 491), item, 480, 404);
                // Both sides are lowercased before the ContainsText test, so case does not matter.
                // When several items pass, each later one replaces the earlier selection, and the
                // last match wins.
                if (SortedCollection.ContainsText(ItemListEventArgs.LowerCaseText(CrossShape.GetNativeName(this.culture, 1009, 1022), 518, 604), ItemListEventArgs.LowerCaseText(item, 580, 542), 884, 830))
                {
                    StringListEditor.SetSelectedValue(dialog.ModeBox, item, 349, 281);
                }
            }
            // If no language matched the culture, the first item is preselected.
            if (dialog.ModeBox.SelectedIndex < 0)
            {
                dialog.ModeBox.SelectedIndex = 0;
            }
            dialog.ShowDialog();
            // The index-to-name lookup relies on the ModeBox order matching the localizer's
            // language list, since ModeBox holds no other key.
            this.currentScriptName = (string)this.localizer.GetLanguages().GetName(dialog.ModeBox.SelectedIndex);
            this.localizer.SetLanguage(this.currentScriptName);
        }

        private void ShowOptionsDialog()
        {
            if (!this.isReady)
            {
                return;
            }
            OverlayWindow dialog = new OverlayWindow();
            ShapeGroup.SetContent(dialog.StatusLabel, PageEnumerator.JoinText(this.localizer.Translate(StringDecoder.DecryptString(428063193)), StringDecoder.DecryptString(428062892), 455, 463), 353, 307);
            ConicSegment.SetVisibility(dialog.CancelButton, Visibility.Collapsed, 17, 114);
            ElementSearch.AddItem(Face3D.GetItems(dialog.ModeBox, 876, 770), this.localizer.Translate(StringDecoder.DecodeString(1390533380)), 46, 90);
            ElementSearch.AddItem(Face3D.GetItems(dialog.ModeBox, 927, 1009), this.localizer.Translate(StringDecoder.DecodeString2(417595801)), 272, 356);
            // The preselected entry is looked up by its translated text, so it must match one of
            // the two translated items added above.
            StringListEditor.SetSelectedValue(dialog.ModeBox, this.localizer.Translate(StringDecoder.DecodeString4(978986711)), 1016, 956);
            // With no matching text, GetSelectedIndex stays negative and the first entry is
            // chosen.
            if (ProjectTreeControl.GetSelectedIndex(dialog.ModeBox, 558, 574) < 0)
            {
                dialog.ModeBox.SelectedIndex = 0;
            }
            dialog.ShowDialog();
            if (dialog.ModeBox.SelectedIndex == 0)
            {
                this.settingsStore.SetValue(StringDecoder.DecodeText(1401823032), 1);
            }
            else
            {
                this.settingsStore.SetValue(StringDecoder.DecryptString2(920046699), 0);
            }
            // ApplyDefaults reruns so that units and the default label follow the value just
            // stored.
            this.ApplyDefaults();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // State, history and options are saved first, before any teardown, so they are written
            // even when an early-exit branch below returns.
            AppPaths.SaveState();
            AppPaths.SaveHistory();
            AppPaths.SaveOptions();
            // The output panel's content is saved before Clear empties it.
            this.outputPanel2.SaveContent();
            this.outputPanel2.Clear();
            this.LoadPages();
            this.colorThemeManager.Save();
            SlideshowWindow.StopTimer(this.autoSaveTimer, 971, 1011);
            // The save prompt appears only when dockHost exists and reports changes. The message
            // is the translated text with one placeholder replaced by the capitalized document
            // title.
            if (this.dockHost != null && this.dockHost.IsModified() && UiHelpers.ShowMessage(TextRendererBase.ReplaceText(this.localizer.Translate(StringDecoder.DecodeString(1390533383)), StringDecoder.DecodeString(1390533301), StringExtensions2.Capitalize(this.dockHost.GetTitle()), 95, 44), this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question, 501, 419) == MessageBoxResult.Yes)
            {
                // The drawing is activated first, as the save handler saves the active document.
                this.documentPanel.Activate();
                this.SaveActiveDocument(this.newMenuItem, new RoutedEventArgs());
            }
            // With a pending print, the application exits at once. None of the cleanup below runs,
            // and base.OnClosing is not reached.
            if (this.isPrintPending)
            {
                EntryListReader.ExitApplication(399, 413);
                return;
            }
            // After a load error, the log file is opened in an external process if it exists, and
            // the application exits without the remaining cleanup.
            if (this.hasLoadError)
            {
                if (ViewportController.FileExists(FileLogger.LogPath, 144, 194))
                {
                    SpiralPlotter.StartProcess(FileLogger.LogPath, 1012, 1001);
                }
                EntryListReader.ExitApplication(931, 945);
                return;
            }
            this.OnCancelRequested();
            this.colorThemeManager.SetEnabled(false);
            ShapeGroup.SetContent(this.documentPane, null, 108, 62);
            // The document pane's content is cleared first, and the pane is hidden only if it is
            // currently visible.
            if (BranchGenerator.GetVisibility(this.documentPane, 945, 959) == Visibility.Visible)
            {
                ToolOperation.HideContent(this.documentPane, 336, 264);
            }
            Tesselator.DisposeInstance();
            if (this.toolbarHost != null && this.toolbarHost.IsOpen())
            {
                this.toolbarHost.Close();
            }
            Polygon3D.SetVisibility(this, Visibility.Hidden, 773, 871);
            EntityList.Instance.Refresh();
            this.layerManager.Release();
            this.activePreview.Release();
            this.exportService.Stop();
            this.importService.Stop();
            this.dispatcherHelper.Shutdown();
            this.editorSession.Close();
            if (this.scriptView != null)
            {
                this.scriptView.Dispose();
            }
            if (this.dockManager != null)
            {
                this.dockManager.SaveLayout();
            }
            if (this.compilerHost != null)
            {
                this.compilerHost.Shutdown();
            }
            this.editorSettings.Dispose();
            if (this.toolPanel != null)
            {
                this.toolPanel.Dispose();
            }
            // ExitAllFrames runs after the services and views above are stopped or disposed, so no
            // nested dispatcher loop is left running on them.
            Dispatcher.ExitAllFrames();
            try
            {
                // Any exception from closing the single-instance mutex is swallowed, so shutdown
                // continues.
                if (this.singleInstanceMutex != null)
                {
                    this.singleInstanceMutex.Close();
                }
            }
            catch
            {
            }
            // When isDirty2 is set, a new instance is started from the executable path. The mutex
            // has already been closed, so the new instance can acquire it.
            if (this.isDirty2)
            {
                Process.Start(System.Windows.Forms.Application.ExecutablePath);
            }
            base.OnClosing(e);
        }

        private void ApplyLayout()
        {
            // Loading is switched off at the start, and busy is cleared only at the very end of
            // this method.
            AppPaths.SetLoading(false);
            ImageHelper.ApplyIcon(this);
            string theme = this.settingsStore.GetString(StringDecoder.DecryptString4(1188681328), StringDecoder.DecryptString2(920046698));
            // A theme value that passes the ContainsText test is applied as a Uri (relative or
            // absolute). Any other value goes to RulerEntry.ApplyTheme as plain text. In both
            // cases the same string is then passed to OpenPath.
            if (SortedCollection.ContainsText(theme, StringDecoder.DecryptString3(871140060), 959, 1013))
            {
                ToolpathGenerator.ApplyTheme(new Uri(theme, UriKind.RelativeOrAbsolute), 338, 342);
            }
            else
            {
                RulerEntry.ApplyTheme(theme, 317, 378);
            }
            this.OpenPath(theme);
            // The current Scale is passed as the fallback, so a missing setting leaves the
            // explorer scale unchanged.
            this.explorerView.Scale = this.settingsStore.GetDouble(StringDecoder.DecodeString3(1596659503), this.explorerView.Scale);
            this.settingsStore.GetColor(StringDecoder.DecryptString4(1188681331), ElementBuilder.ResolveColor(1018, 1004));
            this.settingsStore.GetColor(StringDecoder.ResolveCachedString(1265196706), LinePrimitive.GetNamedColor(972, 998));
            this.settingsStore.GetColor(StringDecoder.DecodeString4(978986710), PageCache.GetColor(61, 16));
            this.settingsStore.GetColor(StringDecoder.DecodeString2(417595800), ElementBuilder.ResolveColor(855, 837));
            this.settingsStore.GetColor(StringDecoder.DecodeString3(1596659488), PageCache.GetColor(532, 565));
            this.settingsStore.GetColor(StringDecoder.DecryptString4(1188681330), OperationList.GetColor(437, 311));
            this.settingsStore.GetColor(StringDecoder.ResolveCachedString(1265196707), PageCache.GetColor(270, 299));
            this.settingsStore.GetColor(StringDecoder.DecodeString4(978986709), LinePrimitive.GetNamedColor(549, 523));
            this.settingsStore.GetColor(StringDecoder.DecodeString2(417595803), PageCache.GetColor(34, 12));
            this.settingsStore.GetColor(StringDecoder.DecodeString3(1596659489), OperationList.GetColor(367, 488));
            this.settingsStore.GetColor(StringDecoder.DecryptString4(1188681333), StrokeRenderer.SelectNamedColor(181, 134));
            this.settingsStore.GetColor(StringDecoder.ResolveCachedString(1265196704), StrokeRenderer.SelectNamedColor(739, 728));
            this.settingsStore.GetColor(StringDecoder.DecodeString4(978986708), PageCache.GetColor(713, 739));
            this.settingsStore.GetColor(StringDecoder.DecodeString2(417595802), ElementBuilder.ResolveColor(439, 416));
            this.settingsStore.GetColor(StringDecoder.DecodeString3(1596659490), ElementBuilder.ResolveColor(428, 442));
            this.settingsStore.GetColor(StringDecoder.DecryptString4(1188681332), SweepShape.PickColor(1000, 1008));
            this.settingsStore.GetColor(StringDecoder.ResolveCachedString(1265196705), PageCache.GetColor(540, 563));
            this.settingsStore.GetColor(StringDecoder.DecodeString4(978986715), FileUtilities.ColorFromCode(284, 275));
            this.settingsStore.GetColor(StringDecoder.DecodeString2(417595805), FileUtilities.ColorFromCode(508, 502));
            this.settingsStore.GetColor(StringDecoder.DecodeString3(1596659491), OperationList.GetColor(622, 742));
            SplineCurve.SetFontFamily(this, new FontFamily(this.settingsStore.GetString(StringDecoder.DecodeText(1401823033), StringDecoder.DecodeString2(417595804))), 263, 317);
            double fontSize = this.settingsStore.GetDouble(StringDecoder.ResolveCachedString(1265196710), 12d);
            // A stored size of zero or below is replaced by 12 so the window never gets a
            // non-positive font size.
            if (fontSize <= 0d)
            {
                fontSize = 12d;
            }
            MultiSelectTreeView.SetFontSize(this, fontSize, 851, 825);
            // The explorer font is 1.5 smaller than the window's font as read back. With a size of
            // 12 it becomes 10.5.
            ApplicationHelpers.SetFontSize(this.explorerView, ColorPickerControl.GetFontSize(this, 883, 864) - 1.5, 540, 536);
            PathNode.DefaultFillColor = this.settingsStore.GetColor(StringDecoder.DecodeString4(978986714), Marker.ResolveColor(868, 999));
            PathNode.EndColor = this.settingsStore.GetColor(StringDecoder.DecryptString4(1188681335), OperationList.GetColor(270, 369));
            ShapeElement.HighlightColor = this.settingsStore.GetColor(StringDecoder.DecodeString2(417595807), OperationList.GetColor(66, 61));
            // The header and footer each get their own stored X and Y scale factors, each
            // defaulting to 0.9.
            MainWindow.SetLayoutTransform(this.editorSession.HeaderPanel, new ScaleTransform(this.settingsStore.GetDouble(StringDecoder.DecodeString(1390533382), 0.9), this.settingsStore.GetDouble(StringDecoder.DecodeString3(1596659492), 0.9)), 592, 612);
            MainWindow.SetLayoutTransform(this.editorSession.FooterPanel, new ScaleTransform(this.settingsStore.GetDouble(StringDecoder.DecodeString4(978986713), 0.9), this.settingsStore.GetDouble(StringDecoder.DecryptString(428063198), 0.9)), 220, 232);
            // The stored factor is multiplied by 100 to get a pixel width, so the default 0.9
            // gives a 90-pixel side column.
            this.editorSession.SideColumn.Width = new GridLength(this.settingsStore.GetDouble(StringDecoder.DecryptString2(920046709), 0.9) * 100d);
            // SetIsActive is called only when the stored flag differs from the current state, so
            // an unchanged setting triggers no call.
            if (ConnectorShape.GetIsActive() != this.settingsStore.GetBool(StringDecoder.DecryptString2(920046708), true))
            {
                ConnectorShape.SetIsActive(this.settingsStore.GetBool(StringDecoder.DecodeString4(978986712), true));
            }
            this.settingsStore.GetString(StringDecoder.DecodeString2(417595806), StringDecoder.DecodeText(1401823034));
            this.SetFullScreen(this.settingsStore.GetBool(StringDecoder.DecryptString(428063199), false));
            this.ApplyDefaults();
            // Keys are read with suffixes 9 down to 0, so entry 0 is the last one passed to
            // AddRecentFile. Paths whose file no longer exists are skipped.
            for (int index = 9; index >= 0; index--)
            {
                string recentFile = this.settingsStore.GetString(StringDecoder.ResolveCachedString(1265196711) + index.ToString(), StringDecoder.DecryptString(428062858));
                if (File.Exists(recentFile))
                {
                    this.AddRecentFile(recentFile);
                }
            }
            // The stored integer is cast straight to HorizontalAlignment. The default 0 is Left.
            this.editorSession.HeaderPanel.HorizontalAlignment = (HorizontalAlignment)this.settingsStore.GetInt(StringDecoder.DecryptString4(1188681334), 0);
            // The panel visibility setting is applied only when ValidateRuleSixteen passes.
            // Otherwise the panels keep their current visibility.
            if (CodeChecker.Instance.ValidateRuleSixteen())
            {
                this.SetPanelVisibility(this.settingsStore.GetBool(StringDecoder.DecryptString2(920046711), true));
            }
            this.RefreshLayout();
            AppPaths.SetBusy(false);
        }

        private void ApplyDefaults()
        {
            // A stored 1, which is also the default, selects metric units. Any other value selects
            // inch units.
            if (this.settingsStore.GetInt(StringDecoder.DecryptString(428063196), 1) == 1)
            {
                CurveGeometry.UseMetricUnits();
                CurveGeometry.DefaultLabel = StringDecoder.DecodeString3(1596659493);
                // The loop limit is read from settingsStore on every pass. With the default 6, six
                // separators are appended to the starting label. A stored 0 or a negative number
                // appends none.
                for (int i = 0; i < this.settingsStore.GetInt(StringDecoder.DecodeString(1390533377), 6); i++)
                {
                    CurveGeometry.DefaultLabel = PageEnumerator.JoinText(CurveGeometry.DefaultLabel, StringDecoder.DecryptString3(871140051), 270, 262);
                }
            }
            else
            {
                CurveGeometry.UseInchUnits();
                CurveGeometry.DefaultLabel = StringDecoder.DecodeString(1390533376);
                // The inch branch uses its own count key, defaulting to 8, so with the default the
                // label gets eight appended pieces.
                for (int i = 0; i < this.settingsStore.GetInt(StringDecoder.DecodeString3(1596659494), 8); i++)
                {
                    CurveGeometry.DefaultLabel = PageEnumerator.JoinText(CurveGeometry.DefaultLabel, StringDecoder.ResolveCachedString(1265196883), 102, 110);
                }
            }
            // The active task and compile service take the unit of the chosen mode: the stored 1
            // is Millimeter and 0 is Inch.
            TORVITRO.GraphicsUnit unit = (TORVITRO.GraphicsUnit)this.settingsStore.GetInt(StringDecoder.DecryptString(428063196), 1);
            // The unit is pushed only to services that exist yet. ApplyDefaults can run before
            // activeTask or compileService is created.
            if (this.activeTask != null)
            {
                this.activeTask.SetUnit(unit);
            }
            if (this.compileService != null)
            {
                this.compileService.SetUnit(unit);
            }
            // The unit header refreshes last, after the units and the label are both set.
            this.UpdateUnitHeader();
        }
    }
}
