/*
 * Keeps the main window's navigation tree in step with toolpaths and their operations. Each
 * toolpath has a top-level tree item and each operation a child item. Items are matched to model
 * objects through their tags, and a toolpath's position in currentTree's sheet list is used as the
 * index of its tree item. Item handlers add a child whose icon depends on the operation kind and
 * its drill or profile state, remove a child and move focus to a neighbour, or swap a changed
 * operation's icon for a scaled copy. Toolpath handlers restyle a toolpath's row, or remove the
 * row and detach the item handlers.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TORVITRO.Cam;

namespace Geometry {
    public partial class MainWindow {
        /// <summary>
        /// Runs when a toolpath's display state changes, and the sender must be a Toolpath or the
        /// casts throw. Only the first navigation item tagged with this toolpath is restyled. Its
        /// first named border gets the toolpath color as a solid brush. A second named border is
        /// shown only while the toolpath is hidden: Visible false gives Visibility.Visible, and
        /// true gives Collapsed.
        /// </summary>
        private void RefreshTreeVisibility(object sender, System.EventArgs e) {
            // Selection state is refreshed only when the changed toolpath is the active document,
            // compared by reference.
            if ((object)this.activeDocument == (object)(Toolpath)sender) {
                this.UpdateSelectionState(sender);
            }
            Toolpath toolpath = (Toolpath)sender;
            // Plasma state is refreshed on every change, before the tree lookup, so it runs even
            // when no tree item matches.
            this.UpdatePlasmaState();
            foreach (TreeViewItem item in (IEnumerable)this.documentModel2.GetNavigationItems()) {
                if (ReferenceHelper.GetTag(item, 754, 690) != (object)toolpath) {
                    continue;
                }
                Border border = (Border)(object)CanvasHelper.FindChild(item, StringDecoder.DecryptString(1890623541));
                PathBuilder.SetBackground(border, new SolidColorBrush(toolpath.Color), 430, 426);
                border = (Border)(object)CanvasHelper.FindChild(item, StringDecoder.DecodeString(540081859));
                ItemComparer.SetVisibility(border, toolpath.Visible ? Visibility.Collapsed : Visibility.Visible, 579, 635);
                break;
            }
        }

        /// <summary>
        /// Handles a toolpath carried in the event payload being taken away. The three item
        /// handlers are detached first, so later item events from this toolpath no longer touch the
        /// tree. In C#, removing a handler that was never attached does nothing.
        /// </summary>
        private void InitializeOperations(object sender, ObjectEventArgs e) {
            Toolpath toolpath = (Toolpath)e.Payload;
            toolpath.ItemAdded -= new NodeEventHandler(this.AddOperationItem);
            toolpath.ItemRemoved -= new NodeEventHandler(this.SelectAdjacentItem);
            toolpath.ItemChanged -= new NodeEventHandler(this.ApplyIconTransform);
            // The loop bound is read again on each pass, so it reflects the removal below.
            for (int index = 0; index < this.documentModel2.NavigationTree.Items.Count; index++) {
                TreeViewItem item = (TreeViewItem)PointYComparer.GetItemAt(AppSettings2.GetItems(this.documentModel2.NavigationTree, 174, 204), index, 576, 593);
                if (ReferenceHelper.GetTag(item, 829, 893) != (object)toolpath) {
                    continue;
                }
                ItemsHelper.RemoveAt(this.documentModel2.GetNavigationItems(), index, 457, 412);
                // After removal the index steps back to the previous sibling. Removing item 2
                // selects and focuses item 1, while removing item 0 gives -1, so nothing is
                // selected.
                index--;
                if (index >= 0) {
                    ScriptFolderWatcher.SetItemSelected((TreeViewItem)PointYComparer.GetItemAt(AppSettings2.GetItems(this.documentModel2.NavigationTree, 468, 438), index, 811, 826), true, 654, 713);
                    ((TreeViewItem)this.documentModel2.NavigationTree.Items[index]).Focus();
                }
                // Only the first item tagged with the toolpath is removed.
                return;
            }
        }

        /// <summary>
        /// Handles an operation added to a toolpath, and a null item is ignored. The new tree item
        /// is tagged with the operation so the removal and change handlers can find it later. Its
        /// header pairs the operation name with the content of an icon button looked up by key
        /// among the document model's resources.
        /// </summary>
        private void AddOperationItem(object sender, CacheEntryEventArgs e) {
            if (e.GetItem() == null) {
                return;
            }
            TreeViewItem item = new TreeViewItem();
            ItemListEventArgs.SetTag(item, e.GetItem(), 727, 719);
            string iconKey;
            // Engrave, pocket, face, thread and surface each have one fixed key. Profiles depend
            // on the outline's boolean state, drills and drill patterns depend on their
            // DrillOperation, and any other kind uses the default key.
            switch (e.GetItem().GetModel()) {
                case OperationKind.Engrave:
                    iconKey = StringDecoder.ResolveString(1017064887);
                    break;
                case OperationKind.OutsideProfile:
                case OperationKind.InsideProfile: {
                    OutlinePath outline = (OutlinePath)(object)e.GetItem();
                    // Inside and outside profiles share one pair of keys, picked by IsInitialized.
                    iconKey = outline.IsInitialized() ? StringDecoder.DecodeString3(1540053205) : StringDecoder.DecodeString2(1906432925);
                    break;
                }
                case OperationKind.Pocket:
                    iconKey = StringDecoder.DecodeString3(1540053204);
                    break;
                case OperationKind.Face:
                    iconKey = StringDecoder.DecodeString6(224054012);
                    break;
                case OperationKind.Drill: {
                    DrillToolpath2 drill = (DrillToolpath2)(object)e.GetItem();
                    // For drills, IsInitialized returns the drill cycle, and each listed cycle has
                    // its own key. Unlisted cycles fall to the default branch.
                    switch (drill.IsInitialized()) {
                        case DrillOperation.Drilling:
                            iconKey = StringDecoder.Decrypt(957506431);
                            break;
                        case DrillOperation.Tapping:
                            iconKey = StringDecoder.ResolveString(1017064885);
                            break;
                        case DrillOperation.Boring:
                            iconKey = StringDecoder.DecryptString(1890623909);
                            break;
                        case DrillOperation.Manual:
                            iconKey = StringDecoder.DecryptString2(687115280);
                            break;
                        case DrillOperation.PeckDrilling:
                            iconKey = StringDecoder.DecodeString4(1467998995);
                            break;
                        case DrillOperation.Target:
                            iconKey = StringDecoder.DecodeString2(1906432899);
                            break;
                        default:
                            iconKey = StringDecoder.DecodeString5(1434660690);
                            break;
                    }
                    break;
                }
                case OperationKind.Thread:
                    iconKey = StringDecoder.DecodeString4(1467998993);
                    break;
                case OperationKind.Surface:
                    iconKey = StringDecoder.DecodeString6(224054011);
                    break;
                // Drill patterns use their own table. It shares the drilling and peck drilling
                // keys with the single-drill table above.
                case OperationKind.DrillPattern: {
                    DrillToolpath drill = (DrillToolpath)(object)e.GetItem();
                    switch (drill.IsInitialized()) {
                        case DrillOperation.Drilling:
                            iconKey = StringDecoder.Decrypt(957506431);
                            break;
                        case DrillOperation.Tapping:
                            iconKey = StringDecoder.DecodeString3(1540053211);
                            break;
                        case DrillOperation.Boring:
                            iconKey = StringDecoder.DecodeString2(1906432898);
                            break;
                        case DrillOperation.Manual:
                            iconKey = StringDecoder.DecodeString6(224054013);
                            break;
                        case DrillOperation.PeckDrilling:
                            iconKey = StringDecoder.DecodeString4(1467998995);
                            break;
                        case DrillOperation.Target:
                            iconKey = StringDecoder.ResolveString(1017064884);
                            break;
                        default:
                            iconKey = StringDecoder.DecodeString4(1467998994);
                            break;
                    }
                    break;
                }
                default:
                    iconKey = StringDecoder.DecodeString3(1540053206);
                    break;
            }
            Button button = (Button)ConcaveSurface.GetResource(ArcShape.GetResources(this.documentModel2, 253, 159), iconKey, 425, 466);
            PointXComparer.SetHeader(item, this.BuildLabeledRow(e.GetItem().GetName(), (UIElement)NavigationPanel.GetContent(button, 562, 553)), 452, 492);
            // The parent row is found by position: the parent sheet's index in currentTree's sheet
            // list indexes the top-level tree items. Both lists must therefore keep the same
            // order.
            TreeViewItem parentItem = (TreeViewItem)PointYComparer.GetItemAt(AppSettings2.GetItems(this.documentModel2.NavigationTree, 35, 65), this.currentTree.GetSheets().IndexOf(e.GetParent()), 632, 617);
            parentItem.Items.Add(item);
            // While the dialog service reports loading, the selection is left unchanged. Otherwise
            // the selection is cleared and set to the new operation alone.
            if (!this.dialogService.IsLoading()) {
                this.currentTree.ClearItems();
                this.currentTree.SelectItem(e.GetItem());
                this.UpdateSelectionState(e.GetItem());
            }
        }

        /// <summary>
        /// Handles an operation removed from a toolpath. If the parent sheet's index falls outside
        /// the top-level tree items, nothing happens, not even the editor refresh. Otherwise the
        /// child tagged with the removed operation is removed. Focus then moves to the child that
        /// now holds its place, or to the new last child.
        /// </summary>
        private void SelectAdjacentItem(object sender, CacheEntryEventArgs e) {
            if (this.currentTree.GetSheets().IndexOf(e.GetParent()) < 0) {
                return;
            }
            if (this.currentTree.GetSheets().IndexOf(e.GetParent()) >= GridPattern.GetCollectionCount(AppSettings2.GetItems(this.documentModel2.NavigationTree, 313, 347), 715, 764)) {
                return;
            }
            TreeViewItem sheetItem = (TreeViewItem)PointYComparer.GetItemAt(AppSettings2.GetItems(this.documentModel2.NavigationTree, 484, 390), this.currentTree.GetSheets().IndexOf(e.GetParent()), 758, 743);
            int found = -1;
            // Searches the parent row's children for the one tagged with the removed operation,
            // and found stays -1 when none matches.
            for (int index = 0; index < GridPattern.GetCollectionCount(AppSettings2.GetItems(sheetItem, 68, 38), 325, 370); index++) {
                if (ReferenceHelper.GetTag((TreeViewItem)PointYComparer.GetItemAt(AppSettings2.GetItems(sheetItem, 970, 936), index, 903, 918), 537, 601) == (object)e.GetItem()) {
                    found = index;
                    break;
                }
            }
            if (found != -1) {
                ItemsHelper.RemoveAt(AppSettings2.GetItems(sheetItem, 542, 636), found, 73, 28);
                // Clamp to the last child. With three children, removing index 2 leaves two, so
                // focus goes to index 1. Removing the only child leaves a count of 0 and found at
                // -1, so nothing is focused.
                if (found >= sheetItem.Items.Count) {
                    found = sheetItem.Items.Count - 1;
                }
                if (found >= 0 && found < sheetItem.Items.Count) {
                    ((TreeViewItem)sheetItem.Items[found]).Focus();
                }
            }
            // The editor is refreshed whenever the parent row exists, even when no child matched.
            this.RefreshEditorState(null, false);
        }

        /// <summary>
        /// Handles a change to an operation by replacing the icon in its tree row. Only drills,
        /// drill patterns and inside or outside profiles are handled, as these are the kinds whose
        /// icon key depends on state. Other kinds keep the icon set when they were added.
        /// </summary>
        private void ApplyIconTransform(object sender, CacheEntryEventArgs e) {
            if (e.GetItem().GetModel() != OperationKind.Drill
                && e.GetItem().GetModel() != OperationKind.DrillPattern
                && e.GetItem().GetModel() != OperationKind.OutsideProfile
                && e.GetItem().GetModel() != OperationKind.InsideProfile) {
                return;
            }
            // An operation without a tree row is skipped.
            TreeViewItem treeItem = this.FindTreeViewItem(e.GetItem());
            if (treeItem == null) {
                return;
            }
            string iconKey = StringDecoder.DecodeString(540082149);
            // For drills the key follows the drill cycle, and unlisted cycles use the default
            // branch.
            if (e.GetItem().GetModel() == OperationKind.Drill) {
                DrillToolpath2 drill = (DrillToolpath2)(object)e.GetItem();
                switch (drill.IsInitialized()) {
                    case DrillOperation.Drilling:
                        iconKey = StringDecoder.DecodeString4(1467998992);
                        break;
                    case DrillOperation.Tapping:
                        iconKey = StringDecoder.DecodeString2(1906432924);
                        break;
                    case DrillOperation.Boring:
                        iconKey = StringDecoder.ResolveString(1017064886);
                        break;
                    case DrillOperation.Manual:
                        iconKey = StringDecoder.DecodeString3(1540053207);
                        break;
                    case DrillOperation.PeckDrilling:
                        iconKey = StringDecoder.DecodeString6(224054010);
                        break;
                    case DrillOperation.Target:
                        iconKey = StringDecoder.DecodeString4(1467998991);
                        break;
                    default:
                        iconKey = StringDecoder.DecodeString6(224054009);
                        break;
                }
            }
            if (e.GetItem().GetModel() == OperationKind.DrillPattern) {
                DrillToolpath drill = (DrillToolpath)(object)e.GetItem();
                switch (drill.IsInitialized()) {
                    case DrillOperation.Drilling:
                        iconKey = StringDecoder.ResolveString(1017064889);
                        break;
                    case DrillOperation.Tapping:
                        iconKey = StringDecoder.DecodeString3(1540053211);
                        break;
                    case DrillOperation.Boring:
                        iconKey = StringDecoder.DecodeString2(1906432898);
                        break;
                    case DrillOperation.Manual:
                        iconKey = StringDecoder.DecodeString6(224054013);
                        break;
                    case DrillOperation.PeckDrilling:
                        iconKey = StringDecoder.DecodeString4(1467998995);
                        break;
                    case DrillOperation.Target:
                        iconKey = StringDecoder.ResolveString(1017064884);
                        break;
                    default:
                        iconKey = StringDecoder.DecodeString4(1467998994);
                        break;
                }
            }
            // Profiles use the same boolean choice between two keys as when the operation was
            // added.
            if (e.GetItem().GetModel() == OperationKind.OutsideProfile || e.GetItem().GetModel() == OperationKind.InsideProfile) {
                OutlinePath outline = (OutlinePath)(object)e.GetItem();
                iconKey = outline.IsInitialized() ? StringDecoder.DecodeString3(1540053205) : StringDecoder.DecodeString2(1906432925);
            }
            Button button = (Button)ConcaveSurface.GetResource(ArcShape.GetResources(this.documentModel2, 830, 860), iconKey, 202, 177);
            // A copy of the button content is used, since a WPF element can have only one parent.
            UIElement icon = CanvasHelper.Clone((UIElement)NavigationPanel.GetContent(button, 837, 862));
            TransformGroup transform = new TransformGroup();
            // Transforms in a group apply in order. The icon is first scaled to 60 percent and
            // then moved 10 units right and down, so the offset itself is not scaled. A 20-unit
            // icon ends up 12 units wide with its top-left corner at (10, 10).
            DisplayDefaults.AppendTransform(ArcTool.GetChildren(transform, 579, 585), new ScaleTransform(0.6, 0.6), 875, 882);
            ArcTool.GetChildren(transform, 966, 972).Add(new TranslateTransform(10d, 10d));
            icon.RenderTransform = transform;
            // The copy replaces whatever child the named border held, so repeated changes do not
            // stack icons.
            Border border = (Border)(object)CanvasHelper.FindChild(treeItem, StringDecoder.DecodeString4(1467998990));
            border.Child = icon;
        }
    }
}
