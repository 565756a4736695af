/*
 * Shows a dialog that lists record sources on the left and edits the selected source's properties
 * in a grid. The constructor adds one list entry per label, with the source stored in the entry's
 * Tag. On load the first entry is selected, so the grid fills through listBox_SelectionChanged and
 * onItemSelected. Grid edits go back to the current source through propertyGrid_SelectionChanged,
 * which redraws one row or rebuilds all rows. Window position, size, column width and grid
 * viewport size are read from PropertyBag2.Instance on load and written back on closing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.ComponentModel;

namespace Geometry
{
    /// <summary>
    /// Interaction logic for ItemSelector.xaml
    /// </summary>
    public partial class PropertyEditorWindow : Window
    {
        private List<BaseRecordSource> sources;
        /// <summary>
        /// Source whose properties are in the grid now; null when nothing is selected in the list.
        /// </summary>
        private BaseRecordSource source;
        /// <summary>
        /// Raised by descriptionButton_Click; nothing in this class assigns it, so that click does
        /// nothing while it stays null.
        /// </summary>
        private EventHandler handler;


        public PropertyEditorWindow(List<BaseRecordSource> sources, List<string> labels)
        {
            InitializeComponent();

            DocumentManager.Instance.AddSaved(languageChanged);
            loadLanguage();

            this.sources = sources;
            // The loop runs once per label, so sources must hold at least labels.Count entries or
            // indexing throws; extra sources get no list entry.
            for (int i = 0; i < labels.Count; i++)
            {
                addItemSource(this.sources[i], labels[i]);
            }

            this.PropertyGrid.ViewportSize = 200;
        }

        public void AttachChangeHandlers()
        {
            // Each source is cast to PropertyBag2, so every element must really be one or the cast
            // throws.
            foreach (object s in sources) ((PropertyBag2)s).Changed += itemValueChanged;
        }

        public void AttachSelectionHandlers()
        {
            // Removes itemValueChanged from every source, undoing AttachChangeHandlers.
            foreach (object s in sources) ((PropertyBag2)s).Changed -= itemValueChanged;
        }

        private void itemValueChanged(object o, EventArgs e)
        {
            // A change raised by any one source is passed to all sources, with the sender cast to
            // string as the entry key.
            foreach (object s in sources) ((PropertyBag2)s).OnEntryChanged((string)o);
        }


        private void languageChanged(object sender, EventArgs e)
        {
            loadLanguage();
        }

        private void loadLanguage()
        {
           this.OkButton.Content = DocumentManager.Instance.Translate(StringDecoder.DecodeString2(417595468));
           this.CancelButton.Content = DocumentManager.Instance.Translate(StringDecoder.ResolveCachedString(1265196912));
        }

        /// <summary>
        /// Writes the edited value into the current source. If the write succeeds, only that row is
        /// redrawn and the fonts are refreshed for every row, since one change may affect the
        /// others. If it fails, the grid is cleared and rebuilt from the source so the rejected
        /// value is not shown. The work is bracketed by BeginUpdate/EndUpdate.
        /// </summary>
        private void propertyGrid_SelectionChanged(object sender, EventArgs e)
        {
            ValueEditor editor;
            FontFamily font;

            AppPaths.BeginUpdate(false);

            editor = sender as ValueEditor;
            if (this.source.SetPropertyValue(this.PropertyGrid.IndexOfItem(editor), editor.Value()))
            {
                createItem(this.PropertyGrid.IndexOfItem(editor));

                if (this.source.IsPropertySupported())
                {
                    for (int i = 0; i < this.source.GetPropertyCount(); i++)
                    {
                        font = this.source.GetFontFamily(i);
                        if (font != null) this.PropertyGrid.SetItemFontFamily(i, font);
                    }
                }
            }
            else
            {
                this.PropertyGrid.RebuildRows(0);
                onItemSelected(this.source);
            }

            AppPaths.EndUpdate(false);
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            this.PropertyGrid.Background = this.ItemList.Background;
            // Setting the index raises listBox_SelectionChanged, which fills the grid; with no
            // sources the grid stays empty.
            if (this.sources.Count > 0)
                this.ItemList.SelectedIndex = 0;

            // restores window position and size
            this.Left = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986851), this.Left);
            this.Top = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeText(1401822876), this.Top);
            this.Width = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString3(1596659454), this.Width);
            this.Height = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString2(920047057), this.Height);

            // The saved column width defaults to 300; if it is wider than the window it falls back
            // to 300. For example, saved 900 with a width of 800 gives 300.
            this.LayoutGrid.ColumnDefinitions[0].Width = new GridLength(PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString3(1596659455), 300));
            if (this.LayoutGrid.ColumnDefinitions[0].Width.Value > this.Width)
                this.LayoutGrid.ColumnDefinitions[0].Width = new GridLength(300);

            this.PropertyGrid.ViewportSize = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.ResolveCachedString(1265196913), 200);
        }


        private void window_Closing(object sender, CancelEventArgs e)
        {
            // Uses ActualWidth for the column, since the stored GridLength may not match the
            // rendered width after the user drags the splitter.
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeString2(417595471), this.Left);
            PropertyBag2.Instance.SetValue(StringDecoder.ResolveCachedString(1265196918), this.Top);
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeString3(1596659454), this.Width);
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeString4(978986850), this.Height);
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString4(1188681605), this.LayoutGrid.ColumnDefinitions[0].ActualWidth);
            PropertyBag2.Instance.SetValue(StringDecoder.ResolveCachedString(1265196913), this.PropertyGrid.ViewportSize);
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }


        private void descriptionButton_Click(object sender, RoutedEventArgs e)
        {
            // Invokes the handler with this window as sender when one is set.
            if (handler != null) handler(this, EventArgs.Empty);
        }


        /// <summary>
        /// The source is kept in Tag so the selection handler can recover it from the selected
        /// entry.
        /// </summary>
        private ListBoxItem addItemSource(BaseRecordSource src, string label)
        {
            ListBoxItem item;

            item = new ListBoxItem();
            item.Content = label;
            item.Tag = src;

            this.ItemList.Items.Add(item);

            return item;
        }
        void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection still goes to onItemSelected, so the grid is cleared.
            if (this.ItemList.SelectedItem != null)
                onItemSelected((BaseRecordSource)((ListBoxItem)this.ItemList.SelectedItem).Tag);
            else
                onItemSelected(null);
        }

        /// <summary>
        /// Clears the grid, then adds one row per property in index order. It then pins the rows
        /// from GetLevelIndices, sets the pinned indices from GetGroupIds, and reloads. Rows must
        /// exist before they are pinned.
        /// </summary>
        private void onItemSelected(BaseRecordSource src)
        {
            this.source = src;
            this.PropertyGrid.RebuildRows(-1);
            if (this.source == null) return;

            int n = this.source.GetPropertyCount();
            for (int i = 0; i < n; i++) createItem(i);

            int[] pinned = this.source.GetLevelIndices();
            for (int i = 0; i < pinned.Length; i++) this.PropertyGrid.PinItem(pinned[i]);

            this.PropertyGrid.SetPinnedIndices(this.source.GetGroupIds());
            this.PropertyGrid.Reload();
        }

        /// <summary>
        /// Chooses the row kind by checking in order: options, then sub-options, then bool, string,
        /// Color, array, Point3D, and any other non-null value as text. The first match wins, so an
        /// option property is never treated by its value type. A null value with no options adds no
        /// row, though the font step below still runs.
        /// </summary>
        private void createItem(int index)
        {
            object value;
            string label;
            string text;
            FontFamily font;

            AppPaths.BeginUpdate(false);

            value = this.source.GetPropertyValue(index);
            label = this.source.GetPropertyName(index);
            // Translates the name, then replaces a fixed token in it with the index, so repeated
            // entries get distinct labels, such as index 3 giving a label with 3 in it.
            label = DocumentManager.Instance.Translate(label).Replace(StringDecoder.ResolveCachedString(1265196878), index.ToString());

            if (this.source is IOptionDescriber && ((IOptionDescriber)this.source).HasOptions(index))
            {
                this.PropertyGrid.AddFrameItem(label, value, index);
            }
            else if (this.source is IOptionDescriber && ((IOptionDescriber)this.source).HasSubOptions(index))
            {
                this.PropertyGrid.AddMarkerItem(label, value, index);
            }
            else if (value is bool)
            {
                this.PropertyGrid.AddShapeItem(label, value, index);
            }
            else if (value is string)
            {
                this.PropertyGrid.AddLinkItem(label, value, index);
            }
            else if (value is Color)
            {
                this.PropertyGrid.AddImageItem(label, value, index);
            }
            else if (value is System.Array)
            {
                this.PropertyGrid.AddBoldItem(label, value, index);
            }
            else if (value is Point3D)
            {
                text = value.ToString();
                // Cuts the text at the last list separator, dropping the final component of the point's
                // string form. For example, "1,2,3" becomes "1,2". The separator is a semicolon when
                // the culture uses a comma as decimal separator. This assumes the string contains the
                // separator; LastIndexOf returns -1 otherwise and Remove would throw.
                char separator = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.StartsWith(",") ? ';' : ',';
                text = text.Remove(text.LastIndexOf(separator));
                this.PropertyGrid.AddLinkItem(label, text, index);
            }
            else if (value != null)
            {
                this.PropertyGrid.AddLinkItem(label, value.ToString(), index);
            }

            // A font is set only when the source supports it and returns a non-null family.
            if (this.source.IsPropertySupported())
            {
                font = this.source.GetFontFamily(index);
                if (font != null) this.PropertyGrid.SetItemFontFamily(index, font);
            }

            AppPaths.EndUpdate(false);
        }
    }
}
