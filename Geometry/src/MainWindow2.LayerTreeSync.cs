/*
 * Keeps a two-level tree view in step with the active task: each top-level item stands for a
 * layer, and its children stand for path nodes. Items are matched to model objects by reference
 * comparison of their Tag. Handlers remove child items for shapes, rebuild the tree selection from
 * the task's selection, and select a layer item. Another method builds a layer's row, and the
 * checkbox in that row writes visibility back to the layer and refreshes the style's view. Most
 * methods also pick the node shown as selected through SetSelectedNode.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{

	public partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// Assumes top-level tree items are in the same order as the active task's parts, so the
		/// context's index in the parts also indexes the tree. It returns quietly if the context is
		/// not a part, has no tree item, or has no child tagged with the shape.
		/// </summary>
		void OnRemoveSelectedItem(System.Object sender, ShapeEventArgs e)
		{
			if (this.activeTask.get_Parts().IndexOf(e.GetContext()) < 0)
			{
				return;
			}
			if (this.activeTask.get_Parts().IndexOf(e.GetContext()) >= this.contentHost.ScriptTree.Items.Count)
			{
				return;
			}
			TreeViewItem TvI = (TreeViewItem)this.contentHost.ScriptTree.Items[this.activeTask.get_Parts().IndexOf(e.GetContext())];
			int idx = -1;
			for (int i = 0; i < TvI.Items.Count; i++)
			{
				if (((TreeViewItem)TvI.Items[i]).Tag == (object)e.GetShape())
				{
					idx = i;
					break;
				}
			}
			if (idx == -1)
			{
				return;
			}
			TvI.Items.RemoveAt(idx);
			// After removal, focus moves to the item that slid into the removed slot, or to the
			// new last item. For example, removing index 2 of 3 focuses index 1. Removing the only
			// child leaves idx at -1, and nothing is focused.
			if (idx >= TvI.Items.Count)
			{
				idx = TvI.Items.Count - 1;
			}
			if (idx >= 0 && idx < TvI.Items.Count)
			{
				((TreeViewItem)TvI.Items[idx]).Focus();
			}
		}

		/// <summary>
		/// Unlike OnRemoveSelectedItem, this does not rely on part order. It scans every layer item
		/// for each shape and removes at most one matching child per layer item.
		/// </summary>
		void OnLayerNodesRefreshed(System.Object sender, ShapeEventArgs e)
		{
			foreach (PathNode Prf in e.GetShapes())
			{
				foreach (TreeViewItem TvI in this.contentHost.ScriptTree.Items)
				{
					int idx = -1;
					for (int i = 0; i < TvI.Items.Count; i++)
					{
						if (((TreeViewItem)TvI.Items[i]).Tag == (object)Prf)
						{
							idx = i;
							break;
						}
					}
					if (idx == -1)
					{
						continue;
					}
					TvI.Items.RemoveAt(idx);
					if (idx >= TvI.Items.Count)
					{
						idx = TvI.Items.Count - 1;
					}
					if (idx >= 0 && idx < TvI.Items.Count)
					{
						((TreeViewItem)TvI.Items[idx]).Focus();
					}
				}
			}
		}

		/// <summary>
		/// The task's selection is copied before the tree is touched. Tree selection is cleared
		/// first, so only items for currently selected nodes end up selected.
		/// </summary>
		void OnRebuildTree(System.Object sender, System.EventArgs e)
		{
			List<PathNode> Prfs = new List<PathNode>(this.activeTask.get_Selected());
			List<TreeViewItem> ItmsToRem = new List<TreeViewItem>();
			this.contentHost.ScriptTree.ClearSelection();
			foreach (PathNode Prf in Prfs)
			{
				// The parent layer item is found through the node's host canvas, which must be a
				// Layer3, or the cast throws.
				Layer3 Mtl = (Layer3)Prf.GetHostCanvas();
				foreach (TreeViewItem TvI0 in this.contentHost.ScriptTree.Items)
				{
					if (TvI0.Tag != (object)Mtl)
					{
						continue;
					}
					foreach (TreeViewItem TvI1 in TvI0.Items)
					{
						if (TvI1.Tag == (object)Prf)
						{
							(ItmsToRem).Add(TvI1);
						}
					}
                    // Only the first layer item tagged with that canvas is searched.
                    break;
				}
			}
			(this.contentHost.ScriptTree).SelectItems(ItmsToRem);
			// Nothing selected clears the selected node. One selected node is shown directly, and
			// several are grouped in gutterRenderer.
			if ((Prfs).Count == 0)
			{
				SetSelectedNode(null);
			}
			else if ((Prfs).Count == 1)
			{
				SetSelectedNode(Prfs[0]);
			}
			else
			{
				List<BaseRecordSource> Ppts = new List<BaseRecordSource>();
				foreach (PathNode Prf in Prfs)
				{
					(Ppts).Add((BaseRecordSource)Prf);
				}
				(this.gutterRenderer).SetItems(Ppts);
				// If gutterRenderer reports no items, the previously selected node is kept.
				if ((this.gutterRenderer).GetCount() > 0)
				{
					SetSelectedNode(this.gutterRenderer);
				}
			}
		}

		/// <summary>
		/// Selects the layer's tree item, shows the layer as the selected node and makes it the
		/// task's active child. It does nothing if no item is tagged with the layer.
		/// </summary>
		void RemoveLayerItem(Layer3 layer)
		{
			foreach (TreeViewItem TvI in this.contentHost.ScriptTree.Items)
			{
				if ((object)(Layer3)TvI.Tag == (object)layer)
				{
					this.contentHost.ScriptTree.SelectItem(TvI);
					SetSelectedNode(layer);
					(this.activeTask).set_ActiveChild(layer);
					break;
				}
			}
		}

		/// <summary>
		/// Builds a horizontal row: a visibility checkbox, a border outlined in the layer's fill
		/// colour, a lock icon that is visible only for locked layers, a hidden TextBox and a
		/// visible TextBlock that both show the name.
		/// </summary>
		System.Windows.UIElement BuildLayerItemElement(Layer3 layer)
		{
            System.Windows.Controls.Border itm = new System.Windows.Controls.Border();
			global::Geometry.RegistryMeshList.ApplyDimension(itm, 20.0, 341, 283);
			System.Windows.Controls.WrapPanel wp = new System.Windows.Controls.WrapPanel();
			wp.Orientation = System.Windows.Controls.Orientation.Horizontal;
			{
                System.Windows.Controls.CheckBox cb = new System.Windows.Controls.CheckBox();
				cb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
				global::Geometry.PrimaryKeyTables.BindCheckedChanged(cb, new System.Windows.RoutedEventHandler(this.OnItemCheckChanged), 103, 39);
				global::Geometry.PrimaryKeyTables.BindCheckedChanged(cb, new System.Windows.RoutedEventHandler(this.OnItemCheckChanged), 418, 483);
				cb.IsChecked = layer.get_IsVisible();
				wp.Children.Add(cb);
			}
			System.Windows.Controls.Border bd;
			{
                System.Windows.Controls.Border i = new System.Windows.Controls.Border();
				PririTra.Script.Dot.ApplyName(i, global::Geometry.StringDecoder.DecryptString2(920046890), 818, 876);
				global::Geometry.PageStrip.SetBorderBrush(i, global::Geometry.DialogWindow.GetRowBrush(48, 124), 96, 69);
				i.BorderThickness = new System.Windows.Thickness(1);
				global::Geometry.ValueSlider.SetBorderBrush(i, new System.Windows.Media.SolidColorBrush(layer.get_FillColor()), 348, 316);
				i.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
				i.Margin = new System.Windows.Thickness(2.5, 2, 0, 2);
				bd = i;
			}
			wp.Children.Add((System.Windows.UIElement)bd);
			{
				System.Windows.UIElement Img;
				{
					// A copy of the button's Canvas is placed in the row instead of the Canvas
					// itself, because a WPF element can have only one parent.
					System.Windows.Controls.Button btn = (System.Windows.Controls.Button)this.contentHost.Resources[global::Geometry.StringDecoder.DecryptString(428063151)];
					Img = global::Geometry.ElementSearch.CloneFromXaml((System.Windows.Controls.Canvas)btn.Content);
				}
				System.Windows.Media.TransformGroup tg = new System.Windows.Media.TransformGroup();
				// The icon is drawn at 60% size and moved 5 units right.
				tg.Children.Add(new System.Windows.Media.ScaleTransform(0.6, 0.6));
                tg.Children.Add(new System.Windows.Media.TranslateTransform(5, 0));
				Img.RenderTransform = tg;
				{
                    System.Windows.Controls.Border i = new System.Windows.Controls.Border();
					PririTra.Script.Dot.ApplyName(i, global::Geometry.StringDecoder.DecodeString2(417595828), 162, 252);
					i.Visibility = System.Windows.Visibility.Collapsed;
					global::Geometry.RegistryMeshList.ApplyDimension(i, 10.0, 22, 91);
					i.VerticalAlignment = System.Windows.VerticalAlignment.Center;
					// From here on, bd refers to the lock-icon border, not the colour border that
					// was already added.
					bd = i;
				}
				if (layer.get_IsLocked())
				{
					bd.Visibility = System.Windows.Visibility.Visible;
				}
				bd.Child = Img;
				wp.Children.Add((System.Windows.UIElement)bd);
				((System.Windows.Controls.UIElementCollection)wp.Children).Add(new System.Windows.Controls.TextBox
				{
					Text = layer.get_Name(),
					Foreground = (this.contentHost).Foreground,
					Margin = new System.Windows.Thickness(2, 0, 5, 0),
					VerticalAlignment = System.Windows.VerticalAlignment.Center,
					Visibility = System.Windows.Visibility.Collapsed
				});
				((System.Windows.Controls.UIElementCollection)wp.Children).Add(new System.Windows.Controls.TextBlock
				{
					Text = layer.get_Name(),
					Foreground = (this.contentHost).Foreground,
					Margin = new System.Windows.Thickness(2, 0, 5, 0),
					VerticalAlignment = System.Windows.VerticalAlignment.Center
				});
			}
			itm.Child = wp;
			// Building a row also makes the layer the selected node.
			this.SetSelectedNode(layer);
			return itm;
		}

		/// <summary>
		/// The layer is read from the Tag of the nearest TreeViewItem above the checkbox, so the
		/// row must sit inside an item whose Tag is a Layer3.
		/// </summary>
		void OnItemCheckChanged(object sender, System.Windows.RoutedEventArgs e)
		{
			CheckBox CB = (CheckBox)sender;
			if ((CB.Parent) == null)
			{
				return;
			}
			FrameworkElement Itm = (FrameworkElement)(CB.Parent);
			while ((Itm.Parent) != null && !(Itm is System.Windows.Controls.TreeViewItem))
			{
				Itm = (FrameworkElement)(Itm.Parent);
			}
			if (Itm == null)
			{
				return;
			}
			((Layer3)((System.Windows.Controls.TreeViewItem)Itm).Tag).set_IsVisible((((bool?)(CB).IsChecked)==true));
			// The view is refreshed only when the task has a style.
			if ((this.activeTask).get_Style() == null)
			{
				return;
			}
			((this.activeTask.get_Style()).GetView()).Refresh();
		}
	}
}
