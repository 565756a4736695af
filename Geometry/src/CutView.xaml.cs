/*
 * Draws a list of text lines as a WPF element: one fixed-height row per item, starting at a scroll
 * offset, with selected rows shown on a highlight background. Unselected rows can be split into
 * coloured runs for G-code style text: parenthesised comments, G and M words, axis and arc letters
 * with their numbers, and F feed values. The SizeChanged handler sets how many rows fit and where
 * text must stop. OnRender walks the visible rows, and for each one drawCodeLine cuts the line
 * into runs. drawText draws each run and moves the shared _xpos/_drawnTo cursor forward, so runs
 * must be drawn left to right. Setting ScrollOffset repaints and raises SelectionChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Geometry
{
    public class ScrollingTextList : FrameworkElement
    {
        #region Fields
        /// <summary>
        /// Token colours that drawCodeLine picks between; selected rows use the system highlight
        /// brushes instead.
        /// </summary>
        SolidColorBrush _CommentBrush;
        SolidColorBrush _ValueBrush;
        SolidColorBrush _AxisBrush;
        SolidColorBrush _ArcBrush;
        SolidColorBrush _GCodeBrush;
        SolidColorBrush _MCodeBrush;
        SolidColorBrush _SelectedBackgroundBrush;
        SolidColorBrush _FeedBrush;
        SolidColorBrush _SelectedForegroundBrush;

        double _FontHeight;
        /// <summary>
        /// Measured height of the sample text at size 13; it spaces the rows and sets how many fit.
        /// </summary>
        double _RowHeight;

        /// <summary>
        /// Whole rows that fit, set only by the SizeChanged handler, so it is 0 until the first
        /// layout.
        /// </summary>
        int _RowsVisible;
        List<string> _Items;
        int _firstRowNo;
        /// <summary>
        /// _xpos and _YPos are the pen position shared by OnRender, drawCodeLine and drawText
        /// during one render pass.
        /// </summary>
        double _xpos;
        double _YPos;
        bool _IsHighlighted;

        List<int> _selectedRows;
        int _drawnTo;
        /// <summary>
        /// _borderGap is the left inset and _margin is twice that; _rightgap is the x limit for
        /// text, which is the width minus _margin.
        /// </summary>
        double _borderGap;
        double _margin;
        double _rightgap;
        bool _MultiSelect;
        bool _SyntaxHighlight;

        /// <summary>
        /// Raised from adjustScrollOffset, so every ScrollOffset set fires it, whether or not the
        /// selection changed.
        /// </summary>
        public event EventHandler SelectionChanged;
        #endregion

        #region Properties
        public int VisibleCount
        {
            get { return _RowsVisible; }
        }

        public int ScrollOffset
        {
            get { return _firstRowNo; }
            set
            {
                _firstRowNo = value;
                adjustScrollOffset();
            }
        }

        /// <summary>
        /// One past the last row drawn, for example offset 10 with 20 rows gives 30; it can exceed
        /// the item count.
        /// </summary>
        public int LastVisibleIndex
        {
            get { return _firstRowNo + _RowsVisible; }
        }

        /// <summary>
        /// Decides whether EnsureVisible scrolls and whether adjustScrollOffset clamps the offset.
        /// </summary>
        public bool IsMultiSelect
        {
            set { _MultiSelect = value; }
        }

        /// <summary>
        /// Reads the first selected row, or -1 when nothing is selected. Setting it replaces the
        /// whole selection with that one index, does nothing if that index is already the sole
        /// selection, then calls EnsureVisible.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                if (_selectedRows.Count > 0) return _selectedRows[0];
                return -1;
            }
            set
            {
                if (_selectedRows.Count == 1 && _selectedRows[0] == value) return;
                _selectedRows.Clear();
                _selectedRows.Add(value);
                EnsureVisible(value);
            }
        }
        #endregion

        #region Constructors
        public ScrollingTextList()
        {
            FormattedText formattedText = new FormattedText("Ag", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Courier"), 13, new SolidColorBrush(Color.FromArgb(255, 180, 180, 180)));
            _FontHeight = formattedText.Height / 36d;
            _RowHeight = formattedText.Height;

            _Items = new List<string>();
            _selectedRows = new List<int>();
            _CommentBrush = ValueChangedArgs.GetStatusBrush(140, 186);
            _ValueBrush = ColorBrushList.CreateBrush(300, 276);
            _AxisBrush = PaperFrame.PickBrush(354, 336);
            _ArcBrush = PaperFrame.PickBrush(89, 107);
            _GCodeBrush = PaperFrame.PickBrush(447, 396);
            _MCodeBrush = PaperFrame.PickBrush(461, 511);
            _FeedBrush = ColorPopup.GetStateBrush(729, 690);
            _SelectedForegroundBrush = Brushes.White; 
            _MultiSelect = true;
            _SelectedBackgroundBrush = SystemColors.HighlightBrush;
            _borderGap = 4;
            _margin = 2 * _borderGap;
            // Width still holds its default NaN during construction, so the usable limit comes
            // from the SizeChanged handler.
            _rightgap = Width - _margin;

            this.SizeChanged += ScrollingTextList_SizeChanged;
        }
        #endregion

        #region Overriden framework methods
        protected override void OnRender(DrawingContext drawingContext)
        {
            _xpos = _borderGap;
            _YPos = 0.0;
            // Stops at the end of the items or after _RowsVisible rows, whichever comes first.
            for (int n = _firstRowNo; n < _Items.Count && n < _RowsVisible + _firstRowNo; n++)
            {
                // Rows are placed relative to the top visible row; with _firstRowNo 5, n 7 and a
                // row height of 15, the row is drawn at y 30.
                _YPos = (n - _firstRowNo) * _RowHeight;
                _IsHighlighted = false;
                if (_selectedRows.Count > 0) _IsHighlighted = _selectedRows.Contains(n);
                if (_IsHighlighted)
                {
                    // Selected rows get a full-width background and are drawn as a single run in
                    // the highlight text colour, with no syntax colouring.
                    drawingContext.DrawRectangle(_SelectedBackgroundBrush, null, new Rect(0, _YPos, Width, _RowHeight));
                    if (_Items[n] != null)
                    {
                        FormattedText formattedText = this.getFormattedText(_Items[n], SystemColors.HighlightTextBrush, _xpos);
                        drawingContext.DrawText(formattedText, new Point(_xpos, _YPos));
                    }
                }
                else
                {
                    this.drawCodeLine(drawingContext, _Items[n]);
                }
                // The pen goes back to the left inset before the next row.
                _xpos = _borderGap;
            }
        }
        #endregion

        #region Private methods
        private FormattedText getFormattedText(string s,Brush brush,double x)
        {
            FormattedText formattedText = new FormattedText(s, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Courier New"), 13 , brush);
            formattedText.Trimming = TextTrimming.None;
            // With no room left the width is set to 0, and drawText reads that 0 as the signal to
            // skip drawing.
            if (x >= _rightgap)
                formattedText.MaxTextWidth = 0.0;
            else
                formattedText.MaxTextWidth = _rightgap - x;
            // Capping the height at one row keeps wrapped text from spilling into the next row.
            formattedText.MaxTextHeight = _RowHeight;
            formattedText.TextAlignment = TextAlignment.Left;
            return formattedText;
        }

        private void ScrollingTextList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this._rightgap = e.NewSize.Width - this._margin;
            // The count is truncated, so a height of 100 with rows of 15 gives 6 rows.
            this._RowsVisible = (int)(e.NewSize.Height / _RowHeight);
            this.InvalidateVisual();
        }

        /// <summary>
        /// Indexes outside the items are ignored. In multi-select mode n is placed on the bottom
        /// row: n 50 with 20 rows gives offset 31, showing rows 31 to 50, and n 3 gives -16, which
        /// the clamp raises to 0. In the other mode only a repaint happens.
        /// </summary>
        protected void EnsureVisible(int n)
        {
            if (n < 0 || n >= _Items.Count) return;
            if (this._MultiSelect)
            {
                this.ScrollOffset = n - this._RowsVisible + 1;
            }
            else
            {
                this.InvalidateVisual();
            }
        }

        private void adjustScrollOffset()
        {
            if (this._MultiSelect)
            {
                // The upper clamp keeps the last page full, so 100 items with 20 rows caps the
                // offset at 80. It runs before the lower clamp so that 5 items with 20 rows (-15)
                // still end at 0.
                if (this._firstRowNo > (this._Items.Count - this._RowsVisible))
                {
                    this._firstRowNo = this._Items.Count - this._RowsVisible;
                }
                if (this._firstRowNo < 0)
                {
                    this._firstRowNo = 0;
                }
            }
            this.InvalidateVisual();
            OnSelectionChanged(EventArgs.Empty);
        }

        protected void OnSelectionChanged(EventArgs e)
        {
            if (SelectionChanged != null) SelectionChanged(this, e);
        }

        private void drawCodeLine(DrawingContext dc, string line)
        {
            // drawText records in _drawnTo how far the line has been drawn, so a pending run goes
            // from _drawnTo to just before j. i is only the start of a run that a branch draws.
            int i;
            this._drawnTo = 0;
            // brush colours plain runs that are still pending. G, M and ( replace it, and the new
            // brush stays in force for later plain text in the line.
            Brush brush = ColorPopup.GetStateBrush(454, 426);
            // With highlighting off, the final call below draws the whole line as one run.
            if (this._SyntaxHighlight)
            {
                for (int j = 0; j < line.Length; ++j)
                {
                    char ch = line[j];
                    if (ch == '(')
                    {
                        // Each token branch first flushes the pending plain text, from _drawnTo up
                        // to j-1, in the current brush.
                        if (this._drawnTo < j) this.drawText(dc, line, this._drawnTo, j - 1, brush);
                        i = j;
                        brush = _CommentBrush;
                        while (j < line.Length && line[j] != ')') ++j;
                        // The comment is drawn including its ')'. If the ')' is missing, Math.Min
                        // stops the comment at the last character. The loop's ++j then steps past
                        // it.
                        this.drawText(dc, line, i, Math.Min(j, line.Length - 1), brush);
                    }
                    else if (ch == 'G' || ch == 'g')
                    {
                        if (this._drawnTo < j) this.drawText(dc, line, this._drawnTo, j - 1, brush);
                        brush = _GCodeBrush;
                    }
                    else if (ch == 'M' || ch == 'm')
                    {
                        if (this._drawnTo < j) this.drawText(dc, line, this._drawnTo, j - 1, brush);
                        brush = _MCodeBrush;
                    }
                    else if (this.matches(ch, 'X', 'Y', 'Z', 'A', 'B', 'C', 'x', 'y', 'z', 'a', 'b', 'c'))
                    {
                        if (this._drawnTo < j) this.drawText(dc, line, this._drawnTo, j - 1, brush);
                        this.drawText(dc, line, j, j, _AxisBrush);
                        // The letter is drawn alone. Then the following digits, signs, dots and
                        // spaces are drawn as one value run. The --j lets the loop's ++j land on
                        // the first character after the number, so in "X-1.5Y2" the run is "-1.5"
                        // and the scan resumes at Y.
                        i = j = j + 1;
                        while (j < line.Length && this.matches(line[j], ' ', '-', '+', '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9')) ++j;
                        this.drawText(dc, line, i, j - 1, _ValueBrush);
                        --j;
                    }
                    else if (this.matches(ch, 'I', 'J', 'K', 'i', 'j', 'k'))
                    {
                        if (this._drawnTo < j) this.drawText(dc, line, this._drawnTo, j - 1, brush);
                        this.drawText(dc, line, j, j, _ArcBrush);
                        i = j = j + 1;
                        while (j < line.Length && this.matches(line[j], ' ', '-', '+', '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9')) ++j;
                        this.drawText(dc, line, i, j - 1, _ValueBrush);
                        --j;
                    }
                    else if (this.matches(ch, 'F'))
                    {
                        if (this._drawnTo < j) this.drawText(dc, line, this._drawnTo, j - 1, brush);
                        // Only an upper-case F is matched. The letter and its unsigned number are
                        // drawn together in the feed brush.
                        i = j++;
                        while (j < line.Length && this.matches(line[j], ' ', '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9')) ++j;
                        this.drawText(dc, line, i, j - 1, _FeedBrush);
                        --j;
                    }
                    else if (ch == ')')
                    {
                        // A ')' with no matching '(' only flushes the text before it. The ')'
                        // itself stays pending and is drawn with the next run.
                        if (this._drawnTo < j) this.drawText(dc, line, this._drawnTo, j - 1, brush);
                    }
                }
            }
            // Draws whatever is left after the last token, in the current brush.
            if (this._drawnTo < line.Length)
                this.drawText(dc, line, this._drawnTo, line.Length - 1, brush);
        }

        private bool matches(char v, params char[] characters)
        {
            foreach (char ch in characters)
            {
                if (v == ch)
                {
                    return true;
                }
            }
            return false;
        }

        private void drawText(DrawingContext dc, string line, int start, int end, Brush brush)
        {
            // end is inclusive, so start 3 and end 5 take three characters.
            string text = line.Substring(start, end - start + 1);
            FormattedText formattedText = this.getFormattedText(text, brush, this._xpos);
            if (formattedText.MaxTextWidth > 0.0)
            {
                dc.DrawText(formattedText, new Point(this._xpos, this._YPos));
            }
            // The pen moves on by the run width plus a 1-unit gap even when nothing was drawn, and
            // _drawnTo moves past end.
            this._xpos += formattedText.Width + 1.0;
            this._drawnTo = end + 1;
        }
        #endregion
    }
}
