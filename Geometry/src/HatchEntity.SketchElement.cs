/*
 * Turns a set of boundary shapes into a hatch element made of outline polylines, an optional
 * offset ring, a triangulated fill and stepped hatch toolpaths. Edges come from
 * ApplyHandles/AddEdge or from the stream in OnReadExtra. RebuildGroups splits them into closed
 * groups and subscribes to each shape's renderer group, so that edits, moves and removals set
 * NeedsRefresh. UpdateLinks is the central rebuild: segments, then line slots and adorners, then
 * fill triangulation into pooled index buffers, then BuildHatchLines. Parameters 0–6 are read and
 * written through GetParam/TrySetParam, saved under named keys, and Slice hands clipped copies of
 * the hatch lines to machining.
 */
#pragma warning disable 1591

namespace Geometry {
	using System;
	using System.Collections.Generic;
	using System.Collections;
	using System.Windows.Media;
	using System.Windows.Media.Media3D;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Documents;
	using System.Windows.Media.Animation;
	using System.Linq.Expressions;
	using System.Linq;
	using System.Text;
	using SlimDX;

	public class HatchEntity : SketchElement {
		private List<Shape2> edges;
		/// <summary>
		/// Sets the winding that UpdateBounds forces onto every segment and that Slice applies to
		/// every cut path; read from a setting with true as the fallback.
		/// </summary>
		private bool clockwise = FontFactory.Api.GetBool(StringDecoder.ResolveString3(1195819558), true);
		/// <summary>
		/// One inner list per closed path, produced by Shape2.SplitPaths from edges. The shape
		/// event handlers remove shapes from these lists in place.
		/// </summary>
		private List<List<Shape2>> edgeGroups = new List<List<Shape2>>();
		/// <summary>
		/// Renderer groups that currently have this element's three handlers attached. Each group
		/// is listed once, and ClearWatchers detaches all of them.
		/// </summary>
		private List<ElementGroup> watchedGroups = new List<ElementGroup>();
		/// <summary>
		/// Boundary polylines from BuildSegments without the offset ring; saved separately from
		/// segments.
		/// </summary>
		private List<PointList> outerSegments;
		/// <summary>
		/// Outline plus offset-ring polylines. UpdateBounds, Triangulate and UploadFill all read
		/// this list in order, and vertex indices depend on that order.
		/// </summary>
		private List<PointList> segments = new List<PointList>();
		private List<BufferSlot> lineSlots = new List<BufferSlot>();
		private List<LineAdorner> adorners = new List<LineAdorner>();
		/// <summary>
		/// Distance the hatch passes are stepped over. A value above zero enables the offset ring
		/// and hatch lines; in alternate mode TrySetParam limits it to 0..360.
		/// </summary>
		private double size;
		private double angle;
		private bool alternateMode;
		private bool reversed;
		private bool flipped;
		private bool fill;
		/// <summary>
		/// Step between hatch passes; TrySetParam only accepts positive values.
		/// </summary>
		private double spacing;
		private List<SegmentPath> hatchLines;
		private List<BufferBase> fillBuffers = new List<BufferBase>();
		private BufferPool bufferPool;
		private List<int[]> fillIndices = new List<int[]>();
		private List<int[]> fillContours = new List<int[]>();
		/// <summary>
		/// Total point count over segments at triangulation time, also the vertex count of the
		/// segment part of fillSlot.
		/// </summary>
		private int vertexCount;
		/// <summary>
		/// Flat x,y,z triples of extra vertices returned by the tesselator; uploaded after the
		/// segment vertices.
		/// </summary>
		private double[] combinedCoords;
		private BufferSlot fillSlot;
		private bool filled;
		/// <summary>
		/// Stroke offset captured by the last UpdateLinks; Refresh compares against it because
		/// hatch offsets include that value.
		/// </summary>
		private double pageOffset;
		/// <summary>
		/// Shared lazily built map from saved key names to the cases in OnReadExtra.
		/// </summary>
		private static Dictionary<string, int> extraKeys;
		
		public bool Page() {
			return edges.Count == 0;
		}
		
		public override bool IsFilled() {
			return filled;
		}
		
		/// <summary>
		/// The selection flag is stored in filled, which IsFilled returns and RebuildGroups passes
		/// to Shape2.SplitPaths.
		/// </summary>
		public override void NotifySelection(bool value) {
			filled = value;
		}
		
		public override List<Shape2> Handles() {
			return edges;
		}

		/// <summary>
		/// Defaults are a 45 degree angle, 0.1 spacing, fill on, flipped on and size 0, so no hatch
		/// lines exist until a positive size is set.
		/// </summary>
		public HatchEntity(GeometryManager manager) : base(manager) {
			Kind = OperationKind.Hatch;
			alternateMode = false;
			fill = true;
			angle = 45d;
			spacing = 0.1;
			this.flipped = true;
			this.reversed = false;
			bufferPool = manager.Device().GetBufferPool();
			hatchLines = new List<SegmentPath>();
			CanDelete = true;
			Label = SyntaxColorizer.JoinThree(Localizer.ResourceLookup.GetString(StringDecoder.Decode(1825513528)), StringDecoder.Decode(1825513527), PageManager.NextId().ToString(), 219, 199);
			this.edges = new List<Shape2>();
			filled = true;
		}

