/*
 * Drives the property pane of the item editor. Selecting a tool in the list makes it the edited
 * object, and each of its properties becomes a grid row whose kind follows the value's runtime
 * type. Edits made in a row's editor are written back through SetProperty. Rows are keyed by
 * property index, so a grid item's position equals the index passed to GetPropertyValue and
 * SetProperty. editedObject and selectedTool are shared with the window's other handlers, and
 * after each refresh a bitmap preview is shown for mill tools.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class ItemEditorWindow : Window
	{
		/// <summary>
		/// Writes an edited value back to editedObject, taking the editor's position in
		/// propertyGrid as the property index; the whole handler runs between
		/// AppEnvironment.BeginUpdate and EndUpdate.
		/// </summary>
		void OnPropertyValueChanged(object sender, EventArgs e)
		{
			AppEnvironment.BeginUpdate(false);
			ValueEditor editor = sender as ValueEditor;
			// SetProperty reports whether the value was taken. If it was, only that row is rebuilt
			// and font families are reapplied to every row. If not, the grid is rebuilt from
			// scratch so it shows the stored values again.
			bool updated = editedObject.SetProperty(propertyGrid.IndexOfItem(editor), editor.Value());
			if (updated)
			{
				AddPropertyRow(propertyGrid.IndexOfItem(editor));
				if (editedObject.IsPropertySupported())
				{
					for (int i = 0; i < editedObject.GetPropertyCount(); i++)
					{
						FontFamily font = editedObject.GetFontFamily(i);
						if (font != null)
							propertyGrid.SetItemFontFamily(i, font);
					}
				}
				UpdatePreviewImage();
			}
			else
			{
				propertyGrid.RebuildRows(0);
				ShowProperties(editedObject);
			}
			AppEnvironment.EndUpdate(false);
		}

		void UpdatePreviewImage()
		{
			// Only mill tools have a preview; for any other tool the current image and its
			// visibility stay as they were.
			if (!(selectedTool is MillTool))
				return;
			string shapeKey = ((MillTool)selectedTool).GetShapeKey();
			try
			{
				// The default path joins the data folder, a fixed part, the tool's shape key and a
				// fixed suffix; an existing file at the tool's own output path takes precedence.
				string path = string.Concat(AppEnvironment.GetDataFolder(), StringDecoder.ResolveCachedString(1265196898), shapeKey, StringDecoder.DecodeString3(1596659432));
				if (selectedTool.GetOutputPath() != null && File.Exists(selectedTool.GetOutputPath()))
					path = selectedTool.GetOutputPath();
				// If neither file exists nothing changes here, so an earlier preview can remain
				// visible.
				if (File.Exists(path))
				{
					BitmapImage image = new BitmapImage(new Uri(path));
					previewBorder.Visibility = Visibility.Visible;
					previewImage.Source = image;
				}
			}
			catch (Exception ex)
			{
				FileLogger.Write(new object[] { ex.Message });
				previewBorder.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Makes source the object behind the grid (null clears it) and adds one row per property
		/// in index order. It then applies the source's display order and pinned indices, and
		/// refreshes the preview in every case.
		/// </summary>
		void ShowProperties(BaseRecordSource source)
		{
			editedObject = source;
			if (editedObject != null)
			{
				propertyGrid.RebuildRows(-1);
				int count = editedObject.GetPropertyCount();
				for (int i = 0; i < count; i++)
					AddPropertyRow(i);
				propertyGrid.SetVisibleIndices(editedObject.GetDisplayOrder());
				propertyGrid.SetPinnedIndices(editedObject.GetExtendedOrder());
			}
			else
			{
				propertyGrid.RebuildRows(-1);
			}
			propertyGrid.Reload();
			UpdatePreviewImage();
		}

		void AddPropertyRow(int index)
		{
			AppEnvironment.BeginUpdate(false);
			object value = editedObject.GetPropertyValue(index);
			string name = editedObject.GetPropertyName(index);
			// The caption is the translated property name, with a fixed placeholder replaced by
			// the property index.
			string caption = DocumentManager.Catalog.Translate(name).Replace(StringDecoder.DecryptString(428062838), index.ToString());

			// Types are tested in this order; a null value gets no row, though the font handling
			// below still runs for its index.
			if (value is bool)
				propertyGrid.AddShapeItem(caption, value, index);
			else if (value is string)
				propertyGrid.AddLinkItem(caption, value, index);
			else if (value is Color)
				propertyGrid.AddImageItem(caption, value, index);
			else if (value is Array)
				propertyGrid.AddBoldItem(caption, value, index);
			else if (value is Point3D)
			{
				string text = value.ToString();
				// Drops the last list-separated component, so a point shows only two of its three
				// coordinates, e.g. "1,2,3" becomes "1,2".
				char separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.StartsWith(",") ? ';' : ',';
				// With a comma decimal separator the separator is ';', so "1,5;2;3" becomes
				// "1,5;2".
				text = text.Remove(text.LastIndexOf(separator));
				propertyGrid.AddLinkItem(caption, text, index);
			}
			else if (value != null)
				propertyGrid.AddLinkItem(caption, value.ToString(), index);

			if (editedObject.IsPropertySupported())
			{
				FontFamily font = editedObject.GetFontFamily(index);
				if (font != null)
					propertyGrid.SetItemFontFamily(index, font);
			}
			AppEnvironment.EndUpdate(false);
		}

		void FillToolList()
		{
			itemListBox.Items.Clear();
			foreach (ToolOperation tool in currentTools)
				AddToolItem(tool);
		}

		/// <summary>
		/// The ListBoxItem's Tag holds the tool itself, which the selection and edit handlers cast
		/// back; the item is returned so callers can select it.
		/// </summary>
		ListBoxItem AddToolItem(ToolOperation tool)
		{
			ListBoxItem listBoxItem = new ListBoxItem();
			listBoxItem.Content = tool.GetProgramName();
			listBoxItem.Tag = tool;

			itemListBox.Items.Add(listBoxItem);

			return listBoxItem;
		}

		void OnItemSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (itemListBox.SelectedItem != null)
			{
				// The selected tool becomes both selectedTool and the grid's edited object.
				selectedTool = (ToolOperation)((ListBoxItem)itemListBox.SelectedItem).Tag;
				ShowProperties(selectedTool);
			}
			else
			{
				selectedTool = null;
				ShowProperties(null);
			}
			// Move-down and remove are disabled when nothing is selected, or when the tool's name
			// equals one fixed value.
			bool enabled = selectedTool != null && selectedTool.GetProgramName() != StringDecoder.DecryptString2(920047002);
			moveItemDownButton.IsEnabled = enabled;
			removeItemButton.IsEnabled = enabled;
		}

		/// <summary>
		/// Both overloads compare the two points exactly, coordinate by coordinate; key1 and key2
		/// play no part in the result.
		/// </summary>
		internal static bool PointsDiffer(System.Windows.Media.Media3D.Point3D first, System.Windows.Media.Media3D.Point3D second, int key1, int key2)
		{
			return first != second;
		}

		internal static bool PointsDiffer(System.Windows.Point first, System.Windows.Point second, int key1, int key2)
		{
			return first != second;
		}
	}
}
