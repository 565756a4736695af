/*
 * Builds and maintains the tree of groups and drawing items shown in the bookmark panel, keeping
 * it in step with the status bar's selection and ordering. Each tree node's Tag holds its
 * IPathElement, and handlers read that Tag to decide whether to act on a ShapeGroup2 or a
 * DrawingItem. Selection changes in the tree are pushed to the status bar and the node selection,
 * and the view is then flagged to redraw. The move handlers reorder the model first, then swap the
 * headers, tags and children of two adjacent tree nodes instead of moving the nodes themselves.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
	public partial class MainWindow
	{
		/// <summary>
		/// Returns a 20-pixel-high row holding a shrunken copy of the element and its label;
		/// offsetX and offsetY shift the copy after the 0.6 scale so it sits inside the 20 by 20
		/// preview box.
		/// </summary>
		private UIElement CreateNodeElement(string text, UIElement element, double offsetX, double offsetY)
		{
			Border border = new Border();
			border.Height = 20.0;
			WrapPanel panel = new WrapPanel();
			panel.Orientation = Orientation.Horizontal;
			UIElement preview = CanvasHelper.CloneElement(element);
			TransformGroup transformGroup = new TransformGroup();
			transformGroup.Children.Add(new ScaleTransform(0.6, 0.6));
			transformGroup.Children.Add(new TranslateTransform(offsetX, offsetY));
			preview.RenderTransform = transformGroup;
			Border previewBorder = new Border();
			previewBorder.Width = 20.0;
			previewBorder.Height = 20.0;
			previewBorder.VerticalAlignment = VerticalAlignment.Center;
			previewBorder.Child = preview;
			panel.Children.Add(previewBorder);
			// The TextBox and TextBlock get the same text, but the TextBox starts collapsed, so
			// only the TextBlock shows until something makes the TextBox visible.
			TextBox textBox = new TextBox();
			textBox.Text = text;
			textBox.Foreground = this.bookmarkPanel.Foreground;
			textBox.Margin = new Thickness(0.0, 0.0, 5.0, 0.0);
			textBox.VerticalAlignment = VerticalAlignment.Center;
			textBox.Visibility = Visibility.Collapsed;
			panel.Children.Add(textBox);
			TextBlock textBlock = new TextBlock();
			textBlock.Text = text;
			textBlock.Foreground = this.bookmarkPanel.Foreground;
			textBlock.Margin = new Thickness(0.0, 0.0, 5.0, 0.0);
			textBlock.VerticalAlignment = VerticalAlignment.Center;
			panel.Children.Add(textBlock);
			border.Child = panel;
			return border;
		}

		private void OnTreeSelectionChanged2(object sender, EventArgs e)
		{
			// With exactly one node selected, its Tag becomes the selected node directly; a
			// ShapeGroup2 is selected as a group and anything else is cast to DrawingItem.
			if (this.bookmarkPanel.itemTree.GetSelectedItems().Count == 1)
			{
				this.statusBar.ClearSelection();
				IPathElement element = (IPathElement)this.bookmarkPanel.itemTree.GetSelectedItems()[0].Tag;
				this.SelectNode(element);
				if (element is ShapeGroup2)
				{
					this.statusBar.SelectGroup((ShapeGroup2)element);
				}
				else
				{
					this.statusBar.SelectItem((DrawingItem)element);
				}
			}
			else
			{
				this.SelectNode(null);
				if (this.bookmarkPanel.itemTree.GetSelectedItems().Count == 0)
				{
					this.statusBar.SelectNothing();
				}
				else
				{
					// With several nodes selected, only DrawingItem tags reach the status bar,
					// while every tag, groups included, becomes a child of fileWatcher, which is
					// then used as the single selected node.
					List<TreeViewItem> selectedItems = new List<TreeViewItem>(this.bookmarkPanel.itemTree.GetSelectedItems());
					this.statusBar.ClearSelection();
					List<DrawingItem> drawingItems = new List<DrawingItem>();
					List<IPathElement> elements = new List<IPathElement>();
					foreach (TreeViewItem item in selectedItems)
					{
						IPathElement tag = (IPathElement)item.Tag;
						if (tag is DrawingItem)
						{
							drawingItems.Add((DrawingItem)tag);
						}
						elements.Add(tag);
					}
					this.statusBar.SelectItems(drawingItems);
					this.fileWatcher.SetChildren(elements);
					this.SelectNode(this.fileWatcher);
				}
			}
			// Runs on every path, so the view redraws even when the selection is cleared.
			this.statusBar.GetView().SetSelectionChanged(true);
			this.statusBar.GetView().SetNeedsRender(true);
		}

		private void MoveSelectedItemsDown(object sender, EventArgs e)
		{
			if (this.bookmarkPanel.itemTree.GetSelectedItems().Count == 1)
			{
				TreeViewItem treeViewItem = this.bookmarkPanel.itemTree.GetSelectedItems()[0];
				ItemCollection items = null;
				int[] array = new int[0];
				bool flag = false;
				if (treeViewItem.Tag is ShapeGroup2)
				{
					items = this.bookmarkPanel.itemTree.Items;
					// A non-empty result must hold two indexes into the top-level items, because
					// both are read below.
					array = this.statusBar.MoveGroupDown(treeViewItem.Tag as ShapeGroup2);
				}
				else
				{
					// Finds the item's parent node by the position of its Layer in GetGroups(),
					// which relies on the top-level tree order matching that list.
					items = ((TreeViewItem)this.bookmarkPanel.itemTree.Items[this.statusBar.GetGroups().IndexOf((treeViewItem.Tag as DrawingItem).Layer)]).Items;
					flag = this.statusBar.MoveItemDown(treeViewItem.Tag as DrawingItem);
				}
				// For items the model call only reports success, so the pair is built here: an
				// item at index 2 moves down by swapping with index 3. If the move fails, the
				// array stays empty and the tree is left unchanged.
				if (flag)
				{
					int index = items.IndexOf(treeViewItem);
					array = new int[]
					{
						index,
						index + 1
					};
				}
				if (array.Length > 0)
				{
					TreeViewItem first = (TreeViewItem)items[array[0]];
					TreeViewItem second = (TreeViewItem)items[array[1]];
					object firstHeader = first.Header;
					object secondHeader = second.Header;
					// Both headers are cleared before being reassigned, because a header element
					// can have only one parent at a time and giving it to the other node first
					// would fail.
					first.Header = null;
					second.Header = null;
					first.Header = secondHeader;
					second.Header = firstHeader;
					object tag = first.Tag;
					first.Tag = second.Tag;
					second.Tag = tag;
					// The children are swapped through two temporary collections, because a node
					// cannot be added to a new collection while it is still in the old one.
					ItemsControl firstChildren = new ItemsControl();
					ItemsControl secondChildren = new ItemsControl();
					this.MoveChildItems(firstChildren.Items, first.Items);
					this.MoveChildItems(secondChildren.Items, second.Items);
					this.MoveChildItems(first.Items, secondChildren.Items);
					this.MoveChildItems(second.Items, firstChildren.Items);
					int selectedIndex = 0;
					// The moved content now sits at the other index. When the selected node was
					// the first of the pair, index 1 of the array is chosen so the selection
					// follows the content.
					if (first == treeViewItem)
					{
						selectedIndex = 1;
					}
					this.bookmarkPanel.itemTree.UnselectAll();
					TreeViewItem treeViewItem2 = (TreeViewItem)items[array[selectedIndex]];
					if (treeViewItem2.Tag is DrawingItem)
					{
						this.statusBar.SelectItem((DrawingItem)treeViewItem2.Tag);
					}
					else
					{
						this.statusBar.SelectGroup((ShapeGroup2)treeViewItem2.Tag);
					}
					this.bookmarkPanel.itemTree.SelectTreeItem(treeViewItem2);
				}
			}
		}

		private void MoveSelectedItemsUp(object sender, EventArgs e)
		{
			if (this.bookmarkPanel.itemTree.GetSelectedItems().Count == 1)
			{
				TreeViewItem treeViewItem = this.bookmarkPanel.itemTree.GetSelectedItems()[0];
				ItemCollection items = null;
				bool flag = false;
				int[] array = new int[0];
				if (treeViewItem.Tag is ShapeGroup2)
				{
					items = this.bookmarkPanel.itemTree.Items;
					array = this.statusBar.MoveGroupUp(treeViewItem.Tag as ShapeGroup2);
				}
				else
				{
					items = ((TreeViewItem)this.bookmarkPanel.itemTree.Items[this.statusBar.GetGroups().IndexOf((treeViewItem.Tag as DrawingItem).Layer)]).Items;
					flag = this.statusBar.MoveItemUp(treeViewItem.Tag as DrawingItem);
				}
				if (flag)
				{
					int index = items.IndexOf(treeViewItem);
					// Moving up swaps with the previous sibling, so an item at index 2 pairs with
					// index 1.
					array = new int[]
					{
						index,
						index - 1
					};
				}
				if (array.Length > 0)
				{
					TreeViewItem first = (TreeViewItem)items[array[0]];
					TreeViewItem second = (TreeViewItem)items[array[1]];
					object firstHeader = first.Header;
					object secondHeader = second.Header;
					first.Header = null;
					second.Header = null;
					first.Header = secondHeader;
					second.Header = firstHeader;
					object tag = first.Tag;
					first.Tag = second.Tag;
					second.Tag = tag;
					ItemsControl firstChildren = new ItemsControl();
					ItemsControl secondChildren = new ItemsControl();
					this.TransferItems(firstChildren.Items, first.Items);
					this.TransferItems(secondChildren.Items, second.Items);
					this.TransferItems(first.Items, secondChildren.Items);
					this.TransferItems(second.Items, firstChildren.Items);
					int selectedIndex = 0;
					if (first == treeViewItem)
					{
						selectedIndex = 1;
					}
					this.bookmarkPanel.itemTree.UnselectAll();
					TreeViewItem treeViewItem2 = (TreeViewItem)items[array[selectedIndex]];
					if (treeViewItem2.Tag is DrawingItem)
					{
						this.statusBar.SelectItem((DrawingItem)treeViewItem2.Tag);
					}
					else
					{
						this.statusBar.SelectGroup((ShapeGroup2)treeViewItem2.Tag);
					}
					this.bookmarkPanel.itemTree.SelectTreeItem(treeViewItem2);
				}
			}
		}

		/// <summary>
		/// Clears the target, then takes the source's items one at a time from the front, removing
		/// each before adding it, so the order is kept and the source ends up empty.
		/// </summary>
		private void TransferItems(ItemCollection target, ItemCollection source)
		{
			target.Clear();
			while (source.Count > 0)
			{
				TreeViewItem item = (TreeViewItem)source[0];
				source.RemoveAt(0);
				target.Add(item);
			}
		}
	}
}
