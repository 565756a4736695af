/*
 * Shows a list of value editors as a two-column grid, with names on the left and editors on the
 * right. It builds only as many row borders as fit the control's height and lends them to the
 * editors from firstVisibleIndex onward. Two lists hold the editors: items keeps every editor in
 * insertion order, and visibleItems leaves out the collapsed ones; scrolling, row layout and hit
 * testing all work on visibleItems. UpdateColumns sets the column widths, UpdateRows sets the row
 * count, and UpdateScrollBar shows or hides the scroll bar, which changes the width left for the
 * value column. Mouse handling drags the split between the columns and shows a row's full name in
 * a tooltip when the row trims it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Geometry
{
	public partial class TrackView : UserControl
	{
		RenderHost renderHost;
		/// <summary>
		/// Items that are not collapsed; row positions, scrolling and ItemCount refer to this list,
		/// not to items.
		/// </summary>
		List<ValueEditorBase> visibleItems;
		/// <summary>
		/// Every editor in insertion order; collapsedIndices and selectedIndices are positions in
		/// this list.
		/// </summary>
		List<ValueEditorBase> items;

		double defaultRowHeight;
		/// <summary>
		/// Height of each grid row, set by UpdateRowHeight; dividing ActualHeight by it decides how
		/// many rows fit.
		/// </summary>
		double rowHeight;
		/// <summary>
		/// Width of the name column; the mouse treats a narrow band around this x as the column
		/// splitter.
		/// </summary>
		double viewWidth;
		/// <summary>
		/// Width of the value column; while autoTrackWidth is set, it is whatever ActualWidth
		/// leaves after the name column.
		/// </summary>
		double trackWidth;
		double minViewWidth;
		double minTrackWidth;
		bool autoTrackWidth;
		bool autoRowHeight;
		/// <summary>
		/// Set on any mouse press and cleared on release or leave; the columns resize only while it
		/// is set and the cursor is the resize cursor.
		/// </summary>
		bool isResizing;
		Point mouseDownPosition;
		/// <summary>
		/// Position from the previous mouse move, used to turn each move into a width delta.
		/// </summary>
		Point lastMousePosition;
		/// <summary>
		/// Position in visibleItems of the item shown in the top row.
		/// </summary>
		int firstVisibleIndex;

		Brush borderBrush;
		Brush nameBackground;
		Brush selectedBrush;

		/// <summary>
		/// Zero-sized, transparent button that takes keyboard focus away from the editors; when it
		/// gets focus, every row in view is validated.
		/// </summary>
		Button focusButton;

		/// <summary>
		/// One name border and one value border per grid row, matched by index to
		/// contentGrid.RowDefinitions.
		/// </summary>
		List<Border> nameBorders;
		List<Border> valueBorders;
		/// <summary>
		/// Positions in items of the collapsed editors, shifted by RemoveItem when an earlier item
		/// is removed.
		/// </summary>
		List<int> collapsedIndices;
		List<int> selectedIndices;

		ToolTip toolTip;

		bool autoRefresh;
		bool highlighted;

		/// <summary>
		/// Template for the selection mark; each selected row gets its own polyline built from
		/// cloned points.
		/// </summary>
		Polyline selectionMarker;

		EventHandler layoutChanged;

		public event EventHandler Scrolled;

		public double RowHeight
		{
			// The height is recomputed on every read, which also rewrites the height of every
			// existing grid row.
			get
			{
				UpdateRowHeight();
				return rowHeight;
			}
		}

		public double ViewWidth
		{
			get
			{
				return viewWidth;
			}
			set
			{
				// UpdateColumns clamps the value to minViewWidth and resizes both columns.
				viewWidth = value;
				UpdateColumns();
			}
		}

		public double TrackWidth
		{
			get
			{
				return trackWidth;
			}
		}

		public int ItemCount
		{
			get
			{
				// Collapsed items are not counted.
				return visibleItems.Count;
			}
		}

		public void SetHighlighted(bool value)
		{
			if (highlighted == value)
			{
				return;
			}

			highlighted = value;

			// True locks every editor and false unlocks every editor, whatever lock state each had
			// before.
			foreach (var item in items)
			{
				item.SetIsLocked(value);
			}
		}

		public int FirstVisibleIndex
		{
			get
			{
				return firstVisibleIndex;
			}
			set
			{
				// Old row assignments are dropped before the rows are rebuilt, so no editor stays
				// attached to a border that now shows another item.
				firstVisibleIndex = value;
				ClearRowContainers();
				UpdateRows();
			}
		}

		public void AddLayoutChangedHandler(EventHandler handler)
		{
			// Listeners are called after a scroll bar scroll has rebuilt the rows.
			layoutChanged += handler;
		}

		protected void RaiseLayoutChanged()
		{
			if (layoutChanged != null)
			{
				layoutChanged(this, EventArgs.Empty);
			}
		}

		public TrackView()
		{
			InitializeComponent();

			visibleItems = new List<ValueEditorBase>();
			items = new List<ValueEditorBase>();

			viewWidth = 100;
			trackWidth = 200;
			minViewWidth = 10;
			minTrackWidth = 10;
			autoTrackWidth = true;
			firstVisibleIndex = 0;
			defaultRowHeight = 10;
			autoRowHeight = true;

			rowHeight = defaultRowHeight;

			// Measures the font when autoRowHeight is on; rowHeight was preset so the fixed-height
			// path also has a value.
			UpdateRowHeight();

			renderHost = new RenderHost();
			contentGrid.Children.Add(renderHost);

			autoRefresh = false;

			scrollBar.Maximum = 1;
			scrollBar.Scroll += OnScrollBarScroll;

			// The second row of rootGrid starts with zero height.
			rootGrid.RowDefinitions[1].Height = new GridLength(0d);

			borderBrush = Brushes.Gray;
			nameBackground = Brushes.LightGray;
			selectedBrush = new SolidColorBrush(Color.FromRgb(224, 224, 224));

			focusButton = new Button();
			focusButton.Width = 0;
			focusButton.Height = 0;
			rootGrid.Children.Add(focusButton);
			focusButton.GotFocus += OnFocusButtonGotFocus;
			focusButton.Foreground = Brushes.Transparent;

			nameBorders = new List<Border>();
			valueBorders = new List<Border>();

			toolTip = new ToolTip();

			collapsedIndices = new List<int>();
			selectedIndices = new List<int>();

			// The font is made smaller before the marker points below are computed, so the
			// marker's foot scales with the reduced size.
			FontSize = FontSize - 1.5;

			selectionMarker = new Polyline();
			selectionMarker.Stroke = Brushes.Black;
			selectionMarker.StrokeThickness = 0.75;
			// The marker is an L shape: a vertical stroke at x 6 from y 3 to y 13, then a foot
			// whose end scales with the font; for example, FontSize 10.5 puts the end at x 8.75.
			selectionMarker.Points.Add(new Point(6, 3));
			selectionMarker.Points.Add(new Point(6, 13));
			selectionMarker.Points.Add(new Point(10 * FontSize / 12, 13));
		}

		void OnFocusButtonGotFocus(object sender, RoutedEventArgs e)
		{
			// Only rows in view are validated: the number of rows that fit is added to
			// firstVisibleIndex and the result is capped at the item count.
			var endIndex = (int)(ActualHeight / rowHeight);
			endIndex = Math.Min(endIndex + firstVisibleIndex, visibleItems.Count);

			for (int i = firstVisibleIndex; i < endIndex; i++)
			{
				visibleItems[i].Validate();
			}
		}

		void OnItemGotFocus(object sender, RoutedEventArgs e)
		{
			var endIndex = (int)(ActualHeight / rowHeight);
			endIndex = Math.Min(endIndex + firstVisibleIndex, visibleItems.Count);

			for (int i = firstVisibleIndex; i < endIndex; i++)
			{
				// The editor that took focus is skipped; every other editor in view is validated.
				if (visibleItems[i] == (ValueEditorBase)sender)
				{
					continue;
				}

				visibleItems[i].Validate();
			}
		}

		void InsertItem(ValueEditorBase item, int index)
		{
			// The new editor takes the control's font and foreground before either path below
			// runs.
			item.FontFamily = FontFamily;
			item.FontSize = FontSize;
			item.FontStyle = FontStyle;
			item.FontWeight = FontWeight;
			item.Foreground = Foreground;

			// An index inside items replaces the editor there; any other index, including the
			// default -1, appends.
			if (index > -1 && index < items.Count)
			{
				// For the same editor type, only the value is copied into the existing editor and
				// the new editor is not kept, so rows, handlers and collapse state stay as they
				// were.
				if (item.GetType() == items[index].GetType())
				{
					items[index].SetValue(item.GetValue());
					return;
				}

				// An editor of a different type takes over the slot: the handler moves to it, the
				// old editor leaves its row border, and the old editor is also replaced in
				// visibleItems if it was not collapsed.
				item.AddValueChanged(OnItemValueChanged);
				items[index].RemoveValueChanged(OnItemValueChanged);
				items[index].ClearContainer();
				var visibleIndex = visibleItems.IndexOf(items[index]);
				if (visibleIndex > -1)
				{
					visibleItems[visibleIndex] = item;
				}

				items[index] = item;
			}
			else
			{
				item.AddValueChanged(OnItemValueChanged);

				visibleItems.Add(item);
				items.Add(item);

				if (autoRefresh)
				{
					UpdateRows();
				}
			}

			// With autoRefresh on, every insert returns the view to the top.
			if (autoRefresh)
			{
				ScrollTo(0);
			}
		}

		public void AddStringItem(string name, object value, int insertAtIndex = -1)
		{
			// Each Add method builds one editor type, sets its name text and value, and passes it
			// to InsertItem, so insertAtIndex follows InsertItem's replace-or-append rule.
			var item = new TrackTextEditor(this);

			item.SetTextFormat(name);
			item.SetValue(value);

			InsertItem(item, insertAtIndex);
		}

		public void AddDateItem(string name, object value, int insertAtIndex = -1)
		{
			var item = new ColorPickerControl2(this);

			item.SetTextFormat(name);
			item.SetValue(value);

			InsertItem(item, insertAtIndex);
		}

		public void AddNumberItem(string name, object value, int insertAtIndex = -1)
		{
			var item = new CheckBoxEditor(this);

			item.SetTextFormat(name);
			item.SetValue(value);

			InsertItem(item, insertAtIndex);
		}

		public void AddBoolItem(string name, object value, int insertAtIndex = -1)
		{
			var item = new CommandPrompt(this);

			item.SetTextFormat(name);
			item.SetValue(value);

			InsertItem(item, insertAtIndex);
		}

		public void AddLabelItem(string name, object value, int insertAtIndex = -1)
		{
			var item = new SuggestionBox(this);

			// This editor is locked before it is added.
			item.SetIsLocked(true);
			item.SetTextFormat(name);
			item.SetValue(value);

			InsertItem(item, insertAtIndex);
		}

		public void AddLinkItem(string name, object value, int insertAtIndex = -1)
		{
			var item = new TrackFileEditor(this);

			item.SetTextFormat(name);
			item.SetValue(value);

			InsertItem(item, insertAtIndex);
		}

		public void AddGroupItem(string name, object value, int insertAtIndex = -1)
		{
			var item = new TrackFolderEditor(this);

			item.SetTextFormat(name);
			item.SetValue(value);

			InsertItem(item, insertAtIndex);
		}

		public void RemoveItem(ValueEditorBase item)
		{
			// Handlers are detached first, so the removed editor no longer raises Scrolled.
			item.RemoveValueChanged(OnItemValueChanged);
			item.GotFocus -= OnItemGotFocus;

			var position = items.IndexOf(item);
			// Expanding first takes the item's own index out of collapsedIndices before the
			// indices above it are shifted.
			ExpandItem(position);

			visibleItems.Remove(item);
			items.Remove(item);

			// Collapsed indices above the removed position drop by one so they keep pointing at
			// the same items; for example, collapsed {3, 5} become {2, 4} after position 2 is
			// removed.
			for (var k = 0; k < collapsedIndices.Count; k++)
			{
				if (position >= 0 && collapsedIndices[k] > position)
				{
					collapsedIndices[k]--;
				}
			}

			// The grid loses its last row, together with that row's borders; the remaining rows
			// get their items on the next UpdateRows.
			var index = contentGrid.RowDefinitions.Count - 1;
			if (index < 0)
			{
				return;
			}

			contentGrid.Children.Remove(nameBorders[index]);
			contentGrid.Children.Remove(valueBorders[index]);

			nameBorders.RemoveAt(index);
			valueBorders.RemoveAt(index);
			contentGrid.RowDefinitions.RemoveAt(index);
		}

		public void RemoveItemAt(int index)
		{
			RemoveItem(items[index]);
		}

		public void RebuildRows(int index = -1)
		{
			// Removes every item from index to the end, last first, or all items when index is -1;
			// for example, 5 items and index 2 give stopIndex 1, so positions 4, 3 and 2 are
			// removed.
			var position = items.Count;
			var stopIndex = (index != -1) ? index - 1 : -1;

			while (--position > stopIndex)
			{
				if (position >= 0)
				{
					RemoveItemAt(position);
				}
			}

			// The items that remain get the control's font family again before the view is rebuilt
			// and scrolled to the top.
			position = items.Count;
			while (--position >= 0)
			{
				items[position].ApplyFontFamily(FontFamily);
			}

			RefreshAll();
		}

		public int IndexOfItem(ValueEditorBase item)
		{
			return items.IndexOf(item);
		}

		public void SetItemFontFamily(int index, FontFamily font)
		{
			items[index].ApplyFontFamily(font);
		}

		public void SetSelectedIndices(IList<int> indices)
		{
			// Only the positions are stored; row colours change the next time the rows are laid
			// out.
			selectedIndices.Clear();
			selectedIndices.AddRange(indices);
		}

		public void CollapseItem(int index)
		{
			if (IsItemCollapsed(index))
			{
				return;
			}

			// The index is recorded against items, while the editor itself leaves visibleItems so
			// the rows close up over it.
			collapsedIndices.Add(index);

			visibleItems.Remove(items[index]);
		}

		public void SetCollapsedIndices(int[] indices)
		{
			collapsedIndices.Clear();

			// visibleItems is reset to all items before the new set is collapsed, so earlier
			// collapses are undone.
			visibleItems.Clear();
			visibleItems.AddRange(items);

			for (var i = 0; i < indices.Length; i++)
			{
				CollapseItem(indices[i]);
			}
		}

		public void ExpandItem(int index)
		{
			if (!IsItemCollapsed(index))
			{
				return;
			}

			collapsedIndices.Remove(index);

			// The editor is appended to the end of visibleItems rather than put back at its
			// earlier place among the visible rows.
			visibleItems.Add(items[index]);
		}

		public bool IsItemCollapsed(int index)
		{
			return collapsedIndices.Contains(index);
		}

		void UpdateRows()
		{
			// Counts only rows that fit fully and caps the count at the number of visible items;
			// for example, ActualHeight 200 and rowHeight 22 give 9 rows.
			var rowCount = (int)(ActualHeight / rowHeight);
			rowCount = Math.Min(rowCount, visibleItems.Count);

			// Extra rows are removed from the end, together with their borders.
			while (nameBorders.Count > rowCount)
			{
				var last = nameBorders.Count - 1;

				contentGrid.Children.Remove(nameBorders[last]);
				contentGrid.Children.Remove(valueBorders[last]);
				contentGrid.RowDefinitions.RemoveAt(last);

				nameBorders.RemoveAt(last);
				valueBorders.RemoveAt(last);
			}

			var added = 0;
			// Each new row gets a name border in column 0, holding a hidden 15-wide marker canvas
			// and a trimmed name text, and a value border in column 1.
			while (nameBorders.Count < rowCount)
			{
				var row = new RowDefinition();
				row.Height = new GridLength(rowHeight);
				contentGrid.RowDefinitions.Add(row);

				var nameBorder = new Border();
				nameBorder.Background = nameBackground;
				nameBorder.BorderThickness = new Thickness(0.75);
				nameBorder.BorderBrush = borderBrush;

				nameBorders.Add(nameBorder);
				contentGrid.Children.Add(nameBorder);

				Grid.SetColumn(nameBorder, 0);
				Grid.SetRow(nameBorder, contentGrid.RowDefinitions.Count - 1);

				var panel = new StackPanel();
				panel.Orientation = Orientation.Horizontal;

				var markerCanvas = new Canvas();
				markerCanvas.Visibility = Visibility.Collapsed;
				markerCanvas.Width = 15;

				var nameText = new TextBlock();
				nameText.Padding = new Thickness(2, 0, 0, 0);
				nameText.VerticalAlignment = VerticalAlignment.Center;
				nameText.TextWrapping = TextWrapping.NoWrap;
				nameText.TextTrimming = TextTrimming.CharacterEllipsis;

				panel.Children.Add(markerCanvas);
				panel.Children.Add(nameText);

				nameBorder.Child = panel;

				var valueBorder = new Border();
				// The first background is chosen by how many rows this call has added;
				// UpdateRowContents sets it again from the item that actually lands in the row.
				valueBorder.Background = visibleItems[added].Background;
				valueBorder.BorderThickness = new Thickness(0.75);
				valueBorder.BorderBrush = borderBrush;

				valueBorders.Add(valueBorder);
				contentGrid.Children.Add(valueBorder);

				Grid.SetColumn(valueBorder, 1);
				Grid.SetRow(valueBorder, contentGrid.RowDefinitions.Count - 1);

				added++;
			}

			UpdateRowContents();
		}

		public void SetItemBackground(int index, Brush brush)
		{
			items[index].Background = brush;
		}

		public void RefreshAll()
		{
			// Row assignments are dropped, the rows are rebuilt for the current height, and the
			// view returns to the top.
			ClearRowContainers();
			UpdateRows();
			ScrollTo(0);
			InvalidateVisual();
		}

		void UpdateRowContents()
		{
			var endIndex = (int)(ActualHeight / rowHeight);
			endIndex = Math.Min(endIndex + firstVisibleIndex, visibleItems.Count);

			// Editors above or below the view leave their borders before the visible editors take
			// borders, so no editor holds two rows.
			for (var i = 0; i < firstVisibleIndex && i < visibleItems.Count; i++)
			{
				visibleItems[i].ClearContainer();
			}

			for (var i = endIndex; i < visibleItems.Count; i++)
			{
				visibleItems[i].ClearContainer();
			}

			var row = 0;
			for (var index = firstVisibleIndex; index < endIndex && index < visibleItems.Count; index++)
			{
				// Items beyond the number of existing rows are skipped.
				if (valueBorders.Count <= row)
				{
					continue;
				}

				var item = visibleItems[index];

				item.SetContainer(valueBorders[row]);
				valueBorders[row].Background = item.Background;

				var panel = (StackPanel)nameBorders[row].Child;
				((TextBlock)panel.Children[1]).Text = item.GetTextFormat();

				// Selection colours and the marker follow the selected indices. Selected
				// indices are positions in items, so the item's place there is looked up.
				var markerCanvas = (Canvas)panel.Children[0];
				if (selectedIndices.Count > 0)
				{
					var itemIndex = 0;
					for (var i = 0; i < items.Count; i++)
					{
						if (items[i] == item)
						{
							itemIndex = i;
							break;
						}
					}

					// Matching by reference gives the item's first position in items; if there is
					// no match, itemIndex stays 0.
					if (selectedIndices.Contains(itemIndex))
					{
						nameBorders[row].Background = selectedBrush;

						// The marker polyline is built once per canvas and reused on later passes.
						if (markerCanvas.Children.Count == 0)
						{
							var marker = new Polyline();
							marker.Stroke = selectionMarker.Stroke;
							marker.StrokeThickness = selectionMarker.StrokeThickness;
							marker.Points = selectionMarker.Points.Clone();
							markerCanvas.Children.Add(marker);
						}
						markerCanvas.Visibility = Visibility.Visible;
					}
					else
					{
						nameBorders[row].Background = nameBackground;
						markerCanvas.Visibility = Visibility.Collapsed;
					}
				}
				else
				{
					nameBorders[row].Background = nameBackground;
					markerCanvas.Visibility = Visibility.Collapsed;
				}

				row++;
			}
		}

		void ClearRowContainers()
		{
			for (var i = 0; i < visibleItems.Count; i++)
			{
				visibleItems[i].ClearContainer();
			}
		}

		string TrimText(string text, Rect bounds)
		{
			var shortenedText = text;
			var currentText = shortenedText;

			var endText = "...";

			var ff = new FormattedText(shortenedText, System.Threading.Thread.CurrentThread.CurrentCulture,
				FlowDirection.LeftToRight, new Typeface(FontFamily.Source), FontSize, Foreground);

			// Characters are dropped from the end one at a time and "..." is appended, until the
			// measured width fits the bounds or no characters are left; text that already fits is
			// returned unchanged.
			while ((ff.Width > bounds.Width) && (shortenedText.Length > 0))
			{
				shortenedText = text.Substring(0, shortenedText.Length - 1);
				currentText = shortenedText + endText;

				ff = new FormattedText(currentText, System.Threading.Thread.CurrentThread.CurrentCulture,
					FlowDirection.LeftToRight, new Typeface(FontFamily.Source), FontSize, Foreground);
			}

			// When every character has gone, only the ellipsis is left, so an empty string is
			// returned instead.
			if (currentText == endText)
			{
				currentText = string.Empty;
			}

			return currentText;
		}

		void UpdateRowHeight()
		{
			if (autoRowHeight)
			{
				// "Gg" covers both a capital and a descender; it is measured at 4/3 of FontSize
				// (12 is measured at 16), and 6 is added to the measured height.
				var testString = @"Gg";
				var ff = new FormattedText(testString, System.Threading.Thread.CurrentThread.CurrentCulture,
									FlowDirection.LeftToRight, new Typeface(FontFamily.Source), FontSize * (4.0 / 3.0), new SolidColorBrush(Color.FromArgb(255, 180, 180, 180)));

				rowHeight = ff.Height + 6;
			}
			else
			{
				rowHeight = defaultRowHeight;
			}

			// Existing rows take the new height at once.
			foreach (var row in contentGrid.RowDefinitions)
			{
				row.Height = new GridLength(rowHeight);
			}
		}

		void UpdateColumns()
		{
			if (viewWidth < minViewWidth)
			{
				viewWidth = minViewWidth;
			}

			if (autoTrackWidth)
			{
				// For example, ActualWidth 300 and viewWidth 100 give a trackWidth of 200.
				trackWidth = ActualWidth - viewWidth;
			}

			// When the columns would overlap a visible scroll bar, the value column loses the
			// bar's Width plus 1; for example, a Width of 17 turns 200 into 182.
			if (scrollBar.Visibility == Visibility.Visible)
			{
				if (trackWidth + viewWidth > ActualWidth - scrollBar.ActualWidth)
				{
					trackWidth -= scrollBar.Width + 1;
				}
			}

			if (trackWidth < minTrackWidth)
			{
				trackWidth = minTrackWidth;
			}

			contentGrid.ColumnDefinitions[0].Width = new GridLength(viewWidth);
			contentGrid.ColumnDefinitions[1].Width = new GridLength(trackWidth);

			// Each visible editor is reset after the columns change size.
			foreach (var item in visibleItems)
			{
				item.Reset();
			}
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);

			// A new size sends the view back to the top and recomputes the value column from the
			// new width before the rows are rebuilt.
			firstVisibleIndex = 0;

			if (autoTrackWidth)
			{
				trackWidth = sizeInfo.NewSize.Width - viewWidth;

				if (scrollBar.Visibility == Visibility.Visible)
				{
					if (trackWidth + viewWidth > ActualWidth - scrollBar.ActualWidth)
					{
						trackWidth -= scrollBar.Width + 1;
					}
				}
			}

			ScrollTo(0);
			RefreshAll();
		}

		void ScrollTo(int index)
		{
			firstVisibleIndex = index;
			scrollBar.Value = index;
			// LargeChange is zeroed here and computed again in UpdateScrollBar.
			scrollBar.LargeChange = 0;

			// Columns are set first, then the scroll bar; a change in the bar's visibility calls
			// UpdateColumns again, so the value column gains or loses the bar's width.
			UpdateColumns();
			UpdateScrollBar();
		}

		void UpdateScrollBar()
		{
			if (rowHeight > 0)
			{
				// LargeChange is the number of rows that fit, and Maximum leaves room for one
				// page; for example, 30 items and 9 rows give Maximum 21, so the last position
				// shows items 21 to 29.
				scrollBar.LargeChange = (int)(ActualHeight / rowHeight);
			}

			scrollBar.Maximum = visibleItems.Count - scrollBar.LargeChange;

			// When every item fits, the bar is hidden; each branch returns early if visibility is
			// unchanged, so UpdateColumns runs only on a change.
			if (scrollBar.LargeChange >= visibleItems.Count)
			{
				if (scrollBar.Visibility != Visibility.Visible)
				{
					return;
				}

				scrollBar.Visibility = Visibility.Collapsed;
				UpdateColumns();
				return;
			}

			if (scrollBar.Visibility != Visibility.Collapsed)
			{
				return;
			}

			scrollBar.Visibility = Visibility.Visible;
			UpdateColumns();
		}

		void OnScrollBarScroll(object sender, ScrollEventArgs e)
		{
			// The scroll value is truncated to a whole row index.
			firstVisibleIndex = (int)e.NewValue;

			ClearRowContainers();
			UpdateRows();

			RaiseLayoutChanged();
		}

		void StopResizing()
		{
			isResizing = false;
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			StopResizing();

			base.OnMouseLeave(e);
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			StopResizing();

			base.OnMouseUp(e);
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			// Any press starts a drag, but the widths change only when the press lands in the
			// splitter band, which sets the resize cursor.
			isResizing = true;
			mouseDownPosition = e.GetPosition(this);

			// The band runs from 6 left of the split to 4 right of it, ends excluded; for example,
			// viewWidth 100 gives 94 < x < 104.
			if ((mouseDownPosition.X > viewWidth - 6) && (mouseDownPosition.X < viewWidth + 4))
			{
				Cursor = Cursors.SizeWE;
			}
			else
			{
				Cursor = Cursors.Arrow;
			}

			// Moving focus to the hidden button validates every row in view.
			focusButton.Focus();

			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			var cursorPosition = e.GetPosition(this);

			if (!isResizing)
			{
				// While no drag is running, the cursor shows whether the pointer is over the
				// splitter band.
				if ((cursorPosition.X > viewWidth - 6) && (cursorPosition.X < viewWidth + 4))
				{
					Cursor = Cursors.SizeWE;
				}
				else
				{
					Cursor = Cursors.Arrow;
				}
			}

			if (isResizing && Cursor == Cursors.SizeWE)
			{
				// The delta is taken from the last move: the name column widens by the same amount
				// the value column narrows, and UpdateColumns then clamps both.
				var delta = cursorPosition.X - lastMousePosition.X;

				viewWidth += delta;
				trackWidth -= delta;

				UpdateColumns();
			}

			var showToolTip = false;

			// The tooltip is considered only over the name column, while not dragging and with the
			// arrow cursor.
			if ((cursorPosition.X < viewWidth) && !isResizing && Cursor == Cursors.Arrow)
			{
				var endIndex = (int)(ActualHeight / rowHeight);
				endIndex = Math.Min(endIndex + firstVisibleIndex, visibleItems.Count);

				for (var index = firstVisibleIndex; index < endIndex; index++)
				{
					var rect = new Rect(0, (index - firstVisibleIndex) * rowHeight, viewWidth, rowHeight);
					if (!rect.Contains(cursorPosition))
					{
						continue;
					}

					var item = visibleItems[index];

					// The name is trimmed against the row's width less 2 on each side; an ellipsis
					// at the end means it did not fit.
					var trimmedText = TrimText(item.GetTextFormat(), new Rect(rect.X + 2, rect.Top, rect.Width - 4, rect.Height));

					if (trimmedText.EndsWith("..."))
					{
						// The tooltip is closed and reopened only when its text changes; for an
						// unchanged name, it stays open as it is.
						if (item.GetTextFormat() != (string)toolTip.Content)
						{
							toolTip.IsOpen = false;
							toolTip.Content = item.GetTextFormat();
							toolTip.IsOpen = true;
						}

						showToolTip = true;
					}

					break;
				}
			}

			// Moving off a trimmed name, or dragging, closes and clears the tooltip.
			if (!showToolTip && toolTip.Content != null)
			{
				toolTip.IsOpen = false;
				toolTip.Content = null;
			}

			// Stored last, so the next move's delta is measured from this point.
			lastMousePosition = cursorPosition;
		}

		void OnItemValueChanged(object sender, EventArgs e)
		{
			// A value change raises Scrolled with the editor as sender, then moves focus to the
			// hidden button, which validates every row in view.
			if (Scrolled != null)
			{
				Scrolled(sender, e);
			}

			focusButton.Focus();
		}

		void OnRootGridMouseLeave(object sender, MouseEventArgs e)
		{
			// With no tooltip text there is nothing to close.
			if (toolTip.Content == null)
			{
				return;
			}

			toolTip.IsOpen = false;
			toolTip.Content = null;
		}
	}
}
