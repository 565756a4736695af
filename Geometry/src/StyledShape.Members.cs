namespace Geometry
{
    public partial class StyledShape
    {
        internal static System.Windows.Media.Color PickColor(int key1, int key2)
        {
            return System.Windows.Media.Colors.Red;
        }
    }
}
