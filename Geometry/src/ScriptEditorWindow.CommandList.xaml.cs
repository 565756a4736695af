/*
 * Provides a modal editor for a list of named script commands: a list box shows one item per
 * command, and a code editor edits the selected command's expression. The constructor copies the
 * caller's list into a working list and builds one list box item per entry, with each item's Tag
 * holding its command. Every button handler changes the list box items and the working list
 * together, so they stay in the same order and an index into one is valid for the other. OK
 * replaces the caller's list contents with the working list, and Cancel closes without touching
 * the caller's list. Window position, size and first column width are restored on load and saved
 * on closing through FontFactory.Api.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
    /// <summary>
    /// Interaction logic for ScriptEditorWindow.CommandList.xaml
    /// </summary>
    public partial class ScriptEditorWindow : System.Windows.Window
    {
        /// <summary>
        /// Caller's list; it is only written in Setting_Ok, when OK is pressed.
        /// </summary>
        private ItemList _pref;
        /// <summary>
        /// Working list whose order must match ScriptListBox.Items one to one, because the move
        /// buttons use a list box index on it.
        /// </summary>
        private ItemList _tabs;
        /// <summary>
        /// Built in code rather than markup and placed into EditorHost at the end of the
        /// constructor.
        /// </summary>
        private ICSharpCode.AvalonEdit.TextEditor EditCode;

        public ScriptEditorWindow(ItemList pref)
        {
            this.InitializeComponent();
            // Registering this handler lets the button captions follow later changes of the
            // resource texts, not only the texts at construction.
            Localizer.ResourceLookup.AddChangedHandler(new System.EventHandler(this.Resources_Changed));
            this.ApplyTexts();
            _pref = pref;
            // Adding, removing and reordering work on this copy, so the caller's list keeps its
            // contents until Setting_Ok copies them back.
            _tabs = pref.Duplicate();
            // Items are added unselected; the first selection happens in Settings_Loaded, after
            // EditCode exists, because TabList_SelectionChanged writes EditCode.Text.
            foreach (ScriptCommand g in _tabs)
            {
                this.AddTabItem(g);
            }
            this.EditCode = new ICSharpCode.AvalonEdit.TextEditor();
            this.EditCode.FontFamily = new System.Windows.Media.FontFamily("Consolas");
            this.EditCode.FontSize = 13d;
            this.EditCode.TextChanged += new System.EventHandler(this.EditCode_TextChanged);
            // The editor starts with SyntaxColorizer and no SyntaxHighlighting, which
            // EditCode_TextChanged treats as the plain mode.
            this.EditCode.TextArea.TextView.LineTransformers.Add(new SyntaxColorizer());
            this.EditCode.Options.EnableHyperlinks = false;
            this.EditCode.ShowLineNumbers = true;
            this.EditorHost.Child = this.EditCode;
        }

        private void Resources_Changed(object sender, EventArgs e)
        {
            this.ApplyTexts();
        }

        /// <summary>
        /// Looks up each button caption through Localizer by a resolved key; called once at
        /// construction and again on every resource change.
        /// </summary>
        private void ApplyTexts()
        {
            this.OkButton.Content = Localizer.ResourceLookup.GetText(StringDecoder.ResolveString(1296866868));
            this.CancelButton.Content = Localizer.ResourceLookup.GetText(StringDecoder.DecryptString(65597427));
            this.AddButton.Content = Localizer.ResourceLookup.GetText(StringDecoder.DecodeString(1266591256));
            this.RemoveButton.Content = Localizer.ResourceLookup.GetText(StringDecoder.ResolveString2(2082973920));
            this.RenameButton.Content = Localizer.ResourceLookup.GetText(StringDecoder.Decode(1825513616));
            this.EditButton.Content = Localizer.ResourceLookup.GetText(StringDecoder.ResolveString(1296866818));
        }

        private void EditName_TextChanged(object sender, TextChangedEventArgs e)
        {
            ScriptCommand tab = null;
            if (ScriptListBox.SelectedItem == null)
                return;
            // AddTabItem stores each command in its list item's Tag, so the selected item leads
            // straight to its command.
            tab = (ScriptCommand)((System.Windows.Controls.ListBoxItem)ScriptListBox.SelectedItem).Tag;
            if (sender != this.NameTextBox)
                return;
            // The name box writes into the entry's name, leaving its code text untouched.
            tab.Name = this.NameTextBox.Text;
        }

        /// <summary>
        /// Writes the editor text into the selected command and switches between two colouring
        /// modes depending on how the text begins.
        /// </summary>
        private void EditCode_TextChanged(object sender, EventArgs e)
        {
            ScriptCommand tab = null;
            if (ScriptListBox.SelectedItem == null)
                return;
            tab = (ScriptCommand)((System.Windows.Controls.ListBoxItem)ScriptListBox.SelectedItem).Tag;
            // Every keystroke writes the full editor text back, so the command's Expression always
            // matches the editor while it is selected.
            tab.Expression = (sender as ICSharpCode.AvalonEdit.TextEditor).Text;
            // Text starting with either of the two prefixes uses a built-in highlighting
            // definition; any other text uses SyntaxColorizer.
            if (tab.Expression.StartsWith(StringDecoder.DecodeString2(673209448)) || tab.Expression.StartsWith(StringDecoder.DecodeString3(1419167361)))
            {
                // Returning when the mode is already active keeps the transformers from being
                // cleared and the definition reloaded on every keystroke.
                if (this.EditCode.SyntaxHighlighting != null)
                    return;
                // Clear removes every line transformer, SyntaxColorizer included, so only the
                // highlighting definition colours the text.
                this.EditCode.TextArea.TextView.LineTransformers.Clear();
                this.EditCode.SyntaxHighlighting = ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance.GetDefinition(StringDecoder.DecodeString2(673209451));
            }
            else
            {
                // Without this guard each keystroke in plain mode would add another
                // SyntaxColorizer to the transformer list.
                if (this.EditCode.SyntaxHighlighting == null)
                    return;
                this.EditCode.TextArea.TextView.LineTransformers.Add(new SyntaxColorizer());
                this.EditCode.SyntaxHighlighting = null;
            }
        }

        /// <summary>
        /// Loads the selected command's expression into the editor; setting Text fires
        /// EditCode_TextChanged, which writes the same text back and picks the colouring mode for
        /// it.
        /// </summary>
        private void TabList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ScriptCommand tab = null;
            if (ScriptListBox.SelectedItem == null)
            {
                // With nothing selected, EditCode_TextChanged returns early, so this text is
                // written into no command.
                this.EditCode.Text = StringDecoder.DecryptString(65597238);
                return;
            }
            tab = (ScriptCommand)((System.Windows.Controls.ListBoxItem)ScriptListBox.SelectedItem).Tag;
            this.EditCode.Text = tab.Expression;
        }

        private void Settings_Loaded(object sender, RoutedEventArgs e)
        {
            // Copies the list box background so the name box matches it.
            this.NameTextBox.Background = this.ScriptListBox.Background;
            if (_tabs.Count > 0)
                this.ScriptListBox.SelectedIndex = 0;
            // Each stored value falls back to the window's current value when nothing has been
            // saved yet.
            this.Left = FontFactory.Api.GetDouble(StringDecoder.DecodeString2(673209450), this.Left);
            this.Top = FontFactory.Api.GetDouble(StringDecoder.Decode(1825513647), this.Top);
            this.Width = FontFactory.Api.GetDouble(StringDecoder.ResolveString3(1195819671), this.Width);
            this.Height = FontFactory.Api.GetDouble(StringDecoder.ResolveString2(2082973927), this.Height);
            this.RootGrid.ColumnDefinitions[0].Width = new GridLength(FontFactory.Api.GetDouble(StringDecoder.ResolveString3(1195819670), this.RootGrid.ColumnDefinitions[0].ActualWidth));
            // A saved column wider than the window is reset; e.g. a stored 900 in an 800 wide
            // window becomes 300.
            if (this.RootGrid.ColumnDefinitions[0].Width.Value > this.Width)
                this.RootGrid.ColumnDefinitions[0].Width = new GridLength(300d);
        }

        /// <summary>
        /// Stores the current geometry and the first column's actual width, which Settings_Loaded
        /// reads back next time.
        /// </summary>
        private void Settings_Closing(object sender, CancelEventArgs e)
        {
            FontFactory.Api.SetValue(StringDecoder.DecodeString5(1122166710), this.Left);
            FontFactory.Api.SetValue(StringDecoder.DecodeString3(1419167360), this.Top);
            FontFactory.Api.SetValue(StringDecoder.ResolveString3(1195819671), this.Width);
            FontFactory.Api.SetValue(StringDecoder.DecodeString2(673209445), this.Height);
            FontFactory.Api.SetValue(StringDecoder.DecodeString4(877433979), this.RootGrid.ColumnDefinitions[0].ActualWidth);
        }

        /// <summary>
        /// Appends one list box item; the caller must also place the command at the same position
        /// in _tabs to keep the two aligned.
        /// </summary>
        private System.Windows.Controls.ListBoxItem AddTabItem(ScriptCommand tab)
        {
            System.Windows.Controls.ListBoxItem itm = new System.Windows.Controls.ListBoxItem();
            // The item shows the command's Output and keeps the command itself in Tag for the
            // handlers.
            itm.Content = tab.Output;
            itm.Tag = tab;
            this.ScriptListBox.Items.Add(itm);
            return (itm);
        }

        /// <summary>
        /// Asks for a name, rejects empty or already used names, then appends an empty command and
        /// selects it.
        /// </summary>
        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            InputDialog2 dialog = new InputDialog2();
            dialog.SetPromptText(Localizer.ResourceLookup.GetText(StringDecoder.ResolveString2(2082973926)) + StringDecoder.ResolveString2(2082973707));
            if (dialog.ShowDialog() != true)
                return;
            bool valid = true;
            // The duplicate check compares the trimmed input, the form the name is stored in.
            foreach (ScriptCommand tab in this._tabs)
            {
                if (tab.Name == dialog.GetInputText().Trim())
                {
                    valid = false;
                    break;
                }
            }
            // The empty check runs after the duplicate loop but is reported first; input of only
            // spaces trims to nothing and is rejected here.
            if (dialog.GetInputText().Trim().Length == 0)
            {
                System.Windows.MessageBox.Show(Localizer.ResourceLookup.GetText(StringDecoder.ResolveString3(1195819673)).Replace(StringDecoder.ResolveString3(1195819672), StringDecoder.DecryptString(65597359) + dialog.GetInputText() + StringDecoder.DecodeString2(673209541)), Localizer.ResourceLookup.GetText(StringDecoder.DecodeString2(673209444)), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return;
            }
            if (!valid)
            {
                // The placeholder in the localized message is replaced by the raw input,
                // untrimmed, in single quotes.
                System.Windows.MessageBox.Show(Localizer.ResourceLookup.GetText(StringDecoder.DecodeString3(1419167363)).Replace("%1", "'" + dialog.GetInputText() + "'"), Localizer.ResourceLookup.GetText(StringDecoder.ResolveString3(1195819675)), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return;
            }
            ScriptCommand newTab = new ScriptCommand();
            newTab.Name = dialog.GetInputText().Trim();
            this._tabs.Add(newTab);
            // Clearing the selection first leaves only the new item selected, so SelectionChanged
            // loads the new command into the editor.
            this.ScriptListBox.UnselectAll();
            this.AddTabItem(newTab).IsSelected = true;
        }

        /// <summary>
        /// Validates a new name the same way as adding, then appends a copy of the selected command
        /// under that name and selects it.
        /// </summary>
        private void ButtonDuplicate_Click(object sender, RoutedEventArgs e)
        {
            ScriptCommand srcTab = null;
            InputDialog2 dialog = new InputDialog2();
            dialog.SetPromptText(Localizer.ResourceLookup.GetText(StringDecoder.DecodeString5(1122166711)) + StringDecoder.DecodeString5(1122166699));
            if (dialog.ShowDialog() != true)
                return;
            bool valid = true;
            foreach (ScriptCommand tab in this._tabs)
            {
                if (tab.Name == dialog.GetInputText().Trim())
                {
                    valid = false;
                    break;
                }
            }
            if (dialog.GetInputText().Trim().Length == 0)
            {
                System.Windows.MessageBox.Show(Localizer.ResourceLookup.GetText(StringDecoder.DecodeString(1266591271)).Replace(StringDecoder.DecodeString(1266591263), StringDecoder.DecodeString2(673209540) + dialog.GetInputText() + StringDecoder.ResolveString2(2082973736)), Localizer.ResourceLookup.GetText(StringDecoder.ResolveString2(2082973925)), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return;
            }
            if (!valid)
            {
                System.Windows.MessageBox.Show(Localizer.ResourceLookup.GetText(StringDecoder.DecodeString3(1419167363)).Replace("%1", "'" + dialog.GetInputText() + "'"), Localizer.ResourceLookup.GetText(StringDecoder.ResolveString3(1195819675)), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return;
            }
            // With several items selected, the last one enumerated becomes the source.
            foreach (ListBoxItem item in ScriptListBox.SelectedItems)
                srcTab = ((ScriptCommand)item.Tag);
            // The name is asked for before the selection is checked, so with nothing selected the
            // dialog runs and then this error is shown.
            if (srcTab == null)
            {
                System.Windows.MessageBox.Show(Localizer.ResourceLookup.GetText(StringDecoder.DecodeString3(1419167362)), Localizer.ResourceLookup.GetText(StringDecoder.ResolveString(1296866817)), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return;
            }
            ScriptCommand newTab = new ScriptCommand();
            this._tabs.Add(newTab);
            newTab.CopyFrom(srcTab);
            // The name is set after CopyFrom, so the trimmed input is the final name whatever
            // CopyFrom assigns.
            newTab.Name = dialog.GetInputText().Trim();
            this.ScriptListBox.UnselectAll();
            this.AddTabItem(newTab).IsSelected = true;
        }

        /// <summary>
        /// Renames the selected command, prefilling the dialog with its current name.
        /// </summary>
        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.ListBoxItem item = null;
            // With several items selected, the last one enumerated is renamed.
            foreach (System.Windows.Controls.ListBoxItem selected in ScriptListBox.SelectedItems)
                item = selected;
            if (item == null)
                return;
            ScriptCommand tab = (ScriptCommand)item.Tag;
            InputDialog2 dialog = new InputDialog2();
            dialog.SetPromptText(Localizer.ResourceLookup.GetText(StringDecoder.ResolveString(1296866816)) + StringDecoder.ResolveString(1296866926));
            dialog.SetInputText(tab.Name);
            if (dialog.ShowDialog() != true)
                return;
            bool valid = true;
            foreach (ScriptCommand other in this._tabs)
            {
                // Skipping the command itself lets the user confirm its unchanged name without a
                // duplicate error.
                if (other == tab)
                    continue;
                if (other.Name == dialog.GetInputText().Trim())
                {
                    valid = false;
                    break;
                }
            }
            if (dialog.GetInputText().Trim().Length == 0)
            {
                System.Windows.MessageBox.Show(Localizer.ResourceLookup.GetText(StringDecoder.Decode(1825513646)).Replace(StringDecoder.Decode(1825513623), StringDecoder.DecodeString5(1122166550) + dialog.GetInputText() + StringDecoder.ResolveString(1296867053)), Localizer.ResourceLookup.GetText(StringDecoder.ResolveString(1296866817)), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return;
            }
            if (!valid)
            {
                System.Windows.MessageBox.Show(Localizer.ResourceLookup.GetText(StringDecoder.DecodeString5(1122166704)).Replace(StringDecoder.DecodeString5(1122166705), StringDecoder.Decode(1825513678) + dialog.GetInputText() + StringDecoder.DecodeString3(1419167389)), Localizer.ResourceLookup.GetText(StringDecoder.DecodeString3(1419167388)), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return;
            }
            tab.Name = dialog.GetInputText().Trim();
            // The list item text is updated by hand, since Content was set once in AddTabItem.
            item.Content = tab.Name;
        }

        private void ButtonRemove_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied first because removing items from the list box changes
            // SelectedItems, which would break an enumeration over it.
            List<System.Windows.Controls.ListBoxItem> items = new List<System.Windows.Controls.ListBoxItem>();
            foreach (System.Windows.Controls.ListBoxItem item in ScriptListBox.SelectedItems)
                items.Add(item);
            foreach (System.Windows.Controls.ListBoxItem i in items)
            {
                ScriptCommand t = (ScriptCommand)i.Tag;
                // Removing the command from _tabs along with its item keeps the two lists aligned.
                this._tabs.Remove(t);
                this.ScriptListBox.Items.Remove(i);
            }
        }

        /// <summary>
        /// Moves the selected item and its command one place up in both lists; the first item stays
        /// put.
        /// </summary>
        private void ButtonUp_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.ListBoxItem item = null;
            foreach (System.Windows.Controls.ListBoxItem selected in ScriptListBox.SelectedItems)
                item = selected;
            if (item == null)
                return;
            int index = ScriptListBox.Items.IndexOf(item);
            if (index <= 0)
                return;
            ScriptListBox.Items.RemoveAt(index);
            ScriptListBox.Items.Insert(index - 1, item);
            // The same index is used on _tabs because its order matches the list box; e.g. index 2
            // moves both to index 1.
            ScriptCommand tab = this._tabs[index];
            this._tabs.RemoveAt(index);
            this._tabs.Insert(index - 1, tab);
            // Removing the item from the list box drops its selection, so it is selected again
            // after reinserting.
            item.IsSelected = true;
        }

        private void ButtonDown_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.ListBoxItem item = null;
            foreach (System.Windows.Controls.ListBoxItem selected in ScriptListBox.SelectedItems)
                item = selected;
            if (item == null)
                return;
            int index = ScriptListBox.Items.IndexOf(item);
            // _tabs.Count equals the item count, so the last item cannot move further down.
            if (index >= this._tabs.Count - 1)
                return;
            ScriptListBox.Items.RemoveAt(index);
            ScriptListBox.Items.Insert(index + 1, item);
            ScriptCommand tab = this._tabs[index];
            this._tabs.RemoveAt(index);
            this._tabs.Insert(index + 1, tab);
            item.IsSelected = true;
        }

        private void Setting_Ok(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            // Clear then AddRange replaces the caller's list contents with the working list in its
            // displayed order.
            _pref.Clear();
            _pref.AddRange(_tabs);
            Close();
        }

        /// <summary>
        /// Closes with a false result; _pref is left untouched.
        /// </summary>
        private void Setting_Cancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Returns whether the file exists; the two integer arguments play no part in the result.
        /// </summary>
        internal static bool FileExists(string path, int key1, int key2)
        {
            return System.IO.File.Exists(path);
        }

        /// <summary>
        /// Returns the framework's UTF-8 encoding; the integer arguments are not used.
        /// </summary>
        internal static System.Text.Encoding GetUtf8Encoding(int key1, int key2)
        {
            return System.Text.Encoding.UTF8;
        }

        /// <summary>
        /// Sets the element's Height to the given value.
        /// </summary>
        internal static void SetHeight(FrameworkElement element, double height, int key1, int key2)
        {
            element.Height = height;
        }

        /// <summary>
        /// Applies a yaw, pitch and roll rotation in the stack's local space through SlimDX.
        /// </summary>
        internal static void RotateLocal(SlimDX.Direct3D9.MatrixStack stack, float yaw, float pitch, float roll, int key1, int key2)
        {
            stack.RotateYawPitchRollLocal(yaw, pitch, roll);
        }

        /// <summary>
        /// Returns the Direct3D 9 capabilities of the given adapter and device type.
        /// </summary>
        internal static SlimDX.Direct3D9.Capabilities GetDeviceCapabilities(SlimDX.Direct3D9.Direct3D direct3D, int adapter, SlimDX.Direct3D9.DeviceType deviceType, int key1, int key2)
        {
            return direct3D.GetDeviceCaps(adapter, deviceType);
        }
    }
}

#pragma warning restore 1591
