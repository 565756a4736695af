/*
 * Three in-place cleanup passes over this list of arc segments: Simplify, SmoothCorners and
 * ReduceWithTimeBudget. Each pass walks adjacent pairs and merges them by moving one segment's
 * endpoint onto the other's and removing the leftover. After a removal it steps the index back, so
 * the merged segment is checked again against its new neighbour. The passes mutate the segment
 * objects themselves, so any other code holding those segments sees the changed endpoints.
 * ReduceWithTimeBudget also calls ControlHelpers.Initialize whenever more than 250 ms have passed
 * during its loop.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Represents a segmented stroke.
    /// </summary>
    public partial class Polygon2 : List<ArcSegment>
    {

        /// <summary>
        /// Merges axis-aligned lines and removes degenerate segments.
        /// </summary>
        /// <param name="tolerance">The tolerance.</param>
        public void Simplify(double tolerance)
        {
            // An empty or single-segment stroke has no pairs to merge, so it is left untouched.
            if (this.Count < 2) return;

            // This is the first pass. It merges only consecutive flat lines at one height that
            // share an X or a Y within tolerance.
            for (int i = 0; i < this.Count - 1; i++)
            {
                ArcSegment prev = this[i];
                ArcSegment cur = this[i + 1];

                if (!prev.IsLine() || !cur.IsLine()) continue;

                // Both lines must stay at the same height
                if (prev.GetStartPoint().Z != prev.GetEndPoint().Z || prev.GetEndPoint().Z != cur.GetEndPoint().Z) continue;

                // Both lines run along the Y axis
                if (Math.Abs(prev.GetStartPoint().X - prev.GetEndPoint().X) < tolerance &&
                    Math.Abs(prev.GetEndPoint().X - cur.GetEndPoint().X) < tolerance)
                {
                    // For example, with tolerance 0.01, prev (0,0,5)->(0,3,5) and cur
                    // (0,3,5)->(0,7,5) have X differences of 0. Cur becomes (0,0,5)->(0,7,5), and
                    // prev is removed.
                    cur.SetStartPoint(prev.GetStartPoint());
                    // RemoveAt(i) shifts cur down to index i. The i-- undoes the loop's i++, so
                    // the next check pairs the merged segment with its new successor.
                    this.RemoveAt(i--);
                    continue;
                }

                // Both lines run along the X axis
                if (Math.Abs(prev.GetStartPoint().Y - prev.GetEndPoint().Y) < tolerance &&
                    Math.Abs(prev.GetEndPoint().Y - cur.GetEndPoint().Y) < tolerance)
                {
                    cur.SetStartPoint(prev.GetStartPoint());
                    this.RemoveAt(i--);
                }
            }

            // This is the second pass, run on the already merged list. Here the height check
            // compares cur's end with prev's start rather than prev's end.
            for (int i = 0; i < this.Count - 1; i++)
            {
                ArcSegment prev = this[i];
                ArcSegment cur = this[i + 1];

                if (prev.GetStartPoint().Z != prev.GetEndPoint().Z || cur.GetEndPoint().Z != prev.GetStartPoint().Z) continue;

                // Very short line
                if (prev.IsLine() && prev.GetAngularExtent() < tolerance)
                {
                    // A line whose angular extent is below tolerance is absorbed: its start passes
                    // to the following segment, and the line itself is dropped.
                    cur.SetStartPoint(prev.GetStartPoint());
                    this.RemoveAt(i--);
                    continue;
                }

                // Full circle
                if (prev.IsArc && prev.SweepAngle > 359)
                {
                    // An arc sweeping more than 359 degrees is rebuilt from its start and end
                    // points with a null third argument. The i-- revisits the same index, so the
                    // replacement is checked again.
                    base[i] = new ArcSegment(
                        prev.GetStartPoint(),
                        prev.GetEndPoint(),
                        null);
                    i--;
                }
            }

            // The trailing segment has no successor to absorb it in the loops. It is dropped only
            // when its angular extent is exactly zero and it stays at one height.
            if (this.Count > 0 &&
                base[this.Count - 1].GetAngularExtent() == 0 &&
                base[this.Count - 1].GetStartPoint().Z == base[this.Count - 1].GetEndPoint().Z)
            {
                this.RemoveAt(this.Count - 1);
            }
        }

        /// <summary>
        /// Merges consecutive segments that continue in the same direction.
        /// </summary>
        /// <param name="tolerance">The tolerance.</param>
        public void SmoothCorners(double tolerance)
        {
            if (this.Count < 2) return;

            // Direction is start minus end and is not normalized, so the comparisons below work on
            // absolute component differences that depend on segment length.
            Vector3D direction = Point3DExtensions.ToVector(base[0].GetStartPoint()) - Point3DExtensions.ToVector(base[0].GetEndPoint());

            // Leading zero-length segments are removed, but at least one segment always remains.
            // The direction is then recomputed from the new first segment.
            while (Count > 1 && base[0].GetLength() == 0)
            {
                RemoveAt(0);

                if (Count > 0)
                    direction = Point3DExtensions.ToVector(base[0].GetStartPoint()) - Point3DExtensions.ToVector(base[0].GetEndPoint());
            }

            for (int i = 0; i < Count - 1; i++)
            {
                ArcSegment prev = this[i];
                ArcSegment cur = this[i + 1];

                // Zero length segment
                if (cur.GetLength() == 0)
                {
                    // A zero-length successor is removed. The i-- keeps the same prev for the next
                    // comparison, and the direction is left unchanged.
                    RemoveAt(i + 1);
                    i--;
                    continue;
                }

                Vector3D next = Point3DExtensions.ToVector(cur.GetStartPoint()) - Point3DExtensions.ToVector(cur.GetEndPoint());

                // Two of the three components matching is enough. For direction (-2,0,0) and next
                // (-1,0,0), Y and Z both match, so the pair merges. For (-2,0,0) against (0,-2,0),
                // only Z matches, so it does not.
                bool sameDirection =
                    (Math.Abs(direction.X - next.X) < tolerance && Math.Abs(direction.Y - next.Y) < tolerance) ||
                    (Math.Abs(direction.X - next.X) < tolerance && Math.Abs(direction.Z - next.Z) < tolerance) ||
                    (Math.Abs(direction.Z - next.Z) < tolerance && Math.Abs(direction.Y - next.Y) < tolerance);

                if (sameDirection)
                {
                    cur.SetStartPoint(prev.GetStartPoint());
                    RemoveAt(i--);

                    // After a merge at i = 0, i becomes -1, and the loop's i++ returns it to 0.
                    // The clamp stops i from ever starting a round below that.
                    if (i < -1) i = -1;

                    // The merged segment now spans both originals, so its own start-to-end vector
                    // becomes the reference for the next pair.
                    direction = Point3DExtensions.ToVector(cur.GetStartPoint()) - Point3DExtensions.ToVector(cur.GetEndPoint());
                }
                else
                {
                    direction = next;
                }
            }

            // This is the third pass, using exact equality. Here prev is extended to cur's end and
            // cur is removed, which is the reverse of the earlier merges. The branches are
            // exclusive: once X matches, only the X branch decides.
            for (int i = 0; i < Count - 1; i++)
            {
                ArcSegment prev = this[i];
                ArcSegment cur = this[i + 1];

                bool close = false;

                // No change in X
                if (prev.GetStartPoint().X == prev.GetEndPoint().X && prev.GetEndPoint().X == cur.GetEndPoint().X)
                {
                    close =
                        (prev.GetStartPoint().Y == prev.GetEndPoint().Y && prev.GetEndPoint().Y == cur.GetEndPoint().Y) ||
                        (prev.GetStartPoint().Z == prev.GetEndPoint().Z && prev.GetEndPoint().Z == cur.GetEndPoint().Z);
                }
                // No change in Y
                else if (prev.GetStartPoint().Y == prev.GetEndPoint().Y && prev.GetEndPoint().Y == cur.GetEndPoint().Y)
                {
                    close =
                        (prev.GetStartPoint().X == prev.GetEndPoint().X && prev.GetEndPoint().X == cur.GetEndPoint().X) ||
                        (prev.GetStartPoint().Z == prev.GetEndPoint().Z && prev.GetEndPoint().Z == cur.GetEndPoint().Z);
                }
                // No change in Z
                else if (prev.GetStartPoint().Z == prev.GetEndPoint().Z && prev.GetEndPoint().Z == cur.GetEndPoint().Z)
                {
                    close =
                        (prev.GetStartPoint().X == prev.GetEndPoint().X && prev.GetEndPoint().X == cur.GetEndPoint().X) ||
                        (prev.GetStartPoint().Y == prev.GetEndPoint().Y && prev.GetEndPoint().Y == cur.GetEndPoint().Y);
                }

                if (close)
                {
                    prev.SetEndPoint(cur.GetEndPoint());
                    RemoveAt(i + 1);
                    i--;
                }
            }
        }

        /// <summary>
        /// Merges collinear lines, keeping the user interface responsive while it runs.
        /// </summary>
        public void ReduceWithTimeBudget()
        {
            // The threshold applies to the dot product of unit vectors, which is a cosine. For
            // example, a tolerance of 0.001 gives 0.999, which allows a turn of about 2.56
            // degrees.
            double tolerance = 1 - CurveGeometry.Tolerance;

            // Start of the elapsed-time window, in milliseconds, that is measured in the loop.
            int tk = Environment.TickCount;

            if (this.Count < 2) return;

            Vector3D direction = Point3DExtensions.ToVector(base[0].GetStartPoint()) - Point3DExtensions.ToVector(base[0].GetEndPoint());

            while (Count > 1 && base[0].GetLength() == 0)
            {
                RemoveAt(0);

                if (Count > 0)
                    direction = Point3DExtensions.ToVector(base[0].GetStartPoint()) - Point3DExtensions.ToVector(base[0].GetEndPoint());
            }

            // Normalizing makes the later dot product equal to the cosine of the angle between the
            // segments.
            direction.Normalize();

            for (int i = 0; i < Count - 1; i++)
            {
                ArcSegment prev = this[i];
                ArcSegment cur = this[i + 1];

                if (cur.GetLength() == 0)
                {
                    RemoveAt(i + 1);
                    i--;
                }
                else
                {
                    Vector3D next = Point3DExtensions.ToVector(cur.GetStartPoint()) - Point3DExtensions.ToVector(cur.GetEndPoint());
                    next.Normalize();

                    // Only line pairs merge. When either segment is an arc, the direction simply
                    // moves on to next.
                    if (prev.IsLine() && cur.IsLine())
                    {
                        // Both vectors are unit length, so dot12 equals 1 when the segments point
                        // the same way and falls as the angle between them grows.
                        double dot12 = Vector3D.DotProduct(direction, next);

                        // These two vectors have a small angle difference (so they are collinear)
                        if (dot12 >= tolerance && dot12 <= 1)
                        {
                            cur.SetStartPoint(prev.GetStartPoint());
                            RemoveAt(i--);

                            if (i < -1) i = -1;

                            direction = Point3DExtensions.ToVector(cur.GetStartPoint()) - Point3DExtensions.ToVector(cur.GetEndPoint());
                            direction.Normalize();
                        }
                        else
                        {
                            direction = next;
                        }
                    }
                    else
                    {
                        direction = next;
                    }
                }

                // Once more than 250 ms have passed since the last reset,
                // ControlHelpers.Initialize is called and the window starts again.
                if (Environment.TickCount - tk > 250)
                {
                    ControlHelpers.Initialize();
                    tk = Environment.TickCount;
                }
            }
        }
    }
}
