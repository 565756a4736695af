/*
 * Click handlers that reorder, delete, refresh and add entries in the item tree, keeping its
 * TreeViewItems in step with the sheets and shape elements held by compileService. The move
 * handlers ask compileService to reorder the model, which returns the two tree positions involved.
 * Instead of moving the tree items, they swap the headers, tags and child items of the two items,
 * then reselect the entry that now carries the moved object and make that object current. Delete
 * removes each selected sheet or element from the model. New layer proposes an unused numbered
 * name in a dialog and activates the resulting sheet.
 */
using System;

namespace Geometry
{
    public partial class MainWindow2
    {
        private void OnMoveUpClick(object sender, System.EventArgs e)
        {
            // While the toolbar host reports it is busy, the click is ignored.
            if (this.toolbarHost != null && this.toolbarHost.IsBusy)
            {
                return;
            }
            // Reordering works on exactly one selected entry; with zero or several selected,
            // nothing happens and the menu state is not refreshed.
            if (this.documentContext.itemTree.GetSelectedItems().Count == 1)
            {
                this.ClearSelection();
                System.Windows.Controls.TreeViewItem to = this.documentContext.itemTree.GetSelectedItems()[0];
                System.Windows.Controls.ItemCollection items = null;
                int[] indexes = new int[0];
                // Sheet entries are top-level tree items. An element's entry is a child of its
                // owner's tree item, found by the owner's index in Sheets2(), so tree order must
                // match Sheets2() order.
                if (to.Tag is OperationList)
                {
                    items = this.documentContext.itemTree.Items;
                    // An empty array means nothing moved. Otherwise the first two entries are the
                    // positions in items whose contents are swapped.
                    indexes = this.compileService.MoveSheetAfter(to.Tag as OperationList);
                }
                else
                {
                    items = ((System.Windows.Controls.TreeViewItem)this.documentContext.itemTree.Items[this.compileService.Sheets2().IndexOf((to.Tag as ShapeElement).GetOwner())]).Items;
                    indexes = this.compileService.MoveCellDown(to.Tag as ShapeElement);
                }
                if (indexes.Length > 0)
                {
                    // If a header is a UI element, it can have only one logical parent. Both
                    // headers are therefore cleared before being reassigned crosswise.
                    object header1 = ((System.Windows.Controls.TreeViewItem)items[indexes[0]]).Header;
                    object header2 = ((System.Windows.Controls.TreeViewItem)items[indexes[1]]).Header;
                    ((System.Windows.Controls.TreeViewItem)items[indexes[0]]).Header = null;
                    ((System.Windows.Controls.TreeViewItem)items[indexes[1]]).Header = null;
                    ((System.Windows.Controls.TreeViewItem)items[indexes[0]]).Header = header2;
                    ((System.Windows.Controls.TreeViewItem)items[indexes[1]]).Header = header1;
                    // Tags are swapped so each tree item points at the model object now at its
                    // position.
                    object tag1 = ((System.Windows.Controls.TreeViewItem)items[indexes[0]]).Tag;
                    ((System.Windows.Controls.TreeViewItem)items[indexes[0]]).Tag = ((System.Windows.Controls.TreeViewItem)items[indexes[1]]).Tag;
                    ((System.Windows.Controls.TreeViewItem)items[indexes[1]]).Tag = tag1;
                    // These two scratch controls hold each item's children so that the two child
                    // lists can be exchanged.
                    System.Windows.Controls.ItemsControl itemsControl = new System.Windows.Controls.ItemsControl();
                    System.Windows.Controls.ItemsControl itemsControl2 = new System.Windows.Controls.ItemsControl();
                    this.TransferItems(itemsControl.Items, ((System.Windows.Controls.TreeViewItem)items[indexes[0]]).Items);
                    this.TransferItems(itemsControl2.Items, ((System.Windows.Controls.TreeViewItem)items[indexes[1]]).Items);
                    this.TransferItems(((System.Windows.Controls.TreeViewItem)items[indexes[0]]).Items, itemsControl2.Items);
                    this.TransferItems(((System.Windows.Controls.TreeViewItem)items[indexes[1]]).Items, itemsControl.Items);
                    // The selected object's tag has moved to the other position. For example, if
                    // to sits at indexes[0], num becomes 1 and indexes[1] is reselected. Otherwise
                    // indexes[0] is reselected.
                    int num = 0;
                    if ((System.Windows.Controls.TreeViewItem)items[indexes[0]] == to)
                    {
                        num = 1;
                    }
                    this.documentContext.itemTree.DeselectAll();
                    System.Windows.Controls.TreeViewItem treeViewItem = (System.Windows.Controls.TreeViewItem)items[indexes[num]];
                    // The reselected object becomes the current cell or the active sheet in
                    // compileService, depending on its type.
                    if (treeViewItem.Tag is ShapeElement)
                    {
                        this.compileService.SetCurrentCell((ShapeElement)treeViewItem.Tag);
                    }
                    else
                    {
                        this.compileService.ActiveSheet((OperationList)treeViewItem.Tag);
                    }
                    this.documentContext.itemTree.SelectItem(treeViewItem);
                }
                // Runs even when indexes was empty and no swap happened.
                this.UpdateMenuState();
            }
        }

