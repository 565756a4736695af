/*
 * Lists path elements on the left and shows the selected element's indexed values in a property
 * grid on the right, writing grid edits back to that element. The constructor fills the list and
 * tags each item with its element. Selection changes go through ShowSource, which sets
 * currentSource and builds one row per value through AddRow. OnValueEdited relies on currentSource
 * having been set by an earlier selection. Window position, size, splitter width and grid view
 * width are read from the settings store on load and written back on closing.
 */
namespace Geometry {
  using System;
  using System.Collections.Generic;
  using System.Windows;
  using System.ComponentModel;
  using System.Windows.Controls;
  using System.Windows.Media;
  using System.Windows.Media.Media3D;
  using System.Windows.Media.Effects;
  using System.Windows.Documents;
  using TORVITRO;
  using PririTra;
  
  public partial class PropertyEditorWindow : Window {

	  // Private Members Declarations

	  private List<IPathElement> sources;
	  /// <summary>
	  /// Element whose values the grid shows; null when nothing is selected, and set only by
	  /// ShowSource.
	  /// </summary>
	  private IPathElement currentSource;
	  /// <summary>
	  /// Invoked with this window as sender when the help button is clicked, if a handler is
	  /// attached.
	  /// </summary>
	  private EventHandler helpRequested;

	  // Constructors/Destructors

	  public PropertyEditorWindow(List<IPathElement> sources, List<string> names) {
		  this.InitializeComponent();

		  // Subscribing here keeps the button captions in step with later language changes.
		  Localizer.Creator.AddLanguageChangedHandler(OnLanguageChanged);

		  this.UpdateTexts();

		  this.sources = sources;

		  // The loop runs over names, so sources must hold at least names.Count elements; item i
		  // is tagged with sources[i] so a selection can recover its element.
		  for (int index = 0; index < names.Count; index++)
			  this.AddListItem(this.sources[index], names[index]);

		  PropertyGrid.ViewWidth = 200;
	  }

	  // Delegates, Events

	  public void SubscribeValueChanged() {
		  // The foreach casts each element to SettingsStore2, so any other element type throws
		  // InvalidCastException.
		  foreach (SettingsStore2 source in this.sources)
			  source.AddValueChangedHandler(OnSourceChanged);
	  }

	  public void SubscribeEditRequested() {
		  foreach (SettingsStore2 source in this.sources)
			  source.AddEditRequestedHandler(OnSourceChanged);
	  }

	  /// <summary>
	  /// Sender is cast to string and handed to ApplyChange on every source, so whoever raises this
	  /// must pass a string as sender.
	  /// </summary>
	  private void OnSourceChanged(object sender, EventArgs e) {
		  foreach (SettingsStore2 source in this.sources)
			  source.ApplyChange((string)sender);
	  }

	  private void OnLanguageChanged(object sender, EventArgs e) {
		  this.UpdateTexts();
	  }

	  // Methods

	  private void UpdateTexts() {
		  this.OkButton.Content = Localizer.Creator.Translate(StringDecoder.ResolveString(1017064551));
		  this.CancelButton.Content = Localizer.Creator.Translate(StringDecoder.DecodeString6(224054072));
	  }

	  /// <summary>
	  /// If the element accepts the value, only the edited row is re-added and, once the element is
	  /// ready, fonts are reapplied to every row; if it rejects it, the grid is cleared and rebuilt
	  /// from the element's stored values.
	  /// </summary>
	  private void OnValueEdited(object sender, EventArgs e) {
		  // This pair brackets the whole edit, and AddRow nests its own pair inside it.
		  AppInfo.BeginUpdate(false);
		  ValueEditorBase editor = sender as ValueEditorBase;

		  if (this.currentSource.TryUpdate(this.PropertyGrid.IndexOfItem(editor), editor.GetValue())) {
			  this.AddRow(this.PropertyGrid.IndexOfItem(editor));

			  if (this.currentSource.IsReady()) {
				  for (int index = 0; index < this.currentSource.GetCount(); index++) {
					  FontFamily fontFamily = this.currentSource.GetFontFamily(index);

					  if (fontFamily != null)
						  this.PropertyGrid.SetItemFontFamily(index, fontFamily);
				  }
			  }
		  } else {
			  this.PropertyGrid.RebuildRows(0);
			  this.ShowSource(this.currentSource);
		  }

		  AppInfo.EndUpdate(false);
	  }

	  private void OnItemSelectionChanged(object sender, SelectionChangedEventArgs e) {
		  IPathElement source;

		  // A cleared selection passes null, which leaves ShowSource with an empty grid.
		  if (this.ItemList.SelectedItem != null) {
			  source = (IPathElement)((ListBoxItem)this.ItemList.SelectedItem).Tag;
		  } else
			  source = null;

		  this.ShowSource(source);
	  }

	  private void ShowSource(IPathElement source) {
		  this.currentSource = source;

		  // Clearing comes before the null check, so deselecting empties the grid.
		  this.PropertyGrid.RebuildRows(-1);

		  if (this.currentSource == null)
			  return;

		  int count = this.currentSource.GetCount();

		  for (int index = 0; index < count; index++)
			  this.AddRow(index);

		  // Each entry is a row index to collapse, so rows must already exist, which is why this
		  // follows the add loop.
		  int[] collapsed = this.currentSource.GetCounts();

		  for (int index = 0; index < collapsed.Length; index++)
			  this.PropertyGrid.CollapseItem(collapsed[index]);

		  // Selection and refresh come last so they act on the finished row set.
		  this.PropertyGrid.SetSelectedIndices(this.currentSource.GetSegmentIndices());
		  this.PropertyGrid.RefreshAll();
	  }

