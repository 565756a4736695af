/*
 * Models a polyline route as a drawing item: its points become a vertex mesh, and a short
 * perpendicular mark with an arrowhead sits near each end. Pick outlines are built around the two
 * ends and each interior vertex, and the route can also be edited through handles, mirrored,
 * saved, loaded and drawn to PDF. Refresh builds the point mesh, stores the total length in
 * rotation and, while autoMarks is set, places the end marks. UpdateLayout then rebuilds the mark
 * and outline meshes, and Refresh2 writes their index ranges. The four mark points are shared by
 * the meshes, hit testing, handles, saving and PDF output, while arrowHeads is refilled on every
 * layout and read by RenderFallback. Handles are ordered as the start mark, the end mark, one
 * handle per point tagged with its index, then one midpoint handle per segment tagged -1.
 */
namespace Geometry
{
	using TORVITRO;
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Security;
	using System.Windows;
	using System.Windows.Media.Media3D;
	using PdfSharp.Drawing;

	public class PipeRoute : DrawingItem
	{
		/// <summary>
		/// Set to ten units in the static constructor; it is used both as the distance along the
		/// first or last segment where a mark's base lies and as the mark's length.
		/// </summary>
		public static double bendRadius;
		/// <summary>
		/// One page-space triangle per arrowhead, cleared and refilled by BuildDimensionMarks and
		/// drawn by RenderFallback.
		/// </summary>
		List<XPoint[]> arrowHeads;
		Point3D startMark;
		Point3D startBase;
		/// <summary>
		/// Collects the raw mouse deltas of a mark drag, so the flip test compares the cursor's
		/// running position and not the mark, which may already have jumped sides.
		/// </summary>
		Point3D dragPoint;
		Point3D endMark;
		Point3D endBase;
		/// <summary>
		/// While true, Refresh recomputes the marks from the geometry; copying and loading clear it
		/// so that stored marks are kept.
		/// </summary>
		bool autoMarks;
		List<Contour> outlines;
		/// <summary>
		/// Set on the first delta of a mark drag and cleared on deselection, so dragPoint is seeded
		/// only once per drag.
		/// </summary>
		bool dragging;
		/// <summary>
		/// A default handle means no mesh exists yet; BuildDimensionMarks tests IsEmpty to choose
		/// between creating and overwriting.
		/// </summary>
		ResourceHandle outlineMesh;
		ResourceHandle markMesh;

		public PipeRoute(string name, VertexBufferManager manager, bool initialize = true)
			: base(name, manager, initialize)
		{
			Index = manager.Context.NextItemIndex();
			Style = ElementKind.Route;
			// When Label matches the looked-up value, a generated label is substituted, built from
			// a localized string and the next ModelBase number.
			if (Label == StringDecoder.DecodeString3(1540053451)) Label = SplineShape.SelectString(Localizer.Creator.GetString(StringDecoder.DecodeString2(1906432708)), StringDecoder.DecodeString2(1906432659), ModelBase.NextNumber().ToString(), 990, 933);
			IsClosed = false;
			outlines = new List<Contour>();
			arrowHeads = new List<XPoint[]>();
			// A freshly drawn route gets its marks from its first Refresh.
			autoMarks = true;
		}

		protected override object CreateInstance(bool copy = true)
		{
			PipeRoute route = new PipeRoute(StringDecoder.DecodeString(540082149), Context, copy);
			autoMarks = false;

			// The clone receives this route's mark, base and drag points, so its marks match the
			// source.
			route.startMark = VectorMath.Copy(startMark);
			route.startBase = VectorMath.Copy(startBase);
			route.endMark = VectorMath.Copy(endMark);
			route.endBase = VectorMath.Copy(endBase);
			route.dragPoint = VectorMath.Copy(dragPoint);
			// AddRange adds references to the same XPoint arrays; the next BuildDimensionMarks on
			// either route clears its own list and builds new arrays.
			route.arrowHeads.AddRange(arrowHeads);
			IsDirty = true;
			return route;
		}

