/*
 * Draws a direction arrow at an anchor point on a route of arc and straight segments, with a
 * translucent box around the arrow. The anchor is points[0]; CommitPoint, Activate and
 * OnPointerMoved move it and call RaiseChanged, which rebuilds three meshes (arrow outline in
 * resources, arrow fill in arrowMesh, label box in labelMesh), while Refresh re-uploads into the
 * meshes already allocated. Building runs in a fixed order: BuildLineVertices recomputes
 * arrowPoints via CalculateArrow, BuildArrowVertices reuses them, OnInvalidated derives bounds and
 * labelBounds from them, and only then does BuildLabelVertices read labelBounds. OnBoundsChanged
 * issues the draw calls and rebuilds when the viewport scale has changed since the last build.
 */
using System;

namespace Geometry
{
	public partial class RouteOverlay : ChartElement
	{
		/// <summary>
		/// Closed arrow triangle filled by CalculateArrow: tip, two base corners, tip again; shared
		/// by all three vertex builders.
		/// </summary>
		Polyline3D arrowPoints;
		Polygon2 route;
		/// <summary>
		/// Set by CommitPoint and Activate; Refresh does nothing until it is true.
		/// </summary>
		bool isPlaced;
		/// <summary>
		/// Index of the route segment the anchor lies on, as found by the last CalculateArrow.
		/// </summary>
		int segmentIndex;
		BufferSlice arrowMesh;
		BufferSlice labelMesh;
		/// <summary>
		/// Arrow bounds grown by arrowSize on every side; used both for hit testing and for the
		/// drawn box.
		/// </summary>
		System.Windows.Rect labelBounds;
		/// <summary>
		/// Viewport scale at the last rebuild; OnBoundsChanged compares against it because
		/// arrowSize depends on the viewport unit size.
		/// </summary>
		double lastScale;
		double arrowSize;
		
		public bool GetColor()
		{
			return isPlaced;
		}
		
		public Polygon2 IsActive()
		{
			return route;
		}
		
		public Polygon2 Route
		{
			set { route = value; }
		}
		
		public int IsVisible()
		{
			return segmentIndex;
		}

		#region Functionality
		/// <summary>
		/// Returns the point the marker is anchored to
		/// </summary>
		public System.Windows.Media.Media3D.Point3D GetTag()
		{
			return points[0];
		}
		
		/// <summary>
		/// Returns true if an anchor exists and the route is closed or starts with a large arc
		/// </summary>
		public bool ValidateBounds()
		{
			// With no anchor or no route nothing can be drawn, so every builder and draw call is
			// skipped.
			if (route.Count == 0 || points.Count == 0)
			{
				return false;
			}
			if (!route.First().IsLargeArc)
			{
				// For a first segment that is not a large arc, the route must be closed, so the
				// first start point must equal the last end point exactly.
				return route.First().GetStartPoint() == route.Last().GetEndPoint();
			}
			return true;
		}
		#endregion
		
		public RouteOverlay(BufferManager manager) : base(manager)
		{
			this.arrowPoints = new Polyline3D();
			// Captures the current scale so the first OnBoundsChanged does not force a rebuild on
			// its own.
			isSuspended = true;
			lastScale = manager.Device2().Viewport().Scale();
		}
		
		public void CommitPoint(System.Windows.Media.Media3D.Point3D point)
		{
			// Appends the point, so the anchor read as points[0] is the first point ever
			// committed.
			AddPoint(point);
			RaiseChanged();
			isPlaced = true;
		}
		
		public void Activate()
		{
			if (points.Count > 0 && route.Count > 0)
			{
				// Kept so OnPointerMoved can pull the anchor back toward where it was.
				System.Windows.Media.Media3D.Point3D previous = points[0];
				if (points[0] != route.First().GetStartPoint())
				{
					// Jumps to the route start, or to the end of the first segment if the anchor
					// already sits at the start; OnPointerMoved then keeps this new spot unless
					// some route point is closer to the previous one.
					points[0] = route.First().GetStartPoint();
				}
				else
				{
					points[0] = route.First().GetEndPoint();
				}
				OnPointerMoved(previous);
			}
			else
			{
				RaiseChanged();
			}
			isPlaced = true;
		}
		
