/*
 * Holds an outline as a linked list of ArcSegment objects and caches two derived values: the
 * bounding rectangle and a flattened list of vertices. Area and ContainsPoint share the vertex
 * cache, and whichever runs first builds it by walking the segments and interpolating arcs.
 * IsClockwise reads the sign of Area, and its setter reverses both the segments and the cached
 * vertices. Adding or changing segments does not update either cache, so ResetGeometry must be
 * called afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry {
    public class Outline2 : LinkedList<ArcSegment> {
        /// <summary>
        /// Rect.Empty marks the bounds as not yet computed; the first read of Bounds fills it.
        /// </summary>
        private Rect boundingRect;
        protected bool isClosed;
        protected object tag;
        /// <summary>
        /// Flattened vertex cache shared by Area and ContainsPoint; it stays null until one of them
        /// runs and is closed by repeating the first point when needed.
        /// </summary>
        protected List<Point3D> points;

        public bool IsClosed {
            get { return isClosed; }
            set { isClosed = value; }
        }

        public object Tag {
            get { return tag; }
            set { tag = value; }
        }

        public Rect Bounds {
            get {
                // With no segments the rectangle stays Empty, so it is checked again on every
                // read.
                if (boundingRect.IsEmpty) {
                    if (Count > 0) {
                        boundingRect = First.Value.GetBounds();
                        LinkedListNode<ArcSegment> current = First.Next;
                        while (current != null) {
                            boundingRect.Union(current.Value.GetBounds());

                            current = current.Next;
                        }
                    }
                }

                return boundingRect;
            }
        }

        public Outline2() {
            boundingRect = Rect.Empty;
        }

        /// <summary>
        /// The segments are cloned but the caches are not, so the clone builds its own on first
        /// use; Tag is copied as a reference.
        /// </summary>
        public Outline2 Clone() {

            Outline2 clone = new Outline2();
            clone.IsClosed = this.IsClosed;
            clone.Tag = tag;

            foreach (ArcSegment segment in this) {
                clone.AddLast(segment.Clone());
            }

            return clone;
        }

        public Polygon2 ToSegmentList() {

            Polygon2 polygon = new Polygon2(Count);
            polygon.IsClosed(this.IsClosed);
            polygon.Tag(tag);

            LinkedListNode<ArcSegment> current = First;

            while (current != null) {
                polygon.Add(current.Value);

                current = current.Next;
            }

            return polygon;
        }

        public bool IsClockwise {
            get {
                // A lone large-arc segment is treated as a full circle, so its own direction
                // decides; otherwise a negative shoelace area means clockwise.
                if (Count == 1 && First.Value.IsLargeArc)
                    return First.Value.Clockwise;

                else
                    return this.Area() < 0.0;
            }
            set {
                // Setting the current direction does nothing; reversing the cached points keeps
                // the cache valid without a rebuild, and it flips the sign of Area.
                if (this.IsClockwise != value) {
                    this.Reverse(true);

                    if (points != null) {
                        points.Reverse();
                    }
                }
            }
        }

        /// <summary>
        /// Returns a signed area from the cached vertices, using X and Y only. For the square
        /// (0,0),(1,0),(1,1),(0,1),(0,0) the terms are 0, 1, 1, 0, which sum to 2, so the area is
        /// 1.
        /// </summary>
        public double Area() {
            double area = 0;
            LinkedListNode<ArcSegment> current;
            List<double[]> vertices;

            if (points == null) {
                // A single large arc gives a positive πr² and leaves the points cache unset.
                if (Count == 1 && First.Value.IsLargeArc) {
                    return First.Value.Radius * First.Value.Radius * Math.PI;
                }

                // First is dereferenced here, so an empty outline throws instead of returning
                // zero.
                points = new List<Point3D>();
                points.Add(First.Value.GetStartPoint());
                current = First;

                while (current != null) {
                    if (current.Value.IsArc) {
                        // Only the X and Y of the centre are passed, and the step is one fiftieth
                        // of the arc's length.
                        vertices = CurveGeometry.InterpolateArc(current.Value.GetStartPoint().X,
                                                                current.Value.GetStartPoint().Y,
                                                                current.Value.GetStartPoint().Z,

                                                                current.Value.GetCenterPoint().X,
                                                                current.Value.GetCenterPoint().Y,

                                                                current.Value.GetEndPoint().X,
                                                                current.Value.GetEndPoint().Y,
                                                                current.Value.GetEndPoint().Z,
                                                                current.Value.Clockwise,
                                                                current.Value.GetLength() / 50.0);

                        // The first and last interpolated vertices are skipped because the start
                        // point is already in the list and the end point is added just below.
                        for (int i = 1; i < vertices.Count - 1; i++) {
                            double[] nextPoint = vertices[i];
                            points.Add(new Point3D(nextPoint[0], nextPoint[1], nextPoint[2]));
                        }
                    }

                    points.Add(current.Value.GetEndPoint());

                    current = current.Next;
                }

                // Repeating the first point adds the closing edge to the shoelace sum when the
                // outline does not end where it starts.
                if (First.Value.GetStartPoint() != Last.Value.GetEndPoint())
                    points.Add(points[0]);
            }

            //Shoelace Method: https://en.wikipedia.org/wiki/Shoelace_formula
            for (int i = 0; i < points.Count - 1; i++) {
                area += (points[i].X * points[i + 1].Y) - (points[i + 1].X * points[i].Y);
            }

            area /= 2.0;

            return area;
        }

        /// <summary>
        /// Walks from Last back to First and reverses each segment in place, collecting them in a
        /// temporary outline. It then clears this list and re-adds them in that order. It does not
        /// touch the points cache.
        /// </summary>
        public void Reverse(bool clockwise = true) {
            LinkedListNode<ArcSegment> current = Last;
            Outline2 reversed = new Outline2();

            while (current != null) {
                current.Value.Reverse(clockwise);
                reversed.AddLast(current.Value);

                current = current.Previous;
            }

            Clear();
            current = reversed.First;

            while (current != null) {
                AddLast(current.Value);

                current = current.Next;
            }
        }

        public bool ContainsPoint(Point3D point)
        { 
            // The circle test uses 3D distance, so the Z values affect the result.
            if (Count == 1 && First.Value.IsLargeArc) {
                return Point3DExtensions.Distance3D(First.Value.GetCenterPoint(), point) <= First.Value.Radius;
            }

            // Builds the same cache as Area, so a later call to Area reuses it.
            if (points == null)
            {
                points = new List<Point3D>();
                points.Add(First.Value.GetStartPoint());

                foreach (ArcSegment segment in this) {

                    if (segment.IsArc) {
                        List<double[]> vertices = CurveGeometry.InterpolateArc(segment.GetStartPoint().X,
                                                                               segment.GetStartPoint().Y,
                                                                               segment.GetStartPoint().Z,

                                                                               segment.GetCenterPoint().X,
                                                                               segment.GetCenterPoint().Y,

                                                                               segment.GetEndPoint().X,
                                                                               segment.GetEndPoint().Y,
                                                                               segment.GetEndPoint().Z,
                                                                               segment.Clockwise,
                                                                               segment.GetLength() / 50.0);

                        for (int i = 1; i < vertices.Count - 1; i++) {
                            double[] nextPoint = vertices[i];
                            points.Add(new Point3D(nextPoint[0], nextPoint[1], nextPoint[2]));
                        }
                    }

                    points.Add(segment.GetEndPoint());
                }

                if (First.Value.GetStartPoint() != Last.Value.GetEndPoint())
                    points.Add(points[0]);
            }

            // Even-odd ray casting toward +X: each edge crossed toggles the result. For (0.5,0.5)
            // in the unit square, only the x=1 edge lies to the right, giving one toggle, so the
            // point is inside.
            bool isInside = false;
            // j trails i2 by one, so the first pass tests the edge from the last point back to the
            // first.
            int i2 = 0, j = points.Count - 1;

            for (i2 = 0; i2 < points.Count; j = i2++)
            {
                // The Y test passes only when the edge's endpoints lie on opposite sides of
                // point.Y, so the division below never divides by zero.
                if (points[i2].Y > point.Y != points[j].Y > point.Y &&
                     point.X < (points[j].X - points[i2].X) *
                                        (point.Y - points[i2].Y) /
                                        (points[j].Y - points[i2].Y) + points[i2].X)
                     isInside = !isInside;

            }

            return isInside;
        }

        public bool SameAs(Outline2 other)
        { 
            // The result comes entirely from OutlineClipper.TestMerge.
            return OutlineClipper.TestMerge(this, other);
        }

        public bool Matches(Outline2 other)
        {
            // Only the other outline's first start point is tested for containment in this one.
            if (Count == 0 || other.Count == 0)
                return false;
            else
                return this.ContainsPoint(other.First.Value.GetStartPoint());
        }

        public List<Outline2> Subdivide(Outline2 other) {
            return new List<Outline2>();
        }

        /// <summary>
        /// Builds a fresh polyline on every call from each segment's ToPolyline and does not use
        /// the points cache. Index 0 of each segment is skipped, on the assumption that it matches
        /// the point already added.
        /// </summary>
        public Polyline3D GetPoints() {
            Polyline3D polyline = new Polyline3D();

            if (Count == 0)
                return polyline;
            else
                polyline.Add(First.Value.GetStartPoint());

            foreach (ArcSegment segment in this) {
                Polyline3D segmentPoints = segment.ToPolyline();
                for (int i = 1; i < segmentPoints.Count; i++)
                    polyline.Add(segmentPoints[i]);
            }

            return polyline;
        }

        /// <summary>
        /// Clears the cached bounds, each segment's bounds and the points list, so Bounds, Area and
        /// ContainsPoint recompute on their next use.
        /// </summary>
        public void ResetGeometry() {
            boundingRect = Rect.Empty;

            foreach (ArcSegment segment in this) {
                segment.ResetBounds();
            }

            points = null;
            
        }
    }
}
