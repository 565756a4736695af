/*
 * Orders point nodes by how far along x's segment they lie: straight distance from the start for
 * lines, swept angle from the start for arcs.
 */
using System.Collections.Generic;

namespace Geometry
{
	public class PositionComparer2 : IComparer<GraphNode>
	{
		public int Compare(GraphNode x, GraphNode y)
		{
			ArcEdge segment = x.Segment;
			if (segment.IsLine())
			{
				if (VectorMath.DistanceBetween(segment.StartPoint(), x.Position) < VectorMath.DistanceBetween(segment.StartPoint(), y.Position))
				{
					return -1;
				}
				if (VectorMath.DistanceBetween(segment.StartPoint(), x.Position) > VectorMath.DistanceBetween(segment.StartPoint(), y.Position))
				{
					return 1;
				}
				return 0;
			}
			// Segments that are neither line nor arc leave every pair equal.
			if (!segment.IsArc)
			{
				return 0;
			}
			// Arcs from the segment start to each point share its center and direction, so a
			// larger SweepAngle means further along.
			ArcEdge first = new ArcEdge(segment.StartPoint(), segment.Center(), x.Position, segment.IsClockwise, null);
			ArcEdge second = new ArcEdge(segment.StartPoint(), segment.Center(), y.Position, segment.IsClockwise, null);
			if (first.SweepAngle < second.SweepAngle)
			{
				return -1;
			}
			if (first.SweepAngle > second.SweepAngle)
			{
				return 1;
			}
			return 0;
		}

		public PositionComparer2()
		{
		}
	}
}
