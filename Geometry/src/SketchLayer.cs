/*
 * Turns a set of selected shapes into profile toolpaths and keeps them in sync with edits to those
 * shapes. RebuildGroups splits the shapes into chains, ComputeOffsetPaths nests them and offsets
 * each level into paths, and BuildPointLists flattens those into point lists that UpdateBounds
 * renders with direction arrows. Optional attachments (arc patterns, connectors, outlines) are
 * built from the same paths and registered in Stroke's segment list. Handlers on each shape's
 * renderer group drop removed shapes and flag a refresh. Settings are exposed by index and
 * persisted by name, and Slice turns the result into per-depth paths, so paths must exist before
 * attachments, rendering or slicing.
 */
using TORVITRO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// A profile operation over a list of shapes that owns its render buffers, arrows and
	/// attachments and releases them in Dispose.
	/// </summary>
	public class SketchLayer : SketchElement
	{
		/// <summary>
		/// Source shapes without duplicates (see AddItem); saved by ZIndex and used to rebuild
		/// shapeGroups.
		/// </summary>
		private List<Shape2> shapes;
		/// <summary>
		/// Default cut direction, used when there is no tool or its corner style is neither Round
		/// nor Chamfer; starts from a bool setting that defaults to true.
		/// </summary>
		private bool climbCut;
		/// <summary>
		/// Chains produced by Shape2.SplitPaths; replaced on every RebuildGroups.
		/// </summary>
		private List<List<Shape2>> shapeGroups;
		/// <summary>
		/// Flattened toolpaths; UpdateBounds creates one render buffer and one direction arrow for
		/// each.
		/// </summary>
		private List<PointList> toolpaths;
		/// <summary>
		/// Render segments created through Material; they must be handed back with
		/// Material.ReleaseSegment before the list is cleared.
		/// </summary>
		private List<BufferSlot> buffers;
		private List<LineAdorner> adorners;
		/// <summary>
		/// Chooses which offset operation runs at each nesting level and which resulting paths are
		/// closed.
		/// </summary>
		private bool outside;
		/// <summary>
		/// Offset distance; reset to half the tool diameter whenever a new tool is picked up, e.g.
		/// diameter 6 gives 3.
		/// </summary>
		private double offset;
		private bool optionEnabled;
		/// <summary>
		/// Inverse of IsFilled; passed inverted to SplitPaths.
		/// </summary>
		private bool open;
		/// <summary>
		/// Only its count is read: while empty, Regenerate does a full UpdateLinks.
		/// </summary>
		private List<List<Curve>> curveGroups;
		/// <summary>
		/// Offset paths, in the order set by ComputeOffsetPaths or as loaded; attachments refer to
		/// them by position or reference, so rebuilding them requires rebuilding attachments.
		/// </summary>
		private List<SegmentPath> paths;
		private double toolDiameter;
		private List<ArcPattern> arcPatterns;
		/// <summary>
		/// A value above zero selects arc patterns over outlines.
		/// </summary>
		private double speed;
		private bool useCoolant;
		/// <summary>
		/// Lazily built input for Slice; cleared by OnBeforeSave.
		/// </summary>
		private List<SegmentPath> slicedCache;
		private double plunge;
		private int connectorCount;
		private double connectorLength;
		private double connectorHeight;
		private List<RouteConnector2> connectors;
		private List<PathOutline> outlines;
		private List<ElementGroup> groups;
		/// <summary>
		/// Nesting parity during CollectOffsets: true at top level, flipped for each deeper level.
		/// </summary>
		private bool alternate;
		/// <summary>
		/// Last tool resolved in OnRemoved; compared by reference to detect a change.
		/// </summary>
		private MillTool tool;

		public new bool Page()
		{
			return outside;
		}

		/// <summary>
		/// Goes through SetOutside, so an unchanged value causes no rebuild.
		/// </summary>
		public void SetLocked(bool value)
		{
			SetOutside(value);
		}

		public override bool IsFilled()
		{
			return !open;
		}

		/// <summary>
		/// Selecting (true) makes the layer filled; SetHiddenState below writes the same field
		/// without inverting.
		/// </summary>
		public override void NotifySelection(bool value)
		{
			open = !value;
		}

		public void SetHiddenState(bool value)
		{
			open = value;
		}

		public new bool Title()
		{
			return shapes.Count == 0;
		}

		public override List<Shape2> Handles()
		{
			return shapes;
		}

		/// <summary>
		/// Connector length starts at 1.0 and is replaced from the tool diameter once OnRemoved
		/// finds a tool. The label joins a translated resource, a second string and the next page
		/// id.
		/// </summary>
		public SketchLayer(GeometryManager manager) : base(manager)
		{
			Kind = OperationKind.Profile;
			climbCut = FontFactory.Api.GetBoolSetting(StringDecoder.Decode(1825513532), true);
			shapes = new List<Shape2>();
			shapeGroups = new List<List<Shape2>>();
			groups = new List<ElementGroup>();
			open = false;
			toolpaths = new List<PointList>();
			buffers = new List<BufferSlot>();
			adorners = new List<LineAdorner>();
			outside = true;
			curveGroups = new List<List<Curve>>();
			speed = 0.0;
			arcPatterns = new List<ArcPattern>();
			useCoolant = false;
			connectorCount = 0;
			connectorLength = 1.0;
			connectors = new List<RouteConnector2>();
			outlines = new List<PathOutline>();
			optionEnabled = true;
			Label = SyntaxColorizer.JoinThree(Localizer.ResourceLookup.GetTranslation(StringDecoder.ResolveString3(1195819749)), StringDecoder.ResolveString3(1195819547), PageManager.NextId().ToString(), 526, 530);
		}

		/// <summary>
		/// Event handlers are removed first so group changes no longer reach this layer. Buffer,
		/// arrow and toolpath lists end up null, which makes a later UpdateBounds return at once.
		/// Attachments are then taken out of Stroke's segment list.
		/// </summary>
		public override void Dispose()
		{
			DetachGroups();
			base.Dispose();
			if (toolpaths != null)
			{
				foreach (PointList points in toolpaths)
				{
					points.Clear();
				}
				toolpaths = null;
			}
			if (buffers != null)
			{
				foreach (BufferSlot slot in buffers)
				{
					Material.ReleaseSegment(slot);
				}
				buffers = null;
			}
			if (adorners != null)
			{
				foreach (LineAdorner adorner in adorners)
				{
					adorner.Dispose();
				}
				adorners = null;
			}
			Stroke2();
			IsVisible2();
			ScriptName2();
		}

		/// <summary>
		/// Unregisters every arc pattern from Stroke's segments before disposing it; IsVisible2 and
		/// ScriptName2 do the same for connectors and outlines. Each is called before attachments
		/// are rebuilt so stale ones stay neither drawn nor registered.
		/// </summary>
		public new void Stroke2()
		{
			foreach (ArcPattern pattern in arcPatterns)
			{
				Stroke.GetSegments().Remove(pattern);
				pattern.Dispose();
			}
			arcPatterns.Clear();
		}

		public new void IsVisible2()
		{
			foreach (RouteConnector2 connector in connectors)
			{
				Stroke.GetSegments().Remove(connector);
				connector.Dispose();
			}
			connectors.Clear();
		}

		public new void ScriptName2()
		{
			foreach (PathOutline outline in outlines)
			{
				Stroke.GetSegments().Remove(outline);
				outline.Dispose();
			}
			outlines.Clear();
		}

		public override GeometryManager Material2()
		{
			return base.Material2();
		}

		/// <summary>
		/// Every attachment gets the new manager before the base class switches, so none keeps the
		/// old context.
		/// </summary>
		public override void Material2(GeometryManager manager)
		{
			if (outlines != null)
			{
				foreach (PathOutline outline in outlines)
				{
					outline.SetContext(manager);
				}
			}
			if (connectors != null)
			{
				foreach (RouteConnector2 connector in connectors)
				{
					connector.SetContext(manager);
				}
			}
			if (arcPatterns != null)
			{
				foreach (ArcPattern pattern in arcPatterns)
				{
					pattern.SetContext(manager);
				}
			}
			base.Material2(manager);
		}

		/// <summary>
		/// The copy shares only the Material; shapes and settings start at their defaults.
		/// </summary>
		protected override SketchElement CreateInstance()
		{
			return new SketchLayer(Material);
		}

		/// <summary>
		/// Uses BuildSegments on the raw chains rather than the offset pipeline, so these toolpaths
		/// carry no offset. Nothing is built when the shapes give no chains.
		/// </summary>
		public override void ApplyHandles(List<Shape2> items)
		{
			foreach (Shape2 item in items)
			{
				AddItem(item);
			}
			IsSelected = true;
			RebuildGroups();
			if (shapeGroups.Count > 0)
			{
				toolpaths = BuildSegments(shapeGroups);
				UpdateBounds();
			}
		}

		/// <summary>
		/// Unsubscribes and forgets the shapes; shapeGroups stays as it is until the next
		/// RebuildGroups.
		/// </summary>
		public override void OnAttached()
		{
			DetachGroups();
			shapes.Clear();
		}

		public void AddItem(Shape2 item)
		{
			if (!shapes.Contains(item))
			{
				shapes.Add(item);
			}
		}

		/// <summary>
		/// Each shape's renderer is subscribed at most once, because AttachGroup skips renderers
		/// already in groups.
		/// </summary>
		private void AttachAllGroups()
		{
			foreach (List<Shape2> group in shapeGroups)
			{
				foreach (Shape2 shape in group)
				{
					AttachGroup(shape);
				}
			}
		}

		/// <summary>
		/// A fresh delegate over the same target and method compares equal to the one added, so
		/// each removal matches its registration.
		/// </summary>
		private void DetachGroups()
		{
			foreach (ElementGroup group in groups)
			{
				group.RemoveModifiedHandler(new ChangeHandler(OnGroupModified));
				group.RemoveMovedHandler(new ChangeHandler(OnGroupMoved));
				group.RemoveResizedHandler(new ChangeHandler(OnGroupResized));
			}
			groups.Clear();
		}

		/// <summary>
		/// Shapes without a renderer are skipped. Keeping each renderer once in groups stops
		/// handlers being registered twice, which would double every notification.
		/// </summary>
		private void AttachGroup(Shape2 shape)
		{
			if (shape == null || shape.Renderer() == null || groups.Contains(shape.Renderer()))
			{
				return;
			}
			ElementGroup group = shape.Renderer();
			groups.Add(group);
			group.AddModifiedHandler(new ChangeHandler(OnGroupModified));
			group.AddMovedHandler(new ChangeHandler(OnGroupMoved));
			group.AddResizedHandler(new ChangeHandler(OnGroupResized));
		}

		/// <summary>
		/// Shapes are matched to the event target by ZIndex. At most one matching shape leaves each
		/// chain (break). When the target was a source shape, the chain's first remaining shape
		/// takes its place, so the chain still has an entry in shapes.
		/// </summary>
		private void OnGroupModified(object sender, EntityEventArgs e)
		{
			foreach (List<Shape2> group in shapeGroups)
			{
				for (int i = 0; i < group.Count; i++)
				{
					Shape2 shape = group[i];
					if (shape.ZIndex() != e.Target().ZIndex())
					{
						continue;
					}
					group.Remove(shape);
					if (shapes.Contains(e.Target()))
					{
						shapes.Remove(e.Target());
						if (group.Count > 0 && !shapes.Contains(group[0]))
						{
							shapes.Add(group[0]);
						}
					}
					NeedsRefresh = FontFactory.Api.GetBoolSetting(StringDecoder.DecodeString3(1419167276), true);
					if (Stroke != null)
					{
						Stroke.NotifyElementUpdated(this);
					}
					break;
				}
			}
			// With no shapes left the refresh flag is cleared before Stroke.DeleteElement is called; unlike
			// OnGroupResized, Stroke is not checked for null here.
			if (shapes.Count == 0)
			{
				NeedsRefresh = false;
				Stroke.DeleteElement(this);
			}
		}

		/// <summary>
		/// Once NeedsRefresh is set, further moves are ignored until it is cleared. The break only
		/// leaves the inner loop, so every chain containing the target can notify again.
		/// </summary>
		private void OnGroupMoved(object sender, EntityEventArgs e)
		{
			if (NeedsRefresh)
			{
				return;
			}
			foreach (List<Shape2> group in shapeGroups)
			{
				foreach (Shape2 shape in group)
				{
					if (shape.ZIndex() == e.Target().ZIndex())
					{
						NeedsRefresh = FontFactory.Api.GetBoolSetting(StringDecoder.DecodeString(1266591413), true);
						if (Stroke != null)
						{
							Stroke.NotifyElementUpdated(this);
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Each resized entity found in a chain by FindMatch leaves that chain and the source list,
		/// with a notification per match. No replacement shape is promoted here.
		/// </summary>
		private void OnGroupResized(object sender, EntityEventArgs e)
		{
			foreach (List<Shape2> group in shapeGroups)
			{
				foreach (Shape2 entity in e.Entities())
				{
					Shape2 match = FindMatch(entity, group);
					if (match == null)
					{
						continue;
					}
					group.Remove(match);
					if (shapes.Contains(entity))
					{
						shapes.Remove(entity);
					}
					NeedsRefresh = FontFactory.Api.GetBoolSetting(StringDecoder.ResolveString3(1195819738), true);
					if (Stroke != null)
					{
						Stroke.NotifyElementUpdated(this);
					}
				}
			}
			if (shapes.Count == 0 && Stroke != null)
			{
				NeedsRefresh = false;
				Stroke.DeleteElement(this);
			}
		}

		/// <summary>
		/// Equal values return early. Without IsDirty the new value is only stored and takes effect
		/// on the next rebuild.
		/// </summary>
		private void SetOutside(bool value)
		{
			if (outside == value)
			{
				return;
			}
			outside = value;
			if (IsDirty)
			{
				UpdateLinks();
			}
		}

		/// <summary>
		/// Tool settings are read first so the base refresh sees current values.
		/// </summary>
		protected override void RefreshState()
		{
			OnRemoved();
			base.RefreshState();
		}

		/// <summary>
		/// The found operation must be a MillTool, or the cast throws. Example: diameter 6 with
		/// speed 0 gives offset 3, plunge 6, coolant off, connector length 12 and height 6.
		/// </summary>
		public override void OnRemoved()
		{
			if (Stroke != null)
			{
				CamOperation operation = ToolLibrary.Instance.FindByName(Stroke.CurrentToolName());
				if (!ReferenceEquals(tool, operation) && operation != null)
				{
					tool = (MillTool)operation;
					offset = tool.Diameter / 2.0;
					speed = tool.Speed;
					toolDiameter = tool.Diameter;
					if (tool.Speed != 0.0)
					{
						useCoolant = tool.UseCoolant;
						plunge = tool.Plunge;
					}
					else
					{
						useCoolant = false;
						plunge = tool.Diameter;
					}
					connectorLength = toolDiameter * 2.0;
					connectorHeight = toolDiameter;
				}
			}
			base.OnRemoved();
		}

		/// <summary>
		/// Under IsLocked every buffer is switched to line-strip topology, then each attachment
		/// re-measures; hidden layers do nothing.
		/// </summary>
		public override void OnEditBegin()
		{
			if (!IsVisible)
			{
				return;
			}
			IsLocked = true;
			foreach (BufferSlot slot in buffers)
			{
				Material.SetTopology(slot, Material.Device().LineStripPrimitiveType());
			}
			IsLocked = false;
			foreach (ArcPattern pattern in arcPatterns)
			{
				pattern.Measure();
			}
			foreach (RouteConnector2 connector in connectors)
			{
				connector.Measure();
			}
			foreach (PathOutline outline in outlines)
			{
				outline.Measure();
			}
		}

		/// <summary>
		/// Arrows are re-measured only while the layer is dirty.
		/// </summary>
		public override void OnPrepare()
		{
			if (!IsVisible)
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
		/// Full rebuild. While loading, offsets and point lists are not recomputed: the toolpaths
		/// already held are only re-rendered, and attachments are left as they are. Otherwise
		/// offsets, point lists, buffers and attachments are rebuilt in that order, since each
		/// needs the previous one.
		/// </summary>
		public override void UpdateLinks()
		{
			Logger.WriteLog(new object[] { SyntaxColorizer.JoinThree(StringDecoder.ResolveString3(1195819748), Label, StringDecoder.DecodeString(1266591322), 759, 747) });
			DateTime started = RectangleShape.CurrentTime(899, 984);
			if (!IsLoading)
			{
				Stroke.GetWorkspace().RequestNamedRefresh(Label);
			}
			RebuildGroups();
			if (shapeGroups.Count > 0 && IsDirty)
			{
				if (!IsLoading)
				{
					ComputeOffsetPaths();
					toolpaths = BuildPointLists();
				}
				UpdateBounds();
				if (!IsLoading)
				{
					Stroke2();
					IsVisible2();
					ScriptName2();
					UpdateAttachments();
				}
			}
			// Logs how long the rebuild took as hours, minutes, seconds and milliseconds.
			TimeSpan elapsed = TimeMath.Elapsed(RectangleShape.CurrentTime(261, 350), started, 505, 449);
			Logger.WriteLog(new object[] { string.Concat(new object[]
			{
				StringDecoder.DecodeString5(1122166777),
				Document3.GetTimeSpanHours(ref elapsed, 43, 31),
				StringDecoder.Decode(1825513679),
				PanelExtensions.GetMinutes(ref elapsed, 831, 856),
				StringDecoder.DecodeString5(1122166645),
				PointMath2.SecondsOf(ref elapsed, 725, 760),
				StringDecoder.Decode(1825513679),
				elapsed.Milliseconds
			}) });
			if (!IsLoading)
			{
				Stroke.GetWorkspace().RequestSilentRefresh();
			}
			base.UpdateLinks();
		}

		/// <summary>
		/// Handlers are dropped before the chains are replaced so renderers of removed shapes stop
		/// notifying. With no shapes the chains stay empty.
		/// </summary>
		private void RebuildGroups()
		{
			DetachGroups();
			shapeGroups.Clear();
			if (shapes.Count > 0)
			{
				shapeGroups = Shape2.SplitPaths(shapes, !open);
			}
			AttachAllGroups();
		}

		/// <summary>
		/// Old buffers and arrows are released before new ones are made so nothing leaks across
		/// rebuilds. Selected layers draw in DefaultColor, others in FillColor.
		/// </summary>
		protected override void UpdateBounds()
		{
			if (buffers == null)
			{
				return;
			}
			foreach (BufferSlot slot in buffers)
			{
				Material.ReleaseSegment(slot);
			}
			buffers.Clear();
			foreach (LineAdorner adorner in adorners)
			{
				adorner.Dispose();
			}
			adorners.Clear();
			foreach (PointList points in toolpaths)
			{
				buffers.Add(Material.CreateColoredSegment(points, IsSelected ? SketchElement.DefaultColor : FillColor));
				AddDirectionArrow(points);
			}
			foreach (ArcPattern pattern in arcPatterns)
			{
				pattern.SetTint(FillColor);
			}
			foreach (RouteConnector2 connector in connectors)
			{
				connector.SetTint(FillColor);
			}
			foreach (PathOutline outline in outlines)
			{
				outline.SetTint(FillColor);
			}
			base.UpdateBounds();
		}

		/// <summary>
		/// Pushes LastColor to every buffer, arrow and attachment.
		/// </summary>
		protected override void UpdateTransform()
		{
			foreach (BufferSlot slot in buffers)
			{
				Material.SetColor(slot, LastColor);
			}
			foreach (LineAdorner adorner in adorners)
			{
				adorner.SetTint(LastColor);
			}
			foreach (ArcPattern pattern in arcPatterns)
			{
				pattern.SetTint(LastColor);
			}
			foreach (RouteConnector2 connector in connectors)
			{
				connector.SetTint(LastColor);
			}
			foreach (PathOutline outline in outlines)
			{
				outline.SetTint(LastColor);
			}
			base.UpdateTransform();
		}

		/// <summary>
		/// The arrow sits on the middle segment and points along travel. Example: 5 points give
		/// start 1 and end 2, so the arrow runs from the midpoint of points 1 and 2 to point 2. A
		/// single point gets none.
		/// </summary>
		private void AddDirectionArrow(PointList points)
		{
			if (points.Count <= 1)
			{
				return;
			}
			int start = points.Count / 2 - 1;
			int end = start + 1;
			if (start < 0)
			{
				start = 0;
			}
			if (end >= points.Count)
			{
				start--;
			}
			end = start + 1;
			adorners.Add(new LineAdorner(PointMath.Halfway(points[start], points[end]), points[end], IsSelected ? SketchElement.DefaultColor : FillColor, Material));
		}

		/// <summary>
		/// Chains become outline paths and then a nesting tree. Reversing the pre-order result puts
		/// every path after all paths of the nodes nested inside it.
		/// </summary>
		private void ComputeOffsetPaths()
		{
			double distance = offset;
			List<SegmentPath> outlinePaths = BuildPaths(shapeGroups);
			List<SceneNode> nodes = PolygonClipper.WrapAll(outlinePaths);
			paths = new List<SegmentPath>();
			alternate = true;
			foreach (SceneNode node in nodes)
			{
				CollectOffsets(node, distance);
			}
			paths.Reverse();
		}

		/// <summary>
		/// Subdivide runs when outside equals alternate and OffsetOutline otherwise. Example:
		/// outside true at top level subdivides, its children offset, and grandchildren subdivide
		/// again.
		/// </summary>
		private void CollectOffsets(SceneNode node, double distance)
		{
			List<SegmentPath> result = new List<SegmentPath>();
			if (outside)
			{
				if (alternate)
				{
					result.AddRange(node.AsSegmentPath().Subdivide(distance));
				}
				else
				{
					result.AddRange(node.AsSegmentPath().OffsetOutline(distance));
				}
			}
			else if (alternate)
			{
				result.AddRange(node.AsSegmentPath().OffsetOutline(distance));
			}
			else
			{
				result.AddRange(node.AsSegmentPath().Subdivide(distance));
			}
			// Direction defaults to climbCut; with a tool it starts from outside (Climb) or
			// !outside (Conventional) and is inverted once for an odd nesting level and once more
			// when Stroke.GetSpindleDirection() is false, so two inversions cancel.
			bool clockwise = climbCut;
			if (tool != null)
			{
				switch (tool.Corner)
				{
				case JoinStyle.Round:
					clockwise = outside;
					if (!alternate)
					{
						clockwise = !clockwise;
					}
					if (!Stroke.GetSpindleDirection())
					{
						clockwise = !clockwise;
					}
					break;
				case JoinStyle.Chamfer:
					clockwise = !outside;
					if (!alternate)
					{
						clockwise = !clockwise;
					}
					if (!Stroke.GetSpindleDirection())
					{
						clockwise = !clockwise;
					}
					break;
				}
			}
			// Only paths from Subdivide (outside equal to alternate) are marked closed.
			foreach (SegmentPath path in result)
			{
				path.SetClockwise(clockwise);
				path.SetIsClosed(outside == alternate);
			}
			paths.AddRange(result);
			// Parity is flipped for the children and restored afterwards so sibling nodes see the
			// same level.
			bool previous = alternate;
			alternate = !alternate;
			foreach (SceneNode child in node.Children)
			{
				CollectOffsets(child, distance);
			}
			alternate = previous;
		}

		/// <summary>
		/// Works on paths in place. Where the check reports true between one segment's end and the
		/// next start, a bridging Arc2 is inserted; the loop bound is re-read each pass, so the new
		/// segment is checked too. The last end against the first start is checked the same way.
		/// </summary>
		private List<PointList> BuildPointLists()
		{
			foreach (SegmentPath path in paths)
			{
				for (int i = 0; i < path.Count - 1; i++)
				{
					if (ScriptEditorControl.ArePointsEqual(path[i].EndPoint, path[i + 1].StartPoint, 254, 147))
					{
						path.Insert(i + 1, new Arc2(path[i].EndPoint, path[i + 1].StartPoint, null));
					}
				}
				if (ScriptEditorControl.ArePointsEqual(path[path.Count - 1].EndPoint, path[0].StartPoint, 847, 802))
				{
					path.Insert(0, new Arc2(path[path.Count - 1].EndPoint, path[0].StartPoint, null));
				}
			}
			List<PointList> result = PanelExtensions.ToOutlines(paths);
			foreach (PointList points in result)
			{
				for (int i = 0; i < points.Count - 1; i++)
				{
					// Removes consecutive points the check reports equal; i-- re-tests the same
					// index, so [a, a, b] becomes [a, b].
					if (ScriptEditorControl.ArePointsEqual(points[i], points[i + 1], 639, 531))
					{
						points.RemoveAt(i--);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Outlines exist only while speed is not above zero; otherwise they are removed, the
		/// opposite rule to arc patterns.
		/// </summary>
		private void UpdateOutlines()
		{
			if (speed > 0.0)
			{
				ScriptName2();
				return;
			}
			outlines = ResolveNodes(outlines, paths);
		}

		private void UpdateArcPatterns()
		{
			if (speed > 0.0)
			{
				arcPatterns = LayoutHandles(arcPatterns, paths, speed, plunge, outside, useCoolant);
				return;
			}
			Stroke2();
		}

		/// <summary>
		/// Connectors are arranged only while connectorCount is above zero; otherwise existing ones
		/// are removed.
		/// </summary>
		private void UpdateConnectors()
		{
			if (connectorCount > 0)
			{
				connectors = Arrange(connectors, paths, connectorCount, connectorLength, toolDiameter);
				return;
			}
			IsVisible2();
		}

		/// <summary>
		/// Order matters only in that all three read the current paths.
		/// </summary>
		private void UpdateAttachments()
		{
			UpdateArcPatterns();
			UpdateOutlines();
			UpdateConnectors();
			(Stroke.GetWorkspace() as CamPathBuilder).GetCatalog();
		}

		/// <summary>
		/// Rebuilds from the existing paths without recomputing offsets, unless curveGroups is
		/// empty.
		/// </summary>
		private void Regenerate()
		{
			if (curveGroups.Count == 0)
			{
				UpdateLinks();
				return;
			}
			toolpaths = BuildPointLists();
			UpdateBounds();
			UpdateAttachments();
		}

		/// <summary>
		/// Adds indices by state. Example: speed 2, no connectors, optionEnabled true gives {3, 4}
		/// followed by the base indices.
		/// </summary>
		public override int[] GetFlatIndices()
		{
			List<int> indices = new List<int>();
			if (speed > 0.0)
			{
				indices.AddRange(new int[] { 3, 4 });
			}
			if (connectorCount > 0)
			{
				indices.AddRange(new int[] { 6, 7 });
			}
			if (!optionEnabled)
			{
				indices.Add(9);
			}
			indices.AddRange(base.GetFlatIndices());
			return indices.ToArray();
		}

		/// <summary>
		/// Indices 0 to 9 are this layer's; any other index goes to the base class unchanged.
		/// </summary>
		public override object GetParam(int index)
		{
			switch (index)
			{
			case 0:
				return climbCut;
			case 1:
				return outside;
			case 2:
				return speed;
			case 3:
				return useCoolant;
			case 4:
				return plunge;
			case 5:
				return connectorCount;
			case 6:
				return connectorLength;
			case 7:
				return connectorHeight;
			case 8:
				return optionEnabled;
			case 9:
				return offset;
			default:
				return base.GetParam(index);
			}
		}

		public override string GetParamName(int index)
		{
			switch (index)
			{
			case 0:
				return StringDecoder.DecodeString(1266591321);
			case 1:
				return StringDecoder.ResolveString2(2082973869);
			case 2:
				return StringDecoder.Decode(1825513709);
			case 3:
				return StringDecoder.ResolveString(1296866882);
			case 4:
				return StringDecoder.DecryptString(65597319);
			case 5:
				return StringDecoder.DecodeString(1266591320);
			case 6:
				return StringDecoder.ResolveString2(2082973868);
			case 7:
				return StringDecoder.Decode(1825513708);
			case 8:
				return StringDecoder.ResolveString(1296866881);
			case 9:
				return StringDecoder.DecryptString(65597316);
			default:
				return base.GetParamName(index);
			}
		}

		/// <summary>
		/// Matches the ten indices handled by GetParam, GetParamName and TrySetParam.
		/// </summary>
		public override int ParamCount()
		{
			return 10 + base.ParamCount();
		}

		/// <summary>
		/// Cases 2, 5 and 8 return false, the others true, whether or not the value changed.
		/// </summary>
		public override bool TrySetParam(int index, object value)
		{
			switch (index)
			{
			case 0:
				climbCut = (bool)value;
				Regenerate();
				return true;
			case 1:
				// Unlike SetOutside, this always rebuilds.
				outside = (bool)value;
				UpdateLinks();
				if (Stroke != null)
				{
					Stroke.NotifyElementUpdated(this);
				}
				return true;
			case 2:
			{
				// Negative input becomes positive, e.g. -5 gives 5; values that fail to convert
				// fall back to the current speed.
				double newSpeed = MeshBuilder.AbsoluteValue(ValueConverter2.ConvertToDouble(value, speed), 690, 680);
				if (newSpeed != speed)
				{
					// When arc patterns are switched on with no tool speed, plunge restarts at the
					// tool diameter.
					if (speed == 0.0 && tool.Speed == 0.0)
					{
						plunge = tool.Diameter;
					}
					speed = newSpeed;
					Regenerate();
				}
				return false;
			}
			case 3:
				useCoolant = (bool)value;
				Stroke2();
				UpdateLinks();
				return true;
			case 4:
			{
				double newPlunge = MeshBuilder.AbsoluteValue(ValueConverter2.ConvertToDouble(value, plunge), 294, 316);
				if (newPlunge != plunge)
				{
					plunge = newPlunge;
					// Only attachments and buffers are refreshed; offsets stay.
					Stroke2();
					UpdateBounds();
					UpdateAttachments();
				}
				return true;
			}
			case 5:
			{
				int count = StateTracker.AbsOrSign(ValueConverter2.ParseInt(value, connectorCount), 469, 503);
				if (count != connectorCount)
				{
					connectorCount = count;
					// Zero length or height is derived from the tool, e.g. diameter 4 gives length
					// 8 and height 4.
					if (connectorLength == 0.0)
					{
						connectorLength = toolDiameter * 2.0;
					}
					if (connectorHeight == 0.0)
					{
						connectorHeight = toolDiameter;
					}
					IsVisible2();
					Regenerate();
				}
				return false;
			}
			case 6:
			{
				double length = MeshBuilder.AbsoluteValue(ValueConverter2.ConvertToDouble(value, connectorLength), 564, 558);
				if (length != connectorLength)
				{
					connectorLength = length;
					IsVisible2();
					UpdateBounds();
					UpdateAttachments();
				}
				return true;
			}
			case 7:
			{
				double height = MeshBuilder.AbsoluteValue(ValueConverter2.ConvertToDouble(value, connectorHeight), 150, 140);
				// Stores only positive changed heights and triggers no rebuild.
				if (height != connectorHeight && height > 0.0)
				{
					connectorHeight = height;
				}
				return true;
			}
			case 8:
				optionEnabled = (bool)value;
				UpdateLinks();
				return false;
			case 9:
			{
				double newOffset = MeshBuilder.AbsoluteValue(ValueConverter2.ConvertToDouble(value, offset), 989, 967);
				if (newOffset != offset)
				{
					offset = newOffset;
					UpdateLinks();
				}
				return true;
			}
			default:
				return base.TrySetParam(index, value);
			}
		}

		/// <summary>
		/// Sections are dispatched by name; a null name is ignored. Attachment sections look up
		/// paths by index, so the paths section must already be read and Stroke must be set; the
		/// writer emits paths before them.
		/// </summary>
		protected override void OnReadExtra(BinaryReader reader, string name, DrillDocument document)
		{
			if (name == null)
			{
				return;
			}
			if (name == StringDecoder.Decode(1825513707))
			{
				outside = PririTra.Script.Drill.ReadBoolValue(reader, 961, 956);
			}
			else if (name == StringDecoder.DecryptString(65597208))
			{
				offset = PageSettings2.ReadDoubleValue(reader, 289, 310);
			}
			else if (name == StringDecoder.ResolveString2(2082973716))
			{
				optionEnabled = PririTra.Script.Drill.ReadBoolValue(reader, 133, 248);
			}
			else if (name == StringDecoder.ResolveString(1296866880))
			{
				open = PririTra.Script.Drill.ReadBoolValue(reader, 203, 182);
			}
			else if (name == StringDecoder.DecodeString(1266591335))
			{
				speed = PageSettings2.ReadDoubleValue(reader, 376, 367);
			}
			else if (name == StringDecoder.Decode(1825513489))
			{
				climbCut = PririTra.Script.Drill.ReadBoolValue(reader, 16, 109);
			}
			else if (name == StringDecoder.DecryptString(65597300))
			{
				int id = SmoothingFilter.ReadInt(reader, 225, 131);
				AddItem(Stroke.GetWorkspace().GetCatalog().GetGroupList().FindShapeById(id));
			}
			else if (name == StringDecoder.ResolveString2(2082973866))
			{
				int count = SmoothingFilter.ReadInt(reader, 255, 157);
				for (int i = 0; i < count; i++)
				{
					AddItem(Stroke.GetWorkspace().GetCatalog().GetGroupList().FindShapeById(SmoothingFilter.ReadInt(reader, 854, 820)));
				}
			}
			else if (name == StringDecoder.ResolveString(1296866960))
			{
				toolpaths = new List<PointList>();
				ErrorReporter.ReadOutlines(toolpaths, reader);
			}
			else if (name == StringDecoder.DecodeString(1266591407))
			{
				paths = new List<SegmentPath>();
				PanelExtensions.ReadPanels(paths, reader);
			}
			else if (name == StringDecoder.DecodeString3(1419167441))
			{
				// A count of zero or less means no settings follow, matching OnWriteExtra.
				int count = SmoothingFilter.ReadInt(reader, 57, 91);
				if (count <= 0)
				{
					return;
				}
				speed = PageSettings2.ReadDoubleValue(reader, 552, 575);
				useCoolant = PririTra.Script.Drill.ReadBoolValue(reader, 811, 854);
				plunge = PageSettings2.ReadDoubleValue(reader, 897, 918);
				toolDiameter = PageSettings2.ReadDoubleValue(reader, 156, 139);
				for (int i = 0; i < count; i++)
				{
					ArcPattern pattern = new ArcPattern(Material);
					// Pattern i is bound to path i; connectors instead use their stored anchor
					// index.
					pattern.SetPath(paths[i]);
					pattern.ReadState(reader);
					arcPatterns.Add(pattern);
					pattern.SetTag(this);
					Stroke.GetSegments().Add(pattern);
				}
			}
			else if (name == StringDecoder.ResolveString2(2082973859))
			{
				int count = SmoothingFilter.ReadInt(reader, 99, 1);
				if (count <= 0)
				{
					return;
				}
				connectorCount = SmoothingFilter.ReadInt(reader, 358, 260);
				connectorLength = PageSettings2.ReadDoubleValue(reader, 406, 385);
				connectorHeight = PageSettings2.ReadDoubleValue(reader, 431, 440);
				for (int i = 0; i < count; i++)
				{
					RouteConnector2 connector = new RouteConnector2(Material);
					connector.ReadState(reader);
					connector.SetSegments(paths[connector.GetAnchorIndex()]);
					connectors.Add(connector);
					connector.SetTag(this);
					connector.RefreshHandles();
					Stroke.GetSegments().Add(connector);
				}
			}
			else if (name == StringDecoder.ResolveString3(1195819751))
			{
				// Unlike the other counted sections, this count is read as a raw Int32.
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					PathOutline outline = new PathOutline(Material);
					outline.SetSegments(paths[i]);
					outline.ReadFrom(reader);
					outlines.Add(outline);
					outline.SetTag(this);
					Stroke.GetSegments().Add(outline);
				}
			}
		}

		/// <summary>
		/// The attachment settings are written only when their count is above zero, and the count is
		/// always written, so a reader sees zero and skips the section. Shapes are saved by ZIndex
		/// and resolved again through the catalog when loaded.
		/// </summary>
		protected override void OnWriteExtra(BinaryWriter writer)
		{
			PointSerializer.WriteNamedBool(writer, StringDecoder.DecodeString2(673209490), outside);
			PointSerializer.WriteNamedDouble(writer, StringDecoder.Decode(1825513525), offset);
			PointSerializer.WriteNamedBool(writer, StringDecoder.ResolveString3(1195819536), optionEnabled);
			PointSerializer.WriteNamedBool(writer, StringDecoder.ResolveString2(2082973858), open);
			PointSerializer.WriteNamedDouble(writer, StringDecoder.DecodeString3(1419167250), speed);
			PointSerializer.WriteNamedBool(writer, StringDecoder.DecodeString(1266591418), climbCut);
			ErrorReporter.WriteOutlines(writer, StringDecoder.DecryptString(65597369), toolpaths);
			// With paths null the section is skipped, and the reader leaves paths unset.
			if (paths != null)
			{
				PanelExtensions.WriteNamedPanels(writer, StringDecoder.ResolveString3(1195819750), paths);
			}
			PointSerializer.WriteNamedInt(writer, StringDecoder.ResolveString2(2082973857), arcPatterns.Count);
			if (arcPatterns.Count > 0)
			{
				ColorSchemeUpdater.WriteValue(writer, speed, 608, 623);
				Segment3D.WriteFlag(writer, useCoolant, 801, 838);
				ColorSchemeUpdater.WriteValue(writer, plunge, 295, 296);
				ColorSchemeUpdater.WriteValue(writer, toolDiameter, 382, 369);
				foreach (ArcPattern pattern in arcPatterns)
				{
					pattern.WriteState(writer);
				}
			}
			PointSerializer.WriteNamedInt(writer, StringDecoder.ResolveString(1296866935), connectors.Count);
			if (connectors.Count > 0)
			{
				ItemListView.WriteValue(writer, connectorCount, 840, 825);
				ColorSchemeUpdater.WriteValue(writer, connectorLength, 332, 323);
				ColorSchemeUpdater.WriteValue(writer, connectorHeight, 313, 310);
				foreach (RouteConnector2 connector in connectors)
				{
					connector.WriteState(writer);
				}
			}
			PointSerializer.WriteNamedInt(writer, StringDecoder.DecodeString(1266591316), outlines.Count);
			if (outlines.Count > 0)
			{
				foreach (PathOutline outline in outlines)
				{
					outline.WriteTo(writer);
				}
			}
			PointSerializer.WriteNamedInt(writer, StringDecoder.DecodeString4(877434052), shapes.Count);
			foreach (Shape2 shape in shapes)
			{
				writer.Write(shape.ZIndex());
			}
		}

		/// <summary>
		/// Dropping the cache makes the next Slice rebuild it from current attachments.
		/// </summary>
		public override void OnBeforeSave()
		{
			slicedCache = null;
		}

		/// <summary>
		/// Without arc patterns the cache comes from outlines; with them, from ExtractPaths. The
		/// connector branch runs only while z is below TopZ plus connectorHeight, e.g. top 0,
		/// height 2, z 1. It needs one cached path per entry of paths.
		/// </summary>
		public override List<SegmentPath> Slice(double top, double z, double stepDown, double bottom)
		{
			List<SegmentPath> result = new List<SegmentPath>();
			if (arcPatterns.Count == 0)
			{
				if (slicedCache == null)
				{
					slicedCache = new List<SegmentPath>();
					foreach (PathOutline outline in outlines)
					{
						slicedCache.Add(outline.GetIsClosed().SplitAt(outline.GetIsVisible(), outline.GetTag()));
					}
				}
				if (connectorCount > 0 && z < Stroke.TopZ() + connectorHeight)
				{
					double connectorDepth = Stroke.TopZ() + connectorHeight;
					for (int i = 0; i < paths.Count; i++)
					{
						SegmentPath path = slicedCache[i].Clone();
						bool clockwise = climbCut;
						if ((CornerKind)tool.Corner != CornerKind.Default)
						{
							clockwise = path.GetClockwise();
						}
						// A single closed arc is split into two halves at the point whose x is
						// start x minus the diameter, e.g. x 10 and radius 3 give 4, so connectors
						// can be placed on it.
						if (path.Count == 1 && path[0].IsClosed)
						{
							SegmentPath split = new SegmentPath();
							Point3D startPoint = path[0].StartPoint;
							Point3D opposite = new Point3D(CoordinateReader.GetXCoordinate(ref startPoint, 368, 279) - path[0].Radius * 2.0, MainWindow.ReadPointY(ref startPoint, 831, 785), ArcShape3.ExtractZ(ref startPoint, 556, 589));
							split.Add(new Arc2(path[0].StartPoint, path[0].CenterPoint, opposite, clockwise, null));
							startPoint = path[0].StartPoint;
							opposite = new Point3D(CoordinateReader.GetXCoordinate(ref startPoint, 801, 838) - path[0].Radius * 2.0, MainWindow.ReadPointY(ref startPoint, 344, 374), ArcShape3.ExtractZ(ref startPoint, 559, 590));
							split.Add(new Arc2(opposite, path[0].CenterPoint, path[0].StartPoint, clockwise, null));
							path = split;
						}
						path.ScaleSegments(z);
						List<RouteConnector2> placed = new List<RouteConnector2>();
						foreach (RouteConnector2 connector in connectors)
						{
							// Connectors are matched to this path by reference and copied onto the
							// clone at their anchor x and y with depth z; the copies are disposed
							// after sampling.
							if (ReferenceEquals(connector.GetIsClosed(), paths[i]))
							{
								RouteConnector2 copy = new RouteConnector2(Material);
								copy.SetSegments(path);
								Point3D anchor = connector.GetAnchorPoint();
								double anchorX = CoordinateReader.GetXCoordinate(ref anchor, 418, 453);
								anchor = connector.GetAnchorPoint();
								copy.Configure(new Point3D(anchorX, MainWindow.ReadPointY(ref anchor, 438, 408), z), connectorLength, toolDiameter);
								placed.Add(copy);
							}
						}
						if (placed.Count > 0)
						{
							result.AddRange(SampleSegments(placed, path, z, connectorDepth));
							foreach (RouteConnector2 connector in placed)
							{
								connector.Dispose();
							}
						}
						else
						{
							result.Add(path);
						}
					}
					List<SegmentPath> trimmed = new List<SegmentPath>();
					bool first = true;
					foreach (SegmentPath path in result)
					{
						// Only the first path is trimmed from top; the others start at the
						// connector depth.
						if (first)
						{
							trimmed.Add(Trim(path, top, z, stepDown, bottom));
							first = false;
						}
						else
						{
							trimmed.Add(Trim(path, connectorDepth, z, stepDown, bottom));
						}
					}
					return trimmed;
				}
			}
			else if (slicedCache == null)
			{
				slicedCache = ExtractPaths(arcPatterns, paths);
			}
			// This loop applies z to the cached paths themselves, not copies.
			foreach (SegmentPath path in slicedCache)
			{
				path.ScaleSegments(z);
				result.Add(Trim(path, top, z, stepDown, bottom));
			}
			return result;
		}

		/// <summary>
		/// Returns the live list, which RebuildGroups replaces.
		/// </summary>
		public List<List<Shape2>> GetGroups()
		{
			return shapeGroups;
		}

		/// <summary>
		/// Runs Bootstrap.EnsureInitialized before the type is first used.
		/// </summary>
		[SecuritySafeCritical]
		static SketchLayer()
		{
			Bootstrap.EnsureInitialized();
		}

		/// <summary>
		/// Sets the window's Top to the given value.
		/// </summary>
		internal static void SetWindowTop(Window window, double top, int key, int check)
		{
			window.Top = top;
		}
	}
}
