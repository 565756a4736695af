using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Shapes;

namespace Geometry
{
	/// <summary>The hand-written members of GridEditor; its markup is GridEditor.xaml.</summary>
	public partial class GridEditor : UserControl
	{
		private ElementRegistry registry;

		public List<object[]> Rows;

		public GridEditor()
		{
			InitializeComponent();
			registry = new ElementRegistry();
			registry.AddHandler(new ElementHandler(OnElementAdded));
			registry.RemoveHandler(new ElementHandler(OnElementRemoved));
			AddHeaderRow(new object[0]);
			Rows = new List<object[]>();
		}

		private void OnElementAdded(object sender, ElementEventArgs e)
		{
			ColumnDefinition column = new ColumnDefinition();
			if (e.Element.GetIsActive())
			{
				PointSerializer.SetColumnWidth(column, new GridLength(1.0, GridUnitType.Star), 773, 848);
			}
			else
			{
				PointSerializer.SetColumnWidth(column, new GridLength(e.Element.GetOffset()), 506, 431);
			}
			Section2.AddColumn(ViewerControl2.GetColumns(ColumnGrid, 624, 554), column, 398, 426);
			ValueConverter2.AddChild(CameraList.GetChildren(ColumnGrid, 888, 842), e.Element.GetElement(), 866, 842);
			Grid.SetColumn(e.Element.GetElement(), ColumnGrid.ColumnDefinitions.Count - 1);
			Grid.SetRow(e.Element.GetElement(), 0);
		}

		private void OnElementRemoved(object sender, ElementEventArgs e)
		{
			int index = registry.IndexOfElement(e.Element);
			if (index >= 0)
			{
				ViewerControl2.GetColumns(ColumnGrid, 250, 160).RemoveAt(index);
			}
		}

		private void AddHeaderRow(object[] header)
		{
			RowDefinitionCollection rowDefinitions = CamOperation.GetRowDefinitions(ColumnGrid, 157, 215);
			RowDefinition row = new RowDefinition();
			GridHelper.SetRowHeight(row, ElementEventArgs2.AutoGridLength(407, 400), 221, 226);
			PririTra.Script.Spline.AddRow(rowDefinitions, row, 668, 643);
			for (int i = 0; i < header.Length; i++)
			{
				Label label = new Label();
				PageSelectionWindow.SetContent(label, header[i], 256, 297);
				ClickBinder2.SetBorderThickness(label, new Thickness(0.5), 382, 319);
				Validator.SetBorderBrush(label, FontFactory.GetHeaderBrush(964, 1018), 467, 427);
				Label label2 = label;
				PointXComparer.SetMargin(label2, new Thickness(-1.0, -1.0, 0.0, 0.0), 888, 794);
				ColumnGrid.Children.Add(label2);
				Grid.SetColumn(label2, i);
				Grid.SetRow(label2, Rows.Count);
			}
		}

		[SecuritySafeCritical]
		static GridEditor()
		{
			Bootstrap.Initialize();
		}

		internal static System.Drawing.Graphics CreateControlGraphics(System.Windows.Forms.Control control, int key, int check)
		{
			switch (check ^ key)
			{
			case 25:
				return control.CreateGraphics();
			default:
				return null;
			}
		}
	}
}
