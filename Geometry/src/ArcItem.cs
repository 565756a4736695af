/*
 * Models a circular arc stored as three points: start (index 0), center (index 1) and end (index
 * 2), plus a direction flag and a cached radius. RebuildPoints samples the arc into a polyline
 * that feeds bounds, hit testing, strokes and the vertex meshes built in Refresh, while
 * UpdateLayout either rebuilds everything or rewrites the existing meshes in place. Property edits
 * come in by numeric index through TryUpdate and GetValue, and drags come through OnPointChanged
 * and OnPointMoved, which keep the center on the chord's perpendicular bisector. The on-arc test
 * BinaryIO filters snap points, intersections and splits. The arc is saved and loaded through both
 * an element record and a binary key/value stream, each holding start, center, end and direction
 * in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;
using TORVITRO;

namespace Geometry
{
    /// <summary>
    ///     3 point arc based on start point, end point and circle center point
    /// </summary>
    public class ArcItem : DrawingItem
    {
        /// <summary>
        /// Cached radius. RebuildPoints, UpdateLayout and UpdateAngle recompute it from the center
        /// and the start point; the Angle setter and TryUpdate index 5 set it directly.
        /// </summary>
        private double radius;          //半径
        /// <summary>
        /// Chooses which of the two arcs between start and end is meant. In BinaryIO, true covers
        /// angles swept upward from the start angle to the end angle, wrapping past the top of the
        /// range; false covers angles swept downward. The constructor sets it to true.
        /// </summary>
        private bool mirrored;          //圆弧方向
        /// <summary>
        /// Sampled polyline of the arc. RebuildPoints rebuilds it, CanAddPoint shifts it in place
        /// and CanTransform may transform it directly; bounds, hit tests, strokes and the main mesh
        /// all read from it.
        /// </summary>
        private PointList arcPoints;    //圆弧折线点
        /// <summary>
        /// Point mesh with exactly three vertices at start, center and end. Refresh recreates it,
        /// and UpdateLayout rewrites it in place.
        /// </summary>
        private ResourceHandle handleMesh;
        /// <summary>
        /// When true, OnPointMoved snaps a dragged endpoint onto the current circle instead of
        /// placing it freely.
        /// </summary>
        private bool locked;
        /// <summary>
        /// View UnitScale recorded at the last resample. Refresh2 resamples once the current scale
        /// falls below it, and the sampling step passed to ArcPoints is derived from that scale.
        /// </summary>
        private double lastPixelSize;

        /// <summary>
        ///     半径
        /// </summary>
        public double Angle
        {
            // Returns the radius field, not an angle; other code such as UpdateBounds and
            // GetEdgePoints reads the radius through this property.
            get
            {
                return radius;
            }
            set
            {
                radius = value;
                // Meshes are removed and rebuilt only when HasMatrix is true; otherwise only the
                // field changes.
                if (HasMatrix)
                {
                    Context.RemoveMesh(Layers);
                    Refresh();
                }
            }
        }

        /// <summary>
        ///     圆弧方向
        /// </summary>
        public bool Mirrored
        {
            get
            {
                return mirrored;
            }
            set
            {
                mirrored = value;
                // Same rebuild rule as Angle: the old meshes are dropped and Refresh resamples
                // with the new direction only when HasMatrix is true.
                if (HasMatrix)
                {
                    Context.RemoveMesh(Layers);
                    Refresh();
                }
            }
        }

        /// <summary>
        ///     圆心
        /// </summary>
        public Point3D Center
        {
            get
            {
                // The center is the stored middle point, not a computed value, so it moves only
                // when Points[1] is written.
                return Points[1];
            }
        }

        /// <summary>
        /// Computes the box of the sampled polyline rather than the exact arc, so its precision
        /// follows the sampling step used in RebuildPoints.
        /// </summary>
        public override Rect ComputeBounds2()
        {
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            foreach (Point3D p in arcPoints)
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
            // A zero width or height is widened by Tolerances.Epsilon so the Rect keeps a positive
            // size. For example, samples that all have X = 5 would otherwise give width 0.
            if (maxX <= minX)
                maxX = minX + Tolerances.Epsilon;
            if (maxY <= minY)
                maxY = minY + Tolerances.Epsilon;
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        ///     锁定半径
        /// </summary>
        public bool Locked
        {
            set
            {
                locked = value;
            }
        }

        /// <summary>
        ///     创建一个三点圆弧
        /// </summary>
        /// <param name="name">名字</param>
        /// <param name="context">绘图层</param>
        /// <param name="attach">是否与绘图层之间关联</param>
        public ArcItem(string name, VertexBufferManager context, bool attach = true)
            : base(name, context, attach)
        {
            // Takes the next index from the shared context, and sets the kind, an empty sample
            // list and the default direction. A label equal to one fixed decoded value is replaced
            // by a localized label that includes the next model number.
            Index = context.Context.NextIndex();
            Style = ElementKind.Arc;
            arcPoints = new PointList();
            mirrored = true;
            if (Label == StringDecoder.DecodeString4(1467998781))
            {
                Label = SplineShape.SelectString(Localizer.Creator.GetString(StringDecoder.DecodeString6(224053874)), StringDecoder.DecodeString6(224054225), ModelBase.NextNumber().ToString(), 739, 664);
            }
            IsClosed = true;
        }

        protected override object CreateInstance(bool copyName = true)
        {
            // The copyName flag becomes the constructor's attach argument. Only radius and
            // direction are copied here.
            ArcItem rst = new ArcItem(StringDecoder.DecodeString2(1906432652), Context, copyName);
            rst.radius = radius;
            rst.mirrored = mirrored;
            return rst;
        }

        protected override void CopyExtras(DrawingItem proto)
        {
            // Prototypes of another type are ignored, leaving radius and direction unchanged.
            if (!(proto is ArcItem))
                return;
            ArcItem arc = (ArcItem)proto;
            radius = arc.radius;
            mirrored = arc.mirrored;
        }

        protected override DrawingItem CreateEmpty()
        {
            return new ArcItem(StringDecoder.DecodeString3(1540053451), Context, true);
        }

        /// <summary>
        /// Applies an edit by property index, with the same numbering as GetValue and GetName.
        /// Every case except 7 ends in the shared tail that marks the item dirty, calls the base,
        /// relayouts and returns true; indices 6 and any unknown index reach that tail with no
        /// change of their own.
        /// </summary>
        public override bool TryUpdate(int index, object value)
        {
            switch (index)
            {
                case 0:
                    // Indices 0 to 2 move start, center or end through MovePoint. A value that
                    // cannot be converted falls back to the current point.
                    MovePoint(0, ValueConverter2.ToPoint3D(value, Points[0]));
                    break;
                case 1:
                    MovePoint(1, ValueConverter2.ToPoint3D(value, Points[1]));
                    break;
                case 2:
                    MovePoint(2, ValueConverter2.ToPoint3D(value, Points[2]));
                    break;
                case 3:
                    // Only the flag changes here; the tail's dirty marking makes the next layout
                    // resample the other side of the circle.
                    mirrored = ValueConverter2.ToBool(value, mirrored);
                    break;
                case 4:
                    {
                        // Sweep edit. Weight first holds the current signed sweep. When the
                        // requested magnitude differs, Weight is reused to hold the new end angle:
                        // start angle plus sweep when mirrored, minus it otherwise, with one wrap
                        // above 360. Example: start 300, sweep 90, mirrored gives 390, which
                        // becomes 30; the end point is then placed on the circle at 30 degrees.
                        Weight = GeometryUtils.SignedArcAngle(Points[0], Points[1], Points[2], mirrored);
                        double sweep = Math.Abs(ModelBase.ToDouble(value, Weight));
                        if (Weight != sweep)
                        {
                            double start = VectorMath.Angle(Points[1], Points[0]);
                            if (mirrored)
                                Weight = start + sweep;
                            else
                                Weight = start - sweep;
                            if (Weight > 360.0)
                                Weight -= 360.0;
                            Points[2] = VectorMath.PolarPoint(Points[1], Weight, radius);
                        }
                        break;
                    }
                case 5:
                    {
                        double previous = radius;
                        // Radius edit. Negative input is made positive, and a zero result restores
                        // the previous radius. Start and end are then pushed along their own rays
                        // from the center, so their angles stay the same. Example: center (0,0),
                        // start (10,0), new radius 20 gives start (20,0).
                        radius = Math.Abs(ModelBase.ToDouble(value, radius));
                        if (radius == 0.0)
                            radius = previous;
                        Points[0] = VectorMath.PolarPoint(Points[1], VectorMath.Angle(Points[1], Points[0]), radius);
                        Points[2] = VectorMath.PolarPoint(Points[1], VectorMath.Angle(Points[1], Points[2]), radius);
                        break;
                    }
                case 7:
                    // Toggles HasCache. Setting the same value, or any successful change, returns
                    // false without running the shared tail below. The stroke color is reset from
                    // the layer when one exists.
                    if (HasCache == (bool)value)
                        return false;
                    if (HasMatrix)
                        OnInvalidated();
                    HasCache = (bool)value;
                    if (Layer != null)
                        StrokeColor = Layer.GetColor();
                    if (HasMatrix)
                    {
                        OnChanged(EventArgs.Empty);
                        UpdateLayout();
                    }
                    return false;
                case 8:
                    // The stroke color is applied only when it differs. Invalidate runs before the
                    // change and the change event after it, both only when HasMatrix is true.
                    if (ValueConverter.ToColor(value) != StrokeColor)
                    {
                        if (HasMatrix)
                            OnInvalidated();
                        StrokeColor = ValueConverter.ToColor(value);
                        if (HasMatrix)
                        {
                            OnChanged(EventArgs.Empty);
                            UpdateLayout();
                        }
                    }
                    break;
            }
            // Marking dirty makes UpdateLayout take the full Refresh path, and NeedsUpdate makes
            // BuildVertices recompute the bounds.
            IsDirty = true;
            NeedsUpdate = true;
            base.TryUpdate(index, value);
            UpdateLayout();
            return true;
        }

        /// <summary>
        /// Reads a property by index in the same numbering as TryUpdate. Unknown indices give null.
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
                    // Sweep is computed on demand from the three points and the direction, not
                    // stored.
                    return GeometryUtils.SignedArcAngle(Points[0], Points[1], Points[2], mirrored);
                case 5:
                    // Reports the center-to-start distance instead of the cached radius field, so
                    // it reflects the points even before a resample.
                    return VectorMath.Distance(Points[1], Points[0]);
                case 6:
                    // rotation holds the summed length of the sampled polyline, which
                    // RebuildPoints accumulates.
                    return rotation;
                case 7:
                    return HasCache;
                case 8:
                    return StrokeColor;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Display name for each property index, with a shared fallback name for any other index.
        /// </summary>
        public override string GetName(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString5(1434660797);
                case 1:
                    return StringDecoder.DecryptString2(687115637);
                case 2:
                    return StringDecoder.DecodeString(540081728);
                case 3:
                    return StringDecoder.DecryptString(1890623837);
                case 4:
                    return StringDecoder.Decrypt(957506492);
                case 5:
                    return StringDecoder.DecodeString5(1434660798);
                case 6:
                    return StringDecoder.DecryptString2(687115415);
                case 7:
                    return StringDecoder.DecodeString(540081743);
                case 8:
                    return StringDecoder.DecryptString(1890623546);
                default:
                    return StringDecoder.Decrypt(957506102);
            }
        }

        public override int GetCount()
        {
            return 9;
        }

        public override int[] GetCounts()
        {
            // The two methods below return opposite results depending on HasCache: with it set,
            // counts are {8} and segment indices come from the base; without it, the reverse.
            if (HasCache)
                return new int[] { 8 };
            return base.GetCounts();
        }

        public override int[] GetSegmentIndices()
        {
            if (HasCache)
                return base.GetSegmentIndices();
            return new int[] { 8 };
        }

        public override List<PointList> GetStrokes()
        {
            List<PointList> strokes = new List<PointList>();
            // A single stroke is returned as a copy, so callers cannot change the cached samples.
            strokes.Add(arcPoints.Copy());
            return strokes;
        }

        public override List<List<Edge>> GetStrokeGroups()
        {
            List<List<Edge>> groups = new List<List<Edge>>();
            List<Edge> edges = new List<Edge>();
            groups.Add(edges);
            // Exact arc edge built from the control points rather than from the samples; note the
            // argument order start, end, center, then the direction.
            edges.Add(new EdgeArc(VectorMath.ToPoint(Points[0]), VectorMath.ToPoint(Points[2]), VectorMath.ToPoint(Points[1]), mirrored));
            return groups;
        }

        public override Point3D TransformPoint(Point3D point)
        {
            // Projects the point onto the circle along the ray from the center. If that projection
            // lies on the arc it is returned; otherwise the base handles the point. Example:
            // center (0,0), radius 10, point (3,4) gives (6,8).
            double angle = VectorMath.Angle(Points[1], point);
            Point3D onCircle = VectorMath.PolarPoint(Points[1], angle, radius);
            if (BinaryIO(onCircle))
                return onCircle;
            return base.TransformPoint(point);
        }

        /// <summary>
        /// 由圆心与起点重新计算半径
        /// </summary>
        public void UpdateAngle()
        {
            // Re-derives the radius from the center and the first point without resampling or
            // touching the meshes.
            radius = VectorMath.Distance(Points[1], Points.First());
        }

        protected override void Refresh()
        {
            // Samples must be rebuilt first so the vertex count is known. Old meshes are released
            // before new ones are created, and NeedsUpdate makes BuildVertices refresh the bounds.
            NeedsUpdate = true;
            RebuildPoints();
            Context.RemoveMesh(Layers);
            Context.RemoveMesh(handleMesh);
            ColoredVertex[] vertices = BuildVertices();
            Layers = Context.CreatePointMesh(vertices.Length, Context.Context.GetVertexFormat(), true);
            Context.SetVertexData<ColoredVertex>(Layers, vertices);
            handleMesh = Context.CreatePointMesh(3, Context.Context.GetVertexFormat(), true);
            Context.SetVertexData<ColoredVertex>(handleMesh, BuildHandleVertices());
            base.Refresh();
        }

        /// <summary>
        /// When dirty, runs a full Refresh. Otherwise it resyncs the radius and rewrites vertex
        /// data in place, but only if the new vertex count matches Layers.BaseOffset. A size
        /// mismatch or any exception during the write falls back to a full Refresh.
        /// </summary>
        protected override void UpdateLayout()
        {
            if (HasMatrix)
            {
                if (IsDirty)
                {
                    Refresh();
                }
                else
                {
                    radius = VectorMath.Distance(Points[1], Points.First());
                    ColoredVertex[] vertices = BuildVertices();
                    if (vertices.Length == Layers.BaseOffset)
                    {
                        try
                        {
                            Context.SetIndexData<ColoredVertex>(Layers, BuildVertices());
                            Context.SetIndexData<ColoredVertex>(handleMesh, BuildHandleVertices());
                        }
                        catch
                        {
                            Refresh();
                        }
                    }
                    else
                    {
                        Refresh();
                    }
                }
            }
            base.UpdateLayout();
        }

        protected override bool CanUpdate()
        {
            // Recolors the mesh with CurrentColor only when Layers.Remaining is positive. The
            // method always returns true.
            if (Layers.Remaining > 0)
                Context.FillColor(Layers, CurrentColor);
            return true;
        }

        /// <summary>
        /// 重新计算圆弧点
        /// </summary>
        private void RebuildPoints()
        {
            // Requires exactly three control points; with any other count the previous samples and
            // flags are left unchanged.
            if (Points.Count != 3)
                return;
            Point3D start = Points.First();
            Point3D center = Points[1];
            Point3D end = Points.Last();
            radius = VectorMath.Distance(center, start);
            // The sampling step scales with the view's UnitScale (five times it), so zooming
            // changes the number of samples. Z of the samples is dropped below and every sample
            // gets z = 0.
            List<double[]> coordinates = Tolerances.ArcPoints(start.X, start.Y, start.Z, center.X, center.Y, end.X, end.Y, end.Z, mirrored, Context.Context.View().UnitScale * 5.0);
            arcPoints.Clear();
            foreach (double[] c in coordinates)
            {
                arcPoints.Add(new Point3D(c[0], c[1], 0.0));
            }
            // Runs while IsDirty is still true, so existing handles are updated here; clearing the
            // flag first would skip that update unless the zoom also changed.
            OnChildrenChanged();
            IsDirty = false;
            rotation = 0.0;
            // Accumulates the polyline length into rotation. Example: samples (0,0), (3,4), (6,8)
            // give 5 + 5 = 10.
            for (int i = 0; i < arcPoints.Count - 1; i++)
            {
                rotation += VectorMath.Distance(arcPoints[i], arcPoints[i + 1]);
            }
            lastPixelSize = Context.Context.View().UnitScale;
        }

        private ColoredVertex[] BuildVertices()
        {
            // Bounds are refreshed only when NeedsUpdate is set. Each sample becomes one vertex in
            // CurrentColor.
            if (NeedsUpdate)
                UpdateBounds();
            ColoredVertex[] vertices = new ColoredVertex[arcPoints.Count];
            for (int i = 0; i < arcPoints.Count; i++)
            {
                vertices[i] = new ColoredVertex(arcPoints[i], CurrentColor);
            }
            return vertices;
        }

        private ColoredVertex[] BuildHandleVertices()
        {
            ColoredVertex[] vertices = new ColoredVertex[3];
            // Handle vertices use the shared accent color and follow the Points order start,
            // center, end.
            vertices[0] = new ColoredVertex(Points[0], DrawingItem.AccentColor);
            vertices[1] = new ColoredVertex(Points[1], DrawingItem.AccentColor);
            vertices[2] = new ColoredVertex(Points[2], DrawingItem.AccentColor);
            return vertices;
        }

        protected override void OnChildrenChanged()
        {
            // On first call, creates three markers in the order start, center, end, so Handles[i]
            // matches Points[i]; OnPointMoved and OnPointChanged depend on that match. Later calls
            // update the markers only when the zoom changed or the item is dirty.
            if (Handles.Count == 0)
            {
                Handles.Add(new RingMarker(Points.First(), Context));
                Handles.Add(new RingMarker(Points[1], Context));
                Handles.Add(new RingMarker(Points.Last(), Context));
                return;
            }
            if (Zoom != Context.Context.View().GetZoom() || IsDirty)
            {
                Zoom = Context.Context.View().GetZoom();
                foreach (RingMarker handle in Handles)
                {
                    handle.Update();
                }
            }
        }

        /// <summary>
        /// 计算包围框
        /// </summary>
        private void UpdateBounds()
        {
            Point start = VectorMath.ToPoint(Points[0]);
            Point center = VectorMath.ToPoint(Points[1]);
            Point end = VectorMath.ToPoint(Points[2]);
            // The four axis-extreme points of the full circle, using Angle, which is the radius.
            // Each one found on the arc by BinaryIO replaces the matching side of the box that the
            // two endpoints span.
            Point top = new Point(center.X, center.Y + Angle);
            Point left = new Point(center.X - Angle, center.Y);
            Point bottom = new Point(center.X, center.Y - Angle);
            Point right = new Point(center.X + Angle, center.Y);
            bool hasRight = BinaryIO(PointMath.ToPoint3D(right));
            bool hasTop = BinaryIO(PointMath.ToPoint3D(top));
            bool hasLeft = BinaryIO(PointMath.ToPoint3D(left));
            bool hasBottom = BinaryIO(PointMath.ToPoint3D(bottom));
            double minX = Math.Min(start.X, end.X);
            double maxY = Math.Max(start.Y, end.Y);
            double maxX = Math.Max(start.X, end.X);
            double minY = Math.Min(start.Y, end.Y);

            // Each side first uses its own extreme point. If that point is not on the arc but a
            // perpendicular extreme is, the side is widened to at least the center's coordinate.
            // Example: center (0,0), radius 10, mirrored arc from (10,0) to (0,10) passes right
            // and top and gives Rect(0,0,10,10).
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

            // Min and Abs keep the Rect well formed even if a side was pushed past the opposite
            // one. CachedBounds is cleared before ComputeBounds3 runs.
            Bounds = new Rect(Math.Min(minX, maxX), Math.Min(minY, maxY), Math.Abs(maxX - minX), Math.Abs(minY - maxY));
            CachedBounds = Rect.Empty;
            ComputeBounds3();
        }

        protected override void ComputeBounds()
        {
            UpdateBounds();
        }

        public override void Refresh2()
        {
            Rect visible = DrawingItem.DefaultBounds;
            // Resamples only when the bounds touch DefaultBounds and the view scale has dropped
            // since the last sampling. Afterwards, the handle mesh is drawn as a line strip when
            // the item is highlighted, has a layer and AllowOverlap is set.
            if ((visible.Contains(Bounds) || visible.IntersectsWith(Bounds)) && lastPixelSize > Context.Context.View().UnitScale)
                Refresh();
            base.Refresh2();
            if (IsHighlighted && Layer != null && DrawingItem.AllowOverlap)
                Context.SetIndexRange(handleMesh, Context.Context.GetLineStripType());
        }

        public override bool HitTest(Point3D point)
        {
            // Tests each sampled segment with the triangle inequality: a point on segment AB
            // satisfies |PA| + |PB| = |AB|, and a gap below BaseScale counts as a hit. Example:
            // A(0,0), B(10,0), P(5,0) gives a gap of 0. Fewer than two samples never hit.
            if (arcPoints.Count <= 0)
                return false;
            Point3D previous = arcPoints.First();
            for (int i = 1; i < arcPoints.Count; i++)
            {
                Point3D current = arcPoints[i];
                if (Math.Abs(VectorMath.Distance(previous, current) - (VectorMath.Distance(point, previous) + VectorMath.Distance(point, current))) < DrawingItem.BaseScale)
                    return true;
                previous = current;
            }
            return false;
        }

        public override List<Point3D> GetPoints(int excludedIndex)
        {
            // Snap candidates: every control point except excludedIndex, plus each of the circle's
            // top, bottom, left and right points that lies on the arc.
            List<Point3D> lstPoints = new List<Point3D>();
            for (int i = 0; i < Points.Count; i++)
            {
                if (i != excludedIndex)
                    lstPoints.Add(Points[i]);
            }
            Point3D snapPoint = VectorMath.PolarPoint(Points[1], 90.0, radius);
            if (BinaryIO(snapPoint))
                lstPoints.Add(snapPoint);
            snapPoint = VectorMath.PolarPoint(Points[1], -90.0, radius);
            if (BinaryIO(snapPoint))
                lstPoints.Add(snapPoint);
            snapPoint = VectorMath.PolarPoint(Points[1], 180.0, radius);
            if (BinaryIO(snapPoint))
                lstPoints.Add(snapPoint);
            snapPoint = VectorMath.PolarPoint(Points[1], 0.0, radius);
            if (BinaryIO(snapPoint))
                lstPoints.Add(snapPoint);
            return lstPoints;
        }

        public override void Flip()
        {
            // Swapping start and end while toggling the direction keeps the same geometric arc and
            // only reverses its traversal.
            OnInvalidated();
            Point3D first = Points[0];
            Points[0] = Points[2];
            Points[2] = first;
            mirrored = !mirrored;
            OnUpdated();
            base.Flip();
        }

        public override void OnPointChanged(int index, Point3D delta)
        {
            base.OnPointChanged(index, delta);
            // While the modifier bit 1 is held, a dragged endpoint (0 or 2) is kept on the current
            // circle: the moved point is projected along the ray from the center and the nearest
            // intersection wins. The center is never moved this way. Point3D is a struct, so
            // editing moved changes nothing until it is assigned back.
            if ((index == 0 || index == 2) && ((int)ZigzagPattern.ReadModifierKeys(753, 755) & 1) > 0)
            {
                Point3D moved = Points[index];
                moved.X = moved.X + delta.X;
                moved.Y = moved.Y + delta.Y;
                Point3D[] hits = Line2.LineCircleIntersection(Center, moved, Center, radius);
                moved = Tolerances.Nearest(hits, moved);
                if (index == 0)
                {
                    Points[0] = moved;
                    Handles[0].SetPosition(moved);
                }
                else
                {
                    Points[2] = moved;
                    Handles[2].SetPosition(moved);
                }
                IsDirty = true;
                NeedsUpdate = true;
                ComputeBounds();
                UpdateLayout();
                return;
            }
            // Default path: apply the delta to a copy and let MovePoint handle the rest.
            Point3D point = Points[index];
            point.X += delta.X;
            point.Y += delta.Y;
            MovePoint(index, point);
        }

        /// <summary>
        /// 拖动变化时重新确定圆心
        /// </summary>
        protected override void OnPointMoved(int index, Point3D point)
        {
            // Center drag: the axis runs through the arc midpoint and the current center, which is
            // the chord's perpendicular bisector. The new center is the foot of the perpendicular
            // dropped from the dragged point onto that axis, so both endpoints stay the same
            // distance from the center.
            if (index == 1)
            {
                Point3D mid = GeometryUtils.ArcMidpoint(Points[1], Points[0], Points[2], mirrored);
                Line2 axis = new Line2(mid, Points[1]);
                Line2 perpendicular = axis.PerpendicularThrough(point);
                Points[1] = axis.IntersectWith(perpendicular);
            }
            else if (locked)
            {
                // Locked endpoint: snaps the dragged point to the nearest intersection of the
                // center-to-point ray with the current circle. The center is then re-placed using
                // its distance to the new chord midpoint.
                Point3D[] hits = Line2.LineCircleIntersection(Center, point, Center, radius);
                Point3D snapped = Tolerances.Nearest(hits, point);
                if (index == 0)
                    Points[0] = snapped;
                else
                    Points[2] = snapped;
                double distance = VectorMath.Distance(VectorMath.Midpoint(Points.First(), Points.Last()), Points[1]);
                PlaceCenter(distance);
            }
            else
            {
                // Unlocked endpoint: the center-to-chord distance is measured before the point
                // moves and kept afterwards, so the radius changes. Example: chord (-5,0)-(5,0)
                // with center (0,-5); dragging the end to (15,0) puts the center at (5,-5), for a
                // radius of about 11.18.
                double distance = VectorMath.Distance(VectorMath.Midpoint(Points.First(), Points.Last()), Points[1]);
                Points[index] = point;
                PlaceCenter(distance);
            }
            // Markers are created lazily in OnChildrenChanged, so positions are synced only when
            // they exist.
            if (Handles.Count > 0)
            {
                Handles[0].SetPosition(Points[0]);
                Handles[1].SetPosition(Points[1]);
                Handles[2].SetPosition(Points[2]);
            }
            IsDirty = true;
            NeedsUpdate = true;
            UpdateLayout();
            base.OnPointMoved(index, point);
        }

        /// <summary>
        /// 在弦的垂直平分线上取离原圆心较近的点作为新圆心
        /// </summary>
        private void PlaceCenter(double distance)
        {
            // Two candidates sit on the chord's perpendicular bisector at the given distance. The
            // one nearer the current center wins, which keeps the center on the same side of the
            // chord and stops the arc from flipping to the other side.
            Point3D chordMid = VectorMath.Midpoint(Points.First(), Points.Last());
            Point3D center = Points[1];
            double chordAngle = VectorMath.Angle(Points.First(), Points.Last());
            Point3D below = VectorMath.PolarPoint(chordMid, chordAngle - 90.0, distance);
            Point3D above = VectorMath.PolarPoint(chordMid, chordAngle + 90.0, distance);
            if (VectorMath.Distance(below, center) < VectorMath.Distance(above, center))
                center = below;
            else
                center = above;
            Points[1] = center;
        }

        protected override void OnRecordApplied(ElementRecord record)
        {
            // Reads at least one node and keeps going while Level stays below the starting level.
            // Each of the three point names appends to Points in the order read, so the record
            // must list start, center, end in that order.
            int level = record.Level();
            do
            {
                record.Read();
                if (record.NodeType() == 0)
                {
                    string name = record.Name();
                    if (name == null)
                        ReadId(record);
                    else if (name == StringDecoder.DecodeString6(224053873))
                        Points.Add(record.ReadPoint());
                    else if (name == StringDecoder.DecryptString2(687115647))
                        Points.Add(record.ReadPoint());
                    else if (name == StringDecoder.DecodeString2(1906432789))
                        Points.Add(record.ReadPoint());
                    else if (name == StringDecoder.DecodeString(540082113))
                        mirrored = record.ReadBool();
                    else
                        ReadId(record);
                }
            }
            while (record.Level() < level);
        }

        protected override void OnRecordRead(ElementRecord record)
        {
            // Writes start, center, end and then the direction, in the order OnRecordApplied
            // appends them.
            record.Write(StringDecoder.DecodeString2(1906432788), Points.First());
            record.Write(StringDecoder.DecryptString2(687115647), Center);
            record.Write(StringDecoder.DecryptString(1890623834), Points.Last());
            record.Write(StringDecoder.DecodeString4(1467998725), mirrored);
        }

        protected override void OnLoadProperty(BinaryReader br, string key, DrawingDocument document)
        {
            // A null key is ignored. Point keys append to Points in arrival order, the same order
            // OnSave writes them.
            if (key == null)
                return;
            if (key == StringDecoder.DecodeString4(1467998766))
                Points.Add(BinaryHelper.ReadPoint(br));
            else if (key == StringDecoder.DecryptString(1890623835))
                Points.Add(BinaryHelper.ReadPoint(br));
            else if (key == StringDecoder.DecodeString3(1540053099))
                Points.Add(BinaryHelper.ReadPoint(br));
            else if (key == StringDecoder.Decrypt(957506542))
                mirrored = br.ReadBoolean();
        }

        protected override void OnSave(BinaryWriter bw)
        {
            BinaryHelper.WritePoint(bw, StringDecoder.DecodeString3(1540053092), Points.First());
            BinaryHelper.WritePoint(bw, StringDecoder.DecodeString6(224054250), Center);
            BinaryHelper.WritePoint(bw, StringDecoder.DecodeString5(1434660799), Points.Last());
            BinaryHelper.WriteBool(bw, StringDecoder.DecodeString(540082113), mirrored);
        }

        protected override bool CanAddPoint(Point3D offset)
        {
            // Shifts the cached samples by the offset in place without resampling, and always
            // returns true.
            for (int i = 0; i < arcPoints.Count; i++)
            {
                Point3D p = arcPoints[i];
                arcPoints[i] = new Point3D(p.X + offset.X, p.Y + offset.Y, p.Z + offset.Z);
            }
            return true;
        }

        protected override bool CanTransform(Matrix3D matrix)
        {
            // Control points are always transformed. When there are fewer than 10 samples, the arc
            // is resampled from the new points; otherwise the existing samples are transformed
            // directly. The method returns false on both paths.
            for (int nIndex = 0; nIndex < Points.Count; ++nIndex)
                Points[nIndex] = matrix.Transform(Points[nIndex]);

            if (arcPoints.Count < 10)
            {
                Refresh();
                return false;
            }
            for (int nIndex = 0; nIndex < arcPoints.Count; ++nIndex)
                arcPoints[nIndex] = matrix.Transform(arcPoints[nIndex]);
            return false;
        }

        /// <summary>
        /// 点是否位于圆弧上
        /// </summary>
        public override bool BinaryIO(Point3D point)
        {
            // First rejects points whose distance from the center is off the radius by more than
            // DefaultSpacing. Points near either endpoint are then accepted, and equal endpoints
            // mean a full circle, so any point on the circle is accepted.
            if (Math.Abs(VectorMath.Distance(Points[1], point) - radius) > DrawingItem.DefaultSpacing)
                return false;
            if (VectorMath.Distance(Points[0], point) < DrawingItem.DefaultSpacing)
                return true;
            if (VectorMath.Distance(Points[2], point) < DrawingItem.DefaultSpacing)
                return true;
            if (Points.First() == Points.Last())
                return true;
            double angle = VectorMath.Angle(Points[1], point);
            double start = VectorMath.Angle(Points[1], Points.First());
            double end = VectorMath.Angle(Points[1], Points.Last());
            // Angle range test with wrap. Example: start 350, end 20, mirrored, angle 5: start >
            // end and 5 < 20, so the point is on the arc. Example: start 20, end 350, not
            // mirrored, angle 5: start < end and 5 < 20, so the point is on the arc.
            if (mirrored)
            {
                if (start < end && angle > start && angle < end)
                    return true;
                if (start > end && (angle < end || angle > start))
                    return true;
                return false;
            }
            if (start > end && start > angle && end < angle)
                return true;
            if (start < end && (angle < start || angle > end))
                return true;
            return false;
        }

        public override List<Point3D> GetIntersectionPoints(DrawingItem other)
        {
            List<Point3D> result = new List<Point3D>();
            // Other is identified by its Transform kind. For an arc or a circle, the two circles
            // are intersected, and each hit is kept only if it lies on both shapes; i-- re-checks
            // the index that RemoveAt just filled.
            if (other.Transform == ElementKind.Arc)
            {
                List<Point3D> hits = new List<Point3D>(Tolerances.IntersectCircles(Center, radius, (other as ArcItem).Center, (other as ArcItem).Angle));
                for (int i = 0; i < hits.Count; i++)
                {
                    if (!BinaryIO(hits[i]) || !other.BinaryIO(hits[i]))
                        hits.RemoveAt(i--);
                }
                return hits;
            }
            if (other.Transform == ElementKind.Circle)
            {
                List<Point3D> hits = new List<Point3D>(Tolerances.IntersectCircles(Center, radius, (other as CircleShape).Center, (other as CircleShape).Radius));
                for (int i = 0; i < hits.Count; i++)
                {
                    if (!BinaryIO(hits[i]) || !other.BinaryIO(hits[i]))
                        hits.RemoveAt(i--);
                }
                return hits;
            }
            // Other kinds go through GetEdgePoints with indices 0 and 2. The hits are filtered
            // only against this arc; any filtering against the other shape happens inside
            // GetEdgePoints.
            result.AddRange(GetEdgePoints(other, 0));
            result.AddRange(GetEdgePoints(other, 2));
            for (int i = 0; i < result.Count; i++)
            {
                if (!BinaryIO(result[i]))
                {
                    result.RemoveAt(i);
                    i--;
                }
            }
            return result;
        }

        public override List<Point3D> GetEdgePoints(DrawingItem other, int index)
        {
            // None and Text kinds defer to the base intersection. Line hits come from the line
            // through the other item's first two points, and circle or arc hits come from full
            // circle intersection; neither is filtered here.
            if (other.Transform == ElementKind.None || other.Transform == ElementKind.Text)
                return base.GetIntersectionPoints(other);
            List<Point3D> result = new List<Point3D>();
            if (other.Transform == ElementKind.Line)
            {
                Line2 line = new Line2(other.Points[0], other.Points[1]);
                result.AddRange(line.IntersectCircle(Points[1], radius));
            }
            else if (other.Transform == ElementKind.Circle || other.Transform == ElementKind.Arc)
            {
                Point3D otherCenter;
                double otherRadius;
                if (other.Transform == ElementKind.Circle)
                {
                    otherCenter = ((CircleShape)other).Center;
                    otherRadius = ((CircleShape)other).Radius;
                }
                else
                {
                    otherCenter = ((ArcItem)other).Center;
                    otherRadius = ((ArcItem)other).Angle;
                }
                result.AddRange(Tolerances.IntersectCircles(Points[1], radius, otherCenter, otherRadius));
            }
            else if (Points.Count > 2 && index > 0)
            {
                foreach (PointList stroke in other.GetStrokes())
                {
                    for (int i = 0; i < stroke.Count - 1; i++)
                    {
                        Line2 segment = new Line2(stroke[i], stroke[i + 1]);
                        foreach (Point3D hit in segment.IntersectCircle(Points[1], radius))
                        {
                            if (other.BinaryIO(hit))
                                result.Add(hit);
                        }
                    }
                }
            }
            return result;
        }

        public override List<DrawingItem> SplitAt(Point3D point, bool keepOriginal = true)
        {
            if (HitTest(point))
            {
                // The split point is the cursor projected onto the circle. It must be farther than
                // DefaultSpacing from both ends; otherwise, or when the hit test fails, the base
                // split runs.
                Point3D split = VectorMath.PolarPoint(Center, VectorMath.Angle(Center, point), radius);
                if (VectorMath.Distance(split, Points.First()) > DrawingItem.DefaultSpacing && VectorMath.Distance(split, Points.Last()) > DrawingItem.DefaultSpacing)
                {
                    ArcItem first = (ArcItem)Clone();
                    ArcItem second = (ArcItem)Clone();
                    // The first clone ends at the split and the second starts there. After the
                    // endpoint move has shifted each center through PlaceCenter, each center is
                    // moved with the original Center as its target. The two pieces are then linked
                    // through Anchor and Parent.
                    first.OnPointMoved(2, split);
                    first.OnPointMoved(1, Center);
                    second.OnPointMoved(0, split);
                    second.OnPointMoved(1, Center);
                    first.Anchor = second;
                    second.Parent = first;
                    List<DrawingItem> parts = new List<DrawingItem>();
                    parts.Add(first);
                    parts.Add(second);
                    return parts;
                }
            }
            return base.SplitAt(point, true);
        }

        protected override void RenderFallback(XGraphics gfx, double lineWidth, GraphicsUnit unit, double scale, Rect pageRect)
        {
            // Drawing is skipped when the bounds miss the page or when the arc's length (rotation)
            // is under one point.
            if (!pageRect.Contains(Bounds) && !pageRect.IntersectsWith(Bounds))
                return;
            if (ToPoints(rotation, unit) < 1.0)
                return;
            XPen pen = new XPen(XColor.FromArgb(StrokeColor.A, StrokeColor.R, StrokeColor.G, StrokeColor.B), lineWidth);
            // Y is flipped against the page height because page coordinates grow downward: y' =
            // height - y. For that reason the start angle and sweep are negated below, and the
            // sweep is negated once more when mirrored.
            Point3D start = new Point3D(Points[0].X, FromPoints(gfx.PageSize.Height / scale, unit) - Points[0].Y, 0.0);
            Point3D center = new Point3D(Points[1].X, FromPoints(gfx.PageSize.Height / scale, unit) - Points[1].Y, 0.0);
            double startAngle = VectorMath.Angle(center, start);
            double sweep = GeometryUtils.SignedArcAngle(Points[0], Points[1], Points[2], mirrored);
            if (mirrored)
                sweep = -sweep;
            gfx.DrawArc(pen, ToPoints(center.X - radius, unit), ToPoints(center.Y - radius, unit), ToPoints(radius * 2.0, unit), ToPoints(radius * 2.0, unit), -startAngle, -sweep);
        }

        internal static string FormatText(string format, object arg, int c, int d)
        {
            // Formats the single argument into the given format string.
            return string.Format(format, arg);
        }

        internal static SolidColorBrush GetBrush(int a, int b)
        {
            // Returns the shared gray brush for any arguments.
            return Brushes.Gray;
        }
    }
}
