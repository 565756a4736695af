namespace Geometry
{
    public partial class PathBuilder2
    {
        internal static bool PointsEqual(System.Windows.Media.Media3D.Point3D first, System.Windows.Media.Media3D.Point3D second, int key1, int key2)
        {
            return first == second;
        }

        internal static System.Windows.Visibility GetVisibility(System.Windows.UIElement element, int key1, int key2)
        {
            return element.Visibility;
        }
    }
}