        /// <summary>
        /// Mirrors OnMoveUpClick step for step, but calls MoveSheetBefore and MoveCellUp to get the
        /// two positions to swap.
        /// </summary>
        private void OnMoveDownClick(object sender, System.EventArgs e)
        {
            if (this.toolbarHost != null && this.toolbarHost.IsBusy)
            {
                return;
            }
            if (this.documentContext.itemTree.GetSelectedItems().Count == 1)
            {
                this.ClearSelection();
                System.Windows.Controls.TreeViewItem to = this.documentContext.itemTree.GetSelectedItems()[0];
                System.Windows.Controls.ItemCollection items = null;
                int[] indexes = new int[0];
                if (to.Tag is OperationList)
                {
                    items = this.documentContext.itemTree.Items;
                    // An empty array means nothing moved. Otherwise the first two entries are the
                    // positions in items whose contents are swapped.
                    indexes = this.compileService.MoveSheetBefore(to.Tag as OperationList);
                }
                else
                {
                    items = ((System.Windows.Controls.TreeViewItem)this.documentContext.itemTree.Items[this.compileService.Sheets2().IndexOf((to.Tag as ShapeElement).GetOwner())]).Items;
                    indexes = this.compileService.MoveCellUp(to.Tag as ShapeElement);
                }
                if (indexes.Length > 0)
                {
                    // Both headers are cleared before being reassigned crosswise, so no header is
                    // attached to two items at once.
                    object header1 = ((System.Windows.Controls.TreeViewItem)items[indexes[0]]).Header;
                    object header2 = ((System.Windows.Controls.TreeViewItem)items[indexes[1]]).Header;
                    ((System.Windows.Controls.TreeViewItem)items[indexes[0]]).Header = null;
                    ((System.Windows.Controls.TreeViewItem)items[indexes[1]]).Header = null;
                    ((System.Windows.Controls.TreeViewItem)items[indexes[0]]).Header = header2;
                    ((System.Windows.Controls.TreeViewItem)items[indexes[1]]).Header = header1;
                    object tag1 = ((System.Windows.Controls.TreeViewItem)items[indexes[0]]).Tag;
                    ((System.Windows.Controls.TreeViewItem)items[indexes[0]]).Tag = ((System.Windows.Controls.TreeViewItem)items[indexes[1]]).Tag;
                    ((System.Windows.Controls.TreeViewItem)items[indexes[1]]).Tag = tag1;
                    System.Windows.Controls.ItemsControl itemsControl = new System.Windows.Controls.ItemsControl();
                    System.Windows.Controls.ItemsControl itemsControl2 = new System.Windows.Controls.ItemsControl();
                    this.TransferItems(itemsControl.Items, ((System.Windows.Controls.TreeViewItem)items[indexes[0]]).Items);
                    this.TransferItems(itemsControl2.Items, ((System.Windows.Controls.TreeViewItem)items[indexes[1]]).Items);
                    this.TransferItems(((System.Windows.Controls.TreeViewItem)items[indexes[0]]).Items, itemsControl2.Items);
                    this.TransferItems(((System.Windows.Controls.TreeViewItem)items[indexes[1]]).Items, itemsControl.Items);
                    // As in OnMoveUpClick, num selects whichever of the two positions now holds
                    // the moved object.
                    int num = 0;
                    if ((System.Windows.Controls.TreeViewItem)items[indexes[0]] == to)
                    {
                        num = 1;
                    }
                    this.documentContext.itemTree.DeselectAll();
                    System.Windows.Controls.TreeViewItem treeViewItem = (System.Windows.Controls.TreeViewItem)items[indexes[num]];
                    if (treeViewItem.Tag is ShapeElement)
                    {
                        this.compileService.SetCurrentCell((ShapeElement)treeViewItem.Tag);
                    }
                    else
                    {
                        this.compileService.ActiveSheet((OperationList)treeViewItem.Tag);
                    }
                    this.documentContext.itemTree.SelectItem(treeViewItem);
                }
                this.UpdateMenuState();
            }
        }

