/*
 * Maps keyboard input on the main window to commands, toggles a borderless full-screen mode, and
 * switches a fixed set of editing controls on or off together. HandleShortcutKeyDown checks the
 * key and modifiers, and for several keys also which docked content is active or which objects are
 * currently referenced. It then calls an existing click handler, passing a menu item or null as
 * sender and null as event args. Full-screen changes go through SetFullScreen. The two event
 * handlers at the end both go through SetEditingEnabled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Geometry
{
    public partial class MainWindow : Window
    {
        void HandleShortcutKeyDown(object sender, KeyEventArgs e)
        {
            // F11 with Ctrl held does nothing here. Any WindowStyle other than SingleBorderWindow
            // counts as full screen, so F11 restores the border.
            if (e.Key == Key.F11 && (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control) {
                if (WindowStyle == WindowStyle.SingleBorderWindow) SetFullScreen(true);
                else SetFullScreen(false);
            }
            // The script value is read with a default of true, so the first F1 on a script without
            // "openGl3d" stores false.
            if (e.Key == Key.F1) { activeScript.SetValue("openGl3d", !activeScript.GetBool("openGl3d", true)); documentController.Redraw(); e.Handled = true; }
            if (e.Key == Key.F5) { LoadDocumentFromFile(deleteMenuItem, null); e.Handled = true; }
            if (e.Key == Key.F6) { OnRefreshClicked(deleteMenuItem, null); e.Handled = true; }
            if (e.Key == Key.N && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) { OnResetLayoutClick(deleteMenuItem, null); e.Handled = true; }
            if (e.Key == Key.O && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) { OnOpenFileClick(deleteMenuItem, null); e.Handled = true; }
            // The test is Ctrl held with other modifiers ignored, so Ctrl+Shift+S also saves; it
            // only runs while one of these two panes is active.
            if ((dockingManager.ActiveContent == documentContent || dockingManager.ActiveContent == TemplateHelper)
                && e.Key == Key.S && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) {
                OnSaveFileClick(printMenuItem, null);
                e.Handled = true;
            }
            if (dockingManager.ActiveContent == documentContent2) {
                if (e.Key == Key.S && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) { OnSaveFileClick(printMenuItem, null); e.Handled = true; }
                if (e.Key == Key.X && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) { ReloadAndReport(deleteMenuItem, null); e.Handled = true; }
                if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) { RefreshView(editMenuItem, null); e.Handled = true; }
                if (e.Key == Key.V && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) { ExportShapes(deleteItem, null); e.Handled = true; }
                if (e.Key == Key.Y && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) { OnRevertClick(null, null); e.Handled = true; }
                if (e.Key == Key.Z && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) { OnApplyClick(null, null); e.Handled = true; }
                // Runs only when statusBar and documentModel are the same object and the layer
                // panel has a selection. The document is marked modified after ShowItemCount
                // returns.
                if (e.Key == Key.Delete && statusBar == documentModel && layerPanel.HasSelection()) {
                    ShowItemCount(addPageMenuItem, null);
                    e.Handled = true;
                    statusBar.GetDocument().SetModified(true);
                    statusBar.Update();
                }
                // Requires both Ctrl and Shift; Alt is not checked. Unlike the keys above, this
                // branch does not set e.Handled.
                if (e.Key == Key.K && (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift)) {
                    statusBar.Reset();
                    foreach (var toolpath in currentTree.GetToolpaths())
                        toolpath.DisposeItems();
                    statusBar.Update();
                    Logger2.Log(StringDecoder.DecryptString(1890623969));
                }
                if (e.Key == Key.L && (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift)) {
                    foreach (var group in statusBar.GetGroups())
                        foreach (var item in group)
                            Logger2.Log(string.Concat(item.Name, StringDecoder.DecodeString5(1434660623), item.ZOrder));
                }
                // Finds items that share a ZOrder. The dictionary keeps the first item seen for
                // each value. With A(z=3), B(z=5), C(z=3), D(z=3), it logs A and C transforms,
                // then A and D.
                if (e.Key == Key.P && (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift)) {
                    Dictionary<int, DrawingItem> ds = new Dictionary<int, DrawingItem>();
                    foreach (var group in statusBar.GetGroups())
                        foreach (var item in group) {
                            if (ds.ContainsKey(item.ZOrder)) {
                                Logger2.Log(ds[item.ZOrder].Transform);
                                Logger2.Log(item.Transform);
                            } else ds.Add(item.ZOrder, item);
                        }
                    Logger2.Log(StringDecoder.DecodeString(540081793));
                }
                if (statusBar == documentModel) {
                    // G and U have no modifier test, so they also fire with Ctrl, Shift or Alt
                    // held.
                    if (e.Key == Key.G) { documentModel.Run(); e.Handled = true; }
                    if (e.Key == Key.U) { documentModel.Undo(); e.Handled = true; }
                }
            }
            if (e.Key == Key.I && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) { documentView2.GetInsertTool().Start(); e.Handled = true; }
            // F1 also reaches this line after the script toggle earlier, so one press runs both.
            if (e.Key == Key.F1) OnAboutClick2(bookmarkMenuItem, null);
            // A and M act only without Ctrl, outside layoutMode 14, and while currentTree is the
            // same object as activePage.
            if (e.Key == Key.A && (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control && layoutMode != 14 && currentTree == activePage) layerPanel.SelectAll();
            if (e.Key == Key.M && (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control && layoutMode != 14 && currentTree == activePage) layerPanel.MergeSelected();
        }

        private bool IsBorderless()
        {
            return WindowStyle == WindowStyle.None;
        }

        /// <summary>
        /// Entering full screen removes the border and maximizes. Leaving only restores the border
        /// and keeps the current WindowState, so a maximized window stays maximized.
        /// </summary>
        private void SetFullScreen(bool fullScreen)
        {
            if (fullScreen) {
                WindowStyle = WindowStyle.None;
                WindowState = WindowState.Maximized;
                return;
            }
            WindowStyle = WindowStyle.SingleBorderWindow;
        }

        /// <summary>
        /// Event-handler signature so this can be attached to events directly; sender and args are
        /// ignored.
        /// </summary>
        private void EnableEditing(object sender, EventArgs e)
        {
            SetEditingEnabled(true);
        }

        private void DisableEditing(object sender, EventArgs e)
        {
            SetEditingEnabled(false);
        }

        /// <summary>
        /// Sets all six controls to the same state, so callers cannot enable only part of the
        /// editing surface.
        /// </summary>
        private void SetEditingEnabled(bool enabled)
        {
            RoutedEventBinder.IsEnabled = enabled;
            documentModel2.IsEnabled = enabled;
            macroRunner.IsEnabled = enabled;
            documentView.IsEnabled = enabled;
            codeEditor.IsEnabled = enabled;
            secondaryEditor.IsEnabled = enabled;
        }
    }
}