		/// <summary>
		/// Watchers are detached first so no shape event reaches the element while its lists are
		/// torn down. segments, lineSlots and adorners are null afterwards, so the instance cannot
		/// be rebuilt after this.
		/// </summary>
		public override void Dispose() {
			this.ClearWatchers();

			base.Dispose();

			if(segments != null) {
				foreach(PointList points in segments)
					points.Clear();

				segments = null;
			}
			if(this.lineSlots != null) {
				foreach(BufferSlot slot in this.lineSlots)
					Material.ReleaseSegment(slot);

				this.lineSlots = null;
			}
			if(this.adorners != null) {
				foreach(LineAdorner adorner in this.adorners) {
					adorner.Dispose();
				}

				this.adorners = null;
			}
			this.ReleaseFill();
			bufferPool.DisposeAll();
		}

		/// <summary>
		/// combinedCoords becomes an empty array rather than null, so BuildFillBuffers can read its
		/// Length after a triangulation that produced no extra vertices.
		/// </summary>
		private void ReleaseFill() {
			combinedCoords = new double[0];
			fillContours.Clear();
			fillIndices.Clear();
			Material.ReleaseSegment(fillSlot);

			foreach(BufferBase buffer in fillBuffers)
				bufferPool.Release(buffer);

			fillBuffers.Clear();
		}

		protected override SketchElement CreateInstance() {
			return new HatchEntity(Material);
		}

		/// <summary>
		/// Duplicates are dropped by AddEdge. Segments are only replaced when grouping found at
		/// least one path; otherwise the previous segments are drawn again.
		/// </summary>
		public override void ApplyHandles(List<Shape2> shapes) {
			foreach(var item in shapes)
				AddEdge(item);

			IsSelected = true;
			RebuildGroups();

			if(this.edgeGroups.Count > 0) segments = base.BuildSegments(edgeGroups);

			this.UpdateBounds();
		}

		/// <summary>
		/// Clears edges and subscriptions only; edgeGroups keeps its contents until the next
		/// RebuildGroups.
		/// </summary>
		public override void OnAttached() {
			this.ClearWatchers();
			edges.Clear();
		}

		/// <summary>
		/// List.Contains keeps each shape in edges at most once.
		/// </summary>
		public void AddEdge(Shape2 shape) {
			if(this.edges.Contains(shape)) return;
			
			this.edges.Add(shape);
		}

		private void WatchGroups() {
			foreach(var group in edgeGroups)
				foreach(var shape in group)
					WatchShape(shape);
		}

		private void ClearWatchers() {
			foreach(ElementGroup group in this.watchedGroups) {
				group.RemoveModifiedHandler(OnShapeModified);
				group.RemoveMovedHandler(OnShapeMoved);
				group.RemoveResizedHandler(OnShapesRemoved);
			}

			this.watchedGroups.Clear();
		}

		/// <summary>
		/// Skips shapes with no renderer group. Several shapes can share one group, and that group
		/// is subscribed only once.
		/// </summary>
		private void WatchShape(Shape2 shape) {
			if(shape == null) return;
			if(shape.Renderer() == null) return;
			if(watchedGroups.Contains(shape.Renderer())) return;

			var group = shape.Renderer();
			watchedGroups.Add(group);
			group.AddModifiedHandler(OnShapeModified);
			group.AddMovedHandler(OnShapeMoved);
			group.AddResizedHandler(this.OnShapesRemoved);
		}

		/// <summary>
		/// Shapes are matched by ZIndex, the same key that is saved and resolved through
		/// FindElementByKey. In each group the first match is removed. If the target was also an
		/// edge, the group's new first shape takes its place in edges so the group keeps a
		/// representative.
		/// </summary>
		private void OnShapeModified(object sender, EntityEventArgs e) {
			foreach(var group in edgeGroups) {
				Shape2 shape;
				for (var i = 0; i < group.Count; i++)
				{
					shape = group[i];
					if(shape.ZIndex() != e.Target().ZIndex()) continue;

					group.Remove(shape);
					if(this.edges.Contains(e.Target())) {
						this.edges.Remove(e.Target());

						if(group.Count > 0 && !this.edges.Contains(group[0]))
							this.edges.Add(group[0]);
					}

					this.NeedsRefresh = FontFactory.Api.GetBool(StringDecoder.ResolveString2(2082973779), true);
					if(this.Stroke != null) this.Stroke.MarkChanged(this);
					break;
				}
			}

			// With no edges left there is nothing to rebuild, so the pending refresh is cancelled
			// and the stroke updates the element instead.
			if(this.edges.Count == 0) {
				this.NeedsRefresh = false;
				base.Stroke2().UpdateElement(this);
			}
		}

		/// <summary>
		/// Only marks a refresh and leaves groups and edges unchanged; it returns at once when a
		/// refresh is already pending.
		/// </summary>
		private void OnShapeMoved(object sender, EntityEventArgs e) {
			if(this.NeedsRefresh) return;

			foreach(var group in edgeGroups) {
				Shape2 shape;
				for (var i = 0; i < group.Count; i++)
				{
					shape = group[i];
					if(shape.ZIndex() != e.Target().ZIndex()) continue;
					this.NeedsRefresh = FontFactory.Api.GetBool(StringDecoder.DecodeString3(1419167276), true);
					if(this.Stroke != null) this.Stroke.MarkChanged(this);
					break;
				}
			}
		}

