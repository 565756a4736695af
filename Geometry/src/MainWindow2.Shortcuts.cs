/*
 * Routes keyboard shortcuts for the window to its menu and document handlers, and switches the
 * window between bordered and borderless full-screen. The key handler tests every shortcut in turn
 * against the pressed key, the held modifiers and which docked content is active, so one press can
 * run more than one block. Some shortcuts apply only while a particular pane is the active content
 * or the active task is the document tree. A separate pair of handlers enables or disables a fixed
 * group of controls as a panel opens or closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Geometry
{
    public partial class MainWindow2 : System.Windows.Window
    {
        /// <summary>
        /// No block returns early and setting e.Handled does not stop later checks, so F1 runs both
        /// the settings toggle here and the script handler further down. Ctrl checks mask only the
        /// Control bit, so Ctrl+Shift+N still counts as Ctrl+N.
        /// </summary>
        private void OnShortcutKeyDown(object sender, KeyEventArgs e)
        {
            // F11 toggles only when Ctrl is not held, and e.Handled is left unset. Any style other
            // than SingleBorderWindow counts as full screen and leads back to the bordered style.
            if ((e.Key == Key.F11) && ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control))
            {
                if (WindowStyle == WindowStyle.SingleBorderWindow)
                {
                    SetFullScreen(true);
                }
                else
                {
                    SetFullScreen(false);
                }
            }
            if (e.Key == Key.F1)
            {
                // Writes the negation of the boolean that is read back, where a missing value
                // reads as true, so with nothing stored the first press writes false. The new
                // value is written before ApplySettings runs so that it sees the change.
                settingsStore.SetValue(StringDecoder.DecodeText(1401822999), !settingsStore.GetBoolOrDefault(StringDecoder.ResolveCachedString(1265196786), true));
                editorSession.ApplySettings();
                e.Handled = true;
            }
            if (e.Key == Key.F5)
            {
                OnOpenFile(helpLicenseMenuItem, null);
                e.Handled = true;
            }
            if (e.Key == Key.F6)
            {
                OnExitClicked(helpLicenseMenuItem, null);
                e.Handled = true;
            }
            if ((e.Key == Key.N) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                OnNewDrawingClick(helpLicenseMenuItem, null);
                e.Handled = true;
            }
            if ((e.Key == Key.O) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                OnOpenFileClick(helpLicenseMenuItem, null);
                e.Handled = true;
            }
            // Ctrl+S saves when either of two panes is active; the block below repeats it for a
            // third pane.
            if (ReferenceEquals(dockingManager.ActiveContent, documentPane) || ReferenceEquals(dockingManager.ActiveDocument, dockedPanel))
            {
                if ((e.Key == Key.S) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                {
                    SaveActiveDocument(helpMenu2, null);
                    e.Handled = true;
                }
            }
            if (ReferenceEquals(dockingManager.ActiveContent, documentPanel))
            {
                if ((e.Key == Key.S) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                {
                    SaveActiveDocument(helpMenu2, null);
                    e.Handled = true;
                }
                if ((e.Key == Key.X) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                {
                    ApplySelection(helpLicenseMenuItem, null);
                    e.Handled = true;
                }
                if ((e.Key == Key.C) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                {
                    CountSelectedItems(fitWidthMenuItem, null);
                    e.Handled = true;
                }
                if ((e.Key == Key.V) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                {
                    ConvertSelection(InitializeEventHandlers, null);
                    e.Handled = true;
                }
                if ((e.Key == Key.Y) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                {
                    OnNewMenuClick(null, null);
                    e.Handled = true;
                }
                if ((e.Key == Key.Z) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                {
                    OnSaveMenuClick(null, null);
                    e.Handled = true;
                }
                // Delete acts only when the tree is the active task and something is selected.
                // ReportEntityCount runs before the selection is deleted, and Refresh runs after
                // it so that the tree shows the removal.
                if ((e.Key == Key.Delete) && ReferenceEquals(activeTask, documentTree) && autoRecoveryService.HasSelection())
                {
                    ReportEntityCount(helpMenu, null);
                    e.Handled = true;
                    activeTask.GetSelection().Delete(true);
                    activeTask.Refresh();
                }
                // The mask requires both Ctrl and Shift, so plain Ctrl+K does not match, while an
                // extra Alt is still accepted. This block resets the task, empties every operation
                // list from the compile service, refreshes and logs a message, without marking the
                // key handled.
                if ((e.Key == Key.K) && ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift)))
                {
                    activeTask.Reset();
                    foreach (OperationList operations in compileService.GetOperationLists())
                    {
                        operations.ClearOperations();
                    }
                    activeTask.Refresh();
                    FileLogger.Write(new object[] { StringDecoder.DecodeText(1401823208) });
                }
                // Logs each node of each layer with its z-order, joined by a separator string.
                if ((e.Key == Key.L) && ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift)))
                {
                    foreach (Layer3 layer in activeTask.GetLayers())
                    {
                        foreach (PathNode node in layer)
                        {
                            FileLogger.Write(new object[] { node.GetName() + StringDecoder.DecodeString(1390533599) + node.GetZOrder() });
                        }
                    }
                }
                if ((e.Key == Key.P) && ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift)))
                {
                    // Keeps the first node seen for each z-order. Each later node with the same
                    // z-order logs the kept node's anchor and then its own. For example, z-orders
                    // 3, 5, 3 produce one pair of anchors, for the first and third nodes.
                    Dictionary<int, PathNode> nodesByOrder = new Dictionary<int, PathNode>();
                    foreach (Layer3 layer in activeTask.GetLayers())
                    {
                        foreach (PathNode node in layer)
                        {
                            if (nodesByOrder.ContainsKey(node.GetZOrder()))
                            {
                                FileLogger.Write(new object[] { nodesByOrder[node.GetZOrder()].GetAnchor() });
                                FileLogger.Write(new object[] { node.GetAnchor() });
                            }
                            else
                            {
                                nodesByOrder.Add(node.GetZOrder(), node);
                            }
                        }
                    }
                    FileLogger.Write(new object[] { StringDecoder.DecryptString2(920046683) });
                }
                // G and U need no modifiers but apply only while the document tree is the active
                // task.
                if (ReferenceEquals(activeTask, documentTree))
                {
                    if (e.Key == Key.G)
                    {
                        documentTree.ResetView();
                        e.Handled = true;
                    }
                    if (e.Key == Key.U)
                    {
                        documentTree.ZoomToFit();
                        e.Handled = true;
                    }
                }
            }
            if ((e.Key == Key.I) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                documentOptions.GetCamera().ResetView();
                e.Handled = true;
            }
            if (e.Key == Key.F1)
            {
                OnRunScriptClick(contextUnlockItem, null);
            }
            // A and M fire only without Ctrl, when instanceCount is not 14 and compileService is
            // the same object as editorSettings. Neither marks the key handled.
            if ((e.Key == Key.A) && ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control) && (instanceCount != 14) && ReferenceEquals(compileService, editorSettings))
            {
                autoRecoveryService.SelectAll();
            }
            if ((e.Key == Key.M) && ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control) && (instanceCount != 14) && ReferenceEquals(compileService, editorSettings))
            {
                autoRecoveryService.StartMeasure();
            }
        }

        /// <summary>
        /// True only for WindowStyle.None, the style that SetFullScreen(true) sets.
        /// </summary>
        private bool IsBorderless()
            {
                return WindowStyle == WindowStyle.None;    
            }

        /// <summary>
        /// The style is removed before the window is maximized, so the maximized window has no
        /// border. Leaving full screen restores only the border and leaves WindowState as it is.
        /// </summary>
        private void SetFullScreen(bool makeFullScreen)
        {
            if (makeFullScreen)
            {
                WindowStyle = WindowStyle.None;
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowStyle = WindowStyle.SingleBorderWindow;
            }
        }

        /// <summary>
        /// Enables the shared group of controls when the panel opens; OnPanelClosed disables the
        /// same group.
        /// </summary>
        private void OnPanelOpened(object sender, EventArgs e)
        {
            SetPanelsEnabled(true);
        }

        private void OnPanelClosed(object sender, EventArgs e)
        {
            SetPanelsEnabled(false);
        }

        /// <summary>
        /// Sets one flag on all six controls, so they are always enabled or disabled together.
        /// </summary>
        private void SetPanelsEnabled(bool enabled)
        {
            scriptList.IsEnabled = enabled;
            documentContext.IsEnabled = enabled;
            pythonCompiler.IsEnabled = enabled;
            explorerView.IsEnabled = enabled;
            codeEditor.IsEnabled = enabled;
            editor.IsEnabled = enabled;
        }
    }
}
