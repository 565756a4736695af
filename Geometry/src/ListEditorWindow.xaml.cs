using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

namespace Geometry
{
    /// <summary>
    /// Interaction logic for ListEditorWindow.xaml
    /// </summary>
    public partial class ListEditorWindow : Window
    {
        private EntryCollection entries;

        private EntryCollection workingEntries;

        private IPathElement currentItem;

        /// <summary>
        /// Edits go to a copy of the passed collection; the caller's collection is only replaced on
        /// OK, so Cancel or closing the window leaves it as it was.
        /// </summary>
        public ListEditorWindow(EntryCollection entries)
        {
            InitializeComponent(); 
            Localizer.Creator.TranslationChanged += OnTranslationChanged;
            UpdateTexts();

            this.entries = entries;
            // The list box items are built from the copy, so every Tag points at a working object,
            // never at one of the caller's.
            this.workingEntries = entries.Copy();
            foreach (PrintSettings item in this.workingEntries)
            {
                AddListItem(item);
            }
        }

        /// <summary>
        /// Button captions follow the current language; the handler stays subscribed to the
        /// localizer for as long as the localizer holds it.
        /// </summary>
        private void OnTranslationChanged(object sender, EventArgs e)
        {
            UpdateTexts(); 
        }

        private void UpdateTexts()
        {
            this.OkButton.Content = Localizer.Creator.Translate("btnOk");
            this.CancelButton.Content = Localizer.Creator.Translate("btnCancel");
            this.AddButton.Content = Localizer.Creator.Translate("btnAdd");
            this.RemoveButton.Content = Localizer.Creator.Translate("btnRemove");
            this.DuplicateButton.Content = Localizer.Creator.Translate("btnCopy");
            this.RenameButton.Content = Localizer.Creator.Translate("btnRename");
        }

        /// <summary>
        /// When the item accepts the value, only the edited row is added again and the font
        /// families are reapplied. When it rejects the value, the whole view is rebuilt from the
        /// item so the editor shows its stored values again.
        /// </summary>
        private void OnValueChanged(object sender, EventArgs e)
        {
            // BeginUpdate and EndUpdate are paired on every path through this method, so nothing
            // may return between them.
            AppInfo.BeginUpdate(false); 
            ValueEditorBase editor = sender as ValueEditorBase;

            // The index is looked up from the editor control each time, so the row index and the
            // item's property index must stay in step.
            if (this.currentItem.TryUpdate(this.Editor.IndexOfItem(editor), editor.GetValue()))
            {
                this.AddRow(this.Editor.IndexOfItem(editor));

                if (this.currentItem.IsReady())
                {
                    for (int index = 0; index < this.currentItem.GetCount(); index++)
                    {
                        System.Windows.Media.FontFamily fontFamily = this.currentItem.GetFontFamily(index);
                        if (fontFamily != null)
                        {
                            this.Editor.SetItemFontFamily(index, fontFamily);
                        }
                    }
                }
            }
            else
            {
                this.Editor.RebuildRows(0);
                this.ShowItem(this.currentItem);
            }

            AppInfo.EndUpdate(false); 
        }

        private void OnItemSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With Extended selection, SelectedItem is the first selected entry. When nothing is
            // selected the editor is cleared through ShowItem(null).
            if (this.ItemListBox.SelectedItem != null)
            {
                this.ShowItem((PrintSettings)((ListBoxItem)this.ItemListBox.SelectedItem).Tag);
            }
            else
            {
                this.ShowItem(null);
            }
        }

        /// <summary>
        /// The view is rebuilt for the row count first, then one row is added per property, in
        /// index order. A null item passes -1 to RebuildRows to empty the view.
        /// </summary>
        private void ShowItem(IPathElement item)
        {
            this.currentItem = item;
            if (this.currentItem != null)
            {
                this.Editor.RebuildRows(this.currentItem.GetCount());

                int count = this.currentItem.GetCount();
                for (int index = 0; index < count; index++)
                {
                    this.AddRow(index);
                }
            }
            else
            {
                this.Editor.RebuildRows(-1);
            }

            this.Editor.RefreshAll();
        }

