/*
 * Edits a list of CoolingProfile objects in a window, working on a clone of the CacheStore passed
 * in so that changes reach the application only when OK is pressed. The list box holds one
 * ListBoxItem per profile, with the profile in its Tag and in the same order as the cloned store.
 * Selecting an item fills the property grid from that profile's indexed properties. The add,
 * duplicate, rename, delete and move handlers change the clone and the list together. OK pushes
 * the edited profiles into the operations of the entry collection, makes the clone
 * CacheStore.Instance and deletes the files of original profiles whose names are gone; Cancel just
 * closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
namespace Geometry
{
    /// <summary>
    /// ShaderEditor.xaml 的交互逻辑
    /// </summary>
    public partial class ListEditorWindow : System.Windows.Window {
        
        /// <summary>
        /// The store given to the constructor; it is not edited here, and OK only reads it to find
        /// which original names disappeared.
        /// </summary>
        private CacheStore originalStore;
        
        /// <summary>
        /// Working copy made by CloneAll that receives the edits. Its order must match the list box
        /// items, because the move handlers use one index for both.
        /// </summary>
        private CacheStore profiles;
        
        /// <summary>
        /// Record whose properties the grid is showing, or null when nothing is selected; value
        /// edits are applied to it.
        /// </summary>
        private BaseRecordSource selectedRecord;
        
        /// <summary>
        /// Operations that OK walks to update them against the edited profiles.
        /// </summary>
        private EntryCollection entries;
        
        /// <summary>
        /// Collects the old name of each profile that is deleted or renamed.
        /// </summary>
        private System.Collections.Generic.List<String> removedNames;
        
        /// <summary>
        /// Text substituted into the invalid-name messages of add, duplicate and rename.
        /// </summary>
        private string invalidCharsText = StringDecoder.DecodeText(1401822868);
        
        public ListEditorWindow(CacheStore store, EntryCollection entries) {
            // InitializeComponent must run before ApplyTexts, since the buttons it sets are
            // created from the XAML.
            this.InitializeComponent();
            // Each language change runs ApplyTexts again so the button captions follow the current
            // catalog.
            DocumentManager.Catalog.AddLanguageChanged(new EventHandler(this.OnLanguageChanged));
            this.ApplyTexts();
            this.originalStore = store;
            // Edits go to this clone so that Cancel can drop them without touching the original
            // store.
            this.profiles = store.CloneAll();
            this.entries = entries;
            this.removedNames = new List<String>();
            // Items are added in store order, which sets up the index match the move handlers rely
            // on.
            foreach (CoolingProfile item in this.profiles) { AddListItem(item); }
        }
        
        void OnLanguageChanged(object sender, EventArgs e)
        {
            this.ApplyTexts();
        }

        /// <summary>
        /// Sets each button caption to the catalog translation of its key; it runs at construction
        /// and on every language change.
        /// </summary>
        private void ApplyTexts() {
            this.okButton.Content = DocumentManager.Catalog.Translate(StringDecoder.DecodeString(1390533262));
            this.cancelButton.Content = DocumentManager.Catalog.Translate(StringDecoder.DecryptString(428062797));
            this.addButton.Content = DocumentManager.Catalog.Translate(StringDecoder.DecryptString2(920047047));
            this.deleteButton.Content = DocumentManager.Catalog.Translate(StringDecoder.DecodeText(1401822861));
            this.importButton.Content = DocumentManager.Catalog.Translate(StringDecoder.DecryptString3(871140193));
            this.renameButton.Content = DocumentManager.Catalog.Translate(StringDecoder.DecodeString(1390533251));
        }

        /// <summary>
        /// Runs when a grid editor's value changes, and the editor's row index in the grid is
        /// passed as the property index to ApplyProperty. If the record accepts the value, only
        /// that row is redrawn, and a temporary record also has the font family of each of its rows
        /// set again. If the record refuses, the grid is rebuilt from the record. SuspendRefresh
        /// and ResumeRefresh bracket the whole update.
        /// </summary>
        private void OnPropertyValueChanged(object sender, EventArgs e) {
            AppPaths.SuspendRefresh(false);
            ValueEditor editor = sender as ValueEditor;
            bool applied = this.selectedRecord.ApplyProperty(this.propertyGrid.IndexOfItem(editor), editor.Value());
            if (applied)
            {
                this.RefreshRow(this.propertyGrid.IndexOfItem(editor));
                if (this.selectedRecord.IsTemporary())
                {
                    for (int r = 0; r < this.selectedRecord.GetPropertyCount(); r++) {
                        FontFamily f = this.selectedRecord.GetFontFamily(r);
                        if (f != null) { this.propertyGrid.SetItemFontFamily(r, f); }
                    }
                }
            }
            else
            {
                // Rebuilding with -1 and then calling ShowRecord redraws every row from the
                // record's current values, so the refused input is not left on screen.
                this.propertyGrid.RebuildRows(-1);
                this.ShowRecord(this.selectedRecord);
            }
            AppPaths.ResumeRefresh(false);
        }
        
        
        /// <summary>
        /// Selecting an item shows the profile kept in its Tag. With no selection, as after a
        /// delete, the grid is cleared through ShowRecord(null).
        /// </summary>
        private void OnItemsListSelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (this.itemsList.SelectedItem != null)
            {
                var selectedItem = (CoolingProfile)((ListBoxItem)this.itemsList.SelectedItem).Tag;
                this.ShowRecord(selectedItem);
            }
            else
            { 
                this.ShowRecord(null);
            }
        }

        /// <summary>
        /// Stores the record, sizes the grid to its property count and fills each row through
        /// RefreshRow; a null record gets RebuildRows(-1) instead. Reload is called in both cases
        /// once the rows are set.
        /// </summary>
        private void ShowRecord(BaseRecordSource record)
        {
            this.selectedRecord = record;
            if (this.selectedRecord == null)
            {
                this.propertyGrid.RebuildRows(-1);
            }
            else
            {
                this.propertyGrid.RebuildRows(this.selectedRecord.GetPropertyCount());
                int rowSize = this.selectedRecord.GetPropertyCount();
                for (int r = 0; r < rowSize; r++)
                {
                    this.RefreshRow(r);
                }
            }
            this.propertyGrid.Reload();
        }

        /// <summary>
        /// Builds grid row index from the record. A marker text in the translated property name is
        /// replaced by the index, so row 3 shows "3" where the marker was. The runtime type of the
        /// value picks the item kind: null gets a fixed text, bool a shape item, string a link
        /// item, Color an image item, any array a bold item, Point3D a shortened string, and
        /// anything else its ToString as a link item.
        /// </summary>
        private void RefreshRow(int index) {
            AppPaths.SuspendRefresh(false);
            object parValue = this.selectedRecord.GetPropertyValue(index);
            string category = this.selectedRecord.GetPropertyName(index);
            string parName = DocumentManager.Catalog.Translate(category).Replace(StringDecoder.DecryptString(428062838), index.ToString());
            if (parValue == null) {
                this.propertyGrid.AddTextItem(parName, StringDecoder.DecryptString3(871140242), index);
            } 
            else if (parValue is bool) {
                this.propertyGrid.AddShapeItem(parName, parValue, index);
            } 
            else if (parValue is string) {
                this.propertyGrid.AddLinkItem(parName, parValue, index);
            } 
            else if (parValue is Color) {
                this.propertyGrid.AddImageItem(parName, parValue, index);
            }
            else if (parValue is Array) {
                this.propertyGrid.AddBoldItem(parName, parValue, index);
            }
            else if (parValue is Point3D) {
                // Point3D.ToString gives the three coordinates separated by commas (semicolons where
                // the decimal separator is a comma). Cutting at the last one drops Z, so "1,2,3" is
                // shown as "1,2".
                var str = parValue.ToString(); str = str.Remove(str.LastIndexOf(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.StartsWith(",") ? ';' : ',')); this.propertyGrid.AddLinkItem(parName, str, index);
            }
            else {
                this.propertyGrid.AddLinkItem(parName, parValue.ToString(), index);
            }
            // A temporary record may supply a font family per row; when it returns null, the row
            // keeps the grid's own font.
            if (this.selectedRecord.IsTemporary()) {
                FontFamily font = this.selectedRecord.GetFontFamily(index);
                if (font != null) {
                    this.propertyGrid.SetItemFontFamily(index, font);
                }
            }
            AppPaths.ResumeRefresh(false);
        }

        /// <summary>
        /// Runs once the window is loaded. Setting SelectedIndex to 0 raises SelectionChanged,
        /// which shows the first profile. Position, size, the splitter column and the grid viewport
        /// are read from PropertyBag2, each falling back to the current value or to a fixed default
        /// (220 for the column, 185 for the viewport).
        /// </summary>
        private void OnWindowLoaded(object sender, 
                          RoutedEventArgs e) {
            this.propertyGrid.Background = this.itemsList.Background;
            if (this.profiles.Count > 0)
            {
                this.itemsList.SelectedIndex = 0;
            }
            this.Left = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeText(1401822869), this.Left);
            this.Top = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString3(1596659445), this.Top);
            this.Width = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString2(920047065), this.Width);
            this.Height = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.ResolveCachedString(1265196910), this.Height);
            this.layoutGrid.ColumnDefinitions[0].Width = new GridLength(PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString2(920047064), 220d));
            // A stored column wider than the window is replaced by 300; for example, a stored 500
            // with a window Width of 450 becomes 300.
            if (this.layoutGrid.ColumnDefinitions[0].Width.Value >
                this.Width) {
                this.layoutGrid.ColumnDefinitions[0].Width = new GridLength(300);
            }
            this.propertyGrid.ViewportSize = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString(428062831), 185.0);
        }

        /// <summary>
        /// Writes the layout values back to PropertyBag2. The column is saved by ActualWidth, its
        /// rendered size, rather than by its GridLength.
        /// </summary>
        private void OnWindowClosing(object sender, 
                          CancelEventArgs e) {
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeString(1390533286), this.Left);
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString(428062828), this.Top);
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString2(920047065), this.Width);
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeText(1401822870), this.Height);
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString3(871139978), this.layoutGrid.ColumnDefinitions[0].ActualWidth);
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString(428062831), this.propertyGrid.ViewportSize);
        }

        

        /// <summary>
        /// Creates the list entry for a profile: the name is shown, and the profile object itself
        /// goes in Tag, which the other handlers cast back to CoolingProfile.
        /// </summary>
        private ListBoxItem AddListItem(CoolingProfile profile) {
            ListBoxItem item = new ListBoxItem();
            item.Content = profile.Name;
            item.Tag = profile;
            this.itemsList.Items.Add(item);
            return item;
        }

        #region button events handling
        
        /// <summary>
        /// Asks for a name and adds a new profile. The clash scan runs first but is reported last.
        /// Invalid file-name characters are checked on the raw input, then the trimmed input must
        /// be non-empty, and only then is a clash shown. For example, "  " has no invalid
        /// characters but trims to empty.
        /// </summary>
        private void OnAddClick(object sender, 
                          RoutedEventArgs e) {
            var dialog = new InputDialog2();
            dialog.SetPromptText(DocumentManager.Catalog.Translate(StringDecoder.ResolveCachedString(1265196866)) + StringDecoder.ResolveCachedString(1265197037));
            var dialogResult = dialog.ShowDialog();
            // ShowDialog returns null or false when the dialog is dismissed without confirming,
            // and nothing changes then.
            if (dialogResult == null || !dialogResult.Value)
                return;
            bool no_exception = true;
            foreach (CoolingProfile item in this.profiles) {
                // The comparison is exact and case-sensitive, and it uses the trimmed input.
                if (item.Name == dialog.GetInputText().Trim())
                {
                    no_exception = false;
                    break;
                }
            }
            // The name must be usable in a file name, since OK builds a file path from the names
            // of removed profiles.
            if (dialog.GetInputText().IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) {
                string message = DocumentManager.Catalog.Translate(StringDecoder.DecodeString(1390533281))
                    .Replace(StringDecoder.DecodeString(1390533301), StringDecoder.DecodeString3(1596659352) + dialog.GetInputText() + StringDecoder.DecryptString(428062961))
                    .Replace(StringDecoder.DecodeString4(978986857), this.invalidCharsText);
                System.Windows.MessageBox.Show(message, DocumentManager.Catalog.Translate(StringDecoder.DecryptString2(920047067)), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (dialog.GetInputText().Trim().Length == 0) {
                string message = DocumentManager.Catalog.Translate(StringDecoder.DecodeString2(417595460))
                    .Replace(StringDecoder.DecodeString2(417595463), StringDecoder.DecodeText(1401822840) + dialog.GetInputText() + StringDecoder.ResolveCachedString(1265196802));
                System.Windows.MessageBox.Show(message, DocumentManager.Catalog.Translate(StringDecoder.ResolveCachedString(1265196911)), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (no_exception)
            {
                CoolingProfile profile = new CoolingProfile();
                profile.Name = dialog.GetInputText().Trim();
                this.profiles.Add(profile);
                // Clearing the selection first leaves the new item as the only one selected.
                // Selecting it raises SelectionChanged, so the grid shows the new profile.
                this.itemsList.UnselectAll();
                this.AddListItem(profile).IsSelected = true;
                return;
            }
            System.Windows.MessageBox.Show(
                DocumentManager.Catalog.Translate(StringDecoder.DecodeString4(978986856)).Replace(StringDecoder.DecodeString4(978986827), StringDecoder.DecryptString(428062842) + dialog.GetInputText() + StringDecoder.DecryptString4(1188681623)),
                DocumentManager.Catalog.Translate(StringDecoder.DecryptString4(1188681622)), MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Asks for a name and adds a copy of the selected profile under it, with the same checks
        /// in the same order as add. When several items are selected, the loop leaves the last one
        /// in SelectedItems as the source. With none selected, a message is shown and nothing is
        /// added.
        /// </summary>
        private void OnDuplicateClick(object sender, 
                          RoutedEventArgs e) {
            var dialog = new InputDialog2();
            dialog.SetPromptText(DocumentManager.Catalog.Translate(StringDecoder.DecodeString(1390533309)) + StringDecoder.DecodeString(1390533259));
            var dialogResult = dialog.ShowDialog();
            if (dialogResult == null || !dialogResult.Value)
                return;
            bool no_exception = true;
            foreach (CoolingProfile item in this.profiles) {
                if (item.Name == dialog.GetInputText().Trim())
                {
                    no_exception = false;
                    break;
                }
            }
            if (dialog.GetInputText().IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) {
                string message = DocumentManager.Catalog.Translate(StringDecoder.DecodeString4(978986863))
                    .Replace(StringDecoder.DecodeString4(978986827), StringDecoder.DecryptString(428062842) + dialog.GetInputText() + StringDecoder.DecryptString4(1188681623))
                    .Replace(StringDecoder.DecryptString2(920047066), this.invalidCharsText);
                System.Windows.MessageBox.Show(message, DocumentManager.Catalog.Translate(StringDecoder.DecodeString2(417595494)), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (dialog.GetInputText().Trim().Length == 0) {
                string message = DocumentManager.Catalog.Translate(StringDecoder.DecryptString3(871140199))
                    .Replace(StringDecoder.DecryptString3(871140200), StringDecoder.ResolveCachedString(1265197026) + dialog.GetInputText() + StringDecoder.DecodeString(1390533200));
                System.Windows.MessageBox.Show(message, DocumentManager.Catalog.Translate(StringDecoder.DecodeString(1390533250)), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (!no_exception)
            {
                System.Windows.MessageBox.Show(
                    DocumentManager.Catalog.Translate(StringDecoder.DecodeString4(978986856)).Replace(StringDecoder.DecodeString4(978986827), StringDecoder.DecryptString(428062842) + dialog.GetInputText() + StringDecoder.DecryptString4(1188681623)),
                    DocumentManager.Catalog.Translate(StringDecoder.DecryptString4(1188681622)), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            CoolingProfile source = null;
            foreach (object item in this.itemsList.SelectedItems)
            {
                ListBoxItem listItem = (ListBoxItem)item;
                source = (CoolingProfile)listItem.Tag;
            }
            if (source != null)
            {
                // The new profile gets the trimmed name and is added to the store before CopyFrom
                // copies the source into it.
                CoolingProfile copiedProfile = new CoolingProfile();
                copiedProfile.Name = dialog.GetInputText().Trim();
                this.profiles.Add(copiedProfile);
                copiedProfile.CopyFrom(source);
                this.itemsList.UnselectAll();
                this.AddListItem(copiedProfile).IsSelected = true;
                return;
            }
            System.Windows.MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.DecodeString4(978986862)), DocumentManager.Catalog.Translate(StringDecoder.DecryptString(428062837)), MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// SelectedItems is copied first because removing items from the list changes that
        /// collection, which would otherwise be modified while it is enumerated. Each profile's
        /// name is recorded in removedNames, the profile is invalidated, and it is removed from
        /// both the store and the list, which keeps their orders aligned.
        /// </summary>
        private void OnDeleteClick(object sender, 
                          RoutedEventArgs e) {
            List<ListBoxItem> selected = new List<ListBoxItem>();
            foreach (object objitem in this.itemsList.SelectedItems)
            {
                selected.Add((ListBoxItem)objitem);
            }
            foreach (ListBoxItem item in selected)
            {
                CoolingProfile profile = (CoolingProfile)item.Tag;
                this.removedNames.Add(profile.Name);
                profile.Invalidate();
                this.profiles.Remove(profile);
                this.itemsList.Items.Remove(item);
            }
        }

        /// <summary>
        /// Renames the first selected profile. The clash scan skips the profile itself, so
        /// confirming the unchanged name, or that name with spaces around it, is accepted.
        /// </summary>
        private void OnRenameClick(object sender, 
                          RoutedEventArgs e) {
            ListBoxItem item = null;
            foreach (object objitem in this.itemsList.SelectedItems)
            {
                item = (ListBoxItem)objitem;
                break;
            }
            if (item == null)
                return;

            CoolingProfile profile = (CoolingProfile)item.Tag;
            var dialog = new InputDialog2();
            dialog.SetPromptText(DocumentManager.Catalog.Translate(StringDecoder.DecodeString4(978986855)) + StringDecoder.DecodeString4(978986941));
            dialog.SetInputText(profile.Name);
            var dialogResult = dialog.ShowDialog();
            if (dialogResult == null || !dialogResult.Value)
                return;
            bool no_exception = true;
            foreach (CoolingProfile tag_item in this.profiles)
            {
                if (tag_item == profile)
                    continue;
                if (tag_item.Name == dialog.GetInputText().Trim())
                {
                    no_exception = false;
                    break;
                }
            }
            if (dialog.GetInputText().IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                string message = DocumentManager.Catalog.Translate(StringDecoder.DecodeString3(1596659446))
                    .Replace(StringDecoder.DecodeString3(1596659404), StringDecoder.DecodeString(1390533164) + dialog.GetInputText() + StringDecoder.DecodeString4(978986826))
                    .Replace(StringDecoder.DecryptString(428062829), this.invalidCharsText);
                System.Windows.MessageBox.Show(message, DocumentManager.Catalog.Translate(StringDecoder.DecryptString4(1188681622)), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (dialog.GetInputText().Trim().Length == 0)
            {
                string message = DocumentManager.Catalog.Translate(StringDecoder.DecodeText(1401822871))
                    .Replace(StringDecoder.DecodeText(1401822902), StringDecoder.DecodeString2(417595433) + dialog.GetInputText() + StringDecoder.DecryptString3(871139977));
                System.Windows.MessageBox.Show(message, DocumentManager.Catalog.Translate(StringDecoder.DecryptString3(871139976)), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (no_exception)
            {
                // The old name is recorded before it changes. The item's Content still holds the
                // old name string, so it is set again by hand.
                this.removedNames.Add(profile.Name);
                profile.Name = dialog.GetInputText().Trim();
                item.Content = profile.Name;
            }
            else
            {
                System.Windows.MessageBox.Show(
                    DocumentManager.Catalog.Translate(StringDecoder.DecodeString(1390533280)).Replace(StringDecoder.DecodeString(1390533301), StringDecoder.DecodeString3(1596659352) + dialog.GetInputText() + StringDecoder.DecryptString(428062961)),
                    DocumentManager.Catalog.Translate(StringDecoder.DecryptString(428062837)), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        
        /// <summary>
        /// Moves the first selected item one place up in the list, and the profile at the same
        /// index one place up in the store. This stays correct only while the list and the store
        /// share one order. Removing the item drops its selection, so it is selected again after
        /// the insert.
        /// </summary>
        private void OnMoveUpClick(object sender, 
                          RoutedEventArgs e) {
            ListBoxItem selectedItem = null;
            foreach (object objitem in this.itemsList.SelectedItems) {
                selectedItem = (ListBoxItem)objitem;
                break;
            }
            if (selectedItem != null) {
                var index = this.itemsList.Items.IndexOf(selectedItem);
                if (index > 0) {
                    this.itemsList.Items.RemoveAt(index);
                    this.itemsList.Items.Insert(index - 1, selectedItem);
                    var profile = this.profiles[index];
                    this.profiles.RemoveAt(index);
                    this.profiles.Insert(index - 1, profile);
                    selectedItem.IsSelected = true;
                }
            }
        }

        private void OnMoveDownClick(object sender, 
                          RoutedEventArgs e) {
            ListBoxItem selectedItem = null;
            foreach (object objitem in this.itemsList.SelectedItems) {
                selectedItem = (ListBoxItem)objitem;
                break;
            }
            if (selectedItem != null) {
                var index = this.itemsList.Items.IndexOf(selectedItem);
                // The last index stays put: with three profiles, an item at index 2 does not move,
                // while one at index 1 goes to index 2.
                if (index < this.profiles.Count - 1) {
                    this.itemsList.Items.RemoveAt(index);
                    this.itemsList.Items.Insert(index + 1, selectedItem);
                    var profile = this.profiles[index];
                    this.profiles.RemoveAt(index);
                    this.profiles.Insert(index + 1, profile);
                    selectedItem.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Confirms the edits. For each operation whose holder name FindByKey resolves to a profile
        /// in the working store, one of two updates runs. If its ToolKey or PageName differs from
        /// the profile's DisplayName or GroupName, it gets the profile through ToolHolder.
        /// Otherwise CopyFrom takes the profile's values. The working store then becomes
        /// CacheStore.Instance.
        /// </summary>
        private void OnOkClick(object sender, 
                          RoutedEventArgs e) {
            // Setting DialogResult requires the window to have been opened with ShowDialog;
            // otherwise WPF throws InvalidOperationException.
            this.DialogResult = true;
            foreach (OperationList operation in this.entries)
            {
                var holder = operation.GetToolHolder();
                if (holder == null)
                    continue;
                CoolingProfile profile = this.profiles.FindByKey(holder.Name);
                if (profile == null)
                    continue;
                if (operation.ToolKey() != profile.DisplayName || operation.PageName() != profile.GroupName)
                {
                    operation.ToolHolder(profile);
                }
                else
                {
                    operation.CopyFrom(profile);
                }
            }
            CacheStore.Instance = this.profiles;
            // An original profile counts as deleted when no edited profile has its name, so a
            // renamed profile's old name is caught here too and its file is removed.
            List<CoolingProfile> deleted = new List<CoolingProfile>();
            foreach (CoolingProfile original in this.originalStore)
            {
                bool missing = true;
                foreach (CoolingProfile current in this.profiles)
                {
                    if (current.Name == original.Name)
                    {
                        missing = false;
                        break;
                    }
                }
                if (missing)
                {
                    deleted.Add(original);
                }
            }
            foreach (CoolingProfile removed in deleted)
            {
                // The path is the data directory, a fixed prefix, the profile name and a fixed
                // suffix, joined directly with no separator added.
                FileUtilities.DeleteQuietly(string.Concat(AppPaths.GetDataDirectory(), StringDecoder.ResolveCachedString(1265196908), removed.Name, StringDecoder.DecodeString4(978986861)));
            }
            this.Close();
        }

        /// <summary>
        /// Discards the working copy; the original store and CacheStore.Instance are left as they
        /// were.
        /// </summary>
        private void OnCancelClick(object sender, 
                          RoutedEventArgs e) {
            this.DialogResult = false;
            this.Close();
        }
        #endregion
    }
}