		public override void Dispose()
		{
			context.ReleaseMesh(arrowMesh);
			context.ReleaseMesh(labelMesh);
			base.Dispose();
		}

		#region Painting
		/// <summary>Creates primitives for drawing</summary>
		protected override void RaiseChanged()
		{
			ColoredVertex[] vertices;
			// Base runs first so it still happens when ValidateBounds fails and nothing is
			// rebuilt.
			base.RaiseChanged();
			if (!ValidateBounds())
			{
				return;
			}
			lastScale = context.Device2().Viewport().Scale();
			// All three meshes are released before any is allocated, so a mesh whose builder
			// yields one vertex or fewer is not reallocated here.
			context.ReleaseMesh(resources);
			context.ReleaseMesh(arrowMesh);
			context.ReleaseMesh(labelMesh);
			vertices = BuildLineVertices();
			if (vertices.Length > 1)
			{
				resources = context.AllocateMesh(vertices.Length, context.Device2().VertexFormat(), false);
				context.UploadData<ColoredVertex>(resources, vertices);
			}
			
			// Must follow BuildLineVertices, which is what fills arrowPoints.
			vertices = BuildArrowVertices();
			if (vertices.Length > 1)
			{
				arrowMesh = context.AllocateMesh(vertices.Length, context.Device2().VertexFormat(), false);
				context.UploadData<ColoredVertex>(arrowMesh, vertices);
			}
			
			// Computes labelBounds from arrowPoints; BuildLabelVertices below reads it, so this
			// call cannot move after it.
			OnInvalidated();
			vertices = BuildLabelVertices();
			if (vertices.Length > 1)
			{
				labelMesh = context.AllocateMesh(vertices.Length, context.Device2().VertexFormat(), false);
				context.UploadData<ColoredVertex>(labelMesh, vertices);
			}
		}
		
		/// <summary>Updates primitives</summary>
		public override void Refresh()
		{
			if (isPlaced)
			{
				if (ValidateBounds())
				{
					// Reuses the meshes from the last RaiseChanged and overwrites their data in
					// the same order of steps, without allocating.
					context.UploadIndexData<ColoredVertex>(resources, BuildLineVertices());
					context.UploadIndexData<ColoredVertex>(arrowMesh, BuildArrowVertices());
					OnInvalidated();
					context.UploadIndexData<ColoredVertex>(labelMesh, BuildLabelVertices());
					base.Refresh();
				}
			}
		}

		
		
