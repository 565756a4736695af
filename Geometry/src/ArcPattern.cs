/*
 * Draws lead-in and lead-out moves for a single anchor point that sits on a SegmentPath, as GPU
 * line and triangle segments. Points[0] is the anchor. FindStartSegment walks overlap/2 backward
 * along the path to fix startPoint and its travel angle, and FindEndSegment walks overlap/2
 * forward to fix endPoint. BuildStraightLeads or BuildArcLeads then attach a lead of size length
 * to each, on the side chosen by inside and clockwise. OnStateChanged recreates the four vertex
 * buffers and Refresh re-uploads into the existing ones; both must build the lead-in before the
 * lead-out and compute the frame before uploading it. OnPointerMove snaps the anchor to the
 * nearest path point, and ReadState/WriteState persist the settings in a fixed order.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ArcPattern : ViewBase2
    {
        /// <summary>
        /// Together with inside, this picks the side a lead leaves from and the arc direction:
        /// clockwise == inside adds 90 degrees to the travel angle and sets the arc flag, otherwise
        /// 90 is subtracted.
        /// </summary>
        bool clockwise;
        /// <summary>
        /// When true the leads are two-point straight lines; when false they are sampled arcs.
        /// </summary>
        bool straight;

        /// <summary>
        /// length is the straight lead's length or the arc lead's diameter. overlap is the path
        /// distance from startPoint to endPoint, split evenly either side of the anchor, and also
        /// the margin added around the frame.
        /// </summary>
        double length, overlap;
        /// <summary>
        /// Both lists are cleared and refilled by BuildLeadIn, then read by BuildLeadOut and
        /// OnInvalidated.
        /// </summary>
        PointList leadIn;
        PointList leadOut;
        /// <summary>
        /// The builds and OnPointerMove index this without a null check, so SetPath must run before
        /// any Configure call.
        /// </summary>
        SegmentPath path;
        /// <summary>
        /// Set only after the first Configure or ConfigureArc; Refresh does nothing until then.
        /// </summary>
        bool configured;
        bool inside;

        /// <summary>
        /// Indices of the segments holding startPoint and endPoint, exposed through Measure and
        /// Close.
        /// </summary>
        int startIndex, endIndex;
        /// <summary>
        /// Trim points overlap/2 before and after the anchor, with their travel directions in
        /// degrees, written by FindStartSegment and FindEndSegment.
        /// </summary>
        Point3D startPoint, endPoint;
        double startAngle, endAngle;
        /// <summary>
        /// Geometric form of each lead, returned by GetIsVisible and GetTag.
        /// </summary>
        Arc2 leadInArc;
        Arc2 leadOutArc;
        /// <summary>
        /// Buffers for the anchor cross, the lead-out and the frame; the lead-in lives in the
        /// inherited Resources slot.
        /// </summary>
        BufferSlot markerSlot, leadOutSlot, frameSlot;
        /// <summary>
        /// Replaced by each lead build, and disposed before every rebuild and on Dispose.
        /// </summary>
        LineAdorner adorner;
        /// <summary>
        /// Bounds grown by overlap on every side; used for hit testing and drawn as the selection
        /// frame.
        /// </summary>
        Rect frame;

        /// <summary>
        /// Despite its name, reports whether the pattern has been configured; new hides the base
        /// member.
        /// </summary>
        public new bool GetTint() { return configured; }

        /// <summary>
        /// These accessors hide base members and expose, under their existing names, the path, the
        /// two lead arcs and the two segment indices.
        /// </summary>
        public new SegmentPath
        GetIsClosed() { return path; }
        public void
        SetPath(SegmentPath value) { path = value; }

        public new Arc2
        GetIsVisible() { return leadInArc; }
        public new Arc2
        GetTag() { return leadOutArc; }

        public new int
        Measure() { return startIndex; }
        public new int
        Close() { return endIndex; }

        /// <summary>
        /// The adorner starts as a placeholder, so the first rebuild or Dispose has one to dispose.
        /// </summary>
        public ArcPattern(GeometryManager context) : base(context)
        {
            leadIn = new PointList();
            leadOut = new PointList();

            IsLocked = true;
            adorner = new LineAdorner(context);
        }

        /// <summary>
        /// Adds the anchor point, stores the lead settings and builds all buffers; ReadState also
        /// goes through here.
        /// </summary>
        public void Configure(Point3D point, double length, double overlap, bool inside, bool clockwise, bool straight)
        {
            this.AddPoint(point);
            this.length = length; this.overlap = overlap;
            this.clockwise = clockwise; this.inside = inside;
            this.straight = straight;
            this.OnStateChanged(); configured = true;
        }

        /// <summary>
        /// Changes the settings on an existing pattern. With an anchor and a non-empty path, the
        /// anchor is reset to the first segment's start point (if already there) or its end point.
        /// OnPointerMove then re-snaps it from its old position, which also rebuilds.
        /// </summary>
        public void ConfigureArc(double length, double overlap, bool inside, bool clockwise, bool straight)
        {
            this.length = length;
            this.overlap = overlap; this.clockwise = clockwise;
            this.inside = inside;
            this.straight = straight;

            if (Points.Count > 0 && path.Count > 0)
            {
                var previous = Points[0];
                if (Points[0] == path.GetFirst().StartPoint)
                     Points[0] = path.GetFirst().StartPoint;
                else Points[0] = path.GetFirst().EndPoint;

                // OnPointerMove treats the reset anchor as its best candidate so far, so it is
                // kept unless a segment offers a point closer to the old position.
                this.OnPointerMove(previous);
            }
            else this.OnStateChanged();
            configured = true;
        }

        /// <summary>
        /// Releases the three slots owned here; Resources is not released in this method.
        /// </summary>
        public override void Dispose()
        {
            Context.ReleaseSegment(markerSlot); Context.ReleaseSegment(leadOutSlot);
            Context.ReleaseSegment(frameSlot);
            adorner.Dispose(); base.Dispose();
        }
        /// <summary>
        /// Rebuilds every buffer from scratch, releasing the old ones first. BuildLeadIn fills both
        /// point lists, so BuildLeadOut must follow it, and OnInvalidated must compute frame from
        /// those lists before BuildFrame reads it.
        /// </summary>
        protected override void OnStateChanged()
        {
            base.OnStateChanged();
            Context.ReleaseSegment(Resources); Context.ReleaseSegment(markerSlot);
            Context.ReleaseSegment(leadOutSlot); Context.ReleaseSegment(frameSlot);
            adorner.Dispose();

            var vertices = BuildLeadIn();   Resources =
            Context.CreateVertexSegment(vertices.Length, Context.Device().VertexFormat(), !straight);
            Context.UploadData<ColoredVertex>(Resources, vertices);

                vertices = BuildMarker(); markerSlot =
            Context.CreateVertexSegment(vertices.Length, Context.Device().VertexFormat(), false);
            Context.UploadData<ColoredVertex>(markerSlot, vertices);

                vertices = BuildLeadOut(); leadOutSlot =
            Context.CreateVertexSegment(vertices.Length, Context.Device().VertexFormat(), !straight);
            Context.UploadData<ColoredVertex>(leadOutSlot, vertices);

            this.OnInvalidated();
                vertices = BuildFrame(); frameSlot =
            Context.CreateVertexSegment(vertices.Length, Context.Device().VertexFormat(), false);
            Context.UploadData<ColoredVertex>(frameSlot, vertices);
        }
        /// <summary>
        /// Same sequence as OnStateChanged, but uploads into the existing slots instead of creating
        /// new ones. It is skipped until configured, so it never runs before the slots exist.
        /// </summary>
        public override void Refresh()
        {
            if (configured)
            {
                adorner.Dispose();
                Context.UploadNonEmpty<ColoredVertex>(Resources, BuildLeadIn());

                Context.UploadNonEmpty<ColoredVertex>(leadOutSlot, BuildLeadOut());
                Context.UploadNonEmpty<ColoredVertex>(markerSlot, BuildMarker());
                this.OnInvalidated();
                Context.UploadNonEmpty<ColoredVertex>(frameSlot, BuildFrame());

                base.Refresh();
            }
        }
        /// <summary>
        /// Bounds becomes the axis-aligned box of every lead point, and frame is Bounds grown by
        /// overlap on each side; nothing changes while the lead-in is empty.
        /// </summary>
        protected override void OnInvalidated()
        {
            if (leadIn.Count > 0)
            {
                // Starting at the extremes lets the first point set all four edges.
                double l = double.MaxValue, t = double.MaxValue,
                       r = double.MinValue, b = double.MinValue;

                foreach (var point in leadIn)
                {
                    if (point.X < l) l = point.X;
                    if (point.X > r) r = point.X;
                    if (point.Y < t) t = point.Y;
                    if (point.Y > b) b = point.Y;
                }
                foreach (var point in leadOut)
                {
                    if (point.X < l) l = point.X;
                    if (point.X > r) r = point.X;
                    if (point.Y < t) t = point.Y;
                    if (point.Y > b) b = point.Y;
                }

                Bounds = new Rect(l, t, r - l, b - t);

                // A zero-width box gets half its height as width, centred on the original line: a
                // vertical lead from (0,0) to (0,10) gives width 5 and X -2.5. If both sides are
                // zero, the box stays a point.
                if (Bounds.Width == 0)
                {
                    Bounds.Width = Bounds.Height / 2;
                    Bounds.X -= Bounds.Width / 2;
                }
                // Likewise, a zero-height box gets half its width as height, centred vertically.
                if (Bounds.Height == 0)
                {
                    Bounds.Height = Bounds.Width / 2;
                    Bounds.Y -= Bounds.Height / 2;
                }

                frame = new Rect(Bounds.Location, Bounds.Size);
                // Inflate grows each side by overlap, so with overlap 2 a 10 by 5 box becomes 14
                // by 9.
                frame.Inflate(overlap, overlap);
            }
        }

        /// <summary>
        /// Clears and regenerates both point lists, so it must run before BuildLeadOut in any pass,
        /// then colours the lead-in points with Tint.
        /// </summary>
        ColoredVertex[] BuildLeadIn()
        {
            ColoredVertex[] vertices;

            leadIn.Clear();
            leadOut.Clear(); if (straight)
            {
                this.BuildStraightLeads();
            }
            else
            {
                this.BuildArcLeads();
            }

            GC.Collect();
            vertices = new ColoredVertex[leadIn.Count];

            for (int i = 0; i < leadIn.Count; i++)
                vertices[i] = new ColoredVertex(leadIn[i], Tint);

            return vertices;
        }
        /// <summary>
        /// Only converts the lead-out points that BuildLeadIn already produced.
        /// </summary>
        ColoredVertex[] BuildLeadOut()
        {
            ColoredVertex[] vertices;
            vertices = new ColoredVertex[leadOut.Count];

            for (int i = 0; i < leadOut.Count; i++)
                vertices[i] = new ColoredVertex(leadOut[i], Tint);

            return vertices;
        }
        /// <summary>
        /// Four vertices forming the two diagonals of a square of side size centred on the anchor;
        /// the pairs 0–1 and 2–3 are drawn as separate lines.
        /// </summary>
        ColoredVertex[] BuildMarker()
        {
            double size = PanelExtensions.Atan2OrMin(length, overlap, 970, 966);
            var vertices = new ColoredVertex[4];
            vertices[0] = new ColoredVertex(new Point3D(Points[0].X - size / 2,
                               Points[0].Y - size / 2, 0), Tint);
            vertices[1] = new ColoredVertex(new Point3D(Points[0].X + size / 2,
                               Points[0].Y + size / 2, 0), Tint);
            vertices[2] = new ColoredVertex(new Point3D(Points[0].X - size / 2,
                               Points[0].Y + size / 2, 0), Tint);
            vertices[3] = new ColoredVertex(new Point3D(Points[0].X + size / 2,
                               Points[0].Y - size / 2, 0), Tint);

            return vertices;
        }
        /// <summary>
        /// Vertices 0–3 are the corners in triangle-strip order, with the tint at 0.2 alpha for the
        /// fill. Vertices 4–8 walk the rectangle and return to the top left for a closed outline.
        /// </summary>
        ColoredVertex[] BuildFrame()
        {
            var vertices = new ColoredVertex[9];
            var fill = Color.FromScRgb(0.2f, Tint.ScR,
                Tint.ScG, Tint.ScB);

            vertices[0] = new ColoredVertex(PointMath2.ToPoint3D(frame.TopLeft), fill);
            vertices[1] = new ColoredVertex(PointMath2.ToPoint3D(frame.TopRight), fill);
            vertices[2] = new ColoredVertex(PointMath2.ToPoint3D(frame.BottomLeft), fill);
            vertices[3] = new ColoredVertex(PointMath2.ToPoint3D(frame.BottomRight), fill);

            vertices[4] = new ColoredVertex(PointMath2.ToPoint3D(frame.TopLeft), Tint);
            vertices[5] = new ColoredVertex(PointMath2.ToPoint3D(frame.TopRight), Tint);
            vertices[6] = new ColoredVertex(PointMath2.ToPoint3D(frame.BottomRight), Tint);
            vertices[7] = new ColoredVertex(PointMath2.ToPoint3D(frame.BottomLeft), Tint);
            vertices[8] = new ColoredVertex(PointMath2.ToPoint3D(frame.TopLeft), Tint);

            return vertices;
        }
        /// <summary>
        /// Topologies are set only when length is positive, and a lead list needs at least two
        /// points for a line strip. The frame is drawn only while active or highlighted: the fill
        /// from vertex 0 and the outline from vertex 4, matching BuildFrame's layout.
        /// </summary>
        protected override void OnUpdated()
        {
            if (length > 0)
            {
                if (leadIn.Count > 1)
                    Context.SetTopology(Resources, Context.Device().LineStrip());

                if (leadOut.Count > 1)
                    Context.SetTopology(leadOutSlot, Context.Device().LineStrip());
                Context.SetTopology(markerSlot, Context.Device().LineList());

                adorner.Measure();

                if (IsActive || IsHighlighted)
                {
                    Context.SetOffsetRange(frameSlot, Context.Device().TriangleStrip(), 0, 2);
                    Context.SetOffsetRange(frameSlot, Context.Device().LineStrip(), 4, 4);
                }
            }
        }

        /// <summary>
        /// Tests only X and Y against the frame, and stores the result in IsActive as a side
        /// effect.
        /// </summary>
        public override bool HitTest(Point3D point)
        {
            return IsActive = frame.Contains(point.X, point.Y);
        }

        /// <summary>
        /// Collects the arc midpoint and end point of every segment longer than ten times the
        /// device tolerance. When a path of more than one segment ends where it starts, its closing
        /// point is appended once more.
        /// </summary>
        public override PointList CreatePoints()
        {
            PointList points = new PointList();

            if (path.Count > 0)
            {
                foreach (var segment in path)
                    if (segment.Length >
                 Context.Device().Settings().Tolerance() * 10)
                    {
                        points.Add(segment.ArcMidpoint); points.Add(segment.EndPoint);
                    }

                if (path.Count > 1)
                if (path.GetFirst().StartPoint ==
                    path.GetLast().EndPoint)
                     points.Add(path.GetLast().EndPoint);
            } return points;
        }

        /// <summary>
        /// The lead-in is the two-point line from startPoint to a point length away, perpendicular
        /// to the travel direction there.
        /// </summary>
        void BuildStraightLeads()
        {
            Point3D point = Points[0];

            startIndex = this.FindStartSegment(point);
            endIndex = this.FindEndSegment(point);

            leadIn.Add(startPoint);
            double angle;

            angle = clockwise == inside ? startAngle + 90 : startAngle - 90;
            Point3D lead = PointMath.Polar(startPoint, angle, length);
            // If the path's enclosure of that point disagrees with inside, the opposite direction
            // is tried and kept only if it agrees; if neither agrees, the first choice stands.
            if (path.Encloses(lead) != inside)
            {
                Point3D other = PointMath.Polar(startPoint, angle, -length);
                if (path.Encloses(other) == inside) lead = other;
            }

            leadIn.Add(lead);
            leadInArc = new Arc2(lead, startPoint, null);
            adorner = new LineAdorner(PointMath.Midpoint(lead, startPoint), startPoint, Tint, Context);

            // With no overlap, endPoint collapses to startPoint and lead still holds the lead-in's
            // outer point, so the lead-out retraces the lead-in.
            if (overlap > 0)
            {
                angle = clockwise == inside ? endAngle + 90 : endAngle - 90;
                lead = PointMath.Polar(endPoint, angle, length);
                if (path.Encloses(lead) != inside)
                {
                    Point3D other = PointMath.Polar(endPoint, angle, -length);
                    if (path.Encloses(other) == inside) lead = other;
                }
            }
            else endPoint = startPoint;

            leadOut.Add(endPoint);
            leadOut.Add(lead);
            leadOutArc = new Arc2(endPoint, lead, null);
        }
        /// <summary>
        /// Arc leads use the same trim points as straight ones.
        /// </summary>
        void BuildArcLeads()
        {
            Point3D point = Points[0];
            startIndex = this.FindStartSegment(point);
            endIndex = this.FindEndSegment(point);
            BuildArcs(startIndex, endIndex);
        }
        void BuildArcs
        (int start, int end)
        {
            // Picks the outer point exactly as BuildStraightLeads does, then spans an arc whose
            // diameter is the straight lead: with length 4 the centre is 2 from startPoint and the
            // radius is 2.
            double angle = clockwise == inside ? startAngle + 90 : startAngle - 90;
            Point3D lead = PointMath.Polar(startPoint, angle, length);
            if (path.Encloses(lead) != inside)
            {
                Point3D other = PointMath.Polar(startPoint, angle, -length);
                if (path.Encloses(other) == inside) lead = other;
            }

            Point3D center = PointMath.Midpoint(lead, startPoint);
            // Samples the arc from the outer point to startPoint, turning in the direction given
            // by inside == clockwise.
            foreach (var coordinates in CurveMath.ArcPoints(lead.X, lead.Y, 0, center.X, center.Y,
                         startPoint.X, startPoint.Y, 0, inside == clockwise, Shape2.DefaultDepth()))
                leadIn.Add(new Point3D(coordinates[0], coordinates[1], 0));

            leadInArc = new Arc2(lead, center, startPoint, inside == clockwise, null);
            double radius = PointMath.Distance(center, startPoint);

            // The adorner starts a quarter turn around the circle from startPoint and runs radius
            // units at right angles to the centre-to-point line there.
            Point3D tangent = PointMath.Polar(center, PointMath.Angle(center, startPoint)
                              + (clockwise == inside ? -90 : 90), radius);
            Point3D tip = PointMath.Polar(tangent, PointMath.Angle(center, tangent)
                              + (clockwise == inside ? 90 : -90), radius);
            adorner = new LineAdorner(tangent, tip, Tint, Context);

            // The lead-out is built at endPoint the same way. With no overlap, the lead-in's outer
            // point and centre are reused, so the lead-out arc runs from startPoint to that outer
            // point around the same centre.
            if (overlap > 0)
            {
                angle = clockwise == inside ? endAngle + 90 : endAngle - 90;
                lead = PointMath.Polar(endPoint, angle, length);
                if (path.Encloses(lead) != inside)
                {
                    Point3D other = PointMath.Polar(endPoint, angle, -length);
                    if (path.Encloses(other) == inside) lead = other;
                }
                center = PointMath.Midpoint(lead, endPoint);
            }
            else endPoint = startPoint;

            foreach (var coordinates in CurveMath.ArcPoints(endPoint.X, endPoint.Y, 0, center.X, center.Y,
                         lead.X, lead.Y, 0, inside == clockwise, Shape2.DefaultDepth()))
                leadOut.Add(new Point3D(coordinates[0], coordinates[1], 0));

            leadOutArc = new Arc2(endPoint, center, lead, inside == clockwise, null);
        }

        /// <summary>
        /// Finds the segment holding the trim point overlap/2 after the anchor, sets endPoint and
        /// endAngle, and returns that segment's index. The search starts from the first segment. If
        /// no segment contains the anchor, it returns 0 and endPoint and endAngle keep their
        /// previous values.
        /// </summary>
        int FindEndSegment(Point3D point)
        {
            double half = overlap / 2;
            for (int i = 0; i < path.Count; i++)
                if (path[i].ContainsPoint(point))
                {
                    SegmentPath parts;
                    // A long enough closed segment is split at the anchor, and the trim point is
                    // taken half along its first piece. Its direction is the tangent: clockwise
                    // adds 90 degrees to the centre-to-point angle, otherwise 90 is subtracted.
                    if (path[i].IsClosed && path[i].Length > half)
                    {
                        parts = path[i].SplitAt(point);
                        parts = parts[0].SplitByLength(half);
                        endPoint = parts[0].EndPoint;
                        if (parts.Count > 1)
                             endAngle = PointMath.Angle(parts[1].CenterPoint, endPoint)
                                      + (parts[0].IsClockwise ? 90 : -90);
                        else endAngle = PointMath.Angle(parts[0].CenterPoint, endPoint)
                                      + (parts[0].IsClockwise ? 90 : -90);
                        return i;
                    }
                    // For an open segment longer than half, the trim point lies half along the
                    // piece after the anchor; straight pieces use their own direction.
                    if (path[i].Length > half)
                    {
                        parts = path[i].SplitAt(point);
                        parts = parts.GetLast().SplitByLength(half);
                        endPoint = parts[0].EndPoint;
                        if (parts[0].IsCurved)
                             endAngle = PointMath.Angle(parts[0].CenterPoint, endPoint)
                                      + (parts[0].IsClockwise ? 90 : -90);
                        else endAngle = PointMath.Angle(parts[0].StartPoint, endPoint);
                        return i;
                    }

                    // Otherwise walk forward, wrapping to segment 0, until the covered distance
                    // reaches half, then cut that segment at the remainder. With half 5, 2 left
                    // after the anchor and a next segment of 4, covered is 6 and the cut falls at
                    // 4 - 1 = 3, so the trim point is 2 + 3 = 5 beyond the anchor.
                    double covered = path[i].SplitAt(point).GetLast().Length;
                    int next = i;
                    do
                    {
                        next++;
                        if (next == path.Count) next = 0;
                        covered += path[next].Length;
                    } while (covered < half);

                    parts = path[next].SplitByLength(path[next].Length - (covered - half));
                    endPoint = parts[0].EndPoint;
                    if (parts[0].IsCurved)
                         endAngle = PointMath.Angle(parts[0].CenterPoint, endPoint)
                                  + (parts[0].IsClockwise ? 90 : -90);
                    else endAngle = PointMath.Angle(parts[0].StartPoint, endPoint);
                    return next;
                }
            return 0;
        }
        /// <summary>
        /// Mirror of FindEndSegment: searches from the last segment and sets startPoint and
        /// startAngle overlap/2 before the anchor.
        /// </summary>
        int FindStartSegment(Point3D point)
        {
            double half = overlap / 2;
            for (int i = path.Count - 1; i >= 0; i--)
                if (path[i].ContainsPoint(point))
                {
                    SegmentPath parts;
                    if (path[i].IsClosed && path[i].Length > half)
                    {
                        parts = path[i].SplitAt(point);
                        // Cutting the piece before the anchor at its length minus half leaves the
                        // trim point half before the anchor: a piece of 8 with half 3 is cut at 5.
                        parts = parts[0].SplitByLength(parts[0].Length - half);
                        startPoint = parts[0].EndPoint;
                        startAngle = PointMath.Angle(parts[0].CenterPoint, startPoint)
                                   + (parts[0].IsClockwise ? 90 : -90);
                        return i;
                    }
                    if (path[i].Length > half)
                    {
                        parts = path[i].SplitAt(point);
                        parts = parts[0].SplitByLength(parts[0].Length - half);
                        startPoint = parts[0].EndPoint;
                        if (parts[0].IsCurved)
                             startAngle = PointMath.Angle(parts[0].CenterPoint, startPoint)
                                        + (parts[0].IsClockwise ? 90 : -90);
                        else startAngle = PointMath.Angle(parts[0].StartPoint, startPoint);
                        return i;
                    }

                    // Walk backward, wrapping to the last segment. With half 5, 1 before the
                    // anchor and a previous segment of 6, covered is 7 and the cut falls 2 from
                    // that segment's start, which is 4 + 1 = 5 before the anchor.
                    double covered = path[i].SplitAt(point)[0].Length;
                    int previous = i;
                    do
                    {
                        previous--;
                        if (previous == -1) previous = path.Count - 1;
                        covered += path[previous].Length;
                    } while (covered < half);

                    parts = path[previous].SplitByLength(covered - half);
                    startPoint = parts[0].EndPoint;
                    if (parts[0].IsCurved)
                         startAngle = PointMath.Angle(parts[0].CenterPoint, startPoint)
                                    + (parts[0].IsClockwise ? 90 : -90);
                    else startAngle = PointMath.Angle(parts[0].StartPoint, startPoint);
                    return previous;
                }
            return 0;
        }
        /// <summary>
        /// Snaps the anchor to the path point nearest the pointer, starting with the current anchor
        /// as best, and always rebuilds. Circles and arcs use the crossings of the line through the
        /// pointer and the centre; straight segments use the perpendicular projection.
        /// </summary>
        public override void OnPointerMove(Point3D point)
        {
            var target = point; if (path.Count > 0)
            {
                var nearest = Points.FirstPoint();
                double distance = PointMath.Distance(nearest, target);

                for (int i = 0; i < path.Count; i++)
                {
                    Point3D candidate = default(Point3D);

                    bool found = false;
                    if (path[i].IsClosed)
                    {
                        Point3D[] hits = new Line2(target, path[i].CenterPoint).
                        IntersectCircle(path[i].CenterPoint, path[i].Radius);

                        if (hits.Length == 1)
                        { candidate = hits[0]; found = true; }
                        else if (hits.Length == 2)
                        {
                            if (PointMath.Distance(hits[0], target) < PointMath.Distance(hits[1], target))
                                 candidate = hits[0];
                            else candidate = hits[1];
                            found = true;
                        }
                    }
                    else if (path[i].IsCurved)
                    {
                        Point3D[] hits = new Line2(target, path[i].CenterPoint).
                        IntersectCircle(path[i].CenterPoint, path[i].Radius);

                        if (hits.Length == 1)
                        {
                            // On an arc, crossings outside its sweep are dropped.
                            if (path[i].ContainsPoint(hits[0]))
                            { candidate = hits[0]; found = true; }
                        }
                        else if (hits.Length == 2)
                        {
                            var onArc = new PointList();
                            if (path[i].ContainsPoint(hits[0])) onArc.Add(hits[0]);
                            if (path[i].ContainsPoint(hits[1])) onArc.Add(hits[1]);

                            if (onArc.Count == 1)
                            { candidate = onArc[0]; found = true; }
                            else if (onArc.Count == 2)
                            {
                                if (PointMath.Distance(onArc[0], target) < PointMath.Distance(onArc[1], target))
                                     candidate = onArc[0];
                                else candidate = onArc[1];
                                found = true;
                            }
                        }
                    }
                    else
                    {
                        candidate = new Line2(path[i].StartPoint, path[i].EndPoint).ProjectPoint(target);
                        // A projection beyond the segment's ends is rejected.
                        found = path[i].ContainsPoint(candidate);
                    }

                    double gap = PointMath.Distance(candidate, target);
                    // Only strictly closer points replace the best so far, so on a tie the earlier
                    // one stays.
                    if (found && gap < distance)
                    {
                        nearest = candidate;
                        distance = gap;
                    }
                }
                Points[0] = nearest;
            } this.OnStateChanged();
        }
        /// <summary>
        /// Reads three booleans, length, overlap and the anchor point, in exactly the order
        /// WriteState writes them. If a path is set, it receives the clockwise and inside values
        /// before Configure rebuilds.
        /// </summary>
        public void ReadState(BinaryReader reader)
        {
            clockwise = reader.ReadBoolean();
            inside = reader.ReadBoolean();
            straight = reader.ReadBoolean();
            length = reader.ReadDouble();
            overlap = reader.ReadDouble();
            if (path != null)
            {
                path.SetClockwise(clockwise);
                path.SetIsClosed(inside);
            }
            this.Configure(PointSerializer.ReadPoint(reader), length, overlap,
                        inside, clockwise, straight);
        }

        /// <summary>
        /// This format must stay in step with ReadState. Writing the anchor needs Points to hold at
        /// least one point.
        /// </summary>
        public void WriteState(BinaryWriter writer)
        {
            writer.Write(clockwise); writer.Write(inside);
            writer.Write(straight);
            writer.Write(length); writer.Write(overlap); PointSerializer.WritePoint(writer, Points[0]);
        }
    }
}
