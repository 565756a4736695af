/*
 * Turns a set of drawing items into routed contours, with preview meshes and direction markers.
 * Children are grouped into chains by RebuildChains. ComputeBoundaries runs a RouteGenerator over
 * those chains and splits its queued, pending and discarded results into outer and inner contour
 * sets. StopAnimation rebuilds scene meshes and markers from the resulting point lists. Layer
 * handlers keep chains and children in step when source items are removed, replaced or sorted, and
 * ask the canvas to regenerate. Settings sit in ten indexed property slots, persist by key through
 * ReadFrom and WriteTo, and the contours are handed out offset by depth in Tessellate and
 * CreateLayersByCount.
 */
using System;
using System.IO;
using System.Collections.Generic;
namespace Geometry
{
	public partial class DockingGroup : Shape3D, IEntityContainer
	{
		/// <summary>
		/// Set from a stored setting whenever a watched item changes, and cleared when the last
		/// child goes. OnItemReplaced acts only while it is false.
		/// </summary>
		private bool autoUpdate;
		/// <summary>
		/// While true, ReloadModel returns at once and rebuilds nothing.
		/// </summary>
		private bool isSuspended;

		/// <summary>
		/// Source items, kept without duplicates by AddChild. When it is empty, GetCanvas returns
		/// true and the layer handlers remove this shape from its canvas.
		/// </summary>
		private List<DrawingItem> children;
		/// <summary>
		/// Groups of items built by DrawingItem.GroupChains from the children. Layer events are
		/// matched against these items by ZOrder, not by reference.
		/// </summary>
		private List<List<DrawingItem>> chains;
		/// <summary>
		/// Point lists that StopAnimation turns into meshes and markers. ComputeBoundaries fills
		/// them with the outer point lists first, then the inner ones.
		/// </summary>
		private List<PointList> boundaries;
		/// <summary>
		/// Scene mesh handles; each must be released through scene.RemoveMesh before the list is
		/// cleared.
		/// </summary>
		private List<ResourceHandle> meshes;
		private List<CachedArcs> markers;
		/// <summary>
		/// A copy of the router's queued contours. innerContours holds the pending and then the
		/// discarded contours, each sorted by SortByNearestEnd.
		/// </summary>
		private List<Contour> outerContours;
		private List<Contour> innerContours;
		private List<Contour> queuedContours;
		private List<Contour> pendingContours;
		private List<Contour> discardedContours;
		/// <summary>
		/// False until the first ComputeBoundaries run, which writes the widths it computed back
		/// into outerOffset and innerOffset.
		/// </summary>
		private bool offsetsInitialized;
		/// <summary>
		/// Chooses the winding given to every boundary and to pending contours; discarded contours
		/// get the opposite winding. It is also passed to the router as its align-centre flag.
		/// </summary>
		private bool clockwise;
		/// <summary>
		/// User-facing widths for property slots 8 and 9. ApplyUnitSettings sets outerOffset to
		/// half the tool tolerance.
		/// </summary>
		private double outerOffset;
		private double innerOffset;
		private bool edgesEnabled;
		private bool useToolWidths;
		private bool showEdges;
		private double fillPercent;
		private bool mirrorLayout;
		private bool routeLoops;
		private bool compactLayout;
		private bool keepLanes;
		/// <summary>
		/// Working widths for one routing pass. They start from the stored offsets and may be
		/// overridden by tool values in UpdateWidths.
		/// </summary>
		private double currentOuterOffset;
		private double currentInnerOffset;
		/// <summary>
		/// Layers whose three change handlers are subscribed, each layer at most once.
		/// </summary>
		private List<ShapeGroup2> layers;
		private MillCutter cutter;
		private RouteGenerator router;
		/// <summary>
		/// A nonzero height turns on router smoothing, sets the router's spread percent, and stops
		/// Tessellate from emitting inner contours.
		/// </summary>
		private double markHeight;
		private double markWidth;
		/// <summary>
		/// Shared by all instances and built on the first keyed ReadFrom. It maps each stored key
		/// name to the case that reads its value.
		/// </summary>
		private static Dictionary<string, int> readKeys;

