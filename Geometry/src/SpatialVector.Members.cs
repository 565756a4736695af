namespace Geometry
{
    public partial class SpatialVector
    {
        internal static void ApplyDock(System.Windows.Forms.Control control, System.Windows.Forms.DockStyle dock, int key1, int key2)
        {
            control.Dock = dock;
        }
    }
}
