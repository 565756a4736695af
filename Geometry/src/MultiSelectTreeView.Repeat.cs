/*
 * A WPF TreeView subclass keeps its own ordered list of selected TreeViewItems so that several
 * items can be highlighted at once. Left mouse presses are caught in the preview phase, the item
 * under the pointer is found by hit testing, and UpdateSelection applies plain, Ctrl-toggle or
 * Shift-range rules by writing IsSelected on the listed items. Key-up handling for Down, Up and
 * Right replaces the selection with one neighbouring item through SelectItem. Handlers added with
 * AddSelectionChanged are raised after mouse changes and keyboard moves, but SelectItem,
 * SetSelectedItems and DeselectAll do not raise them on their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Reflection;
using System.Windows.Media;


#pragma warning disable 649
namespace Geometry {
	public class MultiSelectTreeView : TreeView {
		// Fields
		private List<TreeViewItem> selectedItems;
		private PropertyInfo selectionChangeActiveProperty;
		private TreeViewItem lastClickedItem;
		/// <summary>
		/// Only a plain click sets this; a Ctrl click leaves it unchanged, and Shift ranges are
		/// measured from it.
		/// </summary>
		private TreeViewItem anchorItem;
		/// <summary>
		/// When true, a press that hits no item clears every IsSelected in the tree and raises the
		/// event.
		/// </summary>
		private bool deselectOnEmptyClick;
		private EventHandler selectionChanged;

		// Methods
		public List<TreeViewItem> GetSelectedItems() {
			return this.selectedItems;
		}

		/// <summary>
		/// Uses a lock-free retry loop: the new handler is combined with the value read, and if
		/// another thread replaced the field in between, CompareExchange returns that newer value
		/// and the loop combines again, so no handler is dropped.
		/// </summary>
		public void AddSelectionChanged(EventHandler handler) {
			EventHandler current = this.selectionChanged;
			EventHandler previous;
			do {
				previous = current;
				EventHandler combined = (EventHandler) Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange<EventHandler>(ref this.selectionChanged, combined, previous);
			}
			while (current != previous);
		}

		protected void OnSelectionChanged() {
			if (this.selectionChanged != null) {
				this.selectionChanged(this, EventArgs.Empty);
			}
		}

		// Constructors
		public MultiSelectTreeView() {
			this.selectedItems = new List<TreeViewItem>();
			Type type = typeof(TreeView);
			// Setting TreeView's non-public IsSelectionChangeActive to true through reflection; if
			// the property is not found, GetProperty returns null and the next line throws.
			this.selectionChangeActiveProperty = type.GetProperty("IsSelectionChangeActive", BindingFlags.NonPublic | BindingFlags.Instance);
			this.selectionChangeActiveProperty.SetValue(this, true, null);
			this.deselectOnEmptyClick = false;
		}

		protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e) {
			if (this.IsEnabled) {
				Point position = e.GetPosition(this);
				TreeViewItem item = this.GetItemAtPoint(position);
				if (item != null) {
					this.UpdateSelection(item);
					this.lastClickedItem = item;
					// TreeView's own single SelectedItem can be an item outside the custom list,
					// for example one just toggled off by a Ctrl click; its highlight is cleared
					// so it does not show as selected.
					if (this.SelectedItem != null) {
						if (!this.selectedItems.Contains((TreeViewItem) this.SelectedItem)) {
							((TreeViewItem) this.SelectedItem).IsSelected = false;
						}
					}
				} else {
					if (this.deselectOnEmptyClick) {
						this.DeselectAll();
						this.OnSelectionChanged();
					}
				}
			}
			base.OnPreviewMouseLeftButtonDown(e);
		}

		/// <summary>
		/// Starts at the element under the point and climbs the logical Parent chain, returning the
		/// first TreeViewItem ancestor, or null when the hit test finds nothing or the chain runs
		/// out.
		/// </summary>
		public TreeViewItem GetItemAtPoint(Point point) {
			FrameworkElement element = this.InputHitTest(point) as FrameworkElement;
			while ((element != null) && !(element is TreeViewItem)) {
				element = (FrameworkElement) element.Parent;
				if (element is TreeViewItem) {
					return (TreeViewItem) element;
				}
			}
			return null;
		}

		private void UpdateSelection(TreeViewItem item) {
			// Ctrl toggles the clicked item in or out of the list, then sets IsSelected again on
			// every remaining member.
			if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) {
				if (this.selectedItems.Contains(item)) {
					this.selectedItems.Remove(item);
					item.IsSelected = false;
				} else {
					this.selectedItems.Add(item);
				}
				foreach (TreeViewItem selected in this.selectedItems) {
					selected.IsSelected = true;
				}
			} else if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift) {
				// A Shift range is built only when the anchor and the clicked item share a
				// parent; otherwise the selection is left as it was, though listeners are still
				// notified.
				if ((this.anchorItem != null) && (this.anchorItem.Parent != null) && (this.anchorItem.Parent == item.Parent)) {
					ItemsControl anchor = this.anchorItem;
					ItemsControl current = this.anchorItem;
					ItemsControl last = item;
					ItemsControl parent = (ItemsControl) this.anchorItem.Parent;
					// Orders the two ends by sibling index. For example, with the anchor at index
					// 4 and the clicked item at 1, the walk starts at 1 and ends at 4.
					if (parent.Items.IndexOf(anchor) > parent.Items.IndexOf(last)) {
						current = item;
						last = this.anchorItem;
					}
					foreach (TreeViewItem selected in this.selectedItems) {
						selected.IsSelected = false;
					}
					this.selectedItems.Clear();
					// Adds each sibling from the start up to, but not including, the end. For
					// indexes 1 to 4 it adds 1, 2 and 3.
					while (current != last) {
						this.selectedItems.Add((TreeViewItem) current);
						int index;
						if (current.Parent != null) {
							ItemsControl currentParent = (ItemsControl) current.Parent;
							index = currentParent.Items.IndexOf(current);
							// On the final sibling, jumping straight to the end stops the loop.
							if (index < currentParent.Items.Count - 1) {
								current = (ItemsControl) currentParent.Items[index + 1];
							} else {
								current = last;
							}
						} else {
							index = this.Items.IndexOf(anchor);
							if (index < this.Items.Count - 1) {
								current = (ItemsControl) this.Items[index + 1];
							} else {
								current = last;
							}
						}
					}
					// The loop never adds its end item, so both endpoints are added here if they
					// are missing; in the 1-to-4 example this adds the anchor at 4.
					if (!this.selectedItems.Contains(this.anchorItem)) {
						this.selectedItems.Add(this.anchorItem);
					}
					if (!this.selectedItems.Contains(item)) {
						this.selectedItems.Add(item);
					}
					foreach (TreeViewItem selected in this.selectedItems) {
						selected.IsSelected = true;
					}
				}
			} else {
				// A plain click replaces the whole selection with the clicked item, which also
				// becomes the anchor for later Shift clicks.
				foreach (TreeViewItem selected in this.selectedItems) {
					selected.IsSelected = false;
				}
				this.selectedItems.Clear();
				this.selectedItems.Add(item);
				item.IsSelected = true;
				this.anchorItem = item;
			}
			this.OnSelectionChanged();
		}

		/// <summary>
		/// The target itself is skipped when clearing, so it is not switched off and on again; the
		/// item is scrolled into view, the anchor is left unchanged, and callers raise the event
		/// themselves.
		/// </summary>
		public void SelectItem(TreeViewItem item) {
			foreach (TreeViewItem selected in this.selectedItems) {
				if (item != selected) {
					selected.IsSelected = false;
				}
			}
			this.selectedItems.Clear();
			this.selectedItems.Add(item);
			item.IsSelected = true;
			item.BringIntoView();
		}

		/// <summary>
		/// Replaces the selection without raising the event or moving the anchor.
		/// </summary>
		public void SetSelectedItems(List<TreeViewItem> items) {
			foreach (TreeViewItem selected in this.selectedItems) {
				selected.IsSelected = false;
			}
			this.selectedItems.Clear();
			foreach (TreeViewItem item in items) {
				this.selectedItems.Add(item);
				item.IsSelected = true;
			}
		}

		/// <summary>
		/// Clears IsSelected on every item in the tree by recursion, not only on list members, so
		/// stray highlights are removed too.
		/// </summary>
		public void DeselectAll() {
			this.selectedItems.Clear();
			foreach (TreeViewItem item in this.Items) {
				item.IsSelected = false;
				this.DeselectChildren(item);
			}
		}

		private void DeselectChildren(TreeViewItem item) {
			foreach (TreeViewItem child in item.Items) {
				child.IsSelected = false;
				this.DeselectChildren(child);
			}
		}

		protected override void OnKeyUp(KeyEventArgs e) {
			if (this.Items.Count == 0) {
				base.OnKeyUp(e);
				return;
			}
			if (e.Key == Key.Down) {
				// With nothing selected, navigation starts from the first root; an empty tree
				// returns above.
				TreeViewItem last = (TreeViewItem) this.Items[0];
				if (this.selectedItems.Count > 0) {
					last = this.selectedItems[this.selectedItems.Count - 1];
				}
				this.SelectNext(last);
			} else if (e.Key == Key.Up) {
				// With the selection [B, D], Down moves on from D and Up moves back from B.
				TreeViewItem first = (TreeViewItem) this.Items[0];
				if (this.selectedItems.Count > 0) {
					first = this.selectedItems[0];
				}
				this.SelectPrevious(first);
			} else if (e.Key == Key.Right) {
				TreeViewItem first = (TreeViewItem) this.Items[0];
				if (this.selectedItems.Count > 0) {
					first = this.selectedItems[0];
				}
				// Right moves to the first child of the first selected item and does nothing on a
				// leaf.
				if (first.Items.Count > 0) {
					this.SelectItem((TreeViewItem) first.Items[0]);
					this.OnSelectionChanged();
				}
			}
			base.OnKeyUp(e);
		}

		/// <summary>
		/// Moves to the next sibling. From the last child of a root item it moves to the next root;
		/// from the last child at deeper levels, or from the last root, it does nothing. It never
		/// moves down into children.
		/// </summary>
		private void SelectNext(TreeViewItem item) {
			if (item.Parent != null) {
				if (item.Parent == this) {
					if (this.Items.IndexOf(item) < (this.Items.Count - 1)) {
						this.SelectItem((TreeViewItem) this.Items[this.Items.IndexOf(item) + 1]);
						this.OnSelectionChanged();
					}
				} else {
					TreeViewItem parent = (TreeViewItem) item.Parent;
					if (parent.Items.IndexOf(item) < (parent.Items.Count - 1)) {
						this.SelectItem((TreeViewItem) parent.Items[parent.Items.IndexOf(item) + 1]);
						this.OnSelectionChanged();
					} else if ((parent.Parent != null) && (parent.Parent == this)) {
						if (this.Items.IndexOf(parent) < (this.Items.Count - 1)) {
							this.SelectItem((TreeViewItem) this.Items[this.Items.IndexOf(parent) + 1]);
							this.OnSelectionChanged();
						}
					}
				}
			}
		}

		/// <summary>
		/// Moves to the previous sibling, or up to the parent from a first child; on the first root
		/// it does nothing.
		/// </summary>
		private void SelectPrevious(TreeViewItem item) {
			if (item.Parent != null) {
				if (item.Parent == this) {
					if (this.Items.IndexOf(item) > 0) {
						this.SelectItem((TreeViewItem) this.Items[this.Items.IndexOf(item) - 1]);
						this.OnSelectionChanged();
					}
				} else {
					TreeViewItem parent = (TreeViewItem) item.Parent;
					if (parent.Items.IndexOf(item) > 0) {
						this.SelectItem((TreeViewItem) parent.Items[parent.Items.IndexOf(item) - 1]);
						this.OnSelectionChanged();
					} else {
						this.SelectItem(parent);
						this.OnSelectionChanged();
					}
				}
			}
		}
	}
}
