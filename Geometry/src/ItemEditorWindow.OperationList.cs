using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Markup;
using System.Collections.Generic;
using System.Linq;

namespace Geometry
{
	/// <summary>
	/// Dialog for editing the list of operations
	/// </summary>
	public partial class ItemEditorWindow : Window
	{
		/// <summary>
		/// List that receives the changes
		/// </summary>
		ItemCollection2 items;
		
		/// <summary>
		/// Copy of the list that is edited
		/// </summary>
		ItemCollection2 editedItems;
		
		/// <summary>
		/// Element whose properties are shown
		/// </summary>
		IPathElement currentSource;
		
		/// <summary>
		/// Currently selected list entry
		/// </summary>
		CamOperation currentItem;
		
		/// <summary>
		/// Names of removed or renamed entries
		/// </summary>
		List<string> deletedNames;
		
		/// <summary>
		/// Construct the dialog
		/// </summary>
		/// <param name="items">List to edit</param>
		public ItemEditorWindow(ItemCollection2 items)
		{
			InitializeComponent();
			// Button texts follow later language changes while the dialog is open.
			Localizer.Creator.AddLanguageChanged(OnLanguageChanged);
			UpdateTexts();
			this.items = items;
			// Work on a clone so that every edit stays out of the caller's list until OK. Cancel
			// therefore leaves the caller's list untouched.
			this.editedItems = items.Clone();
			this.deletedNames = new List<string>();
			foreach (CamOperation item in this.editedItems)
				AddListItem(item);
		}
		
		/// <summary>
		/// Update localized strings when the language is changed
		/// </summary>
		/// <param name="sender">Sender of event</param>
		/// <param name="e">Event arguments</param>
		void OnLanguageChanged(object sender, EventArgs e)
		{
			UpdateTexts();
		}
		
