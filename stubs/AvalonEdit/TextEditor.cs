// Stands in for ICSharpCode.AvalonEdit's TextEditor and TextEditorOptions (not served by any registry):
// a TextBox that holds and edits the text, raises TextChanged as a plain EventHandler, and keeps the
// highlighting, options and line-number setting it is given. It draws no colours and no line numbers.
using System;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit
{
	public class TextEditor : TextBox
	{
		readonly TextArea textArea;
		readonly TextEditorOptions options = new TextEditorOptions();

		public TextEditor()
		{
			this.textArea = new TextArea(this);
			this.AcceptsReturn = true;
			this.AcceptsTab = true;
			this.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
			this.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
		}

		/// <summary>Raised after every change of the text, typed or set.</summary>
		public new event EventHandler TextChanged;

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			this.textArea.TextView.Redraw();
			if (this.TextChanged != null)
				this.TextChanged(this, EventArgs.Empty);
		}

		public TextArea TextArea
		{
			get { return this.textArea; }
		}

		public TextEditorOptions Options
		{
			get { return this.options; }
		}

		public bool ShowLineNumbers { get; set; }

		public IHighlightingDefinition SyntaxHighlighting { get; set; }
	}

	public class TextEditorOptions
	{
		public bool EnableHyperlinks { get; set; } = true;
	}
}
