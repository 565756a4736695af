// Stands in for ICSharpCode.AvalonEdit.Document's TextDocument and DocumentLine (not served by any
// registry): the text of an editor split into lines, each line knowing its offset and length.
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Document
{
	public class TextDocument
	{
		readonly string text;
		readonly List<DocumentLine> lines = new List<DocumentLine>();

		internal TextDocument(string text)
		{
			this.text = text ?? string.Empty;
			// A line ends at "\r\n", "\n" or "\r"; the delimiter belongs to no line.
			int start = 0;
			for (int i = 0; i < this.text.Length; i++) {
				char c = this.text[i];
				if (c != '\r' && c != '\n')
					continue;
				this.lines.Add(new DocumentLine(start, i - start));
				if (c == '\r' && i + 1 < this.text.Length && this.text[i + 1] == '\n')
					i++;
				start = i + 1;
			}
			this.lines.Add(new DocumentLine(start, this.text.Length - start));
		}

		internal IList<DocumentLine> Lines
		{
			get { return this.lines; }
		}

		public string GetText(DocumentLine line)
		{
			return this.text.Substring(line.Offset, line.Length);
		}
	}

	public class DocumentLine
	{
		internal DocumentLine(int offset, int length)
		{
			this.Offset = offset;
			this.Length = length;
		}

		/// <summary>Offset of the line's first character in the document.</summary>
		public int Offset { get; private set; }

		/// <summary>Length of the line without its delimiter.</summary>
		internal int Length { get; private set; }

		internal int EndOffset
		{
			get { return this.Offset + this.Length; }
		}
	}
}
