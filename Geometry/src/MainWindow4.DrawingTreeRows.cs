/*
 * Keeps a two-level tree view in step with the active document: top-level rows carry an element
 * group as item data, and their child rows carry shapes. Selection changes in the document are
 * mirrored onto the tree rows, and shape or group rows are removed together with follow-up focus
 * or node selection. Group rows and icon-and-label rows are built from a horizontal panel that
 * pairs a hidden text editor with a visible label. A row's visibility check box writes back to its
 * group and redraws the canvas.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public partial class MainWindow4
    {
        /// <summary>
        /// For each entity, every group row is searched, and the first child row holding that
        /// entity is removed. Focus then moves to the row that slid into its place, or to the new
        /// last row. For example, removing index 2 of three rows leaves two, so the index is
        /// clamped to 1. Removing a group's only row clamps to -1, and nothing is focused.
        /// </summary>
        private void NavigateToSelected(object sender, EntityEventArgs e)
        {
            foreach (Shape2 entity in e.Entities())
            {
                foreach (TreeViewItem groupItem in this.treeHost.Tree.Items)
                {
                    int index = -1;
                    for (int i = 0; i < groupItem.Items.Count; i++)
                    {
                        if (CastHelper.GetItemData((TreeViewItem)groupItem.Items[i], 943, 899) == entity)
                        {
                            index = i;
                            break;
                        }
                    }

                    if (index == -1)
                    {
                        continue;
                    }

                    groupItem.Items.RemoveAt(index);
                    if (index >= groupItem.Items.Count)
                    {
                        index = groupItem.Items.Count - 1;
                    }

                    if (index >= 0 && index < groupItem.Items.Count)
                    {
                        ((TreeViewItem)groupItem.Items[index]).Focus();
                    }
                }
            }
        }

        /// <summary>
        /// The document selection is copied into a list because it is walked twice: once to pick
        /// tree rows, once to build nodes.
        /// </summary>
        private void RefreshTree(object sender, EventArgs e)
        {
            List<Shape2> shapes = new List<Shape2>(this.activeDocument.GetSelectedShapes());
            List<TreeViewItem> selectedItems = new List<TreeViewItem>();
            this.treeHost.Tree.ClearSelection();

            // Each shape's child row is looked up only under the first group row whose data
            // matches the shape's Renderer() result. Shapes without a matching row are left out of
            // the tree selection.
            foreach (Shape2 shape in shapes)
            {
                ElementGroup group = shape.Renderer();
                foreach (TreeViewItem groupItem in this.treeHost.Tree.Items)
                {
                    if (CastHelper.GetItemData(groupItem, 66, 110) != group)
                    {
                        continue;
                    }

                    foreach (TreeViewItem item in groupItem.Items)
                    {
                        if (CastHelper.GetItemData(item, 607, 627) == shape)
                        {
                            selectedItems.Add(item);
                            break;
                        }
                    }

                    break;
                }
            }

            this.treeHost.Tree.SelectItems(selectedItems);
            // A single selection goes straight to SelectNode. Zero or several shapes are handed to
            // commandRouter2, which is passed to SelectNode only if it reports a count above zero.
            if (shapes.Count == 1)
            {
                this.SelectNode(shapes[0]);
                return;
            }

            List<ItemNode> nodes = new List<ItemNode>();
            foreach (Shape2 shape in shapes)
            {
                nodes.Add(shape);
            }

            this.commandRouter2.SetItems(nodes);
            if (this.commandRouter2.GetCount() > 0)
            {
                this.SelectNode(this.commandRouter2);
            }
        }

        /// <summary>
        /// If no top-level row carries the group, nothing happens and the document keeps the group.
        /// RemoveGroup runs only after the row is taken off the tree and SelectNode has been
        /// called.
        /// </summary>
        private void RemoveNodeTree(ElementGroup group)
        {
            foreach (TreeViewItem item in this.treeHost.Tree.Items)
            {
                if ((ElementGroup)CastHelper.GetItemData(item, 920, 948) == group)
                {
                    // The group's row is selected, its properties shown and the group made the
                    // active layer.
                    this.treeHost.Tree.RemoveItem(item);
                    this.SelectNode(group);
                    this.activeDocument.RemoveGroup(group);
                    // Only the first row tagged with the group is taken.
                    break;
                }
            }
        }

        /// <summary>
        /// The finished group row holds, left to right, a visibility check box, a colour swatch, a
        /// lock icon, a collapsed name editor and a name label. Building the row also calls
        /// SelectNode on the group.
        /// </summary>
        private UIElement BuildNodeRow(ElementGroup group)
        {
            Border row = new Border();
            row.Height = 20d;
            WrapPanel panel = new WrapPanel();
            panel.Orientation = Orientation.Horizontal;

            CheckBox visibleBox = new CheckBox();
            visibleBox.VerticalAlignment = VerticalAlignment.Center;
            // The handlers are attached before IsChecked is set, so a visible group raises Checked
            // at once. The box has no parent yet at that point, so OnNodeCheckChanged returns
            // early without touching the group.
            visibleBox.Checked += new RoutedEventHandler(this.OnNodeCheckChanged);
            visibleBox.Unchecked += new RoutedEventHandler(this.OnNodeCheckChanged);
            visibleBox.IsChecked = group.GetIsVisible();
            panel.Children.Add(visibleBox);

            Border colorBox = new Border();
            colorBox.Name = StringDecoder.ResolveString3(1195819607);
            colorBox.BorderBrush = Camera.PickStatusBrush(238, 192);
            colorBox.BorderThickness = new Thickness(1d);
            colorBox.Background = new SolidColorBrush(group.GetColor());
            colorBox.VerticalAlignment = VerticalAlignment.Stretch;
            colorBox.Margin = new Thickness(2.5, 2d, 0d, 2d);
            panel.Children.Add(colorBox);

            // The icon is a clone of the Content of a Button taken from the tree host's resources.
            // A TransformGroup applies its children in order, so the 5-unit shift happens after
            // the 0.6 scaling and is not itself scaled.
            UIElement lockIcon = ElementFinder.CloneElement((Canvas)((Button)this.treeHost.Resources[StringDecoder.DecodeString3(1419167581)]).Content);
            TransformGroup transform = new TransformGroup();
            transform.Children.Add(new ScaleTransform(0.6, 0.6));
            transform.Children.Add(new TranslateTransform(5d, 0d));
            ChildAdder.SetTransform(lockIcon, transform, 316, 371);

            Border lockBox = new Border();
            lockBox.Name = StringDecoder.DecodeString(1266591713);
            // The lock box starts collapsed and is shown only for a locked group.
            lockBox.Visibility = Visibility.Collapsed;
            lockBox.Width = 10d;
            lockBox.VerticalAlignment = VerticalAlignment.Center;
            if (group.GetIsLocked())
            {
                lockBox.Visibility = Visibility.Visible;
            }

            lockBox.Child = lockIcon;
            panel.Children.Add(lockBox);

            TextBox nameEditor = new TextBox();
            nameEditor.Text = group.GetName();
            nameEditor.Foreground = this.treeHost.Foreground;
            nameEditor.Margin = new Thickness(2d, 0d, 5d, 0d);
            nameEditor.VerticalAlignment = VerticalAlignment.Center;
            // The editor starts collapsed, so only the label shows the name.
            nameEditor.Visibility = Visibility.Collapsed;
            panel.Children.Add(nameEditor);

            TextBlock nameLabel = new TextBlock();
            nameLabel.Text = group.GetName();
            nameLabel.Foreground = this.treeHost.Foreground;
            nameLabel.Margin = new Thickness(2d, 0d, 5d, 0d);
            nameLabel.VerticalAlignment = VerticalAlignment.Center;
            panel.Children.Add(nameLabel);

            row.Child = panel;
            this.SelectNode(group);
            return row;
        }

        /// <summary>
        /// A box with no parent is ignored. This covers the Checked event raised while BuildNodeRow
        /// is still building the row.
        /// </summary>
        private void OnNodeCheckChanged(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            if (checkBox.Parent == null)
            {
                return;
            }

            FrameworkElement element = (FrameworkElement)checkBox.Parent;
            // The walk climbs logical parents from the check box's panel until it reaches a
            // TreeViewItem or an element with no parent.
            while (element.Parent != null && !(element is TreeViewItem))
            {
                element = (FrameworkElement)element.Parent;
            }

            ElementGroup group = (ElementGroup)CastHelper.GetItemData((TreeViewItem)element, 186, 150);
            // An indeterminate (null) IsChecked counts as hidden. The canvas is redrawn only when
            // the document has a view.
            group.SetIsVisible(checkBox.IsChecked == true);
            if (this.activeDocument.GetView() != null)
            {
                this.activeDocument.GetView().GetCanvas().Redraw();
            }
        }

        /// <summary>
        /// Uses the same layout as a group row, with a 20 by 20 icon box in place of the check box,
        /// swatch and lock. Unlike BuildNodeRow, it does not call SelectNode.
        /// </summary>
        private UIElement BuildLabelRow(string text, UIElement icon, double offsetX, double offsetY)
        {
            Border row = new Border();
            row.Height = 20d;
            WrapPanel panel = new WrapPanel();
            panel.Orientation = Orientation.Horizontal;

            UIElement iconCopy = ElementFinder.CloneElement(icon);
            TransformGroup transform = new TransformGroup();
            transform.Children.Add(new ScaleTransform(0.6, 0.6));
            // The caller's offsets are applied after the 0.6 scale, so they move the icon by
            // exactly the given units.
            transform.Children.Add(new TranslateTransform(offsetX, offsetY));
            ChildAdder.SetTransform(iconCopy, transform, 860, 787);

            Border iconBox = new Border();
            iconBox.Width = 20d;
            iconBox.Height = 20d;
            iconBox.VerticalAlignment = VerticalAlignment.Center;
            iconBox.Child = iconCopy;
            panel.Children.Add(iconBox);

            TextBox editor = new TextBox();
            editor.Text = text;
            editor.Foreground = this.treeHost.Foreground;
            editor.Margin = new Thickness(0d, 0d, 5d, 0d);
            editor.VerticalAlignment = VerticalAlignment.Center;
            editor.Visibility = Visibility.Collapsed;
            panel.Children.Add(editor);

            TextBlock label = new TextBlock();
            label.Text = text;
            label.Foreground = this.treeHost.Foreground;
            label.Margin = new Thickness(0d, 0d, 5d, 0d);
            label.VerticalAlignment = VerticalAlignment.Center;
            panel.Children.Add(label);

            row.Child = panel;
            return row;
        }
    }
}
