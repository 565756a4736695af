/*
 * Cleans up and reshapes a contour, a list of ArcEdge segments. It merges redundant neighbouring
 * edges, groups loose edges into connected chains, moves or scales them, and joins two closed
 * contours when one's bounds enclose the other's. TrimOverlaps and ComputeNormal edit the list in
 * place, stepping the index back after each removal so the merged edge is compared with its new
 * neighbour. ChainEdges and JoinWith build new contour lists, and JoinWith returns an empty list
 * whenever its preconditions fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class Contour : List<ArcEdge>
    {
        /// <summary>
        /// Merges two neighbouring edges when the first's start, the shared point and the second's
        /// end agree in two coordinates, so all three lie on one axis-parallel line. Example:
        /// (0,0,0), (5,0,0) and (9,0,0) match in Y and Z, so the first edge is stretched to end at
        /// (9,0,0) and the second is removed.
        /// </summary>
        public void TrimOverlaps()
        {
            for (int i = 0; i < this.Count - 1; i++)
            {
                ArcEdge first = this[i];
                ArcEdge second = this[i + 1];
                Point3D startPoint = first.StartPoint();
                Point3D middlePoint = first.EndPoint();
                Point3D endPoint = second.EndPoint();

                bool sameX = startPoint.X == middlePoint.X && middlePoint.X == endPoint.X;
                bool sameY = startPoint.Y == middlePoint.Y && middlePoint.Y == endPoint.Y;
                bool sameZ = startPoint.Z == middlePoint.Z && middlePoint.Z == endPoint.Z;

                bool hasRemove = (sameX && sameY) || (sameX && sameZ) || (sameY && sameZ);

                if (hasRemove)
                {
                    first.EndPoint(second.EndPoint());
                    RemoveAt(i + 1);
                    // Step back so the lengthened edge is tested again against its new successor.
                    i--;
                }
            }
        }

        /// <summary>
        /// Removes zero-length edges and fuses touching collinear lines, or touching arcs with the
        /// same centre and direction. Requires at least one edge, since this[0] is read before any
        /// check. The direction variable holds the start-minus-end unit vector of the last line
        /// seen.
        /// </summary>
        public void ComputeNormal()
        {
            int startTime = Environment.TickCount;

            Vector3D direction = VectorMath.ToVector(this[0].StartPoint()) - VectorMath.ToVector(this[0].EndPoint());

            // Drop leading zero-length edges, but keep at least one so this[0] stays valid.
            while (this.Count > 1 && this[0].Length() == 0)
            {
                RemoveAt(0);
                direction = VectorMath.ToVector(this[0].StartPoint()) - VectorMath.ToVector(this[0].EndPoint());
            }

            direction.Normalize();

            for (int i = 0; i < this.Count - 1; i++)
            {
                ArcEdge current = this[i];
                ArcEdge next = this[i + 1];

                if (next.Length() == 0)
                {
                    RemoveAt(i + 1);
                    i--;
                }
                else if (current.IsLine() && next.IsLine())
                {
                    Vector3D nextDirection = VectorMath.ToVector(next.StartPoint()) - VectorMath.ToVector(next.EndPoint());
                    nextDirection.Normalize();

                    // A rounded dot product of 1 means the two unit directions point the same way,
                    // so the lines are collinear and can be fused.
                    double dot = DrillToolpath2.Round(direction.X * nextDirection.X + direction.Y * nextDirection.Y + direction.Z * nextDirection.Z);
                    if (dot == 1)
                    {
                        next.StartPoint(current.StartPoint());
                        // RemoveAt(i--) removes the current edge and steps back, so the extended
                        // next edge, now at index i, is compared with its own successor.
                        RemoveAt(i--);
                    }

                    direction = nextDirection;
                }
                else if (current.IsArc && next.IsArc)
                {
                    if (current.EndPoint() == next.StartPoint()
                        && current.Center() == next.Center()
                        && current.IsClockwise == next.IsClockwise)
                    {
                        next.StartPoint(current.StartPoint());
                        RemoveAt(i--);
                    }
                }
                else if (next.IsLine())
                {
                    // Moving from an arc to a line resets the reference direction to that line.
                    direction = VectorMath.ToVector(next.StartPoint()) - VectorMath.ToVector(next.EndPoint());
                    direction.Normalize();
                }

                // Calls ViewRefresher.DoEvents at most about once every 250 ms of TickCount time
                // during long loops.
                if (Environment.TickCount - startTime > 250)
                {
                    ViewRefresher.DoEvents();
                    startTime = Environment.TickCount;
                }
            }
        }

        /// <summary>
        /// Splits the edges into connected chains. Each chain starts from the first unused edge and
        /// grows at its tail or head with any edge whose endpoint lies within Tolerances.Epsilon,
        /// reversing that edge when needed so it runs in chain order. Tail matches are tried before
        /// head matches, and each finished chain is trimmed with 1e-05.
        /// </summary>
        public List<Contour> ChainEdges()
        {
            var result1 = new List<Contour>();

            // With no edges the result is an empty list.
            if (this.Count > 0)
            {
                Contour remaining = new Contour(this);

                while (remaining.Count > 0)
                {
                    var result2 = new Contour();
                    result1.Add(result2);

                    var PStart = remaining[0];
                    var PEnd = remaining[0];
                    result2.Add(PStart);

                    remaining.RemoveAt(0);

                    for (int i = 0; i < remaining.Count; i++)
                    {
                        var two = remaining[i];

                        if (VectorMath.Distance(two.StartPoint(), PEnd.EndPoint()) < Tolerances.Epsilon) //decide to insert into the end
                        {
                            result2.Add(two);
                            PEnd = two;

                            remaining.RemoveAt(i);
                            // Restart the scan from index 0, because the new chain end may now
                            // match an edge skipped earlier; a chain is finished only after a full
                            // pass finds no match.
                            i = -1;
                        }
                        else if (VectorMath.Distance(two.EndPoint(), PEnd.EndPoint()) < Tolerances.Epsilon) // reverse then insert to end
                        {
                            two.Reverse(true);
                            result2.Add(two);
                            PEnd = two;

                            remaining.RemoveAt(i);
                            i = -1;
                        }
                        else if (VectorMath.Distance(two.StartPoint(), PStart.StartPoint()) < Tolerances.Epsilon) //reverse then insert to head
                        {
                            // The edge starts where the chain starts, so reversing it makes its
                            // end meet the head.
                            two.Reverse(true);
                            PStart = two;
                            result2.Insert(0, two);

                            remaining.RemoveAt(i);
                            i = -1;
                        }
                        else if (VectorMath.Distance(two.EndPoint(), PStart.StartPoint()) < Tolerances.Epsilon) //decide to insert into the head
                        {
                            result2.Insert(0, two);
                            PStart = two;
                            remaining.RemoveAt(i);
                            i = -1;
                        }
                    }
                }
            }

            foreach (var item in result1)
            {
                item.Trim(1e-05);
            }

            return result1;
        }

        public List<Point3D[]> ToPointArrays()
        {
            var contours = new List<Contour>();
            contours.Add(this);
            // Triangulates this contour on its own, passed as a one-item list.
            return MeshExtensions.Triangulate(contours);
        }

        public void Offset(double x, double y)
        {
            foreach (ArcEdge i in this)
            {
                i.Translate(x, y);
            }
        }

        public void Stretch(double x, double y)
        {
            foreach (ArcEdge i in this)
            {
                i.ScaleXY(x, y);
            }
        }

        /// <summary>
        /// Returns Combine(other) only when both contours are non-empty, neither is a single edge
        /// without IsLargeArc, both close within Tolerances.Epsilon, and one's bounding rectangle
        /// contains the other's. Every other case yields an empty list.
        /// </summary>
        public List<Contour> JoinWith(Contour other)
        {
            if (other.Count == 0)
                return new List<Contour>();

            if (this.Count == 0)
                return new List<Contour>();

            if (other.Count == 1 && !other[0].IsLargeArc)
                return new List<Contour>();

            if (this.Count == 1 && !this[0].IsLargeArc)
                return new List<Contour>();

            if (VectorMath.Distance(other[0].StartPoint(), other[other.Count - 1].EndPoint()) > Tolerances.Epsilon)
                return new List<Contour>();

            if (VectorMath.Distance(this[0].StartPoint(), this[Count - 1].EndPoint()) > Tolerances.Epsilon)
                return new List<Contour>();

            Rect One = this.ComputeBounds();
            if (One.Contains(other.ComputeBounds()))
                return Combine(other);

            Rect Two = other.ComputeBounds();
            if (Two.Contains(this.ComputeBounds()))
                return Combine(other);

            return new List<Contour>();
        }
    }
}