		/// <summary>
		/// Each removed entity is looked up with FindMatch in every group. A match leaves the
		/// group, and the entity leaves edges, before a refresh is marked.
		/// </summary>
		private void OnShapesRemoved(object sender, EntityEventArgs e) {
			foreach(var group in edgeGroups) {
				Shape2 match = null;
				foreach(Shape2 shape in e.Entities()) {
					match = this.FindMatch(shape, group);
					if(match == null) continue;

					group.Remove(match);
					if(this.edges.Contains(shape))
						this.edges.Remove(shape);

					this.NeedsRefresh = FontFactory.Api.GetBool(StringDecoder.Decode(1825513526), true);
					if(this.Stroke != null) this.Stroke.MarkChanged(this);
				}
				
			}

			if(this.edges.Count == 0) {
				this.NeedsRefresh = false;
				base.Stroke2().UpdateElement(this);
			}
		}

		protected override void RefreshState() {
			this.UpdateLinks();
			base.RefreshState();
		}

		/// <summary>
		/// Hatch offsets add Stroke.GetOffset, so a change of that offset since the last
		/// UpdateLinks needs a full rebuild.
		/// </summary>
		public override void Refresh() {
			if(pageOffset != Stroke.GetOffset())
				this.UpdateLinks();
			base.Refresh();
		}

		/// <summary>
		/// IsLocked is held while the line slots get the line topology and, when fill is on and a
		/// fill slot exists, while each pooled index buffer is bound to that slot.
		/// </summary>
		public override void OnEditBegin() {
			if(!this.IsVisible) return;
			IsLocked = true;
			foreach (var slot in lineSlots)
				this.Material.SetTopology(slot, this.Material.Device().LineTopology());
			if (fill && !fillSlot.IsEmpty()) {     
				foreach (var buffer in this.fillBuffers)
					this.Material.SetElementRange(fillSlot, buffer);
			}
			IsLocked = false;
		}

		public override void OnPrepare() {
			if(!this.IsVisible) return;

			IsLocked = true;

			if(this.IsDirty) {
				foreach (var adorner in this.adorners)
					adorner.Measure();
			}

			IsLocked = false;
		}

		/// <summary>
		/// Groups are rebuilt before the dirty check, so subscriptions follow the current edges.
		/// While loading, the segments and hatch lines read from the stream are kept, and only
		/// bounds and fill are rebuilt. UpdateBounds uploads a fill slot that ReleaseFill frees
		/// again. With fill off, or fewer than two segments, no fill slot is left.
		/// </summary>
		public override void UpdateLinks() {
			var start = new object[] {
				SyntaxColorizer.JoinThree(StringDecoder.DecodeString2(673209552), this.Label, StringDecoder.ResolveString2(2082973736), 530, 526)
			};
			Logger.Log(start);
			if(!this.IsLoading) this.Stroke.Manager().RequestNamedRefresh(this.Label);
			this.pageOffset = this.Stroke.GetOffset();

			this.RebuildGroups();

			if(this.IsDirty) {
				if(!this.IsLoading) {
					// The offset ring is only added when size is above zero, so outerSegments and
					// segments differ only then.
					this.outerSegments = base.BuildSegments(this.edgeGroups);
					this.segments.Clear();
					this.segments.AddRange(this.outerSegments);
					if(this.size > 0) this.segments.AddRange(this.BuildOffsetSegments(edgeGroups));
				}

				this.UpdateBounds();
				this.ReleaseFill();

				if(this.fill)
					this.Triangulate();

				if(!this.IsLoading)
					this.BuildHatchLines();
			}

			if(!this.IsLoading) this.Stroke.Manager().RequestSilentRefresh();

			var end = new object[] {
				StringDecoder.DecryptString(65597266)
			};
			Logger.Log(end);
		}

		/// <summary>
		/// Subscriptions are cleared before the groups are replaced so that groups of dropped
		/// shapes stop reporting. With no edges, edgeGroups stays empty.
		/// </summary>
		private void RebuildGroups() {
			this.ClearWatchers();
			edgeGroups.Clear();
			if(this.edges.Count > 0)
				edgeGroups = Shape2.SplitPaths(this.edges, this.filled);
			this.WatchGroups();
		}

		/// <summary>
		/// Frees the previous line slots and adorners, then uploads the fill vertices again. After
		/// that, each segment is rewound in place to the chosen direction and gets a colored line
		/// slot and one adorner. Toggling fill or winding through TrySetParam comes here, which
		/// does not triangulate again.
		/// </summary>
		protected override void UpdateBounds() {
			foreach (BufferSlot slot in lineSlots)
				Material.ReleaseSegment(slot);
			lineSlots.Clear();

			foreach (LineAdorner adorner in adorners)
				adorner.Dispose();
			adorners.Clear();

			UploadFill();

			foreach (PointList points in segments) {
				if (clockwise)
					ClickBinder2.MakeClockwise(points);
				else
					ClickBinder2.MakeCounterClockwise(points);

				// Selected elements draw in DefaultColor; otherwise FillColor is used.
				lineSlots.Add(Material.CreateColoredSegment(points, IsSelected ? SketchElement.DefaultColor : FillColor));
				AddAdorners(points);
			}
		}

