/*
 * Displays ValueEditor items as a two-column grid of caption and value rows, creating only as many
 * Border rows as fit the control's height and attaching the items from firstVisibleIndex onward to
 * them. allItems holds every item in insertion order and visibleItems the subset not hidden by
 * PinItem, while hiddenIndices and pinnedIndices hold positions in allItems. Size changes,
 * scrolling and item changes lead into BuildRows and UpdateItems, with UpdateColumns and
 * UpdateScrollBar keeping column widths and scroll range in step. Mouse handling drags the column
 * splitter and shows tooltips for cut-off captions, and Tab after an edit moves focus to the next
 * editor.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Geometry
{
	public partial class PageStrip : UserControl
	{
		RenderSurface renderSurface;
		/// <summary>
		/// Items shown in display order, a subset of allItems; UnpinItem appends to its end, so its
		/// order can differ from allItems.
		/// </summary>
		List<ValueEditor> visibleItems;
		List<ValueEditor> allItems;
		double defaultRowHeight;
		/// <summary>
		/// Height of every grid row; the page size is ActualHeight / rowHeight, truncated.
		/// </summary>
		double rowHeight;
		/// <summary>
		/// labelWidth and valueWidth are the widths of grid columns 0 and 1, clamped to the two
		/// minimums in UpdateColumns.
		/// </summary>
		double labelWidth;
		double valueWidth;
		double minLabelWidth;
		double minValueWidth;
		/// <summary>
		/// When set, UpdateColumns gives the value column all the width left after the label
		/// column.
		/// </summary>
		bool fillWidth;
		bool measureRowHeight;
		/// <summary>
		/// True from a mouse press until release or leave; dragging the splitter also needs the
		/// SizeWE cursor chosen at the press.
		/// </summary>
		bool isResizing;
		Point mouseDownPosition;
		/// <summary>
		/// Pointer position from the previous OnMouseMove, used as the base for incremental
		/// splitter drags.
		/// </summary>
		Point lastPos;
		double resizeOffset;
		/// <summary>
		/// Index into visibleItems of the item shown in the top row.
		/// </summary>
		int firstVisibleIndex;
		Pen gridPen;
		Brush fillBrush;
		Brush fillBrush1;
		Brush fillBrush2;
		Brush lastFillBrush;
		Color drawColor;
		Button focusButton;
		/// <summary>
		/// One Border per grid row, in row order, kept in step with pageGrid.RowDefinitions by
		/// BuildRows and RemoveItem.
		/// </summary>
		List<Border> labelBorders;
		List<Border> valueBorders;
		/// <summary>
		/// Positions in allItems whose items PinItem has removed from visibleItems.
		/// </summary>
		List<int> hiddenIndices;
		/// <summary>
		/// Positions in allItems whose rows UpdateItems highlights with fillBrush2 and the arrow
		/// marker.
		/// </summary>
		List<int> pinnedIndices;
		bool autoLayout;
		bool isActive;
		Polyline downArrow;
		/// <summary>
		/// Set by OnPreviewKeyDown when the last key was Tab, and consumed by OnItemValueChanged.
		/// </summary>
		bool tabPressed;
		KeyEventArgs lastKeyEvent;
		EventHandler layoutChanged;
		DocumentCallback itemChanged;

		/// <summary>
		/// Measures again before returning, so a font change since the last measurement is
		/// reflected.
		/// </summary>
		public double GetRowHeight()
		{
			UpdateRowHeight();
			return rowHeight;
		}

		/// <summary>
		/// Gets or sets the label column width, reapplying the column widths on set.
		/// </summary>
		public double ViewportSize {
			get { return labelWidth; }
			set {
				labelWidth = value;
				UpdateColumns();
			}
		}

		/// <summary>
		/// Returns the value column width.
		/// </summary>
		public double GetContentHeight()
		{
			return valueWidth;
		}

		public int GetVisibleCount()
		{
			return visibleItems.Count;
		}

		/// <summary>
		/// Skips the work when the flag is unchanged; otherwise passes it to IsReadOnly on every
		/// item, hidden ones included.
		/// </summary>
		public void SetActive(bool active)
		{
			if (isActive == active)
				return;
			isActive = active;
			foreach (ValueEditor item in allItems)
				item.IsReadOnly(active);
		}

		public int GetFirstVisibleIndex()
		{
			return firstVisibleIndex;
		}

		/// <summary>
		/// Detaches all editors and rebuilds the rows so the view starts at index; the scroll bar's
		/// Value is left as it is.
		/// </summary>
		public void SetFirstVisibleIndex(int index)
		{
			firstVisibleIndex = index;
			DetachAll();
			BuildRows();
		}

		public event EventHandler SelectionChanged;

		/// <summary>
		/// If another thread replaced layoutChanged between the read and the CompareExchange, the
		/// loop combines again on the new value, so no concurrent addition is lost.
		/// </summary>
		public void AddLayoutChangedHandler(EventHandler handler)
		{
			EventHandler current = layoutChanged;
			EventHandler prevHandler;
			do
			{
				prevHandler = current;
				EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, handler);
				current = Interlocked.CompareExchange(ref layoutChanged, newHandler, prevHandler);
			}
			while (current != prevHandler);
		}

		/// <summary>
		/// Uses the same compare-exchange loop as AddLayoutChangedHandler, applied to itemChanged.
		/// </summary>
		public void AddItemChangedHandler(DocumentCallback handler)
		{
			DocumentCallback current = itemChanged;
			DocumentCallback prevHandler;
			do
			{
				prevHandler = current;
				DocumentCallback newHandler = (DocumentCallback)Delegate.Combine(prevHandler, handler);
				current = Interlocked.CompareExchange(ref itemChanged, newHandler, prevHandler);
			}
			while (current != prevHandler);
		}

		protected void RaiseLayoutChanged()
		{
			if (this.layoutChanged != null)
				this.layoutChanged(this, EventArgs.Empty);
		}

		public void RaiseItemChanged(UploadEventArgs args)
		{
			if (this.itemChanged != null)
				this.itemChanged.Invoke(this, args);
		}

		/// <summary>
		/// Calls OnDetached on every editor in view except the one that received focus.
		/// </summary>
		private void OnItemGotFocus(object sender, RoutedEventArgs e)
		{
			int end = (int)(ActualHeight / rowHeight);
			end = Math.Min(end + firstVisibleIndex, visibleItems.Count);
			for (int i = firstVisibleIndex; i < end; i++)
			{
				if (visibleItems[i] != (ValueEditor)sender)
					visibleItems[i].OnDetached();
			}
		}

		/// <summary>
		/// A beforeIndex inside allItems replaces the item at that position; any other value
		/// appends. A replacement of the same runtime type only copies the new value into the
		/// existing item and returns, so the passed item is dropped and no scroll reset happens.
		/// </summary>
		private void AddItem(ValueEditor item, int beforeIndex)
		{
			item.FontFamily = FontFamily;
			item.FontSize = FontSize;
			item.FontStyle = FontStyle;
			item.FontWeight = FontWeight;
			item.Foreground = Foreground;
			if (beforeIndex > -1 && beforeIndex < allItems.Count)
			{
				if (item.GetType() == allItems[beforeIndex].GetType())
				{
					allItems[beforeIndex].Value(item.Value());
					return;
				}
				// The new item takes over the value-changed subscription and, if the old item was
				// in view, its place in visibleItems; the old item leaves its border.
				item.AddValueChanged(new EventHandler(OnItemValueChanged));
				allItems[beforeIndex].RemoveValueChanged(new EventHandler(OnItemValueChanged));
				allItems[beforeIndex].DetachFromBorder();
				int visibleIndex = visibleItems.IndexOf(allItems[beforeIndex]);
				if (visibleIndex >= 0)
					visibleItems[visibleIndex] = item;
				allItems[beforeIndex] = item;
			}
			else
			{
				item.AddValueChanged(new EventHandler(OnItemValueChanged));
				visibleItems.Add(item);
				allItems.Add(item);
				// With autoLayout off, the new row appears only on a later Reload, scroll or
				// resize.
				if (autoLayout)
					BuildRows();
			}
			if (autoLayout)
				ResetScroll(0);
		}

		/// <summary>
		/// Each Add*Item method creates one ValueEditor subtype bound to this strip, sets its
		/// caption and value, and passes it to AddItem with the same beforeIndex rule.
		/// </summary>
		public void AddTextItem(string caption, object value, int beforeIndex = -1)
		{
			TextValueEditor control = new TextValueEditor(this);
			control.Caption(caption);
			control.Value(value);
			AddItem(control, beforeIndex);
		}
		public void AddImageItem(string caption, object value, int beforeIndex = -1)
		{
			ColorTextBox control = new ColorTextBox(this);
			control.Caption(caption);
			control.Value(value);
			AddItem(control, beforeIndex);
		}
		public void AddShapeItem(string caption, object value, int beforeIndex = -1)
		{
			BoolValueEditor control = new BoolValueEditor(this);
			control.Caption(caption);
			control.Value(value);
			AddItem(control, beforeIndex);
		}
		public void AddLinkItem(string caption, object value, int beforeIndex = -1)
		{
			PopupTextEditor control = new PopupTextEditor(this);
			control.Caption(caption);
			control.Value(value);
			AddItem(control, beforeIndex);
		}
		public void AddBoldItem(string caption, object value, int beforeIndex = -1)
		{
			SuggestionTextBox control = new SuggestionTextBox(this);
			// This editor is made read-only before it is added.
			control.IsReadOnly(true);
			control.Caption(caption);
			control.Value(value);
			AddItem(control, beforeIndex);
		}
		public void AddFrameItem(string caption, object value, int beforeIndex = -1)
		{
			FilePathEditor control = new FilePathEditor(this);
			control.Caption(caption);
			control.Value(value);
			AddItem(control, beforeIndex);
		}
		public void AddMarkerItem(string caption, object value, int beforeIndex = -1)
		{
			FolderPathEditor control = new FolderPathEditor(this);
			control.Caption(caption);
			control.Value(value);
			AddItem(control, beforeIndex);
		}
		public void AddGroupItem(string caption, object value, int beforeIndex = -1)
		{
			ClearableTextBox control = new ClearableTextBox(this);
			control.Caption(caption);
			control.Value(value);
			AddItem(control, beforeIndex);
		}

		/// <summary>
		/// The index is taken before removal for two reasons. UnpinItem can return a hidden item to
		/// visibleItems, from which the next lines remove it. Hidden positions after it also shift
		/// down by one; for example, hidden 5 becomes 4 when item 2 is removed.
		/// </summary>
		public void RemoveItem(ValueEditor item)
		{
			item.RemoveValueChanged(new EventHandler(OnItemValueChanged));
			item.GotFocus -= new RoutedEventHandler(OnItemGotFocus);
			int index = allItems.IndexOf(item);
			UnpinItem(index);
			visibleItems.Remove(item);
			allItems.Remove(item);
			for (int k = 0; k < hiddenIndices.Count; k++)
				if (index >= 0 && hiddenIndices[k] > index)
					hiddenIndices[k]--;
			// One grid row is dropped from the end because the list is now one item shorter.
			int last = pageGrid.RowDefinitions.Count - 1;
			if (last >= 0)
			{
				pageGrid.Children.Remove(labelBorders[last]);
				pageGrid.Children.Remove(valueBorders[last]);
				labelBorders.RemoveAt(last);
				valueBorders.RemoveAt(last);
				pageGrid.RowDefinitions.RemoveAt(last);
			}
		}

		public void RemoveItemAt(int index)
		{
			RemoveItem(allItems[index]);
		}

		/// <summary>
		/// Removes items from start to the end, or all of them when start is -1, working backwards
		/// so earlier indices stay valid, then reapplies FontFamily and reloads. With five items
		/// and start 2, items 4, 3 and 2 are removed and the first loop leaves i at 1, so the font
		/// loop begins at index 0.
		/// </summary>
		public void RebuildRows(int start = -1)
		{
			int i = allItems.Count;
			int stop = (start != -1) ? start - 1 : -1;
			while (--i > stop && i >= 0)
				RemoveItemAt(i);
			while (--i >= 0)
				allItems[i].ApplyFontFamily(FontFamily);
			Reload();
		}

		public int IndexOfItem(ValueEditor item)
		{
			return allItems.IndexOf(item);
		}

		public void SetItemFontFamily(int index, FontFamily f)
		{
			allItems[index].ApplyFontFamily(f);
		}

		/// <summary>
		/// Replaces the highlighted positions; the change takes effect on the next UpdateItems.
		/// </summary>
		public void SetPinnedIndices(IList<int> cols)
		{
			pinnedIndices.Clear();
			pinnedIndices.AddRange(cols);
		}

		/// <summary>
		/// Hides the item at position k in allItems by recording k and removing the item from
		/// visibleItems. A k that is already recorded is ignored.
		/// </summary>
		public void PinItem(int k)
		{
			if (IsPinned(k)) return;
			hiddenIndices.Add(k);
			visibleItems.Remove(allItems[k]);
		}

		/// <summary>
		/// Restores all items to visibleItems in allItems order, then hides each position listed in
		/// cols.
		/// </summary>
		public void SetVisibleIndices(int[] cols)
		{
			hiddenIndices.Clear();
			visibleItems.Clear();
			visibleItems.AddRange(allItems);

			for (int k = 0; k < cols.Length; k++)
				PinItem(cols[k]);
		}

		/// <summary>
		/// Shows a hidden item again, appending it at the end of visibleItems rather than at its
		/// former place.
		/// </summary>
		public void UnpinItem(int k)
		{
			if (!IsPinned(k))
				return;
			hiddenIndices.Remove(k);
			visibleItems.Add(allItems[k]);
		}

		public bool IsPinned(int k)
		{
			return hiddenIndices.Contains(k);
		}

		/// <summary>
		/// Matches the number of grid rows to the page size, capped at the item count; height 200
		/// and rowHeight 20 with 7 items gives 7 rows. Surplus rows are removed from the end and
		/// missing rows appended, then UpdateItems fills them.
		/// </summary>
		private void BuildRows()
		{
			int count = (int)(ActualHeight / rowHeight);
			count = Math.Min(count, visibleItems.Count);
			while (labelBorders.Count > count)
			{
				int last = labelBorders.Count - 1;
				pageGrid.Children.Remove(labelBorders[last]);
				pageGrid.Children.Remove(valueBorders[last]);
				pageGrid.RowDefinitions.RemoveAt(last);
				labelBorders.RemoveAt(last);
				valueBorders.RemoveAt(last);
			}
			int i = 0;
			while (labelBorders.Count < count)
			{
				RowDefinition row = new RowDefinition();
				row.Height = new GridLength(rowHeight);
				pageGrid.RowDefinitions.Add(row);

				Border label = new Border();
				label.Background = fillBrush1;
				label.BorderThickness = new Thickness(0.75);
				label.BorderBrush = fillBrush;
				labelBorders.Add(label);
				pageGrid.Children.Add(label);
				Grid.SetColumn(label, 0);
				Grid.SetRow(label, pageGrid.RowDefinitions.Count - 1);

				// UpdateItems relies on this layout: child 0 is the marker canvas and child 1 the
				// caption text.
				StackPanel panel = new StackPanel();
				panel.Orientation = Orientation.Horizontal;
				Canvas marker = new Canvas();
				marker.Visibility = Visibility.Collapsed;
				marker.Width = 15;
				TextBlock caption = new TextBlock();
				caption.Margin = new Thickness(2, 0, 0, 0);
				caption.VerticalAlignment = VerticalAlignment.Center;
				caption.TextWrapping = TextWrapping.NoWrap;
				caption.TextTrimming = TextTrimming.CharacterEllipsis;
				panel.Children.Add(marker);
				panel.Children.Add(caption);
				label.Child = panel;

				Border border = new Border();
				// This is only a starting color; UpdateItems sets each row's background from the
				// item actually shown there.
				border.Background = visibleItems[i].Background;
				border.BorderThickness = new Thickness(0.75);
				border.BorderBrush = fillBrush;
				valueBorders.Add(border);
				pageGrid.Children.Add(border);
				Grid.SetColumn(border, 1);
				Grid.SetRow(border, pageGrid.RowDefinitions.Count - 1);
				i++;
			}
			UpdateItems();
		}

		public void SetItemBrush(int index, Brush brush)
		{
			allItems[index].Background = brush;
		}

		/// <summary>
		/// Full refresh: detach everything, size the rows, return to the top and redraw.
		/// </summary>
		public void Reload()
		{
			DetachAll();
			BuildRows();
			ResetScroll(0);
			InvalidateVisual();
		}

		/// <summary>
		/// Detaches items outside the window and attaches the window to rows in order. With height
		/// 200, rowHeight 20, firstVisibleIndex 3 and 8 items, items 0 to 2 are detached and items
		/// 3 to 7 go to rows 0 to 4.
		/// </summary>
		private void UpdateItems()
		{
			int end = (int)(ActualHeight / rowHeight);
			end = Math.Min(end + firstVisibleIndex, visibleItems.Count);
			for (int i = 0; i < firstVisibleIndex && i < visibleItems.Count; i++)
				visibleItems[i].DetachFromBorder();
			for (int i = end; i < visibleItems.Count; i++)
				visibleItems[i].DetachFromBorder();

			int row = 0;
			for (int i = firstVisibleIndex; i < end; i++)
			{
				// Items beyond the existing rows are skipped.
				if (valueBorders.Count <= row)
					continue;
				ValueEditor item = visibleItems[i];
				item.AttachToBorder(valueBorders[row]);
				valueBorders[row].Background = item.Background;
				StackPanel panel = (StackPanel)labelBorders[row].Child;
				((TextBlock)panel.Children[1]).Text = item.Caption();
				if (pinnedIndices.Count > 0)
				{
					// Finds the item's position in allItems, which is the kind of position
					// pinnedIndices holds.
					int index = 0;
					for (int k = 0; k < allItems.Count; k++)
					{
						if (allItems[k] == item)
						{
							index = k;
							break;
						}
					}
					if (pinnedIndices.Contains(index))
					{
						labelBorders[row].Background = fillBrush2;
						Canvas marker = (Canvas)panel.Children[0];
						// The arrow is cloned because a WPF element can have only one visual
						// parent; each row's canvas receives its own copy, added once.
						if (marker.Children.Count == 0)
							marker.Children.Add(ElementSearch.CloneFromXaml(downArrow));
						marker.Visibility = Visibility.Visible;
					}
					else
					{
						labelBorders[row].Background = fillBrush1;
						if (panel.Children[0] is Canvas)
							((Canvas)panel.Children[0]).Visibility = Visibility.Collapsed;
					}
				}
				else
				{
					labelBorders[row].Background = fillBrush1;
					((Canvas)panel.Children[0]).Visibility = Visibility.Collapsed;
				}
				row++;
			}
		}

		private void DetachAll()
		{
			for (int i = 0; i < visibleItems.Count; i++)
				visibleItems[i].DetachFromBorder();
		}

		/// <summary>
		/// Drops one character at a time from the end and appends an ellipsis until the measured
		/// width fits rect. A caption that already fits is returned unchanged, and an empty string
		/// is returned if only the ellipsis remains.
		/// </summary>
		private string Shorten(string labelStr, Rect rect)
		{
			string shortStr = labelStr;
			string result = shortStr;
			string shorteningOfLabel = "…";
			FormattedText text = new FormattedText(
				shortStr,
				System.Globalization.CultureInfo.GetCultureInfo("en-US"),
				FlowDirection.LeftToRight,
				new Typeface(FontFamily.Source),
				FontSize,
				Foreground);
			while (text.Width > rect.Width && shortStr.Length > 0)
			{
				shortStr = labelStr.Substring(0, shortStr.Length - 1);
				result = shortStr + shorteningOfLabel;
				text = new FormattedText(
					result,
					System.Globalization.CultureInfo.GetCultureInfo("en-US"),
					FlowDirection.LeftToRight,
					new Typeface(FontFamily.Source),
					FontSize,
					Foreground);
			}
			if (result == shorteningOfLabel)
				return "";
			return result;
		}

		private void UpdateRowHeight()
		{
			// Row height is the height of a sample text at one third above the font size, plus 6
			// pixels of padding; existing rows are resized to match.
			if (measureRowHeight)
			{
				FormattedText formattedText = new FormattedText(
					"0123456789.",
					System.Globalization.CultureInfo.GetCultureInfo("en-US"),
					FlowDirection.LeftToRight,
					new Typeface(FontFamily.Source),
					FontSize * 1.3333333333333333,
					new SolidColorBrush(Color.FromArgb(255, 180, 180, 180)));
				rowHeight = formattedText.Height + 6;
			}
			else
			{
				rowHeight = defaultRowHeight;
			}
			foreach (RowDefinition r in pageGrid.RowDefinitions)
			{
				r.Height = new GridLength(rowHeight);
			}
		}

		/// <summary>
		/// Example: with ActualWidth 400 and labelWidth 100, valueWidth becomes 300; if a visible
		/// scroll bar with Width 17 would overlap, the value column shrinks to 282.
		/// </summary>
		private void UpdateColumns()
		{
			if (labelWidth < minLabelWidth)
				labelWidth = minLabelWidth;
			if (fillWidth)
				valueWidth = ActualWidth - labelWidth;
			if (verticalScrollBar.Visibility == Visibility.Visible
				&& valueWidth + labelWidth > ActualWidth - verticalScrollBar.ActualWidth)
				valueWidth -= verticalScrollBar.Width + 1;
			if (valueWidth < minValueWidth)
				valueWidth = minValueWidth;
			pageGrid.ColumnDefinitions[0].Width = new GridLength(labelWidth);
			pageGrid.ColumnDefinitions[1].Width = new GridLength(valueWidth);
			// Every visible editor, attached or not, gets OnAttached after the widths change.
			foreach (ValueEditor item in visibleItems)
				item.OnAttached();
		}

		/// <summary>
		/// A resize returns the view to the top and rebuilds the rows for the new height.
		/// </summary>
		protected override void OnRenderSizeChanged(SizeChangedInfo info)
		{
			base.OnRenderSizeChanged(info);
			firstVisibleIndex = 0;
			if (fillWidth)
			{
				valueWidth = info.NewSize.Width - labelWidth;
				if (verticalScrollBar.Visibility == Visibility.Visible
					&& valueWidth + labelWidth > ActualWidth - verticalScrollBar.ActualWidth)
					valueWidth -= verticalScrollBar.Width + 1;
			}
			ResetScroll(0);
			Reload();
		}

		/// <summary>
		/// Sets the first index and returns the scroll bar to 0 before recalculating the columns
		/// and the scroll range.
		/// </summary>
		private void ResetScroll(int first)
		{
			firstVisibleIndex = first;
			verticalScrollBar.Value = 0;
			UpdateColumns();
			UpdateScrollBar();
		}

		/// <summary>
		/// LargeChange is the page size and Maximum is the item count minus one page, so the
		/// largest value still fills the last page; 25 items with 10 per page gives 0 to 15. The
		/// bar hides when everything fits, and the columns are recomputed whenever its visibility
		/// changes because that alters the usable width.
		/// </summary>
		private void UpdateScrollBar()
		{
			if (rowHeight > 0)
				verticalScrollBar.LargeChange = (int)(ActualHeight / rowHeight);
			verticalScrollBar.Maximum = visibleItems.Count - verticalScrollBar.LargeChange;
			if (verticalScrollBar.LargeChange >= visibleItems.Count)
			{
				if (verticalScrollBar.Visibility == Visibility.Visible)
				{
					verticalScrollBar.Visibility = Visibility.Collapsed;
					UpdateColumns();
				}
			}
			else if (verticalScrollBar.Visibility == Visibility.Collapsed)
			{
				verticalScrollBar.Visibility = Visibility.Visible;
				UpdateColumns();
			}
		}

		/// <summary>
		/// Moves the window to the scroll bar's new value, rebuilds the rows and raises
		/// layoutChanged.
		/// </summary>
		void scrollCadScroll(Object s, ScrollEventArgs e){
			firstVisibleIndex = (int)e.NewValue;
			DetachAll();
			BuildRows();
			RaiseLayoutChanged();
		}

		protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
		{
			isResizing = false;
			base.OnMouseLeave(e);
		}
		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			isResizing = false;
			base.OnMouseUp(e);
		}
		/// <summary>
		/// Any press starts a resize, but only a press from 6 pixels left to 4 pixels right of the
		/// label column edge picks the SizeWE cursor that OnMouseMove requires for dragging.
		/// Focusing focusButton detaches the editors in view.
		/// </summary>
		protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
		{
			isResizing = true;
			mouseDownPosition = e.GetPosition(this);
			resizeOffset = labelWidth - mouseDownPosition.X;
			if (mouseDownPosition.X > labelWidth - 6 && mouseDownPosition.X < labelWidth + 4)
				Cursor = Cursors.SizeWE;
			else
				Cursor = System.Windows.Input.Cursors.Arrow;
			focusButton.Focus();
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove (MouseEventArgs e)
		{
			base.OnMouseMove (e);
			Point p = e.GetPosition (this);
			if (!isResizing)
			{
				if (p.X > labelWidth - 6 && p.X < labelWidth + 4)
					Cursor = Cursors.SizeWE;
				else
					Cursor = Cursors.Arrow;
			}
			// Applies the movement since the previous event; moving from x 100 to 104 widens the
			// label column by 4.
			if (isResizing && Cursor == Cursors.SizeWE)
			{
				double d = p.X - lastPos.X;
				labelWidth += d;
				valueWidth -= d;
				UpdateColumns();
			}
			bool toolTip = false;
			// Over the label column, finds the row under the pointer and shows the full caption as
			// a tooltip only if Shorten would cut it, measured against the row width less 4
			// pixels.
			if (p.X < labelWidth && !isResizing && Cursor == Cursors.Arrow)
			{
				int n = (int)(ActualHeight / rowHeight);
				n = Math.Min(n + firstVisibleIndex, visibleItems.Count);
				for (int i = firstVisibleIndex; i < n; i++)
				{
					Rect r = new Rect(0, (i - firstVisibleIndex) * rowHeight, labelWidth, rowHeight);
					if (r.Contains(p))
					{
						ValueEditor cl = visibleItems[i];
						string str = Shorten(cl.Caption(), new Rect(r.Left + 2, r.Top, r.Width - 4, r.Height));
						if (str.EndsWith("…"))
						{
							// The tooltip is reopened only when the caption differs, so moving
							// within one row leaves it as it is.
							if (cl.Caption() != (string)toolTipLabel.Content)
							{
								toolTipLabel.IsOpen = false;
								toolTipLabel.Content = cl.Caption();
								toolTipLabel.IsOpen = true;
							}
							toolTip = true;
						}
						break;
					}
				}
			}
			// A move with no cut-off caption under the pointer closes the tooltip.
			if (!toolTip && toolTipLabel.Content != null)
			{
				toolTipLabel.IsOpen = false;
				toolTipLabel.Content = null;
			}
			lastPos = p;
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			tabPressed = e.Key == Key.Tab;
			lastKeyEvent = e;
			base.OnPreviewKeyDown(e);
		}

		/// <summary>
		/// Forwards the change as SelectionChanged and takes focus off the editors. If Tab was the
		/// last key, it focuses the editor after the sender in visibleItems. The sender is matched
		/// by caption, so with duplicate captions the first match is used, and a sender in the last
		/// position moves focus nowhere.
		/// </summary>
		private void OnItemValueChanged(object sender, EventArgs e)
		{
			if (SelectionChanged != null)
				SelectionChanged(sender, e);
			focusButton.Focus();
			if (!tabPressed)
				return;
			tabPressed = false;
			Focus();
			int index = 0;
			ValueEditor current = (ValueEditor)sender;
			foreach (ValueEditor item in visibleItems)
			{
				if (string.Equals(item.Caption(), current.Caption()))
					break;
				index++;
			}
			index++;
			if (index > 0 && index < visibleItems.Count)
				visibleItems[index].FocusEditor();
		}

		/// <summary>
		/// Closes and clears the tooltip when the pointer leaves.
		/// </summary>
		private void OnRootMouseLeave(object sender, MouseEventArgs e)
		{
			if (toolTipLabel.Content != null)
			{
				toolTipLabel.IsOpen = false;
				toolTipLabel.Content = null;
			}
		}
	}
}
