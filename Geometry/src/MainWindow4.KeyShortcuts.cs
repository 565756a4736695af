/*
 * Maps keyboard shortcuts in the main window to menu handlers and document actions, and holds the
 * full-screen and panel-enable helpers. OnWindowKeyDown tests the key in a series of independent
 * if blocks, not an else-if chain, so one key press passes through every block and can fire more
 * than one action. Several blocks also depend on which docking content, document or node is
 * active. F11 goes through SetFullScreen, which switches WindowStyle and WindowState.
 * OnPanelsEnabled and OnPanelsDisabled both forward to SetPanelsEnabled, which applies one flag to
 * six controls.
 */
#pragma warning disable 1591

namespace Geometry {
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow4 : System.Windows.Window, System.Windows.Markup.IComponentConnector {

        /// <summary>
        /// Control checks mask Keyboard.Modifiers with Control alone, so extra Shift or Alt still
        /// match: Ctrl+Shift+O opens a file just like Ctrl+O. Each handler call passes a menu item
        /// or null as sender and null event args. Only some blocks set e.Handled; the others let
        /// the event keep routing.
        /// </summary>
        private void OnWindowKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if ((e.Key == System.Windows.Input.Key.F11)) {
                // F11 toggles only while Control is not held. A window in SingleBorderWindow goes
                // full screen. Any other style, not only None, is set back to a bordered window.
                // This block does not set e.Handled.
                if (((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) 
                            != System.Windows.Input.ModifierKeys.Control)) {
                    if ((this.WindowStyle == System.Windows.WindowStyle.SingleBorderWindow)) {
                        this.SetFullScreen(true);
                    }
                    else {
                        this.SetFullScreen(false);
                    }
                }
            }
            if ((e.Key == System.Windows.Input.Key.F1)) {
                // F1 stores, under one decoded key, the inverse of a flag read under a decoded key
                // with a default of true. The camera controller is then refreshed, and the event
                // is marked handled.
                this.appController.SetValue(StringDecoder.DecodeString3(1419167517), 
                        !this.appController.GetBool(StringDecoder.DecryptString(65597053), true));
                this.cameraService.GetController().Refresh();
                e.Handled = true;
            }
            if ((e.Key == System.Windows.Input.Key.F5)) {
                // F5 and F6 need no modifier and act whatever content is active.
                this.OnOpenDocumentClick(this.gotoMenuItem, null);
                e.Handled = true;
            }
            if ((e.Key == System.Windows.Input.Key.F6)) {
                this.OnSettingsClick(this.gotoMenuItem, null);
                e.Handled = true;
            }
            if ((e.Key == System.Windows.Input.Key.N)) {
                // Ctrl+N and Ctrl+O also work whatever content is active.
                if (((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) 
                            == System.Windows.Input.ModifierKeys.Control)) {
                    this.OnNewClick(this.gotoMenuItem, null);
                    e.Handled = true;
                }
            }
            if ((e.Key == System.Windows.Input.Key.O)) {
                if (((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) 
                            == System.Windows.Input.ModifierKeys.Control)) {
                    this.OnOpenFileClick(this.gotoMenuItem, null);
                    e.Handled = true;
                }
            }
            // Ctrl+S saves when documentContent2 is the active content or outputPanel is the
            // active document. The next block gives the same shortcut when documentPane is active.
            if ((object.ReferenceEquals(this.dockingManager.ActiveContent, this.documentContent2) 
                        || object.ReferenceEquals(this.dockingManager.ActiveDocument, this.outputPanel))) {
                if ((e.Key == System.Windows.Input.Key.S)) {
                    if (((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) 
                                == System.Windows.Input.ModifierKeys.Control)) {
                        this.OnSaveFileClick(this.helpMenu, null);
                        e.Handled = true;
                    }
                }
            }
            // Every shortcut from here through the G and U block applies only while documentPane
            // is the active content.
            if (object.ReferenceEquals(this.dockingManager.ActiveContent, this.documentPane)) {
                if ((e.Key == System.Windows.Input.Key.S)) {
                    if (((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) 
                                == System.Windows.Input.ModifierKeys.Control)) {
                        this.OnSaveFileClick(this.helpMenu, null);
                        e.Handled = true;
                    }
                }
                // Ctrl+X, C, V, Y and Z are bound here to OnReloadClick, OnRefreshClick4,
                // RebuildShapes, OnSaveClick2 and OnUndoClick. Each marks the event handled so it
                // stops routing.
                if ((e.Key == System.Windows.Input.Key.X)) {
                    if (((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) 
                                == System.Windows.Input.ModifierKeys.Control)) {
                        this.OnReloadClick(this.gotoMenuItem, null);
                        e.Handled = true;
                    }
                }
                if ((e.Key == System.Windows.Input.Key.C)) {
                    if (((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) 
                                == System.Windows.Input.ModifierKeys.Control)) {
                        this.OnRefreshClick4(this.rulersMenuItem, null);
                        e.Handled = true;
                    }
                }
                if ((e.Key == System.Windows.Input.Key.V)) {
                    if (((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) 
                                == System.Windows.Input.ModifierKeys.Control)) {
                        this.RebuildShapes(this.commentMenuItem, null);
                        e.Handled = true;
                    }
                }
                if ((e.Key == System.Windows.Input.Key.Y)) {
                    if (((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) 
                                == System.Windows.Input.ModifierKeys.Control)) {
                        this.OnSaveClick2(null, null);
                        e.Handled = true;
                    }
                }
                if ((e.Key == System.Windows.Input.Key.Z)) {
                    if (((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) 
                                == System.Windows.Input.ModifierKeys.Control)) {
                        this.OnUndoClick(null, null);
                        e.Handled = true;
                    }
                }
                // Delete needs no modifier. It acts only when the active document is the
                // drawing and something is selected. The export handler deletes the selection; the
                // selection is then dropped and the drawing redrawn.
                if ((e.Key == System.Windows.Input.Key.Delete)) {
                    if (object.ReferenceEquals(this.activeDocument, this.drawing)) {
                        if (this.commandRouter.HasSelection()) {
                            this.OnExportClick(this.panelsMenuItem, null);
                            e.Handled = true;
                            this.activeDocument.RemoveSelection();
                            this.activeDocument.Redraw();
                        }
                    }
                }
                if ((e.Key == System.Windows.Input.Key.K)) {
                    // K, L and P need both Shift and Control held; the mask ignores Alt.
                    // Ctrl+Shift+K first opens an update on the active document, then empties
                    // every drill operation list of the active node. It then redraws and logs a
                    // decoded message, and does not set e.Handled.
                    if (((System.Windows.Input.Keyboard.Modifiers & (System.Windows.Input.ModifierKeys.Shift | System.Windows.Input.ModifierKeys.Control)) 
                                == (System.Windows.Input.ModifierKeys.Shift | System.Windows.Input.ModifierKeys.Control))) {
                        this.activeDocument.BeginUpdate();
                        foreach (DrillOperationList operations in this.activeNode.GetDrillOperations()) {
                            operations.ClearOperations();
                        }
                        this.activeDocument.Redraw();
                        Logger.Write(new object[] {
                                    StringDecoder.DecodeString3(1419167516)});
                    }
                }
                if ((e.Key == System.Windows.Input.Key.L)) {
                    if (((System.Windows.Input.Keyboard.Modifiers & (System.Windows.Input.ModifierKeys.Shift | System.Windows.Input.ModifierKeys.Control)) 
                                == (System.Windows.Input.ModifierKeys.Shift | System.Windows.Input.ModifierKeys.Control))) {
                        // Writes one log line for each shape in every group: its name, then a
                        // decoded string, then its Z index.
                        foreach (ElementGroup group in this.activeDocument.GetGroups()) {
                            foreach (Shape2 shape in group) {
                                Logger.Write(new object[] {
                                            string.Concat(shape.Name(), StringDecoder.DecodeString2(673209828), shape.ZIndex())});
                            }
                        }
                    }
                }
                if ((e.Key == System.Windows.Input.Key.P)) {
                    if (((System.Windows.Input.Keyboard.Modifiers & (System.Windows.Input.ModifierKeys.Shift | System.Windows.Input.ModifierKeys.Control)) 
                                == (System.Windows.Input.ModifierKeys.Shift | System.Windows.Input.ModifierKeys.Control))) {
                        // Finds shapes that share a Z index. The first shape seen for an index is
                        // kept. Each later shape with that index logs the kept shape's layout and
                        // then its own. For Z indices 3, 5, 3, 3, the first shape is logged twice,
                        // paired with the third shape and then the fourth. A decoded message is
                        // logged at the end even when no duplicates turn up.
                        System.Collections.Generic.Dictionary<int, Shape2> shapesByIndex = 
                                new System.Collections.Generic.Dictionary<int, Shape2>();
                        foreach (ElementGroup group in this.activeDocument.GetGroups()) {
                            foreach (Shape2 shape in group) {
                                if (shapesByIndex.ContainsKey(shape.ZIndex())) {
                                    Logger.Write(new object[] {
                                                shapesByIndex[shape.ZIndex()].Layout()});
                                    Logger.Write(new object[] {
                                                shape.Layout()});
                                }
                                else {
                                    shapesByIndex.Add(shape.ZIndex(), shape);
                                }
                            }
                        }
                        Logger.Write(new object[] {
                                    StringDecoder.DecodeString5(1122166329)});
                    }
                }
                // G and U have no modifier check, so Ctrl+G or Shift+U also group and ungroup.
                // They act only when the drawing is the active document.
                if (object.ReferenceEquals(this.activeDocument, this.drawing)) {
                    if ((e.Key == System.Windows.Input.Key.G)) {
                        this.drawing.Group();
                        e.Handled = true;
                    }
                    if ((e.Key == System.Windows.Input.Key.U)) {
                        this.drawing.Ungroup();
                        e.Handled = true;
                    }
                }
            }
            if ((e.Key == System.Windows.Input.Key.I)) {
                if (((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) 
                            == System.Windows.Input.ModifierKeys.Control)) {
                    this.canvas.GetView().Reset();
                    e.Handled = true;
                }
            }
            if ((e.Key == System.Windows.Input.Key.F1)) {
                // F1 reaches this second block after the block above has already flipped the flag
                // and marked the event handled. This handler then runs as well.
                this.OnRefreshClick3(this.clearRecentMenuItem, null);
            }
            // A and M are forwarded only without Control, only when pageIndex is not 14, and only
            // when the active node is drawingPages.
            if ((e.Key == System.Windows.Input.Key.A)) {
                // Neither the A block nor the M block sets e.Handled, so these keys keep routing
                // after being forwarded.
                if (((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) 
                            != System.Windows.Input.ModifierKeys.Control)) {
                    if ((this.pageIndex != 14)) {
                        if (object.ReferenceEquals(this.activeNode, this.drawingPages)) {
                            this.commandRouter.OnKeyA();
                        }
                    }
                }
            }
            if ((e.Key == System.Windows.Input.Key.M)) {
                if (((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) 
                            != System.Windows.Input.ModifierKeys.Control)) {
                    if ((this.pageIndex != 14)) {
                        if (object.ReferenceEquals(this.activeNode, this.drawingPages)) {
                            this.commandRouter.OnKeyM();
                        }
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        private bool IsBorderless() {
            // True only for WindowStyle.None, which is the style SetFullScreen(true) sets.
            return this.WindowStyle == System.Windows.WindowStyle.None;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetFullScreen(bool fullScreen) {
            // Entering full screen sets a borderless style and then maximizes the window. Leaving
            // only restores SingleBorderWindow and leaves WindowState untouched, so the window
            // stays maximized until something else changes it.
            if (fullScreen) {
                this.WindowStyle = System.Windows.WindowStyle.None;
                this.WindowState = System.Windows.WindowState.Maximized;
            }
            else {
                this.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
            }
        }

        /// <summary>
        /// Both of these event handlers ignore sender and args and forward a fixed flag to
        /// SetPanelsEnabled.
        /// </summary>
        private void OnPanelsEnabled(object sender, System.EventArgs e) {
            this.SetPanelsEnabled(true);
        }

        private void OnPanelsDisabled(object sender, System.EventArgs e) {
            this.SetPanelsEnabled(false);
        }

        private void SetPanelsEnabled(bool enabled) {
            // The same IsEnabled value goes to the clipboard, error panel, output log, details
            // panel, script editor and code editor, so they are always switched together.
            this.clipboard.IsEnabled = enabled;
            this.errorPanel.IsEnabled = enabled;
            this.OutputLog.IsEnabled = enabled;
            this.detailsPanel.IsEnabled = enabled;
            this.scriptEditor.IsEnabled = enabled;
            this.codeEditor.IsEnabled = enabled;
        }
    }
}

#pragma warning restore 1591
