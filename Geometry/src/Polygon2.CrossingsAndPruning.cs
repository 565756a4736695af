/*
 * Finds where a SlopeLine crosses the polygon's segments and simplifies the segment chain.
 * ToPoints and ToPointsTracked test each segment by kind: straight lines via a line-line
 * intersection, arcs via a circle intersection filtered to the arc, and other segments via every
 * circle crossing unfiltered. ToPointsTracked also records which segment each crossing came from.
 * PruneSegments and TrimSegments merge consecutive collinear axis-aligned lines by stretching the
 * later segment back to the earlier one's start. TrimSegments then also drops short lines and
 * rebuilds arcs sweeping past 359 degrees.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class Polygon2 : List<ArcSegment>
    {
        public List<Point3D> ToPoints(SlopeLine line)
        {
            List<Point3D> points = new List<Point3D>();
            foreach (ArcSegment segment in this)
            {
                if (segment.IsLine())
                {
                    Point3D intersection = line.IntersectWith(new SlopeLine(segment.GetStartPoint(), segment.GetEndPoint()));
                    // HasIntersection is read from the line after IntersectWith runs, so it
                    // reflects that call's outcome.
                    if (line.HasIntersection)
                    {
                        // The intersection's Z is set to the segment's start height before
                        // ContainsPoint, so the containment test runs at the segment's level.
                        intersection.Z = segment.GetStartPoint().Z;
                        if (segment.ContainsPoint(intersection))
                        {
                            points.Add(intersection);
                        }
                    }
                }

                else
                {
                    if (segment.IsArc)
                    {
                        // Circle crossings lie on the full circle, so each is kept only if
                        // ContainsPoint places it on the arc's span.
                        Point3D[] candidates = line.IntersectCircle(segment.GetCenterPoint(), segment.Radius);
                        for (int i = 0; i < candidates.Length; i++)
                        {
                            Point3D candidate = candidates[i];
                            if (segment.ContainsPoint(candidate))
                            {
                                points.Add(candidate);
                            }
                        }
                    }

                    else
                    {
                        // These segments are neither lines nor arcs, and every crossing with their
                        // circle is added without a containment check.
                        points.AddRange(line.IntersectCircle(segment.GetCenterPoint(), segment.Radius));
                    }
                }
            }

            return points;
        }

        /// <summary>
        /// Each point added is paired with an entry in indices holding its segment's position in
        /// this polygon, so points[k] came from this[indices[k]]. The list is appended to, not
        /// cleared.
        /// </summary>
        public List<Point3D> ToPointsTracked(SlopeLine line, List<int> indices)
        {
            List<Point3D> points = new List<Point3D>();
            int index = 0;
            foreach (ArcSegment segment in this)
            {
                if (segment.IsLine())
                {
                    Point3D intersection = line.IntersectWith(new SlopeLine(segment.GetStartPoint(), segment.GetEndPoint()));
                    // Unlike ToPoints, this path does not consult line.HasIntersection, so only
                    // ContainsPoint filters the result.
                    intersection.Z = segment.GetStartPoint().Z;
                    if (segment.ContainsPoint(intersection))
                    {
                        points.Add(intersection);
                        indices.Add(index);
                    }
                }

                else
                {
                    if (segment.IsArc)
                    {
                        Point3D[] candidates = line.IntersectCircle(segment.GetCenterPoint(), segment.Radius);
                        for (int i = 0; i < candidates.Length; i++)
                        {
                            Point3D candidate = candidates[i];
                            if (segment.ContainsPoint(candidate))
                            {
                                points.Add(candidate);
                                indices.Add(index);
                            }
                        }
                    }

                    else
                    {
                        Point3D[] crossings = line.IntersectCircle(segment.GetCenterPoint(), segment.Radius);
                        points.AddRange(crossings);
                        // One entry is added for each crossing the full circle gives.
                        for (int i = 0; i < crossings.Length; i++)
                        {
                            indices.Add(index);
                        }
                    }
                }

                // The counter advances once per segment, whether or not it produced any points.
                index++;
            }

            return points;
        }

        public void PruneSegments()
        {
            // Polygons of two or fewer segments are left as they are.
            if (Count > 2)
            {
                for (int i = 0; i < Count - 1; i++)
                {
                    ArcSegment current = this[i];
                    ArcSegment next = this[i + 1];
                    if (current.IsLine() && next.IsLine())
                    {
                        Point3D start = current.GetStartPoint();
                        Point3D end = current.GetEndPoint();
                        Point3D nextEnd = next.GetEndPoint();
                        bool sameX = start.X == end.X && end.X == nextEnd.X;
                        bool sameY = start.Y == end.Y && end.Y == nextEnd.Y;
                        bool sameZ = start.Z == end.Z && end.Z == nextEnd.Z;
                        // The merge applies when all three points share Z and either X or Y, as in
                        // (0,0,0)->(1,0,0)->(2,0,0), or when they share both X and Y, which is a
                        // purely vertical run.
                        if ((sameZ && (sameX || sameY)) || (sameX && sameY))
                        {
                            // The later segment takes over the earlier one's start, so
                            // (0,0,0)->(2,0,0) replaces the pair.
                            next.SetStartPoint(current.GetStartPoint());
                            // Decrementing i makes the loop test the merged segment at the same
                            // index against its new successor, so runs longer than two collapse
                            // fully.
                            RemoveAt(i--);
                        }
                    }
                }
            }
        }

        public void TrimSegments(double tolerance)
        {
            if (Count >= 2)
            {
                for (int i = 0; i < Count - 1; i++)
                {
                    ArcSegment current = this[i];
                    ArcSegment next = this[i + 1];
                    if (current.IsLine() && next.IsLine())
                    {
                        Point3D start = current.GetStartPoint();
                        Point3D end = current.GetEndPoint();
                        Point3D nextEnd = next.GetEndPoint();
                        // This pass merges only runs that keep a constant Z and share X or Y, not
                        // vertical runs.
                        if (start.Z == end.Z && end.Z == nextEnd.Z)
                        {
                            bool sameX = start.X == end.X && end.X == nextEnd.X;
                            bool sameY = start.Y == end.Y && end.Y == nextEnd.Y;
                            if (sameX || sameY)
                            {
                                next.SetStartPoint(current.GetStartPoint());
                                RemoveAt(i--);
                            }
                        }
                    }
                }

                for (int j = 0; j < Count - 1; j++)
                {
                    ArcSegment segment = this[j];
                    ArcSegment following = this[j + 1];
                    // A short line's start moves onto the following segment, so the chain stays
                    // connected. The last segment is never tested here because nothing follows it.
                    if (segment.IsLine() && segment.GetLength() < tolerance)
                    {
                        following.SetStartPoint(segment.GetStartPoint());
                        RemoveAt(j--);
                    }

                    else
                    {
                        if (segment.IsArc && segment.SweepAngle > 359d)
                        {
                            // An arc sweeping past 359 degrees is rebuilt from its own start and
                            // end points with a null third argument.
                            this[j] = new ArcSegment(segment.GetStartPoint(), segment.GetEndPoint(), null);
                            // Stepping j back makes the replacement go through the same tests at
                            // the same index.
                            j--;
                        }
                    }
                }

                if (Count > 0)
                {
                    // The last segment is dropped only when its length is exactly zero, since the
                    // loops above stop before it.
                    if (this[Count - 1].GetLength() == 0d)
                    {
                        RemoveAt(Count - 1);
                    }
                }
            }
        }
    }
}
