/*
 * Lets the user edit a list of PageSetup records in a window, with a list box of names on one side
 * and a property grid for the selected record on the other. The constructor clones the caller's
 * RecordList into items. Add, copy, delete and reorder all work on that clone and keep
 * itemList.Items in the same order, and each ListBoxItem's Tag points at its record. Selecting an
 * entry fills propertyView through ShowProperties and AddPropertyRow, and edits come back through
 * OnPropertyValueChanged into the selected record. Only OnOkClick writes the clone back to the
 * caller's list, and window placement and splitter sizes are restored on load and stored on
 * closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ItemListWindow : Window
    {
        /// <summary>
        /// originalItems is the caller's list and is written only when OK is pressed. items is the
        /// working clone that every edit in this window changes.
        /// </summary>
        private RecordList originalItems, items;
        /// <summary>
        /// The record whose settings are shown in propertyView, or null when nothing is selected.
        /// </summary>
        private BaseRecordSource selected;

        public ItemListWindow(RecordList items)
        {
            InitializeComponent();
            // Registers OnLanguageChanged with DocumentManager so that later notifications re-run
            // ApplyLabels while the window is open.
            DocumentManager.Instance.AddSaved(new EventHandler(OnLanguageChanged));
            ApplyLabels();
            this.originalItems = items;
            // Edits go to a clone, so cancelling leaves the caller's records unchanged.
            this.items = items.CloneItems();

            // Builds one list entry per cloned record, in list order, so list positions match
            // indexes in items from the start.
            foreach (PageSetup item in this.items)
                AddListItem(item);
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            ApplyLabels();
        }

        private void ApplyLabels()
        {
            // Each button caption is looked up through DocumentManager.GetLabel on every call, so
            // running this method again refreshes all six captions.
            okButton.Content = DocumentManager.Instance.GetLabel(StringDecoder.DecodeString(1390533262));
            cancelButton.Content = DocumentManager.Instance.GetLabel(StringDecoder.DecryptString(428062797));
            addButton.Content = DocumentManager.Instance.GetLabel(StringDecoder.DecryptString2(920047047));
            deleteButton.Content = DocumentManager.Instance.GetLabel(StringDecoder.DecodeText(1401822861));
            editButton.Content = DocumentManager.Instance.GetLabel(StringDecoder.DecryptString3(871140193));
            renameButton.Content = DocumentManager.Instance.GetLabel(StringDecoder.DecodeString(1390533251));
        }

        /// <summary>
        /// Handles an edited grid value. The row's index in propertyView is used as the setting
        /// index on the selected record, so grid rows must stay in setting order.
        /// </summary>
        private void OnPropertyValueChanged(object sender, EventArgs e)
        {
            // This Push is matched by the Pop at the end of the method, and both branches reach
            // it.
            GLErrorHandler.PushError(false);
            ValueEditor editor = sender as ValueEditor;
            bool accepted = selected.TrySetProperty(propertyView.IndexOfItem(editor), editor.Value());

            // A rejected value rebuilds the grid and reloads every row from the record, so the
            // editor falls back to the stored value.
            if (!accepted)
            {
                propertyView.RebuildRows(0);
                ShowProperties(selected);
            }
            else
            {
                // An accepted value refreshes only the edited row. If the record is rotatable,
                // fonts are then reapplied to every row, because the edit may have changed them.
                AddPropertyRow(propertyView.IndexOfItem(editor));
                if (selected.IsRotatable())
                    for (int index = 0; index < selected.GetPrecision(); index++)
                    {
                        FontFamily font = selected.GetFontFamily(index);
                        if (font != null)
                            propertyView.SetItemFontFamily(index, font);
                    }
            }

            GLErrorHandler.PopError(false);
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (itemList.SelectedItem != null)
            {
                // The Tag was set by AddListItem, so it holds the PageSetup that belongs to this
                // entry.
                PageSetup item = (PageSetup)((ListBoxItem)itemList.SelectedItem).Tag;
                ShowProperties(item);
            }
            else
            {
                ShowProperties(null);
            }
        }

        /// <summary>
        /// Makes source the current record and rebuilds the grid. A null source passes -1 to
        /// RebuildRows, and otherwise the row count is the record's GetPrecision. Reload runs after
        /// all rows are added.
        /// </summary>
        private void ShowProperties(BaseRecordSource source)
        {
            selected = source;
            if (selected == null)
            {
                propertyView.RebuildRows(-1);
            }
            else
            {
                propertyView.RebuildRows(selected.GetPrecision());
                var count = selected.GetPrecision();
                for (int index = 0; index < count; index++)
                    AddPropertyRow(index);
            }
            propertyView.Reload();
        }

        /// <summary>
        /// Fills grid row index from the record's setting. The editor is picked by the value's
        /// runtime type, checked in order: bool, string, Color, Array, Point3D, then any other
        /// non-null value as text. A null value adds no row.
        /// </summary>
        private void AddPropertyRow(int index)
        {
            GLErrorHandler.PushError(false);
            object value = selected.GetSettingValue(index);
            string key = selected.GetSettingKey(index);
            // The looked-up label has a placeholder token replaced by the row index, so one label
            // can serve numbered settings. For example, row 2 gets "2" in place of the token.
            string label = DocumentManager.Instance.GetLabel(key).Replace(StringDecoder.DecryptString(428062838), index.ToString());

            if (value is bool)
                propertyView.AddShapeItem(label, value, index);
            else if (value is string)
                propertyView.AddLinkItem(label, value, index);
            else if (value is Color)
                propertyView.AddImageItem(label, value, index);
            else if (value is Array)
                propertyView.AddBoldItem(label, value, index);
            else if (value is Point3D)
            {
                // The point's text has its last separated part removed. For example, "1,2,3"
                // becomes "1,2", so the third coordinate is not shown.
                string text = Convert.ToString(value);
                // The separator cut at depends on the current culture. When the decimal separator
                // is a comma, the point's text uses ';' between parts, so "1,5;2;3" becomes
                // "1,5;2". Otherwise ',' is used, so "1.5,2,3" becomes "1.5,2".
                text = text.Remove(text.LastIndexOf(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.StartsWith(",") ? ';' : ','));
                propertyView.AddLinkItem(label, text, index);
            }
            else if (value != null)
                propertyView.AddLinkItem(label, Convert.ToString(value), index);

            // Row fonts are applied only to rotatable records, and only when the record returns a
            // font for that index.
            if (selected.IsRotatable())
            {
                FontFamily font = selected.GetFontFamily(index);
                if (font != null)
                    propertyView.SetItemFontFamily(index, font);
            }
            GLErrorHandler.PopError(false);
        }

        /// <summary>
        /// Selecting index 0 raises OnSelectionChanged, which fills the property grid for the first
        /// record.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            propertyView.Background = itemList.Background;
            if (items.Count > 0)
                itemList.SelectedIndex = 0;
            // Each stored window value falls back to the current value when PropertyBag2 has none.
            Left = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeText(1401822878), Left);
            Top = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString3(1596659441), Top);
            Width = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString2(920047056), Width);
            Height = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.ResolveCachedString(1265196917), Height);
            splitGrid.ColumnDefinitions[0].Width = new GridLength(PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString2(920047059), splitGrid.ColumnDefinitions[0].ActualWidth));
            // A stored splitter width larger than the restored window width is replaced by 300, so
            // the list column does not push the grid out of view.
            if (splitGrid.ColumnDefinitions[0].Width.Value > Width)
                splitGrid.ColumnDefinitions[0].Width = new GridLength(300);
            propertyView.ViewportSize = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.ResolveCachedString(1265196906), propertyView.ViewportSize);
            // With no records, the add dialog opens at once. It is called with null arguments,
            // which OnAddClick does not read.
            if (items.Count == 0)
                OnAddClick(null, null);
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Saves the same placement and size values that OnLoaded reads back. The splitter
            // value saved is the column's ActualWidth as laid out at closing time.
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeString(1390533294), Left);
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString(428062839), Top);
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString2(920047056), Width);
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeText(1401822879), Height);
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString3(871140208), splitGrid.ColumnDefinitions[0].ActualWidth);
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString(428062836), propertyView.ViewportSize);
        }

        /// <summary>
        /// Appends an entry showing the record's name, with Tag pointing at the record, and returns
        /// it so the caller can select it.
        /// </summary>
        private ListBoxItem AddListItem(PageSetup item)
        {
            ListBoxItem listItem = new ListBoxItem();
            listItem.Content = item.GetPageName();
            listItem.Tag = item;
            itemList.Items.Add(listItem);
            return listItem;
        }

        private void OnAddClick(object sender, RoutedEventArgs e)
        {
            InputDialog2 dialog = new InputDialog2();
            dialog.SetPromptText(DocumentManager.Instance.GetLabel(StringDecoder.ResolveCachedString(1265196866)) + StringDecoder.ResolveCachedString(1265197037));
            // The suggested name ends in a number that starts at Count+1 and goes up until
            // FindByName finds no match. With 3 records whose default names end in 4 and 5, the
            // suggestion ends in 6.
            int number = this.items.Count + 1;

            string name = DocumentManager.Instance.GetLabel(StringDecoder.DecodeString2(417595457)) + StringDecoder.DecodeString2(417595543) + number.ToString();
            while (items.FindByName(name) != null)
            {
                number = number + 1;
                name = DocumentManager.Instance.GetLabel(StringDecoder.DecodeText(1401822864)) + StringDecoder.DecodeText(1401822734) + number.ToString();
            }

            dialog.SetInputText(name);

            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                // The typed name is trimmed before the duplicate comparison. The empty check below
                // is shown first, so a blank name reports emptiness rather than a duplicate.
                bool unique = true;
                foreach (PageSetup item in this.items)
                {
                    if (item.GetPageName() == dialog.GetInputText().Trim())
                    {
                        unique = false;
                        break;
                    }
                }
                if (dialog.GetInputText().Trim().Length == 0)
                {
                    MessageBox.Show(DocumentManager.Instance.GetLabel(StringDecoder.DecryptString3(871140199)).Replace(StringDecoder.DecryptString3(871140200), StringDecoder.ResolveCachedString(1265197026) + dialog.GetInputText() + StringDecoder.DecodeString(1390533200)), DocumentManager.Instance.GetLabel(StringDecoder.DecodeString(1390533250)), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                if (unique == false)
                {
                    MessageBox.Show(DocumentManager.Instance.GetLabel(StringDecoder.DecryptString2(920047058)).Replace(StringDecoder.DecryptString2(920047102), StringDecoder.DecryptString4(1188681504) + dialog.GetInputText() + StringDecoder.DecodeText(1401822843)), DocumentManager.Instance.GetLabel(StringDecoder.DecodeText(1401822848)), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // The new record is added to items and to the list together. UnselectAll followed
                // by selecting the new entry moves the grid to it.
                PageSetup created = new PageSetup();
                created.SetPageName(dialog.GetInputText().Trim());
                items.Add(created);
                itemList.UnselectAll();
                AddListItem(created).IsSelected = true;
            }
        }

        private void OnCopyClick(object sender, RoutedEventArgs e)
        {
            InputDialog2 dialog = new InputDialog2();
            dialog.SetPromptText(DocumentManager.Instance.GetLabel(StringDecoder.DecodeString(1390533309)) + StringDecoder.DecodeString(1390533259));
            // The suggested name is found the same way as in OnAddClick: a number from Count+1
            // upward until no record has that name.
            int number = this.items.Count + 1;
            string name = DocumentManager.Instance.GetLabel(StringDecoder.DecryptString3(871140215)) + StringDecoder.DecryptString3(871140317) + number.ToString();
            while (items.FindByName(name) != null)
            {
                number = number + 1;
                name = DocumentManager.Instance.GetLabel(StringDecoder.ResolveCachedString(1265196907)) + StringDecoder.ResolveCachedString(1265196950) + number.ToString();
            }

            dialog.SetInputText(name);

            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                bool unique = true;
                foreach (PageSetup item in this.items)
                {
                    if (item.GetPageName() == dialog.GetInputText().Trim())
                    {
                        unique = false;
                        break;
                    }
                }
                if (dialog.GetInputText().Trim().Length == 0)
                {
                    MessageBox.Show(DocumentManager.Instance.GetLabel(StringDecoder.DecodeString3(1596659442)).Replace(StringDecoder.DecodeString3(1596659404), StringDecoder.DecodeString(1390533164) + dialog.GetInputText() + StringDecoder.DecodeString4(978986826)), DocumentManager.Instance.GetLabel(StringDecoder.DecodeString4(978986825)), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                if (unique == false)
                {
                    MessageBox.Show(DocumentManager.Instance.GetLabel(StringDecoder.DecryptString2(920047058)).Replace(StringDecoder.DecryptString2(920047102), StringDecoder.DecryptString4(1188681504) + dialog.GetInputText() + StringDecoder.DecodeText(1401822843)), DocumentManager.Instance.GetLabel(StringDecoder.DecodeText(1401822848)), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // When several entries are selected, the copy source is the last one that
                // SelectedItems enumerates. The no-selection error appears only after the name
                // dialog has been confirmed.
                PageSetup source = null;
                foreach (ListBoxItem listItem in itemList.SelectedItems)
                {
                    source = (PageSetup)listItem.Tag;
                }

                if (source == null)
                {
                    MessageBox.Show(DocumentManager.Instance.GetLabel(StringDecoder.DecryptString2(920047069)), DocumentManager.Instance.GetLabel(StringDecoder.DecryptString4(1188681622)), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // The copy is named and added to items first, and only then given the source's
                // contents through CopyFrom.
                PageSetup copy = new PageSetup();
                copy.SetPageName(dialog.GetInputText().Trim());
                this.items.Add(copy);
                copy.CopyFrom(source);
                itemList.UnselectAll();
                AddListItem(copy).IsSelected = true;
            }
        }

        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            // The selection is copied to a separate list first, because removing entries from
            // itemList.Items changes SelectedItems. Changing a collection while a foreach runs
            // over it throws InvalidOperationException.
            List<ListBoxItem> selectedItems = new List<ListBoxItem>();
            foreach (ListBoxItem listItem in itemList.SelectedItems)
                selectedItems.Add(listItem);

            foreach (ListBoxItem listItem in selectedItems)
            {
                PageSetup item = (PageSetup)listItem.Tag;
                // Each record is removed from items and its entry from the list together, which
                // keeps the two in the same order.
                items.Remove(item);
                itemList.Items.Remove(listItem);
            }
        }

        private void OnRenameClick(object sender, RoutedEventArgs e)
        {
            ListBoxItem selectedItem = null;

            // Only the first selected entry is renamed.
            foreach (ListBoxItem listItem in itemList.SelectedItems)
            {
                selectedItem = listItem;
                break;
            }

            if (selectedItem == null)
                return;

            PageSetup item = (PageSetup)selectedItem.Tag;
            InputDialog2 dialog = new InputDialog2();
            dialog.SetPromptText(DocumentManager.Instance.GetLabel(StringDecoder.DecodeString4(978986855)) + StringDecoder.DecodeString4(978986941));
            dialog.SetInputText(item.GetPageName());
            bool? result = dialog.ShowDialog();

            if (result == true)
            {
                bool unique = true;
                foreach (PageSetup other in this.items)
                {
                    // The record being renamed is skipped, so confirming its current name is not
                    // reported as a duplicate.
                    if (other == item)
                        continue;
                    if (other.GetPageName() == dialog.GetInputText().Trim())
                    {
                        unique = false;
                        break;
                    }
                }

                if (dialog.GetInputText().Trim().Length == 0)
                {
                    MessageBox.Show(DocumentManager.Instance.GetLabel(StringDecoder.DecodeString3(1596659442)).Replace(StringDecoder.DecodeString3(1596659404), StringDecoder.DecodeString(1390533164) + dialog.GetInputText() + StringDecoder.DecodeString4(978986826)), DocumentManager.Instance.GetLabel(StringDecoder.DecodeString4(978986825)), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (unique == false)
                {
                    MessageBox.Show(DocumentManager.Instance.GetLabel(StringDecoder.DecodeString(1390533289)).Replace(StringDecoder.DecodeString(1390533301), StringDecoder.DecodeString3(1596659352) + dialog.GetInputText() + StringDecoder.DecryptString(428062961)), DocumentManager.Instance.GetLabel(StringDecoder.DecryptString(428062837)), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                item.SetPageName(dialog.GetInputText().Trim());
                // The list entry's text is refreshed from the record after the trimmed name is
                // stored.
                selectedItem.Content = item.GetPageName();
            }
        }

        private void OnMoveUpClick(object sender, RoutedEventArgs e)
        {
            ListBoxItem selectedItem = null;
            foreach (ListBoxItem listItem in itemList.SelectedItems)
            {
                selectedItem = listItem;
                break;
            }
            if (selectedItem == null)
                return;

            // The entry's list position is used as the index into items, which relies on both
            // lists keeping the same order. For example, an entry at 2 moves to 1 in both, and
            // index 0 stays put.
            int index = itemList.Items.IndexOf(selectedItem);
            if (index > 0)
            {
                itemList.Items.RemoveAt(index);
                itemList.Items.Insert(index - 1, selectedItem);
                PageSetup item = items[index];
                items.RemoveAt(index);
                items.Insert(index - 1, item);
                selectedItem.IsSelected = true;
            }
        }

        private void OnMoveDownClick(object sender, RoutedEventArgs e)
        {
            ListBoxItem selectedItem = null;
            foreach (ListBoxItem listItem in itemList.SelectedItems)
            {
                selectedItem = listItem;
                break;
            }
            if (selectedItem == null)
                return;

            int index = itemList.Items.IndexOf(selectedItem);
            // The last position is Count-1, so the bottom entry does not move. Otherwise the entry
            // and its record move from index to index+1 in both lists.
            if (index < items.Count - 1)
            {
                itemList.Items.RemoveAt(index);
                itemList.Items.Insert(index + 1, selectedItem);
                PageSetup item = items[index];
                items.RemoveAt(index);
                items.Insert(index + 1, item);
                selectedItem.IsSelected = true;
            }
        }

        /// <summary>
        /// Replaces the caller's contents with the edited records, in list order, and calls Refresh
        /// on each record before closing.
        /// </summary>
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.originalItems.Clear();
            this.originalItems.AddRange(items);
            foreach (PageSetup item in this.originalItems)
                item.Refresh();
            Close();
        }

        /// <summary>
        /// Closes with a false result, leaving the caller's list as it was when the window opened.
        /// </summary>
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
