namespace Geometry
{
    public partial class SelectionDialog
    {
        internal static System.IO.Stream OpenRequestStream(System.Net.WebRequest request, int key1, int key2)
        {
            return request.GetRequestStream();
        }

        internal static void SetEditorText(ICSharpCode.AvalonEdit.TextEditor editor, string text, int key1, int key2)
        {
            editor.Text = text;
        }
    }
}
