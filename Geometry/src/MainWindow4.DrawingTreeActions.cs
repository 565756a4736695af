/*
 * Keeps the drawing document and its tree view in step. The handlers sync the tree selection to
 * the document, move one selected group or shape a place in its order, delete the selected items
 * and create a new named group. For each change the document is asked first, and the tree then
 * mirrors the result by swapping the headers, tags and children of two existing rows instead of
 * rebuilding them. Shape rows are found under the top-level row whose position matches the shape's
 * group in Groups(), so tree rows and document groups are kept in the same order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Geometry {
	public partial class MainWindow4 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
		/// <summary>
		/// With one row selected, its node is shown and selected in the document as a group or a
		/// shape. With none, the document selection is reset. With several, only the shape nodes
		/// are selected in the document, while all nodes go to commandRouter2, which becomes the
		/// shown node. The view is refreshed in every case.
		/// </summary>
		private void GroupSelectedNodes(object sender, EventArgs e) {
			if (this.treeHost.Tree.GetSelectedItems().Count == 1) {
				this.activeDocument.ClearSelection();
				ItemNode node = (ItemNode)this.treeHost.Tree.GetSelectedItems()[0].Tag;
				this.SelectNode(node);
				if (node is ElementGroup)
					this.activeDocument.SelectGroup((ElementGroup)node);
				else
					this.activeDocument.SelectShape((Shape2)node);
			} else {
				this.SelectNode(null);
				if (this.treeHost.Tree.GetSelectedItems().Count == 0) {
					this.activeDocument.ResetSelection();
				} else {
					List<TreeViewItem> selectedItems = new List<TreeViewItem>(this.treeHost.Tree.GetSelectedItems());
					this.activeDocument.ClearSelection();
					List<Shape2> shapes = new List<Shape2>();
					List<ItemNode> nodes = new List<ItemNode>();
					foreach (TreeViewItem item in selectedItems) {
						ItemNode node = (ItemNode)item.Tag;
						if (node != null && node is Shape2)
							shapes.Add((Shape2)node);
						// Every tag is added, null included, so the router gets one entry per
						// selected row even where no shape was added.
						nodes.Add(node);
					}
					this.activeDocument.SelectShapes(shapes);
					this.commandRouter2.SetItems(nodes);
					this.SelectNode(this.commandRouter2);
				}
			}
			this.activeDocument.GetView().UpdateSelection(true);
			this.activeDocument.GetView().UpdateDisplay(true);
		}

		/// <summary>
		/// Acts only on exactly one selected row. A group move returns the pair of top-level
		/// indices directly, while a shape move returns only a bool, so its pair is worked out from
		/// the row's own position.
		/// </summary>
		private void MoveNodesUp(object sender, EventArgs e) {
			if (this.treeHost.Tree.GetSelectedItems().Count != 1)
				return;
			TreeViewItem selected = this.treeHost.Tree.GetSelectedItems()[0];
			ItemCollection items = null;
			int[] indices = new int[0];
			bool moved = false;
			if (selected.Tag is ElementGroup) {
				items = this.treeHost.Tree.Items;
				indices = this.activeDocument.MoveGroupUp(selected.Tag as ElementGroup);
			} else {
				// A shape whose group is third in Groups() is looked up among the children of
				// top-level tree row 2.
				items = ((TreeViewItem)this.treeHost.Tree.Items[this.activeDocument.Groups().IndexOf((selected.Tag as Shape2).Renderer())]).Items;
				moved = this.activeDocument.MoveShapeUp(selected.Tag as Shape2);
			}
			// A shape move reports only success, so the swapped pair is the selected item and the
			// one after it, as MoveShapeUp moves the shape towards the end of its group; for example,
			// selected at index 3 swaps items 3 and 4. A group holds rows only up to busyDepth, so a
			// move past the last row leaves the tree as it is.
			if (moved && items.IndexOf(selected) + 1 < items.Count) {
				int index = items.IndexOf(selected);
				indices = new int[] { index, index + 1 };
			}
			// An empty index array means the document refused the move, such as the last shape
			// moving up, or the row it moved past is not shown, and the tree is left untouched.
			if (indices.Length <= 0)
				return;

			// The two rows exchange their contents rather than changing places, so each
			// TreeViewItem object keeps its position in items.
			TreeViewItem first = (TreeViewItem)items[indices[0]];
			TreeViewItem second = (TreeViewItem)items[indices[1]];
			object firstHeader = first.Header;
			object secondHeader = second.Header;
			// Both headers are cleared before reassigning, because in WPF a header that is a UI
			// element can have only one logical parent, and handing it to the other row while it
			// is still held would fail.
			first.Header = null;
			second.Header = null;
			first.Header = secondHeader;
			second.Header = firstHeader;

			object tag = first.Tag;
			first.Tag = second.Tag;
			second.Tag = tag;

			// These two empty controls only hold each row's children for a moment, so the two
			// child lists can be exchanged without either row holding both.
			ItemsControl firstChildren = new ItemsControl();
			ItemsControl secondChildren = new ItemsControl();
			this.MoveChildren(firstChildren.Items, first.Items);
			this.MoveChildren(secondChildren.Items, second.Items);
			this.MoveChildren(first.Items, secondChildren.Items);
			this.MoveChildren(second.Items, firstChildren.Items);

			// After the swap, the moved node's data sits in the other row of the pair. For
			// example, with selected at index 3 and the pair {3, 4}, the shape now lives in row 4,
			// so row 4 is selected.
			int selectedIndex = 0;
			if (first == selected)
				selectedIndex = 1;
			this.treeHost.Tree.ClearSelection();
			TreeViewItem target = (TreeViewItem)items[indices[selectedIndex]];
			if (target.Tag is Shape2)
				this.activeDocument.SelectShape((Shape2)target.Tag);
			else
				this.activeDocument.SelectGroup((ElementGroup)target.Tag);
			this.treeHost.Tree.SelectItem(target);
		}

		/// <summary>
		/// Works like MoveNodesUp, but with the pair running the other way and with children
		/// exchanged through TransferItems.
		/// </summary>
		private void MoveNodesDown(object sender, EventArgs e) {
			if (this.treeHost.Tree.GetSelectedItems().Count != 1)
				return;
			TreeViewItem selected = this.treeHost.Tree.GetSelectedItems()[0];
			ItemCollection items = null;
			bool moved = false;
			int[] indices = new int[0];
			if (selected.Tag is ElementGroup) {
				items = this.treeHost.Tree.Items;
				indices = this.activeDocument.MoveGroupDown(selected.Tag as ElementGroup);
			} else {
				items = ((TreeViewItem)this.treeHost.Tree.Items[this.activeDocument.Groups().IndexOf((selected.Tag as Shape2).Renderer())]).Items;
				moved = this.activeDocument.MoveShapeDown(selected.Tag as Shape2);
			}
			// When moving down the pair is the selected item and the one before it; selected at
			// index 3 swaps items 3 and 2.
			if (moved) {
				int index = items.IndexOf(selected);
				indices = new int[] { index, index - 1 };
			}
			if (indices.Length <= 0)
				return;

			TreeViewItem first = (TreeViewItem)items[indices[0]];
			TreeViewItem second = (TreeViewItem)items[indices[1]];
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
			if (first == selected)
				selectedIndex = 1;
			this.treeHost.Tree.ClearSelection();
			TreeViewItem target = (TreeViewItem)items[indices[selectedIndex]];
			if (target.Tag is Shape2)
				this.activeDocument.SelectShape((Shape2)target.Tag);
			else
				this.activeDocument.SelectGroup((ElementGroup)target.Tag);
			this.treeHost.Tree.SelectItem(target);
		}

		/// <summary>
		/// Empties target, then moves the source rows across one at a time from the front, keeping
		/// their order and leaving source empty. Each row is removed before it is added, since a
		/// TreeViewItem can belong to only one parent collection.
		/// </summary>
		private void TransferItems(ItemCollection target, ItemCollection source) {
			target.Clear();
			while (source.Count > 0) {
				TreeViewItem item = (TreeViewItem)source[0];
				source.RemoveAt(0);
				target.Add(item);
			}
		}

		/// <summary>
		/// Nothing is deleted unless the user confirms with OK.
		/// </summary>
		private void DeleteSelectedNodes(object sender, EventArgs e) {
			if (MessageBox.Show(this.documentManager.Translate(StringDecoder.DecodeString(1266591269)), this.applicationTitle, MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
				return;

			List<TreeViewItem> selectedItems = new List<TreeViewItem>(this.treeHost.Tree.GetSelectedItems());
			List<Shape2> shapes = new List<Shape2>();
			List<ElementGroup> groups = new List<ElementGroup>();
			foreach (TreeViewItem item in selectedItems) {
				ItemNode node = (ItemNode)item.Tag;
				if (node is ElementGroup)
					groups.Add(node as ElementGroup);
				if (node is Shape2)
					shapes.Add(node as Shape2);
			}

			// Every shape in a selected group joins the shape list, skipping any already selected,
			// so the shapes are deleted before their groups are removed by name, all inside one
			// undo change.
			this.undoManager.BeginChange();
			foreach (ElementGroup group in groups) {
				foreach (Shape2 shape in group) {
					if (!shapes.Contains(shape))
						shapes.Add(shape);
				}
			}
			this.activeDocument.DeleteShapes(shapes);
			foreach (ElementGroup group in groups)
				this.activeDocument.DeleteGroup(group.GetName());
			this.undoManager.EndChange();
			this.SelectNode(null);
		}

		private void AddNewNode(object sender, EventArgs e) {
			InputDialog2 dialog = new InputDialog2();
			// Equal minimum and maximum heights fix the dialog's height, while its width can only
			// grow.
			dialog.MinHeight = dialog.Height;
			dialog.MinWidth = dialog.Width;
			dialog.MaxHeight = dialog.Height;
			dialog.SetPromptText(this.documentManager.Translate(StringDecoder.DecryptString(65596934)) + StringDecoder.DecryptString(65597214));

			// The proposed name is a translated prefix, a separator and a counter starting at 1,
			// raised until no group has that name. If names ending in 1 and 2 exist, the proposal
			// ends in 3.
			int number = 1;
			string name = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973976)) + StringDecoder.ResolveString2(2082973810) + number.ToString();
			while (this.activeDocument.Groups().ContainsName(name)) {
				number++;
				name = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877433927)) + StringDecoder.DecodeString4(877433984) + number.ToString();
			}

			dialog.SetInputText(name);
			dialog.SelectAllInputText();
			bool? result = dialog.ShowDialog();
			// A group is created only when the dialog is confirmed and its text is non-null and
			// differs from a fixed decoded string. The new group then becomes the only selection.
			if (result == true && dialog.GetInputText() != null && dialog.GetInputText() != StringDecoder.DecodeString(1266591437)) {
				this.activeDocument.ResetSelection();
				this.activeDocument.SelectGroup(this.activeDocument.CreateGroup(dialog.GetInputText()));
				this.RemoveNodeTree(this.activeDocument.ActiveGroup());
			}
		}
	}
}