		protected override void CopyExtras(DrawingItem source)
		{
			if (source is PipeRoute)
			{
				PipeRoute route = (PipeRoute)source;
				// Cleared so that the next Refresh keeps the copied marks and does not recompute
				// them.
				autoMarks = false;
				startMark = VectorMath.Copy(route.startMark);
				startBase = VectorMath.Copy(route.startBase);
				this.endMark = VectorMath.Copy(route.endMark);
				this.endBase = VectorMath.Copy(route.endBase);
				this.dragPoint = VectorMath.Copy(route.dragPoint);
				arrowHeads.AddRange(route.arrowHeads);
				IsDirty = true;
			}
		}

		public override void Dispose()
		{
			// Both meshes owned by this route are released before the base class disposes its own
			// resources.
			Context.RemoveMesh(outlineMesh);
			Context.RemoveMesh(markMesh);
			base.Dispose();
		}

		public override VertexBufferManager Document
		{
			get
			{
				return base.Document;
			}
			set
			{
				// Meshes are released through the current Context before base.Document changes,
				// and the handles are reset so that BuildDimensionMarks creates fresh ones;
				// IsDirty makes UpdateLayout rebuild the point mesh through Refresh.
				Context.RemoveMesh(outlineMesh);
				Context.RemoveMesh(markMesh);
				outlineMesh = default(ResourceHandle);
				markMesh = default(ResourceHandle);
				IsDirty = true;
				base.Document = value;
				UpdateLayout();
			}
		}

		protected override DrawingItem CreateEmpty()
		{
			return new PipeRoute(StringDecoder.ResolveString(1017064632), Context, true);
		}

		public override bool Finish()
		{
			// At least two points are required, because ComputeEndMarks reads Points[1] and
			// Points[Count - 2]; with fewer points nothing is finished and false is returned.
			if (Points.Count > 1)
			{
				base.Finish();
				Refresh();
				return true;
			}
			return false;
		}

		public override bool TryUpdate(int index, object value)
		{
			// Reports success whatever the base call did.
			base.TryUpdate(index, value);
			return true;
		}

		public override object GetValue(int index)
		{
			return null;
		}

		public override string GetName(int index)
		{
			return StringDecoder.DecodeString3(1540053451);
		}

		public override int GetCount()
		{
			return 0;
		}

		/// <summary>
		/// The whole polyline is returned as one stroke.
		/// </summary>
		public override List<PointList> GetStrokes()
		{
			List<PointList> strokes = new List<PointList>();

			strokes.Add(Points.ToPointList());
			return strokes;
		}

		public override List<List<Edge>> GetStrokeGroups()
		{
			List<List<Edge>> groups;
			List<Edge> edges;

			groups = new List<List<Edge>>();
			edges = new List<Edge>();
			groups.Add(edges);
			// Yields Count - 1 edges in one group, so four points give three edges and a single
			// point gives an empty group.
			for (int i = 0; i < Points.Count - 1; i++)
			{
				edges.Add(new Edge(VectorMath.ToPoint(Points[i]), VectorMath.ToPoint(Points[i + 1])));
			}
			return groups;
		}

		protected override void Refresh()
		{
			int count;

			count = Points.Count;
			// Creates a new point mesh holding one vertex per point; UpdateLayout removes the old
			// Layers mesh before calling here when it rebuilds.
			Layers = Context.CreatePointMesh(count, Context.Context.GetVertexFormat(), false);
			Context.SetVertexData<ColoredVertex>(Layers, BuildVertices());
			// rotation holds the total polyline length: for (0,0), (3,4), (3,10) it is 5 + 6 = 11.
			rotation = 0;
			for (int i = 0; i < Points.Count - 1; i++)
			{
				rotation += VectorMath.Distance(Points[i], Points[i + 1]);
			}
			if (autoMarks)
			{
				ComputeEndMarks();
			}
			base.Refresh();
		}

