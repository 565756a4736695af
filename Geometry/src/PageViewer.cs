/*
 * Shows a scrollable list of lines with a line-number margin beside it, and maps mouse clicks,
 * wheel turns and scroll-bar events onto the list view's scroll offset and selection. The
 * constructor builds the margin and list view, adds them to canvases and wires every handler. Most
 * paths funnel into UpdateLayoutSizes, which sizes the list from the content grid, and
 * UpdateLineNumbers, which copies the list's visible range into the margin and redraws it. The
 * horizontal scroll bar's Value is written back from ScrollOffset after each scroll, so the list
 * view's offset is the state the bar follows.
 */
namespace Geometry {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using Vector2 = SlimDX.Vector2;
    
    
    public partial class PageViewer : UserControl {
        
        private LineNumberMargin lineNumberMargin;
        
        private ScrollingListView listView;
        
        /// <summary>
        /// A thirty-sixth of the sample text's measured width, set once in the constructor.
        /// </summary>
        private double widthUnit;

        /// <summary>
        /// Height of one line of the sample text; ContentGrid_MouseDown divides the click's y
        /// position by it to find the clicked line.
        /// </summary>
        private double lineHeight;
        
        /// <summary>
        /// Raised after a click selects a line different from the current selection.
        /// </summary>
        private EventHandler lineSelected;

        /// <summary>
        /// Raised by ToggleButton_Click when it has subscribers.
        /// </summary>
        private EventHandler toggleClicked;
        
        /// <summary>
        /// Reports Hidden when the checked grid length equals zero, which is the state
        /// SetHorizontalBarVisibility(Hidden) produces by zeroing row 1 of contentGrid.
        /// </summary>
        public Visibility HorizontalBarVisibility() {
            if (PanelSettings.GetRowHeight(PolylineComparer.GetRow(BezierPath.GetRowDefinitions(this.contentGrid, 1010, 913), 1, 563, 546), 204, 147) == new GridLength(0)) {
                return Visibility.Hidden;
            }
            return Visibility.Visible;
        }
    
        /// <summary>
        /// Visible restores the row height through a helper and shows verticalScrollBar; anything
        /// else collapses contentGrid row 1 to zero and hides verticalScrollBar.
        /// </summary>
        public void SetHorizontalBarVisibility(Visibility value) {
            if (value == Visibility.Visible) {
                GradientSeries.SetRowHeight(PolylineComparer.GetRow(BezierPath.GetRowDefinitions(this.contentGrid, 838, 805), 1, 312, 297), TORVITRO.Post.Script.PostScriptInterface.GetScrollBarRowHeight(917, 917), 231, 185);
                ItemComparer.SetVisibility(this.verticalScrollBar, Visibility.Visible, 492, 468);
                return;
            }
            this.contentGrid.RowDefinitions[1].Height = new GridLength(0);
            this.verticalScrollBar.Visibility = Visibility.Hidden;
        }
    
        /// <summary>
        /// Reports Hidden when the checked column width equals zero; UpdateLayoutSizes uses this to
        /// decide whether to subtract a scroll bar's width.
        /// </summary>
        public Visibility VerticalBarVisibility() {
            if (TrackReader.GetColumnWidth(ArcEventArgs.GetColumn(GraphNode.GetColumns(this.contentGrid, 478, 390), 1, 433, 437), 909, 979) == new GridLength(0)) {
                return Visibility.Hidden;
            }
            return Visibility.Visible;
        }
    