		/// <summary>
		/// Calculates bounding box for text
		/// </summary>
		protected override void OnInvalidated()
		{
			// With no arrow points all extremes stay zero and the block at the end is skipped,
			// leaving bounds and labelBounds unchanged.
			double minX = 0, minY = 0, maxX = 0;
			if (this.arrowPoints.Count > 0)
			{
				minX = double.MaxValue;
				minY = double.MaxValue;
				maxX = double.MinValue;
			}
			double maxY = double.MinValue;
			foreach (System.Windows.Media.Media3D.Point3D point in this.arrowPoints)
			{
				if (point.X < minX)
				{
					minX = point.X;
				}
				if (point.Y < minY)
				{
					minY = point.Y;
				}
				if (point.X > maxX)
				{
					maxX = point.X;
				}
				if (point.Y > maxY)
				{
					maxY = point.Y;
				}
			}
			if (this.arrowPoints.Count > 0)
			{
				// Example: arrowSize 10 and an arrow spanning x 0..20, y -5..5 gives bounds
				// (0,-5,20,10) and labelBounds (-10,-15,40,30).
				bounds = new System.Windows.Rect(minX, minY, maxX - minX, maxY - minY);
				labelBounds = new System.Windows.Rect(bounds.Location, bounds.Size);
				labelBounds.Inflate(arrowSize, arrowSize);
			}
		}
		/// <summary>Returns array of graphic primitives for dimension lines</summary>
		private ColoredVertex[] BuildLineVertices()
		{
			// Cleared here because CalculateArrow can return early without clearing, which would
			// otherwise leave last build's points in place.
			this.arrowPoints.Clear();
			CalculateArrow();
			ColoredVertex[] vertices = new ColoredVertex[this.arrowPoints.Count];
			for (int index = 0; index < this.arrowPoints.Count; index++)
			{
				vertices[index] = new ColoredVertex(this.arrowPoints[index], color );
			}
			return vertices;
		}
		/// <summary>Returns array of graphic primitives for arrow</summary>
		private ColoredVertex[] BuildArrowVertices()
		{
			ColoredVertex[] vertices = new ColoredVertex[this.arrowPoints.Count];
			// Same colour as the outline but with alpha 0.2, so the fill is translucent.
			System.Windows.Media.Color fillColor = System.Windows.Media.Color.FromScRgb(0.2f, color.ScR, color.ScG, color.ScB);
			for (int index = 0; index < this.arrowPoints.Count; index++)
			{
				vertices[index] = new ColoredVertex(this.arrowPoints[index], fillColor);
			}
			return vertices;
		}
		/// <summary>Returns array of graphic primitives for text bounding boxes</summary>
		private ColoredVertex[] BuildLabelVertices()
		{
			// Vertices 0 to 3 are the box corners in strip order for the fill; 4 to 8 trace the
			// border and return to the top-left corner to close it.
			ColoredVertex[] vertices = new ColoredVertex[9];
			System.Windows.Media.Color fillColor = System.Windows.Media.Color.FromScRgb(0.2f, color.ScR, color.ScG, color.ScB);
			vertices[0] = new ColoredVertex(PointExtensions.ToPoint3D(labelBounds.TopLeft), fillColor);
			vertices[1] = new ColoredVertex(PointExtensions.ToPoint3D(labelBounds.TopRight), fillColor);
			vertices[2] = new ColoredVertex(PointExtensions.ToPoint3D(labelBounds.BottomLeft), fillColor);
			vertices[3] = new ColoredVertex(PointExtensions.ToPoint3D(labelBounds.BottomRight), fillColor);
			vertices[4] = new ColoredVertex(PointExtensions.ToPoint3D(labelBounds.TopLeft), color );
			vertices[5] = new ColoredVertex(PointExtensions.ToPoint3D(labelBounds.TopRight), color );
			vertices[6] = new ColoredVertex(PointExtensions.ToPoint3D(labelBounds.BottomRight), color );
			vertices[7] = new ColoredVertex(PointExtensions.ToPoint3D(labelBounds.BottomLeft), color );
			vertices[8] = new ColoredVertex(PointExtensions.ToPoint3D(labelBounds.TopLeft), color );
			return vertices;
		}
		
		/// <summary>Updates the drawing state before the marker is rendered</summary>
		protected override void OnBoundsChanged()
		{
			if (ValidateBounds())
			{
				// A zoom changes UnitSize and thus arrowSize, so the geometry is rebuilt at the
				// new scale.
				if (lastScale != context.Device2().Viewport().Scale())
				{
					RaiseChanged();
				}
				if (arrowPoints.Count > 1)
				{
					context.SetIndexData(arrowMesh, context.Device2().FillPrimitive());
					context.SetIndexData(resources, context.Device2().LinePrimitive());
				}
				// The box is drawn only after ContainsPoint has marked a hit or while the element
				// is enabled.
				if (isDirty || isEnabled)
				{
					// Fill uses vertices from 0 with count 2; the border uses vertices from 4 with
					// count 4, matching the layout of BuildLabelVertices.
					context.SetVertexRange(labelMesh, context.Device2().FillPrimitive(), 0, 2);
					context.SetVertexRange(labelMesh, context.Device2().LinePrimitive(), 4, 4);
				}
				ViewportBase viewport = context.Device2().Viewport();
				viewport.ToDevice(bounds.TopRight.X, bounds.TopRight.Y);
			}
		}
		#endregion

