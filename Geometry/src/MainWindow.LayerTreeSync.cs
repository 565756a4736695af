/*
 * Keeps the bookmark panel's tree in step with the drawing state held by statusBar. Each top-level
 * tree node's Tag holds a layer (ShapeGroup2) and each child's Tag holds a DrawingItem, and nodes
 * are matched by reference on Tag. The removal handlers drop a matching child and move focus to a
 * neighbouring node. The selection handler maps selected items back to their nodes and hands
 * either the single item or a fileWatcher group to SelectNode. BuildRowElement builds a layer row
 * whose checkbox writes visibility back to the layer.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
	public partial class MainWindow : Window, System.Windows.Markup.IComponentConnector
	{
		private void RemoveTreeNodes(object sender, ArcEventArgs e)
		{
			TreeViewItem layerNode;
			// Finds the layer node by position, relying on the tree's top-level items being in the
			// same order as statusBar.GetLayers().
			int layerIndex = this.statusBar.GetLayers().IndexOf(e.GetContext());
			if (layerIndex >= 0 && layerIndex < this.bookmarkPanel.itemTree.Items.Count)
			{
				layerNode = (TreeViewItem)this.bookmarkPanel.itemTree.Items[layerIndex];
				int found = -1;
				for (int i = 0; i < layerNode.Items.Count; i++)
				{
					// The cast to object makes this a reference comparison, not a call to Equals.
					if (((TreeViewItem)layerNode.Items[i]).Tag == (object)e.GetElement())
					{
						found = i;
						break;
					}
				}
				if (found != -1)
				{
					layerNode.Items.RemoveAt(found);
					// Focus goes to the node that slid into the removed slot, or to the new last
					// node. For example, removing index 2 of 3 leaves 2 nodes, so focus moves to
					// index 1. If the layer is now empty, found becomes -1 and nothing is focused.
					if (found >= layerNode.Items.Count)
					{
						found = layerNode.Items.Count - 1;
					}
					if (found >= 0 && found < layerNode.Items.Count)
					{
						((TreeViewItem)layerNode.Items[found]).Focus();
					}
				}
			}
		}

		/// <summary>
		/// Searches every layer node for each element and removes the first match in each layer,
		/// then focuses a neighbour the same way as RemoveTreeNodes.
		/// </summary>
		private void FocusMatchingNode(object sender, ArcEventArgs e)
		{
			foreach (DrawingItem element in e.GetElements())
			{
				foreach (TreeViewItem layerNode in this.bookmarkPanel.itemTree.Items)
				{
					int found = -1;
					for (int i = 0; i < layerNode.Items.Count; i++)
					{
						if (((TreeViewItem)layerNode.Items[i]).Tag == (object)element)
						{
							found = i;
							break;
						}
					}
					if (found == -1)
					{
						continue;
					}
					layerNode.Items.RemoveAt(found);
					if (found >= layerNode.Items.Count)
					{
						found = layerNode.Items.Count - 1;
					}
					if (found >= 0 && found < layerNode.Items.Count)
					{
						((TreeViewItem)layerNode.Items[found]).Focus();
					}
				}
			}
		}

		private void RebuildTree2(object sender, System.EventArgs e)
		{
			ShapeGroup2 layer;
			List<DrawingItem> collection = new List<DrawingItem>(this.statusBar.GetSelectedItems());
			List<TreeViewItem> list = new List<TreeViewItem>();
			// Clearing first makes the final tree selection exactly the nodes found for the
			// current items; items with no matching layer node or child node are skipped.
			this.bookmarkPanel.itemTree.ClearSelection();
			foreach (DrawingItem item in collection)
			{
				layer = item.Layer;
				foreach (TreeViewItem layerNode in this.bookmarkPanel.itemTree.Items)
				{
					if (layerNode.Tag != (object)layer)
					{
						continue;
					}
					foreach (TreeViewItem node in layerNode.Items)
					{
						if (node.Tag == (object)item)
						{
							list.Add(node);
							break;
						}
					}
					// Stops at the first layer node whose Tag matches, even when no child matched.
					break;
				}
			}
			this.bookmarkPanel.itemTree.SelectItems(list);
			// One item is selected directly. Zero or several items are wrapped as children of
			// fileWatcher, which is selected only if it ends up holding any.
			if (collection.Count == 1)
			{
				this.SelectNode(collection[0]);
			}
			else
			{
				List<IPathElement> list2 = new List<IPathElement>();
				foreach (DrawingItem item in collection)
				{
					list2.Add(item);
				}
				this.fileWatcher.SetChildren(list2);
				if (this.fileWatcher.GetCount() > 0)
				{
					this.SelectNode(this.fileWatcher);
				}
			}
		}

		/// <summary>
		/// Selects the top-level node tagged with this group and makes the group both the selected
		/// node and the active layer.
		/// </summary>
		private void RemoveMatchingItems(ShapeGroup2 group)
		{
			foreach (TreeViewItem item in this.bookmarkPanel.itemTree.Items)
			{
				if ((ShapeGroup2)item.Tag == group)
				{
					this.bookmarkPanel.itemTree.SelectItem(item);
					this.SelectNode(group);
					this.statusBar.SetActiveLayer(group);
					break;
				}
			}
		}

		/// <summary>
		/// Builds a 20-high row with a visibility checkbox, a gray swatch edged in the group's
		/// tint, a scaled copy of a panel icon shown only when the group is enabled, and the title.
		/// It also calls SelectNode on the group.
		/// </summary>
		private UIElement BuildRowElement(ShapeGroup2 group)
		{
			Border border = new Border
			{
				Height = 20.0
			};
			WrapPanel wrapPanel = new WrapPanel
			{
				Orientation = Orientation.Horizontal
			};
			CheckBox checkBox = new CheckBox
			{
				VerticalAlignment = VerticalAlignment.Center
			};
			checkBox.Checked += OnItemCheckChanged;
			checkBox.Unchecked += OnItemCheckChanged;
			// The checkbox is added to wrapPanel only on the next line, so a Checked event raised
			// here meets a null Parent and returns early.
			checkBox.IsChecked = group.GetVisible();
			wrapPanel.Children.Add(checkBox);
			Border border2 = new Border();
			border2.Name = StringDecoder.DecodeString4(1467998761);
			border2.Background = Brushes.LightGray;
			border2.BorderThickness = new Thickness(1.0);
			border2.BorderBrush = new SolidColorBrush(group.GetTint());
			border2.VerticalAlignment = VerticalAlignment.Stretch;
			border2.Margin = new Thickness(2.5, 2.0, 0.0, 2.0);
			wrapPanel.Children.Add(border2);
			UIElement child = CanvasHelper.CloneElement((Canvas)((Button)this.bookmarkPanel.Resources[StringDecoder.DecodeString2(1906432922)]).Content);
			TransformGroup transformGroup = new TransformGroup();
			// Shrinks the icon to 60% and shifts it 5 units right inside a 10-wide border.
			transformGroup.Children.Add(new ScaleTransform(0.6, 0.6));
			transformGroup.Children.Add(new TranslateTransform(5.0, 0.0));
			child.RenderTransform = transformGroup;
			Border border3 = new Border();
			border3.Name = StringDecoder.DecryptString2(687115284);
			border3.Visibility = Visibility.Collapsed;
			border3.Width = 10.0;
			border3.VerticalAlignment = VerticalAlignment.Center;
			if (group.GetEnabled())
			{
				border3.Visibility = Visibility.Visible;
			}
			border3.Child = child;
			wrapPanel.Children.Add(border3);
			// A collapsed TextBox and a visible TextBlock both carry the title; nothing here
			// switches between them.
			wrapPanel.Children.Add(new TextBox
			{
				Text = group.GetTitle(),
				Foreground = this.bookmarkPanel.Foreground,
				Margin = new Thickness(2.0, 0.0, 5.0, 0.0),
				VerticalAlignment = VerticalAlignment.Center,
				Visibility = Visibility.Collapsed
			});
			wrapPanel.Children.Add(new TextBlock
			{
				Text = group.GetTitle(),
				Foreground = this.bookmarkPanel.Foreground,
				Margin = new Thickness(2.0, 0.0, 5.0, 0.0),
				VerticalAlignment = VerticalAlignment.Center
			});
			border.Child = wrapPanel;
			this.SelectNode(group);
			return border;
		}

		private void OnItemCheckChanged(object sender, RoutedEventArgs e)
		{
			CheckBox checkBox = (CheckBox)sender;
			if (checkBox.Parent == null)
			{
				return;
			}
			FrameworkElement element = (FrameworkElement)checkBox.Parent;
			// Climbs logical parents to the hosting TreeViewItem, whose Tag is expected to be the
			// row's layer.
			while (element.Parent != null && !(element is TreeViewItem))
			{
				element = (FrameworkElement)element.Parent;
			}
			((ShapeGroup2)((TreeViewItem)element).Tag).SetVisible(checkBox.IsChecked == true);
			// Refreshes the active document's view so the visibility change is drawn.
			if (this.statusBar.GetActiveDocument() != null)
			{
				this.statusBar.GetActiveDocument().GetView().Refresh();
			}
		}
	}
}
