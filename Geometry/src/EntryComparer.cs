/*
 * Orders contour entries first by Index. Entries with the same index are then ordered by how far
 * along their segment each Position lies. For a line segment this is the straight-line distance
 * from the segment start. For an arc segment it is the sweep angle from the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Geometry
{
    public class EntryComparer : IComparer<Contour.ContourInfo>
    {
        public int Compare(Contour.ContourInfo x, Contour.ContourInfo y)
        {
            if (x.Index != y.Index)
            {
                if (x.Index < y.Index)
                {
                    return -1;
                }
                return 1;
            }

            // Positions that PathBuilder2.PointsEqual treats as equal compare as 0 before any
            // distance test.
            if (PathBuilder2.PointsEqual(x.Position, y.Position, 730, 678))
            {
                return 0;
            }

            if (x.Segment.IsLine())
            {
                // From here ties never return 0: equal distances give -1.
                if (VectorMath.DistanceBetween(x.Segment.StartPoint(), x.Position) > VectorMath.DistanceBetween(y.Segment.StartPoint(), y.Position))
                {
                    return 1;
                }
                return -1;
            }

            // Builds a temporary arc from the segment start to the position, so its sweep angle
            // measures progress along the original arc.
            ArcEdge firstArc = new ArcEdge(x.Segment.StartPoint(), x.Segment.Center(), x.Position, x.Segment.IsClockwise, null);
            ArcEdge secondArc = new ArcEdge(y.Segment.StartPoint(), y.Segment.Center(), y.Position, y.Segment.IsClockwise, null);
            if (firstArc.SweepAngle > secondArc.SweepAngle)
            {
                return 1;
            }
            return -1;
        }
    }
}
