/*
 * Handlers for the document tree: duplicating, recomputing and rebuilding the sheets
 * (OperationList) and shapes (ShapeElement) behind the selected TreeViewItems, plus inline
 * renaming and keyboard shortcuts. Each handler first copies the tree's current selection into its
 * own list and reads the model object from each item's Tag. The mutating handlers call
 * ClearSelection before their work and UpdateMenuState after it. Both helpers act only when
 * compileService and editorSettings are the same object.
 */
namespace Geometry
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Threading;
    
    
    public partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        #region usercode
        /// <summary>
        /// Duplicates the selection. A selected sheet becomes a new sheet holding clones of all its
        /// shapes. A selected shape is cloned into the sheet it already belongs to. If a shape and
        /// its sheet are both selected, the shape is copied twice: once into the new sheet and once
        /// into its own sheet.
        /// </summary>
        private void CollectSelectedNodes(object sender, EventArgs args) {
                        System.Collections.Generic.List<System.Windows.Controls.TreeViewItem> a = new System.Collections.Generic.List<System.Windows.Controls.TreeViewItem>(documentContext.itemTree.GetSelectedItems());
                        System.Collections.Generic.List<ShapeElement> l = new System.Collections.Generic.List<ShapeElement>();
                        System.Collections.Generic.List<OperationList> k = new System.Collections.Generic.List<OperationList>();
                        ClearSelection();
                        // Items whose Tag is neither a shape nor a sheet are ignored.
                        foreach (System.Windows.Controls.TreeViewItem j in a) {
                            if (j.Tag is ShapeElement) {
                                l.Add(j.Tag as ShapeElement);
                            }
                            if (j.Tag is OperationList) {
                                k.Add(j.Tag as OperationList);
                            }
                        }
                        for (int i = 0; i <= k.Count - 1; i++) {
                            OperationList h = k[i];
                            // Builds a unique sheet name from a localized prefix, a separator and
                            // a counter that starts at 1. If the names ending in 1 and 2 already
                            // exist, the loop runs twice and the counter ends at 3.
                            int g = 1;
                            string f = string.Concat(DocumentManager.Instance.GetString(StringDecoder.DecodeString4(978986998)), StringDecoder.DecodeString4(978986992), g.ToString());
                            while ((compileService.Sheets2().ContainsName(f))) {
                                f = string.Concat(DocumentManager.Instance.GetString(StringDecoder.DecryptString4(1188681280)), StringDecoder.DecryptString4(1188681579), (g = g + 1).ToString());
                            }
                            OperationList e = h.Clone(f);
                            // Picks the new sheet's color. With 10 or more sheets a fixed named
                            // color is used. Without a PropertyBag2 instance a fixed RGB color is
                            // used. Otherwise a setting is looked up by a key ending in the new
                            // sheet's position, such as 4 when 3 sheets exist, with a named color
                            // as the fallback.
                            if (compileService.Sheets2().Count >= 10) {
                                e.DisplayColor(StrokeRenderer.SelectNamedColor(452, 503));
                            } else if (PropertyBag2.Instance == null) {
                                e.DisplayColor(Color.FromRgb(112, 48, 160));
                            } else {
                                e.DisplayColor(PropertyBag2.Instance.GetColorOrDefault(string.Concat(StringDecoder.DecodeString2(417595826), (compileService.Sheets2().Count + 1).ToString()), StrokeRenderer.SelectNamedColor(744, 731)));
                            }
                            // The sheet is registered before it is filled, so each clone below is
                            // added to a sheet that is already in the collection.
                            compileService.AddSheet(e);
                            // Each clone is pointed at the new sheet and takes its color. The
                            // color and GetGroups calls are wrapped between SetLoading(true) and
                            // SetLoading(false), and the clone is added only after that.
                            foreach (ShapeElement d in h) {
                                ShapeElement b = d.Clone();
                                b.SetOwnerList(e);
                                b.SetLoading(true);
                                b.SetColor(e.DisplayColor());
                                b.GetGroups();
                                b.SetLoading(false);
                                e.AddOperation(b, true);
                            }
                        }
                        // Same sequence as the sheet branch, but the clone stays in the original
                        // shape's owner list and takes that list's color.
                        foreach (ShapeElement b in l) {
                            ShapeElement d = b.Clone();
                            d.SetOwnerList(b.GetOwnerList());
                            d.SetLoading(true);
                            d.SetColor(b.GetOwnerList().DisplayColor());
                            d.GetGroups();
                            d.SetLoading(false);
                            b.GetOwnerList().AddOperation(d, true);
                        }
                        UpdateMenuState();
                    }

        /// <summary>
        /// Recomputes the selected shapes, and every shape of the selected sheets, inside a
        /// BeginHighlight/EndHighlight pair. isDirty stays true for the whole pass.
        /// </summary>
        private void ReloadTree(object sender, EventArgs args) {
                        System.Collections.Generic.List<System.Windows.Controls.TreeViewItem> b;
                        ShapeElement g = null;
                        b = new System.Collections.Generic.List<System.Windows.Controls.TreeViewItem>(documentContext.itemTree.GetSelectedItems());
                        ClearSelection();
                        isDirty = true;
                        activeTask.BeginHighlight();
                        // Edge state is reset once before the loop, so the ClearEdges check below
                        // sees only what this pass produced.
                        ShapeElement.ResetEdges();
                        foreach (System.Windows.Controls.TreeViewItem a in b) {
                            if (a.Tag is ShapeElement) {
                                g = (ShapeElement)a.Tag;
                                if (g != null) {
                                    // Closed shapes only regroup; open shapes are fully rebuilt.
                                    if (g.IsClosed()) {
                                        g.GetGroups();
                                    } else {
                                        g.Rebuild();
                                    }
                                }
                            }
                            if (a.Tag is OperationList) {
                                foreach (ShapeElement c in (OperationList)a.Tag) {
                                    if (c != null) {
                                        if (c.IsClosed()) {
                                            c.GetGroups();
                                        } else {
                                            c.Rebuild();
                                        }
                                        // When ClearEdges returns true, the rest of this sheet's
                                        // shapes are skipped, and the loop moves on to the next
                                        // selected item.
                                        if (ShapeElement.ClearEdges()) {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // g holds the last selected shape, if any. Only that shape is refreshed,
                        // and nothing is refreshed when the selection held only sheets.
                        if (g != null) {
                            RefreshDocument(g, false);
                        }
                        UpdateMenuState();
                        activeTask.EndHighlight();
                        // The history is marked modified after highlighting ends, and listeners
                        // are notified before isDirty is cleared.
                        activeTask.History.SetModified(true);
                        activeTask.RaiseUpdated();
                        isDirty = false;
                    }

        private void OnEditRequested(object sender, EventArgs args) {
            BeginEdit();
        }

        /// <summary>
        /// Does nothing unless the compile service is the editor settings object itself.
        /// </summary>
        public void ClearSelection() {
            if (compileService == editorSettings) {
                editorSettings.IsDirty(false);
            }
        }

        /// <summary>
        /// Under the same guard as ClearSelection, marks the settings dirty, refreshes the editor
        /// controls, invalidates auto-recovery and raises the task's update event.
        /// </summary>
        public void UpdateMenuState() {
            if (compileService == editorSettings) {
                editorSettings.IsDirty(true);
                editorSettings.Sheets2();
                editorSession.RefreshControlState();
                autoRecoveryService.Invalidate(true);
                activeTask.RaiseUpdated();
            }
        }

        /// <summary>
        /// Regenerates toolpaths for the selected sheets, or for the active sheet when no sheet is
        /// selected. It then repopulates each sheet's tree node with one child per shape. With
        /// nothing selected and no active sheet, only the busy toggle and the menu update run.
        /// </summary>
        private void RebuildTree() {
            System.Collections.Generic.List<OperationList> a = new System.Collections.Generic.List<OperationList>();
            System.Collections.Generic.List<System.Windows.Controls.TreeViewItem> b = new System.Collections.Generic.List<System.Windows.Controls.TreeViewItem>(documentContext.itemTree.GetSelectedItems());
            foreach (System.Windows.Controls.TreeViewItem c in b) {
                if (c.Tag is OperationList) {
                    a.Add(c.Tag as OperationList);
                }
            }
            if (a.Count == 0 && editorSettings.ActiveSheet() != null) {
                a.Add(editorSettings.ActiveSheet());
            }
            dockHost.SetBusy(true);
            foreach (OperationList d in a) {
                d.BuildToolpath();
                // Tree items are matched to sheets by reference on Tag. The old children are
                // cleared before being re-added, so nodes are not duplicated.
                foreach (System.Windows.Controls.TreeViewItem e in (System.Collections.IEnumerable)documentContext.GetTreeItems()) {
                    if (e.Tag != d) {
                        continue;
                    }
                    e.Items.Clear();
                    foreach (ShapeElement f in d) {
                        AddOperationItem(d, new PageLoadedEventArgs(d, f));
                    }
                }
            }
            dockHost.SetBusy(false);
            UpdateMenuState();
        }

        private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs args) {
            if (args.Key == System.Windows.Input.Key.F2) {
                BeginEdit();
            }
            if (args.Key == System.Windows.Input.Key.Delete) {
                // Delete is routed to the layer-delete handler, with the tree passed as sender.
                OnDeleteLayersClick(documentContext.itemTree, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Starts an inline rename, but only when exactly one item is selected. That item is kept
        /// in treeRootItem for the edit handlers. The first TextBox and first TextBlock in its
        /// header are used: the box takes over the label's text and background and replaces it on
        /// screen. Focus is set before the whole text is selected.
        /// </summary>
        private void BeginEdit() {
            System.Windows.Controls.TextBox a;
            System.Windows.Controls.TextBlock b;
            if (documentContext.itemTree.GetSelectedItems().Count == 1) {
                treeRootItem = documentContext.itemTree.GetSelectedItems()[0];
                a = (System.Windows.Controls.TextBox)ElementSearch.FindDescendantsOfType((System.Windows.FrameworkElement)treeRootItem.Header, typeof(System.Windows.Controls.TextBox))[0];
                b = (System.Windows.Controls.TextBlock)ElementSearch.FindDescendantsOfType((System.Windows.FrameworkElement)treeRootItem.Header, typeof(System.Windows.Controls.TextBlock))[0];
                a.LostFocus += new System.Windows.RoutedEventHandler(ToggleEditMode);
                a.KeyUp += new System.Windows.Input.KeyEventHandler(OnEditKeyDown);
                a.Text = b.Text;
                a.Background = b.Background;
                a.Visibility = System.Windows.Visibility.Visible;
                b.Visibility = System.Windows.Visibility.Collapsed;
                a.Focus();
                a.SelectionStart = 0;
                a.SelectionLength = a.Text.Length;
            }
        }
        #endregion
    }
}
