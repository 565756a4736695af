namespace Geometry
{
    public partial class PathGeometry
    {
        internal static double SquareRoot(double value, int key1, int key2)
        {
            return System.Math.Sqrt(value);
        }

        internal static int AddChildElement(System.Windows.Controls.UIElementCollection children, System.Windows.UIElement element, int key1, int key2)
        {
            return children.Add(element);
        }
    }
}
