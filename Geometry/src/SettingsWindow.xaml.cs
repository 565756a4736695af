using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using TORVITRO.Motion;

namespace Geometry
{
	/// <summary>
	/// Interaction logic for SettingsWindow.xaml
	/// </summary>
	public partial class MainWindow2 : System.Windows.Window
	{
		Allocator _allocator;

		List<ItemNode> _sections;
		ItemNode _currentSection;

		ShapeState _profile0;
		ShapeState _profile1;
		ShapeState _profile2;
		CommandOptions _options;

		public MainWindow2(Allocator allocator)
		{
			InitializeComponent();

			// The first column and the grid's ColumnSplit both use 200 so that the page list and
			// the property layout start with the same width.
			RootGrid.ColumnDefinitions[0].Width = new GridLength(200d);

			_allocator = allocator;

			_sections = new List<ItemNode>();
			Layout.ColumnSplit = 200d;

			Localizer.ResourceLookup.AddLanguageChanged(new EventHandler(OnLanguageChange));

			UpdateTexts();
			InitDevicePage();
			InitProfilePages();
			InitOptionsPage();
		}

		void InitDevicePage()
		{
			// GetCommand(0) is used throughout the window, so a device is created when none
			// exists. This requires Motions to hold at least one entry.
			if (_allocator.PatchCount == 0)
				_allocator.AddCommand(new MotionDeviceBase(_allocator.CreateMotion(_allocator.Motions[0].GetType())));

			ListBoxItem item = new ListBoxItem();
			item.Content = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591252));
			item.Tag = new PrinterPropertyAdapter(_allocator, _allocator.GetCommand(0).GetMotion());
			PageList.Items.Add(item);
			_sections.Add(item.Tag as ItemNode);