		protected override void UpdateTransform() {
			foreach (BufferSlot slot in lineSlots)
				Material.SetColor(slot, LastColor);

			foreach (LineAdorner adorner in adorners)
				adorner.SetTint(LastColor);

			// The fill slot is only recolored when its Offset is above zero.
			if (this.fillSlot.Offset > 0) {
				var color = ColorPickerBase.CreateColor(128, LogViewer.GetRedChannel(ref LastColor, 430, 416), EditorOptions.GetColorChannel(ref LastColor, 1004, 959), RootFinder.GetBlue(ref LastColor, 198, 175), 152, 239);
				Material.SetColor(this.fillSlot, color);
			}

			base.UpdateTransform();
		}

		/// <summary>
		/// Places one adorner on the middle edge of the polyline. With 5 points, first = 5/2-1 = 1
		/// and second = 2, so it sits at the midpoint of points 1 and 2 and points toward point 2.
		/// With 2 points the pair is 0 and 1, and single points get no adorner.
		/// </summary>
		private void AddAdorners(PointList points) {
			if(points.Count <= 1) return;

			var first = points.Count / 2 - 1;
			int second = first + 1;

			if(first < 0)
				first = 0;

			if(second >= points.Count)
				first--;

			second = first + 1;
			this.adorners.Add(new LineAdorner(
									PointMath.Midpoint(points[first], points[second]),
									points[second],
									this.IsSelected ? SketchElement.DefaultColor : this.FillColor,
									this.Material));
		}

		private List<PointList> BuildOffsetSegments(List<List<Shape2>> groups) {
			var result = new List<PointList>();

			foreach(var group in groups)
				result.AddRange(this.OffsetGroup(group));

			return result;
		}

		/// <summary>
		/// Each path from BuildPath gets its own PolygonClipper rebuilt at distance size, and the
		/// clipper's main curves become point lists.
		/// </summary>
		private List<PointList> OffsetGroup(List<Shape2> group) {
			PolygonClipper clipper = null;
			var result = new List<PointList>();
			var paths = this.BuildPath(group);
			foreach(var path in paths) {
				clipper = new PolygonClipper();
				clipper.RebuildFromCurve(path, this.size);
				foreach(var curve in clipper.GetMainCurves())
					result.Add(curve.ToPointList());
			}
			return result;
		}

		/// <summary>
		/// The sign picks the operation and the absolute value is the distance. A negative distance
		/// uses BuildAltSegments/GetAltCurves; zero or positive uses
		/// RebuildFromCurve/GetMainCurves.
		/// </summary>
		private List<SegmentPath> OffsetPaths(List<SegmentPath> paths, double distance) {
			PolygonClipper clipper = null;
			double amount = MeshBuilder.AbsoluteValue(distance, 11, 17);
			var result = new List<SegmentPath>();
			foreach(var path in paths) {
				clipper = new PolygonClipper();
				if(distance < 0) {
					clipper.BuildAltSegments(path, amount);
					result.AddRange(clipper.GetAltCurves());
					continue;
				}
				clipper.RebuildFromCurve(path, amount);
				result.AddRange(clipper.GetMainCurves());
			}
			return result;
		}

		/// <summary>
		/// Needs at least two segments. Segments are grouped so that each group starts with a
		/// containing outline followed by the segments inside it, and each group is tesselated as
		/// one polygon.
		/// </summary>
		private void Triangulate() {
			if(this.segments.Count < 2) return;

			var coords = new List<double>();
			this.vertexCount = 0;
			foreach(PointList points in this.segments)
				this.vertexCount += points.Count;

			Tesselator.instance.ReserveVertices(this.vertexCount);
			List<PointList> remaining = new List<PointList>(this.segments);
			List<PointList> group;
			PointList outer;
			int i;

			while(remaining.Count > 0) {
				group = new List<PointList>();
				outer = remaining[0];

				for(i = 1;i < remaining.Count;i++) {
					// A segment inside the current outer joins the group. If the current outer
					// lies inside another segment, it becomes a member of the group, that
					// container moves to the front as the new outer, and scanning restarts at
					// index 1.
					if(ClickBinder2.Contains(outer, remaining[i])) {
						group.Add(remaining[i]);
						remaining.RemoveAt(i);
						i--;
					} else if(ClickBinder2.Contains(remaining[i], outer)) {
						group.Add(outer);
						remaining.Remove(outer);
						outer = remaining[--i];
						remaining.Remove(outer);
						remaining.Insert(0, outer);
						i = 0;
					}
				}

				group.Insert(0, outer);
				remaining.Remove(outer);

				// Maps each contour back to its position in segments, because vertex numbers must
				// match the order in which UploadFill writes segment points.
				var order = new int[group.Count];
				for(i = 0;i < group.Count;i++)
					order[i] = this.segments.IndexOf(group[i]);

				Tesselator.instance.StartPolygon();
				for(int contour = 0;contour < group.Count;contour++) {
					// The base index is the sum of counts of earlier segments. For counts 5 and 4,
					// the second segment's points are numbered from 5.
					int vertex = 0;
					for(int k = 0;k < order[contour];k++)
						vertex += this.segments[k].Count;

					Tesselator.instance.StartContour();
					// The last point of each polyline is not passed, and the counter still steps
					// over it so later numbers stay aligned with the uploaded buffer.
					for(var s = 0;s < group[contour].Count - 1;s++) {
						var point = group[contour][s];
						var values = new double[3];
						values[0] = CoordinateReader.ReadX(ref point, 484, 387);
						values[1] = MainWindow.ReadPointY(ref point, 188, 146);
						Tesselator.instance.AppendVertex(values, vertex++);
					}

					vertex++;
					Tesselator.instance.FinishContour();
				}

				Tesselator.instance.FinishPolygon();
				Tesselator.instance.ReadResults();
				if(Tesselator.instance.CombinedCoords.Length > 0)
					coords.AddRange(Tesselator.instance.CombinedCoords);

				// Index and contour arrays are kept per polygon group and turned into buffers by
				// BuildFillBuffers.
				var indices = Tesselator.instance.Indices;
				var contours = Tesselator.instance.ContourIndexes;
				this.fillContours.Add(contours);
				this.fillIndices.Add(indices);
			}

			// Extra vertices replace combinedCoords only when there are some. UploadFill then runs
			// again so they land in the fill slot before the buffers are built.
			if(coords.Count > 0)
				this.combinedCoords = coords.ToArray();

			this.UploadFill();
			this.BuildFillBuffers();
		}

