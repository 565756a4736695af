/*
 * Keeps a list box of layers in step with the active task's layers and builds a tree panel of
 * operation lists. Layer events update the matching list item's border colour, its checkbox or its
 * presence in the list. Checkbox clicks, selection and focus send changes back the other way,
 * setting the layer's visibility or the task's active child, usually followed by RefreshDocument.
 * Layers are matched to list items through each item's Tag, and tree items are matched the same
 * way. The script panel is built once in InitializeScriptPanel, and each operation list added
 * later gets its own tree item.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Geometry
{
    public partial class MainWindow2 : Window
    {
        /// <summary>
        /// Handles a layer's appearance change. If the sender is the active script, the document is
        /// refreshed first with the flag set to true. Then the list item tagged with that layer
        /// gets its border recoloured to the layer's fill colour, and the loop stops at the first
        /// match. The sender must be a Layer3, or the cast throws.
        /// </summary>
        private void OnLayerAppearanceChanged(object sender, EventArgs e)
        {
            if ((object)this.activeScript == sender)
            {
                this.RefreshDocument(this.activeScript, true);
            }
            Layer3 layer = (Layer3)sender;
            foreach (ListBoxItem item in this.scriptList.GetItems())
            {
                if (item.Tag == (object)layer)
                {
                    // Uses the first Border found under the item, so the item's visuals must
                    // contain at least one.
                    Border border = (Border)ElementSearch.FindDescendantsOfType(item, typeof(Border))[0];
                    border.BorderBrush = new SolidColorBrush(layer.FillColor);
                    break;
                }
            }
        }

        /// <summary>
        /// Finds the list item by the layer's position in activeTask.Parts rather than by Tag, so
        /// the list order must match the Parts order.
        /// </summary>
        private void OnLayerVisibilityChanged(object sender, EventArgs e)
        {
            Layer3 layer = (Layer3)sender;
            ListBoxItem item = (ListBoxItem)this.scriptList.GetItems()[this.activeTask.Parts.IndexOf(layer)];
            CheckBox checkBox = (CheckBox)ElementSearch.FindDescendantsOfType(item, typeof(CheckBox))[0];
            bool isVisible = layer.IsVisible;
            bool? isChecked = checkBox.IsChecked;
            // The checkbox is left alone only when IsChecked has a value equal to IsVisible. For
            // example, with IsVisible false and IsChecked null, GetValueOrDefault gives false,
            // which matches, but HasValue is false, so the box is still set to false.
            if (!((isVisible == isChecked.GetValueOrDefault()) & isChecked.HasValue))
            {
                checkBox.IsChecked = new Nullable<bool>(layer.IsVisible);
            }
        }

        /// <summary>
        /// Climbs from the clicked checkbox to its enclosing ListBoxItem and copies the checkbox
        /// state into the tagged layer's IsVisible. A checkbox with no parent is ignored.
        /// </summary>
        private void OnLayerCheckBoxClick(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            if (NativeOutline.GetParent(checkBox, 413, 427) == null)
            {
                return;
            }
            FrameworkElement element = (FrameworkElement)(object)NativeOutline.GetParent(checkBox, 326, 368);
            // Stops climbing at the first ListBoxItem or at an element with no parent.
            while (NativeOutline.GetParent(element, 500, 450) != null && !(element is ListBoxItem))
            {
                element = (FrameworkElement)(object)NativeOutline.GetParent(element, 910, 952);
            }
            if (element != null)
            {
                Layer3 layer = (Layer3)((ListBoxItem)element).Tag;
                bool? isChecked = checkBox.IsChecked;
                // An indeterminate (null) checkbox counts as unchecked, so the layer becomes
                // hidden.
                layer.IsVisible = isChecked.GetValueOrDefault() && isChecked.HasValue;
            }
        }

        /// <summary>
        /// Unsubscribes the same two handlers that update this window, so the removed layer no
        /// longer calls back. It then finds and tears down the layer's item and selects a
        /// neighbour. The index is clamped to the last part: if the last of three items is removed,
        /// index 2 is not below the new count of 2, so it becomes 1.
        /// </summary>
        private void OnLayerRemoved(object sender, Layer3 layer)
        {
            layer.Invalidated -= new EventHandler(this.OnLayerVisibilityChanged);
            layer.Refreshed -= new EventHandler(this.OnLayerAppearanceChanged);
            ListBoxItem removedItem = null;
            int index = 0;
            foreach (ListBoxItem item in this.scriptList.GetItems())
            {
                if (item.Tag == (object)layer)
                {
                    removedItem = item;
                    break;
                }
                index++;
            }
            if (removedItem != null)
            {
                // The item's focus handler is detached and its content panel is emptied before the
                // item is taken out of the list.
                ChartPanel.DetachFocusHandler(removedItem, new RoutedEventHandler(this.OnLayerItemFocused), 467, 407);
                removedItem.Visibility = Visibility.Collapsed;
                Panel panel = (Panel)removedItem.Content;
                removedItem.Content = null;
                panel.Visibility = Visibility.Collapsed;
                panel.Children.Clear();
                this.scriptList.GetItems().Remove(removedItem);
            }
            // With no parts left there is no item to select, and indexing would fail.
            if (this.activeTask.Parts.Count <= 0)
            {
                return;
            }
            if (index >= this.activeTask.Parts.Count)
            {
                index = this.activeTask.Parts.Count - 1;
            }
            ((ListBoxItem)this.scriptList.GetItems()[index]).Focus();
            ((ListBoxItem)this.scriptList.GetItems()[index]).IsSelected = true;
        }

        /// <summary>
        /// Ignores a selected index outside the Parts range, including -1 when nothing is selected.
        /// With more than one entry in the items source, the document is refreshed with null.
        /// Otherwise it refreshes with the active child only while the list is focused.
        /// </summary>
        private void OnLayerSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.scriptList.GetSelectedIndex() < 0 || this.scriptList.GetSelectedIndex() >= this.activeTask.Parts.Count)
            {
                return;
            }
            this.activeTask.ActiveChild = (Layer3)((ListBoxItem)this.scriptList.GetItems()[this.scriptList.GetSelectedIndex()]).Tag;
            if (this.scriptList.GetItemsSource().Count > 1)
            {
                this.RefreshDocument(null, false);
            }
            else if (Point3DExtensions.IsElementFocused(this.scriptList, 392, 434))
            {
                this.RefreshDocument(this.activeTask.ActiveChild, false);
            }
        }

        /// <summary>
        /// Focusing an item makes its layer the task's active child and refreshes the document with
        /// it.
        /// </summary>
        private void OnLayerItemFocused(object sender, RoutedEventArgs e)
        {
            this.activeTask.ActiveChild = (Layer3)((ListBoxItem)sender).Tag;
            this.RefreshDocument(this.activeTask.ActiveChild, false);
            ((ListBoxItem)sender).Focus();
        }

        private void DeleteSelectedLayers(object sender, EventArgs e)
        {
            // The items are copied first so the loop below does not walk a collection that its own
            // calls may change.
            List<ListBoxItem> selectedItems = new List<ListBoxItem>();
            foreach (ListBoxItem item in this.scriptList.GetItemsSource())
            {
                selectedItems.Add(item);
            }
            foreach (ListBoxItem item in selectedItems)
            {
                string layerName = (item.Tag as Layer3).Name;
                // Parts.Count is read again on each pass. When only one part remains, that part is
                // cleared instead of being passed to SelectNamedItem.
                if (this.activeTask.Parts.Count == 1)
                {
                    this.activeTask.Parts.FindByName(layerName).ClearAll();
                }
                else
                {
                    this.activeTask.SelectNamedItem(layerName);
                }
            }
        }

        /// <summary>
        /// Proposes a free default layer name by appending an increasing number to a base text
        /// until ContainsName is false. If the names numbered 1 and 2 both exist, the loop runs
        /// twice and proposes 3. When the dialog is confirmed, a layer is created with the entered
        /// text, and the last index is selected and focused.
        /// </summary>
        private void CreateLayer(object sender, EventArgs e)
        {
            InputDialog2 dialog = new InputDialog2();
            RegistryMeshList.ApplyDimension(dialog, dialog.Height, 457, 390);
            // After ApplyDimension, the width becomes the minimum width and the height becomes the
            // maximum height.
            dialog.MinWidth = dialog.Width;
            dialog.MaxHeight = dialog.Height;
            dialog.SetPromptText(string.Concat(this.localizer.GetString((object)StringDecoder.DecryptString2(920046627)), StringDecoder.DecryptString2(920046626)));
            string layerName;
            int number = 1;
            layerName = string.Concat(DocumentManager.Instance.GetString((object)StringDecoder.DecryptString3(871140021)), StringDecoder.DecryptString3(871140317), number.ToString());
            while (this.activeTask.Parts.ContainsName(layerName))
            {
                layerName = string.Concat(DocumentManager.Instance.GetString((object)StringDecoder.ResolveCachedString(1265196733)), StringDecoder.ResolveCachedString(1265196950), (++number).ToString());
            }
            dialog.SetInputText(layerName);
            dialog.FocusInput();
            if (dialog.ShowDialog() == true)
            {
                this.activeTask.CreateItem(dialog.GetInputText());
                this.scriptList.SetSelectedIndex(this.activeTask.Parts.Count - 1);
                ((ListBoxItem)this.scriptList.GetItems()[this.scriptList.GetSelectedIndex()]).Focus();
            }
        }

        /// <summary>
        /// Creates the script panel, routes each of its events to a window handler and places the
        /// panel in errorPanel. Handlers on editorSettings are added only when it exists.
        /// </summary>
        private void InitializeScriptPanel()
        {
            this.documentContext = new ScriptPanel2();
            this.documentContext.Background = null;
            this.documentContext.AddTreeSelectedHandler(new EventHandler(this.OnNewLayerClick));
            this.documentContext.AddLoadedHandler(new EventHandler(this.CollectSelectedNodes));
            this.documentContext.AddSaveRequestedHandler(new EventHandler(this.OnRefreshClick));
            this.documentContext.AddRefreshRequestedHandler(new EventHandler(this.OnDeleteLayersClick));
            this.documentContext.AddHelpRequestedHandler(new EventHandler(this.OnMoveDownClick));
            this.documentContext.AddSettingsRequestedHandler(new EventHandler(this.OnMoveUpClick));
            this.documentContext.AddItemSelectedHandler(new EventHandler(this.OnTreeItemSelected));
            this.documentContext.AddCloseRequestedHandler(new EventHandler(this.ReloadTree));
            CurvePathBuilder.AttachKeyUp(this.documentContext.itemTree, new KeyEventHandler(this.OnKeyDown), 218, 229);
            this.documentContext.AddDeleteRequestedHandler(new EventHandler(this.OnEditRequested));
            this.errorPanel.Content = this.documentContext;
            if (this.editorSettings != null)
            {
                this.editorSettings.AddCurrentChangedHandler(new EventHandler(this.RefreshTreeFontWeights));
                this.editorSettings.AddCurrentSelectedHandler(new EventHandler(this.SelectCurrentTreeItem));
            }
        }

        /// <summary>
        /// Bolds the tree item whose Tag is the compile service's current object and sets every
        /// other item to normal weight. Each header must be a FrameworkElement containing a
        /// TextBlock.
        /// </summary>
        private void RefreshTreeFontWeights(object sender, EventArgs e)
        {
            foreach (TreeViewItem item in this.documentContext.GetTreeItems())
            {
                FontWeight weight = FontWeights.Normal;
                if (item.Tag == (object)this.compileService.GetCurrent())
                {
                    weight = FontWeights.Bold;
                }
                TextBlock textBlock = (TextBlock)ElementSearch.FindDescendantsOfType((FrameworkElement)item.Header, typeof(TextBlock))[0];
                textBlock.FontWeight = weight;
            }
        }

        /// <summary>
        /// Clears the selection, then selects each tree item tagged with the current object and
        /// refreshes the document with it. If nothing matches, the selection stays empty.
        /// </summary>
        private void SelectCurrentTreeItem(object sender, EventArgs e)
        {
            this.documentContext.itemTree.ClearSelection();
            foreach (TreeViewItem item in this.documentContext.GetTreeItems())
            {
                if (item.Tag == (object)this.compileService.GetCurrent())
                {
                    this.documentContext.itemTree.SelectItem(item);
                    this.RefreshDocument(this.compileService.GetCurrent(), false);
                }
            }
        }

        private void OnDocumentActivated(object sender)
        {
            // Refreshes only when instanceCount is not 14 and the sender is not already the active
            // script. The sender must be a BaseRecordSource.
            if ((this.instanceCount != 14) && ((object)this.activeScript != (object)(BaseRecordSource)sender))
            {
                this.RefreshDocument((BaseRecordSource)sender, false);
            }
        }

        /// <summary>
        /// Subscribes to the new operation list's events and adds a tree item tagged with it. That
        /// Tag lets RefreshTreeFontWeights and SelectCurrentTreeItem match the item against the
        /// compile service's current object.
        /// </summary>
        private void OnOperationListAdded(object sender, StateChangeEventArgs e)
        {
            OperationList operations = (OperationList)e.Payload;
            operations.AddModifiedHandler(new EventHandler(this.RefreshItemStyles));
            operations.AddItemAddedHandler(new OperationItemEventHandler(this.AddOperationItem));
            operations.AddItemRemovedHandler(new OperationItemEventHandler(this.ReorderItem));
            operations.AddItemMovedHandler(new OperationItemEventHandler(this.BuildItemIcon));
            TreeViewItem item = new TreeViewItem();
            item.Tag = operations;
            item.Header = this.CreateOperationHeader(operations);
            // Size changes of the item are passed to SyncBorderWidth.
            item.SizeChanged += new SizeChangedEventHandler(this.SyncBorderWidth);
            this.documentContext.GetTreeItems().Add(item);
        }
    }
}
