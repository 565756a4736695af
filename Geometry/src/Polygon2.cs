/*
 * Keeps a contour as an ordered list of ArcSegment items with 3D end points, and derives measures
 * from it: 2D bounds, a 3D box, total length, closure and signed area. The 2D bounds are cached in
 * bounds, which every constructor sets and ComputeBounds and ComputeBounds3D share; they are
 * rebuilt only when ShapeSketch.IsRectEmpty reports them empty. ComputeArea caches its sampled
 * vertex list in points, and ReverseSegments clears that cache. HasSingleSegment reads orientation
 * from the area sign, and IsClosed2 reverses the contour until that orientation matches the
 * requested value. Rotate and SplitAt restart the contour at a chosen segment.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
namespace Geometry
{
    public partial class Polygon2 : List<ArcSegment>
    {
        #region [ch421]

        /// <summary>
        /// Cached 2D bounds shared by ComputeBounds and ComputeBounds3D; once filled, later calls
        /// reuse it rather than walking the segments again.
        /// </summary>
        private Rect bounds;
        /// <summary>
        /// Stored flag only, read and written through IsClosed; IsClosedLoop measures the geometry
        /// and does not consult it.
        /// </summary>
        private bool isClosed = false;
        /// <summary>
        /// Free-form user object; SplitAt stores the source polygon here on the contour it returns.
        /// </summary>
        private object tag = null;
        /// <summary>
        /// Vertex cache built by ComputeArea, with arcs expanded into samples; null means it must
        /// be rebuilt, which ReverseSegments forces.
        /// </summary>
        protected List<System.Windows.Media.Media3D.Point3D> points;

        #endregion [ch421]
        
        /// <summary>
        /// the contour is closed.
        /// </summary>
        public bool IsClosed()
        {
            return isClosed;
        }
        public void IsClosed(bool value)
        {
            isClosed = value;
        }

        public object Tag()
        {
            return tag;
        }
        public void Tag(object value)
        {
            tag = value;
        }
        
        /// <summary>
        /// Seeds bounds from the first segment, then grows it by every later segment; the started
        /// flag skips the first so it is not merged twice. With no segments the cached value is
        /// returned unchanged.
        /// </summary>
        public Rect ComputeBounds()
        {
            if (ShapeSketch.IsRectEmpty(ref bounds, 919, 928))
            {
                if (Count > 0)
                {
                    bounds = base[0].GetBounds();

                    bool started = false;

                    foreach (ArcSegment segment in this)
                    {
                        if (started)
                        {
                            VectorExtensions.ExpandToInclude(ref bounds, segment.GetBounds(), 934, 996);
                        }

                        started = true;
                    }
                }
            }
            
            return bounds;
        }

        /// <summary>
        /// Get the associated 3D rectangle.
        /// </summary>
        public System.Windows.Media.Media3D.Rect3D ComputeBounds3D()
        {
            // Start at the opposite extremes so the first point compared replaces both limits.
            double minZ = double.MaxValue;
            double maxZ = double.MinValue;

            // When the 2D bounds still need building, they are filled in the same pass that scans
            // Z; otherwise the else branch scans only Z and keeps the cached rectangle.
            if (ShapeSketch.IsRectEmpty(ref bounds, 335, 376))
            {
                if (Count > 0)
                {
                    bounds = base[0].GetBounds();
                    
                    bool started = false;

                    foreach (ArcSegment segment in this)
                    {
                        if (started)
                        {
                            VectorExtensions.ExpandToInclude(ref bounds, segment.GetBounds(), 870, 804);
                        }

                        started = true;

                        System.Windows.Media.Media3D.Point3D startHigh = segment.GetStartPoint();
                        // Each segment contributes both its start and end point to both limits, so
                        // every vertex is checked.
                        if (PageSummaryComparer.GetZ(ref startHigh, 523, 614) > maxZ)
                        {
                            maxZ = PageSummaryComparer.GetZ(ref startHigh, 179, 222);
                        }
                        
                        System.Windows.Media.Media3D.Point3D endHigh = segment.GetEndPoint();
                        if (PageSummaryComparer.GetZ(ref endHigh, 435, 478) > maxZ)
                        {
                            maxZ = PageSummaryComparer.GetZ(ref endHigh, 1023, 914);
                        }

                        System.Windows.Media.Media3D.Point3D startLow = segment.GetStartPoint();
                        if (PageSummaryComparer.GetZ(ref startLow, 958, 979) < minZ)
                        {
                            minZ = PageSummaryComparer.GetZ(ref startLow, 548, 585);
                        }

                        System.Windows.Media.Media3D.Point3D endLow = segment.GetEndPoint();
                        if (PageSummaryComparer.GetZ(ref endLow, 624, 541) < minZ)
                        {
                            minZ = PageSummaryComparer.GetZ(ref endLow, 197, 168);
                        }
                    }
                }
            }
            else
            {
                foreach (ArcSegment segment in this)
                {
                    System.Windows.Media.Media3D.Point3D startHigh = segment.GetStartPoint();
                    if (PageSummaryComparer.GetZ(ref startHigh, 766, 659) > maxZ)
                    {
                        maxZ = PageSummaryComparer.GetZ(ref startHigh, 898, 1007);
                    }

                    System.Windows.Media.Media3D.Point3D endHigh = segment.GetEndPoint();
                    if (PageSummaryComparer.GetZ(ref endHigh, 954, 983) > maxZ)
                    {
                        maxZ = PageSummaryComparer.GetZ(ref endHigh, 967, 938);
                    }

                    System.Windows.Media.Media3D.Point3D startLow = segment.GetStartPoint();
                    if (PageSummaryComparer.GetZ(ref startLow, 821, 856) < minZ)
                    {
                        minZ = startLow.Z;
                    }

                    System.Windows.Media.Media3D.Point3D endLow = segment.GetEndPoint();
                    if (endLow.Z < minZ)
                    {
                        minZ = endLow.Z;
                    }
                }
            }


            // The box takes X and Y extents from the 2D bounds and spans minZ to maxZ; a flat
            // contour at Z 2 gives Z 2 and depth 0.
            return new System.Windows.Media.Media3D.Rect3D(bounds.X, bounds.Y, minZ, bounds.Width, bounds.Height, maxZ - minZ);
        }

        /// <summary>
        /// Computes and returns total contour length.
        /// </summary>
        public double ComputeLength()
        {
            // Sums segment lengths, so an empty contour gives 0.
            double length = 0.0;
            
            foreach (ArcSegment segment in this)
            {
                length += segment.GetLength();
            }
            
            return length;
        }

        /// <summary>
        /// Returns true if the first and last vertex coincides.
        /// </summary>
        public bool IsClosedLoop()
        {
            if (Count > 0)
            {
                // Compares the squared distance between the first start and the last end directly
                // with ParallelTolerance; an empty contour is never a loop.
                return Point3DExtensions.DistanceSquared(base[0].GetStartPoint(), base[Count - 1].GetEndPoint()) < CurveGeometry.ParallelTolerance;
            }
            return false;
        }

        public Polygon2()
        {
            // Every constructor initialises the shared bounds cache this way before any bounds
            // query.
            bounds = Layer3.ComputeBounds(416, 400);
        }

        public Polygon2(List<ArcSegment> segments)
            : base(segments)
        {
            bounds = Layer3.ComputeBounds(317, 269);
        }

        public Polygon2(int capacity)
            : base(capacity)
        {
            bounds = Layer3.ComputeBounds(881, 833);
        }
        
        /// <summary>
        /// Builds one segment per neighbouring pair with a null tag: 4 vertices give 3 segments,
        /// and no closing segment back to the first vertex is added. Fewer than 2 vertices give an
        /// empty contour.
        /// </summary>
        public Polygon2(List<System.Windows.Media.Media3D.Point3D> vertices)
        {
            if (vertices.Count > 1)
            {
                for (int i = 0; i < vertices.Count - 1; ++i)
                {
                    Add(new ArcSegment(vertices[i], vertices[i + 1], null));
                }
            }
            bounds = Layer3.ComputeBounds(836, 884);
        }

        /// <summary>
        /// Segments are cloned one by one, but the tag reference is shared with the copy; the
        /// points cache is not copied and is rebuilt on demand.
        /// </summary>
        public Polygon2 Clone()
        {
            Polygon2 copy = new Polygon2();
            copy.IsClosed(IsClosed());
            copy.Tag(tag);

            foreach (ArcSegment segment in this)
            {
                copy.Add(segment.Clone());
            }

            return copy;
        }

        /// <summary>
        /// Returns the first segment of the contour.
        /// </summary>
        public ArcSegment First()
        {
            // Indexes directly, so on an empty contour this and Last throw
            // ArgumentOutOfRangeException.
            return base[0];
        }

        /// <summary>
        /// Returns the last segment of the contour.
        /// </summary>
        public ArcSegment Last()
        {
            return base[Count - 1];
        }

        /// <summary>
        /// Flips each segment's direction, then reverses the list order, so the path runs backwards
        /// from the old last end; the points cache is dropped because its vertex order no longer
        /// matches.
        /// </summary>
        public void ReverseSegments(bool value = true)
        {
            foreach (ArcSegment segment in this)
            {
                segment.Reverse(value);
            }
            Reverse();
            points = null;
        }

        /// <summary>
        /// Same pairing as the vertex constructor, but tags each new segment; the new run is
        /// appended and is not joined to the current last segment.
        /// </summary>
        public void AppendPoints(List<System.Windows.Media.Media3D.Point3D> vertices, object segmentTag = null)
        {
            if (vertices.Count > 1)
            {
                for (int i = 0; i < vertices.Count - 1; ++i)
                {
                    Add(new ArcSegment(vertices[i], vertices[i + 1], segmentTag));
                }
            }
        }

        /// <summary>
        /// Moves segments from index onward to the front, reusing the same segment objects: with 5
        /// segments and index 2 the order becomes 2, 3, 4, 0, 1. Index 0 or Count leaves the order
        /// unchanged, and a larger index makes GetRange throw.
        /// </summary>
        public void Rotate(int index)
        {
            Polygon2 rotated = new Polygon2();

            rotated.AddRange(GetRange(index, Count - index));
            rotated.AddRange(GetRange(0, index));
            Clear();
            AddRange(rotated);
        }

        /// <summary>
        /// Returns the unfolded contour starting from the edge with the index given.
        /// </summary>
        public Polygon2 SplitAt(int index, System.Windows.Media.Media3D.Point3D point)
        {
            // Result order is head of segment index, the segments after it, the segments before
            // it, then the tail of segment index: with 4 segments and index 1 that is head(1), 2,
            // 3, 0, tail(1).
            Polygon2 result = new Polygon2();

            ArcSegment head = base[index].Clone();
            head.SetStartPoint(point);

            // A segment flagged IsLargeArc keeps its head even when start and end coincide; any
            // other head is added only when PointsDiffer reports distinct ends, so a split exactly
            // at a vertex drops the empty piece.
            if (base[index].IsLargeArc)
            {
                result.Add(head);
            }
            else
            {
                if (ItemEditorWindow.PointsDiffer(head.GetStartPoint(), head.GetEndPoint(), 670, 746))
                {
                    result.Add(head);
                }
            }

            for (int i = index + 1; i < Count; ++i)
            {
                result.Add(base[i].Clone());
            }
            for (int i = 0; i < index; ++i)
            {
                result.Add(base[i].Clone());
            }

            ArcSegment tail = base[index].Clone();
            tail.SetEndPoint(point);

            // The tail runs from the segment's original start to the split point and is likewise
            // dropped when PointsDiffer reports no distinct ends.
            if (ItemEditorWindow.PointsDiffer(tail.GetStartPoint(), tail.GetEndPoint(), 277, 353))
            {
                result.Add(tail);
            }

            result.tag = this;
            return result;
        }

        /// <summary>
        /// Returns the orientation test: a lone IsLargeArc segment reports its Clockwise flag, an
        /// empty contour reports true without reaching ComputeArea, and any other case is true when
        /// the signed area is negative.
        /// </summary>
        public bool HasSingleSegment()
        {
            if (Count == 1)
            {
                if (base[0].IsLargeArc == true)
                {
                    return base[0].Clockwise;
                }
            }
            else if (Count == 0)
            {
                return true;
            }

            return this.ComputeArea() < 0;
        }

        /// <summary>
        /// The contour is reversed in such a way as to fit a specific rotation specified.
        /// </summary>
        public void IsClosed2(bool value)
        {
            // After this call HasSingleSegment returns value, because reversing the contour flips
            // the sign of the area it tests.
            if (this.HasSingleSegment() != value)
            {
                this.ReverseSegments();
                if (points != null)
                {
                    points.Reverse();
                }
            }
        }

        /// <summary>
        /// Computes the area of the closed contour which can be approximated in a polygon.
        /// </summary>
        public double ComputeArea()
        {
            // The vertex list is built once and reused until ReverseSegments clears it.
            if (points == null)
            {
                // If there is only one circular vertex that means that the profile represents a whole circle.
                if (Count == 1 && base[0].IsLargeArc)
                {
                    // Returns the full circle area without filling the cache, so the result is
                    // positive whatever the arc direction.
                    return base[0].Radius * base[0].Radius * System.Math.PI;
                }

                points = new List<System.Windows.Media.Media3D.Point3D>();
                points.Add(base[0].GetStartPoint());
                
                foreach (ArcSegment segment in this)
                {
                    if (segment.IsArc)
                    {
                        // Passes one fiftieth of the arc length as the last argument; the first
                        // and last samples are skipped below because the segment's start is
                        // already listed and its end is added after the loop.
                        List<double[]> samples = CurveGeometry.SampleArc(segment.GetStartPoint().X, segment.GetStartPoint().Y, segment.GetStartPoint().Z, segment.GetCenterPoint().X, segment.GetCenterPoint().Y, segment.GetEndPoint().X, segment.GetEndPoint().Y, segment.GetEndPoint().Z, segment.Clockwise, segment.GetLength() / 50.0);

                        for (int i = 1; i < samples.Count - 1; ++i)
                        {
                            double[] sample = samples[i];
                            points.Add(new System.Windows.Media.Media3D.Point3D(sample[0], sample[1], sample[2]));
                        }
                    }

                    points.Add(segment.GetEndPoint());
                }

                // if the contour is not closed add another vertex artificially to close it.
                if (ItemEditorWindow.PointsDiffer(base[0].GetStartPoint(), base[Count - 1].GetEndPoint(), 577, 565))
                {
                    // Repeats the first vertex so the shoelace sum below includes the closing
                    // edge.
                    points.Add(points[0]);
                }
            }

            // If there are more than one vertex then the area is made of splitting the polygon
            // into triangles and using the splitting technique.
            double area = 0.0;
            // Shoelace sum over X and Y only: for (0,0),(1,0),(1,1),(0,1) and back to (0,0) the
            // terms are 0, 1, 1, 0, so the area is 2 / 2 = 1; the same square traced the other way
            // gives -1.
            for (int i = 0; i < points.Count - 1; i++)
            {
                area += points[i].X * points[i + 1].Y - points[i + 1].X * points[i].Y;
            }
            
            return area / 2.0;
        }

        /// <summary>
        /// Lists the first start point once, then every segment's polyline without its first point,
        /// so that point is not repeated; an empty contour gives an empty Polyline3D.
        /// </summary>
        public Polyline3D ToPoints()
        {
            Polyline3D result = new Polyline3D();
            if (Count > 0)
            {
                result.Add(base[0].GetStartPoint());

                foreach (ArcSegment segment in this)
                {
                    var polyline = segment.ToPolyline();

                    for (int i = 1; i < polyline.Count; ++i)
                    {
                        result.Add(polyline[i]);
                    }
                }
            }
            return result;
        }
    }
}