		protected override void UpdateLayout()
		{
			if (HasMatrix)
			{
				if (IsDirty)
				{
					// Dirty geometry gets a new mesh, because the vertex count may have changed.
					Context.RemoveMesh(Layers);
					Refresh();
				}
				else
				{
					// A clean route overwrites its mesh in place; if that throws, the mesh is
					// recreated from scratch.
					try
					{
						Context.SetIndexData<ColoredVertex>(Layers, BuildVertices());
					}
					catch
					{
						Context.RemoveMesh(Layers);
						Refresh();
					}
				}
				rotation = 0;
				for (int i = 0; i < Points.Count - 1; i++)
				{
					rotation += VectorMath.Distance(Points[i], Points[i + 1]);
				}
				// BuildDimensionMarks refills arrowHeads, so PDF output reflects the last layout.
				BuildDimensionMarks();
				BuildOutlineMesh();
				// The recorded zoom is what Refresh2 and OnChildrenChanged compare against to
				// detect a view change.
				Zoom = Context.Context.GetView().GetZoom();
			}
			base.UpdateLayout();
		}

		ColoredVertex[] BuildVertices()
		{
			ColoredVertex[] vertices;

			// Bounds are recomputed and IsDirty is cleared on every vertex build, so building
			// vertices marks the geometry clean.
			ComputeBounds();
			IsDirty = false;
			int count = Points.Count;
			vertices = new ColoredVertex[count];
			for (int i = 0; i < Points.Count; i++)
			{
				vertices[i] = new ColoredVertex(Points[i], CurrentColor);
			}
			return vertices;
		}

		void BuildDimensionMarks()
		{
			List<ColoredVertex> list;
			ColoredVertex[] vertices;

			// Cleared first so that repeated layouts do not pile up triangles.
			arrowHeads.Clear();
			list = new List<ColoredVertex>();
			// Vertex order is start mark line (0-1), end mark line (2-3), start arrow (4-6), then
			// end arrow (7-9); Refresh2 addresses the mesh by these offsets.
			list.AddRange(CreatePair(startMark, startBase));
			list.AddRange(CreatePair(endMark, endBase));
			// The arrow tip sits on the base point on the route, and its head opens back toward
			// the mark.
			list.AddRange(CreateArrowHead(startBase, startMark));
			list.AddRange(CreateArrowHead(endBase, endMark));
			vertices = list.ToArray();
			if (markMesh.IsEmpty())
			{
				markMesh = Context.CreatePointMesh(vertices.Length, Context.Context.GetVertexFormat(), false);
				Context.SetVertexData<ColoredVertex>(markMesh, vertices);
			}
			else
			{
				Context.SetIndexData<ColoredVertex>(markMesh, vertices);
			}
		}

		/// <summary>
		/// Needs at least two points. Each mark's base is the midpoint of the first bendRadius of
		/// the end segment, and the mark stands bendRadius away at the segment angle plus 90
		/// degrees. The end side uses the angle from toward to endPoint, so both marks sit on the
		/// same side of the direction of travel. For example, with the first point at (0,0), the
		/// second at (100,0) and a bendRadius of 10, toward is (10,0) and the base is (5,0).
		/// </summary>
		void ComputeEndMarks()
		{
			Point3D endPoint;
			Point3D toward;

			endPoint = Points.FirstPoint();
			toward = VectorMath.PointTowards(endPoint, Points[1], bendRadius);
			startBase = VectorMath.Midpoint(endPoint, toward);
			startMark = VectorMath.Polar(startBase, VectorMath.Angle(endPoint, toward) + 90.0, bendRadius);
			endPoint = Points[Points.Count - 1];
			toward = VectorMath.PointTowards(endPoint, Points[Points.Count - 2], bendRadius);
			endBase = VectorMath.Midpoint(endPoint, toward);
			endMark = VectorMath.Polar(endBase, VectorMath.Angle(toward, endPoint) + 90.0, bendRadius);
		}

		protected virtual ColoredVertex[] CreatePair(Point3D from, Point3D to)
		{
			ColoredVertex[] vertices = new ColoredVertex[2];

			vertices[0] = new ColoredVertex(from, CurrentColor);
			vertices[1] = new ColoredVertex(to, CurrentColor);
			return vertices;
		}

