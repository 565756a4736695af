/*
 * Turns a set of selected shapes into a pocket machining operation, with rough and finish
 * toolpaths and on-screen outlines. Handles are collected and split into chains, and the renderer
 * groups of those chains are watched so that edits, moves and resizes flag the operation for
 * refresh. UpdateLinks is the central rebuild: it re-splits the chains, and BuildToolpaths picks a
 * tool radius and step, clips the chains with a PolygonClipper, then orders the rough and finish
 * paths. Parameters 0–4 expose climb, connect, use-tool, radius and step-over, and changing them
 * triggers rebuilds. State round-trips through named fields in OnWriteExtra/OnReadExtra, and
 * Slice/Split hand out scaled, trimmed copies of the paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Windows.Media;

namespace Geometry
{
	/// <summary>
	/// Pocket operation element; it keeps its input shapes, derived chains, drawn outlines and
	/// computed paths in step with one another.
	/// </summary>
	public class PlotSeries : SketchElement, ContainerNode
	{
		/// <summary>
		/// Input shapes, without duplicates because AddPoint checks before adding. OnWriteExtra
		/// saves them by ZIndex.
		/// </summary>
		private List<Shape2> handles;
		/// <summary>
		/// Result of Shape2.SplitPaths over the handles. RebuildChains replaces it, and the group
		/// handlers remove shapes from it in place.
		/// </summary>
		private List<List<Shape2>> chains;
		/// <summary>
		/// Point lists drawn as segments; UpdateBounds rebuilds segments and adorners from it.
		/// </summary>
		private List<PointList> outlines;
		/// <summary>
		/// Render buffers obtained from Material; each must go back through Material.ReleaseSegment
		/// before the list is cleared.
		/// </summary>
		private List<BufferSlot> segments;
		private List<LineAdorner> adorners;
		private List<SegmentPath> roughPaths;
		private List<SegmentPath> finishPaths;
		private List<SegmentPath> roughCurves;
		private List<SegmentPath> finishCurves;
		/// <summary>
		/// Set after the first BuildToolpaths so that only that first build seeds the manual radius
		/// and stepOver from the computed tool values.
		/// </summary>
		private bool toolApplied;
		private bool climb;
		/// <summary>
		/// Manual step-over (parameter 4), used when no library tool applies.
		/// </summary>
		private double stepOver;
		/// <summary>
		/// Manual radius (parameter 3), used when no library tool applies.
		/// </summary>
		private double radius;
		private bool filled;
		private bool useTool;
		private bool connect;
		/// <summary>
		/// Effective radius and step actually used for clipping; they are recomputed on every
		/// build.
		/// </summary>
		private double toolRadius;
		private double toolStep;
		/// <summary>
		/// True while UpdateLinks rebuilds, so UpdateBounds keeps the segments OnPathsBuilt just
		/// created instead of regenerating them from outlines.
		/// </summary>
		private bool updating;
		private List<SegmentPath> mainCurves;
		private List<SegmentPath> altCurves;
		private List<ElementGroup> groups;
		private MillTool tool;
		/// <summary>
		/// Kept after a build so OnInitialize can refresh it.
		/// </summary>
		private PolygonClipper clipper;
		/// <summary>
		/// When positive it is the first step for clipping, and Slice then leaves out the finish
		/// paths.
		/// </summary>
		private double depth;
		private double clearance;

		public override bool IsFilled()
		{
			return filled;
		}

		/// <summary>
		/// Selection notifications set the filled flag, which RebuildChains later passes to
		/// SplitPaths.
		/// </summary>
		public override void NotifySelection(bool value)
		{
			this.SetFilled(value);
		}

		/// <summary>
		/// True when no input shapes remain.
		/// </summary>
		public bool Page()
		{
			return this.handles.Count == 0;
		}

		/// <summary>
		/// Returns the live list, so callers' changes affect this element.
		/// </summary>
		public override List<Shape2> Handles()
		{
			return this.handles;
		}

		public PlotSeries(GeometryManager manager) : base(manager)
		{
			Kind = OperationKind.Pocket;
			// Climb default comes from a stored setting read through GetBool, with true as its
			// second argument.
			climb = FontFactory.Api.GetBool(StringDecoder.ResolveString3(1195819558), true);
			this.handles = new List<Shape2>();
			chains = new List<List<Shape2>>();
			outlines = new List<PointList>();
			segments = new List<BufferSlot>();
			adorners = new List<LineAdorner>();
			filled = true;
			useTool = true;
			connect = true;
			roughCurves = new List<SegmentPath>();
			finishCurves = new List<SegmentPath>();
			// Label combines a localized name with the next page id, so each new operation gets a
			// distinct label.
			Label = SyntaxColorizer.JoinThree(Localizer.ResourceLookup.GetString(StringDecoder.ResolveString3(1195819745)), StringDecoder.ResolveString3(1195819547), PageManager.NextId().ToString(), 158, 130);
			// roughPaths and finishPaths stay null until built or read from a file.
			groups = new List<ElementGroup>();
		}

		public override void Dispose()
		{
			// Group handlers are removed first so no change event reaches this element while it is
			// being torn down.
			this.ReleaseGroups();
			base.Dispose();
			if (outlines != null)
			{
				foreach (PointList outline in outlines)
				{
					outline.Clear();
				}
				outlines = null;
			}
			this.ReleaseBuffers();
			segments = null;
			adorners = null;
		}

		/// <summary>
		/// Returns render buffers and disposes adorners but keeps both lists allocated for reuse.
		/// </summary>
		private void ReleaseBuffers()
		{
			if (segments != null)
			{
				foreach (BufferSlot slot in segments)
				{
					Material.ReleaseSegment(slot);
				}
				segments.Clear();
			}
			if (adorners != null)
			{
				foreach (LineAdorner adorner in adorners)
				{
					adorner.Dispose();
				}
				adorners.Clear();
			}
		}

		protected override SketchElement CreateInstance()
		{
			return new PlotSeries(Material);
		}

		/// <summary>
		/// Adds shapes without duplicates, then marks the element selected so new segments use
		/// DefaultColor rather than FillColor.
		/// </summary>
		public override void ApplyHandles(List<Shape2> shapes)
		{
			foreach (Shape2 shape in shapes)
			{
				this.AddPoint(shape);
			}
			IsSelected = true;
			this.RebuildChains();
			// Outlines are replaced only when splitting produced at least one chain; otherwise the
			// previous outlines stay.
			if (chains.Count > 0)
			{
				outlines = this.BuildSegments(chains);
				this.UpdateBounds();
			}
		}

		public override void OnAttached()
		{
			this.ReleaseGroups();
			this.handles.Clear();
		}

		/// <summary>
		/// Linear Contains check; a shape already present is ignored.
		/// </summary>
		public void AddPoint(Shape2 shape)
		{
			if (!this.handles.Contains(shape))
			{
				this.handles.Add(shape);
			}
		}

		private void AttachGroups()
		{
			foreach (List<Shape2> chain in chains)
			{
				foreach (Shape2 shape in chain)
				{
					AttachGroup(shape);
				}
			}
		}

		/// <summary>
		/// Delegates built from the same method and target compare equal, so these new instances
		/// remove the ones AttachGroup added.
		/// </summary>
		private void ReleaseGroups()
		{
			foreach (ElementGroup group in groups)
			{
				group.RemoveModifiedHandler(new ChangeHandler(this.OnGroupModified));
				group.RemoveMovedHandler(new ChangeHandler(this.OnGroupMoved));
				group.RemoveResizedHandler(new ChangeHandler(this.OnGroupResized));
			}
			groups.Clear();
		}

		/// <summary>
		/// Subscribes once per distinct renderer group; shapes sharing a group, or lacking one, add
		/// no second subscription.
		/// </summary>
		private void AttachGroup(Shape2 shape)
		{
			if (shape == null || shape.Renderer() == null || groups.Contains(shape.Renderer()))
			{
				return;
			}
			ElementGroup group = shape.Renderer();
			groups.Add(group);
			group.AddModifiedHandler(new ChangeHandler(this.OnGroupModified));
			group.AddMovedHandler(new ChangeHandler(this.OnGroupMoved));
			group.AddResizedHandler(new ChangeHandler(this.OnGroupResized));
		}

		/// <summary>
		/// Drops the changed shape from the first chain holding it. If that shape was a handle, the
		/// chain's first remaining shape becomes a handle so the chain still has an entry point.
		/// </summary>
		private void OnGroupModified(object sender, EntityEventArgs e)
		{
			foreach (List<Shape2> chain in chains)
			{
				if (!chain.Contains(e.Target()))
				{
					continue;
				}
				chain.Remove(e.Target());
				if (this.handles.Contains(e.Target()))
				{
					this.handles.Remove(e.Target());
					if (chain.Count > 0 && !this.handles.Contains(chain[0]))
					{
						this.handles.Add(chain[0]);
					}
				}
				NeedsRefresh = FontFactory.Api.GetBool(StringDecoder.DecodeString4(877434088), true);
				Stroke.NotifyChanged(this);
				break;
			}
			// With no handles left there is nothing to rebuild, so the refresh flag is cleared and
			// the stroke is told the refresh is done.
			if (this.handles.Count == 0)
			{
				NeedsRefresh = false;
				base.Stroke2().OnRefreshed(this);
			}
		}

		/// <summary>
		/// Ignored while a refresh is already pending. Shapes are matched by ZIndex, the same key
		/// that files store.
		/// </summary>
		private void OnGroupMoved(object sender, EntityEventArgs e)
		{
			if (NeedsRefresh)
			{
				return;
			}
			foreach (List<Shape2> chain in chains)
			{
				foreach (Shape2 shape in chain)
				{
					if (shape.ZIndex() != e.Target().ZIndex())
					{
						continue;
					}
					NeedsRefresh = FontFactory.Api.GetBool(StringDecoder.DecodeString3(1419167276), true);
					if (Stroke != null)
					{
						Stroke.NotifyChanged(this);
					}
					// Leaves only the inner loop, so a later chain holding a matching shape
					// notifies again.
					break;
				}
			}
		}

		/// <summary>
		/// For each resized entity, FindMatch locates its counterpart in the chain; the chain loses
		/// that match and the handles lose the entity itself.
		/// </summary>
		private void OnGroupResized(object sender, EntityEventArgs e)
		{
			foreach (List<Shape2> chain in chains)
			{
				foreach (Shape2 entity in e.Entities())
				{
					Shape2 match = this.FindMatch(entity, chain);
					if (match == null)
					{
						continue;
					}
					chain.Remove(match);
					if (this.handles.Contains(entity))
					{
						this.handles.Remove(entity);
					}
					NeedsRefresh = FontFactory.Api.GetBool(StringDecoder.Decode(1825513526), true);
					if (Stroke != null)
					{
						Stroke.NotifyChanged(this);
					}
				}
			}
			if (this.handles.Count == 0)
			{
				NeedsRefresh = false;
				base.Stroke2().OnRefreshed(this);
			}
		}

		private void SetFilled(bool value)
		{
			if (filled != value)
			{
				filled = value;
			}
		}

		/// <summary>
		/// OnRemoved runs first so tool values are reloaded before the base refresh.
		/// </summary>
		protected override void RefreshState()
		{
			this.OnRemoved();
			base.RefreshState();
		}

		/// <summary>
		/// Reloads tool data only when the stroke's named tool is found and differs from the
		/// current one. Example: diameter 6 with feed 0 gives radius 3 and step 2.25; a feed of 10
		/// is capped at 6.
		/// </summary>
		public override void OnRemoved()
		{
			if (Stroke != null)
			{
				CamOperation found = ToolLibrary.Instance.FindByName(Stroke.GetToolName());
				if (tool != found && found != null)
				{
					tool = (MillTool)found;
					toolRadius = tool.Diameter / 2.0;
					toolStep = tool.get_Feed();
					if (toolStep == 0.0)
					{
						toolStep = toolRadius * 0.75;
					}
					if (toolStep > tool.Diameter)
					{
						toolStep = tool.Diameter;
					}
					depth = Stroke.GetDepth();
					clearance = Stroke.GetClearance();
				}
			}
			base.OnRemoved();
		}

		/// <summary>
		/// Reacts only to a depth change; whether that change triggers a rebuild depends on a
		/// stored setting.
		/// </summary>
		public override void Refresh()
		{
			if (!IsLoading && depth != Stroke.GetDepth())
			{
				depth = Stroke.GetDepth();
				clearance = Stroke.GetClearance();
				if (FontFactory.Api.GetBool(StringDecoder.DecodeString5(1122166780), true))
				{
					this.UpdateLinks();
				}
			}
			base.Refresh();
		}

		protected override void OnInitialize()
		{
			if (clipper != null)
			{
				clipper.Refresh();
			}
		}

		/// <summary>
		/// Switches every render buffer to line topology while IsLocked is held.
		/// </summary>
		public override void OnEditBegin()
		{
			if (!IsVisible || IsLoading)
			{
				return;
			}
			IsLocked = true;
			foreach (BufferSlot slot in segments)
			{
				Material.SetTopology(slot, Material.Device().GetLineTopology());
			}
			IsLocked = false;
		}

		/// <summary>
		/// Adorners are re-measured only when the element is dirty.
		/// </summary>
		public override void OnPrepare()
		{
			if (!IsVisible || IsLoading)
			{
				return;
			}
			IsLocked = true;
			if (IsDirty)
			{
				foreach (LineAdorner adorner in adorners)
				{
					adorner.Measure();
				}
			}
			IsLocked = false;
		}

		/// <summary>
		/// Full rebuild with timing. It does nothing while busy, and it clears IsSelected so
		/// rebuilt segments use FillColor.
		/// </summary>
		public override void UpdateLinks()
		{
			if (IsBusy)
			{
				return;
			}
			Logger.Write(new object[] { SyntaxColorizer.JoinThree(StringDecoder.DecodeString5(1122166781), Label, StringDecoder.ResolveString(1296867053), 48, 44) });
			DateTime start = RectangleShape.CurrentTime(710, 669);
			if (!IsLoading)
			{
				Stroke.GetManager().RequestNamedRefresh(Label);
			}
			IsSelected = false;
			this.ReleaseGroups();
			chains.Clear();
			this.RebuildChains();
			if (chains.Count > 0)
			{
				updating = true;
				if (!IsLoading)
				{
					this.BuildToolpaths();
				}
				else
				{
					this.ReleaseBuffers();
				}
				if (!IsLoading)
				{
					Stroke.GetManager().RequestNamedRefresh(Label);
				}
				this.UpdateBounds();
				updating = false;
				// AttachGroup skips groups already held, so re-attaching after RebuildChains adds
				// no duplicate handlers.
				this.AttachGroups();
			}
			// Elapsed time is logged as hours, minutes, seconds and milliseconds.
			TimeSpan elapsed = TimeMath.Subtract(RectangleShape.CurrentTime(860, 775), start, 275, 299);
			object[] parts = new object[8];
			parts[0] = StringDecoder.DecodeString2(673209375);
			parts[1] = Document3.GetTimeSpanHours(ref elapsed, 61, 9);
			parts[2] = StringDecoder.DecodeString(1266591400);
			parts[3] = PanelExtensions.GetMinutes(ref elapsed, 658, 757);
			parts[4] = StringDecoder.DecodeString2(673209539);
			parts[5] = PointMath2.GetSeconds(ref elapsed, 698, 663);
			parts[6] = StringDecoder.DecodeString(1266591400);
			parts[7] = elapsed.Milliseconds;
			Logger.Write(new object[] { string.Concat(parts) });
			if (!IsLoading)
			{
				Stroke.GetManager().RequestSilentRefresh();
			}
			base.UpdateLinks();
		}

		/// <summary>
		/// Chains stay empty when there are no handles; otherwise the list object is replaced by
		/// SplitPaths' result.
		/// </summary>
		private void RebuildChains()
		{
			this.ReleaseGroups();
			chains.Clear();
			if (this.handles.Count > 0)
			{
				chains = Shape2.SplitPaths(this.handles, filled);
			}
			this.AttachGroups();
		}

		protected override void UpdateBounds()
		{
			// Regenerates buffers when loading, or when not inside UpdateLinks. A buffer needs at
			// least two points, and AddAdorner applies the same limit.
			if (IsLoading || (segments != null && !updating))
			{
				foreach (BufferSlot slot in segments)
				{
					Material.ReleaseSegment(slot);
				}
				segments.Clear();
				foreach (LineAdorner adorner in adorners)
				{
					adorner.Dispose();
				}
				adorners.Clear();
				foreach (PointList outline in outlines)
				{
					if (outline.Count > 1)
					{
						segments.Add(Material.CreateColoredSegment(outline, IsSelected ? SketchElement.DefaultColor : FillColor));
					}
					this.AddAdorner(outline);
				}
			}
			base.UpdateBounds();
		}

		/// <summary>
		/// Recolors every buffer and adorner with LastColor.
		/// </summary>
		protected override void UpdateTransform()
		{
			foreach (BufferSlot slot in segments)
			{
				Material.SetColor(slot, LastColor);
			}
			foreach (LineAdorner adorner in adorners)
			{
				adorner.SetTint(LastColor);
			}
			base.UpdateTransform();
		}

		/// <summary>
		/// Places a direction arrow on the middle edge. Example: 6 points give first 2 and second
		/// 3, so the arrow sits at points[3] and points along 2→3; 2 points give edge 0→1.
		/// </summary>
		private void AddAdorner(PointList points)
		{
			if (points.Count <= 1)
			{
				return;
			}
			int first = points.Count / 2 - 1;
			int second = first + 1;
			if (first < 0)
			{
				first = 0;
			}
			if (second >= points.Count)
			{
				first--;
			}
			second = first + 1;
			adorners.Add(new LineAdorner(PointMath.Direction(points[first], points[second]), points[second], IsSelected ? SketchElement.DefaultColor : FillColor, Material));
		}

		private void BuildToolpaths()
		{
			// Releases old buffers and outlines, lazily recreating lists that Dispose set to null.
			if (Stroke != null)
			{
				Stroke.GetManager().RequestFullRefresh();
			}
			if (segments == null)
			{
				segments = new List<BufferSlot>();
			}
			foreach (BufferSlot slot in segments)
			{
				Material.ReleaseSegment(slot);
			}
			segments.Clear();
			if (adorners == null)
			{
				adorners = new List<LineAdorner>();
			}
			foreach (LineAdorner adorner in adorners)
			{
				adorner.Dispose();
			}
			adorners.Clear();
			if (outlines == null)
			{
				outlines = new List<PointList>();
			}
			outlines.Clear();
			// Manual values are the starting point; a valid tool index overrides them with the
			// tool's radius and its feed, which is clamped as in OnRemoved.
			toolRadius = radius;
			toolStep = stepOver;
			if (useTool && Stroke != null && ToolLibrary.Instance.HasTools() && Stroke.GetToolIndex() >= 0 && Stroke.GetToolIndex() < ToolLibrary.Instance.Count)
			{
				tool = (MillTool)ToolLibrary.Instance[Stroke.GetToolIndex()];
				toolRadius = tool.Diameter / 2.0;
				toolStep = tool.get_Feed();
				if (toolStep == 0.0)
				{
					toolStep = toolRadius * 0.75;
				}
				if (toolStep > tool.Diameter)
				{
					toolStep = tool.Diameter;
				}
			}
			// Fallbacks: radius 3 with step 0 gives step 3; with both zero the step becomes 6.
			if (toolStep == 0.0 && toolRadius != 0.0)
			{
				toolStep = toolRadius;
			}
			if (toolStep == 0.0 && toolRadius == 0.0)
			{
				toolStep = 6.0;
			}
			if (!toolApplied)
			{
				radius = toolRadius;
				stepOver = toolStep;
				toolApplied = true;
			}
			double step = toolStep;
			double firstStep = toolStep;
			// Positive depth replaces the first step. Example: depth 2 and step 3 clip with a
			// first step of 2 and later steps of 3.
			if (depth > 0.0)
			{
				firstStep = depth;
			}
			roughCurves.Clear();
			finishCurves.Clear();
			clipper = new PolygonClipper();
			// OnPathsBuilt is subscribed only around the clipping calls, so the segments it adds
			// belong to this build.
			clipper.AddChangeHandler(new BuildHandler(this.OnPathsBuilt));
			List<SegmentPath> paths = this.BuildPaths(chains);
			PanelExtensions.SetFlipped(paths, climb);
			// The clipper takes the tool diameter (twice the radius); the paths' orientation was
			// flipped by climb just before.
			roughCurves.AddRange(clipper.ClipRegion(paths, toolRadius * 2.0, firstStep, step, connect));
			finishCurves.AddRange(clipper.GetSelectedCurves());
			clipper.RemoveChangeHandler(new BuildHandler(this.OnPathsBuilt));
			mainCurves = clipper.GetMainCurves();
			altCurves = clipper.GetAltCurves();
			this.BuildRoughPaths();
			this.BuildFinishPaths();
		}

		/// <summary>
		/// Orients each non-empty built outline clockwise for climb and counter-clockwise
		/// otherwise, adds its buffer and arrow, redraws, and appends the outlines.
		/// </summary>
		private void OnPathsBuilt(object sender, ItemListEventArgs e)
		{
			List<PointList> built = PanelExtensions.ToOutlines(e.Items);
			foreach (PointList outline in built)
			{
				if (outline.Count <= 0)
				{
					continue;
				}
				if (climb)
				{
					ClickBinder2.MakeClockwise(outline);
				}
				else
				{
					ClickBinder2.MakeCounterClockwise(outline);
				}
				segments.Add(Material.CreateColoredSegment(outline, IsSelected ? SketchElement.DefaultColor : FillColor));
				this.AddAdorner(outline);
			}
			Stroke.GetManager().GetTemplate().GetView().Redraw();
			Initializer.Run();
			outlines.AddRange(built);
		}

		private void BuildRoughPaths()
		{
			// Rough paths start with reverse equal to climb. A Round corner keeps that, a
			// Chamfer corner inverts it, and a non-reversed stroke flips the result once more.
			bool reverse = climb;
			// Progress message and short waits surround the work; copies are wrapped so
			// roughCurves stay unchanged for later rebuilds.
			Stroke.GetManager().RequestNamedRefresh(Localizer.ResourceLookup.GetString(StringDecoder.ResolveString3(1195819744)));
			DelayHelper.Wait(100);
			List<SceneNode> nodes = PolygonClipper.WrapAll(PanelExtensions.CopyPanels(roughCurves));
			if (tool != null && tool.Corner == JoinStyle.Round)
			{
				reverse = climb;
			}
			if (tool != null && tool.Corner == JoinStyle.Chamfer)
			{
				reverse = !climb;
			}
			if (!Stroke.IsReversed())
			{
				reverse = !reverse;
			}
			roughPaths = PolygonClipper.UnwrapAll(nodes, true);
			// Example: climb true, Chamfer corner, stroke not reversed: reverse becomes false,
			// then is flipped to true, so the order is reversed.
			if (reverse)
			{
				roughPaths.Reverse();
			}
			PanelExtensions.OrderPanelsChain(roughPaths);
			foreach (SegmentPath path in roughPaths)
			{
				// Rough paths are reordered into a chain and then all set to the climb direction.
				path.SetClockwise(climb);
			}
			DelayHelper.Wait(100);
			Stroke.GetManager().RequestSilentRefresh();
		}

		private void BuildFinishPaths()
		{
			// Starts opposite to climb, unlike the rough paths; the corner and stroke rules then
			// apply the same way. Example: climb false, no tool, reversed stroke keeps reverse
			// true.
			bool reverse = !climb;
			Stroke.GetManager().RequestNamedRefresh(Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167445)));
			DelayHelper.Wait(100);
			List<SceneNode> nodes = PolygonClipper.WrapAll(PanelExtensions.CopyPanels(finishCurves));
			if (tool != null && tool.Corner == JoinStyle.Round)
			{
				reverse = climb;
			}
			if (tool != null && tool.Corner == JoinStyle.Chamfer)
			{
				reverse = !climb;
			}
			if (!Stroke.IsReversed())
			{
				reverse = !reverse;
			}
			// Unlike the rough paths, the direction is passed to UnwrapFlagged and is not set on
			// each path afterwards.
			finishPaths = PolygonClipper.UnwrapFlagged(nodes, !climb, true);
			if (reverse)
			{
				finishPaths.Reverse();
			}
			PanelExtensions.OrderPanelsChain(finishPaths);
			DelayHelper.Wait(100);
			Stroke.GetManager().RequestSilentRefresh();
		}

		/// <summary>
		/// Indices 3 and 4 (radius, step-over) are listed here when a tool is used and in
		/// GetFlatIndices when not, so the two lists complement each other.
		/// </summary>
		public override int[] GetIndices()
		{
			if (useTool)
			{
				return new int[] { 3, 4 };
			}
			return base.GetIndices();
		}

		public override int[] GetFlatIndices()
		{
			List<int> indices = new List<int>();
			if (!useTool)
			{
				indices.AddRange(new int[] { 3, 4 });
			}
			indices.AddRange(base.GetFlatIndices());
			return indices.ToArray();
		}

		public override object GetParam(int index)
		{
			switch (index)
			{
				case 0:
					// Index order: 0 climb, 1 connect, 2 use-tool, 3 radius, 4 step-over.
					return climb;
				case 1:
					return connect;
				case 2:
					return useTool;
				case 3:
					return radius;
				case 4:
					return stepOver;
				default:
					return base.GetParam(index);
			}
		}

		public override string GetParamName(int index)
		{
			switch (index)
			{
				case 0:
					return StringDecoder.DecodeString4(877433904);
				case 1:
					return StringDecoder.DecodeString5(1122166782);
				case 2:
					return StringDecoder.DecodeString3(1419167273);
				case 3:
					return StringDecoder.ResolveString3(1195819747);
				case 4:
					return StringDecoder.DecodeString2(673209374);
				default:
					return base.GetParamName(index);
			}
		}

		public override int ParamCount()
		{
			return 5 + base.ParamCount();
		}

		public override bool TrySetParam(int index, object value)
		{
			switch (index)
			{
				case 0:
					climb = (bool)value;
					// Climb changes only reorder the existing curves, with no new clipping, and
					// then redraw from the rough paths.
					this.BuildRoughPaths();
					this.BuildFinishPaths();
					outlines = PanelExtensions.ToOutlines(roughPaths);
					this.UpdateBounds();
					return true;
				case 1:
					connect = (bool)value;
					NeedsRefresh = true;
					this.UpdateLinks();
					return true;
				case 2:
					useTool = (bool)value;
					// The flag is stored, but this case still returns false; any rebuild comes
					// from ApplyToolSettings.
					this.ApplyToolSettings();
					return false;
				case 3:
					if (useTool)
					{
						return base.TrySetParam(index, value);
					}
					// With a tool in use the value goes to the base. Otherwise it is stored as an
					// absolute value (-4 becomes 4) and triggers a rebuild only when it changes.
					double newRadius = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, radius), 275, 265);
					if (newRadius != radius)
					{
						radius = newRadius;
						NeedsRefresh = true;
						this.UpdateLinks();
					}
					return true;
				case 4:
					if (useTool)
					{
						return base.TrySetParam(index, value);
					}
					double newStep = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, stepOver), 950, 940);
					if (newStep != stepOver)
					{
						stepOver = newStep;
						NeedsRefresh = true;
						this.UpdateLinks();
					}
					return true;
				default:
					return base.TrySetParam(index, value);
			}
		}

		/// <summary>
		/// Computes the radius and step a build would use and rebuilds only if they differ from the
		/// current ones. Example: diameter 8, feed 0 gives 4 and 3; if those are already current,
		/// nothing happens.
		/// </summary>
		private void ApplyToolSettings()
		{
			double newRadius = radius;
			double newStep = stepOver;
			if (useTool && Stroke != null && ToolLibrary.Instance.HasTools() && Stroke.GetToolIndex() >= 0 && Stroke.GetToolIndex() < ToolLibrary.Instance.Count)
			{
				tool = (MillTool)ToolLibrary.Instance[Stroke.GetToolIndex()];
				newRadius = tool.Diameter / 2.0;
				newStep = tool.get_Feed();
				if (newStep == 0.0)
				{
					newStep = newRadius * 0.75;
				}
				if (newStep > tool.Diameter)
				{
					newStep = tool.Diameter;
				}
			}
			// Here a zero step with a non-zero radius becomes half the radius, not the whole
			// radius as in BuildToolpaths.
			if (newStep == 0.0 && newRadius != 0.0)
			{
				newStep = newRadius / 2.0;
			}
			if (newStep == 0.0 && newRadius == 0.0)
			{
				newStep = 6.0;
			}
			if (newRadius != toolRadius || newStep != toolStep)
			{
				this.UpdateLinks();
			}
		}

		/// <summary>
		/// Each named field overwrites one member; fields that are absent keep their constructor
		/// defaults.
		/// </summary>
		protected override void OnReadExtra(BinaryReader reader, string name, DrillDocument document)
		{
			if (name == StringDecoder.DecodeString3(1419167444))
			{
				climb = PririTra.Script.Drill.ReadBool(reader, 857, 804);
			}
			else if (name == StringDecoder.DecodeString2(673209369))
			{
				stepOver = PageSettings2.ReadDoubleValue(reader, 264, 287);
			}
			else if (name == StringDecoder.DecodeString5(1122166783))
			{
				radius = PageSettings2.ReadDoubleValue(reader, 424, 447);
			}
			else if (name == StringDecoder.ResolveString3(1195819536))
			{
				filled = PririTra.Script.Drill.ReadBool(reader, 972, 945);
			}
			else if (name == StringDecoder.DecodeString4(877433911))
			{
				useTool = PririTra.Script.Drill.ReadBool(reader, 486, 411);
			}
			else if (name == StringDecoder.DecodeString3(1419167447))
			{
				connect = PririTra.Script.Drill.ReadBool(reader, 302, 339);
			}
			else if (name == StringDecoder.DecodeString2(673209368))
			{
				toolRadius = PageSettings2.ReadDoubleValue(reader, 750, 761);
			}
			else if (name == StringDecoder.DecodeString5(1122166776))
			{
				toolStep = PageSettings2.ReadDoubleValue(reader, 645, 658);
			}
			else if (name == StringDecoder.ResolveString3(1195819556))
			{
				depth = PageSettings2.ReadDoubleValue(reader, 731, 716);
			}
			else if (name == StringDecoder.DecodeString4(877433910))
			{
				clearance = PageSettings2.ReadDoubleValue(reader, 789, 770);
			}
			else if (name == StringDecoder.DecryptString(65597369))
			{
				outlines = new List<PointList>();
				ErrorReporter.ReadLists(outlines, reader);
			}
			else if (name == StringDecoder.DecodeString5(1122166760))
			{
				roughCurves = new List<SegmentPath>();
				PanelExtensions.ReadPanels(roughCurves, reader);
			}
			else if (name == StringDecoder.DecodeString(1266591392))
			{
				roughPaths = new List<SegmentPath>();
				PanelExtensions.ReadPanels(roughPaths, reader);
				// Loaded paths are also copied into the curve lists so a later climb change can
				// re-derive them without clipping.
				roughCurves = PanelExtensions.CopyPanels(roughPaths);
			}
			else if (name == StringDecoder.DecodeString3(1419167454))
			{
				finishPaths = new List<SegmentPath>();
				PanelExtensions.ReadPanels(finishPaths, reader);
				finishCurves = PanelExtensions.CopyPanels(finishPaths);
			}
			else if (name == StringDecoder.ResolveString2(2082973866))
			{
				int count = SmoothingFilter.ReadInt(reader, 832, 802);
				for (int i = 0; i < count; i++)
				{
					int id = reader.ReadInt32();
					// Handle ids are the ZIndex values written by OnWriteExtra, resolved through
					// the catalog.
					this.AddPoint(Stroke.GetManager().GetCatalog().GetGroups().FindElementByKey(id));
				}
			}
			// Runs for every field read; files older than version 2006 are always treated as
			// filled.
			if (DrillDocument.VersionNumber < 2006u)
			{
				filled = true;
			}
		}

		protected override void OnWriteExtra(BinaryWriter writer)
		{
			PointSerializer.WriteBool(writer, StringDecoder.DecodeString5(1122166767), climb);
			PointSerializer.WriteDouble(writer, StringDecoder.DecryptString(65597318), stepOver);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString4(877433909), radius);
			PointSerializer.WriteBool(writer, StringDecoder.ResolveString(1296867038), filled);
			PointSerializer.WriteBool(writer, StringDecoder.DecodeString2(673209371), useTool);
			PointSerializer.WriteBool(writer, StringDecoder.Decode(1825513687), connect);
			PointSerializer.WriteDouble(writer, StringDecoder.ResolveString3(1195819746), toolRadius);
			PointSerializer.WriteDouble(writer, StringDecoder.ResolveString2(2082973870), toolStep);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString3(1419167446), depth);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString(1266591323), clearance);
			ErrorReporter.WriteLists(writer, StringDecoder.DecodeString5(1122166529), outlines);
			// Rough paths are always written after their name tag; finish paths only when they
			// exist.
			PageSettings2.WriteString(writer, StringDecoder.DecryptString(65597351), 366, 290);
			PanelExtensions.WritePanels(roughPaths, writer);
			if (finishPaths != null)
			{
				PageSettings2.WriteString(writer, StringDecoder.DecodeString2(673209394), 436, 504);
				PanelExtensions.WritePanels(finishPaths, writer);
			}
			// The count comes before the ids so OnReadExtra knows how many to read.
			PointSerializer.WriteInt(writer, StringDecoder.ResolveString(1296866883), this.handles.Count);
			foreach (Shape2 shape in this.handles)
			{
				ItemListView.WriteValue(writer, shape.ZIndex(), 623, 542);
			}
		}

		/// <summary>
		/// Works on copies so scaling leaves the stored paths unchanged; finish paths are included
		/// only when depth is zero.
		/// </summary>
		public override List<SegmentPath> Slice(double offset, double scale, double limit, double tolerance)
		{
			List<SegmentPath> result = new List<SegmentPath>();
			List<SegmentPath> source = new List<SegmentPath>();
			if (roughPaths != null)
			{
				source.AddRange(PanelExtensions.CopyPanels(roughPaths));
			}
			if (depth == 0.0)
			{
				source.AddRange(PanelExtensions.CopyPanels(finishPaths));
			}
			foreach (SegmentPath path in source)
			{
				path.ScaleSegments(scale);
				result.Add(this.Trim(path, offset, scale, limit, tolerance));
			}
			return result;
		}

		/// <summary>
		/// Returns scaled, trimmed copies of the finish paths alone.
		/// </summary>
		public override List<SegmentPath> Split(double offset, double scale, double limit, double tolerance)
		{
			List<SegmentPath> result = new List<SegmentPath>();
			List<SegmentPath> source = new List<SegmentPath>();
			if (finishPaths != null)
			{
				source.AddRange(PanelExtensions.CopyPanels(finishPaths));
			}
			foreach (SegmentPath path in source)
			{
				path.ScaleSegments(scale);
				result.Add(this.Trim(path, offset, scale, limit, tolerance));
			}
			return result;
		}

		/// <summary>
		/// Returns the live chain list, not a copy.
		/// </summary>
		public List<List<Shape2>> Initialize()
		{
			return chains;
		}

		[System.Security.SecuritySafeCritical]
		static PlotSeries()
		{
			Bootstrap.Initialize();
		}

		internal static Color PickColor(int a, int b)
		{
			// Color is picked by the XOR of the arguments; for example a=0, b=22 gives Red.
			switch (b ^ a)
			{
				case 22:
					return Colors.Red;
				case 23:
					return Colors.Coral;
				case 24:
					return Colors.Wheat;
				case 25:
					return Colors.LightYellow;
				case 26:
					return Colors.ForestGreen;
				case 27:
					return Colors.LimeGreen;
				case 28:
					return Colors.Crimson;
			}
			while (true)
			{
			}
		}

		internal static Assembly ResolveRequestingAssembly(ResolveEventArgs args, int key, int check)
		{
			// Returns the requesting assembly when check XOR key is 99.
			switch (check ^ key)
			{
				case 99:
					return args.RequestingAssembly;
			}
			while (true)
			{
			}
		}

		internal static void ApplyHandshake(SerialPort port, Handshake handshake, int key, int check)
		{
			// Sets the port's handshake when check XOR key is 98.
			switch (check ^ key)
			{
				case 98:
					port.Handshake = handshake;
					return;
			}
			while (true)
			{
			}
		}

		/// <summary>
		/// Interface selection refresh ends the current batch.
		/// </summary>
		void ContainerNode.RefreshSelection() { this.EndBatch(); }
	}
}
