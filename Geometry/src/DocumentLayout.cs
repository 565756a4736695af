/*
 * Turns a set of selected path nodes into pocket toolpaths and draws them. Selected nodes are
 * collected in items, split into item groups, and either converted straight to preview polylines
 * or passed to an OrthogonalRouter, which yields main and finish passes. Those passes become the
 * paths, and every path gets a mesh and a direction arrow in the shared BufferManager. Layer
 * events feed back into items and the groups, and can remove this element once nothing is left.
 * Settings are exposed as indexed properties and saved and loaded as named binary entries.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Geometry
{
	public class DocumentLayout : ShapeElement, IChartContainer
	{
		/// <summary>
		/// Maps saved entry keys to the case numbers used by ReadState. It is built on the first
		/// keyed read and shared by all instances.
		/// </summary>
		private static Dictionary<string, int> stateKeys;

		/// <summary>
		/// Selected source nodes with no duplicates, because AddItem checks Contains first.
		/// WriteState saves them by z-order.
		/// </summary>
		private List<PathNode> items;
		/// <summary>
		/// Items split into connected groups by BuildItemGroups. Layer handlers find nodes here by
		/// z-order and remove them.
		/// </summary>
		private List<List<PathNode>> itemGroups;
		/// <summary>
		/// Current toolpaths: preview polylines from LoadSources, the routed result from
		/// ComputePaths, or entries read from file. RenderSegments turns each one into a mesh and
		/// an arrow.
		/// </summary>
		private List<Polyline3D> paths;
		/// <summary>
		/// Meshes from RenderSegments and OnPassesAdded. ReleaseBuffers returns them to buffers
		/// before they are rebuilt.
		/// </summary>
		private List<BufferSlice> meshes;
		private List<ArrowShape> arrows;
		/// <summary>
		/// The router's primary passes, copied by AssignPasses. They go first in ComputePaths'
		/// result and in GenerateHatchLines.
		/// </summary>
		private List<Polygon2> mainPasses;
		/// <summary>
		/// Expanded inner and outer passes. GenerateHatchLines emits them only while allowance is
		/// nonzero.
		/// </summary>
		private List<Polygon2> finishPasses;
		private List<Polygon2> primaryPasses;
		private List<Polygon2> innerPasses;
		private List<Polygon2> outerPasses;
		/// <summary>
		/// Becomes true after the first ComputePaths has seeded toolRadius and stepOver from the
		/// resolved work values.
		/// </summary>
		private bool defaultsCaptured;
		private bool clockwise;
		/// <summary>
		/// Tool radius and step-over the user edits, persisted. workRadius and workStep are the
		/// values actually handed to the router.
		/// </summary>
		private double toolRadius;
		private double stepOver;
		private bool isVisible;
		private bool useToolSettings;
		private bool usePercent;
		private double percent;
		private bool avoidOverlap;
		private bool repeatLayout;
		private bool skipCollisions;
		private bool useAlternate;
		private double workRadius;
		private double workStep;
		private List<Layer3> layers;
		private MillTool tool;
		private OrthogonalRouter router;
		private double allowance;
		private double finishAllowance;

		public override bool IsVisible
		{
			get
			{
				return this.isVisible;
			}
			set
			{
				this.SetIsVisible(value);
			}
		}

		/// <summary>
		/// Reports empty when no source node is selected, whether or not paths exist.
		/// </summary>
		public override bool HasNoSegments()
		{
			return this.items.Count == 0;
		}

		public override List<PathNode> GetSegments()
		{
			return this.items;
		}

		/// <summary>
		/// Counts as closed only when transforms are in use and at least one transform is present.
		/// </summary>
		public override bool IsClosed()
		{
			if (this.useTransforms && this.transforms != null)
			{
				return this.transforms.Count > 0;
			}
			return false;
		}

		public DocumentLayout(BufferManager buffers) : base(buffers)
		{
			this.state = ChartState.Pocket;
			// The direction default comes from the global property bag and is true when the
			// setting is missing. SetProperty or ReadState can override it later.
			this.clockwise = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString2(920047087), true);
			this.itemGroups = new List<List<PathNode>>();
			this.paths = new List<Polyline3D>();
			this.meshes = new List<BufferSlice>();
			this.arrows = new List<ArrowShape>();
			this.isVisible = true;
			this.useToolSettings = true;
			this.usePercent = true;
			this.percent = 100.0;
			this.avoidOverlap = false;
			this.repeatLayout = true;
			this.useAlternate = true;
			this.mainPasses = new List<Polygon2>();
			this.finishPasses = new List<Polygon2>();
			// The display name joins a translated label, a second fixed string and the workbook's
			// next id, so each new layout gets its own suffix.
			this.name = ShapeBody.JoinThree(DocumentManager.Instance.Translate(StringDecoder.DecryptString4(1188681699)), StringDecoder.DecryptString4(1188681579), Workbook.NextId().ToString(), 676, 732);
			this.items = new List<PathNode>();
			this.layers = new List<Layer3>();
			// A transform list exists from the start, so IsClosed and the draw loops only see null
			// if property 10 sets it.
			this.transforms = new MeshTransformList();
		}

		public override void Dispose()
		{
			// Handlers are detached before anything is torn down, so layer events can no longer
			// reach this element during or after disposal.
			this.DetachLayers();
			base.Dispose();
			if (this.paths != null)
			{
				foreach (Polyline3D path in this.paths)
				{
					path.Clear();
				}
				this.paths = null;
			}
			this.ReleaseBuffers();
			this.meshes = null;
			this.arrows = null;
		}

		/// <summary>
		/// Frees GPU meshes and arrows but keeps the lists, so RenderSegments can refill them.
		/// Dispose nulls them afterwards.
		/// </summary>
		private void ReleaseBuffers()
		{
			if (this.meshes != null)
			{
				foreach (BufferSlice slice in this.meshes)
				{
					this.buffers.ReleaseMesh(slice);
				}
				this.meshes.Clear();
			}
			if (this.arrows != null)
			{
				foreach (ArrowShape arrow in this.arrows)
				{
					arrow.Dispose();
				}
				this.arrows.Clear();
			}
		}

		protected override ShapeElement CreateCopy()
		{
			return new DocumentLayout(this.buffers);
		}

		/// <summary>
		/// Preview path: the nodes become polylines directly, with no routing, and are drawn in the
		/// preview color because isPreview is set first.
		/// </summary>
		public override void LoadSources(List<PathNode> sources)
		{
			foreach (PathNode node in sources)
			{
				this.AddItem(node);
			}
			this.isPreview = true;
			// BuildItemGroups does nothing while the element is disabled. itemGroups then stays as
			// before, and nothing is drawn if it is empty.
			this.BuildItemGroups();
			if (this.itemGroups.Count > 0)
			{
				this.paths = this.ToPolylines(this.itemGroups);
				this.RenderSegments();
			}
		}

		public override void Reset()
		{
			this.DetachLayers();
			this.items.Clear();
		}

		/// <summary>
		/// Uses reference equality through Contains, so adding the same node again is a no-op.
		/// ReadState relies on this when it resolves saved ids.
		/// </summary>
		public void AddItem(PathNode node)
		{
			if (this.items.Contains(node))
			{
				return;
			}
			this.items.Add(node);
		}

		private void AttachLayers()
		{
			foreach (List<PathNode> list in this.itemGroups)
			{
				foreach (PathNode node in list)
				{
					this.AttachLayer(node);
				}
			}
		}

		/// <summary>
		/// Removes all three handlers from each layer and forgets them. After this call, edits to
		/// nodes no longer update the groups.
		/// </summary>
		private void DetachLayers()
		{
			foreach (Layer3 layer in this.layers)
			{
				layer.Removed -= new ChangeHandler2(this.OnNodeRemoved);
				layer.Replaced -= new ChangeHandler2(this.OnNodeReplaced);
				layer.Changed -= new ChangeHandler2(this.OnNodesChanged);
			}
			this.layers.Clear();
		}

		/// <summary>
		/// Subscribes once per host layer, however many nodes share it. Nodes with no host layer
		/// are skipped.
		/// </summary>
		private void AttachLayer(PathNode node)
		{
			if (node == null)
			{
				return;
			}
			if (node.GetHostCanvas() == null)
			{
				return;
			}
			if (this.layers.Contains(node.GetHostCanvas()))
			{
				return;
			}
			Layer3 layer = node.GetHostCanvas();
			this.layers.Add(layer);
			layer.Removed += new ChangeHandler2(this.OnNodeRemoved);
			layer.Replaced += new ChangeHandler2(this.OnNodeReplaced);
			layer.Changed += new ChangeHandler2(this.OnNodesChanged);
		}

		/// <summary>
		/// Nodes are matched by z-order, not by reference. If the removed shape was a selected
		/// item, the first remaining node of its group takes its place, so the group stays
		/// reachable from items. With no items left, the element removes itself from its container.
		/// The break only ends the scan of the current group after its list has changed.
		/// </summary>
		private void OnNodeRemoved(object sender, ShapeEventArgs e)
		{
			foreach (List<PathNode> list in this.itemGroups)
			{
				for (int i = 0; i < list.Count; i++)
				{
					PathNode node = list[i];
					if (node.GetZOrder() == e.GetShape().GetZOrder())
					{
						list.Remove(node);
						if (this.items.Contains(e.GetShape()))
						{
							this.items.Remove(e.GetShape());
							if (list.Count > 0 && !this.items.Contains(list[0]))
							{
								this.items.Add(list[0]);
							}
						}
						// Whether the removal marks the element dirty is read from a global
						// setting, which defaults to true.
						this.isDirty = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.ResolveCachedString(1265196806), true);
						if (this.project != null)
						{
							this.project.NotifyChanged(this);
						}
						break;
					}
				}
			}
			if (this.items.Count == 0)
			{
				this.isDirty = false;
				base.GetContainer().RemoveElement(this);
			}
		}

		/// <summary>
		/// Marks the element modified when a replaced shape shares a z-order with any grouped node.
		/// Groups and items are left unchanged.
		/// </summary>
		private void OnNodeReplaced(object sender, ShapeEventArgs e)
		{
			if (e.GetShape() != null)
			{
				foreach (List<PathNode> list in this.itemGroups)
				{
					foreach (PathNode node in list)
					{
						if (node.GetZOrder() == e.GetShape().GetZOrder())
						{
							this.isModified = true;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Does the same as OnNodeRemoved, but for each shape in the event. Every group is checked
		/// against every changed shape, and each match removes at most one node per shape from that
		/// group.
		/// </summary>
		private void OnNodesChanged(object sender, ShapeEventArgs e)
		{
			foreach (List<PathNode> list in this.itemGroups)
			{
				foreach (PathNode shape in e.GetShapes())
				{
					for (int i = 0; i < list.Count; i++)
					{
						PathNode node = list[i];
						if (node.GetZOrder() == shape.GetZOrder())
						{
							list.Remove(node);
							if (this.items.Contains(shape))
							{
								this.items.Remove(shape);
								if (list.Count > 0 && !this.items.Contains(list[0]))
								{
									this.items.Add(list[0]);
								}
							}
							this.isDirty = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString2(417595443), true);
							if (this.project != null)
							{
								this.project.NotifyChanged(this);
							}
							break;
						}
					}
				}
			}
			if (this.items.Count == 0)
			{
				this.isDirty = false;
				base.GetContainer().RemoveElement(this);
			}
		}

		private void SetIsVisible(bool value)
		{
			if (this.isVisible != value)
			{
				this.isVisible = value;
			}
		}

		/// <summary>
		/// Pulls the tool and both allowances from the project before the base defaults run. The
		/// radius is half the tool's safe height, so a height of 6 gives 3.
		/// </summary>
		protected override void ApplyDefaults()
		{
			if (this.project != null)
			{
				this.tool = (MillTool)this.project.GetTool();
				this.toolRadius = this.tool.GetSafeHeight() / 2.0;
				this.allowance = this.project.GetAllowance();
				this.finishAllowance = this.project.GetFinishAllowance();
			}
			base.ApplyDefaults();
		}

		/// <summary>
		/// A rebuild is requested only when the project allowance differs from the cached one and
		/// the global setting allows it. Nothing is compared while suspended.
		/// </summary>
		public override void UpdateState2()
		{
			bool changed = false;
			if (!this.isSuspended)
			{
				if (this.allowance != this.project.GetAllowance())
				{
					changed = true;
					this.allowance = this.project.GetAllowance();
					this.finishAllowance = this.project.GetFinishAllowance();
				}
			}
			if (changed && PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.ResolveCachedString(1265196806), true))
			{
				this.RequestRebuild();
			}
			base.UpdateState2();
		}

		/// <summary>
		/// Draws the meshes once per grid cell of the project's columns and rows, offsetting each
		/// copy by the spacing. Each transform is multiplied on top of the offset inside a push/pop
		/// pair. When an offset is still (0,0) after a step, the loop stops early. With zero row
		/// and column spacing, this gives a single draw at the origin. Lighting is turned off for
		/// the lines and the previous state is restored at the end.
		/// </summary>
		public override void UpdateGeometry()
		{
			if (this.renderEnabled)
			{
				if (!this.isSuspended)
				{
					if (this.project != null)
					{
						this.isRendering = true;
						bool lighting = this.buffers.Device2().GetLighting();
						this.buffers.Device2().SetLighting(false);
						double offsetX = 0.0;
						double offsetY = 0.0;
						for (int i = 0; i < this.project.GetColumnCount(); i++)
						{
							offsetY = 0.0;
							for (int j = 0; j < this.project.GetRowCount(); j++)
							{
								this.buffers.Device2().PushMatrix();
								this.buffers.Device2().Translate(offsetX, offsetY, 0.0);
								if (this.transforms != null && this.transforms.Count > 0)
								{
									foreach (MeshTransform transform in this.transforms)
									{
										this.buffers.Device2().MultiplyMatrix(transform.GetMatrix());
									}
								}
								this.buffers.Device2().ApplyTransform();
								foreach (BufferSlice slice in this.meshes)
								{
									this.buffers.SetIndexData(slice, this.buffers.Device2().GetDrawMode());
								}
								this.buffers.Device2().PopMatrix();
								offsetY += this.project.GetRowSpacing();
								if (offsetX == 0.0 && offsetY == 0.0)
								{
									break;
								}
							}
							offsetX += this.project.GetColumnSpacing();
							if (offsetX == 0.0 && offsetY == 0.0)
							{
								break;
							}
						}
						this.buffers.Device2().SetLighting(lighting);
						this.isRendering = false;
					}
				}
			}
		}

		/// <summary>
		/// Arrows are drawn in a separate pass from the meshes, and only while the element is
		/// enabled.
		/// </summary>
		public override void Invalidate()
		{
			if (this.renderEnabled)
			{
				if (!this.isSuspended)
				{
					this.isRendering = true;
					if (this.isEnabled)
					{
						foreach (ArrowShape arrow in this.arrows)
						{
							arrow.Draw();
						}
					}
					this.isRendering = false;
				}
			}
		}

		/// <summary>
		/// Full rebuild: it logs the start, notifies the workbook, regroups the items, then routes
		/// them and redraws. When suspended, the old buffers are freed and RenderSegments redraws
		/// the existing paths. The elapsed time is logged as hours, minutes, seconds and
		/// milliseconds.
		/// </summary>
		protected override void RefreshAll()
		{
			if (this.isLoading)
			{
				return;
			}
			object[] array = new object[1];
			array[0] = ShapeBody.JoinThree(StringDecoder.DecodeText(1401822964), this.name, StringDecoder.ResolveCachedString(1265196802), 627, 523);
			FileLogger.Write(array);
			DateTime now = LabeledItem.GetNow(524, 565);
			if (!this.isSuspended && this.project != null)
			{
				this.project.GetWorkbook().Notify(this.name);
			}
			this.isPreview = false;
			this.DetachLayers();
			this.itemGroups.Clear();
			if (this.project != null)
			{
				this.tool = (MillTool)this.project.GetTool();
			}
			this.BuildItemGroups();
			if (this.itemGroups.Count > 0)
			{
				if (this.isSuspended)
				{
					this.ReleaseBuffers();
				}
				else
				{
					this.paths = this.ComputePaths();
				}
				this.RenderSegments();
				// AttachLayer skips layers already subscribed, so repeating the call after
				// BuildItemGroups adds no second handler.
				this.AttachLayers();
			}
			TimeSpan timeSpan = PaperFrame.Subtract(LabeledItem.GetNow(124, 69), now, 279, 319);
			object[] array2 = new object[1];
			array2[0] = string.Concat(new object[]
			{
				StringDecoder.DecodeText(1401822904),
				ClearableTextBox.GetHours(ref timeSpan, 731, 703),
				StringDecoder.DecodeString2(417595644),
				ExportOptions.GetMinutes(ref timeSpan, 203, 217),
				StringDecoder.DecodeText(1401822905),
				GeometryBuilder.GetSeconds(ref timeSpan, 29, 28),
				StringDecoder.DecodeString2(417595644),
				timeSpan.Milliseconds
			});
			FileLogger.Write(array2);
			// Paired with the ShowAll call at the start of ComputePaths.
			if (!this.isSuspended && this.project != null)
			{
				this.project.GetWorkbook().HideAll();
			}
		}

		private void BuildItemGroups()
		{
			if (!this.isEnabled)
			{
				return;
			}
			this.DetachLayers();
			this.itemGroups.Clear();
			if (this.items.Count > 0)
			{
				// SplitPaths receives the visibility flag along with the items.
				this.itemGroups = PathNode.SplitPaths(this.items, this.isVisible);
				this.AttachLayers();
			}
		}

		/// <summary>
		/// Each path is first oriented in place to match the clockwise flag. A mesh is built only
		/// when a path has at least two points, and AddArrow ignores shorter paths too. The preview
		/// color is used while isPreview is true.
		/// </summary>
		protected override void RenderSegments()
		{
			if (this.meshes != null)
			{
				this.ReleaseBuffers();
				foreach (Polyline3D path in this.paths)
				{
					if (this.clockwise)
					{
						PointListExtensions.EnsureClockwise(path);
					}
					else
					{
						PointListExtensions.EnsureCounterClockwise(path);
					}
					if (path.Count > 1)
					{
						this.meshes.Add(this.buffers.CreateMeshFromPoints(path, this.isPreview ? ShapeElement.PreviewColor : this.color));
					}
					this.AddArrow(path);
				}
			}
			base.RenderSegments();
		}

		/// <summary>
		/// Recolors the existing meshes and arrows in place rather than rebuilding them.
		/// </summary>
		protected override void UpdateColors()
		{
			foreach (BufferSlice slice in this.meshes)
			{
				this.buffers.SetVertexColor(slice, this.displayColor);
			}
			foreach (ArrowShape arrow in this.arrows)
			{
				arrow.SetColor(this.displayColor);
			}
			base.UpdateColors();
		}

		/// <summary>
		/// The arrow sits at the middle segment and points toward its far end. For 5 points, num =
		/// 5/2-1 = 1 and num2 = 2, so the arrow runs from the midpoint of points 1 and 2 toward
		/// point 2. For 2 points it uses points 0 and 1.
		/// </summary>
		private void AddArrow(Polyline3D path)
		{
			if (path.Count <= 1)
			{
				return;
			}
			int num = path.Count / 2 - 1;
			int num2 = num + 1;
			if (num < 0)
			{
				num = 0;
			}
			if (num2 >= path.Count)
			{
				num--;
			}
			num2 = num + 1;
			this.arrows.Add(new ArrowShape(Point3DExtensions.Midpoint(path[num], path[num2]), path[num2], this.isPreview ? ShapeElement.PreviewColor : this.color, this.buffers));
		}

		/// <summary>
		/// With tool settings on, the tool's values override workRadius and workStep, and the step
		/// is capped at the safe height. Example: height 6 and label value 8 give radius 3 and step
		/// 6. A zero step falls back to the radius, and then to 6.0.
		/// </summary>
		private void UpdateToolValues()
		{
			if (this.useToolSettings)
			{
				if (this.project != null)
				{
					this.tool = (MillTool)this.project.GetTool();
					this.workRadius = this.tool.GetSafeHeight() / 2.0;
					this.workStep = this.tool.GetLabel();
					if (this.workStep > this.tool.GetSafeHeight())
					{
						this.workStep = this.tool.GetSafeHeight();
					}
				}
			}
			if (this.workStep == 0.0)
			{
				this.workStep = this.workRadius;
				if (this.workStep == 0.0)
				{
					this.workStep = 6.0;
				}
			}
		}

		/// <summary>
		/// Cancels a router that may still be running and raises the global NodeMerger change flag.
		/// </summary>
		protected override void ResetPlotter()
		{
			if (this.router != null)
			{
				this.router.Cancel();
				NodeMerger.Changed = true;
			}
		}

		/// <summary>
		/// Resolves the work values, configures a new router from the flags and runs it with a
		/// diameter of twice the work radius. While it runs, OnPassesAdded shows partial results.
		/// The spacing percent is the allowance as a share of half the safe height: an allowance of
		/// 0.5 with height 4 gives 25. Snapping is off only for a single text item.
		/// </summary>
		private List<Polyline3D> ComputePaths()
		{
			if (this.project != null)
			{
				this.project.GetWorkbook().ShowAll();
			}
			this.workRadius = this.toolRadius;
			this.workStep = this.stepOver;
			this.UpdateToolValues();
			if (!this.defaultsCaptured)
			{
				this.toolRadius = this.workRadius;
				// The first run copies the resolved values back, so later edits start from the
				// tool's values instead of zeros.
				this.stepOver = this.workStep;
				this.defaultsCaptured = true;
			}
			this.router = new OrthogonalRouter();
			if (this.items.Count == 1)
			{
				if (this.items[0].GetAnchor() == ElementKind.Text)
				{
					this.router.SetSnapping(false);
				}
				else
				{
					this.router.SetSnapping(true);
				}
			}
			else
			{
				this.router.SetSnapping(true);
			}
			this.router.LeftOutline.AddRange(this.ToPolygons(this.itemGroups));
			this.router.Changed += new BuildHandler(this.OnPassesAdded);
			this.router.SetAvoidOverlap(this.avoidOverlap);
			this.router.SetUseAlternate(this.useAlternate);
			this.router.SetAllowDetour(this.allowance > 0.0);
			if (this.tool.GetSafeHeight() > 0.0)
			{
				this.router.SetSpacingPercent(this.allowance * 100.0 / (this.tool.GetSafeHeight() / 2.0));
			}
			this.router.SetSkipCollisions(this.skipCollisions);
			this.router.SetRepeatLayout(this.repeatLayout);
			this.router.SetCompact(this.clockwise);
			this.router.BuildRoutes(this.workRadius * 2.0, this.workStep);
			// The handler is removed right after the synchronous build, so a later router cannot
			// call back into this element.
			this.router.Changed -= new BuildHandler(this.OnPassesAdded);
			this.primaryPasses = this.router.ScratchOutline;
			this.innerPasses = this.router.IsEnabled;
			this.outerPasses = this.router.RightOutline;
			this.AssignPasses();
			List<Polyline3D> list = new List<Polyline3D>();
			list.AddRange(MeshExtensions.ConvertToKeys(this.mainPasses));
			list.AddRange(MeshExtensions.ConvertToKeys(this.finishPasses));
			return list;
		}

		/// <summary>
		/// Called during routing with newly produced passes. They are oriented, meshed and arrowed
		/// at once, then DoEvents and Redraw let the view update before routing continues. The
		/// passes also go into paths, which RefreshAll replaces with the returned list when routing
		/// ends.
		/// </summary>
		private void OnPassesAdded(object sender, ItemListEventArgs e)
		{
			List<Polyline3D> added = MeshExtensions.ConvertToKeys(e.Items);
			foreach (Polyline3D path in added)
			{
				if (this.clockwise)
				{
					PointListExtensions.EnsureClockwise(path);
				}
				else
				{
					PointListExtensions.EnsureCounterClockwise(path);
				}
				if (this.meshes == null)
				{
					this.meshes = new List<BufferSlice>();
				}
				this.meshes.Add(this.buffers.CreateMeshFromPoints(path, this.isPreview ? ShapeElement.PreviewColor : this.color));
				this.AddArrow(path);
			}
			DispatcherPump.DoEvents();
			this.project.Redraw();
			this.paths.AddRange(added);
		}

		/// <summary>
		/// Inner passes follow the clockwise flag and outer passes the opposite direction. Inner
		/// passes are always added to finishPasses before outer ones.
		/// </summary>
		private void AssignPasses()
		{
			this.OrientPolygons(this.innerPasses, this.clockwise);
			this.OrientPolygons(this.outerPasses, !this.clockwise);
			this.mainPasses = new List<Polygon2>();
			this.mainPasses.AddRange(this.primaryPasses);
			this.finishPasses = new List<Polygon2>();
			this.finishPasses.AddRange(this.ExpandPasses(this.innerPasses));
			this.finishPasses.AddRange(this.ExpandPasses(this.outerPasses));
		}

		/// <summary>
		/// Property indices for the main view. Tool radius (8) and step-over (9) appear here when
		/// tool settings are on, and in GetExtendedOrder otherwise.
		/// </summary>
		public override int[] GetDisplayOrder()
		{
			List<int> list = new List<int>();
			if (this.useToolSettings)
			{
				list.AddRange(new int[]
				{
					8,
					9
				});
			}
			list.AddRange(new int[]
			{
				5,
				6
			});
			list.Add(10);
			return list.ToArray();
		}

		public override int[] GetExtendedOrder()
		{
			List<int> list = new List<int>();
			if (this.usePercent)
			{
				list.Add(6);
			}
			if (!this.useToolSettings)
			{
				list.AddRange(new int[]
				{
					8,
					9
				});
			}
			list.AddRange(base.GetExtendedOrder());
			return list.ToArray();
		}

		public override object GetPropertyValue(int index)
		{
			switch (index)
			{
			case 0:
				return this.clockwise;
			case 1:
				return this.avoidOverlap;
			case 2:
				return this.useAlternate;
			case 3:
				return this.skipCollisions;
			case 4:
				return this.repeatLayout;
			case 5:
				return this.usePercent;
			case 6:
				return this.percent;
			case 7:
				return this.useToolSettings;
			case 8:
				return this.toolRadius;
			// Fills in a missing step-over on read: half the radius, so 3 gives 1.5. If the radius
			// is also zero, the step-over becomes 1.0. This stored value persists.
			case 9:
				if (this.stepOver <= 0.0)
				{
					this.stepOver = this.toolRadius / 2.0;
				}
				if (this.stepOver <= 0.0)
				{
					this.stepOver = 1.0;
				}
				return this.stepOver;
			case 10:
				return this.transforms;
			default:
				return base.GetPropertyValue(index);
			}
		}

		public override string GetPropertyName(int index)
		{
			int num = index;
			string result;
			switch (num)
			{
			case 0:
				result = StringDecoder.DecryptString4(1188681513);
				break;
			case 1:
				result = StringDecoder.DecodeString2(417595401);
				break;
			case 2:
				result = StringDecoder.ResolveCachedString(1265196807);
				break;
			case 3:
				result = StringDecoder.DecodeString3(1596659421);
				break;
			case 4:
				result = StringDecoder.DecodeString4(978986766);
				break;
			case 5:
				result = StringDecoder.DecryptString4(1188681698);
				break;
			case 6:
				result = StringDecoder.DecodeString2(417595503);
				break;
			case 7:
				result = StringDecoder.ResolveCachedString(1265196892);
				break;
			case 8:
				result = StringDecoder.DecodeString3(1596659317);
				break;
			case 9:
				result = StringDecoder.DecodeString4(978986843);
				break;
			case 10:
				result = StringDecoder.DecryptString4(1188681701);
				break;
			default:
				result = base.GetPropertyName(index);
				break;
			}
			return result;
		}

		/// <summary>
		/// Indices 0 to 10 are handled here. Other indices go to the base class.
		/// </summary>
		public override int GetPropertyCount()
		{
			return 11 + base.GetPropertyCount();
		}

		public override bool SetProperty(int index, object value)
		{
			int num = index;
			switch (num)
			{
			// A direction change reorients and redraws the existing paths without rerouting. The
			// passes are reassigned only if a route has already run.
			case 0:
				this.clockwise = (bool)value;
				this.RenderSegments();
				if (this.primaryPasses != null && this.innerPasses != null && this.outerPasses != null)
				{
					this.AssignPasses();
				}
				return true;
			case 1:
				this.avoidOverlap = (bool)value;
				this.RequestRebuild();
				return false;
			case 2:
				this.useAlternate = (bool)value;
				this.RequestRebuild();
				return false;
			case 3:
				this.skipCollisions = (bool)value;
				this.RequestRebuild();
				return false;
			case 4:
				this.repeatLayout = (bool)value;
				this.RequestRebuild();
				return false;
			case 5:
				this.usePercent = (bool)value;
				this.RequestRebuild();
				return false;
			case 6:
			{
				// The value is converted and then passed through ApplyTrig. It is stored only when
				// it is in (0, 100], yet a rebuild is requested either way.
				double newPercent = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.percent), 191, 235);
				if (newPercent > 0.0 && newPercent <= 100.0)
				{
					this.percent = newPercent;
				}
				this.RequestRebuild();
				return false;
			}
			case 7:
				// A rebuild is requested only if the work values now differ from the user-entered
				// radius or step.
				this.useToolSettings = (bool)value;
				this.UpdateToolValues();
				if (this.toolRadius != this.workRadius || this.stepOver != this.workStep)
				{
					this.RequestRebuild();
				}
				return false;
			case 8:
			{
				double newRadius = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.toolRadius), 98, 54);
				if (newRadius != this.toolRadius)
				{
					this.toolRadius = newRadius;
					this.RequestRebuild();
				}
				return true;
			}
			case 9:
			{
				// Zero or negative step-overs are ignored, so the stored step stays positive.
				double newStep = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.stepOver), 650, 734);
				if (newStep != this.stepOver && newStep > 0.0)
				{
					this.stepOver = newStep;
					this.RequestRebuild();
				}
				return true;
			}
			case 10:
			{
				MeshTransformList newTransforms = (MeshTransformList)value;
				if (newTransforms != this.transforms)
				{
					this.transforms = newTransforms;
				}
				return true;
			}
			}
			return base.SetProperty(index, value);
		}

		/// <summary>
		/// Entries are keyed by name, so their order in the file doesn't matter and unknown keys
		/// are skipped. Item ids are z-orders, matching WriteState, and each is resolved through
		/// the workbook's node list.
		/// </summary>
		protected override void ReadState(BinaryReader reader, string key, Document2 document)
		{
			if (key != null)
			{
				if (DocumentLayout.stateKeys == null)
				{
					DocumentLayout.stateKeys = new Dictionary<string, int>(19)
					{
						{
							StringDecoder.DecryptString3(871140351),
							0
						},
						{
							StringDecoder.DecryptString(428062725),
							1
						},
						{
							StringDecoder.DecodeText(1401822906),
							2
						},
						{
							StringDecoder.DecodeString(1390533220),
							3
						},
						{
							StringDecoder.DecryptString2(920047086),
							4
						},
						{
							StringDecoder.DecryptString3(871140154),
							5
						},
						{
							StringDecoder.DecryptString(428062806),
							6
						},
						{
							StringDecoder.DecodeText(1401822920),
							7
						},
						{
							StringDecoder.DecodeString(1390533335),
							8
						},
						{
							StringDecoder.DecryptString2(920047081),
							9
						},
						{
							StringDecoder.DecodeString3(1596659422),
							10
						},
						{
							StringDecoder.DecodeText(1401822948),
							11
						},
						{
							StringDecoder.DecodeString4(978986912),
							12
						},
						{
							StringDecoder.DecryptString3(871140145),
							13
						},
						{
							StringDecoder.DecryptString4(1188681524),
							14
						},
						{
							StringDecoder.DecodeString(1390533179),
							15
						},
						{
							StringDecoder.DecodeString2(417595589),
							16
						},
						{
							StringDecoder.DecryptString(428062967),
							17
						},
						{
							StringDecoder.ResolveCachedString(1265196830),
							18
						}
					};
				}
				int num;
				if (DocumentLayout.stateKeys.TryGetValue(key, out num))
				{
					switch (num)
					{
					case 0:
						this.clockwise = SceneElement.ReadFlag(reader, 775, 814);
						break;
					case 1:
						this.stepOver = ValueChangedArgs.ReadDoubleValue(reader, 440, 450);
						break;
					case 2:
						this.toolRadius = ValueChangedArgs.ReadDoubleValue(reader, 183, 205);
						break;
					case 3:
						this.isVisible = SceneElement.ReadFlag(reader, 987, 1010);
						break;
					case 4:
						this.useToolSettings = SceneElement.ReadFlag(reader, 261, 300);
						break;
					case 5:
						this.useAlternate = SceneElement.ReadFlag(reader, 1005, 964);
						break;
					case 6:
						this.workRadius = ValueChangedArgs.ReadDoubleValue(reader, 7, 125);
						break;
					case 7:
						this.workStep = ValueChangedArgs.ReadDoubleValue(reader, 653, 759);
						break;
					case 8:
						this.percent = ValueChangedArgs.ReadDoubleValue(reader, 850, 808);
						break;
					case 9:
						this.avoidOverlap = SceneElement.ReadFlag(reader, 367, 326);
						break;
					case 10:
						this.usePercent = SceneElement.ReadFlag(reader, 625, 600);
						break;
					case 11:
						this.repeatLayout = SceneElement.ReadFlag(reader, 548, 525);
						break;
					case 12:
						this.skipCollisions = SceneElement.ReadFlag(reader, 97, 72);
						break;
					case 13:
						this.allowance = ValueChangedArgs.ReadDoubleValue(reader, 797, 871);
						break;
					case 14:
						this.finishAllowance = ValueChangedArgs.ReadDoubleValue(reader, 561, 587);
						break;
					case 15:
						this.paths = new List<Polyline3D>();
						PolylineExtensions.ReadPolylines(this.paths, reader);
						break;
					case 16:
						this.mainPasses = new List<Polygon2>();
						MeshExtensions.ReadItems(this.mainPasses, reader);
						break;
					case 17:
						this.finishPasses = new List<Polygon2>();
						MeshExtensions.ReadItems(this.finishPasses, reader);
						break;
					case 18:
					{
						int count = reader.ReadInt32();
						for (int i = 0; i < count; i++)
						{
							int id = reader.ReadInt32();
							this.AddItem(this.project.GetWorkbook().Layout().GetNodes().GetById(id));
						}
						break;
					}
					}
				}
			}
			// Files with a format version below this threshold always load as visible, whatever
			// was stored.
			if (Document2.FileVersion < 2006U)
			{
				this.isVisible = true;
			}
		}

		/// <summary>
		/// Writes each setting, the geometry lists and the allowances as named entries. Last come
		/// the item count and one z-order per item, which ReadState's key 18 reads back.
		/// </summary>
		protected override void WriteState(BinaryWriter writer)
		{
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeText(1401822815), this.clockwise);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString3(1596659423), this.stepOver);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString2(920047080), this.toolRadius);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.ResolveCachedString(1265196893), this.isVisible);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString(428062807), this.useToolSettings);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString2(417595541), this.useAlternate);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString(1390533270), this.workRadius);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString4(1188681700), this.workStep);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString3(871140188), this.percent);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString4(978986842), this.usePercent);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeText(1401822907), this.avoidOverlap);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString3(1596659408), this.repeatLayout);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString2(920046963), this.skipCollisions);
			PolylineExtensions.WriteNamedPolylines(writer, StringDecoder.ResolveCachedString(1265197040), this.paths);
			MeshExtensions.WriteNamedItems(writer, StringDecoder.DecryptString(428062964), this.mainPasses);
			MeshExtensions.WriteNamedItems(writer, StringDecoder.DecodeString2(417595591), this.finishPasses);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString(1390533173), this.allowance);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString4(1188681524), this.finishAllowance);
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString3(871140337), this.items.Count);
			foreach (PathNode node in this.items)
			{
				IntWriter.Write(writer, node.GetZOrder(), 251, 193);
			}
		}

		/// <summary>
		/// Places the main passes, and also the finish passes when the allowance is nonzero, using
		/// the given offsets and scale. Each of the element's transforms is then applied to every
		/// result.
		/// </summary>
		public override List<Polygon2> GenerateHatchLines(double x, double z, double y, double scale)
		{
			List<Polygon2> list = new List<Polygon2>();
			foreach (Polygon2 polygon in this.mainPasses)
			{
				polygon.TransformSegments(z);
				list.Add(this.PlacePolygon(polygon, x, z, y, scale));
			}
			if (this.allowance != 0.0 && this.finishPasses != null)
			{
				foreach (Polygon2 polygon2 in this.finishPasses)
				{
					polygon2.TransformSegments(z);
					list.Add(this.PlacePolygon(polygon2, x, z, y, scale));
				}
			}
			if (this.transforms != null && this.transforms.Count > 0)
			{
				foreach (Polygon2 polygon3 in list)
				{
					foreach (MeshTransform transform in this.transforms)
					{
						polygon3.TransformSegments(transform.GetMatrix());
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Returns only the finish passes, placed the same way as in GenerateHatchLines. The
		/// allowance check and the element transforms are not applied.
		/// </summary>
		public override List<Polygon2> GetSegmentsAlternate(double x, double z, double y, double scale)
		{
			List<Polygon2> list = new List<Polygon2>();
			foreach (Polygon2 polygon in this.finishPasses)
			{
				polygon.TransformSegments(z);
				list.Add(this.PlacePolygon(polygon, x, z, y, scale));
			}
			return list;
		}

		/// <summary>
		/// Returns the live list, so callers see later regrouping and any changes they make affect
		/// this element.
		/// </summary>
		public List<List<PathNode>> GetItemGroups()
		{
			return this.itemGroups;
		}

		/// <summary>
		/// Initializes the decoder before any static or instance code uses decoded keys.
		/// </summary>
		static DocumentLayout()
		{
			StringDecoder.Initialize();
		}
	}
}