		/// <summary>
		/// Each contour array holds pairs of (index count, primitive code): 0 is a list, 1 a strip,
		/// 2 a fan. The start of a run is the sum of the counts before it; for {6,0,4,1}, the strip
		/// uses 4 indices starting at 6. total counts segment vertices plus combined vertices.
		/// </summary>
		private void BuildFillBuffers() {
			int total = this.vertexCount + this.combinedCoords.Length / 3;
			for(int set = 0;set < this.fillContours.Count;set++) {
				int[] contours = this.fillContours[set];
				int[] indices = this.fillIndices[set];

				for(int e = 0;e < contours.Length;e += 2) {
					int type = 0;
					if(contours[e + 1] == 0)
						type = Material.Device().TriangleListType();
					if(contours[e + 1] == 1)
						type = Material.Device().TriangleStripType();
					if(contours[e + 1] == 2)
						type = Material.Device().TriangleFanType();

					int offset = 0;
					for(int k = 0;k < e;k += 2)
						offset += contours[k];

					// 16-bit indices are used while the vertex count stays below the largest
					// short value. After that, 32-bit indices are written.
					if(total < 32767) {
						var buffer = this.bufferPool.Create(contours[e], type, true);
						var data = new short[contours[e]];
						for(int r = 0;r < data.Length;r++)
							data[r] = (short)indices[offset + r];

						buffer.Write<short>(data);
						this.fillBuffers.Add(buffer);
					} else {
						var buffer = this.bufferPool.Create(contours[e], type, false);
						var data = new int[contours[e]];
						for(int r = 0;r < data.Length;r++)
							data[r] = indices[offset + r];

						buffer.Write<int>(data);
						this.fillBuffers.Add(buffer);
					}
				}
			}
		}

		/// <summary>
		/// Frees the old slot, then reserves room for all segment points plus the length of
		/// combinedCoords. It returns with no slot when that is zero, and otherwise uploads
		/// segments in list order followed by combined vertices.
		/// </summary>
		private void UploadFill() {
			Material.ReleaseSegment(this.fillSlot);

			int count = 0;
			foreach(var points in this.segments)
				count += points.Count;
			if(this.combinedCoords != null)
				count += this.combinedCoords.Length;

			if(count <= 0)
				return;

			this.fillSlot = Material.CreateVertexSegment(count, Material.Device().ColoredVertexFormat(), true);
			foreach(var points in this.segments)
				Material.UploadData<ColoredVertex>(this.fillSlot, this.ToVertices(points));

			if(this.combinedCoords != null && this.combinedCoords.Length > 0)
				Material.UploadData<ColoredVertex>(this.fillSlot, this.ToVertices(this.combinedCoords));
		}

		/// <summary>
		/// Polyline points become vertices at z = 0 with a color derived from FillColor.
		/// </summary>
		private ColoredVertex[] ToVertices(PointList points) {
			var color = ColorPickerBase.CreateColor(128, LogViewer.GetRedChannel(ref FillColor, 700, 690), EditorOptions.GetColorChannel(ref FillColor, 689, 738), RootFinder.GetBlue(ref FillColor, 591, 550), 1021, 906);
			var vertices = new ColoredVertex[points.Count];
			for(int i = 0;i < vertices.Length;i++) {
				var point = points[i];
				vertices[i] = new ColoredVertex(new SlimDX.Vector3((float)CoordinateReader.ReadX(ref point, 944, 983), (float)MainWindow.ReadPointY(ref point, 805, 779), 0.0f), color);
			}
			return vertices;
		}

		/// <summary>
		/// Reads consecutive x,y,z triples; integer division ignores trailing values that do not
		/// make a full triple.
		/// </summary>
		private ColoredVertex[] ToVertices(double[] coords) {
			var color = ColorPickerBase.CreateColor(128, LogViewer.GetRedChannel(ref FillColor, 381, 371), EditorOptions.GetColorChannel(ref FillColor, 779, 856), RootFinder.GetBlue(ref FillColor, 625, 536), 324, 307);
			var vertices = new ColoredVertex[coords.Length / 3];
			for(int i = 0;i < vertices.Length;i++) {
				vertices[i] = new ColoredVertex(new SlimDX.Vector3((float)coords[i * 3], (float)coords[i * 3 + 1], (float)coords[i * 3 + 2]), color);
			}
			return vertices;
		}