		[System.Runtime.CompilerServices.SpecialName]
		public override bool IsEnabled()
		{
			return edgesEnabled;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public override void SetEnabled(bool value)
		{
			this.ApplyEnabled(value);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public new bool GetCanvas()
		{
			// True only when the group holds no children.
			return this.children.Count == 0;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public override List<DrawingItem> GetSegments()
		{
			// Returns the live list, so a caller's changes alter this group's children directly.
			return this.children;
		}

		public DockingGroup(VertexBufferManager manager) : base(manager)
		{
			model = OperationKind.Hatch;
			// The winding default comes from a stored setting and falls back to true when the
			// setting is absent.
			clockwise = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString4(1467998801), true);
			chains = new List<List<DrawingItem>>();
			boundaries = new List<PointList>();
			meshes = new List<ResourceHandle>();
			markers = new List<CachedArcs>();
			edgesEnabled = true;
			useToolWidths = true;
			showEdges = true;
			fillPercent = 100;
			mirrorLayout = false;
			this.routeLoops = true;
			this.keepLanes = true;
			outerContours = new List<Contour>();
			innerContours = new List<Contour>();
			name = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660529)), StringDecoder.DecodeString5(1434660462), Document2.NextInstanceId().ToString(), 190, 197);
			this.children = new List<DrawingItem>();
			layers = new List<ShapeGroup2>();
		}

		public override void Dispose()
		{
			// Handlers are removed first, so layer events no longer reach this object while it is
			// being torn down.
			this.DetachLayers();
			base.Dispose();
			if (boundaries != null)
			{
				foreach (PointList boundary in boundaries)
				{
					boundary.Clear();
				}
				boundaries = null;
			}
			// Meshes are removed from the scene before the list is dropped, so they do not stay in
			// the scene.
			this.ClearMeshes();
			meshes = null;
			markers = null;
		}

		private void ClearMeshes()
		{
			if (meshes != null)
			{
				foreach (ResourceHandle mesh in meshes)
				{
					scene.RemoveMesh(mesh);
				}
			}
			if (markers != null)
			{
				foreach (CachedArcs marker in markers)
				{
					marker.Dispose();
				}
			}
		}

		protected override Shape3D Clone()
		{
			return new DockingGroup(scene);
		}

		/// <summary>
		/// Adds the items (skipping duplicates) and regroups them. When chains result, it builds
		/// boundaries and meshes from them. If the shape is inactive, RebuildChains returns early
		/// and chains keeps its previous contents.
		/// </summary>
		public override void SetChildren(List<DrawingItem> items)
		{
			foreach (DrawingItem item in items)
			{
				this.AddChild(item);
			}
			// A selected shape draws its meshes and markers in Shape3D.defaultColor instead of its
			// own colour.
			isSelected = true;
			this.RebuildChains();
			if (chains.Count > 0)
			{
				boundaries = this.AddContours(chains);
				this.StopAnimation();
			}
		}

		public override void ResetState()
		{
			this.DetachLayers();
			this.children.Clear();
		}

		public void AddChild(DrawingItem item)
		{
			if (!this.children.Contains(item))
			{
				this.children.Add(item);
			}
		}

		private void AttachLayers()
		{
			foreach (List<DrawingItem> chain in chains)
			{
				foreach (DrawingItem item in chain)
				{
					this.AttachLayer(item);
				}
			}
		}

		/// <summary>
		/// Removing a new ChangeHandler instance works because delegate removal matches on target
		/// and method, not on the instance.
		/// </summary>
		private void DetachLayers()
		{
			foreach (ShapeGroup2 layer in layers)
			{
				layer.RemoveItemRemovingHandler(new ChangeHandler(this.OnItemRemoving));
				layer.RemoveItemReplacedHandler(new ChangeHandler(this.OnItemReplaced));
				layer.RemoveItemSortedHandler(new ChangeHandler(this.OnItemSorted));
			}
			layers.Clear();
		}

		/// <summary>
		/// Skips null items and items with no layer. The Contains check keeps each layer subscribed
		/// once, so repeated AttachLayers calls add no duplicate handlers.
		/// </summary>
		private void AttachLayer(DrawingItem item)
		{
			if (item != null && item.Layer != null)
			{
				if (!layers.Contains(item.Layer))
				{
					ShapeGroup2 layer = item.Layer;
					layers.Add(layer);
					layer.AddItemRemovingHandler(new ChangeHandler(this.OnItemRemoving));
					layer.AddItemReplacedHandler(new ChangeHandler(this.OnItemReplaced));
					layer.AddItemSortedHandler(new ChangeHandler(this.OnItemSorted));
				}
			}
		}

