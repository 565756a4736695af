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
			System.Collections.Generic.List<System.Windows.Media.Media3D.Point3D> list = null;
			Diagnostics2.BeginScope();
			switch (this.CurrentViewMode)
			{
				case ViewState.Select:
					Diagnostics2.BeginScope();
					this.DataSource.RebuildFrom(this.ActiveTool);
					// The result is read here but not used. After a rebuild the canvas always
					// returns to select mode.
					this.DataSource.GetSelection();
					Diagnostics2.EndScope();
					this.SwitchToSelectMode();
					break;
				case ViewState.Insertion:
					Diagnostics2.BeginScope();
					this.DataSource.ApplyDrilling(this.ActiveTool);
					// A null list and an empty list are treated alike, as "no result".
					list = this.DataSource.GetSelection();
					Diagnostics2.EndScope();
					if (list != null && list.Count > 0)
					{
						this.WireframeLayer.UpdatePoints(list, true);
						this.RequestLabel(Localizer.Creator.Localize(StringDecoder.DecodeString6(224053879)));
					}
					else
					{
						this.BeginInsertion();
					}
					break;
				case ViewState.Rotation:
					Diagnostics2.BeginScope();
					this.DataSource.ApplyAndEnable(this.ActiveTool);
					list = this.DataSource.GetSelection();
					Diagnostics2.EndScope();
					if (list != null && list.Count > 0)
					{
						this.WireframeLayer.UpdatePoints(list, true);
						this.RequestLabel(Localizer.Creator.Localize(StringDecoder.DecodeString(540081733)));
					}
					else
					{
						this.BeginRotation();
					}
					break;
				case ViewState.Scaling:
					Diagnostics2.BeginScope();
					this.DataSource.ApplyAndDisable(this.ActiveTool);
					list = this.DataSource.GetSelection();
					Diagnostics2.EndScope();
					if (list != null && list.Count > 0)
					{
						this.WireframeLayer.UpdatePoints(list, true);
						this.RequestLabel(Localizer.Creator.Localize(StringDecoder.DecodeString4(1467999110)));
					}
					else
					{
						this.BeginScaling();
					}
					break;
				case ViewState.Translation:
					Diagnostics2.BeginScope();
					this.DataSource.ApplyMilling(this.ActiveTool);
					list = this.DataSource.GetSelection();
					Diagnostics2.EndScope();
					if (list != null && list.Count > 0)
					{
						this.WireframeLayer.UpdatePoints(list, true);
						this.RequestLabel(Localizer.Creator.Localize(StringDecoder.DecodeString5(1434660805)));
					}
					else
					{
						this.BeginTranslation();
					}
					break;
				case ViewState.Extrusion:
					Diagnostics2.BeginScope();
					this.DataSource.ApplyPeck(this.ActiveTool);
					list = this.DataSource.GetSelection();
					Diagnostics2.EndScope();
					if (list != null && list.Count > 0)
					{
						this.WireframeLayer.UpdatePoints(list, true);
						this.RequestLabel(Localizer.Creator.Localize(StringDecoder.DecodeString2(1906432797)));
					}
					else
					{
						this.BeginExtrusion();
					}
					break;
				case ViewState.Deletion:
					Diagnostics2.BeginScope();
					this.DataSource.ApplyPart(this.ActiveTool);
					list = this.DataSource.GetSelection();
					Diagnostics2.EndScope();
					if (list != null && list.Count > 0)
					{
						this.WireframeLayer.UpdatePoints(list, true);
						this.RequestLabel(Localizer.Creator.Localize(StringDecoder.DecryptString2(687115422)));
					}
					else
					{
						this.BeginDeletion();
					}
					break;
				// The file modes take their points from the tool instead of DataSource. An empty
				// result shows an error instead of entering a mode.
				case ViewState.Load:
					Diagnostics2.BeginScope();
					this.ActiveTool.OpenPrimaryDialog();
					list = this.ActiveTool.BuildPointList();
					Diagnostics2.EndScope();
					if (list != null && list.Count > 0)
					{
						this.WireframeLayer.UpdatePoints(list, true);
						this.RequestLabel(Localizer.Creator.Localize(StringDecoder.DecryptString2(687115422)));
					}
					else
					{
						this.ShowLoadError();
					}
					break;
				case ViewState.Save:
					Diagnostics2.BeginScope();
					this.ActiveTool.OpenSecondaryDialog();
					list = this.ActiveTool.BuildPointList();
					Diagnostics2.EndScope();
					if (list != null && list.Count > 0)
					{
						this.WireframeLayer.UpdatePoints(list, true);
						this.RequestLabel(Localizer.Creator.Localize(StringDecoder.DecodeString6(224053879)));
					}
					else
					{
						this.ShowSaveError();
					}
					break;
				case ViewState.Export:
					Diagnostics2.BeginScope();
					this.ActiveTool.OpenTertiaryDialog();
					list = this.ActiveTool.BuildPointList();
					Diagnostics2.EndScope();
					if (list != null && list.Count > 0)
					{
						this.WireframeLayer.UpdatePoints(list, true);
						this.RequestLabel(Localizer.Creator.Localize(StringDecoder.Decrypt(957506545)));
					}
					else
					{
						this.ShowExportError();
					}
					break;
			}
			Diagnostics2.EndScope();
		}
	}
}
