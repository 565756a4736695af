/*
 * Edits a list of script functions in a dialog. The constructor works on a copy of the given list
 * and shows each entry as a list box item whose Tag holds the function object. An AvalonEdit
 * editor, built in code, shows and edits the selected entry's Signature, and the content decides
 * between a named highlighting definition and a custom line colorizer. The add, copy, rename,
 * remove and move handlers change the working list and the list box items together and keep them
 * in the same order. Only OK writes the working list back into the original, and the window's
 * position, size and splitter width are saved on close and restored on load.
 */
namespace Geometry {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Media;
	using ICSharpCode.AvalonEdit.Highlighting;
	using ICSharpCode.AvalonEdit.Highlighting.Xshd;
	using ICSharpCode.AvalonEdit.Rendering;

	/// <summary>
	/// Interaction logic for ScriptEditorWindow.xaml
	/// </summary>
	public partial class ScriptEditorWindow : Window {
		/// <summary>
		/// source is the list passed in, changed only by OkButton_Click; items is the working copy,
		/// whose order must match pageList.Items because the move handlers use one index for both.
		/// </summary>
		private ThemeList source, items;
		private ICSharpCode.AvalonEdit.TextEditor editor;

		public ScriptEditorWindow(ThemeList source) {
			InitializeComponent();

			// Button labels are translated again through UpdateTexts whenever the culture changes.
			Localizer.Creator.AddCultureChangedHandler(new EventHandler(this.OnCultureChanged));
			this.UpdateTexts();

			this.source = source;
			// Additions, removals and reordering go to items, so the passed list keeps its
			// membership and order until OK.
			this.items = source.Copy();
			foreach (ScriptFunction a in this.items)
				this.AddListItem(a);

			// The editor starts with a SyntaxColorizer and no highlighting definition, which
			// Editor_TextChanged treats as the default mode.
			var textEditor = new ICSharpCode.AvalonEdit.TextEditor();
			textEditor.FontFamily = new FontFamily("Consolas");
			textEditor.FontSize = 13;
			this.editor = textEditor;
			this.editor.TextChanged += new EventHandler(this.Editor_TextChanged);
			this.editor.TextArea.TextView.LineTransformers.Add(new SyntaxColorizer());
			this.editor.Options.EnableHyperlinks = false;
			this.editor.ShowLineNumbers = true;
			this.editorHost.Child = this.editor;
		}

		private void OnCultureChanged(object sender, EventArgs e) {
			this.UpdateTexts();
		}

		private void UpdateTexts() {
			this.okButton.Content = Localizer.Creator.Translate("OK");
			this.cancelButton.Content = Localizer.Creator.Translate("Cancel");
			this.addButton.Content = Localizer.Creator.Translate("Add");
			this.removeButton.Content = Localizer.Creator.Translate("Remove");
			this.editButton.Content = Localizer.Creator.Translate("Copy");
			this.renameButton.Content = Localizer.Creator.Translate("Rename");
		}

		/// <summary>
		/// Only titleBox is handled as a sender; its text becomes the selected function's Name.
		/// </summary>
		private void TitleBox_TextChanged(object sender, TextChangedEventArgs e) {
			if (this.pageList.SelectedItem != null) {
				var b = (ScriptFunction)((ListBoxItem)this.pageList.SelectedItem).Tag;
				if (sender == this.titleBox)
					b.Name = this.titleBox.Text;
			}
		}

		/// <summary>
		/// Runs for typing and also when PageList_SelectionChanged assigns editor.Text, so loading
		/// an entry re-checks the highlighting mode too.
		/// </summary>
		private void Editor_TextChanged(object sender, EventArgs e) {
			if (this.pageList.SelectedItem != null) {
				var b = (ScriptFunction)((ListBoxItem)this.pageList.SelectedItem).Tag;
				b.Signature = ((ICSharpCode.AvalonEdit.TextEditor)sender).Text;
				// Either marker string switches to the named definition; Clear also removes the
				// SyntaxColorizer so the two don't colour the same text. The null check makes the
				// switch run once, not on every keystroke.
				if (b.Signature.Contains("ACE IPM (*.aci.ipm)") || b.Signature.Contains("G-Code (*.ngc, *.nc)")) {
					if (this.editor.SyntaxHighlighting == null) {
						this.editor.TextArea.TextView.LineTransformers.Clear();
						this.editor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition("ACE IPM (*.aci.ipm)");
					}
				} else if (this.editor.SyntaxHighlighting != null) {
					this.editor.TextArea.TextView.LineTransformers.Add(new SyntaxColorizer());
					this.editor.SyntaxHighlighting = null;
				}
			}
		}

		/// <summary>
		/// Clearing the selection sets empty text, which fires Editor_TextChanged with no selected
		/// item, so no entry is overwritten.
		/// </summary>
		private void PageList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (this.pageList.SelectedItem != null) {
				var b = (ScriptFunction)((ListBoxItem)this.pageList.SelectedItem).Tag;
				this.editor.Text = b.Signature;
			}
			else
				this.editor.Text = "";
		}

