namespace Geometry
{
    public partial class ItemSection
    {
        /// <summary>
        /// A helper the obfuscator moved into this class; the two trailing ints are ignored.
        /// </summary>
        internal static void ClearItems(System.Windows.Controls.ItemCollection items, int key1, int key2)
        {
            items.Clear();
        }
    }
}