		/// <summary>Returns true if point belongs to text bounding box</summary>
		public override bool ContainsPoint(System.Windows.Media.Media3D.Point3D point)
		{
			if (ValidateBounds())
			{
				// The hit result is kept in isDirty, which decides in OnBoundsChanged whether the
				// box is drawn.
				isDirty = labelBounds.Contains(point.X, point.Y);
				return isDirty;
			}
			return false;
		}
		#region IRFile implementation
		public override Polyline3D CreatePoints()
		{
			if (route.Count > 0)
			{
				Polyline3D result = new Polyline3D(); foreach(ArcSegment segment in route)
				{
					// Only segments longer than the arrow size (10 viewport units) contribute
					// their midpoint and end point.
					if (segment.GetLength() > context.Device2().Viewport().UnitSize * 10)
					{
						result.Add(segment.GetMidpoint());
						result.Add(segment.GetEndPoint());
					}
				}
				if (route.Count > 1)
				{
					// On an open route of two or more segments the last end point is always added,
					// even when the last segment was too short.
					if (route.First().GetStartPoint() != route.Last().GetEndPoint())
					{
						result.Add(route.Last().GetEndPoint());
					}
				}
				return result;
			}
			return new Polyline3D();
		}
		
		/// <summary>Calculates basic parameters of dimension</summary>
		private void CalculateArrow()
		{
			System.Windows.Media.Media3D.Point3D anchor = points[0];
			// A lookup result of -1 falls back to the first segment; any other negative result
			// leaves arrowPoints untouched.
			segmentIndex = route.FindSegmentIndex(anchor);
			if (segmentIndex == -1)
			{
				segmentIndex = 0;
			}
			if (segmentIndex < 0)
			{
				return;
			}
			this.arrowPoints.Clear();
			double angle = 0.0;
			if (route[segmentIndex].IsArc)
			{
				// On an arc the direction is the tangent: bearing from centre to anchor plus 90,
				// flipped by 180 for counter-clockwise arcs. Example: bearing 300 clockwise gives
				// 390, wrapped to 30; counter-clockwise gives 570, wrapped to 210.
				angle = Point3DExtensions.Bearing(route[segmentIndex].GetCenterPoint(), anchor) + 90;
				if (!route[segmentIndex].Clockwise)
				{
					angle += 180;
				}
				if (angle > 360)
				{
					angle -= 360;
				}
			}
			else
			{
				// When the anchor is the segment start, the bearing from start to anchor has no
				// direction, so the bearing from anchor to end is used.
				if (route[segmentIndex].GetStartPoint() != anchor)
				{
					angle = Point3DExtensions.Bearing(route[segmentIndex].GetStartPoint(), anchor);
				}
				else
				{
					angle = Point3DExtensions.Bearing(anchor, route[segmentIndex].GetEndPoint());
				}
			}
			// Example: UnitSize 1 gives arrowSize 10, a tip 10 ahead of the anchor, a base 10
			// behind it and corners 5 to each side, so a triangle 20 long and 10 wide.
			arrowSize = context.Device2().Viewport().UnitSize * 10;
			System.Windows.Media.Media3D.Point3D arrowBase = Point3DExtensions.OffsetByPolar(anchor, angle, -arrowSize);
			this.arrowPoints.Add(Point3DExtensions.OffsetByPolar(anchor, angle, arrowSize));
			this.arrowPoints.Add(Point3DExtensions.OffsetByPolar(arrowBase, angle + 90, arrowSize / 2));
			this.arrowPoints.Add(Point3DExtensions.OffsetByPolar(arrowBase, angle - 90, arrowSize / 2));
			this.arrowPoints.Add(Point3DExtensions.OffsetByPolar(anchor, angle, arrowSize));
		}