        public PageViewer() {
            // InitializeComponent must run first so the named elements used below, such as
            // contentGrid and the canvases, exist.
            this.InitializeComponent();
            var t = new FormattedText(
                StringDecoder.DecryptString2(687115718), ActivationWindow.GetCulture(StringDecoder.DecodeString6(224054017), 161, 178), 
                FlowDirection.LeftToRight, 
                new Typeface(StringDecoder.Decrypt(957506261)), 
                13, 
                new SolidColorBrush(WindowLayoutSettings.MakeColor(
                    255,
                    180,
                    180,
                    180, 
                    17, 
                    2)));
            // The width is taken from the measured text, so it follows the typeface and the
            // 13-point size given above.
            this.widthUnit = (StrokeRenderer.GetTextWidth(t, 769, 832) / 36);
            this.lineHeight = ConicSurface.GetTextHeight(t, 90, 70);
            ItemsHelper.AddChild(ScriptFileList.GetChildren(this.thumbnailCanvas, 173, 197), (this.lineNumberMargin = new LineNumberMargin()), 937, 954);
            ItemsHelper.AddChild(ScriptFileList.GetChildren(this.pageCanvas, 125, 21), (this.listView = new ScrollingListView()), 146, 129);
            // Collapses column 0 of rootGrid to zero width.
            MotionBridge.SetColumnWidth(ArcEventArgs.GetColumn(GraphNode.GetColumns(this.rootGrid, 103, 63), 0, 217, 221), new GridLength(0), 392, 388);
            // Runs before the IsVisibleChanged handlers are attached, so it doesn't trigger
            // UpdateLayoutSizes here; the first size change does that.
            this.SetHorizontalBarVisibility(Visibility.Hidden);
            AlignmentHelper.AddScrollHandler(this.horizontalScrollBar, new ScrollEventHandler(this.HorizontalScrollBar_Scroll), 717, 709);
            AlignmentHelper.AddScrollHandler(this.verticalScrollBar, new ScrollEventHandler(this.VerticalScrollBar_Scroll), 284, 276);
            LayoutSlot.AddSizeChangedHandler(this.contentGrid, new SizeChangedEventHandler(this.ContentGrid_SizeChanged), 862, 796);
            this.contentGrid.MouseDown += new MouseButtonEventHandler(this.ContentGrid_MouseDown);
            this.listView.SelectionChanged += new EventHandler(this.ListView_SelectionChanged);
            this.horizontalScrollBar.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.HorizontalScrollBar_IsVisibleChanged);
            this.verticalScrollBar.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.VerticalScrollBar_IsVisibleChanged);
            this.SizeChanged += new SizeChangedEventHandler(this.PageViewer_SizeChanged);
            this.MouseWheel += new MouseWheelEventHandler(this.PageViewer_MouseWheel);
            Localizer.Creator.Subscribe(new EventHandler(this.Localizer_Changed));
            this.toggleButton.ToolTip = Localizer.Creator.Translate(StringDecoder.DecryptString(1890623600));
        }
        
        private void PageViewer_MouseWheel(object sender, MouseWheelEventArgs e) {
            // A non-positive wheel delta scrolls forward by half a page and a positive one scrolls
            // back, both through the same handler the scroll bar uses.
            if (RecordCollection.GetWheelDelta(e, 509, 455) <= 0) {
                this.HorizontalScrollBar_Scroll(this.horizontalScrollBar, new ScrollEventArgs(ScrollEventType.LargeIncrement, 0));
            } else {
                this.HorizontalScrollBar_Scroll(this.horizontalScrollBar, new ScrollEventArgs(ScrollEventType.LargeDecrement, 0));
            }
        }

        private void PageViewer_SizeChanged(object sender, SizeChangedEventArgs e) {
            this.UpdateLayoutSizes();
        }
        
        private void Localizer_Changed(object sender, EventArgs e) {
            ViewManipulator.SetToolTip(this.toggleButton, Localizer.Creator.Translate(StringDecoder.DecryptString(1890623600)), 939, 964);
        }
        
        private void ContentGrid_MouseDown(object sender, MouseButtonEventArgs e) {
            Point pos = MousePositionHelper.GetPosition(e, this.contentGrid, 189, 194);
            double doubleLine = Utilities.GetY(ref pos, 239, 175) / this.lineHeight + this.listView.ScrollOffset;
            // Clicking the already selected line does nothing and raises no event.
            if (((int)doubleLine) == this.listView.GetSelectedIndex()) {
                return;
            }
            // ToggleSelection runs with AutoScroll turned off, and AutoScroll is turned back on
            // afterward.
            this.listView.AutoScroll = false;
            this.listView.ToggleSelection((int)doubleLine);
            this.listView.AutoScroll = true;
            if (this.lineSelected != null) {
                this.lineSelected(this, EventArgs.Empty);
            }
        }

        private void ContentGrid_SizeChanged(object sender, SizeChangedEventArgs e) {
            this.UpdateLayoutSizes();
            this.UpdateLineNumbers();
        }
        
        private void UpdateLayoutSizes() {
            // Subtracts the scroll bar's width only when VerticalBarVisibility reports Visible,
            // e.g. 300 minus 17 gives 283.
            double listWidth = RectDialog.GetElementDimension(this.contentGrid, 123, 75) - ((this.VerticalBarVisibility() == Visibility.Visible) ? BindingHelper.GetScrollBarWidth(this.horizontalScrollBar, 550, 541) : 0);
            // A negative result, as when the grid is narrower than the bar, leaves the list's
            // previous width in place.
            if (listWidth >= 0) {
                PathBuilder.SetWidth(this.listView, listWidth, 400, 508);
            }
            double listHeight = RectDialog.GetElementDimension(this.contentGrid, 683, 666) - ((this.HorizontalBarVisibility() == Visibility.Visible) ? BinaryHelper.GetScrollBarHeight(this.verticalScrollBar, 851, 883) : 0);
            // A negative height is skipped in the same way.
            if (listHeight >= 0) {
                this.listView.Height = listHeight;
            }
            this.UpdateLineNumbers();
        }
    
        private void ListView_SelectionChanged(object sender, EventArgs e) {
            this.UpdateLineNumbers();
            // Passes the list's offset to the horizontal scroll bar so the bar keeps up with
            // selection-driven scrolling.
            ColorStop.ApplyRangeValue(this.horizontalScrollBar, this.listView.ScrollOffset, 392, 417);
        }
        
        private void UpdateLineNumbers() {
            int ctrlLine = this.listView.ScrollOffset;
            int endLine = this.listView.GetVisibleEnd();
            // Start and end are written only when one of them changed, but the margin is
            // invalidated on every call.
            if (ctrlLine != this.lineNumberMargin.StartLine || endLine != this.lineNumberMargin.EndLine) {
                this.lineNumberMargin.StartLine = ctrlLine;
                this.lineNumberMargin.EndLine = endLine;
            }
            RenderHost.InvalidateElement(this.lineNumberMargin, 817, 845);
        }
    
        private void VerticalScrollBar_Scroll(object sender, ScrollEventArgs e) {
        }
    
        private void HorizontalScrollBar_Scroll(object sender, ScrollEventArgs e) {
            // Scroll types not listed, such as Last or EndScroll, leave the offset unchanged; no
            // clamping happens in this method.
            switch (SecondSampleEntries.GetScrollType(e, 79, 37)) {
                case ScrollEventType.First:
                    this.listView.ScrollOffset = 0;
                    break;
                case ScrollEventType.LargeDecrement:
                    // A large step is half the visible rows, with integer division, e.g. 25 rows
                    // moves by 12.
                    this.listView.ScrollOffset = this.listView.ScrollOffset - this.listView.VisibleRowCount / 2;
                    break;
                case ScrollEventType.LargeIncrement:
                    this.listView.ScrollOffset = this.listView.ScrollOffset + this.listView.VisibleRowCount / 2;
                    break;
                case ScrollEventType.SmallDecrement:
                    this.listView.ScrollOffset = this.listView.ScrollOffset - 1;
                    break;
                case ScrollEventType.SmallIncrement:
                    this.listView.ScrollOffset = this.listView.ScrollOffset + 1;
                    break;
                case ScrollEventType.ThumbTrack:
                    // The thumb's new value is truncated, e.g. 12.7 becomes offset 12.
                    this.listView.ScrollOffset = (int)PathTrace.ScrollNewValue(e, 355, 331);
                    break;
            }
            // The bar is set from the list's offset after any change, so it shows the offset the
            // list view ends up with.
            this.horizontalScrollBar.Value = this.listView.ScrollOffset;
            this.UpdateLineNumbers();
        }
    
        private void VerticalScrollBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            this.UpdateLayoutSizes();
        }
        
        private void HorizontalScrollBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            this.UpdateLayoutSizes();
        }
        
        private void ToggleButton_Click(object sender, EventArgs e) {
            if (this.toggleClicked != null) {
                SettingsStore.RaiseEvent(this.toggleClicked, this, EventArgs.Empty, 609, 515);
            }
        }

        /// <summary>
        /// The two int parameters in these static helpers are ignored; the family's Name is
        /// returned as is.
        /// </summary>
        internal static string GetFontName(System.Drawing.FontFamily family, int key1, int key2) {
            return family.Name;
        }

        /// <summary>
        /// string.Concat turns each object into a string and treats null as empty.
        /// </summary>
        internal static string Concatenate(object first, object second, int key1, int key2) {
            return string.Concat(first, second);
        }

        /// <summary>
        /// Component-wise difference, e.g. (5, 3) minus (2, 1) gives (3, 2).
        /// </summary>
        internal static Vector2 Subtract(Vector2 left, Vector2 right, int key1, int key2) {
            return left - right;
        }
    }
}
