/*
 * Holds a 2D contour as a linked list of Arc2 segments, which may be straight or curved, and marks
 * it as open or closed. It provides a cached bounding box, signed area and orientation, in-place
 * reversal, point and shape containment tests, and conversion to a SegmentPath or a flattened
 * PointList. The bounds cache is filled lazily, and after construction only Refresh clears it, so
 * callers that edit the list or its arcs must call Refresh before reading Bounds again.
 * IsPointInside briefly appends and then removes a closing segment, so the list changes during
 * that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ShapeChain : LinkedList<Arc2>
    {
        /// <summary>
        /// Cached union of the arc bounds, where Rect.Empty means not yet computed.
        /// </summary>
        Rect bounds;
        protected bool isClosed;
        protected object tag;
        public bool IsClosed
        {
            get
            {
                return (isClosed);
            }
            set
            {
                isClosed = value;
            }
        }
        public object Tag
        {
            get
            {
                return (tag);
            }
            set
            {
                tag = value;
            }
        }
        public Rect Bounds
        {
            get
            {
                LinkedListNode<Arc2> node = null;
                // The box is recomputed only while the cache is empty, so adding or changing arcs
                // leaves a stale box until Refresh. An empty chain returns Rect.Empty.
                if (bounds.IsEmpty && Count > 0)
                {
                    bounds = First.Value.Bounds;
                    node = First.Next;
                    while (node != null)
                    {
                        bounds = Rect.Union(bounds, node.Value.Bounds);
                        node = node.Next;
                    }
                }
                return (bounds);
            }
        }
        public ShapeChain()
        {
            bounds = Rect.Empty;
        }
        /// <summary>
        /// Each arc is copied with Arc2.Clone, but the Tag object is shared by reference. The copy
        /// starts with an empty bounds cache that fills on first use.
        /// </summary>
        public ShapeChain Clone()
        {
            ShapeChain copy = new ShapeChain();

            copy.IsClosed = this.IsClosed;
            copy.Tag = tag;

            foreach (Arc2 arc in this)
            {
                copy.AddLast(arc.Clone());
            }
            return copy;
        }
        public SegmentPath ToVertexList()
        {
            SegmentPath path = new SegmentPath(Count);
            path.SetIsClosed(this.IsClosed);
            path.SetTag(tag);
            LinkedListNode<Arc2> node = First;
            while (node != null)
            {
                path.Add(node.Value);
                node = node.Next;
            }
            return (path);
        }
        /// <summary>
        /// A single closed arc has no signed area to check because ComputeArea returns a positive
        /// πr² for it, so its own clockwise flag decides. For any other chain, a negative signed
        /// area counts as reversed.
        /// </summary>
        public bool IsReversed
        {
            get
            {
                if (Count == 1)
                {
                    if (First.Value.IsClosed)
                    {
                        return (First.Value.IsClockwise);
                    }
                }
                return (this.ComputeArea() < 0.0);
            }
            set
            {
                // Reverse runs only when the orientation actually differs, so setting the current
                // value does nothing.
                if (this.IsReversed != value)
                {
                    this.Reverse();
                }
            }
        }
        /// <summary>
        /// Uses the shoelace formula with each curved arc replaced by two chords through its
        /// midpoint, so areas with arcs are approximate. No closing edge is added, so the chain
        /// must end where it starts. For example, the straight square (0,0)→(1,0)→(1,1)→(0,1)→(0,0)
        /// gives terms 0, 1, 1 and 0, and 2/2 = 1, which is positive.
        /// </summary>
        public double ComputeArea()
        {
            double area = 0.0;
            LinkedListNode<Arc2> node = First;
            Point3D midpoint;
            if (Count == 1)
            {
                if (First.Value.IsClosed)
                {
                    return (First.Value.Radius * First.Value.Radius * Math.PI);
                }
            }
            while (node != null)
            {
                if (node.Value.IsStraight)
                {
                    area += node.Value.StartPoint.X * node.Value.EndPoint.Y;
                    area -= node.Value.EndPoint.X * node.Value.StartPoint.Y;
                }
                else
                {
                    midpoint = node.Value.ArcMidpoint;
                    area += node.Value.StartPoint.X * midpoint.Y;
                    area -= midpoint.X * node.Value.StartPoint.Y;
                    area += midpoint.X * node.Value.EndPoint.Y;
                    area -= node.Value.EndPoint.X * midpoint.Y;
                }
                node = node.Next;
            }
            area = area / 2.0;
            return (area);
        }
        /// <summary>
        /// Reverses each arc in place, passing reverseArcs through, and collects them from Last to
        /// First in a temporary chain before refilling this one. The arc objects themselves are
        /// reused, and the bounds cache is left as it is.
        /// </summary>
        public void Reverse(bool reverseArcs = true)
        {
            LinkedListNode<Arc2> node = Last;
            ShapeChain reversed = new ShapeChain();
            while (node != null)
            {
                node.Value.Reverse(reverseArcs);
                reversed.AddLast(node.Value);
                node = node.Previous;
            }
            Clear();
            node = reversed.First;
            while (node != null)
            {
                AddLast(node.Value);
                node = node.Next;
            }
        }
        /// <summary>
        /// Works in two phases. First, any curved arc whose circle sector holds the point returns
        /// true at once. Then an even-odd ray cast runs over the segment start points, which treats
        /// curved arcs as chords.
        /// </summary>
        public bool IsPointInside(Point3D point)
        {
            double pointAngle, startAngle, endAngle;
            bool inside = false;
            LinkedListNode<Arc2> current, previous;
            Point3D currentStart, previousStart;

            foreach (Arc2 arc in this)
            {
                if (arc.IsClosed)
                {
                    if (PointMath.Distance(arc.CenterPoint, point) <= arc.Radius)
                    {
                        return (true);
                    }
                }
                // Straight segments take part only in the ray cast.
                if (!arc.IsCurved)
                {
                    continue;
                }
                if (PointMath.Distance(arc.CenterPoint, point) > arc.Radius)
                {
                    continue;
                }
                if (!PointMath.ContainsPoint(arc.Bounds, point))
                {
                    continue;
                }
                pointAngle = PointMath.Angle(arc.CenterPoint, point);
                startAngle = PointMath.Angle(arc.CenterPoint, arc.StartPoint);
                endAngle = PointMath.Angle(arc.CenterPoint, arc.EndPoint);
                // Within each direction, the two tests cover a sweep that stays inside the angle
                // range and a sweep that wraps past its end.
                if (arc.IsClockwise)
                {
                    if ((startAngle < endAngle) && (pointAngle > startAngle) && (pointAngle < endAngle))
                    {
                        return (true);
                    }
                    if ((startAngle > endAngle) && ((pointAngle < endAngle) || (pointAngle > startAngle)))
                    {
                        return (true);
                    }
                }
                else
                {
                    if ((startAngle > endAngle) && (startAngle > pointAngle) && (endAngle < pointAngle))
                    {
                        return (true);
                    }
                    if ((startAngle < endAngle) && ((pointAngle < startAngle) || (pointAngle > endAngle)))
                    {
                        return (true);
                    }
                }
            }
            AddLast(new Arc2(Last.Value.EndPoint, First.Value.StartPoint, null));
            current = First;
            previous = Last;
            while (current != null)
            {
                currentStart = current.Value.StartPoint;
                previousStart = previous.Value.StartPoint;
                // Each edge runs from the previous start to the current start. The first edge is
                // the closing one, and the last edge, ending at the temporary segment's start, is
                // the old last segment. Differing sides of point.Y keep the divisor nonzero. For
                // the square and point (0.5,0.5), the x=1 edge toggles inside to true because
                // 0.5<1, while the x=0 edge does not, so the result is true.
                if ((currentStart.Y > point.Y) != (previousStart.Y > point.Y))
                {
                    double crossing = (previousStart.X - currentStart.X) * (point.Y - currentStart.Y) /
                        (previousStart.Y - currentStart.Y);
                    if (point.X < crossing + currentStart.X)
                    {
                        inside = !inside;
                    }
                }
                previous = current;
                current = current.Next;
            }
            RemoveLast();
            return (inside);
        }
        public bool IsSameAs(ShapeChain other)
        {
            return (PolygonClipper.Merge(this, other));
        }
        /// <summary>
        /// An empty chain, or one that IsSameAs matches, contains nothing, and an empty chain is in
        /// none (the automatic contours wrap an empty path for shapes that give no segment).
        /// Otherwise only the other shape's first start point is tested.
        /// </summary>
        public bool ContainsShape(ShapeChain other)
        {
            if (Count == 0 || other.Count == 0)
            {
                return (false);
            }
            else if (this.IsSameAs(other))
            {
                return (false);
            }
            // When the other shape starts with a curved or closed arc, this chain is flattened to
            // points and tested with ClickBinder2.IsPointInPolygon instead of IsPointInside.
            if (other.First.Value.IsCurved || other.First.Value.IsClosed)
            {
                return (ClickBinder2.IsPointInPolygon(this.ToPointList(), other.First.Value.StartPoint));
            }
            return (this.IsPointInside(other.First.Value.StartPoint));
        }
        /// <summary>
        /// The first start point is added once, and each arc's polyline then skips index 0, which
        /// in a connected chain repeats the previous arc's end. An empty chain gives an empty list.
        /// </summary>
        public PointList ToPointList()
        {
            PointList points = new PointList();
            Arc2 arc;
            int index;

            if (Count == 0)
            {
                return (points);
            }
            else
            {
                points.Add(First.Value.StartPoint);
                using (var enumerator = GetEnumerator())
                {
                    PointList polyline;
                    while (enumerator.MoveNext())
                    {
                        arc = enumerator.Current;
                        polyline = arc.ToPolyline();
                        for (index = 1; index < polyline.Count; index++)
                        {
                            points.Add(polyline[index]);
                        }
                    }
                }
                return (points);
            }
        }
        /// <summary>
        /// Clears both the chain's cache and every arc's cached bounds, so the next Bounds read
        /// rebuilds from fresh arc boxes.
        /// </summary>
        public void Refresh()
        {
            bounds = Rect.Empty;
            using (var enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    enumerator.Current.ResetBounds();
                }
            }
        }
    }
}
