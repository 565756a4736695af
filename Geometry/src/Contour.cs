/*
 * Holds a chain of arc-or-line edges as a list and offers the operations that treat it as one
 * path: building from points, cloning, reversing, rotating and splitting at a point, and measuring
 * area, orientation, length and bounds. Orientation comes from the sign of ComputeArea, and
 * EnsureOrientation flips the path by way of ReverseDirection. The 2D bounds are cached in a field
 * that ComputeBounds and ComputeBounds3D only fill while it is empty. Tag is an untyped link that
 * SplitAt sets to the contour it was split from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Geometry;
using System.Windows.Media.Media3D;
using PririTra.Script;

namespace Geometry
{
    public partial class Contour : List<ArcEdge>
    {
        // Fields
        private System.Windows.Rect bounds;
        /// <summary>
        /// A flag set by callers; IsLoopClosed measures the endpoint gap instead and does not read
        /// this.
        /// </summary>
        private bool isClosed;
        private object tag;
        public static double DefaultScale;

        // Methods
        public Contour()
        {
            this.bounds = PririTra.Script.Face3D.EmptyRectangle(886, 851);
        }

        public Contour(List<ArcEdge> edges) : base(edges)
        {
            this.bounds = PririTra.Script.Face3D.EmptyRectangle(435, 406);
        }

        public Contour(int capacity) : base(capacity)
        {
            this.bounds = PririTra.Script.Face3D.EmptyRectangle(357, 320);
        }

        /// <summary>
        /// Each pair of neighbouring points becomes one straight edge, so n points give n-1 edges
        /// with no edge from the last point back to the first; fewer than two points leave the
        /// contour empty.
        /// </summary>
        public Contour(List<System.Windows.Media.Media3D.Point3D> points)
        {
            if (points.Count > 1)
            {
                for (int i = 0; i < (points.Count - 1); i++)
                {
                    base.Add(new ArcEdge(points[i], points[i + 1], null));
                }
            }
            this.bounds = PririTra.Script.Face3D.EmptyRectangle(226, 199);
        }

        /// <summary>
        /// Edges are deep-copied, while Tag is shared by reference; the cached bounds are not
        /// carried over.
        /// </summary>
        public Contour Clone()
        {
            Contour result = new Contour();
            result.IsClosed = this.IsClosed;
            result.Tag = this.tag;
            foreach (ArcEdge edge in this)
            {
                result.Add(edge.Clone());
            }
            return result;
        }

        public ArcEdge GetFirst()
        {
            return base[0];
        }

        public ArcEdge GetLast()
        {
            return base[base.Count - 1];
        }

        /// <summary>
        /// Each edge is reversed first and then the list order is flipped, so that every edge's end
        /// still meets the next edge's start.
        /// </summary>
        public void ReverseDirection(bool reverseEdges = true)
        {
            foreach (ArcEdge edge in this)
            {
                edge.Reverse(reverseEdges);
            }
            this.Reverse();
        }

        public void AddSegments(List<System.Windows.Media.Media3D.Point3D> points, object edgeTag = null)
        {
            int i;
            if (points.Count > 1)
            {
                for (i = 0; i < (points.Count - 1); i++)
                {
                    base.Add(new ArcEdge(points[i], points[i + 1], edgeTag));
                }
            }
        }

        /// <summary>
        /// Cyclically shifts the edges so the one at index comes first; with 5 edges and index 2
        /// the order becomes 2,3,4,0,1. Index 0 or Count leaves the order unchanged.
        /// </summary>
        public void RotateStart(int index)
        {
            Contour source = new Contour();
            source.AddRange(base.GetRange(index, base.Count - index));
            source.AddRange(base.GetRange(0, index));
            base.Clear();
            base.AddRange(source);
        }

        /// <summary>
        /// Builds a new contour that starts and ends at point on edge index: the piece from point
        /// to that edge's end, the later edges, the earlier edges, and then the piece from the
        /// edge's start to point. With 4 edges and index 2 this gives [2 from point], 3, 0, 1, [2
        /// to point]. IsClosed is not copied.
        /// </summary>
        public Contour SplitAt(int index, System.Windows.Media.Media3D.Point3D point)
        {
            Contour result = new Contour();
            ArcEdge edge = base[index].Clone();
            edge.StartPoint(point);
            // A zero-length piece is dropped, except that a large arc whose start now equals its
            // end is kept.
            if (base[index].IsLargeArc || (edge.StartPoint() != edge.EndPoint()))
            {
                result.Add(edge);
            }
            int next = index + 1;
            while (next < base.Count)
            {
                result.Add(base[next].Clone());
                next++;
            }
            int previous = 0;
            while (previous < index)
            {
                result.Add(base[previous].Clone());
                previous++;
            }
            edge = base[index].Clone();
            edge.EndPoint(point);
            if (edge.StartPoint() != edge.EndPoint())
            {
                result.Add(edge);
            }
            result.tag = this;
            return result;
        }

        /// <summary>
        /// A contour with a single large arc takes its orientation from that edge, because
        /// ComputeArea returns a positive value for it. An empty contour counts as clockwise, which
        /// also keeps ComputeArea from indexing base[0].
        /// </summary>
        public bool IsClockwise()
        {
            if ((base.Count == 1) && base[0].IsLargeArc)
            {
                return base[0].IsClockwise;
            }
            if (base.Count == 0)
            {
                return true;
            }
            return (this.ComputeArea() < 0.0);
        }

        public void EnsureOrientation(bool clockwise)
        {
            if (this.IsClockwise() != clockwise)
            {
                this.ReverseDirection(true);
            }
        }

        /// <summary>
        /// Signed shoelace area over the edge endpoints, with an extra Bounds2 point for each arc.
        /// For the square (0,0),(1,0),(1,1),(0,1),(0,0) the terms are 0,1,1,0, giving 2/2 = 1. That
        /// is positive, so IsClockwise treats the square as counter-clockwise.
        /// </summary>
        public double ComputeArea()
        {
            // A single large arc is treated as a full circle of its radius, with no sign.
            if ((base.Count == 1) && base[0].IsLargeArc)
            {
                return ((base[0].Radius * base[0].Radius) * 3.1415926535897931);
            }
            double doubledArea = 0.0;
            List<System.Windows.Media.Media3D.Point3D> list = new List<System.Windows.Media.Media3D.Point3D>();
            // Throws on an empty contour, because base[0] does not exist.
            list.Add(base[0].StartPoint());
            foreach (ArcEdge edge in this)
            {
                if (edge.IsArc)
                {
                    list.Add(edge.Bounds2());
                }
                list.Add(edge.EndPoint());
            }
            int index = 0;
            while (index < (list.Count - 1))
            {
                doubledArea += ((list[index].X * list[index + 1].Y) - (list[index + 1].X * list[index].Y));
                index++;
            }
            return (doubledArea / 2.0);
        }

        /// <summary>
        /// The contour's start point is added once, and index 0 of each edge's polyline is skipped
        /// so that shared joints are not listed twice.
        /// </summary>
        public PointList ToPoints()
        {
            PointList points = new PointList();
            if (base.Count != 0)
            {
                points.Add(base[0].StartPoint());
                foreach (ArcEdge edge in this)
                {
                    PointList polyline = edge.ToPolyline();
                    for (int i = 1; i < polyline.Count; i++)
                    {
                        points.Add(polyline[i]);
                    }
                }
            }
            return points;
        }

        public double TotalLength()
        {
            double length = 0.0;
            foreach (ArcEdge edge in this)
            {
                length += edge.Length();
            }
            return length;
        }

        /// <summary>
        /// Empty contours are never closed. Otherwise the gap between the first start and the last
        /// end must be under Tolerances.Epsilon.
        /// </summary>
        public bool IsLoopClosed()
        {
            if (base.Count > 0)
            {
                return VectorMath.Distance(base[0].StartPoint(), base[base.Count - 1].EndPoint()) < Tolerances.Epsilon;
            }
            return false;
        }

        /// <summary>
        /// Returns the cached rectangle whenever it is not empty. Because edges added later do not
        /// clear the cache, a cached value can be out of date.
        /// </summary>
        public System.Windows.Rect ComputeBounds()
        {
            if (!this.bounds.IsEmpty)
            {
                return this.bounds;
            }
            if (base.Count > 0)
            {
                this.bounds = base[0].Bounds();
                foreach (ArcEdge edge in this)
                {
                    this.bounds.Union(edge.Bounds());
                }
            }
            return this.bounds;
        }

        /// <summary>
        /// X and Y come from the cached or newly built 2D bounds, and Z spans only the edge start
        /// and end points.
        /// </summary>
        public Rect3D ComputeBounds3D()
        {
            double minZ = double.MaxValue;
            double maxZ = double.MinValue;
            if (this.bounds.IsEmpty)
            {
                if (base.Count > 0)
                {
                    this.bounds = base[0].Bounds();
                }
                // The first edge already seeded bounds, so started skips the union for it.
                bool started = false;
                foreach (ArcEdge edge in this)
                {
                    if (started)
                    {
                        this.bounds.Union(edge.Bounds());
                    }
                    else
                    {
                        started = true;
                    }
                    if (edge.StartPoint().Z > maxZ)
                    {
                        maxZ = edge.StartPoint().Z;
                    }
                    if (edge.EndPoint().Z > maxZ)
                    {
                        maxZ = edge.EndPoint().Z;
                    }
                    if (edge.StartPoint().Z < minZ)
                    {
                        minZ = edge.StartPoint().Z;
                    }
                    if (edge.EndPoint().Z < minZ)
                    {
                        minZ = edge.EndPoint().Z;
                    }
                }
            }
            else
            {
                foreach (ArcEdge edge in this)
                {
                    if (edge.StartPoint().Z > maxZ)
                    {
                        maxZ = edge.StartPoint().Z;
                    }
                    if (edge.EndPoint().Z > maxZ)
                    {
                        maxZ = edge.EndPoint().Z;
                    }
                    if (edge.StartPoint().Z < minZ)
                    {
                        minZ = edge.StartPoint().Z;
                    }
                    if (edge.EndPoint().Z < minZ)
                    {
                        minZ = edge.EndPoint().Z;
                    }
                }
            }
            return new Rect3D(this.bounds.X, this.bounds.Y, minZ, this.bounds.Width, this.bounds.Height, maxZ - minZ);
        }

        // Properties
        public object Tag
        {
            get
            {
                return this.tag;
            }
            set
            {
                this.tag = value;
            }
        }

        public bool IsClosed
        {
            get
            {
                return this.isClosed;
            }
            set
            {
                this.isClosed = value;
            }
        }
    }
}