		/// <summary>
		/// Update localized strings
		/// </summary>
		void UpdateTexts()
		{
			okButton.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957506279));
			cancelButton.Content = Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660518));
			addButton.Content = Localizer.Creator.Translate(StringDecoder.DecryptString2(687115712));
			removeButton.Content = Localizer.Creator.Translate(StringDecoder.DecodeString(540081940));
			editButton.Content = Localizer.Creator.Translate(StringDecoder.DecryptString(1890623604));
			duplicateButton.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957506265));
		}

		/// <summary>
		/// Apply a value changed in the property grid
		/// </summary>
		/// <param name="sender">Sender of event</param>
		/// <param name="e">Event arguments</param>
		void OnValueChanged(object sender, EventArgs e)
		{
			// The update bracket must stay balanced. EndUpdate at the end runs on both branches.
			AppInfo.BeginUpdate(false);
			var editor = sender as ValueEditorBase;
			// The row index in the grid is the property index of the element. If the element
			// rejects the value, the else branch rebuilds the grid from the element so the stale
			// input disappears.
			if (this.currentSource.TryUpdate(this.propertyGrid.IndexOfItem(editor), editor.GetValue()))
			{
				this.ShowProperty(this.propertyGrid.IndexOfItem(editor));
				if (this.currentSource.IsReady())
				{
					// Refresh fonts for all properties, since one change can affect rows other
					// than the edited one.
					for (int index = 0; index < this.currentSource.GetCount(); index++)
					{
						var font = this.currentSource.GetFontFamily(index);
						if (font == null)
							continue;
						this.propertyGrid.SetItemFontFamily(index, font);
					}
				}
				this.ShowPreview();
			}
			else
			{
				// Rebuild all rows and show the element again so the grid matches its actual
				// values.
				this.propertyGrid.RebuildRows(0);
				this.ShowItem(this.currentSource);
			}
			AppInfo.EndUpdate(false);
		}
		
		/// <summary>
		/// Select the entry to edit
		/// </summary>
		/// <param name="sender">Sender of event</param>
		/// <param name="e">Event arguments</param>
		void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.itemListBox.SelectedItem == null)
				ShowItem(null);
			else
			{
				this.currentItem = (CamOperation)((ListBoxItem)this.itemListBox.SelectedItem).Tag;
				ShowItem(this.currentItem);
			}
		}
		
		/// <summary>
		/// Display the image of the edited entry
		/// </summary>
		void ShowPreview()
		{
			if (this.currentItem is MillCutter)
			{
				string shapeName = (this.currentItem as MillCutter).ShapeName();
				try
				{
					// Start from the default image for the shape name. An existing output file of
					// the entry takes precedence.
					string path = string.Concat(AppInfo.GetImagesPath(), StringDecoder.Decrypt(957506361), shapeName, StringDecoder.DecodeString5(1434660480));
					if (this.currentItem.GetOutputPath() != null && File.Exists(this.currentItem.GetOutputPath()))
						path = this.currentItem.GetOutputPath();
					// If no image file exists, the preview visibility is left as it was.
					if (File.Exists(path))
					{
						var image = new BitmapImage(new Uri(path));
						this.previewBorder.Visibility = Visibility.Visible;
						this.previewImage.Source = image;
					}
				}
				catch (Exception ex)
				{
					Logger2.Log(ex.Message);
					this.previewBorder.Visibility = Visibility.Collapsed;
				}
			}
		}
		
		/// <summary>
		/// Display a list of properties for editing the element
		/// </summary>
		/// <param name="source">Edited element</param>
		void ShowItem(IPathElement source)
		{
			// Null clears the grid, for example when the selection becomes empty.
			this.currentSource = source;
			if (this.currentSource == null)
				this.propertyGrid.RebuildRows(-1);
			else
			{
				this.propertyGrid.RebuildRows(-1);
				int count = this.currentSource.GetCount();
				for (int index = 0; index < count; index++)
					this.ShowProperty(index);
				this.propertyGrid.SetCollapsedIndices(this.currentSource.GetCounts());
				this.propertyGrid.SetSelectedIndices(this.currentSource.GetSegmentIndices());
			}
			this.propertyGrid.RefreshAll();
			this.ShowPreview();
		}

		/// <summary>
		/// Display the property with the specified ID
		/// </summary>
		/// <param name="index">Property ID</param>
		void ShowProperty(int index)
		{
			AppInfo.BeginUpdate(false);
			object value = this.currentSource.GetValue(index);
			string name = this.currentSource.GetName(index);
			// A placeholder in the translated name is replaced by the property index. Several
			// properties can share one name and still get distinct labels.
			string label = Localizer.Creator.Translate(name).Replace(StringDecoder.DecodeString3(1540053292), index.ToString());
			if (value is System.Boolean)
				this.propertyGrid.AddNumberItem(label, value, index);
			else if (value is System.String)
				this.propertyGrid.AddBoolItem(label, value, index);
			else if (value is System.Windows.Media.Color)
				this.propertyGrid.AddDateItem(label, value, index);
			else if (value is System.Array)
				this.propertyGrid.AddLabelItem(label, value, index);
			else if (value is Point3D)
			{
				// The text has three components separated by the culture's list separator, and only
				// the first two are shown. For example "1,2,3" becomes "1,2".
				string text = value.ToString();
				char separator = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.StartsWith(",") ? ';' : ',';
				text = text.Remove(text.LastIndexOf(separator));
				this.propertyGrid.AddBoolItem(label, text, index);
			}
			else if (value != null)
				this.propertyGrid.AddBoolItem(label, value.ToString(), index);
			// Fonts are applied only once the element reports it is ready.
			if (this.currentSource.IsReady())
			{
				System.Windows.Media.FontFamily font = this.currentSource.GetFontFamily(index);
				if (font != null)
					this.propertyGrid.SetItemFontFamily(index, font);
			}
			AppInfo.EndUpdate(false);
		}
		
		/// <summary>
		/// Restore the layout when the window is loaded
		/// </summary>
		/// <param name="sender">Sender of event</param>
		/// <param name="e">Event arguments</param>
		void OnLoaded(object sender, RoutedEventArgs e)
		{
			DragSlider.SetControlBrush(this.propertyGrid, PropertyEditorWindow2.SelectBrush(this.itemListBox, 27, 3), 76, 55);
			// Selecting the first entry raises OnSelectionChanged, which fills the property grid.
			if (this.editedItems.Count > 0)
				this.itemListBox.SelectedIndex = 0;
			this.Left = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString6(224054060), this.Left);
			this.Top = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString5(1434660481), this.Top);
			this.Width = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.ResolveString(1017064528), this.Width);
			this.Height = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.Decrypt(957506360), this.Height);
			// The stored width of the list column defaults to 260.
			this.rootGrid.ColumnDefinitions[0].Width = new GridLength(SettingsStore2.FieldAccessor.GetDouble(StringDecoder.ResolveString(1017064531), 260.0));
			// A stored column wider than the restored window would hide the grid. In that case
			// fall back to 300.
			if (this.rootGrid.ColumnDefinitions[0].Width.Value > this.Width)
				this.rootGrid.ColumnDefinitions[0].Width = new GridLength(300);
			this.propertyGrid.ViewWidth = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString3(1540053284), 200.0);
		}
		
		/// <summary>
		/// Save the layout of the window
		/// </summary>
		/// <param name="sender">Sender of event</param>
		/// <param name="e">Arguments of closing window event</param>
		void OnClosing(object sender, CancelEventArgs e)
		{
			SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString4(1467998921), this.Left);
			SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString3(1540053285), this.Top);
			SettingsStore2.FieldAccessor.SetValue(StringDecoder.ResolveString(1017064528), this.Width);
			SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString6(224054059), this.Height);
			SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString2(1906432595), this.rootGrid.ColumnDefinitions[0].ActualWidth);
			SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString3(1540053284), this.propertyGrid.ViewWidth);
		}

		/// <summary>
		/// Add an entry to the list box
		/// </summary>
		/// <param name="item">Edited entry</param>
		/// <returns>List item of the entry</returns>
		ListBoxItem AddListItem(CamOperation item)
		{
			var listItem = new ListBoxItem();
			listItem.Content = item.GetLabel();
			listItem.Tag = item;
			this.itemListBox.Items.Add(listItem);
			return listItem;
		}
		
		/// <summary>
		/// Add a new entry
		/// </summary>
		/// <param name="sender">Sender of event</param>
		/// <param name="e">Arguments of the click event</param>
		void OnAddClick(object sender, RoutedEventArgs e)
		{
			InputDialog dialog = new InputDialog();
			dialog.SetCaption(Localizer.Creator.Translate(StringDecoder.Decrypt(957506267)) + StringDecoder.Decrypt(957506222));
			var result = dialog.ShowDialog();
			if (!result.GetValueOrDefault())
				return;
			
			// Uniqueness is compared on the raw input. The name stored is the parsed text.
			bool isUnique = true;
			foreach (CamOperation item in this.editedItems)
				if (item.GetLabel() == dialog.GetValue())
				{
					isUnique = false;
					break;
				}

			// Reject input that parses to an empty label.
			if (ViewportControl.ParseText(dialog.GetValue(), 862, 768).Length == 0)
			{
				MessageBox.Show(Localizer.Creator.Translate(StringDecoder.ResolveString(1017064559)).Replace(StringDecoder.ResolveString(1017064558), StringDecoder.DecodeString(540082151) + dialog.GetValue() + StringDecoder.DecodeString6(224054087)), Localizer.Creator.Translate(StringDecoder.DecodeString6(224054062)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			if (!isUnique)
			{
				MessageBox.Show(Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053289)).Replace(StringDecoder.DecodeString3(1540053258), StringDecoder.DecryptString2(687115602) + dialog.GetValue() + StringDecoder.ResolveString(1017064652)), Localizer.Creator.Translate(StringDecoder.ResolveString(1017064563)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			
			MillCutter cutter = new MillCutter();
			// The label is stored as parsed text, not as typed.
			cutter.SetLabel(ViewportControl.ParseText(dialog.GetValue(), 816, 878));
			this.editedItems.Add(cutter);
			this.itemListBox.UnselectAll();
			// Clear the old selection so that only the new entry is selected and shown in the
			// grid.
			this.AddListItem(cutter).IsSelected = true;
		}

		/// <summary>
		/// Add a copy of the selected entry
		/// </summary>
		/// <param name="sender">Sender of event</param>
		/// <param name="e">Arguments of the click event</param>
		void OnAddCopyClick(object sender, RoutedEventArgs e)
		{
			InputDialog dialog = new InputDialog();
			dialog.SetCaption(Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998928)) + StringDecoder.DecodeString4(1467998739));
			var result = dialog.ShowDialog();
			if (!result.GetValueOrDefault())
				return;
			
			bool isUnique = true;
			foreach (CamOperation item in this.editedItems)
				if (item.GetLabel() == dialog.GetValue())
				{
					isUnique = false;
					break;
				}

			if (ViewportControl.ParseText(dialog.GetValue(), 979, 909).Length == 0)
			{
				MessageBox.Show(Localizer.Creator.Translate(StringDecoder.DecryptString(1890623602)).Replace(StringDecoder.DecryptString(1890623613), StringDecoder.DecodeString6(224054176) + dialog.GetValue() + StringDecoder.Decrypt(957506099)), Localizer.Creator.Translate(StringDecoder.Decrypt(957506264)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			if (!isUnique)
			{
				MessageBox.Show(Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053289)).Replace(StringDecoder.DecodeString3(1540053258), StringDecoder.DecryptString2(687115602) + dialog.GetValue() + StringDecoder.ResolveString(1017064652)), Localizer.Creator.Translate(StringDecoder.ResolveString(1017064563)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			
			// With several entries selected, the last one in SelectedItems becomes the source.
			MillCutter source = null;
			foreach (ListBoxItem listItem in this.itemListBox.SelectedItems)
				source = (MillCutter)listItem.Tag;
			// A copy needs a source entry. Without one the dialog only reports an error.
			if (source == null)
			{
				MessageBox.Show(Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053286)), Localizer.Creator.Translate(StringDecoder.DecryptString2(687115306)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			MillCutter copy = new MillCutter();
			copy.SetLabel(ViewportControl.ParseText(dialog.GetValue(), 187, 229));
			// The copy is added before CopyFrom and is placed at the end of the list.
			this.editedItems.Add(copy);
			copy.CopyFrom(source);
			this.itemListBox.UnselectAll();
			this.AddListItem(copy).IsSelected = true;
		}
		
		/// <summary>
		/// Delete the selected entries
		/// </summary>
		/// <param name="sender">Sender of event</param>
		/// <param name="e">Arguments of the click event</param>
		void OnRemoveClick(object sender, RoutedEventArgs e)
		{
			// Copy the selection first. Removing list items changes SelectedItems, and enumerating
			// it while removing would fail.
			List<ListBoxItem> selected = new List<ListBoxItem>();
			foreach (ListBoxItem listItem in this.itemListBox.SelectedItems)
				selected.Add(listItem);
			
			foreach (ListBoxItem listItem in selected)
			{
				CamOperation item = (CamOperation)listItem.Tag;
				// Record the label so that OK can delete the file stored under this name. Nothing
				// is deleted if the dialog is cancelled.
				this.deletedNames.Add(item.GetLabel());
				this.editedItems.Remove(item);
				this.itemListBox.Items.Remove(listItem);
			}
		}
		
		/// <summary>
		/// Change the name of the selected entry
		/// </summary>
		/// <param name="sender">Sender of event</param>
		/// <param name="e">Arguments of the click event</param>
		void OnRenameClick(object sender, RoutedEventArgs e)
		{
			ListBoxItem selectedItem = null;
			foreach (ListBoxItem listItem in this.itemListBox.SelectedItems)
			{
				selectedItem = listItem;
				break;
			}
			
			// Only the first selected entry is renamed.
			if (selectedItem == null)
				return;

			CamOperation item = (CamOperation)selectedItem.Tag;
			InputDialog dialog = new InputDialog();
			dialog.SetCaption(Localizer.Creator.Translate(StringDecoder.DecryptString2(687115310)) + StringDecoder.DecryptString2(687115605));
			dialog.SetValue(item.GetLabel());
			var result = dialog.ShowDialog();
			if (!result.GetValueOrDefault())
				return;
			
			bool isUnique = true;
			foreach (CamOperation other in this.editedItems)
				if (other != item && other.GetLabel() == dialog.GetValue())
				{
					isUnique = false;
					break;
				}

			if (ViewportControl.ParseText(dialog.GetValue(), 250, 164).Length == 0)
			{
				MessageBox.Show(Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660482)).Replace(StringDecoder.DecodeString5(1434660485), StringDecoder.DecodeString4(1467998786) + dialog.GetValue() + StringDecoder.DecryptString2(687115649)), Localizer.Creator.Translate(StringDecoder.DecryptString2(687115306)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			if (!isUnique)
			{
				MessageBox.Show(Localizer.Creator.Translate(StringDecoder.DecodeString(540081928)).Replace(StringDecoder.DecodeString(540081963), StringDecoder.ResolveString(1017064643) + dialog.GetValue() + StringDecoder.DecryptString(1890623903)), Localizer.Creator.Translate(StringDecoder.DecryptString(1890623900)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			// Record the old label before it is overwritten. The file stored under the previous
			// name is deleted on OK.
			string newLabel = ViewportControl.ParseText(dialog.GetValue(), 148, 202);
			if (newLabel != item.GetLabel())
				this.deletedNames.Add(item.GetLabel());
			item.SetLabel(newLabel);
			selectedItem.Content = item.GetLabel();
		}
	
		/// <summary>
		/// Move the entry up
		/// </summary>
		/// <param name="sender">Sender of event</param>
		/// <param name="e">Arguments of the click event</param>
		void OnMoveUpClick(object sender, RoutedEventArgs e)
		{
			ListBoxItem selectedItem = null;
			foreach (ListBoxItem listItem in this.itemListBox.SelectedItems)
			{
				selectedItem = listItem;
				break;
			}
			
			if (selectedItem == null)
				return;
			
			// List box items and editedItems are kept in the same order, so this index addresses
			// both.
			int index = this.itemListBox.Items.IndexOf(selectedItem);
			if (index <= 0)
				return;
			
			// Move the list box item and the entry the same way to keep both sequences aligned.
			this.itemListBox.Items.RemoveAt(index);
			this.itemListBox.Items.Insert(index - 1, selectedItem);
			
			CamOperation item = this.editedItems[index];
			this.editedItems.RemoveAt(index);
			this.editedItems.Insert(index - 1, item);
			// Select again, because removing the item from the list box dropped its selection.
			selectedItem.IsSelected = true;
		}
		
		/// <summary>
		/// Move the entry down
		/// </summary>
		/// <param name="sender">Sender of event</param>
		/// <param name="e">Arguments of the click event</param>
		void OnMoveDownClick(object sender, RoutedEventArgs e)
		{
			ListBoxItem selectedItem = null;
			foreach (ListBoxItem listItem in this.itemListBox.SelectedItems)
			{
				selectedItem = listItem;
				break;
			}
			
			if (selectedItem == null)
				return;
			
			int index = this.itemListBox.Items.IndexOf(selectedItem);
			// Nothing to do for the last entry, or if the item is not found.
			if (index >= this.editedItems.Count - 1)
				return;
			
			this.itemListBox.Items.RemoveAt(index);
			this.itemListBox.Items.Insert(index + 1, selectedItem);
			
			CamOperation item = this.editedItems[index];
			this.editedItems.RemoveAt(index);
			this.editedItems.Insert(index + 1, item);
			selectedItem.IsSelected = true;
		}
		
		/// <summary>
		/// Apply the changes and delete files of removed entries
		/// </summary>
		/// <param name="sender">Sender of event</param>
		/// <param name="e">Arguments of the click event</param>
		void OnOkClick(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult marks the dialog as confirmed for the caller.
			this.DialogResult = true;
			// Replace the caller's contents with the edited list in its current order.
			this.items.Clear();
			this.items.AddRange(this.editedItems);
			// A name can appear more than once, for example after repeated renames. Each
			// occurrence triggers a delete attempt.
			foreach (string deletedName in this.deletedNames)
			{
				string fileName = deletedName;
				if (fileName != null)
				{
					// Build the file name from the label: invalid name characters and spaces
					// become '_'. For example "End mill 6" becomes "End_mill_6".
					char[] invalidChars = AppSettings2.GetInvalidNameChars(842, 873);
					for (int i = 0; i < invalidChars.Length; i++)
						fileName = fileName.Replace(invalidChars[i], '_');
					fileName = fileName.Replace(' ', '_');
					FileHelper.Delete(string.Concat(AppInfo.GetDataPath(), StringDecoder.DecodeString6(224054044), fileName, StringDecoder.DecodeString2(1906432571)));
				}
			}

			Close();
		}
		
		/// <summary>
		/// Quit without saving changes
		/// </summary>
		/// <param name="sender">Sender of event</param>
		/// <param name="e">Arguments of the click event</param>
		void OnCancelClick(object sender, RoutedEventArgs e)
		{
			// False tells the caller nothing was applied. The working copy is discarded.
			DialogResult = false;
			Close();
		}
	}
}
