namespace Geometry
{
    public partial class FaceEditorWindow
    {
        internal static double GetWidth(System.Windows.FrameworkElement element, int key1, int key2)
        {
            return element.Width;
        }
    }
}
