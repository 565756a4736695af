/*
 * Turns a set of chosen shapes into displayable tool paths. Shapes are gathered uniquely in
 * shapes, split into groups by Shape2.SplitPaths, and turned into curves by a DockLayout using
 * tool radius and step-over; the layout's results are then sorted into outlines and band outlines
 * and drawn as colored segment buffers with direction adorners. UpdateLinks is the central
 * rebuild: it unsubscribes, regroups, recomputes paths (or keeps file-loaded paths while loading),
 * rebuilds buffers and resubscribes. Renderer events on grouped shapes prune groups or flag a
 * refresh, and the element deletes itself once no shapes remain. Ten parameters are exposed by
 * index and persisted by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security;

namespace Geometry
{
	/// <summary>
	/// Holds shapes, their groups, computed paths and the GPU-side buffers drawn for them; the
	/// Material both creates and releases those buffers.
	/// </summary>
	public class ToolPathSet : SketchElement, ContainerNode
	{
		/// <summary>
		/// Runs Bootstrap.EnsureInitialized once, before any member of the type is first used.
		/// </summary>
		[SecuritySafeCritical]
		static ToolPathSet()
		{
			Bootstrap.EnsureInitialized();
		}

		/// <summary>
		/// Reports the filled flag, which Regroup passes to Shape2.SplitPaths.
		/// </summary>
		[SpecialName]
		public override bool IsFilled()
		{
			return this.filled;
		}

		/// <summary>
		/// Selection changes are routed into the filled flag only; no regroup or rebuild follows.
		/// </summary>
		[SpecialName]
		public override void NotifySelection(bool value)
		{
			this.SetFilled(value);
		}

		/// <summary>
		/// True exactly when the shape list is empty.
		/// </summary>
		[SpecialName]
		public bool IsVisible2()
		{
			return this.shapes.Count == 0;
		}

		/// <summary>
		/// Returns the live shapes list, so callers that change it change this element's shapes.
		/// </summary>
		[SpecialName]
		public override List<Shape2> Handles()
		{
			return this.shapes;
		}

		/// <summary>
		/// toolRadius and stepOver start at zero, so GetParam(9) and NormalizeToolSettings fall
		/// back to derived defaults until they are set or read from a file.
		/// </summary>
		public ToolPathSet(GeometryManager manager) : base(manager)
		{
			this.Kind = OperationKind.ToolPathSet;
			// The winding direction comes from an application setting, defaulting to true
			// (clockwise).
			this.clockwise = FontFactory.Api.GetBoolSetting(StringDecoder.ResolveString3(1195819558), true);
			this.groups = new List<List<Shape2>>();
			this.paths = new List<PointList>();
			this.buffers = new List<BufferSlot>();
			this.adorners = new List<LineAdorner>();
			this.filled = true;
			this.useToolSettings = true;
			this.fixedPercentage = true;
			this.percentage = 100.0;
			this.layoutLocked = false;
			this.layoutDirty = true;
			this.layoutFloating = true;
			this.outlines = new List<SegmentPath>();
			this.bandOutlines = new List<SegmentPath>();
			// The label joins a translated prefix, a separator and the next page id.
			this.Label = SyntaxColorizer.JoinThree(Localizer.ResourceLookup.GetTranslation(StringDecoder.DecryptString(65597422)), StringDecoder.DecryptString(65597236), PageManager.NextId().ToString(), 633, 613);
			this.shapes = new List<Shape2>();
			this.renderers = new List<ElementGroup>();
		}

		/// <summary>
		/// Unsubscribing first stops renderer events from reaching a half-disposed element;
		/// afterwards paths, buffers and adorners are null.
		/// </summary>
		public override void Dispose()
		{
			this.UnsubscribeAll();
			base.Dispose();
			if (this.paths != null)
			{
				foreach (PointList path in this.paths)
				{
					path.Clear();
				}
				this.paths = null;
			}
			this.ReleaseBuffers();
			this.buffers = null;
			this.adorners = null;
		}

		/// <summary>
		/// Returns every buffer slot to the Material and disposes every adorner, but leaves both
		/// lists filled; Dispose nulls them and UpdateBounds clears them.
		/// </summary>
		private void ReleaseBuffers()
		{
			if (this.buffers != null)
			{
				foreach (BufferSlot slot in this.buffers)
				{
					this.Material.ReleaseSegment(slot);
				}
			}
			if (this.adorners != null)
			{
				foreach (LineAdorner adorner in this.adorners)
				{
					adorner.Dispose();
				}
			}
		}

		/// <summary>
		/// Used for copying: the new set shares this element's Material as its manager and starts
		/// with no shapes.
		/// </summary>
		protected override SketchElement CreateInstance()
		{
			return new ToolPathSet(this.Material);
		}

		/// <summary>
		/// AddSegment skips duplicates. Marking the set selected makes the new buffers use
		/// DefaultColor. Paths come straight from BuildSegments on the groups, with no DockLayout
		/// run, and nothing changes when grouping yields no groups.
		/// </summary>
		public override void ApplyHandles(List<Shape2> handles)
		{
			using (List<Shape2>.Enumerator enumerator = handles.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Shape2 shape = enumerator.Current;
					this.AddSegment(shape);
				}
			}
			this.IsSelected = true;
			this.Regroup();
			if (this.groups.Count > 0)
			{
				this.paths = this.BuildSegments(this.groups);
				this.UpdateBounds();
			}
		}

		/// <summary>
		/// Drops renderer subscriptions and the shape list; groups and paths are kept as they are.
		/// </summary>
		public override void OnAttached()
		{
			this.UnsubscribeAll();
			this.shapes.Clear();
		}

		/// <summary>
		/// Returns the live group list, not a copy.
		/// </summary>
		[SpecialName]
		public List<List<Shape2>> GetLevel()
		{
			return this.groups;
		}

		/// <summary>
		/// Uniqueness relies on List.Contains, so equal shapes are stored once; a null shape is not
		/// rejected here, and Subscribe later ignores it.
		/// </summary>
		public void AddSegment(Shape2 shape)
		{
			if (!this.shapes.Contains(shape))
			{
				this.shapes.Add(shape);
			}
		}

		/// <summary>
		/// Subscribes to the renderer of each shape in every group; Subscribe removes repeats.
		/// </summary>
		private void SubscribeAll()
		{
			foreach (List<Shape2> list in this.groups)
			{
				foreach (Shape2 shape in list)
				{
					this.Subscribe(shape);
				}
			}
		}

		/// <summary>
		/// Removing with new delegate instances works because delegates with the same target and
		/// method compare equal. The list is cleared so Subscribe can add renderers again.
		/// </summary>
		private void UnsubscribeAll()
		{
			foreach (ElementGroup renderer in this.renderers)
			{
				renderer.RemoveModifiedHandler(new ChangeHandler(this.OnRendererModified));
				renderer.RemoveMovedHandler(new ChangeHandler(this.OnRendererMoved));
				renderer.RemoveResizedHandler(new ChangeHandler(this.OnRendererResized));
			}
			this.renderers.Clear();
		}

		/// <summary>
		/// A renderer shared by several shapes gets one set of handlers. Null shapes and shapes
		/// without a renderer are skipped.
		/// </summary>
		private void Subscribe(Shape2 shape)
		{
			if (shape == null)
			{
				return;
			}
			if (shape.Renderer() == null)
			{
				return;
			}
			if (this.renderers.Contains(shape.Renderer()))
			{
				return;
			}
			ElementGroup renderer = shape.Renderer();
			this.renderers.Add(renderer);
			renderer.AddModifiedHandler(new ChangeHandler(this.OnRendererModified));
			renderer.AddMovedHandler(new ChangeHandler(this.OnRendererMoved));
			renderer.AddResizedHandler(new ChangeHandler(this.OnRendererResized));
		}

		/// <summary>
		/// Shapes are matched by ZIndex, not by reference. In each group the first match is
		/// removed; if the event target was a chosen shape it is replaced by that group's first
		/// remaining shape. Example: group [A,B,C] with B modified leaves [A,C], and if B was in
		/// shapes, A takes its place unless already present.
		/// </summary>
		private void OnRendererModified(object sender, EntityEventArgs e)
		{
			using (List<List<Shape2>>.Enumerator enumerator = this.groups.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					List<Shape2> list = enumerator.Current;
					for (int i = 0; i < list.Count; i++)
					{
						Shape2 shape = list[i];
						if (shape.ZIndex() == e.Target().ZIndex())
						{
							list.Remove(shape);
							if (this.shapes.Contains(e.Target()))
							{
								this.shapes.Remove(e.Target());
								if (list.Count > 0 && !this.shapes.Contains(list[0]))
								{
									this.shapes.Add(list[0]);
								}
							}
							// Whether a refresh is requested is read from an application setting,
							// defaulting to true.
							this.NeedsRefresh = FontFactory.Api.GetBoolSetting(StringDecoder.ResolveString2(2082973779), true);
							if (this.Stroke != null)
							{
								this.Stroke.NotifyElementUpdated(this);
							}
							break;
						}
					}
				}
			}
			// With no chosen shapes left, the refresh flag is cleared and the element asks to be
			// deleted.
			if (this.shapes.Count == 0)
			{
				this.NeedsRefresh = false;
				this.Stroke2().DeleteElement(this);
			}
		}

		/// <summary>
		/// Does nothing while a refresh is already pending; it only sets the flag and leaves the
		/// groups as they are. The break ends the inner loop only, so later groups are still
		/// scanned.
		/// </summary>
		private void OnRendererMoved(object sender, EntityEventArgs e)
		{
			if (this.NeedsRefresh)
			{
				return;
			}
			foreach (List<Shape2> list in this.groups)
			{
				foreach (Shape2 shape in list)
				{
					if (shape.ZIndex() == e.Target().ZIndex())
					{
						this.NeedsRefresh = FontFactory.Api.GetBoolSetting(StringDecoder.DecodeString3(1419167276), true);
						if (this.Stroke != null)
						{
							this.Stroke.NotifyElementUpdated(this);
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Like OnRendererModified, but checks every entity carried by the event against each
		/// group, removing at most one match per entity per group.
		/// </summary>
		private void OnRendererResized(object sender, EntityEventArgs e)
		{
			foreach (List<Shape2> list in this.groups)
			{
				foreach (Shape2 entity in e.Entities())
				{
					for (int i = 0; i < list.Count; i++)
					{
						Shape2 shape = list[i];
						if (shape.ZIndex() == entity.ZIndex())
						{
							list.Remove(shape);
							if (this.shapes.Contains(entity))
							{
								this.shapes.Remove(entity);
								if (list.Count > 0 && !this.shapes.Contains(list[0]))
								{
									this.shapes.Add(list[0]);
								}
							}
							this.NeedsRefresh = FontFactory.Api.GetBoolSetting(StringDecoder.DecodeString(1266591413), true);
							if (this.Stroke != null)
							{
								this.Stroke.NotifyElementUpdated(this);
							}
							break;
						}
					}
				}
			}
			if (this.shapes.Count == 0)
			{
				this.NeedsRefresh = false;
				this.Stroke2().DeleteElement(this);
			}
		}

		/// <summary>
		/// Changes the flag only; groups are rebuilt by a later Regroup.
		/// </summary>
		private void SetFilled(bool value)
		{
			if (this.filled == value)
			{
				return;
			}
			this.filled = value;
		}

		/// <summary>
		/// When the library has tools, selects the stroke's chosen tool and derives the radius from
		/// its diameter, for example 10 → 5, then reads both allowances from the stroke.
		/// </summary>
		protected override void RefreshState()
		{
			if (ToolLibrary.Instance.HasTools())
			{
				this.tool = (MillTool)ToolLibrary.Instance[this.Stroke.GetSelectedToolIndex()];
				this.toolRadius = this.tool.Diameter / 2.0;
				this.allowance = this.Stroke.GetFinishingAllowance();
				this.secondaryAllowance = this.Stroke.ႨႷႷ();
			}
			base.RefreshState();
		}

		/// <summary>
		/// Acts only outside loading and only when the stroke's finishing allowance differs from
		/// the stored one, so changed is true whenever the block runs; the rebuild is further gated
		/// by an application setting.
		/// </summary>
		public override void Refresh()
		{
			bool changed = false;
			if (!this.IsLoading && this.allowance != this.Stroke.GetFinishingAllowance())
			{
				changed = this.allowance != this.Stroke.GetFinishingAllowance();
				this.allowance = this.Stroke.GetFinishingAllowance();
				this.secondaryAllowance = this.Stroke.ႨႷႷ();
				if (changed && FontFactory.Api.GetBoolSetting(StringDecoder.ResolveString2(2082973779), true))
				{
					this.UpdateLinks();
				}
			}
			base.Refresh();
		}

		/// <summary>
		/// Switches each buffer to line-strip topology, with IsLocked set for the duration of the
		/// change.
		/// </summary>
		public override void OnEditBegin()
		{
			if (!this.IsVisible || this.IsLoading)
			{
				return;
			}
			this.IsLocked = true;
			foreach (BufferSlot slot in this.buffers)
			{
				this.Material.SetTopology(slot, this.Material.Device().LineStripPrimitiveType());
			}
			this.IsLocked = false;
		}

		/// <summary>
		/// Re-measures adorners only when the element is dirty, inside the same IsLocked bracket as
		/// OnEditBegin.
		/// </summary>
		public override void OnPrepare()
		{
			if (!this.IsVisible || this.IsLoading)
			{
				return;
			}
			this.IsLocked = true;
			if (this.IsDirty)
			{
				foreach (LineAdorner adorner in this.adorners)
				{
					adorner.Measure();
				}
			}
			this.IsLocked = false;
		}

		/// <summary>
		/// Skipped while busy. Subscriptions are removed before groups are cleared, so handlers
		/// never point at dropped groups. While loading, paths read from the file are kept and only
		/// the buffers are released; otherwise they are recomputed. If grouping yields no groups,
		/// paths and buffers stay as they were.
		/// </summary>
		public override void UpdateLinks()
		{
			if (this.IsBusy)
			{
				return;
			}
			object[] startLogArgs = new object[1];
			startLogArgs[0] = SyntaxColorizer.JoinThree(StringDecoder.DecodeString2(673209552), this.Label, StringDecoder.ResolveString2(2082973736), 890, 870);
			Logger.WriteLog(startLogArgs);
			// Start time for the elapsed-time log entry written below.
			DateTime now = RectangleShape.CurrentTime(683, 752);
			if (!this.IsLoading)
			{
				this.Stroke.GetWorkspace().RequestNamedRefresh(this.Label);
			}
			this.IsSelected = false;
			this.UnsubscribeAll();
			this.groups.Clear();
			this.Regroup();
			if (this.groups.Count > 0)
			{
				if (!this.IsLoading)
				{
					this.paths = this.ComputePaths();
				}
				else
				{
					this.ReleaseBuffers();
				}
				this.UpdateBounds();
				this.SubscribeAll();
			}
			// Elapsed time is logged as hours, minutes, seconds and milliseconds.
			TimeSpan elapsed = TimeMath.Elapsed(RectangleShape.CurrentTime(935, 1020), now, 815, 791);
			object[] timingLogArgs = new object[1];
			timingLogArgs[0] = StringDecoder.DecodeString2(673209375) + Document3.GetTimeSpanHours(ref elapsed, 864, 852) + StringDecoder.DecodeString(1266591400) + PanelExtensions.GetMinutes(ref elapsed, 740, 643) + StringDecoder.DecodeString2(673209539) + PointMath2.SecondsOf(ref elapsed, 402, 447) + StringDecoder.DecodeString(1266591400) + elapsed.Milliseconds;
			Logger.WriteLog(timingLogArgs);
			if (!this.IsLoading)
			{
				this.Stroke.GetWorkspace().RequestSilentRefresh();
			}
		}

		/// <summary>
		/// Rebuilds groups only when IsDirty; otherwise the groups list is left as is, which in
		/// UpdateLinks means empty after its Clear. Resubscribing afterwards matches subscriptions
		/// to the new groups.
		/// </summary>
		private void Regroup()
		{
			if (!this.IsDirty)
			{
				return;
			}
			this.UnsubscribeAll();
			this.groups.Clear();
			if (this.shapes.Count > 0)
			{
				this.groups = Shape2.SplitPaths(this.shapes, this.filled);
			}
			this.SubscribeAll();
		}

		/// <summary>
		/// Releases old buffers and adorners, then turns each path to the chosen winding. Only
		/// paths with two or more points get a buffer and an adorner. Selected sets draw in
		/// DefaultColor, others in FillColor.
		/// </summary>
		protected override void UpdateBounds()
		{
			if (this.IsLoading || this.buffers != null)
			{
				foreach (BufferSlot slot in this.buffers)
				{
					this.Material.ReleaseSegment(slot);
				}
				this.buffers.Clear();
				foreach (LineAdorner adorner in this.adorners)
				{
					adorner.Dispose();
				}
				this.adorners.Clear();
				foreach (PointList path in this.paths)
				{
					if (this.clockwise)
					{
						ClickBinder2.EnsureClockwise(path);
					}
					else
					{
						ClickBinder2.EnsureCounterClockwise(path);
					}
					if (path.Count > 1)
					{
						this.buffers.Add(this.Material.CreateColoredSegment(path, this.IsSelected ? SketchElement.DefaultColor : this.FillColor));
					}
					this.AddAdorners(path);
				}
			}
			base.UpdateBounds();
		}

		/// <summary>
		/// Recolors every buffer and adorner with LastColor before the base update.
		/// </summary>
		protected override void UpdateTransform()
		{
			foreach (BufferSlot slot in this.buffers)
			{
				this.Material.SetColor(slot, this.LastColor);
			}
			foreach (LineAdorner adorner in this.adorners)
			{
				adorner.SetTint(this.LastColor);
			}
			base.UpdateTransform();
		}

		/// <summary>
		/// Places one marker on the middle segment, at the midpoint and pointing to the later
		/// point. Count 6 gives start 2 and end 3; counts 2 and 3 both give start 0 and end 1.
		/// </summary>
		private void AddAdorners(PointList path)
		{
			if (path.Count <= 1)
			{
				return;
			}
			int markerStart = path.Count / 2 - 1;
			int markerEnd = markerStart + 1;
			if (markerStart < 0)
			{
				markerStart = 0;
			}
			if (markerEnd >= path.Count)
			{
				markerStart--;
			}
			markerEnd = markerStart + 1;
			this.adorners.Add(new LineAdorner(PointMath.Halfway(path[markerStart], path[markerEnd]), path[markerEnd], this.IsSelected ? SketchElement.DefaultColor : this.FillColor, this.Material));
		}

		/// <summary>
		/// With tool settings on and a valid tool index, the radius is half the diameter and the
		/// step-over is the tool feed, capped at the diameter: diameter 6 and feed 8 give radius 3
		/// and step-over 6. A zero step-over then falls back to the radius, or to 6.0 when the
		/// radius is also zero.
		/// </summary>
		private void NormalizeToolSettings()
		{
			if (this.useToolSettings && this.Stroke != null && ToolLibrary.Instance.HasTools() && this.Stroke.GetSelectedToolIndex() >= 0 && this.Stroke.GetSelectedToolIndex() < ToolLibrary.Instance.Count)
			{
				this.tool = (MillTool)ToolLibrary.Instance[this.Stroke.GetSelectedToolIndex()];
				this.workingRadius = this.tool.Diameter / 2.0;
				this.workingStepOver = this.tool.get_Feed();
				if (this.workingStepOver > this.tool.Diameter)
				{
					this.workingStepOver = this.tool.Diameter;
				}
			}
			if (this.workingStepOver == 0.0 && this.workingRadius != 0.0)
			{
				this.workingStepOver = this.workingRadius;
			}
			if (this.workingStepOver == 0.0 && this.workingRadius == 0.0)
			{
				this.workingStepOver = 6.0;
			}
		}

		/// <summary>
		/// Refreshes the layout only once ComputePaths has created it.
		/// </summary>
		protected override void OnInitialize()
		{
			if (this.layout != null)
			{
				this.layout.Refresh();
			}
		}

		/// <summary>
		/// Working values start from the stored radius and step-over and are then normalized; the
		/// first run copies the normalized values back into the stored fields once.
		/// </summary>
		private List<PointList> ComputePaths()
		{
			if (this.Stroke != null)
			{
				this.Stroke.GetWorkspace().RequestFullRefresh();
			}
			this.workingRadius = this.toolRadius;
			this.workingStepOver = this.stepOver;
			this.NormalizeToolSettings();
			if (!this.toolSettingsInitialized)
			{
				this.toolRadius = this.workingRadius;
				this.stepOver = this.workingStepOver;
				this.toolSettingsInitialized = true;
			}
			this.layout = new DockLayout();
			// Only a set made of a single circle shape is laid out uncollapsed.
			if (this.shapes.Count == 1 && this.shapes[0].Layout() == ShapeKind.Circle)
			{
				this.layout.SetCollapsed(false);
			}
			else
			{
				this.layout.SetCollapsed(true);
			}
			this.layout.GetMainCurves().AddRange(this.BuildPaths(this.groups));
			// The build handler is attached only around ComputeLayout, so intermediate results
			// reach OnPathsBuilt while the layout runs.
			this.layout.AddChangeHandler(new BuildHandler(this.OnPathsBuilt));
			this.layout.SetLocked(this.layoutLocked);
			this.layout.SetFloating(this.layoutFloating);
			this.layout.SetEnabled(this.allowance > 0.0);
			// Spacing is the allowance as a percentage of the tool radius: allowance 0.5 with
			// diameter 10 gives 0.5 × 100 / 5 = 10. The tool here is the one last chosen by
			// RefreshState or NormalizeToolSettings.
			if (this.tool.Diameter > 0.0)
			{
				this.layout.SetSpacing(this.allowance * 100.0 / (this.tool.Diameter / 2.0));
			}
			this.layout.SetVisible(this.layoutVisible);
			this.layout.SetDirty(this.layoutDirty);
			this.layout.SetMerged(this.clockwise);
			// The layout is given the working diameter (twice the radius) and the working
			// step-over.
			this.layout.ComputeLayout(this.workingRadius * 2.0, this.workingStepOver);
			this.layout.RemoveChangeHandler(new BuildHandler(this.OnPathsBuilt));
			// These three results are kept in fields so BuildOutlines can run again when only the
			// winding changes.
			this.otherSegments = this.layout.GetOtherSegments();
			this.pendingSegments = this.layout.GetPendingSegments();
			this.altCurves = this.layout.GetAltCurves();
			this.BuildOutlines();
			List<PointList> list = new List<PointList>();
			// Outlines come first in the result, then band outlines, each turned into point lists.
			list.AddRange(PanelExtensions.ToOutlines(this.outlines));
			list.AddRange(PanelExtensions.ToOutlines(this.bandOutlines));
			return list;
		}

		/// <summary>
		/// Each built curve gets the chosen winding, a buffer with no minimum point count, and an
		/// adorner; the buffer list is recreated if it was null. The paths list extended here is
		/// the one in place before ComputePaths returns; UpdateLinks then replaces it, and
		/// UpdateBounds rebuilds all buffers.
		/// </summary>
		private void OnPathsBuilt(object sender, ItemListEventArgs e)
		{
			List<PointList> list = PanelExtensions.ToOutlines(e.Items);
			foreach (PointList path in list)
			{
				if (this.clockwise)
				{
					ClickBinder2.EnsureClockwise(path);
				}
				else
				{
					ClickBinder2.EnsureCounterClockwise(path);
				}
				if (this.buffers == null)
				{
					this.buffers = new List<BufferSlot>();
				}
				this.buffers.Add(this.Material.CreateColoredSegment(path, this.IsSelected ? SketchElement.DefaultColor : this.FillColor));
				this.AddAdorners(path);
			}
			Initializer.Ⴈ();
			this.Stroke.InvalidateWorkspace();
			this.paths.AddRange(list);
		}

		/// <summary>
		/// Fresh lists on each call. Pending segments are flagged with the winding and alternate
		/// curves with the opposite; the band outlines hold the sorted pending segments, then the
		/// sorted alternate curves.
		/// </summary>
		private void BuildOutlines()
		{
			this.outlines = new List<SegmentPath>();
			this.SetFlags(this.pendingSegments, this.clockwise);
			this.SetFlags(this.altCurves, !this.clockwise);
			this.outlines.AddRange(this.otherSegments);
			this.bandOutlines = new List<SegmentPath>();
			this.bandOutlines.AddRange(this.SortPaths(this.pendingSegments));
			this.bandOutlines.AddRange(this.SortPaths(this.altCurves));
		}

		/// <summary>
		/// Indices follow GetParam's numbering: 8 and 9 (radius, step-over) only while tool
		/// settings are used, then 6 and 7.
		/// </summary>
		public override int[] GetIndices()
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
				6,
				7
			});
			return list.ToArray();
		}

		/// <summary>
		/// Adds 6 when the percentage is fixed and 8 and 9 when tool settings are off, then the
		/// base indices.
		/// </summary>
		public override int[] GetFlatIndices()
		{
			List<int> list = new List<int>();
			if (this.fixedPercentage)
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
			list.AddRange(base.GetFlatIndices());
			return list.ToArray();
		}

		/// <summary>
		/// Indices 0–9 match GetParamName and TrySetParam; higher ones go to the base.
		/// </summary>
		public override object GetParam(int index)
		{
			switch (index)
			{
			case 0:
				return this.clockwise;
			case 1:
				return this.layoutLocked;
			case 2:
				return this.layoutFloating;
			case 3:
				return this.layoutVisible;
			case 4:
				return this.layoutDirty;
			case 5:
				return this.fixedPercentage;
			case 6:
				return this.percentage;
			case 7:
				return this.useToolSettings;
			case 8:
				return this.toolRadius;
			case 9:
				// Reading index 9 can write the field: with a step-over of zero or less it becomes
				// half the radius (radius 4 → 2), or 1.0 if that is still not positive.
				if (this.stepOver <= 0.0)
				{
					this.stepOver = this.toolRadius / 2.0;
				}
				if (this.stepOver <= 0.0)
				{
					this.stepOver = 1.0;
				}
				return this.stepOver;
			default:
				return base.GetParam(index);
			}
		}

		/// <summary>
		/// Names for indices 0–9, in the same order as GetParam.
		/// </summary>
		public override string GetParamName(int index)
		{
			switch (index)
			{
			case 0:
				return StringDecoder.DecodeString(1266591321);
			case 1:
				return StringDecoder.ResolveString2(2082973936);
			case 2:
				return StringDecoder.Decode(1825513603);
			case 3:
				return StringDecoder.ResolveString(1296866861);
			case 4:
				return StringDecoder.DecryptString(65597423);
			case 5:
				return StringDecoder.DecodeString(1266591247);
			case 6:
				return StringDecoder.ResolveString2(2082973943);
			case 7:
				return StringDecoder.Decode(1825513602);
			case 8:
				return StringDecoder.ResolveString(1296866860);
			case 9:
				return StringDecoder.DecryptString(65597420);
			default:
				return base.GetParamName(index);
			}
		}

		/// <summary>
		/// Ten own parameters precede the base ones.
		/// </summary>
		public override int ParamCount()
		{
			return 10 + base.ParamCount();
		}

		/// <summary>
		/// Returns true for indices 0, 8 and 9 and false for the other own indices.
		/// </summary>
		public override bool TrySetParam(int index, object value)
		{
			switch (index)
			{
			case 0:
				// Changing the winding re-orients buffers and rebuilds outlines from the kept
				// layout results, with no full recompute.
				this.clockwise = (bool)value;
				this.UpdateBounds();
				this.BuildOutlines();
				return true;
			case 1:
				this.layoutLocked = (bool)value;
				this.UpdateLinks();
				return false;
			case 2:
				this.layoutFloating = (bool)value;
				this.UpdateLinks();
				return false;
			case 3:
				this.layoutVisible = (bool)value;
				this.UpdateLinks();
				return false;
			case 4:
				this.layoutDirty = (bool)value;
				this.UpdateLinks();
				return false;
			case 5:
				this.fixedPercentage = (bool)value;
				this.UpdateLinks();
				return false;
			case 6:
			{
				// The absolute value is accepted only in (0, 100]: -50 becomes 50 and is kept, 150
				// is rejected. A rebuild runs either way.
				double newPercentage = MeshBuilder.AbsoluteValue(ValueConverter2.ConvertToDouble(value, this.percentage), 488, 498);
				if (newPercentage > 0.0 && newPercentage <= 100.0)
				{
					this.percentage = newPercentage;
				}
				this.UpdateLinks();
				return false;
			}
			case 7:
				// Rebuilds only if normalizing gives a radius or step-over that differs from the
				// stored one.
				this.useToolSettings = (bool)value;
				this.NormalizeToolSettings();
				if (this.toolRadius != this.workingRadius || this.stepOver != this.workingStepOver)
				{
					this.UpdateLinks();
				}
				return false;
			case 8:
			{
				// Negative input becomes positive; zero is accepted. A rebuild runs only when the
				// value changes.
				double newRadius = MeshBuilder.AbsoluteValue(ValueConverter2.ConvertToDouble(value, this.toolRadius), 553, 563);
				if (newRadius != this.toolRadius)
				{
					this.toolRadius = newRadius;
					this.UpdateLinks();
				}
				return true;
			}
			case 9:
			{
				// The absolute value must be positive and different from the current step-over to
				// be stored.
				double newStepOver = MeshBuilder.AbsoluteValue(ValueConverter2.ConvertToDouble(value, this.stepOver), 755, 745);
				if (newStepOver != this.stepOver && newStepOver > 0.0)
				{
					this.stepOver = newStepOver;
					this.UpdateLinks();
				}
				return true;
			}
			default:
				return base.TrySetParam(index, value);
			}
		}

		/// <summary>
		/// The name-to-key map is built lazily on first use and shared by all instances through a
		/// static field; unknown names are skipped.
		/// </summary>
		protected override void OnReadExtra(BinaryReader reader, string name, DrillDocument document)
		{
			int key;
			if (name != null)
			{
				if (ToolPathSet.readKeys == null)
				{
					Dictionary<string, int> dictionary = new Dictionary<string, int>(19);
					dictionary.Add(StringDecoder.DecodeString4(877433865), 0);
					dictionary.Add(StringDecoder.DecodeString3(1419167475), 1);
					dictionary.Add(StringDecoder.DecodeString2(673209466), 2);
					dictionary.Add(StringDecoder.DecodeString5(1122166693), 3);
					dictionary.Add(StringDecoder.ResolveString3(1195819656), 4);
					dictionary.Add(StringDecoder.DecodeString4(877433986), 5);
					dictionary.Add(StringDecoder.DecodeString3(1419167474), 6);
					dictionary.Add(StringDecoder.DecodeString2(673209461), 7);
					dictionary.Add(StringDecoder.DecodeString5(1122166694), 8);
					dictionary.Add(StringDecoder.ResolveString3(1195819659), 9);
					dictionary.Add(StringDecoder.Decode(1825513601), 10);
					dictionary.Add(StringDecoder.DecodeString2(673209460), 11);
					dictionary.Add(StringDecoder.ResolveString(1296866867), 12);
					dictionary.Add(StringDecoder.DecodeString4(877433912), 13);
					dictionary.Add(StringDecoder.DecryptString(65597421), 14);
					dictionary.Add(StringDecoder.DecodeString5(1122166529), 15);
					dictionary.Add(StringDecoder.DecodeString(1266591407), 16);
					dictionary.Add(StringDecoder.DecodeString3(1419167373), 17);
					dictionary.Add(StringDecoder.ResolveString2(2082973866), 18);
					ToolPathSet.readKeys = dictionary;
				}
				if (ToolPathSet.readKeys.TryGetValue(name, out key))
				{
					switch (key)
					{
					case 0:
						this.clockwise = PririTra.Script.Drill.ReadBoolValue(reader, 737, 668);
						break;
					case 1:
						this.stepOver = PageSettings2.ReadDoubleValue(reader, 531, 516);
						break;
					case 2:
						this.toolRadius = PageSettings2.ReadDoubleValue(reader, 509, 490);
						break;
					case 3:
						this.filled = PririTra.Script.Drill.ReadBoolValue(reader, 883, 782);
						break;
					case 4:
						this.useToolSettings = PririTra.Script.Drill.ReadBoolValue(reader, 863, 802);
						break;
					case 5:
						this.layoutFloating = PririTra.Script.Drill.ReadBoolValue(reader, 127, 2);
						break;
					case 6:
						this.workingRadius = PageSettings2.ReadDoubleValue(reader, 277, 258);
						break;
					case 7:
						this.workingStepOver = PageSettings2.ReadDoubleValue(reader, 140, 155);
						break;
					case 8:
						this.percentage = PageSettings2.ReadDoubleValue(reader, 175, 184);
						break;
					case 9:
						this.layoutLocked = PririTra.Script.Drill.ReadBoolValue(reader, 905, 1012);
						break;
					case 10:
						this.fixedPercentage = PririTra.Script.Drill.ReadBoolValue(reader, 910, 1011);
						break;
					case 11:
						this.layoutDirty = PririTra.Script.Drill.ReadBoolValue(reader, 763, 646);
						break;
					case 12:
						this.layoutVisible = PririTra.Script.Drill.ReadBoolValue(reader, 34, 95);
						break;
					case 13:
						this.allowance = PageSettings2.ReadDoubleValue(reader, 162, 181);
						break;
					case 14:
						this.secondaryAllowance = PageSettings2.ReadDoubleValue(reader, 152, 143);
						break;
					case 15:
						this.paths = new List<PointList>();
						ErrorReporter.ReadOutlines(this.paths, reader);
						break;
					case 16:
						this.outlines = new List<SegmentPath>();
						PanelExtensions.ReadPanels(this.outlines, reader);
						break;
					case 17:
						this.bandOutlines = new List<SegmentPath>();
						PanelExtensions.ReadPanels(this.bandOutlines, reader);
						break;
					case 18:
					{
						// Stored ids are resolved through the stroke's workspace catalog, so
						// Stroke must already be set; AddSegment drops repeats.
						int count = reader.ReadInt32();
						for (int i = 0; i < count; i++)
						{
							int id = reader.ReadInt32();
							this.AddSegment(this.Stroke.GetWorkspace().GetCatalog().GetGroupList().FindShapeById(id));
						}
						break;
					}
					}
				}
			}
			// Runs after any value is read, whatever its name, forcing filled to true for files
			// older than version 2006.
			if (DrillDocument.VersionNumber < 2006u)
			{
				this.filled = true;
			}
		}

		/// <summary>
		/// Writes every parameter and all path lists under names. Shapes are written as a count
		/// followed by each shape's ZIndex, which OnReadExtra reads back as ids for FindShapeById.
		/// </summary>
		protected override void OnWriteExtra(BinaryWriter writer)
		{
			PointSerializer.WriteNamedBool(writer, StringDecoder.DecodeString2(673209491), this.clockwise);
			PointSerializer.WriteNamedDouble(writer, StringDecoder.Decode(1825513600), this.stepOver);
			PointSerializer.WriteNamedDouble(writer, StringDecoder.ResolveString3(1195819658), this.toolRadius);
			PointSerializer.WriteNamedBool(writer, StringDecoder.ResolveString2(2082973716), this.filled);
			PointSerializer.WriteNamedBool(writer, StringDecoder.DecodeString3(1419167372), this.useToolSettings);
			PointSerializer.WriteNamedBool(writer, StringDecoder.DecodeString(1266591387), this.layoutFloating);
			PointSerializer.WriteNamedDouble(writer, StringDecoder.DecodeString5(1122166695), this.workingRadius);
			PointSerializer.WriteNamedDouble(writer, StringDecoder.DecryptString(65597418), this.workingStepOver);
			PointSerializer.WriteNamedDouble(writer, StringDecoder.DecodeString4(877434048), this.percentage);
			PointSerializer.WriteNamedBool(writer, StringDecoder.ResolveString(1296866866), this.fixedPercentage);
			PointSerializer.WriteNamedBool(writer, StringDecoder.DecodeString2(673209463), this.layoutLocked);
			PointSerializer.WriteNamedBool(writer, StringDecoder.Decode(1825513691), this.layoutDirty);
			PointSerializer.WriteNamedBool(writer, StringDecoder.ResolveString3(1195819630), this.layoutVisible);
			ErrorReporter.WriteOutlines(writer, StringDecoder.ResolveString2(2082973874), this.paths);
			PanelExtensions.WriteNamedPanels(writer, StringDecoder.DecodeString3(1419167375), this.outlines);
			PanelExtensions.WriteNamedPanels(writer, StringDecoder.DecodeString(1266591246), this.bandOutlines);
			PointSerializer.WriteNamedDouble(writer, StringDecoder.DecodeString5(1122166688), this.allowance);
			PointSerializer.WriteNamedDouble(writer, StringDecoder.DecryptString(65597421), this.secondaryAllowance);
			PointSerializer.WriteNamedInt(writer, StringDecoder.DecodeString4(877434052), this.shapes.Count);
			using (List<Shape2>.Enumerator enumerator = this.shapes.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Shape2 shape = enumerator.Current;
					ItemListView.WriteValue(writer, shape.ZIndex(), 291, 338);
				}
			}
		}

		/// <summary>
		/// Each outline is scaled and trimmed; band outlines are added only when the allowance is
		/// zero and the list exists.
		/// </summary>
		public override List<SegmentPath> Slice(double start, double scale, double step, double end)
		{
			List<SegmentPath> list = new List<SegmentPath>();
			foreach (SegmentPath path in this.outlines)
			{
				path.ScaleSegments(scale);
				list.Add(this.Trim(path, start, scale, step, end));
			}
			if (this.allowance == 0.0 && this.bandOutlines != null)
			{
				foreach (SegmentPath path2 in this.bandOutlines)
				{
					path2.ScaleSegments(scale);
					list.Add(this.Trim(path2, start, scale, step, end));
				}
			}
			return list;
		}

		/// <summary>
		/// Covers only the band outlines, each scaled and then trimmed.
		/// </summary>
		public override List<SegmentPath> Split(double start, double scale, double step, double end)
		{
			List<SegmentPath> list = new List<SegmentPath>();
			foreach (SegmentPath path in this.bandOutlines)
			{
				path.ScaleSegments(scale);
				list.Add(this.Trim(path, start, scale, step, end));
			}
			return list;
		}

		internal static char GetCharAt(string text, int index, int key, int check)
		{
			while (true)
			{
				switch (check ^ key)
				{
				case 88:
				case 89:
					return text[index];
				}
			}
		}

		/// <summary>
		/// Shared map from stored value names to OnReadExtra keys, filled on first read.
		/// </summary>
		private static Dictionary<string, int> readKeys;

		/// <summary>
		/// Chosen shapes without repeats; renderer events may swap in a group's first remaining
		/// shape.
		/// </summary>
		private List<Shape2> shapes;

		private List<List<Shape2>> groups;

		/// <summary>
		/// Point lists drawn on screen, from ComputePaths, BuildSegments or the file.
		/// </summary>
		private List<PointList> paths;

		/// <summary>
		/// Buffer slots owned by the Material; short paths have none, so entries need not line up
		/// with paths.
		/// </summary>
		private List<BufferSlot> buffers;

		private List<LineAdorner> adorners;

		private List<SegmentPath> outlines;

		private List<SegmentPath> bandOutlines;

		/// <summary>
		/// Layout results kept for BuildOutlines.
		/// </summary>
		private List<SegmentPath> otherSegments;

		private List<SegmentPath> pendingSegments;

		private List<SegmentPath> altCurves;

		/// <summary>
		/// Set by the first ComputePaths, after which the stored radius and step-over are no longer
		/// overwritten there.
		/// </summary>
		private bool toolSettingsInitialized;

		private bool clockwise;

		/// <summary>
		/// User-facing radius and step-over, separate from the normalized working values below.
		/// </summary>
		private double toolRadius;

		private double stepOver;

		private bool filled;

		private bool useToolSettings;

		private bool fixedPercentage;

		private double percentage;

		private bool layoutLocked;

		private bool layoutDirty;

		private bool layoutVisible;

		private bool layoutFloating;

		/// <summary>
		/// Values actually passed to the layout, derived by NormalizeToolSettings.
		/// </summary>
		private double workingRadius;

		private double workingStepOver;

		/// <summary>
		/// Renderers currently subscribed, one entry each.
		/// </summary>
		private List<ElementGroup> renderers;

		private MillTool tool;

		private DockLayout layout;

		/// <summary>
		/// Compared with the stroke's finishing allowance in Refresh to detect changes.
		/// </summary>
		private double allowance;

		private double secondaryAllowance;

		/// <summary>
		/// The interface's RefreshSelection maps to EndBatch.
		/// </summary>
		void ContainerNode.RefreshSelection() { this.EndBatch(); }
	}
}
