namespace Geometry
{
    public partial class ConicSegment
    {
        internal static void SetVisibility(System.Windows.UIElement element, System.Windows.Visibility visibility, int key1, int key2)
        {
            element.Visibility = visibility;
        }
    }
}
