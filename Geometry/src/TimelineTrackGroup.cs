/*
 * Turns a set of selected drawing items into pocket-style milling toolpaths, then draws them as
 * coloured meshes with one direction marker per path. Items are chained into groups.
 * GenerateToolpaths sends the groups' contours through a BoundsMerger, whose Changed events stream
 * point lists into meshes as they arrive. BuildRoughPaths and BuildFinishPaths then order the
 * results by cutter hand and spindle direction. Layer event handlers watch the source items, prune
 * removed or re-sorted items, and flag the toolpaths for regeneration. The saved radius and
 * stepover, the flags and the computed paths are written and read by key through WriteTo and
 * ReadFrom.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Geometry
{
	public class TimelineTrackGroup : Shape3D, IEntityContainer
	{
		/// <summary>
		/// Set by the layer event handlers, from a settings lookup, once source geometry changes
		/// under existing toolpaths. OnItemReplaced does nothing while it is set, and it is cleared
		/// whenever the item list becomes empty.
		/// </summary>
		private bool needsRegeneration;

		/// <summary>
		/// Maps the keys ReadFrom accepts to switch cases. It is shared by all instances and built
		/// on the first keyed read.
		/// </summary>
		private static Dictionary<string, int> propertyKeys;

		/// <summary>
		/// Source items, kept unique by AddItem. The layer handlers prune this list and groups
		/// together, so each group keeps a representative here where possible.
		/// </summary>
		private List<DrawingItem> items;

		private List<List<DrawingItem>> groups;

		private List<PointList> pointLists;

		/// <summary>
		/// Scene mesh handles, one per drawn point list with two or more points. They must be
		/// released through scene.RemoveMesh rather than just dropped.
		/// </summary>
		private List<ResourceHandle> meshes;

		private List<CachedArcs> markers;

		private List<Contour> roughPaths;

		private List<Contour> finishPaths;

		private List<Contour> roughContours;

		private List<Contour> finishContours;

		private bool settingsStored;

		private bool climbMilling;

		/// <summary>
		/// User or file values for the tool radius and stepover. toolRadius and stepover below are
		/// the working values that GenerateToolpaths derives from these or from a library tool.
		/// </summary>
		private double savedStepover;

		private double savedRadius;

		private bool enabled;

		private bool useToolLibrary;

		private bool linkPasses;

		private double toolRadius;

		private double stepover;

		/// <summary>
		/// True while ReloadModel generates paths, so that StopAnimation does not rebuild the
		/// meshes that OnPathsGenerated has just created.
		/// </summary>
		private bool suppressRebuild;

		private List<Contour> keptPaths;

		private List<Contour> discardedPaths;

		/// <summary>
		/// Layers that currently carry this shape's three change handlers, with no duplicates, so
		/// UnsubscribeLayers can detach exactly those.
		/// </summary>
		private List<ShapeGroup2> layers;

		private MillCutter cutter;

		/// <summary>
		/// The merger from the latest generation, kept so ResetAxes can flush it.
		/// </summary>
		private BoundsMerger merger;

		private double finishStepover;

		private double finishDepth;

		[System.Security.SecuritySafeCritical]
		static TimelineTrackGroup()
		{
			// Initializes the string decoder before any instance or the static key table calls it.
			StringDecoder.Initialize();
		}

		public override bool IsEnabled()
		{
			return enabled;
		}
		
		public override void SetEnabled(bool value)
		{
			// The stored flag changes only. Nothing is regenerated or redrawn here.
			SetEnabledCore(value);
		}
		
		public bool IsInitialized()
		{
			// Returns true only while no source items have been added.
			return items.Count == 0;
		}

		public override List<DrawingItem> GetSegments()
		{
			return items;
		}

		/// <summary>
		/// Starts as a pocket operation with every list empty. Climb milling comes from a stored
		/// setting that defaults to true, and the name gets a fresh document instance id.
		/// </summary>
		public TimelineTrackGroup(VertexBufferManager manager) : base(manager)
		{
			model = OperationKind.Pocket;
			climbMilling = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString4(1467998801), true);
			items = new List<DrawingItem>();
			groups = new List<List<DrawingItem>>();
			pointLists = new List<PointList>();
			meshes = new List<ResourceHandle>();
			markers = new List<CachedArcs>();
			enabled = true;
			useToolLibrary = true;
			linkPasses = true;
			roughContours = new List<Contour>();
			finishContours = new List<Contour>();
			name = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998883)), StringDecoder.DecodeString4(1467998816), Document2.NextInstanceId().ToString(), 560, 587);
			layers = new List<ShapeGroup2>();
		}
		
		public override void Dispose()
		{
			// Handlers are detached first, so layer events no longer reach this object once its
			// lists are nulled. GenerateToolpaths recreates meshes, markers and pointLists if it
			// runs after this.
			UnsubscribeLayers();
			base.Dispose();
			if (pointLists != null)
			{
				foreach (PointList item in pointLists)
				{
					item.Clear();
				}
				pointLists = null;
			}
			ClearMeshes();
			meshes = null;
			markers = null;
		}

		/// <summary>
		/// Frees the GPU meshes and the marker objects but keeps the point lists, so StopAnimation
		/// can rebuild the drawing from them later.
		/// </summary>
		private void ClearMeshes()
		{
			if (meshes != null)
			{
				foreach (ResourceHandle item in meshes)
				{
					scene.RemoveMesh(item);
				}
				meshes.Clear();
			}
			if (markers != null)
			{
				foreach (CachedArcs item in markers)
				{
					item.Dispose();
				}
				markers.Clear();
			}
		}

		protected override Shape3D Clone()
		{
			// Produces a fresh instance on the same scene. No items, settings or paths are carried
			// over.
			return new TimelineTrackGroup(scene);
		}
		
		/// <summary>
		/// Adds the children, then regroups them. Setting isSelected first makes the meshes and
		/// markers built by StopAnimation use the default colour instead of the shape colour.
		/// </summary>
		public override void SetChildren(List<DrawingItem> children)
		{
			foreach (DrawingItem child in children)
			{
				AddItem(child);
			}
			isSelected = true;
			RebuildGroups();
			if (groups.Count > 0)
			{
				pointLists = AddContours(groups);
				StopAnimation();
			}
		}
		
		public override void ResetState()
		{
			UnsubscribeLayers();
			items.Clear();
		}
		
		/// <summary>
		/// Duplicates are ignored, so items read twice from a file, or added again by a handler,
		/// appear once.
		/// </summary>
		public void AddItem(DrawingItem item)
		{
			if (items.Contains(item))
			{
				return;
			}
			items.Add(item);
		}

		private void SubscribeLayers()
		{
			foreach (List<DrawingItem> item in groups)
			{
				foreach (DrawingItem item2 in item)
				{
					SubscribeLayer(item2);
				}
			}
		}

		private void UnsubscribeLayers()
		{
			foreach (ShapeGroup2 item in layers)
			{
				// New delegates are passed here. This relies on delegate equality by target and
				// method to match the ones added in SubscribeLayer.
				item.RemoveItemRemovingHandler(new ChangeHandler(OnItemRemoving));
				item.RemoveItemReplacedHandler(new ChangeHandler(OnItemReplaced));
				item.RemoveItemSortedHandler(new ChangeHandler(OnItemsSorted));
			}
			layers.Clear();
		}

		/// <summary>
		/// Attaches each distinct layer once, even when many items share it. Items that are null or
		/// have no layer are skipped.
		/// </summary>
		private void SubscribeLayer(DrawingItem item)
		{
			if (item == null)
			{
				return;
			}
			if (item.Layer == null)
			{
				return;
			}
			if (layers.Contains(item.Layer))
			{
				return;
			}
			ShapeGroup2 layer = item.Layer;
			layers.Add(layer);
			layer.AddItemRemovingHandler(new ChangeHandler(OnItemRemoving));
			layer.AddItemReplacedHandler(new ChangeHandler(OnItemReplaced));
			layer.AddItemSortedHandler(new ChangeHandler(OnItemsSorted));
		}

		/// <summary>
		/// Handles only the first group that contains the removed element. If the element was also
		/// in items, the group's first remaining member takes its place, so the group can still be
		/// found from items when it is regrouped later.
		/// </summary>
		private void OnItemRemoving(object sender, ArcEventArgs e)
		{
			foreach (List<DrawingItem> item in groups)
			{
				if (!item.Contains(e.GetElement()))
				{
					continue;
				}
				item.Remove(e.GetElement());
				if (items.Contains(e.GetElement()))
				{
					items.Remove(e.GetElement());
					if (item.Count > 0 && !items.Contains(item[0]))
					{
						items.Add(item[0]);
					}
				}
				needsRegeneration = SettingsStore2.FieldAccessor.GetBool(StringDecoder.ResolveString(1017064660), true);
				canvas.RefreshShape(this);
				break;
			}
			// With no items left there is nothing to regenerate, so the flag is dropped and the
			// canvas is told the shape changed.
			if (items.Count == 0)
			{
				needsRegeneration = false;
				base.GetCanvas().NotifyChanged(this);
			}
		}

		/// <summary>
		/// Matches the replaced element by ZOrder. The break leaves only the inner loop, so the
		/// refresh can run once for each group that holds a match.
		/// </summary>
		private void OnItemReplaced(object sender, ArcEventArgs e)
		{
			if (needsRegeneration)
			{
				return;
			}
			foreach (List<DrawingItem> item in groups)
			{
				foreach (DrawingItem item2 in item)
				{
					if (item2.ZOrder == e.GetElement().ZOrder)
					{
						needsRegeneration = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString2(1906432746), true);
						if (canvas != null)
						{
							canvas.RefreshShape(this);
						}
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// For every group, each re-sorted element's counterpart is looked up with
		/// FindMatchingItem. The counterpart is removed from the group and the element from items,
		/// then the shape is flagged and refreshed for each hit.
		/// </summary>
		private void OnItemsSorted(object sender, ArcEventArgs e)
		{
			foreach (List<DrawingItem> item in groups)
			{
				foreach (DrawingItem element in e.GetElements())
				{
					DrawingItem match = FindMatchingItem(element, item);
					if (match == null)
					{
						continue;
					}
					item.Remove(match);
					if (items.Contains(element))
					{
						items.Remove(element);
					}
					needsRegeneration = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecryptString(1890623720), true);
					if (canvas != null)
					{
						canvas.RefreshShape(this);
					}
				}
			}
			if (items.Count == 0)
			{
				needsRegeneration = false;
				base.GetCanvas().NotifyChanged(this);
			}
		}

		private void SetEnabledCore(bool value)
		{
			if (enabled == value)
			{
				return;
			}
			enabled = value;
		}
		
		protected override void ApplyUnitSettings()
		{
			// The tool is synced before the base class applies the new units.
			UpdateToolState();
			base.ApplyUnitSettings();
		}

		public override void UpdateToolState()
		{
			if (canvas != null)
			{
				// The tool is recomputed only when the canvas tool differs by reference from the
				// cached cutter. For example, tolerance 10 gives radius 5; a stepover of 0 becomes
				// 5, and a stepover of 12 is clamped to 10.
				CamOperation tool = ItemCollection2.Instance.FindById(canvas.GetToolId());
				if (!ReferenceEquals(cutter, tool))
				{
					cutter = (MillCutter)tool;
					toolRadius = cutter.GetTolerance() / 2.0;
					stepover = cutter.StepOver();
					if (stepover == 0.0)
					{
						stepover = toolRadius;
					}
					if (stepover > cutter.GetTolerance())
					{
						stepover = cutter.GetTolerance();
					}
					finishStepover = canvas.GetFinishStepover();
					finishDepth = canvas.GetFinishDepth();
				}
			}
			base.UpdateToolState();
		}

		public override void Update()
		{
			// Reacts only to a change of the canvas finish stepover outside loading. The relayout
			// also depends on a stored setting that defaults to true.
			if (!isLoading && finishStepover != canvas.GetFinishStepover())
			{
				finishStepover = canvas.GetFinishStepover();
				finishDepth = canvas.GetFinishDepth();
				if (SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString6(224054083), true))
				{
					UpdateLayout();
				}
			}
			base.Update();
		}

		protected override void ResetAxes()
		{
			if (merger != null)
			{
				merger.Flush();
			}
		}
		
		public override void PositionLayers()
		{
			// isBusy brackets this loop so that a ReloadModel triggered meanwhile returns at once.
			if (!isVisible || isLoading)
			{
				return;
			}
			isBusy = true;
			foreach (ResourceHandle item in meshes)
			{
				scene.SetIndexRange(item, scene.Context.GetIndexCount());
			}
			isBusy = false;
		}
		
		public override void Apply()
		{
			if (!isVisible || isLoading)
			{
				return;
			}
			isBusy = true;
			// Markers are refreshed only while the shape is active.
			if (isActive)
			{
				foreach (CachedArcs item in markers)
				{
					item.UpdateMarker();
				}
			}
			isBusy = false;
		}
		
		/// <summary>
		/// Rebuilds the groups and the toolpaths and logs how long this took. While a file is
		/// loading, no new paths are computed: the meshes are cleared, and StopAnimation redraws
		/// the point lists that were read from the file.
		/// </summary>
		protected override void ReloadModel()
		{
			if (isBusy)
			{
				return;
			}
			Logger2.Log(new object[] { SplineShape.SelectString(StringDecoder.DecodeString6(224054101), name, StringDecoder.Decrypt(957506099), 253, 134) });
			DateTime start = CrossMarker.GetNow(89, 29);
			if (!isLoading)
			{
				canvas.GetHost().ShowProgress(name);
			}
			isSelected = false;
			UnsubscribeLayers();
			groups.Clear();
			RebuildGroups();
			if (groups.Count > 0)
			{
				// During live generation OnPathsGenerated has already built the meshes. This flag
				// makes the StopAnimation call below keep them; the flag is cleared before the
				// layers are re-subscribed.
				suppressRebuild = true;
				if (isLoading)
				{
					ClearMeshes();
				}
				else
				{
					GenerateToolpaths();
				}
				if (!isLoading)
				{
					canvas.GetHost().ShowProgress(name);
				}
				StopAnimation();
				suppressRebuild = false;
				SubscribeLayers();
			}
			// The elapsed time goes into a single log line built from time components and the
			// milliseconds.
			TimeSpan elapsed = PathHelper.Subtract(CrossMarker.GetNow(598, 530), start, 244, 162);
			Logger2.Log(new object[] { string.Concat(new object[]
			{
				StringDecoder.DecodeString3(1540053336),
				SecondSampleEntries.GetTimeComponent(ref elapsed, 984, 921),
				StringDecoder.DecryptString2(687115586),
				ImageAsset.GetMinutes(ref elapsed, 297, 268),
				StringDecoder.DecodeString3(1540053429),
				SecondSampleEntries.GetTimeComponent(ref elapsed, 853, 791),
				StringDecoder.DecryptString2(687115586),
				elapsed.Milliseconds
			}) });
			if (!isLoading)
			{
				canvas.GetHost().HideProgress();
			}
		}

		/// <summary>
		/// Groups are rebuilt from items, with the enabled flag passed to GroupChains. With no
		/// items the groups stay empty, so no layers get subscribed.
		/// </summary>
		private void RebuildGroups()
		{
			UnsubscribeLayers();
			groups.Clear();
			if (items.Count > 0)
			{
				groups = DrawingItem.GroupChains(items, enabled);
			}
			SubscribeLayers();
		}
		
		protected override void StopAnimation()
		{
			// Rebuilds all meshes and markers from pointLists while loading, or whenever
			// generation is not in progress. Lists of one point or none get neither a mesh nor a
			// marker.
			if (isLoading || (meshes != null && !suppressRebuild))
			{
				foreach (ResourceHandle item in meshes)
				{
					scene.RemoveMesh(item);
				}
				meshes.Clear();
				foreach (CachedArcs item2 in markers)
				{
					item2.Dispose();
				}
				markers.Clear();
				foreach (PointList item3 in pointLists)
				{
					if (item3.Count > 1)
					{
						meshes.Add(scene.CreateColoredMesh(item3, isSelected ? Shape3D.defaultColor : color));
					}
					AddDirectionMarkers(item3);
				}
			}
			base.StopAnimation();
		}
		
		/// <summary>
		/// Recolours the existing meshes and markers in place to the display colour, without
		/// rebuilding them.
		/// </summary>
		protected override void StartAnimation()
		{
			foreach (ResourceHandle item in meshes)
			{
				scene.FillColor(item, displayColor);
			}
			foreach (CachedArcs item2 in markers)
			{
				item2.SetColor(displayColor);
			}
			base.StartAnimation();
		}
		
		/// <summary>
		/// Places an arrow on the middle segment, pointing toward its end. With 5 points, index is
		/// 5/2-1 = 1 and next is 2; with 2 or 3 points it uses points 0 and 1.
		/// </summary>
		private void AddDirectionMarkers(PointList points)
		{
			if (points.Count <= 1)
			{
				return;
			}
			int index = points.Count / 2 - 1;
			int next = index + 1;
			markers.Add(new CachedArcs(VectorMath.Direction(points[index], points[next]), points[next], isSelected ? Shape3D.defaultColor : color, scene));
		}

		/// <summary>
		/// Resets the progress bar and all drawn output, then recomputes the working tool values.
		/// It arranges the contours through a new merger, whose Changed events draw each batch as
		/// it is produced, and finally orders the rough and finish paths.
		/// </summary>
		private void GenerateToolpaths()
		{
			if (canvas != null)
			{
				canvas.GetHost().ResetProgress();
			}
			if (meshes == null)
			{
				meshes = new List<ResourceHandle>();
			}
			foreach (ResourceHandle item in meshes)
			{
				scene.RemoveMesh(item);
			}
			meshes.Clear();
			if (markers == null)
			{
				markers = new List<CachedArcs>();
			}
			foreach (CachedArcs item2 in markers)
			{
				item2.Dispose();
			}
			markers.Clear();
			if (pointLists == null)
			{
				pointLists = new List<PointList>();
			}
			pointLists.Clear();
			// Library tool values override the saved ones only when the library is enabled and the
			// canvas tool index is within range.
			toolRadius = savedRadius;
			stepover = savedStepover;
			if (useToolLibrary && canvas != null && ItemCollection2.Instance.HasItems() && canvas.GetToolIndex() >= 0 && canvas.GetToolIndex() < ItemCollection2.Instance.Count)
			{
				cutter = (MillCutter)ItemCollection2.Instance[canvas.GetToolIndex()];
				toolRadius = cutter.GetTolerance() / 2.0;
				stepover = cutter.StepOver();
				if (stepover == 0.0)
				{
					stepover = toolRadius;
				}
				if (stepover > cutter.GetTolerance())
				{
					stepover = cutter.GetTolerance();
				}
			}
			// Fallbacks: with saved radius 3 and stepover 0, the stepover becomes 3. When both are
			// 0 the stepover becomes 6.0.
			if (stepover == 0.0 && toolRadius != 0.0)
			{
				stepover = toolRadius;
			}
			if (stepover == 0.0 && toolRadius == 0.0)
			{
				stepover = 6.0;
			}
			// Only the first generation writes its derived values back into the saved fields.
			// Later runs start from those saved values.
			if (!settingsStored)
			{
				savedRadius = toolRadius;
				savedStepover = stepover;
				settingsStored = true;
			}
			double roughStep = stepover;
			double finishStep = stepover;
			// A positive finish stepover from the canvas replaces the finish step. Otherwise rough
			// and finish share the same step.
			if (finishStepover > 0.0)
			{
				finishStep = finishStepover;
			}
			roughContours.Clear();
			finishContours.Clear();
			merger = new BoundsMerger();
			// Subscribed only around ArrangeItems, so OnPathsGenerated handles only this run's
			// batches. The second argument passes the tool diameter, twice toolRadius.
			merger.Changed += new TrackChangedHandler(OnPathsGenerated);
			List<Contour> list = ToContours(groups);
			// Contours are flipped according to the climb setting before they are arranged.
			MeshExtensions.ReverseAndSetFlag(list, climbMilling);
			roughContours.AddRange(merger.ArrangeItems(list, toolRadius * 2.0, finishStep, roughStep, linkPasses));
			finishContours.AddRange(merger.Extras());
			merger.Changed -= new TrackChangedHandler(OnPathsGenerated);
			keptPaths = merger.Kept();
			discardedPaths = merger.Discarded();
			// Rough paths must be built before finish paths only in the sense that both read the
			// contours filled above; both read the cutter's hand only when a library tool was
			// selected here or in UpdateToolState.
			BuildRoughPaths();
			BuildFinishPaths();
		}

		/// <summary>
		/// Forces each non-empty batch clockwise for climb milling and counterclockwise otherwise,
		/// then draws it. The viewport refresh and DoEvents let the view repaint during a long
		/// generation; the batch is appended to pointLists afterward.
		/// </summary>
		private void OnPathsGenerated(object sender, ContourListEventArgs e)
		{
			List<PointList> list = MeshExtensions.ToPointLists(e.Items);
			foreach (PointList item in list)
			{
				if (item.Count <= 0)
				{
					continue;
				}
				if (climbMilling)
				{
					PathMath.MakeClockwise(item);
				}
				else
				{
					PathMath.MakeCounterClockwise(item);
				}
				if (meshes == null)
				{
					continue;
				}
				meshes.Add(scene.CreateColoredMesh(item, isSelected ? Shape3D.defaultColor : color));
				AddDirectionMarkers(item);
			}
			canvas.GetHost().GetViewport().Context.Refresh();
			ThreadHelper.DoEvents();
			pointLists.AddRange(list);
		}

		/// <summary>
		/// Rough paths are reversed when climbMilling holds, or its inverse for a left-hand cutter.
		/// A counterclockwise spindle flips that again. For example, climb with a left-hand cutter
		/// and a counterclockwise spindle gives false, then true.
		/// </summary>
		private void BuildRoughPaths()
		{
			bool reversePaths = climbMilling;
			canvas.GetHost().ShowProgress(Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998882)));

			ProgressHelper.SetProgress(100);
			List<ShapeGroup3> list = BoundsMerger.WrapItems(MeshExtensions.ToAlternateList(roughContours));
			if (cutter != null && cutter.GetExtraSize() == CutterShape.RightHand)
			{
				reversePaths = climbMilling;
			}
			if (cutter != null && cutter.GetExtraSize() == CutterShape.LeftHand)
			{
				reversePaths = !climbMilling;
			}
			if (!canvas.IsSpindleClockwise())
			{
				reversePaths = !reversePaths;
			}
			// Each rough contour's orientation is then set from climbMilling, after any reversal
			// of the list order.
			roughPaths = BoundsMerger.UnwrapItems(list, true);
			if (reversePaths)
			{
				roughPaths.Reverse();
			}
			MeshExtensions.SimplifyOutline(roughPaths);
			foreach (Contour item in roughPaths)
			{
				item.EnsureOrientation(climbMilling);
			}
			ProgressHelper.SetProgress(100);
			canvas.GetHost().HideProgress();
		}

		/// <summary>
		/// Same ordering rule as the rough paths, but the default is the inverse of climbMilling,
		/// and a right-hand cutter sets it back to climbMilling before the spindle flip.
		/// </summary>
		private void BuildFinishPaths()
		{
			bool reversePaths = !climbMilling;
			canvas.GetHost().ShowProgress(Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432542)));

			ProgressHelper.SetProgress(100);
			List<ShapeGroup3> list = BoundsMerger.WrapItems(MeshExtensions.ToAlternateList(finishContours));
			if (cutter != null && cutter.GetExtraSize() == CutterShape.RightHand)
			{
				reversePaths = climbMilling;
			}
			if (cutter != null && cutter.GetExtraSize() == CutterShape.LeftHand)
			{
				reversePaths = !climbMilling;
			}
			if (!canvas.IsSpindleClockwise())
			{
				reversePaths = !reversePaths;
			}
			finishPaths = BoundsMerger.FlattenItems(list, !climbMilling, true);
			if (reversePaths)
			{
				finishPaths.Reverse();
			}
			MeshExtensions.SimplifyOutline(finishPaths);
			ProgressHelper.SetProgress(100);
			canvas.GetHost().HideProgress();
		}

		public override int[] GetIndices()
		{
			// With the tool library on, indices 3 and 4 (saved radius and stepover) are returned
			// here. Otherwise they are prepended to the extended order below.
			if (useToolLibrary)
			{
				return new int[2]
				{
					3,
					4
				};
			}
			return base.GetIndices();
		}
		
		public override int[] GetExtendedOrder()
		{
			List<int> list = new List<int>();
			if (!useToolLibrary)
			{
				list.AddRange(new int[2]
				{
					3,
					4
				});
			}
			list.AddRange(base.GetExtendedOrder());
			return list.ToArray();
		}

		/// <summary>
		/// Indices 0 to 4 are this shape's own properties, and higher indices go to the base class.
		/// This numbering matches GetLabel, GetPropertyCount and SetPropertyValue.
		/// </summary>
		public override object GetItem(int index)
		{
			switch (index)
			{
				case 0:
					return climbMilling;
				case 1:
					return linkPasses;
				case 2:
					return useToolLibrary;
				case 3:
					return savedRadius;
				case 4:
					return savedStepover;
				default:
					return base.GetItem(index);
			}
		}

		public override string GetLabel(int index)
		{
			switch (index)
			{
				case 0:
					return StringDecoder.ResolveString(1017064483);
				case 1:
					return StringDecoder.DecodeString6(224054082);
				case 2:
					return StringDecoder.DecodeString2(1906432743);
				case 3:
					return StringDecoder.DecodeString4(1467998881);
				case 4:
					return StringDecoder.DecodeString3(1540053337);
				default:
					return base.GetLabel(index);
			}
		}

		public override int GetPropertyCount()
		{
			return 5 + base.GetPropertyCount();
		}

		public override bool SetPropertyValue(int index, object value)
		{
			switch (index)
			{
				case 0:
					// Changing the milling direction only reorders the existing contours and
					// redraws the rough paths. No new arrangement is computed.
					climbMilling = (bool)value;
					BuildRoughPaths();
					BuildFinishPaths();
					pointLists = MeshExtensions.ToPointLists(roughPaths);
					StopAnimation();
					return true;
				case 1:
					linkPasses = (bool)value;
					needsRegeneration = true;
					UpdateLayout();
					return true;
				case 2:
					useToolLibrary = (bool)value;
					UpdateCutterSettings();
					// Returns false even though the tool settings were re-evaluated.
					return false;
				case 3:
					// While the tool library is on, radius and stepover edits fall through to the
					// base class. Otherwise a changed, normalized value is stored and triggers a
					// relayout; an unchanged one returns true without work.
					if (useToolLibrary)
					{
						break;
					}
					double radius = DrillToolpath2.Normalize(ValueConverter2.ToDouble(value, savedRadius), 151, 138);
					if (radius != savedRadius)
					{
						savedRadius = radius;
						needsRegeneration = true;
						UpdateLayout();
					}
					return true;
				case 4:
					if (useToolLibrary)
					{
						break;
					}
					double step = DrillToolpath2.Normalize(ValueConverter2.ToDouble(value, savedStepover), 983, 970);
					if (step != savedStepover)
					{
						savedStepover = step;
						needsRegeneration = true;
						UpdateLayout();
					}
					return true;
			}
			return base.SetPropertyValue(index, value);
		}

		/// <summary>
		/// Works out what the radius and stepover would be and asks for a relayout only when they
		/// differ from the current working values. It stores neither; a library tool is cached in
		/// cutter.
		/// </summary>
		private void UpdateCutterSettings()
		{
			double radius = savedRadius;
			double step = savedStepover;
			if (useToolLibrary && canvas != null && ItemCollection2.Instance.HasItems() && canvas.GetToolIndex() >= 0 && canvas.GetToolIndex() < ItemCollection2.Instance.Count)
			{
				cutter = (MillCutter)ItemCollection2.Instance[canvas.GetToolIndex()];
				radius = cutter.GetTolerance() / 2.0;
				step = cutter.StepOver();
				if (step == 0.0)
				{
					step = radius * 0.75;
				}
				if (step > cutter.GetTolerance())
				{
					step = cutter.GetTolerance();
				}
			}
			if (step == 0.0 && radius != 0.0)
			{
				step = radius / 2.0;
			}
			if (step == 0.0 && radius == 0.0)
			{
				step = 6.0;
			}
			if (radius != toolRadius || step != stepover)
			{
				UpdateLayout();
			}
		}

		protected override void ReadFrom(BinaryReader reader, string key, DrawingDocument document)
		{
			// Keys not in the table are ignored, and so is a null key. The enabled override below
			// applies in every case.
			if (key != null)
			{
				if (propertyKeys == null)
				{
					propertyKeys = new Dictionary<string, int>(15)
					{
						{
							StringDecoder.DecodeString2(1906432706),
							0
						},
						{
							StringDecoder.DecodeString3(1540053338),
							1
						},
						{
							StringDecoder.DecodeString6(224054081),
							2
						},
						{
							StringDecoder.DecodeString4(1467998880),
							3
						},
						{
							StringDecoder.ResolveString(1017064482),
							4
						},
						{
							StringDecoder.DecodeString2(1906432537),
							5
						},
						{
							StringDecoder.DecodeString3(1540053339),
							6
						},
						{
							StringDecoder.DecodeString6(224054080),
							7
						},
						{
							StringDecoder.DecodeString4(1467998803),
							8
						},
						{
							StringDecoder.ResolveString(1017064485),
							9
						},
						{
							StringDecoder.DecodeString5(1434660575),
							10
						},
						{
							StringDecoder.DecodeString6(224054106),
							11
						},
						{
							StringDecoder.DecryptString2(687115597),
							12
						},
						{
							StringDecoder.DecodeString2(1906432514),
							13
						},
						{
							StringDecoder.DecodeString(540082029),
							14
						}
					};
				}
				int value;
				if (propertyKeys.TryGetValue(key, out value))
				{
					switch (value)
					{
						case 0:
							climbMilling = ElementList.ReadFlag(reader, 931, 907);
							break;
						case 1:
							savedStepover = BinaryHelpers.ReadBinaryDouble(reader, 433, 461);
							break;
						case 2:
							savedRadius = BinaryHelpers.ReadBinaryDouble(reader, 580, 568);
							break;
						case 3:
							enabled = ElementList.ReadFlag(reader, 300, 260);
							break;
						case 4:
							useToolLibrary = ElementList.ReadFlag(reader, 597, 637);
							break;
						case 5:
							linkPasses = ElementList.ReadFlag(reader, 76, 100);
							break;
						case 6:
							toolRadius = BinaryHelpers.ReadBinaryDouble(reader, 803, 863);
							break;
						case 7:
							stepover = BinaryHelpers.ReadBinaryDouble(reader, 990, 930);
							break;
						case 8:
							finishStepover = BinaryHelpers.ReadBinaryDouble(reader, 120, 4);
							break;
						case 9:
							finishDepth = BinaryHelpers.ReadBinaryDouble(reader, 482, 414);
							break;
						case 10:
							pointLists = new List<PointList>();
							PolylineComparer.ReadLists(pointLists, reader);
							break;
						case 11:
							roughContours = new List<Contour>();
							MeshExtensions.ReadElements(roughContours, reader);
							break;
						case 12:
							roughPaths = new List<Contour>();
							MeshExtensions.ReadElements(roughPaths, reader);
							// Reading the rough paths also rebuilds roughContours from them, so
							// the saved paths replace any contours read under the earlier key.
							roughContours = MeshExtensions.ToAlternateList(roughPaths);
							break;
						case 13:
							finishPaths = new List<Contour>();
							MeshExtensions.ReadElements(finishPaths, reader);
							finishContours = MeshExtensions.ToAlternateList(finishPaths);
							break;
						case 14:
						{
							// Items are stored as a count followed by Int32 ids. Each id is looked
							// up in the document's default layer, which must already be populated
							// when this runs.
							int itemCount = Polyline3D.ReadInteger(reader, 502, 482);
							int itemIndex = 0;
							while (itemIndex < itemCount)
							{
								int itemZOrder = reader.ReadInt32();
								AddItem(canvas.GetHost().GetDocument().DefaultLayer().FindItemById(itemZOrder));
								itemIndex++;
							}
							break;
						}
					}
				}
			}
			// Documents whose version is below this value always load as enabled, whatever the
			// stored flag said.
			if (DrawingDocument.Version < 2006u)
			{
				enabled = true;
			}
		}

		protected override void WriteTo(BinaryWriter writer)
		{
			BinaryHelper.Write(writer, StringDecoder.DecodeString6(224054155), climbMilling);
			BinaryHelper.Write(writer, StringDecoder.DecodeString5(1434660568), savedStepover);
			BinaryHelper.Write(writer, StringDecoder.ResolveString(1017064484), savedRadius);
			BinaryHelper.Write(writer, StringDecoder.Decrypt(957506173), enabled);
			BinaryHelper.Write(writer, StringDecoder.DecodeString3(1540053332), useToolLibrary);
			BinaryHelper.Write(writer, StringDecoder.DecryptString(1890623497), linkPasses);
			BinaryHelper.Write(writer, StringDecoder.DecodeString4(1467998879), toolRadius);
			BinaryHelper.Write(writer, StringDecoder.DecodeString(540082026), stepover);
			BinaryHelper.Write(writer, StringDecoder.DecodeString2(1906432536), finishStepover);
			BinaryHelper.Write(writer, StringDecoder.DecryptString2(687115662), finishDepth);
			PolylineComparer.WriteLists(writer, StringDecoder.DecodeString6(224054195), pointLists);
			// The rough paths are always written after their label. The finish paths are written
			// only when they exist, so a reader must accept that block being absent.
			RouteGenerator.WriteLabel(writer, StringDecoder.DecodeString5(1434660569), 468, 472);
			MeshExtensions.WriteElements(roughPaths, writer);
			if (finishPaths != null)
			{
				RouteGenerator.WriteLabel(writer, StringDecoder.DecodeString3(1540053333), 241, 253);
				MeshExtensions.WriteElements(finishPaths, writer);
			}
			// Items are written by ZOrder, which is the id ReadFrom passes to FindItemById.
			BinaryHelper.Write(writer, StringDecoder.Decrypt(957506225), items.Count);
			foreach (DrawingItem item in items)
			{
				PrioritizedPlacement.WriteInt(writer, item.ZOrder, 527, 576);
			}
		}
		
		/// <summary>
		/// Rough paths are included always, and finish paths only when no separate finish stepover
		/// is set. Each contour is offset and then ramped from start to end.
		/// </summary>
		public override List<Contour> Tessellate(double start, double offset, double end, double step)
		{
			List<Contour> list = new List<Contour>();
			List<Contour> pathContours = new List<Contour>();
			if (roughPaths != null)
			{
				pathContours.AddRange(MeshExtensions.ToAlternateList(roughPaths));
			}
			if (finishStepover == 0.0)
			{
				pathContours.AddRange(MeshExtensions.ToAlternateList(finishPaths));
			}
			foreach (Contour item in pathContours)
			{
				item.OffsetAll(offset);
				list.Add(AddRamp(item, start, offset, end, step));
			}
			return list;
		}

		/// <summary>
		/// Uses only the finish paths, applying the same offset and ramp as Tessellate.
		/// </summary>
		public override List<Contour> CreateLayersByCount(double start, double offset, double end, double step)
		{
			List<Contour> list = new List<Contour>();
			List<Contour> pathContours = new List<Contour>();
			if (finishPaths != null)
			{
				pathContours.AddRange(MeshExtensions.ToAlternateList(finishPaths));
			}
			foreach (Contour item in pathContours)
			{
				item.OffsetAll(offset);
				list.Add(AddRamp(item, start, offset, end, step));
			}
			return list;
		}

		/// <summary>
		/// Returns the live group list, which the layer handlers change in place.
		/// </summary>
		public List<List<DrawingItem>> GetSegmentGroups()
		{
			return groups;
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
