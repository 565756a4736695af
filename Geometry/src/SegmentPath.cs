/*
 * Holds a path as an ordered list of Arc2 segments (straight pieces, arcs and closed segments) and
 * measures, edits, cleans, samples, intersects and serializes it. Because it inherits List<Arc2>,
 * callers can add and remove segments directly. The XY bounds are cached in a field that list
 * edits do not refresh, so ResetBounds must be called before GetBounds or GetTotalArea once
 * geometry changes. Many operations change the shared Arc2 objects in place, such as reversal,
 * merges and SplitIntoSubpaths; copies are made only where Arc2.Clone is called. Offsetting,
 * subdivision and triangulation are handed to PolygonClipper and PanelExtensions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class SegmentPath : List<Arc2>
    {
        /// <summary>
        /// Cached XY bounding box of all segments; Rect.Empty marks it as not yet computed.
        /// GetBounds and GetTotalArea fill it on demand, and it stays until ResetBounds, even if
        /// segments are later added, removed or transformed.
        /// </summary>
        Rect bounds;

        /// <summary>
        /// Only stored here and passed on by Clone and ToLinkedPath; none of the geometry methods
        /// here read it.
        /// </summary>
        bool isClosed = false;

        /// <summary>
        /// Opaque caller data; Clone and ToLinkedPath pass on the same reference rather than
        /// copying the object.
        /// </summary>
        object tag = null;

        /// <summary>
        /// Static, so one value is shared by every SegmentPath and changing it affects all of them.
        /// </summary>
        public static double Tolerance = 0.1;

        public bool GetIsClosed()
        {
            return isClosed;
        }

        public void SetIsClosed(bool value)
        {
            isClosed = value;
        }

        public object GetTag()
        {
            return tag;
        }

        public void SetTag(object value)
        {
            tag = value;
        }

        public Rect GetBounds()
        {
            // The union of every segment's Bounds is computed only while the cache is empty. An
            // empty path returns Rect.Empty and leaves the cache empty, so a later call tries
            // again.
            if (bounds.IsEmpty)
            {
                if (Count > 0)
                    bounds = this[0].Bounds;
                else return bounds;

                // The flag skips the first segment, whose bounds already seeded the result.
                bool isfirst = false;
                foreach (Arc2 p in this)
                {
                    if (!isfirst)
                        isfirst = true;
                    else
                        bounds.Union(p.Bounds);
                }
            }
            return bounds;
        }

        /// <summary>
        /// Combines the cached XY bounds with the Z range of the segments' start and end points;
        /// points between the ends, such as the middle of an arc, do not widen the Z range.
        /// Example: segments with Z 0 to -2 and -2 to -5 give Z = -5 and depth 5.
        /// </summary>
        public Rect3D GetTotalArea()
        {
            double minZ = double.MaxValue;
            double maxZ = double.MinValue;

            // Both branches gather the same Z extremes; this one also rebuilds the XY cache first
            // when it is empty.
            if (bounds.IsEmpty)
            {
                if (Count > 0)
                    bounds = this[0].Bounds;

                bool isfirst = false;
                foreach (Arc2 cont in this)
                {
                    if (!isfirst)
                        isfirst = true;
                    else
                        bounds.Union(cont.Bounds);

                    if (cont.StartPoint.Z > maxZ)
                        maxZ = cont.StartPoint.Z;
                    if (cont.EndPoint.Z > maxZ)
                        maxZ = cont.EndPoint.Z;
                    if (cont.StartPoint.Z < minZ)
                        minZ = cont.StartPoint.Z;
                    if (cont.EndPoint.Z < minZ)
                        minZ = cont.EndPoint.Z;
                }
            }
            else
            {
                foreach (Arc2 cont in this)
                {
                    if (cont.StartPoint.Z > maxZ)
                        maxZ = cont.StartPoint.Z;
                    if (cont.EndPoint.Z > maxZ)
                        maxZ = cont.EndPoint.Z;
                    if (cont.StartPoint.Z < minZ)
                        minZ = cont.StartPoint.Z;
                    if (cont.EndPoint.Z < minZ)
                        minZ = cont.EndPoint.Z;
                }
            }
            return new Rect3D(bounds.X, bounds.Y, minZ, bounds.Width, bounds.Height, maxZ - minZ);
        }

        /// <summary>
        /// Sum of the segment lengths, with no check that the segments connect; 0 for an empty
        /// path.
        /// </summary>
        public double Length()
        {
            double z = 0;
            foreach (Arc2 cont in this)
            {
                z += cont.Length;
            }
            return z;
        }

        public SegmentPath()
        {
            // Set explicitly because a default Rect has zero size and is not IsEmpty, so GetBounds
            // would otherwise treat the cache as already filled.
            bounds = Rect.Empty;
        }

        /// <summary>
        /// Takes the same Arc2 objects as the given list, not copies, so later in-place edits show
        /// in both.
        /// </summary>
        public SegmentPath(List<Arc2> segments)
            : base(segments)
        {
            bounds = Rect.Empty;
        }

        public SegmentPath(int capacity)
            : base(capacity)
        {
            bounds = Rect.Empty;
        }

        /// <summary>
        /// Builds one straight segment per consecutive pair of points, so N points give N - 1
        /// segments. For example, 3 points give segments p0-p1, p1-p2. Fewer than two points give
        /// an empty path.
        /// </summary>
        public SegmentPath(List<Point3D> points)
        {
            if (points.Count > 1)
            {
                for (int i = 0; i < points.Count - 1; i++)
                    Add(new Arc2(points[i], points[i + 1], null));
            }
            bounds = Rect.Empty;
        }

        /// <summary>
        /// Each segment goes through Arc2.Clone and the closed flag is copied, but the tag
        /// reference is shared. The copy's bounds cache starts empty and is rebuilt on demand.
        /// </summary>
        public SegmentPath Clone()
        {
            SegmentPath copy = new SegmentPath();
            copy.SetIsClosed(GetIsClosed());
            copy.SetTag(tag);
            foreach (Arc2 g in this)
                copy.Add(g.Clone());
            return copy;
        }

        /// <summary>
        /// Throws on an empty path, as GetLast does, since both index the list directly.
        /// </summary>
        public Arc2 GetFirst()
        {
            return this[0];
        }

        public Arc2 GetLast()
        {
            return this[this.Count - 1];
        }

        /// <summary>
        /// Reverses each segment's direction and then the list order, so the path runs end to
        /// start. Both steps are needed, since reordering alone would leave every segment pointing
        /// the old way. The flag is passed through to each Arc2.Reverse.
        /// </summary>
        public void ReverseSegments(bool reverse = true)
        {
            foreach (Arc2 g in this)
                g.Reverse(reverse);
            Reverse();
        }

        /// <summary>
        /// Every segment, the first included, carries segmentTag.
        /// </summary>
        public void AddPoints(List<Point3D> points, object segmentTag = null)
        {
            int i;

            // N points append N - 1 segments after any existing ones; fewer than two points add
            // nothing.
            for (i = 0; i < points.Count - 1; i++)
            {
                Add(new Arc2(points[i], points[i + 1], segmentTag));
            }
        }

        /// <summary>
        /// Makes the segment at index the first one while keeping the cyclic order; index must be
        /// between 0 and Count. Example: four segments and index 1 give the order 1, 2, 3, 0.
        /// </summary>
        public void RotateStart(int index)
        {
            SegmentPath p = new SegmentPath();
            // The new order is built in a separate list before Clear, because GetRange reads from
            // this list.
            p.AddRange(this.GetRange(index, Count - index));
            p.AddRange(this.GetRange(0, index));
            Clear();
            AddRange(p);
        }

        /// <summary>
        /// Returns a new path that starts at point on segment index and wraps around. It holds the
        /// part of that segment from point to its end, then the later segments, then the earlier
        /// ones, then the part from the segment's start to point. Every piece is a clone, so this
        /// path is unchanged.
        /// </summary>
        public SegmentPath SplitAt(int index, Point3D point)
        {
            int i;

            SegmentPath parts = new SegmentPath();
            Arc2 inv;

            inv = this[index].Clone();
            inv.StartPoint = point;
            // The leading piece is kept when the segment is closed or when this ArePointsEqual
            // check passes.
            if (this[index].IsClosed || ScriptEditorControl.ArePointsEqual(inv.StartPoint, inv.EndPoint, 177, 220))
                parts.Add(inv);

            for (i = index + 1; i < Count; i++)
            {
                parts.Add(this[i].Clone());
            }

            for (i = 0; i < index; i++)
            {
                parts.Add(this[i].Clone());
            }

            inv = this[index].Clone();
            inv.EndPoint = point;
            // The trailing piece is kept only when this ArePointsEqual check passes.
            if (ScriptEditorControl.ArePointsEqual(inv.StartPoint, inv.EndPoint, 545, 588))
            {
                parts.Add(inv);
            }

            return parts;
        }

        /// <summary>
        /// A single closed segment reports its own direction; any other path is judged by the sign
        /// of its signed area, with negative meaning clockwise.
        /// </summary>
        public bool GetClockwise()
        {
            if (Count == 1 && this[0].IsClosed)
                return this[0].IsClockwise;
            return ComputeSignedArea() < 0;
        }

        /// <summary>
        /// Reverses the path only when its direction differs, so passing the current direction
        /// changes nothing.
        /// </summary>
        public void SetClockwise(bool clockwise)
        {
            if (GetClockwise() != clockwise)
                ReverseSegments(true);
        }

        /// <summary>
        /// Shoelace sum over the segment ends, where an arc contributes two chords, start to
        /// ArcMidpoint and ArcMidpoint to end. Only existing segments count, so a gap between the
        /// last end and the first start adds no closing edge. Example: a square through (0,0),
        /// (1,0), (1,1) and (0,1) sums 0 + 1 + 1 + 0 = 2, halved to 1, which is positive for
        /// counterclockwise order.
        /// </summary>
        public double ComputeSignedArea()
        {
            double area = 0;
            int i;

            // A lone closed segment returns pi r squared, which is never negative, so GetClockwise
            // takes its direction from IsClockwise instead.
            if (Count == 1 && this[0].IsClosed)
                return this[0].Radius * this[0].Radius * Math.PI;

            for (i = 0; i < Count; i++)
            {
                Point3D start = this[i].StartPoint;
                Point3D end = this[i].EndPoint;

                if (this[i].IsStraight)
                {
                    area += start.X * end.Y;
                    area -= end.X * start.Y;
                }
                else
                {
                    Point3D mid = this[i].ArcMidpoint;
                    area += start.X * mid.Y;
                    area -= mid.X * start.Y;
                    area += mid.X * end.Y;
                    area -= end.X * mid.Y;
                }
            }
            area /= 2;
            return area;
        }

        /// <summary>
        /// The first start point is added once, then each segment's polyline without its first
        /// point, which is assumed to equal the previous segment's end. An empty path gives an
        /// empty list.
        /// </summary>
        public PointList ToPointList()
        {
            PointList lpg = new PointList();

            if (Count == 0)
                return lpg;

            lpg.Add(this[0].StartPoint);
            foreach (Arc2 g in this)
            {
                PointList pts = g.ToPolyline();
                for (int i = 1; i < pts.Count; i++)
                    lpg.Add(pts[i]);
            }

            return lpg;
        }

        /// <summary>
        /// Arcs and closed segments are tested against their own disk first; only when none of them
        /// accepts the point does an even-odd ray test run on the polygon through the segment start
        /// points.
        /// </summary>
        public bool ContainsPoint(Point3D point)
        {
            foreach (Arc2 m in this)
            {
                if (m.IsClosed)
                    if (PointMath.Distance(m.CenterPoint, point) <= m.Radius)
                        return true;

                // For an open arc the point must lie inside the circle, and its angle from the
                // center must fall between the start and end angles in the arc's direction. The
                // second test in each branch covers ranges that wrap past the angle origin.
                if (!m.IsCurved)
                    continue;
                if (!(PointMath.Distance(m.CenterPoint, point) <= m.Radius))
                    continue;

                double ay = PointMath.Angle(m.CenterPoint, point);
                double by = PointMath.Angle(m.CenterPoint, m.StartPoint);
                double cy = PointMath.Angle(m.CenterPoint, m.EndPoint);

                if (m.IsClockwise)
                {
                    if (by < cy && ay > by && ay < cy)
                        return true;
                    if (by > cy && (ay < cy || ay > by))
                        return true;
                }
                else
                {
                    if (by > cy && by > ay && cy < ay)
                        return true;
                    if (by < cy && (ay < by || ay > cy))
                        return true;
                }
            }

            bool res = false;

            // A temporary closing segment from the last end to the first start completes the
            // polygon, and it is removed before returning. This step throws on an empty path.
            Add(new Arc2(GetLast().EndPoint, GetFirst().StartPoint, null));

            // Each pass pairs edge j with i. A crossing counts only when the edge straddles the
            // horizontal line through the point, which also keeps pj.Y - pi.Y nonzero, and it
            // toggles the result when it lies right of the point. Example: the unit square and
            // point (0.5, 0.5) give one crossing, so the point is inside.
            int j = Count - 1;
            for (int i = 0; i < Count; j = i++)
            {
                Point3D pi = this[i].StartPoint;
                Point3D pj = this[j].StartPoint;

                if ((pi.Y > point.Y) == (pj.Y > point.Y))
                    continue;

                if (point.X < (pj.X - pi.X) * (point.Y - pi.Y) / (pj.Y - pi.Y) + pi.X)
                    res = !res;
            }

            RemoveAt(Count - 1);
            return res;
        }

        /// <summary>
        /// Index of the first segment whose ContainsPoint accepts the point, or -1.
        /// </summary>
        public int FindSegmentIndex(Point3D point)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ContainsPoint(point))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Walks cumulative lengths to the segment covering the requested distance, splits it at
        /// the remainder and writes the split point into point. The comparison is strict, so a
        /// length equal to or beyond the total returns -1 and leaves point untouched. Example:
        /// lengths 3 and 4 with length 5 give index 1, split at 2.
        /// </summary>
        public int FindPointAtLength(double length, ref Point3D point)
        {
            if (Count == 0)
                return -1;
            double walked = 0;
            int index;
            for (index = 0; index < Count; index++)
            {
                if (walked + this[index].Length > length)
                    break;
                walked += this[index].Length;
            }

            if (index == Count)
                return -1;

            SegmentPath parts = this[index].SplitByLength(length - walked);
            point = parts[0].EndPoint;

            return index;
        }

        /// <summary>
        /// Passes value to SetDepth on every segment in place.
        /// </summary>
        public void ScaleSegments(double value)
        {
            foreach (Arc2 cont in this)
                cont.SetDepth(value);
        }

        /// <summary>
        /// Appends segments read as an Int32 count followed by that many Arc2 records. Existing
        /// segments are kept and the bounds cache is not reset. The layout must match Write.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Arc2 segment = new Arc2();
                segment.ReadFrom(reader);
                Add(segment);
            }
        }

        /// <summary>
        /// Writes the count, then each segment in list order, which is the layout Read expects; the
        /// closed flag, tag and bounds are not written.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(Count);
            foreach (Arc2 cont in this)
                cont.WriteTo(writer);
        }

        /// <summary>
        /// Call this after changing segments so the next GetBounds or GetTotalArea recomputes.
        /// </summary>
        public void ResetBounds()
        {
            bounds = Rect.Empty;
        }

        /// <summary>
        /// Uses a new PolygonClipper on each call, built from this path with value, and returns its
        /// main curves.
        /// </summary>
        public List<SegmentPath> Subdivide(double value)
        {
            PolygonClipper clipper = new PolygonClipper();
            clipper.RebuildFromCurve(this, value);
            return clipper.GetMainCurves();
        }

        /// <summary>
        /// Same pattern as Subdivide, returning the clipper's alternate curves built with value.
        /// </summary>
        public List<SegmentPath> OffsetOutline(double value)
        {
            PolygonClipper clipper = new PolygonClipper();
            clipper.BuildAltSegments(this, value);
            return clipper.GetAltCurves();
        }

        /// <summary>
        /// Links the same Arc2 objects, not copies, into a ShapeChain carrying this path's closed
        /// flag and tag.
        /// </summary>
        public ShapeChain ToLinkedPath()
        {
            ShapeChain res = new ShapeChain();
            res.IsClosed = GetIsClosed();
            res.Tag = tag;

            foreach (Arc2 cont in this)
                res.AddLast(cont);

            return res;
        }

        /// <summary>
        /// Rotates every segment about the Z axis through the origin; the WPF Quaternion
        /// constructor takes the angle in degrees. The bounds cache is not cleared.
        /// </summary>
        public void RotateSegments(double angle)
        {
            Matrix3D rot = Matrix3D.Identity;
            rot.Rotate(new Quaternion(new Vector3D(0, 0, 1), angle));

            foreach (Arc2 cont in this)
                cont.Transform(rot);
        }

        /// <summary>
        /// Computes bounds fresh, without reading or updating the cache. It seeds from the first
        /// segment's Bounds and adds ComputeBounds of the rest, so it throws on an empty path.
        /// </summary>
        public Rect ComputeBounds()
        {
            var te = this[0].Bounds;
            bool isfirst = false;
            foreach (Arc2 p in this)
            {
                if (!isfirst)
                    isfirst = true;
                else
                    te.Union(p.ComputeBounds());
            }
            return te;
        }

        /// <summary>
        /// Returns the path with length removed from its start. Segments before the cut are
        /// skipped, the cut segment contributes its part after the split, and later segments are
        /// shared, not copied. When length reaches the total, the result holds every segment
        /// unchanged. Example: lengths 3 and 4 with trim 5 skip the first and split the second at
        /// 2, keeping its last 2 units.
        /// </summary>
        public SegmentPath TrimStart(double length)
        {
            SegmentPath res = new SegmentPath();

            if (length >= Length())
            {
                res.AddRange(this);
                return res;
            }

            int i = 0;
            Arc2 cont;
            double leng = 0;

            while (leng < length && i < Count)
            {
                cont = this[i];
                if (cont.Length > length - leng)
                {
                    SegmentPath parts = cont.SplitByLength(length - leng);
                    // The second piece exists only when the split produced two parts.
                    if (parts.Count > 1)
                        res.Add(parts[1]);
                    i++;
                    break;
                }
                leng = leng + cont.Length;
                i++;
            }

            for (; i < Count; i++)
                res.Add(this[i]);

            return res;
        }

        /// <summary>
        /// Mirror of TrimStart that works from the end, prepending into a ShapeChain. When length
        /// reaches the total it returns this same instance, not a copy. Example: lengths 3 and 4
        /// with trim 5 drop the second segment and split the first at 3 - 1 = 2, keeping its first
        /// 2 units.
        /// </summary>
        public SegmentPath TrimEnd(double length)
        {
            ShapeChain res = new ShapeChain();

            if (length >= Length())
                return this;

            int i = Count - 1;
            Arc2 cont;
            double leng = 0;

            while (leng < length && i >= 0)
            {
                cont = this[i];
                if (cont.Length > length - leng)
                {
                    // The split is measured from the segment start, so it falls at the segment
                    // length minus the amount still to trim.
                    var parts = cont.SplitByLength(cont.Length - (length - leng));
                    if (parts.Count > 0)
                        res.AddFirst(parts[0]);
                    i--;
                    break;
                }
                leng = leng + cont.Length;
                i--;
            }

            for (int j = i; j >= 0; j--)
                res.AddFirst(this[j]);
            return res.ToVertexList();
        }

        /// <summary>
        /// Returns points spaced step apart along the path, beginning with the first start point
        /// unless the first segment is closed. leng is the distance walked since the last sample.
        /// Example: one 10-unit line with step 4 gives the start and the points at 4 and 8; the
        /// last 2 units add no point.
        /// </summary>
        public List<Point3D> Sample(double step)
        {
            var res = new List<Point3D>();

            if (Count > 0 && !this[0].IsClosed)
                res.Add(this[0].StartPoint);

            // A step at or above the total length yields only the starting point, or nothing when
            // the first segment is closed.
            if (!(step < Length()))
                return res;

            int i = 0;
            Arc2 cont = this[i];
            double leng = 0;
            bool atEnd = false;

            while (i < Count)
            {
                if (leng < step && cont.Length > step - leng)
                {
                    SegmentPath parts = cont.SplitByLength(step - leng);
                    if (parts.Count > 0 && !parts[0].IsClosed)
                    {
                        res.Add(parts[0].EndPoint);
                        leng += parts[0].Length;
                    }

                    // A remainder shorter than step carries its length into the next segment; a
                    // longer open remainder becomes the current segment and is sampled again from
                    // zero.
                    if (parts.Count > 1)
                    {
                        if (parts[1].Length < step)
                        {
                            leng = parts[1].Length;
                            i++;
                            if (i < Count)
                                cont = this[i];
                        }
                        else if (!parts[1].IsClosed)
                        {
                            cont = parts[1];
                            leng = 0;
                        }
                    }
                }
                else
                {
                    // The whole segment fits in the gap, so its length is added, and a point is
                    // placed at its end only when the gap closes exactly.
                    atEnd = false;
                    leng += cont.Length;
                    if (leng == step)
                    {
                        res.Add(cont.EndPoint);
                        atEnd = true;
                        leng = 0;
                    }
                    i++;
                    if (i < Count)
                        cont = this[i];
                }
            }

            // Adds the path end when the leftover distance matches step within CurveMath.Epsilon
            // and the last segment did not already add it.
            if (!atEnd && Math.Abs(leng - step) < CurveMath.Epsilon)
                res.Add(GetLast().EndPoint);

            return res;
        }

        /// <summary>
        /// Straight segments are intersected through Line2.Intersect, arcs through circle hits
        /// filtered by ContainsPoint, and any other segment contributes every circle hit.
        /// </summary>
        public List<Point3D> IntersectPoints(Line2 line)
        {
            var res = new List<Point3D>();
            foreach (var seg in this)
            {
                if (seg.IsStraight)
                {
                    var pt = line.Intersect(new Line2(seg.StartPoint, seg.EndPoint));
                    if (line.NoIntersection)
                    {
                        // The hit gets the segment's start Z before ContainsPoint checks it.
                        pt.Z = seg.StartPoint.Z;
                        if (seg.ContainsPoint(pt))
                            res.Add(pt);
                    }
                }
                else if (seg.IsCurved)
                {
                    var pts = line.IntersectCircle(seg.CenterPoint, seg.Radius);
                    foreach (var p in pts)
                    {
                        if (seg.ContainsPoint(p))
                            res.Add(p);
                    }
                }
                else
                {
                    res.AddRange(line.IntersectCircle(seg.CenterPoint, seg.Radius));
                }
            }
            return res;
        }

        /// <summary>
        /// Same tests as IntersectPoints, but it also appends the segment index of each hit to
        /// 'indices'. For full circles it adds one index per point IntersectCircle returns, so the
        /// two lists stay in step.
        /// </summary>
        public List<Point3D> IntersectWithIndices(Line2 line, List<int> indices)
        {
            var res = new List<Point3D>();
            // i follows the foreach position, so each hit records the index of the segment it came
            // from.
            int i = 0;
            foreach (var seg in this)
            {
                if (seg.IsStraight)
                {
                    var pt = line.Intersect(new Line2(seg.StartPoint, seg.EndPoint));
                    pt.Z = seg.StartPoint.Z;

                    if (seg.ContainsPoint(pt))
                    {
                        res.Add(pt);
                        indices.Add(i);
                    }
                }
                else if (seg.IsCurved)
                {
                    var pts = line.IntersectCircle(seg.CenterPoint, seg.Radius);
                    foreach (var p in pts)
                    {
                        if (seg.ContainsPoint(p))
                        {
                            res.Add(p);
                            indices.Add(i);
                        }
                    }
                }
                else
                {
                    var pts = line.IntersectCircle(seg.CenterPoint, seg.Radius);
                    res.AddRange(pts);
                    foreach (var p in pts)
                        indices.Add(i);
                }
                i++;
            }
            return res;
        }

        /// <summary>
        /// Merges consecutive straight segments whose three points lie on one axis-parallel line,
        /// compared exactly. The later segment takes the earlier one's start and the earlier one is
        /// removed. i is stepped back so the merged segment is tested against its new neighbour.
        /// Paths of two or fewer segments are left alone.
        /// </summary>
        public void Simplify()
        {
            if (Count <= 2)
                return;

            for (int i = 0; i + 1 < Count; i++)
            {
                Arc2 t0 = this[i];
                Arc2 t1 = this[i + 1];

                if (!t0.IsStraight)
                    continue;
                if (!t1.IsStraight)
                    continue;

                // Only coordinates are compared, so a pair that doubles back along the line also
                // merges into one segment from the first start to the second end.
                bool sameX = t0.StartPoint.X == t0.EndPoint.X && t0.EndPoint.X == t1.EndPoint.X;
                bool sameY = t0.StartPoint.Y == t0.EndPoint.Y && t0.EndPoint.Y == t1.EndPoint.Y;
                bool sameZ = t0.StartPoint.Z == t0.EndPoint.Z && t0.EndPoint.Z == t1.EndPoint.Z;

                if ((sameZ && (sameX || sameY)) || (sameX && sameY))
                {
                    t1.StartPoint = t0.StartPoint;
                    RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// The first pass merges consecutive straight segments at one constant Z that run along an
        /// X- or Y-parallel line, by exact comparison. The second pass removes straight segments
        /// shorter than tolerance, handing their start to the next one, and replaces arcs sweeping
        /// over 359 with a straight segment between their ends.
        /// </summary>
        public void RemoveCollinear(double tolerance)
        {
            if (Count < 2) return;

            Arc2 t0, t1;
            int i;
            for (i = 0; i + 1 < Count; i++)
            {
                t0 = this[i];
                t1 = this[i + 1];

                if (!t0.IsStraight)
                    continue;
                if (!t1.IsStraight)
                    continue;

                if (t0.StartPoint.Z != t0.EndPoint.Z)
                    continue;
                if (t0.EndPoint.Z != t1.EndPoint.Z)
                    continue;

                bool sameX = t0.StartPoint.X == t0.EndPoint.X && t0.EndPoint.X == t1.EndPoint.X;
                bool sameY = t0.StartPoint.Y == t0.EndPoint.Y && t0.EndPoint.Y == t1.EndPoint.Y;

                if (sameX || sameY)
                {
                    t1.StartPoint = t0.StartPoint;
                    RemoveAt(i);
                    i--;
                }
            }

            // This pass never takes the last segment as t0; afterwards only a last segment of
            // exactly zero length is removed.
            for (i = 0; i + 1 < Count; i++)
            {
                t0 = this[i];
                t1 = this[i + 1];

                if (t0.IsStraight && t0.Length < tolerance)
                {
                    t1.StartPoint = t0.StartPoint;
                    RemoveAt(i);
                    i--;
                    continue;
                }

                if (!t0.IsCurved)
                    continue;

                if (t0.SweepAngle > 359)
                {
                    this[i] = new Arc2(t0.StartPoint, t0.EndPoint, null);
                    // Stepping back re-examines the replacement, so a near-full arc whose ends
                    // nearly meet is then removed as a short straight segment.
                    i--;
                }
            }

            if (Count > 0)
            {
                if (this[Count - 1].Length == 0)
                    RemoveAt(Count - 1);
            }
        }

        /// <summary>
        /// Like RemoveCollinear, but the first pass accepts X or Y differences below tolerance
        /// instead of exact equality. The second pass measures straight segments by Extent and
        /// skips a pair unless t0 is flat and t1 ends at t0's Z. The last segment is dropped when
        /// its Extent is 0 and it is flat.
        /// </summary>
        public void RemoveShortSegments(double tolerance)
        {
            if (Count < 2)
                return;

            Arc2 t0, t1;
            int i;
            for (i = 0; i + 1 < Count; i++)
            {
                t0 = this[i];
                t1 = this[i + 1];

                if (!t0.IsStraight)
                    continue;
                if (!t1.IsStraight)
                    continue;

                if (t0.StartPoint.Z != t0.EndPoint.Z)
                    continue;
                if (t0.EndPoint.Z != t1.EndPoint.Z)
                    continue;

                bool nearX = Math.Abs(t0.StartPoint.X - t0.EndPoint.X) < tolerance
                    && Math.Abs(t0.EndPoint.X - t1.EndPoint.X) < tolerance;
                bool nearY = Math.Abs(t0.StartPoint.Y - t0.EndPoint.Y) < tolerance
                    && Math.Abs(t0.EndPoint.Y - t1.EndPoint.Y) < tolerance;

                if (nearX || nearY)
                {
                    t1.StartPoint = t0.StartPoint;
                    RemoveAt(i);
                    i--;
                }
            }

            for (i = 0; i + 1 < Count; i++)
            {
                t0 = this[i];
                t1 = this[i + 1];

                if (t0.StartPoint.Z != t0.EndPoint.Z)
                    continue;
                if (t1.EndPoint.Z != t0.StartPoint.Z)
                    continue;

                if (t0.IsStraight && t0.Extent < tolerance)
                {
                    t1.StartPoint = t0.StartPoint;
                    RemoveAt(i);
                    i--;
                    continue;
                }

                if (!t0.IsCurved)
                    continue;

                if (t0.SweepAngle > 359)
                {
                    this[i] = new Arc2(t0.StartPoint, t0.EndPoint, null);
                    i--;
                }
            }

            if (Count > 0)
            {
                Arc2 last = this[Count - 1];
                if (last.Extent == 0 && last.StartPoint.Z == last.EndPoint.Z)
                    RemoveAt(Count - 1);
            }
        }

        /// <summary>
        /// Drops leading zero-length segments while keeping at least one. A segment then merges
        /// into the previous one when their start-to-end vectors differ by less than tolerance in
        /// at least two of X, Y and Z. The test uses raw vectors, not unit directions. Example:
        /// (-1,0,0) and (-1.02,0,0) with tolerance 0.05 merge.
        /// </summary>
        public void RemoveNarrowTurns(double tolerance)
        {
            if (Count < 2)
                return;

            Vector3D v0 = PointMath.ToVector(this[0].StartPoint) - PointMath.ToVector(this[0].EndPoint);
            while (Count > 1 && this[0].Length == 0)
            {
                RemoveAt(0);
                if (Count > 0)
                    v0 = PointMath.ToVector(this[0].StartPoint) - PointMath.ToVector(this[0].EndPoint);
            }

            Arc2 t0, t1;
            for (int i = 0; i + 1 < Count; i++)
            {
                t0 = this[i];
                t1 = this[i + 1];

                if (t1.Length == 0)
                {
                    RemoveAt(i + 1);
                    i--;
                    continue;
                }

                Vector3D v1 = PointMath.ToVector(t1.StartPoint) - PointMath.ToVector(t1.EndPoint);
                bool closeX = Math.Abs(v0.X - v1.X) < tolerance;
                bool closeY = Math.Abs(v0.Y - v1.Y) < tolerance;
                bool closeZ = Math.Abs(v0.Z - v1.Z) < tolerance;

                if ((closeX && closeY) || (closeX && closeZ) || (closeZ && closeY))
                {
                    t1.StartPoint = t0.StartPoint;
                    RemoveAt(i);
                    i--;
                    // After a merge, v0 becomes the merged, longer vector, so the next segment is
                    // compared with the combined span.
                    v0 = PointMath.ToVector(t1.StartPoint) - PointMath.ToVector(t1.EndPoint);
                }
                else
                {
                    v0 = v1;
                }
            }

            // Second pass: when a pair's three points share two coordinates exactly, the first
            // segment is extended to the second's end and the second is removed, with no check of
            // segment type.
            for (int i = 0; i + 1 < Count; i++)
            {
                t0 = this[i];
                t1 = this[i + 1];

                bool sameX = t0.StartPoint.X == t0.EndPoint.X && t0.EndPoint.X == t1.EndPoint.X;
                bool sameY = t0.StartPoint.Y == t0.EndPoint.Y && t0.EndPoint.Y == t1.EndPoint.Y;
                bool sameZ = t0.StartPoint.Z == t0.EndPoint.Z && t0.EndPoint.Z == t1.EndPoint.Z;

                if ((sameX && sameY) || (sameX && sameZ) || (sameY && sameZ))
                {
                    t0.EndPoint = t1.EndPoint;
                    RemoveAt(i + 1);
                    i--;
                }
            }
        }

        /// <summary>
        /// Merges consecutive segments whose unit start-to-end directions are identical, found by a
        /// dot product of exactly 1, so rounding can prevent a merge. Zero-length segments after
        /// the first are removed as they are met.
        /// </summary>
        public void MergeDegenerate()
        {
            int lastTick = Environment.TickCount;

            if (Count < 2)
                return;

            Vector3D v0 = PointMath.ToVector(this[0].StartPoint) - PointMath.ToVector(this[0].EndPoint);
            // Leading zero-length segments are dropped first so that v0 comes from a segment with
            // a direction.
            while (Count > 1 && this[0].Length == 0)
            {
                RemoveAt(0);
                if (Count > 0)
                    v0 = PointMath.ToVector(this[0].StartPoint) - PointMath.ToVector(this[0].EndPoint);
            }

            v0.Normalize();

            for (int k = 0; k + 1 < Count; k++)
            {
                Arc2 tc0 = this[k];
                Arc2 tc1 = this[k + 1];

                if (tc1.Length == 0)
                {
                    RemoveAt(k + 1);
                    k--;
                }
                else
                {
                    Vector3D v1 = PointMath.ToVector(tc1.StartPoint) - PointMath.ToVector(tc1.EndPoint);
                    v1.Normalize();

                    double d = v0.X * v1.X + v0.Y * v1.Y + v0.Z * v1.Z;
                    if (d == 1)
                    {
                        tc1.StartPoint = tc0.StartPoint;
                        RemoveAt(k);
                        k--;
                    }
                    // v0 moves on to the checked segment's direction whether or not it merged; a
                    // merge keeps that direction and only moves the segment's start.
                    v0 = v1;
                }

                // Long runs call BoundsMath.DoEvents at most about once per 250 ms, timed from
                // lastTick, which is taken on entry.
                if (Environment.TickCount - lastTick > 250)
                {
                    BoundsMath.DoEvents();
                    lastTick = Environment.TickCount;
                }
            }
        }

        /// <summary>
        /// Same rule as the second pass of RemoveNarrowTurns. When a segment's start and end and
        /// the next segment's end agree exactly in two coordinates, the first is stretched to the
        /// second's end and the second is dropped. Stepping back retests the result against the
        /// following segment.
        /// </summary>
        public void RemoveLoops()
        {
            for (int i = 0; i + 1 < Count; i++)
            {
                Arc2 tc0, tc1;

                tc0 = this[i];
                tc1 = this[i + 1];

                bool sameX = tc0.StartPoint.X == tc0.EndPoint.X && tc0.EndPoint.X == tc1.EndPoint.X;
                bool sameY = tc0.StartPoint.Y == tc0.EndPoint.Y && tc0.EndPoint.Y == tc1.EndPoint.Y;
                bool sameZ = tc0.StartPoint.Z == tc0.EndPoint.Z && tc0.EndPoint.Z == tc1.EndPoint.Z;

                bool keyok = (sameX && sameY) || (sameX && sameZ) || (sameY && sameZ);

                if (keyok)
                {
                    tc0.EndPoint = tc1.EndPoint;
                    RemoveAt(i + 1);
                    i--;
                    continue;
                }
            }
        }

        /// <summary>
        /// Groups the segments into connected chains, matching ends within CurveMath.Epsilon.
        /// Segments are flipped where needed so each chain runs in one direction. The segment
        /// objects themselves are reversed in place, so this path's own segments change too. A path
        /// with no segments yields an empty list.
        /// </summary>
        public List<SegmentPath> SplitIntoSubpaths()
        {
            List<SegmentPath> result = new List<SegmentPath>();

            if (Count == 0)
                return result;

            // remaining is a new list over the same Arc2 objects, so removals from it leave this
            // path intact, while reversals still show in it.
            SegmentPath remaining = new SegmentPath(this);
            while (remaining.Count > 0)
            {
                SegmentPath item = new SegmentPath();
                result.Add(item);
                // pp is the chain's front segment and cp its back; new segments attach after cp or
                // before pp.
                Arc2 pp = remaining[0];
                Arc2 cp = remaining[0];
                item.Add(pp);
                remaining.RemoveAt(0);

                for (int i = 0; i < remaining.Count; i++)
                {
                    var p = remaining[i];

                    if (PointMath.Distance(p.StartPoint, cp.EndPoint) < CurveMath.Epsilon)
                    {
                        item.Add(p);
                        cp = p;
                        remaining.RemoveAt(i);
                        // Setting i to -1 restarts the scan from the first remaining segment,
                        // because a segment skipped earlier may connect to the new end.
                        i = -1;
                        continue;
                    }
                    // The ends meet, so p is flipped to continue from cp.
                    if (PointMath.Distance(p.EndPoint, cp.EndPoint) < CurveMath.Epsilon)
                    {
                        p.Reverse(true);
                        item.Add(p);
                        cp = p;
                        remaining.RemoveAt(i);
                        i = -1;
                        continue;
                    }
                    // The starts meet, so p is flipped to end where the chain begins.
                    if (PointMath.Distance(p.StartPoint, pp.StartPoint) < CurveMath.Epsilon)
                    {
                        p.Reverse(true);
                        pp = p;
                        item.Insert(0, p);
                        remaining.RemoveAt(i);
                        i = -1;
                        continue;
                    }
                    if (PointMath.Distance(p.EndPoint, pp.StartPoint) < CurveMath.Epsilon)
                    {
                        item.Insert(0, p);
                        pp = p;
                        remaining.RemoveAt(i);
                        i = -1;
                        continue;
                    }
                }
            }

            // RemoveCollinear then merges each chain's exact axis-parallel runs and removes its
            // straight pieces shorter than 1e-05.
            foreach (SegmentPath subpath in result)
            {
                subpath.RemoveCollinear(1e-05);
            }

            return result;
        }

        /// <summary>
        /// Wraps this path as the only element of a list for PanelExtensions.Triangulate and
        /// returns the point arrays it produces.
        /// </summary>
        public List<Point3D[]> ToPolylines()
        {
            List<SegmentPath> lst = new List<SegmentPath>();
            lst.Add(this);
            return PanelExtensions.Triangulate(lst);
        }
    }
}