		/// <summary>
		/// Selecting the first entry loads its text into the editor as soon as the window opens.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e) {
			this.titleBox.Background = this.pageList.Background;
			if (this.items.Count > 0)
				this.pageList.SelectedIndex = 0;
			// Each stored value falls back to the window's current value when nothing has been
			// saved yet.
			this.Left = SettingsStore2.FieldAccessor.Get("PostIPMWinLeft", this.Left);
			this.Top = SettingsStore2.FieldAccessor.Get("PostIPMWinTop", this.Top);
			this.Width = SettingsStore2.FieldAccessor.Get("PostIPMWinWidth", this.Width);
			this.Height = SettingsStore2.FieldAccessor.Get("PostIPMWinHeight", this.Height);
			this.mainGrid.ColumnDefinitions[0].Width = new GridLength(SettingsStore2.FieldAccessor.Get("PostIPMSplit", this.mainGrid.ColumnDefinitions[0].ActualWidth));
			// A saved splitter wider than the window falls back to 300; for example, a saved 900
			// in an 800-wide window becomes 300.
			if (this.mainGrid.ColumnDefinitions[0].Width.Value > this.Width)
				this.mainGrid.ColumnDefinitions[0].Width = new GridLength(300);
		}

		/// <summary>
		/// Runs on every close, Cancel included, so geometry is saved either way.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			SettingsStore2.FieldAccessor.Set("PostIPMWinLeft", this.Left);
			SettingsStore2.FieldAccessor.Set("PostIPMWinTop", this.Top);
			SettingsStore2.FieldAccessor.Set("PostIPMWinWidth", this.Width);
			SettingsStore2.FieldAccessor.Set("PostIPMWinHeight", this.Height);
			SettingsStore2.FieldAccessor.Set("PostIPMSplit", this.mainGrid.ColumnDefinitions[0].ActualWidth);
		}

		/// <summary>
		/// The function object goes in Tag, where every handler reads it back; the visible text is
		/// DisplayName.
		/// </summary>
		private ListBoxItem AddListItem(ScriptFunction function) {
			var item = new ListBoxItem();
			item.Content = function.DisplayName;
			item.Tag = function;
			this.pageList.Items.Add(item);
			return item;
		}

		/// <summary>
		/// Adds a new empty entry under a name that is neither blank nor already used; names are
		/// compared exactly, so case matters.
		/// </summary>
		private void AddButton_Click(object sender, RoutedEventArgs e) {
			var inputbox = new InputDialog();
			inputbox.SetCaption(Localizer.Creator.Translate("Title") + ":");
			if (inputbox.ShowDialog() == true) {
				var flag = true;
				// The duplicate check compares the trimmed input, the form the name is stored in.
				foreach (ScriptFunction a in this.items)
					if (a.Name == inputbox.GetValue().Trim()) {
						flag = false;
						break;
					}
				// Blank input is rejected first; for example, "  " trims to "" and gets the
				// invalid-title message, which quotes the untrimmed input.
				if (inputbox.GetValue().Trim().Length == 0)
					MessageBox.Show(Localizer.Creator.Translate("Title '%s' is not valid. Enter a title.").Replace("%s", "\"" + inputbox.GetValue() + "\""), Localizer.Creator.Translate("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
				else if (flag) {
					var newitem = new ScriptFunction();
					newitem.Name = inputbox.GetValue().Trim();
					// The entry is appended to both lists, which keeps their positions aligned.
					this.items.Add(newitem);
					// Clearing the selection first leaves only the new item selected, and the
					// editor loads it.
					this.pageList.UnselectAll();
					this.AddListItem(newitem).IsSelected = true;
				}
				else
					MessageBox.Show(Localizer.Creator.Translate("Title '%s' is already in use. Use another title.").Replace("%s", "\"" + inputbox.GetValue() + "\""), Localizer.Creator.Translate("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// The button labelled "Copy" duplicates the selected entry under a new, unused name.
		/// </summary>
		private void EditButton_Click(object sender, RoutedEventArgs e) {
			var inputbox = new InputDialog();
			inputbox.SetCaption(Localizer.Creator.Translate("Title") + ":");
			if (inputbox.ShowDialog() == true) {
				var flag = true;
				foreach (ScriptFunction a in this.items)
					if (a.Name == inputbox.GetValue().Trim()) {
						flag = false;
						break;
					}
				if (inputbox.GetValue().Trim().Length == 0)
					MessageBox.Show(Localizer.Creator.Translate("Title '%s' is not valid. Enter a title.").Replace("%s", "\"" + inputbox.GetValue() + "\""), Localizer.Creator.Translate("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
				else if (flag) {
					ScriptFunction selected = null;
					// With several items selected, the last one in SelectedItems is the one
					// copied.
					foreach (ListBoxItem item in this.pageList.SelectedItems)
						selected = (ScriptFunction)item.Tag;
					if (selected != null) {
						var newitem = new ScriptFunction();
						this.items.Add(newitem);
						// CopyFrom runs before the name is set, so the new name replaces whatever
						// name was copied.
						newitem.CopyFrom(selected);
						newitem.Name = inputbox.GetValue().Trim();
						this.pageList.UnselectAll();
						this.AddListItem(newitem).IsSelected = true;
					}
					else
						MessageBox.Show(Localizer.Creator.Translate("No entry is selected."), Localizer.Creator.Translate("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
				}
				else
					MessageBox.Show(Localizer.Creator.Translate("Title '%s' is already in use. Use another title.").Replace("%s", "\"" + inputbox.GetValue() + "\""), Localizer.Creator.Translate("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// The selected items are collected first, because removing from pageList.Items changes
		/// SelectedItems while it is being enumerated.
		/// </summary>
		private void RemoveButton_Click(object sender, RoutedEventArgs e) {
			var selitems = new List<ListBoxItem>();
			foreach (ListBoxItem item in this.pageList.SelectedItems)
				selitems.Add(item);
			foreach (var item in selitems) {
				var itag = (ScriptFunction)item.Tag;
				this.items.Remove(itag);
				this.pageList.Items.Remove(item);
			}
		}

		/// <summary>
		/// Renames the last selected entry; the duplicate check skips that entry itself, so
		/// confirming the unchanged name is accepted.
		/// </summary>
		private void RenameButton_Click(object sender, RoutedEventArgs e) {
			ListBoxItem selected = null;
			foreach (ListBoxItem item in this.pageList.SelectedItems)
				selected = item;
			if (selected != null) {
				var itag = (ScriptFunction)selected.Tag;
				var inputbox = new InputDialog();
				inputbox.SetCaption(Localizer.Creator.Translate("New Name") + ":");
				inputbox.SetValue(itag.Name);
				if (inputbox.ShowDialog() == true) {
					var flag = true;
					foreach (ScriptFunction a in this.items)
						if (a == itag)
							continue;
						else if (a.Name == inputbox.GetValue().Trim()) {
							flag = false;
							break;
						}
					if (inputbox.GetValue().Trim().Length == 0)
						MessageBox.Show(Localizer.Creator.Translate("Title '%s' is not valid. Enter a title.").Replace("%s", "\"" + inputbox.GetValue() + "\""), Localizer.Creator.Translate("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
					else if (flag) {
						itag.Name = inputbox.GetValue().Trim();
						// The list item text becomes Name, not DisplayName as in AddListItem.
						selected.Content = itag.Name;
					}
					else
						MessageBox.Show(Localizer.Creator.Translate("Title '%s' is already in use. Use another title.").Replace("%s", "\"" + inputbox.GetValue() + "\""), Localizer.Creator.Translate("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		/// <summary>
		/// The pageList index is also used on items, which relies on both lists having the same
		/// order; for example, index 2 moves to 1, and index 0 does nothing.
		/// </summary>
		private void MoveUpButton_Click(object sender, RoutedEventArgs e) {
			ListBoxItem selected = null;
			foreach (ListBoxItem item in this.pageList.SelectedItems)
				selected = item;
			if (selected != null) {
				var ix = this.pageList.Items.IndexOf(selected);
				if (ix > 0) {
					this.pageList.Items.RemoveAt(ix);
					this.pageList.Items.Insert(ix - 1, selected);
					var itag = this.items[ix];
					this.items.RemoveAt(ix);
					this.items.Insert(ix - 1, itag);
					// Removing and reinserting the item drops its selection, so it is selected
					// again.
					selected.IsSelected = true;
				}
			}
		}

		private void MoveDownButton_Click(object sender, RoutedEventArgs e) {
			ListBoxItem selected = null;
			foreach (ListBoxItem item in this.pageList.SelectedItems)
				selected = item;
			if (selected != null) {
				var ix = this.pageList.Items.IndexOf(selected);
				// items.Count equals the list box count, so the last entry cannot move down.
				if (ix < this.items.Count - 1) {
					this.pageList.Items.RemoveAt(ix);
					this.pageList.Items.Insert(ix + 1, selected);
					var itag = this.items[ix];
					this.items.RemoveAt(ix);
					this.items.Insert(ix + 1, itag);
					selected.IsSelected = true;
				}
			}
		}

		/// <summary>
		/// The original list is cleared and refilled with the working list in its displayed order.
		/// </summary>
		private void OkButton_Click(object sender, RoutedEventArgs e) {
			this.DialogResult = true;
			this.source.Clear();
			this.source.AddRange(this.items);
			this.Close();
		}

		/// <summary>
		/// The original list keeps its entries; only the window geometry is saved by
		/// Window_Closing.
		/// </summary>
		private void CancelButton_Click(object sender, RoutedEventArgs e) {
			this.DialogResult = false;
			this.Close();
		}
	}
}
