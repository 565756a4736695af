/*
 * Lays out registered elements as columns of a grid, with a header row at the top. The constructor
 * subscribes the insert and remove handlers on the registry and then builds the header row. On
 * insert, a new column is appended and the element's visual is placed in row 0 of it. On remove,
 * that column is deleted and the later columns shift left one place so that the grid stays
 * contiguous.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Highlighting;
using System.Windows.Media;

namespace Geometry {
	public partial class TableView : UserControl, System.Windows.Markup.IComponentConnector
	{
		ElementRegistry Clients = new ElementRegistry();
        public List<Object[]> Rows = new List<Object[]>();

		public TableView()
		{
			InitializeComponent();
			Clients.AddHandler(OnClientInserted);
			Clients.RemoveHandler(OnClientRemoved);

			// The header list is empty, so SetHeader adds only the auto-height row and no labels.
			Object[] Headers = {
			};

			SetHeader(Headers);
		}

		void OnClientInserted(object sender,ElementEventArgs e)
		{
            ColumnDefinition ColumnDefinition = new ColumnDefinition();

            // Visible elements share the leftover space proportionally; any other element gets a
            // fixed width of Offset pixels.
            if (e.Element.IsVisible)
            {
                ColumnDefinition.Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                ColumnDefinition.Width = new GridLength(e.Element.Offset);
            }

			this.columnGrid.ColumnDefinitions.Add(ColumnDefinition);
			this.columnGrid.Children.Add(e.Element.Visual);
            Grid.SetColumn(e.Element.Visual, this.columnGrid.ColumnDefinitions.Count - 1);
            Grid.SetRow(e.Element.Visual, 0);
        }

		void OnClientRemoved(object sender,ElementEventArgs e)
		{
			// A negative index means the element was not found, so the grid is left untouched.
			int index = Clients.IndexOfElement(e.Element);
			if(index < 0)
				return;
			this.columnGrid.ColumnDefinitions.RemoveAt(index);
			this.columnGrid.Children.Remove(e.Element.Visual);
			// If columns 0, 1 and 2 exist and index 1 is removed, the child in column 2 moves to
			// column 1.
			foreach (UIElement child in this.columnGrid.Children)
			{
				int column = Grid.GetColumn(child);
				if (column > index)
					Grid.SetColumn(child, column - 1);
			}
		}

		void SetHeader(Object[] headers)
		{
            System.Windows.Controls.Label Label;

            this.columnGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = System.Windows.GridLength.Auto });


            for (int i = 0; i < headers.Length; i++)
            {
 				Label = new System.Windows.Controls.Label()
                {
                    Content = headers[i],
                    BorderThickness = new Thickness(0.5),
                };
                Label.BorderBrush = ArcShape3.GetBrush(898, 981);
                // The negative top-left margin pulls each label over its neighbour's edge, so
                // adjacent borders overlap instead of doubling.
                Label.Margin = new Thickness(-1,-1,0,0);

                this.columnGrid.Children.Add(Label);

                Grid.SetColumn(Label, i);
                // Rows starts empty, so the header labels land in row 0.
                Grid.SetRow(Label, this.Rows.Count);

			}
		}
    }
}
