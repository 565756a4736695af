/*
 * Builds a rectangular band that straddles a path of line and arc segments around a point snapped
 * onto that path, together with a cross marker, a translucent fill and a bounds frame, and keeps
 * their vertex buffers in step. OnPointerMoved snaps points[0] to the nearest segment point and
 * calls RaiseChanged. RaiseChanged recomputes the band through ComputeOutline, whose
 * FindStartSegment and FindEndSegment walk half the band length back and forward along the path,
 * then derives bounds in OnInvalidated and reallocates all four buffers. Refresh and Invalidate
 * rewrite the existing buffers in place, and only once isReady has been set by BeginDrag, Resize
 * or Load. Every buffer or hit-test path returns early unless IsNearPoint holds.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
    public partial class PolygonShape : ChartElement
    {
        /// <summary>
        /// Stored and serialized as given; nothing in this class reads it apart from its accessor
        /// and Save.
        /// </summary>
        int dragIndex;
        /// <summary>
        /// Side length of the cross marker, and also the margin by which outerBounds is inflated
        /// around the band.
        /// </summary>
        double markerSize;
        /// <summary>
        /// Added to markerSize to give the band's half-width (distance) and its full length along
        /// the path (2 × half).
        /// </summary>
        double offset;
        /// <summary>
        /// Holds the five-point closed rectangle p1, p2, p3, p4, p1 from ComputeOutline, or
        /// whatever Load read; BuildFillVertices indexes 0 to 3, so it needs at least four points.
        /// </summary>
        Polyline3D outline;
        /// <summary>
        /// Path the point is snapped to; it may wrap, since the walks in FindStartSegment and
        /// FindEndSegment cycle from last to first index.
        /// </summary>
        Polygon2 segments;
        bool isReady;
        /// <summary>
        /// Indices of the segments where the band's start and end fall, as returned by
        /// FindStartSegment and FindEndSegment.
        /// </summary>
        int startSegment;
        int endSegment;
        /// <summary>
        /// Band endpoints on the path; each keeps its old value when its Find method finds no
        /// segment containing the point.
        /// </summary>
        System.Windows.Media.Media3D.Point3D startPoint;
        System.Windows.Media.Media3D.Point3D endPoint;
        BufferSlice markerBuffer;
        BufferSlice fillBuffer;
        BufferSlice boundsBuffer;
        /// <summary>
        /// bounds inflated by markerSize on every side; used both for hit testing and for the
        /// bounds frame.
        /// </summary>
        Rect outerBounds;

        /// <summary>
        /// Returns isReady, the flag that gates Refresh and Invalidate.
        /// </summary>
        public bool GetColor()
        {
            return isReady;
        }

        public Polygon2 IsActive()
        {
            return segments;
        }

        public void Segments(Polygon2 value)
        {
            segments = value;
        }

        public System.Windows.Media.Media3D.Point3D IsVisible()
        {
            return startPoint;
        }

        public System.Windows.Media.Media3D.Point3D GetTag()
        {
            return endPoint;
        }

        public int ValidateBounds()
        {
            return startSegment;
        }

        public int Activate()
        {
            return endSegment;
        }

        public System.Windows.Media.Media3D.Point3D CurrentPoint()
        {
            return points[0];
        }

        public int DragIndex()
        {
            return dragIndex;
        }

        public void DragIndex(int value)
        {
            dragIndex = value;
        }

        /// <summary>
        /// True when segments exist and either the first segment reports IsLargeArc or the path is
        /// closed (first start equals last end); every buffer and hit-test method returns early
        /// when this is false.
        /// </summary>
        public bool IsNearPoint()
        {
            return segments.Count > 0 &&
                (segments.First().IsLargeArc || segments.First().GetStartPoint() == segments.Last().GetEndPoint());
        }

        /// <summary>
        /// isSuspended is a base-class flag, set here before any point or segment exists.
        /// </summary>
        public PolygonShape(BufferManager manager)
            : base(manager)
        {
            outline = new Polyline3D();
            isSuspended = true;
        }

        /// <summary>
        /// AddPoint supplies the points[0] that every vertex builder reads, so it must come before
        /// RaiseChanged; isReady is set last, so Refresh and Invalidate stay idle until this has
        /// run.
        /// </summary>
        public void BeginDrag(System.Windows.Media.Media3D.Point3D point, double newOffset, double size)
        {
            AddPoint(point);
            markerSize = size;
            offset = newOffset;
            RaiseChanged();
            isReady = true;
        }

        /// <summary>
        /// Moving points[0] to an end of the first segment before calling OnPointerMoved(old) makes
        /// the nearest-point search start from that endpoint, so any segment point closer to old
        /// replaces it; OnPointerMoved then rebuilds the buffers.
        /// </summary>
        public void Resize(double newOffset, double size)
        {
            markerSize = size;
            offset = newOffset;
            if (points.Count > 0 && segments.Count > 0)
            {
                var old = points[0];
                if (points[0] != segments.First().GetStartPoint())
                    points[0] = segments.First().GetStartPoint();
                else
                    points[0] = segments.First().GetEndPoint();
                OnPointerMoved(old);
            }
            else
            {
                RaiseChanged();
            }
            isReady = true;
        }

        /// <summary>
        /// Releases the three buffers this class allocates; resources is left to the base Dispose.
        /// </summary>
        public override void Dispose()
        {
            context.ReleaseMesh(markerBuffer);
            context.ReleaseMesh(fillBuffer);
            context.ReleaseMesh(boundsBuffer);
            base.Dispose();
        }

        /// <summary>
        /// Full rebuild: the base runs first, then all four buffers are released and reallocated at
        /// the lengths of freshly built arrays (outline 5, marker 4, fill 4, bounds 9).
        /// </summary>
        protected override void RaiseChanged()
        {
            base.RaiseChanged();
            if (!IsNearPoint())
            {
                return;
            }
            context.ReleaseMesh(resources);
            context.ReleaseMesh(markerBuffer);
            context.ReleaseMesh(fillBuffer);
            context.ReleaseMesh(boundsBuffer);

            // BuildOutlineVertices recomputes outline, which BuildFillVertices and OnInvalidated
            // both read, so it has to come first.
            var m = BuildOutlineVertices();
            resources = context.AllocateMesh(m.Length, context.Device2().ႳႥႷ(), false);
            context.UploadData(resources, m);

            m = BuildMarkerVertices();
            markerBuffer = context.AllocateMesh(m.Length, context.Device2().ႳႥႷ(), false);
            context.UploadData(markerBuffer, m);

            m = BuildFillVertices();
            fillBuffer = context.AllocateMesh(m.Length, context.Device2().ႳႥႷ(), false);
            context.UploadData(fillBuffer, m);

            // OnInvalidated must precede BuildBoundsVertices, which reads the outerBounds it
            // computes.
            OnInvalidated();
            m = BuildBoundsVertices();
            boundsBuffer = context.AllocateMesh(m.Length, context.Device2().ႳႥႷ(), false);
            context.UploadData(boundsBuffer, m);
        }

        /// <summary>
        /// Same as RaiseChanged, except the outline is reused as stored rather than recomputed, for
        /// example after Load filled it from the stream.
        /// </summary>
        public void RebuildBuffers()
        {
            base.RaiseChanged();
            if (!IsNearPoint())
            {
                return;
            }
            context.ReleaseMesh(resources);
            context.ReleaseMesh(markerBuffer);
            context.ReleaseMesh(fillBuffer);
            context.ReleaseMesh(boundsBuffer);

            var m = GetOutlineVertices();
            resources = context.AllocateMesh(m.Length, context.Device2().ႳႥႷ(), false);
            context.UploadData(resources, m);

            m = BuildMarkerVertices();
            markerBuffer = context.AllocateMesh(m.Length, context.Device2().ႳႥႷ(), false);
            context.UploadData(markerBuffer, m);

            m = BuildFillVertices();
            fillBuffer = context.AllocateMesh(m.Length, context.Device2().ႳႥႷ(), false);
            context.UploadData(fillBuffer, m);

            OnInvalidated();
            m = BuildBoundsVertices();
            boundsBuffer = context.AllocateMesh(m.Length, context.Device2().ႳႥႷ(), false);
            context.UploadData(boundsBuffer, m);
        }

        /// <summary>
        /// In-place update: the array lengths match those allocated in RaiseChanged, so the
        /// existing buffers are rewritten instead of being reallocated.
        /// </summary>
        public override void Refresh()
        {
            if (isReady)
            {
                if (!IsNearPoint())
                {
                    return;
                }
                context.UploadIndexData(resources, BuildOutlineVertices());
                context.UploadIndexData(markerBuffer, BuildMarkerVertices());
                context.UploadIndexData(fillBuffer, BuildFillVertices());
                OnInvalidated();
                context.UploadIndexData(boundsBuffer, BuildBoundsVertices());
                base.Refresh();
            }
        }

        /// <summary>
        /// Rewrites the buffers without recomputing the outline; here OnInvalidated runs after the
        /// bounds upload, so the bounds frame uses the outerBounds left by the previous
        /// computation.
        /// </summary>
        public override void Invalidate()
        {
            if (isReady)
            {
                if (!IsNearPoint())
                {
                    return;
                }
                context.UploadIndexData(resources, GetOutlineVertices());
                context.UploadIndexData(markerBuffer, BuildMarkerVertices());
                context.UploadIndexData(fillBuffer, BuildFillVertices());
                context.UploadIndexData(boundsBuffer, BuildBoundsVertices());
                OnInvalidated();
            }
        }

        /// <summary>
        /// Axis-aligned box of the outline. For example, x in 0..10, y in 0..4 and markerSize 2
        /// give bounds (0,0,10,4) and outerBounds (-2,-2,14,8). Both stay unchanged when outline is
        /// empty.
        /// </summary>
        protected override void OnInvalidated()
        {
            double l, t, r, b;

            if (outline.Count > 0)
            {
                l = double.MaxValue;
                t = double.MaxValue;
                r = double.MinValue;
                b = double.MinValue;

                foreach (var pt in outline)
                {
                    if (pt.X < l)
                        l = pt.X;
                    if (pt.X > r)
                        r = pt.X;
                    if (pt.Y < t)
                        t = pt.Y;
                    if (pt.Y > b)
                        b = pt.Y;
                }

                bounds = new Rect(l, t, r - l, b - t);
                outerBounds = new Rect(bounds.Location, bounds.Size);
                outerBounds.Inflate(markerSize,
                    markerSize);
            }
        }

        /// <summary>
        /// Clears and regenerates outline, then colours each point with the element colour.
        /// </summary>
        private ColoredVertex[] BuildOutlineVertices()
        {
            ColoredVertex[] Points;

            outline.Clear();
            ComputeOutline();
            Points = new ColoredVertex[outline.Count];
            for (int i = 0; i < outline.Count; i++)
            {
                Points[i] = new ColoredVertex(outline[i],
                    color);
            }
            return Points;
        }

        /// <summary>
        /// Colours the current outline as it stands, without clearing or recomputing it.
        /// </summary>
        private ColoredVertex[] GetOutlineVertices()
        {
            ColoredVertex[] Points;
            Points = new ColoredVertex[outline.Count];
            for (int i = 0; i < outline.Count; i++)
            {
                Points[i] = new ColoredVertex(outline[i],
                    color);
            }
            return Points;
        }

        /// <summary>
        /// Pairs (0,1) and (2,3) are the two diagonals of a square of side markerSize centred on
        /// points[0], flattened to z = 0.
        /// </summary>
        private ColoredVertex[] BuildMarkerVertices()
        {
            var l = markerSize;
            var Points = new ColoredVertex[4];
            Points[0] = new ColoredVertex(
                new System.Windows.Media.Media3D.Point3D(points[0].X - l / 2d,
                    points[0].Y - l / 2d,
                    0d),
                color);
            Points[1] = new ColoredVertex(
                new System.Windows.Media.Media3D.Point3D(points[0].X + l / 2d,
                    points[0].Y + l / 2d,
                    0d),
                color);
            Points[2] = new ColoredVertex(
                new System.Windows.Media.Media3D.Point3D(points[0].X - l / 2d,
                    points[0].Y + l / 2d,
                    0d),
                color);
            Points[3] = new ColoredVertex(
                new System.Windows.Media.Media3D.Point3D(points[0].X + l / 2d,
                    points[0].Y - l / 2d,
                    0d),
                color);
            return Points;
        }

        /// <summary>
        /// The first four vertices are the outerBounds corners in TL, TR, BL, BR order at alpha
        /// 0.2; the last five trace a closed loop TL, TR, BR, BL, TL in full colour.
        /// OnBoundsChanged addresses the two groups from vertex 0 and from vertex 4.
        /// </summary>
        private ColoredVertex[] BuildBoundsVertices()
        {
            ColoredVertex[] Points;
            Color col;

            Points = new ColoredVertex[9];
            col = Color.FromScRgb(0.2f,
                color.ScR,
                color.ScG,
                color.ScB);
            Points[0] = new ColoredVertex(
                PointExtensions.ToPoint3D(outerBounds.TopLeft),
                col);
            Points[1] = new ColoredVertex(
                PointExtensions.ToPoint3D(outerBounds.TopRight),
                col);
            Points[2] = new ColoredVertex(
                PointExtensions.ToPoint3D(outerBounds.BottomLeft),
                col);
            Points[3] = new ColoredVertex(
                PointExtensions.ToPoint3D(outerBounds.BottomRight),
                col);
            Points[4] = new ColoredVertex(
                PointExtensions.ToPoint3D(outerBounds.TopLeft),
                color);
            Points[5] = new ColoredVertex(
                PointExtensions.ToPoint3D(outerBounds.TopRight),
                color);
            Points[6] = new ColoredVertex(
                PointExtensions.ToPoint3D(outerBounds.BottomRight),
                color);
            Points[7] = new ColoredVertex(
                PointExtensions.ToPoint3D(outerBounds.BottomLeft),
                color);
            Points[8] = new ColoredVertex(
                PointExtensions.ToPoint3D(outerBounds.TopLeft),
                color);
            return Points;
        }

        /// <summary>
        /// Uses outline points in the order 0, 1, 3, 2 (p1, p2, p4, p3), so consecutive vertices
        /// zigzag across the rectangle; alpha is 0.2, as for the bounds corners.
        /// </summary>
        private ColoredVertex[] BuildFillVertices()
        {
            ColoredVertex[] Points;
            Color col;

            Points = new ColoredVertex[4];
            col = Color.FromScRgb(0.2f,
                color.ScR,
                color.ScG,
                color.ScB);

            Points[0] = new ColoredVertex(outline[0],
                col);
            Points[1] = new ColoredVertex(outline[1],
                col);
            Points[2] = new ColoredVertex(outline[3],
                col);
            Points[3] = new ColoredVertex(outline[2],
                col);

            return Points;
        }

        /// <summary>
        /// The fill and outline index data are set only when the outline has more than one point.
        /// The bounds frame is added only when isDirty (the last ContainsPoint result) or isEnabled
        /// is set.
        /// </summary>
        protected override void OnBoundsChanged()
        {
            if (!IsNearPoint())
            {
                return;
            }

            if (outline.Count > 1)
            {
                context.SetIndexData(fillBuffer, context.Device2().ႳႥႳ());
                context.SetIndexData(resources, context.Device2().ႳႥႠ());
            }
            context.SetIndexData(markerBuffer, context.Device2().ႳႳႼ());

            if (isDirty || isEnabled)
            {
                context.SetVertexRange(boundsBuffer, context.Device2().ႳႥႳ(), 0, 2);
                context.SetVertexRange(boundsBuffer, context.Device2().ႳႥႠ(), 4, 4);
            }
        }

        /// <summary>
        /// Hit test against the inflated outerBounds, ignoring Z; the result is also stored in
        /// isDirty, which OnBoundsChanged reads.
        /// </summary>
        public override bool ContainsPoint(System.Windows.Media.Media3D.Point3D point)
        {
            if (!IsNearPoint())
            {
                return false;
            }
            isDirty = outerBounds.Contains(point.X,
                point.Y);
            return isDirty;
        }

        /// <summary>
        /// Collects each segment's end point, preceded by its midpoint when the segment is longer
        /// than ten times the device value. For an open path of more than one segment, the last end
        /// point is appended once more after the loop's own copy.
        /// </summary>
        public override Polyline3D CreatePoints()
        {
            var pos = new Polyline3D();

            if (segments.Count > 0)
            {
                foreach (var seg in segments)
                {
                    if (seg.GetLength() > context.Device2().ႳႭႳ().ႳႤႣ() * 10d)
                    {
                        pos.Add(seg.GetMidpoint());
                    }
                    pos.Add(seg.GetEndPoint());
                }
                if (segments.Count > 1 &&
                    segments.First().GetStartPoint() != segments.Last().GetEndPoint())
                {
                    pos.Add(segments.Last().GetEndPoint());
                }
            }

            return pos;
        }

        /// <summary>
        /// The band is a rectangle over the chord from startPoint to endPoint, with corners offset
        /// by distance = offset + markerSize at bearing ±90. For example, offset 2 and markerSize 4
        /// give a path length of 6 (half = 3 each way) and a width of 12. p1 is repeated to close
        /// the loop.
        /// </summary>
        private void ComputeOutline()
        {
            System.Windows.Media.Media3D.Point3D pt;
            double angle;
            double distance;
            System.Windows.Media.Media3D.Point3D p1, p2, p3, p4;
            pt = points[0];
            // Both Find methods must run before the bearing is taken, because they set startPoint
            // and endPoint as side effects.
            startSegment = FindStartSegment(pt);
            endSegment = FindEndSegment(pt);
            outline.Clear();

            angle = Point3DExtensions.Bearing(startPoint, endPoint);
            distance = offset + markerSize;
            p1 = Point3DExtensions.OffsetByPolar(startPoint, angle + 90d, distance);
            p2 = Point3DExtensions.OffsetByPolar(startPoint, angle - 90d, distance);
            p3 = Point3DExtensions.OffsetByPolar(endPoint, angle - 90d, distance);
            p4 = Point3DExtensions.OffsetByPolar(endPoint, angle + 90d, distance);

            outline.Add(p1);
            outline.Add(p2);
            outline.Add(p3);
            outline.Add(p4);
            outline.Add(p1);
        }

        /// <summary>
        /// Walks forward from point by half = (offset + markerSize)/2, wrapping past the last
        /// segment to index 0, and sets endPoint. For example, with half 3, 1 unit left in segment
        /// i and a next segment of 5, remaining becomes 2 and endPoint lies 2 units into segment
        /// i+1. Returns 0 if no segment contains point.
        /// </summary>
        int FindEndSegment(System.Windows.Media.Media3D.Point3D point)
        {
            var half = (offset + markerSize) / 2d;

            for (int i = 0; i < segments.Count; i++)
            {
                if (!segments[i].ContainsPoint(point))
                    continue;
                // A point sitting on a segment's end is handled by the next segment, which starts
                // there, unless this segment reports IsLargeArc.
                if (point == segments[i].GetEndPoint() && !segments[i].IsLargeArc)
                    continue;

                var split = segments[i].SplitAtPoint(point);
                var length = split.Last().GetLength();
                ArcSegment current = split.Last();
                var remaining = half;
                var index = i;

                // remaining is reduced by the length of the piece just consumed, so when the loop
                // stops it is the distance still to travel inside segments[index].
                while (length < half)
                {
                    remaining -= current.GetLength();
                    index++;
                    if (index == segments.Count)
                        index = 0;
                    length += segments[index].GetLength();
                    current = segments[index];
                }

                if (index == i)
                    split = split.Last().SplitByLength(remaining);
                else
                    split = segments[index].SplitByLength(remaining);

                endPoint = split[0].GetEndPoint();
                return index;
            }
            return 0;
        }

        /// <summary>
        /// Mirror of FindEndSegment: walks backward, wrapping from -1 to the last index. Because
        /// the final split is at length - remaining, the first piece ends remaining units before
        /// the segment's end, and that point becomes startPoint.
        /// </summary>
        int FindStartSegment(System.Windows.Media.Media3D.Point3D point)
        {
            var half = (offset + markerSize) / 2d;

            for (int i = 0; i < segments.Count; i++)
            {
                if (!segments[i].ContainsPoint(point))
                    continue;
                // A point at a segment's start is handled by the previous segment, which ends
                // there, unless this segment reports IsLargeArc.
                if (point == segments[i].GetStartPoint() && !segments[i].IsLargeArc)
                    continue;

                var split = segments[i].SplitAtPoint(point);
                var length = split[0].GetLength();
                ArcSegment current = split[0];
                var remaining = half;
                var index = i;

                while (length < half)
                {
                    remaining -= current.GetLength();
                    index--;
                    if (index == -1)
                        index = segments.Count - 1;
                    length += segments[index].GetLength();
                    current = segments[index];
                }

                if (index == i)
                    split = split[0].SplitByLength(split[0].GetLength() - remaining);
                else
                    split = segments[index].SplitByLength(segments[index].GetLength() - remaining);

                startPoint = split[0].GetEndPoint();
                return index;
            }
            return 0;
        }

        /// <summary>
        /// Snaps points[0] to the closest point on any segment. The search starts from the current
        /// points[0] and its distance, so a candidate replaces it only if it is strictly nearer to
        /// the pointer. With no segments, points[0] is left as it is.
        /// </summary>
        public override void OnPointerMoved(System.Windows.Media.Media3D.Point3D point)
        {
            if (segments.Count > 0)
            {
                var nearest = points.First();
                var nearestDistance = Point3DExtensions.Distance3D(nearest, point);

                for (int i = 0; i < segments.Count; i++)
                {
                    var candidate = new System.Windows.Media.Media3D.Point3D();
                    var found = false;

                    // The line through the pointer and the centre meets the circle at the nearest
                    // and farthest points; the nearer hit is kept, with no check that it lies on
                    // the segment.
                    if (segments[i].IsLargeArc)
                    {
                        var hits = new SlopeLine(point, segments[i].GetCenterPoint())
                            .IntersectCircle(segments[i].GetCenterPoint(), segments[i].Radius);
                        if (hits.Length == 1)
                        {
                            candidate = hits[0];
                            found = true;
                        }
                        else if (hits.Length == 2)
                        {
                            if (Point3DExtensions.Distance3D(hits[0], point) < Point3DExtensions.Distance3D(hits[1], point))
                                candidate = hits[0];
                            else
                                candidate = hits[1];
                            found = true;
                        }
                    }
                    else if (segments[i].IsArc)
                    {
                        var hits = new SlopeLine(point, segments[i].GetCenterPoint())
                            .IntersectCircle(segments[i].GetCenterPoint(), segments[i].Radius);
                        if (hits.Length == 1)
                        {
                            if (segments[i].ContainsPoint(hits[0]))
                            {
                                candidate = hits[0];
                                found = true;
                            }
                        }
                        else if (hits.Length == 2)
                        {
                            var inside = new Polyline3D();
                            if (segments[i].ContainsPoint(hits[0]))
                                inside.Add(hits[0]);
                            if (segments[i].ContainsPoint(hits[1]))
                                inside.Add(hits[1]);

                            if (inside.Count == 1)
                            {
                                candidate = inside[0];
                                found = true;
                            }
                            else if (inside.Count == 2)
                            {
                                if (Point3DExtensions.Distance3D(inside[0], point) < Point3DExtensions.Distance3D(inside[1], point))
                                    candidate = inside[0];
                                else
                                    candidate = inside[1];
                                found = true;
                            }
                        }
                    }
                    else
                    {
                        // Straight segment: the pointer is projected onto the infinite line and
                        // accepted only if the projection falls within the segment.
                        candidate = new SlopeLine(segments[i].GetStartPoint(), segments[i].GetEndPoint())
                            .ProjectPoint(point);
                        found = segments[i].ContainsPoint(candidate);
                    }

                    var distance = Point3DExtensions.Distance3D(candidate, point);
                    if (found && distance < nearestDistance)
                    {
                        nearest = candidate;
                        nearestDistance = distance;
                    }
                }

                points[0] = nearest;
            }
            // RaiseChanged runs even when there are no segments, so callers always see a
            // refresh.
            RaiseChanged();
        }

        #region Serialize & Deserialize
        /// <summary>
        /// From stream version 2007 on, fields come as name-tagged values read until a terminating
        /// tag. A tag that matches no branch consumes no data, and one tag's Int32 is read and
        /// discarded. Older streams hold a fixed sequence: offset, markerSize, point, dragIndex,
        /// outline.
        /// </summary>
        public void Load(System.IO.BinaryReader reader)
        {
            if (Document2.LoadingVersion >= 2007u)
            {
                var name = reader.ReadString();
                while (name != StringDecoder.DecryptString2(920046878))
                {
                    if (name == StringDecoder.DecodeText(1401822814))
                        offset = reader.ReadDouble();
                    else if (name == StringDecoder.DecodeString4(978986927))
                        markerSize = reader.ReadDouble();
                    else if (name == StringDecoder.DecryptString3(871140276))
                        AddPoint(BinaryExtensions.ReadPoint3D(reader));
                    else if (name == StringDecoder.DecryptString4(1188681590))
                        dragIndex = reader.ReadInt32();
                    else if (name == StringDecoder.DecodeString(1390533230))
                        reader.ReadInt32();
                    else if (name == StringDecoder.DecodeString2(417595527))
                        PointListExtensions.ReadPoints(outline, reader);

                    name = reader.ReadString();
                }
            }
            else
            {
                outline = new Polyline3D();
                offset = reader.ReadDouble();
                markerSize = reader.ReadDouble();
                AddPoint(BinaryExtensions.ReadPoint3D(reader));
                dragIndex = reader.ReadInt32();
                PointListExtensions.ReadPoints(outline, reader);
            }
            // Set whichever format was read, so Refresh and Invalidate work on a loaded shape
            // without BeginDrag.
            isReady = true;
        }

        /// <summary>
        /// Writes name-tagged offset, markerSize, points[0] and dragIndex, then a tag followed by
        /// the outline points, then a final tag that closes the sequence.
        /// </summary>
        public void Save(System.IO.BinaryWriter writer)
        {
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString4(978986881), offset);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeText(1401822815), markerSize);
            BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeString3(1596659255), points[0]);
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeText(1401822800), dragIndex);
            writer.Write(StringDecoder.DecodeString3(1596659240));
            PointListExtensions.WritePoints(outline, writer);
            writer.Write(StringDecoder.DecodeText(1401822801));
        }
        #endregion
    }
}
