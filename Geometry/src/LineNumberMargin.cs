/*
 * Draws right-aligned line numbers in a margin and holds simple element data with an index lookup.
 * The margin measures one sample string once to get a per-character width and a line height, then
 * renders each visible line number on its own row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
	public class LineNumberMargin : FrameworkElement
	{
		private int startLine;
		private int endLine;
		private int lineCount;
		private double charWidth;
		private double lineHeight;
		private int digitCount;

		public int StartLine
		{
			get { return this.startLine; }
			set { this.startLine = value; }
		}

		public int EndLine
		{
			get { return this.endLine; }
			set { this.endLine = value; }
		}

		public LineNumberMargin()
		{
			this.startLine = 0;
			this.endLine = 0;
			this.lineCount = 0;
			this.digitCount = 0;
			Width = 0;
			string sample = StringDecoder.Decrypt(957506263);
			FormattedText text = new FormattedText(sample, CultureInfo.GetCultureInfo(StringDecoder.DecodeString3(1540053272)), FlowDirection.LeftToRight, new Typeface(StringDecoder.DecodeString(540081949)), 13, new SolidColorBrush(Color.FromArgb(255, 180, 180, 180)));
			// charWidth is the step used to indent shorter numbers in OnRender.
			this.charWidth = text.Width / 36;
			this.lineHeight = text.Height;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			Point position = new Point(0, 0);
			// Numbering is one-based and stops at whichever comes first of EndLine and lineCount.
			for (int line = this.startLine + 1; line <= this.endLine && line <= this.lineCount; line++)
			{
				string number = line.ToString();
				FormattedText text = new FormattedText(number, CultureInfo.GetCultureInfo(StringDecoder.Decrypt(957506262)), FlowDirection.LeftToRight, new Typeface(StringDecoder.DecodeString4(1467998946)), 13, new SolidColorBrush(Color.FromArgb(255, 180, 180, 180)));
				// With digitCount 3, line "7" starts at 2 * charWidth + 4, which right-aligns it
				// under wider numbers.
				position.X = (this.digitCount - number.Length) * this.charWidth + 4;
				drawingContext.DrawText(text, position);
				position.Y = position.Y + this.lineHeight;
			}
		}
	}

	public partial class ElementInfo
	{
		private bool isVisible;
		private UIElement visual;
		private double offset;

		public bool IsVisible
		{
			get { return this.isVisible; }
		}

		public double Offset
		{
			get { return this.offset; }
		}

		public UIElement Visual
		{
			get { return this.visual; }
		}
	}

	public partial class ElementList
	{
		private List<ElementInfo> elements;

		public event ElementChangedHandler ElementAdded;

		public event ElementChangedHandler ElementRemoved;

		public ElementList()
		{
			this.elements = new List<ElementInfo>();
		}

		/// <summary>
		/// Returns -1 when the element is not in the list.
		/// </summary>
		public int IndexOfElement(ElementInfo element)
		{
			return this.elements.IndexOf(element);
		}
	}
}
