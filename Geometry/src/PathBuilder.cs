/*
 * Builds and draws lead-in and lead-out geometry for a picked point on a contour held in
 * mySegments. The point (points[0]) is snapped onto the contour. FindEntrySegment and
 * FindExitSegment then place an entry point half of myOffset behind it and an exit point half of
 * myOffset ahead of it along the contour. BuildLinePath or BuildArcPath attaches a straight or
 * semicircular lead of size myDiameter, perpendicular to the contour, at each of those points.
 * Configure, OnPointerMoved and Load end in RaiseChanged, which reallocates and fills the path,
 * marker, return and frame meshes once IsFinished holds, while Refresh refills the existing
 * meshes. Lead geometry must be built before the return vertices are read, and OnInvalidated must
 * set myBbx before the frame vertices are built.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class PathBuilder : ChartElement
    {
        /// <summary>
        /// Together with myOverCut, picks which perpendicular side the leads leave from: when the
        /// two flags are equal the lead angle is the tangent bearing plus 90 degrees, otherwise
        /// minus 90, and arcs run clockwise.
        /// </summary>
        private bool myFromLeft;
        /// <summary>
        /// When true, the leads are straight lines (BuildLinePath); when false, they are sampled
        /// semicircles (BuildArcPath). RaiseChanged also passes its negation to AllocateMesh for
        /// the path and return meshes.
        /// </summary>
        private bool mySquareInsideCorner;
        /// <summary>
        /// Length of a straight lead and diameter of an arc lead; the marker cross is sized from
        /// the smaller of this and myOffset.
        /// </summary>
        private double myDiameter;
        /// <summary>
        /// Distance along the contour between the entry and exit points; half of it lies on each
        /// side of the picked point. It also pads myBbx on every side.
        /// </summary>
        private double myOffset;
        /// <summary>
        /// Polyline of the lead-in, rebuilt from empty on every BuildPathVertices call.
        /// </summary>
        private Polyline3D myPathPoints;
        /// <summary>
        /// Polyline of the lead-out, filled in the same pass as myPathPoints, so it is only current
        /// after BuildPathVertices has run.
        /// </summary>
        private Polyline3D myReturnPoints;
        private Polygon2 mySegments;
        /// <summary>
        /// Set only at the end of either Configure overload; Refresh does nothing until it is true.
        /// </summary>
        private bool myCreated;
        private bool myOverCut;
        /// <summary>
        /// Index of the segment holding the entry point, as returned by FindEntrySegment.
        /// </summary>
        private int mySelectedPointIndex;
        /// <summary>
        /// Index of the segment holding the exit point, as returned by FindExitSegment.
        /// </summary>
        private int mySelectedSegIndex;
        /// <summary>
        /// Entry point on the contour, written by FindEntrySegment; the lead-in ends here.
        /// </summary>
        private Point3D mySelPtCache;
        /// <summary>
        /// Exit point on the contour, written by FindExitSegment, or set equal to mySelPtCache when
        /// myOffset is not positive.
        /// </summary>
        private Point3D myOppositeCache;
        /// <summary>
        /// Tangent bearing of the contour at mySelPtCache: the radial bearing plus or minus 90 on
        /// arcs, the start-to-point bearing on lines.
        /// </summary>
        private double myAngleSegCache;
        /// <summary>
        /// Tangent bearing at myOppositeCache, derived the same way as myAngleSegCache.
        /// </summary>
        private double myAngleInstCache;
        private ArcSegment myLeadInArc;
        private ArcSegment myLeadOutArc;
        private BufferSlice myMarkerBuffer;
        private BufferSlice myReturnBuffer;
        private BufferSlice myFrameBuffer;
        private ArrowShape myArrow;
        /// <summary>
        /// Bounding box of both lead polylines, inflated by myOffset; used for hit testing and for
        /// the frame.
        /// </summary>
        private Rect myBbx;
        public bool GetColor()
        {
            return myCreated;
        }
        public Polygon2 IsActive()
        {
            return mySegments;
        }
        public void SetSegments(Polygon2 segments)
        {
            mySegments = segments;
        }
        public ArcSegment IsVisible()
        {
            return myLeadInArc;
        }
        public ArcSegment GetTag()
        {
            return myLeadOutArc;
        }
        public int ValidateBounds()
        {
            return mySelectedPointIndex;
        }
        public int Activate()
        {
            return mySelectedSegIndex;
        }
        /// <summary>
        /// A closed contour is needed before any mesh is built: the contour counts as finished if
        /// its first segment IsLargeArc, or if the first start point equals the last end point. It
        /// is never finished with no segments.
        /// </summary>
        public bool IsFinished()
        {
            if (mySegments.Count == 0)
                return false;
            if (mySegments.First().IsLargeArc)
                return true;
            return mySegments.First().GetStartPoint() == mySegments.Last().GetEndPoint();
        }
        /// <summary>
        /// Starts suspended with empty lead polylines and a placeholder arrow, so RaiseChanged and
        /// Dispose always have an arrow to dispose.
        /// </summary>
        public PathBuilder(BufferManager manager) : base(manager)
        {
            myPathPoints = new Polyline3D();
            myReturnPoints = new Polyline3D();
            isSuspended = true;
            myArrow = new ArrowShape(manager);
        }
        /// <summary>
        /// Adds the picked point and then rebuilds. myCreated is set only after RaiseChanged, which
        /// does not read it, so Refresh stays inert until configuration finishes. Note the
        /// parameter order: overCut comes before leftSided.
        /// </summary>
        public void Configure(Point3D aPoint, double dDiameter, double offset, bool overCut, bool leftSided, bool startSegFromSelected)
        {
            AddPoint(aPoint);
            myDiameter = dDiameter;
            myOffset = offset;
            myFromLeft = leftSided;
            myOverCut = overCut;
            mySquareInsideCorner = startSegFromSelected;
            RaiseChanged();
            myCreated = true;
        }
        /// <summary>
        /// Changes settings for an existing picked point and rebuilds, re-snapping that point onto
        /// the current contour when there is one.
        /// </summary>
        public void Configure(double dDiameter, double offset, bool overCut, bool leftSided, bool insetFromSelected)
        {
            myDiameter = dDiameter;
            myOffset = offset;
            myFromLeft = leftSided;
            myOverCut = overCut;
            mySquareInsideCorner = insetFromSelected;
            if (points.Count > 0 && mySegments.Count > 0)
            {
                // The old position is kept as the snap target before points[0] is moved.
                Point3D target = points[0];
                // points[0] is moved to a contour endpoint different from target. This gives
                // OnPointerMoved a nonzero starting distance, so a projection of target onto the
                // segments can win. If points[0] stayed at target, its zero distance would beat
                // every candidate and no snap would happen.
                if (points[0] != mySegments.First().GetStartPoint())
                    points[0] = mySegments.First().GetStartPoint();
                else
                    points[0] = mySegments.First().GetEndPoint();
                // OnPointerMoved ends in RaiseChanged, so the rebuild happens there rather than in
                // the else branch.
                OnPointerMoved(target);
            }
            else
            {
                RaiseChanged();
            }
            myCreated = true;
        }
        /// <summary>
        /// The main path mesh is not released here, only the marker, return and frame meshes and
        /// the arrow.
        /// </summary>
        public override void Dispose()
        {
            context.ReleaseMesh(myMarkerBuffer);
            context.ReleaseMesh(myReturnBuffer);
            context.ReleaseMesh(myFrameBuffer);
            myArrow.Dispose();
            base.Dispose();
        }
        /// <summary>
        /// Full rebuild: every mesh is released and reallocated at the size of the newly built
        /// vertex arrays, because the lead point counts can change with the settings.
        /// </summary>
        protected override void RaiseChanged()
        {
            base.RaiseChanged();
            // Until the contour is finished only the base notification runs, and no meshes are
            // allocated.
            if (!IsFinished())
                return;
            context.ReleaseMesh(resources);
            context.ReleaseMesh(myMarkerBuffer);
            context.ReleaseMesh(myReturnBuffer);
            context.ReleaseMesh(myFrameBuffer);
            myArrow.Dispose();
            // Must run first: it regenerates myPathPoints, myReturnPoints, both lead segments and
            // myArrow, which the following builders read.
            ColoredVertex[] vertices = BuildPathVertices();
            resources = context.AllocateMesh(vertices.Length, context.Device2().VertexStride(), !mySquareInsideCorner);
            context.UploadData(resources, vertices);
            vertices = BuildMarkerVertices();
            myMarkerBuffer = context.AllocateMesh(vertices.Length, context.Device2().VertexStride(), false);
            context.UploadData(myMarkerBuffer, vertices);
            vertices = BuildReturnVertices();
            myReturnBuffer = context.AllocateMesh(vertices.Length, context.Device2().VertexStride(), !mySquareInsideCorner);
            context.UploadData(myReturnBuffer, vertices);
            // Called after both lead polylines exist, because it computes myBbx from them, and
            // before the frame is built, because the frame reads myBbx.
            OnInvalidated();
            vertices = BuildFrameVertices();
            myFrameBuffer = context.AllocateMesh(vertices.Length, context.Device2().VertexStride(), false);
            context.UploadData(myFrameBuffer, vertices);
        }
        /// <summary>
        /// Cheaper update that refills the existing meshes without reallocating, so it relies on
        /// the vertex counts being unchanged since the last RaiseChanged.
        /// </summary>
        public override void Refresh()
        {
            if (!myCreated)
                return;
            if (!IsFinished())
                return;
            // BuildPathVertices assigns a new arrow, so the current one is disposed before it is
            // replaced.
            myArrow.Dispose();
            context.UploadIndexData(resources, BuildPathVertices());
            // Return vertices are only valid after BuildPathVertices has refilled myReturnPoints
            // on the previous line.
            context.UploadIndexData(myReturnBuffer, BuildReturnVertices());
            context.UploadIndexData(myMarkerBuffer, BuildMarkerVertices());
            // base.Refresh ends in OnInvalidated, which sets myBbx before the frame is built.
            base.Refresh();
            context.UploadIndexData(myFrameBuffer, BuildFrameVertices());
        }
        /// <summary>
        /// Computes an XY bounding box over both lead polylines and leaves bounds untouched when
        /// there is no lead-in point.
        /// </summary>
        protected override void OnInvalidated()
        {
            if (myPathPoints.Count <= 0)
                return;
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            foreach (Point3D point in myPathPoints)
            {
                if (point.X < minX)
                    minX = point.X;
                if (point.X > maxX)
                    maxX = point.X;
                if (point.Y < minY)
                    minY = point.Y;
                if (point.Y > maxY)
                    maxY = point.Y;
            }
            foreach (Point3D point in myReturnPoints)
            {
                if (point.X < minX)
                    minX = point.X;
                if (point.X > maxX)
                    maxX = point.X;
                if (point.Y < minY)
                    minY = point.Y;
                if (point.Y > maxY)
                    maxY = point.Y;
            }
            // A zero-size side is widened so the box stays visible. For points (0,0) and (0,4):
            // width 0 becomes 2 and X shifts to -1, giving a 2 by 4 box centred on the line. If
            // both sides are zero they stay zero.
            bounds = new Rect(minX, minY, maxX - minX, maxY - minY);
            if (bounds.Width == 0.0)
            {
                bounds.Width = bounds.Height / 2.0;
                bounds.X -= bounds.Width / 2.0;
            }
            if (bounds.Height == 0.0)
            {
                bounds.Height = bounds.Width / 2.0;
                bounds.Y -= bounds.Height / 2.0;
            }
            // myBbx is a padded copy, so bounds keeps the tight box. With a 2 by 4 box and
            // myOffset 1, the inflated box is 4 by 6.
            myBbx = new Rect(bounds.Location, bounds.Size);
            myBbx.Inflate(myOffset, myOffset);
        }
        /// <summary>
        /// Clears both polylines, regenerates them with straight or arc leads, and returns the
        /// lead-in as coloured vertices.
        /// </summary>
        private ColoredVertex[] BuildPathVertices()
        {
            myPathPoints.Clear();
            myReturnPoints.Clear();
            if (mySquareInsideCorner)
                BuildLinePath();
            else
                BuildArcPath();
            GCodeWriter.Synchronize(267, 361);
            ColoredVertex[] vertices = new ColoredVertex[myPathPoints.Count];
            for (int index = 0; index < myPathPoints.Count; ++index)
                vertices[index] = new ColoredVertex(myPathPoints[index], color);
            return vertices;
        }
        private ColoredVertex[] BuildReturnVertices()
        {
            ColoredVertex[] vertices = new ColoredVertex[myReturnPoints.Count];
            for (int index = 0; index < myReturnPoints.Count; ++index)
                vertices[index] = new ColoredVertex(myReturnPoints[index], color);
            return vertices;
        }
        private ColoredVertex[] BuildMarkerVertices()
        {
            // Four vertices form two diagonals of a square centred on the picked point, drawn as a
            // line list, which gives an X mark. With myDiameter 6 and myOffset 2, size is 2 and
            // the arms reach 1 unit from the centre on each axis.
            double size = Math.Min(myDiameter, myOffset);
            Point3D center = points[0];
            return new[]
            {
                new ColoredVertex(new Point3D(center.X - size / 2.0, center.Y - size / 2.0, 0.0), color),
                new ColoredVertex(new Point3D(center.X + size / 2.0, center.Y + size / 2.0, 0.0), color),
                new ColoredVertex(new Point3D(center.X - size / 2.0, center.Y + size / 2.0, 0.0), color),
                new ColoredVertex(new Point3D(center.X + size / 2.0, center.Y - size / 2.0, 0.0), color)
            };
        }
        private ColoredVertex[] BuildFrameVertices()
        {
            // Translucent fill (alpha 0.2) with the element's own RGB, for the quad behind the
            // outline.
            System.Windows.Media.Color fill = System.Windows.Media.Color.FromScRgb(0.2f, color.ScR, color.ScG, color.ScB);
            // Vertices 0 to 3 are ordered TL, TR, BL, BR for a triangle strip covering the box.
            // Vertices 4 to 8 run around the box and back to TL for a closed line-strip outline.
            return new[]
            {
                new ColoredVertex(PointExtensions.ToPoint3D(myBbx.TopLeft), fill),
                new ColoredVertex(PointExtensions.ToPoint3D(myBbx.TopRight), fill),
                new ColoredVertex(PointExtensions.ToPoint3D(myBbx.BottomLeft), fill),
                new ColoredVertex(PointExtensions.ToPoint3D(myBbx.BottomRight), fill),
                new ColoredVertex(PointExtensions.ToPoint3D(myBbx.TopLeft), color),
                new ColoredVertex(PointExtensions.ToPoint3D(myBbx.TopRight), color),
                new ColoredVertex(PointExtensions.ToPoint3D(myBbx.BottomRight), color),
                new ColoredVertex(PointExtensions.ToPoint3D(myBbx.BottomLeft), color),
                new ColoredVertex(PointExtensions.ToPoint3D(myBbx.TopLeft), color)
            };
        }
        /// <summary>
        /// Sets how each mesh is drawn. Nothing is set unless myDiameter is positive and the
        /// contour is finished.
        /// </summary>
        protected override void OnBoundsChanged()
        {
            if (!(myDiameter > 0.0))
                return;
            if (!IsFinished())
                return;
            // A line strip needs at least two points, so a lead polyline with one point or none is
            // left without index data.
            if (myPathPoints.Count > 1)
                context.SetIndexData(resources, context.Device2().LineStrip());
            if (myReturnPoints.Count > 1)
                context.SetIndexData(myReturnBuffer, context.Device2().LineStrip());
            // The four marker vertices are drawn as two separate lines, giving the X cross.
            context.SetIndexData(myMarkerBuffer, context.Device2().LineList());
            myArrow.ValidateBounds();
            // The frame is drawn only while the pointer is over myBbx (isDirty, set by
            // ContainsPoint) or while isEnabled holds. The counts 2 and 4 match two triangles from
            // vertices 0 to 3 and four lines from vertices 4 to 8.
            if (isDirty || isEnabled)
            {
                context.SetVertexRange(myFrameBuffer, context.Device2().TriangleStrip(), 0, 2);
                context.SetVertexRange(myFrameBuffer, context.Device2().LineStrip(), 4, 4);
            }
        }
        public override bool ContainsPoint(Point3D point)
        {
            if (!IsFinished())
                return false;
            // Hit testing uses only X and Y against the padded box, and it also records the result
            // in isDirty, which OnBoundsChanged reads to show the frame.
            isDirty = myBbx.Contains(point.X, point.Y);
            return isDirty;
        }
        /// <summary>
        /// Returns handle points for the contour: the midpoint and end of each segment longer than
        /// ten pixels at the current viewport scale. Returns an empty list when there are no
        /// segments.
        /// </summary>
        public override Polyline3D CreatePoints()
        {
            Polyline3D result = new Polyline3D();
            if (mySegments.Count <= 0)
                return result;
            foreach (ArcSegment segment in mySegments)
            {
                if (segment.GetLength() > context.Device2().Viewport().PixelSize() * 10.0)
                {
                    result.Add(segment.GetMidpoint());
                    result.Add(segment.GetEndPoint());
                }
            }
            // For an open contour of more than one segment, the last end point is appended even
            // when its segment was too short to contribute, so the end is present.
            if (mySegments.Count > 1 && mySegments.First().GetStartPoint() != mySegments.Last().GetEndPoint())
                result.Add(mySegments.Last().GetEndPoint());
            return result;
        }
        /// <summary>
        /// Straight leads: a line from the entry point out to a point myDiameter away on the
        /// perpendicular, and a line from the exit point out the same way.
        /// </summary>
        private void BuildLinePath()
        {
            Point3D start = points[0];
            // Entry must be found before exit, because when myOffset is not positive the code
            // below overwrites the exit cache with the entry point.
            mySelectedPointIndex = FindEntrySegment(start);
            mySelectedSegIndex = FindExitSegment(start);
            myPathPoints.Add(mySelPtCache);
            // Perpendicular to the entry tangent; the side follows from myFromLeft and myOverCut,
            // as described for myFromLeft.
            double angle = myFromLeft == myOverCut ? myAngleSegCache + 90.0 : myAngleSegCache - 90.0;
            Point3D leadIn = Point3DExtensions.OffsetByPolar(mySelPtCache, angle, myDiameter);
            // The point is kept only if mySegments.ContainsPoint of it equals myOverCut. Otherwise
            // the mirrored point on the opposite side is tried, and used only if it satisfies the
            // rule. If neither side does, the first choice stays.
            if (myOverCut != mySegments.ContainsPoint(leadIn))
            {
                Point3D other = Point3DExtensions.OffsetByPolar(mySelPtCache, angle, -myDiameter);
                if (myOverCut == mySegments.ContainsPoint(other))
                    leadIn = other;
            }
            myPathPoints.Add(leadIn);
            // Straight segment from the lead-in point to the entry point, exposed through
            // IsVisible.
            myLeadInArc = new ArcSegment(leadIn, mySelPtCache, null);
            // The arrow runs from the middle of the lead to the entry point, showing the direction
            // of travel onto the contour.
            myArrow = new ArrowShape(Point3DExtensions.Midpoint(leadIn, mySelPtCache), mySelPtCache, color, context);
            // With no offset the lead-out reuses the lead-in point, so the return line retraces
            // the lead-in.
            Point3D leadOut = leadIn;
            if (myOffset > 0.0)
            {
                angle = myFromLeft == myOverCut ? myAngleInstCache + 90.0 : myAngleInstCache - 90.0;
                leadOut = Point3DExtensions.OffsetByPolar(myOppositeCache, angle, myDiameter);
                if (myOverCut != mySegments.ContainsPoint(leadOut))
                {
                    Point3D other = Point3DExtensions.OffsetByPolar(myOppositeCache, angle, -myDiameter);
                    if (myOverCut == mySegments.ContainsPoint(other))
                        leadOut = other;
                }
            }
            else
            {
                myOppositeCache = mySelPtCache;
            }
            // Return line runs from the exit point out to the lead-out point.
            myReturnPoints.Add(myOppositeCache);
            myReturnPoints.Add(leadOut);
            myLeadOutArc = new ArcSegment(myOppositeCache, leadOut, null);
        }
        private void BuildArcPath()
        {
            Point3D start = points[0];
            mySelectedPointIndex = FindEntrySegment(start);
            mySelectedSegIndex = FindExitSegment(start);
            BuildArcLeads(mySelectedPointIndex, mySelectedSegIndex);
        }
        /// <summary>
        /// Semicircular leads: each arc joins a contour point to the point myDiameter away on the
        /// perpendicular, centred midway between them, so the radius is myDiameter/2.
        /// </summary>
        private void BuildArcLeads(int entryIndex, int exitIndex)
        {
            bool clockwise = myOverCut == myFromLeft;
            double angle = myFromLeft == myOverCut ? myAngleSegCache + 90.0 : myAngleSegCache - 90.0;
            Point3D leadIn = Point3DExtensions.OffsetByPolar(mySelPtCache, angle, myDiameter);
            if (myOverCut != mySegments.ContainsPoint(leadIn))
            {
                Point3D other = Point3DExtensions.OffsetByPolar(mySelPtCache, angle, -myDiameter);
                if (myOverCut == mySegments.ContainsPoint(other))
                    leadIn = other;
            }
            // Because the centre is the midpoint, the two ends are diametrically opposite and the
            // sampled arc is a half circle.
            Point3D center = Point3DExtensions.Midpoint(leadIn, mySelPtCache);
            var arcPoints = CurveGeometry.SampleArc(leadIn.X, leadIn.Y, 0.0, center.X, center.Y, mySelPtCache.X, mySelPtCache.Y, 0.0, clockwise, PathNode.GetSharedScale());
            foreach (double[] coordinates in arcPoints)
                myPathPoints.Add(new Point3D(coordinates[0], coordinates[1], 0.0));
            myLeadInArc = new ArcSegment(leadIn, center, mySelPtCache, clockwise, null);
            // The arrow starts on the circle at 90 degrees from the entry point, which is the apex
            // of the half circle, and points along the tangent there. Its length equals the
            // radius; with myDiameter 4, the arrow is 2 long.
            double radius = Point3DExtensions.Distance3D(center, mySelPtCache);
            Point3D arrowStart = Point3DExtensions.OffsetByPolar(center, Point3DExtensions.Bearing(center, mySelPtCache) + (myFromLeft == myOverCut ? -90 : 90), radius);
            Point3D arrowEnd = Point3DExtensions.OffsetByPolar(arrowStart, Point3DExtensions.Bearing(center, arrowStart) + (myFromLeft == myOverCut ? 90 : -90), radius);
            myArrow = new ArrowShape(arrowStart, arrowEnd, color, context);
            // With a positive offset, a second lead point and centre are built at the exit point
            // using the exit tangent and the same side rule.
            if (myOffset > 0.0)
            {
                angle = myFromLeft == myOverCut ? myAngleInstCache + 90.0 : myAngleInstCache - 90.0;
                leadIn = Point3DExtensions.OffsetByPolar(myOppositeCache, angle, myDiameter);
                if (myOverCut != mySegments.ContainsPoint(leadIn))
                {
                    Point3D other = Point3DExtensions.OffsetByPolar(myOppositeCache, angle, -myDiameter);
                    if (myOverCut == mySegments.ContainsPoint(other))
                        leadIn = other;
                }
                center = Point3DExtensions.Midpoint(leadIn, myOppositeCache);
            }
            else
            {
                // With no offset the exit is the entry point, and the lead-in centre and end are
                // kept. The return arc then runs clockwise-flag-equal from the far end of the
                // diameter back to the start, covering the other half, so both leads together
                // trace a full circle.
                myOppositeCache = mySelPtCache;
            }
            arcPoints = CurveGeometry.SampleArc(myOppositeCache.X, myOppositeCache.Y, 0.0, center.X, center.Y, leadIn.X, leadIn.Y, 0.0, clockwise, PathNode.GetSharedScale());
            foreach (double[] coordinates in arcPoints)
                myReturnPoints.Add(new Point3D(coordinates[0], coordinates[1], 0.0));
            myLeadOutArc = new ArcSegment(myOppositeCache, center, leadIn, clockwise, null);
        }
        /// <summary>
        /// Finds the first segment, scanning forward, that contains the point, and sets
        /// myOppositeCache to the point half of myOffset further along the contour. It also sets
        /// myAngleInstCache to the contour tangent there. Returns 0 and leaves both caches
        /// unchanged when no segment contains the point.
        /// </summary>
        private int FindExitSegment(Point3D point)
        {
            double half = myOffset / 2.0;
            for (int index = 0; index < mySegments.Count; ++index)
            {
                if (!mySegments[index].ContainsPoint(point))
                    continue;
                // A segment flagged IsLargeArc and long enough is cut in the first piece of its
                // split at the point. When the cut yields a second piece, that piece supplies the
                // centre for the tangent.
                if (mySegments[index].IsLargeArc && mySegments[index].GetLength() > half)
                {
                    Polygon2 parts = mySegments[index].SplitAtPoint(point);
                    parts = parts[0].SplitByLength(half);
                    myOppositeCache = parts[0].GetEndPoint();
                    ArcSegment centerSource = parts.Count > 1 ? parts[1] : parts[0];
                    myAngleInstCache = Point3DExtensions.Bearing(centerSource.GetCenterPoint(), myOppositeCache) + (parts[0].Clockwise ? 90 : -90);
                    return index;
                }
                // The point half of myOffset away lies within this segment, so the piece after the
                // point is cut at that length.
                if (mySegments[index].GetLength() > half)
                {
                    Polygon2 parts = mySegments[index].SplitAtPoint(point);
                    parts = parts.Last().SplitByLength(half);
                    myOppositeCache = parts[0].GetEndPoint();
                    if (parts[0].IsArc)
                        myAngleInstCache = Point3DExtensions.Bearing(parts[0].GetCenterPoint(), myOppositeCache) + (parts[0].Clockwise ? 90 : -90);
                    else
                        myAngleInstCache = Point3DExtensions.Bearing(parts[0].GetStartPoint(), myOppositeCache);
                    return index;
                }
                // The segment is too short, so lengths are accumulated from the rest after the
                // point through the following segments, wrapping to index 0, until they reach half
                // of myOffset.
                Polygon2 rest = mySegments[index].SplitAtPoint(point);
                double length = rest.Last().GetLength();
                int current = index;
                do
                {
                    ++current;
                    if (current == mySegments.Count)
                        current = 0;
                    length += mySegments[current].GetLength();
                } while (length < half);
                // The overshoot is cut off the last segment reached. With half 5, rest 2 and a
                // next segment of 4: length is 6, the cut is at 4 - (6 - 5) = 3, and 2 + 3 = 5.
                rest = mySegments[current].SplitByLength(mySegments[current].GetLength() - (length - half));
                myOppositeCache = rest[0].GetEndPoint();
                if (rest[0].IsArc)
                    myAngleInstCache = Point3DExtensions.Bearing(rest[0].GetCenterPoint(), myOppositeCache) + (rest[0].Clockwise ? 90 : -90);
                else
                    myAngleInstCache = Point3DExtensions.Bearing(rest[0].GetStartPoint(), myOppositeCache);
                return current;
            }
            return 0;
        }
        /// <summary>
        /// Mirror of FindExitSegment. It scans from the last segment back, so a point on a shared
        /// vertex picks the higher index. It sets mySelPtCache to the point half of myOffset before
        /// the picked point along the contour, and sets myAngleSegCache to the tangent there.
        /// Returns 0 with the caches unchanged when nothing contains the point.
        /// </summary>
        private int FindEntrySegment(Point3D point)
        {
            double half = myOffset / 2.0;
            for (int index = mySegments.Count - 1; index >= 0; --index)
            {
                if (!mySegments[index].ContainsPoint(point))
                    continue;
                if (mySegments[index].IsLargeArc && mySegments[index].GetLength() > half)
                {
                    Polygon2 parts = mySegments[index].SplitAtPoint(point);
                    // The piece before the point is cut so that half of myOffset remains between
                    // the cut and the point.
                    parts = parts[0].SplitByLength(parts[0].GetLength() - half);
                    mySelPtCache = parts[0].GetEndPoint();
                    myAngleSegCache = Point3DExtensions.Bearing(parts[0].GetCenterPoint(), mySelPtCache) + (parts[0].Clockwise ? 90 : -90);
                    return index;
                }
                if (mySegments[index].GetLength() > half)
                {
                    Polygon2 parts = mySegments[index].SplitAtPoint(point);
                    parts = parts[0].SplitByLength(parts[0].GetLength() - half);
                    mySelPtCache = parts[0].GetEndPoint();
                    if (parts[0].IsArc)
                        myAngleSegCache = Point3DExtensions.Bearing(parts[0].GetCenterPoint(), mySelPtCache) + (parts[0].Clockwise ? 90 : -90);
                    else
                        myAngleSegCache = Point3DExtensions.Bearing(parts[0].GetStartPoint(), mySelPtCache);
                    return index;
                }
                // The segment is too short, so lengths are accumulated backward from the piece
                // before the point through the preceding segments, wrapping to the last index.
                Polygon2 rest = mySegments[index].SplitAtPoint(point);
                double length = rest[0].GetLength();
                int current = index;
                do
                {
                    --current;
                    if (current == -1)
                        current = mySegments.Count - 1;
                    length += mySegments[current].GetLength();
                } while (length < half);
                // Cutting at the accumulated length minus half leaves exactly half up to the
                // point. With half 5, piece 2 and a previous segment of 4: length is 6, the cut is
                // at 1, and 3 + 2 = 5.
                rest = mySegments[current].SplitByLength(length - half);
                mySelPtCache = rest[0].GetEndPoint();
                if (rest[0].IsArc)
                    myAngleSegCache = Point3DExtensions.Bearing(rest[0].GetCenterPoint(), mySelPtCache) + (rest[0].Clockwise ? 90 : -90);
                else
                    myAngleSegCache = Point3DExtensions.Bearing(rest[0].GetStartPoint(), mySelPtCache);
                return current;
            }
            return 0;
        }
        /// <summary>
        /// Snaps points[0] to the nearest point on the contour. points[0] changes only if some
        /// candidate is strictly closer to the pointer than the current points[0]. RaiseChanged
        /// runs even when there are no segments.
        /// </summary>
        public override void OnPointerMoved(Point3D point)
        {
            if (mySegments.Count > 0)
            {
                // The current point seeds the search, so a pointer far from every segment can
                // still leave points[0] where it was.
                Point3D nearest = points.First();
                double nearestDistance = Point3DExtensions.Distance3D(nearest, point);
                for (int index = 0; index < mySegments.Count; ++index)
                {
                    ArcSegment segment = mySegments[index];
                    Point3D candidate = default(Point3D);
                    bool found = false;
                    // For a large arc the whole circle counts, so the nearer intersection of the
                    // circle with the line through the pointer and the centre is taken.
                    if (segment.IsLargeArc)
                    {
                        Point3D[] hits = new SlopeLine(point, segment.GetCenterPoint()).IntersectCircle(segment.GetCenterPoint(), segment.Radius);
                        if (hits.Length == 1)
                        {
                            candidate = hits[0];
                            found = true;
                        }
                        else if (hits.Length == 2)
                        {
                            candidate = Point3DExtensions.Distance3D(hits[0], point) < Point3DExtensions.Distance3D(hits[1], point) ? hits[0] : hits[1];
                            found = true;
                        }
                    }
                    else if (segment.IsArc)
                    {
                        // For a partial arc, only intersections lying on the arc itself are
                        // candidates, and the nearer one wins when both qualify.
                        Point3D[] hits = new SlopeLine(point, segment.GetCenterPoint()).IntersectCircle(segment.GetCenterPoint(), segment.Radius);
                        if (hits.Length == 1)
                        {
                            if (segment.ContainsPoint(hits[0]))
                            {
                                candidate = hits[0];
                                found = true;
                            }
                        }
                        else if (hits.Length == 2)
                        {
                            Polyline3D onArc = new Polyline3D();
                            if (segment.ContainsPoint(hits[0]))
                                onArc.Add(hits[0]);
                            if (segment.ContainsPoint(hits[1]))
                                onArc.Add(hits[1]);
                            if (onArc.Count == 1)
                            {
                                candidate = onArc[0];
                                found = true;
                            }
                            else if (onArc.Count == 2)
                            {
                                candidate = Point3DExtensions.Distance3D(onArc[0], point) < Point3DExtensions.Distance3D(onArc[1], point) ? onArc[0] : onArc[1];
                                found = true;
                            }
                        }
                    }
                    else
                    {
                        // For a straight segment the pointer is projected onto its infinite line,
                        // and the result is accepted only if it falls on the segment.
                        candidate = new SlopeLine(segment.GetStartPoint(), segment.GetEndPoint()).ProjectPoint(point);
                        found = segment.ContainsPoint(candidate);
                    }
                    double distance = Point3DExtensions.Distance3D(candidate, point);
                    // A distance is computed even for a default candidate, but it is ignored
                    // unless found is set.
                    if (found && distance < nearestDistance)
                    {
                        nearest = candidate;
                        nearestDistance = distance;
                    }
                }
                points[0] = nearest;
            }
            RaiseChanged();
        }
        /// <summary>
        /// Reads the fields in the same order Save writes them, pushes both side flags to
        /// mySegments when it exists, and then calls Configure with the stored point. That call
        /// adds a point and rebuilds the meshes.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            myFromLeft = reader.ReadBoolean();
            myOverCut = reader.ReadBoolean();
            mySquareInsideCorner = reader.ReadBoolean();
            myDiameter = reader.ReadDouble();
            myOffset = reader.ReadDouble();
            if (mySegments != null)
            {
                mySegments.IsClosed2(myFromLeft);
                mySegments.IsClosed(myOverCut);
            }
            // Configure takes overCut before leftSided, so the arguments here are swapped relative
            // to the field read order on purpose to match it.
            Configure(BinaryExtensions.ReadPoint3D(reader), myDiameter, myOffset, myOverCut, myFromLeft, mySquareInsideCorner);
        }
        /// <summary>
        /// The stream layout is fromLeft, overCut, straight-lead flag, diameter, offset and picked
        /// point; reordering it breaks Load.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(myFromLeft);
            writer.Write(myOverCut);
            writer.Write(mySquareInsideCorner);
            writer.Write(myDiameter);
            writer.Write(myOffset);
            BinaryExtensions.WritePoint3D(writer, points[0]);
        }
    }
}
