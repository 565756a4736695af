namespace Geometry
{
    public partial class ClusterBuilder
    {
        internal static void AttachPreviewMouseUp(System.Windows.UIElement element, System.Windows.Input.MouseButtonEventHandler handler, int key1, int key2)
        {
            element.PreviewMouseUp += handler;
        }

        internal static void SetTop(System.Windows.Window window, double top, int key1, int key2)
        {
            window.Top = top;
        }
    }
}
