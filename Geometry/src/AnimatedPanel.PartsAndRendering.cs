/*
 * Keeps a 3D shape in step with a set of attached drawing items and the groups that own them, then
 * sizes its mesh layers and builds geometry from the collected face groups. Attaching an item
 * subscribes to its Changed event and, once per owning group, to that group's removal, replacement
 * and sort notifications. The removal handlers drop items, rebuild the face-group list through
 * CollectBounds, delete the shape when no items remain, and rebuild slices. RecalculateBounds
 * derives origin and sizes from the union of face-group bounds, SyncLayers copies them into each
 * layer, and RenderFrame builds a toolpath or contours under a lock.
 */
namespace Geometry
{
	public partial class AnimatedPanel : Shape3D
	{
		private void AttachAllNodes()
		{
			foreach (DrawingItem node in this.attachedNodes)
			{
				this.AttachNode(node);
			}
		}

		/// <summary>
		/// Unsubscribes the three group handlers from every tracked group and empties markers, so a
		/// later AttachNode call registers each group afresh.
		/// </summary>
		private void AttachAllParts()
		{
			foreach (ShapeGroup2 group in this.markers)
			{
				group.RemoveItemRemovingHandler(new ChangeHandler(this.OnNodeRemoved));
				group.RemoveItemReplacedHandler(new ChangeHandler(this.OnNodeSelected));
				group.RemoveItemSortedHandler(new ChangeHandler(this.OnPartsRemoved));
			}
			this.markers.Clear();
		}

		/// <summary>
		/// Checking markers first means several items sharing one layer register the group handlers
		/// only once. An item whose Layer is null keeps just its Changed subscription.
		/// </summary>
		private void AttachNode(DrawingItem node)
		{
			node.Changed += new System.EventHandler(this.OnNodeUpdated);
			if (node == null || node.Layer == null)
			{
				return;
			}
			if (this.markers.Contains(node.Layer))
			{
				return;
			}
			ShapeGroup2 group = node.Layer;
			this.markers.Add(group);
			group.AddItemRemovingHandler(new ChangeHandler(this.OnNodeRemoved));
			group.AddItemReplacedHandler(new ChangeHandler(this.OnNodeSelected));
			group.AddItemSortedHandler(new ChangeHandler(this.OnPartsRemoved));
		}

		private void OnNodeRemoved(object sender, ArcEventArgs e)
		{
			// Items that are not attached are ignored.
			if (this.attachedNodes.Contains(e.GetElement()))
			{
				e.GetElement().Changed -= new System.EventHandler(this.OnNodeUpdated);
				this.attachedNodes.Remove(e.GetElement());
				// The list is cleared and rebuilt from the remaining items' inputs, so a face
				// group still reachable from any remaining item stays in it.
				this.colorSources.Clear();
				foreach (DrawingItem node in this.attachedNodes)
				{
					this.CollectBounds(node.GetInputs());
				}
				// With no items left the shape removes itself from the canvas, and BuildSlices
				// still runs afterwards.
				if (this.attachedNodes.Count == 0)
				{
					base.GetCanvas().DeleteShape(this);
				}
				this.BuildSlices();
			}
		}

		private void OnNodeSelected(object sender, ArcEventArgs e)
		{
			if (e.GetElement() != null)
			{
				this.attachedNodes.Contains(e.GetElement());
			}
		}

		/// <summary>
		/// Removes every attached item in the batch first and rebuilds only once. For example, with
		/// three elements of which two are attached, both are unsubscribed and removed, followed by
		/// a single rebuild.
		/// </summary>
		private void OnPartsRemoved(object sender, ArcEventArgs e)
		{
			if (e.GetElements() != null)
			{
				bool removedAny = false;
				foreach (DrawingItem item in e.GetElements())
				{
					if (this.attachedNodes.Contains(item))
					{
						item.Changed -= new System.EventHandler(this.OnNodeUpdated);
						this.attachedNodes.Remove(item);
						removedAny = true;
					}
				}
				if (removedAny)
				{
					this.colorSources.Clear();
					foreach (DrawingItem node in this.attachedNodes)
					{
						this.CollectBounds(node.GetInputs());
					}
					if (this.attachedNodes.Count == 0)
					{
						base.GetCanvas().DeleteShape(this);
					}
					this.BuildSlices();
				}
			}
		}

		/// <summary>
		/// Any change on an attached item triggers a full slice rebuild.
		/// </summary>
		private void OnNodeUpdated(object sender, System.EventArgs e)
		{
			this.BuildSlices();
		}

		/// <summary>
		/// Stacks the layers along Z: each one is generated at the running height, which then grows
		/// by its SizeZ. With sizes 2 and 3, the layers sit at Z 0 and Z 2.
		/// </summary>
		public override void PositionLayers()
		{
			if (this.isVisible)
			{
				if (this.isBuilt)
				{
					double layerZ = 0.0;
					foreach (GridMesher item in this.layers)
					{
						item.Generate(0.0, 0.0, layerZ);
						layerZ += item.SizeZ();
					}
				}
			}
		}

