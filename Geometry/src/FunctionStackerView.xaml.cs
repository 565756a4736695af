/*
 * A property grid that shows a caption column and a value column, one row per editor item, and
 * draws only as many rows as fit in its height. Editors live in `items`; `visibleItems` is the
 * subset not listed in `hiddenIndices`, and `scrollIndex` picks the first visible item that gets a
 * row. `UpdateViews` grows or shrinks a pool of caption and value borders to match the rows that
 * fit, then `UpdateHighlightItem` binds the scrolled window of items to those borders and marks
 * selected rows. Resizing, scrolling and item insertion all lead back to `UpdateColumnWidths` and
 * `UpdateScrollBar`, which derive column widths and scroll range from `ActualWidth`,
 * `ActualHeight` and `rowHeight`. Mouse handling drags the column splitter and shows the full
 * caption in a tooltip when a caption is cut short.
 */
namespace Geometry {
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Threading;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.Windows.Shapes;

  public partial class OutlinePanel : UserControl {

    /// <summary>
    /// Raised from `OnItemValueChanged`; the sender is the editor whose value changed, not this
    /// panel.
    /// </summary>
    public event EventHandler SelectionChanged;

    /// <summary>
    /// Added as a child of `RowGrid` in the constructor.
    /// </summary>
    private RenderHost renderHost;
    /// <summary>
    /// Items not hidden, in display order; row positions and `scrollIndex` index into this list.
    /// </summary>
    private List<EditorBase> visibleItems;
    /// <summary>
    /// All items in insertion order; `hiddenIndices` and `selectedIndices` index into this list,
    /// not into `visibleItems`.
    /// </summary>
    private List<EditorBase> items;
    private double fixedRowHeight;
    private double rowHeight;
    private double columnSplit;
    private double secondColumnWidth;
    private double minColumnSplit;
    private double minSecondColumnWidth;
    private bool autoSecondColumnWidth;
    private bool autoRowHeight;
    /// <summary>
    /// Set by any mouse press, but a drag changes the split only while the cursor is `SizeWE`, that
    /// is, when the press started near the splitter.
    /// </summary>
    private bool isResizing;
    private Point resizeStart;
    /// <summary>
    /// Updated on every mouse move so the splitter drag applies the step since the last move, not
    /// since the press.
    /// </summary>
    private Point lastMousePosition;
    private double resizeOffset;
    /// <summary>
    /// Index into `visibleItems` of the item shown in the first row.
    /// </summary>
    private int scrollIndex;
    private Pen gridPen;
    private Brush gridBrush;
    private Brush itemBackground;
    private Brush selectedBackground;
    private Brush accentBrush;
    private Color accentColor;
    /// <summary>
    /// Zero-sized button used as a focus target; taking focus refreshes every item in the shown
    /// rows.
    /// </summary>
    private Button focusButton;
    /// <summary>
    /// Kept parallel with `valueBorders` and `RowGrid.RowDefinitions`: entry k of each belongs to
    /// grid row k.
    /// </summary>
    private List<Border> captionBorders;
    private List<Border> valueBorders;
    private List<int> hiddenIndices;
    private List<int> selectedIndices;
    private ToolTip toolTip;
    private bool autoRefresh;
    private bool highlighted;
    /// <summary>
    /// Template for the selection mark; each selected row's canvas gets its own copy, because one
    /// shape can have only one parent.
    /// </summary>
    private Polyline selectionMarker;
    /// <summary>
    /// Backing delegate for `AddRefreshHandler`, invoked after each scroll through
    /// `RaiseRefreshed`.
    /// </summary>
    private EventHandler refreshed;

    /// <summary>
    /// Recomputes first, so the result follows the current font when `autoRowHeight` is set.
    /// </summary>
    public double GetRowHeight() {
      UpdateRowHeight();
      return rowHeight;
    }

    /// <summary>
    /// Setting the split runs `UpdateColumnWidths`, which raises values below `minColumnSplit` and
    /// resizes the second column when it is automatic.
    /// </summary>
    public double ColumnSplit {
      get {
        return columnSplit;
      }
      set {
        columnSplit = value;
        UpdateColumnWidths();
      }
    }

