/*
 * Keeps the tree in errorPanel in step with the CAM model by reacting to state, add, remove and
 * change events. Each handler adds, removes, restyles or refocuses TreeViewItems. Each tree item
 * is matched to its model object by reference through its Tag. Top-level tree items are indexed in
 * the same order as activeNode.GetPages(). In this file, FocusSelectedItem is where
 * OnOperationChanged, FocusAdjacentItem and ApplyIconTransform get subscribed to an operation
 * list. Icons are Button resources of errorPanel, chosen by element kind and drill operation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TORVITRO.Cam;

namespace Geometry
{
	public partial class MainWindow4 : Window
	{
		/// <summary>
		/// The sender must be a DrillOperationList, or the cast throws. The list is reselected if
		/// it is the current item, mill/plasma state is refreshed, and then only the first tree
		/// item tagged with this list is restyled.
		/// </summary>
		private void RefreshItemVisibility(object sender, EventArgs e)
		{
			DrillOperationList operations = (DrillOperationList)sender;
			if (this.currentItem == operations)
				this.SelectItem(sender);
			this.UpdateMillPlasmaState();
			foreach (TreeViewItem item in this.errorPanel.TreeItems)
			{
				if (item.Tag == operations)
				{
					// Two named child Borders inside the item: the first takes the list's
					// highlight colour, and the second is visible only while the list is not
					// enabled.
					Border border = (Border)ElementFinder.FindChild(item, StringDecoder.Decode(1825513711));
					border.Background = new SolidColorBrush(operations.HighlightColor());
					border = (Border)ElementFinder.FindChild(item, StringDecoder.ResolveString2(2082973988));
					border.Visibility = operations.IsEnabled() ? Visibility.Collapsed : Visibility.Visible;
					break;
				}
			}
		}

		/// <summary>
		/// Takes the list from e.Tag, not from sender, and wires its add, remove and change events
		/// to the three handlers below before searching the top-level items.
		/// </summary>
		private void FocusSelectedItem(object sender, StateChangedEventArgs e)
		{
			DrillOperationList operations = (DrillOperationList)e.Tag;
			operations.AddItemAdded(new CountChangedHandler(this.OnOperationChanged));
			operations.AddItemRemoved(new CountChangedHandler(this.FocusAdjacentItem));
			operations.AddItemChanged(new CountChangedHandler(this.ApplyIconTransform));
			for (int index = 0; index < this.errorPanel.ItemTree.Items.Count; index++)
			{
				TreeViewItem item = (TreeViewItem)this.errorPanel.ItemTree.Items[index];
				if (item.Tag == operations)
				{
					// The match is found by position in ItemTree.Items but removed from TreeItems
					// at that same position, so the two collections must line up index for index.
					this.errorPanel.TreeItems.RemoveAt(index);
					// Steps back to the preceding item; if the removed one was first, index 0
					// becomes -1 and nothing is selected.
					index--;
					if (index < 0)
						return;
					TreeViewItem previousItem = (TreeViewItem)this.errorPanel.ItemTree.Items[index];
					previousItem.IsSelected = true;
					previousItem.Focus();
					return;
				}
			}
		}

		/// <summary>
		/// Builds a tree item for the element from e.GetOwner() and files it under the page from
		/// e.GetTarget(); a null owner is ignored.
		/// </summary>
		private void OnOperationChanged(object sender, ElementEventArgs2 e)
		{
			if (e.GetOwner() == null)
				return;
			TreeViewItem newItem = new TreeViewItem();
			newItem.Tag = e.GetOwner();
			string iconKey;
			// The icon resource key comes from the element kind. Layers and layer groups choose
			// between two keys by the layer's Page() flag, and drill paths and scripts choose by
			// drill operation, each with its own default key.
			switch (e.GetOwner().Page())
			{
				case OperationKind.Line:
					iconKey = StringDecoder.DecodeString4(877433932);
					break;
				case OperationKind.Layer:
				case OperationKind.LayerGroup:
				{
					SketchLayer layer = (SketchLayer)e.GetOwner();
					if (layer.Page())
						iconKey = StringDecoder.DecodeString2(673209767);
					else
						iconKey = StringDecoder.DecodeString3(1419167556);
					break;
				}
				case OperationKind.Arc:
					iconKey = StringDecoder.DecodeString2(673209764);
					break;
				case OperationKind.Circle:
					iconKey = StringDecoder.DecodeString5(1122166389);
					break;
				case OperationKind.DrillPath:
				{
					DrillPath path = (DrillPath)e.GetOwner();
					switch (path.Page())
					{
						case DrillOperation.Drilling:
							iconKey = StringDecoder.ResolveString(1296867282);
							break;
						case DrillOperation.Tapping:
							iconKey = StringDecoder.DecodeString4(877433934);
							break;
						case DrillOperation.Boring:
							iconKey = StringDecoder.Decode(1825513834);
							break;
						case DrillOperation.Manual:
							iconKey = StringDecoder.DecodeString(1266591716);
							break;
						case DrillOperation.PeckDrilling:
							iconKey = StringDecoder.ResolveString3(1195819879);
							break;
						case DrillOperation.Target:
							iconKey = StringDecoder.DecodeString3(1419167562);
							break;
						default:
							iconKey = StringDecoder.DecryptString(65596987);
							break;
					}
					break;
				}
				case OperationKind.Text:
					iconKey = StringDecoder.ResolveString3(1195819881);
					break;
				case OperationKind.Hatch:
					iconKey = StringDecoder.DecodeString5(1122166390);
					break;
				case OperationKind.DrillScript:
				{
					DrillScript script = (DrillScript)e.GetOwner();
					switch (script.Page())
					{
						case DrillOperation.Drilling:
							iconKey = StringDecoder.ResolveString(1296867282);
							break;
						case DrillOperation.Tapping:
							iconKey = StringDecoder.DecodeString2(673209765);
							break;
						case DrillOperation.Boring:
							iconKey = StringDecoder.DecodeString3(1419167557);
							break;
						case DrillOperation.Manual:
							iconKey = StringDecoder.DecodeString5(1122166388);
							break;
						case DrillOperation.PeckDrilling:
							iconKey = StringDecoder.ResolveString3(1195819879);
							break;
						case DrillOperation.Target:
							iconKey = StringDecoder.DecodeString4(877433933);
							break;
						default:
							iconKey = StringDecoder.ResolveString3(1195819878);
							break;
					}
					break;
				}
				default:
					iconKey = StringDecoder.DecodeString2(673209766);
					break;
			}
			Button iconButton = (Button)this.errorPanel.Resources[iconKey];
			// The resource button's Content object itself is passed into the header row, not a
			// copy.
			newItem.Header = this.CreateLabeledRow(e.GetOwner().Title(), (UIElement)iconButton.Content);
			// The page's index in activeNode.GetPages() is used directly as the top-level tree
			// index. The target must therefore be one of those pages, and the tree's top-level
			// items must follow the same order.
			int pageIndex = this.activeNode.GetPages().IndexOf(e.GetTarget());
			TreeViewItem pageItem = (TreeViewItem)this.errorPanel.ItemTree.Items[pageIndex];
			pageItem.Items.Add(newItem);
			// While changeTracker reports busy, the item is added without touching the selection.
			// Otherwise the new element becomes the only selected element and is selected in the
			// tree.
			if (this.changeTracker.GetIsBusy())
				return;
			this.activeNode.DeselectAllElements();
			this.activeNode.AddElement(e.GetOwner());
			this.SelectItem(e.GetOwner());
		}

		/// <summary>
		/// Removes the tree item of a removed element and moves focus to a neighbour. Unlike
		/// OnOperationChanged, a page index outside the tree is checked and simply returns.
		/// </summary>
		private void FocusAdjacentItem(object sender, ElementEventArgs2 e)
		{
			int pageIndex = this.activeNode.GetPages().IndexOf(e.GetTarget());
			if (pageIndex < 0 || pageIndex >= this.errorPanel.ItemTree.Items.Count)
				return;
			TreeViewItem pageItem = (TreeViewItem)this.errorPanel.ItemTree.Items[pageIndex];
			int removedIndex = -1;
			for (int i = 0; i < pageItem.Items.Count; i++)
			{
				if (((TreeViewItem)pageItem.Items[i]).Tag == e.GetOwner())
				{
					removedIndex = i;
					break;
				}
			}
			if (removedIndex != -1)
			{
				pageItem.Items.RemoveAt(removedIndex);
				// Focus goes to the item that slid into the removed slot, or to the new last item
				// if the last one was removed. With three children and index 2 removed, two remain
				// and index 1 gets focus. Removing the only child leaves -1, so nothing is
				// focused.
				if (removedIndex >= pageItem.Items.Count)
					removedIndex = pageItem.Items.Count - 1;
				if (removedIndex >= 0 && removedIndex < pageItem.Items.Count)
					((TreeViewItem)pageItem.Items[removedIndex]).Focus();
			}
			// Runs whenever the page was found, even if no tree item matched the element.
			this.ShowScriptTarget(null, false);
		}

		/// <summary>
		/// Redraws the icon of an existing tree item after an element changes. Only drill paths,
		/// drill scripts and plain layers are handled, so layer groups and all other kinds keep
		/// their icon.
		/// </summary>
		private void ApplyIconTransform(object sender, ElementEventArgs2 e)
		{
			OperationKind kind = e.GetOwner().Page();
			if (kind != OperationKind.DrillPath && kind != OperationKind.DrillScript && kind != OperationKind.Layer)
				return;
			TreeViewItem treeItem = this.FindTreeItemFor(e.GetOwner());
			if (treeItem == null)
				return;
			string iconKey;
			if (kind == OperationKind.DrillPath)
			{
				DrillPath path = (DrillPath)e.GetOwner();
				switch (path.Page())
				{
					case DrillOperation.Drilling:
						iconKey = StringDecoder.ResolveString3(1195819880);
						break;
					case DrillOperation.Tapping:
						iconKey = StringDecoder.DecodeString3(1419167559);
						break;
					case DrillOperation.Boring:
						iconKey = StringDecoder.DecodeString4(877433923);
						break;
					case DrillOperation.Manual:
						iconKey = StringDecoder.DecodeString2(673209761);
						break;
					case DrillOperation.PeckDrilling:
						iconKey = StringDecoder.DecodeString5(1122166391);
						break;
					case DrillOperation.Target:
						iconKey = StringDecoder.ResolveString3(1195819883);
						break;
					default:
						iconKey = StringDecoder.DecodeString5(1122166384);
						break;
				}
			}
			else if (kind == OperationKind.DrillScript)
			{
				DrillScript script = (DrillScript)e.GetOwner();
				switch (script.Page())
				{
					case DrillOperation.Drilling:
						iconKey = StringDecoder.DecodeString4(877433922);
						break;
					case DrillOperation.Tapping:
						iconKey = StringDecoder.DecodeString2(673209765);
						break;
					case DrillOperation.Boring:
						iconKey = StringDecoder.DecodeString3(1419167557);
						break;
					case DrillOperation.Manual:
						iconKey = StringDecoder.DecodeString5(1122166388);
						break;
					case DrillOperation.PeckDrilling:
						iconKey = StringDecoder.ResolveString3(1195819879);
						break;
					case DrillOperation.Target:
						iconKey = StringDecoder.DecodeString4(877433933);
						break;
					default:
						iconKey = StringDecoder.ResolveString3(1195819878);
						break;
				}
			}
			else
			{
				SketchLayer layer = (SketchLayer)e.GetOwner();
				if (layer.Page())
					iconKey = StringDecoder.DecodeString2(673209767);
				else
					iconKey = StringDecoder.DecodeString3(1419167556);
			}
			Button iconButton = (Button)this.errorPanel.Resources[iconKey];
			// The resource content is cloned, so this tree item gets its own icon element to
			// transform.
			UIElement icon = ElementFinder.CloneElement((UIElement)iconButton.Content);
			// TransformGroup applies its children in order: scale to 60% first, then shift 10
			// units right and down. A 20-unit icon thus spans from (10,10) to (22,22).
			TransformGroup transform = new TransformGroup();
			transform.Children.Add(new ScaleTransform(0.6, 0.6));
			transform.Children.Add(new TranslateTransform(10d, 10d));
			icon.RenderTransform = transform;
			// The transformed clone replaces whatever the named Border inside the tree item held
			// before.
			Border iconBorder = (Border)ElementFinder.FindChild(treeItem, StringDecoder.ResolveString3(1195819882));
			iconBorder.Child = icon;
		}
	}
}