		/// <summary>
		/// Produces nothing unless size is positive, a stroke exists and tools are loaded. One
		/// offset value is computed per pass, then each pass is the tool-compensated boundary
		/// stepped inward by spacing.
		/// </summary>
		private void BuildHatchLines() {
			this.hatchLines.Clear();
			if(!(size > 0)) return;
			if(this.Stroke == null) return;
			if(!ToolLibrary.Instance.HasTools()) return;

			var offsets = new List<double>();

			if(!this.alternateMode) {
				// Angle mode. Starting at -step, offsets drop by step while travelled grows by
				// spacing up to size. For size 1 and spacing 0.25, offsets run from -0.25·rise to
				// -1.25·rise (5 values). The last one lies below -rise and is trimmed, leaving 4.
				double rise = AlternateItemSet.ApplyMathFunction(CurveMath.ToRadians(this.angle), 775, 859) * this.size;
				double step = this.spacing / this.size * rise;
				for(double offset = -step, travelled = 0;travelled <= this.size;offset -= step, travelled += this.spacing)
					offsets.Add(offset);

				while(offsets.Count > 0 && offsets[offsets.Count - 1] < -rise)
					offsets.RemoveAt(offsets.Count - 1);

				if(this.reversed)
					offsets.Reverse();
			} else {
				// Alternate mode. Each pass uses depth = size · Sin(Acos((size + shift) / size)),
				// storing -(size - depth) when flipped and -depth otherwise. Values are then
				// sorted and clamped to no lower than -size.
				for(double shift = -this.spacing, travelled = 0;travelled <= this.size;shift -= this.spacing, travelled += this.spacing) {
					double arc = ControlFocusHelper.Acos((this.size + shift) / this.size, 547, 512);
					double depth = this.size * PririTra.Script.Layer.Sin(arc, 552, 555);
					if(this.flipped)
						offsets.Add(-(this.size - depth));
					else
						offsets.Add(-depth);
				}

				offsets.Sort();
				for(int i = 0;i < offsets.Count;i++)
					if(offsets[i] < -this.size)
						offsets[i] = -this.size;

				if(!this.reversed)
					offsets.Reverse();
			}

			// The boundary is offset by half the mill diameter, with the sign chosen by reversed;
			// the tool is looked up by the stroke's tool key and cast to MillTool.
			List<SegmentPath> source;
			if(this.reversed)
				source = this.OffsetPaths(this.BuildPaths(edgeGroups), -((MillTool)ToolLibrary.Instance[Stroke.GetToolKey()]).Diameter / 2);
			else
				source = this.OffsetPaths(this.BuildPaths(edgeGroups), ((MillTool)ToolLibrary.Instance[Stroke.GetToolKey()]).Diameter / 2);

			var paths = PanelExtensions.CopyPanels(source);
			// Stroke offset is added here, which is why Refresh rebuilds when that offset changes.
			for(int i = 0;i < offsets.Count;i++)
				offsets[i] += Stroke.GetOffset();

			if(offsets.Count == 0) return;

			foreach (var path in paths)
				path.ScaleSegments(offsets[0]);

			this.hatchLines.AddRange(paths);

			// Each further pass offsets the previous pass's paths by spacing and takes the next
			// offset value. The loop ends when travel exceeds size or the offsets run out.
			int next = 1;
			for(double travelled = this.spacing;travelled <= this.size && next < offsets.Count;travelled += this.spacing) {
				double offset = offsets[next++];

				paths = OffsetPaths(source, this.spacing);
				source = PanelExtensions.CopyPanels(paths);

				foreach(var path in paths)
					path.ScaleSegments(offset);

				this.hatchLines.AddRange(paths);
			}

			if(!this.reversed)
				this.hatchLines.Reverse();
		}