		/// <summary>
		/// The head base lies three units back from the tip along the line toward from, and its
		/// corners lie 1.5 units to either side. With a unit of 1, tip (0,0) and from (10,0), the
		/// head base is (3,0) and the corners are 1.5 off the axis.
		/// </summary>
		ColoredVertex[] CreateArrowHead(Point3D tip, Point3D from)
		{
			ColoredVertex[] vertices;
			double length, angle;
			Point3D headBase;

			length = 3.0 * Tolerances.Unit;
			angle = VectorMath.Angle(tip, from);
			headBase = VectorMath.PointTowards(tip, from, length);

			// The PDF triangle uses a half-width of one unit, narrower than the 1.5 units used for
			// the mesh.
			arrowHeads.Add(new[] { ToXPoint(tip), ToXPoint(VectorMath.Polar(headBase, angle + 90.0, Tolerances.Unit)), ToXPoint(VectorMath.Polar(headBase, angle - 90.0, Tolerances.Unit)) });

			vertices = new ColoredVertex[3];
			vertices[0] = new ColoredVertex(tip, CurrentColor);
			vertices[1] = new ColoredVertex(VectorMath.Polar(headBase, angle + 90.0, 1.5 * Tolerances.Unit), CurrentColor);
			vertices[2] = new ColoredVertex(VectorMath.Polar(headBase, angle - 90.0, 1.5 * Tolerances.Unit), CurrentColor);
			return vertices;
		}

		/// <summary>
		/// Builds one contour per route end (a stub ten units long along the end segment) and one
		/// per interior vertex (two edges running 2.5 units along each adjacent segment). Four
		/// points therefore give 2 end contours plus 2 corner contours. Each contour is offset by
		/// the view's pick radius into a closed path before it becomes mesh vertices.
		/// </summary>
		void BuildOutlineMesh()
		{
			Contour contour;
			OffsetPathBuilder builder;
			List<ColoredVertex> vertices;
			ColoredVertex[] outlineVertices;

			outlines.Clear();
			if (Points.Count > 1)
			{
				contour = new Contour();
				outlines.Add(contour);
				contour.Add(new ArcEdge(Points[0], VectorMath.PointTowards(Points[0], Points[1], 10.0 * Tolerances.Unit), null));
				contour = new Contour();
				outlines.Add(contour);
				contour.Add(new ArcEdge(Points.LastPoint(), VectorMath.PointTowards(Points.LastPoint(), Points[Points.Count - 2], 10.0 * Tolerances.Unit), null));
			}
			if (Points.Count > 2)
			{
				for (int i = 1; i < Points.Count - 1; i++)
				{
					contour = new Contour();
					outlines.Add(contour);
					contour.Add(new ArcEdge(VectorMath.PointTowards(Points[i], Points[i - 1], 2.5 * Tolerances.Unit), Points[i], null));
					contour.Add(new ArcEdge(Points[i], VectorMath.PointTowards(Points[i], Points[i + 1], 2.5 * Tolerances.Unit), null));
				}
			}
			builder = new OffsetPathBuilder();
			builder.SetOffset(Context.Context.GetView().GetPickRadius());
			builder.SetClosed(true);
			vertices = new List<ColoredVertex>();
			foreach (Contour outline in outlines)
			{
				List<Point3D> path = builder.BuildOutline(outline, 2.0);
				vertices.AddRange(CreateControlPoints(path));
			}
			outlineVertices = vertices.ToArray();
			// The vertex count changes with the number of points, so the outline mesh is always
			// recreated instead of overwritten.
			Context.RemoveMesh(outlineMesh);
			outlineMesh = Context.CreatePointMesh(outlineVertices.Length, Context.Context.GetVertexFormat(), false);
			Context.SetVertexData<ColoredVertex>(outlineMesh, outlineVertices);
		}

