namespace Geometry
{
    /// <summary>
    /// A label row of the property view: its value is shown as read-only text. GetLength is a
    /// helper moved here; its two trailing ints are ignored.
    /// </summary>
    public class SuggestionBox : TrackTextEditor
    {
        public SuggestionBox(TrackView trackView) : base(trackView)
        {
        }

        internal static int GetLength(string text, int key1, int key2)
        {
            return text.Length;
        }
    }
}