		/// <summary>
		/// Case 0 returns a string array whose first entry is the localized name of the current
		/// mode, followed by two more localized entries. Case 6 returns a bool (flipped) in
		/// alternate mode and a double (angle) otherwise.
		/// </summary>
		public override object GetParam(int index) {
			switch(index) {
				case 0:
					return new string[] {
						this.alternateMode ? Localizer.ResourceLookup.GetString(StringDecoder.DecodeString(1266591410)) : Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167279)),
						Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296866965)),
						Localizer.ResourceLookup.GetString(StringDecoder.ResolveString2(2082973778))
					};
				case 1:
					return this.clockwise;
				case 2:
					return this.fill;
				case 3:
					return this.reversed;
				case 4:
					return this.spacing;
				case 5:
					return this.size;
				case 6:
					return this.alternateMode ? this.flipped : this.angle;
			}

			return base.GetParam(index);
		}

		/// <summary>
		/// Names for indices 5 and 6 change with the mode, matching the different meaning of those
		/// values.
		/// </summary>
		public override string GetParamName(int index) {
			switch(index) {
				case 0:
					return StringDecoder.ResolveString3(1195819561);
				case 1:
					return StringDecoder.DecodeString2(673209555);
				case 2:
					return StringDecoder.DecodeString4(877434087);
				case 3:
					return StringDecoder.DecodeString5(1122166531);
				case 4:
					return StringDecoder.DecodeString3(1419167278);
				case 5:
					return alternateMode ? StringDecoder.DecodeString5(1122166540) : StringDecoder.DecodeString3(1419167273);
				case 6:
					return alternateMode ? StringDecoder.DecodeString5(1122166541) : StringDecoder.DecodeString3(1419167272);
				default:
					return base.GetParamName(index);
			}
		}

		/// <summary>
		/// Both modes expose seven own parameters ahead of the base ones.
		/// </summary>
		public override int ParamCount() {
			if(alternateMode)
				return 7 + base.ParamCount();
			return 7 + base.ParamCount();
		}

		/// <summary>
		/// Values are clamped with absolute value. Spacing, angle and mode changes only regenerate
		/// hatch lines, a size change runs the full UpdateLinks, and winding or fill changes only
		/// redraw bounds.
		/// </summary>
		public override bool TrySetParam(int index, object value) {
			string text;
			bool mode;
			double newSpacing;
			double newSize;
			double newAngle;

			switch(index) {
				case 0:
					// The mode is chosen by comparing the array's first entry with the localized
					// alternate-mode label. After a change the hatch is rebuilt and the device
					// redrawn, and false is returned in both paths.
					text = (string)CurveGeometry.GetArrayValue((Array)value, 0, 967, 896);
					mode = MeshBuilder.StringEquals(text, Localizer.ResourceLookup.GetString(StringDecoder.DecodeString(1266591410)), 514, 553);
					if(mode == alternateMode) return false;

					this.alternateMode = mode;
					BuildHatchLines();
					Material.Device().Redraw();
					return false;
				
				case 1:
					this.clockwise = (bool)value;
					this.UpdateBounds();
					return true;
				
				case 2:
					this.fill = (bool)value;
					this.UpdateBounds();
					return true;
				
				case 3:
					this.reversed = (bool)value;
					this.BuildHatchLines();
					return true;
				
				case 4:
					newSpacing = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, spacing), 492, 502);
					// An unchanged value counts as accepted; a zero spacing is rejected.
					if(newSpacing == spacing) return true;

					if(newSpacing > 0) {
						spacing = newSpacing;
						BuildHatchLines();
						return true;
					}
					return false;
				
				case 5:
					newSize = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, size), 132, 158);
					if(newSize == size) return true;

					if(alternateMode && !(newSize >= 0 && newSize <= 360))
						return false;

					size = newSize;
					this.UpdateLinks();
					return true;
				
				case 6:
					if(alternateMode) {
						this.flipped = (bool)value;
						this.BuildHatchLines();
						return true;
					}

					newAngle = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, angle), 116, 110);
					if(newAngle == angle) return true;

					angle = newAngle;
					this.BuildHatchLines();
					return true;
			}

			return base.TrySetParam(index, value);
		}

		/// <summary>
		/// Unknown or null names are ignored. Keys 9–11 replace the stored geometry that
		/// UpdateLinks keeps while loading, and keys 12 and 13 resolve saved shape ids through the
		/// catalog and add them as edges.
		/// </summary>
		protected override void OnReadExtra(System.IO.BinaryReader reader, string name, DrillDocument document) {
			if(name == null) return;

			if(extraKeys == null) {
				var keys = new Dictionary<string, int>(14);
				keys.Add(StringDecoder.Decode(1825513525), 0);
				keys.Add(StringDecoder.DecryptString(65597267), 1);
				keys.Add(StringDecoder.ResolveString2(2082973777), 2);
				keys.Add(StringDecoder.ResolveString(1296866964), 3);
				keys.Add(StringDecoder.DecodeString(1266591407), 4);
				keys.Add(StringDecoder.Decode(1825513524), 5);
				keys.Add(StringDecoder.DecryptString(65597264), 6);
				keys.Add(StringDecoder.ResolveString2(2082973803), 7);
				keys.Add(StringDecoder.ResolveString(1296866971), 8);
				keys.Add(StringDecoder.DecodeString(1266591409), 9);
				keys.Add(StringDecoder.DecodeString3(1419167275), 10);
				keys.Add(StringDecoder.ResolveString2(2082973776), 11);
				keys.Add(StringDecoder.ResolveString3(1195819560), 12);
				keys.Add(StringDecoder.Decode(1825513523), 13);
				extraKeys = keys;
			}

			int key;
			if(!extraKeys.TryGetValue(name, out key)) return;

			switch(key) {
				case 0:
					this.size = PageSettings2.ReadDoubleValue(reader, 213, 194);
					break;
				case 1:
					this.angle = PageSettings2.ReadDoubleValue(reader, 700, 683);
					break;
				case 2:
					this.spacing = PageSettings2.ReadDoubleValue(reader, 152, 143);
					break;
				case 3:
					this.reversed = PririTra.Script.Drill.ReadBool(reader, 201, 180);
					break;
				case 4:
					this.flipped = PririTra.Script.Drill.ReadBool(reader, 517, 632);
					break;
				case 5:
					this.alternateMode = PririTra.Script.Drill.ReadBool(reader, 420, 473);
					break;
				case 6:
					this.fill = PririTra.Script.Drill.ReadBool(reader, 418, 479);
					break;
				case 7:
					this.clockwise = PririTra.Script.Drill.ReadBool(reader, 620, 529);
					break;
				case 8:
					this.pageOffset = PageSettings2.ReadDoubleValue(reader, 775, 784);
					break;
				case 9:
					this.outerSegments = new List<PointList>();
					ErrorReporter.ReadLists(this.outerSegments, reader);
					break;
				case 10:
					this.segments = new List<PointList>();
					ErrorReporter.ReadLists(this.segments, reader);
					break;
				case 11:
					this.hatchLines = new List<SegmentPath>();
					PanelExtensions.ReadPanels(this.hatchLines, reader);
					break;
				case 12:
					int id = SmoothingFilter.ReadInt(reader, 668, 766);
					this.AddEdge(Stroke.Manager().GetCatalog().GetGroups().FindElementByKey(id));
					break;
				case 13:
					int count = reader.ReadInt32();
					for(int i = 0;i < count;i++)
						this.AddEdge(Stroke.Manager().GetCatalog().GetGroups().FindElementByKey(reader.ReadInt32()));
					break;
			}
		}

		/// <summary>
		/// Every scalar is written under its own name. Null lists are skipped, and edges are saved
		/// as a named count followed by each shape's ZIndex.
		/// </summary>
		protected override void OnWriteExtra(System.IO.BinaryWriter writer) {
			PointSerializer.WriteDouble(writer, StringDecoder.ResolveString2(2082973783), size);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString3(1419167274), this.angle);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString(1266591408), this.spacing);

			PointSerializer.WriteBool(writer, StringDecoder.DecodeString5(1122166542), this.reversed);
			PointSerializer.WriteBool(writer, StringDecoder.DecryptString(65597269), this.flipped);
			PointSerializer.WriteBool(writer, StringDecoder.DecodeString4(877434086), this.alternateMode);

			PointSerializer.WriteBool(writer, StringDecoder.ResolveString(1296866970), this.fill);
			PointSerializer.WriteBool(writer, StringDecoder.DecodeString2(673209491), this.clockwise);

			PointSerializer.WriteDouble(writer, StringDecoder.Decode(1825513522), this.pageOffset);

			if(this.outerSegments != null) {
				ErrorReporter.WriteLists(writer, StringDecoder.DecodeString5(1122166543), this.outerSegments);
			}

			if(this.segments != null) {
				ErrorReporter.WriteLists(writer, StringDecoder.Decode(1825513521), this.segments);
			}

			if(this.hatchLines != null) {
				PanelExtensions.WriteNamedPanels(writer, StringDecoder.DecodeString5(1122166536), this.hatchLines);
			}

			PointSerializer.WriteInt(writer, StringDecoder.DecryptString(65597265), this.edges.Count);
			foreach (var item in this.edges) {
				ItemListView.WriteValue(writer, item.ZIndex(), 825, 840);
			}
		}

		/// <summary>
		/// Copies non-empty hatch paths and applies the winding. Paths whose first start point has
		/// Z at or above top are dropped. Paths starting below bottom are flattened to bottom, and
		/// in that case a one-point path at the first remaining path's XY and Z = top is appended.
		/// </summary>
		public override List<SegmentPath> Slice(double top, double bottom, double step, double feed) {
			var result = new List<SegmentPath>();

			foreach (var path in this.hatchLines) {
				if (path.Count <= 0) continue;

				result.Add(path.Clone());
			}

			foreach(SegmentPath path in result)
				path.SetClockwise(this.clockwise);

			bool trimmed = false;
			for(int i = 0;i < result.Count;i++) {
				var path = result[i];
				var start = path[0].StartPoint;

				if(ArcShape3.ExtractZ(ref start, 987, 954) >= top) {
					result.RemoveAt(i--);
					continue;
				}

				var first = path[0].StartPoint;
				if(ArcShape3.ExtractZ(ref first, 811, 842) < bottom) {
					trimmed = true;

					foreach(Arc2 arc in path)
						arc.SetDepth(bottom);
				}
			}

			if(trimmed) {
				var marker = new SegmentPath();
				var startX = result[0].GetFirst().StartPoint;
				double x = CoordinateReader.ReadX(ref startX, 892, 795);
				var startY = result[0].GetFirst().StartPoint;
				var point = new Point3D(x, MainWindow.ReadPointY(ref startY, 925, 947), top);
				marker.Add(new Arc2(point, point, null));
				result.Add(marker);
			}

			return result;
		}

		/// <summary>
		/// Returns the live group list, not a copy, so callers see later rebuilds and handler
		/// removals.
		/// </summary>
		public List<List<Shape2>> Initialize() {
			return this.edgeGroups;
		}

		/// <summary>
		/// Throws NullReferenceException when value is null.
		/// </summary>
		internal static Type GetObjectType(object value, int key, int check) {
			return value.GetType();
		}

		/// <summary>
		/// Returns 4 in a 32-bit process and 8 in a 64-bit one.
		/// </summary>
		internal static int GetPointerSize(int key, int check) {
			return IntPtr.Size;
		}

		internal static bool Hatching(decimal left, decimal right, int key, int check) {
			return left < right;
		}

		internal static string GetSpecialFolderPath(Environment.SpecialFolder folder, int key, int check) {
			return Environment.GetFolderPath(folder);
		}

		/// <summary>
		/// Returns the index at which the item was added.
		/// </summary>
		internal static int AddToArrayList(ArrayList list, object item, int key, int check) {
			return list.Add(item);
		}

		internal static void SetBorderBackground(Border border, Brush brush, int key, int check) {
			border.Background = brush;
		}

		internal static string GetWindowTitle(Window window, int key, int check) {
			return window.Title;
		}
	}
}
