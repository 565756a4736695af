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
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	public class GridEditor : UserControl, IComponentConnector
	{
		private ElementRegistry registry;

		public List<object[]> Rows;

		internal Grid RootGrid;

		internal Grid ColumnGrid;

		internal ScrollBar HorizontalScrollBar;

		internal ScrollBar VerticalScrollBar;

		internal Rectangle SelectionRectangle;

		private bool _contentLoaded;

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

		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri(StringDecoder.DecodeString2(673209437), UriKind.Relative);
				ElementEntry.LoadXaml(this, resourceLocator, 919, 923);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				RootGrid = (Grid)target;
				break;
			case 2:
				ColumnGrid = (Grid)target;
				break;
			case 3:
				HorizontalScrollBar = (ScrollBar)target;
				break;
			case 4:
				VerticalScrollBar = (ScrollBar)target;
				break;
			case 5:
				SelectionRectangle = (Rectangle)target;
				break;
			default:
				_contentLoaded = true;
				break;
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
