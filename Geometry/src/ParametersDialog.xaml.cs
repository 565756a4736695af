/*
 * Sets up the item editor and either commits or discards its work. The constructor clones the
 * committed EntityList.Instance into libraries, so every edit in the window changes only that
 * copy. OnOkClick points each workbook operation at the edited tool with the same group and
 * program name, and recalculates shapes whose safe height or tool kind changed. It then publishes
 * the copy as EntityList.Instance and deletes the labels of queued tools, while Cancel simply
 * drops the copy. Window placement, splitter width and viewport size are kept through
 * PropertyBag2, and captions follow the catalog's language.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
	public partial class ItemEditorWindow : Window
	{
		/// <summary>
		/// The group currently chosen in the combo box.
		/// </summary>
		ToolLibrary library;
		/// <summary>
		/// Working copy of all groups, committed only by OnOkClick.
		/// </summary>
		EntityList libraries;
		/// <summary>
		/// Tools of the current group inside libraries, shared by the list box, property and move
		/// handlers.
		/// </summary>
		ToolLibrary currentTools;
		BaseRecordSource editedObject;
		ToolOperation selectedTool;
		/// <summary>
		/// Tools removed or renamed while the window is open; their labels are deleted only on OK.
		/// </summary>
		List<ToolOperation> removedTools;
		Workbook workbook;
		/// <summary>
		/// Inserted into the invalid-character messages.
		/// </summary>
		string strDialogTitle = "TORVITRO CAD";

		public ItemEditorWindow(ToolLibrary library, Workbook workbook)
		{
			InitializeComponent();
			this.workbook = workbook;
			DocumentManager.Catalog.AddLanguageChanged(new EventHandler(OnLanguageChanged));
			UpdateTexts();

			this.library = library;
			libraries = EntityList.Instance.Clone();
			// currentTools is looked up in the clone by description, so edits to it touch only the
			// working copy.
			currentTools = libraries.FindByName(library.Description());
			removedTools = new List<ToolOperation>();
			FillToolList();

			groupComboBox.Items.Clear();
			// The combo box is filled from the committed list, so its tags are the original
			// objects; OnGroupSelectionChanged maps them back into libraries by description.
			foreach (ToolLibrary entry in EntityList.Instance)
			{
				ComboBoxItem item = new ComboBoxItem();
				if (entry.Description() == StringDecoder.DecryptString2(920046895))
					item.Content = DocumentManager.Catalog.Translate(StringDecoder.DecodeString(1390533468));
				else
					item.Content = entry.Description();
				item.Tag = entry;
				int index = groupComboBox.Items.Add(item);
				if (library.Description() == entry.Description())
					groupComboBox.SelectedIndex = index;

				// Evaluated on every pass, so after the loop the delete button shows only when
				// more than one group exists.
				if (groupComboBox.Items.Count > 1)
					deleteGroupVisibilityButton.Visibility = Visibility.Visible;
				else
					deleteGroupVisibilityButton.Visibility = Visibility.Collapsed;
			}
			autoSaveCheckBox.IsChecked = PropertyBag2.Instance.GetBool(StringDecoder.ResolveCachedString(1265196909));
		}

		void OnLanguageChanged(object sender, EventArgs e)
		{
			UpdateTexts();
		}

		void UpdateTexts()
		{
			okButton.Content = DocumentManager.Catalog.Translate(StringDecoder.DecodeString(1390533262));
			cancelButton.Content = DocumentManager.Catalog.Translate(StringDecoder.DecryptString(428062797));

			// Each translated text serves both the matching tool button and group button.
			string addText = DocumentManager.Catalog.Translate(StringDecoder.DecodeText(1401823082));
			addItemButton.Content = addText;
			addGroupButton.Content = addText;

			string removeText = DocumentManager.Catalog.Translate(StringDecoder.DecodeText(1401822861));
			removeItemButton.Content = removeText;
			removeGroupButton.Content = removeText;

			string editText = DocumentManager.Catalog.Translate(StringDecoder.DecodeText(1401823083));
			editItemButton.Content = editText;
			editGroupButton.Content = editText;

			string renameText = DocumentManager.Catalog.Translate(StringDecoder.DecodeText(1401823084));
			moveItemDownButton.Content = renameText;
			renameGroupButton.Content = renameText;

			deleteGroupVisibilityButton.Content = DocumentManager.Catalog.Translate(StringDecoder.DecryptString2(920046631));
			titleLabel.Content = DocumentManager.Catalog.Translate(StringDecoder.DecodeText(1401822927));
			descriptionLabel.Content = DocumentManager.Catalog.Translate(StringDecoder.DecryptString3(871139983));
			autoSaveCheckBox.Content = DocumentManager.Catalog.Translate(StringDecoder.DecodeString(1390533471));
		}

		void OnWindowLoaded(object sender, RoutedEventArgs e)
		{
			// The grid takes the list box's background, and the first tool is selected when the
			// group has any.
			propertyGrid.Background = itemListBox.Background;
			if (currentTools.Count > 0)
				itemListBox.SelectedIndex = 0;

			Left = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeText(1401823085), Left);
			Top = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString3(1596659433), Top);
			Width = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString2(920046630), Width);
			Height = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.ResolveCachedString(1265196899), Height);
			// The splitter column defaults to 260; a stored width wider than the window, e.g. 900
			// in a 700-wide window, is replaced by 300.
			layoutGrid.ColumnDefinitions[0].Width = new GridLength(PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString2(920046625), 260.0));
			if (layoutGrid.ColumnDefinitions[0].Width.Value > Width)
				layoutGrid.ColumnDefinitions[0].Width = new GridLength(300.0);
			// The grid's viewport size defaults to 200.
			propertyGrid.ViewportSize = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString(428062819), 200.0);
		}

		void OnWindowClosing(object sender, CancelEventArgs e)
		{
			PropertyBag2.Instance.SetValue(StringDecoder.DecodeString(1390533470), Left);
			PropertyBag2.Instance.SetValue(StringDecoder.DecryptString(428062816), Top);
			PropertyBag2.Instance.SetValue(StringDecoder.DecryptString2(920046630), Width);
			PropertyBag2.Instance.SetValue(StringDecoder.DecodeText(1401823086), Height);
			// ActualWidth, the rendered width of the column, is what gets stored.
			PropertyBag2.Instance.SetValue(StringDecoder.DecryptString3(871139982), layoutGrid.ColumnDefinitions[0].ActualWidth);
			PropertyBag2.Instance.SetValue(StringDecoder.DecryptString(428062819), propertyGrid.ViewportSize);
		}

		void OnOkClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			foreach (OperationList operation in workbook.Sheets2())
			{
				bool changed = false;
				// Each operation's group is looked up by its tool's GetNotes and the tool by its
				// program name; when both exist the operation takes the edited tool.
				ToolLibrary entry = libraries.FindByName(operation.Tool().GetNotes());
				if (entry != null)
				{
					ToolOperation tool = entry.FindByName(operation.Tool().GetProgramName());
					if (tool != null)
					{
						// Only a change in safe height or tool kind marks the operation for
						// recalculation; other edits are applied without recomputing its elements.
						if ((tool as MillTool).GetSafeHeight() != (operation.Tool() as MillTool).GetSafeHeight())
							changed = true;
						if ((tool as MillTool).GetToolKind() != (operation.Tool() as MillTool).GetToolKind())
							changed = true;
						operation.Tool(tool);
					}
				}
				if (changed)
				{
					foreach (ShapeElement element in operation)
					{
						// Each element runs UpdateState before Recalculate.
						element.UpdateState();
						element.Recalculate();
					}
				}
			}

			// The working copy becomes the committed list only after the workbook has been
			// updated, and the queued labels are deleted after that.
			EntityList.Instance = libraries;
			foreach (ToolOperation removed in removedTools)
				FileUtilities.DeleteQuietly(removed.GetLabel());
			Close();
		}

		void OnCancelClick(object sender, RoutedEventArgs e)
		{
			// Nothing is committed: libraries and removedTools are dropped with the window, so
			// EntityList.Instance and the files stay unchanged.
			DialogResult = false;
			Close();
		}

		void OnAutoSaveClick(object sender, RoutedEventArgs e)
		{
			// The nullable IsChecked value is stored under the same key the constructor reads.
			PropertyBag2.Instance.SetValue(StringDecoder.ResolveCachedString(1265196909), autoSaveCheckBox.IsChecked);
		}
	}
}