		protected override void OnChildrenChanged()
		{
			RingMarker marker;

			// Handles are built only once, in the order the rest of the class indexes them: 0 and
			// 1 are the marks, then the point handles tagged with their point index, then the
			// segment midpoint handles tagged -1.
			if (Handles.Count == 0)
			{
				Handles.Add(new RingMarker(startMark, Context));
				Handles.Add(new RingMarker(endMark, Context));
				for (int i = 0; i < Points.Count; i++)
				{
					marker = new RingMarker(Points[i], Context);
					marker.Tag(i);
					Handles.Add(marker);
				}
				for (int i = 0; i < Points.Count - 1; i++)
				{
					marker = new RingMarker(VectorMath.Midpoint(Points[i], Points[i + 1]), Context);
					marker.Tag(-1);
					Handles.Add(marker);
				}
				return;
			}
			// Handles are updated only when the view zoom differs from the recorded value.
			if (Zoom != Context.Context.GetView().GetZoom())
			{
				Zoom = Context.Context.GetView().GetZoom();
				foreach (RingMarker handle in Handles)
				{
					handle.Update();
				}
			}
		}

		protected override void ComputeBounds()
		{
			List<Point3D> points;
			double minX, minY, maxX, maxY;

			// The marks are included because they stand off the polyline and must fall inside the
			// bounds.
			points = new List<Point3D>(Points);
			points.Add(startMark);
			points.Add(endMark);
			minX = double.MaxValue;
			minY = double.MaxValue;
			maxX = double.MinValue;
			maxY = double.MinValue;
			foreach (Point3D point in points)
			{
				if (point.X < minX) minX = point.X;
				if (point.X > maxX) maxX = point.X;
				if (point.Y < minY) minY = point.Y;
				if (point.Y > maxY) maxY = point.Y;
			}
			Bounds = new Rect(minX, minY, maxX - minX, maxY - minY);
			if (Bounds.Width == 0.0 || Bounds.Height == 0.0)
			{
				Bounds.Inflate(Context.Context.GetView().GetPickRadius(), Context.Context.GetView().GetPickRadius());
			}
			// Clears the cached bounds.
			CachedBounds = Rect.Empty;
			ComputeBounds3();
		}

		public override void Refresh2()
		{
			base.Refresh2();
			// The meshes were laid out at the recorded Zoom, so a changed view triggers a full
			// relayout before indices are written.
			if (Zoom != Context.Context.GetView().GetZoom())
			{
				UpdateLayout();
			}
			Context.SetIndexRange(outlineMesh, Context.Context.GetPrimaryStyle());
			Context.WriteIndexPair(markMesh, Context.Context.GetSecondaryStyle(), 0, 2);
			Context.WriteIndexPair(markMesh, Context.Context.GetPrimaryStyle(), 4, 2);
		}

		/// <summary>
		/// A point hits when it lies within BaseScale of a mark or a vertex, or on a mark line or
		/// segment. The on-segment test uses the triangle inequality: |PA| + |PB| is within
		/// BaseScale / 10 of |AB|. For A(0,0), B(10,0), P(5,0.1) the sum is about 10.002, a
		/// difference of 0.002. An empty route never hits.
		/// </summary>
		public override bool HitTest(Point3D point)
		{
			Point3D previous;
			Point3D current;

			if (Points.Count > 0)
			{
				if (VectorMath.Distance(startMark, point) < DrawingItem.BaseScale) return true;
				if (VectorMath.Distance(endMark, point) < DrawingItem.BaseScale) return true;
				if (Math.Abs(VectorMath.Distance(startMark, startBase) - (VectorMath.Distance(point, startMark) + VectorMath.Distance(point, startBase))) < DrawingItem.BaseScale / 10.0) return true;
				if (Math.Abs(VectorMath.Distance(endMark, endBase) - (VectorMath.Distance(point, endMark) + VectorMath.Distance(point, endBase))) < DrawingItem.BaseScale / 10.0) return true;
				previous = Points.FirstPoint();
				if (VectorMath.Distance(previous, point) < DrawingItem.BaseScale) return true;
				for (int i = 1; i < Points.Count; i++)
				{
					current = Points[i];
					if (VectorMath.Distance(current, point) < DrawingItem.BaseScale) return true;
					if (Math.Abs(VectorMath.Distance(previous, current) - (VectorMath.Distance(point, previous) + VectorMath.Distance(point, current))) < DrawingItem.BaseScale / 10.0) return true;
					previous = current;
				}
			}
			return false;
		}

