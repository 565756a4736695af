namespace Geometry
{
    public partial class NodeComparer
    {
        internal static double GetRectX(ref System.Windows.Rect rect, int key1, int key2)
        {
            return rect.X;
        }
    }
}
