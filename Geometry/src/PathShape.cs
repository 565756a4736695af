/*
 * Implements an editable polyline shape that can be open or closed. It keeps its vertex mesh in
 * step with its points, tests hits and containment, finds intersections and snap points against
 * other shapes, and can split into two pieces or break up into two-point shapes. It reads and
 * writes two storage formats and draws itself into a PDF. The `closed` flag is shared state read
 * by vertex building, segment lists, hit tests and drawing, and changing it marks the geometry
 * dirty so that `UpdateLayout` rebuilds the mesh. Editable values sit at fixed slots 0–4, and slot
 * 5 onward maps to `Points[index - 5]`. Markers in `Children` carry a point index as their tag.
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
    public partial class PathShape : PathNode
    {
        /// <summary>
        /// When set, an edge from the last point back to the first is added in vertices, segments,
        /// containment and intersection tests, unless the two end points already coincide where the
        /// code checks for that.
        /// </summary>
        bool closed;
        /// <summary>
        /// Set through slot 4. When true, `GetCount` exposes one extra slot per point.
        /// </summary>
        bool showPoints;

        public bool IsClosed()
        {
            return closed;
        }

        /// <summary>
        /// Returns early on no change, so no rebuild happens. Setting `IsDirty` makes
        /// `UpdateLayout` release and reallocate the mesh, because closing the path adds one
        /// vertex, for example 3 points giving 4 vertices. `CanHitTest` ends up true only for an
        /// open path whose first and last points differ.
        /// </summary>
        public void SetClosed(bool value)
        {
            if (closed == value) return;
            closed = value;
            IsDirty = true;
            if (closed)
                CanHitTest = false;
            else if (Points.First() != Points.Last())
                CanHitTest = true;
            else
                CanHitTest = false;
            UpdateLayout();
        }

        /// <summary>
        /// Takes the next index from the document's device and marks the shape as a path. When the
        /// name equals the default literal, it is replaced by catalog-translated text, a separator
        /// and the number returned by `CadObject.IncrementLiveCount`.
        /// </summary>
        public PathShape(string name, BufferManager doc, bool addTextParam = true) :
            base(name, doc, addTextParam)
        {
            Index = doc.Device2().NextIndex();
            Anchor = ShapeKind.Path;
            CanHitTest = true;
            if (Name == "Контур")
                Name = string.Concat(DocumentManager.Catalog.Translate(StringDecoder.DecodeString2(417595666)), StringDecoder.DecodeString2(417595543), CadObject.IncrementLiveCount().ToString());
        }

        /// <summary>
        /// `cloneChildren` is passed through as the constructor's `addTextParam` argument. Of this
        /// class's own fields, only `closed` is copied here.
        /// </summary>
        protected override object CreateInstance(bool cloneChildren = true)
        {
            PathShape result = new PathShape("Контур", Style, cloneChildren);
            result.closed = closed;
            return result;
        }

        /// <summary>
        /// Leaves `closed` unchanged when the source is some other kind of `PathNode`.
        /// </summary>
        protected override void OnCopied(PathNode source)
        {
            if (source is PathShape)
            {
                PathShape tmpSource = (PathShape)source;
                closed = tmpSource.closed;
            }
        }

        protected override PathNode CreateEmpty()
        {
            return new PathShape("Контур", Style, true);
        }

        /// <summary>
        /// Returns false and builds nothing when there are fewer than two points. Matching end
        /// points close the path directly through the field, without `SetClosed`. For example,
        /// (0,0),(1,0),(0,0) becomes closed with `CanHitTest` false, and `BuildVertices` then emits
        /// 4 vertices.
        /// </summary>
        public override bool Finish()
        {
            if (Points.Count <= 1) return false;
            if (Points[0] == Points[Points.Count - 1]) closed = true;
            if (closed)
                CanHitTest = false;
            else if (Points.First() != Points.Last())
                CanHitTest = true;
            else
                CanHitTest = false;
            base.Finish();
            RefreshGeometry();
            return true;
        }

        /// <summary>
        /// Slots 1 and 4 return false without calling `base.Invalidate`. Every other index reaches
        /// the base call and returns true. Slot 3, the point count, is accepted but changes nothing
        /// here.
        /// </summary>
        public override bool Invalidate(int index, object value)
        {
            switch (index)
            {
                case 0:
                    SetClosed((bool)value);
                    break;
                case 1:
                    // Changing the enabled state also resets `FillColor` from the host canvas,
                    // overriding any value set through slot 2. `NotifyRedrawn` runs before the
                    // change, and `OnChanged` and the layout update run after it, only once the
                    // shape is initialized.
                    if (IsEnabled == (bool)value) return false;
                    if (Initialized) NotifyRedrawn();
                    IsEnabled = (bool)value;
                    if (GetHostCanvas() != null) FillColor = GetHostCanvas().FillColor;
                    if (Initialized)
                    {
                        OnChanged(EventArgs.Empty);
                        UpdateLayout();
                    }
                    return false;
                case 2:
                    if (AlignmentHelper.ToColor(value) != FillColor)
                    {
                        if (Initialized) NotifyRedrawn();
                        FillColor = AlignmentHelper.ToColor(value);
                        if (Initialized)
                        {
                            OnChanged(EventArgs.Empty);
                            UpdateLayout();
                        }
                    }
                    break;
                case 3:
                    break;
                case 4:
                    showPoints = (bool)value;
                    return false;
                default:
                    // Point slots: index 7 moves `Points[2]`. A value that cannot be converted
                    // falls back to the current point. Negative indices do nothing here.
                    if (index > 4) MovePoint(index - 5, ValueConverter.ToPoint3DOrDefault(value, Points[index - 5]));
                    break;
            }
            base.Invalidate(index, value);
            return true;
        }

        /// <summary>
        /// Mirrors the slot layout of `Invalidate`. Slot 3 reports `Points.Count`, and negative
        /// indices give null.
        /// </summary>
        public override object GetValue(int index)
        {
            switch (index)
            {
                case 0: return closed;
                case 1: return IsEnabled;
                case 2: return FillColor;
                case 3: return Points.Count;
                case 4: return showPoints;
            }
            if (index > 4) return Points[index - 5];
            return null;
        }

        /// <summary>
        /// The five fixed slots have their own labels, and every point slot shares one label.
        /// </summary>
        public override string GetLabel(int index)
        {
            switch (index)
            {
                case 0: return StringDecoder.DecryptString(428063069);
                case 1: return StringDecoder.DecryptString2(920046967);
                case 2: return StringDecoder.DecodeText(1401822755);
                case 3: return StringDecoder.DecryptString3(871139950);
                case 4: return StringDecoder.DecodeString(1390533516);
            }
            if (index > 4) return StringDecoder.DecodeString(1390533519);
            return null;
        }

        /// <summary>
        /// Five fixed slots, plus one per point when `showPoints` is set. For example, 4 points
        /// give 9.
        /// </summary>
        public override int GetCount()
        {
            if (showPoints) return Points.Count + 5;
            return 5;
        }

        /// <summary>
        /// `GetIndices` and `GetFlags` are complementary on slot 2: enabled lists it here, and
        /// disabled lists it in `GetFlags` instead of the base result.
        /// </summary>
        public override int[] GetIndices()
        {
            if (IsEnabled) return new int[] { 2 };
            return new int[0];
        }

        public override int[] GetFlags()
        {
            if (IsEnabled) return base.GetFlags();
            return new int[] { 2 };
        }

        /// <summary>
        /// Returns a single polyline. When closed, a copy of the first point is appended unless the
        /// ends already coincide. So a closed 4-point square yields 5 points, while a closed path
        /// whose ends already match keeps its count.
        /// </summary>
        public override List<Polyline3D> GetSegments()
        {
            List<Polyline3D> result = new List<Polyline3D>();
            if (closed)
            {
                Polyline3D segment = new Polyline3D();
                segment.AddRange(Points.DeepCopy());
                if (Points.First() != Points.Last()) segment.Add(Point3DExtensions.Copy(Points[0]));
                result.Add(segment);
            }
            else
            {
                result.Add(Points.DeepCopy());
            }
            return result;
        }

        /// <summary>
        /// Produces one group of 2D segments, one per consecutive point pair. The closing segment
        /// is added whenever `closed` is set. For example, 4 points give 3 segments when open and 4
        /// when closed.
        /// </summary>
        public override List<List<CurveSegment>> GetSegmentGroups()
        {
            List<List<CurveSegment>> result = new List<List<CurveSegment>>();
            List<CurveSegment> segments = new List<CurveSegment>();
            result.Add(segments);
            for (int i = 0; i < Points.Count - 1; i++)
                segments.Add(new CurveSegment(Point3DExtensions.ToPoint(Points[i]), Point3DExtensions.ToPoint(Points[i + 1])));
            if (closed)
                segments.Add(new CurveSegment(Point3DExtensions.ToPoint(Points.Last()), Point3DExtensions.ToPoint(Points.First())));
            return result;
        }

        /// <summary>
        /// Allocates a mesh sized to the vertex count, uploads the vertices and stores its key in
        /// `Key`. With fewer than two vertices no mesh is allocated and `Key` is left as it was.
        /// `Opacity` is set to the summed length of consecutive edges, without the closing edge.
        /// For example, (0,0,0),(3,0,0),(3,4,0) gives 3+4=7.
        /// </summary>
        protected override void RefreshGeometry()
        {
            ColoredVertex[] vertices = BuildVertices();
            if (vertices.Length > 1)
            {
                Key = Style.AllocateMesh(vertices.Length, Style.Device2().VertexFormat(), false);
                Style.UploadData<ColoredVertex>(Key, vertices);
                Opacity = 0d;
                for (int i = 0; i < Points.Count - 1; i++)
                    Opacity += Point3DExtensions.Distance3D(Points[i], Points[i + 1]);
            }
            base.RefreshGeometry();
        }

        /// <summary>
        /// Does nothing beyond the base call until the shape is initialized. A dirty shape gets its
        /// mesh released and rebuilt. Otherwise the new vertices are uploaded into the existing
        /// mesh, and if that upload throws, the code falls back to releasing and rebuilding. In
        /// both branches `Opacity` is recomputed as the open path length.
        /// </summary>
        protected override void UpdateLayout()
        {
            if (Initialized)
            {
                if (IsDirty)
                {
                    Style.ReleaseMesh(Key);
                    RefreshGeometry();
                }
                else
                {
                    ColoredVertex[] vertices = BuildVertices();
                    if (vertices.Length > 1)
                    {
                        try
                        {
                            Style.UploadIndexData<ColoredVertex>(Key, vertices);
                        }
                        catch
                        {
                            Style.ReleaseMesh(Key);
                            RefreshGeometry();
                        }
                    }
                }
                Opacity = 0d;
                for (int i = 0; i < Points.Count - 1; i++)
                    Opacity += Point3DExtensions.Distance3D(Points[i], Points[i + 1]);
            }
            base.UpdateLayout();
        }

        /// <summary>
        /// Has side effects: it recomputes bounds and clears `IsDirty`, so any caller leaves the
        /// geometry marked current. Closed paths get one extra vertex repeating `Points[0]`. For
        /// example, 3 points become vertices P0,P1,P2,P0, all in `ActiveColor`.
        /// </summary>
        private ColoredVertex[] BuildVertices()
        {
            ComputeBounds2();
            IsDirty = false;
            int count = Points.Count;
            if (closed) count++;
            ColoredVertex[] vertices = new ColoredVertex[count];
            for (int i = 0; i < Points.Count; i++)
                vertices[i] = new ColoredVertex(Points[i], ActiveColor);
            if (closed)
                vertices[count - 1] = new ColoredVertex(Points[0], ActiveColor);
            return vertices;
        }

        /// <summary>
        /// With no markers, it builds them with spacing = 2.5·`BaseRadius`/`Scale`. For example,
        /// `BaseRadius` 4 and `Scale` 2 give spacing 5. The first and last points always get
        /// markers, while an interior point gets one only if it lies at least `spacing` from the
        /// last marker placed. Each marker is tagged with its point index.
        /// </summary>
        protected override void OnReset()
        {
            if (Children.Count == 0 && Points.Count > 0)
            {
                double spacing = 1d / Scale * ShapeMarker.BaseRadius() * 2.5;
                Point3D last = Points.First();
                ShapeMarker marker = new ShapeMarker(last, Style);
                marker.SetTag(0);
                Children.Add(marker);
                for (int i = 0; i < Points.Count - 1; i++)
                {
                    if (Point3DExtensions.Distance3D(Points[i], last) >= spacing)
                    {
                        marker = new ShapeMarker(Points[i], Style);
                        marker.SetTag(i);
                        Children.Add(marker);
                        last = Points[i];
                    }
                }
                marker = new ShapeMarker(Points.Last(), Style);
                marker.SetTag(Points.Count - 1);
                Children.Add(marker);
                return;
            }
            // When markers exist but the zoom has changed, the scale is updated and the markers
            // are rebuilt at the new spacing. The recursive call stops because `Scale` now matches
            // the zoom.
            if (Scale != Style.Device2().View().Zoom())
            {
                Scale = Style.Device2().View().Zoom();
                Children.Clear();
                OnReset();
            }
        }

        /// <summary>
        /// Disposes the old markers and places one per point with no spacing filter. Because the
        /// loop starts at 0, the first point gets two markers. For example, 4 points give 5 markers
        /// tagged 0,0,1,2,3, which is the layout `FindNeighbors` indexes into.
        /// </summary>
        private void RebuildMarkers()
        {
            Point3D first = Points.First();
            foreach (ShapeMarker marker in Children)
                marker.Dispose();
            Children.Clear();
            ShapeMarker current = new ShapeMarker(first, Style);
            current.SetTag(0);
            Children.Add(current);
            for (int i = 0; i < Points.Count - 1; i++)
            {
                current = new ShapeMarker(Points[i], Style);
                current.SetTag(i);
                Children.Add(current);
            }
            current = new ShapeMarker(Points.Last(), Style);
            current.SetTag(Points.Count - 1);
            Children.Add(current);
        }

        /// <summary>
        /// Returns false for an empty path. A vertex matches when its squared distance to the point
        /// is below `DefaultHeight`. An edge is checked with `ParabolaCoefficient` only after it
        /// passes the bounding-box test with `DefaultScale`. The closing edge skips that box test,
        /// and every box-passing edge's value is passed to `FileLogger.LogAll`.
        /// </summary>
        public override bool ContainsPoint(Point3D point)
        {
            if (Points.Count <= 0) return false;
            Point3D previous = Points.First();
            if (Point3DExtensions.DistanceSquared(previous, point) < DefaultHeight) return true;
            for (int i = 1; i < Points.Count; i++)
            {
                Point3D current = Points[i];
                if (Point3DExtensions.DistanceSquared(current, point) < DefaultHeight) return true;
                if (CurveGeometry.IsWithinBoundingBox(previous, current, point, DefaultScale))
                {
                    double distance = CurveGeometry.ParabolaCoefficient(point, previous, current);
                    FileLogger.LogAll(new object[] { distance, DefaultHeight });
                    if (distance < DefaultHeight) return true;
                }
                previous = current;
            }
            if (closed && Points.First() != Points.Last())
            {
                double distance = CurveGeometry.ParabolaCoefficient(point, Points.First(), Points.Last());
                if (distance < DefaultHeight) return true;
            }
            return false;
        }

        /// <summary>
        /// `index` selects a marker, and the marker's tag gives the point. Only X and Y are
        /// shifted, so `Z` is kept. For example, tag 2 with delta (1,-1,5) adds 1 to X and
        /// subtracts 1 from Y of `Points[2]`. `Point3D` is a struct, so the edited copy must be
        /// written back.
        /// </summary>
        public override void OnPointChanged(int index, Point3D delta)
        {
            base.OnPointChanged(index, delta);
            int pointIndex = (int)Children[index].GetTag();
            Point3D point = Points[pointIndex];
            point.X = point.X + delta.X;
            point.Y = point.Y + delta.Y;
            Points[pointIndex] = point;
            Children[index].SetPosition(point);
            UpdateLayout();
        }

        /// <summary>
        /// `index` here is a point index. Only the first marker tagged with it is moved. If the
        /// spacing filter gave that point no marker, only the point itself moves.
        /// </summary>
        protected override void OnPointMoved(int index, Point3D point)
        {
            Points[index] = point;
            for (int i = 0; i < Children.Count; i++)
            {
                if ((int)Children[i].GetTag() == index)
                {
                    Children[i].SetPosition(point);
                    break;
                }
            }
            UpdateLayout();
            base.OnPointMoved(index, point);
        }

        /// <summary>
        /// Builds the markers if there are none. It returns every marker position except the one at
        /// marker position `excludedIndex`, so any out-of-range value excludes nothing. Then it
        /// adds the midpoint of each open edge longer than 10× the shared scale. For example, with
        /// scale 1, an edge (0,0)–(20,0) adds (10,0).
        /// </summary>
        public override List<Point3D> GetPoints(int excludedIndex)
        {
            if (Children.Count == 0) OnReset();
            List<Point3D> result = new List<Point3D>();
            int i = 0;
            foreach (ShapeMarker marker in Children)
            {
                if (i != excludedIndex) result.Add(marker.GetPosition());
                i++;
            }
            for (i = 0; i < Points.Count - 1; i++)
            {
                if (Point3DExtensions.Distance3D(Points[i], Points[i + 1]) > PathNode.GetSharedScale() * 10d)
                    result.Add(Point3DExtensions.Midpoint(Points[i], Points[i + 1]));
            }
            return result;
        }

        /// <summary>
        /// Replaces `Points` with a new list in reverse order, between `NotifyRedrawn` and
        /// `NotifyChanged`. `closed` is not changed.
        /// </summary>
        public override void SwapNeighbors()
        {
            NotifyRedrawn();
            Polyline3D old = Points;
            Points = new Polyline3D();
            for (int i = old.Count - 1; i >= 0; i--)
                Points.Add(old[i]);
            NotifyChanged();
            base.SwapNeighbors();
        }

        /// <summary>
        /// Reads entries until the depth drops below the starting depth. Only entries of value kind
        /// 0 are examined. One name sets `closed`, another opens a nested point block, and all
        /// others go to `ReadIdentity`. Points are appended to the existing `Points`.
        /// </summary>
        protected override void LoadFromRecord(TaggedBinaryStore store)
        {
            int depth = store.GetDepth();
            do
            {
                store.ReadNext();
                if (store.GetValueKind() == 0)
                {
                    string name = store.GetCurrentName();
                    if (name == StringDecoder.DecodeString3(1596659240))
                    {
                        closed = store.ReadBoolean();
                    }
                    else if (name == StringDecoder.DecodeText(1401823137))
                    {
                        int pointsDepth = store.GetDepth();
                        do
                        {
                            store.ReadNext();
                            // Checking depth both here and in the loop condition keeps the entry
                            // that ends the block from being read as a point.
                            if (store.GetDepth() >= pointsDepth)
                                Points.Add(store.ReadPoint3D());
                        }
                        while (store.GetDepth() >= pointsDepth);
                    }
                    else
                    {
                        ReadIdentity(store);
                    }
                }
            }
            while (store.GetDepth() >= depth);
        }

        /// <summary>
        /// Writes `closed` as a named value, then the points inside a header/end pair, producing
        /// the nested-block layout that `LoadFromRecord` walks.
        /// </summary>
        protected override void ReadExtra(TaggedBinaryStore store)
        {
            store.WriteNamedValue(StringDecoder.DecryptString3(871139924), closed);
            store.WriteHeader(StringDecoder.DecryptString(428062921));
            foreach (Point3D point in Points)
                store.WritePoint3D(point);
            store.WriteEnd();
        }

        /// <summary>
        /// A null name is ignored. Two names are recognized: one reads `closed` and one appends
        /// points to `Points`. All other names are ignored.
        /// </summary>
        protected override void ReadCustomProperty(BinaryReader reader, string name, Document2 document)
        {
            if (name == null) return;
            if (name == StringDecoder.DecodeString(1390533526))
            {
                closed = reader.ReadBoolean();
                return;
            }
            if (name == StringDecoder.DecodeString2(417595669))
                PointListExtensions.ReadPoints(Points, reader);
        }

        /// <summary>
        /// The point-list name is written with the same decoding call that `ReadCustomProperty`
        /// compares against, followed by the points.
        /// </summary>
        protected override void WriteExtra(BinaryWriter writer)
        {
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString(428062886), closed);
            writer.Write(StringDecoder.DecodeString2(417595669));
            PointListExtensions.WritePoints(Points, writer);
        }

        /// <summary>
        /// Uses `GetSegments`, so the closing edge counts. A point hits when it lies within
        /// `DefaultRotation` of an edge endpoint, or when |AB − (AP+PB)| is below it. For example,
        /// A(0,0), B(4,0), P(2,0.1) gives AP+PB≈4.005, a difference of about 0.005.
        /// </summary>
        public override bool HitTest(Point3D point)
        {
            foreach (Polyline3D segment in GetSegments())
            {
                for (int i = 0; i < segment.Count - 1; i++)
                {
                    if (Point3DExtensions.Distance3D(segment[i], point) < DefaultRotation) return true;
                    if (Point3DExtensions.Distance3D(segment[i + 1], point) < DefaultRotation) return true;
                    if (Math.Abs(Point3DExtensions.Distance3D(segment[i], segment[i + 1]) - (Point3DExtensions.Distance3D(point, segment[i]) + Point3DExtensions.Distance3D(point, segment[i + 1]))) < DefaultRotation) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each candidate is an intersection of infinite lines (or of a line and a circle). It is
        /// kept only if both this shape's and the other's `HitTest` accept it, which drops
        /// crossings beyond either segment. Lines use the other shape's first two points.
        /// </summary>
        public override List<Point3D> GetIntersectionPoints(PathNode other)
        {
            List<Point3D> result = new List<Point3D>();
            if (other.GetAnchor() == ShapeKind.Line)
            {
                SlopeLine otherLine = new SlopeLine(other.GetPointSet()[0], other.GetPointSet()[1]);
                for (int i = 0; i < Points.Count - 1; i++)
                {
                    SlopeLine line = new SlopeLine(Points[i], Points[i + 1]);
                    Point3D cross = otherLine.IntersectWith(line);
                    if (HitTest(cross) && other.HitTest(cross)) result.Add(cross);
                }
                if (closed && Points.First() != Points.Last())
                {
                    SlopeLine line = new SlopeLine(Points.Last(), Points.First());
                    Point3D cross = otherLine.IntersectWith(line);
                    if (HitTest(cross) && other.HitTest(cross)) result.Add(cross);
                }
            }
            else if (other.GetAnchor() == ShapeKind.Circle || other.GetAnchor() == ShapeKind.Arc)
            {
                Point3D center;
                double radius;
                if (other.GetAnchor() == ShapeKind.Circle)
                {
                    center = ((BallNode)other).GetCenter();
                    radius = ((BallNode)other).GetRadius();
                }
                else
                {
                    // For arcs, `Rotation()` supplies the radius. The closing edge is not tested
                    // in this branch.
                    center = ((ArcNode)other).Center();
                    radius = ((ArcNode)other).Rotation();
                }
                for (int i = 0; i < Points.Count - 1; i++)
                {
                    SlopeLine line = new SlopeLine(Points[i], Points[i + 1]);
                    foreach (Point3D cross in line.IntersectCircle(center, radius))
                    {
                        if (HitTest(cross) && other.HitTest(cross)) result.Add(cross);
                    }
                }
            }
            else
            {
                foreach (Polyline3D segment in other.GetSegments())
                {
                    for (int j = 0; j < segment.Count - 1; j++)
                    {
                        // A cheap XY bounding-box overlap test between the two segments comes
                        // before the line intersection.
                        Rect otherRect = new Rect(Point3DExtensions.ToPoint(segment[j]), Point3DExtensions.ToPoint(segment[j + 1]));
                        SlopeLine otherLine = new SlopeLine(segment[j], segment[j + 1]);
                        for (int i = 0; i < Points.Count - 1; i++)
                        {
                            Rect rect = new Rect(Point3DExtensions.ToPoint(Points[i]), Point3DExtensions.ToPoint(Points[i + 1]));
                            if (otherRect.Contains(rect) || rect.Contains(otherRect) || otherRect.IntersectsWith(rect))
                            {
                                SlopeLine line = new SlopeLine(Points[i], Points[i + 1]);
                                Point3D cross = otherLine.IntersectWith(line);
                                if (HitTest(cross) && other.HitTest(cross)) result.Add(cross);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// `index` 0 works on the first edge and any positive `index` on the last edge. Points and
        /// text defer to the base class. Results are not filtered by `HitTest`, so snap points may
        /// lie beyond both segments. The last edge needs more than 2 points, so with exactly 2 a
        /// positive `index` yields nothing.
        /// </summary>
        public override List<Point3D> GetSnapPoints(PathNode other, int index)
        {
            if (other.GetAnchor() == ShapeKind.Point || other.GetAnchor() == ShapeKind.Text)
                return base.GetSnapPoints(other, index);

            List<Point3D> result = new List<Point3D>();
            if (other.GetAnchor() == ShapeKind.Line)
            {
                if (Points.Count > 1 && index == 0)
                {
                    SlopeLine firstLine = new SlopeLine(Points[0], Points[1]);
                    SlopeLine otherLine = new SlopeLine(other.GetPointSet()[0], other.GetPointSet()[1]);
                    result.Add(firstLine.IntersectWith(otherLine));
                }
                if (Points.Count > 2 && index > 0)
                {
                    SlopeLine lastLine = new SlopeLine(Points[Points.Count - 2], Points[Points.Count - 1]);
                    SlopeLine otherLine = new SlopeLine(other.GetPointSet()[0], other.GetPointSet()[1]);
                    result.Add(lastLine.IntersectWith(otherLine));
                }
            }
            else if (other.GetAnchor() == ShapeKind.Circle || other.GetAnchor() == ShapeKind.Arc)
            {
                Point3D center;
                double radius;
                if (other.GetAnchor() == ShapeKind.Circle)
                {
                    center = ((BallNode)other).GetCenter();
                    radius = ((BallNode)other).GetRadius();
                }
                else
                {
                    center = ((ArcNode)other).Center();
                    radius = ((ArcNode)other).Rotation();
                }
                if (Points.Count > 1 && index == 0)
                {
                    SlopeLine firstLine = new SlopeLine(Points[0], Points[1]);
                    result.AddRange(firstLine.IntersectCircle(center, radius));
                }
                if (Points.Count > 2 && index > 0)
                {
                    SlopeLine lastLine = new SlopeLine(Points[Points.Count - 2], Points[Points.Count - 1]);
                    result.AddRange(lastLine.IntersectCircle(center, radius));
                }
            }
            else
            {
                if (Points.Count > 1 && index == 0)
                {
                    SlopeLine firstLine = new SlopeLine(Points[0], Points[1]);
                    foreach (Polyline3D segment in other.GetSegments())
                    {
                        for (int i = 0; i < segment.Count - 1; i++)
                        {
                            SlopeLine otherLine = new SlopeLine(segment[i], segment[i + 1]);
                            result.Add(firstLine.IntersectWith(otherLine));
                        }
                    }
                }
                if (Points.Count > 2 && index > 0)
                {
                    SlopeLine lastLine = new SlopeLine(Points[Points.Count - 2], Points[Points.Count - 1]);
                    foreach (Polyline3D segment in other.GetSegments())
                    {
                        for (int i = 0; i < segment.Count - 1; i++)
                        {
                            SlopeLine otherLine = new SlopeLine(segment[i], segment[i + 1]);
                            result.Add(lastLine.IntersectWith(otherLine));
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Splits the path at a point into two pieces. When the point is not on the path, the base
        /// result is returned. At least two points are needed for the end-edge projections.
        /// `RebuildMarkers` replaces the markers first, so `edge` indexes the per-point marker
        /// list, and values below 0 mean no marker.
        /// </summary>
        public override List<PathNode> FindNeighbors(Point3D point, bool split = true)
        {
            if (!ContainsPoint(point)) return base.FindNeighbors(point, true);

            double minDistance = double.MaxValue;
            Point3D splitPoint = Points.First();
            Point3D firstProjection = new SlopeLine(Points[0], Points[1]).ProjectPoint(point);
            Point3D lastProjection = new SlopeLine(Points[Points.Count - 2], Points[Points.Count - 1]).ProjectPoint(point);
            RebuildMarkers();
            int edge = FindNearestEdge(point);
            // When `edge` is at either end of the marker list, the split is refused if the point
            // projects within `DefaultRotation` of the first point on the first edge's line, or of
            // the last point on the last edge's line.
            if (edge <= 0 || edge >= Children.Count - 2)
            {
                if (!(Point3DExtensions.Distance3D(firstProjection, Points.First()) > DefaultRotation)) return base.FindNeighbors(point, true);
                if (!(Point3DExtensions.Distance3D(lastProjection, Points.Last()) > DefaultRotation)) return base.FindNeighbors(point, true);
            }

            int splitIndex = 0;
            // Splitting at an interior marker: tag 2 gives `splitIndex` 1, so the first piece ends
            // P0,P1,P2 and the second starts at P2. The point is shared and not duplicated.
            if (split && edge > -1 && (int)Children[edge].GetTag() > 0 && (int)Children[edge].GetTag() < Points.Count - 1)
            {
                splitPoint = Children[edge].GetPosition();
                splitIndex = (int)Children[edge].GetTag() - 1;
            }
            else
            {
                // For each edge, the measure is the smaller endpoint distance, or the
                // perpendicular distance when the projection falls inside the edge. The best
                // edge's projection becomes the split point, even when an endpoint was nearer.
                for (int i = 0; i < Points.Count - 1; i++)
                {
                    Point3D projection = new SlopeLine(Points[i], Points[i + 1]).ProjectPoint(point);
                    double distance = Point3DExtensions.Distance3D(point, projection);
                    double nearest = double.MaxValue;
                    if (CurveGeometry.ArePointsInOrder(Points[i], Points[i + 1], projection))
                        nearest = Math.Min(nearest, distance);
                    nearest = Math.Min(Point3DExtensions.Distance3D(point, Points[i]), nearest);
                    nearest = Math.Min(Point3DExtensions.Distance3D(point, Points[i + 1]), nearest);
                    if (nearest < minDistance)
                    {
                        minDistance = nearest;
                        splitPoint = projection;
                        splitIndex = i;
                    }
                }
            }

            // With 4 points and a split at projection P on edge 1–2, the pieces become P0,P1,P and
            // P,P2,P3. P is skipped on either side where it equals the adjoining point. `closed`
            // is not carried over.
            PathNode first = new PathShape("Контур", Style, true);
            PathNode second = new PathShape(StringDecoder.DecryptString3(871140242), Style, true);
            for (int i = 0; i < splitIndex + 1; i++)
                first.AddPoint2(Points[i]);
            if (Points[splitIndex] != splitPoint) first.AddPoint2(splitPoint);
            if (Points[splitIndex + 1] != splitPoint) second.AddPoint2(splitPoint);
            for (int i = splitIndex + 1; i < Points.Count; i++)
                second.AddPoint2(Points[i]);

            // Two-point pieces are replaced by `SweepShape`s holding the same points.
            if (first.GetPointSet().Count == 2)
            {
                SweepShape line = new SweepShape(StringDecoder.DecryptString(428062858), Style, true);
                line.GetPointSet().AddRange(first.GetPointSet());
                first = line;
            }
            if (second.GetPointSet().Count == 2)
            {
                SweepShape line = new SweepShape(StringDecoder.DecodeString2(417595552), Style, true);
                line.GetPointSet().AddRange(second.GetPointSet());
                second = line;
            }
            // The pieces are finished and linked to each other. A piece with one point or fewer is
            // left out of the result.
            first.Finish();
            second.Finish();
            first.SetPendingParent(second);
            second.SetParent(first);

            List<PathNode> result = new List<PathNode>();
            if (first.GetPointSet().Count > 1) result.Add(first);
            if (second.GetPointSet().Count > 1) result.Add(second);
            return result;
        }

        /// <summary>
        /// Breaks the shape into one two-point `SweepShape` per segment from `GetSegments`, so a
        /// closed triangle with distinct ends gives 3 pieces. If any were made, this shape is
        /// detached from its canvas and each piece is attached to that canvas and finished.
        /// </summary>
        public override List<PathNode> AsList()
        {
            List<PathNode> result = new List<PathNode>();
            List<Polyline3D> segments = GetSegments();
            foreach (Polyline3D segment in segments)
            {
                for (int i = 0; i < segment.Count - 1; i++)
                {
                    SweepShape line = new SweepShape("Контур", Style, true);
                    line.AddPoint2(segment[i]);
                    line.AddPoint2(segment[i + 1]);
                    result.Add(line);
                }
            }
            if (result.Count > 0)
            {
                Layer3 canvas = GetHostCanvas();
                if (canvas != null) canvas.Detach(this);
                foreach (PathNode node in result)
                {
                    node.ApplyHostCanvas(canvas);
                    node.Finish();
                }
            }
            return result;
        }

        /// <summary>
        /// Skips shapes whose bounds lie wholly outside `clip`. The pen colour comes from
        /// `FillColor`'s channels, and `width` is the pen width. Only X and Y reach the PDF. A
        /// segment whose converted first and last points coincide, as closed segments from
        /// `GetSegments` do, is drawn as a polygon; others are drawn as open lines.
        /// </summary>
        protected override void OnDraw(XGraphics gfx, double width, GraphicsUnit unit, double scale, Rect clip)
        {
            if (!clip.Contains(Bounds) && !clip.IntersectsWith(Bounds)) return;
            XPen pen = new XPen(MarkupNode.CreateColor(VectorExtensions.GetAlpha(ref FillColor, 866, 883), ColorBrushList.GetColorChannel(ref FillColor, 1016, 952), SurfaceModel.GetGreen(ref FillColor, 568, 569), ColorBrushList.GetColorChannel(ref FillColor, 160, 225), 953, 926), width);
            List<Polyline3D> segments = GetSegments();
            if (segments.Count <= 0) return;
            foreach (Polyline3D segment in segments)
            {
                XPoint[] points = new XPoint[segment.Count];
                int n = 0;
                foreach (Point3D point in segment)
                    points[n++] = ToPdfPointFromXY(point.X, point.Y, unit, scale);
                if (points[0] == points[points.Length - 1])
                    gfx.DrawPolygon(pen, points);
                else
                    gfx.DrawLines(pen, points);
            }
        }
    }
}
