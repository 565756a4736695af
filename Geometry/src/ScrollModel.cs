using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Media;


namespace Geometry
{
    /// <summary>
    /// Control for drawing machine program lines
    /// </summary>
    public partial class ScrollModel : FrameworkElement
    {
        /// <summary>
        /// Defines the Brush used for comments in brackets
        /// </summary>
        private SolidColorBrush commentBrush;

        /// <summary>
        /// Defines the Brush used for the values following axis and arc letters
        /// </summary>
        private SolidColorBrush valueBrush;

        /// <summary>
        /// Defines the Brush used for axis letters
        /// </summary>
        private SolidColorBrush axisBrush;

        /// <summary>
        /// Defines the Brush used for arc parameter letters (I, J, K)
        /// </summary>
        private SolidColorBrush arcParameterBrush;

        /// <summary>
        /// Defines the Brush used for G commands
        /// </summary>
        private SolidColorBrush gCommandBrush;

        /// <summary>
        /// Defines the Brush used for M commands
        /// </summary>
        private SolidColorBrush mCommandBrush;

        /// <summary>
        /// Defines the Brush used for the Selection Rectangle
        /// </summary>
        private SolidColorBrush selectionBrush;

        /// <summary>
        /// Defines the Brush used for feed rates
        /// </summary>
        private SolidColorBrush feedBrush;

        private SolidColorBrush whiteBrush;

        /// <summary>
        /// Width of a Char
        /// </summary>
        private double charWidth;
        /// <summary>
        /// Height of a Char (and a line too)
        /// </summary>
        private double lineHeight;
        /// <summary>
        /// Number of Lines that fit into the window
        /// </summary>
        private int visibleLines;
        /// <summary>
        /// List of the lines of text in the buffer
        /// </summary>
        private List<string> lines;
        /// <summary>
        /// Index of the first Line visible in the window
        /// </summary>
        private int firstVisibleLine;
        /// <summary>
        /// Current X-Position, used when drawing text
        /// </summary>
        private double currentX;
        /// <summary>
        /// Current Y-Position, used when drawing text
        /// </summary>
        private double currentY;

        /// <summary>
        /// Flag, wether the line currently drawn is selected
        /// </summary>
        private bool isLineSelected;

        /// <summary>
        /// List of Lines that are currently selected
        /// </summary>
        private List<int> selectedLines;
        /// <summary>
        /// Index of the first character of the current line that is not drawn yet
        /// </summary>
        private int drawnUpTo;
        /// <summary>
        /// Left Edge of the text.
        /// </summary>
        private double leftMargin;

        /// <summary>
        /// Horizontal space kept free beside the text
        /// </summary>
        private double horizontalPadding;

        /// <summary>
        /// Width available for the text in a Line
        /// </summary>
        private double maxTextWidth;


        /// <summary>
        /// Flag, wether scrollbar allways goes to the end
        /// or has to be manually set.
        /// </summary>
        private bool autoScroll;

        /// <summary>
        /// Flag, wether the lines are drawn with colored commands and values.
        /// </summary>
        private bool syntaxHighlighting;

        /// <summary>
        /// Event, that is raised, when the scroll position changes.
        /// </summary>
        private EventHandler scrollChanged;

        /// <summary>
        /// Getter for VisibleLines
        /// </summary>
        /// <returns></returns>
        public int GetVisibleLines()
        {
            return visibleLines;
        }

        /// <summary>
        /// Getter for Scrollposition
        /// </summary>
        /// <returns></returns>
        public int GetScrollPosition()
        {
            return firstVisibleLine;
        }
        /// <summary>
        /// Setter for Scrollposition
        /// </summary>
        /// <param name="value"></param>
        public void SetScrollPosition(int value)
        {
            firstVisibleLine = value;
            UpdateScrollPosition();
        }
        /// <summary>
        /// Index after the last Line in the Window
        /// </summary>
        public int GetVisibleEnd()
        {
            // Exclusive end. It can exceed the number of lines when the window is not full.
            return firstVisibleLine + visibleLines;
        }

        public void SetAutoScroll(bool value)
        {
            autoScroll = value;
        }
        /// <summary>
        /// First selected Line (or -1 if nothing selected)
        /// </summary>
        public int GetSelectedLine()
        {
            // Only the first entry is reported, even when several lines are selected.
            if (selectedLines.Count > 0)
                return selectedLines[0];
            else
                return -1;
        }

