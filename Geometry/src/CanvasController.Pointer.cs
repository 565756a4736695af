namespace Geometry
{
	public partial class CanvasController
	{
		/// <summary>
		/// The selection is being dragged: the pointer has moved more than one world unit since
		/// the press (see DragSelection).
		/// </summary>
		public bool IsMoving()
		{
			return this.isChanged;
		}

		/// <summary>
		/// The last hit test found a shape under the pointer.
		/// </summary>
		public bool IsOverShape()
		{
			return this.dragNode != null;
		}

		/// <summary>
		/// The shape under the pointer lies in a locked group, so it cannot be picked or dragged.
		/// </summary>
		public bool IsShapeLocked()
		{
			return this.dragNode.Renderer().GetIsLocked();
		}

		/// <summary>
		/// The main window's A key: what the canvas's own A key does (ProcessPendingCommands).
		/// </summary>
		public void OnKeyA()
		{
			this.ProcessPendingCommands();
		}

		/// <summary>
		/// The main window's M key: what the canvas's own M key does (RunWorkflow).
		/// </summary>
		public void OnKeyM()
		{
			this.RunWorkflow();
		}
	}
}
