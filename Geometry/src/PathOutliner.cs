/*
 * Builds offset outlines on both sides of a closed path of line and arc edges. BuildOutline cleans
 * the shared segments list in place, offsets every edge by the width, joins neighbouring offset
 * pieces with trims or corner arcs, splits the joined ring at its self-crossings into separate
 * loops, drops loops that are too small, wrongly wound or too near the source, and closes what
 * remains into rightContours and leftContours. PrepareSegments must run before the offset and join
 * steps, because JoinOffsetSegments, FilterLoops and IsTooCloseWithin read the clockwise and
 * bounds fields it sets. When autoScale is set and the width is small, all geometry is scaled up
 * by SampleScale for the work and scaled back before the loops are closed.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Geometry
{
	public class PathOutliner
	{
		/// <summary>
		/// Returns the segments list itself rather than a copy, so callers fill the source path
		/// through it; BuildOutline later rewrites that same list in place.
		/// </summary>
		[global::System.Runtime.CompilerServices.SpecialName]
		public List<Edge> Segments()
		{
			return this.segments;
		}

		/// <summary>
		/// Returns the live list that BuildOutline clears and refills on every call.
		/// </summary>
		[global::System.Runtime.CompilerServices.SpecialName]
		public List<List<Edge>> LeftContours()
		{
			return this.leftContours;
		}

		/// <summary>
		/// Returns the live list that BuildOutline clears and refills on every call; the right side
		/// is only filled when PrepareSegments reports enough room.
		/// </summary>
		[global::System.Runtime.CompilerServices.SpecialName]
		public List<List<Edge>> RightContours()
		{
			return this.rightContours;
		}

		/// <summary>
		/// Reads the static width, so it reports the width of the most recent BuildOutline on any
		/// instance.
		/// </summary>
		[global::System.Runtime.CompilerServices.SpecialName]
		public double Width()
		{
			return PathOutliner.currentWidth;
		}

		public PathOutliner()
		{
			this.segments = new List<Edge>();
			this.leftContours = new List<List<Edge>>();
			this.rightContours = new List<List<Edge>>();
		}

		/// <summary>
		/// Multiplies every edge in both contour sets and in segments by SampleScale. Inside
		/// BuildOutline the contours have just been cleared, so only segments is actually scaled
		/// there.
		/// </summary>
		public void Finish()
		{
			this.ScaleEachRun(this.rightContours);
			this.ScaleEachRun(this.leftContours);
			this.ScaleRun(this.segments);
		}

		public void ScaleEachRun(List<List<Edge>> runs)
		{
			foreach (List<Edge> list in runs)
			{
				this.ScaleRun(list);
			}
		}

		/// <summary>
		/// Scales each edge through Edge.Scale. An index loop is used and the list is not changed,
		/// only the edges in it.
		/// </summary>
		public void ScaleRun(List<Edge> run)
		{
			int i = 0;
			while (i < run.Count)
			{
				run[i].Scale(PathOutliner.SampleScale);
				i++;
			}
		}

		/// <summary>
		/// Undoes the SampleScale factor on segments and on both contour sets, which by then hold
		/// the new loops. After this call segments stays in its cleaned form but is back at the
		/// caller's scale.
		/// </summary>
		public void UnscaleAll()
		{
			this.UnscaleRun(this.segments);
			this.UnscaleEachRun(this.rightContours);
			this.UnscaleEachRun(this.leftContours);
		}

		public void UnscaleEachRun(List<List<Edge>> runs)
		{
			foreach (List<Edge> list in runs)
			{
				this.UnscaleRun(list);
			}
		}

		/// <summary>
		/// Multiplies by the inverse factor; with SampleScale 100 that is 0.01, which returns a
		/// 50-unit scaled offset to 0.5.
		/// </summary>
		public void UnscaleRun(List<Edge> run)
		{
			int i = 0;
			while (i < run.Count)
			{
				run[i].Scale(1.0 / PathOutliner.SampleScale);
				i++;
			}
		}

		/// <summary>
		/// Cleans segments in place and caches its bounds and winding, which later steps read.
		/// Returns false when the path is narrower than two offsets in either direction, so an
		/// inner offset has no room.
		/// </summary>
		private bool PrepareSegments(double offset)
		{
			this.segments = this.CleanSegments(this.segments, offset);
			this.bounds = this.ComputeBounds(this.segments);
			this.clockwise = this.IsClockwise(this.segments);
			// With offset 5 and a 12 by 8 box this returns false, because 8 is less than 10.
			if (this.bounds.Width < 2.0 * offset || this.bounds.Height < 2.0 * offset)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs the whole outline pipeline for one width and stores the results in the two contour
		/// lists. The elapsed time is logged at the end.
		/// </summary>
		public void BuildOutline(double width)
		{
			DateTime now = DateTime.Now;
			this.rightContours.Clear();
			this.leftContours.Clear();
			PathOutliner.currentWidth = width;
			// A zero width skips cleaning, offsetting and closing, and both sides get plain copies
			// of the source edges.
			if (width == 0.0)
			{
				this.rightContours.Add(this.CloneSegments(this.segments));
				this.leftContours.Add(this.CloneSegments(this.segments));
				return;
			}
			double distance = width;
			bool scaled = false;
			if (this.autoScale)
			{
				// With LimitFactor 2 a width of 0.5 qualifies, so the geometry is scaled and the
				// working distance becomes 0.5 × 100 = 50.
				if (distance < PathOutliner.LimitFactor)
				{
					this.Finish();
					distance = width * PathOutliner.SampleScale;
					scaled = true;
				}
			}
			List<Edge> right = null;
			List<Edge> left = null;
			bool hasRoom = this.PrepareSegments(distance);
			// The sign of the distance is flipped by winding, so the side called right stays on
			// the same side of the path for both clockwise and counter-clockwise input.
			if (this.clockwise)
			{
				right = this.OffsetSegments(this.segments, distance, true);
				left = this.OffsetSegments(this.segments, -distance, false);
			}
			else
			{
				right = this.OffsetSegments(this.segments, -distance, true);
				left = this.OffsetSegments(this.segments, distance, false);
			}
			// When PrepareSegments found the path too narrow, the right side is left empty, while
			// the left side is always built.
			if (hasRoom)
			{
				this.rightContours.AddRange(this.FilterLoops(this.JoinOffsetSegments(right, true, distance), distance, true));
			}
			this.leftContours.AddRange(this.FilterLoops(this.JoinOffsetSegments(left, false, distance), distance, false));
			// Unscaling happens before CloseLoops, so any closing edges are added at the caller's
			// scale.
			if (scaled)
			{
				this.UnscaleAll();
			}
			this.CloseLoops(this.rightContours);
			this.CloseLoops(this.leftContours);
			// Logs a fetched message followed by the time spent since the start of the method.
			string message = StringDecoder.Decrypt(957505586);
			TimeSpan timeSpan = DateTime.Now - now;
			Logger2.Log(message + timeSpan.ToString());
		}

		/// <summary>
		/// Returns Rect.Empty for an empty run; otherwise it is the union of every edge's bounds,
		/// which also covers arcs through GetBounds.
		/// </summary>
		public Rect ComputeBounds(List<Edge> run)
		{
			Rect result = default(Rect);
			if (run.Count <= 0)
			{
				return Rect.Empty;
			}
			result = run[0].GetBounds();
			for (int i = 0; i < run.Count; i++)
			{
				result.Union(run[i].GetBounds());
			}
			return result;
		}

		/// <summary>
		/// Moves each source edge sideways by offset. Arcs keep their centre and change their
		/// radius, lines are shifted along their normal, and the output order follows the source
		/// order.
		/// </summary>
		private List<Edge> OffsetSegments(List<Edge> source, double offset, bool right)
		{
			DateTime now = DateTime.Now;
			List<Edge> list = new List<Edge>();
			ThreadHelper.CheckCancel();
			if (source.Count == 0)
			{
				return list;
			}
			int pieceIndex = 0;
			foreach (Edge edge in source)
			{
				if (edge.IsArc())
				{
					// For a full circle the right side always shrinks and the left side always
					// grows by the absolute offset, whatever the sign of offset.
					if (edge.Angle() == 360.0)
					{
						Point point2;
						if (right)
						{
							point2 = PointMath.PointOnRadius(edge.Center(), edge.Start(), edge.Radius() - Tolerances.Abs(offset));
						}
						else
						{
							point2 = PointMath.PointOnRadius(edge.Center(), edge.Start(), edge.Radius() + Tolerances.Abs(offset));
						}
						list.Add(new EdgeArc(point2, point2, edge.Center(), edge.IsClockwise(), pieceIndex++));
					}
					else if (edge.IsClockwise())
					{
						// A clockwise arc takes radius minus offset and a counter-clockwise arc
						// takes radius plus offset. For example, radius 10 with offset 3 gives 7
						// and 13.
						Point point4 = PointMath.PointOnRadius(edge.Center(), edge.Start(), edge.Radius() - offset);
						Point point5 = PointMath.PointOnRadius(edge.Center(), edge.End(), edge.Radius() - offset);
						EdgeArc arc2 = new EdgeArc(point4, point5, edge.Center(), edge.IsClockwise(), pieceIndex++);
						// An arc whose offset radius collapses to zero or below is dropped, but
						// its index has already been used up.
						if (arc2.Radius() > 0.0)
						{
							list.Add(arc2);
						}
					}
					else
					{
						Point point = PointMath.PointOnRadius(edge.Center(), edge.Start(), edge.Radius() + offset);
						Point point3 = PointMath.PointOnRadius(edge.Center(), edge.End(), edge.Radius() + offset);
						EdgeArc arc = new EdgeArc(point, point3, edge.Center(), edge.IsClockwise(), pieceIndex++);
						if (arc.Radius() > 0.0)
						{
							list.Add(arc);
						}
					}
				}
				else
				{
					// When the direction angle is NaN, the direction is rebuilt from endpoints
					// rounded to PassCount decimal places. Only axis-aligned lines get a value
					// here; any other line keeps NaN.
					double normalAngle = edge.DirectionAngle(90.0);
					if (double.IsNaN(normalAngle))
					{
						Logger2.Log(StringDecoder.DecryptString2(687115463));
						if (Math.Round(edge.Start().X, PathOutliner.PassCount) == Math.Round(edge.End().X, PathOutliner.PassCount) && edge.Start().Y < edge.End().Y)
						{
							normalAngle = 0.0;
						}
						if (Math.Round(edge.Start().X, PathOutliner.PassCount) == Math.Round(edge.End().X, PathOutliner.PassCount) && edge.Start().Y > edge.End().Y)
						{
							normalAngle = 180.0;
						}
						if (Math.Round(edge.Start().Y, PathOutliner.PassCount) == Math.Round(edge.End().Y, PathOutliner.PassCount) && edge.Start().X < edge.End().X)
						{
							normalAngle = 90.0;
						}
						if (Math.Round(edge.Start().Y, PathOutliner.PassCount) == Math.Round(edge.End().Y, PathOutliner.PassCount) && edge.Start().X > edge.End().X)
						{
							normalAngle = 270.0;
						}
					}
					Point point6 = PointMath2.Polar(edge.Start(), normalAngle, offset);
					Point point7 = PointMath2.Polar(edge.End(), normalAngle, offset);
					// pieceIndex advances even for pieces that are dropped, so each Index still
					// equals the position of the source edge in segments. JoinOffsetSegments
					// relies on this when it looks up the original corner vertex.
					Edge line = new Edge(point6, point7, pieceIndex++);
					if (line.Length() > PathOutliner.Epsilon)
					{
						list.Add(line);
					}
				}
			}
			string message = StringDecoder.DecryptString2(687115462);
			TimeSpan timeSpan = DateTime.Now - now;
			Logger2.Log(message + timeSpan.ToString());
			return list;
		}

		/// <summary>
		/// Walks the offset pieces in order, wrapping from the last piece back to the first, and
		/// closes each gap or overlap between a piece and the next one. Overlaps are trimmed at
		/// their crossing, and gaps are bridged by straight links or by corner arcs around the
		/// original vertex. Rounded corners are used when the crossing lies far from that vertex.
		/// The result is rechained so that every start equals the previous end.
		/// </summary>
		private List<Edge> JoinOffsetSegments(List<Edge> source, bool right, double width)
		{
			DateTime now = DateTime.Now;
			List<Edge> list = new List<Edge>();
			Point[] intersections = null;
			Point point = default(Point);
			// Corner arcs on the right side turn the opposite way to the path's winding.
			bool cornerClockwise = this.clockwise;
			if (right)
			{
				cornerClockwise = !this.clockwise;
			}
			// This limit is the diagonal of a width square plus 0.01. For width 1 it is about
			// 1.4242, and a trim point farther than that from the original vertex is replaced by a
			// rounded corner.
			double cornerLimit = Math.Sqrt(2.0 * width * width) + 0.01;
			// A single piece survives only if the source starts with a full circle; any other lone
			// piece yields an empty list.
			if (source.Count == 1)
			{
				if (this.segments[0].IsFullCircle())
				{
					list.Add(source[0]);
				}
				return list;
			}
			ThreadHelper.CheckCancel();
			// The count check is repeated because the parallel-line merge below removes pieces
			// during the loop.
			for (int j = 0; j < source.Count && source.Count > 1; j++)
			{
				Edge edge = source[j];
				Edge next = null;
				if (j != source.Count - 1)
				{
					next = source[j + 1];
				}
				else
				{
					next = source[0];
				}
				// Pieces that already meet exactly are copied unchanged, with no trimming.
				if (edge.End() == next.Start())
				{
					list.Add(edge.Clone());
					continue;
				}
				point = default(Point);
				bool noIntersection = true;
				// With two crossings, the one nearer the current piece's end is used, since it is
				// the one that closes the local gap.
				intersections = edge.IntersectWith(next);
				if (intersections.Length > 0)
				{
					point = intersections[0];
					noIntersection = false;
				}
				if (intersections.Length == 2)
				{
					if (PointMath.Distance(edge.End(), point) > PointMath.Distance(edge.End(), intersections[1]))
					{
						point = intersections[1];
						noIntersection = false;
					}
				}
				if (!edge.IsArc() && !next.IsArc())
				{
					// Overlapping lines collapse to a single edge from this start to the next
					// start.
					if (edge.OverlapsSegment(next))
					{
						list.Add(new Edge(edge.Start(), next.Start()));
					}
					else if (noIntersection)
					{
						// Non-crossing lines are parallel, so the next piece is absorbed into this
						// one. j is decremented so the extended piece is compared against its new
						// neighbour.
						if (source.Count > j + 1)
						{
							source.RemoveAt(j + 1);
						}
						edge.SetEnd(next.End());
						j--;
					}
					else
					{
						// A crossing on both pieces is a trim. A crossing on only one of them is
						// bridged with a straight link.
						bool onEdge = edge.ContainsPoint(point);
						bool onNext = next.ContainsPoint(point);
						if (onEdge && onNext)
						{
							list.Add(new Edge(edge.Start(), point));
						}
						else if (onEdge || onNext)
						{
							list.Add(edge.Clone());
							list.Add(new Edge(edge.End(), next.Start()));
						}
						else if (edge.IsStartPoint(point))
						{
							// When the crossing lies beyond cornerLimit from the original vertex,
							// a rounded corner is built, and CornerDirection picks its turn.
							if (PointMath.Distance(point, this.segments[edge.Index()].End()) > cornerLimit)
							{
								list.Add(edge.Clone());
								list.AddRange(this.CreateCorner(edge.End(), next.Start(), this.segments[edge.Index()].End(), this.CornerDirection(edge, next, this.segments[edge.Index()].End(), cornerClockwise), width, right));
							}
							else
							{
								list.Add(new Edge(edge.Start(), point));
							}
						}
						else
						{
							list.Add(edge.Clone());
							if (PointMath.Distance(point, this.segments[edge.Index()].End()) > cornerLimit)
							{
								list.AddRange(this.CreateCorner(edge.End(), next.Start(), this.segments[edge.Index()].End(), this.CornerDirection(edge, next, this.segments[edge.Index()].End(), cornerClockwise), width, right));
							}
							else
							{
								list.Add(new Edge(edge.End(), next.Start()));
							}
						}
					}
				}
				else if (!edge.IsArc() && next.IsArc())
				{
					if (noIntersection)
					{
						list.Add(edge.Clone());
						// A line ending within Epsilon of the arc's start gets a tiny link;
						// otherwise the gap is rounded around the vertex.
						if (PointMath.Distance(edge.End(), next.Start()) < PathOutliner.Epsilon)
						{
							list.Add(new Edge(edge.End(), next.Start()));
						}
						else
						{
							list.AddRange(this.CreateCorner(edge.End(), next.Start(), this.segments[edge.Index()].End(), cornerClockwise, width, right));
						}
					}
					else
					{
						bool onEdge = edge.ContainsPoint(point);
						bool onNext = next.ContainsPoint(point);
						if (onEdge)
						{
							list.Add(new Edge(edge.Start(), point));
						}
						else if (onNext)
						{
							if (edge.IsStartPoint(point))
							{
								list.Add(new Edge(edge.Start(), point));
							}
							else
							{
								list.Add(edge.Clone());
								list.Add(new Edge(edge.End(), next.Start()));
							}
						}
						else
						{
							list.Add(edge.Clone());
							if (PointMath.Distance(edge.End(), next.Start()) < PathOutliner.Epsilon)
							{
								list.Add(new Edge(edge.End(), next.Start()));
							}
							else
							{
								list.AddRange(this.CreateCorner(edge.End(), next.Start(), this.segments[edge.Index()].End(), cornerClockwise, width, right));
							}
						}
					}
				}
				else if (edge.IsArc() && !next.IsArc())
				{
					if (noIntersection)
					{
						list.Add(edge.Clone());
						// This is the arc's direction at its end; the next line's angle is
						// compared against it. A corner is only added when the two differ by more
						// than 1 degree, so a tangent line joins without one.
						double angle = PointMath.Angle(edge.Center(), edge.End()) + 90.0;
						if (angle > 360.0)
						{
							angle -= 360.0;
						}
						if (Tolerances.Abs(angle - next.Angle()) > 1.0)
						{
							list.AddRange(this.CreateCorner(edge.End(), next.Start(), this.segments[edge.Index()].End(), cornerClockwise, width, right));
						}
					}
					else
					{
						bool onEdge = edge.ContainsPoint(point);
						bool onNext = next.ContainsPoint(point);
						if (onEdge && onNext)
						{
							// A crossing on both pieces replaces the arc with a corner from its
							// start to the crossing, around the arc's own centre.
							list.AddRange(this.CreateCorner(edge.Start(), point, edge.Center(), edge.IsClockwise(), width, right));
						}
						else if (onEdge)
						{
							list.Add(edge.Clone());
							if (next.IsStartPoint(point))
							{
								list.Add(new Edge(edge.End(), next.Start()));
							}
							else
							{
								list.Add(new Edge(edge.End(), point));
							}
						}
						else if (onNext)
						{
							list.Add(edge.Clone());
							list.Add(new Edge(edge.End(), point));
						}
						else
						{
							list.Add(edge.Clone());
							list.AddRange(this.CreateCorner(edge.End(), next.Start(), this.segments[edge.Index()].End(), cornerClockwise, width, right));
						}
					}
				}
				else
				{
					if (noIntersection)
					{
						list.Add(edge.Clone());
						list.AddRange(this.CreateCorner(edge.End(), next.Start(), this.segments[edge.Index()].End(), cornerClockwise, width, right));
					}
					else
					{
						bool onEdge = edge.ContainsPoint(point);
						bool onNext = next.ContainsPoint(point);
						// Two arcs that both contain the crossing, or both miss it, are replaced
						// by a corner up to the crossing. Otherwise the arc is kept and followed
						// by a corner at the vertex.
						if (onEdge == onNext)
						{
							list.AddRange(this.CreateCorner(edge.Start(), point, edge.Center(), edge.IsClockwise(), width, right));
						}
						else
						{
							list.Add(edge.Clone());
							list.AddRange(this.CreateCorner(edge.End(), next.Start(), this.segments[edge.Index()].End(), cornerClockwise, width, right));
						}
					}
				}
			}
			ThreadHelper.CheckCancel();
			// Rechaining sets the first start to the last end and each later start to the previous
			// end. This removes small mismatches and makes the ring closed by construction.
			if (list.Count > 1)
			{
				list[0].SetStart(list[list.Count - 1].End());
			}
			for (int r = 1; r < list.Count; r++)
			{
				list[r].SetStart(list[r - 1].End());
			}
			string message = StringDecoder.DecodeString3(1540053013);
			TimeSpan timeSpan = DateTime.Now - now;
			Logger2.Log(message + timeSpan.ToString());
			return list;
		}

		/// <summary>
		/// Joins start to end with an arc around center, or with a straight edge when the sweep is
		/// under 1 degree or over 359 degrees. Only calls made with tessellate true, which
		/// JoinOffsetSegments passes for the right side, can break the arc into lines.
		/// </summary>
		private List<Edge> CreateCorner(Point start, Point end, Point center, bool clockwise, double width, bool tessellate)
		{
			List<Edge> list = new List<Edge>();
			EdgeArc arc = new EdgeArc(start, end, center, clockwise);
			if (arc.Angle() < 1.0 || arc.Angle() > 359.0)
			{
				list.Add(new Edge(start, end));
				return list;
			}
			if (!tessellate)
			{
				list.Add(arc);
				return list;
			}
			// The arc is broken into line pieces when its radius or length is below width, or when
			// its midpoint sits on the chord, which marks a degenerate arc.
			if (arc.Radius() < width || arc.Length() < width || PointMath.Distance(arc.MidPoint(), PointMath.MidPoint(start, end)) < PathOutliner.Epsilon)
			{
				list.AddRange(this.TessellateArc(arc));
				return list;
			}
			list.Add(arc);
			return list;
		}

		/// <summary>
		/// Breaks an arc into chords by stepping its angle from start to end. Points are built
		/// around the origin, then moved to the centre with Y inverted.
		/// </summary>
		private List<Edge> TessellateArc(EdgeArc arc)
		{
			List<Edge> list = new List<Edge>();
			double startAngle = PointMath.Angle(arc.Center(), arc.Start());
			double endAngle = PointMath.Angle(arc.Center(), arc.End());
			double radius = arc.Radius();
			// The step is currentWidth / 2 or 5 / radius radians. With width 1, radius 10 and fine
			// arcs, it is 0.02 rad, about 1.146 degrees.
			double stepAngle = Tolerances.ToDegrees(PathOutliner.currentWidth / (this.coarseArcs ? 2 : 5) / radius);
			// Clockwise arcs step the angle upward and counter-clockwise arcs step it downward.
			// When the end angle lies on the other side of 0/360, the walk wraps through that
			// point. The last chord reaches endAngle exactly, so it may be shorter than the step.
			if (arc.IsClockwise())
			{
				if (startAngle < endAngle)
				{
					double from = startAngle;
					double to = startAngle + stepAngle;
					while (to < endAngle)
					{
						list.Add(new Edge(this.PolarPoint(radius, from), this.PolarPoint(radius, to)));
						from = to;
						to += stepAngle;
					}
					list.Add(new Edge(this.PolarPoint(radius, from), this.PolarPoint(radius, endAngle)));
				}
				else
				{
					double from = startAngle;
					double to = startAngle + stepAngle;
					while (to < 360.0)
					{
						list.Add(new Edge(this.PolarPoint(radius, from), this.PolarPoint(radius, to)));
						from = to;
						to += stepAngle;
					}
					to = 0.0;
					while (to < endAngle)
					{
						list.Add(new Edge(this.PolarPoint(radius, from), this.PolarPoint(radius, to)));
						from = to;
						to += stepAngle;
					}
					list.Add(new Edge(this.PolarPoint(radius, from), this.PolarPoint(radius, endAngle)));
				}
			}
			else if (startAngle > endAngle)
			{
				double from = startAngle;
				double to = startAngle - stepAngle;
				while (to > endAngle)
				{
					list.Add(new Edge(this.PolarPoint(radius, from), this.PolarPoint(radius, to)));
					from = to;
					to -= stepAngle;
				}
				list.Add(new Edge(this.PolarPoint(radius, from), this.PolarPoint(radius, endAngle)));
			}
			else
			{
				double from = startAngle;
				double to = startAngle - stepAngle;
				while (to > 0.0)
				{
					list.Add(new Edge(this.PolarPoint(radius, from), this.PolarPoint(radius, to)));
					from = to;
					to -= stepAngle;
				}
				to = 360.0;
				while (to > endAngle)
				{
					list.Add(new Edge(this.PolarPoint(radius, from), this.PolarPoint(radius, to)));
					from = to;
					to -= stepAngle;
				}
				list.Add(new Edge(this.PolarPoint(radius, from), this.PolarPoint(radius, endAngle)));
			}
			// Each point becomes (center.X + x, center.Y − y), so angles here are measured with Y
			// pointing up relative to the centre.
			for (int i = 0; i < list.Count; i++)
			{
				list[i].SetStart(new Point(arc.Center().X + list[i].Start().X, list[i].Start().Y));
				list[i].SetStart(new Point(list[i].Start().X, arc.Center().Y - list[i].Start().Y));
				list[i].SetEnd(new Point(arc.Center().X + list[i].End().X, list[i].End().Y));
				list[i].SetEnd(new Point(list[i].End().X, arc.Center().Y - list[i].End().Y));
			}
			// The ends are snapped to the arc's exact endpoints, so rounding in the cosines cannot
			// open a gap against the neighbouring edges.
			if (list.Count > 0)
			{
				list[0].SetStart(arc.Start());
				list[list.Count - 1].SetEnd(arc.End());
			}
			return list;
		}

		/// <summary>
		/// Returns the point at this radius and angle in degrees, relative to the origin, not to
		/// any centre.
		/// </summary>
		private Point PolarPoint(double radius, double angle)
		{
			return new Point(radius * Tolerances.CosDegrees(angle), radius * Tolerances.SinDegrees(angle));
		}

		/// <summary>
		/// When the edges cross exactly once, this probes a point 10 units from center toward the
		/// crossing. It returns true if a clockwise arc from the first end to the second start
		/// passes through that probe. For zero or two or more crossings it returns fallback.
		/// </summary>
		private bool CornerDirection(Edge first, Edge second, Point center, bool fallback)
		{
			Point[] intersections = first.IntersectWith(second);
			if (intersections.Length == 1)
			{
				Point p = PointMath2.Polar(center, PointMath.Angle(center, intersections[0]), 10.0);
				EdgeArc arc = new EdgeArc(first.End(), second.Start(), center, true);
				return arc.ContainsPoint(p);
			}
			return fallback;
		}

		private bool NearlyEqual(double a, double b)
		{
			return Tolerances.Abs(a - b) < PathOutliner.Epsilon;
		}

		/// <summary>
		/// Tidies a closed run in place and returns the same list. It closes gaps between
		/// neighbours, straightens nearly axis-aligned reversed lines, replaces short or flat arcs
		/// with lines, merges concentric arcs and collinear lines, and drops tiny edges. Removals
		/// and insertions move i back, so an element can be visited again.
		/// </summary>
		private List<Edge> CleanSegments(List<Edge> run, double width)
		{
			// The minimum length is capped at 0.05. A width of 0.04 gives 0.02, and a width of 1
			// gives 0.05.
			double minimumLength = Math.Min(width / 2.0, 0.05);
			for (int i = 0; i < run.Count; i++)
			{
				int nextIndex = i + 1;
				if (i == run.Count - 1)
				{
					nextIndex = 0;
				}
				// Each end is forced onto the next start, which wraps to the first edge at the end
				// of the run.
				run[i].SetEnd(run[nextIndex].Start());
				if (run[i].IsReversed())
				{
					// A reversed edge whose Y or X changes by less than 0.01 is made exactly
					// horizontal or vertical, and the next start is moved with it so the two stay
					// joined.
					if (Tolerances.Abs(run[i].End().Y - run[i].Start().Y) < 0.01)
					{
						run[i].SetEnd(new Point(run[i].End().X, run[i].Start().Y));
						run[nextIndex].SetStart(new Point(run[nextIndex].Start().X, run[i].Start().Y));
					}
					else if (Tolerances.Abs(run[i].End().X - run[i].Start().X) < 0.01)
					{
						run[i].SetEnd(new Point(run[i].Start().X, run[i].End().Y));
						run[nextIndex].SetStart(new Point(run[i].Start().X, run[nextIndex].Start().Y));
					}
				}
				if (run[i].IsArc())
				{
					if (run[i].Angle() != 360.0)
					{
						// An arc shorter than the width becomes two lines through its midpoint,
						// placed at i and i+1.
						if (run[i].Length() < width)
						{
							Edge edge = new Edge(run[i].MidPoint(), run[i].End());
							run[i] = new Edge(run[i].Start(), run[i].MidPoint());
							run.Insert(i + 1, edge);
						}
						else if (run[i].ChordLength() < width)
						{
							// An arc with a chord shorter than the width is replaced by its
							// chords. i and nextIndex are moved back so the inserted pieces are
							// visited on the next pass.
							List<Edge> collection = this.TessellateArc(run[i] as EdgeArc);
							run.RemoveAt(i);
							run.InsertRange(i, collection);
							i--;
							if (i == run.Count - 1)
							{
								nextIndex = 0;
							}
							else
							{
								nextIndex = i + 1;
							}
						}
					}
				}
				// This guard is needed because i can become −1 after a rewind or removal.
				if (i > -1 && i < run.Count)
				{
					if (!run[i].IsFullCircle() && !run[nextIndex].IsFullCircle() && run[i].IsArc() && run[nextIndex].IsArc())
					{
						// Neighbouring arcs with the same centre become one arc, because the next
						// arc takes over this arc's start.
						if (PointMath.Distance(run[i].Center(), run[nextIndex].Center()) < Tolerances.Epsilon)
						{
							run[nextIndex].SetStart(run[i].Start());
							run.RemoveAt(i);
							i--;
						}
					}
				}
				if (i > -1 && i < run.Count && nextIndex < run.Count)
				{
					if (!run[i].IsArc() && !run[nextIndex].IsArc())
					{
						bool merge = false;
						// Neighbouring lines merge when both keep the same X or the same Y within
						// Epsilon. They also merge when their angles differ by more than 0 and
						// under 1 degree, by 359 to 360 degrees, or by 179 to 181 degrees.
						if (this.NearlyEqual(run[i].Start().X, run[i].End().X) && this.NearlyEqual(run[i].Start().X, run[nextIndex].End().X))
						{
							merge = true;
						}
						else if (this.NearlyEqual(run[i].Start().Y, run[i].End().Y) && this.NearlyEqual(run[i].Start().Y, run[nextIndex].End().Y))
						{
							merge = true;
						}
						else
						{
							double currentAngle = run[i].Angle();
							double nextAngle = run[nextIndex].Angle();
							double angleDifference = Tolerances.Abs(currentAngle - nextAngle);
							if ((angleDifference > 0.0 && angleDifference < 1.0) || (angleDifference > 359.0 && angleDifference < 360.0) || (angleDifference > 179.0 && angleDifference < 181.0))
							{
								merge = true;
							}
						}
						if (merge)
						{
							run[nextIndex].SetStart(run[i].Start());
							run.RemoveAt(i);
							i--;
						}
					}
				}
				// An edge shorter than minimumLength is removed, and the next edge is stretched
				// back to its start.
				if (i > -1 && i < run.Count && run[i].Length() < minimumLength)
				{
					run[nextIndex].SetStart(run[i].Start());
					run.RemoveAt(i);
					i--;
				}
			}
			return run;
		}

		/// <summary>
		/// Builds a new list of edge clones, so adding to or clearing the result leaves segments
		/// untouched.
		/// </summary>
		private List<Edge> CloneSegments(List<Edge> run)
		{
			List<Edge> list = new List<Edge>();
			foreach (Edge edge in run)
			{
				list.Add(edge.Clone());
			}
			return list;
		}

		/// <summary>
		/// Splits a ring that crosses itself into loops without crossings. It uses a worklist of
		/// runs. Each pass finds one crossing, splits both edges there, and queues the two runs it
		/// divides into. Runs with no crossing are final.
		/// </summary>
		private List<List<Edge>> SplitLoops(List<Edge> run)
		{
			DateTime now = DateTime.Now;
			List<List<Edge>> list = new List<List<Edge>>();
			bool splitFound = false;
			int splitStart = -1;
			int splitEnd = -1;
			List<List<Edge>> pendingRuns = new List<List<Edge>>();
			List<Edge> sourceEdges = new List<Edge>(run);
			pendingRuns.Add(sourceEdges);
			for (int i = 0; i < sourceEdges.Count; i++)
			{
				sourceEdges[i].SetIndex(i);
			}
			// checkedEdges marks source edges already checked against every other edge, so later passes
			// skip them. It is indexed by the position set just above, which assumes pieces made
			// by SplitAtPoint keep a valid index.
			bool[] checkedEdges = new bool[sourceEdges.Count];
			// Each pass handles at most one crossing, because splitFound ends both inner loops.
			// Both halves go back into the queue for further checks.
			while (pendingRuns.Count > 0)
			{
				ThreadHelper.CheckCancel();
				splitFound = false;
				splitStart = (splitEnd = -1);
				List<Edge> currentRun = pendingRuns[0];
				pendingRuns.RemoveAt(0);
				for (int i = 0; i < currentRun.Count - 1 && !splitFound; i++)
				{
					Edge edge = currentRun[i];
					for (int j = 0; j < currentRun.Count && !splitFound; j++)
					{
						bool alreadyChecked = false;
						if (edge.HasIndex())
						{
							alreadyChecked = checkedEdges[edge.Index()];
						}
						if (i != j && !alreadyChecked)
						{
							Edge edge2 = currentRun[j];
							if (edge.GetBounds().IntersectsWith(edge2.GetBounds()))
							{
								// Edges that are neighbours, including the first and last, already
								// share an endpoint. They are only split when one is an arc and
								// the crossing is somewhere other than both their endpoints.
								if (i == j - 1 || i == j + 1 || (i == 0 && j == currentRun.Count - 1))
								{
									if (edge.IsArc() || edge2.IsArc())
									{
										Point[] points = edge.IntersectWith(edge2);
										foreach (Point point in points)
										{
											if (!edge.ContainsPoint(point) || !edge2.ContainsPoint(point))
											{
												continue;
											}
											bool atEnd = edge.IsEndPoint(point);
											bool atEnd2 = edge2.IsEndPoint(point);
											if (atEnd && atEnd2)
											{
												continue;
											}
											if (atEnd)
											{
												splitStart = i;
												Edge[] parts = edge2.SplitAtPoint(point);
												currentRun.RemoveAt(j);
												currentRun.InsertRange(j, parts);
												splitEnd = j;
											}
											else if (atEnd2)
											{
												splitStart = i + 1;
												Edge[] parts = edge.SplitAtPoint(point);
												currentRun.RemoveAt(i);
												currentRun.InsertRange(i, parts);
												splitEnd = j + 1;
											}
											else
											{
												Edge[] parts = edge.SplitAtPoint(point);
												currentRun.RemoveAt(i);
												currentRun.InsertRange(i, parts);
												splitStart = i + 1;
												parts = edge2.SplitAtPoint(point);
												currentRun.RemoveAt(j + 1);
												currentRun.InsertRange(j + 1, parts);
												splitEnd = j + 1;
											}
											splitFound = true;
											break;
										}
									}
								}
								else
								{
									// For edges that are not neighbours, both are split at their
									// first common crossing. For example, with i=2 and j=6, edge 2
									// becomes positions 2 and 3, edge 6 moves to 7 and becomes 7
									// and 8, and the range is 3..7.
									Point[] points = edge.IntersectWith(edge2);
									foreach (Point point in points)
									{
										if (edge.ContainsPoint(point) && edge2.ContainsPoint(point))
										{
											splitFound = true;
											int k = j;
											Edge[] parts = edge.SplitAtPoint(point);
											currentRun.RemoveAt(i);
											currentRun.InsertRange(i, parts);
											splitStart = i + 1;
											k++;
											parts = edge2.SplitAtPoint(point);
											currentRun.RemoveAt(k);
											currentRun.InsertRange(k, parts);
											splitEnd = k;
											break;
										}
									}
								}
							}
						}
						if (j == currentRun.Count - 1 && !splitFound)
						{
							checkedEdges[edge.Index()] = true;
						}
					}
				}
				if (splitStart == -1)
				{
					list.Add(currentRun);
				}
				else
				{
					// The range is ordered so that GetRange gets a non-negative count.
					if (splitEnd < splitStart)
					{
						int swap = splitStart;
						splitStart = splitEnd;
						splitEnd = swap;
					}
					// One loop is the range splitStart..splitEnd. The other is everything after
					// splitEnd followed by everything before splitStart. In the example above that
					// is 3..7 and then 8..end plus 0..2.
					List<Edge> piece = new List<Edge>();
					piece.AddRange(currentRun.GetRange(splitStart, splitEnd - splitStart + 1));
					pendingRuns.Add(piece);
					piece = new List<Edge>();
					if (splitEnd < currentRun.Count - 1)
					{
						piece.AddRange(currentRun.GetRange(splitEnd + 1, currentRun.Count - splitEnd - 1));
					}
					if (splitStart > 0)
					{
						piece.AddRange(currentRun.GetRange(0, splitStart));
					}
					pendingRuns.Add(piece);
				}
			}
			string message = StringDecoder.DecodeString2(1906432858);
			TimeSpan timeSpan = DateTime.Now - now;
			Logger2.Log(message + timeSpan.ToString());
			return list;
		}

		/// <summary>
		/// Splits the joined ring into loops and discards the ones that cannot be part of the
		/// outline. It removes loops with a small bounding area, right-side loops wound against the
		/// source, and loops too close to the source when there is more than one. Each surviving
		/// loop is then cleaned again.
		/// </summary>
		private List<List<Edge>> FilterLoops(List<Edge> run, double width, bool right)
		{
			List<List<Edge>> list = this.SplitLoops(run);
			DateTime now = DateTime.Now;
			// A lone full circle is returned as it is, with no filtering.
			if (list.Count == 1 && run.Count == 1 && run[0].IsFullCircle())
			{
				return list;
			}
			// The area threshold is π·w²/2, compared with the bounding-box area. For width 2 that
			// is about 6.283, so a 2 by 3 loop is removed.
			double minimumArea = width * width * 3.141592653589793 / 2.0;
			for (int i = 0; i < list.Count; i++)
			{
				Rect rect = this.ComputeBounds(list[i]);
				if (rect.Width * rect.Height < minimumArea)
				{
					list.RemoveAt(i);
					i--;
				}
			}
			// Removals decrement i, so the element that slides into the same position is still
			// checked.
			if (right)
			{
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i].Count == 0)
					{
						list.RemoveAt(i);
						i--;
					}
					else if (this.IsClockwise(list[i]) != this.clockwise)
					{
						list.RemoveAt(i);
						i--;
					}
				}
			}
			if (list.Count > 1)
			{
				for (int i = 0; i < list.Count; i++)
				{
					bool arcPair = list[i].Count == 2 && list[i][0].IsArc() && list[i][1].IsArc();
					// Two-arc loops enable the extra check between arcs that sit side by side in
					// SegmentTooClose.
					if (this.IsTooClose(list[i], this.segments, width, arcPair))
					{
						list.RemoveAt(i);
						i--;
					}
				}
			}
			for (int i = 0; i < list.Count; i++)
			{
				list[i] = this.CleanSegments(list[i], width);
			}
			string message = StringDecoder.ResolveString(1017064802);
			TimeSpan timeSpan = DateTime.Now - now;
			Logger2.Log(message + timeSpan.ToString());
			return list;
		}

		private bool IsTooClose(List<Edge> run, List<Edge> others, double distance, bool checkArcs)
		{
			// The allowance is 5% of the given distance, so a loop counts as too close only below
			// distance minus that margin.
			return this.IsTooCloseWithin(run, others, distance, checkArcs, 0.05 * distance);
		}

		/// <summary>
		/// This is a cheap bounds test against the cached source bounds, followed by a check of
		/// each edge. It returns true at the first edge that comes closer than the threshold.
		/// </summary>
		private bool IsTooCloseWithin(List<Edge> run, List<Edge> others, double distance, bool checkArcs, double tolerance)
		{
			ThreadHelper.CheckCancel();
			Rect a = this.ComputeBounds(run);
			// A loop whose box misses the source box cannot be too close, so the per-edge checks
			// are skipped.
			if (!this.bounds.IntersectsWith(a) && !a.IntersectsWith(this.bounds))
			{
				return false;
			}
			for (int i = 0; i < run.Count; i++)
			{
				if (this.SegmentTooClose(run[i], others, distance, checkArcs, tolerance))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns true as soon as any distance between segment and a source edge is below distance
		/// minus tolerance. For example, with distance 2 and tolerance 0.1 the threshold is 1.9.
		/// </summary>
		private bool SegmentTooClose(Edge segment, List<Edge> others, double distance, bool checkArcs, double tolerance)
		{
			List<Point> list = new List<Point>();
			double allowance = tolerance;
			ThreadHelper.CheckCancel();
			foreach (Edge edge in others)
			{
				list.Clear();
				if (!segment.IsArc() && !edge.IsArc())
				{
					// For two lines, the check uses the smallest distance from each line's
					// endpoints to the other line.
					double startToEdge = edge.DistanceTo(segment.Start());
					double endToEdge = edge.DistanceTo(segment.End());
					double edgeStartToSegment = segment.DistanceTo(edge.Start());
					double edgeEndToSegment = segment.DistanceTo(edge.End());
					double nearestLineDistance = Math.Min(Math.Min(Math.Min(startToEdge, endToEdge), edgeStartToSegment), edgeEndToSegment);
					if (nearestLineDistance < distance - allowance)
					{
						return true;
					}
				}
				else if (segment is EdgeArc && !(edge is EdgeArc))
				{
					// Arcs are sampled only at their start, end and midpoint, both against the
					// line's endpoints and against the line itself.
					if (PointMath.Distance(segment.Start(), edge.Start()) < distance - allowance)
					{
						return true;
					}
					if (PointMath.Distance(segment.Start(), edge.End()) < distance - allowance)
					{
						return true;
					}
					if (PointMath.Distance(segment.End(), edge.Start()) < distance - allowance)
					{
						return true;
					}
					if (PointMath.Distance(segment.End(), edge.End()) < distance - allowance)
					{
						return true;
					}
					if (PointMath.Distance(segment.MidPoint(), edge.Start()) < distance - allowance)
					{
						return true;
					}
					if (PointMath.Distance(segment.MidPoint(), edge.End()) < distance - allowance)
					{
						return true;
					}
					double arcStartToEdge = edge.DistanceTo(segment.Start());
					double arcEndToEdge = edge.DistanceTo(segment.End());
					double arcMidToEdge = edge.DistanceTo(segment.MidPoint());
					double nearestArcDistance = Math.Min(arcStartToEdge, Math.Min(arcEndToEdge, arcMidToEdge));
					if (nearestArcDistance < distance - allowance)
					{
						return true;
					}
				}
				else if (!(segment is EdgeArc) && edge is EdgeArc)
				{
					if (PointMath.Distance(edge.Start(), segment.Start()) < distance - allowance)
					{
						return true;
					}
					if (PointMath.Distance(edge.Start(), segment.End()) < distance - allowance)
					{
						return true;
					}
					if (PointMath.Distance(edge.End(), segment.Start()) < distance - allowance)
					{
						return true;
					}
					if (PointMath.Distance(edge.End(), segment.End()) < distance - allowance)
					{
						return true;
					}
					if (PointMath.Distance(edge.MidPoint(), segment.Start()) < distance - allowance)
					{
						return true;
					}
					if (PointMath.Distance(edge.MidPoint(), segment.End()) < distance - allowance)
					{
						return true;
					}
					double edgeArcStartToSegment = segment.DistanceTo(edge.Start());
					double edgeArcEndToSegment = segment.DistanceTo(edge.End());
					double edgeArcMidToSegment = segment.DistanceTo(edge.MidPoint());
					double nearestEdgeArcDistance = Math.Min(edgeArcStartToSegment, Math.Min(edgeArcEndToSegment, edgeArcMidToSegment));
					if (nearestEdgeArcDistance < distance - allowance)
					{
						return true;
					}
				}
				else if (segment is EdgeArc && edge is EdgeArc)
				{
					if (checkArcs)
					{
						// With checkArcs, arcs wound the same way on separate circles are too
						// close when the gap between the circles is under the threshold and the
						// centre line hits both arcs. For example, centres 10 apart with radii 4
						// and 5 give a gap of 1.
						if (segment.Center() != edge.Center() && segment.IsClockwise() == edge.IsClockwise())
						{
							double gap = PointMath.Distance(segment.Center(), edge.Center()) - (segment.Radius() + edge.Radius());
							if (gap >= 0.0 && gap < distance - allowance)
							{
								Edge link = new Edge(segment.Center(), edge.Center());
								Point[] segmentHits = link.IntersectWith(segment);
								foreach (Point point in segmentHits)
								{
									if (segment.ContainsPoint(point))
									{
										Point[] edgeHits = link.IntersectWith(edge);
										foreach (Point point2 in edgeHits)
										{
											if (edge.ContainsPoint(point2))
											{
												return true;
											}
										}
									}
								}
							}
						}
					}
					if (PointMath.Distance(edge.Start(), segment.Start()) < distance - allowance)
					{
						return true;
					}
					if (PointMath.Distance(edge.Start(), segment.End()) < distance - allowance)
					{
						return true;
					}
					if (PointMath.Distance(edge.End(), segment.Start()) < distance - allowance)
					{
						return true;
					}
					if (PointMath.Distance(edge.End(), segment.End()) < distance - allowance)
					{
						return true;
					}
					if (PointMath.Distance(edge.MidPoint(), segment.Start()) < distance - allowance)
					{
						return true;
					}
					if (PointMath.Distance(edge.MidPoint(), segment.End()) < distance - allowance)
					{
						return true;
					}
					if (PointMath.Distance(segment.MidPoint(), edge.Start()) < distance - allowance)
					{
						return true;
					}
					if (PointMath.Distance(segment.MidPoint(), edge.End()) < distance - allowance)
					{
						return true;
					}
					// After the sampled points, any true crossing of the two arcs also counts as
					// too close.
					Point[] crossings = segment.IntersectWith(edge);
					for (int i = 0; i < crossings.Length; i++)
					{
						Point point = crossings[i];
						if (segment.ContainsPoint(point) && edge.ContainsPoint(point))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A single arc uses its own direction. Otherwise a negative signed area means clockwise.
		/// </summary>
		private bool IsClockwise(List<Edge> run)
		{
			if (run.Count == 1)
			{
				if (run[0].IsArc())
				{
					return run[0].IsClockwise();
				}
			}
			return this.SignedArea(run) < 0.0;
		}

		/// <summary>
		/// Uses the shoelace sum over edge endpoints, so arcs count as their chords. For the square
		/// (0,0),(1,0),(1,1),(0,1) the sum is 2, giving area 1 and counter-clockwise.
		/// </summary>
		private double SignedArea(List<Edge> run)
		{
			double shoelaceSum = 0.0;
			int i = 0;
			while (i < run.Count)
			{
				shoelaceSum += run[i].Start().X * run[i].End().Y;
				shoelaceSum -= run[i].End().X * run[i].Start().Y;
				i++;
			}
			return shoelaceSum / 2.0;
		}

		/// <summary>
		/// Reports whether the run returns to its start. A gap under 10·Epsilon (1e-5) is closed by
		/// adding a tiny edge, so this check can change the run.
		/// </summary>
		private bool IsClosed(List<Edge> run)
		{
			if (run.Count == 1)
			{
				if (run[0].IsFullCircle())
				{
					return true;
				}
			}
			if (run.Count > 0 && run[0].Start() == run[run.Count - 1].End())
			{
				return true;
			}
			if (run.Count > 0 && PointMath.Distance(run[0].Start(), run[run.Count - 1].End()) < PathOutliner.Epsilon * 10.0)
			{
				run.Add(new Edge(run[run.Count - 1].End(), run[0].Start()));
				return true;
			}
			return false;
		}

		private void CloseLoops(List<List<Edge>> runs)
		{
			foreach (List<Edge> run in runs)
			{
				this.CloseLoop(run);
			}
		}

		/// <summary>
		/// If the run does not already close, a straight edge from the last end to the first start
		/// is appended. Empty runs are left as they are.
		/// </summary>
		private void CloseLoop(List<Edge> run)
		{
			if (run.Count > 0 && !this.IsClosed(run))
			{
				run.Add(new Edge(run[run.Count - 1].End(), run[0].Start()));
			}
		}

		/// <summary>
		/// PassCount is the number of decimal places used when OffsetSegments rounds endpoints to
		/// recover an axis direction.
		/// </summary>
		public static int PassCount = 4;

		public static double Epsilon = 1E-06;

		/// <summary>
		/// SampleScale is the factor used for temporary scaling; UnscaleRun divides by it.
		/// </summary>
		public static double SampleScale = 100.0;

		/// <summary>
		/// LimitFactor is the width below which autoScale triggers scaling.
		/// </summary>
		public static double LimitFactor = 2.0;

		/// <summary>
		/// segments holds the source path. PrepareSegments replaces it with its cleaned form, and
		/// the position of each edge is used as the Index of the offset pieces.
		/// </summary>
		private List<Edge> segments;

		private List<List<Edge>> leftContours;

		private List<List<Edge>> rightContours;

		/// <summary>
		/// clockwise is the winding of the cleaned source. PrepareSegments sets it and FilterLoops
		/// compares right-side loops against it.
		/// </summary>
		private bool clockwise;

		/// <summary>
		/// bounds is the box of the cleaned source used by the fast rejection in IsTooCloseWithin.
		/// </summary>
		private Rect bounds;

		/// <summary>
		/// When true, BuildOutline scales geometry up for widths under LimitFactor.
		/// </summary>
		private bool autoScale;

		/// <summary>
		/// Static, so concurrent outliners share the last width, which TessellateArc reads.
		/// </summary>
		private static double currentWidth;

		/// <summary>
		/// coarseArcs chooses a tessellation step of width/2 over radius instead of width/5 over
		/// radius.
		/// </summary>
		private bool coarseArcs = false;
	}
}
