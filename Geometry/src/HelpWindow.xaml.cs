/*
 * Keeps a list box of layer rows (clipboard) and a tree of operation pages in errorPanel in step
 * with the active document. Layer events come in through RefreshItemHighlights and
 * SyncCheckBoxState, which find a row by its item data and repaint or re-check it. Row actions
 * (check, click, select, delete, add) write back through SetIsVisible, SetCurrentLayer,
 * RemoveLayer and AddLayer. Several handlers look rows up by position, so rows must stay in the
 * document's layer order. The tree handlers read errorPanel, which WireEventHandlers creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Geometry {
    using System;
    
    
    public partial class MainWindow4 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// On a layer's geometry change, ShowScriptTarget is called with true when the sender is
        /// currentItem. Then every row whose data is that layer has the first Border under it
        /// repainted with the layer's current colour; the loop does not stop at the first match.
        /// </summary>
        private void RefreshItemHighlights(object sender, System.EventArgs e) {
            if ((this.currentItem == sender)) 
            {
                this.ShowScriptTarget(this.currentItem, true);
            }
            ElementGroup layer = ((ElementGroup)(sender));
            foreach (System.Windows.Controls.ListBoxItem item in this.clipboard.GetItems()) 
            {
                if ((CastHelper.GetItemData(item, 306, 286) == layer)) 
                {
                    System.Windows.Controls.Border border = ((System.Windows.Controls.Border)(ElementFinder.FindChildren(item, typeof(System.Windows.Controls.Border))[0]));
                    border.Background = new System.Windows.Media.SolidColorBrush(layer.GetColor());
                }
            }
        }
        
        /// <summary>
        /// Finds the row at the index the layer holds in the document's layer list. The box is
        /// written only when it disagrees with the layer's visibility, and a null (indeterminate)
        /// IsChecked counts as disagreeing.
        /// </summary>
        private void SyncCheckBoxState(object sender, System.EventArgs e) {
            ElementGroup layer = ((ElementGroup)(sender));
            System.Windows.Controls.ListBoxItem item = ((System.Windows.Controls.ListBoxItem)(this.clipboard.GetItems()[this.activeDocument.GetLayers().IndexOf(layer)]));
            System.Windows.Controls.CheckBox checkBox = ((System.Windows.Controls.CheckBox)(ElementFinder.FindChildren(item, typeof(System.Windows.Controls.CheckBox))[0]));
            bool isVisible = layer.GetIsVisible();
            bool? isChecked = checkBox.IsChecked;
            if ((isVisible != isChecked)) 
            {
                checkBox.IsChecked = new bool?(layer.GetIsVisible());
            }
        }
        
        /// <summary>
        /// Climbs parents from the check box until it reaches a ListBoxItem or an element with no
        /// parent, then sets that row's layer visibility. An unchecked or indeterminate box hides
        /// the layer, since GetValueOrDefault gives false for null.
        /// </summary>
        private void OnItemCheckChanged(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.CheckBox checkBox = ((System.Windows.Controls.CheckBox)(sender));
            System.Windows.FrameworkElement element = ((System.Windows.FrameworkElement)(ElementEventArgs.GetParent(checkBox, 989, 1000)));
            while ((element != null) && (ElementEventArgs.GetParent(element, 315, 270) != null)) 
            {
                if ((element is System.Windows.Controls.ListBoxItem)) 
                {
                    break;
                }
                element = ((System.Windows.FrameworkElement)(ElementEventArgs.GetParent(element, 386, 439)));
            }
            if ((element != null)) 
            {
                ((ElementGroup)(CastHelper.GetItemData(((System.Windows.Controls.ListBoxItem)(element)), 279, 315))).SetIsVisible((checkBox.IsChecked.GetValueOrDefault() == true));
            }
        }
        
        /// <summary>
        /// Tears down a removed layer's row: it unhooks both layer handlers, finds the row and its
        /// position, hides and empties its panel, and drops it from the list. Selection then moves
        /// to the same position, clamped to the last layer. For example, if the removed row was at
        /// index 2 and the document now holds 2 layers, index becomes 1.
        /// </summary>
        private void InitializeItemView(object sender, ElementGroup layer) {
            layer.RemoveContentChangedHandler(new System.EventHandler(this.SyncCheckBoxState));
            layer.RemoveGeometryChangedHandler(new System.EventHandler(this.RefreshItemHighlights));
            System.Windows.Controls.ListBoxItem item = null;
            // Counts the rows before the match; with no match it ends equal to the row count.
            int index = 0;
            foreach (System.Windows.Controls.ListBoxItem candidate in this.clipboard.GetItems()) {
                if ((CastHelper.GetItemData(candidate, 120, 84) == layer)) {
                    item = candidate;
                    break;
                }
                index = (index + 1);
            }
            if ((item != null)) {
                DepthComparer.ToggleFocusHandler(item, new System.Windows.RoutedEventHandler(this.OnItemClicked), 140, 238);
                item.Visibility = System.Windows.Visibility.Collapsed;
                // Content is nulled before the panel is cleared, so the row and panel are
                // separated when the row leaves the list.
                System.Windows.Controls.Panel panel = ((System.Windows.Controls.Panel)(item.Content));
                item.Content = null;
                panel.Visibility = System.Windows.Visibility.Collapsed;
                panel.Children.Clear();
                this.clipboard.GetItems().Remove(item);
            }
            // With no layers left, nothing gets focus or selection.
            if ((this.activeDocument.GetLayers().Count > 0)) {
                if ((index >= this.activeDocument.GetLayers().Count)) {
                    index = (this.activeDocument.GetLayers().Count - 1);
                }
                ((System.Windows.Controls.ListBoxItem)(this.clipboard.GetItems()[index])).Focus();
                ((System.Windows.Controls.ListBoxItem)(this.clipboard.GetItems()[index])).IsSelected = true;
            }
        }
        
        /// <summary>
        /// Makes the selected row's layer current, but only for an index from zero up to one less
        /// than the layer count. With several rows selected, the script target is cleared with
        /// null. With one row, the target is shown only when LineRenderer reports the list focused.
        /// </summary>
        private void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if ((this.clipboard.GetSelectedIndex() >= 0)) {
                if ((this.clipboard.GetSelectedIndex() < this.activeDocument.GetLayers().Count)) {
                    this.activeDocument.SetCurrentLayer(((ElementGroup)(CastHelper.GetItemData(((System.Windows.Controls.ListBoxItem)(this.clipboard.GetItems()[this.clipboard.GetSelectedIndex()])), 1002, 966))));
                    if ((this.clipboard.GetSelectedItems().Count > 1)) {
                        this.ShowScriptTarget(null, false);
                        return;
                    }
                    if (LineRenderer.IsElementFocused(this.clipboard, 49, 54)) {
                        this.ShowScriptTarget(this.activeDocument.GetCurrentLayer(), false);
                    }
                }
            }
        }
        
        /// <summary>
        /// Unlike OnSelectionChanged, a click shows the target without any focus check, then gives
        /// the row keyboard focus.
        /// </summary>
        private void OnItemClicked(object sender, System.Windows.RoutedEventArgs e) {
            this.activeDocument.SetCurrentLayer(((ElementGroup)(CastHelper.GetItemData(((System.Windows.Controls.ListBoxItem)(sender)), 822, 794))));
            this.ShowScriptTarget(this.activeDocument.GetCurrentLayer(), false);
            ((System.Windows.Controls.ListBoxItem)(sender)).Focus();
        }
        
        /// <summary>
        /// Selected rows are copied first, so the loop does not walk a collection that the removals
        /// may change. A layer is removed by name unless it is the only one, in which case its
        /// elements are cleared instead. If each RemoveLayer drops the count by one, selecting all
        /// three of three layers removes two and clears the third.
        /// </summary>
        private void RemoveCheckedItems(object sender, System.EventArgs e) {
            System.Collections.Generic.List<System.Windows.Controls.ListBoxItem> selectedItems = new System.Collections.Generic.List<System.Windows.Controls.ListBoxItem>();
            foreach (System.Windows.Controls.ListBoxItem item in this.clipboard.GetSelectedItems()) {
                selectedItems.Add(item);
            }
            foreach (System.Windows.Controls.ListBoxItem item in selectedItems) {
                string name = (CastHelper.GetItemData(item, 112, 92) as ElementGroup).GetName();
                if ((this.activeDocument.GetLayers().Count == 1)) {
                    this.activeDocument.GetLayers().FindByName(name).ClearElements();
                }
                else {
                    this.activeDocument.RemoveLayer(name);
                }
            }
        }
        
        /// <summary>
        /// Prefills an input dialog with the first free default name, built from looked-up text, a
        /// separator and a counter starting at 1. The counter rises until ContainsName finds no
        /// clash, so with counters 1 and 2 taken the dialog offers 3. On OK the typed text becomes
        /// a new layer, and the last row is selected and focused, which assumes the new row is
        /// appended. On cancel nothing changes.
        /// </summary>
        private void AddNewItem(object sender, System.EventArgs e) {
            InputDialog2 dialog = new InputDialog2();
            dialog.MinHeight = ColorSchemeUpdater.GetElementSize(dialog, 170, 251);
            dialog.MinWidth = ModelView.GetWidth(dialog, 916, 919);
            PririTra.Script.Face3D.ApplyHeight(dialog, ColorSchemeUpdater.GetElementSize(dialog, 639, 558), 831, 861);
            dialog.SetPromptText(this.documentManager.GetText(((object)(StringDecoder.DecodeString(((int)(1266591290)))))) + StringDecoder.DecodeString(((int)(1266591419))));
            int number = 1;
            string name = Localizer.ResourceLookup.GetString(((object)(StringDecoder.Decode(((int)(1825513593)))))) + StringDecoder.Decode(((int)(1825513527))) + number.ToString();
            while (true) {
                if ((this.activeDocument.GetLayers().ContainsName(name) == false)) {
                    dialog.SetInputText(name);
                    dialog.SelectAllInputText();
                    if ((dialog.ShowDialog() == true)) {
                        this.activeDocument.AddLayer(dialog.GetInputText());
                        this.clipboard.SetSelectedIndex((this.activeDocument.GetLayers().Count - 1));
                        ((System.Windows.Controls.ListBoxItem)(this.clipboard.GetItems()[this.clipboard.GetSelectedIndex()])).Focus();
                    }
                    break;
                }
                name = Localizer.ResourceLookup.GetString(((object)(StringDecoder.DecodeString5(((int)(1122166603)))))) + StringDecoder.DecodeString5(((int)(1122166634))) + (number = (number + 1)).ToString();
            }
        }
        
        /// <summary>
        /// Creates the ActionPanel, subscribes each of its events to a handler, sends key presses
        /// from its tree to HandleEditKey and makes it DialogProvider's content.
        /// </summary>
        private void WireEventHandlers() {
            this.errorPanel = new ActionPanel();
            LayoutHelper.AssignValue(this.errorPanel, null, 383, 333);
            this.errorPanel.Closed += new System.EventHandler(this.OnDeleteClick);
            this.errorPanel.Printed += new System.EventHandler(this.OnCollapseAllClick);
            this.errorPanel.Saved += new System.EventHandler(this.ReloadTreeItems);
            this.errorPanel.Opened += new System.EventHandler(this.OnNewItemClick);
            this.errorPanel.SelectionChanged += new System.EventHandler(this.OnSelectionChanged);
            this.errorPanel.Redone += new System.EventHandler(this.OnMoveItemClick);
            this.errorPanel.Undone += new System.EventHandler(this.OnMoveDownClick);
            this.errorPanel.Reset += new System.EventHandler(this.ResetEditState);
            KeyBinder.AttachKeyHandler(this.errorPanel.ItemTree, new System.Windows.Input.KeyEventHandler(this.HandleEditKey), 271, 290);
            this.errorPanel.HelpRequested += new System.EventHandler(this.OnEditRequested);
            this.DialogProvider.Content = this.errorPanel;
            // The active-node handler is attached only when drawingPages exists.
            if ((this.drawingPages != null)) {
                this.drawingPages.AddActiveNodeChangedHandler(new System.EventHandler(this.EmphasizeCurrentNode));
            }
        }
        
        /// <summary>
        /// Every tree row gets ResolveFontWeight's weight, except the row whose data equals
        /// activeNode's current item, which gets SelectFontWeight's. The weight is applied to the
        /// first TextBlock in the row's header.
        /// </summary>
        private void EmphasizeCurrentNode(object sender, System.EventArgs e) {
            foreach (System.Windows.Controls.TreeViewItem item in this.errorPanel.TreeItems) {
                System.Windows.FontWeight weight = PathExtensions.ResolveFontWeight(38, 61);
                if ((CastHelper.GetItemData(item, 610, 590) == this.activeNode.GetCurrentItem())) {
                    weight = CompositeTrajectory.SelectFontWeight(785, 873);
                }
                System.Windows.Controls.TextBlock header = ((System.Windows.Controls.TextBlock)(ElementFinder.FindChildren(((System.Windows.FrameworkElement)(item.Header)), typeof(System.Windows.Controls.TextBlock))[0]));
                header.FontWeight = weight;
            }
        }
        
        /// <summary>
        /// Skips when pageIndex is 14 or the item is already currentItem; item must be an ItemNode
        /// for the casts.
        /// </summary>
        private void SelectItem(object item) {
            if (((this.pageIndex != 14) 
                        && ((this.currentItem == ((ItemNode)(item))) == false))) {
                this.ShowScriptTarget(((ItemNode)(item)), false);
            }
        }
        
        /// <summary>
        /// The page arrives in e.Tag and gets visibility, focus and icon handlers. It is then
        /// attached to a new TreeViewItem whose header is a check item built for it, and that row
        /// is appended to errorPanel's tree.
        /// </summary>
        private void BuildTreeItem(object sender, StateChangedEventArgs e) {
            DrillOperationList operations = ((DrillOperationList)(e.Tag));
            operations.AddVisibilityChangedHandler(new System.EventHandler(this.RefreshItemVisibility));
            // A page hooked already (an undo that puts a layer back rebuilds the tree over it)
            // has its row handler dropped first, so a new operation gets one row.
            operations.RemoveOperationAdded(new CountChangedHandler(this.OnOperationChanged));
            operations.AddOperationChangedHandler(new CountChangedHandler(this.OnOperationChanged));
            operations.AddFocusRequestedHandler(new CountChangedHandler(this.FocusAdjacentItem));
            operations.AddIconChangedHandler(new CountChangedHandler(this.ApplyIconTransform));
            System.Windows.Controls.TreeViewItem item = new System.Windows.Controls.TreeViewItem();
            AssimpModel.ApplyElementMetadata(item, operations, 898, 987);
            EventRegistry.SetHeader(item, this.CreateCheckItemElement(operations), 525, 544);
            item.SizeChanged += new System.Windows.SizeChangedEventHandler(this.OnTreeItemSizeChanged);
            this.errorPanel.TreeItems.Add(item);
        }
        
        /// <summary>
        /// Keeps the inner swatch square by setting its width to its actual height. The swatch is
        /// the first Border inside the row's first Border.
        /// </summary>
        private void OnTreeItemSizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            System.Windows.Controls.TreeViewItem item = ((System.Windows.Controls.TreeViewItem)(sender));
            System.Windows.Controls.Border border = ((System.Windows.Controls.Border)(ElementFinder.FindChildren(item, typeof(System.Windows.Controls.Border))[0]));
            border = ((System.Windows.Controls.Border)(ElementFinder.FindChildren(border, typeof(System.Windows.Controls.Border))[0]));
            border.Width = border.ActualHeight;
        }
    }
}
