/*
 * Models a circular arc as three stored points (start, center, end), a cached radius, a direction
 * flag and a sampled polyline outline. Edits arrive through Invalidate, OnPointChanged and
 * OnPointMoved. These move points, set IsDirty/IsDirty2 and call UpdateLayout, which either
 * re-uploads vertex data into the existing Key and handleBuffer meshes or falls back to
 * RefreshGeometry. RefreshGeometry resamples the outline in RebuildOutline and reallocates both
 * meshes. HitTest (distance from center against radius, then angular range) is reused for bounds,
 * snap points, intersection filtering and splitting. The arc is persisted under the named values
 * "Point[0]", "Point[1]", "Point[2]" and "IsRightArc", and exported to PDF in OnDraw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;

namespace Geometry
{
    /// <summary>
    /// Circular arc given by its start point (Points[0]), center (Points[1]) and end point (Points[2]).
    /// </summary>
    public class ArcNode : PathNode
    {
        /// <summary>
        /// Cached distance from Points[1] to Points[0]. RebuildOutline, UpdateLayout and
        /// ResetRotation recompute it from the points, while SetRotation and Invalidate case 5
        /// assign it directly. HitTest compares against this value, so it must match the points for
        /// hit results to agree with the drawn outline.
        /// </summary>
        private double radius;
        /// <summary>
        /// Selects the sweep direction between start and end and is passed to AngleDelta,
        /// SampleArc, ArcMidpoint and ArcSpan. SwapNeighbors toggles it so reversed endpoints still
        /// describe the same arc. It is stored as "IsRightArc".
        /// </summary>
        private bool mirrored;
        /// <summary>
        /// Sampled arc points with Z forced to 0, filled by RebuildOutline. It feeds ComputeBounds,
        /// GetSegments, ContainsPoint and the vertex buffer. CanAddPoint and CanTransform change it
        /// in place without resampling.
        /// </summary>
        private Polyline3D outline;
        /// <summary>
        /// Three-vertex mesh holding the start, center and end handles. It is reallocated in
        /// RefreshGeometry, refreshed in UpdateLayout and bound in Render while the arc is
        /// highlighted.
        /// </summary>
        private BufferSlice handleBuffer;
        /// <summary>
        /// When true, OnPointMoved projects a dragged endpoint onto the current circle instead of
        /// placing it freely.
        /// </summary>
        private bool locked;
        /// <summary>
        /// One fifth of the camera pixel size at the last resample; SampleArc receives sampleStep *
        /// 5, which is the pixel size itself. Render resamples once the pixel size drops below this
        /// value. For example, sampling at pixel size 1.0 stores 0.2, and a rebuild happens after
        /// zooming in until a pixel is smaller than 0.2.
        /// </summary>
        private double sampleStep;

        /// <summary>
        /// Takes a fresh index from the device and defaults to the mirrored direction.
        /// </summary>
        public ArcNode(string name, BufferManager manager, bool flag = true)
            : base(name, manager, flag)
        {
            Index = manager.Device2().NextIndex();
            Anchor = ShapeKind.Arc;
            outline = new Polyline3D();
            mirrored = true;
            // When the given name equals a value from StringDecoder, it is replaced by a catalog
            // lookup, another decoded text and the incremented live count, joined together.
            if (Name == StringDecoder.DecodeString4(978986909))
                Name = string.Concat(DocumentManager.Catalog.Lookup(StringDecoder.ResolveCachedString(1265196580)),
                                     StringDecoder.ResolveCachedString(1265196950),
                                     CadObject.IncrementLiveCount().ToString());
            CanHitTest = true;
        }

        /// <summary>
        /// Radius of the arc.
        /// </summary>
        public double Rotation()
        {
            return radius;
        }

        /// <summary>
        /// Stores the value and, once initialized, frees the current mesh and rebuilds geometry
        /// from the stored points.
        /// </summary>
        public void SetRotation(double value)
        {
            radius = value;
            if (Initialized)
            {
                Style.ReleaseMesh(Key);
                RefreshGeometry();
            }
        }

        /// <summary>
        /// If true the arc runs the other way round from the start point to the end point.
        /// </summary>
        public bool Mirrored()
        {
            return mirrored;
        }

        /// <summary>
        /// Flipping the flag selects the other part of the circle between the same endpoints, so an
        /// initialized arc frees its mesh and rebuilds.
        /// </summary>
        public void SetMirrored(bool value)
        {
            mirrored = value;
            if (Initialized)
            {
                Style.ReleaseMesh(Key);
                RefreshGeometry();
            }
        }

        public Point3D Center()
        {
            return Points[1];
        }

        public void SetLocked2(bool value)
        {
            locked = value;
        }

        /// <summary>
        /// Axis-aligned box of the sampled outline in XY.
        /// </summary>
        public override Rect ComputeBounds()
        {
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            foreach (Point3D p in outline)
            {
                if (p.X < minX)
                    minX = p.X;
                if (p.X > maxX)
                    maxX = p.X;
                if (p.Y < minY)
                    minY = p.Y;
                if (p.Y > maxY)
                    maxY = p.Y;
            }
            // A degenerate extent is padded by CurveGeometry.Tolerance so the Rect never has zero
            // size. For example, an outline whose points all have X = 5 gets width Tolerance
            // instead of 0.
            if (maxX <= minX)
                maxX = minX + CurveGeometry.Tolerance;
            if (maxY <= minY)
                maxY = minY + CurveGeometry.Tolerance;
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Copies only radius and mirrored onto the new instance; points and the lock flag are not
        /// set here.
        /// </summary>
        protected override object CreateInstance(bool flag = true)
        {
            ArcNode c = new ArcNode(StringDecoder.DecodeString3(1596659218), Style, flag);
            c.radius = radius;
            c.mirrored = mirrored;
            return c;
        }

        /// <summary>
        /// Sources of other node types are ignored, leaving this arc's radius and direction
        /// unchanged.
        /// </summary>
        protected override void OnCopied(PathNode source)
        {
            if (!(source is ArcNode))
                return;
            ArcNode c = (ArcNode)source;
            radius = c.radius;
            mirrored = c.mirrored;
        }

        protected override PathNode CreateEmpty()
        {
            return new ArcNode(StringDecoder.DecryptString4(1188681552), Style, true);
        }

        /// <summary>
        /// Property setter keyed by the same indices as GetValue and GetLabel (0 to 8). A value
        /// that cannot be converted falls back to the current point, flag or number. Every case
        /// except case 7 reaches the common tail, which marks both dirty flags, calls the base,
        /// relayouts and returns true.
        /// </summary>
        public override bool Invalidate(int index, object value)
        {
            switch (index)
            {
                case 0:
                    // Points 0 to 2 go through MovePoint rather than being assigned directly.
                    MovePoint(0, ValueConverter.ToPoint3DOrDefault(value, Points[0]));
                    break;
                case 1:
                    MovePoint(1, ValueConverter.ToPoint3DOrDefault(value, Points[1]));
                    break;
                case 2:
                    MovePoint(2, ValueConverter.ToPoint3DOrDefault(value, Points[2]));
                    break;
                case 3:
                    mirrored = ValueConverter.ToBoolean(value, mirrored);
                    break;
                case 4:
                    // Sets the sweep angle. The current sweep is measured first, and the absolute
                    // value of the request is compared against it. When they differ, the end point
                    // is placed at start bearing plus or minus the sweep, at the cached radius.
                    // For example, a start bearing of 30 with a requested sweep of 90 gives 120
                    // when mirrored and -60 when not.
                    Angle = ArcGeometry.AngleDelta(Points[0], Points[1], Points[2], mirrored);
                    double sweep = Math.Abs(CadObject.EvaluateOrDefault(value, Angle));
                    if (Angle != sweep)
                    {
                        double start = Point3DExtensions.Bearing(Points[1], Points[0]);
                        if (mirrored)
                            Angle = start + sweep;
                        else
                            Angle = start - sweep;
                        // Only angles above 360 are wrapped; a negative result such as -60 is
                        // passed on unchanged.
                        if (Angle > 360.0)
                            Angle -= 360.0;
                        Points[2] = Point3DExtensions.OffsetByPolar(Points[1], Angle, radius);
                    }
                    break;
                case 5:
                    // Sets the radius while keeping the center. A result of zero restores the
                    // previous radius. Both endpoints are then pushed along their own bearings to
                    // the new distance. For example, with center (10,0) and start (12,0), a new
                    // radius of 3 moves the start to (13,0).
                    double previous = radius;
                    radius = Math.Abs(CadObject.EvaluateOrDefault(value, radius));
                    if (radius == 0.0)
                        radius = previous;
                    Points[0] = Point3DExtensions.OffsetByPolar(Points[1], Point3DExtensions.Bearing(Points[1], Points[0]), radius);
                    Points[2] = Point3DExtensions.OffsetByPolar(Points[1], Point3DExtensions.Bearing(Points[1], Points[2]), radius);
                    break;
                // Enabled toggle. The cast throws InvalidCastException for a non-bool value. An
                // unchanged value returns false at once. After applying a change it also returns
                // false and skips the common tail, so the dirty flags and base.Invalidate are not
                // touched.
                case 7:
                    if (IsEnabled == (bool)value)
                        return false;
                    if (Initialized)
                        NotifyRedrawn();
                    IsEnabled = (bool)value;
                    if (GetHostCanvas() != null)
                        FillColor = GetHostCanvas().GetColor();
                    if (Initialized)
                    {
                        OnChanged(EventArgs.Empty);
                        UpdateLayout();
                    }
                    return false;
                case 8:
                    // Color change. It notifies and relayouts only when the converted color
                    // actually differs.
                    if (AlignmentHelper.ToColor(value) != FillColor)
                    {
                        if (Initialized)
                            NotifyRedrawn();
                        FillColor = AlignmentHelper.ToColor(value);
                        if (Initialized)
                        {
                            OnChanged(EventArgs.Empty);
                            UpdateLayout();
                        }
                    }
                    break;
            }
            IsDirty = true;
            IsDirty2 = true;
            base.Invalidate(index, value);
            UpdateLayout();
            return true;
        }

        /// <summary>
        /// Index 4 is recomputed from the points rather than stored. Index 5 reports the distance
        /// from center to start instead of the cached field. Index 6 returns Opacity, which
        /// RebuildOutline fills with the outline length. Unknown indices give null.
        /// </summary>
        public override object GetValue(int index)
        {
            switch (index)
            {
                case 0:
                    return Points[0];
                case 1:
                    return Points[1];
                case 2:
                    return Points[2];
                case 3:
                    return mirrored;
                case 4:
                    return ArcGeometry.AngleDelta(Points[0], Points[1], Points[2], mirrored);
                case 5:
                    return Point3DExtensions.Distance3D(Points[1], Points[0]);
                case 6:
                    return Opacity;
                case 7:
                    return IsEnabled;
                case 8:
                    return FillColor;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Display names for the nine property indices; any other index receives a shared default
        /// label.
        /// </summary>
        public override string GetLabel(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecryptString(428063014);
                case 1:
                    return StringDecoder.DecryptString2(920046975);
                case 2:
                    return StringDecoder.DecodeText(1401823191);
                case 3:
                    return StringDecoder.DecryptString3(871139927);
                case 4:
                    return StringDecoder.DecodeString(1390533524);
                case 5:
                    return StringDecoder.DecryptString(428063015);
                case 6:
                    return StringDecoder.DecryptString2(920046744);
                case 7:
                    return StringDecoder.DecodeText(1401823144);
                case 8:
                    return StringDecoder.DecryptString3(871139926);
                default:
                    return StringDecoder.DecodeString(1390533207);
            }
        }

        /// <summary>
        /// Matches the nine indices handled by GetValue and GetLabel.
        /// </summary>
        public override int GetCount()
        {
            return 9;
        }

        /// <summary>
        /// Index 8 (the color) appears here while the arc is enabled and in GetFlags while it is
        /// disabled, so exactly one of the two lists reports it and the other uses the base result.
        /// </summary>
        public override int[] GetIndices()
        {
            if (IsEnabled)
                return new int[1] { 8 };
            return base.GetIndices();
        }

        public override int[] GetFlags()
        {
            if (!IsEnabled)
                return new int[1] { 8 };
            return base.GetFlags();
        }

        /// <summary>
        /// Returns a deep copy so callers cannot change the cached outline.
        /// </summary>
        public override List<Polyline3D> GetSegments()
        {
            List<Polyline3D> segments = new List<Polyline3D>();
            segments.Add(outline.DeepCopy());
            return segments;
        }

        /// <summary>
        /// One group with a single ArcSpan. Note the argument order: start, end, then center.
        /// </summary>
        public override List<List<CurveSegment>> GetSegmentGroups()
        {
            List<List<CurveSegment>> groups = new List<List<CurveSegment>>();
            List<CurveSegment> group = new List<CurveSegment>();
            groups.Add(group);
            group.Add(new ArcSpan(Point3DExtensions.ToPoint(Points[0]),
                                  Point3DExtensions.ToPoint(Points[2]),
                                  Point3DExtensions.ToPoint(Points[1]), mirrored));
            return groups;
        }

        /// <summary>
        /// Projects the point radially onto the circle. For example, with center (0,0) and radius
        /// 5, the point (6,8) becomes (3,4). The projection is used only if it lies on the arc
        /// span; otherwise the base result applies.
        /// </summary>
        public override Point3D Transform2(Point3D point)
        {
            double angle = Point3DExtensions.Bearing(Points[1], point);
            Point3D onArc = Point3DExtensions.OffsetByPolar(Points[1], angle, radius);
            if (HitTest(onArc))
                return onArc;
            return base.Transform2(point);
        }

        /// <summary>
        /// Resyncs the cached radius with the distance from center to start.
        /// </summary>
        public void ResetRotation()
        {
            radius = Point3DExtensions.Distance3D(Points[1], Points.First());
        }

        /// <summary>
        /// The outline is resampled first, which also refreshes radius and clears IsDirty. The old
        /// meshes are then released and new ones allocated sized to the new sample count. Setting
        /// IsDirty2 makes CreateVertices recompute the bounds during this pass.
        /// </summary>
        protected override void RefreshGeometry()
        {
            IsDirty2 = true;
            RebuildOutline();
            Style.ReleaseMesh(Key);
            Style.ReleaseMesh(handleBuffer);
            ColoredVertex[] vertices = CreateVertices();
            Key = Style.AllocateMesh(vertices.Length, Style.Device2().VertexSize(), true);
            Style.UploadData<ColoredVertex>(Key, vertices);
            handleBuffer = Style.AllocateMesh(3, Style.Device2().VertexSize(), true);
            Style.UploadData<ColoredVertex>(handleBuffer, CreateHandleVertices());
            base.RefreshGeometry();
        }

        /// <summary>
        /// A dirty arc is fully rebuilt. Otherwise the existing outline is not resampled: only the
        /// radius is refreshed and the same samples are re-uploaded with the current color. That
        /// in-place upload is attempted only when the vertex count still equals Key.Base. A size
        /// mismatch or any exception during upload falls back to a full rebuild.
        /// </summary>
        protected override void UpdateLayout()
        {
            if (Initialized)
            {
                if (IsDirty)
                    RefreshGeometry();
                else
                {
                    radius = Point3DExtensions.Distance3D(Points[1], Points.First());
                    ColoredVertex[] vertices = CreateVertices();
                    if (vertices.Length == Key.Base)
                    {
                        try
                        {
                            Style.UploadIndexData<ColoredVertex>(Key, CreateVertices());
                            Style.UploadIndexData<ColoredVertex>(handleBuffer, CreateHandleVertices());
                        }
                        catch
                        {
                            RefreshGeometry();
                        }
                    }
                    else
                        RefreshGeometry();
                }
            }
            base.UpdateLayout();
        }

        /// <summary>
        /// Has a side effect: repaints the mesh in ActiveColor when Key.Start is positive. It
        /// always returns true.
        /// </summary>
        protected override bool HasChildren()
        {
            if (Key.Start > 0)
                Style.SetVertexColor(Key, ActiveColor);
            return true;
        }

        /// <summary>
        /// Samples the arc into the outline and sums up its length.
        /// </summary>
        private void RebuildOutline()
        {
            if (Points.Count != 3)
                return;
            Point3D first = Points.First();
            Point3D center = Points[1];
            Point3D last = Points.Last();
            sampleStep = Style.Device2().Camera.PixelSize() / 5.0;
            radius = Point3DExtensions.Distance3D(center, first);
            List<double[]> samples = CurveGeometry.SampleArc(first.X, first.Y, first.Z, center.X, center.Y,
                                                             last.X, last.Y, last.Z, mirrored, sampleStep * 5.0);
            outline.Clear();
            foreach (double[] sample in samples)
                outline.Add(new Point3D(sample[0], sample[1], 0.0));
            // Called while IsDirty is still set, so a rebuild that started dirty also refreshes
            // the handle markers.
            OnReset();
            IsDirty = false;
            // Opacity ends up holding the polyline length, an approximation of arc length. A
            // quarter arc of radius 10 gives about 15.7. OnDraw uses this length to skip tiny
            // arcs.
            Opacity = 0.0;
            for (int i = 0; i < outline.Count - 1; i++)
                Opacity += Point3DExtensions.Distance3D(outline[i], outline[i + 1]);
        }

        /// <summary>
        /// One vertex per outline sample in ActiveColor. Bounds are recomputed first while IsDirty2
        /// is set.
        /// </summary>
        private ColoredVertex[] CreateVertices()
        {
            if (IsDirty2)
                UpdateBoundsRect();
            ColoredVertex[] vertices = new ColoredVertex[outline.Count];
            for (int i = 0; i < outline.Count; i++)
                vertices[i] = new ColoredVertex(outline[i], ActiveColor);
            return vertices;
        }

        /// <summary>
        /// Handle vertices follow Points order, so the three markers line up with start, center and
        /// end.
        /// </summary>
        private ColoredVertex[] CreateHandleVertices()
        {
            ColoredVertex[] vertices = new ColoredVertex[3];
            vertices[0] = new ColoredVertex(Points[0], PathNode.MidColor);
            vertices[1] = new ColoredVertex(Points[1], PathNode.MidColor);
            vertices[2] = new ColoredVertex(Points[2], PathNode.MidColor);
            return vertices;
        }

        /// <summary>
        /// The first call creates three markers in the order start, center, end; Children[0..2] are
        /// later moved by index to match Points[0..2]. Later calls refresh every marker only when
        /// the camera zoom changed or the arc is dirty.
        /// </summary>
        protected override void OnReset()
        {
            if (Children.Count == 0)
            {
                Children.Add(new ShapeMarker(Points.First(), Style));
                Children.Add(new ShapeMarker(Points[1], Style));
                Children.Add(new ShapeMarker(Points.Last(), Style));
                return;
            }
            if (Scale != Style.Device2().Camera.Zoom() || IsDirty)
            {
                Scale = Style.Device2().Camera.Zoom();
                foreach (ShapeMarker marker in Children)
                    marker.Refresh();
            }
        }

        /// <summary>
        /// Analytic bounds. The box starts with the two endpoints and is then widened to each axis
        /// extreme at radius from the center that HitTest places on the arc. If an extreme is
        /// missed, crossing a perpendicular extreme still pulls that side out to the center
        /// coordinate. For example, with center (0,0) and radius 5, an arc from (5,0) through the
        /// top to (-5,0) gives hasTop, hasLeft and hasRight (the endpoints pass HitTest). The
        /// result is the box (-5,0) to (5,5).
        /// </summary>
        private void UpdateBoundsRect()
        {
            System.Windows.Point start = Point3DExtensions.ToPoint(Points[0]);
            System.Windows.Point center = Point3DExtensions.ToPoint(Points[1]);
            System.Windows.Point end = Point3DExtensions.ToPoint(Points[2]);
            System.Windows.Point top = new System.Windows.Point(center.X, center.Y + Rotation());
            System.Windows.Point left = new System.Windows.Point(center.X - Rotation(), center.Y);
            System.Windows.Point bottom = new System.Windows.Point(center.X, center.Y - Rotation());
            System.Windows.Point right = new System.Windows.Point(center.X + Rotation(), center.Y);
            bool hasRight = HitTest(PointExtensions.ToPoint3D(right));
            bool hasTop = HitTest(PointExtensions.ToPoint3D(top));
            bool hasLeft = HitTest(PointExtensions.ToPoint3D(left));
            bool hasBottom = HitTest(PointExtensions.ToPoint3D(bottom));
            double minX = Math.Min(start.X, end.X);
            double maxY = Math.Max(start.Y, end.Y);
            double maxX = Math.Max(start.X, end.X);
            double minY = Math.Min(start.Y, end.Y);

            if (hasLeft)
                minX = left.X;
            else if (hasTop || hasBottom)
                minX = Math.Min(minX, center.X);

            if (hasBottom)
                minY = bottom.Y;
            else if (hasRight || hasLeft)
                minY = Math.Min(minY, center.Y);

            if (hasRight)
                maxX = right.X;
            else if (hasTop || hasBottom)
                maxX = Math.Max(maxX, center.X);

            if (hasTop)
                maxY = top.Y;
            else if (hasRight || hasLeft)
                maxY = Math.Max(maxY, center.Y);

            // Min and Abs keep the Rect valid even if a min ended up above its max.
            Bounds = new Rect(Math.Min(minX, maxX), Math.Min(minY, maxY), Math.Abs(maxX - minX), Math.Abs(minY - maxY));
            ClipBounds = Rect.Empty;
            UpdateBounds();
        }

        /// <summary>
        /// Bounds come from the analytic extremes rather than the sampled outline.
        /// </summary>
        protected override void ComputeBounds2()
        {
            UpdateBoundsRect();
        }

        /// <summary>
        /// Resamples when the arc is within or touching DefaultBounds and the pixel size has shrunk
        /// below the stored sampleStep since the last sampling. This keeps the outline dense enough
        /// after zooming in.
        /// </summary>
        public override void Render()
        {
            Rect limits = PathNode.DefaultBounds;
            if ((limits.Contains(Bounds) || limits.IntersectsWith(Bounds)) &&
                sampleStep > Style.Device2().Camera.PixelSize())
                RefreshGeometry();
            base.Render();
            // The handle mesh is submitted only while highlighted, hosted on a canvas and
            // PathNode.AllowMerge is set.
            if (IsHighlighted && GetHostCanvas() != null && PathNode.AllowMerge)
                Style.SetIndexData(handleBuffer, Style.Device2().NextIndex());
        }

        /// <summary>
        /// A point lies on a segment when the path through it differs from the segment length by
        /// less than PathNode.DefaultScale (the triangle inequality). For example, segment
        /// (0,0)-(4,0) and point (2,0.1) give about 4.005 against 4, a difference of 0.005. An
        /// empty outline never matches.
        /// </summary>
        public override bool ContainsPoint(Point3D point)
        {
            if (outline.Count > 0)
            {
                Point3D previous = outline.First();
                for (int i = 1; i < outline.Count; i++)
                {
                    Point3D current = outline[i];
                    if (Math.Abs(Point3DExtensions.Distance3D(previous, current) -
                                 (Point3DExtensions.Distance3D(point, previous) + Point3DExtensions.Distance3D(point, current))) < PathNode.DefaultScale)
                        return true;
                    previous = current;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns every stored point except the one at index; an out-of-range index excludes
        /// nothing. The four compass points at 90, -90, 180 and 0 degrees from the center are added
        /// when they lie on the arc.
        /// </summary>
        public override List<Point3D> GetPoints(int index)
        {
            List<Point3D> points = new List<Point3D>();
            for (int i = 0; i < Points.Count; i++)
                if (i != index)
                    points.Add(Points[i]);
            Point3D p = Point3DExtensions.OffsetByPolar(Points[1], 90.0, radius);
            if (HitTest(p))
                points.Add(p);
            p = Point3DExtensions.OffsetByPolar(Points[1], -90.0, radius);
            if (HitTest(p))
                points.Add(p);
            p = Point3DExtensions.OffsetByPolar(Points[1], 180.0, radius);
            if (HitTest(p))
                points.Add(p);
            p = Point3DExtensions.OffsetByPolar(Points[1], 0.0, radius);
            if (HitTest(p))
                points.Add(p);
            return points;
        }

        /// <summary>
        /// Swapping start and end while inverting the direction keeps the same arc, now traversed
        /// the other way. Redraw is notified before the change and a change notification is sent
        /// after it.
        /// </summary>
        public override void SwapNeighbors()
        {
            NotifyRedrawn();
            Point3D p = Points[0];
            Points[0] = Points[2];
            Points[2] = p;
            mirrored = !mirrored;
            NotifyChanged();
            base.SwapNeighbors();
        }

        /// <summary>
        /// Applies a drag delta to a point after the base handling. Holding Alt while dragging an
        /// endpoint keeps the radius: the shifted point is snapped to the nearest crossing of the
        /// line from the center through it with the current circle. That path bypasses MovePoint.
        /// </summary>
        public override void OnPointChanged(int index, Point3D delta)
        {
            base.OnPointChanged(index, delta);
            if ((index == 0 || index == 2) && (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
            {
                // Point3D is a struct, so this is a copy and Points is unchanged until it is
                // assigned back.
                Point3D moved = Points[index];
                moved.X = moved.X + delta.X;
                moved.Y = moved.Y + delta.Y;
                Point3D[] crossings = SlopeLine.IntersectLineWithCircle(Center(), moved, Center(), radius);
                moved = Tolerances.Nearest(crossings, moved);
                if (index == 0)
                {
                    Points[0] = moved;
                    Children[0].SetPosition(moved);
                }
                else
                {
                    Points[2] = moved;
                    Children[2].SetPosition(moved);
                }
                IsDirty = true;
                IsDirty2 = true;
                ComputeBounds2();
                UpdateLayout();
                return;
            }
            Point3D point = Points[index];
            point.X += delta.X;
            point.Y += delta.Y;
            MovePoint(index, point);
        }

        /// <summary>
        /// With index 1, the new center is the foot of the perpendicular from the position onto the
        /// line through the arc midpoint and the old center. The center therefore slides only along
        /// the chord's symmetry axis and stays equidistant from both endpoints.
        /// </summary>
        protected override void OnPointMoved(int index, Point3D position)
        {
            if (index == 1)
            {
                Point3D middle = ArcGeometry.ArcMidpoint(Points[1], Points[0], Points[2], mirrored);
                Point3D center = Points[1];
                SlopeLine axis = new SlopeLine(middle, center);
                SlopeLine normal = axis.ToPerpendicularLine(position);
                Points[1] = axis.IntersectWith(normal);
            }
            else if (locked)
            {
                // Locked mode: the endpoint goes to the circle crossing nearest the requested
                // position, so it stays on the current circle.
                Point3D[] crossings = SlopeLine.IntersectLineWithCircle(Center(), position, Center(), radius);
                Point3D moved = Tolerances.Nearest(crossings, position);
                if (index == 0)
                    Points[0] = moved;
                else
                    Points[2] = moved;
                // The center is rebuilt at the same distance from the chord midpoint,
                // perpendicular to the chord. The side nearer the old center is kept. Here the
                // distance is measured after the endpoint moved.
                double distance = Point3DExtensions.Distance3D(Point3DExtensions.Midpoint(Points.First(), Points.Last()), Points[1]);
                Point3D chordMiddle = Point3DExtensions.Midpoint(Points.First(), Points.Last());
                Point3D center = Points[1];
                double chordAngle = Point3DExtensions.Bearing(Points.First(), Points.Last());
                Point3D below = Point3DExtensions.OffsetByPolar(chordMiddle, chordAngle - 90.0, distance);
                Point3D above = Point3DExtensions.OffsetByPolar(chordMiddle, chordAngle + 90.0, distance);
                if (Point3DExtensions.Distance3D(below, center) < Point3DExtensions.Distance3D(above, center))
                    center = below;
                else
                    center = above;
                Points[1] = center;
            }
            else
            {
                // Unlocked mode: the center's distance from the chord midpoint is taken before the
                // endpoint moves. For example, endpoints (-4,0) and (4,0) with center (0,3) give
                // 3. The center is then re-placed 3 units off the new chord, on the side nearer
                // (0,3).
                double distance = Point3DExtensions.Distance3D(Point3DExtensions.Midpoint(Points.First(), Points.Last()), Points[1]);
                Points[index] = position;
                Point3D chordMiddle = Point3DExtensions.Midpoint(Points.First(), Points.Last());
                Point3D center = Points[1];
                double chordAngle = Point3DExtensions.Bearing(Points.First(), Points.Last());
                Point3D below = Point3DExtensions.OffsetByPolar(chordMiddle, chordAngle - 90.0, distance);
                Point3D above = Point3DExtensions.OffsetByPolar(chordMiddle, chordAngle + 90.0, distance);
                if (Point3DExtensions.Distance3D(below, center) < Point3DExtensions.Distance3D(above, center))
                    center = below;
                else
                    center = above;
                Points[1] = center;
            }
            // Markers exist only after the first OnReset, so they are synced only when present.
            if (Children.Count > 0)
            {
                Children[0].SetPosition(Points[0]);
                Children[1].SetPosition(Points[1]);
                Children[2].SetPosition(Points[2]);
            }
            IsDirty = true;
            IsDirty2 = true;
            UpdateLayout();
            base.OnPointMoved(index, position);
        }

        /// <summary>
        /// Reads entries until the depth falls below its starting level. Each "Point[n]" entry is
        /// appended in read order, so Points is expected to start empty and the stored order must
        /// be start, center, end. Unrecognized names go to ReadIdentity.
        /// </summary>
        protected override void LoadFromRecord(TaggedBinaryStore store)
        {
            int depth = store.GetDepth();
            do
            {
                store.ReadNext();
                if (store.GetValueKind() == 0)
                {
                    switch (store.GetCurrentName())
                    {
                        case "Point[0]":
                        case "Point[1]":
                        case "Point[2]":
                            Points.Add(store.ReadPoint3D());
                            break;
                        case "IsRightArc":
                            mirrored = store.ReadBoolean();
                            break;
                        default:
                            ReadIdentity(store);
                            break;
                    }
                }
            }
            while (store.GetDepth() >= depth);
        }

        /// <summary>
        /// Writes the three points and the direction under the same names LoadFromRecord reads, in
        /// start, center, end order.
        /// </summary>
        protected override void ReadExtra(TaggedBinaryStore store)
        {
            store.WriteNamedValue("Point[0]", Points.First());
            store.WriteNamedValue("Point[1]", Center());
            store.WriteNamedValue("Point[2]", Points.Last());
            store.WriteNamedValue("IsRightArc", mirrored);
        }

        /// <summary>
        /// Binary-reader counterpart of LoadFromRecord. Points are appended in read order and
        /// unrecognized names are ignored.
        /// </summary>
        protected override void ReadCustomProperty(BinaryReader reader, string name, Document2 document)
        {
            switch (name)
            {
                case "Point[0]":
                case "Point[1]":
                case "Point[2]":
                    Points.Add(BinaryExtensions.ReadPoint3D(reader));
                    break;
                case "IsRightArc":
                    mirrored = reader.ReadBoolean();
                    break;
            }
        }

        /// <summary>
        /// The write order start, center, end matters because both readers append points rather
        /// than indexing them.
        /// </summary>
        protected override void WriteExtra(BinaryWriter writer)
        {
            BinaryExtensions.WriteNamedPoint3D(writer, "Point[0]", Points.First());
            BinaryExtensions.WriteNamedPoint3D(writer, "Point[1]", Center());
            BinaryExtensions.WriteNamedPoint3D(writer, "Point[2]", Points.Last());
            BinaryExtensions.WriteNamedBool(writer, "IsRightArc", mirrored);
        }

        /// <summary>
        /// Translates only the cached outline samples; Points are left as they are. Always returns
        /// true.
        /// </summary>
        protected override bool CanAddPoint(Point3D offset)
        {
            for (int i = 0; i < outline.Count; i++)
            {
                Point3D p = outline[i];
                outline[i] = new Point3D(p.X + offset.X, p.Y + offset.Y, p.Z + offset.Z);
            }
            return true;
        }

        /// <summary>
        /// Points are always transformed. An outline with at least 10 samples is transformed in
        /// place; a sparser one is resampled from the new points instead. Returns false.
        /// </summary>
        protected override bool CanTransform(Matrix3D matrix)
        {
            for (int i = 0; i < Points.Count; i++)
                Points[i] = matrix.Transform(Points[i]);
            if (outline.Count >= 10)
            {
                for (int i = 0; i < outline.Count; i++)
                    outline[i] = matrix.Transform(outline[i]);
            }
            else
                RefreshGeometry();
            return false;
        }

        /// <summary>
        /// First rejects points whose distance from the center differs from radius by more than
        /// DefaultRotation. Points near either endpoint pass. Coincident endpoints are treated as a
        /// full circle. Otherwise the bearing must fall strictly inside the span chosen by
        /// mirrored, with wrap-around when start is greater than end. For example, mirrored with
        /// start 350 and end 20, bearing 5 passes because it is below 20. Not mirrored with start
        /// 90 and end 0, bearing 45 passes.
        /// </summary>
        public override bool HitTest(Point3D point)
        {
            if (Math.Abs(Point3DExtensions.Distance3D(Points[1], point) - radius) > DefaultRotation)
                return false;
            if (Point3DExtensions.Distance3D(Points[0], point) < DefaultRotation)
                return true;
            if (Point3DExtensions.Distance3D(Points[2], point) < DefaultRotation)
                return true;
            if (Points.First() == Points.Last())
                return true;
            double angle = Point3DExtensions.Bearing(Points[1], point);
            double start = Point3DExtensions.Bearing(Points[1], Points.First());
            double end = Point3DExtensions.Bearing(Points[1], Points.Last());
            if (mirrored)
            {
                if (start < end && angle > start && angle < end)
                    return true;
                if (start > end && (angle < end || angle > start))
                    return true;
            }
            else
            {
                if (start > end && start > angle && end < angle)
                    return true;
                if (start < end && (angle < start || angle > end))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Arc–arc and arc–circle cases intersect the full circles and keep only crossings lying on
        /// both shapes; RemoveAt(i--) keeps the loop index aligned after a removal. Other shapes
        /// gather snap points for indices 0 and 2 and keep those lying on this arc.
        /// </summary>
        public override List<Point3D> GetIntersectionPoints(PathNode other)
        {
            List<Point3D> points = new List<Point3D>();
            if (other.GetAnchor() == ShapeKind.Arc)
            {
                List<Point3D> arcPoints = new List<Point3D>(Tolerances.IntersectCircles(Center(), radius,
                                                            (other as ArcNode).Center(), (other as ArcNode).Rotation()));
                for (int i = 0; i < arcPoints.Count; i++)
                    if (!HitTest(arcPoints[i]) || !other.HitTest(arcPoints[i]))
                        arcPoints.RemoveAt(i--);
                return arcPoints;
            }
            if (other.GetAnchor() == ShapeKind.Circle)
            {
                List<Point3D> circlePoints = new List<Point3D>(Tolerances.IntersectCircles(Center(), radius,
                                                               (other as BallNode).GetCenter(), (other as BallNode).GetRadius()));
                for (int i = 0; i < circlePoints.Count; i++)
                    if (!HitTest(circlePoints[i]) || !other.HitTest(circlePoints[i]))
                        circlePoints.RemoveAt(i--);
                return circlePoints;
            }
            points.AddRange(GetSnapPoints(other, 0));
            points.AddRange(GetSnapPoints(other, 2));
            for (int i = 0; i < points.Count; i++)
            {
                if (!HitTest(points[i]))
                {
                    points.RemoveAt(i);
                    i--;
                }
            }
            return points;
        }

        /// <summary>
        /// Crossings against the full circle, not yet restricted to this arc; GetIntersectionPoints
        /// filters them afterwards. Lines are treated as infinite through their first two points.
        /// Circles and arcs use circle–circle intersection. Any other shape is handled only when
        /// index is positive and this arc has more than two points: each polyline segment is
        /// intersected and crossings lying on the other shape are kept.
        /// </summary>
        public override List<Point3D> GetSnapPoints(PathNode other, int index)
        {
            if (other.GetAnchor() == ShapeKind.Point || other.GetAnchor() == ShapeKind.Text)
                return base.GetIntersectionPoints(other);
            List<Point3D> points = new List<Point3D>();
            if (other.GetAnchor() == ShapeKind.Line)
            {
                SlopeLine line = new SlopeLine(other.GetPointSet()[0], other.GetPointSet()[1]);
                points.AddRange(line.IntersectCircle(Points[1], radius));
            }
            else if (other.GetAnchor() == ShapeKind.Circle || other.GetAnchor() == ShapeKind.Arc)
            {
                Point3D center = default(Point3D);
                double otherRadius = 0.0;
                if (other.GetAnchor() == ShapeKind.Circle)
                {
                    center = ((BallNode)other).GetCenter();
                    otherRadius = ((BallNode)other).GetRadius();
                }
                else
                {
                    center = ((ArcNode)other).Center();
                    otherRadius = ((ArcNode)other).Rotation();
                }
                points.AddRange(Tolerances.IntersectCircles(Points[1], radius, center, otherRadius));
            }
            else if (Points.Count > 2 && index > 0)
            {
                foreach (Polyline3D segment in other.GetSegments())
                {
                    for (int i = 0; i < segment.Count - 1; i++)
                    {
                        SlopeLine line = new SlopeLine(segment[i], segment[i + 1]);
                        Point3D[] crossings = line.IntersectCircle(Points[1], radius);
                        foreach (Point3D crossing in crossings)
                            if (other.HitTest(crossing))
                                points.Add(crossing);
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// Splits the arc at a point on its outline, projected radially onto the circle. A split
        /// within DefaultRotation of either endpoint is refused and falls back to the base. The
        /// head clone ends at the split and the tail clone starts there. Each clone's center is
        /// then re-projected toward this arc's center. The two clones are linked to each other
        /// before being returned.
        /// </summary>
        public override List<PathNode> FindNeighbors(Point3D point, bool flag = true)
        {
            if (ContainsPoint(point))
            {
                Point3D split = Point3DExtensions.OffsetByPolar(Center(), Point3DExtensions.Bearing(Center(), point), radius);
                if (Point3DExtensions.Distance3D(split, Points.First()) > DefaultRotation &&
                    Point3DExtensions.Distance3D(split, Points.Last()) > DefaultRotation)
                {
                    ArcNode head = (ArcNode)Clone();
                    ArcNode tail = (ArcNode)Clone();
                    head.OnPointMoved(2, split);
                    head.OnPointMoved(1, Center());
                    tail.OnPointMoved(0, split);
                    tail.OnPointMoved(1, Center());
                    head.SetPendingParent(tail);
                    tail.SetParent(head);
                    List<PathNode> parts = new List<PathNode>();
                    parts.Add(head);
                    parts.Add(tail);
                    return parts;
                }
            }
            return base.FindNeighbors(point, true);
        }

        /// <summary>
        /// Skips arcs outside the view and arcs whose outline length is under one point in PDF
        /// units. Y is mirrored against ConvertFromPoints(page height / height). The sweep is
        /// negated for mirrored arcs, and both angles are negated again for DrawArc. The bounding
        /// square has side 2 × radius: for example, center (10,20) with radius 5 gives the square
        /// (5,15) sized 10, before unit conversion.
        /// </summary>
        protected override void OnDraw(XGraphics gfx, double lineWidth, TORVITRO.GraphicsUnit unit, double height, Rect view)
        {
            if (!view.Contains(Bounds) && !view.IntersectsWith(Bounds))
                return;
            if (ConvertToPoints(Opacity, unit) < 1.0)
                return;

            XPen pen = new XPen(XColor.FromArgb(FillColor.A, FillColor.R, FillColor.G, FillColor.B), lineWidth);
            Point3D first = Points[0];
            Point3D start = new Point3D(first.X, ConvertFromPoints(gfx.PageSize.Height / height, unit) - first.Y, 0.0);
            Point3D middle = Points[1];
            Point3D center = new Point3D(middle.X, ConvertFromPoints(gfx.PageSize.Height / height, unit) - middle.Y, 0.0);
            double startAngle = Point3DExtensions.Bearing(center, start);
            double sweepAngle = ArcGeometry.AngleDelta(Points[0], Points[1], Points[2], mirrored);
            if (mirrored)
                sweepAngle = -sweepAngle;

            gfx.DrawArc(pen,
                    ConvertToPoints(center.X - radius, unit), ConvertToPoints(center.Y - radius, unit),
                    ConvertToPoints(radius * 2.0, unit), ConvertToPoints(radius * 2.0, unit), -startAngle, -sweepAngle);
        }
    }
}