		public override void OnDeselected()
		{
			dragging = false;
			base.OnDeselected();
		}

		public override void OnPointChanged(int index, Point3D delta)
		{
			// Dragging a mark handle does not move it freely. The mark flips to its mirror image
			// across the end segment's line once the accumulated drag point is nearer the mirror,
			// and the other end's mark is flipped too, so both stay on the same side.
			if (index == 0)
			{
				if (!dragging)
				{
					dragging = true;
					dragPoint = VectorMath.Copy(startMark);
				}
				dragPoint.X += delta.X;
				dragPoint.Y += delta.Y;
				Point3D mirrored = new Line2(Points[0], Points[1]).ReflectPoint(startMark);
				if (VectorMath.Distance(dragPoint, mirrored) < VectorMath.Distance(dragPoint, startMark))
				{
					startMark = mirrored;
					Handles[0].SetPosition(mirrored);
					endMark = new Line2(Points[Points.Count - 1], Points[Points.Count - 2]).ReflectPoint(endMark);
					Handles[1].SetPosition(endMark);
				}
			}
			else if (index == 1)
			{
				if (!dragging)
				{
					dragging = true;
					dragPoint = VectorMath.Copy(endMark);
				}
				dragPoint.X += delta.X;
				dragPoint.Y += delta.Y;
				Point3D mirrored = new Line2(Points[Points.Count - 1], Points[Points.Count - 2]).ReflectPoint(endMark);
				if (VectorMath.Distance(dragPoint, mirrored) < VectorMath.Distance(dragPoint, endMark))
				{
					endMark = mirrored;
					Handles[1].SetPosition(mirrored);
					startMark = new Line2(Points[0], Points[1]).ReflectPoint(startMark);
					Handles[0].SetPosition(startMark);
				}
			}
			else
			{
				// A midpoint handle (tag -1) translates the whole route.
				int pointIndex = (int)Handles[index].Tag();
				if (pointIndex < 0)
				{
					base.Translate3(delta, true);
				}
				else
				{
					Point3D position = Handles[index].GetPosition();
					position.X += delta.X;
					position.Y += delta.Y;
					Handles[index].SetPosition(position);
					// Handle index minus the two mark handles gives the point index; moving the
					// first or second point rebuilds the start mark, keeping whichever side lies
					// nearer the old mark.
					int changed = index - 2;
					if (changed == 0 || changed == 1)
					{
						Point3D first = Points.FirstPoint();
						Point3D toward = VectorMath.PointTowards(first, Points[1], bendRadius);
						startBase = VectorMath.Midpoint(first, toward);
						Point3D left = VectorMath.Polar(startBase, VectorMath.Angle(first, toward) + 90.0, bendRadius);
						Point3D right = VectorMath.Polar(startBase, VectorMath.Angle(first, toward) - 90.0, bendRadius);
						startMark = VectorMath.Distance(left, startMark) < VectorMath.Distance(right, startMark) ? left : right;
						Handles[0].SetPosition(startMark);
					}
					// Symmetrically, moving the last or second-to-last point rebuilds the end
					// mark.
					if (changed == Points.Count - 1 || changed == Points.Count - 2)
					{
						Point3D last = Points[Points.Count - 1];
						Point3D toward = VectorMath.PointTowards(last, Points[Points.Count - 2], bendRadius);
						endBase = VectorMath.Midpoint(last, toward);
						Point3D left = VectorMath.Polar(endBase, VectorMath.Angle(toward, last) + 90.0, bendRadius);
						Point3D right = VectorMath.Polar(endBase, VectorMath.Angle(toward, last) - 90.0, bendRadius);
						endMark = VectorMath.Distance(left, endMark) < VectorMath.Distance(right, endMark) ? left : right;
						Handles[1].SetPosition(endMark);
					}
					Points[pointIndex] = position;
					// Every midpoint handle is removed and recreated at the new segment midpoints;
					// i-- keeps the loop on the next element after RemoveAt.
					for (int i = 0; i < Handles.Count; i++)
					{
						if (Handles[i].Tag() != null && (int)Handles[i].Tag() == -1)
						{
							Handles.RemoveAt(i--);
						}
					}
					for (int i = 0; i < Points.Count - 1; i++)
					{
						RingMarker marker = new RingMarker(VectorMath.Midpoint(Points[i], Points[i + 1]), Context);
						marker.Tag(-1);
						Handles.Add(marker);
					}
				}
			}
			this.UpdateLayout();
			base.OnPointChanged(index, delta);
		}