        public void SetSelectedLine(int value)
        {
            // If exactly this line is already the only selection, nothing changes, so no scroll or
            // event is triggered.
            if (selectedLines.Count != 1 || selectedLines[0] != value)
            {
                selectedLines.Clear();
                selectedLines.Add(value);
                EnsureLineVisible(value);
            }
        }

        public void AddScrollChanged(EventHandler value)
        {
            EventHandler current = scrollChanged, previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                // Lock-free subscribe. If another thread replaced the field between the read and
                // the exchange, CompareExchange returns that newer value and the loop combines
                // again, so no handler is lost.
                current = Interlocked.CompareExchange<EventHandler>(ref this.scrollChanged, combined, previous);
            }
            while (current != previous);
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public ScrollModel()
        {
            string sample = "ÄӀⱠ";
            FormattedText measure = new FormattedText(
                sample,
                CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                new Typeface(" "),
                13.0,
                new SolidColorBrush(Color.FromArgb(0xff, 180, 180, 180))
            );

            this.charWidth = measure.Width / 36d;
            this.lineHeight = measure.Height;
 
            this.lines = new List<string>();
            this.selectedLines = new List<int>();

            this.commentBrush = Camera.PickStatusBrush(792, 821);
            this.valueBrush = ContourSeries.GetLineBrush(1013, 1017);
            this.axisBrush = Trail3DVisual.SelectBrush(530, 522);
            this.arcParameterBrush = Trail3DVisual.SelectBrush(871, 895);
            this.gCommandBrush = Trail3DVisual.SelectBrush(501, 492);
            this.mCommandBrush = Trail3DVisual.SelectBrush(769, 793);
            this.feedBrush = Camera.PickAlertBrush(425, 465);
            this.whiteBrush = Brushes.White;
            autoScroll = true;
            this.selectionBrush = SystemColors.HighlightBrush;

            this.leftMargin = 4;
            // The left margin is reserved on both sides of the text.
            this.horizontalPadding = 2 * this.leftMargin;
            // Width is NaN until it is set explicitly. HandleSizeChanged recomputes this value on
            // every resize.
            this.maxTextWidth = Width - this.horizontalPadding;

            this.SizeChanged += HandleSizeChanged;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            currentX = leftMargin;
            currentY = 0;

            // Stops at whichever comes first, the end of the buffer or the window.
            for (int line = firstVisibleLine; line < lines.Count && line < visibleLines + firstVisibleLine; line++)
            {
                currentY = (line - firstVisibleLine) * lineHeight;
                isLineSelected = false;
                if (selectedLines.Count > 0)
                {
                    isLineSelected = selectedLines.Contains(line);
                }

                if (isLineSelected)
                {
                    drawingContext.DrawRectangle(selectionBrush, null, new Rect(0, currentY, Width, lineHeight));

                    if (lines[line] != null)
                    {
                        drawingContext.DrawText(
                            CreateFormattedText(lines[line], FontFactory.GetSelectedTextBrush(277, 296), currentX),
                            new Point(currentX, currentY));
                    }
                }
                else
                {
                    DrawLine(drawingContext, lines[line]);
                }
                // Each line starts again at the left margin, because DrawSegment advances
                // currentX.
                currentX = leftMargin;
            }
        }

        /// <summary>
        /// Computes a Formatted Text
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="brush">Color</param>
        /// <param name="position">Position</param>
        /// <returns></returns>
        private FormattedText CreateFormattedText(string text, Brush brush, double position)
        {
            FormattedText formatted = new FormattedText(
                text,
                CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                new Typeface(" "),
                13.0,
                brush);

            formatted.Trimming = TextTrimming.None;

            // Text that starts at or beyond the usable width gets no room. Otherwise the room is
            // what is left. For example, width 100 minus padding 8 gives 92, and at x = 40 that
            // leaves 52.
            if (position >= this.maxTextWidth)
            {
                formatted.MaxTextWidth = 0.0;
            }
            else
            {
                formatted.MaxTextWidth = this.maxTextWidth - position;
            }
            formatted.MaxTextHeight = lineHeight;
            formatted.TextAlignment = TextAlignment.Left;
            return formatted;
        }
        /// <summary>
        /// Function called when control is resized
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.maxTextWidth = e.NewSize.Width - this.horizontalPadding;
            // Truncates, so a partly visible last line is not counted. Height 100 with lineHeight
            // 16 gives 6.
            this.visibleLines = (int)(e.NewSize.Height / lineHeight);
            InvalidateVisual();
        }

