namespace Geometry
{
	public partial class SelectionCanvas
	{
		// The host (D3DFontHost.Attach) raises these: OnInitialized every frame (the drawing pass),
		// OnUpdated once the device is made, OnClosed before a device reset (default-pool resources
		// go) and OnResized after it (the canvas binds to the new targets).
		void IEditable.OnInitialized(object sender, System.EventArgs e)
		{
			this.OnDetach(sender, e);
		}

		void IEditable.OnUpdated(object sender, System.EventArgs e)
		{
			this.OnReset(sender, e);
		}

		void IEditable.OnClosed(object sender, System.EventArgs e)
		{
			this.OnRefreshRequested(sender, e);
		}

		void IEditable.OnResized(object sender, System.EventArgs e)
		{
			this.OnUpdateRequested(sender, e);
		}

		internal static byte[] ReadBlock(System.IO.BinaryReader reader, int count, int key1, int key2)
		{
			return reader.ReadBytes(count);
		}
	}
}