		protected override void OnPointMoved(int index, Point3D point)
		{
			Points[index] = point;
			// Only the first handle whose tag equals the point index is moved.
			for (int i = 0; i < Handles.Count; i++)
			{
				if ((int)Handles[i].Tag() == index)
				{
					Handles[i].SetPosition(point);
					break;
				}
			}
			this.UpdateLayout();
			base.OnPointMoved(index, point);
		}

		public override List<Point3D> GetPoints(int index)
		{
			List<Point3D> result;
			int position;

			// Handles are built on demand, since the lookups below index into them.
			if (Handles.Count == 0)
			{
				OnChildrenChanged();
			}
			result = new List<Point3D>();
			// The mark handles have no companion points, so an empty list is returned for them;
			// for -1 every handle position is returned.
			if (index == 0 || index == 1)
			{
				return result;
			}
			position = 0;
			foreach (RingMarker handle in Handles)
			{
				if (index == -1)
				{
					if (position != index) result.Add(handle.GetPosition());
				}
				else if ((int)Handles[index].Tag() != -1 && position != 0 && position != 1 && (int)Handles[position].Tag() != -1)
				{
					result.Add(handle.GetPosition());
				}
				position++;
			}
			return result;
		}

		protected override bool CanAddPoint(Point3D offset)
		{
			// Shifts all four mark points by offset in X and Y, sets Z to zero, and always allows
			// the point.
			startMark = new Point3D(startMark.X + offset.X, startMark.Y + offset.Y, 0.0);
			startBase = new Point3D(startBase.X + offset.X, startBase.Y + offset.Y, 0.0);
			endMark = new Point3D(endMark.X + offset.X, endMark.Y + offset.Y, 0.0);
			endBase = new Point3D(endBase.X + offset.X, endBase.Y + offset.Y, 0.0);
			return true;
		}

		protected override void OnLoadProperty(BinaryReader reader, string name, DrawingDocument document)
		{
			// Properties are matched by name, and unknown names are ignored.
			if (name != null)
			{
				if (name == StringDecoder.DecodeString3(1540053391))
				{
					PathMath.ReadPoints(Points, reader);
				}
				else if (name == StringDecoder.Decrypt(957506155))
				{
					startMark = BinaryHelper.ReadPoint(reader);
				}
				else if (name == StringDecoder.ResolveString(1017064691))
				{
					startBase = BinaryHelper.ReadPoint(reader);
				}
				else if (name == StringDecoder.DecodeString5(1434660399))
				{
					endMark = BinaryHelper.ReadPoint(reader);
				}
				else if (name == StringDecoder.DecodeString6(224054164))
				{
					endBase = BinaryHelper.ReadPoint(reader);
				}
			}
			// Cleared for every property read, so loaded marks survive the next Refresh.
			autoMarks = false;
		}

		protected override void OnSave(BinaryWriter writer)
		{
			// Writes the label, the points and then the four named mark points; dragPoint is not
			// saved.
			RouteGenerator.WriteLabel(writer, StringDecoder.Decrypt(957506164), 575, 563);
			PathMath.WritePoints(Points, writer);
			BinaryHelper.WritePoint(writer, StringDecoder.ResolveString(1017064690), startMark);
			BinaryHelper.WritePoint(writer, StringDecoder.Decrypt(957506154), startBase);
			BinaryHelper.WritePoint(writer, StringDecoder.DecodeString3(1540053384), endMark);
			BinaryHelper.WritePoint(writer, StringDecoder.DecryptString(1890623686), endBase);
		}