			// Setting the index raises SelectionChanged, which shows the device page. The profile
			// and options pages are only appended to the list afterwards.
			PageList.SelectedIndex = 0;
		}

		void InitProfilePages()
		{
			ListBoxItem item;

			{
				item = new ListBoxItem();
				item.Content = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819664));
				// Each page edits a clone, so the stored entries stay untouched until Apply copies
				// the clones back. Discarding just abandons the clones.
				_profile0 = _allocator.GetEntry(0).Clone();
				_profile0.SourceKey = StringDecoder.DecodeString3(1419167371);
				item.Tag = new PageSettings2(_profile0, _allocator);
				PageList.Items.Add(item);
			}

			{
				item = new ListBoxItem();
				item.Content = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973930));
				_profile1 = _allocator.GetEntry(1).Clone();
				_profile1.SourceKey = StringDecoder.DecodeString(1266591251);
				item.Tag = new PageSettings2(_profile1, _allocator);
				PageList.Items.Add(item);
			}

			{
				item = new ListBoxItem();
				item.Content = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167370));
				_profile2 = _allocator.GetEntry(2).Clone();
				_profile2.SourceKey = StringDecoder.DecodeString5(1122166697);
				item.Tag = new PageSettings2(_profile2, _allocator);
				PageList.Items.Add(item);
			}
		}

		void InitOptionsPage()
		{
			ListBoxItem item = new ListBoxItem();
			item.Content = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591250));
			// The options object keeps its own copy of the motion values. Apply writes them into
			// the allocator one field at a time, and Reload writes the allocator's values back
			// into it.
			_options = new CommandOptions(_allocator, _allocator.GetCommand(0));
			item.Tag = _options;
			PageList.Items.Add(item);
		}

		void OnLanguageChange(object sender, EventArgs e)
		{
			UpdateTexts();
		}

		void UpdateTexts()
		{
			// Devices and motions get the language before the section is redrawn, so any texts
			// they produce are already in the new language.
			for (int i = 0; i < _allocator.PatchCount; ++i)
				_allocator.GetCommand(i).SetCountry(Localizer.ResourceLookup.GetLanguage());

			foreach (IMotion motion in _allocator.Motions)
				motion.SetCountry(Localizer.ResourceLookup.GetLanguage());

			ApplyButton.Content = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866868));
			ReloadButton.Content = Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597427));
			CheckButton.Content = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591249));

			// Clearing and re-showing the same section rebuilds every label through Translate with
			// the new language. During construction the current section is still null, so this
			// only clears the grid.
			ItemNode section = _currentSection;
			ShowSection(null);
			ShowSection(section);
		}

		private void Layout_ValueChanged(object sender, EventArgs e)
		{
			// BeginUpdate and EndUpdate are paired within this handler. ShowItem opens its own
			// nested pair inside this one.
			AppPaths.BeginUpdate(false);

			EditorBase editor = sender as EditorBase;
			// When the section accepts the value in place, only this row is redrawn. Otherwise the
			// grid is cleared and the whole section rebuilt, so rows whose visibility or content
			// depend on this value are refreshed too.
			bool changed = _currentSection.SetPropertyValue(Layout.IndexOfItem(editor), editor.GetValue());
			if (changed) {
				ShowItem(Layout.IndexOfItem(editor));
				// Redrawing one row can reset the fonts, so read-only sections reapply the font of
				// every row, not just the edited one.
				if (_currentSection.IsReadOnly()) {
					for (int i = 0; i < _currentSection.GetPropertyCount(); ++i) {
						FontFamily font = _currentSection.GetFontFamily(i);
						if (font != null) Layout.SetItemFontFamily(i, font);
					}
				}
			} else {
				Layout.RemoveFrom(0);
				ShowSection(_currentSection);
			}

			AppPaths.EndUpdate(false);
		}

		private void PageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (PageList.SelectedItem == null) {
				ShowSection(null);
				return;
			}

			ListBoxItem itm = (ListBoxItem)PageList.SelectedItem;
			ShowSection((ItemNode)itm.Tag);
		}

		void ShowSection(ItemNode section)
		{
			_currentSection = section;
			Layout.RemoveFrom(-1);

			if (_currentSection != null) {
				int count = _currentSection.GetPropertyCount();
				for (int i = 0; i < count; ++i)
					ShowItem(i);

				int[] hidden = _currentSection.GetHiddenIndices();
				for (int i = 0; i < hidden.Length; ++i)
					Layout.HideItem(hidden[i]);

				Layout.SetSelectedIndices(_currentSection.GetDependentIndices());
			}

			Layout.RefreshLayout();
		}

		void ShowItem(int index)
		{
			AppPaths.BeginUpdate(false);

			object value = _currentSection.GetPropertyValue(index);
			string name = _currentSection.GetPropertyText(index);
			string label = TextFormatter.Compose(Localizer.ResourceLookup.Translate(name), StringDecoder.DecodeString5(1122166698), index.ToString());

			IValueProvider provider = _currentSection as IValueProvider;
			// The provider checks run before any type test, so a section can force the colour or
			// date editor whatever the value's runtime type is.
			if (provider != null && provider.IsEntryHidden(index)) {
				Layout.AddColorProperty(label, value, index);
			} else if (provider != null && provider.IsEntryReadOnly(index)) {
				Layout.AddDateProperty(label, value, index);
			} else if (value is bool) {
				Layout.AddTextProperty(label, value, index);
			} else if (value is string) {
				Layout.AddChoiceProperty(label, value, index);
			} else if (value is Color) {
				Layout.AddNumberProperty(label, value, index);
			} else if (value is Array) {
				Layout.AddGroupProperty(label, value, index);
			} else if (value is Point3D) {
				string text = value.ToString();
				// Drops everything from the last separator onward, so a point that prints as "1,2,3"
				// is shown as "1,2". Only the leading components stay visible and editable.
				text = text.Remove(text.LastIndexOf(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.StartsWith(",") ? ';' : ','));
				Layout.AddChoiceProperty(label, text, index);
			} else if (value != null) {
				Layout.AddChoiceProperty(label, value.ToString(), index);
			}

			if (_currentSection.IsReadOnly()) {
				FontFamily font = _currentSection.GetFontFamily(index);
				if (font != null) Layout.SetItemFontFamily(index, font);
			}

			AppPaths.EndUpdate(false);
		}

		private void ApplyButton_Click(object sender, RoutedEventArgs e)
		{
			// CopyFrom keeps the allocator's entry objects and only overwrites their contents, so
			// other holders of those entries see the new values.
			_allocator.GetEntry(0).CopyFrom(_profile0);
			_allocator.GetEntry(1).CopyFrom(_profile1);
			_allocator.GetEntry(2).CopyFrom(_profile2);

			_allocator.SelectedIndex = _options.GetSelectedIndex();
			_allocator.FirstPinIndex = _options.GetRowIndex();
			_allocator.AnchorIndexA = _options.GetColumnIndex();
			_allocator.AnchorIndexB = _options.GetLineIndex();
			_allocator.Iterations = _options.GetIsEnabled();
			_allocator.WindX = _options.GetScaleX();
			_allocator.WindY = _options.GetScaleY();
			_allocator.WindZ = _options.GetOffsetX();
			_allocator.WindBias = _options.GetOffsetY();
			_allocator.Substeps = _options.GetIsVisible();
			_allocator.RelaxIterations = _options.GetIsLocked();
			_allocator.SolveIterations = _options.GetIsActive();
			_allocator.GravityScale = _options.GetWeight();
			_allocator.HoverIndex = _options.GetOtherIndex();

			Close();
		}

		private void ReloadButton_Click(object sender, RoutedEventArgs e)
		{
			// The clones are replaced, but the page tags still hold the earlier clones. The window
			// closes immediately afterwards, so those pages are not shown again.
			_profile0 = _allocator.GetEntry(0).Clone();
			_profile1 = _allocator.GetEntry(1).Clone();
			_profile2 = _allocator.GetEntry(2).Clone();

			_options.SetSelectedIndex(_allocator.SelectedIndex);
			_options.SetRowIndex(_allocator.FirstPinIndex);
			_options.SetColumnIndex(_allocator.AnchorIndexA);
			_options.SetLineIndex(_allocator.AnchorIndexB);
			_options.SetIsEnabled(_allocator.Iterations);
			_options.SetScaleX(_allocator.WindX);
			_options.SetScaleY(_allocator.WindY);
			_options.SetOffsetX(_allocator.WindZ);
			_options.SetOffsetY(_allocator.WindBias);
			_options.SetIsVisible(_allocator.Substeps);
			_options.SetIsLocked(_allocator.RelaxIterations);
			_options.SetIsActive(_allocator.SolveIterations);
			_options.SetWeight(_allocator.GravityScale);

			Close();
		}

		private void CheckButton_Click(object sender, RoutedEventArgs e)
		{
			MotionDeviceBase device = _allocator.GetCommand(0);
			if (device == null) return;

			// The test runs synchronously on the UI thread. The buttons are disabled and the wait
			// cursor is shown until it returns, and the previous cursor is restored afterwards.
			Cursor cursor = Cursor;
			Cursor = Cursors.Wait;
			CheckButton.IsEnabled = false;
			ApplyButton.IsEnabled = false;
			ReloadButton.IsEnabled = false;

			string result = device.RunConnectionTest();

			CheckButton.IsEnabled = true;
			ApplyButton.IsEnabled = true;
			ReloadButton.IsEnabled = true;
			Cursor = cursor;

			// Any result other than the expected reply counts as a failure and is appended to the
			// translated message. No check is made for a null result.
			if (result != StringDecoder.DecodeString4(877434034)) {
				MessageBox.Show(Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866875)) + StringDecoder.ResolveString(1296866874) + result, AppPaths.GetTitle());
				return;
			}

			MessageBox.Show(Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973929)), Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877433857)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
		}

		internal static void SubscribeLostFocus(System.Windows.UIElement element, System.Windows.RoutedEventHandler handler, int key1, int key2)
		{
			element.LostFocus += handler;
		}
	}
}
