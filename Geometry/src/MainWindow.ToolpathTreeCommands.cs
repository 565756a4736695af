/*
 * Handles toolbar commands for the navigation tree of toolpaths and shapes: reordering the
 * selected node, deleting selected elements, taking a snapshot, and creating a named page. The two
 * reorder handlers first ask currentTree to move the element in the model, which returns the two
 * affected positions. They then mirror that change by exchanging the headers, tags and child items
 * of the two existing tree nodes, rather than moving the TreeViewItem containers, and finally
 * reselect the moved element in both the model and the tree. Every handler except the snapshot and
 * page-creation commands ends by calling UpdatePageState.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
    public partial class MainWindow
    {
        /// <summary>
        /// Reorders the single selected node with currentTree.MovePageDown or MoveItemDown, then
        /// swaps the contents of the two affected tree nodes so the view matches the model without
        /// replacing any TreeViewItem.
        /// </summary>
        private void OnMoveNodeClick(object sender, EventArgs e)
        {
            // The command is ignored while the dock host reports that it is running.
            if (this.dockHost != null && this.dockHost.IsRunning())
            {
                return;
            }
            // Exactly one node must be selected; with none or several the command does nothing.
            if (this.documentModel2.NavigationTree.GetSelectedItems().Count != 1)
            {
                return;
            }
            this.SyncSelection();
            TreeViewItem selected = this.documentModel2.NavigationTree.GetSelectedItems()[0];
            ItemCollection items = null;
            int[] indexes = new int[0];
            // Toolpath nodes sit at the top level, so their siblings are the tree's own items; any
            // other tag is treated as a Shape3D.
            if (ReferenceHelper.GetTag(selected, 361, 297) is Toolpath)
            {
                items = AppSettings2.GetItems(this.documentModel2.NavigationTree, 815, 845);
                indexes = this.currentTree.MovePageDown(ReferenceHelper.GetTag(selected, 1, 65) as Toolpath);
            }
            else
            {
                // A shape's siblings are the children of the top-level node whose index equals its
                // canvas's position in GetSheets(); for example, a shape on the third sheet uses
                // the children of top-level item 2.
                items = AppSettings2.GetItems((TreeViewItem)PointYComparer.GetItemAt(AppSettings2.GetItems(this.documentModel2.NavigationTree, 316, 350), this.currentTree.GetSheets().IndexOf((ReferenceHelper.GetTag(selected, 947, 1011) as Shape3D).GetCanvas()), 164, 181), 607, 573);
                indexes = this.currentTree.MoveItemDown(ReferenceHelper.GetTag(selected, 829, 893) as Shape3D);
            }
            // An empty result leaves the tree untouched; otherwise both indexes[0] and indexes[1]
            // are read, so the move methods must return two positions.
            if (indexes.Length > 0)
            {
                object firstHeader = SampleEntries.GetHeader((TreeViewItem)PointYComparer.GetItemAt(items, indexes[0], 87, 70), 398, 427);
                object secondHeader = SampleEntries.GetHeader((TreeViewItem)PointYComparer.GetItemAt(items, indexes[1], 680, 697), 1000, 973);
                // Both headers are cleared before either is reassigned, so a header that is a UI
                // element is detached from its old node first, since WPF allows an element only
                // one logical parent.
                PointXComparer.SetHeader((TreeViewItem)PointYComparer.GetItemAt(items, indexes[0], 869, 884), null, 304, 280);
                PointXComparer.SetHeader((TreeViewItem)PointYComparer.GetItemAt(items, indexes[1], 532, 517), null, 584, 608);
                PointXComparer.SetHeader((TreeViewItem)PointYComparer.GetItemAt(items, indexes[0], 403, 386), secondHeader, 491, 451);
                PointXComparer.SetHeader((TreeViewItem)PointYComparer.GetItemAt(items, indexes[1], 808, 825), firstHeader, 358, 334);
                // The first tag is held in a local so it is not lost when the second node's tag
                // overwrites it.
                object firstTag = ReferenceHelper.GetTag((TreeViewItem)PointYComparer.GetItemAt(items, indexes[0], 851, 834), 107, 43);
                ItemListEventArgs.SetTag((TreeViewItem)PointYComparer.GetItemAt(items, indexes[0], 642, 659), ReferenceHelper.GetTag((TreeViewItem)PointYComparer.GetItemAt(items, indexes[1], 611, 626), 121, 57), 254, 230);
                ItemListEventArgs.SetTag((TreeViewItem)PointYComparer.GetItemAt(items, indexes[1], 324, 341), firstTag, 204, 212);
                // Child items are swapped through two throwaway controls: each node's children are
                // parked in one, then moved back crosswise, because an item can belong to only one
                // ItemsControl at a time.
                ItemsControl firstChildren = new ItemsControl();
                ItemsControl secondChildren = new ItemsControl();
                this.MoveChildItems(AppSettings2.GetItems(firstChildren, 10, 104), ((TreeViewItem)items[indexes[0]]).Items);
                this.MoveChildItems(secondChildren.Items, ((TreeViewItem)items[indexes[1]]).Items);
                this.MoveChildItems(((TreeViewItem)items[indexes[0]]).Items, secondChildren.Items);
                this.MoveChildItems(((TreeViewItem)items[indexes[1]]).Items, firstChildren.Items);
                // The containers stayed in place while their contents swapped, so the selected
                // element now sits in the other node: if the selection was at indexes[0] it is now
                // at indexes[1], otherwise it is taken to be at indexes[0].
                int target = 0;
                if (((TreeViewItem)items[indexes[0]]) == selected)
                {
                    target = 1;
                }
                this.documentModel2.NavigationTree.ClearSelection();
                TreeViewItem moved = (TreeViewItem)items[indexes[target]];
                // The model selection follows the moved node's tag, a shape through SelectItem and
                // a toolpath through SetActivePage, before the tree node itself is selected.
                if (moved.Tag is Shape3D)
                {
                    this.currentTree.SelectItem((Shape3D)moved.Tag);
                }
                else
                {
                    this.currentTree.SetActivePage((Toolpath)moved.Tag);
                }
                this.documentModel2.NavigationTree.SelectItem(moved);
            }
            // Runs whether or not anything moved.
            this.UpdatePageState();
        }

        /// <summary>
        /// Follows the same flow as OnMoveNodeClick, but reorders the model with MovePageUp or
        /// MoveItemUp; the swapping of headers, tags and children and the reselection work
        /// identically.
        /// </summary>
        private void OnIndentNodeClick(object sender, EventArgs e)
        {
            if (this.dockHost != null && this.dockHost.IsRunning())
            {
                return;
            }
            if (this.documentModel2.NavigationTree.GetSelectedItems().Count != 1)
            {
                return;
            }
            this.SyncSelection();
            TreeViewItem selected = this.documentModel2.NavigationTree.GetSelectedItems()[0];
            ItemCollection items = null;
            int[] indexes = new int[0];
            if (ReferenceHelper.GetTag(selected, 103, 39) is Toolpath)
            {
                items = AppSettings2.GetItems(this.documentModel2.NavigationTree, 509, 415);
                indexes = this.currentTree.MovePageUp(ReferenceHelper.GetTag(selected, 991, 927) as Toolpath);
            }
            else
            {
                items = AppSettings2.GetItems((TreeViewItem)PointYComparer.GetItemAt(AppSettings2.GetItems(this.documentModel2.NavigationTree, 858, 824), this.currentTree.GetSheets().IndexOf((ReferenceHelper.GetTag(selected, 981, 917) as Shape3D).GetCanvas()), 633, 616), 83, 49);
                indexes = this.currentTree.MoveItemUp(ReferenceHelper.GetTag(selected, 863, 799) as Shape3D);
            }
            if (indexes.Length > 0)
            {
                object firstHeader = SampleEntries.GetHeader((TreeViewItem)PointYComparer.GetItemAt(items, indexes[0], 333, 348), 167, 130);
                object secondHeader = SampleEntries.GetHeader((TreeViewItem)PointYComparer.GetItemAt(items, indexes[1], 971, 986), 820, 785);
                PointXComparer.SetHeader((TreeViewItem)PointYComparer.GetItemAt(items, indexes[0], 766, 751), null, 9, 33);
                PointXComparer.SetHeader((TreeViewItem)PointYComparer.GetItemAt(items, indexes[1], 384, 401), null, 214, 254);
                PointXComparer.SetHeader((TreeViewItem)PointYComparer.GetItemAt(items, indexes[0], 500, 485), secondHeader, 983, 1023);
                PointXComparer.SetHeader((TreeViewItem)PointYComparer.GetItemAt(items, indexes[1], 950, 935), firstHeader, 501, 477);
                object firstTag = ReferenceHelper.GetTag((TreeViewItem)PointYComparer.GetItemAt(items, indexes[0], 890, 875), 911, 975);
                ItemListEventArgs.SetTag((TreeViewItem)PointYComparer.GetItemAt(items, indexes[0], 741, 756), ReferenceHelper.GetTag((TreeViewItem)PointYComparer.GetItemAt(items, indexes[1], 661, 644), 340, 276), 958, 934);
                ItemListEventArgs.SetTag((TreeViewItem)PointYComparer.GetItemAt(items, indexes[1], 253, 236), firstTag, 173, 181);
                ItemsControl firstChildren = new ItemsControl();
                ItemsControl secondChildren = new ItemsControl();
                this.MoveChildItems(AppSettings2.GetItems(firstChildren, 413, 511), ((TreeViewItem)items[indexes[0]]).Items);
                this.MoveChildItems(secondChildren.Items, ((TreeViewItem)items[indexes[1]]).Items);
                this.MoveChildItems(((TreeViewItem)items[indexes[0]]).Items, secondChildren.Items);
                this.MoveChildItems(((TreeViewItem)items[indexes[1]]).Items, firstChildren.Items);
                int target = 0;
                if (((TreeViewItem)items[indexes[0]]) == selected)
                {
                    target = 1;
                }
                this.documentModel2.NavigationTree.ClearSelection();
                TreeViewItem moved = (TreeViewItem)items[indexes[target]];
                if (moved.Tag is Shape3D)
                {
                    this.currentTree.SelectItem((Shape3D)moved.Tag);
                }
                else
                {
                    this.currentTree.SetActivePage((Toolpath)moved.Tag);
                }
                this.documentModel2.NavigationTree.SelectItem(moved);
            }
            this.UpdatePageState();
        }

        /// <summary>
        /// Moves every item from source to target in order after emptying target, leaving source
        /// empty. Each item is read at index 0 and removed before it is added, since a TreeViewItem
        /// cannot sit in two collections. Every item must be a TreeViewItem, or the cast throws.
        /// </summary>
        private void MoveChildItems(ItemCollection target, ItemCollection source)
        {
            ValueStore.ClearItems(target, 195, 252);
            while (source.Count > 0)
            {
                TreeViewItem item = (TreeViewItem)PointYComparer.GetItemAt(source, 0, 692, 677);
                ItemsHelper.RemoveAt(source, 0, 864, 821);
                target.Add((object)item);
            }
        }

        /// <summary>
        /// Deletes the selected elements from the model only after the user answers OK; Cancel or
        /// closing the box aborts.
        /// </summary>
        private void OnRemoveSelectedClick(object sender, EventArgs e)
        {
            // No confirmation is even shown while isBusy is set.
            if (this.isBusy)
            {
                return;
            }
            if (DialogService.ShowMessage(this.localizer.Translate((object)StringDecoder.DecodeString6(224054007)), this.captionText, MessageBoxButton.OKCancel, MessageBoxImage.Question, 403, 457) != MessageBoxResult.OK)
            {
                return;
            }
            this.SyncSelection();
            // The selection is copied into a list so the loop walks a fixed snapshot while the
            // model changes.
            List<TreeViewItem> selectedItems = new List<TreeViewItem>((IEnumerable<TreeViewItem>)this.documentModel2.NavigationTree.GetSelectedItems());
            foreach (TreeViewItem item in selectedItems)
            {
                // Every selected node's tag must implement IPathElement, or the cast throws; tags
                // that are neither Toolpath nor Shape3D are skipped.
                IPathElement element = (IPathElement)ReferenceHelper.GetTag(item, 818, 882);
                if (element is Toolpath)
                {
                    // Toolpaths are handed over by name through OpenPage, while shapes are passed
                    // to RemoveItem directly.
                    this.currentTree.OpenPage(((Toolpath)element).Name);
                }
                if (element is Shape3D)
                {
                    this.currentTree.RemoveItem((Shape3D)element);
                }
            }
            // Selection state is reset to null and page state refreshed once, after all elements
            // are handled, not per item.
            this.UpdateSelectionState(null);
            this.UpdatePageState();
        }

        /// <summary>
        /// Only asks currentTree for a snapshot; no tree nodes are touched here.
        /// </summary>
        private void OnRefreshClick(object sender, EventArgs e)
        {
            this.currentTree.CreateSnapshot();
        }

        /// <summary>
        /// Prompts for a new page name, creates and activates the page, optionally assigns a
        /// default tool, and selects the last navigation node.
        /// </summary>
        private void OnEditPropertiesClick(object sender, EventArgs e)
        {
            InputDialog dialog = new InputDialog();
            // Minimum and maximum height are both set to the dialog's current height, fixing it,
            // while minimum width is set to its current width, so the dialog can only widen.
            BoundsComparer.SetMinHeight(dialog, BinaryHelper.GetHeight(dialog, 1008, 976), 912, 901);
            LineRenderer.SetMinWidth(dialog, BindingHelper.GetWidth(dialog, 713, 754), 141, 255);
            CurveTracer.SetMaxHeight(dialog, BinaryHelper.GetHeight(dialog, 911, 943), 694, 681);
            dialog.SetCaption(SyntaxColorizer.ConcatStrings(this.localizer.Translate((object)StringDecoder.DecodeString2(1906432927)), (string)StringDecoder.DecodeString2(1906432526), 449, 473));
            // The suggested name combines a translated prefix with a counter that starts at 1 and
            // rises until GetSheets().ContainsName finds no clash; with the names for 1 and 2
            // already taken, the dialog offers the name built with 3.
            int number = 1;
            string name = SplineShape.SelectString((string)Localizer.Creator.Translate((object)StringDecoder.DecodeString3(1540053200)), (string)StringDecoder.DecodeString3(1540053488), (string)number.ToString(), 744, 659);
            while (this.currentTree.GetSheets().ContainsName(name))
            {
                name = SplineShape.SelectString((string)Localizer.Creator.Translate((object)StringDecoder.DecryptString2(687115643)), (string)StringDecoder.DecryptString2(687115642), (string)(++number).ToString(), 69, 62);
            }
            dialog.SetValue(name);
            dialog.FocusAndSelectText();
            // A cancelled or closed dialog yields false from GetValueOrDefault, and a null value
            // also aborts, so no page is created in either case.
            if (!dialog.ShowDialog().GetValueOrDefault()
                || (dialog.GetValue() == null))
            {
                return;
            }
            // Input equal to the fixed string obtained from StringDecoder is rejected without a
            // message.
            if (!Gauge.NotEquals((string)dialog.GetValue(), (string)StringDecoder.DecodeString3(1540053451), 323, 299))
            {
                return;
            }
            this.currentTree.SetActivePage(this.currentTree.CreatePage(dialog.GetValue()));
            // The tool is assigned to the page just activated only when this boolean setting
            // holds; true is passed as its fallback value.
            if (SettingsStore2.FieldAccessor.GetBool((string)StringDecoder.DecodeString2(1906432926), (bool)true))
            {
                this.currentTree.GetActivePage().Tool = PageCache.Instance.FindTool(StringDecoder.DecryptString(1890623547));
            }
            // Selects the final navigation item, relying on the new page's node being appended at
            // the end.
            this.documentModel2.NavigationTree.SelectItem((TreeViewItem)this.documentModel2.GetNavigationItems()[this.documentModel2.GetNavigationItems().Count - 1]);
        }
    }
}
