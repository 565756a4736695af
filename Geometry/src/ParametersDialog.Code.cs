/*
 * Handles the buttons of the editor's two lists: the tools inside the selected group, and the
 * groups themselves. Every naming action follows the same path. An InputDialog2 prompt comes
 * first, then a uniqueness test on the trimmed text, then checks for invalid characters and for
 * blank input, and any failure shows a translated message box. Changes go to the working copy in
 * libraries and currentTools, and to the list box and combo box in step, so list positions and
 * group lookups by description stay aligned. Tools that are removed or renamed are queued in
 * removedTools for OnOkClick.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
	public partial class ItemEditorWindow : Window
	{
		/// <summary>
		/// Creates a new MillTool under a name the user types, appends it to both currentTools and
		/// the list box, and selects it.
		/// </summary>
		void OnAddItemClick(object sender, RoutedEventArgs e)
		{
			InputDialog2 dialog = new InputDialog2();
			dialog.SetPromptText(DocumentManager.Catalog.Translate(StringDecoder.DecodeString4(978986855)) + StringDecoder.DecodeString4(978986941));
			if (dialog.ShowDialog() != true)
				return;

			// The uniqueness check compares the trimmed input, the form the name is stored in.
			bool unique = true;
			foreach (ToolOperation tool in currentTools)
			{
				if (tool.GetProgramName() == dialog.GetInputText().Trim())
				{
					unique = false;
					break;
				}
			}

			string name = dialog.GetInputText();
			// Rejects the name if it contains any character from Path.GetInvalidFileNameChars; the
			// message inserts the raw name, wrapped in two fixed strings, and the dialog title
			// into translated text.
			foreach (char ch in name)
			{
				foreach (char invalid in Path.GetInvalidFileNameChars())
				{
					if (invalid == ch)
					{
						MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.DecryptString2(920046624)).Replace(StringDecoder.DecryptString2(920047102), StringDecoder.DecryptString4(1188681504) + name + StringDecoder.DecodeText(1401822843)).Replace(StringDecoder.DecodeString2(417595481), strDialogTitle), DocumentManager.Catalog.Translate(StringDecoder.DecryptString3(871139976)), MessageBoxButton.OK, MessageBoxImage.Hand);
						return;
					}
				}
			}
			// Blank or whitespace-only input such as "   " trims to length 0 and is refused. This
			// check follows the character check, so a name failing both reports the character
			// error.
			if (name.Trim().Length == 0)
			{
				MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.DecodeString3(1596659442)).Replace(StringDecoder.DecodeString3(1596659404), StringDecoder.DecodeString(1390533164) + name + StringDecoder.DecodeString4(978986826)), DocumentManager.Catalog.Translate(StringDecoder.DecodeString4(978986825)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			// Duplicates are reported last, even though uniqueness was computed before the other
			// checks.
			if (!unique)
			{
				MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.DecodeString2(417595480)).Replace(StringDecoder.DecodeString2(417595463), StringDecoder.DecodeText(1401822840) + name + StringDecoder.ResolveCachedString(1265196802)), DocumentManager.Catalog.Translate(StringDecoder.ResolveCachedString(1265196911)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			MillTool newTool = new MillTool();
			// The stored name is the trimmed text, e.g. "  Drill " becomes "Drill".
			newTool.SetProgramName(name.Trim());
			currentTools.Add(newTool);
			// Clearing the selection first leaves the new item as the only selected one, so
			// handlers that take the last of SelectedItems pick it.
			itemListBox.UnselectAll();
			AddToolItem(newTool).IsSelected = true;
		}

		/// <summary>
		/// Duplicates the last selected tool under a new name. Prompting and validation match
		/// OnAddItemClick; a fresh MillTool is then named, added to currentTools and filled by
		/// CopyFrom from the source.
		/// </summary>
		void OnEditItemClick(object sender, RoutedEventArgs e)
		{
			InputDialog2 dialog = new InputDialog2();
			dialog.SetPromptText(DocumentManager.Catalog.Translate(StringDecoder.DecryptString2(920046627)) + StringDecoder.DecryptString2(920046626));
			if (dialog.ShowDialog() != true)
				return;

			bool unique = true;
			foreach (ToolOperation tool in currentTools)
			{
				if (tool.GetProgramName() == dialog.GetInputText().Trim())
				{
					unique = false;
					break;
				}
			}

			string name = dialog.GetInputText();
			foreach (char ch in name)
			{
				foreach (char invalid in Path.GetInvalidFileNameChars())
				{
					if (invalid == ch)
					{
						MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.DecodeString2(417595483)).Replace(StringDecoder.DecodeString2(417595463), StringDecoder.DecodeText(1401822840) + name + StringDecoder.ResolveCachedString(1265196802)).Replace(StringDecoder.DecryptString3(871139981), strDialogTitle), DocumentManager.Catalog.Translate(StringDecoder.DecodeString3(1596659395)), MessageBoxButton.OK, MessageBoxImage.Hand);
						return;
					}
				}
			}
			if (name.Trim().Length == 0)
			{
				MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.DecryptString(428062817)).Replace(StringDecoder.DecryptString(428062822), StringDecoder.DecodeString4(978986989) + name + StringDecoder.DecryptString2(920047030)), DocumentManager.Catalog.Translate(StringDecoder.DecryptString2(920047067)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			if (!unique)
			{
				MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.DecodeString2(417595480)).Replace(StringDecoder.DecodeString2(417595463), StringDecoder.DecodeText(1401822840) + name + StringDecoder.ResolveCachedString(1265196802)), DocumentManager.Catalog.Translate(StringDecoder.ResolveCachedString(1265196911)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			MillTool source = null;
			// With several items selected the loop leaves source set to the last one; with none
			// selected source stays null and the copy is refused below. Each tag is cast to
			// MillTool.
			foreach (ListBoxItem item in itemListBox.SelectedItems)
				source = (MillTool)item.Tag;

			if (source == null)
			{
				MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.DecodeString2(417595482)), DocumentManager.Catalog.Translate(StringDecoder.DecodeText(1401822848)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			MillTool newTool = new MillTool();
			newTool.SetProgramName(name.Trim());
			currentTools.Add(newTool);
			newTool.CopyFrom(source);
			itemListBox.UnselectAll();
			AddToolItem(newTool).IsSelected = true;
		}

		/// <summary>
		/// Renames the last selected tool in place; the ListBoxItem and its tagged tool keep their
		/// identity, and only the name and shown text change.
		/// </summary>
		void OnRenameItemClick(object sender, RoutedEventArgs e)
		{
			ListBoxItem selectedItem = null;
			foreach (ListBoxItem item in itemListBox.SelectedItems)
				selectedItem = item;
			if (selectedItem == null)
				return;

			ToolOperation tool = (ToolOperation)selectedItem.Tag;
			InputDialog2 dialog = new InputDialog2();
			dialog.SetPromptText(DocumentManager.Catalog.Translate(StringDecoder.DecodeString2(417595485)) + StringDecoder.DecodeString2(417595484));
			// The prompt is pre-filled with the current name.
			dialog.SetInputText(tool.GetProgramName());
			if (dialog.ShowDialog() != true)
				return;

			bool unique = true;
			foreach (ToolOperation other in currentTools)
			{
				// Skipping the tool itself lets the user confirm its current name, e.g. "Drill"
				// unchanged or "Drill  ", which trims to the same text.
				if (other == tool)
					continue;
				if (other.GetProgramName() == dialog.GetInputText().Trim())
				{
					unique = false;
					break;
				}
			}

			string name = dialog.GetInputText();
			foreach (char ch in name)
			{
				foreach (char invalid in Path.GetInvalidFileNameChars())
				{
					if (invalid == ch)
					{
						MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.DecryptString4(1188681662)).Replace(StringDecoder.DecryptString4(1188681630), StringDecoder.DecryptString2(920046935) + name + StringDecoder.DecodeString2(417595602)).Replace(StringDecoder.DecodeText(1401823087), strDialogTitle), DocumentManager.Catalog.Translate(StringDecoder.ResolveCachedString(1265196911)), MessageBoxButton.OK, MessageBoxImage.Hand);
						return;
					}
				}
			}
			if (name.Trim().Length == 0)
			{
				MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.DecodeString(1390533465)).Replace(StringDecoder.DecodeString(1390533301), StringDecoder.DecodeString3(1596659352) + name + StringDecoder.DecryptString(428062961)), DocumentManager.Catalog.Translate(StringDecoder.DecryptString(428062837)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			if (!unique)
			{
				MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.DecryptString4(1188681649)).Replace(StringDecoder.DecryptString4(1188681630), StringDecoder.DecryptString2(920046935) + name + StringDecoder.DecodeString2(417595602)), DocumentManager.Catalog.Translate(StringDecoder.DecodeString2(417595494)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			// The tool is queued in removedTools before its name changes; OnOkClick later passes
			// each queued tool's GetLabel to FileUtilities.DeleteQuietly.
			removedTools.Add(tool);
			tool.SetProgramName(name.Trim());
			// Content is read back from the tool, so the list shows exactly the stored, trimmed
			// name.
			selectedItem.Content = tool.GetProgramName();
		}

		void OnRemoveItemClick(object sender, RoutedEventArgs e)
		{
			// SelectedItems is copied first because removing items from Items changes
			// SelectedItems, which could not then be enumerated directly.
			List<ListBoxItem> selectedItems = new List<ListBoxItem>();
			foreach (ListBoxItem item in itemListBox.SelectedItems)
				selectedItems.Add(item);

			foreach (ListBoxItem item in selectedItems)
			{
				ToolOperation tool = (ToolOperation)item.Tag;
				// Each removed tool is queued for OnOkClick and dropped from both the working
				// library and the list box.
				removedTools.Add(tool);
				currentTools.Remove(tool);
				itemListBox.Items.Remove(item);
			}
		}

		/// <summary>
		/// Copies the selected tools into another group, chosen in an OverlayWindow combo box. The
		/// choices are every library in the working copy except the one whose description matches
		/// the current group, and one fixed description is shown under a translated caption
		/// instead.
		/// </summary>
		void OnCopyToLibraryClick(object sender, RoutedEventArgs e)
		{
			List<ListBoxItem> selectedItems = new List<ListBoxItem>();
			foreach (ListBoxItem item in itemListBox.SelectedItems)
				selectedItems.Add(item);

			OverlayWindow dialog = new OverlayWindow();
			dialog.StatusLabel.Content = DocumentManager.Catalog.Translate(StringDecoder.DecodeText(1401822927));
			foreach (ToolLibrary entry in libraries)
			{
				if (entry.Description() != currentTools.Description())
				{
					ComboBoxItem comboItem = new ComboBoxItem();
					comboItem.Content = entry.Description();
					if (entry.Description() == StringDecoder.DecryptString(428062858))
						comboItem.Content = DocumentManager.Catalog.Translate(StringDecoder.DecodeString3(1596659434));
					comboItem.Tag = entry;
					dialog.ModeBox.Items.Add(comboItem);
				}
			}
			dialog.ModeBox.SelectedIndex = 0;
			if (dialog.ShowDialog() != true)
				return;

			ToolLibrary target = (dialog.ModeBox.SelectedItem as ComboBoxItem).Tag as ToolLibrary;
			foreach (ListBoxItem item in selectedItems)
			{
				ToolOperation tool = (ToolOperation)item.Tag;
				bool overwrite = true;
				// If the target already holds this name, the user is asked to confirm. Any answer
				// but Yes skips only this tool, and the remaining tools are still processed.
				if (target.FindByName(tool.GetProgramName()) != null)
				{
					if (MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.DecodeString4(978986643)).Replace(StringDecoder.DecodeString4(978986827), tool.GetProgramName()), StringDecoder.DecodeText(1401822842), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
						overwrite = false;
				}
				if (overwrite)
					target.Upsert(tool.GetProgramName(), tool.Clone());
			}

			// The group combo box then switches to the target, matched by description because its
			// tags need not be the same objects as those in libraries.
			foreach (ComboBoxItem comboItem in groupComboBox.Items)
			{
				if ((comboItem.Tag as ToolLibrary).Description() == target.Description())
				{
					groupComboBox.SelectedItem = comboItem;
					break;
				}
			}
		}

		/// <summary>
		/// Moves the last selected tool one place up. The list-box index is reused as the index
		/// into currentTools, which relies on both holding the tools in the same order;
		/// FillToolList sets that order, and every move shifts both alike.
		/// </summary>
		void OnMoveItemUpClick(object sender, RoutedEventArgs e)
		{
			ListBoxItem selectedItem = null;
			foreach (ListBoxItem item in itemListBox.SelectedItems)
				selectedItem = item;
			if (selectedItem == null)
				return;

			int index = itemListBox.Items.IndexOf(selectedItem);
			// Index 0 (already first) and -1 (not found) leave everything unchanged.
			if (index <= 0)
				return;

			// E.g. the item at index 2 is removed and reinserted at 1, and the tool at
			// currentTools[2] moves to 1 in the same way.
			itemListBox.Items.RemoveAt(index);
			itemListBox.Items.Insert(index - 1, selectedItem);
			ToolOperation tool = currentTools[index];
			currentTools.RemoveAt(index);
			currentTools.Insert(index - 1, tool);
			// Removing the item from Items cleared its selection, so it is selected again.
			selectedItem.IsSelected = true;
		}

		void OnMoveItemDownClick(object sender, RoutedEventArgs e)
		{
			ListBoxItem selectedItem = null;
			foreach (ListBoxItem item in itemListBox.SelectedItems)
				selectedItem = item;
			if (selectedItem == null)
				return;

			int index = itemListBox.Items.IndexOf(selectedItem);
			// A tool already last stays put; in a group of 4, only indices 0 to 2 can move down.
			if (index >= currentTools.Count - 1)
				return;

			itemListBox.Items.RemoveAt(index);
			itemListBox.Items.Insert(index + 1, selectedItem);
			ToolOperation tool = currentTools[index];
			currentTools.RemoveAt(index);
			currentTools.Insert(index + 1, tool);
			selectedItem.IsSelected = true;
		}

		/// <summary>
		/// Switches the tool list to the chosen group. The combo tag is used only for its
		/// description: the tools shown come from libraries, looked up by that description, so tags
		/// that are originals or separate clones still resolve to the editable working instance.
		/// </summary>
		void OnGroupSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			library = (groupComboBox.SelectedItem as ComboBoxItem).Tag as ToolLibrary;
			currentTools = libraries.FindByName(library.Description());
			FillToolList();
			// The first tool is selected whenever the group has any.
			if (itemListBox.Items.Count > 0)
				itemListBox.SelectedIndex = 0;

			// Rename and remove are disabled for one group identified by a fixed description.
			bool enabled = library.Description() != StringDecoder.DecodeText(1401822842);
			renameGroupButton.IsEnabled = enabled;
			removeGroupButton.IsEnabled = enabled;
		}

		/// <summary>
		/// Adds a new group. The prompt and checks mirror OnAddItemClick, but the name is compared
		/// with existing library descriptions and tested against Path.GetInvalidPathChars, a
		/// narrower set than the file-name characters used for tools.
		/// </summary>
		void OnAddGroupClick(object sender, RoutedEventArgs e)
		{
			InputDialog2 dialog = new InputDialog2();
			dialog.SetPromptText(DocumentManager.Catalog.Translate(StringDecoder.DecodeString4(978986855)) + StringDecoder.DecodeString4(978986941));
			if (dialog.ShowDialog() == true)
			{
				bool unique = true;
				foreach (ToolLibrary entry in libraries)
				{
					if (entry.Description() == dialog.GetInputText().Trim())
					{
						unique = false;
						break;
					}
				}

				string name = dialog.GetInputText();
				foreach (char ch in name)
				{
					foreach (char invalid in Path.GetInvalidPathChars())
					{
						if (invalid == ch)
						{
							MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.DecryptString2(920046624)).Replace(StringDecoder.DecryptString2(920047102), StringDecoder.DecryptString4(1188681504) + name + StringDecoder.DecodeText(1401822843)).Replace(StringDecoder.DecodeString2(417595481), strDialogTitle), DocumentManager.Catalog.Translate(StringDecoder.DecryptString3(871139976)), MessageBoxButton.OK, MessageBoxImage.Hand);
							return;
						}
					}
				}

				// Unlike the tool handlers, a blank or duplicate name here does not return early,
				// so the visibility update at the end still runs.
				if (name.Trim().Length == 0)
				{
					MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.DecodeString3(1596659442)).Replace(StringDecoder.DecodeString3(1596659404), StringDecoder.DecodeString(1390533164) + name + StringDecoder.DecodeString4(978986826)), DocumentManager.Catalog.Translate(StringDecoder.DecodeString4(978986825)), MessageBoxButton.OK, MessageBoxImage.Hand);
				}
				else if (!unique)
				{
					MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.DecodeString(1390533280)).Replace(StringDecoder.DecodeString(1390533301), StringDecoder.DecodeString3(1596659352) + name + StringDecoder.DecryptString(428062961)), DocumentManager.Catalog.Translate(StringDecoder.DecryptString(428062837)), MessageBoxButton.OK, MessageBoxImage.Hand);
				}
				else
				{
					ToolLibrary newLibrary = new ToolLibrary();
					newLibrary.SetDescription(name.Trim());
					// Name joins the Name of a library found by a fixed key in the working copy, a
					// fixed separator and the new description.
					newLibrary.SetName(libraries.FindByName(StringDecoder.DecryptString3(871140242)).Name() + StringDecoder.ResolveCachedString(1265196882) + newLibrary.Description());

					ComboBoxItem comboItem = new ComboBoxItem();
					comboItem.Content = newLibrary.Description();
					comboItem.Tag = newLibrary;
					// library and the combo tag refer to newLibrary, while libraries receives a
					// Clone of it; later lookups go by description, which links the two.
					library = newLibrary;

					// The new group starts with one tool, cloned from a fixed tool of a fixed
					// library in the committed EntityList.Instance rather than in the working
					// copy.
					newLibrary.Add(EntityList.Instance.FindByName(StringDecoder.DecryptString(428062858)).FindByName(StringDecoder.DecryptString(428062823)).Clone());
					libraries.Add(newLibrary.Clone());
					// Items.Add returns the new item's position, which is selected at once.
					groupComboBox.SelectedIndex = groupComboBox.Items.Add(comboItem);
				}
			}

			// Runs after a cancelled dialog, a blank name or a duplicate too; the delete button
			// shows only while more than one library exists.
			if (libraries.Count > 1)
				deleteGroupVisibilityButton.Visibility = Visibility.Visible;
			else
				deleteGroupVisibilityButton.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Duplicates the current group. The selected library is cloned with its contents, given
		/// the new description and a name built as in OnAddGroupClick, and added while the original
		/// stays in libraries.
		/// </summary>
		void OnEditGroupClick(object sender, RoutedEventArgs e)
		{
			InputDialog2 dialog = new InputDialog2();
			dialog.SetPromptText(DocumentManager.Catalog.Translate(StringDecoder.DecryptString2(920046627)) + StringDecoder.DecryptString2(920046626));
			if (dialog.ShowDialog() == true)
			{
				bool unique = true;
				foreach (ToolLibrary entry in libraries)
				{
					if (entry.Description() == dialog.GetInputText().Trim())
					{
						unique = false;
						break;
					}
				}

				string name = dialog.GetInputText();
				foreach (char ch in name)
				{
					foreach (char invalid in Path.GetInvalidPathChars())
					{
						if (invalid == ch)
						{
							MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.DecodeString2(417595483)).Replace(StringDecoder.DecodeString2(417595463), StringDecoder.DecodeText(1401822840) + name + StringDecoder.ResolveCachedString(1265196802)).Replace(StringDecoder.DecryptString3(871139981), strDialogTitle), DocumentManager.Catalog.Translate(StringDecoder.DecodeString3(1596659395)), MessageBoxButton.OK, MessageBoxImage.Hand);
							return;
						}
					}
				}

				if (name.Trim().Length == 0)
				{
					MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.DecryptString(428062817)).Replace(StringDecoder.DecryptString(428062822), StringDecoder.DecodeString4(978986989) + name + StringDecoder.DecryptString2(920047030)), DocumentManager.Catalog.Translate(StringDecoder.DecryptString2(920047067)), MessageBoxButton.OK, MessageBoxImage.Hand);
				}
				else if (!unique)
				{
					MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.DecodeString(1390533280)).Replace(StringDecoder.DecodeString(1390533301), StringDecoder.DecodeString3(1596659352) + name + StringDecoder.DecryptString(428062961)), DocumentManager.Catalog.Translate(StringDecoder.DecryptString(428062837)), MessageBoxButton.OK, MessageBoxImage.Hand);
				}
				else
				{
					ToolLibrary newLibrary = library.Clone();
					newLibrary.SetDescription(name.Trim());
					newLibrary.SetName(libraries.FindByName(StringDecoder.DecodeString4(978986909)).Name() + StringDecoder.DecryptString(428062868) + newLibrary.Description());

					ComboBoxItem comboItem = new ComboBoxItem();
					comboItem.Content = newLibrary.Description();
					comboItem.Tag = newLibrary;
					library = newLibrary;

					libraries.Add(newLibrary.Clone());
					groupComboBox.SelectedIndex = groupComboBox.Items.Add(comboItem);
				}
			}

			if (libraries.Count > 1)
				deleteGroupVisibilityButton.Visibility = Visibility.Visible;
			else
				deleteGroupVisibilityButton.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Renames the current group by replacing it: a clone gets the new description and name,
		/// the old library is removed from libraries and the combo box, and the clone takes its
		/// place. One group with a fixed description cannot be renamed.
		/// </summary>
		void OnRenameGroupClick(object sender, RoutedEventArgs e)
		{
			if (library.Description() == StringDecoder.DecryptString2(920046895))
				return;

			InputDialog2 dialog = new InputDialog2();
			dialog.SetPromptText(DocumentManager.Catalog.Translate(StringDecoder.ResolveCachedString(1265196866)) + StringDecoder.ResolveCachedString(1265197037));
			if (dialog.ShowDialog() != true)
				return;

			bool unique = true;
			// Every library is compared, including the one being renamed, so re-entering the
			// current description is reported as a duplicate.
			foreach (ToolLibrary entry in libraries)
			{
				if (entry.Description() == dialog.GetInputText().Trim())
				{
					unique = false;
					break;
				}
			}

			string name = dialog.GetInputText();
			foreach (char ch in name)
			{
				foreach (char invalid in Path.GetInvalidPathChars())
				{
					if (invalid == ch)
					{
						MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.DecodeString(1390533281)).Replace(StringDecoder.DecodeString(1390533301), StringDecoder.DecodeString3(1596659352) + name + StringDecoder.DecryptString(428062961)).Replace(StringDecoder.DecodeString4(978986857), strDialogTitle), DocumentManager.Catalog.Translate(StringDecoder.DecryptString2(920047067)), MessageBoxButton.OK, MessageBoxImage.Hand);
						return;
					}
				}
			}
			if (name.Trim().Length == 0)
			{
				MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.DecodeString2(417595460)).Replace(StringDecoder.DecodeString2(417595463), StringDecoder.DecodeText(1401822840) + name + StringDecoder.ResolveCachedString(1265196802)), DocumentManager.Catalog.Translate(StringDecoder.ResolveCachedString(1265196911)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			if (!unique)
			{
				MessageBox.Show(DocumentManager.Catalog.Translate(StringDecoder.ResolveCachedString(1265196867)).Replace(StringDecoder.ResolveCachedString(1265196864), StringDecoder.DecryptString3(871140102) + name + StringDecoder.DecodeString3(1596659394)), DocumentManager.Catalog.Translate(StringDecoder.DecodeString3(1596659395)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			ToolLibrary newLibrary = library.Clone();
			newLibrary.SetDescription(name.Trim());
			newLibrary.SetName(libraries.FindByName(StringDecoder.DecryptString3(871140242)).Name() + StringDecoder.ResolveCachedString(1265196882) + newLibrary.Description());

			ComboBoxItem comboItem = new ComboBoxItem();
			comboItem.Content = newLibrary.Description();
			comboItem.Tag = newLibrary;
			// RemoveLibrary must run while library still refers to the old group, because it
			// removes by library's description; reassigning library first would remove the clone's
			// entry instead.
			RemoveLibrary(library);
			// The clone itself goes into libraries here, so the combo tag and the working-copy
			// entry are the same object.
			libraries.Add(newLibrary);
			library = newLibrary;
			groupComboBox.SelectedIndex = groupComboBox.Items.Add(comboItem);
		}

		void OnRemoveGroupClick(object sender, RoutedEventArgs e)
		{
			// Removal is refused for one group identified by a fixed description.
			if (library.Description() != StringDecoder.DecodeString2(417595552))
				RemoveLibrary(library);
		}

		/// <summary>
		/// Removes a group from the working copy and from the combo box. The libraries entry is
		/// found by the description of the library field, but the combo item is found by reference
		/// equality with entry, so entry must be the very object tagged on an item. E.g. with
		/// groups A, B, C and B current, B leaves libraries, the search stops at 1, the first group
		/// is selected, then item 1 is removed.
		/// </summary>
		void RemoveLibrary(ToolLibrary entry)
		{
			libraries.Remove(libraries.FindByName(library.Description()));
			int index = 0;
			foreach (ComboBoxItem item in groupComboBox.Items)
			{
				if (item.Tag == (object)entry)
					break;
				index++;
			}
			groupComboBox.SelectedIndex = 0;
			groupComboBox.Items.RemoveAt(index);

			if (libraries.Count > 1)
				deleteGroupVisibilityButton.Visibility = Visibility.Visible;
			else
				deleteGroupVisibilityButton.Visibility = Visibility.Collapsed;
		}
	}
}