		/// <summary>
		/// In each chain, the first item whose ZOrder matches the removed element is dropped. If
		/// that element was a child, the chain's new head takes its place among the children, so
		/// the chain stays reachable. For example, a chain [A,B,C] with children [A] becomes [B,C]
		/// with children [B] when A is removed.
		/// </summary>
		private void OnItemRemoving(object sender, ArcEventArgs e)
		{
			foreach (List<DrawingItem> chain in chains)
			{
				int i = 0;
				while (i < chain.Count)
				{
					DrawingItem item = chain[i];
					if (item.ZOrder == e.GetElement().ZOrder)
					{
						chain.Remove(item);
						if (this.children.Contains(e.GetElement()))
						{
							this.children.Remove(e.GetElement());
							if (chain.Count > 0 && !this.children.Contains(chain[0]))
							{
								this.children.Add(chain[0]);
							}
						}
						autoUpdate = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString(540082064), true);
						if (canvas != null)
						{
							canvas.Regenerate(this);
						}
						// The break leaves only the current chain; later chains are still searched
						// for the same element.
						break;
					}
					else
					{
						i++;
					}
				}
			}
			// Once no children remain, the shape takes itself off the canvas and stops
			// auto-updating.
			if (this.children.Count == 0)
			{
				autoUpdate = false;
				base.GetCanvas().RemoveShape(this);
			}
		}

		private void OnItemReplaced(object sender, ArcEventArgs e)
		{
			// Runs only while autoUpdate is false. The break leaves just the inner loop, so each
			// chain holding a match requests its own regeneration.
			if (!autoUpdate)
			{
				foreach (List<DrawingItem> chain in chains)
				{
					foreach (DrawingItem item in chain)
					{
						if (item.ZOrder == e.GetElement().ZOrder)
						{
							autoUpdate = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString2(1906432746), true);
							if (canvas != null)
							{
								canvas.Regenerate(this);
							}
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Works like OnItemRemoving, but for every element listed in the event, and once per chain
		/// for each of them.
		/// </summary>
		private void OnItemSorted(object sender, ArcEventArgs e)
		{
			foreach (List<DrawingItem> chain in chains)
			{
				foreach (DrawingItem element in e.GetElements())
				{
					int j = 0;
					while (j < chain.Count)
					{
						DrawingItem item = chain[j];
						if (item.ZOrder == element.ZOrder)
						{
							chain.Remove(item);
							if (this.children.Contains(element))
							{
								this.children.Remove(element);
								if (chain.Count > 0 && !this.children.Contains(chain[0]))
								{
									this.children.Add(chain[0]);
								}
							}
							autoUpdate = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecryptString2(687115591), true);
							if (canvas != null)
							{
								canvas.Regenerate(this);
							}
							break;
						}
						else
						{
							j++;
						}
					}
				}
			}
			if (this.children.Count == 0)
			{
				autoUpdate = false;
				base.GetCanvas().RemoveShape(this);
			}
		}

		private void ApplyEnabled(bool value)
		{
			this.edgesEnabled = value;
		}

		protected override void ApplyUnitSettings()
		{
			// A cutter is taken only when the canvas tool index falls inside the tool collection.
			// For example, a tolerance of 3 gives an outerOffset of 1.5.
			if (ItemCollection2.Instance.HasItems() && canvas.GetToolIndex() >= 0 && canvas.GetToolIndex() < ItemCollection2.Instance.Count)
			{
				cutter = (MillCutter)ItemCollection2.Instance[canvas.GetToolIndex()];
				outerOffset = cutter.GetTolerance() / 2;
				markHeight = canvas.GetMarkHeight();
				markWidth = canvas.GetMarkWidth();
			}
			base.ApplyUnitSettings();
		}

		public override void Update()
		{
			// Skipped while loading. A relayout happens only when the canvas mark height differs
			// from the stored one and the stored setting allows it.
			if (!isLoading && markHeight != canvas.GetMarkHeight())
			{
				bool changed = markHeight != canvas.GetMarkHeight();
				markHeight = canvas.GetMarkHeight();
				markWidth = canvas.GetMarkWidth();
				if (changed && SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString(540082064), true))
				{
					this.UpdateLayout();
				}
			}
			base.Update();
		}

		public override void PositionLayers()
		{
			if (isVisible && !isLoading)
			{
				// isBusy brackets the per-mesh index range update.
				isBusy = true;
				foreach (ResourceHandle mesh in meshes)
				{
					scene.SetIndexRange(mesh, scene.Context.GetIndexCount());
				}
				isBusy = false;
			}
		}

		public override void Apply()
		{
			if (isVisible & !isLoading)
			{
				isBusy = true;
				// Markers check their bounds only while the shape is active.
				if (isActive)
				{
					foreach (CachedArcs marker in markers)
					{
						marker.CheckBounds();
					}
				}
				isBusy = false;
			}
		}

		/// <summary>
		/// Rebuilds chains and their geometry from the current children and logs how long this
		/// took. While loading, the boundaries read from the file are kept and only the old meshes
		/// are cleared. Otherwise the boundaries are recomputed by routing. The document is
		/// notified before and after, except during loading.
		/// </summary>
		protected override void ReloadModel()
		{
			if (isSuspended)
			{
				return;
			}
			Logger2.Log(new object[] { SplineShape.SelectString(StringDecoder.DecodeString3(1540053408), name, StringDecoder.DecodeString(540082148), 101, 30) });
			DateTime start = CrossMarker.Now(1011, 951);
			if (!isLoading)
			{
				canvas.GetDocument().NotifyNamedChange(name);
			}
			// Clearing selection makes the rebuilt meshes use the shape's own colour.
			isSelected = false;
			this.DetachLayers();
			// Cleared here so that an inactive shape, which RebuildChains leaves untouched, ends
			// up with no chains and builds no geometry.
			chains.Clear();
			this.RebuildChains();
			if (chains.Count > 0)
			{
				if (!isLoading)
				{
					boundaries = this.ComputeBoundaries();
				}
				else
				{
					this.ClearMeshes();
				}
				this.StopAnimation();
				// RebuildChains has already subscribed these layers, so AttachLayer's duplicate
				// check makes this call add nothing new.
				this.AttachLayers();
			}
			TimeSpan elapsed = PathHelper.Subtract(CrossMarker.Now(781, 841), start, 899, 981);
			Logger2.Log(new object[]
			{
				string.Concat(new object[]
				{
					StringDecoder.DecodeString3(1540053336),
					SecondSampleEntries.GetTimeComponent(ref elapsed, 649, 712),
					StringDecoder.DecryptString2(687115586),
					ImageAsset.GetMinutes(ref elapsed, 937, 908),
					StringDecoder.DecodeString3(1540053429),
					SecondSampleEntries.GetTimeComponent(ref elapsed, 339, 273),
					StringDecoder.DecryptString2(687115586),
					elapsed.Milliseconds
				})
			});
			if (!isLoading)
			{
				canvas.GetDocument().NotifyChange();
			}
		}

		/// <summary>
		/// Does nothing while inactive. With no children, chains stays an empty list; layers are
		/// detached and then re-subscribed for the new chains.
		/// </summary>
		private void RebuildChains()
		{
			if (!isActive)
			{
				return;
			}
			this.DetachLayers();
			chains.Clear();
			if (this.children.Count > 0)
			{
				chains = DrawingItem.GroupChains(this.children, edgesEnabled);
			}
			this.AttachLayers();
		}

		/// <summary>
		/// Rebuilds all meshes and markers from boundaries, re-winding each point list in place
		/// first. A point list with one point or none gets neither a mesh nor a marker.
		/// </summary>
		protected override void StopAnimation()
		{
			if (isLoading || meshes != null)
			{
				foreach (ResourceHandle mesh in meshes)
				{
					scene.RemoveMesh(mesh);
				}
				meshes.Clear();
				foreach (CachedArcs marker in markers)
				{
					marker.Dispose();
				}
				markers.Clear();
				foreach (PointList boundary in boundaries)
				{
					if (clockwise)
					{
						PathMath.MakeClockwise(boundary);
					}
					else
					{
						PathMath.MakeCounterClockwise(boundary);
					}
					if (boundary.Count > 1)
					{
						meshes.Add(scene.CreateColoredMesh(boundary, isSelected ? Shape3D.defaultColor : color));
					}
					this.AddMarker(boundary);
				}
			}
			base.StopAnimation();
		}

		/// <summary>
		/// Recolours every mesh and marker with displayColor.
		/// </summary>
		protected override void StartAnimation()
		{
			foreach (ResourceHandle mesh in meshes)
			{
				scene.FillColor(mesh, displayColor);
			}
			foreach (CachedArcs marker in markers)
			{
				marker.SetColor(displayColor);
			}
			base.StartAnimation();
		}

		/// <summary>
		/// Places a direction marker on the segment nearest the middle of the list, pointing from
		/// points[i] to points[next] and anchored at points[next]. For example, Count 6 gives i=2
		/// and next=3, and Count 2 gives i=0 and next=1.
		/// </summary>
		private void AddMarker(PointList points)
		{
			if (points.Count > 1)
			{
				int i = points.Count / 2 - 1;
				int next = i + 1;
				if (i < 0)
				{
					i = 0;
				}
				if (next >= points.Count)
				{
					i--;
				}
				next = i + 1;
				markers.Add(new CachedArcs(VectorMath.Direction(points[i], points[next]), points[next], isSelected ? Shape3D.defaultColor : color, scene));
			}
		}

		/// <summary>
		/// When tool widths are used and the tool index is valid, the outer width is half the tool
		/// tolerance and the inner width is the step-over capped at the tolerance. For example,
		/// tolerance 4 and step-over 5 give outer 2 and inner 4.
		/// </summary>
		private void UpdateWidths()
		{
			if (useToolWidths && canvas != null && ItemCollection2.Instance.HasItems() && canvas.GetToolIndex() >= 0 && canvas.GetToolIndex() < ItemCollection2.Instance.Count)
			{
				cutter = (MillCutter)ItemCollection2.Instance[canvas.GetToolIndex()];
				currentOuterOffset = cutter.GetTolerance() / 2;
				currentInnerOffset = cutter.StepOver();
				if (currentInnerOffset > cutter.GetTolerance())
				{
					currentInnerOffset = cutter.GetTolerance();
				}
			}
			// Fallbacks: a zero inner width borrows the outer width, and if both are zero the
			// inner width becomes 6.
			if (currentInnerOffset == 0 && currentOuterOffset != 0)
			{
				currentInnerOffset = currentOuterOffset;
			}
			if (currentInnerOffset == 0 && currentOuterOffset == 0)
			{
				currentInnerOffset = 6;
			}
		}

		protected override void ResetAxes()
		{
			if (router != null)
			{
				router.Flush();
			}
		}

		private List<PointList> ComputeBoundaries()
		{
			if (canvas != null)
			{
				canvas.GetDocument().NotifySilentChange();
			}
			// Starts from the stored offsets so that UpdateWidths overrides them only when tool
			// widths apply.
			currentOuterOffset = outerOffset;
			currentInnerOffset = innerOffset;
			this.UpdateWidths();
			if (!offsetsInitialized)
			{
				outerOffset = currentOuterOffset;
				innerOffset = currentInnerOffset;
				offsetsInitialized = true;
			}
			router = new RouteGenerator();
			// Shifting is disallowed only when the sole child is a polygon.
			if (this.children.Count == 1 && this.children[0].Transform == ElementKind.Polygon)
			{
				router.SetAllowShift(false);
			}
			else
			{
				router.SetAllowShift(true);
			}
			router.Kept().AddRange(this.ToContours(chains));
			// The handler is attached only for the BuildRoutes call, so meshes appear while routes
			// are being produced and not afterwards.
			router.Changed += new TrackChangedHandler(this.OnRoutesChanged);
			router.SetMirrorLayout(mirrorLayout);
			router.SetKeepLanes(this.keepLanes);
			router.SetUseSmoothing((markHeight > 0));
			if (cutter != null && cutter.GetTolerance() > 0)
			{
				// Spread is mark height as a percentage of half the tolerance. For example,
				// markHeight 0.5 with tolerance 2 gives 50. The tolerance check avoids division by
				// zero.
				router.SetSpreadPercent(markHeight * 100 / (cutter.GetTolerance() / 2));
			}
			router.SetCompactLayout(this.compactLayout);
			router.SetRouteLoops(this.routeLoops);
			router.SetAlignCenter(clockwise);
			// The router receives the full outer width, so an outer offset of 1.5 is passed as 3.
			router.BuildRoutes(currentOuterOffset * 2, currentInnerOffset);
			router.Changed -= new TrackChangedHandler(this.OnRoutesChanged);
			queuedContours = router.Queued();
			this.pendingContours = router.Pending();
			discardedContours = router.Discarded();
			this.CollectOutlines();
			List<PointList> result = new List<PointList>();
			result.AddRange(MeshExtensions.ToPointLists(outerContours));
			result.AddRange(MeshExtensions.ToPointLists(innerContours));
			return result;
		}

		/// <summary>
		/// Each batch of routes is re-wound and meshed at once. DoEvents and Invalidate let the
		/// canvas show progress during a long BuildRoutes.
		/// </summary>
		private void OnRoutesChanged(object sender, ContourListEventArgs e)
		{
			List<PointList> lists = MeshExtensions.ToPointLists(e.Items);
			foreach (PointList points in lists)
			{
				if (clockwise)
				{
					PathMath.MakeClockwise(points);
				}
				else
				{
					PathMath.MakeCounterClockwise(points);
				}
				if (meshes == null)
				{
					meshes = new List<ResourceHandle>();
				}
				meshes.Add(scene.CreateColoredMesh(points, isSelected ? Shape3D.defaultColor : color));
				this.AddMarker(points);
			}
			ThreadHelper.DoEvents();
			canvas.Invalidate();
			boundaries.AddRange(lists);
		}

		private void CollectOutlines()
		{
			// Pending contours follow the clockwise flag and discarded contours take the opposite
			// winding.
			if (!clockwise)
			{
				this.SetOrientation(this.pendingContours, false);
				this.SetOrientation(discardedContours, true);
			}
			else
			{
				this.SetOrientation(this.pendingContours, true);
				this.SetOrientation(discardedContours, false);
			}
			// Queued contours form the outer set. The pending and discarded contours, each set
			// ordered by nearest start, form the inner set.
			outerContours = new List<Contour>();
			outerContours.AddRange(queuedContours);
			innerContours = new List<Contour>();
			innerContours.AddRange(this.SortByNearestEnd(this.pendingContours));
			innerContours.AddRange(this.SortByNearestEnd(discardedContours));
		}

		public override int[] GetIndices()
		{
			List<int> indices = new List<int>();
			// Property slots 8 and 9 are listed here only when tool widths are on, and slots 6 and
			// 7 always are.
			if (useToolWidths)
			{
				indices.AddRange(new int[] { 8, 9 });
			}
			indices.AddRange(new int[] { 6, 7 });
			return indices.ToArray();
		}

		public override int[] GetExtendedOrder()
		{
			List<int> order = new List<int>();
			// Slot 6 is listed only when edges are shown, and slots 8 and 9 only when tool widths
			// are off. The base order follows.
			if (showEdges)
			{
				order.Add(6);
			}
			if (!useToolWidths)
			{
				order.AddRange(new int[] { 8, 9 });
			}
			order.AddRange(base.GetExtendedOrder());
			return order.ToArray();
		}

		public override object GetItem(int index)
		{
			switch (index)
			{
				case 0:
					return clockwise;
				case 1:
					return mirrorLayout;
				case 2:
					return this.keepLanes;
				case 3:
					return this.compactLayout;
				case 4:
					return this.routeLoops;
				case 5:
					return showEdges;
				case 6:
					return fillPercent;
				case 7:
					return useToolWidths;
				case 8:
					return outerOffset;
				case 9:
					// Reading slot 9 repairs innerOffset in place: a value of zero or less becomes
					// half the outer offset, and then 1 if that is still not positive. For
					// example, an outer offset of 0 yields 1.
					if (innerOffset <= 0)
					{
						innerOffset = outerOffset / 2;
					}
					if (innerOffset <= 0)
					{
						innerOffset = 1;
					}
					return innerOffset;
				default:
					return base.GetItem(index);
			}
		}

		public override string GetLabel(int index)
		{
			switch (index)
			{
				case 0:
					return StringDecoder.DecryptString2(687115615);
				case 1:
					return StringDecoder.DecodeString(540081956);
				case 2:
					return StringDecoder.DecryptString(1890623490);
				case 3:
					return StringDecoder.Decrypt(957506284);
				case 4:
					return StringDecoder.DecodeString5(1434660530);
				case 5:
					return StringDecoder.DecryptString2(687115771);
				case 6:
					return StringDecoder.DecodeString(540081955);
				case 7:
					return StringDecoder.DecryptString(1890623558);
				case 8:
					return StringDecoder.Decrypt(957506287);
				case 9:
					return StringDecoder.DecodeString5(1434660531);
				default:
					return base.GetLabel(index);
			}
		}

		public override int GetPropertyCount()
		{
			// Ten slots belong to this class; any other index is passed to the base unchanged.
			return 10 + base.GetPropertyCount();
		}

		public override bool SetPropertyValue(int index, object value)
		{
			switch (index)
			{
				case 0:
					// Winding changes only re-wind the existing geometry and outline sets; nothing
					// is re-routed. CollectOutlines runs only once a routing pass has produced all
					// three contour lists.
					this.clockwise = (bool)value;
					this.StopAnimation();
					if (queuedContours != null && this.pendingContours != null && discardedContours != null)
					{
						this.CollectOutlines();
					}
					return true;
				case 1:
					this.mirrorLayout = (bool)value;
					this.UpdateLayout();
					return false;
				case 2:
					this.keepLanes = (bool)value;
					this.UpdateLayout();
					return false;
				case 3:
					this.compactLayout = (bool)value;
					this.UpdateLayout();
					return false;
				case 4:
					this.routeLoops = (bool)value;
					this.UpdateLayout();
					return false;
				case 5:
					this.showEdges = (bool)value;
					this.UpdateLayout();
					return false;
				case 6:
					{
						// A value outside (0, 100] is ignored and the old percentage kept, but the
						// layout is still updated.
						double percent = DrillToolpath2.Normalize(ValueConverter2.ToDouble(value, fillPercent), 786, 783);
						if (percent > 0 && percent <= 100)
						{
							this.fillPercent = percent;
						}
						this.UpdateLayout();
						return false;
					}
				case 7:
					this.useToolWidths = (bool)value;
					// Recomputes the working widths under the new flag and relays out only when
					// they differ from the stored offsets.
					this.UpdateWidths();
					if (outerOffset != currentOuterOffset || innerOffset != currentInnerOffset)
					{
						this.UpdateLayout();
					}
					return false;
				case 8:
					{
						double offset = DrillToolpath2.Normalize(ValueConverter2.ToDouble(value, outerOffset), 113, 108);
						// Relayout happens only when the normalized width actually changes.
						if (offset != outerOffset)
						{
							this.outerOffset = offset;
							this.UpdateLayout();
						}
						return true;
					}
				case 9:
					{
						double offset = DrillToolpath2.Normalize(ValueConverter2.ToDouble(value, innerOffset), 1005, 1008);
						// Zero or negative inner widths are rejected, which keeps innerOffset
						// positive once set.
						if (offset != innerOffset && offset > 0)
						{
							this.innerOffset = offset;
							this.UpdateLayout();
						}
						return true;
					}
				default:
					return base.SetPropertyValue(index, value);
			}
		}

		protected override void ReadFrom(BinaryReader reader, string key, DrawingDocument document)
		{
			// A null key reads nothing, but the version check below still applies. Keys missing
			// from readKeys are ignored without reading.
			if (key != null)
			{
				if (readKeys == null)
				{
					readKeys = new Dictionary<string, int>(19)
					{
						{
							StringDecoder.ResolveString(1017064645),
							0
						},
						{
							StringDecoder.DecodeString2(1906432565),
							1
						},
						{
							StringDecoder.DecodeString3(1540053367),
							2
						},
						{
							StringDecoder.DecodeString6(224054043),
							3
						},
						{
							StringDecoder.DecodeString4(1467998970),
							4
						},
						{
							StringDecoder.ResolveString(1017064587),
							5
						},
						{
							StringDecoder.DecodeString2(1906432564),
							6
						},
						{
							StringDecoder.DecodeString3(1540053360),
							7
						},
						{
							StringDecoder.DecodeString6(224054042),
							8
						},
						{
							StringDecoder.DecodeString4(1467998969),
							9
						},
						{
							StringDecoder.DecryptString(1890623559),
							10
						},
						{
							StringDecoder.DecodeString3(1540053361),
							11
						},
						{
							StringDecoder.Decrypt(957506286),
							12
						},
						{
							StringDecoder.ResolveString(1017064507),
							13
						},
						{
							StringDecoder.DecodeString5(1434660524),
							14
						},
						{
							StringDecoder.DecodeString6(224054195),
							15
						},
						{
							StringDecoder.DecryptString2(687115596),
							16
						},
						{
							StringDecoder.DecodeString2(1906432567),
							17
						},
						{
							StringDecoder.DecodeString(540082029),
							18
						}
					};
				}
				int value;
				if (readKeys.TryGetValue(key, out value))
				{
					switch (value)
					{
						case 0:
							this.clockwise = reader.ReadBoolean();
							break;
						case 1:
							this.innerOffset = reader.ReadDouble();
							break;
						case 2:
							this.outerOffset = reader.ReadDouble();
							break;
						case 3:
							this.edgesEnabled = reader.ReadBoolean();
							break;
						case 4:
							this.useToolWidths = reader.ReadBoolean();
							break;
						case 5:
							this.keepLanes = reader.ReadBoolean();
							break;
						case 6:
							this.currentOuterOffset = reader.ReadDouble();
							break;
						case 7:
							this.currentInnerOffset = reader.ReadDouble();
							break;
						case 8:
							this.fillPercent = reader.ReadDouble();
							break;
						case 9:
							this.mirrorLayout = reader.ReadBoolean();
							break;
						case 10:
							this.showEdges = reader.ReadBoolean();
							break;
						case 11:
							this.routeLoops = reader.ReadBoolean();
							break;
						case 12:
							this.compactLayout = reader.ReadBoolean();
							break;
						case 13:
							this.markHeight = reader.ReadDouble();
							break;
						case 14:
							this.markWidth = reader.ReadDouble();
							break;
						case 15:
							this.boundaries = new List<PointList>();
							PolylineComparer.Read(this.boundaries, reader);
							break;
						case 16:
							this.outerContours = new List<Contour>();
							MeshExtensions.ReadElements(this.outerContours, reader);
							break;
						case 17:
							this.innerContours = new List<Contour>();
							MeshExtensions.ReadElements(this.innerContours, reader);
							break;
						case 18:
							{
								// Reads a count and then that many ids. Each id is looked up in
								// the document's default layer and added, with duplicates skipped
								// by AddChild.
								int count = reader.ReadInt32();
								for (int i = 0; i < count; i++)
								{
									int id = reader.ReadInt32();
									this.AddChild(canvas.GetDocument().GetDocument().DefaultLayer().FindItemById(id));
								}
								break;
							}
					}
				}
			}
			// Documents older than version 2006 always get edges enabled, whatever was read.
			if (DrawingDocument.Version < 2006)
			{
				this.edgesEnabled = true;
			}
		}

		protected override void WriteTo(BinaryWriter writer)
		{
			// Writes every setting as a named value, then boundaries, both contour sets and the
			// mark sizes, and last the child count followed by each child's ZOrder.
			BinaryHelper.WriteBool(writer, StringDecoder.DecodeString3(1540053410), this.clockwise);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecryptString(1890623556), this.innerOffset);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString4(1467998968), this.outerOffset);
			BinaryHelper.WriteBool(writer, StringDecoder.DecodeString(540082136), this.edgesEnabled);
			BinaryHelper.WriteBool(writer, StringDecoder.DecodeString2(1906432566), this.useToolWidths);
			BinaryHelper.WriteBool(writer, StringDecoder.DecryptString2(687115635), this.keepLanes);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString6(224054041), this.currentOuterOffset);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString5(1434660525), this.currentInnerOffset);
			BinaryHelper.WriteDouble(writer, StringDecoder.ResolveString(1017064459), this.fillPercent);
			BinaryHelper.WriteBool(writer, StringDecoder.Decrypt(957506281), this.showEdges);
			BinaryHelper.WriteBool(writer, StringDecoder.DecodeString3(1540053362), this.mirrorLayout);
			BinaryHelper.WriteBool(writer, StringDecoder.DecryptString(1890623539), this.routeLoops);
			BinaryHelper.WriteBool(writer, StringDecoder.DecodeString4(1467998734), this.compactLayout);
			PolylineComparer.Write(writer, StringDecoder.DecodeString(540082034), this.boundaries);
			MeshExtensions.WriteNamedElements(writer, StringDecoder.DecodeString2(1906432561), this.outerContours);
			MeshExtensions.WriteNamedElements(writer, StringDecoder.DecryptString2(687115770), this.innerContours);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString6(224054040), this.markHeight);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString5(1434660524), this.markWidth);
			BinaryHelper.WriteInt(writer, StringDecoder.ResolveString(1017064646), this.children.Count);
			foreach (DrawingItem item in this.children)
			{
				PrioritizedPlacement.WriteInt(writer, item.ZOrder, 541, 594);
			}
		}

		/// <summary>
		/// Each outer contour is offset by depth and ramped. Inner contours are added only when
		/// there is no mark height.
		/// </summary>
		public override List<Contour> Tessellate(double offset, double depth, double step, double limit)
		{
			List<Contour> result = new List<Contour>();
			foreach (Contour contour in this.outerContours)
			{
				contour.OffsetAll(depth);
				result.Add(this.AddRamp(contour, offset, depth, step, limit));
			}
			if (markHeight == 0 && innerContours != null)
			{
				foreach (Contour contour in this.innerContours)
				{
					contour.OffsetAll(depth);
					result.Add(this.AddRamp(contour, offset, depth, step, limit));
				}
			}
			return result;
		}

		/// <summary>
		/// Works like Tessellate, but over the inner contours alone.
		/// </summary>
		public override List<Contour> CreateLayersByCount(double offset, double depth, double step, double limit)
		{
			List<Contour> result = new List<Contour>();
			foreach (Contour contour in this.innerContours)
			{
				contour.OffsetAll(depth);
				result.Add(this.AddRamp(contour, offset, depth, step, limit));
			}
			return result;
		}

		public List<List<DrawingItem>> Deactivate()
		{
			// Returns the live chain list, not a copy.
			return this.chains;
		}

		[System.Security.SecuritySafeCritical]
		static DockingGroup()
		{
			// Runs before any member of the class is used, so StringDecoder is ready for the
			// constructor and the static key table.
			StringDecoder.Initialize();
		}

		internal static void CloseWriter(TextWriter writer, int key1, int key2)
		{
			writer.Close();
		}

		internal static void ActivateContent(AvalonDock.ManagedContent content, int key1, int key2)
		{
			content.Activate();
		}

		internal static DateTime ParseDate(string text, int key1, int key2)
		{
			// DateTime.Parse uses the current culture and throws FormatException when the text is
			// not a recognizable date.
			return DateTime.Parse(text);
		}

		internal static void LoadLayout(AvalonDock.DockingManager manager, string path, int key1, int key2)
		{
			manager.RestoreLayout(path);
		}

		internal static void SetHandled(System.Windows.RoutedEventArgs args, bool handled, int key1, int key2)
		{
			args.Handled = handled;
		}
	
		// The batch slots of IEntityContainer are the edit bracket of Shape3D.
		void IEntityContainer.BeginBatch()
		{
			BeginEdit();
		}

		void IEntityContainer.EndBatch()
		{
			EndEdit();
		}
	}
}
