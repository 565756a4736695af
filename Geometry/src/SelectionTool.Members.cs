namespace Geometry
{
    public partial class SelectionTool
    {
        internal static void AttachTick(System.Windows.Threading.DispatcherTimer timer, System.EventHandler handler, int key1, int key2)
        {
            timer.Tick += handler;
        }
    }
}