        /// <summary>
        /// Function that brings a line into view
        /// </summary>
        /// <param name="line"></param>
        protected void EnsureLineVisible(int line)
        {
            if ((line >= 0) && (line < lines.Count))
            {
                if (autoScroll && (line < firstVisibleLine || line >= GetVisibleEnd()))
                {
                    // Puts the line at the bottom of the window. For example, line 50 with 20
                    // visible lines gives 31, which shows lines 31 to 50. UpdateScrollPosition
                    // then clamps the value.
                    SetScrollPosition(line - visibleLines + 1);
                }
                else
                {
                    // Without autoScroll, or with the line already in view, the position stays
                    // where the user left it. Only a repaint is needed to show the new selection.
                    InvalidateVisual();
                }
            }
        }
        /// <summary>
        /// Function to set new scroll position.
        /// Raises the scroll changed Event
        /// </summary>
        private void UpdateScrollPosition()
        {
            if (autoScroll)
            {
                // Clamping only happens while autoScroll is on. Otherwise the value set by the
                // caller is kept as given.
                if (firstVisibleLine > lines.Count - visibleLines)
                {
                    firstVisibleLine = lines.Count - visibleLines;
                }

                // This check runs after the upper clamp. With fewer lines than the window holds (5
                // lines, 20 visible), the upper clamp gives -15, and this check raises it to 0.
                if (firstVisibleLine < 0)
                {
                    firstVisibleLine = 0;
                }
            }
            InvalidateVisual();
            // Raised on every set, even when the position is unchanged.
            OnScrollChanged(EventArgs.Empty);
        }