        /// <summary>
        /// The editor method chosen depends on the runtime type of the value. A null value adds no
        /// row, but the font step below still runs for that index.
        /// </summary>
        private void AddRow(int index)
        {
            AppInfo.BeginUpdate(false); 
            object value = this.currentItem.GetValue(index);
            string name = this.currentItem.GetName(index);
            // The caption is the translated property name followed by "cp" and the index, so for
            // index 3 it ends in "cp3".
            string caption = Localizer.Creator.Translate(name) + "cp" + index.ToString();
            if (value is bool)
            {
                this.Editor.AddNumberItem(caption, value, index);
            }
            else if (value is string)
            {
                this.Editor.AddBoolItem(caption, value, index);
            }
            else if (value is System.Windows.Media.Color)
            {
                this.Editor.AddDateItem(caption, value, index);
            }
            else if (value is Array)
            {
                this.Editor.AddLabelItem(caption, value, index);
            }
            else if (value is Point3D)
            {
                // The text after the last list separator of the point's string form is cut off, so
                // only the part before it is shown. The separator is ';' when the culture's decimal
                // separator is a comma, else ','.
                string text = value.ToString();
                char separator = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.StartsWith(",") ? ';' : ',';
                text = text.Remove(text.LastIndexOf(separator));
                this.Editor.AddBoolItem(caption, text, index);
            }
            else if (value != null)
            {
                this.Editor.AddBoolItem(caption, value.ToString(), index);
            }

            if (this.currentItem.IsReady())
            {
                System.Windows.Media.FontFamily fontFamily = this.currentItem.GetFontFamily(index);
                if (fontFamily != null)
                {
                    this.Editor.SetItemFontFamily(index, fontFamily);
                }
            }

            AppInfo.EndUpdate(false); 
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The 589, 597, 221 and 166 values are passed through as they stand.
            DragSlider.SetControlBrush(this.Editor, PropertyEditorWindow2.SelectBrush(this.ItemListBox, 589, 597), 221, 166);

            // Setting the selection raises OnItemSelectionChanged, which fills the editor with the
            // first entry.
            if (this.workingEntries.Count > 0)
            {
                this.ItemListBox.SelectedIndex = 0;
            }

            // Each stored value falls back to the current size or position when no stored value
            // exists. "window heigth" must stay spelled this way to match the key written in
            // OnClosing.
            this.Left = SettingsStore2.FieldAccessor.Get("window left", this.Left);
            this.Top = SettingsStore2.FieldAccessor.Get("window top", this.Top);
            this.Width = SettingsStore2.FieldAccessor.Get("window width", this.Width);
            this.Height = SettingsStore2.FieldAccessor.Get("window heigth", this.Height);
            // The column width is read from ActualWidth at load time. If the stored value is wider
            // than the window, it is reset to 300 so the editor pane does not vanish.
            this.LayoutGrid.ColumnDefinitions[0].Width = new GridLength(SettingsStore2.FieldAccessor.Get("grid column width", this.LayoutGrid.ColumnDefinitions[0].ActualWidth));

            GridLength columnWidth = this.LayoutGrid.ColumnDefinitions[0].Width;
            if (columnWidth.Value > this.Width)
            {
                this.LayoutGrid.ColumnDefinitions[0].Width = new GridLength(300);
            }

            this.Editor.ViewWidth = SettingsStore2.FieldAccessor.Get("PropertyWidth", this.Editor.ViewWidth);

            // When the list is empty, the Add dialog opens straight away so there is always at
            // least one set to edit.
            if (this.workingEntries.Count == 0)
            {
                this.OnAddClick(null, null);
            }
        }

        /// <summary>
        /// The keys here must match those read in OnLoaded. They are written on every close,
        /// whether the dialog ended with OK or Cancel.
        /// </summary>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SettingsStore2.FieldAccessor.Set("window left", this.Left);
            SettingsStore2.FieldAccessor.Set("window top", this.Top);
            SettingsStore2.FieldAccessor.Set("window width", this.Width);
            SettingsStore2.FieldAccessor.Set("window heigth", this.Height);
            SettingsStore2.FieldAccessor.Set("grid column width", this.LayoutGrid.ColumnDefinitions[0].ActualWidth);

