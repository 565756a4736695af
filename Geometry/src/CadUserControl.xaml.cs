/*
 * Sets up the initial state of the PageStrip control and handles its zero-sized focus button.
 * Other code focuses that button to take focus away from the row editors. The constructor fills in
 * widths, brushes, lists and the arrow marker, and hooks the scroll bar.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Geometry
{

	public partial class PageStrip : UserControl
	{
		ToolTip toolTipLabel = new ToolTip();

		public PageStrip()
		{
			InitializeComponent();

			visibleItems = new List<ValueEditor>();
			allItems = new List<ValueEditor>();
			labelWidth = 100;
			valueWidth = 200;
			minLabelWidth = 10;
			minValueWidth = 10;
			fillWidth = true;
			firstVisibleIndex = 0;
			defaultRowHeight = 10;
			measureRowHeight = true;
			rowHeight = defaultRowHeight;
			// UpdateRowHeight runs here, before FontSize is reduced below, so rowHeight reflects
			// the larger font size until GetRowHeight measures again.
			UpdateRowHeight();
			renderSurface = new RenderSurface();
			pageGrid.Children.Add(renderSurface);
			gridPen = new Pen(Brushes.DarkGray, 0.75);
			autoLayout = false;
			verticalScrollBar.SmallChange = 1;
			verticalScrollBar.Scroll += new ScrollEventHandler(scrollCadScroll);
			rootGrid.RowDefinitions[1].Height = new GridLength(0);
			fillBrush = Brushes.DarkGray;
			fillBrush1 = Brushes.LightGray;
			drawColor = Color.FromArgb(255,0,0,0);
			fillBrush2 = new SolidColorBrush(Color.FromRgb(224, 224, 224));
			lastFillBrush = Brushes.LightGray;
			// This 0 by 0 button serves as a focus sink: focusing it runs OnFocusButtonGotFocus,
			// which detaches the editors in view.
			focusButton = new Button();
			focusButton.Width = 0;
			focusButton.Height = 0;
			rootGrid.Children.Add(focusButton);
			focusButton.GotFocus += OnFocusButtonGotFocus;
			focusButton.Background = Brushes.LightGray;
			labelBorders = new List<Border>();
			valueBorders = new List<Border>();
			hiddenIndices = new List<int>();
			pinnedIndices = new List<int>();
			FontSize -= 1.5;
			downArrow = new Polyline();
			downArrow.Stroke = Brushes.Black;
			downArrow.StrokeThickness = 0.75;
			downArrow.Points.Add(new Point(6, 3));
			downArrow.Points.Add(new Point(6, 13));
			// The arrow's horizontal end scales with the already reduced font size; for example,
			// FontSize 12 ends it at x 10.
			downArrow.Points.Add(new Point(10*FontSize/12,13));
		}

		void OnFocusButtonGotFocus(object sender, RoutedEventArgs e)
		{
			// Visits only the items in view. With height 100, rowHeight 20 and firstVisibleIndex
			// 3, that is items 3 to 7, or fewer if the list is shorter.
			int end = (int)(ActualHeight / rowHeight);
			end = Math.Min(end + firstVisibleIndex, visibleItems.Count);
			for (int i = firstVisibleIndex; i < end; i++)
				visibleItems[i].OnDetached();
		}
	}
}
