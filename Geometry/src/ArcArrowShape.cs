/*
 * Draws an editable polyline with a marker at each end: a short line from a handle point to an
 * anchor point, with a triangular head at the anchor. Points holds the polyline. PlaceHandles
 * derives the two handle and anchor pairs from the first and last segments, and SetPoint,
 * CanAddPoint, Duplicate and ReadExtra move or reflect them afterwards. RefreshIfNeeded rebuilds
 * three vertex buffers in order: Brush for the polyline, arrowBuffer for the handle lines and
 * heads, and pathBuffer for offset outlines of the end and corner markers. UpdateLayout then sets
 * their topologies, and DrawFallback repeats the geometry through XGraphics from the cached paths
 * and arrowHeads lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;
using TORVITRO;
using PdfSharp.Drawing;

namespace Geometry
{
	/// <summary>
	/// Adorners in Annotations keep a fixed order that SetPoint, GetPoints and OnPointChanged rely
	/// on: index 0 is the start handle, 1 the end handle, then one adorner per point, then one per
	/// segment midpoint.
	/// </summary>
	public class ArcArrowShape : Shape2
	{
		/// <summary>
		/// Triangle vertices of the offset outlines made by BuildPaths; every BuildPaths call
		/// releases and recreates it.
		/// </summary>
		private BufferSlot pathBuffer;

		/// <summary>
		/// Ten vertices from BuildArrows: two handle-to-anchor lines in vertices 0 to 3, then two
		/// arrowhead triangles in vertices 4 to 9, the layout that UpdateLayout's offset ranges
		/// assume.
		/// </summary>
		private BufferSlot arrowBuffer;

		/// <summary>
		/// Centerline pieces rebuilt by BuildPaths: the start and end markers, then one two-piece
		/// corner marker per interior point; DrawFallback draws these directly.
		/// </summary>
		private List<SegmentPath> paths;

		/// <summary>
		/// Lies CurveScale away from startAnchor, perpendicular to the first segment; the start
		/// arrowhead points from here toward startAnchor.
		/// </summary>
		private Point3D startHandle;

		/// <summary>
		/// Half of CurveScale from the first point along the first segment, as set by PlaceHandles
		/// and SetPoint.
		/// </summary>
		private Point3D startAnchor;

		/// <summary>
		/// Counterpart of startHandle for the last segment.
		/// </summary>
		private Point3D endHandle;

		/// <summary>
		/// Counterpart of startAnchor, measured from the last point back along the last segment.
		/// </summary>
		private Point3D endAnchor;

		/// <summary>
		/// Arrowhead triangles in model coordinates for DrawFallback; BuildArrows clears it and
		/// each CreateArrowHead call adds one, so after a rebuild it holds two.
		/// </summary>
		private List<XPoint[]> arrowHeads;

		/// <summary>
		/// When true, RefreshGeometry recomputes handles and anchors from Points; copying and
		/// loading clear it so stored positions survive.
		/// </summary>
		private bool placeHandles;

		/// <summary>
		/// Set by the first handle SetPoint of a drag and cleared by OnDeactivated; while it is
		/// set, offsets keep accumulating into dragPoint.
		/// </summary>
		private bool dragging;

		/// <summary>
		/// Accumulated pointer position during a handle drag, starting at the handle itself; the
		/// handle only flips when this lands nearer its mirror image.
		/// </summary>
		private Point3D dragPoint;

		/// <summary>
		/// Serves as both the anchor-to-handle distance and the length along the end segment used
		/// to find the anchor; because it is public and static, changing it affects later placement
		/// for every shape.
		/// </summary>
		public static double CurveScale = 10.0 * CurveMath.UnitLength;

		public ArcArrowShape(string name, GeometryManager manager, bool initialize = true)
			: base(name, manager, initialize)
		{
			Index = manager.Device().NextShapeIndex();
			LayoutState = ShapeKind.ArcArrow;
			// When Label equals one particular string, it is replaced by a localized resource
			// string, a separator and the next LayoutBase.NextNumber value, so fresh shapes get
			// distinct labels.
			if (Label == StringDecoder.DecodeString2(673209530))
			{
				Label = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167243)) + StringDecoder.DecodeString3(1419167315) + LayoutBase.NextNumber().ToString();
			}
			HoveredFlag = false;
			paths = new List<SegmentPath>();
			arrowHeads = new List<XPoint[]>();
			// Lets the first RefreshGeometry place the handles from the points.
			placeHandles = true;
		}

		protected override object CreateInstance(bool initialize = true)
		{
			// The copy starts from a fresh constructor call; only the handles, anchors, dragPoint
			// and arrowHeads are carried over here.
			ArcArrowShape copy = new ArcArrowShape(StringDecoder.ResolveString2(2082973737), Context, initialize);
			// This clears placeHandles on this shape and on the copy, so the copy's first
			// RefreshGeometry keeps the copied handles and anchors instead of recomputing them.
			placeHandles = false;
			copy.placeHandles = false;
			copy.startHandle = PointMath.Copy(startHandle);
			copy.startAnchor = PointMath.Copy(startAnchor);
			copy.endHandle = PointMath.Copy(endHandle);
			copy.endAnchor = PointMath.Copy(endAnchor);
			copy.dragPoint = PointMath.Copy(dragPoint);
			copy.arrowHeads.AddRange(arrowHeads);
			// Setting IsInitialized on this shape makes its next RefreshIfNeeded release and
			// rebuild Brush instead of refilling it.
			IsInitialized = true;
			return copy;
		}

		protected override void OnCopied(Shape2 source)
		{
			// A source of any other type leaves this shape unchanged.
			if (source is ArcArrowShape)
			{
				ArcArrowShape other = (ArcArrowShape)source;
				placeHandles = false;
				startHandle = PointMath.Copy(other.startHandle);
				startAnchor = PointMath.Copy(other.startAnchor);
				endHandle = PointMath.Copy(other.endHandle);
				endAnchor = PointMath.Copy(other.endAnchor);
				dragPoint = PointMath.Copy(other.dragPoint);
				// Appends rather than replaces; the next BuildArrows clears the list and rebuilds
				// both heads.
				arrowHeads.AddRange(other.arrowHeads);
				IsInitialized = true;
			}
		}

		public override void Dispose()
		{
			// Both marker buffers are released before base.Dispose runs.
			Context.ReleaseSegment(pathBuffer);
			Context.ReleaseSegment(arrowBuffer);
			base.Dispose();
		}

		public override GeometryManager Settings()
		{
			return base.Settings();
		}

		public override void Settings(GeometryManager value)
		{
			// The buffers are released from the old manager and reset to default before
			// base.Settings switches managers. When Enabled, RefreshIfNeeded then rebuilds Brush,
			// arrowBuffer and pathBuffer, and IsInitialized forces the full Brush rebuild.
			Context.ReleaseSegment(pathBuffer);
			Context.ReleaseSegment(arrowBuffer);
			pathBuffer = default(BufferSlot);
			arrowBuffer = default(BufferSlot);
			IsInitialized = true;
			base.Settings(value);
			RefreshIfNeeded();
		}

		protected override Shape2 CreateSnapshot()
		{
			// Returns a fresh shape; no points or handles are taken from this one.
			return new ArcArrowShape(StringDecoder.DecodeString4(877434034), Context, true);
		}

		public override bool Commit()
		{
			// Fewer than two points cannot define an end segment, and PlaceHandles reads
			// Points[1], so RefreshGeometry is not reached in that case.
			if (Points.Count <= 1)
			{
				return false;
			}
			base.Commit();
			RefreshGeometry();
			return true;
		}

		public override bool TryUpdate(int index, object value)
		{
			// The base result is ignored, so the update is always reported as accepted.
			base.TryUpdate(index, value);
			return true;
		}

		public override object GetAttribute(int index)
		{
			return null;
		}

		public override string GetLabel(int index)
		{
			return StringDecoder.DecodeString2(673209530);
		}

		public override int GetCount()
		{
			// Reports zero attributes, consistent with GetAttribute returning null.
			return 0;
		}

		public override List<PointList> GetSegments()
		{
			List<PointList> list = new List<PointList>();
			list.Add(Points.Copy());
			return list;
		}

		public override List<List<PathSegment>> GetPolylines()
		{
			List<List<PathSegment>> result = new List<List<PathSegment>>();
			List<PathSegment> list = new List<PathSegment>();
			result.Add(list);
			// Each consecutive pair of points becomes one PathSegment, so n points give n-1
			// segments, and fewer than two give one empty polyline.
			for (int i = 0; i < Points.Count - 1; i++)
			{
				list.Add(new PathSegment(PointMath.ToPoint(Points[i]), PointMath.ToPoint(Points[i + 1])));
			}
			return result;
		}

		protected override void RefreshGeometry()
		{
			int count = Points.Count;
			// Brush gets exactly one vertex per point.
			Brush = Context.CreateVertexSegment(count, Context.Device().DynamicUsage(), false);
			Context.UploadData(Brush, BuildVertices());
			// RotationAngle ends up holding the total polyline length; for the points (0,0), (3,4)
			// and (3,10) it is 5 + 6 = 11.
			RotationAngle = 0.0;
			for (int i = 0; i < Points.Count - 1; i++)
			{
				RotationAngle += PointMath.Distance(Points[i], Points[i + 1]);
			}
			// The handles must exist before RefreshIfNeeded calls BuildArrows and BuildPaths,
			// which read them after this method returns.
			if (placeHandles)
			{
				PlaceHandles();
			}
			base.RefreshGeometry();
		}

		protected override void RefreshIfNeeded()
		{
			if (Enabled)
			{
				// When IsInitialized is true, Brush is released and rebuilt outright; otherwise it
				// is refilled in place, and only a failed upload falls back to a release and
				// rebuild.
				if (IsInitialized)
				{
					Context.ReleaseSegment(Brush);
					RefreshGeometry();
				}
				else
				{
					try
					{
						Context.UploadNonEmpty(Brush, BuildVertices());
					}
					catch
					{
						Context.ReleaseSegment(Brush);
						RefreshGeometry();
					}
				}
				// The length is recomputed here because the refill path does not call
				// RefreshGeometry.
				RotationAngle = 0.0;
				for (int i = 0; i < Points.Count - 1; i++)
				{
					RotationAngle += PointMath.Distance(Points[i], Points[i + 1]);
				}
				// Arrows are built after the geometry refresh because RefreshGeometry may move the
				// handles.
				BuildArrows();
				BuildPaths();
				// Recording the zoom lets UpdateLayout and OnChanged detect a later zoom change,
				// which matters because BuildPaths sizes its outlines by the pixel size.
				ScaleFactor = Context.Device().Viewport().Zoom();
			}
			base.RefreshIfNeeded();
		}

		private ColoredVertex[] BuildVertices()
		{
			// Bounds are recomputed on every vertex build; clearing IsInitialized afterwards makes
			// later refreshes refill Brush instead of recreating it.
			ComputeBounds();
			IsInitialized = false;
			int count = Points.Count;
			ColoredVertex[] vertices = new ColoredVertex[count];
			for (int i = 0; i < Points.Count; i++)
			{
				vertices[i] = new ColoredVertex(Points[i], FillColor);
			}
			return vertices;
		}

		private void BuildArrows()
		{
			arrowHeads.Clear();
			List<ColoredVertex> list = new List<ColoredVertex>();
			list.AddRange(CreateLineVertices(startHandle, startAnchor));
			list.AddRange(CreateLineVertices(endHandle, endAnchor));
			list.AddRange(CreateArrowHead(startAnchor, startHandle));
			list.AddRange(CreateArrowHead(endAnchor, endHandle));
			ColoredVertex[] arrowVertices = list.ToArray();
			// The list always holds 2 + 2 + 3 + 3 = 10 vertices, so an existing buffer is
			// refilled; otherwise a buffer of that size is created and filled.
			if (!arrowBuffer.IsEmpty())
			{
				Context.UploadNonEmpty(arrowBuffer, arrowVertices);
				return;
			}
			arrowBuffer = Context.CreateVertexSegment(arrowVertices.Length, Context.Device().DynamicUsage(), false);
			Context.UploadData(arrowBuffer, arrowVertices);
		}

		private void PlaceHandles()
		{
			// Worked case: with CurveScale written as c, along is c from the first point and
			// startAnchor is c/2 from it. startHandle then lies c from startAnchor, at 90 degrees
			// added to the angle from the first point toward along.
			Point3D point = Points.FirstPoint();
			Point3D along = PointMath.PointToward(point, Points[1], CurveScale);
			startAnchor = PointMath.Midpoint(point, along);
			startHandle = PointMath.Polar(startAnchor, PointMath.Angle(point, along) + 90.0, CurveScale);
			point = Points[Points.Count - 1];
			// The angle is taken from along toward the last point, the reverse of the start case,
			// and the end handle is placed at 90 degrees added to that reversed direction.
			along = PointMath.PointToward(point, Points[Points.Count - 2], CurveScale);
			endAnchor = PointMath.Midpoint(point, along);
			endHandle = PointMath.Polar(endAnchor, PointMath.Angle(along, point) + 90.0, CurveScale);
		}

		protected virtual ColoredVertex[] CreateLineVertices(Point3D start, Point3D end)
		{
			ColoredVertex[] vertices = new ColoredVertex[2];
			vertices[0] = new ColoredVertex(start, FillColor);
			vertices[1] = new ColoredVertex(end, FillColor);
			return vertices;
		}

		private ColoredVertex[] CreateArrowHead(Point3D tip, Point3D from)
		{
			// The head runs three units from the tip toward from. The XPoint outline has a
			// half-width of one unit and the vertex triangle a half-width of 1.5 units, so the
			// drawn and rendered heads differ in width.
			double length = 3.0 * CurveMath.UnitLength;
			double angle = PointMath.Angle(tip, from);
			Point3D basePoint = PointMath.PointToward(tip, from, length);
			XPoint[] outline = new XPoint[3];
			outline[0] = ToXPoint(tip);
			outline[1] = ToXPoint(PointMath.Polar(basePoint, angle + 90.0, CurveMath.UnitLength));
			outline[2] = ToXPoint(PointMath.Polar(basePoint, angle - 90.0, CurveMath.UnitLength));
			// Each call appends to arrowHeads, so callers clear the list first, as BuildArrows
			// does.
			arrowHeads.Add(outline);
			ColoredVertex[] vertices = new ColoredVertex[3];
			vertices[0] = new ColoredVertex(tip, FillColor);
			vertices[1] = new ColoredVertex(PointMath.Polar(basePoint, angle + 90.0, 1.5 * CurveMath.UnitLength), FillColor);
			vertices[2] = new ColoredVertex(PointMath.Polar(basePoint, angle - 90.0, 1.5 * CurveMath.UnitLength), FillColor);
			return vertices;
		}

		private void BuildPaths()
		{
			paths.Clear();
			// The start and end markers each run 10 units from an end point along its segment.
			if (Points.Count > 1)
			{
				SegmentPath startPath = new SegmentPath();
				paths.Add(startPath);
				startPath.Add(new Arc2(Points[0], PointMath.PointToward(Points[0], Points[1], 10.0 * CurveMath.UnitLength), null));
				SegmentPath endPath = new SegmentPath();
				paths.Add(endPath);
				endPath.Add(new Arc2(Points.LastPoint(), PointMath.PointToward(Points.LastPoint(), Points[Points.Count - 2], 10.0 * CurveMath.UnitLength), null));
			}
			if (Points.Count > 2)
			{
				// Each interior point gets a corner marker: one piece from 2.5 units back along
				// the incoming segment to the point, and one piece 2.5 units out along the
				// outgoing segment. Four points give 2 end paths plus 2 corner paths.
				for (int i = 1; i < Points.Count - 1; i++)
				{
					SegmentPath path = new SegmentPath();
					paths.Add(path);
					path.Add(new Arc2(PointMath.PointToward(Points[i], Points[i - 1], 2.5 * CurveMath.UnitLength), Points[i], null));
					path.Add(new Arc2(Points[i], PointMath.PointToward(Points[i], Points[i + 1], 2.5 * CurveMath.UnitLength), null));
				}
			}
			OffsetGenerator generator = new OffsetGenerator();
			// The offset distance is one viewport pixel, so the outlines depend on zoom and are
			// rebuilt when UpdateLayout sees the zoom change.
			generator.SetDistance(Context.Device().Viewport().PixelSize());
			generator.SetClosed(true);
			List<ColoredVertex> vertices = new List<ColoredVertex>();
			foreach (SegmentPath path in paths)
			{
				List<Point3D> outline = generator.BuildOffset(path, 2.0);
				vertices.AddRange(CreateNodes(outline));
			}
			ColoredVertex[] pathVertices = vertices.ToArray();
			// Unlike arrowBuffer, pathBuffer is released and recreated every time, because its
			// vertex count depends on the points and the offset.
			Context.ReleaseSegment(pathBuffer);
			pathBuffer = Context.CreateVertexSegment(pathVertices.Length, Context.Device().DynamicUsage(), false);
			Context.UploadData(pathBuffer, pathVertices);
		}

		protected override void OnChanged()
		{
			// Adorners are built only once, in the fixed order. The handles come first with no
			// tag, then one adorner per point tagged with its index, then one per segment midpoint
			// tagged -1; three points give 2 + 3 + 2 = 7 adorners.
			if (Annotations.Count == 0)
			{
				Annotations.Add(new ResizeAdorner(startHandle, Context));
				Annotations.Add(new ResizeAdorner(endHandle, Context));
				ResizeAdorner adorner = null;
				for (int i = 0; i < Points.Count; i++)
				{
					adorner = new ResizeAdorner(Points[i], Context);
					adorner.SetTag(i);
					Annotations.Add(adorner);
				}
				for (int i = 0; i < Points.Count - 1; i++)
				{
					adorner = new ResizeAdorner(PointMath.Midpoint(Points[i], Points[i + 1]), Context);
					adorner.SetTag(-1);
					Annotations.Add(adorner);
				}
				return;
			}
			// After the first build, only a zoom change refreshes the adorners.
			if (ScaleFactor != Context.Device().Viewport().Zoom())
			{
				ScaleFactor = Context.Device().Viewport().Zoom();
				foreach (ResizeAdorner adorner in Annotations)
				{
					adorner.Refresh();
				}
			}
		}

		protected override void ComputeBounds()
		{
			// The handles are added so the markers fall inside Bounds; the anchors are not added.
			// Because the list always holds at least the two handles, the starting min and max
			// values are always replaced.
			List<Point3D> list = new List<Point3D>(Points);
			list.Add(startHandle);
			list.Add(endHandle);
			double minX = double.MaxValue;
			double minY = double.MaxValue;
			double maxX = double.MinValue;
			double maxY = double.MinValue;
			foreach (Point3D current in list)
			{
				if (current.X < minX)
				{
					minX = current.X;
				}
				if (current.X > maxX)
				{
					maxX = current.X;
				}
				if (current.Y < minY)
				{
					minY = current.Y;
				}
				if (current.Y > maxY)
				{
					maxY = current.Y;
				}
			}
			Bounds = new Rect(minX, minY, maxX - minX, maxY - minY);
			// A zero-width or zero-height box is passed to Inflate with one viewport pixel per
			// axis.
			if (Bounds.Width == 0.0 || Bounds.Height == 0.0)
			{
				Bounds.Inflate(Context.Device().Viewport().PixelSize(), Context.Device().Viewport().PixelSize());
			}
			ClipRect = Rect.Empty;
			UpdateBounds();
		}

		public override void UpdateLayout()
		{
			base.UpdateLayout();
			// A zoom change alters the pixel-sized outline offset, so the buffers are rebuilt
			// first.
			if (ScaleFactor != Context.Device().Viewport().Zoom())
			{
				RefreshIfNeeded();
			}
			Context.SetTopology(pathBuffer, Context.Device().TriangleList());
			// These ranges follow BuildArrows' layout: line primitives from vertex 0 for the two
			// handle lines, and triangle primitives from vertex 4 for the two heads.
			Context.SetOffsetRange(arrowBuffer, Context.Device().LineList(), 0, 2);
			Context.SetOffsetRange(arrowBuffer, Context.Device().TriangleList(), 4, 2);
		}

		public override bool HitTest(Point3D point)
		{
			if (Points.Count <= 0)
			{
				return false;
			}
			if (PointMath.Distance(startHandle, point) < Shape2.DefaultMargin)
			{
				return true;
			}
			if (PointMath.Distance(endHandle, point) < Shape2.DefaultMargin)
			{
				return true;
			}
			// A point lies near segment AB when AP + PB barely exceeds AB. With A (0,0), B (10,0)
			// and P (5,0.1), AP + PB is about 10.002, a difference of 0.002 that is checked
			// against a tenth of DefaultMargin.
			if (Math.Abs(PointMath.Distance(startHandle, startAnchor) - (PointMath.Distance(point, startHandle) + PointMath.Distance(point, startAnchor))) < Shape2.DefaultMargin / 10.0)
			{
				return true;
			}
			if (Math.Abs(PointMath.Distance(endHandle, endAnchor) - (PointMath.Distance(point, endHandle) + PointMath.Distance(point, endAnchor))) < Shape2.DefaultMargin / 10.0)
			{
				return true;
			}
			Point3D previous = Points.FirstPoint();
			if (PointMath.Distance(previous, point) < Shape2.DefaultMargin)
			{
				return true;
			}
			// Each point is tested for proximity, then the segment back to the previous point is
			// tested with the same sum check.
			for (int i = 1; i < Points.Count; i++)
			{
				Point3D current = Points[i];
				if (PointMath.Distance(current, point) < Shape2.DefaultMargin)
				{
					return true;
				}
				if (Math.Abs(PointMath.Distance(previous, current) - (PointMath.Distance(point, previous) + PointMath.Distance(point, current))) < Shape2.DefaultMargin / 10.0)
				{
					return true;
				}
				previous = current;
			}
			return false;
		}

		public override void OnDeactivated()
		{
			// Ending the drag makes the next handle drag restart dragPoint from the handle's
			// current position.
			dragging = false;
			base.OnDeactivated();
		}

		public override void SetPoint(int index, Point3D offset)
		{
			// The index is an adorner index, not a point index: 0 and 1 are the handles, and
			// higher values map to points through the adorner tag.
			if (index == 0)
			{
				if (!dragging)
				{
					dragging = true;
					dragPoint = PointMath.Copy(startHandle);
				}
				// The handle does not follow the pointer; it jumps to its mirror image across the
				// first segment's line only when dragPoint gets nearer that image. With the
				// segment on the x axis and the handle at (c/2, c), dragging down by 2c reaches
				// the mirror exactly, so the handle flips.
				dragPoint.X = dragPoint.X + offset.X;
				dragPoint.Y = dragPoint.Y + offset.Y;
				Point3D mirrored = new Line2(Points[0], Points[1]).Reflect(startHandle);
				if (PointMath.Distance(dragPoint, mirrored) < PointMath.Distance(dragPoint, startHandle))
				{
					startHandle = mirrored;
					Annotations[0].SetOrigin(mirrored);
					// The end handle flips across the last segment's line at the same moment, so
					// both markers switch sides together.
					endHandle = new Line2(Points[Points.Count - 1], Points[Points.Count - 2]).Reflect(endHandle);
					Annotations[1].SetOrigin(endHandle);
				}
			}
			else if (index == 1)
			{
				if (!dragging)
				{
					dragging = true;
					dragPoint = PointMath.Copy(endHandle);
				}
				dragPoint.X = dragPoint.X + offset.X;
				dragPoint.Y = dragPoint.Y + offset.Y;
				// Same as the start-handle branch, with the roles of the two ends swapped.
				Point3D mirrored = new Line2(Points[Points.Count - 1], Points[Points.Count - 2]).Reflect(endHandle);
				if (PointMath.Distance(dragPoint, mirrored) < PointMath.Distance(dragPoint, endHandle))
				{
					endHandle = mirrored;
					Annotations[1].SetOrigin(mirrored);
					startHandle = new Line2(Points[0], Points[1]).Reflect(startHandle);
					Annotations[0].SetOrigin(startHandle);
				}
			}
			else
			{
				int pointIndex = (int)Annotations[index].GetTag();
				// A tag of -1 marks a midpoint adorner; dragging it passes the offset to
				// base.Reset instead of moving a single point.
				if (pointIndex < 0)
				{
					base.Reset(offset, true);
				}
				else
				{
					Point3D moved = Annotations[index].Origin();
					moved.X = moved.X + offset.X;
					moved.Y = moved.Y + offset.Y;
					Annotations[index].SetOrigin(moved);
					// Point adorners start at index 2, so index - 2 is the point's position in
					// Points.
					int movedIndex = index - 2;
					if (movedIndex == 0 || movedIndex == 1)
					{
						Point3D first = Points.FirstPoint();
						Point3D along = PointMath.PointToward(first, Points[1], CurveScale);
						startAnchor = PointMath.Midpoint(first, along);
						Point3D left = PointMath.Polar(startAnchor, PointMath.Angle(first, along) + 90.0, CurveScale);
						Point3D right = PointMath.Polar(startAnchor, PointMath.Angle(first, along) - 90.0, CurveScale);
						// Of the two perpendicular positions, the one nearer the current handle is
						// kept, so the handle stays on its side of the segment.
						startHandle = (PointMath.Distance(left, startHandle) < PointMath.Distance(right, startHandle)) ? left : right;
						Annotations[0].SetOrigin(startHandle);
					}
					if (movedIndex == Points.Count - 1 || movedIndex == Points.Count - 2)
					{
						Point3D last = Points[Points.Count - 1];
						Point3D along = PointMath.PointToward(last, Points[Points.Count - 2], CurveScale);
						endAnchor = PointMath.Midpoint(last, along);
						Point3D left = PointMath.Polar(endAnchor, PointMath.Angle(along, last) + 90.0, CurveScale);
						Point3D right = PointMath.Polar(endAnchor, PointMath.Angle(along, last) - 90.0, CurveScale);
						endHandle = (PointMath.Distance(left, endHandle) < PointMath.Distance(right, endHandle)) ? left : right;
						Annotations[1].SetOrigin(endHandle);
					}
					Points[pointIndex] = moved;
					for (int i = 0; i < Annotations.Count; i++)
					{
						if (Annotations[i].GetTag() != null && (int)Annotations[i].GetTag() == -1)
						{
							// Decrementing i keeps the loop on the element that shifts into the
							// removed slot.
							Annotations.RemoveAt(i--);
						}
					}
					// Midpoint adorners are recreated for every segment so they match the moved
					// point.
					for (int i = 0; i < Points.Count - 1; i++)
					{
						ResizeAdorner adorner = new ResizeAdorner(PointMath.Midpoint(Points[i], Points[i + 1]), Context);
						adorner.SetTag(-1);
						Annotations.Add(adorner);
					}
				}
			}
			// RefreshIfNeeded runs before base.SetPoint, so the buffers already hold the updated
			// handles and points.
			RefreshIfNeeded();
			base.SetPoint(index, offset);
		}

		protected override void OnPointChanged(int index, Point3D point)
		{
			Points[index] = point;
			// Handle adorners have null tags and midpoint adorners have -1, so only this point's
			// adorner can match; the loop stops at the first match.
			for (int i = 0; i < Annotations.Count; i++)
			{
				if (Annotations[i].GetTag() != null && (int)Annotations[i].GetTag() == index)
				{
					Annotations[i].SetOrigin(point);
					break;
				}
			}
			RefreshIfNeeded();
			base.OnPointChanged(index, point);
		}

		public override List<Point3D> GetPoints(int index)
		{
			// Adorners are created on demand so the lookups below have entries.
			if (Annotations.Count == 0)
			{
				OnChanged();
			}
			List<Point3D> list = new List<Point3D>();
			// The handle adorners yield an empty list.
			if (index == 0 || index == 1)
			{
				return list;
			}
			int position = 0;
			foreach (ResizeAdorner adorner in Annotations)
			{
				if (index == -1)
				{
					list.Add(adorner.Origin());
				}
				else if ((int)Annotations[index].GetTag() != -1 && position != 0 && position != 1 && (int)Annotations[position].GetTag() != -1)
				{
					list.Add(adorner.Origin());
				}
				position++;
			}
			return list;
		}

		protected override bool CanAddPoint(Point3D offset)
		{
			// Shifts both handles and both anchors by offset, forces Z to zero and always returns
			// true; Points is not touched here.
			startHandle = new Point3D(startHandle.X + offset.X, startHandle.Y + offset.Y, 0.0);
			startAnchor = new Point3D(startAnchor.X + offset.X, startAnchor.Y + offset.Y, 0.0);
			endHandle = new Point3D(endHandle.X + offset.X, endHandle.Y + offset.Y, 0.0);
			endAnchor = new Point3D(endAnchor.X + offset.X, endAnchor.Y + offset.Y, 0.0);
			return true;
		}

		protected override void ReadExtra(BinaryReader reader, string key, DrillDocument document)
		{
			if (key != null)
			{
				// Each key selects the value that the reader supplies next; a key with no matching
				// branch reads nothing here.
				if (key == StringDecoder.DecodeString2(673209592))
				{
					ClickBinder2.ReadPoints(Points, reader);
				}
				else if (key == StringDecoder.ResolveString(1296866992))
				{
					startHandle = PointSerializer.ReadPoint(reader);
				}
				else if (key == StringDecoder.DecodeString4(877434106))
				{
					startAnchor = PointSerializer.ReadPoint(reader);
				}
				else if (key == StringDecoder.DecryptString(65597299))
				{
					endHandle = PointSerializer.ReadPoint(reader);
				}
				else if (key == StringDecoder.DecodeString5(1122166580))
				{
					endAnchor = PointSerializer.ReadPoint(reader);
				}
			}
			// Cleared for every key, null included, so loaded handles are kept rather than
			// recomputed by the next RefreshGeometry.
			placeHandles = false;
		}

		protected override void OnSave(BinaryWriter writer)
		{
			// Writes a leading string, then the points, then the four handle and anchor points,
			// each with its own label through PointSerializer.
			writer.Write(StringDecoder.ResolveString(1296866981));
			ClickBinder2.WritePoints(Points, writer);
			PointSerializer.WritePoint(writer, StringDecoder.DecodeString4(877434105), startHandle);
			PointSerializer.WritePoint(writer, StringDecoder.ResolveString(1296866999), startAnchor);
			PointSerializer.WritePoint(writer, StringDecoder.DecodeString2(673209595), endHandle);
			PointSerializer.WritePoint(writer, StringDecoder.Decode(1825513492), endAnchor);
		}

		protected override void DrawFallback(XGraphics graphics, double zoom, GraphicsUnit unit, double scale, Rect clip)
		{
			// The shape is skipped when its Bounds neither lie inside the clip nor intersect it.
			if (!clip.Contains(Bounds) && !clip.IntersectsWith(Bounds))
			{
				return;
			}
			XPen pen = new XPen(XColor.FromArgb(FillColor2.A, FillColor2.R, FillColor2.G, FillColor2.B), XUnit.FromMillimeter(0.7));
			// The BuildPaths centerlines are drawn with a 0.7 mm pen, not the pixel offsets
			// uploaded to pathBuffer.
			foreach (SegmentPath path in paths)
			{
				List<Point3D> points = path.GetPoints();
				if (points.Count <= 0)
				{
					continue;
				}
				XPoint[] outline = new XPoint[points.Count];
				int i = 0;
				foreach (Point3D point in points)
				{
					outline[i++] = ToPagePoint(point.X, point.Y, unit, scale);
				}
				// A path whose first and last points coincide is drawn as a polygon; any other
				// path is drawn as an open polyline.
				if (outline[0] == outline[outline.Length - 1])
				{
					graphics.DrawPolygon(pen, outline);
				}
				else
				{
					graphics.DrawLines(pen, outline);
				}
			}
			// The handle lines use half the marker pen width, 0.35 mm.
			pen = new XPen(XColor.FromArgb(FillColor2.A, FillColor2.R, FillColor2.G, FillColor2.B), XUnit.FromMillimeter(0.35));
			graphics.DrawLine(pen, ToPagePoint(startHandle, unit, scale), ToPagePoint(startAnchor, unit, scale));
			graphics.DrawLine(pen, ToPagePoint(endHandle, unit, scale), ToPagePoint(endAnchor, unit, scale));
			XBrush brush = new XSolidBrush(XColor.FromArgb(FillColor2.A, FillColor2.R, FillColor2.G, FillColor2.B));
			// The heads come from the arrowHeads cache, so they appear only after BuildArrows has
			// run.
			foreach (XPoint[] head in arrowHeads)
			{
				XPoint[] polygon = new XPoint[head.Length];
				for (int j = 0; j < polygon.Length; j++)
				{
					polygon[j] = ToPagePoint(head[j], unit, scale);
				}
				graphics.DrawPolygon(brush, polygon, XFillMode.Winding);
			}
		}

		protected override void DrawAnnotations(XGraphics graphics, double zoom, GraphicsUnit unit, double scale, Rect clip)
		{
			// Annotations get the same output as DrawFallback.
			DrawFallback(graphics, zoom, unit, scale, clip);
		}

		public override Shape2 Duplicate(Line2 mirror, bool inPlace)
		{
			if (inPlace)
			{
				// In place, every point, dragPoint and both handle and anchor pairs are reflected
				// across mirror.
				for (int i = 0; i < Points2().Count; i++)
				{
					Points2()[i] = mirror.Reflect(Points2()[i]);
				}
				dragPoint = mirror.Reflect(dragPoint);
				startHandle = mirror.Reflect(startHandle);
				startAnchor = mirror.Reflect(startAnchor);
				endHandle = mirror.Reflect(endHandle);
				endAnchor = mirror.Reflect(endAnchor);
				OnChanged(EventArgs.Empty);
				return this;
			}
			OnRendered();
			ArcArrowShape copy = (ArcArrowShape)Clone();
			// The copy's points are reset and refilled with reflected ones, and its handles and
			// anchors are set to reflections before Commit builds it.
			copy.Reset();
			foreach (Point3D current in Points2())
			{
				copy.AddPoint(mirror.Reflect(current));
			}
			copy.dragPoint = mirror.Reflect(dragPoint);
			copy.startHandle = mirror.Reflect(startHandle);
			copy.startAnchor = mirror.Reflect(startAnchor);
			copy.endHandle = mirror.Reflect(endHandle);
			copy.endAnchor = mirror.Reflect(endAnchor);
			// With fewer than two points, Commit returns false and leaves the copy unbuilt.
			copy.Commit();
			OnChanged(EventArgs.Empty);
			return copy;
		}
	}
}
