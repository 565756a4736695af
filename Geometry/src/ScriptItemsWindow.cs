/*
 * Lets the user add, duplicate, rename, remove, reorder and edit pages on a cloned copy, then
 * commit the copy back to the caller's collection. The constructor clones the given pages into
 * working and fills ItemList with one ListBoxItem per page, tagged with that page. Because add,
 * remove and the moves change both lists the same way, list positions and working positions stay
 * aligned. Selecting an entry calls ShowItem, which fills PropertyGrid field by field through
 * ShowField, and editor changes return through OnValueChanged. OK merges working into the original
 * by title and deletes script files for recorded titles; Cancel discards the clone.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Media3D;

    public partial class ScriptItemsWindow : System.Windows.Window
    {
        /// <summary>
        /// The caller's collection; only OnOkClick changes it, so cancelling leaves it as it was
        /// passed in.
        /// </summary>
        private PageCollection original;
        /// <summary>
        /// Clone of original that every add, remove, rename, move and field edit acts on until OK
        /// is pressed.
        /// </summary>
        private PageCollection working;
        /// <summary>
        /// Item whose fields PropertyGrid currently shows; null when no list entry is selected.
        /// </summary>
        private ItemNode currentItem;
        
        private ItemCollection3 collection;
        
        /// <summary>
        /// Titles whose script files OnOkClick deletes: titles of removed pages and the titles
        /// pages had before a rename. The same title can be recorded more than once.
        /// </summary>
        private List<string> removedNames;
        
        public ScriptItemsWindow(PageCollection pages, ItemCollection3 collection)
        {
            // Texts are applied right after the language-changed handler is registered, so the
            // buttons are labelled at once and again on every later language switch.
            this.InitializeComponent();
            Localizer.ResourceLookup.AddLanguageChanged(this.OnLanguageChanged);
            this.ApplyTexts();
            this.original = pages;
            // Edits go to this clone, which is why OnOkClick must match pages back to original by
            // title rather than by reference.
            this.working = pages.CloneAll();
            this.collection = collection;
            this.removedNames = new List<string>();
            // Adding the entries in working order sets up the index alignment that OnMoveUpClick
            // and OnMoveDownClick depend on.
            foreach (CameraState page in this.working)
                this.AddListItem(page);
        }
        
        private void OnLanguageChanged(object sender, EventArgs e)
        {
            this.ApplyTexts();
        }
        
        private void ApplyTexts()
        {
            // Each label is a decoded key passed through the translator, so the captions follow
            // the current language.
            this.RenameButton.Content = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866818));
            this.EditButton.Content = Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513616));
            this.AddButton.Content = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591256));
            this.RemoveButton.Content = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973920));
            this.OkButton.Content = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866868));
            this.CancelButton.Content = Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597427));
        }
        
        private void OnValueChanged(object sender, EventArgs e)
        {
            // The update bracket opened here is closed at the end of the method on both branches.
            AppPaths.BeginUpdate(false);
            EditorBase editor = sender as EditorBase;
            // The editor's row index in the grid is the field index, because ShowField adds each
            // row with its field index.
            bool changed = this.currentItem.TrySetField(this.PropertyGrid.IndexOfItem(editor), editor.GetValue());
            if (changed)
            {
                // On an accepted value, only the changed row is redrawn from the item's stored
                // value.
                this.ShowField(this.PropertyGrid.IndexOfItem(editor));
                // For locked items the per-field font families are applied again to every row, not
                // only to the changed one.
                if (this.currentItem.IsLocked())
                {
                    for (int i = 0; i < this.currentItem.GetFieldCount(); i++)
                    {
                        System.Windows.Media.FontFamily fontFamily = this.currentItem.GetFontFamily(i);
                        if (fontFamily != null)
                        {
                            this.PropertyGrid.SetItemFontFamily(i, fontFamily);
                        }
                    }
                }
            }
            else
            {
                // When the value is rejected, the grid is cleared and rebuilt from the item, so
                // the editor shows the stored value again rather than the rejected input.
                this.PropertyGrid.RemoveFrom(-1);
                this.ShowItem(this.currentItem);
            }
            AppPaths.EndUpdate(false);
        }
        
        private void OnItemSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.ItemList.SelectedItem == null)
            {
                this.ShowItem(null);
            }
            else
            {
                // Each list entry's Tag holds its page, set in AddListItem.
                CameraState page = (CameraState)((ListBoxItem)this.ItemList.SelectedItem).Tag;
                this.ShowItem(page);
            }
        }
        
        private void ShowItem(ItemNode item)
        {
            this.currentItem = item;
            if (this.currentItem == null)
            {
                // With no item selected, RemoveFrom gets -1; otherwise it gets the item's field
                // count, and the fields are then re-added by index.
                this.PropertyGrid.RemoveFrom(-1);
            }
            else
            {
                this.PropertyGrid.RemoveFrom(this.currentItem.GetFieldCount());
                int count = this.currentItem.GetFieldCount();
                for (int i = 0; i < count; i++)
                {
                    this.ShowField(i);
                }
            }
            // The layout is refreshed once, after all rows are added, rather than once per field.
            this.PropertyGrid.RefreshLayout();
        }
        
        private void ShowField(int index)
        {
            AppPaths.BeginUpdate(false);
            object value = this.currentItem.GetField(index);
            string name = this.currentItem.GetFieldName(index);
            // The translated field name has a placeholder swapped for the field's index, so
            // repeated field names get distinct labels.
            string label = Localizer.ResourceLookup.Translate(name).Replace(StringDecoder.DecryptString(65597391), index.ToString());
            if (value == null)
            {
                // A null value shows a fixed decoded text instead of an editor for the value.
                this.PropertyGrid.AddProperty(label, StringDecoder.Decode(1825513560), index);
            }
            else if (value is bool)
            {
                this.PropertyGrid.AddTextProperty(label, value, index);
            }
            else if (value is string)
            {
                this.PropertyGrid.AddChoiceProperty(label, value, index);
            }
            else if (value is System.Windows.Media.Color)
            {
                this.PropertyGrid.AddNumberProperty(label, value, index);
            }
            else if (value is Array)
            {
                this.PropertyGrid.AddGroupProperty(label, value, index);
            }
            else if (value is Point3D)
            {
                // The text after the last separator is cut off, so only the first two coordinates
                // are shown, e.g. "1,2,3" becomes "1,2". The separator is a semicolon where the
                // decimal separator is a comma.
                string text = value.ToString();
                text = text.Remove(text.LastIndexOf(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.StartsWith(",") ? ';' : ','));
                this.PropertyGrid.AddChoiceProperty(label, text, index);
            }
            else
            {
                this.PropertyGrid.AddChoiceProperty(label, value.ToString(), index);
            }
            // Font families are applied only for locked items, and only for fields that return
            // one.
            if (this.currentItem.IsLocked())
            {
                System.Windows.Media.FontFamily fontFamily = this.currentItem.GetFontFamily(index);
                if (fontFamily != null)
                {
                    this.PropertyGrid.SetItemFontFamily(index, fontFamily);
                }
            }
            AppPaths.EndUpdate(false);
        }
        
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.PropertyGrid.Background = this.ItemList.Background;
            // Selecting the first entry when there is one raises OnItemSelectionChanged, so the
            // grid opens filled.
            if (this.working.Count > 0)
            {
                this.ItemList.SelectedIndex = 0;
            }
            // Each stored value is read with the current value as fallback, so a first run keeps
            // the XAML geometry.
            this.Left = FontFactory.Api.GetDouble(StringDecoder.ResolveString2(2082973896), this.Left);
            this.Top = FontFactory.Api.GetDouble(StringDecoder.DecodeString3(1419167407), this.Top);
            this.Width = FontFactory.Api.GetDouble(StringDecoder.DecodeString(1266591280), this.Width);
            this.Height = FontFactory.Api.GetDouble(StringDecoder.DecodeString5(1122166665), this.Height);
            // The first column falls back to 220; a stored width wider than the window is replaced
            // by 300, e.g. 900 stored with an 800-wide window gives 300.
            this.LayoutGrid.ColumnDefinitions[0].Width = new GridLength(FontFactory.Api.GetDouble(StringDecoder.DecodeString(1266591295), 220));
            if (this.LayoutGrid.ColumnDefinitions[0].Width.Value > this.Width) 
            {
                this.LayoutGrid.ColumnDefinitions[0].Width = new GridLength(300);
            }
            // The property grid's split position falls back to 185.
            this.PropertyGrid.ColumnSplit = FontFactory.Api.GetDouble(StringDecoder.DecryptString(65597399), 185);
        }
        
        private void OnClosing(object sender, CancelEventArgs e)
        {
            FontFactory.Api.SetValue(StringDecoder.ResolveString(1296866844), this.Left);
            FontFactory.Api.SetValue(StringDecoder.DecryptString(65597396), this.Top);
            FontFactory.Api.SetValue(StringDecoder.DecodeString(1266591280), this.Width);
            FontFactory.Api.SetValue(StringDecoder.ResolveString2(2082973903), this.Height);
            // ActualWidth is stored because it is the rendered width of the first column.
            FontFactory.Api.SetValue(StringDecoder.Decode(1825513658), this.LayoutGrid.ColumnDefinitions[0].ActualWidth);
            FontFactory.Api.SetValue(StringDecoder.DecryptString(65597399), this.PropertyGrid.ColumnSplit);
        }
        
        /// <summary>
        /// Returns the new entry so callers can select it right after adding.
        /// </summary>
        private ListBoxItem AddListItem(CameraState page)
        {
            ListBoxItem item = new ListBoxItem();
            item.Content = page.GetTitle();
            item.Tag = page;
            this.ItemList.Items.Add(item);
            return item;
        }
        
        private void OnAddClick(object sender, RoutedEventArgs e)
        {
            InputDialog2 dialog = new InputDialog2();
            // The prompt is a translated text followed by an untranslated decoded suffix.
            dialog.SetPromptText(Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166711)) + StringDecoder.DecodeString5(1122166699));
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                // Uniqueness is checked against the trimmed input, the same form the title is
                // stored in. The empty check comes after the
                // scan and rejects input that is only whitespace.
                bool unique = true;
                foreach (CameraState page in this.working)
                {
                    if (page.GetTitle() == dialog.GetInputText().Trim())
                    {
                        unique = false;
                        break;
                    }
                }
                if (dialog.GetInputText().Trim().Length == 0)
                {
                    // The message is a translated template with a placeholder replaced by the
                    // untrimmed input wrapped in two decoded strings.
                    MessageBox.Show(Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591271)).Replace(StringDecoder.DecodeString(1266591263), StringDecoder.DecodeString2(673209540) + dialog.GetInputText() + StringDecoder.ResolveString2(2082973736)), Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973925)), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                if (unique) 
                {
                    CameraState newPage = new CameraState();
                    newPage.SetTitle(dialog.GetInputText().Trim());
                    // The page is appended to working and to ItemList in the same order, which
                    // keeps their positions aligned.
                    this.working.Add(newPage);
                    // Clearing the selection first leaves only the new entry selected, and
                    // selecting it shows its fields in the grid.
                    this.ItemList.UnselectAll();
                    this.AddListItem(newPage).IsSelected = true;
                }
                else 
                {
                    MessageBox.Show(Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597397)).Replace(StringDecoder.DecryptString(65597394), StringDecoder.ResolveString3(1195819721) + dialog.GetInputText() + StringDecoder.DecodeString(1266591322)), Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591294)), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }
        
        private void OnDuplicateClick(object sender, RoutedEventArgs e)
        {
            InputDialog2 dialog = new InputDialog2();
            dialog.SetPromptText(Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866816)) + StringDecoder.ResolveString(1296866926));
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                // Same title check as OnAddClick: the trimmed input is compared with every title
                // in working, and empty input is rejected after the scan.
                bool unique = true;
                foreach (CameraState page in this.working)
                {
                    if (page.GetTitle() == dialog.GetInputText().Trim())
                    {
                        unique = false;
                        break;
                    }
                }
                if (dialog.GetInputText().Trim().Length == 0)
                {
                    MessageBox.Show(Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877433965)).Replace(StringDecoder.DecodeString4(877433964), StringDecoder.ResolveString2(2082973739) + dialog.GetInputText() + StringDecoder.DecodeString5(1122166753)), Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166666)), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                if (unique) 
                {
                    CameraState source = null;
                    // When several entries are selected, the loop leaves the last one in
                    // SelectedItems as the source.
                    foreach (ListBoxItem item in this.ItemList.SelectedItems)
                    {
                        source = (CameraState)item.Tag;
                    }
                    if (source != null) 
                    {
                        // The copy gets the new title before CopyFrom copies the source's state
                        // into it.
                        CameraState copy = new CameraState();
                        copy.SetTitle(dialog.GetInputText().Trim());
                        this.working.Add(copy);
                        copy.CopyFrom(source);
                        this.ItemList.UnselectAll();
                        this.AddListItem(copy).IsSelected = true;
                    }
                    else 
                    {
                        // A unique, non-empty name with nothing selected creates no page and shows
                        // an error.
                        MessageBox.Show(Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597395)), Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819675)), MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                else 
                {
                    MessageBox.Show(Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597397)).Replace(StringDecoder.DecryptString(65597394), StringDecoder.ResolveString3(1195819721) + dialog.GetInputText() + StringDecoder.DecodeString(1266591322)), Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591294)), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }
        
        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            // The selection is copied first because removing items from ItemList changes
            // SelectedItems while it is being enumerated.
            List<ListBoxItem> selected = new List<ListBoxItem>();
            foreach (ListBoxItem item in this.ItemList.SelectedItems)
            {
                selected.Add(item);
            }
            foreach (ListBoxItem item in selected)
            {
                CameraState page = (CameraState)item.Tag;
                // Recording the title makes OnOkClick delete the page's script file; nothing is
                // deleted until OK.
                this.removedNames.Add(page.GetTitle());
                page.Refresh();
                // The page leaves working and ItemList together, which keeps their positions
                // aligned.
                this.working.Remove(page);
                this.ItemList.Items.Remove(item);
            }
        }
        
        private void OnRenameClick(object sender, RoutedEventArgs e)
        {
            ListBoxItem selectedItem = null;
            // As in the other handlers, only the last selected entry is used.
            foreach (ListBoxItem item in this.ItemList.SelectedItems)
            {
                selectedItem = item;
            }
            if (selectedItem != null) 
            {
                CameraState page = (CameraState)selectedItem.Tag;
                InputDialog2 dialog = new InputDialog2();
                dialog.SetPromptText(Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819698)) + StringDecoder.ResolveString3(1195819629));
                dialog.SetInputText(page.GetTitle());
                bool? result = dialog.ShowDialog();
                if (result == true)
                {
                    bool unique = true;
                    foreach (CameraState other in this.working)
                    {
                        // The page being renamed is skipped, so keeping its own title, or the same
                        // title with extra spaces, counts as unique.
                        if (other == page)
                        {
                            continue;
                        }
                        if (other.GetTitle() == dialog.GetInputText().Trim())
                        {
                            unique = false;
                            break;
                        }
                    }
                    if (dialog.GetInputText().Trim().Length == 0)
                    {
                        MessageBox.Show(Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167378)).Replace(StringDecoder.DecodeString3(1419167367), StringDecoder.ResolveString(1296866912) + dialog.GetInputText() + StringDecoder.ResolveString3(1195819729)), Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819675)), MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                    if (unique) 
                    {
                        // The title before the rename is recorded so OnOkClick deletes the file
                        // stored under it.
                        this.removedNames.Add(page.GetTitle());
                        page.SetTitle(dialog.GetInputText().Trim());
                        // The entry shows the trimmed title that was stored, not the raw input.
                        selectedItem.Content = page.GetTitle();
                    }
                    else 
                    {
                        MessageBox.Show(Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209420)).Replace(StringDecoder.DecodeString2(673209455), StringDecoder.DecodeString(1266591420) + dialog.GetInputText() + StringDecoder.DecodeString4(877434070)), Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877433857)), MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
        }
        
        private void OnMoveUpClick(object sender, RoutedEventArgs e)
        {
            ListBoxItem selectedItem = null;
            foreach (ListBoxItem item in this.ItemList.SelectedItems)
            {
                selectedItem = item;
            }
            if (selectedItem != null) 
            {
                // ItemList and working share positions, so the index found in the list also
                // addresses the page in working.
                int index = this.ItemList.Items.IndexOf(selectedItem);
                if (index > 0)
                {
                    this.ItemList.Items.RemoveAt(index);
                    // Removing and reinserting the entry drops its selection, so it is selected
                    // again after working is updated in the same way.
                    this.ItemList.Items.Insert(index - 1, selectedItem);
                    CameraState page = this.working[index];
                    this.working.RemoveAt(index);
                    this.working.Insert(index - 1, page);
                    selectedItem.IsSelected = true;
                }
            }
        }
        
        private void OnMoveDownClick(object sender, RoutedEventArgs e)
        {
            ListBoxItem selectedItem = null;
            foreach (ListBoxItem item in this.ItemList.SelectedItems)
            {
                selectedItem = item;
            }
            if (selectedItem != null) 
            {
                int index = this.ItemList.Items.IndexOf(selectedItem);
                // working.Count stands in for the list count; both are equal while their positions
                // stay aligned.
                if (index < this.working.Count - 1)
                {
                    this.ItemList.Items.RemoveAt(index);
                    this.ItemList.Items.Insert(index + 1, selectedItem);
                    CameraState page = this.working[index];
                    this.working.RemoveAt(index);
                    this.working.Insert(index + 1, page);
                    selectedItem.IsSelected = true;
                }
            }
        }
        
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            // First pass: original pages whose title no longer appears in working are collected
            // and removed.
            PageCollection removed = new PageCollection();
            for (int i = 0; i < this.original.Count; i++) 
            {
                if (this.working.FindByName(this.original[i].GetTitle()) == null)
                {
                    removed.Add(this.original[i]);
                    // The index steps back after RemoveAt so the element shifted into this slot is
                    // checked; for [A,B,C] with B gone, C is checked at index 1 next.
                    this.original.RemoveAt(i--);
                }
            }
            foreach (CameraState page in removed)
            {
                page.Refresh();
            }
            // Second pass: pages added in working are appended to original by reference, and
            // surviving pages get the edited state copied into the original object, so references
            // the caller holds stay valid.
            for (int i = 0; i < this.working.Count; i++) 
            {
                CameraState existing = this.original.FindByName(this.working[i].GetTitle());
                if (existing == null)
                {
                    this.original.Add(this.working[i]);
                }
                else
                {
                    existing.CopyFrom(this.working[i]);
                }
            }
            // Each recorded title becomes a file name by replacing every invalid file-name
            // character and every space with '_', e.g. "a/b c" becomes "a_b_c", placed between
            // decoded prefix and suffix strings under the script folder.
            foreach (string name in this.removedNames)
            {
                string fileName = name;
                if (fileName == null)
                {
                    continue;
                }
                foreach (char invalidChar in Path.GetInvalidFileNameChars())
                {
                    fileName = fileName.Replace(invalidChar, '_');
                }
                fileName = fileName.Replace(' ', '_');
                FileHelper.DeleteFile(AppPaths.GetScriptFolder() + StringDecoder.DecodeString(1266591293) + fileName + StringDecoder.DecodeString5(1122166667));
            }
            this.Close();
        }
        
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to false reports a cancel to the caller; original and the
            // script files are left unchanged.
            this.DialogResult = false;
            this.Close();
        }
    }
}
