/*
 * Places a marker point on a closed contour and draws a lead-in path onto the contour and a
 * lead-out path off it, as straight segments or half-circle arcs, plus an X-shaped marker and a
 * translucent selection box. OnClick snaps the marker to the contour. FindStart and FindEnd then
 * step half the overlap backward and forward along the contour to get the attach points and
 * tangent directions. BuildLineLeads or BuildArcLeads offsets each lead perpendicular to that
 * tangent by the lead length, on the inner or outer side. Invalidate creates fresh meshes and
 * Update refills existing ones; both build the lead-in first, since that step fills both lead
 * point lists, and run OnRefresh before the box, which uses its bounds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// The first entry of the base point list, points[0], is the marker position on the contour.
	/// Most build methods index it directly, so Initialize or Load must have added it first.
	/// </summary>
	public class LeadMarker : ViewElement
	{
		/// <summary>
		/// Together with inner, picks which perpendicular side a lead leaves from: when the two
		/// differ the offset angle is the tangent minus 90, otherwise the tangent plus 90.
		/// </summary>
		private bool clockwise;
		private bool straightLeads;
		/// <summary>
		/// Distance from a contour attach point to the free end of its lead, which is also the
		/// diameter of an arc lead; OnAttached draws nothing unless it is positive.
		/// </summary>
		private double leadLength;
		/// <summary>
		/// Length of contour covered twice: the lead-in attaches half of it before the marker point
		/// and the lead-out half of it after. At zero or below, the lead-out starts where the
		/// lead-in ends.
		/// </summary>
		private double overlap;
		private PointList leadInPoints;
		private PointList leadOutPoints;
		private Contour contour;
		private bool built;
		/// <summary>
		/// True when leads must lie inside the contour; ContainsPoint checks the chosen side and
		/// flips it if wrong. Load also copies it into contour.IsClosed.
		/// </summary>
		private bool inner;
		/// <summary>
		/// Contour edge indices returned by FindStart and FindEnd for the lead-in and lead-out
		/// attach points.
		/// </summary>
		private int startIndex;
		private int endIndex;
		private Point3D startPoint;
		private Point3D endPoint;
		/// <summary>
		/// Tangent direction at startPoint and endPoint, in degrees as the ±90 offsets applied to
		/// it show; each lead leaves at this angle turned another 90.
		/// </summary>
		private double startAngle;
		private double endAngle;
		/// <summary>
		/// Lead-in and lead-out as edges, a line or the half-circle arc, exposed through
		/// StartSegment and EndSegment.
		/// </summary>
		private ArcEdge startSegment;
		private ArcEdge endSegment;
		/// <summary>
		/// Mesh handles for the X marker, the lead-out path and the selection box; the lead-in path
		/// uses the base renderer handle.
		/// </summary>
		private ResourceHandle markerMesh;
		private ResourceHandle leadOutMesh;
		private ResourceHandle boxMesh;
		private CachedArcs arcs;
		/// <summary>
		/// bounds grown by overlap on every side; HitTest and BuildBox both use it.
		/// </summary>
		private System.Windows.Rect selectionBounds;

		public bool IsBuilt()
		{
			return this.built;
		}

		public Contour Segments()
		{
			return contour;
		}

		public void SetContour(Contour value)
		{
			contour = value;
		}

		public ArcEdge StartSegment()
		{
			return startSegment;
		}

		public ArcEdge EndSegment()
		{
			return endSegment;
		}

		public int StartIndex()
		{
			return startIndex;
		}

		public int EndIndex()
		{
			return endIndex;
		}

		/// <summary>
		/// A contour counts as closed when its first edge is a large arc or its ends meet exactly;
		/// leads are built, drawn and hit-tested only in that case.
		/// </summary>
		public bool IsClosedLoop()
		{
			return contour.Count > 0 && (contour.GetFirst().IsLargeArc ||
				contour.GetFirst().StartPoint() == contour.GetLast().EndPoint());
		}

		public void SetTag(object value)
		{
			this.Tag(value);
		}

		/// <summary>
		/// No meshes are made here; the first Invalidate on a closed contour creates them.
		/// </summary>
		public LeadMarker(VertexBufferManager manager)
			: base(manager)
		{
			this.leadInPoints = new PointList();
			this.leadOutPoints = new PointList();
			this.dirty = true;
			arcs = new CachedArcs(manager);
		}

		/// <summary>
		/// built is set only after Invalidate, so Update does nothing until this or SetSize has
		/// run.
		/// </summary>
		public void Initialize(Point3D point, double length, double overlap, bool inner, bool clockwise, bool straight)
		{
			this.AddPoint(point);
			this.leadLength = length;
			this.overlap = overlap;
			this.clockwise = clockwise;
			this.inner = inner;
			this.straightLeads = straight;
			this.Invalidate();
			this.built = true;
		}

		public void SetSize(double length, double overlap, bool inner, bool clockwise, bool straight)
		{
			this.leadLength = length;
			this.overlap = overlap;
			this.clockwise = clockwise;
			this.inner = inner;
			this.straightLeads = straight;
			if (this.points.Count > 0 &&
			    this.contour.Count > 0)
			{
				Point3D previous = this.points[0];
				// The marker is moved to the first edge's start, or to its end if it already sits
				// at the start, so it differs from the old spot. OnClick then re-snaps it to the
				// contour point nearest the old spot, which also rebuilds the meshes.
				this.points[0] = (this.points[0] != this.contour.GetFirst().StartPoint()) ? this.contour.GetFirst().StartPoint() : this.contour.GetFirst().EndPoint();
				this.OnClick(previous);
			}
			else
			{
				this.Invalidate();
			}
			this.built = true;
		}

		public override void Dispose()
		{
			// Releases the three meshes and the arc cache held here before calling the base
			// Dispose.
			this.owner.RemoveMesh(this.markerMesh);
			this.owner.RemoveMesh(this.leadOutMesh);
			this.owner.RemoveMesh(this.boxMesh);
			this.arcs.Dispose();
			base.Dispose();
		}

		protected override void Invalidate()
		{
			base.Invalidate();
			// Nothing is rebuilt for an open contour, so the old meshes stay as they were.
			if (this.IsClosedLoop())
			{
				// Every mesh is dropped and recreated at the new vertex count, since arc leads can
				// yield a different number of points on each rebuild.
				this.owner.RemoveMesh(this.renderer);
				this.owner.RemoveMesh(this.markerMesh);
				this.owner.RemoveMesh(this.leadOutMesh);
				this.owner.RemoveMesh(this.boxMesh);
				this.arcs.Dispose();
				// BuildLeadIn must run first: it clears and fills both lead point lists and
				// recreates arcs, and BuildLeadOut only copies the lead-out list left behind. The
				// last CreatePointMesh argument is true for arc leads.
				ColoredVertex[] vertices = this.BuildLeadIn();
				this.renderer = this.owner.CreatePointMesh(vertices.Length, this.owner.Context.VertexFormat, !this.straightLeads);
				this.owner.SetVertexData(this.renderer, vertices);
				vertices = this.BuildMarker();
				this.markerMesh = this.owner.CreatePointMesh(vertices.Length, this.owner.Context.VertexFormat, false);
				this.owner.SetVertexData(this.markerMesh, vertices);
				vertices = this.BuildLeadOut();
				this.leadOutMesh = this.owner.CreatePointMesh(vertices.Length, this.owner.Context.VertexFormat, !this.straightLeads);
				this.owner.SetVertexData(this.leadOutMesh, vertices);
				// OnRefresh recomputes the selection rectangle from the new lead points, and
				// BuildBox reads that rectangle, so the call must come between them.
				this.OnRefresh();
				vertices = this.BuildBox();
				this.boxMesh = this.owner.CreatePointMesh(vertices.Length, this.owner.Context.VertexFormat, false);
				this.owner.SetVertexData(this.boxMesh, vertices);
			}
		}

		public override void Update()
		{
			// Refreshes the existing meshes in place, in the same build order as Invalidate;
			// nothing happens before built is set or on an open contour.
			if (this.built)
			{
				if (this.IsClosedLoop())
				{
					this.arcs.Dispose();
					this.owner.SetIndexData(this.renderer, this.BuildLeadIn());
					this.owner.SetIndexData(this.leadOutMesh, this.BuildLeadOut());
					this.owner.SetIndexData(this.markerMesh, this.BuildMarker());
					this.OnRefresh();
					this.owner.SetIndexData(this.boxMesh, this.BuildBox());
					base.Update();
				}
			}
		}

		/// <summary>
		/// Takes the X and Y bounding box of all lead-in and lead-out points and ignores Z. With no
		/// lead-in points, the previous bounds are kept.
		/// </summary>
		protected override void OnRefresh()
		{
			if (this.leadInPoints.Count > 0)
			{
				double minX = double.MaxValue;
				double minY = double.MaxValue;
				double maxX = double.MinValue;
				double maxY = double.MinValue;
				foreach (Point3D point in this.leadInPoints)
				{
					if (point.X < minX)
					{
						minX = point.X;
					}
					if (point.X > maxX)
					{
						maxX = point.X;
					}
					if (point.Y < minY)
					{
						minY = point.Y;
					}
					if (point.Y > maxY)
					{
						maxY = point.Y;
					}
				}
				foreach (Point3D point in this.leadOutPoints)
				{
					if (point.X < minX)
					{
						minX = point.X;
					}
					if (point.X > maxX)
					{
						maxX = point.X;
					}
					if (point.Y < minY)
					{
						minY = point.Y;
					}
					if (point.Y > maxY)
					{
						maxY = point.Y;
					}
				}
				this.bounds = new System.Windows.Rect(minX, minY, maxX - minX, maxY - minY);
				// A zero-width box takes half its height as width, centred on the old X: points
				// (0,0) and (0,4) give width 2, from X -1 to 1. Zero height is widened the same
				// way from the width. If both are zero, the box stays a point.
				if (this.bounds.Width == 0.0)
				{
					this.bounds.Width = this.bounds.Height / 2.0;
					this.bounds.X -= this.bounds.Width / 2.0;
				}
				if (this.bounds.Height == 0.0)
				{
					this.bounds.Height = this.bounds.Width / 2.0;
					this.bounds.Y -= this.bounds.Height / 2.0;
				}
				this.selectionBounds = new System.Windows.Rect(this.bounds.Location, this.bounds.Size);
				// Growing by overlap on each side makes the hit area larger than the drawn leads
				// all round; a point-sized box becomes a square of side twice the overlap.
				this.selectionBounds.Inflate(this.overlap, this.overlap);
			}
		}

		/// <summary>
		/// Fills leadInPoints and leadOutPoints through the straight or arc builder, then turns
		/// only the lead-in list into vertices in the current color.
		/// </summary>
		private ColoredVertex[] BuildLeadIn()
		{
			this.leadInPoints.Clear();
			this.leadOutPoints.Clear();
			if (this.straightLeads)
			{
				this.BuildLineLeads();
			}
			else
			{
				this.BuildArcLeads();
			}
			GC.Collect();
			ColoredVertex[] vertices = new ColoredVertex[this.leadInPoints.Count];
			int index = 0;
			while (index < this.leadInPoints.Count)
			{
				vertices[index] = new ColoredVertex(this.leadInPoints[index], this.color);
				index++;
			}
			return vertices;
		}

		/// <summary>
		/// Copies the lead-out points left by the last BuildLeadIn; called before it, this returns
		/// stale or empty data.
		/// </summary>
		private ColoredVertex[] BuildLeadOut()
		{
			ColoredVertex[] vertices = new ColoredVertex[this.leadOutPoints.Count];
			int index = 0;
			while (index < this.leadOutPoints.Count)
			{
				vertices[index] = new ColoredVertex(this.leadOutPoints[index], this.color);
				index++;
			}
			return vertices;
		}

		/// <summary>
		/// Four vertices forming the two diagonals of a square of side size, centred on the marker
		/// point; drawn as a line list they make an X. The size comes from
		/// PolygonShape.ComputeAngleOrMin of leadLength and overlap.
		/// </summary>
		private ColoredVertex[] BuildMarker()
		{
			double size = PolygonShape.ComputeAngleOrMin(this.leadLength, this.overlap, 580, 607);
			ColoredVertex[] vertices = new ColoredVertex[]
			{
				new ColoredVertex(new Point3D(this.points[0].X - size / 2.0, this.points[0].Y - size / 2.0, 0), this.color),
				new ColoredVertex(new Point3D(this.points[0].X + size / 2.0, this.points[0].Y + size / 2.0, 0), this.color),
				new ColoredVertex(new Point3D(this.points[0].X - size / 2.0, this.points[0].Y + size / 2.0, 0), this.color),
				new ColoredVertex(new Point3D(this.points[0].X + size / 2.0, this.points[0].Y - size / 2.0, 0), this.color)
			};
			return vertices;
		}

		/// <summary>
		/// Nine vertices. The first four, ordered top-left, top-right, bottom-left, bottom-right,
		/// suit a triangle strip for a fill at 0.2 alpha. The last five trace the rectangle back to
		/// top-left for a closed outline in full color.
		/// </summary>
		private ColoredVertex[] BuildBox()
		{
			System.Windows.Media.Color fill = System.Windows.Media.Color.FromScRgb(0.2f, this.color.ScR, this.color.ScG, this.color.ScB);
			ColoredVertex[] vertices = new ColoredVertex[9];
			vertices[0] = new ColoredVertex(PointMath.ToPoint3D(this.selectionBounds.TopLeft), fill);
			vertices[1] = new ColoredVertex(PointMath.ToPoint3D(this.selectionBounds.TopRight), fill);
			vertices[2] = new ColoredVertex(PointMath.ToPoint3D(this.selectionBounds.BottomLeft), fill);
			vertices[3] = new ColoredVertex(PointMath.ToPoint3D(this.selectionBounds.BottomRight), fill);
			vertices[4] = new ColoredVertex(PointMath.ToPoint3D(this.selectionBounds.TopLeft), this.color);
			vertices[5] = new ColoredVertex(PointMath.ToPoint3D(this.selectionBounds.TopRight), this.color);
			vertices[6] = new ColoredVertex(PointMath.ToPoint3D(this.selectionBounds.BottomRight), this.color);
			vertices[7] = new ColoredVertex(PointMath.ToPoint3D(this.selectionBounds.BottomLeft), this.color);
			vertices[8] = new ColoredVertex(PointMath.ToPoint3D(this.selectionBounds.TopLeft), this.color);
			return vertices;
		}

		/// <summary>
		/// Binds index ranges for drawing. Lead paths become line strips only when they have at
		/// least two points, the marker is a line list, and the box shows only while selected or
		/// highlighted.
		/// </summary>
		protected override void OnAttached()
		{
			if (this.leadLength > 0.0)
			{
				if (this.IsClosedLoop())
				{
					if (this.leadInPoints.Count > 1)
					{
						this.owner.SetIndexRange(this.renderer, this.owner.Context.LineStrip);
					}
					if (this.leadOutPoints.Count > 1)
					{
						this.owner.SetIndexRange(this.leadOutMesh, this.owner.Context.LineStrip);
					}
					this.owner.SetIndexRange(this.markerMesh, this.owner.Context.GetLineList());
					this.arcs.CheckBounds();
					if (this.selected || this.highlighted)
					{
						// The fill starts at vertex 0 and the outline at vertex 4, matching the
						// layout from BuildBox.
						this.owner.WriteIndexPair(this.boxMesh, this.owner.Context.TriangleStrip, 0, 2);
						this.owner.WriteIndexPair(this.boxMesh, this.owner.Context.LineStrip, 4, 4);
					}
				}
			}
		}

		/// <summary>
		/// Hits are tested against the grown selection rectangle, not the lead paths. The test also
		/// sets selected, so a miss clears an earlier selection.
		/// </summary>
		public override bool HitTest(Point3D point)
		{
			if (!this.IsClosedLoop())
			{
				return false;
			}
			this.selected = this.selectionBounds.Contains(point.X, point.Y);
			return this.selected;
		}

		/// <summary>
		/// Returns a Bounds2 point and the end point for each long enough edge, plus the last end
		/// point again when the first start and last end differ.
		/// </summary>
		public override PointList Geometry()
		{
			PointList result = new PointList();
			if (this.contour.Count > 0)
			{
				foreach (ArcEdge edge in this.contour)
				{
					// Edges no longer than ten view units are skipped as too short to matter.
					if (edge.Length() > this.owner.Context.View().UnitScale * 10.0)
					{
						result.Add(edge.Bounds2());
						result.Add(edge.EndPoint());
					}
				}
				if (this.contour.Count > 1)
				{
					if (this.contour.GetFirst().StartPoint() != this.contour.GetLast().EndPoint())
					{
						result.Add(this.contour.GetLast().EndPoint());
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The lead-in is stored from startPoint out to a point leadLength away, perpendicular to
		/// the tangent there; the lead-out runs from endPoint to a matching point.
		/// </summary>
		private void BuildLineLeads()
		{
			Point3D point = this.points[0];
			this.startIndex = this.FindStart(point);
			this.endIndex = this.FindEnd(point);
			this.leadInPoints.Add(this.startPoint);
			double angle = 0.0;
			// When clockwise and inner differ, a tangent of 0 gives an offset at -90; otherwise
			// the offset is at 90.
			if (this.clockwise != this.inner)
			{
				angle = this.startAngle - 90.0;
			}
			else
			{
				angle = this.startAngle + 90.0;
			}
			Point3D lead = VectorMath.PolarPoint(this.startPoint, angle, this.leadLength);
			// An inner lead whose end falls outside the contour, or an outer one whose end falls
			// inside, is misplaced. The opposite side is used only if it passes the same test;
			// otherwise the first guess is kept.
			bool misplaced = false;
			if (this.inner)
			{
				misplaced = !this.contour.ContainsPoint(lead);
			}
			else
			{
				misplaced = this.contour.ContainsPoint(lead);
			}
			if (misplaced)
			{
				Point3D opposite = VectorMath.PolarPoint(this.startPoint, angle, -this.leadLength);
				bool accepted = false;
				if (this.inner)
				{
					accepted = this.contour.ContainsPoint(opposite);
				}
				else
				{
					accepted = !this.contour.ContainsPoint(opposite);
				}
				if (accepted)
				{
					lead = opposite;
				}
			}
			this.leadInPoints.Add(lead);
			this.startSegment = new ArcEdge(lead, this.startPoint, null);
			this.arcs = new CachedArcs(VectorMath.MidPoint(lead, this.startPoint), this.startPoint, this.color, this.owner);
			// With positive overlap, the lead-out gets its own far point off endPoint, chosen like
			// the lead-in's. Otherwise endPoint is reset to startPoint and the lead-out reuses the
			// lead-in's far point, tracing the same segment back.
			if (this.overlap > 0.0)
			{
				if (this.clockwise != this.inner)
				{
					angle = this.endAngle - 90.0;
				}
				else
				{
					angle = this.endAngle + 90.0;
				}
				lead = VectorMath.PolarPoint(this.endPoint, angle, this.leadLength);
				if (this.inner)
				{
					misplaced = !this.contour.ContainsPoint(lead);
				}
				else
				{
					misplaced = this.contour.ContainsPoint(lead);
				}
				if (misplaced)
				{
					Point3D opposite = VectorMath.PolarPoint(this.endPoint, angle, -this.leadLength);
					bool accepted = false;
					if (this.inner)
					{
						accepted = this.contour.ContainsPoint(opposite);
					}
					else
					{
						accepted = !this.contour.ContainsPoint(opposite);
					}
					if (accepted)
					{
						lead = opposite;
					}
				}
			}
			else
			{
				this.endPoint = this.startPoint;
			}
			this.leadOutPoints.Add(this.endPoint);
			this.leadOutPoints.Add(lead);
			this.endSegment = new ArcEdge(this.endPoint, lead, null);
		}

		private void BuildArcLeads()
		{
			Point3D point = this.points[0];
			this.startIndex = this.FindStart(point);
			this.endIndex = this.FindEnd(point);
			this.CreateArcLeads(this.startIndex, this.endIndex);
		}

		private void CreateArcLeads(int first, int last)
		{
			double angle = 0;
			if (this.clockwise != this.inner)
			{
				angle = this.startAngle - 90.0;
			}
			else
			{
				angle = this.startAngle + 90.0;
			}
			Point3D lead = VectorMath.PolarPoint(this.startPoint, angle, this.leadLength);
			bool misplaced = false;
			if (this.inner)
			{
				misplaced = !this.contour.ContainsPoint(lead);
			}
			else
			{
				misplaced = this.contour.ContainsPoint(lead);
			}
			if (misplaced)
			{
				Point3D opposite = VectorMath.PolarPoint(this.startPoint, angle, -this.leadLength);
				bool accepted = false;
				if (this.inner)
				{
					accepted = this.contour.ContainsPoint(opposite);
				}
				else
				{
					accepted = !this.contour.ContainsPoint(opposite);
				}
				if (accepted)
				{
					lead = opposite;
				}
			}
			// The centre is the midpoint of the far point and startPoint, so the lead-in is a half
			// circle of diameter leadLength; the sweep direction is set by inner == clockwise.
			Point3D center = VectorMath.MidPoint(lead, this.startPoint);
			List<double[]> arcPoints = Tolerances.ArcPoints(lead.X, lead.Y, 0, center.X, center.Y, this.startPoint.X, this.startPoint.Y, 0, (this.inner == this.clockwise), DrawingItem.DefaultScale);
			foreach (double[] coordinates in arcPoints)
			{
				this.leadInPoints.Add(new Point3D(coordinates[0], coordinates[1], 0.0));
			}
			this.startSegment = new ArcEdge(lead, center, this.startPoint, this.inner == this.clockwise, null);
			double radius = VectorMath.Distance(center, this.startPoint);
			// arcStart is the point on the lead-in circle a quarter turn from startPoint, and
			// arcEnd lies one radius from it along the tangent there; both feed the arc cache.
			Point3D arcStart = VectorMath.PolarPoint(center, VectorMath.Angle(center, this.startPoint) + ((this.clockwise == this.inner) ? -90 : 90), radius);
			Point3D arcEnd = VectorMath.PolarPoint(arcStart, VectorMath.Angle(center, arcStart) + ((this.clockwise == this.inner) ? 90 : -90), radius);
			this.arcs = new CachedArcs(arcStart, arcEnd, this.color, this.owner);
			if (this.overlap > 0.0)
			{
				if (this.clockwise != this.inner)
				{
					angle = this.endAngle - 90;
				}
				else
				{
					angle = this.endAngle + 90;
				}
				lead = VectorMath.PolarPoint(this.endPoint, angle, this.leadLength);
				if (this.inner)
				{
					misplaced = !this.contour.ContainsPoint(lead);
				}
				else
				{
					misplaced = this.contour.ContainsPoint(lead);
				}
				if (misplaced)
				{
					Point3D opposite = VectorMath.PolarPoint(this.endPoint, angle, -this.leadLength);
					bool accepted = false;
					if (this.inner)
					{
						accepted = this.contour.ContainsPoint(opposite);
					}
					else
					{
						accepted = !this.contour.ContainsPoint(opposite);
					}
					if (accepted)
					{
						lead = opposite;
					}
				}
				center = VectorMath.MidPoint(lead, this.endPoint);
			}
			else
			{
				// Here the centre and far point stay from the lead-in, so the lead-out arc joins
				// startPoint to the lead-in's far point on the same circle.
				this.endPoint = this.startPoint;
			}
			arcPoints = Tolerances.ArcPoints(this.endPoint.X, this.endPoint.Y, 0, center.X, center.Y, lead.X, lead.Y, 0, (this.inner == this.clockwise), DrawingItem.DefaultScale);
			foreach (double[] coordinates in arcPoints)
			{
				this.leadOutPoints.Add(new Point3D(coordinates[0], coordinates[1], 0.0));
			}
			this.endSegment = new ArcEdge(this.endPoint, center, lead, this.inner == this.clockwise, null);
		}

		/// <summary>
		/// Sets endPoint and endAngle half the overlap forward along the contour from point and
		/// returns the index of the edge it lands on. Returns 0, leaving both untouched, if no edge
		/// contains point.
		/// </summary>
		private int FindEnd(Point3D point)
		{
			double half = this.overlap / 2.0;
			for (int i = 0; i < this.contour.Count; i++)
			{
				if (!this.contour[i].ContainsPoint(point))
				{
					continue;
				}
				if (this.contour[i].IsLargeArc)
				{
					if (this.contour[i].Length() > half)
					{
						// On a large arc, parts[0] is cut at half. Its tangent uses the second
						// piece's centre when the cut gives two pieces.
						Contour parts = this.contour[i].SplitByLine(point);
						parts = parts[0].DivideByLength(half);
						this.endPoint = parts[0].EndPoint();
						if (parts.Count > 1)
						{
							this.endAngle = VectorMath.Angle(parts[1].Center(), this.endPoint) + ((parts[0].IsClockwise) ? 90 : -90);
						}
						else
						{
							this.endAngle = VectorMath.Angle(parts[0].Center(), this.endPoint) + ((parts[0].IsClockwise) ? 90 : -90);
						}
						return i;
					}
				}
				else
				{
					if (this.contour[i].Length() > half)
					{
						Contour parts = this.contour[i].SplitByLine(point);
						// The part after the split is cut at half, so endPoint lies half the
						// overlap past point.
						parts = parts.GetLast().DivideByLength(half);
						this.endPoint = parts[0].EndPoint();
						if (parts[0].IsArc)
						{
							this.endAngle = VectorMath.Angle(parts[0].Center(), this.endPoint) + ((parts[0].IsClockwise) ? 90 : -90);
						}
						else
						{
							// A line's tangent is the direction from the piece start to endPoint.
							this.endAngle = VectorMath.Angle(parts[0].StartPoint(), this.endPoint);
						}
						return i;
					}
				}
				// The edge is too short, so the part after point and the following whole edges,
				// wrapping from the last to the first, are summed until half is reached. With half
				// 5, a remainder of 2 and a next edge of 4, length is 6 and the cut falls 4 - 1 =
				// 3 along that edge.
				Contour pieces = this.contour[i].SplitByLine(point);
				double length = pieces.GetLast().Length();
				int j = i;
				while (true)
				{
					j++;
					if (j == this.contour.Count)
					{
						j = 0;
					}
					length += this.contour[j].Length();
					// The cut on edge j is taken back from its end by the distance walked past
					// half the overlap.
					if (length >= half)
					{
						pieces = this.contour[j].DivideByLength(this.contour[j].Length() - (length - half));
						this.endPoint = pieces[0].EndPoint();
						if (pieces[0].IsArc)
						{
							this.endAngle = VectorMath.Angle(pieces[0].Center(), this.endPoint) + ((pieces[0].IsClockwise) ? 90 : -90);
						}
						else
						{
							this.endAngle = VectorMath.Angle(pieces[0].StartPoint(), this.endPoint);
						}
						return j;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Mirrors FindEnd, scanning edges from the last one and walking backward. It sets
		/// startPoint and startAngle half the overlap before point and returns 0 if no edge
		/// contains point.
		/// </summary>
		private int FindStart(Point3D point)
		{
			double half = this.overlap / 2.0;
			for (int i = this.contour.Count - 1; i >= 0; i--)
			{
				if (!this.contour[i].ContainsPoint(point))
				{
					continue;
				}
				if (this.contour[i].IsLargeArc)
				{
					if (this.contour[i].Length() > half)
					{
						Contour parts = this.contour[i].SplitByLine(point);
						// The part before the split is cut at its length minus half, so startPoint
						// sits half the overlap before point.
						parts = parts[0].DivideByLength(parts[0].Length() - half);
						this.startPoint = parts[0].EndPoint();
						this.startAngle = VectorMath.Angle(parts[0].Center(), this.startPoint) + ((parts[0].IsClockwise) ? 90 : -90);
						return i;
					}
				}
				else
				{
					if (this.contour[i].Length() > half)
					{
						Contour parts = this.contour[i].SplitByLine(point);
						parts = parts[0].DivideByLength(parts[0].Length() - half);
						this.startPoint = parts[0].EndPoint();
						if (parts[0].IsArc)
						{
							this.startAngle = VectorMath.Angle(parts[0].Center(), this.startPoint) + ((parts[0].IsClockwise) ? 90 : -90);
						}
						else
						{
							this.startAngle = VectorMath.Angle(parts[0].StartPoint(), this.startPoint);
						}
						return i;
					}
				}
				// Walking backward, edge j is cut at length - half from its start. With half 5, 2
				// before point and a previous edge of 4, the cut is at 1, leaving 3 + 2 = 5 up to
				// the point.
				Contour pieces = this.contour[i].SplitByLine(point);
				double length = pieces[0].Length();
				int j = i;
				while (true)
				{
					j--;
					if (j == -1)
					{
						j = this.contour.Count - 1;
					}
					length += this.contour[j].Length();
					if (length >= half)
					{
						pieces = this.contour[j].DivideByLength(length - half);
						this.startPoint = pieces[0].EndPoint();
						if (pieces[0].IsArc)
						{
							this.startAngle = VectorMath.Angle(pieces[0].Center(), this.startPoint) + ((pieces[0].IsClockwise) ? 90 : -90);
						}
						else
						{
							this.startAngle = VectorMath.Angle(pieces[0].StartPoint(), this.startPoint);
						}
						return j;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Snaps the marker to the contour point nearest the click, then rebuilds. A candidate
		/// replaces the current marker only if it is strictly nearer to the click than the marker
		/// is.
		/// </summary>
		public override void OnClick(Point3D point)
		{
			if (this.contour.Count > 0)
			{
				Point3D best = this.points.GetFirst();
				double bestDistance = VectorMath.Distance(best, point);
				for (int i = 0; i < this.contour.Count; i++)
				{
					Point3D candidate = default(Point3D);
					bool found = false;
					if (this.contour[i].IsLargeArc)
					{
						// For a large arc, the line through the click and the centre meets the
						// circle at its nearest and farthest points, and the nearer hit is taken.
						Point3D[] hits = new Line2(point, this.contour[i].Center()).IntersectCircle(this.contour[i].Center(), this.contour[i].Radius);
						if (hits.Length == 1)
						{
							candidate = hits[0];
							found = true;
						}
						else if (hits.Length == 2)
						{
							if (VectorMath.Distance(hits[0], point) < VectorMath.Distance(hits[1], point))
							{
								candidate = hits[0];
							}
							else
							{
								candidate = hits[1];
							}
							found = true;
						}
					}
					else if (this.contour[i].IsArc)
					{
						// On an ordinary arc, the same hits count only if they lie on the arc
						// itself.
						Point3D[] hits = new Line2(point, this.contour[i].Center()).IntersectCircle(this.contour[i].Center(), this.contour[i].Radius);
						if (hits.Length == 1)
						{
							if (this.contour[i].ContainsPoint(hits[0]))
							{
								candidate = hits[0];
								found = true;
							}
						}
						else if (hits.Length == 2)
						{
							PointList onArc = new PointList();
							if (this.contour[i].ContainsPoint(hits[0]))
							{
								onArc.Add(hits[0]);
							}
							if (this.contour[i].ContainsPoint(hits[1]))
							{
								onArc.Add(hits[1]);
							}
							if (onArc.Count == 1)
							{
								candidate = onArc[0];
								found = true;
							}
							else if (onArc.Count == 2)
							{
								if (VectorMath.Distance(onArc[0], point) < VectorMath.Distance(onArc[1], point))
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
						// A line edge offers the foot of the perpendicular from the click,
						// accepted only if it falls within the edge.
						candidate = new Line2(this.contour[i].StartPoint(), this.contour[i].EndPoint()).ProjectPoint(point);
						found = this.contour[i].ContainsPoint(candidate);
					}
					double distance = VectorMath.Distance(candidate, point);
					if (found)
					{
						if (distance < bestDistance)
						{
							best = candidate;
							bestDistance = distance;
						}
					}
				}
				this.points[0] = best;
			}
			// Runs even with an empty contour, but it rebuilds only when the contour is closed.
			this.Invalidate();
		}

		/// <summary>
		/// Reads the settings in the order Save writes them, then the marker point. A set contour
		/// is reoriented to the stored direction before Initialize builds the leads.
		/// </summary>
		public void Load(BinaryReader reader)
		{
			this.clockwise = reader.ReadBoolean();
			this.inner = reader.ReadBoolean();
			this.straightLeads = reader.ReadBoolean();
			this.leadLength = reader.ReadDouble();
			this.overlap = reader.ReadDouble();
			if (this.contour != null)
			{
				this.contour.EnsureOrientation(this.clockwise);
				this.contour.IsClosed = this.inner;
			}
			this.Initialize(BinaryHelper.ReadPoint(reader), this.leadLength, this.overlap, this.inner, this.clockwise, this.straightLeads);
		}

		public void Save(BinaryWriter writer)
		{
			writer.Write(this.clockwise);
			writer.Write(this.inner);
			writer.Write(this.straightLeads);
			writer.Write(this.leadLength);
			writer.Write(this.overlap);
			BinaryHelper.WritePoint(writer, this.points[0]);
		}

		/// <summary>
		/// Shows message in a plain MessageBox and returns the button pressed.
		/// </summary>
		internal static MessageBoxResult ShowMessage(string message, int key1, int key2)
		{
			return MessageBox.Show(message);
		}

		/// <summary>
		/// Returns the element's own Resources dictionary.
		/// </summary>
		internal static ResourceDictionary GetResources(FrameworkElement element, int key1, int key2)
		{
			return element.Resources;
		}

		/// <summary>
		/// Attaches handler to the content's StateChanged event.
		/// </summary>
		internal static void SubscribeStateChanged(AvalonDock.DockableContent content, RoutedEventHandler handler, int key1, int key2)
		{
			content.StateChanged += handler;
		}
	}
}
