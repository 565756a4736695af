namespace Geometry
{
    public partial class D3DIndexBufferFactory
    {
        internal static void AddLostFocusHandler(System.Windows.Forms.Control control, System.EventHandler handler, int key1, int key2)
        {
            control.LostFocus += handler;
        }
    }
}
