using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// Interaction logic for PropertyEditorWindow2.xaml
    /// </summary>
    public partial class PropertyEditorWindow2 : Window
    {
        /// <summary>
        /// Shared solver. Edits reach it only through the page objects or the Apply handler.
        /// </summary>
        private BeamSolver solver;
        private List<IPathElement> sources;
        private IPathElement currentItem;
        private ViewportSettings firstView;
        private ViewportSettings secondView;
        private ViewportSettings thirdView;
        private WindowLayoutSettings layout;
        
        public PropertyEditorWindow2(BeamSolver solver)
        {
            InitializeComponent();
            // The list column and the editor's view width are both set to 200 in code.
            RootGrid.ColumnDefinitions[0].Width = new GridLength(200);
            this.solver = solver;
            this.sources = new List<IPathElement>();
            PropertyGrid.ViewWidth = 200;
            // The handler is added here so that a language change refreshes the button texts,
            // device and motion languages, and grid labels.
            Localizer.Creator.AddLanguageChangedHandler(new EventHandler(OnLanguageChanged));
            UpdateTexts();
            AddMotionPage();
            AddViewPages();
            AddLayoutPage();
        }

        private void AddMotionPage()
        {
            // Lines 50 and 82 need device 0. With no channels, a device is built from the type of
            // the first motion, so Motions() must hold at least one entry here.
            if (solver.ChannelCount() == 0)
            {
                solver.AddDevice(new MotionDevice(solver.CreateMotion(solver.Motions()[0].GetType())));
            }
            var motionItem = new ListBoxItem();
            motionItem.Content = Localizer.Creator.Translate(StringDecoder.DecryptString2(687115764));
            motionItem.Tag = (new MotionBridge(solver, solver.GetDevice(0).GetMotion()));
            ItemList.Items.Add(motionItem);
            sources.Add(motionItem.Tag as IPathElement);
            // At this point only the motion item is in the list. Selecting it raises
            // SelectionChanged, and that handler fills the grid with the motion bridge.
            ItemList.SelectedIndex = 0;
        }
        private void AddViewPages()
        {
            var firstItem = new ListBoxItem();
            firstItem.Content = Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998962));
            // Each view page edits a clone, so the solver's viewport settings stay unchanged until
            // Apply copies the clone back.
            firstView = solver.GetViewportSettings(0).Clone();
            firstView.LookupName = StringDecoder.DecodeString2(1906432589);
            firstItem.Tag = (new SettingsPage(firstView, solver));
            ItemList.Items.Add(firstItem);

            var secondItem = new ListBoxItem();
            secondItem.Content = Localizer.Creator.Translate(StringDecoder.DecodeString(540081966));
            secondView = solver.GetViewportSettings(1).Clone();
            secondView.LookupName = StringDecoder.DecryptString2(687115767);
            secondItem.Tag = (new SettingsPage(secondView, solver));
            ItemList.Items.Add(secondItem);

            var thirdItem = new ListBoxItem();
            thirdItem.Content = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432588));
            thirdView = solver.GetViewportSettings(2).Clone();
            thirdView.LookupName = StringDecoder.DecodeString6(224054031);
            thirdItem.Tag = (new SettingsPage(thirdView, solver));
            ItemList.Items.Add(thirdItem);
        }
        private void AddLayoutPage()
        {
            var layoutItem = new ListBoxItem();
            layoutItem.Content = Localizer.Creator.Translate(StringDecoder.DecryptString2(687115766));
            layout = new WindowLayoutSettings(solver, solver.GetDevice(0));
            layoutItem.Tag = (layout);
            ItemList.Items.Add(layoutItem);
        }
        private void OnLanguageChanged(object sender, EventArgs e)
        {
            UpdateTexts();
        }
        private void UpdateTexts()
        {
            for (int i = 0; i < solver.ChannelCount(); i++)
                solver.GetDevice(i).SetLanguage(Localizer.Creator.GetLanguage());
            foreach (var motion in solver.Motions())
                motion.SetCountry(Localizer.Creator.GetLanguage());
            ApplyButton.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957506279));
            ResetButton.Content = Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660518));
            ValidateButton.Content = Localizer.Creator.Translate(StringDecoder.DecryptString2(687115721));
            // Clearing and then re-showing the same item rebuilds every row, so the labels pick up
            // the new language. In the constructor currentItem is still null, so only the grid is
            // cleared.
            var previousItem = currentItem;
            ShowItem(null);
            ShowItem(previousItem);
        }

        private void OnPropertyValueChanged(object sender, EventArgs e)
        {
            // Paired with EndUpdate below. ShowProperty opens and closes its own nested pair
            // inside this one.
            AppInfo.BeginUpdate(false);
            var editor = sender as ValueEditorBase;
            // The row index of the editor is taken as the property index. When the item rejects
            // the value, the whole grid is rebuilt from the item, so the editor drops the rejected
            // entry.
            if (currentItem.TryUpdate(PropertyGrid.IndexOfItem(editor), editor.GetValue()))
            {
                ShowProperty(PropertyGrid.IndexOfItem(editor));
                // Fonts are re-applied to all rows, since one change may affect the fonts of other
                // properties.
                if (currentItem.IsReady())
                    for (int i = 0; i < currentItem.GetCount(); i++)
                    {
                        var font = currentItem.GetFontFamily(i);
                        if (font != null)
                            PropertyGrid.SetItemFontFamily(i, font);
                    }
            }
            else
            {
                PropertyGrid.RebuildRows(0);
                ShowItem(currentItem);
            }
            AppInfo.EndUpdate(false);
        }

        private void ItemList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ItemList.SelectedItem != null)
            {
                // Every Tag, the layout page included, must implement IPathElement, or this cast
                // throws.
                var item = (IPathElement)(ItemList.SelectedItem as ListBoxItem).Tag;
                ShowItem(item);
            }
            else
            {
                ShowItem(null);
            }
        }
        private void ShowItem(IPathElement item)
        {
            currentItem = item;
            PropertyGrid.RebuildRows(-1);
            if (currentItem != null)
            {
                int count = currentItem.GetCount();
                for (int i = 0; i < count; i++)
                {
                    ShowProperty(i);
                }
                // Indices returned by GetCounts are collapsed only after all rows exist.
                var collapsed = currentItem.GetCounts();
                foreach (int i in collapsed)
                {
                    PropertyGrid.CollapseItem(i);
                }
                PropertyGrid.SetSelectedIndices(currentItem.GetSegmentIndices());
            }
            PropertyGrid.RefreshAll();
        }
        private void ShowProperty(int index)
        {
            AppInfo.BeginUpdate(false);
            var value = currentItem.GetValue(index);
            var name = currentItem.GetName(index);
            // The index is appended so two properties with the same translated name still get
            // distinct keys.
            var key = Localizer.Creator.Translate(name) + StringDecoder.DecodeString6(224054030) + index.ToString();
            // The file-backed checks come before the value-type checks, so for those rows they
            // take precedence over the value's type.
            if (currentItem is IFileBacked && ((IFileBacked)currentItem).IsEnabled(index))
            {
                PropertyGrid.AddLinkItem(key, value, index);
            }
            else if (currentItem is IFileBacked && ((IFileBacked)currentItem).IsVisible(index))
            {
                PropertyGrid.AddGroupItem(key, value, index);
            }
            else if (value is bool)
            {
                PropertyGrid.AddNumberItem(key, value, index);
            }
            else if (value is string)
            {
                PropertyGrid.AddBoolItem(key, value, index);
            }
            else if (value is System.Windows.Media.Color)
            {
                PropertyGrid.AddDateItem(key, value, index);
            }
            else if (value is Array)
            {
                PropertyGrid.AddLabelItem(key, value, index);
            }
            else if (value is System.Windows.Media.Media3D.Point3D)
            {
                // This cuts the text at the last separator, keeping the first two coordinates:
                // "1,2,3" becomes "1,2". The separator is a semicolon where the decimal separator is
                // a comma.
                var text = value.ToString();
                text = text.Remove(text.LastIndexOf(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.StartsWith(",") ? ';' : ','));
                PropertyGrid.AddBoolItem(key, text, index);
            }
            else if (value != null)
            {
                PropertyGrid.AddBoolItem(key, value.ToString(), index);
            }
            if (currentItem.IsReady())
            {
                var font = currentItem.GetFontFamily(index);
                if (font != null)
                    PropertyGrid.SetItemFontFamily(index, font);
            }
            AppInfo.EndUpdate(false);
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // This commits the cloned view settings and every layout field to the solver, then
            // closes the window.
            solver.GetViewportSettings(0).CopyFrom(firstView);
            solver.GetViewportSettings(1).CopyFrom(secondView);
            solver.GetViewportSettings(2).CopyFrom(thirdView);
            solver.CommandIndex(layout.ActiveIndex);
            solver.StartIndex2(layout.RowIndex);
            solver.EndIndex(layout.ColumnSpan);
            solver.CursorIndex(layout.RowSpan);
            solver.RepeatCount(layout.IsEnabled);
            solver.GainP(layout.MinWidth);
            solver.GainI(layout.MaxWidth);
            solver.GainD(layout.MinHeight);
            solver.GainF(layout.MaxHeight);
            solver.RetryCount(layout.IsStretched);
            solver.CycleCount(layout.IsResizable);
            solver.LimitCount(layout.IsTopmost);
            solver.SpeedScale(layout.Weight);
            solver.QueueIndex(layout.ColumnIndex);
            Close();
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // This re-clones from the solver and copies the solver values back into the layout
            // object before closing.
            firstView = this.solver.GetViewportSettings(0).Clone();
            secondView = this.solver.GetViewportSettings(1).Clone();
            thirdView = this.solver.GetViewportSettings(2).Clone();
            layout.ActiveIndex = solver.CommandIndex();
            layout.RowIndex = solver.StartIndex2();
            layout.ColumnSpan = solver.EndIndex();
            layout.RowSpan = solver.CursorIndex();
            layout.IsEnabled = solver.RepeatCount();
            layout.MinWidth = solver.GainP();
            layout.MaxWidth = solver.GainI();
            layout.MinHeight = solver.GainD();
            layout.MaxHeight = solver.GainF();
            layout.IsStretched = solver.RetryCount();
            layout.IsResizable = solver.CycleCount();
            layout.IsTopmost = solver.LimitCount();
            layout.Weight = solver.SpeedScale();
            Close();
        }

        private void ValidateButton_Click(object sender, RoutedEventArgs e)
        {
            var device = solver.GetDevice(0);
            if (device != null)
            {
                // Buttons are disabled and a wait cursor is shown while ReadIdentifier runs, which
                // blocks this handler. They are restored before any message box appears.
                var previousCursor = Cursor;
                Cursor = Cursors.Wait;
                ValidateButton.IsEnabled = false;
                ApplyButton.IsEnabled = false;
                ResetButton.IsEnabled = false;
                var identifier = device.ReadIdentifier();
                ValidateButton.IsEnabled = true;
                ApplyButton.IsEnabled = true;
                ResetButton.IsEnabled = true;
                Cursor = previousCursor;
                // A mismatch reports the identifier that was read. A match falls through to the
                // warning box below.
                if (identifier != StringDecoder.ResolveString(1017064632))
                {
                    MessageBox.Show(Localizer.Creator.Translate(StringDecoder.Decrypt(957506278)) + StringDecoder.Decrypt(957506273) + identifier, AppInfo.GetProductName());
                    return;
                }
                MessageBox.Show(Localizer.Creator.Translate(StringDecoder.DecodeString(540081965)), Localizer.Creator.Translate(StringDecoder.ResolveString(1017064563)), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