        /// <summary>
        /// Clears target, then drains source from the front one item at a time, so order is kept
        /// and source ends empty. Every item in source must be a TreeViewItem, or the cast throws.
        /// </summary>
        private void TransferItems(System.Windows.Controls.ItemCollection target, System.Windows.Controls.ItemCollection source)
        {
            target.Clear();
            while (source.Count > 0)
            {
                System.Windows.Controls.TreeViewItem oo = (System.Windows.Controls.TreeViewItem)source[0];
                source.RemoveAt(0);
                target.Add(oo);
            }
        }

        private void OnDeleteLayersClick(object sender, System.EventArgs e)
        {
            // When isDirty is set, deletion is skipped entirely.
            if (this.isDirty)
            {
                return;
            }
            // Only an OK answer to the translated confirmation question lets deletion proceed.
            if (System.Windows.MessageBox.Show(this.localizer.Translate(StringDecoder.DecodeString(1390533402)), this.appTitle2, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.OK)
            {
                return;
            }
            this.ClearSelection();
            // The selection is copied into a new list, so the loop does not walk the tree's own
            // collection while removals happen.
            System.Collections.Generic.List<System.Windows.Controls.TreeViewItem> items = new System.Collections.Generic.List<System.Windows.Controls.TreeViewItem>(this.documentContext.itemTree.GetSelectedItems());
            foreach (System.Windows.Controls.TreeViewItem oo in items)
            {
                // Every selected tag must be a BaseRecordSource, or this cast throws. Sheets are
                // removed by name, and elements by reference.
                BaseRecordSource solid = (BaseRecordSource)oo.Tag;
                if (solid is OperationList)
                {
                    this.compileService.ReloadSheets((solid as OperationList).Name());
                }
                if (solid is ShapeElement)
                {
                    this.compileService.RemoveItem(solid as ShapeElement);
                }
            }
            // After deletion, no object stays set as selected.
            this.SetSelectedObject(null);
            this.UpdateMenuState();
        }

        private void OnRefreshClick(object sender, System.EventArgs e)
        {
            // Only asks compileService to rebuild its filter result; the tree is not touched here.
            this.compileService.CreateFilterResult();
        }

        private void OnNewLayerClick(object sender, System.EventArgs e)
        {
            InputDialog2 newLayerWindow = new InputDialog2();
            // Minimum size is set to the initial size and maximum height to the initial height, so
            // the dialog's height is fixed while its width can only grow.
            newLayerWindow.MinHeight = newLayerWindow.Height;
            newLayerWindow.MinWidth = newLayerWindow.Width;
            newLayerWindow.MaxHeight = newLayerWindow.Height;
            newLayerWindow.SetPromptText(this.localizer.Translate(StringDecoder.DecryptString(428063146)) + StringDecoder.DecryptString(428062892));
            // The counter starts at 1 and increases until Sheets2() lacks the name. For example,
            // if the names ending in 1 and 2 exist, the suggestion ends in 3.
            int index = 1;
            string layerName = DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822770)) + StringDecoder.DecodeText(1401822734) + index.ToString();
            while (this.compileService.Sheets2().ContainsName(layerName))
            {
                index = index + 1;
                layerName = DocumentManager.Instance.Translate(StringDecoder.DecodeString2(417595827)) + StringDecoder.DecodeString2(417595543) + index.ToString();
            }
            newLayerWindow.SetInputText(layerName);
            newLayerWindow.FocusInput();
            bool? result = newLayerWindow.ShowDialog();
            // ShowDialog returns null or false on cancel. Only true continues.
            if (result.HasValue && result.GetValueOrDefault())
            {
                // Input that is null or equals a fixed decoded value is ignored, and no sheet is
                // created.
                if (newLayerWindow.GetInputText() != null && newLayerWindow.GetInputText() != StringDecoder.DecodeText(1401822842))
                {
                    // The sheet that FindOrCreateSheet returns for the entered name becomes the
                    // active sheet.
                    this.compileService.ActiveSheet(this.compileService.FindOrCreateSheet(newLayerWindow.GetInputText()));
                    // This setting defaults to true when absent. When it is on, the active sheet
                    // is passed an entry looked up in CacheStore by a fixed key.
                    if (PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString(428063147), true))
                    {
                        this.compileService.ActiveSheet().ToolHolder(CacheStore.Instance.FindByKey(StringDecoder.DecodeString3(1596659517)));
                    }
                    // Selects the last entry in the document's tree items.
                    this.documentContext.itemTree.SelectItem((System.Windows.Controls.TreeViewItem)this.documentContext.GetTreeItems()[this.documentContext.GetTreeItems().Count - 1]);
                }
            }
        }
    }
}
