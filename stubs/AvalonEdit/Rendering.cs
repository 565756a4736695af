// Stands in for ICSharpCode.AvalonEdit.Rendering (not served by any registry): TextView with its line
// transformers, DocumentColorizingTransformer (the program subclasses it), ITextRunConstructionContext,
// VisualLineElement and VisualLineElementTextRunProperties. After each change of the editor's text the
// view runs its transformers over every line and keeps the coloured elements they make; the TextBox
// underneath shows the text in one colour, so nothing draws them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
	public class TextView
	{
		readonly TextEditor editor;
		readonly ObservableCollection<DocumentColorizingTransformer> lineTransformers = new ObservableCollection<DocumentColorizingTransformer>();
		List<List<VisualLineElement>> visualLines = new List<List<VisualLineElement>>();
		bool redrawPending;

		internal TextView(TextEditor editor)
		{
			this.editor = editor;
			this.lineTransformers.CollectionChanged += delegate { this.Redraw(); };
		}

		public IList<DocumentColorizingTransformer> LineTransformers
		{
			get { return this.lineTransformers; }
		}

		/// <summary>The elements made by the transformers in the last pass, one list per line.</summary>
		internal IList<List<VisualLineElement>> VisualLines
		{
			get { return this.visualLines; }
		}

		/// <summary>
		/// Schedules one colouring pass; changes that come in before it runs (each typed key) share it.
		/// </summary>
		internal void Redraw()
		{
			if (this.redrawPending)
				return;
			this.redrawPending = true;
			this.editor.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(this.Colorize));
		}

		void Colorize()
		{
			this.redrawPending = false;
			var lines = new List<List<VisualLineElement>>();
			if (this.lineTransformers.Count > 0) {
				var context = new RunConstructionContext(new TextDocument(this.editor.Text));
				var defaults = new VisualLineElementTextRunProperties(
					new Typeface(this.editor.FontFamily, this.editor.FontStyle, this.editor.FontWeight, this.editor.FontStretch),
					this.editor.Foreground);
				foreach (DocumentLine line in context.Document.Lines) {
					var elements = new List<VisualLineElement>();
					foreach (DocumentColorizingTransformer transformer in this.lineTransformers)
						transformer.Colorize(context, line, defaults, elements);
					lines.Add(elements);
				}
			}
			this.visualLines = lines;
		}

		sealed class RunConstructionContext : ITextRunConstructionContext
		{
			readonly TextDocument document;

			public RunConstructionContext(TextDocument document)
			{
				this.document = document;
			}

			public TextDocument Document
			{
				get { return this.document; }
			}
		}
	}

	public interface ITextRunConstructionContext
	{
		TextDocument Document { get; }
	}

	public abstract class DocumentColorizingTransformer
	{
		DocumentLine currentLine;
		VisualLineElementTextRunProperties defaults;
		List<VisualLineElement> elements;

		/// <summary>The context of the line being coloured; set only while ColorizeLine runs.</summary>
		protected ITextRunConstructionContext CurrentContext { get; private set; }

		protected abstract void ColorizeLine(DocumentLine line);

		internal void Colorize(ITextRunConstructionContext context, DocumentLine line, VisualLineElementTextRunProperties defaults, List<VisualLineElement> elements)
		{
			this.CurrentContext = context;
			this.currentLine = line;
			this.defaults = defaults;
			this.elements = elements;
			try {
				this.ColorizeLine(line);
			} finally {
				this.CurrentContext = null;
				this.currentLine = null;
				this.elements = null;
			}
		}

		/// <summary>
		/// Makes an element for the document offsets startOffset (inclusive) to endOffset (exclusive)
		/// of the current line and lets action set its look. A range outside the line throws.
		/// </summary>
		protected void ChangeLinePart(int startOffset, int endOffset, Action<VisualLineElement> action)
		{
			if (startOffset < this.currentLine.Offset || startOffset > endOffset)
				throw new ArgumentOutOfRangeException("startOffset");
			if (endOffset > this.currentLine.EndOffset)
				throw new ArgumentOutOfRangeException("endOffset");
			var element = new VisualLineElement(startOffset, endOffset - startOffset, this.defaults.Clone());
			action(element);
			this.elements.Add(element);
		}
	}

	public class VisualLineElement
	{
		readonly VisualLineElementTextRunProperties textRunProperties;

		internal VisualLineElement(int offset, int length, VisualLineElementTextRunProperties textRunProperties)
		{
			this.Offset = offset;
			this.Length = length;
			this.textRunProperties = textRunProperties;
		}

		internal int Offset { get; private set; }

		internal int Length { get; private set; }

		public VisualLineElementTextRunProperties TextRunProperties
		{
			get { return this.textRunProperties; }
		}
	}

	public class VisualLineElementTextRunProperties
	{
		Typeface typeface;
		Brush foregroundBrush;

		internal VisualLineElementTextRunProperties(Typeface typeface, Brush foregroundBrush)
		{
			this.typeface = typeface;
			this.foregroundBrush = foregroundBrush;
		}

		public Typeface Typeface
		{
			get { return this.typeface; }
		}

		internal Brush ForegroundBrush
		{
			get { return this.foregroundBrush; }
		}

		public void SetTypeface(Typeface newValue)
		{
			this.typeface = newValue;
		}

		public void SetForegroundBrush(Brush newValue)
		{
			this.foregroundBrush = newValue;
		}

		internal VisualLineElementTextRunProperties Clone()
		{
			return new VisualLineElementTextRunProperties(this.typeface, this.foregroundBrush);
		}
	}
}
