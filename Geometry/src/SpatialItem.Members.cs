namespace Geometry
{
    public partial class SpatialItem
    {
        internal static System.Windows.Media.Color GetDefaultColor(int key1, int key2)
        {
            return System.Windows.Media.Colors.Black;
        }
    }
}
