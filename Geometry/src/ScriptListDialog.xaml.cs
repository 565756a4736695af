/*
 * Lets the user manage a list of PrintSettings entries: add, copy, rename, remove and reorder
 * them, and edit each entry's fields in a property grid. The constructor keeps the caller's
 * ItemOwner and fills the ListBox from the collection returned by its Copy(). All later edits go
 * to that working collection, whose order is kept parallel to the ListBox items, and each item
 * carries its entry in Tag. Selecting an item goes through showItem and addParameter, which build
 * one grid row per field, and editor changes come back through parameterValueChanged. Only
 * OKButton_Click replaces the caller's collection contents, while window position, size and column
 * widths are restored on load and saved on closing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// Interaction logic for ScriptListDialog.xaml
	/// </summary>
	public partial class ScriptListDialog : Window
	{
		/// <summary>
		/// Caller's collection; it is only cleared and refilled in OKButton_Click.
		/// </summary>
		private ItemOwner scripts;
		/// <summary>
		/// Working collection that every add, remove, rename and move changes; index i here must
		/// match itemList.Items[i] for the move handlers to stay consistent.
		/// </summary>
		private ItemOwner cadScriptInterfaces;
		/// <summary>
		/// Entry currently shown in parameterGrid; set only by showItem, and null when nothing is
		/// selected.
		/// </summary>
		private ItemNode scriptItem;

		public ScriptListDialog(ItemOwner scripts)
		{
			InitializeComponent();

			// Registering before updateSettings means later language changes relabel the buttons
			// the same way the first call does.
			Localizer.ResourceLookup.AddLanguageChangedHandler(new EventHandler(this.onSettingsChanged));
			this.updateSettings();

			this.scripts = scripts;
            // The ListBox is filled from the working collection, not from the caller's, so its
            // indices line up with cadScriptInterfaces.
            cadScriptInterfaces = scripts.Copy();
			foreach (PrintSettings script in cadScriptInterfaces)
				addItem(script);
		}

		private void onSettingsChanged(object sender, EventArgs e)
		{
			this.updateSettings();
		}

		private void updateSettings()
		{
			this.okButton.Content = Localizer.ResourceLookup.GetString("OK");
			this.cancelButton.Content = Localizer.ResourceLookup.GetString("Cancel");

			this.addButton.Content = Localizer.ResourceLookup.GetString("Add");
			this.removeButton.Content = Localizer.ResourceLookup.GetString("Remove");

			this.copyButton.Content = Localizer.ResourceLookup.GetString("Copy");
			this.renameButton.Content = Localizer.ResourceLookup.GetString("Rename");
		}

		/// <summary>
		/// Writes an edited value into the shown entry; if the entry rejects it, the whole grid is
		/// rebuilt from the entry's current values, so the rejected text does not stay on screen.
		/// </summary>
		private void parameterValueChanged(object sender, EventArgs e)
		{
			// Suspend and Resume bracket the update; addParameter nests its own pair inside this
			// one.
			AppPaths.Suspend(false);
			EditorBase editor = sender as EditorBase;
			if (this.scriptItem.TrySetValue(this.parameterGrid.IndexOfItem(editor), editor.GetValue()))
			{
				// On success, the row at the editor's index is added again from the value the
				// entry now holds.
				this.addParameter(this.parameterGrid.IndexOfItem(editor));
				// For a locked entry, the per-field font family is reapplied to every row, not
				// only to the edited one.
				if (this.scriptItem.IsLocked())
				{
					for (int i = 0; i < this.scriptItem.GetFieldCount(); i++)
					{
						FontFamily fontFamily = this.scriptItem.GetFontFamily(i);
						if (fontFamily != null)
							this.parameterGrid.SetItemFontFamily(i, fontFamily);
					}
				}
			}
			else
			{
				this.parameterGrid.RemoveFrom(0);
				this.showItem(this.scriptItem);
			}
			AppPaths.Resume(false);
		}

		private void itemList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.itemList.SelectedItem == null)
				this.showItem(null);
			else
				this.showItem((PrintSettings)((ListBoxItem)this.itemList.SelectedItem).Tag);
		}

		/// <summary>
		/// Rebuilds the grid for item: it calls RemoveFrom(-1) when there is none, otherwise
		/// RemoveFrom(field count) and then one addParameter per field index 0..count-1.
		/// </summary>
		private void showItem(ItemNode item)
		{
			this.scriptItem = item;
			if (this.scriptItem == null)
			{
				this.parameterGrid.RemoveFrom(-1);
			}
			else
			{
				this.parameterGrid.RemoveFrom(this.scriptItem.GetFieldCount());
				int count = this.scriptItem.GetFieldCount();
				for (int i = 0; i < count; i++)
					this.addParameter(i);
			}
			this.parameterGrid.RefreshLayout();
		}

		private void addParameter(int index)
		{
			AppPaths.Suspend(false);
			object value = this.scriptItem.GetPropertyValue(index);
			string name = this.scriptItem.GetPropertyName(index);
			// Any "{0}" in the localized name is replaced by the field index, so a resource text
			// "Layer {0}" at index 2 becomes "Layer 2".
			string label = Localizer.ResourceLookup.GetString(name).Replace("{0}", index.ToString());

			// The runtime type of the value picks the grid method; null values get no row, but
			// still get the font step below.
			if (value is bool)
				this.parameterGrid.AddTextProperty(label, value, index);
			else if (value is string)
				this.parameterGrid.AddChoiceProperty(label, value, index);
			else if (value is Color)
				this.parameterGrid.AddNumberProperty(label, value, index);
			else if (value is Array)
				this.parameterGrid.AddGroupProperty(label, value, index);
			else if (value is Point3D)
			{
				// The separator looked for is ';' when the culture's decimal separator starts with
				// ',', and ',' otherwise.
				string text = value.ToString();
				// Everything from the last separator onward is dropped from the point text, so "1,2,3"
				// is shown as "1,2".
				text = text.Remove(text.LastIndexOf(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.StartsWith(",") ? ';' : ','));
				this.parameterGrid.AddChoiceProperty(label, text, index);
			}
			else if (value != null)
				this.parameterGrid.AddChoiceProperty(label, value.ToString(), index);

			if (this.scriptItem.IsLocked())
			{
				FontFamily fontFamily = this.scriptItem.GetFontFamily(index);
				if (fontFamily != null)
					this.parameterGrid.SetItemFontFamily(index, fontFamily);
			}
			AppPaths.Resume(false);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Selecting index 0 raises SelectionChanged, so the first entry is shown in the grid
			// before the saved layout is applied.
			this.parameterGrid.Background = this.itemList.Background;
			if (this.cadScriptInterfaces.Count > 0)
				this.itemList.SelectedIndex = 0;

			// Each stored value falls back to the current size or position when no value was
			// saved.
			this.Left = FontFactory.Api.GetDouble("Left", this.Left);
			this.Top = FontFactory.Api.GetDouble("Top", this.Top);
			this.Width = FontFactory.Api.GetDouble("Width", this.Width);
			this.Height = FontFactory.Api.GetDouble("Height", this.Height);

			this.layoutGrid.ColumnDefinitions[0].Width = new GridLength(FontFactory.Api.GetDouble("ColumnOneWidth", this.layoutGrid.ColumnDefinitions[0].ActualWidth));
			// A stored first-column width wider than the window is replaced by 300; for example, a
			// stored 900 with Width 800 becomes 300.
			if (this.layoutGrid.ColumnDefinitions[0].Width.Value > this.Width)
				this.layoutGrid.ColumnDefinitions[0].Width = new GridLength(300);

			this.parameterGrid.ColumnSplit = FontFactory.Api.GetDouble("ColumnSplit", this.parameterGrid.ColumnSplit);

			// With an empty list, the add dialog opens right away.
			if (this.cadScriptInterfaces.Count == 0)
				addScript_Click(null, null);
		}

		/// <summary>
		/// Saves the same keys that Window_Loaded reads; it runs for both OK and Cancel, since both
		/// call Close.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			FontFactory.Api.SetValue("Left", this.Left);
			FontFactory.Api.SetValue("Top", this.Top);
			FontFactory.Api.SetValue("Width", this.Width);
			FontFactory.Api.SetValue("Height", this.Height);
			FontFactory.Api.SetValue("ColumnOneWidth", this.layoutGrid.ColumnDefinitions[0].ActualWidth);
			FontFactory.Api.SetValue("ColumnSplit", this.parameterGrid.ColumnSplit);
	    }

		/// <summary>
		/// Returns the new item so that callers can select it right after adding.
		/// </summary>
		private ListBoxItem addItem(PrintSettings script)
		{
			ListBoxItem item;
            item = new ListBoxItem();
            item.Content = script.PaperName;
            item.Tag = script;
            itemList.Items.Add(item);
			return item;
        }
		private void addScript_Click(object sender, RoutedEventArgs e)
		{
			InputDialog2 window = new InputDialog2();
			window.SetPromptText(Localizer.ResourceLookup.GetString("Name") + ":");

			// The suggested name starts at count+1 and counts up until no entry has that name;
			// with 2 entries and "New Script 3" taken, the suggestion is "New Script 4".
			int i = this.cadScriptInterfaces.Count + 1;
			string newKey = Localizer.ResourceLookup.GetString("New Script") + " " + i;
			while (this.cadScriptInterfaces.getInstanceNamed(newKey) != null)
				newKey = Localizer.ResourceLookup.GetString("New Script") + " " + (++i);

			window.SetInputText(newKey);

			if (window.ShowDialog() == true)
			{
				bool isValid = true;
				// The duplicate test compares the trimmed input to each PaperName with ordinal,
				// case-sensitive equality.
				foreach (PrintSettings si in this.cadScriptInterfaces)
				{
					if (si.PaperName == window.GetInputText().Trim())
					{
						isValid = false;
						break;
					}
				}

				// A blank name returns before isValid is used, so it reports InvalidName even when
				// it also matches an existing name.
				if (window.GetInputText().Trim().Length == 0)
				{
					MessageBox.Show(Localizer.ResourceLookup.GetString("InvalidName").Replace("{0}", "\"" + window.GetInputText() + "\""), Localizer.ResourceLookup.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				if (isValid)
				{
					var script = new PrintSettings();
					script.PaperName = window.GetInputText().Trim();
					this.cadScriptInterfaces.Add(script);
					this.itemList.UnselectAll();
					// Unselecting first and then selecting the new item raises SelectionChanged,
					// so the grid switches to the new entry.
					this.addItem(script).IsSelected = true;
				}
				else
				{
					MessageBox.Show(Localizer.ResourceLookup.GetString("ScriptExists").Replace("{0}", "\"" + window.GetInputText() + "\""), Localizer.ResourceLookup.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
			}
		}

        /// <summary>
        /// Same naming and validation flow as addScript_Click, but the new entry is filled from the
        /// selected one through CopyFrom.
        /// </summary>
        private void addScriptBasedOnExisting_Click(object sender, RoutedEventArgs e)
        {
            InputDialog2 window = new InputDialog2();
			window.SetPromptText(Localizer.ResourceLookup.GetString("Name") + ":");

			int i = this.cadScriptInterfaces.Count + 1;
			string newKey = Localizer.ResourceLookup.GetString("Copy of Script") + " " + i;
			while (this.cadScriptInterfaces.getInstanceNamed(newKey) != null)
				newKey = Localizer.ResourceLookup.GetString("Copy of Script") + " " + (++i);

			window.SetInputText(newKey);

            if (window.ShowDialog() == true)
            {
                bool isValid = true;
                foreach (PrintSettings si in this.cadScriptInterfaces)
                {
                    if (si.PaperName == window.GetInputText().Trim())
                    {
                        isValid = false;
                        break;
                    }
                }

				if (window.GetInputText().Trim().Length == 0)
				{
					MessageBox.Show(Localizer.ResourceLookup.GetString("InvalidName").Replace("{0}", "\"" + window.GetInputText() + "\""), Localizer.ResourceLookup.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

                if (isValid)
                {
					PrintSettings script = null;
					// With several items selected, the last one in SelectedItems enumeration order
					// is the source.
					foreach (ListBoxItem item in this.itemList.SelectedItems)
						script = (PrintSettings)item.Tag;

					if (script == null)
					{
						MessageBox.Show(Localizer.ResourceLookup.GetString("NoScriptSelected"), Localizer.ResourceLookup.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
						return;
					}

					var newScript = new PrintSettings();
					newScript.PaperName = window.GetInputText().Trim();
					// The entry is added to the collection and named before CopyFrom runs.
					this.cadScriptInterfaces.Add(newScript);
					newScript.CopyFrom(script);
					this.itemList.UnselectAll();
					this.addItem(newScript).IsSelected = true;
                }
                else
                {
                    MessageBox.Show(Localizer.ResourceLookup.GetString("ScriptExists").Replace("{0}", "\"" + window.GetInputText() + "\""), Localizer.ResourceLookup.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }           
        }
        private void removeScript_Click(object sender, RoutedEventArgs e)
        {
			// SelectedItems is copied first, because removing from Items changes the selection
			// while it is being enumerated.
			List<ListBoxItem> selected = new List<ListBoxItem>();
			foreach (ListBoxItem item in this.itemList.SelectedItems)
				selected.Add(item);

			foreach (ListBoxItem script in selected)
			{
				PrintSettings si = (PrintSettings)script.Tag;
				this.cadScriptInterfaces.Remove(si);
				this.itemList.Items.Remove(script);
			}
        }

        /// <summary>
        /// Renames the last selected entry; the list text is updated by hand because Content is a
        /// plain string copy of PaperName.
        /// </summary>
        private void scriptDialogClicked_Click(object sender, RoutedEventArgs e)
        {
			ListBoxItem script = null;
			foreach (ListBoxItem item in this.itemList.SelectedItems)
				script = item;

			if (script == null)
				return;

			var si = (PrintSettings)script.Tag;
			InputDialog2 window = new InputDialog2();
			window.SetPromptText(Localizer.ResourceLookup.GetString("Name") + ":");
			window.SetInputText(si.PaperName);

			if (window.ShowDialog() == true)
			{
				bool isValid = true;
				foreach (PrintSettings other in this.cadScriptInterfaces)
				{
					// The entry being renamed is skipped, so keeping its current name is accepted.
					if (other == si)
						continue;
					if (other.PaperName == window.GetInputText().Trim())
					{
						isValid = false;
						break;
					}
				}

				if (window.GetInputText().Trim().Length == 0)
				{
					MessageBox.Show(Localizer.ResourceLookup.GetString("InvalidName").Replace("{0}", "\"" + window.GetInputText() + "\""), Localizer.ResourceLookup.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				if (isValid)
				{
					si.PaperName = window.GetInputText().Trim();
					script.Content = si.PaperName;
				}
				else
				{
					MessageBox.Show(Localizer.ResourceLookup.GetString("ScriptExists").Replace("{0}", "\"" + window.GetInputText() + "\""), Localizer.ResourceLookup.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

        private void moveUp_Click(object sender, RoutedEventArgs e)
        {
		    int index;
			ListBoxItem selected = null;

		    foreach (ListBoxItem item in itemList.SelectedItems)
				selected = item;

			if (selected == null)
				return;

			index = itemList.Items.IndexOf(selected);
			// Index 0 cannot move up; otherwise the ListBox item and the collection entry at the
			// same index both shift by one, for example from 2 to 1.
			if (index > 0) {
				itemList.Items.RemoveAt(index);
				itemList.Items.Insert(index - 1, selected);
				PrintSettings script = cadScriptInterfaces[index];
				cadScriptInterfaces.RemoveAt(index);
				cadScriptInterfaces.Insert(index - 1, script);
				// Removing the item from Items drops its selection, so it is selected again.
				selected.IsSelected = true;
		    }
        }
			
        private void moveDown_Click(object sender, RoutedEventArgs e)
        {
		    int index;
			ListBoxItem selected = null;

		    foreach (ListBoxItem item in this.itemList.SelectedItems)
				selected = item;

			if (selected == null)
				return;

			index = this.itemList.Items.IndexOf(selected);
			// The upper bound uses the collection count, which equals the item count while both
			// lists are kept parallel.
			if (index < this.cadScriptInterfaces.Count - 1) {
			    this.itemList.Items.RemoveAt(index);
			    this.itemList.Items.Insert(index + 1, selected);
				PrintSettings script = this.cadScriptInterfaces[index];
				this.cadScriptInterfaces.RemoveAt(index);
				this.cadScriptInterfaces.Insert(index + 1, script);
				selected.IsSelected = true;
			}
        }
			

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
		    DialogResult = true;
			
			// Old entries release their visuals before the collection is emptied, and the new set
			// refreshes its visuals only after it has been added.
			foreach (PrintSettings script in this.scripts)
				script.ReleaseVisual();
			scripts.Clear();
			scripts.AddRange(this.cadScriptInterfaces);
			foreach (PrintSettings script in this.scripts)
				script.RefreshVisual();
			
			this.Close();
        }
			
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
		    // Nothing is written back to the caller's collection on this path.
		    DialogResult = false;
			this.Close();
        }

		/// <summary>
		/// Directory.Exists returns false instead of throwing for a null, empty or malformed path.
		/// </summary>
		internal static bool DirectoryExists(string path, int key1, int key2)
		{
			return System.IO.Directory.Exists(path);
		}
	}
}
