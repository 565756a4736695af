/*
 * Tidies a contour of ArcEdge segments in place by joining or dropping neighbouring edges. Each of
 * the three methods walks adjacent pairs. On a merge it moves one edge's start or end so the path
 * stays connected, removes the other edge, and steps the index back so the new pair is checked
 * again. Simplify uses a tolerance on flat lines and near-full arcs, and SmoothCorners compares
 * raw direction vectors. MergeShortSegments joins lines whose unit directions match exactly and
 * calls ViewRefresher.Refresh at intervals while it runs.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media.Media3D;

    public partial class Contour : List<ArcEdge>
    {
        /// <summary>
        /// Joins flat lines that keep their X or Y within the accuracy, drops short flat lines,
        /// replaces full-circle arcs by lines and removes a closing segment of zero length.
        /// </summary>
        /// <param name="accuracy">the tolerance used for the comparisons</param>
        public void Simplify(double accuracy)
        {
            if (Count < 2)
                return;

            for (int index = 0; index < Count - 1; index++)
            {
                ArcEdge current = this[index];
                ArcEdge next = this[index + 1];
                if (!current.IsLine() || !next.IsLine())
                    continue;
                // Only pairs lying in one Z plane are joined, and Z is compared exactly rather
                // than within accuracy.
                if (current.StartPoint().Z != current.EndPoint().Z || current.EndPoint().Z != next.EndPoint().Z)
                    continue;

                // With accuracy 0.01, the lines (0,0)→(0.005,5)→(0.008,9) have X differences of
                // 0.005 and 0.003, so they become one line from (0,0) to (0.008,9).
                bool sameX = Math.Abs(current.StartPoint().X - current.EndPoint().X) < accuracy
                    && Math.Abs(current.EndPoint().X - next.EndPoint().X) < accuracy;
                bool sameY = Math.Abs(current.StartPoint().Y - current.EndPoint().Y) < accuracy
                    && Math.Abs(current.EndPoint().Y - next.EndPoint().Y) < accuracy;
                if (sameX || sameY)
                {
                    next.StartPoint(current.StartPoint());
                    // Decrementing here undoes the loop's increment, so the extended next edge is
                    // compared with its own follower and a run of such lines collapses into one.
                    RemoveAt(index--);
                }
            }

            for (int index = 0; index < Count - 1; index++)
            {
                ArcEdge current = this[index];
                ArcEdge next = this[index + 1];
                if (current.StartPoint().Z != current.EndPoint().Z || next.EndPoint().Z != current.StartPoint().Z)
                    continue;

                // A line shorter than accuracy is removed, and the following edge is stretched
                // back to its start so no gap opens.
                if (current.IsLine() && current.ArcLength() < accuracy)
                {
                    next.StartPoint(current.StartPoint());
                    RemoveAt(index--);
                }
                else if (current.IsArc && current.SweepAngle > 359d)
                {
                    // An arc sweeping more than 359 degrees becomes a line between its end points.
                    // Revisiting the slot lets the second pass drop that line if it is shorter
                    // than accuracy.
                    this[index] = new ArcEdge(current.StartPoint(), current.EndPoint(), null);
                    index--;
                }
            }

            // Only a last edge of exactly zero length is removed here, not one merely shorter than
            // accuracy.
            if (Count > 0 && this[Count - 1].ArcLength() == 0d && this[Count - 1].StartPoint().Z == this[Count - 1].EndPoint().Z)
                RemoveAt(Count - 1);
        }

        /// <summary>
        /// Removes zero-length segments and joins neighbours whose directions agree in two of three axes,
        /// then joins consecutive segments that stay on the same value in two of three axes.
        /// </summary>
        /// <param name="accuracy">the tolerance used for comparing directions</param>
        public void SmoothCorners(double accuracy)
        {
            if (Count < 2)
                return;

            // direction holds start minus end of the edge now at index and is carried across
            // iterations, so after a merge it describes the merged edge.
            Vector3D direction = this[0].StartPoint() - this[0].EndPoint();
            while (Count > 1 && this[0].Length() == 0d)
            {
                RemoveAt(0);
                direction = this[0].StartPoint() - this[0].EndPoint();
            }

            for (int index = 0; index < Count - 1; index++)
            {
                ArcEdge current = this[index];
                ArcEdge next = this[index + 1];
                // A zero-length follower is removed and the same current edge is retried against
                // its new neighbour, with direction unchanged.
                if (next.Length() == 0d)
                {
                    RemoveAt(index + 1);
                    index--;
                    continue;
                }

                Vector3D nextDirection = next.StartPoint() - next.EndPoint();
                bool sameX = Math.Abs(direction.X - nextDirection.X) < accuracy;
                bool sameY = Math.Abs(direction.Y - nextDirection.Y) < accuracy;
                bool sameZ = Math.Abs(direction.Z - nextDirection.Z) < accuracy;
                // The vectors are not normalised, and two agreeing components suffice. With
                // accuracy 0.1, (-1,0,0) and (-1,-3,0) agree in X and Z and are merged.
                if (sameX && sameY || sameX && sameZ || sameY && sameZ)
                {
                    next.StartPoint(current.StartPoint());
                    RemoveAt(index--);
                    direction = next.StartPoint() - next.EndPoint();
                }
                else
                {
                    direction = nextDirection;
                }
            }

            for (int index = 0; index < Count - 1; index++)
            {
                ArcEdge current = this[index];
                ArcEdge next = this[index + 1];
                // Exact equality in two axes means both edges run parallel to the third axis, so
                // current is stretched to next's end and next is removed.
                bool sameX = current.StartPoint().X == current.EndPoint().X && current.EndPoint().X == next.EndPoint().X;
                bool sameY = current.StartPoint().Y == current.EndPoint().Y && current.EndPoint().Y == next.EndPoint().Y;
                bool sameZ = current.StartPoint().Z == current.EndPoint().Z && current.EndPoint().Z == next.EndPoint().Z;
                if (sameX && sameY || sameX && sameZ || sameY && sameZ)
                {
                    current.EndPoint(next.EndPoint());
                    RemoveAt(index + 1);
                    index--;
                }
            }
        }

        /// <summary>
        /// Removes zero-length segments and joins consecutive lines that point exactly the same way.
        /// </summary>
        public void MergeShortSegments()
        {
            // Tick count in milliseconds; the loop refreshes the view once more than 250 ms have
            // passed since the last refresh.
            int lastRefresh = Environment.TickCount;
            if (Count < 2)
                return;

            Vector3D direction = this[0].StartPoint() - this[0].EndPoint();
            while (Count > 1 && this[0].Length() == 0d)
            {
                RemoveAt(0);
                direction = this[0].StartPoint() - this[0].EndPoint();
            }
            // Unit vectors let the dot product reach 1 only when the directions coincide; the test
            // needs exactly 1, so components must round alike.
            direction.Normalize();

            for (int index = 0; index < Count - 1; index++)
            {
                ArcEdge current = this[index];
                ArcEdge next = this[index + 1];
                if (next.Length() == 0d)
                {
                    RemoveAt(index + 1);
                    index--;
                }
                else
                {
                    Vector3D nextDirection = next.StartPoint() - next.EndPoint();
                    nextDirection.Normalize();
                    if (current.IsLine() && next.IsLine() && Vector3D.DotProduct(direction, nextDirection) == 1d)
                    {
                        next.StartPoint(current.StartPoint());
                        RemoveAt(index--);
                    }
                    // After a merge, the stretched next edge keeps nextDirection, so this value
                    // still describes it.
                    direction = nextDirection;
                }

                if (Environment.TickCount - lastRefresh > 250)
                {
                    ViewRefresher.Refresh();
                    lastRefresh = Environment.TickCount;
                }
            }
        }
    }
}