    public double GetSecondColumnWidth() {
      return secondColumnWidth;
    }

    public int GetVisibleCount() {
      return visibleItems.Count;
    }

    /// <summary>
    /// Returns early when the state does not change; otherwise passes the flag to each item's
    /// `SetIsEnabled`, hidden items included.
    /// </summary>
    public void SetHighlighted(bool highlighted) {
      if(this.highlighted == highlighted)
        return;
      this.highlighted = highlighted;
      foreach(var item in items) {
        item.SetIsEnabled(highlighted);
      }
    }

    public int GetScrollIndex() {
      return this.scrollIndex;
    }

    /// <summary>
    /// The index is not range-checked here; `UpdateHighlightItem` stops at the end of
    /// `visibleItems`, so an index past the end leaves every row unbound.
    /// </summary>
    public void SetScrollIndex(int scrollIndex) {
      this.scrollIndex = scrollIndex;
      DetachAll();
      UpdateViews();
    }

    /// <summary>
    /// Lock-free subscribe: combines onto the delegate it read and retries until `CompareExchange`
    /// finds that delegate still in place, so a concurrent add is not lost.
    /// </summary>
    public void AddRefreshHandler(EventHandler eventHandler) {
      var oldHandler = this.refreshed;
      EventHandler assumedHandler;
      do {
        assumedHandler = oldHandler;
        var newHandler = (EventHandler) Delegate.Combine(assumedHandler, eventHandler);
        oldHandler = Interlocked.CompareExchange(ref this.refreshed, newHandler, assumedHandler);
      } while(oldHandler != assumedHandler);
    }