		/// <summary>
		/// Creates the list lazily and skips groups already present, so repeated inputs are stored
		/// once. Even an empty input still recalculates bounds with an origin reset and marks the
		/// shape dirty.
		/// </summary>
		public void CollectBounds(System.Collections.Generic.List<FaceGroup> faces)
		{
			if (this.colorSources == null)
			{
				this.colorSources = new System.Collections.Generic.List<FaceGroup>();
			}
			foreach (FaceGroup item in faces)
			{
				if (!this.colorSources.Contains(item))
				{
					this.colorSources.Add(item);
				}
			}
			this.RecalculateBounds(true);
			this.isDirty = true;
		}

		/// <summary>
		/// Only positive sizes overwrite the stored values. For example, a rect with SizeZ 0 leaves
		/// extent unchanged.
		/// </summary>
		public override void UpdateBoundsFromRect(System.Windows.Media.Media3D.Rect3D rect)
		{
			if (RouteGenerator.ReadSizeX(ref rect, 620, 520) > 0.0)
			{
				ChartSeries3D.SetAxis(ref this.origin, SceneLayer2.GetRectX(ref rect, 583, 579), 907, 947);
			}
			if (SubmitEventArgs.GetRectHeight(ref rect, 12, 105) > 0.0)
			{
				ChartSeries3D.SetAxis(ref this.origin, Win32Api.Gdi.Ⴃ(ref rect, 218, 177), 305, 264);
			}
			if (Win32Api.Gdi.Ⴃ(ref rect, 498, 414) > 0.0)
			{
				GradientSeries.SetPointZ(ref this.origin, BinaryHelpers.GetRect3DZ(ref rect, 58, 119), 598, 552);
			}
			if (RouteGenerator.ReadSizeX(ref rect, 452, 416) > 0.0)
			{
				this.maximum = rect.SizeX;
			}
			if (rect.SizeY > 0.0)
			{
				this.offsetY = rect.SizeY;
			}
			if (rect.SizeZ > 0.0)
			{
				this.extent = rect.SizeZ;
			}
			this.hasChanged = true;
			this.isDirty = true;
			this.Refresh4();
		}

		protected override void ApplyUnitSettings()
		{
			// Refreshes the cutter first so the settings below see the current tool.
			this.UpdateToolState();
			// Elevation is replaced unless loading has already supplied a nonzero value, with 0.1
			// for millimetres and 0.004 otherwise passed as the second argument.
			if (!this.isLoading || this.elevation == 0.0)
			{
				if (this.canvas.GetMachine().GetLengthUnit() == TORVITRO.GraphicsUnit.Millimeter)
				{
					this.elevation = SettingsStore2.FieldAccessor.GetNumber(StringDecoder.ResolveString(1017064497), 0.1);
				}
				else
				{
					this.elevation = SettingsStore2.FieldAccessor.GetNumber(StringDecoder.DecodeString2(1906432754), 0.004);
				}
				this.alignment2 = Alignment.Raised;
			}
			base.ApplyUnitSettings();
		}

		protected override void ReloadModel()
		{
			this.StopAnimation();
		}

		protected override void RenderFrame()
		{
			// A pending value in all is consumed instead of rendering: it is cleared, hasChanged
			// is reset and the animation stops.
			if (this.all != null)
			{
				this.all = null;
				this.hasChanged = false;
				this.StopAnimation();
				return;
			}
			object[] startLogArgs = new object[1];
			startLogArgs[0] = SplineShape.SelectString(StringDecoder.DecodeString3(1540053408), this.name, StringDecoder.DecodeString(540082148), 891, 768);
			Logger2.WriteLog(startLogArgs);
			System.DateTime startTime = CrossMarker.CurrentTime(465, 405);
			this.canvas.GetProjectDocument().StartProgress(this.name);
			// Processes queued events until the pause ends.
			while (this.isPaused)
			{
				ThreadHelper.ProcessQueuedEvents();
			}
			if (this.canvas != null)
			{
				this.canvas.GetProjectDocument().ClearProgressText();
			}
			// The monitor is exited only when the flag reports that the lock was taken.
			bool lockTaken = false;
			try
			{
				DrawingGroup.EnterLock(this, ref lockTaken, 441, 392);
				this.SyncLayers();
				if (this.isBuilt && this.colorSources.Count > 0 && this.theme != null)
				{
					// Ball cutters and the enum's default value go to GenerateToolpath, and every
					// other type goes to BuildContours. This happens only when the shape is built,
					// has face groups and has a cutter.
					if (this.theme.GetShapeType() == TORVITRO.Cam.MillType.Ball || this.theme.GetShapeType() == default(TORVITRO.Cam.MillType))
					{
						this.GenerateToolpath();
					}
					else
					{
						this.BuildContours();
					}
				}
			}
			finally
			{
				if (lockTaken)
				{
					FileInfoHelper.ExitMonitor(this, 860, 885);
				}
			}
			// Measures the time since startTime and logs it built from its components, then closes
			// the progress started above.
			System.TimeSpan timeSpan = PathHelper.ElapsedSince(CrossMarker.CurrentTime(689, 757), startTime, 491, 445);
			object[] elapsedLogArgs = new object[1];
			int num = 0;
			object[] elapsedParts = new object[8];
			elapsedParts[0] = StringDecoder.DecodeString6(224054110);
			elapsedParts[1] = SecondSampleEntries.GetTimeComponent(ref timeSpan, 1013, 948);
			elapsedParts[2] = StringDecoder.DecryptString(1890623501);
			elapsedParts[3] = ImageAsset.GetMinutes(ref timeSpan, 398, 427);
			elapsedParts[4] = StringDecoder.DecodeString6(224054222);
			elapsedParts[5] = timeSpan.Seconds;
			elapsedParts[6] = StringDecoder.DecryptString(1890623501);
			elapsedParts[7] = timeSpan.Milliseconds;
			elapsedLogArgs[num] = string.Concat(elapsedParts);
			Logger2.WriteLog(elapsedLogArgs);
			this.canvas.GetProjectDocument().EndProgress();
		}

