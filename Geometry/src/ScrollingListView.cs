/*
 * Draws a scrolling window of text lines as a WPF element, one fixed-height row per line, with
 * selected rows filled by the system highlight brush. OnSizeChanged works out the usable width and
 * how many whole rows fit. OnRender walks the rows from scrollOffset and sends each unselected
 * line to DrawHighlightedLine, which emits coloured segments through DrawSegment. The x, y and
 * drawnUpTo fields act as a shared drawing cursor between these methods. ToggleSelection and
 * EnsureVisible may move ScrollOffset, whose setter clamps it and raises SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
	public class ScrollingListView : FrameworkElement
	{
		private SolidColorBrush commentBrush;
		private SolidColorBrush numberBrush;
		private SolidColorBrush axisBrush;
		private SolidColorBrush arcBrush;
		private SolidColorBrush gCodeBrush;
		private SolidColorBrush mCodeBrush;
		private SolidColorBrush selectionBrush;
		private SolidColorBrush feedBrush;
		/// <summary>
		/// Measured once in the constructor from a sample string; every row's y and every text clip
		/// height derive from it.
		/// </summary>
		private double lineHeight;
		/// <summary>
		/// Set only in OnSizeChanged, so it is zero before the first resize.
		/// </summary>
		private int visibleRowCount;
		private List<string> lines;
		private int scrollOffset;
		private double x;
		private double y;
		private bool isSelected;
		private List<int> selectedIndices;
		/// <summary>
		/// Index of the first character of the current line not yet drawn; DrawSegment advances it.
		/// </summary>
		private int drawnUpTo;
		private double padding;
		private double horizontalPadding;
		private double availableWidth;
		private bool autoScroll;
		private bool highlightSyntax;

		public event EventHandler SelectionChanged;

		public int VisibleRowCount
		{
			get { return this.visibleRowCount; }
		}

		public int ScrollOffset
		{
			get { return this.scrollOffset; }
			set
			{
				this.scrollOffset = value;
				this.ClampScrollOffset();
			}
		}

		public bool AutoScroll
		{
			set { this.autoScroll = value; }
		}

		/// <summary>
		/// Exclusive end of the visible window: offset 20 with 10 rows gives 30.
		/// </summary>
		public int GetVisibleEnd()
		{
			return this.scrollOffset + this.visibleRowCount;
		}

		/// <summary>
		/// Returns the first entry, or -1 when nothing is selected.
		/// </summary>
		public int GetSelectedIndex()
		{
			if (this.selectedIndices.Count > 0)
			{
				return this.selectedIndices[0];
			}
			return -1;
		}

		public void ToggleSelection(int index)
		{
			// Reselecting the sole selected row returns early, so no scrolling or SelectionChanged
			// follows.
			if (this.selectedIndices.Count == 1 && this.selectedIndices[0] == index)
			{
				return;
			}
			this.selectedIndices.Clear();
			this.selectedIndices.Add(index);
			this.EnsureVisible(index);
		}

		public ScrollingListView()
		{
			string sample = StringDecoder.DecodeString4(1467998947);
			FormattedText sampleText = new FormattedText(sample, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(StringDecoder.DecodeString6(224054016)), 13.0, new SolidColorBrush(Color.FromArgb(255, 180, 180, 180)));
			this.lineHeight = sampleText.Height;
			this.lines = new List<string>();
			this.selectedIndices = new List<int>();
			this.commentBrush = SettingsPage.GetStatusBrush(642, 645);
			this.numberBrush = ControlEnabler2.GetNumberBrush(964, 992);
			this.axisBrush = ShapeExtensions.PickBrush(211, 141);
			this.arcBrush = ShapeExtensions.PickBrush(899, 989);
			this.gCodeBrush = BezierPath.GetDarkBlueBrush(296, 292);
			this.mCodeBrush = ShapeExtensions.PickBrush(637, 547);
			this.feedBrush = ShapeExtensions.PickBrush(481, 446);
			this.autoScroll = true;
			this.selectionBrush = SystemColors.HighlightBrush;
			this.padding = 4.0;
			this.horizontalPadding = 2.0 * this.padding;
			// Width is NaN on an unsized element, so OnSizeChanged recomputes this from the real
			// width.
			this.availableWidth = base.Width - this.horizontalPadding;
			base.SizeChanged += this.OnSizeChanged;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			this.x = this.padding;
			this.y = 0.0;
			// Stops at whichever comes first, the last line or the last row that fits.
			for (int i = this.scrollOffset; i < this.lines.Count && i < this.visibleRowCount + this.scrollOffset; i++)
			{
				this.y = (i - this.scrollOffset) * this.lineHeight;
				this.isSelected = false;
				if (this.selectedIndices.Count > 0)
				{
					this.isSelected = this.selectedIndices.Contains(i);
				}
				if (this.isSelected)
				{
					drawingContext.DrawRectangle(this.selectionBrush, null, new Rect(0.0, this.y, base.Width, this.lineHeight));
					if (this.lines[i] != null)
					{
						drawingContext.DrawText(this.CreateText(this.lines[i], SettingsPage.GetStatusBrush(276, 284), this.x), new Point(this.x, this.y));
					}
				}
				else
				{
					this.DrawHighlightedLine(drawingContext, this.lines[i]);
				}
				// DrawSegment advances x across a line, so it is reset before the next row.
				this.x = this.padding;
			}
		}

		private FormattedText CreateText(string text, Brush brush, double left)
		{
			FormattedText formattedText = new FormattedText(text, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Courier New"), 13.0, brush);
			formattedText.Trimming = TextTrimming.None;
			// When the segment starts past the usable width its MaxTextWidth becomes 0, which
			// DrawSegment takes as a signal to skip drawing.
			if (left >= this.availableWidth)
			{
				formattedText.MaxTextWidth = 0.0;
			}
			else
			{
				formattedText.MaxTextWidth = this.availableWidth - left;
			}
			formattedText.MaxTextHeight = this.lineHeight;
			formattedText.TextAlignment = TextAlignment.Left;
			return formattedText;
		}

		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.availableWidth = e.NewSize.Width - this.horizontalPadding;
			// Whole rows only: height 200 with lineHeight 15 gives 13.
			this.visibleRowCount = (int)(e.NewSize.Height / this.lineHeight);
			NamedValue.InvalidateElement(this, 931, 967);
		}

		protected void EnsureVisible(int index)
		{
			if (index < 0 || index >= this.lines.Count)
			{
				return;
			}
			// Puts the target on the last visible row: index 25 with 10 rows gives offset 16,
			// showing rows 16 to 25; the setter then clamps and raises the event.
			if (this.autoScroll && (index < this.scrollOffset || index >= this.GetVisibleEnd()))
			{
				this.ScrollOffset = index - this.visibleRowCount + 1;
				return;
			}
			// On this path the property setter is not used, so the event is raised here instead.
			NamedValue.InvalidateElement(this, 427, 463);
			this.OnSelectionChanged(EventArgs.Empty);
		}

		private void ClampScrollOffset()
		{
			if (this.autoScroll)
			{
				// The upper bound is applied before the lower, so with fewer lines than rows (5
				// lines, 10 rows gives -5) the offset ends at 0.
				if (this.scrollOffset > this.lines.Count - this.visibleRowCount)
				{
					this.scrollOffset = this.lines.Count - this.visibleRowCount;
				}
				if (this.scrollOffset < 0)
				{
					this.scrollOffset = 0;
				}
			}
			NamedValue.InvalidateElement(this, 781, 873);
			this.OnSelectionChanged(EventArgs.Empty);
		}

		protected void OnSelectionChanged(EventArgs e)
		{
			EventHandler handler = this.SelectionChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		private void DrawHighlightedLine(DrawingContext drawingContext, string line)
		{
			// Holds the start of a pending G or M token; any value above -1 makes the next flush
			// use brush instead of defaultBrush, and DrawSegment's -1 return resets it.
			int start = -1;
			this.drawnUpTo = 0;
			Brush brush = ColorPickerDialog.GetDefaultBrush(348, 360);
			Brush defaultBrush = brush;
			// When this is false the loop is skipped and the whole line goes out as one segment in
			// the default brush.
			if (this.highlightSyntax)
			{
				for (int i = 0; i < line.Length; i++)
				{
					char ch = line[i];
					if (ch == '(')
					{
						if (this.drawnUpTo < i)
						{
							// Flushes the text before the parenthesis, then draws through the
							// matching ')' inclusive, or to the end of the line if it is unclosed.
							start = this.DrawSegment(drawingContext, line, this.drawnUpTo, i - 1, start > -1 ? brush : defaultBrush);
						}
						start = i;
						brush = this.commentBrush;
						while (i < line.Length && line[i] != ')')
						{
							i++;
						}
						start = this.DrawSegment(drawingContext, line, start, Math.Min(i, line.Length - 1), brush);
					}
					else if (ch == 'G' || ch == 'g')
					{
						if (this.drawnUpTo < i)
						{
							// Example "G1 X10": the G sets gCodeBrush, the X flushes "G1 " in that
							// brush, then "X" uses axisBrush and "10" uses numberBrush.
							start = this.DrawSegment(drawingContext, line, this.drawnUpTo, i - 1, start > -1 ? brush : defaultBrush);
						}
						start = i;
						brush = this.gCodeBrush;
					}
					else if (ch == 'M' || ch == 'm')
					{
						if (this.drawnUpTo < i)
						{
							start = this.DrawSegment(drawingContext, line, this.drawnUpTo, i - 1, start > -1 ? brush : defaultBrush);
						}
						start = i;
						brush = this.mCodeBrush;
					}
					else if (this.ContainsChar(ch, 'X', 'Y', 'Z', 'A', 'B', 'C', 'x', 'y', 'z', 'a', 'b', 'c'))
					{
						if (this.drawnUpTo < i)
						{
							start = this.DrawSegment(drawingContext, line, this.drawnUpTo, i - 1, start > -1 ? brush : defaultBrush);
						}
						this.DrawSegment(drawingContext, line, i, i, this.axisBrush);
						// Scans the value that follows, which may be spaces, signs, dots and
						// digits; the trailing i-- undoes the overshoot before the for loop
						// increments.
						start = i = i + 1;
						while (i < line.Length && this.ContainsChar(line[i], ' ', '-', '+', '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9'))
						{
							i++;
						}
						start = this.DrawSegment(drawingContext, line, start, i - 1, this.numberBrush);
						i--;
					}
					else if (this.ContainsChar(ch, 'I', 'J', 'K', 'i', 'j', 'k'))
					{
						if (this.drawnUpTo < i)
						{
							start = this.DrawSegment(drawingContext, line, this.drawnUpTo, i - 1, start > -1 ? brush : defaultBrush);
						}
						this.DrawSegment(drawingContext, line, i, i, this.arcBrush);
						start = i = i + 1;
						while (i < line.Length && this.ContainsChar(line[i], ' ', '-', '+', '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9'))
						{
							i++;
						}
						start = this.DrawSegment(drawingContext, line, start, i - 1, this.numberBrush);
						i--;
					}
					else if (ch == 'F')
					{
						if (this.drawnUpTo < i)
						{
							start = this.DrawSegment(drawingContext, line, this.drawnUpTo, i - 1, start > -1 ? brush : defaultBrush);
						}
						// The F itself is included in the feed segment; unlike the axis values,
						// signs are not part of it.
						start = i++;
						while (i < line.Length && this.ContainsChar(line[i], ' ', '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9'))
						{
							i++;
						}
						start = this.DrawSegment(drawingContext, line, start, i - 1, this.feedBrush);
						i--;
					}
					else if (ch == ')')
					{
						if (this.drawnUpTo < i)
						{
							start = this.DrawSegment(drawingContext, line, this.drawnUpTo, i - 1, start > -1 ? brush : defaultBrush);
						}
					}
				}
			}
			// The last flush uses whichever brush was assigned last, so text after a G, M or
			// comment token keeps that token's colour.
			if (this.drawnUpTo < line.Length)
			{
				this.DrawSegment(drawingContext, line, this.drawnUpTo, line.Length - 1, brush);
			}
		}

		private bool ContainsChar(char value, params char[] candidates)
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
		/// end is inclusive. The cursor advances by the measured width plus 1 as a gap, even when
		/// nothing was drawn. Returning -1 lets callers clear their pending-token marker in the
		/// same assignment.
		/// </summary>
		private int DrawSegment(DrawingContext drawingContext, string line, int start, int end, Brush brush)
		{
			string segment = line.Substring(start, end - start + 1);
			FormattedText formattedText = this.CreateText(segment, brush, this.x);
			if (formattedText.MaxTextWidth > 0.0)
			{
				drawingContext.DrawText(formattedText, new Point(this.x, this.y));
			}
			this.x += formattedText.Width + 1.0;
			this.drawnUpTo = end + 1;
			return -1;
		}
	}
}