        protected void OnScrollChanged(EventArgs e)
        {
            if (scrollChanged != null)
            {
                scrollChanged(this, e);
            }
        }
        /// <summary>
        /// Actual text rendering function.
        /// Colors commands, values and comments of a program line.
        /// </summary>
        /// <param name="drawingContext">Drawingcontext</param>
        /// <param name="text">text</param>
        private void DrawLine(DrawingContext drawingContext, string text)
        {
            // -1 means no segment is open. DrawSegment always returns -1, so every flush closes
            // the segment.
            int segmentStart = -1;
            // DrawSegment moves drawnUpTo past each drawn part. Whatever lies beyond it is drawn
            // at the end.
            drawnUpTo = 0;
            Brush brush = BrushFactory2.GetTextBrush(444, 408);
            Brush defaultBrush = brush;

            // With highlighting off, the loop is skipped and the tail step draws the whole line in
            // one piece with the default brush.
            if (syntaxHighlighting)
            {
                for (int i = 0; i < text.Length; i++)
                {
                    char current = text[i];
                    if (current == '(')
                    {
                        if (drawnUpTo < i)
                        {
                            // Text before the bracket is drawn with the brush it was opened with,
                            // before the brush is switched.
                            segmentStart = DrawSegment(drawingContext, text, drawnUpTo, i - 1, segmentStart > -1 ? brush : defaultBrush);
                        }
                        segmentStart = i;
                        brush = commentBrush;
                        // The scan stops on the closing bracket, so the bracket is part of the
                        // comment. Without one, the comment runs to the end of the line.
                        while (i < text.Length && text[i] != ')')
                        {
                            i++;
                        }
                        // i equals text.Length when no ')' was found. Math.Min keeps the end index
                        // inside the string.
                        segmentStart = DrawSegment(drawingContext, text, segmentStart, Math.Min(i, text.Length - 1), brush);
                    }
                    else if (current == 'G' || current == 'g')
                    {
                        if (drawnUpTo < i)
                        {
                            segmentStart = DrawSegment(drawingContext, text, drawnUpTo, i - 1, segmentStart > -1 ? brush : defaultBrush);
                        }
                        // G and M open a segment that stays open until the next recognised
                        // character. That next character flushes it with this brush.
                        segmentStart = i;
                        brush = gCommandBrush;
                    }
                    else if (current == 'M' || current == 'm')
                    {
                        if (drawnUpTo < i)
                        {
                            segmentStart = DrawSegment(drawingContext, text, drawnUpTo, i - 1, segmentStart > -1 ? brush : defaultBrush);
                        }
                        segmentStart = i;
                        brush = mCommandBrush;
                    }
                    else if (IsOneOf(current, 'X', 'Y', 'Z', 'A', 'B', 'C', 'x', 'y', 'z', 'a', 'b', 'c'))
                    {
                        if (drawnUpTo < i)
                        {
                            segmentStart = DrawSegment(drawingContext, text, drawnUpTo, i - 1, segmentStart > -1 ? brush : defaultBrush);
                        }
                        // The letter is drawn alone. The number after it is drawn in the value
                        // colour.
                        DrawSegment(drawingContext, text, i, i, axisBrush);
                        segmentStart = i = i + 1;
                        // Spaces and signs count as part of the value, so "X -1.5" is coloured as
                        // one value.
                        while (i < text.Length && IsOneOf(text[i], ' ', '-', '+', '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9'))
                        {
                            i++;
                        }
                        // If no value follows the letter, end is start - 1 and the substring is
                        // empty.
                        segmentStart = DrawSegment(drawingContext, text, segmentStart, i - 1, valueBrush);
                        // Steps back one because the for loop will increment i. Without this, the
                        // character right after the value would be skipped.
                        i--;
                    }
                    else if (IsOneOf(current, 'I', 'J', 'K', 'i', 'j', 'k'))
                    {
                        if (drawnUpTo < i)
                        {
                            segmentStart = DrawSegment(drawingContext, text, drawnUpTo, i - 1, segmentStart > -1 ? brush : defaultBrush);
                        }
                        DrawSegment(drawingContext, text, i, i, arcParameterBrush);
                        segmentStart = i = i + 1;
                        while (i < text.Length && IsOneOf(text[i], ' ', '-', '+', '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9'))
                        {
                            i++;
                        }
                        segmentStart = DrawSegment(drawingContext, text, segmentStart, i - 1, valueBrush);
                        i--;
                    }
                    else if (IsOneOf(current, 'F'))
                    {
                        if (drawnUpTo < i)
                        {
                            segmentStart = DrawSegment(drawingContext, text, drawnUpTo, i - 1, segmentStart > -1 ? brush : defaultBrush);
                        }
                        // The F letter and its digits are drawn together in the feed colour.
                        segmentStart = i++;
                        while (i < text.Length && IsOneOf(text[i], ' ', '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9'))
                        {
                            i++;
                        }
                        segmentStart = DrawSegment(drawingContext, text, segmentStart, i - 1, feedBrush);
                        i--;
                    }
                    else if (current == ')')
                    {
                        if (drawnUpTo < i)
                        {
                            segmentStart = DrawSegment(drawingContext, text, drawnUpTo, i - 1, segmentStart > -1 ? brush : defaultBrush);
                        }
                    }
                }
            }

            // Draws anything not yet drawn. It uses the brush of the last open segment, or the
            // default brush.
            if (drawnUpTo < text.Length)
            {
                DrawSegment(drawingContext, text, drawnUpTo, text.Length - 1, brush);
            }
        }

        private bool IsOneOf(char value, params char[] candidates)
        {
            foreach (char candidate in candidates)
            {
                if (value == candidate)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Draws a part of a line and moves the drawing position behind it.
        /// </summary>
        /// <returns>Always -1, meaning no open segment</returns>
        private int DrawSegment(DrawingContext drawingContext, string text, int start, int end, Brush brush)
        {
            // end must be at least start - 1. A value of start - 1 yields an empty segment.
            string segment = text.Substring(start, end - start + 1);
            FormattedText formatted = CreateFormattedText(segment, brush, currentX);
            // Zero-width text, such as an empty segment, is not drawn, but the position still
            // advances.
            if (formatted.Width > 0d)
            {
                drawingContext.DrawText(formatted, new Point(currentX, currentY));
            }
            // Adds a one-unit gap after every segment. Trailing spaces are included in the width
            // so that spacing is preserved.
            currentX += formatted.WidthIncludingTrailingWhitespace + 1d;
            drawnUpTo = end + 1;
            return -1;
        }
    }
}