	  private void AddRow(int index) {
		  AppInfo.BeginUpdate(false);
		  object value = this.currentSource.GetValue(index);

		  string name = this.currentSource.GetName(index);
		  // Label is the translated name, a separator string, then the index, so the same name at
		  // index 3 ends in "3".
		  string label = Localizer.Creator.Translate(name) + StringDecoder.DecodeString6(224054030) + index.ToString();

		  // Link and group checks come first and take precedence for IFileBacked elements;
		  // otherwise the value's runtime type picks the grid method, and a null value adds no
		  // row.
		  if (this.currentSource is IFileBacked && ((IFileBacked)this.currentSource).IsLinkItem(index))
			  this.PropertyGrid.AddLinkItem(label, value, index);
		  else if (this.currentSource is IFileBacked && ((IFileBacked)this.currentSource).IsGroupItem(index))
			  this.PropertyGrid.AddGroupItem(label, value, index);
		  else if (value is bool)
			  this.PropertyGrid.AddNumberItem(label, value, index);
		  else if (value is String)
			  this.PropertyGrid.AddBoolItem(label, value, index);
		  else if (value is Color)
			  this.PropertyGrid.AddDateItem(label, value, index);
		  else if (value is System.Array)
			  this.PropertyGrid.AddLabelItem(label, value, index);
		  else if (value is Point3D) {
			  string text = value.ToString();
			  // Point3D text has three separated parts, and cutting at the last separator drops
			  // Z. For example, "1,2,3" becomes "1,2".
			  text = text.Remove(text.LastIndexOf(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.StartsWith(",") ? ';' : ','));
			  this.PropertyGrid.AddBoolItem(label, text, index);
		  } else if (value != null) {
			  this.PropertyGrid.AddBoolItem(label, value.ToString(), index);
		  }

		  if (this.currentSource.IsReady()) {
			  FontFamily fontFamily = this.currentSource.GetFontFamily(index);

			  if (fontFamily != null)
				  this.PropertyGrid.SetItemFontFamily(index, fontFamily);
		  }

	  AppInfo.EndUpdate(false);
	  }

	  private void OnLoaded(object sender, RoutedEventArgs e) {
		  this.PropertyGrid.Background = this.ItemList.Background;

		  // Setting the index raises OnItemSelectionChanged, so the first element is shown on
		  // open.
		  if (this.sources.Count > 0)
			  this.ItemList.SelectedIndex = 0;

		  this.Left = SettingsStore2.FieldAccessor.Get(StringDecoder.DecodeString4(1467998932), this.Left);
		  this.Top = SettingsStore2.FieldAccessor.Get(StringDecoder.DecodeString(540081924), this.Top);
		  this.Width = SettingsStore2.FieldAccessor.Get(StringDecoder.DecodeString2(1906432600), this.Width);
		  this.Height = SettingsStore2.FieldAccessor.Get(StringDecoder.DecryptString2(687115728), this.Height);

		  this.LayoutGrid.ColumnDefinitions[0].Width = new GridLength(SettingsStore2.FieldAccessor.Get(StringDecoder.DecodeString2(1906432603), 300.0));

		  GridLength columnWidth = this.LayoutGrid.ColumnDefinitions[0].Width;

		  // A stored column width larger than the window width is replaced by 300.
		  if (columnWidth.Value > this.Width)
			  this.LayoutGrid.ColumnDefinitions[0].Width = new GridLength(300);

		  this.PropertyGrid.ViewWidth = SettingsStore2.FieldAccessor.Get(StringDecoder.DecodeString6(224054071), 200.0);
	  }

	  private void OnClosing(object sender, CancelEventArgs e) {
		  SettingsStore2.FieldAccessor.Set(StringDecoder.ResolveString(1017064550), this.Left);
		  SettingsStore2.FieldAccessor.Set(StringDecoder.DecodeString6(224054070), this.Top);
		  SettingsStore2.FieldAccessor.Set(StringDecoder.DecodeString2(1906432600), this.Width);
		  SettingsStore2.FieldAccessor.Set(StringDecoder.DecodeString4(1467998931), this.Height);
		  // ActualWidth stores the rendered width rather than the column's GridLength setting.
		  SettingsStore2.FieldAccessor.Set(StringDecoder.DecodeString3(1540053264), this.LayoutGrid.ColumnDefinitions[0].ActualWidth);
		  SettingsStore2.FieldAccessor.Set(StringDecoder.DecodeString6(224054071), this.PropertyGrid.ViewWidth);
	  }

	  private ListBoxItem AddListItem(IPathElement source, string name) {
		  ListBoxItem item = new ListBoxItem();

		  item.Content = name;
		  item.Tag = source;

		  this.ItemList.Items.Add(item);

		  return item;
	  }

	  private void OnOkClick(object sender, RoutedEventArgs e) {
		  // DialogResult can only be set on a window opened with ShowDialog, and the caller reads
		  // true as accepted.
		  DialogResult = true;
		  this.Close();
	  }

	  private void OnCancelClick(object sender, RoutedEventArgs e) {
		  DialogResult = false;
		  this.Close();
	  }

	  private void OnHelpClick(object sender, RoutedEventArgs e) {
		  if (this.helpRequested != null)
			  this.helpRequested(this, EventArgs.Empty);
	  }

  }
}