		/// <summary>
		/// Seeds the bounds with the first group and expands them by each later group. A null or
		/// empty list changes nothing and skips Refresh4.
		/// </summary>
		private void RecalculateBounds(bool resetOrigin)
		{
			if (this.colorSources != null && this.colorSources.Count > 0)
			{
				this.bounds = this.colorSources[0].GetBounds3D();
				for (int sourceIndex = 1; sourceIndex < this.colorSources.Count; sourceIndex++)
				{
					DrillToolpath2.ExpandBounds(ref this.bounds, this.colorSources[sourceIndex].GetBounds3D(), 57, 36);
				}
				if (resetOrigin && !this.isLoading)
				{
					// Only when the caller asks and the stock is not pinned by isLoading does the origin
					// snap to the bounds' min corner, and the sizes follow from the same union.
					this.origin = new System.Windows.Media.Media3D.Point3D(SceneLayer2.GetRectX(ref this.bounds, 32, 36), Win32Api.Gdi.Ⴃ(ref this.bounds, 151, 252), BinaryHelpers.GetRect3DZ(ref this.bounds, 229, 168));
					this.maximum = RouteGenerator.ReadSizeX(ref this.bounds, 122, 30);
					this.offsetY = SubmitEventArgs.GetRectHeight(ref this.bounds, 737, 644);
					this.extent = Win32Api.Gdi.Ⴃ(ref this.bounds, 689, 733);
					// Half of the smaller horizontal size. For example, 100 by 60 gives 30.
					this.halfExtent = System.Math.Min(this.maximum, this.offsetY) / 2.0;
					this.baseLevel = this.bounds.Z;
				}
				this.Refresh4();
			}
		}

		private void SyncLayers()
		{
			if (this.colorSources == null)
			{
				return;
			}
			// Set before the loop, so the shape counts as built even when it has no layers.
			this.isBuilt = true;
			foreach (GridMesher layer in this.layers)
			{
				layer.OriginX(CurvePath.ExtractX(ref this.origin, 686, 715));
				layer.OriginY(ImageLibrary.GetY(ref this.origin, 108, 59));
				layer.OriginZ(PrintSettings.GetPointZ(ref this.origin, 670, 685));
				layer.SizeX(this.maximum);
				layer.SizeY(this.offsetY);
				layer.SizeZ(this.extent);
				this.depth2 = this.extent;
				if (this.theme != null)
				{
					// Offsets by half the cutter tolerance. For example, a tolerance of 6 gives 0,
					// -3 or +3 for Center, Inside or Outside.
					switch (this.alignment)
					{
					case Alignment2.Center:
						this.lineWidth = 0.0;
						break;
					case Alignment2.Inside:
						this.lineWidth = -this.theme.GetTolerance() / 2.0;
						break;
					case Alignment2.Outside:
						this.lineWidth = this.theme.GetTolerance() / 2.0;
						break;
					}
				}
				layer.IsClosed(true);
			}
		}

		public override void UpdateToolState()
		{
			if (this.canvas != null)
			{
				// Swaps in the catalog tool only when it differs from the current one.
				CamOperation operation = ItemCollection2.Instance.ToolAt(this.canvas.GetCatalogIndex());
				if (this.theme != operation)
				{
					this.theme = (MillCutter)operation;
					double quarterTolerance = this.theme.GetTolerance() * 0.25;
					// hasChanged becomes true only when the quarter tolerance moves. For example,
					// a tolerance of 2 gives 0.5.
					this.hasChanged = (quarterTolerance != this.minimum);
					this.minimum = quarterTolerance;
					// isClosed is cleared for an enabled conical cutter or a disabled drill, and
					// otherwise left as it is.
					if (this.theme.GetExtraSize() == CutterShape.Conical && this.theme.GetEnabled())
					{
						this.isClosed = false;
					}
					else if (this.theme.GetExtraSize() == CutterShape.Drill && !this.theme.GetEnabled())
					{
						this.isClosed = false;
					}
				}
			}
		}
	}
}