		/// <summary>Uses mouse pointer location to set some significant dimension properties</summary>
		public override void OnPointerMoved(System.Windows.Media.Media3D.Point3D point)
		{
			if (route.Count > 0)
			{
				// The current anchor is the first candidate, so the anchor moves only when some
				// route point is strictly closer to the pointer.
				System.Windows.Media.Media3D.Point3D nearest = points.First();
				double nearestDistance = Point3DExtensions.Distance3D(nearest, point);
				for (int index = 0; index < route.Count; index++)
				{
					System.Windows.Media.Media3D.Point3D candidate = default(System.Windows.Media.Media3D.Point3D);
					bool found = false;
					if (route[index].IsLargeArc)
					{
						// A large arc is treated as its full circle: of the points where the line
						// from pointer to centre crosses it, the nearer is taken without checking
						// it lies on the arc.
						System.Windows.Media.Media3D.Point3D[] intersections = new SlopeLine(point, route[index].GetCenterPoint()).IntersectCircle(route[index].GetCenterPoint(), route[index].Radius);
						if (intersections.Length == 1)
						{
							candidate = intersections[0];
							found = true;
						}
						else if (intersections.Length == 2)
						{
							if (Point3DExtensions.Distance3D(intersections[0], point) < Point3DExtensions.Distance3D(intersections[1], point))
							{
								candidate = intersections[0];
							}
							else
							{
								candidate = intersections[1];
							}
							found = true;
						}
					}
					else if (route[index].IsArc)
					{
						// For an ordinary arc a crossing counts only if the segment contains it;
						// if both do, the nearer wins.
						System.Windows.Media.Media3D.Point3D[] intersections = new SlopeLine(point, route[index].GetCenterPoint()).IntersectCircle(route[index].GetCenterPoint(), route[index].Radius);
						if (intersections.Length == 1)
						{
							if (route[index].ContainsPoint(intersections[0]))
							{
								candidate = intersections[0];
								found = true;
							}
						}
						else if (intersections.Length == 2)
						{
							Polyline3D onArc = new Polyline3D();
							if (route[index].ContainsPoint(intersections[0]))
							{
								onArc.Add(intersections[0]);
							}
							if (route[index].ContainsPoint(intersections[1]))
							{
								onArc.Add(intersections[1]);
							}
							if (onArc.Count == 1)
							{
								candidate = onArc[0];
								found = true;
							}
							else if (onArc.Count == 2)
							{
								if (Point3DExtensions.Distance3D(onArc[0], point) < Point3DExtensions.Distance3D(onArc[1], point))
								{
									candidate = onArc[0];
								}
								else
								{
									candidate = onArc[1];
								}
								found = true;
							}
						}
					}
					else
					{
						// Straight segment: the pointer is projected onto the segment's line and
						// kept only if it falls within the segment. Example: pointer (5,3) on
						// (0,0)-(10,0) gives (5,0) at distance 3.
						candidate = new SlopeLine(route[index].GetStartPoint(), route[index].GetEndPoint()).ProjectPoint(point);
						found = route[index].ContainsPoint(candidate);
					}
					double distance = Point3DExtensions.Distance3D(candidate, point);
					// When found is false, candidate may be the default point, so the found test
					// must stay ahead of the distance test.
					if (found && distance < nearestDistance)
					{
						nearest = candidate;
						nearestDistance = distance;
					}
				}
				points[0] = nearest;
			}
			RaiseChanged();
		}
		
		/// <summary>Used to load object from backup file</summary>
		public void LoadState(System.IO.BinaryReader reader)
		{
			// Goes through CommitPoint, so loading also rebuilds the meshes and marks the element
			// placed.
			CommitPoint(BinaryExtensions.ReadPoint3D(reader));
		}
		/// <summary>Used to save object to backup file</summary>
		public void SaveState(System.IO.BinaryWriter writer)
		{
			// Only the anchor is written, matching the single point LoadState reads back.
			BinaryExtensions.WritePoint3D(writer, points[0]);
		}
		#endregion
	}
}
