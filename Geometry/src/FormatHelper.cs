namespace Geometry
{
    public static class FormatHelper
    {
        /// <summary>
        /// The number in the given format. key1 and key2 are ignored, as in the other moved
        /// helpers.
        /// </summary>
        internal static string FormatInt32(ref int value, string format, int key1, int key2)
        {
            return value.ToString(format);
        }

        internal static string FormatNumber(ref int value, string format, int key1, int key2)
        {
            return value.ToString(format);
        }

        /// <summary>
        /// The background a traced picture is drawn on.
        /// </summary>
        internal static System.Drawing.Color FillColor(int key1, int key2)
        {
            return System.Drawing.Color.White;
        }

        internal static ICSharpCode.AvalonEdit.Highlighting.IHighlightingDefinition GetHighlightingDefinition(ICSharpCode.AvalonEdit.Highlighting.HighlightingManager manager, string name, int key1, int key2)
        {
            return manager.GetDefinition(name);
        }
    }
}
