/*
 * Builds a scaled preview card for a page and keeps a layer-and-shape tree in step with the active
 * task. A change in tree selection is passed to activeTask. One row selects its layer or shape.
 * Several rows select their shapes, and all their records go to gutterRenderer, which becomes the
 * selected node. The move handlers ask activeTask to reorder a layer or shape, then swap the
 * header, tag and child rows of the two affected tree rows in place rather than rebuilding them,
 * and reselect the moved record. A shape's root row is found by its host canvas's index in
 * activeTask.Parts, so root rows and Parts must keep the same order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
    public partial class MainWindow2
    {
        /// <summary>
        /// Returns a bordered horizontal panel holding a transformed copy of content and the title.
        /// The caller's content element is never placed in the card itself.
        /// </summary>
        private UIElement BuildPageCard(string title, UIElement content, double offsetX, double offsetY)
        {
            Border border = new Border();
            global::Geometry.RegistryMeshList.ApplyDimension(border, 20d, 506, 436);
            WrapPanel wrapPanel = new WrapPanel();
            wrapPanel.Orientation = Orientation.Horizontal;
            // A copy is used because a WPF element can have only one parent, and content may
            // already be shown elsewhere.
            UIElement copy = global::Geometry.ElementSearch.CloneFromXaml(content);
            // The group applies its children in order, scale first and then translate, so the
            // offsets are not scaled. A point at (100, 50) becomes (60, 30) and then moves by
            // (offsetX, offsetY).
            TransformGroup trAr = new TransformGroup();
            trAr.Children.Add(new ScaleTransform(0.6d, 0.6d));
            trAr.Children.Add(new TranslateTransform(offsetX, offsetY));
            copy.RenderTransform = trAr;
            Border frame = new Border();
            global::Geometry.RegistryMeshList.ApplyDimension(frame, 20d, 399, 450);
            global::Geometry.RegistryMeshList.ApplyDimension(frame, 20d, 439, 505);
            frame.VerticalAlignment = VerticalAlignment.Center;
            frame.Child = copy;
            wrapPanel.Children.Add(frame);
            UIElementCollection cl2 = wrapPanel.Children;
            TextBox textBox;
            textBox = new TextBox();
            textBox.Text = title;
            textBox.Foreground = this.contentHost.Foreground;
            textBox.Margin = new Thickness(0, 0, 5, 0);
            textBox.VerticalAlignment = VerticalAlignment.Center;
            // The TextBox carries the same title but starts collapsed, so only the TextBlock below
            // shows the title until the TextBox is made visible.
            textBox.Visibility = Visibility.Collapsed;
            cl2.Add(textBox);
            UIElementCollection cl3 = wrapPanel.Children;
            TextBlock textBlock;
            textBlock = new TextBlock();
            textBlock.Text = title;
            textBlock.Foreground = this.contentHost.Foreground;
            textBlock.Margin = new Thickness(0, 0, 5, 0);
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            cl3.Add(textBlock);
            border.Child = wrapPanel;
            return border;
        }

        /// <summary>
        /// Every tree row's Tag must be a Layer3 or a PathNode. The single-row branch casts
        /// anything that is not a Layer3 to PathNode, and the cast throws for any other type.
        /// </summary>
        private void OnTreeSelectionChanged(object sender, EventArgs e)
        {
            if (this.contentHost.ScriptTree.GetSelectedItems().Count == 1)
            {
                this.activeTask.RemoveSelectionSilently();
                // The task's selection is cleared without notice before the new record is set, so
                // the old and new selections are never both active.
                BaseRecordSource source = (BaseRecordSource)this.contentHost.ScriptTree.GetSelectedItems()[0].Tag;
                this.SetSelectedNode(source);
                if (source is Layer3)
                {
                    this.activeTask.ActiveChild = (Layer3)source;
                }
                else
                {
                    this.activeTask.SelectItem((PathNode)source);
                }
            }
            else
            {
                this.SetSelectedNode(null);
                if (this.contentHost.ScriptTree.GetSelectedItems().Count == 0)
                {
                    this.activeTask.ClearSelection();
                }
                else
                {
                    // The selected rows are copied first, so the loop walks the rows that were
                    // selected on entry even if the selection changes during
                    // RemoveSelectionSilently.
                    List<TreeViewItem> list = new List<TreeViewItem>(this.contentHost.ScriptTree.GetSelectedItems());
                    this.activeTask.RemoveSelectionSilently();
                    List<PathNode> list2 = new List<PathNode>();
                    List<BaseRecordSource> list3 = new List<BaseRecordSource>();
                    foreach (TreeViewItem treeViewItem in list)
                    {
                        BaseRecordSource source2 = (BaseRecordSource)treeViewItem.Tag;
                        // Only shapes are selected in the task. Layers in a mixed selection reach
                        // only gutterRenderer, through list3.
                        if (source2 is PathNode)
                        {
                            list2.Add((PathNode)source2);
                        }
                        list3.Add(source2);
                    }
                    this.activeTask.SelectRange(list2);
                    this.gutterRenderer.SetItems(list3);
                    // With several rows, the selected node is the shared gutterRenderer holding
                    // every picked record, not any single record.
                    this.SetSelectedNode(this.gutterRenderer);
                }
            }
            // These flags are set after every selection change, including a cleared selection, so
            // the task is marked modified and redrawn.
            this.activeTask.History.SetModified(true);
            this.activeTask.History.SetRefreshPending(true);
        }

        /// <summary>
        /// Both branches of the if-else give the same result: the two tree rows to swap, or an
        /// empty array.
        /// </summary>
        private void OnMoveItemUp(object sender, EventArgs e)
        {
            if (this.contentHost.ScriptTree.GetSelectedItems().Count == 1)
            {
                TreeViewItem selectedItem = this.contentHost.ScriptTree.GetSelectedItems()[0];
                ItemCollection items = null;
                int[] array = new int[0];
                bool flag = false;
                if (selectedItem.Tag is Layer3)
                {
                    items = this.contentHost.ScriptTree.Items;
                    // For a layer, the task itself returns the indices of the two root rows to
                    // swap, or an empty array when nothing moves.
                    array = this.activeTask.MoveItemDown(selectedItem.Tag as Layer3);
                }
                else
                {
                    // A shape's rows sit under the root row whose index matches its host canvas in
                    // activeTask.Parts.
                    items = ((TreeViewItem)this.contentHost.ScriptTree.Items[this.activeTask.Parts.IndexOf((selectedItem.Tag as PathNode).GetHostCanvas())]).Items;
                    flag = this.activeTask.MoveAfter(selectedItem.Tag as PathNode);
                }
                // A shape move reports only success, so the pair is the selected row and its
                // neighbour in the tree. A layer holds rows only up to maxUndoLevels, so a move
                // past the last row leaves the tree as it is.
                if (flag && items.IndexOf(selectedItem) + 1 < items.Count)
                {
                    int num = items.IndexOf(selectedItem);
                    array = new int[]
                    {
                        num,
                        num + 1
                    };
                }
                // An empty array means nothing moved, or the row moved past is not shown, and the
                // tree is left alone.
                if (array.Length > 0)
                {
                    // Both headers are set to null before they are reassigned. If the headers are
                    // UI elements, each must leave its old row first, because an element cannot
                    // have two logical parents.
                    object obj = ((TreeViewItem)items[array[0]]).Header;
                    object obj2 = ((TreeViewItem)items[array[1]]).Header;
                    ((TreeViewItem)items[array[0]]).Header = null;
                    ((TreeViewItem)items[array[1]]).Header = null;
                    ((TreeViewItem)items[array[0]]).Header = obj2;
                    ((TreeViewItem)items[array[1]]).Header = obj;
                    // Swapping the tags moves each record to the row that now shows its header, so
                    // the tag and the header stay paired.
                    object obj3 = ((TreeViewItem)items[array[0]]).Tag;
                    ((TreeViewItem)items[array[0]]).Tag = ((TreeViewItem)items[array[1]]).Tag;
                    ((TreeViewItem)items[array[1]]).Tag = obj3;
                    // The two empty ItemsControls hold each row's child rows while the rows swap
                    // children, since a TreeViewItem can belong to only one collection at a time.
                    ItemsControl itemsControl = new ItemsControl();
                    ItemsControl itemsControl2 = new ItemsControl();
                    this.TransferItems(itemsControl.Items, ((TreeViewItem)items[array[0]]).Items);
                    this.TransferItems(itemsControl2.Items, ((TreeViewItem)items[array[1]]).Items);
                    this.TransferItems(((TreeViewItem)items[array[0]]).Items, itemsControl2.Items);
                    this.TransferItems(((TreeViewItem)items[array[1]]).Items, itemsControl.Items);
                    // The selected record has moved to the other row of the pair. For the pair {2,
                    // 3} with the selected row at 2, its content is now in row 3, so index 1 is
                    // used.
                    int index = 0;
                    if ((TreeViewItem)items[array[0]] == selectedItem)
                    {
                        index = 1;
                    }
                    // The selection is cleared first, so the tree ends with one selected row: the
                    // row that now holds the moved record.
                    this.contentHost.ScriptTree.ClearSelection();
                    TreeViewItem treeViewItem2 = (TreeViewItem)items[array[index]];
                    if (treeViewItem2.Tag is PathNode)
                    {
                        this.activeTask.SelectItem((PathNode)treeViewItem2.Tag);
                    }
                    else
                    {
                        this.activeTask.ActiveChild = (Layer3)treeViewItem2.Tag;
                    }
                    this.contentHost.ScriptTree.SelectItem(treeViewItem2);
                }
            }
        }

        /// <summary>
        /// This handler mirrors OnMoveItemUp, with the shape's neighbour taken one row above
        /// instead of one row below.
        /// </summary>
        private void OnMoveItemDown(object sender, EventArgs e)
        {
            if (this.contentHost.ScriptTree.GetSelectedItems().Count == 1)
            {
                TreeViewItem selectedItem = this.contentHost.ScriptTree.GetSelectedItems()[0];
                ItemCollection items = null;
                bool flag = false;
                int[] array = new int[0];
                if (selectedItem.Tag is Layer3)
                {
                    items = this.contentHost.ScriptTree.Items;
                    // For a layer, the task returns the pair of root rows to swap, or an empty
                    // array.
                    array = this.activeTask.MoveItemUp(selectedItem.Tag as Layer3);
                }
                else
                {
                    items = ((TreeViewItem)this.contentHost.ScriptTree.Items[this.activeTask.Parts.IndexOf((selectedItem.Tag as PathNode).GetHostCanvas())]).Items;
                    flag = this.activeTask.MoveBefore(selectedItem.Tag as PathNode);
                }
                if (flag)
                {
                    // A shape moved by MoveBefore swaps with the row above it. The selected row at
                    // 4 gives the pair {4, 3}.
                    int num = items.IndexOf(selectedItem);
                    array = new int[]
                    {
                        num,
                        num - 1
                    };
                }
                // An empty array means nothing moved, and the tree is left unchanged.
                if (array.Length > 0)
                {
                    object obj = ((TreeViewItem)items[array[0]]).Header;
                    object obj2 = ((TreeViewItem)items[array[1]]).Header;
                    ((TreeViewItem)items[array[0]]).Header = null;
                    ((TreeViewItem)items[array[1]]).Header = null;
                    ((TreeViewItem)items[array[0]]).Header = obj2;
                    ((TreeViewItem)items[array[1]]).Header = obj;
                    object obj3 = ((TreeViewItem)items[array[0]]).Tag;
                    ((TreeViewItem)items[array[0]]).Tag = ((TreeViewItem)items[array[1]]).Tag;
                    ((TreeViewItem)items[array[1]]).Tag = obj3;
                    ItemsControl itemsControl = new ItemsControl();
                    ItemsControl itemsControl2 = new ItemsControl();
                    this.MoveChildrenInto(itemsControl.Items, ((TreeViewItem)items[array[0]]).Items);
                    this.MoveChildrenInto(itemsControl2.Items, ((TreeViewItem)items[array[1]]).Items);
                    this.MoveChildrenInto(((TreeViewItem)items[array[0]]).Items, itemsControl2.Items);
                    this.MoveChildrenInto(((TreeViewItem)items[array[1]]).Items, itemsControl.Items);
                    // The selected row's content is now in the other row of the pair. If the
                    // selected row was array[0], index 1 selects the row the record moved to.
                    int index = 0;
                    if ((TreeViewItem)items[array[0]] == selectedItem)
                    {
                        index = 1;
                    }
                    this.contentHost.ScriptTree.ClearSelection();
                    TreeViewItem treeViewItem2 = (TreeViewItem)items[array[index]];
                    if (treeViewItem2.Tag is PathNode)
                    {
                        this.activeTask.SelectItem((PathNode)treeViewItem2.Tag);
                    }
                    else
                    {
                        this.activeTask.ActiveChild = (Layer3)treeViewItem2.Tag;
                    }
                    this.contentHost.ScriptTree.SelectItem(treeViewItem2);
                }
            }
        }

        /// <summary>
        /// Moves every child row from source to target, in order. The target's previous items are
        /// discarded, and source ends up empty.
        /// </summary>
        private void MoveChildrenInto(ItemCollection target, ItemCollection source)
        {
            target.Clear();
            while (source.Count > 0)
            {
                TreeViewItem itemCl = (TreeViewItem)source[0];
                // Each row is removed from source before it is added to target, because a
                // TreeViewItem cannot be in two item collections at once.
                source.RemoveAt(0);
                target.Add(itemCl);
            }
        }
    }
}
