/*
 * Lets the user pick one of several item nodes from a list and edit that node's properties in the
 * Viewer control, with OK and Cancel setting the dialog result. Selecting a list entry makes that
 * node `current` and rebuilds the Viewer from it; each edit goes back to `current` through
 * TrySetProperty, and a rejected value rebuilds the whole Viewer. Window position, size and column
 * widths are read from FontFactory.Api when the window loads and written back when it closes.
 * SubscribeAll and UnsubscribeAll register and unregister OnItemNotified on every item. Button
 * texts are reapplied whenever the resource lookup reports a language change.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
namespace Geometry
{
    using System.Windows.Controls.Primitives;
    
    
    public partial class SelectionWindow : System.Windows.Window {
        
        /// <summary>
        /// Nodes shown in the list; the constructor indexes this list alongside `names`, so it must
        /// hold at least as many entries as `names`.
        /// </summary>
        private System.Collections.Generic.List<ItemNode> items;

        /// <summary>
        /// Node whose properties the Viewer currently shows, or null when nothing is selected;
        /// OnValueChanged and AddProperty assume it is set.
        /// </summary>
        private ItemNode current;

        private System.EventHandler helpRequested;
        
        /// <summary>
        /// Builds one list entry per name, pairing `names[a]` with `items[a]`, so `names.Count`
        /// sets how many entries appear. The starting split of 200 is replaced in OnLoaded by the
        /// stored value.
        /// </summary>
        public SelectionWindow(System.Collections.Generic.List<ItemNode> items, System.Collections.Generic.List<string> names)
        {
            this.InitializeComponent();
            Localizer.ResourceLookup.AddChangedHandler(new System.EventHandler(this.OnLanguageChanged));
            this.ApplyTexts();
            this.items = items;
            for (int a = 0; (a < names.Count); a = (a + 1))
            {
                this.AddListItem(this.items[a], names[a]);
            }
            this.Viewer.ColumnSplit = 200;
        }
        
        /// <summary>
        /// The foreach casts each ItemNode to FontFactory, so every item must be one or the loop
        /// throws on that element.
        /// </summary>
        public void SubscribeAll()
        {
            foreach (FontFactory a in this.items)
            {
                a.AddChangedHandler(new System.EventHandler(this.OnItemNotified));
            }
        }

        public void UnsubscribeAll()
        {
            foreach (FontFactory a in this.items)
            {
                a.RemoveChangedHandler(new System.EventHandler(this.OnItemNotified));
            }
        }
        
        /// <summary>
        /// Forwards the notification to every item, passing the sender as a string, so whatever
        /// raises it must send a string.
        /// </summary>
        private void OnItemNotified(object sender, System.EventArgs e)
        {
            foreach (FontFactory a in this.items)
            {
                a.Notify(((string)(sender)));
            }
        }
        
        private void OnLanguageChanged(object sender, System.EventArgs e)
        {
            this.ApplyTexts();
        }
        
        private void ApplyTexts()
        {
            // Texts are fetched through the resource lookup on each call, so calling this again
            // after a language change shows the new language.
            PageSelectionWindow.SetContent(this.OkButton, Localizer.ResourceLookup.GetText(StringDecoder.DecodeString4(877433973)), 59, 18);
            this.CancelButton.Content = Localizer.ResourceLookup.GetText(StringDecoder.DecodeString5(1122166656));
        }
        
        /// <summary>
        /// Hands the edited value to `current` at the editor's position in the Viewer. If `current`
        /// accepts it, that row is redrawn and, for auto-sized nodes, the font of every row from 0
        /// up to GetDisplayOrder() is updated; if it rejects it, the Viewer is cleared and rebuilt
        /// from `current`. The BeginUpdate/EndUpdate pair wraps every path, including the nested
        /// pair inside AddProperty.
        /// </summary>
        private void OnValueChanged(object sender, System.EventArgs e)
        {
            EditorBase a;
            bool accepted;
            AppPaths.BeginUpdate(false);
            a = sender as EditorBase;
            accepted = this.current.TrySetProperty(this.Viewer.IndexOfItem(a), a.GetValue());
            if (accepted)
            {
                this.AddProperty(this.Viewer.IndexOfItem(a));
                if (this.current.IsAutoSized())
                {
                    for (int c = 0; (c < this.current.GetDisplayOrder()); c = (c + 1))
                    {
                        System.Windows.Media.FontFamily d = this.current.GetFontFamily(c);
                        if ((d != null))
                        {
                            this.Viewer.SetItemFontFamily(c, d);
                        }
                    }
                }
            }
            else
            {
                this.Viewer.RemoveFrom(0);
                this.ShowItem(this.current);
            }
            AppPaths.EndUpdate(false);
        }
        
        /// <summary>
        /// The node is read back from the selected ListBoxItem's Tag; when the selection is
        /// cleared, ShowItem(null) empties the Viewer.
        /// </summary>
        private void OnItemSelected(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if ((this.ItemList.SelectedItem != null))
            {
                ItemNode a;
                a = ((ItemNode)(((ListBoxItem)(this.ItemList.SelectedItem)).Tag));
                this.ShowItem(a);
                return;
            }
            this.ShowItem(null);
        }
        
        /// <summary>
        /// Clears the Viewer, then adds rows 0 through GetDisplayOrder() - 1, hides the rows listed
        /// by GetDependencies and selects the rows from GetExcludedIds. RefreshLayout runs even
        /// when `node` is null, so an empty Viewer is also redrawn.
        /// </summary>
        private void ShowItem(ItemNode node)
        {
            this.current = node;
            this.Viewer.RemoveFrom(-1);
            if ((this.current != null))
            {
                int a;
                a = this.current.GetDisplayOrder();
                for (int propertyIndex = 0; (propertyIndex < a); propertyIndex = (propertyIndex + 1))
                {
                    this.AddProperty(propertyIndex);
                }
                int[] c;
                c = this.current.GetDependencies();
                for (int d = 0; (d < c.Length); d = (d + 1))
                {
                    this.Viewer.HideItem(c[d]);
                }
                this.Viewer.SetSelectedIndices(this.current.GetExcludedIds());
            }
            this.Viewer.RefreshLayout();
        }
        
        /// <summary>
        /// Picks the Viewer row kind in a fixed order: the two IValueProvider checks come first,
        /// then the runtime type of the default value (bool, string, Color, Array, Point3D), then
        /// any other non-null value as text. A null default adds no row but still gets the font
        /// step. The index is inserted into the localized label.
        /// </summary>
        private void AddProperty(int index)
        {
            object a;
            string labelKey;
            string c;
            AppPaths.BeginUpdate(false);
            a = this.current.GetDefaultValue(index);
            labelKey = this.current.GetLabel(index);
            c = TextFormatter.Replace(Localizer.ResourceLookup.GetText(labelKey), StringDecoder.DecodeString5(1122166698), index.ToString(), 311, 351);
            // `is` checks come first, so nodes that are not IValueProvider skip both provider
            // checks and fall through to the type checks.
            if ((this.current is IValueProvider) && ((IValueProvider)(this.current)).IsHidden(index))
            {
                this.Viewer.AddColorProperty(c, a, index);
            }
            else if ((this.current is IValueProvider) && ((IValueProvider)(this.current)).IsReadOnly(index))
            {
                this.Viewer.AddDateProperty(c, a, index);
            }
            else if ((a is bool))
            {
                this.Viewer.AddTextProperty(c, a, index);
            }
            else if ((a is string))
            {
                this.Viewer.AddChoiceProperty(c, a, index);
            }
            else if ((a is System.Windows.Media.Color))
            {
                this.Viewer.AddNumberProperty(c, a, index);
            }
            else if ((a is Array))
            {
                this.Viewer.AddGroupProperty(c, a, index);
            }
            else if ((a is System.Windows.Media.Media3D.Point3D))
            {
                string d;
                d = ValueConverter.ToText(a, 85, 9);
                // The text after the last separator of the point's text form is removed before it
                // is shown.
                d = HeightMapBuilder.RemoveFrom(d, IndexBufferPool.FindLastIndex(d, System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.StartsWith(",") ? ';' : ',', 257, 347), 885, 867);
                this.Viewer.AddChoiceProperty(c, d, index);
            }
            else if ((a != null))
            {
                this.Viewer.AddChoiceProperty(c, ValueConverter.ToText(a, 882, 814), index);
            }
            if (this.current.IsAutoSized())
            {
                System.Windows.Media.FontFamily e;
                e = this.current.GetFontFamily(index);
                if ((e != null))
                {
                    this.Viewer.SetItemFontFamily(index, e);
                }
            }
            AppPaths.EndUpdate(false);
        }
        
        /// <summary>
        /// Selects the first list entry when there are items, which through OnItemSelected fills
        /// the Viewer. Position and size are then read back, with the current values as defaults;
        /// width and ColumnSplit use the same key calls here as in OnClosing.
        /// </summary>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            LayoutHelper.SetBackground(this.Viewer, RenderBatch.GetBackground(this.ItemList, 317, 351), 851, 865);
            if ((this.items.Count > 0))
            {
                EntityEventArgs.SetSelectedIndex(this.ItemList, 0, 196, 214);
            }
            ColorFactory.SetWindowLeft(this, FontFactory.Api.Read(StringDecoder.ResolveString3(1195819694), ReportPage.GetWindowLeft(this, 701, 687)), 10, 95);
            PririTra.Script.Outline.SetWindowTop(this, FontFactory.Api.Read(StringDecoder.ResolveString2(2082973904), PririTra.Script.Dot.GetWindowTop(this, 459, 397)), 271, 341);
            this.Width = FontFactory.Api.Read(StringDecoder.DecodeString3(1419167382), this.Width);
            this.Height = FontFactory.Api.Read(StringDecoder.DecodeString(1266591272), this.Height);
            // The first layout column defaults to 300 when no value is stored.
            PointSerializer.SetColumnWidth(GridColumnHelper.GetColumn(ViewerControl2.GetColumns(this.LayoutGrid, 377, 291), 0, 332, 259), new System.Windows.GridLength(FontFactory.Api.Read(StringDecoder.DecodeString3(1419167377), 300)), 360, 317);
            System.Windows.GridLength a;
            a = this.LayoutGrid.ColumnDefinitions[0].Width;
            // A stored column wider than the window is reset; for example, a stored 400 in a
            // 250-wide window becomes 300.
            if ((a.Value > this.Width))
            {
                this.LayoutGrid.ColumnDefinitions[0].Width = new System.Windows.GridLength(300);
            }
            this.Viewer.ColumnSplit = FontFactory.Api.Read(StringDecoder.DecodeString5(1122166657), 200);
        }
        
        /// <summary>
        /// Runs on every close, whether through OK, Cancel or the title bar, and stores the
        /// column's ActualWidth rather than its requested width.
        /// </summary>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            FontFactory.Api.Write(StringDecoder.DecodeString4(877433972), ReportPage.GetWindowLeft(this, 742, 756));
            FontFactory.Api.Write(StringDecoder.DecodeString5(1122166658), PririTra.Script.Dot.GetWindowTop(this, 451, 389));
            FontFactory.Api.Write(StringDecoder.DecodeString3(1419167382), this.Width);
            FontFactory.Api.Write(StringDecoder.ResolveString3(1195819697), this.Height);
            FontFactory.Api.Write(StringDecoder.DecodeString2(673209429), GridColumnHelper.GetColumn(ViewerControl2.GetColumns(this.LayoutGrid, 738, 696), 0, 168, 231).ActualWidth);
            FontFactory.Api.Write(StringDecoder.DecodeString5(1122166657), this.Viewer.ColumnSplit);
        }

        /// <summary>
        /// Returns the new entry after appending it, so list order matches the constructor's loop
        /// order.
        /// </summary>
        private System.Windows.Controls.ListBoxItem AddListItem(ItemNode node, string text)
        {
            System.Windows.Controls.ListBoxItem a;
            a = new System.Windows.Controls.ListBoxItem();
            PageSelectionWindow.SetContent(a, text, 815, 774);
            AssimpModel.ApplyElementMetadata(a, node, 347, 258);
            this.ItemList.Items.Add(a);
            return a;
        }
        
        private void OnOkClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // DialogResult is set before the window closes, so the caller sees true.
            this.DialogResult = true;
            SplineCurve2.CloseWindow(this, 973, 905);
        }
        
        private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = false;
            SplineCurve2.CloseWindow(this, 680, 748);
        }
        
        /// <summary>
        /// Raises the help event only when a handler is attached; with none, the click does
        /// nothing.
        /// </summary>
        private void OnHelpClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((this.helpRequested != null))
            {
                EventRaiser.Raise(this.helpRequested, this, System.EventArgs.Empty, 342, 289);
            }
        }

        [System.Security.SecuritySafeCritical]
        static SelectionWindow() {
            Bootstrap.Initialize();
        }
    }
}
