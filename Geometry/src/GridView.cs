/*
 * Lays out entries as columns of a WPF grid and adds rows of bordered labels beneath them. The
 * constructor connects an entry list to two callbacks. An added entry gets a new column at the
 * right end, sized by its visibility. A removed entry loses its column, and every later child
 * shifts one column left. update_rows appends an auto-height row and fills it left to right with
 * one label per value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
    public partial class GridView : UserControl
    {
        /// <summary>
        /// Removal uses an entry's index in this list as its column index, so the list order must
        /// match the grid's column order.
        /// </summary>
        EntryList _entries;
        public List<object[]> rowCells;

        public
        GridView()
        {
            InitializeComponent();

            _entries = new EntryList();
            _entries.AddHandler(new EntryHandler(_entries_Added));
            // RemoveHandler combines this callback into the list's second delegate field, separate
            // from the one AddHandler fills.
            _entries.RemoveHandler(new EntryHandler(_entries_Removed));

            // Adds the first row with no labels. An empty array skips the label loop, so rowCells,
            // still unassigned until the next line, is never read.
            update_rows(new object[] { });

            rowCells = new List<object[]>();
        }

        void _entries_Added(object sender, EntryEventArgs e)
        {
            var cd = new ColumnDefinition();
            // A visible entry shares leftover width with the other star columns. Otherwise the
            // column takes a fixed width equal to the entry's offset.
            if (e.Entry.GetVisible())
                cd.Width = new GridLength(1, GridUnitType.Star);
            else
                cd.Width = new GridLength(e.Entry.GetOffset());
            contentGrid.ColumnDefinitions.Add(cd);
            contentGrid.Children.Add(e.Entry.GetElement());

            // The new column is last, so its index is Count - 1; after a third column is added,
            // the element goes to column 2.
            Grid.SetColumn(e.Entry.GetElement(), contentGrid.ColumnDefinitions.Count - 1);
            Grid.SetRow(e.Entry.GetElement(), 0);
        }

        void _entries_Removed(object sender, EntryEventArgs e)
        {
            var index = _entries.IndexOfEntry(e.Entry);
            // IndexOf gives -1 for an entry not in the list, and the grid is then left unchanged.
            if (index < 0) return;
            contentGrid.ColumnDefinitions.RemoveAt(index);
            contentGrid.Children.Remove(e.Entry.GetElement());
            // Closes the gap: with columns 0 to 2 and index 1 removed, a child in column 2 moves
            // to column 1.
            foreach (UIElement child in contentGrid.Children)
            {
                int column = Grid.GetColumn(child);
                if (column > index)
                    Grid.SetColumn(child, column - 1);
            }
        }

        void update_rows(object[] data)
        {
            var rowDefinition = new RowDefinition();
            rowDefinition.Height = GridLength.Auto;
            contentGrid.RowDefinitions.Add(rowDefinition);
            for (int i = 0; i < data.Length; i++)
            {
                var lbl = new Label();
                lbl.Content = data[i];
                lbl.BorderThickness = new Thickness(0.5);
                lbl.BorderBrush = new SolidColorBrush(Color.FromArgb(0xff, 0xd0, 0xd0, 0xd0));
                // Shifts each label one unit up and left so its border overlaps its neighbour's
                // border.
                lbl.Margin = new Thickness(-1, -1, 0, 0);
                contentGrid.Children.Add(lbl);
                Grid.SetColumn(lbl, i);
                // The row index is the number of items in rowCells, which this method does not
                // change.
                Grid.SetRow(lbl, rowCells.Count);
            }
        }
    }
}
