/*
 * Keeps a tree view in step with the active document: each element group gets a top-level tree
 * item, and each shape in a group gets a child item under it. WireMenuHandlers subscribes to the
 * tree host's commands and the document's group events, and WireTreeHandlers removes the same
 * subscriptions. When a group is added, AddNodeItem also subscribes to that group's own shape
 * events, and FocusSelectedItem drops them when the group is removed. CreateTreeItem and
 * RemoveNode find a group's tree item by the group's index in GetGroups, so top-level tree items
 * must stay in the same order as the document's groups.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Geometry
{
    public partial class MainWindow4 : Window
    {
        /// <summary>
        /// Ends inline editing of the root item's header by detaching the editor handlers, hiding
        /// the first TextBox and showing the first TextBlock; the header must contain at least one
        /// of each, or indexing [0] fails.
        /// </summary>
        private void OnPlaceholderLoaded(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)(object)ElementFinder.FindChildren((FrameworkElement)rootItem.Header, typeof(TextBox))[0];
            TextBlock error = (TextBlock)(object)ElementFinder.FindChildren((FrameworkElement)rootItem.Header, typeof(TextBlock))[0];
            textBox.LostFocus -= new RoutedEventHandler(EndEdit);
            textBox.KeyUp -= new KeyEventHandler(OnEditorKeyDown);
            textBox.Visibility = Visibility.Collapsed;
            error.Visibility = Visibility.Visible;
        }

        private void WireMenuHandlers()
        {
            // The tree host is laid out before any handlers are attached.
            LayoutHelper.Assign(treeHost, null, 301, 287);
            treeHost.ExpandAllRequested += new EventHandler(AddNewNode);
            treeHost.CollapseAllRequested += new EventHandler(OnLoadEntries);
            treeHost.ResetRequested += new EventHandler(DeleteSelectedNodes);
            treeHost.ExpandRequested += new EventHandler(MoveNodesDown);
            treeHost.SelectRequested += new EventHandler(MoveNodesUp);
            treeHost.SelectionChanged += new EventHandler(GroupSelectedNodes);
            treeHost.Tree.KeyDown += new KeyEventHandler(OnEditKeyDown);
            treeHost.ToggleRequested += new EventHandler(OnEditRequested2);
            // Document-level subscriptions are made only when a document is open; the style
            // handler is added separately, after SyncPageContent has run.
            if (activeDocument != null)
            {
                activeDocument.GetGroups().AddItemAddedHandler(new ChangeCallback(AddNodeItem));
                activeDocument.GetGroups().AddItemRemovedHandler(new ChangeCallback(FocusSelectedItem));
                activeDocument.AddChangedHandler(new EventHandler(RefreshTree));
                activeDocument.AddActivatedHandler(new EventHandler(PanelController));
            }
            SyncPageContent();
            if (activeDocument != null)
            {
                activeDocument.AddStyleChangedHandler(new EventHandler(RefreshFontWeights));
            }
        }

        /// <summary>
        /// Unsubscribing with a new delegate works because delegates compare equal when both target
        /// and method match, so each line detaches the handler that WireMenuHandlers attached.
        /// </summary>
        private void WireTreeHandlers()
        {
            treeHost.ExpandAllRequested -= new EventHandler(AddNewNode);
            treeHost.CollapseAllRequested -= new EventHandler(OnLoadEntries);
            treeHost.ResetRequested -= new EventHandler(DeleteSelectedNodes);
            treeHost.ExpandRequested -= new EventHandler(MoveNodesDown);
            treeHost.SelectRequested -= new EventHandler(MoveNodesUp);
            treeHost.SelectionChanged -= new EventHandler(GroupSelectedNodes);
            treeHost.Tree.KeyDown -= new KeyEventHandler(OnEditKeyDown);
            if (activeDocument != null)
            {
                activeDocument.GetGroups().RemoveItemAddedHandler(new ChangeCallback(AddNodeItem));
                activeDocument.GetGroups().RemoveItemRemovedHandler(new ChangeCallback(FocusSelectedItem));
                activeDocument.RemoveChangedHandler(new EventHandler(RefreshTree));
                activeDocument.RemoveActivatedHandler(new EventHandler(PanelController));
                // Each group's shape handlers, attached in AddNodeItem, are also detached so that
                // no group keeps calling into this window.
                foreach (ElementGroup group in activeDocument.GetGroups())
                {
                    group.RemoveAddedHandler(new ChangeHandler(CreateTreeItem));
                    group.RemoveModifiedHandler(new ChangeHandler(RemoveNode));
                }
            }
            if (activeDocument != null)
            {
                activeDocument.RemoveStyleChangedHandler(new EventHandler(RefreshFontWeights));
            }
        }

        /// <summary>
        /// A null node casts to a null ItemNode, which still reaches ShowScriptTarget whenever an
        /// item is currently set.
        /// </summary>
        private void SelectNode(object node)
        {
            ItemNode item = (ItemNode)node;
            if (currentItem != item)
            {
                ShowScriptTarget(item, false);
            }
        }

        /// <summary>
        /// Called for each new group: it subscribes to the group's geometry and shape events, then
        /// appends a top-level item tagged with the group, so tree order follows the order in which
        /// groups are added.
        /// </summary>
        private void AddNodeItem(object sender, ElementGroup group)
        {
            group.AddGeometryChangedHandler(new EventHandler(RefreshNodeVisibility));
            group.AddAddedHandler(new ChangeHandler(CreateTreeItem));
            group.AddModifiedHandler(new ChangeHandler(RemoveNode));
            group.AddResizedHandler(new ChangeHandler(NavigateToSelected));
            TreeViewItem item = new TreeViewItem();
            item.Tag = group;
            item.Header = BuildNodeRow(group);
            item.SizeChanged += new SizeChangedEventHandler(OnNodeSizeChanged);
            treeHost.Items.Add(item);
        }

        /// <summary>
        /// Makes the inner border square by setting its width to its actual height; for example, a
        /// row laid out 18 units high gets an 18-unit-wide border.
        /// </summary>
        private void OnNodeSizeChanged(object sender, SizeChangedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;
            Border border = (Border)(object)ElementFinder.FindChildren(item, typeof(Border))[0];
            border = (Border)(object)ElementFinder.FindChildren(border, typeof(Border))[0];
            border.Width = border.ActualHeight;
        }

        private void RefreshNodeVisibility(object sender, EventArgs e)
        {
            // SelectNode skips an item equal to currentItem, so calling it with null first sends
            // null through ShowScriptTarget before the group is offered again.
            if (currentItem == (ElementGroup)sender)
            {
                SelectNode(null);
                SelectNode((ElementGroup)sender);
            }
            ElementGroup group = (ElementGroup)sender;
            foreach (TreeViewItem item in treeHost.Items)
            {
                if (item.Tag != group)
                {
                    continue;
                }
                // The border found by this name takes the group's current colour, and the second
                // named border is shown only while the group is locked.
                Border border = (Border)ElementFinder.FindChild(item, StringDecoder.DecodeString4(877433921));
                border.Background = new SolidColorBrush(group.GetColor());
                border = (Border)ElementFinder.FindChild(item, StringDecoder.DecodeString2(673209760));
                border.Visibility = group.GetIsLocked() ? Visibility.Visible : Visibility.Collapsed;
                break;
            }
        }

        /// <summary>
        /// Called when a group is removed: it detaches the group's handlers, removes its top-level
        /// item and selects and focuses the item just before it; for example, removing index 2
        /// selects index 1.
        /// </summary>
        private void FocusSelectedItem(object sender, ElementGroup group)
        {
            group.RemoveAddedHandler(new ChangeHandler(CreateTreeItem));
            group.RemoveModifiedHandler(new ChangeHandler(RemoveNode));
            group.RemoveResizedHandler(new ChangeHandler(RenderPageItems));
            for (int i = 0; i < treeHost.Tree.Items.Count; i++)
            {
                TreeViewItem item = (TreeViewItem)treeHost.Tree.Items[i];
                if (item.Tag != group)
                {
                    continue;
                }
                treeHost.Items.RemoveAt(i);
                i--;
                // When the first item was removed, i drops to -1 and nothing is selected.
                if (i < 0)
                {
                    return;
                }
                ((TreeViewItem)treeHost.Tree.Items[i]).IsSelected = true;
                ((TreeViewItem)treeHost.Tree.Items[i]).Focus();
                return;
            }
        }

        /// <summary>
        /// Builds a child tree item for a newly added shape, with an icon chosen by shape kind from
        /// the tree host's resources.
        /// </summary>
        private void CreateTreeItem(object sender, EntityEventArgs args)
        {
            TreeViewItem item = new TreeViewItem();
            item.Tag = args.Target();
            string iconKey;
            // The default icon size is 10 by 10.5; each kind below may override it, so a Line gets
            // 5 by 7.5 and a Star keeps width 10 with height 11.5.
            double iconWidth = 10d;
            double iconHeight = 10.5;
            switch (args.Target().GetKind())
            {
                case ShapeKind.Line:
                    iconKey = StringDecoder.DecodeString5(1122166386);
                    iconWidth = 5d;
                    iconHeight = 7.5;
                    break;
                case ShapeKind.Arc:
                    iconKey = StringDecoder.ResolveString2(2082973977);
                    iconWidth = 5d;
                    iconHeight = 7.5;
                    break;
                case ShapeKind.Circle:
                    iconKey = StringDecoder.ResolveString(1296867280);
                    iconWidth = 5d;
                    iconHeight = 7.5;
                    break;
                case ShapeKind.Rectangle:
                    iconKey = StringDecoder.DecodeString3(1419167555);
                    break;
                case ShapeKind.Polygon:
                    iconKey = StringDecoder.DecryptString(65596985);
                    break;
                case ShapeKind.Polyline:
                    iconKey = StringDecoder.DecodeString2(673209763);
                    break;
                case ShapeKind.Point:
                    iconKey = StringDecoder.ResolveString3(1195819885);
                    iconWidth = 2d;
                    iconHeight = 5d;
                    break;
                // Ellipse and RoundedRectangle share one icon key and a 5 by 5 size.
                case ShapeKind.Ellipse:
                case ShapeKind.RoundedRectangle:
                    iconKey = StringDecoder.DecodeString5(1122166387);
                    iconWidth = 5d;
                    iconHeight = 5d;
                    break;
                case ShapeKind.Star:
                    iconKey = StringDecoder.DecodeString2(673209762);
                    iconHeight = 11.5;
                    break;
                case ShapeKind.Drill:
                    iconKey = StringDecoder.DecodeString3(1419167554);
                    iconHeight = 11.5;
                    break;
                case ShapeKind.Pocket:
                    iconKey = StringDecoder.DecodeString4(877433920);
                    iconHeight = 11.5;
                    break;
                case ShapeKind.Profile:
                    iconKey = StringDecoder.DecodeString5(1122166396);
                    iconHeight = 11.5;
                    break;
                case ShapeKind.Engrave:
                    iconKey = StringDecoder.ResolveString3(1195819884);
                    iconHeight = 11.5;
                    break;
                // Kinds not listed use the same key as Star with the default 10 by 10.5 size.
                default:
                    iconKey = StringDecoder.DecodeString2(673209762);
                    break;
            }
            // The parent is found by the group's index in the document, which relies on top-level
            // items matching the group order.
            TreeViewItem parentItem = (TreeViewItem)treeHost.Tree.Items[activeDocument.GetGroups().IndexOf(args.Placement())];
            // A child is added only while its group item has fewer than busyDepth children; the
            // selection step below runs either way.
            if (parentItem.Items.Count < busyDepth)
            {
                Button icon = (Button)treeHost.Resources[iconKey];
                item.Header = BuildLabelRow(args.Target().Name(), icon, iconWidth, iconHeight);
                parentItem.Items.Add(item);
            }
            // While no file loads, a newly added shape becomes the only selected item.
            if (!isLoading)
            {
                activeDocument.ClearSelection();
                activeDocument.Select(args.Target());
            }
        }

        /// <summary>
        /// Removes a shape's child item and moves focus to a neighbouring sibling.
        /// </summary>
        private void RemoveNode(object sender, EntityEventArgs args)
        {
            int groupIndex = activeDocument.GetGroups().IndexOf(args.Placement());
            // A group index that is missing or outside the tree's items ends the call without
            // changes.
            if (groupIndex < 0 || groupIndex >= treeHost.Tree.Items.Count)
            {
                return;
            }
            TreeViewItem parentItem = (TreeViewItem)treeHost.Tree.Items[groupIndex];
            int found = -1;
            for (int i = 0; i < parentItem.Items.Count; i++)
            {
                // Matching compares the Tag by reference against the removed shape.
                if (((TreeViewItem)parentItem.Items[i]).Tag == args.Target())
                {
                    found = i;
                    break;
                }
            }
            if (found == -1)
            {
                return;
            }
            parentItem.Items.RemoveAt(found);
            // After removal, the item that now holds the same index gets focus; if the last child
            // was removed, focus goes to the new last one. For example, removing index 2 of 3
            // focuses index 1.
            if (found >= parentItem.Items.Count)
            {
                found = parentItem.Items.Count - 1;
            }
            // Removing the only child leaves found at -1, so no focus change happens.
            if (found >= 0 && found < parentItem.Items.Count)
            {
                ((TreeViewItem)parentItem.Items[found]).Focus();
            }
        }
    }
}
