// Stands in for ICSharpCode.AvalonEdit.Editing.TextArea (not served by any registry): the editing area
// of a TextEditor, here only the holder of its TextView.
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
	public class TextArea
	{
		readonly TextView textView;

		internal TextArea(TextEditor editor)
		{
			this.textView = new TextView(editor);
		}

		public TextView TextView
		{
			get { return this.textView; }
		}
	}
}
