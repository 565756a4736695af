/*
 * Shows two parameter sets side by side in a dialog, one row per parameter in LeftList and
 * RightList, and marks in red every row whose values differ between the sets. The constructor
 * fills both lists through SetupTable, which sets the shared CurrentControl and currentList fields
 * that AddRow then reads. It also links the lists so that a refresh of either copies its scroll
 * index to the other. Window_Loaded reads back, and Window_Closing writes out, the same six layout
 * values in the same order through FontFactory.Api.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.ComponentModel;

namespace Geometry
{
    public partial class ColumnChooserWindow : Window
    {
        private ItemNode Params1;
        private ItemNode Params2;
        /// <summary>
        /// Working state shared by SetupTable and AddRow. AddRow is only valid after SetupTable has
        /// set both fields. After the constructor they point at the second set and its list.
        /// </summary>
        private ItemNode CurrentControl;
        private OutlinePanel currentList;

        public ColumnChooserWindow(ItemNode Params1, ItemNode Params2, string Title = "")
        {
            InitializeComponent();
            Localizer.ResourceLookup.AddChangedHandler(new EventHandler(HandlePropertyChanged));
            LocalizeStrings();
            // Params1 must be stored before SetupTable runs, because SetupTable picks LeftList by
            // reference equality with this.Params1. If both arguments are the same object, both
            // calls fill LeftList.
            this.Params1 = Params1;
            this.Params2 = Params2;
            SetupTable(Params1);
            SetupTable(Params2);

            List<int> badRows = new List<int>();
            // Only Params1's count drives the comparison. A row is marked when the runtime types
            // differ or the values are unequal. For example, int 3 against double 3.0 is marked on
            // type. Two nulls have equal types and equal values, so they are not marked. Null
            // against a value is marked.
            for (int i = 0; i < Params1.ParamCount(); i++)
            {
                Object p1 = Params1.GetParam(i);
                Object p2 = Params2.GetParam(i);
                if ((p1 == null ? null : p1.GetType()) == (p2 == null ? null : p2.GetType()))
                {
                    if (p1 is Array)
                    {
                        // For arrays only the first element is compared, so differences later in
                        // the array go unmarked. An empty array compares as null. p2 is also an
                        // array because the types matched above.
                        p1 = ((Array)p1).Length > 0 ? ((Array)p1).GetValue(0) : null;
                        p2 = ((Array)p2).Length > 0 ? ((Array)p2).GetValue(0) : null;
                    }
                    if (!Object.Equals(p1, p2))
                    {
                        badRows.Add(i);
                    }
                }
                else
                {
                    badRows.Add(i);
                }
            }
            foreach (int r in badRows)
            {
                this.LeftList.SetItemBrush(r, Brushes.Red);
                this.RightList.SetItemBrush(r, Brushes.Red);
            }
            this.LeftList.SetHighlighted(true);
            this.RightList.SetHighlighted(true);
            this.LeftList.AddRefreshHandler(new EventHandler(HandleLeftListRefreshed));
            this.RightList.AddRefreshHandler(new EventHandler(HandleRightListRefreshed));
            this.ValueLabel.Content = Title;
        }
        /// <summary>
        /// Each list's refresh copies its scroll index into the other, so both lists scroll as one.
        /// </summary>
        void HandleLeftListRefreshed(object sender, EventArgs e)
        {
            RightList.SetScrollIndex(LeftList.GetScrollIndex());
        }
        void HandleRightListRefreshed(object sender, EventArgs e)
        {
            LeftList.SetScrollIndex(RightList.GetScrollIndex());
        }

        private void HandlePropertyChanged(object sender, EventArgs e)
        {
            LocalizeStrings();
        }
        private void LocalizeStrings()
        {
            this.HeaderLabel.Content = Localizer.ResourceLookup.GetString("dialogParametersError");
            this.HintLabel.Content = Localizer.ResourceLookup.GetString("dialogHelpParameters");
            this.OkButton.Content = Localizer.ResourceLookup.GetString("generalOK");
            this.CancelButton.Content = Localizer.ResourceLookup.GetString("generalCancel");
        }

        /// <summary>
        /// Fills the list that belongs to the given parameter set
        /// with one row per parameter
        /// </summary>
        private void SetupTable(ItemNode Params)
        {
            this.CurrentControl = Params;
            // A reference that is not Params1, including null, goes to RightList.
            this.currentList = Object.ReferenceEquals(Params, this.Params1) ? this.LeftList : this.RightList;
            if (this.CurrentControl == null)
            {
                // A null set passes -1 to RemoveFrom and adds no rows. Otherwise the parameter
                // count is passed before the rows are added.
                this.currentList.RemoveFrom(-1);
            }
            else
            {
                this.currentList.RemoveFrom(this.CurrentControl.ParamCount());
                int ParamsCount = this.CurrentControl.ParamCount();
                for (int i = 0; i < ParamsCount; i++)
                {
                    AddRow(i);
                }
            }
            this.currentList.RefreshLayout();
        }
        private void AddRow(int index)
        {
            object value = this.CurrentControl.GetParam(index);
            string name = this.CurrentControl.GetParamName(index);
            // The label is the looked-up text with the index appended. For example, text "Radius"
            // at index 2 gives "Radius2". The empty string adds nothing.
            string label = Localizer.ResourceLookup.GetString(name) + "" + index.ToString();
            // The first matching test picks the row kind, so the order of these checks decides it.
            // Any type not listed falls through to its Convert.ToString text.
            if (value == null)
            {
                this.currentList.AddProperty(label, "", index);
            }
            else if (value is bool)
            {
                this.currentList.AddTextProperty(label, value, index);
            }
            else if (value is string)
            {
                this.currentList.AddChoiceProperty(label, value, index);
            }
            else if (value is Color)
            {
                this.currentList.AddNumberProperty(label, value, index);
            }
            else if (value is Array)
            {
                this.currentList.AddGroupProperty(label, value, index);
            }
            else if (value is Point3D)
            {
                string text = Convert.ToString(value);
                // Everything from the last separator on is dropped, so only the first two components
                // of the point are shown.
                text = text.Remove(text.LastIndexOf(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.StartsWith(",") ? ';' : ','));
                this.currentList.AddChoiceProperty(label, text, index);
            }
            else
            {
                this.currentList.AddChoiceProperty(label, Convert.ToString(value), index);
            }
            // Only interactive nodes supply a per-row font. A null font leaves the list's default.
            if (this.CurrentControl.IsInteractive())
            {
                FontFamily font = this.CurrentControl.GetFontFamily(index);
                if (font != null)
                {
                    this.currentList.SetItemFontFamily(index, font);
                }
            }
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult can only be set when the window was opened with ShowDialog, which
            // returns this value to the caller.
            this.DialogResult = true;
            this.Close();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Matches the right list's background to the left so both panes look alike.
            RightList.Background = LeftList.Background;
            this.Left = FontFactory.Api.GetDouble("", this.Left);
            this.Top = FontFactory.Api.GetDouble("", this.Top);
            this.Width = FontFactory.Api.GetDouble("", this.Width);
            LayoutGrid.ColumnDefinitions[0].Width = new GridLength(FontFactory.Api.GetDouble("", LayoutGrid.ColumnDefinitions[0].ActualWidth));
            // A restored first column wider than the window is reset to 300. For example, a width
            // of 600 in a 500-wide window becomes 300.
            if (LayoutGrid.ColumnDefinitions[0].Width.Value > this.Width)
            {
                LayoutGrid.ColumnDefinitions[0].Width = new GridLength(300);
            }
            LeftList.ColumnSplit = FontFactory.Api.GetDouble("", LeftList.ColumnSplit);
            RightList.ColumnSplit = FontFactory.Api.GetDouble("", RightList.ColumnSplit);
            // The height is rebuilt from everything outside grid row 1 plus at most 20 list rows.
            // For example, 35 visible rows of height 22 give 440, plus the list margins and 15.
            // The visible count comes from currentList, which is RightList unless both sets are
            // the same object.
            double otherHeight = this.ActualHeight - LayoutGrid.RowDefinitions[1].ActualHeight;
            int rows = Math.Min(currentList.GetVisibleCount(), 20);
            this.Height = otherHeight + LeftList.GetRowHeight() * rows + LeftList.Margin.Top + LeftList.Margin.Bottom + 15;
            LeftList.RefreshLayout();
            RightList.RefreshLayout();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Written in the same order Window_Loaded reads them. The column uses ActualWidth, its
            // rendered size.
            FontFactory.Api.SetValue("", this.Left);
            FontFactory.Api.SetValue("", this.Top);
            FontFactory.Api.SetValue("", this.Width);
            FontFactory.Api.SetValue("", LayoutGrid.ColumnDefinitions[0].ActualWidth);
            FontFactory.Api.SetValue("", LeftList.ColumnSplit);
            FontFactory.Api.SetValue("", RightList.ColumnSplit);
        }

    }
}