		protected override void RenderFallback(XGraphics graphics, double zoom, GraphicsUnit unit, double scale, Rect clip)
		{
			XPen pen;
			XSolidBrush brush;

			// Nothing is drawn unless the clip rectangle meets the bounds.
			if (clip.IntersectsWith(Bounds))
			{
				pen = new XPen(XColor.FromArgb(StrokeColor.A, StrokeColor.R, StrokeColor.G, StrokeColor.B), XUnit.FromMillimeter(0.7));
				// Draws the raw outline contours, not the offset pick paths; a contour whose first
				// and last page points coincide is drawn as a polygon, and any other as an open
				// line.
				foreach (Contour outline in outlines)
				{
					List<Point3D> points = outline.ToPoints();
					if (points.Count <= 0)
					{
						continue;
					}
					XPoint[] pagePoints = new XPoint[points.Count];
					int count = 0;
					foreach (Point3D point in points)
					{
						pagePoints[count++] = ToPageCoords(point.X, point.Y, unit, scale);
					}
					if (pagePoints[0] == pagePoints[pagePoints.Length - 1])
					{
						graphics.DrawPolygon(pen, pagePoints);
					}
					else
					{
						graphics.DrawLines(pen, pagePoints);
					}
				}
				// Mark lines use half the outline pen width, and arrowheads are filled with
				// winding fill.
				pen = new XPen(XColor.FromArgb(StrokeColor.A, StrokeColor.R, StrokeColor.G, StrokeColor.B), XUnit.FromMillimeter(0.35));
				graphics.DrawLine(pen, ToPagePoint(startMark, unit, scale), ToPagePoint(startBase, unit, scale));
				graphics.DrawLine(pen, ToPagePoint(endMark, unit, scale), ToPagePoint(endBase, unit, scale));
				brush = new XSolidBrush(XColor.FromArgb(StrokeColor.A, StrokeColor.R, StrokeColor.G, StrokeColor.B));
				foreach (XPoint[] arrowHead in arrowHeads)
				{
					XPoint[] pagePoints = new XPoint[arrowHead.Length];
					for (int i = 0; i < pagePoints.Length; i++)
					{
						pagePoints[i] = ToPageOffset(arrowHead[i], unit, scale);
					}
					graphics.DrawPolygon(brush, pagePoints, XFillMode.Winding);
				}
			}
		}

		protected override void RenderDecorations(XGraphics graphics, double zoom, GraphicsUnit unit, double scale, Rect clip)
		{
			// Decorations reuse the fallback drawing unchanged.
			RenderFallback(graphics, zoom, unit, scale, clip);
		}

		public override DrawingItem Transformed(Line2 line, bool inPlace)
		{
			PipeRoute copy;

			// Mirrors across line: in place, every point and mark is reflected and this route is
			// returned.
			if (inPlace)
			{
				for (int i = 0; i < Points.Count; i++)
				{
					Points[i] = line.ReflectPoint(Points[i]);
				}
				dragPoint = line.ReflectPoint(dragPoint);
				startMark = line.ReflectPoint(startMark);
				startBase = line.ReflectPoint(startBase);
				endMark = line.ReflectPoint(endMark);
				endBase = line.ReflectPoint(endBase);
				OnChanged(EventArgs.Empty);
				return this;
			}
			OnInvalidated();
			// Otherwise the route is cloned and reset, the reflected points are added back, and
			// Finish rebuilds the copy, which needs at least two points.
			copy = (PipeRoute)Clone();
			copy.Reset();
			foreach (Point3D point in Points)
			{
				copy.AddPoint(line.ReflectPoint(point));
			}
			copy.dragPoint = line.ReflectPoint(this.dragPoint);
			copy.startMark = line.ReflectPoint(startMark);
			copy.startBase = line.ReflectPoint(startBase);
			copy.endMark = line.ReflectPoint(this.endMark);
			copy.endBase = line.ReflectPoint(this.endBase);
			copy.Finish();
			this.OnChanged(EventArgs.Empty);
			return copy;
		}

		[SecuritySafeCritical]
		static PipeRoute()
		{
			// Sets up StringDecoder before the instance code that uses it, and fixes bendRadius at
			// ten units.
			StringDecoder.Initialize();
			bendRadius = 10.0 * Tolerances.Unit;
		}
	}
}
