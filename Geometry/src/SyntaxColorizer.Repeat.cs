/*
 * Colors each line of an AvalonEdit document by scanning its characters and giving letter-led
 * tokens a foreground brush and weight. ColorizeLine, which the editor calls for each line,
 * records the line's document offset and then walks the text. Each recognized letter closes any
 * open span, then either opens a new span under a chosen brush or colors the letter and its
 * trailing numeric run at once. ChangeLinePart turns line-relative inclusive ranges into document
 * ranges, applies brush and weight, and advances uncoloredStart, which ColorizeLine uses at the
 * end to paint the remaining tail. Lines that start with a comment marker or certain keywords are
 * handled before the scan.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Rendering;

namespace Geometry
{
	public class SyntaxColorizer : ICSharpCode.AvalonEdit.Rendering.DocumentColorizingTransformer
	{
		SolidColorBrush commentBrush = new SolidColorBrush(Color.FromRgb(46, 139, 87));
		SolidColorBrush defBrush = new SolidColorBrush(Color.FromRgb(30, 144, 255));
		SolidColorBrush submBrush = new SolidColorBrush(Color.FromArgb(255, 0xda, 0xa5, 0x20));
		SolidColorBrush grobBrush = new SolidColorBrush(Color.FromRgb(112, 128, 144));
		SolidColorBrush globBrush = new SolidColorBrush(Color.FromRgb(255, 127, 80));
		SolidColorBrush typBrush = new SolidColorBrush(Color.FromRgb(255, 99, 71));
		SolidColorBrush nrmBrush = Brushes.Fuchsia;
		SolidColorBrush dapBrush = Brushes.Black;
		SolidColorBrush readBrush = Brushes.DarkViolet;
		SolidColorBrush equalBrush = Brushes.LightGray;
		
		public SyntaxColorizer()
		{
			beginDdash = -1;
		}
		
		/// <summary>
		/// Line-relative offset just past the last colored range. ChangeLinePart advances it, and
		/// ColorizeLine paints from here to the line end after the scan.
		/// </summary>
		int uncoloredStart;
		ICSharpCode.AvalonEdit.Document.DocumentLine line;
		/// <summary>
		/// Document offset of the current line. It is set in ColorizeLine before any ChangeLinePart
		/// call, which adds it to line-relative positions.
		/// </summary>
		int lineStart;
		int beginDdash;
		
		protected override void ColorizeLine(ICSharpCode.AvalonEdit.Document.DocumentLine line)
		{
			this.line = line;
			
			lineStart = line.Offset;
			string text = CurrentContext.Document.GetText(line);
			
			// Start of an open span waiting for its end, or -1 when none is open. Every
			// ChangeLinePart call returns -1, so assigning its result closes the span.
			int begin = -1;
			
			var currentBrush = commentBrush;
			
			uncoloredStart = 0;
			if (text.StartsWith("#")
			    || text.StartsWith(StringDecoder.Decode(1825513521)))
			{
				// The whole line, with inclusive end text.Length - 1, gets the comment brush and
				// the scan is skipped.
				ChangeLinePart(0, text.Length - 1, commentBrush);
				return;
			}
			if (text.StartsWith("print")
			    || text.StartsWith("if")
			    || text.StartsWith("def")
			    || text.StartsWith("else")
			    || text.StartsWith("elsif")
			    || text.StartsWith("unless"))
			{
				// Only offsets 0 through 2 are colored here, and the method returns without
				// scanning.
				ChangeLinePart(0, 2, globBrush);
				return;
			}
			
			int i = 0;
			while (i < text.Length)
			{
				char ch = text[i];
				if (ch == '(')
				{
					if (begin > -1)
					{
						begin = ChangeLinePart(begin, i - 1, currentBrush);
					}
					begin = i;
					currentBrush = commentBrush;
					// Advances to the closing parenthesis or the line end. Math.Min below keeps
					// the end index inside the line when no ')' is found, and the i++ at the loop
					// bottom steps past the ')'.
					while (i < text.Length && text[i] != ')')
					{
						i++;
					}
					begin = ChangeLinePart(begin, Math.Min(i, text.Length - 1), currentBrush);
				}
				else if (ch == '{')
				{
					if (begin > -1)
					{
						begin = ChangeLinePart(begin, i - 1, currentBrush);
					}
					begin = i;
					currentBrush = commentBrush;
					while (i < text.Length && text[i] != '}')
					{
						i++;
					}
					begin = ChangeLinePart(begin, Math.Min(i, text.Length - 1), currentBrush);
				}
				else if (ch == 'N' || ch == 'n')
				{
					if (begin > -1)
					{
						begin = ChangeLinePart(begin, i - 1, currentBrush);
					}
					begin = i;
					currentBrush = dapBrush;
				}
				else if (ch == 'G' || ch == 'g')
				{
					if (begin > -1)
					{
						begin = ChangeLinePart(begin, i - 1, currentBrush);
					}
					begin = i;
					currentBrush = globBrush;
				}
				else if (ch == 'M' || ch == 'm')
				{
					if (begin > -1)
					{
						begin = ChangeLinePart(begin, i - 1, currentBrush);
					}
					begin = i;
					currentBrush = typBrush;
				}
				else if (IsIn(ch, 'X', 'Y', 'Z', 'A', 'B', 'C', 'x', 'y', 'z', 'a', 'b', 'c'))
				{
					if (begin > -1)
					{
						begin = ChangeLinePart(begin, i - 1, currentBrush);
					}
					ChangeLinePart(i, i, submBrush);
					// For "X10.5", X is painted at 0 and begin becomes 1. The loop stops at 5, so
					// offsets 1 to 4 take defBrush, and i-- to 4 lets the bottom i++ land on 5
					// without skipping a character.
					begin = ++i;
					while (i < text.Length && ((text[i] >= '0' && text[i] <= '9') || IsIn(text[i], ' ', '.', '+', '-')))
					{
						i++;
					}
					begin = ChangeLinePart(begin, i - 1, defBrush);
					i--;
				}
				else if (IsIn(ch, 'I', 'J', 'K', 'i', 'j', 'k'))
				{
					if (begin > -1)
					{
						begin = ChangeLinePart(begin, i - 1, currentBrush);
					}
					ChangeLinePart(i, i, grobBrush);
					begin = ++i;
					while (i < text.Length && ((text[i] >= '0' && text[i] <= '9') || IsIn(text[i], ' ', '.', '+', '-')))
					{
						i++;
					}
					begin = ChangeLinePart(begin, i - 1, defBrush);
					i--;
				}
				else if (IsIn(ch, 'F', 'f', 'S', 's'))
				{
					if (begin > -1)
					{
						begin = ChangeLinePart(begin, i - 1, currentBrush);
					}
					begin = i++;
					while (i < text.Length && ((text[i] >= '0' && text[i] <= '9') || IsIn(text[i], ' ', '.')))
					{
						i++;
					}
					begin = ChangeLinePart(begin, i - 1, nrmBrush);
					i--;
				}
				else if (IsIn(ch, 'P', 'R', 'Q', 'L', 'T', 'H', 'p', 'r', 'q', 'l', 't', 'h'))
				{
					if (begin > -1)
					{
						begin = ChangeLinePart(begin, i - 1, currentBrush);
					}
					begin = i++;
					while (i < text.Length && ((text[i] >= '0' && text[i] <= '9') || IsIn(text[i], ' ', '.')))
					{
						i++;
					}
					begin = ChangeLinePart(begin, i - 1, readBrush);
					i--;
				}
				else if (ch == ')')
				{
					if (begin > -1)
					{
						begin = ChangeLinePart(begin, i - 1, currentBrush);
					}
				}
				
				i++;
			}
			
			// Colors whatever follows the last colored range with the brush of the last span
			// opened. An empty line skips this because 0 is not less than 0.
			if (uncoloredStart < text.Length)
			{
				ChangeLinePart(uncoloredStart, text.Length - 1, currentBrush);
			}
		}
		
		/// <summary>
		/// Returns true at the first match in arr; an empty list yields false.
		/// </summary>
		bool IsIn(char ch0, params char[] arr)
		{
			bool cout= false;
			
			foreach (char ch1 in arr)
			{
				if (ch0 == ch1)
				{
					return true;
				}
			}
			
			return cout;
		}
		
		int ChangeLinePart(int startOffset, int endOffset, System.Windows.Media.Brush brush, bool bold = false)
		{
			// Brush identity decides the weight: these five brushes are always bold, and other
			// brushes keep the bold argument.
			bold |= brush == globBrush || brush == typBrush || brush == grobBrush || brush == submBrush || brush == nrmBrush;
			
			// Any exception from the base call is caught and ignored, so the scan continues and
			// uncoloredStart still advances.
			try
			{
				int a = startOffset + lineStart;
				// The inclusive line-relative end becomes an exclusive document offset. For
				// example, start 1 and end 4 on a line at offset 100 cover 101 up to 105.
				int b = endOffset + lineStart + 1;
				
				base.ChangeLinePart(a, b, delegate(ICSharpCode.AvalonEdit.Rendering.VisualLineElement element) {
				               	var currentTypeface = element.TextRunProperties.Typeface;
				               	element.TextRunProperties.SetTypeface(new System.Windows.Media.Typeface(
				               		currentTypeface.FontFamily, 
				               		FontStyles.Normal,
				               		bold ? FontWeights.Bold : FontWeights.Normal,
				               		currentTypeface.Stretch));
				               	
				               	element.TextRunProperties.SetForegroundBrush(brush);
				               });		
			} catch
			{
				
			}
			
			uncoloredStart = endOffset + 1;
			return -1;
		}
		
	}
}