    protected void RaiseRefreshed() {
      if(this.refreshed != null) {
        refreshed(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Sizes start at a 100 split, a 200 second column and a 10 minimum for each, with both the
    /// second column width and row height computed automatically.
    /// </summary>
    public OutlinePanel() {
      InitializeComponent();
      visibleItems = new List<EditorBase>();
      items = new List<EditorBase>();
      columnSplit = 100;
      secondColumnWidth = 200;
      minColumnSplit = 10;
      minSecondColumnWidth = 10;
      autoSecondColumnWidth = true;
      scrollIndex = 0;
      fixedRowHeight = 10;
      autoRowHeight = true;
      rowHeight = fixedRowHeight;
      UpdateRowHeight();
      renderHost = new RenderHost();
      RowGrid.Children.Add(renderHost);
      gridPen = new Pen(Brushes.LightGray, 0.75);
      autoRefresh = false;
      VerticalScrollBar.SmallChange = 1.0;
      VerticalScrollBar.Scroll += new ScrollEventHandler(OnScroll);
      // Row 1 of the root grid gets zero height.
      RootGrid.RowDefinitions[1].Height = new GridLength(0);
      gridBrush = Brushes.LightGray;
      itemBackground = Brushes.White;
      accentColor = SystemColors.HighlightColor;
      selectedBackground = new SolidColorBrush(Color.FromRgb(224, 224, 224));
      accentBrush = SystemColors.HighlightBrush;
      focusButton = new Button();
      focusButton.Width = 0;
      focusButton.Height = 0;
      RootGrid.Children.Add(focusButton);
      focusButton.GotFocus += new RoutedEventHandler(OnButtonGotFocus);
      focusButton.Background = Brushes.Transparent;
      captionBorders = new List<Border>();
      valueBorders = new List<Border>();
      toolTip = new ToolTip();
      hiddenIndices = new List<int>();
      selectedIndices = new List<int>();
      // The font is reduced before the selection marker is built, so the marker's last point, 10 *
      // FontSize / 12, uses the reduced size.
      FontSize -= 1.5;
      selectionMarker = new Polyline();
      selectionMarker.Stroke = Brushes.Black;
      selectionMarker.StrokeThickness = 0.75;
      selectionMarker.Points.Add(new Point(6, 3));
      selectionMarker.Points.Add(new Point(6, 13));
      selectionMarker.Points.Add(new Point(10 * FontSize / 12, 13));
    }

    /// <summary>
    /// Rows shown = floor(ActualHeight / rowHeight); e.g. height 200, row height 20 and scrollIndex
    /// 3 refresh items 3 to 12, capped at `visibleItems.Count`.
    /// </summary>
    private void OnButtonGotFocus(object sender, RoutedEventArgs e) {
      int iter = (int)(this.ActualHeight / rowHeight);
      iter = Math.Min(iter + scrollIndex, visibleItems.Count);
      for(int i = scrollIndex; i < iter; ++i) {
        visibleItems[i].Refresh();
      }
    }

    /// <summary>
    /// Refreshes the same window as `OnButtonGotFocus` but skips the item that took focus.
    /// </summary>
    private void OnItemGotFocus(object sender, RoutedEventArgs e) {
      int iter = (int)(this.ActualHeight / rowHeight);
      iter = Math.Min(iter + scrollIndex, visibleItems.Count);
      for(int i = scrollIndex; i < iter; ++i) {
        if(visibleItems[i] == (EditorBase)sender)
          continue;
        visibleItems[i].Refresh();
      }
    }

    /// <summary>
    /// A valid index replaces the item in place; any other index, including the default -1, appends
    /// it.
    /// </summary>
    private void InsertItem(EditorBase item, int index) {
      item.FontFamily = FontFamily;
      item.FontSize = FontSize;
      item.FontStyle = FontStyle;
      item.FontWeight = FontWeight;
      item.Foreground = Foreground;
      if(index > -1 && index < items.Count) {
        // Same editor type: only the value is copied into the existing item, and the new item is
        // dropped without being subscribed.
        if(item.GetType() == items[index].GetType()) {
          items[index].SetValue(item.GetValue());
          return;
        }
        item.AddValueChanged(new EventHandler(OnItemValueChanged));
        // A new delegate removes the old subscription because delegates compare equal when they
        // have the same target and method.
        items[index].RemoveValueChanged(new EventHandler(OnItemValueChanged));
        items[index].DetachBorder();
        // The replacement takes the old item's slot in `visibleItems` only if the old item was
        // visible.
        int visibleIndex = visibleItems.IndexOf(items[index]);
        if(visibleIndex > -1) {
          visibleItems[visibleIndex] = item;
        }
        items[index] = item;
      } else {
        item.AddValueChanged(new EventHandler(OnItemValueChanged));
        visibleItems.Add(item);
        items.Add(item);
        if(autoRefresh) {
          // Views are rebuilt after the new item is added to visibleItems, so the new item is
          // part of that layout.
          UpdateViews();
        }
      }
      if(autoRefresh) {
        ResetScroll(0);
      }
    }

    /// <summary>
    /// The Add*Property methods differ only in the editor class they create and pass to
    /// `InsertItem`; `AddGroupProperty` also enables its item before inserting.
    /// </summary>
    public void AddProperty(String key, object value, int index = -1) {
      TextEditor2 item = new TextEditor2(this);
      item.SetCaption(key);
      item.SetValue(value);
      InsertItem(item, index);
    }

    public void AddNumberProperty(String key, object value, int index = -1) {
      HexColorEditor item = new HexColorEditor(this);
      item.SetCaption(key);
      item.SetValue(value);
      InsertItem(item, index);
    }

    public void AddTextProperty(String key, object value, int index = -1) {
      BooleanEditor item = new BooleanEditor(this);
      item.SetCaption(key);
      item.SetValue(value);
      InsertItem(item, index);
    }

    public void AddChoiceProperty(String key, object value, int index = -1) {
      InlineEditor item = new InlineEditor(this);
      item.SetCaption(key);
      item.SetValue(value);
      InsertItem(item, index);
    }

    public void AddGroupProperty(String key, object value, int index = -1) {
      CompletionPanel item = new CompletionPanel(this);
      item.SetIsEnabled(true);
      item.SetCaption(key);
      item.SetValue(value);
      InsertItem(item, index);
    }

    public void AddColorProperty(String key, object value, int index = -1) {
      FileBrowserEditor item = new FileBrowserEditor(this);
      item.SetCaption(key);
      item.SetValue(value);
      InsertItem(item, index);
    }

    public void AddDateProperty(String key, object value, int index = -1) {
      FolderBrowserEditor item = new FolderBrowserEditor(this);
      item.SetCaption(key);
      item.SetValue(value);
      InsertItem(item, index);
    }

    /// <summary>
    /// Unsubscribes the item, removes it from both lists, then drops the last row of the view,
    /// since one item fewer may need one row fewer.
    /// </summary>
    public void RemoveItem(EditorBase item) {
      int index;
      item.RemoveValueChanged(new EventHandler(OnItemValueChanged));
      item.GotFocus -= new RoutedEventHandler(OnItemGotFocus);
      int position = this.items.IndexOf(item);
      // Showing the item first clears its entry from `hiddenIndices` so no stale index survives
      // the removal.
      this.ShowItem(position);
      this.visibleItems.Remove(item);
      this.items.Remove(item);
      // Hidden indices above the removed position move down by one to stay aligned with `items`;
      // e.g. removing item 2 turns hidden index 5 into 4.
      for(int k = 0; k < this.hiddenIndices.Count; k++)
        if(position >= 0 && this.hiddenIndices[k] > position)
          this.hiddenIndices[k]--;
      // Always removes the last grid row and its borders; the next `UpdateViews` or
      // `RefreshLayout` recreates rows as needed.
      index = this.RowGrid.RowDefinitions.Count - 1;
      if(index < 0)
        return;
      this.RowGrid.Children.Remove(this.captionBorders[index]);
      this.RowGrid.Children.Remove(this.valueBorders[index]);
      this.captionBorders.RemoveAt(index);
      this.valueBorders.RemoveAt(index);
      this.RowGrid.RowDefinitions.RemoveAt(index);
    }

    public void RemoveItemAt(int index) {
      this.RemoveItem(this.items[index]);
    }

    /// <summary>
    /// 从index那里开始移除,包括index
    /// index等于-1时：移除所有元素。
    /// index大于-1时：从index位置开始删除所有view。
    /// </summary>
    /// <param name="index">从index那里开始移除,包括index</param>
    public void RemoveFrom(int index = -1) {
      // Walks from the end down to `end` so each `RemoveItemAt` index stays valid while later
      // items are removed.
      int iter = this.items.Count, end;
      if(index == -1) {
        end = -1;
      } else {
        end = index - 1;
      }
      for(; --iter > end;) {
        if(iter < 0)
          break;
        this.RemoveItemAt(iter);
      }
      for(; --iter >= 0;) {
        this.items[iter].SetFontFamily(this.FontFamily);
      }
      this.RefreshLayout();
    }

    public int IndexOfItem(EditorBase item) {
      return this.items.IndexOf(item);
    }

    public void SetItemFontFamily(int index, FontFamily fontFamily) {
      this.items[index].SetFontFamily(fontFamily);
    }

    /// <summary>
    /// Entries are indices into `items`; they are read by `UpdateHighlightItem` at the next view
    /// update.
    /// </summary>
    public void SetSelectedIndices(IList<int> indexes) {
      this.selectedIndices.Clear();
      this.selectedIndices.AddRange(indexes);
    }

    /// <summary>
    /// Appends to `hiddenIndices` and removes the item from `visibleItems`; an index already hidden
    /// is skipped, so duplicates have no effect.
    /// </summary>
    public void HideItem(int index) {
      if(this.IsHidden(index))
        return;
      this.hiddenIndices.Add(index);
      this.visibleItems.Remove(this.items[index]);
    }

    /// <summary>
    /// Restores `visibleItems` to the full `items` order before hiding, so the result does not
    /// depend on earlier hide and show calls.
    /// </summary>
    public void SetHiddenIndices(int[] indexes) {
      this.hiddenIndices.Clear();
      this.visibleItems.Clear();
      this.visibleItems.AddRange(this.items);
      for(int iter = 0; iter < indexes.Length; iter++)
        this.HideItem(indexes[iter]);
    }

    /// <summary>
    /// The shown item is appended to the end of `visibleItems`, not returned to its place in
    /// `items` order.
    /// </summary>
    public void ShowItem(int index) {
      if(!this.IsHidden(index))
        return;
      this.hiddenIndices.Remove(index);
      this.visibleItems.Add(this.items[index]);
    }

    public bool IsHidden(int index) {
      return this.hiddenIndices.Contains(index);
    }

    /// <summary>
    /// Only the row pool changes here: it is sized to the rows that fit, capped by visible item
    /// count, and `UpdateHighlightItem` then fills the rows.
    /// </summary>
    private void UpdateViews() {
      int count, last, index;
      Border border;
      Border valueBorder;
      RowDefinition row;
      StackPanel panel;
      Canvas canvas;
      TextBlock textBlock;

      count = (int)(this.ActualHeight / this.rowHeight);
      count = Math.Min(count, this.visibleItems.Count);
      // Surplus rows are taken from the end so the remaining rows keep their grid row numbers.
      for(; this.captionBorders.Count > count;) {
        last = this.captionBorders.Count - 1;
        this.RowGrid.Children.Remove(this.captionBorders[last]);
        this.RowGrid.Children.Remove(this.valueBorders[last]);
        this.RowGrid.RowDefinitions.RemoveAt(last);
        this.captionBorders.RemoveAt(last);
        this.valueBorders.RemoveAt(last);
      }
      index = 0;
      // Each new row gets a caption border in column 0 holding a collapsed marker canvas and a
      // trimmed text block, plus a value border in column 1.
      for(; this.captionBorders.Count < count;) {
        row = new RowDefinition();
        row.Height = new GridLength(this.rowHeight);
        this.RowGrid.RowDefinitions.Add(row);

        border = new Border();
        border.Background = this.itemBackground;
        border.BorderThickness = new Thickness(0.75);
        border.BorderBrush = this.gridBrush;
        this.captionBorders.Add(border);
        this.RowGrid.Children.Add(border);
        Grid.SetColumn(border, 0);
        Grid.SetRow(border, this.RowGrid.RowDefinitions.Count - 1);

        panel = new StackPanel();
        panel.Orientation = Orientation.Horizontal;
        canvas = new Canvas();
        canvas.Visibility = Visibility.Collapsed;
        canvas.Width = 15.0;
        textBlock = new TextBlock();
        textBlock.Margin = new Thickness(2, 0, 0, 0);
        textBlock.VerticalAlignment = VerticalAlignment.Center;
        textBlock.TextWrapping = TextWrapping.NoWrap;
        textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
        panel.Children.Add(canvas);
        panel.Children.Add(textBlock);
        border.Child = panel;

        valueBorder = new Border();
        valueBorder.Background = this.visibleItems[index].Background;
        valueBorder.BorderThickness = new Thickness(0.75);
        valueBorder.BorderBrush = this.gridBrush;
        this.valueBorders.Add(valueBorder);
        this.RowGrid.Children.Add(valueBorder);
        Grid.SetColumn(valueBorder, 1);
        Grid.SetRow(valueBorder, this.RowGrid.RowDefinitions.Count - 1);
        index++;
      }
      // Binding happens after the pool is sized so every shown item has a border to attach to.
      UpdateHighlightItem();
    }

    public void SetItemBrush(int index, Brush brush) {
      this.items[index].Background = brush;
    }

    /// <summary>
    /// Detaches every item, rebuilds rows, returns to the top and requests a redraw; callers use it
    /// after bulk changes.
    /// </summary>
    public void RefreshLayout() {
      DetachAll();
      UpdateViews();
      ResetScroll(0);
      InvalidateVisual();
    }

    /// <summary>
    /// Items before `scrollIndex` and at or after the last shown index are detached, so only items
    /// in the window hold a row border.
    /// </summary>
    private void UpdateHighlightItem() {
      int last, row, logicIndex;
      StackPanel panel;
      Canvas canvas;

      last = (int)(this.ActualHeight / this.rowHeight);
      last = Math.Min(last + this.scrollIndex, this.visibleItems.Count);
      for(int i = 0; i < this.scrollIndex && i < this.visibleItems.Count; ++i) {
        this.visibleItems[i].DetachBorder();
      }
      for(int i = last; i < this.visibleItems.Count; ++i) {
        this.visibleItems[i].DetachBorder();
      }

      row = 0;
      // Row counts from 0 while i counts from `scrollIndex`; e.g. scrollIndex 4 puts item 4 in row
      // 0 and item 5 in row 1.
      for(int i = this.scrollIndex; i < last && i < this.visibleItems.Count; ++i) {
        if(this.valueBorders.Count <= row)
          continue;
        this.visibleItems[i].AttachBorder(this.valueBorders[row]);
        this.valueBorders[row].Background = this.visibleItems[i].Background;
        panel = (StackPanel)this.captionBorders[row].Child;
        ((TextBlock)panel.Children[1]).Text = this.visibleItems[i].GetCaption();

        canvas = (Canvas)panel.Children[0];
        // The row's visible item is mapped back to its position in `items` by a linear search,
        // because `selectedIndices` uses that numbering.
        if(this.selectedIndices.Count > 0) {
          logicIndex = 0;
          for(int logicIter = 0; logicIter < this.items.Count; ++logicIter) {
            if(this.items[logicIter] == this.visibleItems[i]) {
              logicIndex = logicIter;
              break;
            }
          }
          if(this.selectedIndices.Contains(logicIndex)) {
            this.captionBorders[row].Background = this.selectedBackground;
            // A copy of the selectionMarker polyline is added only to a canvas that is still
            // empty, and its points were fixed in the constructor.
            if(canvas.Children.Count == 0) {
              Polyline marker = new Polyline();
              marker.Stroke = this.selectionMarker.Stroke;
              marker.StrokeThickness = this.selectionMarker.StrokeThickness;
              marker.Points = this.selectionMarker.Points.Clone();
              canvas.Children.Add(marker);
            }
            canvas.Visibility = Visibility.Visible;
          } else {
            this.captionBorders[row].Background = this.itemBackground;
            canvas.Visibility = Visibility.Collapsed;
          }
        } else {
          this.captionBorders[row].Background = this.itemBackground;
          canvas.Visibility = Visibility.Collapsed;
        }
        row++;
      }
    }

    private void DetachAll() {
      for(int i = 0; i < this.visibleItems.Count; ++i) {
        this.visibleItems[i].DetachBorder();
      }
    }

    /// <summary>
    /// Measures the caption in the panel's font and drops one character at a time, adding "...",
    /// until it fits the width; e.g. a too-wide "Radius" tries "Radiu...", then "Radi...".
    /// </summary>
    private string ShowItemName(String caption, Rect area) {
      String itemName = caption;
      String shownName = itemName;
      String ellipsis = "...";
      FormattedText formatText = new FormattedText(itemName, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(FontFamily.Source), FontSize, Foreground);
      while(formatText.Width > area.Width && itemName.Length > 0) {
        itemName = caption.Substring(0, itemName.Length - 1);
        shownName = itemName + ellipsis;
        formatText = new FormattedText(shownName, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(this.FontFamily.Source), this.FontSize, this.Foreground);
      }
      // When nothing of the caption fits, only the ellipsis would remain, so an empty string is
      // returned instead.
      if(shownName == ellipsis) {
        shownName = "";
      }
      return shownName;
    }

    /// <summary>
    /// In auto mode the height is that of a sample measured at 4/3 of `FontSize` plus 6; existing
    /// grid rows are resized to match.
    /// </summary>
    private void UpdateRowHeight() {
      string sample;
      FormattedText formatText;
      if(autoRowHeight) {
        sample = "";
        formatText = new FormattedText(sample, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(FontFamily.Source), FontSize * 1.3333333333333333, new SolidColorBrush(Color.FromArgb(255, 180, 180, 180)));
        rowHeight = formatText.Height + 6;
      } else {
        rowHeight = fixedRowHeight;
      }
      foreach(RowDefinition row in RowGrid.RowDefinitions) {
        row.Height = new GridLength(rowHeight);
      }
    }

    /// <summary>
    /// Order matters: clamp the split, derive the automatic second width, make room for a visible
    /// scroll bar, then enforce the minimum width.
    /// </summary>
    private void UpdateColumnWidths() {
      if(columnSplit < minColumnSplit) {
        columnSplit = minColumnSplit;
      }
      if(autoSecondColumnWidth) {
        secondColumnWidth = this.ActualWidth - columnSplit;
      }
      // E.g. width 300 and split 100 give 200; with a visible 17-wide scroll bar, 300 exceeds 283,
      // so the column drops to 182.
      if(VerticalScrollBar.Visibility == Visibility.Visible && secondColumnWidth + columnSplit > this.ActualWidth - VerticalScrollBar.ActualWidth) {
        secondColumnWidth -= VerticalScrollBar.Width + 1;
      }
      if(secondColumnWidth < minSecondColumnWidth) {
        secondColumnWidth = minSecondColumnWidth;
      }
      RowGrid.ColumnDefinitions[0].Width = new GridLength(columnSplit);
      RowGrid.ColumnDefinitions[1].Width = new GridLength(secondColumnWidth);
      // Visible items are initialized again after every width change.
      foreach(var item in visibleItems) {
        item.Initialize();
      }
    }

    /// <summary>
    /// A size change goes back to the top and rebuilds rows, since the number of rows that fit may
    /// have changed.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo info) {
      base.OnRenderSizeChanged(info);
      this.scrollIndex = 0;
      if(this.autoSecondColumnWidth) {
        secondColumnWidth = info.NewSize.Width - columnSplit;
        if(VerticalScrollBar.Visibility == Visibility.Visible && secondColumnWidth + columnSplit > this.ActualWidth - VerticalScrollBar.ActualWidth) {
          secondColumnWidth -= VerticalScrollBar.Width + 1;
        }
      }
      ResetScroll(0);
      RefreshLayout();
    }

    /// <summary>
    /// Resets the scroll bar to 0 whatever `scrollIndex` is given, then recomputes widths and
    /// scroll range.
    /// </summary>
    private void ResetScroll(int scrollIndex) {
      this.scrollIndex = scrollIndex;
      VerticalScrollBar.Value = 0;
      UpdateColumnWidths();
      UpdateScrollBar();
    }

    /// <summary>
    /// One large change is one page of rows; the maximum leaves the last page ending at the last
    /// item, e.g. 25 items and 10 rows give 15.
    /// </summary>
    private void UpdateScrollBar() {
      if(rowHeight > 0) {
        VerticalScrollBar.LargeChange = (int)(this.ActualHeight / rowHeight);
      }
      VerticalScrollBar.Maximum = visibleItems.Count - VerticalScrollBar.LargeChange;
      // Showing or hiding the bar changes the room for the second column, so widths are recomputed
      // on each switch.
      if(VerticalScrollBar.LargeChange >= visibleItems.Count) {
        if(VerticalScrollBar.Visibility == Visibility.Visible) {
          VerticalScrollBar.Visibility = Visibility.Collapsed;
          UpdateColumnWidths();
        }
      } else if(VerticalScrollBar.Visibility == Visibility.Collapsed) {
        VerticalScrollBar.Visibility = Visibility.Visible;
        UpdateColumnWidths();
      }
    }

    /// <summary>
    /// The scroll value is truncated to a row index, the rows are rebound, and refresh handlers are
    /// told.
    /// </summary>
    private void OnScroll(object sender, ScrollEventArgs e) {
      this.scrollIndex = (int)e.NewValue;
      DetachAll();
      UpdateViews();
      this.RaiseRefreshed();
    }

    private void EndResize() {
      this.isResizing = false;
    }

    protected override void OnMouseLeave(MouseEventArgs e) {
      EndResize();
      base.OnMouseLeave(e);
    }

    protected override void OnMouseUp(MouseButtonEventArgs e) {
      EndResize();
      base.OnMouseUp(e);
    }

    /// <summary>
    /// A press within 6 left or 4 right of the split starts a splitter drag; any press also moves
    /// focus to the hidden button, which refreshes the shown rows.
    /// </summary>
    protected override void OnMouseDown(MouseButtonEventArgs e) {
      this.isResizing = true;
      this.resizeStart = e.GetPosition(this);
      this.resizeOffset = this.columnSplit - this.resizeStart.X;
      if(this.resizeStart.X > this.columnSplit - 6 && this.resizeStart.X < this.columnSplit + 4) {
        this.Cursor = Cursors.SizeWE;
      } else {
        this.Cursor = Cursors.Arrow;
      }
      this.focusButton.Focus();
      base.OnMouseDown(e);
    }

    protected override void OnMouseMove(MouseEventArgs e) {
      Point position;
      double delta;
      bool showToolTip;
      int last;
      Rect rowRect;
      EditorBase item;
      string shownName;

      base.OnMouseMove(e);
      position = e.GetPosition(this);
      if(!this.isResizing) {
        if(position.X > this.columnSplit - 6 && position.X < this.columnSplit + 4) {
          this.Cursor = Cursors.SizeWE;
        } else {
          this.Cursor = Cursors.Arrow;
        }
      }
      // The split moves by the mouse step and the second column shrinks by the same step, keeping
      // the total width; `UpdateColumnWidths` then applies the minimums.
      if(this.isResizing && this.Cursor == Cursors.SizeWE) {
        delta = position.X - this.lastMousePosition.X;
        this.columnSplit += delta;
        this.secondColumnWidth -= delta;
        UpdateColumnWidths();
      }

      showToolTip = false;
      // Tooltips are only checked over the caption column, while not resizing and away from the
      // splitter.
      if(position.X < this.columnSplit && !this.isResizing && this.Cursor == Cursors.Arrow) {
        last = (int)(this.ActualHeight / this.rowHeight);
        last = Math.Min(last + this.scrollIndex, this.visibleItems.Count);
        for(int i = this.scrollIndex; i < last; ++i) {
          // Each shown row's caption area is tested; the text area is 2 in from the left and 4
          // narrower to match the trimming test.
          rowRect = new Rect(0, (i - this.scrollIndex) * this.rowHeight, this.columnSplit, this.rowHeight);
          if(!rowRect.Contains(position))
            continue;
          item = this.visibleItems[i];
          shownName = ShowItemName(item.GetCaption(), new Rect(rowRect.Left + 2, rowRect.Top, rowRect.Width - 4, rowRect.Height));
          if(shownName.EndsWith("...")) {
            // The tooltip is reopened only when the caption changes, so moving within one row does
            // not make it flicker.
            if(item.GetCaption() != (string)this.toolTip.Content) {
              this.toolTip.IsOpen = false;
              this.toolTip.Content = item.GetCaption();
              this.toolTip.IsOpen = true;
            }
            showToolTip = true;
          }
          break;
        }
      }
      if(!showToolTip && this.toolTip.Content != null) {
        this.toolTip.IsOpen = false;
        this.toolTip.Content = null;
      }
      this.lastMousePosition = position;
    }

    /// <summary>
    /// After forwarding the change, focus moves to the hidden button so every shown row is
    /// refreshed.
    /// </summary>
    private void OnItemValueChanged(object sender, EventArgs e) {
      if(this.SelectionChanged != null) {
        SelectionChanged(sender, e);
      }
      this.focusButton.Focus();
    }

    /// <summary>
    /// Clears the tooltip when the pointer leaves the root grid, as `OnMouseMove` does when no
    /// trimmed caption is under it.
    /// </summary>
    private void OnRootGridMouseLeave(object sender, MouseEventArgs e) {
      if(this.toolTip.Content != null) {
        this.toolTip.IsOpen = false;
        this.toolTip.Content = null;
      }
    }
  }
}
