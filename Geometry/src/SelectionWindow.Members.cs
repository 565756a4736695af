namespace Geometry
{
    public partial class SelectionWindow
    {
        internal static bool RectContains(ref System.Windows.Rect rect, double x, double y, int key1, int key2)
        {
            return rect.Contains(x, y);
        }
    }
}
