/*
 * Gathers path segments picked from canvas layers, splits them into connected groups, draws each
 * group as a mesh with a direction arrow, and manages lead-in builders, route overlays and tabs
 * for each contour. LoadSources or ReadState fill the segment list. BuildGroups splits it and
 * subscribes to the host layers, so removals and changes there prune the groups and mark the
 * project changed. RefreshAll rebuilds contours, polylines, meshes and the extras; property
 * indices 0–7 expose winding, lead and tab settings and regenerate what they affect.
 * GenerateHatchLines turns contours, builder paths or overlay routes into offset toolpaths at a
 * depth, and WriteState/ReadState persist the same data under named keys.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Xml;

namespace Geometry
{
	public partial class DrawingLayer : ShapeElement
	{
		/// <summary>
		/// Maps each persisted key name to the case number handled in ReadState; built on the first
		/// read and shared by every instance.
		/// </summary>
		private static Dictionary<string, int> stateKeys;

		/// <summary>
		/// Source segments chosen by the user. AddSegment keeps out duplicates, and WriteState
		/// stores them by z-order in list order.
		/// </summary>
		private List<PathNode> segments;

		/// <summary>
		/// Winding enforced on polylines and contours: true forces clockwise, false
		/// counter-clockwise.
		/// </summary>
		private bool clockwise;

		/// <summary>
		/// Connected paths from PathNode.SplitPaths over segments; rebuilt by BuildGroups and
		/// pruned by the layer event handlers.
		/// </summary>
		private List<List<PathNode>> segmentGroups;

		/// <summary>
		/// One polyline per group; RenderSegments turns each into a mesh and an arrow. Dispose sets
		/// it to null.
		/// </summary>
		private List<Polyline3D> polylines;

		/// <summary>
		/// Slices created through bufferManager; each must go back through ReleaseMesh before the
		/// list is cleared.
		/// </summary>
		private List<BufferSlice> meshes;

		private List<ArrowShape> arrows;

		/// <summary>
		/// Closed outlines used by the extras. ReadState and GenerateHatchLines pair contours[i]
		/// with the i-th builder, overlay or cached path, so the order must match. Null until
		/// RefreshAll builds them or ReadState loads them.
		/// </summary>
		private List<Polygon2> contours;

		private bool leadFlag;

		/// <summary>
		/// Safe height of the current tool. Serves as the default tab height, as half the default
		/// tab width, and as the size passed when building tabs.
		/// </summary>
		private double toolValue;

		private List<PathBuilder> leadBuilders;

		/// <summary>
		/// Above zero, lead builders are used and route overlays cleared; at or below zero, the
		/// reverse.
		/// </summary>
		private double leadLength;

		private bool leadReversed;

		/// <summary>
		/// Paths from builders or overlays, built on the first GenerateHatchLines call and reused
		/// until CollectResults clears them.
		/// </summary>
		private List<Polygon2> cachedPaths;

		private double leadHeight;

		/// <summary>
		/// Number of tabs per contour; zero disables tabs and clears their shapes.
		/// </summary>
		private int tabCount;

		private double tabWidth;

		private double tabHeight;

		private List<PolygonShape> tabShapes;

		private List<RouteOverlay> routeOverlays;

		private List<Layer3> layers;

		private bool visible;

		private MillTool tool;

		/// <summary>
		/// Flips on each GenerateHatchLines call in plain-contour mode, so that alternate calls can
		/// reverse direction; CollectResults resets it.
		/// </summary>
		private bool alternate;

		public override bool IsVisible
		{
			get { return visible; }
			// Visibility is also passed to SplitPaths, so a change affects grouping at the next
			// BuildGroups.
			set { visible = value; }
		}

		public override List<PathNode> GetSegments()
		{
			return segments;
		}

		public override bool HasNoSegments()
		{
			return segments.Count == 0;
		}

		/// <summary>
		/// Starts with no segments and no extras. Tab width is 1.0 until UpdateState derives it
		/// from the tool, and each instance's name takes a fresh Workbook.NextId number.
		/// </summary>
		public DrawingLayer(BufferManager manager)
			: base(manager)
		{
			state = default(ChartState);
			// The winding default comes from a property-bag setting and falls back to clockwise.
			clockwise = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString4(978986977), true);
			segments = new List<PathNode>();
			segmentGroups = new List<List<PathNode>>();
			layers = new List<Layer3>();
			visible = true;
			polylines = new List<Polyline3D>();
			meshes = new List<BufferSlice>();
			arrows = new List<ArrowShape>();
			leadLength = 0.0;
			leadBuilders = new List<PathBuilder>();
			leadReversed = false;
			tabCount = 0;
			tabWidth = 1.0;
			tabShapes = new List<PolygonShape>();
			routeOverlays = new List<RouteOverlay>();
			name = ShapeBody.JoinThree(DocumentManager.Instance.Lookup(StringDecoder.DecodeString2(417595427)), StringDecoder.DecodeString2(417595543), Workbook.NextId().ToString(), 825, 833);
		}

		/// <summary>
		/// Unsubscribing first keeps the layers from calling these handlers once the element is
		/// torn down. After Dispose, polylines and arrows are null and the extras are removed from
		/// the project.
		/// </summary>
		public override void Dispose()
		{
			UnsubscribeLayers();
			base.Dispose();
			foreach (Polyline3D polyline in polylines)
			{
				polyline.Clear();
			}
			polylines = null;
			foreach (BufferSlice mesh in meshes)
			{
				bufferManager.ReleaseMesh(mesh);
			}
			meshes.Clear();
			foreach (ArrowShape arrow in arrows)
			{
				arrow.Dispose();
			}
			arrows = null;
			ClearConnectors();
			ClearEdges();
			ClearMarkers();
		}

		/// <summary>
		/// Removes each lead builder from the project's element list before disposing it, then
		/// empties the list. ClearEdges and ClearMarkers follow the same pattern for tabs and
		/// overlays.
		/// </summary>
		public void ClearConnectors()
		{
			foreach (PathBuilder builder in leadBuilders)
			{
				project.GetElements().Remove(builder);
				builder.Dispose();
			}
			leadBuilders.Clear();
		}

		public void ClearEdges()
		{
			foreach (PolygonShape shape in tabShapes)
			{
				project.GetElements().Remove(shape);
				shape.Dispose();
			}
			tabShapes.Clear();
		}

		public void ClearMarkers()
		{
			foreach (RouteOverlay overlay in routeOverlays)
			{
				project.GetElements().Remove(overlay);
				overlay.Dispose();
			}
			routeOverlays.Clear();
		}

		public override BufferManager GetOwner()
		{
			return base.GetOwner();
		}

		/// <summary>
		/// Points every extra at the new owner. Meshes are released through bufferManager and
		/// dropped; the next RenderSegments creates them again.
		/// </summary>
		public override void AttachOwner(BufferManager owner)
		{
			if (routeOverlays != null)
			{
				foreach (RouteOverlay overlay in routeOverlays)
				{
					overlay.SetContext(owner);
				}
			}
			if (tabShapes != null)
			{
				foreach (PolygonShape shape in tabShapes)
				{
					shape.SetContext(owner);
				}
			}
			if (leadBuilders != null)
			{
				foreach (PathBuilder builder in leadBuilders)
				{
					builder.SetContext(owner);
				}
			}
			foreach (BufferSlice mesh in meshes)
			{
				bufferManager.ReleaseMesh(mesh);
			}
			meshes.Clear();
			base.AttachOwner(owner);
		}

		/// <summary>
		/// Returns an empty layer on the same buffer manager; segments and settings are not carried
		/// over here.
		/// </summary>
		protected override ShapeElement CreateCopy()
		{
			return new DrawingLayer(bufferManager);
		}

		/// <summary>
		/// Duplicates are skipped while adding. Setting isSelected makes meshes and arrows use
		/// SelectedColor. Contours are not built here, so leads, tabs and overlays wait for
		/// RefreshAll.
		/// </summary>
		public override void LoadSources(List<PathNode> sources)
		{
			foreach (PathNode source in sources)
			{
				AddSegment(source);
			}
			isSelected = true;
			BuildGroups();
			if (segmentGroups.Count > 0)
			{
				polylines = BuildPolylines(segmentGroups);
				RenderSegments();
			}
		}

		/// <summary>
		/// Only the subscriptions and the source list are cleared. Groups, polylines and meshes
		/// stay until the next rebuild.
		/// </summary>
		public override void Reset()
		{
			UnsubscribeLayers();
			segments.Clear();
		}

		public void AddSegment(PathNode segment)
		{
			if (!segments.Contains(segment))
			{
				segments.Add(segment);
			}
		}

		private void SubscribeLayers()
		{
			foreach (List<PathNode> group in segmentGroups)
			{
				foreach (PathNode node in group)
				{
					SubscribeLayer(node);
				}
			}
		}

		private void UnsubscribeLayers()
		{
			foreach (Layer3 layer in layers)
			{
				layer.Removed -= OnShapeRemoved;
				layer.Replaced -= OnShapeReplaced;
				layer.Changed -= OnShapesChanged;
			}
			layers.Clear();
		}

		/// <summary>
		/// Each host canvas is subscribed once; the layers list stops a second subscription that
		/// would make every handler run twice. Nodes without a host canvas are ignored.
		/// </summary>
		private void SubscribeLayer(PathNode node)
		{
			if (node == null)
			{
				return;
			}
			if (node.GetHostCanvas() == null)
			{
				return;
			}
			if (layers.Contains(node.GetHostCanvas()))
			{
				return;
			}
			Layer3 layer = node.GetHostCanvas();
			layers.Add(layer);
			layer.Removed += OnShapeRemoved;
			layer.Replaced += OnShapeReplaced;
			layer.Changed += OnShapesChanged;
		}

		/// <summary>
		/// Handles only the first group holding the removed shape. If that shape was a source
		/// segment, the group's first remaining node is added to segments in its place, so the
		/// group stays represented there. When no segments remain, auto refresh is switched off and
		/// the container is asked to update this element.
		/// </summary>
		private void OnShapeRemoved(object sender, ShapeEventArgs e)
		{
			foreach (List<PathNode> group in segmentGroups)
			{
				if (!group.Contains(e.GetShape()))
				{
					continue;
				}
				group.Remove(e.GetShape());
				if (segments.Contains(e.GetShape()))
				{
					segments.Remove(e.GetShape());
					if (group.Count > 0 && !segments.Contains(group[0]))
					{
						segments.Add(group[0]);
					}
				}
				autoRefresh = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString4(1188681693), true);
				if (project != null)
				{
					project.MarkChanged(this);
				}
				break;
			}
			if (segments.Count == 0 && project != null)
			{
				autoRefresh = false;
				base.GetContainer().Update(this);
			}
		}

		/// <summary>
		/// Matches by z-order rather than by reference. Any node in any group with the replaced
		/// shape's z-order sets needsRefresh; nothing is removed.
		/// </summary>
		private void OnShapeReplaced(object sender, ShapeEventArgs e)
		{
			if (e.GetShape() == null)
			{
				return;
			}
			foreach (List<PathNode> group in segmentGroups)
			{
				foreach (PathNode node in group)
				{
					if (node.GetZOrder() != e.GetShape().GetZOrder())
					{
						continue;
					}
					needsRefresh = true;
					break;
				}
			}
		}

		/// <summary>
		/// For every group and changed shape, FindMatchingNode finds the group's counterpart. The
		/// counterpart is removed from the group and the changed shape from segments; unlike
		/// removal, no replacement segment is added.
		/// </summary>
		private void OnShapesChanged(object sender, ShapeEventArgs e)
		{
			foreach (List<PathNode> group in segmentGroups)
			{
				foreach (PathNode shape in e.GetShapes())
				{
					PathNode match = FindMatchingNode(shape, group);
					if (match == null)
					{
						continue;
					}
					group.Remove(match);
					if (segments.Contains(shape))
					{
						segments.Remove(shape);
					}
					autoRefresh = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeText(1401822723), true);
					if (project != null)
					{
						project.MarkChanged(this);
					}
				}
			}
			if (segments.Count == 0 && project != null)
			{
				autoRefresh = false;
				base.GetContainer().Update(this);
			}
		}

		protected override void ApplyDefaults()
		{
			UpdateState();
			base.ApplyDefaults();
		}

		/// <summary>
		/// Acts only when the project's current tool is non-null and differs from the stored one;
		/// it must be a MillTool, or the cast throws. Example: safe height 5 gives toolValue 5,
		/// tabWidth 10 and tabHeight 5. A zero lead length forces leadReversed to false and
		/// leadHeight to the safe height.
		/// </summary>
		public override void UpdateState()
		{
			if (project != null)
			{
				ToolOperation operation = project.CurrentTool();
				if (tool != operation && operation != null)
				{
					tool = (MillTool)operation;
					leadLength = tool.Clone();
					toolValue = tool.GetSafeHeight();
					if (tool.Clone() != 0.0)
					{
						leadReversed = tool.GetReverse();
						leadHeight = tool.GetBaseCount();
					}
					else
					{
						leadReversed = false;
						leadHeight = tool.GetSafeHeight();
					}
					tabWidth = toolValue * 2.0;
					tabHeight = toolValue;
				}
			}
			base.UpdateState();
		}

		/// <summary>
		/// Repeats the drawing over a ColumnCount × RowCount grid. Example: 3 columns at spacing 20
		/// and 2 rows at spacing 10 give offsets (0,0), (0,10), (20,0), (20,10), (40,0), (40,10).
		/// For each cell it pushes a translation, gives every mesh the current matrix index, and
		/// shifts the extras' bounds by the cell offset.
		/// </summary>
		public override void UpdateGeometry()
		{
			if (!isShown || project == null)
			{
				return;
			}
			isDrawing = true;
			double x = 0.0;
			double y = 0.0;
			for (int column = 0; column < project.ColumnCount(); column++)
			{
				y = 0.0;
				for (int row = 0; row < project.RowCount(); row++)
				{
					bufferManager.Device2().PushMatrix();
					bufferManager.Device2().Translate(x, y, 0.0);
					bufferManager.Device2().ApplyMatrix();
					foreach (BufferSlice mesh in meshes)
					{
						bufferManager.SetIndexData(mesh, bufferManager.Device2().CurrentMatrixIndex());
					}
					foreach (PathBuilder builder in leadBuilders)
					{
						Rect bounds = builder.GetBounds();
						PropertyBag4.OffsetRect(ref bounds, x, y, 612, 562);
						builder.UpdateBounds(bounds);
					}
					foreach (PolygonShape shape in tabShapes)
					{
						Rect bounds2 = shape.GetBounds();
						PropertyBag4.OffsetRect(ref bounds2, x, y, 206, 152);
						shape.UpdateBounds(bounds2);
					}
					foreach (RouteOverlay overlay in routeOverlays)
					{
						Rect bounds3 = overlay.GetBounds();
						PropertyBag4.OffsetRect(ref bounds3, x, y, 835, 789);
						overlay.UpdateBounds(bounds3);
					}
					bufferManager.Device2().PopMatrix();
					y += project.RowSpacing();
					// With zero row spacing in the first column, every later row would coincide
					// with the first, so the row loop stops after one cell.
					if (x == 0.0 && y == 0.0)
					{
						break;
					}
				}
				x += project.ColumnSpacing();
				// With both spacings zero, the whole grid collapses to one cell and the column
				// loop stops as well.
				if (x == 0.0 && y == 0.0)
				{
					break;
				}
			}
			isDrawing = false;
		}

		public override void Invalidate()
		{
			if (!isShown)
			{
				return;
			}
			isDrawing = true;
			if (showArrows)
			{
				foreach (ArrowShape arrow in arrows)
				{
					arrow.ValidateBounds();
				}
			}
			isDrawing = false;
		}

		/// <summary>
		/// Re-reads the tool's safe height, which again requires the current tool to be a MillTool.
		/// While isLoading, contours, polylines and extras read by ReadState are kept and only
		/// rendered; otherwise all of them are regenerated from the groups. With no groups, nothing
		/// is rendered and old meshes remain.
		/// </summary>
		protected override void RefreshAll()
		{
			FileLogger.Write(new object[] { ShapeBody.JoinThree(StringDecoder.DecodeString4(978986783), name, StringDecoder.DecryptString2(920047030), 772, 892) });
			if (project != null)
			{
				project.GetWorkbook().Notify(name);
				tool = (MillTool)project.CurrentTool();
				toolValue = tool.GetSafeHeight();
			}
			BuildGroups();
			if (segmentGroups.Count > 0)
			{
				if (!isLoading)
				{
					contours = BuildContourPolygons(segmentGroups);
					polylines = BuildPolylines(segmentGroups);
				}
				RenderSegments();
				if (!isLoading)
				{
					ClearConnectors();
					ClearEdges();
					ClearMarkers();
					RebuildExtras();
				}
			}
			FileLogger.Write(new object[] { StringDecoder.ResolveCachedString(1265196819) });
			if (project != null)
			{
				project.GetWorkbook().HideAll();
			}
		}

		/// <summary>
		/// Unsubscribing before the split and resubscribing after keeps the subscribed layers
		/// matched to the host canvases of the current groups. With no segments, the groups stay
		/// empty.
		/// </summary>
		private void BuildGroups()
		{
			UnsubscribeLayers();
			segmentGroups.Clear();
			if (segments.Count > 0)
			{
				segmentGroups = PathNode.SplitPaths(segments, visible);
			}
			SubscribeLayers();
		}

		/// <summary>
		/// Old meshes and arrows are dropped first. Each polyline's winding is then set, a mesh is
		/// added only when it has at least two points, and AddArrow is called. Extras are
		/// recolored, and contours get the same winding through ApplyDirection.
		/// </summary>
		protected override void RenderSegments()
		{
			foreach (BufferSlice mesh in meshes)
			{
				bufferManager.ReleaseMesh(mesh);
			}
			meshes.Clear();
			foreach (ArrowShape arrow in arrows)
			{
				arrow.Dispose();
			}
			arrows.Clear();
			foreach (Polyline3D polyline in polylines)
			{
				if (clockwise)
				{
					PointListExtensions.EnsureClockwise(polyline);
				}
				else
				{
					PointListExtensions.EnsureCounterClockwise(polyline);
				}
				if (polyline.Count > 1)
				{
					meshes.Add(bufferManager.CreateMeshFromPoints(polyline, isSelected ? ShapeElement.SelectedColor : color));
				}
				AddArrow(polyline);
			}
			foreach (PathBuilder builder in leadBuilders)
			{
				builder.SetColor(color);
			}
			foreach (PolygonShape shape in tabShapes)
			{
				shape.SetColor(color);
			}
			foreach (RouteOverlay overlay in routeOverlays)
			{
				overlay.SetColor(color);
			}
			ApplyDirection();
		}

		protected override void UpdateColors()
		{
			foreach (BufferSlice mesh in meshes)
			{
				bufferManager.SetVertexColor(mesh, currentColor);
			}
			foreach (ArrowShape arrow in arrows)
			{
				arrow.SetColor(currentColor);
			}
			foreach (PathBuilder builder in leadBuilders)
			{
				builder.SetColor(currentColor);
			}
			foreach (PolygonShape shape in tabShapes)
			{
				shape.SetColor(currentColor);
			}
			foreach (RouteOverlay overlay in routeOverlays)
			{
				overlay.SetColor(currentColor);
			}
			base.UpdateColors();
		}

		/// <summary>
		/// Places the arrow on the segment nearest the middle, with first = Count/2 − 1. Example: 2
		/// points give segment 0–1, 4 points give 1–2, 5 points give 1–2. The arrow sits at that
		/// segment's midpoint and points toward points[second].
		/// </summary>
		private void AddArrow(Polyline3D points)
		{
			if (points.Count <= 1)
			{
				return;
			}
			int first = points.Count / 2 - 1;
			if (first < 0)
			{
				first = 0;
			}
			int second = first + 1;
			if (second >= points.Count)
			{
				first--;
				second = first + 1;
			}
			arrows.Add(new ArrowShape(Point3DExtensions.Midpoint(points[first], points[second]), points[second], isSelected ? ShapeElement.SelectedColor : color, bufferManager));
		}

		/// <summary>
		/// Does nothing before contours exist, as with a layer filled by LoadSources alone.
		/// </summary>
		private void ApplyDirection()
		{
			if (contours == null)
			{
				return;
			}
			foreach (Polygon2 contour in contours)
			{
				contour.IsClosed2(clockwise);
			}
		}

		private void UpdateRouteOverlays()
		{
			if (leadLength <= 0.0)
			{
				routeOverlays = BuildRouteOverlays(routeOverlays, contours);
			}
			else
			{
				ClearMarkers();
			}
		}

		private void UpdateLeadBuilders()
		{
			if (leadLength > 0.0)
			{
				leadBuilders = BuildLeadBuilders(leadBuilders, contours, leadLength, leadHeight, leadFlag, clockwise, leadReversed);
			}
			else
			{
				ClearConnectors();
			}
		}

		private void UpdateTabShapes()
		{
			if (tabCount > 0)
			{
				tabShapes = BuildTabShapes(tabShapes, contours, tabCount, tabWidth, toolValue);
			}
			else
			{
				ClearEdges();
			}
		}

		/// <summary>
		/// Leads and overlays are chosen by leadLength and tabs by tabCount. Requires a project
		/// whose workbook is a ToolpathGenerator, whose Sheets2 is called last.
		/// </summary>
		private void RebuildExtras()
		{
			UpdateLeadBuilders();
			UpdateRouteOverlays();
			UpdateTabShapes();
			(project.GetWorkbook() as ToolpathGenerator).Sheets2();
		}

		/// <summary>
		/// Lists property indices 2 and 3 only while leads are active, and 6 and 7 only while tabs
		/// are active, ahead of the base order.
		/// </summary>
		public override int[] GetExtendedOrder()
		{
			List<int> list = new List<int>();
			if (leadLength > 0.0)
			{
				list.AddRange(new int[2] { 2, 3 });
			}
			if (tabCount > 0)
			{
				list.AddRange(new int[2] { 6, 7 });
			}
			list.AddRange(base.GetExtendedOrder());
			return list.ToArray();
		}

		public override object GetPropertyValue(int index)
		{
			switch (index)
			{
			case 0:
				return clockwise;
			case 1:
				return leadLength;
			case 2:
				return leadReversed;
			case 3:
				return leadHeight;
			case 4:
				return leadFlag;
			case 5:
				return tabCount;
			case 6:
				return tabWidth;
			case 7:
				return tabHeight;
			default:
				return base.GetPropertyValue(index);
			}
		}

		public override string GetPropertyName(int index)
		{
			switch (index)
			{
			case 0:
				return StringDecoder.DecryptString4(1188681513);
			case 1:
				return StringDecoder.DecodeString2(417595426);
			case 2:
				return StringDecoder.ResolveCachedString(1265196816);
			case 3:
				return StringDecoder.DecodeString3(1596659346);
			case 4:
				return StringDecoder.DecodeString4(978986966);
			case 5:
				return StringDecoder.DecryptString4(1188681692);
			case 6:
				return StringDecoder.DecodeString2(417595429);
			case 7:
				return StringDecoder.ResolveCachedString(1265196817);
			default:
				return base.GetPropertyName(index);
			}
		}

		public override int GetPropertyCount()
		{
			return 8 + base.GetPropertyCount();
		}

		/// <summary>
		/// Numeric cases pass the converted value through their helper and act only when it differs
		/// from the stored one. Cases 0, 2, 4, 6 and 7 return true; cases 1, 3 and 5 return false.
		/// </summary>
		public override bool SetProperty(int index, object value)
		{
			switch (index)
			{
			case 0:
				clockwise = (bool)value;
				RenderSegments();
				RebuildExtras();
				return true;
			case 1:
			{
				double length = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, leadLength), 635, 559);
				if (length != leadLength)
				{
					// When leads are switched on from zero and the tool's own Clone value is zero,
					// leadHeight starts at the safe height.
					if (leadLength == 0.0 && tool.Clone() == 0.0)
					{
						leadHeight = tool.GetSafeHeight();
					}
					leadLength = length;
					ClearConnectors();
					RenderSegments();
					RebuildExtras();
				}
				return false;
			}
			case 2:
				leadReversed = (bool)value;
				ClearConnectors();
				RequestRebuild();
				return true;
			case 3:
			{
				double height = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, leadHeight), 59, 111);
				if (height != leadHeight)
				{
					leadHeight = height;
					ClearConnectors();
					RenderSegments();
					RebuildExtras();
				}
				return false;
			}
			case 4:
				leadFlag = (bool)value;
				RequestRebuild();
				return true;
			case 5:
			{
				int count = GeometryBuilder.ComputeAbsolute(ValueConverter.ToInt32(value, tabCount), 912, 934);
				if (count != tabCount)
				{
					tabCount = count;
					// Enabling tabs fills a zero width or height with the tool-derived defaults: 2
					// × toolValue and toolValue.
					if (tabWidth == 0.0)
					{
						tabWidth = toolValue * 2.0;
					}
					if (tabHeight == 0.0)
					{
						tabHeight = toolValue;
					}
					ClearEdges();
					RequestRebuild();
				}
				return false;
			}
			case 6:
			{
				double width = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, tabWidth), 720, 644);
				if (width != tabWidth)
				{
					tabWidth = width;
					ClearEdges();
					RenderSegments();
					RebuildExtras();
				}
				return true;
			}
			case 7:
			{
				double height = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, tabHeight), 384, 468);
				// Only positive tab heights are stored, and no rebuild follows, so the change
				// shows at the next hatch generation.
				if (height != tabHeight && height > 0.0)
				{
					tabHeight = height;
				}
				return true;
			}
			default:
				return base.SetProperty(index, value);
			}
		}

		/// <summary>
		/// Null or unknown keys are ignored. WriteState writes contours before the lead, tab and
		/// overlay blocks, and cases 5–7 depend on that order because they index contours.
		/// </summary>
		protected override void ReadState(BinaryReader reader, string key, Document2 document)
		{
			if (key == null)
			{
				return;
			}
			if (stateKeys == null)
			{
				Dictionary<string, int> dictionary = new Dictionary<string, int>(8);
				dictionary.Add(StringDecoder.DecodeString2(417595428), 0);
				dictionary.Add(StringDecoder.DecodeString3(1596659347), 1);
				dictionary.Add(StringDecoder.DecryptString4(1188681695), 2);
				dictionary.Add(StringDecoder.ResolveCachedString(1265197040), 3);
				dictionary.Add(StringDecoder.DecodeString4(978986782), 4);
				dictionary.Add(StringDecoder.DecodeString2(417595431), 5);
				dictionary.Add(StringDecoder.DecodeString3(1596659314), 6);
				dictionary.Add(StringDecoder.DecryptString4(1188681527), 7);
				stateKeys = dictionary;
			}
			int value;
			if (!stateKeys.TryGetValue(key, out value))
			{
				return;
			}
			switch (value)
			{
			case 0:
				clockwise = SceneElement.ReadFlag(reader, 182, 159);
				return;
			case 1:
			{
				int id = MainWindow2.ReadInt(reader, 1010, 984);
				AddSegment(project.GetWorkbook().Layout().GetShapes().FindById(id));
				return;
			}
			case 2:
			{
				int count = MainWindow2.ReadInt(reader, 541, 567);
				for (int i = 0; i < count; i++)
				{
					AddSegment(project.GetWorkbook().Layout().GetShapes().FindById(MainWindow2.ReadInt(reader, 950, 924)));
				}
				return;
			}
			case 3:
				polylines = new List<Polyline3D>();
				PolylineExtensions.ReadPolylines(polylines, reader);
				return;
			case 4:
				contours = new List<Polygon2>();
				MeshExtensions.ReadItems(contours, reader);
				return;
			case 5:
			{
				int count = MainWindow2.ReadInt(reader, 548, 526);
				if (count <= 0)
				{
					return;
				}
				leadFlag = SceneElement.ReadFlag(reader, 433, 408);
				leadLength = ValueChangedArgs.ReadDoubleValue(reader, 50, 72);
				leadReversed = SceneElement.ReadFlag(reader, 888, 849);
				leadHeight = ValueChangedArgs.ReadDoubleValue(reader, 754, 648);
				toolValue = ValueChangedArgs.ReadDoubleValue(reader, 12, 118);
				// Builder i is bound to contours[i], so the file must hold at least as many
				// contours as builders.
				for (int i = 0; i < count; i++)
				{
					PathBuilder builder = new PathBuilder(bufferManager);
					builder.SetSegments(contours[i]);
					builder.Load(reader);
					leadBuilders.Add(builder);
					builder.SetTag(this);
					project.GetElements().Add(builder);
				}
				return;
			}
			case 6:
			{
				int count = MainWindow2.ReadInt(reader, 352, 330);
				if (count <= 0)
				{
					return;
				}
				tabCount = MainWindow2.ReadInt(reader, 253, 215);
				tabWidth = ValueChangedArgs.ReadDoubleValue(reader, 122, 0);
				tabHeight = ValueChangedArgs.ReadDoubleValue(reader, 366, 276);
				for (int i = 0; i < count; i++)
				{
					PolygonShape shape = new PolygonShape(bufferManager);
					shape.Load(reader);
					// Each tab picks its contour by the DragIndex restored in Load, so Load must
					// run first.
					shape.Segments(contours[shape.DragIndex()]);
					tabShapes.Add(shape);
					shape.SetTag(this);
					project.GetElements().Add(shape);
					shape.RebuildBuffers();
				}
				return;
			}
			case 7:
			{
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					RouteOverlay overlay = new RouteOverlay(bufferManager);
					overlay.Route = contours[i];
					overlay.LoadState(reader);
					routeOverlays.Add(overlay);
					overlay.SetTag(this);
					project.GetElements().Add(overlay);
				}
				return;
			}
			}
		}

		/// <summary>
		/// Counts are always written. The settings for leads and tabs follow only when at least one
		/// builder or tab exists, and polylines or contours only when not null.
		/// </summary>
		protected override void WriteState(BinaryWriter writer)
		{
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString(1390533330), clockwise);
			if (polylines != null)
			{
				PolylineExtensions.WriteNamedPolylines(writer, StringDecoder.DecodeString3(1596659319), polylines);
			}
			if (contours != null)
			{
				MeshExtensions.WriteNamedItems(writer, StringDecoder.DecodeString(1390533121), contours);
			}
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString4(1188681694), leadBuilders.Count);
			if (leadBuilders.Count > 0)
			{
				MeasureInputWindow.WriteFlag(writer, leadFlag, 82, 25);
				MeshSlicer.WriteDouble(writer, leadLength, 873, 789);
				MeasureInputWindow.WriteFlag(writer, leadReversed, 242, 185);
				MeshSlicer.WriteDouble(writer, leadHeight, 910, 1010);
				MeshSlicer.WriteDouble(writer, toolValue, 752, 652);
				foreach (PathBuilder builder in leadBuilders)
				{
					builder.Save(writer);
				}
			}
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString4(978986781), tabShapes.Count);
			if (tabShapes.Count > 0)
			{
				IntWriter.WriteInt(writer, tabCount, 207, 245);
				MeshSlicer.WriteDouble(writer, tabWidth, 80, 44);
				MeshSlicer.WriteDouble(writer, tabHeight, 29, 97);
				foreach (PolygonShape shape in tabShapes)
				{
					shape.Save(writer);
				}
			}
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString2(417595430), routeOverlays.Count);
			foreach (RouteOverlay overlay in routeOverlays)
			{
				overlay.SaveState(writer);
			}
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString3(871140337), segments.Count);
			foreach (PathNode segment in segments)
			{
				writer.Write(segment.GetZOrder());
			}
		}

		/// <summary>
		/// Clears the path cache and the alternation flag so the next round of GenerateHatchLines
		/// calls starts fresh.
		/// </summary>
		public override void CollectResults()
		{
			cachedPaths = null;
			alternate = false;
		}

		/// <summary>
		/// Has three modes. With no overlays or builders, contours are projected, wound, moved to
		/// depth and offset. With builders, the cached builder paths are offset. With overlays,
		/// tabs are cut when depth is below TopHeight + tabHeight.
		/// </summary>
		public override List<Polygon2> GenerateHatchLines(double offset, double depth, double spacing, double angle)
		{
			List<Polygon2> result = new List<Polygon2>();
			if (routeOverlays.Count == 0 && leadBuilders.Count == 0)
			{
				if (contours == null)
				{
					return result;
				}
				foreach (Polygon2 contour in MeshExtensions.ProjectItems(contours))
				{
					contour.IsClosed2(clockwise);
					contour.TransformSegments(depth);
					Polygon2 path = OffsetPolygon(contour, offset, depth, spacing, angle);
					path.Tag = contour;
					result.Add(path);
				}
				// When the tool's GetIsActive is zero, every second call reverses all paths: the
				// first call runs forward and the second in reverse, until CollectResults.
				if ((int)tool.GetIsActive() == 0 && alternate)
				{
					foreach (Polygon2 path in result)
					{
						path.ReverseSegments(true);
					}
				}
				alternate = !alternate;
				return result;
			}
			if (leadBuilders.Count != 0)
			{
				if (cachedPaths == null)
				{
					cachedPaths = CollectBuilderPaths(leadBuilders, contours);
				}
			}
			else
			{
				if (cachedPaths == null)
				{
					cachedPaths = new List<Polygon2>();
					foreach (RouteOverlay overlay in routeOverlays)
					{
						cachedPaths.Add(overlay.IsActive().SplitAt(overlay.IsVisible(), overlay.GetTag()));
					}
				}
				// Example: TopHeight 0 and tabHeight 2 give tabTop 2, so tabs are cut at depth 1
				// and skipped at depth 3. cachedPaths needs one entry per contour.
				if (tabCount > 0 && depth < project.TopHeight() + tabHeight)
				{
					double tabTop = project.TopHeight() + tabHeight;
					for (int i = 0; i < contours.Count; i++)
					{
						Polygon2 path = cachedPaths[i].Clone();
						path.IsClosed2(clockwise);
						// A single large arc is split into two half arcs through the point 2 ×
						// radius left of its start. Example: start (10,0) and radius 5 give an
						// opposite point at (0,0).
						if (path.Count == 1 && path[0].IsLargeArc)
						{
							Point3D start = path[0].GetStartPoint();
							Point3D opposite = new Point3D(start.X - path[0].Radius * 2.0, start.Y, start.Z);
							Polygon2 split = new Polygon2();
							split.Add(new ArcSegment(start, path[0].GetCenterPoint(), opposite, clockwise, null));
							split.Add(new ArcSegment(opposite, path[0].GetCenterPoint(), start, clockwise, null));
							path = split;
						}
						path.TransformSegments(depth);
						List<PolygonShape> tabs = new List<PolygonShape>();
						foreach (PolygonShape shape in tabShapes)
						{
							// Tabs belong to this contour when their IsActive result is the same
							// contour object. Temporary tabs are rebuilt on the depth-shifted path
							// and disposed after cutting.
							if (shape.IsActive() != contours[i])
							{
								continue;
							}
							PolygonShape tab = new PolygonShape(bufferManager);
							tab.Segments(path);
							tab.BeginDrag(new Point3D(shape.CurrentPoint().X, shape.CurrentPoint().Y, depth), tabWidth, toolValue);
							tabs.Add(tab);
						}
						if (tabs.Count > 0)
						{
							result.AddRange(CutAroundTabs(tabs, path, depth, tabTop));
							foreach (PolygonShape tab in tabs)
							{
								tab.Dispose();
							}
						}
						else
						{
							result.Add(path);
						}
					}
					List<Polygon2> passes = new List<Polygon2>();
					bool firstPass = true;
					// The first path is offset with the given offset; every later path receives
					// tabTop in that argument.
					foreach (Polygon2 path in result)
					{
						if (firstPass)
						{
							passes.Add(OffsetPolygon(path, offset, depth, spacing, angle));
							firstPass = false;
						}
						else
						{
							passes.Add(OffsetPolygon(path, tabTop, depth, spacing, angle));
						}
					}
					return passes;
				}
			}
			// Builder or overlay paths are shifted to the requested depth and offset, one result
			// per cached path.
			foreach (Polygon2 path in cachedPaths)
			{
				path.TransformSegments(depth);
				result.Add(OffsetPolygon(path, offset, depth, spacing, angle));
			}
			return result;
		}

		/// <summary>
		/// Calls StringDecoder.InstallResourceResolver once, before the type is first used.
		/// </summary>
		static DrawingLayer()
		{
			StringDecoder.InstallResourceResolver();
		}

		/// <summary>
		/// Thin wrappers over the framework calls; the two integer arguments are ignored.
		/// </summary>
		internal static void ClearCollection(CollectionBase collection, int key1, int key2)
		{
			collection.Clear();
		}

		internal static void WriteAttribute(XmlWriter writer, string name, string value, int key1, int key2)
		{
			writer.WriteAttributeString(name, value);
		}

		internal static void SetSelected(ListBoxItem item, bool isSelected, int key1, int key2)
		{
			item.IsSelected = isSelected;
		}
	}
}
