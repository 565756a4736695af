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

		/// <summary>
		/// The document becomes the active tool, and its edit requests reach the window through
		/// OnRequestRaised; it is told this canvas as its view. InitializeScene binds it to the
		/// render target.
		/// </summary>
		private void AttachSource(ClusterBuilder source)
		{
			if (this.ActiveTool != null)
			{
				this.ActiveTool.RemoveEditRequested(new ActionHandler(this.OnRequestRaised));
			}
			this.ActiveTool = source;
			if (source != null)
			{
				source.AddEditRequested(new ActionHandler(this.OnRequestRaised));
				source.SetCanvasView(this);
			}
		}

		/// <summary>
		/// The operations become the data source; InitializeScene binds them to the selection target.
		/// </summary>
		private void AttachTarget(OperationSet target)
		{
			this.DataSource = target;
		}

		internal static byte[] ReadBlock(System.IO.BinaryReader reader, int count, int key1, int key2)
		{
			return reader.ReadBytes(count);
		}

		// The command modes the panel buttons start (and that a finished or empty step starts
		// again): like CommitDrawing, each clears the tool's selection and sets the mode.
		public void ReportFirstFault()
		{
			this.ActiveTool.ClearSelection();
			this.CurrentViewMode = ViewState.Draw;
		}

		public void ReportSecondFault()
		{
			this.ActiveTool.ClearSelection();
			this.CurrentViewMode = ViewState.DrawContinuous;
		}

		public void ShowLoadError()
		{
			this.ActiveTool.ClearSelection();
			this.CurrentViewMode = ViewState.Load;
		}

		public void ShowSaveError()
		{
			this.ActiveTool.ClearSelection();
			this.CurrentViewMode = ViewState.Save;
		}

		public void ShowExportError()
		{
			this.ActiveTool.ClearSelection();
			this.CurrentViewMode = ViewState.Export;
		}

		/// <summary>
		/// The M key: HandleStateChange's twin that commits the pending operation with its kind
		/// disabled (OperationSet.GetSelection), as CanvasController's RunWorkflow does with
		/// GetDirty beside ProcessPendingCommands. Points found are shown in the wireframe layer;
		/// none enter the mode again.
		/// </summary>
		public void ExecutePipeline()
		{
			this.HandleStateChange(() => this.DataSource.GetSelection());
		}
	}
}
