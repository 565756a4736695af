/*
 * A WPF TreeView that keeps its own ordered list of selected TreeViewItems so several entries can
 * be selected at once. Mouse clicks go through SelectItem, which handles Ctrl toggling, Shift
 * ranges among siblings, and plain single selection, then raises the selection-changed callback.
 * Up, Down and Right keys move a single selection through the tree on key release. The public
 * setters change the list and each item's IsSelected flag together but leave raising the callback
 * to their callers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Geometry
{
	public class MultiSelectTreeView:TreeView
	{
		/// <summary>
		/// Entries are kept in the order they were added, and OnKeyUp relies on that order: Down
		/// starts from the last entry and Up from the first.
		/// </summary>
		private List<TreeViewItem> selectedItems = new List<TreeViewItem>();
		private PropertyInfo nonPublicProperty;
		private TreeViewItem lastClickedItem;
		/// <summary>
		/// Only a plain click sets this, so Ctrl clicks and Shift ranges keep the same starting
		/// point for later Shift clicks.
		/// </summary>
		private TreeViewItem anchorItem;
		/// <summary>
		/// The constructor sets this to false, so a click on empty space keeps the selection unless
		/// it is set to true.
		/// </summary>
		private bool clearOnEmptyClick;
		private System.EventHandler selectionChanged;

		public List<TreeViewItem> SelectedItemList()
		{
			// Returns the live list itself, so changes made through it skip the IsSelected updates
			// and callbacks that the other methods make.
			return selectedItems;
		}

		public void SubscribeSelectionChanged(System.EventHandler handler)
		{
			selectionChanged += handler;
		}

		protected void RaiseSelectionChanged()
		{
			if(this.selectionChanged != null)
			{
				this.selectionChanged(this, System.EventArgs.Empty);
			}
		}

		public MultiSelectTreeView()
		{
			// Looks up a non-public instance property on the base TreeView by a name decoded at
			// run time and sets it to true for this control.
			nonPublicProperty = typeof(TreeView).GetProperty(StringDecoder.DecodeText(1401823203), System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance);
			nonPublicProperty.SetValue(this, true, null);
			clearOnEmptyClick = false;
		}

		protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
		{
			if(this.IsEnabled)
			{
				Point position = e.GetPosition(this);
				TreeViewItem item = this.GetTreeViewItemAt(position);
				if(item != null)
				{
					this.SelectItem(item);
					this.lastClickedItem = item;
					// After the custom selection is applied, the base control's own selected item
					// is cleared when it is not in the custom list, so it cannot show as selected
					// on its own.
					if(this.SelectedItem != null && !this.selectedItems.Contains((TreeViewItem)this.SelectedItem))
					{
						((TreeViewItem)this.SelectedItem).IsSelected = false;
					}
				}
				else if(clearOnEmptyClick)
				{
					this.ClearAllSelection();
					this.RaiseSelectionChanged();
				}
			}
			// The base handler runs after the custom selection, whether or not an item was hit.
			base.OnPreviewMouseLeftButtonDown(e);
		}

		public TreeViewItem GetTreeViewItemAt(Point point)
		{
			System.Windows.FrameworkElement element = this.InputHitTest(point) as FrameworkElement;
			// Climbs the logical Parent chain from the hit element and stops at the first
			// TreeViewItem ancestor. It returns null when the chain ends without finding one.
			while(element != null && !(element is TreeViewItem))
			{
				element = (FrameworkElement)element.Parent;
				if(element is TreeViewItem)
					return (TreeViewItem)element;
			}
			return null;
		}

		private void SelectItem(TreeViewItem item)
		{
			if((Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control)
			{
				if(selectedItems.Contains(item))
				{
					selectedItems.Remove(item);
					item.IsSelected = false;
				}
				else
				{
					selectedItems.Add(item);
				}
				// Sets the flag on every remaining entry again, because the base control may have
				// cleared flags on other items.
				foreach(TreeViewItem selected in selectedItems)
				{
					selected.IsSelected = true;
				}
			}
			else if((Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) == System.Windows.Input.ModifierKeys.Shift)
			{
				// A shift range is built only when the anchor and the clicked entry share the
				// same non-null logical parent. Otherwise the selection stays as it was, but
				// listeners are still notified.
				if(anchorItem != null && anchorItem.Parent != null && anchorItem.Parent == item.Parent)
				{
					System.Windows.Controls.ItemsControl anchor = anchorItem;
					System.Windows.Controls.ItemsControl current = anchorItem;
					System.Windows.Controls.ItemsControl last = item;
					System.Windows.Controls.ItemsControl parent = (ItemsControl)anchorItem.Parent;
					// Orders the two ends by sibling index so the walk always runs forward. For
					// example, with the anchor at index 4 and a click at index 1, the walk starts
					// at 1 and ends at 4.
					if(parent.Items.IndexOf(anchor)>parent.Items.IndexOf(last))
					{
						current = item;
						last = anchorItem;
					}
					foreach(TreeViewItem selected in selectedItems)
					{
						selected.IsSelected = false;
					}
					selectedItems.Clear();
					int index;
					// Adds each sibling from the lower end up to, but not including, the upper
					// end. Reaching the parent's last child jumps to the end and stops the loop.
					// With ends 1 and 4, this adds 1, 2 and 3.
					while(current != last)
					{
						selectedItems.Add((TreeViewItem)current);
						if(current.Parent != null)
						{
							System.Windows.Controls.ItemsControl currentParent = (ItemsControl)current.Parent;
							index = currentParent.Items.IndexOf(current);
							if(index<currentParent.Items.Count-1)
							{
								current = (System.Windows.Controls.ItemsControl)currentParent.Items[index+1];
							}
							else
							{
								current = last;
							}
						}
						else
						{
							index = this.Items.IndexOf(anchor);
							if(index<this.Items.Count-1)
							{
								current = (System.Windows.Controls.ItemsControl)this.Items[index+1];
							}
							else
							{
								current = last;
							}
						}
					}
					// The upper end is never added by the loop, so these two checks add it.
					// Whichever end was the anchor or the clicked item lands at the back of the
					// list.
					if(!selectedItems.Contains(anchorItem))
					{
						selectedItems.Add(anchorItem);
					}
					if(!selectedItems.Contains(item))
					{
						selectedItems.Add(item);
					}
					foreach(TreeViewItem selected in selectedItems)
					{
						selected.IsSelected = true;
					}
				}
			}
			else
			{
				foreach(TreeViewItem selected in this.selectedItems)
				{
					selected.IsSelected = false;
				}
				selectedItems.Clear();
				selectedItems.Add(item);
				item.IsSelected = true;
				anchorItem = item;
			}
			// Reached on every branch, including a Shift click that leaves the selection
			// unchanged.
			this.RaiseSelectionChanged();
		}

		public void SetSingleSelection(TreeViewItem item)
		{
			foreach(TreeViewItem selected in selectedItems)
			{
				// Skips the target so that it is not cleared and then set again.
				if(item == selected)
					continue;
				selected.IsSelected = false;
			}
			selectedItems.Clear();
			selectedItems.Add(item);
			item.IsSelected = true;
			// Does not raise the callback or move the Shift anchor. Callers such as the key
			// handlers raise the callback themselves.
			item.BringIntoView();
		}

		public void SetSelectedItems(List<TreeViewItem> items)
		{
			foreach(TreeViewItem selected in selectedItems)
			{
				selected.IsSelected = false;
			}
			selectedItems.Clear();
			foreach(TreeViewItem item in items)
			{
				// Keeps the order of the given list. Neither the callback nor the anchor is
				// touched.
				this.selectedItems.Add(item);
				item.IsSelected = true;
			}
		}

		public void ClearAllSelection()
		{
			selectedItems.Clear();
			// Clears the flag on every item in the tree by recursion, not only on the listed ones.
			// This assumes every item at every level is a TreeViewItem.
			foreach(TreeViewItem item in this.Items)
			{
				item.IsSelected = false;
				this.ClearChildSelection(item);
			}
		}

		private void ClearChildSelection(TreeViewItem parent)
		{
			foreach(TreeViewItem item in parent.Items)
			{
				item.IsSelected = false;
				this.ClearChildSelection(item);
			}
		}

		/// <summary>
		/// Down moves on from the last selected entry and Up moves back from the first. Right moves
		/// to the first child of the first selected entry. With no selection the root's first entry
		/// is used; an empty tree is passed straight to the base TreeView.
		/// </summary>
		protected override void OnKeyUp(System.Windows.Input.KeyEventArgs e)
		{
			if(this.Items.Count==0)
			{
				base.OnKeyUp(e);
				return;
			}
			if(e.Key==Key.Down)
			{
				TreeViewItem a =
				(TreeViewItem)this.Items[0];
				if(this.selectedItems.Count>0)
				{
					a = this.selectedItems[this.selectedItems.Count-1];
				}
				this.SelectNext(a);
			}
			else
			{
				if(e.Key==Key.Up)
				{
					TreeViewItem b =
					(TreeViewItem)this.Items[0];
					if(this.selectedItems.Count>0)
					{
						b = this.selectedItems[0];
					}
					this.SelectPrevious(b);
				}
				else
				{
					if(
					e.Key==Key.Right)
					{
						TreeViewItem c =
					(TreeViewItem)this.Items[0];
						if(this.selectedItems.Count>0)
						{
							c = this.selectedItems[0];
						}
						if(c.Items.Count>0)
						{
							// Moves to the first child of the first selected entry. Nothing
							// happens when that entry has no children.
							this.SetSingleSelection((System.Windows.Controls.TreeViewItem)c.Items[0]);
							this.RaiseSelectionChanged();
						}
					}
				}
			}
			base.OnKeyUp(e);
		}

		private void SelectNext(TreeViewItem item)
		{
			// Moves only among siblings and up one level; it never goes down into children. For
			// example, with roots R0 and R1 and R0's children C0 and C1, Down on C1 selects R1,
			// and Down on R1 does nothing.
			if(item.Parent == null)
			{
				return;
			}
			if(item.Parent == this)
			{
				if(this.Items.IndexOf(item)<this.Items.Count-1)
				{
					this.SetSingleSelection((System.Windows.Controls.TreeViewItem)this.Items[this.Items.IndexOf(item)+1]);
					this.RaiseSelectionChanged();
				}
				return;
			}
			TreeViewItem a = (TreeViewItem)(item.Parent);
			if(a.Items.IndexOf(item)<a.Items.Count-1)
			{
				this.SetSingleSelection((System.Windows.Controls.TreeViewItem)a.Items[
				a.Items
				.IndexOf(item)+1]);
				this.RaiseSelectionChanged();
				return;
			}
			// Past the last child, this goes to the parent's next root sibling only when the
			// parent is a root entry. A deeper last child stays where it is.
			if(a.Parent != null && a.Parent == this)
			{
				if(
				this.Items.IndexOf(a)<this.Items.Count-1)
				{
					this.SetSingleSelection((System.Windows.Controls.TreeViewItem)this.Items[this.Items.IndexOf(a)+1]);
					this.RaiseSelectionChanged();
				}
			}
		}

		private void SelectPrevious(TreeViewItem item)
		{
			if(item.Parent == null)
			{
				return;
			}
			if(item.Parent == this)
			{
				if(this.Items.IndexOf(item)>0)
				{
					this.SetSingleSelection((System.Windows.Controls.TreeViewItem)this.Items[this.Items.IndexOf(item)-1]);
					this.RaiseSelectionChanged();
				}
				return;
			}
			TreeViewItem a = (TreeViewItem)item.Parent;
			if(a.Items.IndexOf(item)>0)
			{
				this.SetSingleSelection((System.Windows.Controls.TreeViewItem)a.Items[a.Items.IndexOf(item)-1]);
				this.RaiseSelectionChanged();
			}
			else
			{
				// Up on a first child selects its parent. Up on any other entry selects the
				// previous sibling itself, not that sibling's last descendant.
				this.SetSingleSelection(a);
				this.RaiseSelectionChanged();
			}
		}

		internal static string GetFontName(System.Drawing.Font font, int key1, int key2)
		{
			// Returns the font's Name property.
			return font.Name;
		}

		internal static System.Windows.MessageBoxResult ShowMessage(string text, int key1, int key2)
		{
			// Shows a message box containing only the text and returns the button the user chose.
			return System.Windows.MessageBox.Show(text);
		}

		internal static void SetFontSize(System.Windows.Controls.Control control, double size, int key1, int key2)
		{
			// Sets the control's FontSize to the given size.
			control.FontSize = size;
		}
	}
}
