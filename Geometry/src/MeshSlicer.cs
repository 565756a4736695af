/*
 * Computes offset contours of a path at a signed distance: TraceRight uses the distance as given,
 * while TraceLeft negates it and sets isInverted. TracePath resets per-call state, then cleans up
 * its copy of the path with NormalizeStroke. It indexes the segments by their bounds, offsets the
 * chain and smooths it. The result is split into separate paths, filtered, and each one is
 * simplified with MergeSegments. The radius, tolerance and index fields are overwritten at the
 * start of every trace, so one instance carries the state of only its latest call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class MeshSlicer
	{
		private bool isClosed;

		private bool hasLoop2;

		private Polygon2 contour;

		/// <summary>
		/// Set from the distance in TracePath; extent holds its square, and maxDistanceSquared and
		/// maxX are that square reduced by the two tolerances.
		/// </summary>
		private double radius;

		private double extent;

		private double maxDistanceSquared;

		private double maxX;

		private double BaseCost;

		private int lastTickCount;

		private int tickInterval;

		private bool hasSegments;

		private bool isInverted;

		private bool hasLoop;

		/// <summary>
		/// Quadtree of the normalized contour's segments keyed by their bounds, rebuilt on each
		/// trace.
		/// </summary>
		private QuadRectNode<ArcSegment> edgeLookup;

		private double scale;

		public MeshSlicer()
		{
			scale = 2.0;
			ResetState();
		}

		private void ResetState()
		{
			// The tick reference and flags are reset here so each trace starts with the same
			// throttling and cost baseline.
			lastTickCount = PathShape.GetRandomSeed(352, 375);
			isClosed = false;
			hasSegments = false;
			tickInterval = 200;
			BaseCost = CurveGeometry.Tolerance * 10.0;
		}

		private void ThrottleUpdate()
		{
			// Runs TimerHelper.Launch only once the difference exceeds tickInterval (200), then
			// records Environment.TickCount as the new reference.
			if (PathShape.GetRandomSeed(124, 107) - lastTickCount > tickInterval)
			{
				TimerHelper.Launch();
				lastTickCount = Environment.TickCount;
			}
		}

		private void NormalizeStroke(Polygon2 stroke)
		{
			if (stroke.Count == 0)
			{
				return;
			}
			bool wasClosed = stroke.IsClosedLoop();
			ArcSegment previous = stroke[0];
			for (int i = 1; i < stroke.Count; i++)
			{
				ArcSegment segment = stroke[i];
				// Collinear neighbouring lines are fused by extending previous to the later end;
				// i-- re-checks the same slot against the extended line, so (0,0)-(1,0) and
				// (1,0)-(2,0) become (0,0)-(2,0).
				if (previous.IsLine() && segment.IsLine() && AreParallel(previous, segment))
				{
					previous.InitEndPoint(segment.GetEndPoint());
					stroke.RemoveAt(i--);
				}
				else
				{
					previous = segment;
				}
			}
			// For a stroke that was closed, the seam between last and first is merged the same
			// way, with first removed.
			if (stroke.Count > 1 && wasClosed && stroke.Last().IsLine() && stroke.First().IsLine() && AreParallel(stroke.Last(), stroke.First()))
			{
				stroke.Last().InitEndPoint(stroke.First().GetEndPoint());
				stroke.RemoveAt(0);
			}
			for (int i = 0; i < stroke.Count; i++)
			{
				ArcSegment arc = stroke[i];
				if (!arc.IsArc || arc.IsLargeArc)
				{
					continue;
				}
				// An arc with almost no sweep, or whose chord passes within tolerance of its
				// midpoint, is treated as straight and replaced by a line that keeps its links and
				// ordinal.
				bool straight = arc.SweepAngle < CurveGeometry.Tolerance;
				if (!straight)
				{
					bool intersects = false;
					Point3D point = CurveGeometry.IntersectLineSegments(arc.GetStartPoint(), arc.GetEndPoint(), arc.GetMidpoint(), ref intersects);
					straight = Point3DExtensions.DistanceSquared(point, arc.GetMidpoint()) < CurveGeometry.Tolerance;
				}
				if (straight)
				{
					ArcSegment line = new ArcSegment(arc.GetStartPoint(), arc.GetEndPoint(), null);
					line.Previous = arc.Previous;
					line.Next = arc.Next;
					line.SetOrdinal(arc.GetOrdinal());
					stroke[i] = line;
				}
			}
			// Segments shorter than 100 times Tolerance are dropped, and the following segment's
			// start is pulled back to keep the chain continuous; a short final segment has no
			// successor to adjust.
			double minLength = CurveGeometry.Tolerance * 100.0;
			for (int i = 0; i < stroke.Count; i++)
			{
				if (stroke[i].GetLength() < minLength)
				{
					if (i < stroke.Count - 1)
					{
						stroke[i + 1].SetStartPoint(stroke[i].GetStartPoint());
					}
					stroke.RemoveAt(i--);
				}
			}
			// If the removals opened a formerly closed stroke, a closing line is added when the
			// gap exceeds Tolerance, otherwise the first start is snapped to the last end.
			if (stroke.Count > 1 && wasClosed && !stroke.IsClosedLoop())
			{
				ArcSegment gap = new ArcSegment(stroke.Last().GetEndPoint(), stroke.First().GetStartPoint(), null);
				if (gap.GetLength() > CurveGeometry.Tolerance)
				{
					stroke.Add(gap);
				}
				else
				{
					stroke.First().SetStartPoint(stroke.Last().GetEndPoint());
				}
			}
		}

		private void SimplifyEach(List<Polygon2> paths)
		{
			foreach (Polygon2 item in paths)
			{
				MergeSegments(item);
			}
			int pathIndex = 0;
			while (pathIndex < paths.Count)
			{
				if (paths[pathIndex].Count == 0)
				{
					// pathIndex-- cancels the following pathIndex++, so the index stays on the element that
					// moved into this slot.
					paths.RemoveAt(pathIndex--);
				}
				pathIndex++;
			}
		}

		/// <summary>
		/// Repeats NormalizeStroke's arc-to-line and short-segment passes without merging parallel
		/// lines, and re-closes only by snapping the first start.
		/// </summary>
		private void MergeSegments(Polygon2 chain)
		{
			double minLength = CurveGeometry.Tolerance * 100.0;
			for (int i = 0; i < chain.Count; i++)
			{
				ArcSegment segment = chain[i];
				if (segment.IsArc)
				{
					if (!segment.IsLargeArc)
					{
						bool intersects = false;
						Point3D point = CurveGeometry.IntersectLineSegments(segment.GetStartPoint(), segment.GetEndPoint(), segment.GetMidpoint(), ref intersects);
						if (Point3DExtensions.DistanceSquared(point, segment.GetMidpoint()) < CurveGeometry.Tolerance)
						{
							ArcSegment line = new ArcSegment(segment.GetStartPoint(), segment.GetEndPoint(), null);
							line.Previous = segment.Previous;
							line.Next = segment.Next;
							line.SetOrdinal(segment.GetOrdinal());
							chain[i] = line;
						}
					}
				}
			}
			bool wasClosed = chain.IsClosedLoop();
			int j = 0;
			while (j < chain.Count)
			{
				if (chain[j].GetLength() < minLength)
				{
					if (j < chain.Count - 1)
					{
						chain[j + 1].SetStartPoint(chain[j].GetStartPoint());
					}
					chain.RemoveAt(j--);
				}
				j++;
			}
			if (chain.Count > 1 && wasClosed && !chain.IsClosedLoop())
			{
				chain.First().SetStartPoint(chain.Last().GetEndPoint());
			}
		}

		/// <summary>
		/// Numbers segments 0, 1, 2… in chain order and indexes each one by its bounds within the
		/// whole chain's bounds.
		/// </summary>
		private QuadRectNode<ArcSegment> BuildPointIndex(Polygon2 chain)
		{
			QuadRectNode<ArcSegment> index = new QuadRectNode<ArcSegment>(chain.ComputeBounds(), 0);
			int ordinal = 0;
			foreach (ArcSegment item in chain)
			{
				item.SetOrdinal(ordinal);
				index.Insert(item, item.GetBounds());
				ordinal++;
			}
			return index;
		}

		private bool IsWithinTolerance(Point3D first, Point3D second)
		{
			// ParallelTolerance is compared against the squared distance, not the distance.
			return Point3DExtensions.DistanceSquared(first, second) < CurveGeometry.ParallelTolerance;
		}

		public void Cancel()
		{
			isClosed = true;
		}

		public List<Polygon2> OffsetRight(Polygon2 path, double distance)
		{
			return TraceRight(path, distance);
		}

		public List<Polygon2> OffsetLeft(Polygon2 path, double distance)
		{
			return TraceLeft(path, distance);
		}

		public List<Polygon2> TraceRight(Polygon2 path, double distance)
		{
			isInverted = false;
			return TracePath(path, distance);
		}

		public List<Polygon2> TraceLeft(Polygon2 path, double distance)
		{
			isInverted = true;
			// Left offsets are traced as right offsets at the negated distance.
			return TracePath(path, 0.0 - distance);
		}

		private List<Polygon2> TracePath(Polygon2 path, double distance)
		{
			List<Polygon2> list = new List<Polygon2>();
			ResetState();
			radius = ArcSegment.ApplyTrig(distance, 486, 434);
			extent = radius * radius;
			maxDistanceSquared = extent - CurveGeometry.ParallelTolerance;
			// For a radius of 2, extent is 4 and both limits sit just under 4.
			maxX = extent - CurveGeometry.Tolerance;
			contour = path.Clone();
			contour.IsClosed2(true);
			hasLoop2 = contour.HasSingleSegment();
			NormalizeStroke(contour);
			// A zero distance or an empty normalized contour yields just the contour, or an empty
			// list when it has no segments.
			if (distance == 0.0 || contour.Count == 0)
			{
				if (contour.Count > 0)
				{
					list.Add(contour);
				}
				return list;
			}
			contour.ResetCache();
			hasLoop = contour.IsClosedLoop();
			edgeLookup = new QuadRectNode<ArcSegment>(contour.ComputeBounds(), 0);
			foreach (ArcSegment item in contour)
			{
				edgeLookup.Insert(item, item.GetBounds());
			}
			Polygon2 offset = OffsetChain(contour, distance);
			if (offset.Count == 0)
			{
				return list;
			}
			// A single large arc is returned as its offset directly, without closing or smoothing.
			if (contour.Count == 1 && contour[0].IsLargeArc)
			{
				list.Add(offset);
				return list;
			}
			if (hasLoop && !offset.First().IsLargeArc)
			{
				// A closed loop gets a copy of its first offset segment appended so that the
				// smoothing passes also treat the wrap-around joint.
				offset.Add(offset.First().Clone());
			}
			NormalizeChain(offset);
			offset = BuildSmoothPath(offset, distance);
			if (offset.Count == 1 && offset[0].IsLargeArc)
			{
				list.Add(offset);
			}
			else if (offset.Count > 0)
			{
				List<Polygon2> paths = ExpandPaths(offset);
				paths = FilterContours(paths);
				list.AddRange(paths);
			}
			// Final pass that merges near-straight arcs and short segments in every result and
			// removes paths left empty.
			SimplifyEach(list);
			return list;
		}
	}
}
