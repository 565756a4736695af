using System.Windows.Controls.Primitives;

namespace Geometry
{
    public static class ItemSelector
    {
        internal static void SetSelectedIndex(Selector selector, int index, int key1, int key2)
        {
            selector.SelectedIndex = index;
        }

        internal static string GetHeader(TORVITRO.Script.PythonScript script, int key1, int key2)
        {
            return script.Header;
        }
    }
}
