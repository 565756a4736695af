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
    /// InputSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class CountrySelectionWindow : Window
    {
        private Allocator _allocator;
        private List<BaseRecordSource> _items;
        private BaseRecordSource _selected;
        private AxisSetup _firstView;
        private AxisSetup _secondView;
        private AxisSetup _thirdView;
        private UserSettings _detail;

        public CountrySelectionWindow(Allocator allocator)
        {
            InitializeComponent();

            LayoutGrid.ColumnDefinitions[0].Width = new GridLength(200);
            this._allocator = allocator;
            _items = new List<BaseRecordSource>();
            Preview.ViewportSize = 200;

            DocumentManager.Instance.AddCountryChanged(Country_Changed);

            // Runs once before any list item exists, so the rows and motions get the current
            // country code before the pages read their labels.
            CountryChanged();
            InitializeItems();
            InitializeInstruments();
            InitializeDetail();
        }

        private void InitializeItems()
        {
            // Guarantees that row 0 exists, because the motion page, the user settings and the
            // connection test all read GetRow(0). The first entry of GetMotions() is assumed to
            // exist.
            if (_allocator.GetRowCount() == 0)
                _allocator.AttachRow(new MotionDevice(_allocator.CreateMotion(_allocator.GetMotions()[0].GetType())));
            ListBoxItem item = new ListBoxItem();
            item.Content = DocumentManager.Instance.Of("ポップアップ");
            item.Tag = new PropertyGridSource(_allocator, _allocator.GetRow(0).GetMotion());
            CountryList.Items.Add(item);
            _items.Add(item.Tag as BaseRecordSource);
            CountryList.SelectedIndex = 0;
        }

        private void InitializeInstruments()
        {
            ListBoxItem first_item = new ListBoxItem();
            first_item.Content = DocumentManager.Instance.Of("時刻表示");
            // The pages edit clones, so the allocator's columns change only when Save copies them
            // back.
            _firstView = _allocator.GetColumn(0).Clone();
            _firstView.Name = StringDecoder.DecodeString3(1596659400);
            first_item.Tag = new InputSettingsPage(_firstView, _allocator);
            CountryList.Items.Add(first_item);

            ListBoxItem second_item = new ListBoxItem();
            second_item.Content = DocumentManager.Instance.Of("針");
            _secondView = _allocator.GetColumn(1).Clone();
            _secondView.Name = StringDecoder.DecryptString2(920047090);
            second_item.Tag = new InputSettingsPage(_secondView, _allocator);
            CountryList.Items.Add(second_item);

            ListBoxItem third_item = new ListBoxItem();
            third_item.Content = DocumentManager.Instance.Of("壁掛けカレンダー");
            _thirdView = _allocator.GetColumn(2).Clone();
            _thirdView.Name = StringDecoder.ResolveCachedString(1265196873);
            third_item.Tag = new InputSettingsPage(_thirdView, _allocator);
            CountryList.Items.Add(third_item);
        }

        private void InitializeDetail()
        {
            ListBoxItem settings_item = new ListBoxItem();
            settings_item.Content = DocumentManager.Instance.Of("アプリケーション起動");
            _detail = new UserSettings(_allocator, _allocator.GetRow(0));
            settings_item.Tag = _detail;
            CountryList.Items.Add(settings_item);
        }

        private void Country_Changed(object sender, EventArgs e)
        {
            CountryChanged();
        }

        private void CountryChanged()
        {
            for (int i = 0; i < _allocator.GetRowCount(); i++)
                _allocator.GetRow(i).SetCountryCode(DocumentManager.Instance.Of());
            foreach (IMotion motion in _allocator.GetMotions())
                motion.SetCountry(DocumentManager.Instance.Of());

            SaveButton.Content = DocumentManager.Instance.Of("MainMenuWindow/Help/Unchecked");
            ResetButton.Content = DocumentManager.Instance.Of("MainMenuWindow/Help/Clear");
            OkButton.Content = DocumentManager.Instance.Of("MainMenuWindow/Help/Delete");

            // Clearing the selection and selecting the same source again rebuilds every row, so
            // labels, button texts and values show in the new language; selecting it only once
            // would keep the old rows.
            BaseRecordSource selected = _selected;
            SelectItem(null);
            SelectItem(selected);
        }

        private void Preview_SelectionChanged(object sender, EventArgs e)
        {
            // Every begin here is matched by an end on both paths, so the nested updates inside
            // AddRow and SelectItem stay balanced.
            AppPaths.BeginUpdate(false);
            ValueEditor editor = sender as ValueEditor;
            // A rejected value rebuilds from index 0 and reselects the source, which rewrites
            // every row from the values the source still holds.
            bool updated = _selected.SetValue(Preview.IndexOfItem(editor), editor.Value());
            if (updated)
            {
                // Only the edited row is rebuilt. Fonts are then reapplied to all rows, because
                // one value may change the font of others.
                AddRow(Preview.IndexOfItem(editor));
                if (_selected.HasFonts())
                {
                    for (int i = 0; i < _selected.GetCount(); i++)
                    {
                        FontFamily font = _selected.GetFontFamily(i);
                        if (font != null)
                            Preview.SetItemFontFamily(i, font);
                    }
                }
            }
            else
            {
                Preview.RebuildRows(0);
                SelectItem(_selected);
            }
            AppPaths.EndUpdate(false);
        }

        private void CountryList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CountryList.SelectedItem != null)
            {
                ListBoxItem item = CountryList.SelectedItem as ListBoxItem;
                SelectItem(item.Tag as BaseRecordSource);
            }
            else
            {
                SelectItem(null);
            }
        }

        /// <summary>
        /// _selected is set before the rows are built, because AddRow reads from it. A null source
        /// leaves an empty, reloaded list.
        /// </summary>
        private void SelectItem(BaseRecordSource source)
        {
            _selected = source;
            // Rows are cleared with -1 here, while a rejected edit clears with 0.
            Preview.RebuildRows(-1);
            if (_selected != null)
            {
                int count = _selected.GetCount();
                for (int i = 0; i < count; i++)
                    AddRow(i);

                // Rows are pinned first, and the pinned index set is passed after that.
                int[] pinned = _selected.GetPinnedRows();
                for (int j = 0; j < pinned.Length; j++)
                    Preview.PinItem(pinned[j]);

                Preview.SetPinnedIndices(_selected.GetPinnedIndices());
            }
            Preview.Reload();
        }

        private void AddRow(int index)
        {
            AppPaths.BeginUpdate(false);
            object value = _selected.GetValue(index);
            string label = _selected.GetLabel(index);
            // The translated label may hold a placeholder, which is replaced with the row index.
            // For example, row 3 gets "3".
            string text = DocumentManager.Instance.Of(label).Replace(StringDecoder.ResolveCachedString(1265196878), index.ToString());

            // Frame and marker rows come before the value-type checks, so a row that also holds a
            // bool or a string still gets its special editor.
            IOptionDescriber describer = _selected as IOptionDescriber;
            if (describer != null && describer.IsFrameRow(index))
            {
                Preview.AddFrameItem(text, value, index);
            }
            else if (describer != null && describer.IsMarkerRow(index))
            {
                Preview.AddMarkerItem(text, value, index);
            }
            else if (value is bool)
            {
                Preview.AddShapeItem(text, value, index);
            }
            else if (value is string)
            {
                Preview.AddLinkItem(text, value, index);
            }
            else if (value is Color)
            {
                Preview.AddImageItem(text, value, index);
            }
            else if (value is Array)
            {
                Preview.AddBoldItem(text, value, index);
            }
            else if (value is Point3D)
            {
                // The last separator and everything after it are dropped, so only the first two
                // coordinates are shown. For example, "1,2,3" becomes "1,2".
                string point = value.ToString();
                point = point.Remove(point.LastIndexOf(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.StartsWith(",") ? ';' : ','));
                Preview.AddLinkItem(text, point, index);
            }
            else if (value != null)
            {
                Preview.AddLinkItem(text, value.ToString(), index);
            }

            if (_selected.HasFonts())
            {
                FontFamily font = _selected.GetFontFamily(index);
                if (font != null)
                    Preview.SetItemFontFamily(index, font);
            }
            AppPaths.EndUpdate(false);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Saving overwrites the allocator's columns with the edited clones, then copies the
            // settings field by field before closing.
            _allocator.GetColumn(0).CopyFrom(_firstView);
            _allocator.GetColumn(1).CopyFrom(_secondView);
            _allocator.GetColumn(2).CopyFrom(_thirdView);

            _allocator.SetPageIndex(_detail.PageIndex());
            _allocator.SetRowIndex(_detail.RowIndex());
            _allocator.SetColumnIndex(_detail.ColumnIndex());
            _allocator.SetLineIndex(_detail.LineIndex());
            _allocator.SetWrapMode(_detail.WrapMode());
            _allocator.SetWidth(_detail.Width());
            _allocator.SetHeight(_detail.Height());
            _allocator.SetSpacing(_detail.Spacing());
            _allocator.SetPadding(_detail.Padding());
            _allocator.SetShowGrid(_detail.ShowGrid());
            _allocator.SetShowBorder(_detail.ShowBorder());
            _allocator.SetShowHeader(_detail.ShowHeader());
            _allocator.SetScale(_detail.Scale());
            // FocusIndex is saved here, but Reset does not restore it.
            _allocator.SetFocusIndex(_detail.FocusIndex());
            Close();
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // The clones are replaced with fresh copies. The pages still hold the old clones, so
            // this has no effect once the window closes.
            _firstView = _allocator.GetColumn(0).Clone();
            _secondView = _allocator.GetColumn(1).Clone();
            _thirdView = _allocator.GetColumn(2).Clone();

            _detail.PageIndex(_allocator.GetPageIndex());
            _detail.RowIndex(_allocator.GetRowIndex());
            _detail.ColumnIndex(_allocator.GetColumnIndex());
            _detail.LineIndex(_allocator.GetLineIndex());
            _detail.WrapMode(_allocator.GetWrapMode());
            _detail.Width(_allocator.GetWidth());
            _detail.Height(_allocator.GetHeight());
            _detail.Spacing(_allocator.GetSpacing());
            _detail.Padding(_allocator.GetPadding());
            _detail.ShowGrid(_allocator.GetShowGrid());
            _detail.ShowBorder(_allocator.GetShowBorder());
            _detail.ShowHeader(_allocator.GetShowHeader());
            _detail.Scale(_allocator.GetScale());
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            MotionDevice device = _allocator.GetRow(0);
            if (device == null)
                return;

            // The buttons are disabled and a wait cursor is shown while the test runs
            // synchronously on the UI thread. The previous cursor is restored afterwards.
            Cursor previous = this.Cursor;
            this.Cursor = Cursors.Wait;
            OkButton.IsEnabled = false;
            SaveButton.IsEnabled = false;
            ResetButton.IsEnabled = false;
            string result = device.RunConnectionTest();
            OkButton.IsEnabled = true;
            SaveButton.IsEnabled = true;
            ResetButton.IsEnabled = true;
            this.Cursor = previous;

            // Any result other than the expected value is shown to the user together with the
            // returned text. Only a matching result gives the warning message.
            if (result != StringDecoder.DecodeString2(417595552))
            {
                MessageBox.Show(DocumentManager.Instance.Of(StringDecoder.DecodeString(1390533257)) + StringDecoder.DecodeString(1390533256) + result, AppPaths.Title());
                return;
            }
            MessageBox.Show(DocumentManager.Instance.Of("左のボタンが押されます"), DocumentManager.Instance.Of("規制された操作"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }
}