            SettingsStore2.FieldAccessor.Set("PropertyWidth", this.Editor.ViewWidth);
        }

        /// <summary>
        /// The ListBoxItem carries the settings object in Tag. Every handler that casts Tag to
        /// PrintSettings depends on this.
        /// </summary>
        private ListBoxItem AddListItem(PrintSettings settings)
        {
            ListBoxItem item = new ListBoxItem();
            item.Content = settings.Title;
            item.Tag = settings;

            this.ItemListBox.Items.Add(item);
            
            return item;
        }

        private void OnAddClick(object sender, RoutedEventArgs e)
        {
            InputDialog dialog = new InputDialog();
            dialog.SetCaption(Localizer.Creator.Translate("strInputCopyname") + ":");

            // The suggested name starts at count + 1. If that name is taken, the suggestion
            // switches to the "groupCopyNr" prefix and counts up until FindByName finds no match.
            int number = this.workingEntries.Count + 1;
            string name = Localizer.Creator.Translate("groupNr") + " " + number.ToString();

            while (this.workingEntries.FindByName(name) != null)
            {
                number = number + 1;
                name = Localizer.Creator.Translate("groupCopyNr") + " " + number.ToString();
            }

            dialog.SetValue(name);

            if (dialog.ShowDialog() == true)
            {
                PrintSettings settings = null;
                bool isUnique = true;
                // The uniqueness check compares the trimmed input, the form the title is stored in.
                foreach (PrintSettings item in this.workingEntries)
                {
                    if (item.Title == dialog.GetValue().Trim())
                    {
                        isUnique = false;
                        break;
                    }
                }

                // The empty-name check runs after the uniqueness scan but before it is used, so a
                // blank name always gets the invalid-name message.
                if (dialog.GetValue().Trim().Length == 0)
                {
                    MessageBox.Show(Localizer.Creator.Translate("strInvalidName") + ": " + ("\"" + dialog.GetValue() + "\""),
                        Localizer.Creator.Translate("strTitleError"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (isUnique)
                {
                    settings = new PrintSettings();
                    settings.Title = dialog.GetValue().Trim();

                    this.workingEntries.Add(settings);
                    this.ItemListBox.UnselectAll();
                    
                    this.AddListItem(settings).IsSelected = true;
                }
                else
                {
                    MessageBox.Show(Localizer.Creator.Translate("strConfigNameExists").Replace("%NAME%", "groupNew" + dialog.GetValue() + "\""), 
                        Localizer.Creator.Translate("strTitleError"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void OnDuplicateClick(object sender, RoutedEventArgs e)
        {
            InputDialog dialog = new InputDialog();
            dialog.SetCaption(Localizer.Creator.Translate("strInputRenametname") + ":");

            int number = this.workingEntries.Count + 1;
            string name = Localizer.Creator.Translate("groupNr") + " " + number.ToString();

            while (this.workingEntries.FindByName(name) != null)
            {
                number = number + 1;
                name = Localizer.Creator.Translate("groupCopyNr") + " " + number.ToString();
            }

            dialog.SetValue(name);

            if (dialog.ShowDialog() == true)
            {
                PrintSettings settings = null;
                bool isUnique = true;
                foreach (PrintSettings item in this.workingEntries)
                {
                    if (item.Title == dialog.GetValue().Trim())
                    {
                        isUnique = false;
                        break;
                    }
                }

                if (dialog.GetValue().Trim().Length == 0)
                {
                    MessageBox.Show(Localizer.Creator.Translate("strInvalidName") + ": " + ("\"" + dialog.GetValue() + "\""),
                        Localizer.Creator.Translate("strTitleError"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (isUnique)
                {
                    PrintSettings source = null;
                    // With several entries selected, the last one in SelectedItems becomes the
                    // source.
                    foreach (ListBoxItem selected in this.ItemListBox.SelectedItems)
                    {
                        source = (PrintSettings)selected.Tag;
                    }

                    if (source != null)
                    {
                        settings = new PrintSettings();
                        settings.Title = dialog.GetValue().Trim();
                        // The new set is added to the working list before CopyFrom runs. The title
                        // is set first, so CopyFrom's effect on Title decides the final name.
                        this.workingEntries.Add(settings);
                        settings.CopyFrom(source);

                        this.ItemListBox.UnselectAll();
                        this.AddListItem(settings).IsSelected = true;
                    }
                    else
                    {
                        MessageBox.Show(Localizer.Creator.Translate("errLine7"), 
                            Localizer.Creator.Translate("strTitleError"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    MessageBox.Show(Localizer.Creator.Translate("strConfigNameExists").Replace("%NAME%", "groupNew" + dialog.GetValue() + "\""), 
                        Localizer.Creator.Translate("strTitleError"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void OnRenameClick(object sender, RoutedEventArgs e)
        {
            ListBoxItem selectedItem = null;
            foreach (ListBoxItem item in this.ItemListBox.SelectedItems)
            {
                selectedItem = item;
            }

            if (selectedItem != null)
            {
                PrintSettings settings = (PrintSettings)selectedItem.Tag;

                InputDialog dialog = new InputDialog();
                dialog.SetCaption(Localizer.Creator.Translate("strInputNameLine2") + ":");

                dialog.SetValue(settings.Title);
                if (dialog.ShowDialog() == true)
                {
                    bool isUnique = true;
                    foreach (PrintSettings item in this.workingEntries)
                    {
                        // The set being renamed is skipped, so keeping the current name counts as
                        // unique.
                        if (item != settings && item.Title == dialog.GetValue().Trim())
                        {
                            isUnique = false;
                            break;
                        }
                    }

                    if (dialog.GetValue().Trim().Length == 0)
                    {
                        MessageBox.Show(Localizer.Creator.Translate("strInvalidName") + ": " + ("\"" + dialog.GetValue() + "\""),
                            Localizer.Creator.Translate("strTitleError"), MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    if (isUnique)
                    {
                        settings.Title = dialog.GetValue().Trim();
                        selectedItem.Content = settings.Title;
                    }
                    else
                    {
                        MessageBox.Show(Localizer.Creator.Translate("strConfigNameExists").Replace("%NAME%", "strInputLine" + dialog.GetValue() + "\""),
                                           Localizer.Creator.Translate("errLine8"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            // The selection is copied first, because removing items from the list box changes
            // SelectedItems while it is being enumerated.
            List<ListBoxItem> selectedItems = new List<ListBoxItem>();
            foreach (ListBoxItem item in this.ItemListBox.SelectedItems)
            {
                selectedItems.Add(item);
            }

            foreach (ListBoxItem item in selectedItems)
            {
                PrintSettings settings = (PrintSettings)item.Tag;
                this.workingEntries.Remove(settings);
                this.ItemListBox.Items.Remove(item);
            }
        }

        private void OnMoveUpClick(object sender, RoutedEventArgs e)
        {
            ListBoxItem selectedItem = null;
            foreach (ListBoxItem item in this.ItemListBox.SelectedItems)
            {
                selectedItem = item;
            }

            if (selectedItem != null)
            {
                // The list box index is used to index workingEntries, so both collections must
                // always hold the sets in the same order.
                int index = this.ItemListBox.Items.IndexOf(selectedItem);
                if (index > 0)
                {
                    // Removing the item drops its selection, so it is selected again after the
                    // move.
                    this.ItemListBox.Items.RemoveAt(index);
                    this.ItemListBox.Items.Insert(index - 1, selectedItem);

                    PrintSettings settings = this.workingEntries[index];

                    this.workingEntries.RemoveAt(index);
                    this.workingEntries.Insert(index - 1, settings);

                    selectedItem.IsSelected = true;
                }
            }
        }

        private void OnMoveDownClick(object sender, RoutedEventArgs e)
        {
            ListBoxItem selectedItem = null;
            foreach (ListBoxItem item in this.ItemListBox.SelectedItems)
            {
                selectedItem = item;
            }

            if (selectedItem != null)
            {
                int index = this.ItemListBox.Items.IndexOf(selectedItem);
                // The bound is taken from workingEntries.Count, which stays equal to the list box
                // item count.
                if (index < this.workingEntries.Count - 1)
                {
                    this.ItemListBox.Items.RemoveAt(index);
                    this.ItemListBox.Items.Insert(index + 1, selectedItem);

                    PrintSettings settings = this.workingEntries[index];

                    this.workingEntries.RemoveAt(index);
                    this.workingEntries.Insert(index + 1, settings);

                    selectedItem.IsSelected = true;
                }
            }
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it once this handler returns. The
            // entries are copied before that, and the explicit Close call follows.
            this.DialogResult = true;

            // The caller's collection receives the working objects themselves, and each one is
            // refreshed after the swap.
            this.entries.Clear();
            this.entries.AddRange(this.workingEntries);
            
            foreach (PrintSettings item in this.entries)
            {
                item.Refresh();
            }

            this.Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        internal static IInputElement GetFocusedElement(int unused1, int unused2)
        {
            return Keyboard.FocusedElement;
        }

        internal static float AbsoluteValue(float value, int unused1, int unused2)
        {
            return Math.Abs(value);
        }

        internal static void ApplyTheme(string theme, int unused1, int unused2)
        {
            AvalonDock.ThemeFactory.ChangeTheme(theme);
        }

        internal static void SetOpacity(UIElement element, double opacity, int unused1, int unused2)
        {
            element.Opacity = opacity;
        }

        internal static object GetSelectedTreeItem(TreeView treeView, int unused1, int unused2)
        {
            return treeView.SelectedItem;
        }

        internal static IHighlightingDefinition LoadHighlighting(XshdSyntaxDefinition definition, IHighlightingDefinitionReferenceResolver resolver, int unused1, int unused2)
        {
            return HighlightingLoader.Load(definition, resolver);
        }
    }
}
