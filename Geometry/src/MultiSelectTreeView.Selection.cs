/*
 * Extends the WPF TreeView so several TreeViewItem containers can be selected at once, keeping its
 * own list of selected items and setting each item's IsSelected to match it. Left-button presses
 * are handled in the preview phase: the hit point is walked up to a TreeViewItem, and
 * HandleItemClick applies plain, Ctrl or Shift click rules to the list before the base class sees
 * the press. Key-up handling moves a single selection down, up or into a first child through
 * SelectNext, SelectPrevious and SelectSingle. SelectSingle, SetSelectedItems and DeselectAll do
 * not raise SelectionChanged themselves and leave that to their callers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Media;

namespace Geometry
{
    public partial class MultiSelectTreeView : TreeView
    {
        /// <summary>
        /// The selection as this control tracks it, in the order items were added. It can differ
        /// from the base TreeView's single SelectedItem, which is reconciled after each click.
        /// </summary>
        private List<TreeViewItem> selectedItems;
        private PropertyInfo selectionProperty;
        /// <summary>
        /// Set to the item under each left-button press that hits an item, after the click rules
        /// have run.
        /// </summary>
        private TreeViewItem lastClickedItem;
        /// <summary>
        /// Start point for Shift+click ranges. Only a plain click sets it, so Ctrl+clicks,
        /// Shift+clicks and keyboard moves keep the earlier anchor. While it is null, Shift+click
        /// changes nothing.
        /// </summary>
        private TreeViewItem anchorItem;

        /// <summary>
        /// Returns the list itself, not a copy, so a caller that edits it changes the selection
        /// without updating any IsSelected flag or raising SelectionChanged.
        /// </summary>
        public List<TreeViewItem> SelectedItems
        {
            get
            {
                return selectedItems;
            }
        }

        public event EventHandler SelectionChanged;

        /// <summary>
        /// Checks for subscribers first, since invoking a null delegate would throw.
        /// </summary>
        protected void OnSelectionChanged()
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, EventArgs.Empty);
            }
        }

        public MultiSelectTreeView() : base()
        {
            selectedItems = new List<TreeViewItem>();
            // Reads a non-public instance property of TreeView by name through reflection and sets
            // it to true when the running framework has it. GetProperty returns null otherwise,
            // and the value is then left unset.
            selectionProperty = (typeof(TreeView)).GetProperty("Service", BindingFlags.NonPublic | BindingFlags.Instance);
            if (selectionProperty != null) selectionProperty.SetValue(this, true, null);
            // With this false, a press that hits no item leaves the selection as it is.
            deselectOnEmptyClick = false;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            TreeViewItem item;
            if (IsEnabled)
            {
                Point position;
                position = e.GetPosition(this);
                // The point is taken relative to this control because GetItemAtPoint hit-tests in
                // this control's own coordinate space.
                item = GetItemAtPoint(position);
                if (item != null)
                {
                    HandleItemClick(item);
                    lastClickedItem = item;
                    // The base TreeView keeps its own single SelectedItem. If that item is not in
                    // this control's list, its IsSelected flag is cleared so the visible selection
                    // stays within the list.
                    if ((this.SelectedItem as TreeViewItem) != null)
                    {
                        if (this.selectedItems.Contains((TreeViewItem)(this.SelectedItem)) == false)
                        {
                            ((TreeViewItem)(this.SelectedItem)).IsSelected = false;
                        }
                    }
                }
                else if (deselectOnEmptyClick)
                {
                    DeselectAll();
                    OnSelectionChanged();
                }
            }
            // The base handler still runs for every press, including ones that hit an item and
            // ones made while disabled.
            base.OnPreviewMouseLeftButtonDown(e);
        }
        
        /// <summary>
        /// Returns null when the point hits nothing, when the hit element is not a
        /// FrameworkElement, or when the parent chain reaches a non-FrameworkElement, because each
        /// as-cast yields null there.
        /// </summary>
        public TreeViewItem GetItemAtPoint(Point point)
        {
            FrameworkElement element;
            element = this.InputHitTest(point) as FrameworkElement;
            // Climbs parents from the hit element until it reaches a TreeViewItem. If the hit
            // element is itself a TreeViewItem, the loop never runs and that item is returned.
            // Without a logical parent the visual parent is used. A null parent ends the search
            // with null.
            while (element != null && (element is TreeViewItem) == false)
            {
                element = (element.Parent ?? VisualTreeHelper.GetParent(element)) as FrameworkElement;
                if (element is TreeViewItem == true)
                {
                    return ((TreeViewItem)(element));
                }
            }
            return element as TreeViewItem;
        }

        /// <summary>
        /// Applies one click according to the modifier keys held at that moment. Control is tested
        /// first, so Ctrl+Shift+click toggles rather than building a range. Every branch ends with
        /// SelectionChanged raised once.
        /// </summary>
        private void HandleItemClick(TreeViewItem item)
        {
            int index;
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (this.selectedItems.Contains(item))
                {
                    this.selectedItems.Remove(item);
                    item.IsSelected = false;
                }
                else
                {
                    this.selectedItems.Add(item);
                }
                // Reasserts IsSelected on every item still in the list, including one just added.
                // A removed item had its flag cleared above.
                foreach (TreeViewItem selected in this.selectedItems)
                {
                    selected.IsSelected = true;
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                // A range is only built when the anchor and the clicked item share the same
                // parent. Otherwise Shift+click leaves the list unchanged but still raises
                // SelectionChanged.
                if (anchorItem != null && anchorItem.Parent != null && anchorItem.Parent == item.Parent)
                {
                    ItemsControl first;
                    ItemsControl start;
                    ItemsControl end;
                    ItemsControl parent;
                    // first keeps the anchor for the whole loop, while start and end are swapped
                    // into document order.
                    first = anchorItem;
                    start = anchorItem;
                    end = item;
                    parent = (ItemsControl)(anchorItem.Parent);

                    // Orders the pair by index within the shared parent. Example: an anchor at
                    // index 4 and a click at index 1 give start as the clicked item at 1 and end
                    // as the anchor at 4.
                    if (parent.Items.IndexOf(first) > parent.Items.IndexOf(end))
                    {
                        start = item;
                        end = anchorItem;
                    }

                    // The old selection is cleared first, so the range replaces it rather than
                    // adding to it.
                    foreach (TreeViewItem selected in this.selectedItems)
                    {
                        selected.IsSelected = false;
                    }
                    this.selectedItems.Clear();
                    index = 0;
                    // Walks forward through siblings from start and adds each item before end; end
                    // itself is never added inside the loop. With start at 1 and end at 4 the loop
                    // adds items 1, 2 and 3. Reaching the last sibling first sets start to end,
                    // which stops the loop.
                    while (start != end)
                    {
                        this.selectedItems.Add((TreeViewItem)(start));
                        if (start.Parent != null)
                        {
                            ItemsControl startParent;
                            startParent = (ItemsControl)(start.Parent);
                            index = startParent.Items.IndexOf(start);
                            if (index >= startParent.Items.Count - 1)
                            {
                                start = end;
                            }
                            else
                            {
                                start = (ItemsControl)(startParent.Items[index + 1]);
                            }
                        }
                        else
                        {
                            index = this.Items.IndexOf(first);
                            if (index >= this.Items.Count - 1)
                            {
                                start = end;
                            }
                            else
                            {
                                start = (ItemsControl)(this.Items[index + 1]);
                            }
                        }
                    }
                    // Because the loop never adds end, one of these two checks always adds it
                    // here, so the range 1 to 4 ends as items 1, 2, 3 and then 4.
                    if (this.selectedItems.Contains(this.anchorItem) == false)
                    {
                        this.selectedItems.Add(this.anchorItem);
                    }
                    if (this.selectedItems.Contains(item) == false)
                    {
                        this.selectedItems.Add(item);
                    }
                    foreach (TreeViewItem selected in this.selectedItems)
                    {
                        selected.IsSelected = true;
                    }
                }
            }
            else
            {
                // A plain click replaces the whole selection with the clicked item and makes it
                // the new Shift anchor.
                foreach (TreeViewItem selected in this.selectedItems)
                {
                    selected.IsSelected = false;
                }
                this.selectedItems.Clear();
                this.selectedItems.Add(item);
                item.IsSelected = true;
                this.anchorItem = item;
            }
            OnSelectionChanged();
        }

        /// <summary>
        /// Makes item the only selected entry and scrolls it into view. It does not move the
        /// anchor, and the keyboard paths raise SelectionChanged right after calling it.
        /// </summary>
        public void SelectSingle(TreeViewItem item)
        {
            foreach (TreeViewItem selected in this.selectedItems)
            {
                // The target is skipped here, so an already selected item is not switched off and
                // then back on.
                if (item != selected)
                {
                    selected.IsSelected = false;
                }
            }
            this.selectedItems.Clear();
            this.selectedItems.Add(item);
            item.IsSelected = true;
            item.BringIntoView();
        }

        /// <summary>
        /// Replaces the list with the given items in their order and sets each one's flag. Items
        /// are copied one by one, so later changes to the argument do not affect the selection. A
        /// duplicate entry is added twice. The anchor is unchanged.
        /// </summary>
        public void SetSelectedItems(List<TreeViewItem> items)
        {
            foreach (TreeViewItem selected in this.selectedItems)
            {
                selected.IsSelected = false;
            }
            this.selectedItems.Clear();
            foreach (TreeViewItem selected in items)
            {
                this.selectedItems.Add(selected);
                selected.IsSelected = true;
            }
        }
        /// <summary>
        /// Clears flags over the whole tree, not only the listed items, by recursing from each root
        /// through DeselectChildren. The typed foreach casts every entry, so Items must hold
        /// TreeViewItem containers directly, or the cast throws.
        /// </summary>
        public void DeselectAll()
        {
            this.selectedItems.Clear();
            foreach (TreeViewItem child in this.Items)
            {
                child.IsSelected = false;
                DeselectChildren(child);
            }
        }
        private void DeselectChildren(TreeViewItem item)
        {
            foreach (TreeViewItem child in item.Items)
            {
                child.IsSelected = false;
                DeselectChildren(child);
            }
        }
        /// <summary>
        /// Handled on key-up, after the base TreeView has processed the key. Each branch reads
        /// Items[0] first, so an empty tree is passed straight to the base TreeView.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            TreeViewItem nextFrom;
            TreeViewItem previousFrom;
            TreeViewItem expandFrom;
            
            if (this.Items.Count == 0)
            {
                base.OnKeyUp(e);
                return;
            }
            if (e.Key == Key.Down)
            {
                // Down continues from the last listed item, or from the first root item when
                // nothing is listed.
                nextFrom = (TreeViewItem)(this.Items[0]);
                if (this.selectedItems.Count > 0)
                {
                    nextFrom = this.selectedItems[this.selectedItems.Count - 1];
                }
                SelectNext(nextFrom);
            }
            else if (e.Key == Key.Up)
            {
                previousFrom = (TreeViewItem)(this.Items[0]);
                if (this.selectedItems.Count > 0)
                {
                    previousFrom = this.selectedItems[0];
                }
                SelectPrevious(previousFrom);
            }
            else if (e.Key == Key.Right)
            {
                // Right selects the first child of the first listed item, or of the first root
                // item when nothing is listed. An item with no children leaves the selection
                // alone, and IsExpanded is not changed.
                expandFrom = (TreeViewItem)(this.Items[0]);
                if (this.selectedItems.Count > 0)
                {
                    expandFrom = this.selectedItems[0];
                }
                if (expandFrom.Items.Count > 0)
                {
                    SelectSingle((TreeViewItem)(expandFrom.Items[0]));
                    OnSelectionChanged();
                }
            }
            // The base handler runs after this control's own handling for every key.
            base.OnKeyUp(e);
        }
        /// <summary>
        /// Moves to the next sibling, or from the last child of a root item to the next root item.
        /// It never descends into children, and from the last child of a deeper item it does
        /// nothing. Example: with roots R0 and R1, and R0 holding C0 and C1, Down from C1 selects
        /// R1 and Down from R0 also selects R1.
        /// </summary>
        private void SelectNext(TreeViewItem item)
        {
            TreeViewItem parent;
            if (item.Parent != null)            
            {
                if (item.Parent != this)                
                {
                    parent = (TreeViewItem)(item.Parent);
                    if (parent.Items.IndexOf(item) < parent.Items.Count - 1)
                    {
                        SelectSingle((TreeViewItem)(parent.Items[parent.Items.IndexOf(item) + 1]));
                        OnSelectionChanged();
                    }
                    else if (parent.Parent == this && Items.IndexOf(parent) < Items.Count - 1)
                    {
                        SelectSingle((TreeViewItem)(Items[Items.IndexOf(parent) + 1]));
                        OnSelectionChanged();
                    }
                }
                else if (Items.IndexOf(item) < Items.Count - 1)
                {
                    SelectSingle((TreeViewItem)(Items[Items.IndexOf(item) + 1]));
                    OnSelectionChanged();
                }
            }
        }
        /// <summary>
        /// Moves to the previous sibling, or from a first child up to its parent item. At the first
        /// root item it does nothing. In the same example tree, Up from C0 selects R0, and Up from
        /// R1 selects R0, not C1.
        /// </summary>
        private void SelectPrevious(TreeViewItem item)
        {
            TreeViewItem parent;
            if (item.Parent != null)
            {
                if (item.Parent != this)
                {
                    parent = (TreeViewItem)(item.Parent);
                    if (parent.Items.IndexOf(item) > 0)
                    {
                        SelectSingle((TreeViewItem)(parent.Items[parent.Items.IndexOf(item) - 1]));
                        OnSelectionChanged();
                    }
                    else
                    {
                        SelectSingle(parent);
                        OnSelectionChanged();
                    }
                }
                else if (Items.IndexOf(item) > 0)
                {
                    SelectSingle((TreeViewItem)(Items[Items.IndexOf(item) - 1]));
                    OnSelectionChanged();
                }
            }
        }

        /// <summary>
        /// Checked on presses that hit no item. When true, such a press clears every flag in the
        /// tree and raises SelectionChanged.
        /// </summary>
        private Boolean deselectOnEmptyClick;

        /// <summary>
        /// Shows text in a message box with no caption and returns the MessageBoxResult that
        /// MessageBox.Show gives back.
        /// </summary>
        internal static System.Windows.MessageBoxResult ShowMessage(string text, int key1, int key2)
        {
            return System.Windows.MessageBox.Show(text);
        }
    }


}
