/*
 * Draws a polyline duct with a leader line and arrowhead at each end, held in GPU buffers for the
 * screen and redrawn as vectors with PdfSharp for PDF output. RefreshGeometry uploads the points,
 * sums the segment lengths into Opacity and, unless turned off, places the leaders with
 * PlaceLeaders. UpdateLayout then rebuilds the leader buffer and the stroke outlines, which depend
 * on zoom. Child markers let the user drag the two leader tails, each vertex and each segment
 * midpoint, and OnPointChanged keeps the leaders and midpoint markers in step. Leader points are
 * saved, read and mirrored along with the vertices, and reading or copying them turns off
 * automatic placement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORVITRO;
using PdfSharp.Drawing;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Child markers follow a fixed order that OnPointChanged and GetPoints depend on. Index 0 is
    /// the start tail and index 1 the end tail. Next comes one marker per vertex, tagged with its
    /// point index, then one marker per segment midpoint, tagged -1.
    /// </summary>
    public class DuctSegment : PathNode
    {
        /// <summary>
        /// curveBuffer holds the stroke outlines from BuildCurves and is reallocated on every
        /// rebuild. markerBuffer holds the two leader lines followed by the two arrowhead
        /// triangles; it is allocated when empty and otherwise refilled in place.
        /// </summary>
        private BufferSlice curveBuffer, markerBuffer;
        /// <summary>
        /// Short path pieces around both ends and every inner vertex, rebuilt by BuildCurves and
        /// drawn both on screen and in OnDraw.
        /// </summary>
        private List<Polygon2> curves;
        /// <summary>
        /// Each leader runs from its tail, the draggable end beside the duct, to its tip, which
        /// lies on the first or last segment.
        /// </summary>
        private Point3D startTail, startTip;
        private Point3D endTail, endTip;
        /// <summary>
        /// Arrowhead triangles in the coordinates returned by ToXPoint, kept for PDF drawing;
        /// BuildMarkers clears and refills the list, so after a rebuild it holds the two current
        /// arrowheads.
        /// </summary>
        private List<PdfSharp.Drawing.XPoint[]> arrowPolygons;
        /// <summary>
        /// When true, RefreshGeometry recomputes the leaders from the first and last segments;
        /// copying or reading saved leaders clears it so their placement is kept.
        /// </summary>
        private bool autoPlaceLeaders;
        /// <summary>
        /// Set by the first delta of a tail drag and cleared in OnUnloaded; while it is set, deltas
        /// keep adding to dragPosition instead of restarting from the tail.
        /// </summary>
        private bool dragging;
        /// <summary>
        /// Running pointer position during a tail drag. It is compared with the tail and with the
        /// tail's mirror image to decide which side of the duct the leader belongs on.
        /// </summary>
        private Point3D dragPosition;
        /// <summary>
        /// Shared by all instances: the leader length, and the distance along the end segment used
        /// to place the leader tip.
        /// </summary>
        public static double offsetDistance;

        static DuctSegment()
        {
            // With UnitScale 1 this is 10, so PlaceLeaders puts the tip 5 along the end segment
            // and the tail 10 away from the tip at right angles.
            offsetDistance = 10 * CurveGeometry.UnitScale;
        }

        public DuctSegment(string name, BufferManager style, bool attach = true)
            :
            base(name, style, attach)
        {
            Index = style.Device2().LineStripCode();
            Anchor = ShapeKind.Duct;
            // When the given name equals one particular encoded value, a generated name is built
            // from a localized label, another encoded string and the count returned by
            // CadObject.IncrementLiveCount.
            if (Name == StringDecoder.DecryptString4(1188681552))
                Name = ShapeBody.JoinThree(DocumentManager.Catalog.Localize(StringDecoder.DecodeString3(1596659281)), StringDecoder.DecodeString3(1596659207), CadObject.IncrementLiveCount().ToString(), 918, 1006);
            CanHitTest = false;
            curves = new List<Polygon2>();
            arrowPolygons = new List<XPoint[]>();
            autoPlaceLeaders = true;
        }

        /// <summary>
        /// Builds the instance used for copying. The leader points and drag position are copied
        /// field by field, and IsDirty makes the copy rebuild its mesh on its next layout.
        /// </summary>
        protected override object CreateInstance(bool attach = true)
        {
            DuctSegment copy = new DuctSegment(StringDecoder.DecodeText(1401822842), this.Style, attach);
            // Clears the flag on the copy, so its copied leaders are kept when its geometry is
            // refreshed.
            copy.autoPlaceLeaders = false;
            copy.startTail = Point3DExtensions.Copy(startTail);
            copy.startTip = Point3DExtensions.Copy(startTip);
            copy.endTail = Point3DExtensions.Copy(this.endTail);
            copy.endTip = Point3DExtensions.Copy(this.endTip);
            copy.dragPosition = Point3DExtensions.Copy(this.dragPosition);
            // The arrowhead arrays are added as the same array objects; BuildMarkers replaces them
            // on the copy at its next layout.
            copy.arrowPolygons.AddRange(arrowPolygons);
            copy.IsDirty = true;
            return copy;
        }

        /// <summary>
        /// Takes leader data only from another DuctSegment and ignores any other source type. Like
        /// CreateInstance, it stops automatic leader placement so the copied leaders survive the
        /// next refresh.
        /// </summary>
        protected override void OnCopied(PathNode source)
        {
            if (source is DuctSegment)
            {
                DuctSegment other = (DuctSegment)source;
                autoPlaceLeaders = false;
                startTail = Point3DExtensions.Copy(other.startTail);
                startTip = Point3DExtensions.Copy(other.startTip);
                this.endTail = Point3DExtensions.Copy(other.endTail);
                this.endTip = Point3DExtensions.Copy(other.endTip);
                this.dragPosition = Point3DExtensions.Copy(other.dragPosition);
                arrowPolygons.AddRange(other.arrowPolygons);
                IsDirty = true;
            }
        }

        /// <summary>
        /// Releases both extra buffers before the base class cleans up its own resources.
        /// </summary>
        public override void Dispose()
        {
            Style.ReleaseMesh(curveBuffer); Style.ReleaseMesh(markerBuffer);
            base.Dispose();
        }

        public override BufferManager GetStyle()
        {
            return base.GetStyle();
        }

        /// <summary>
        /// Buffers belong to the current style, so they are released through it before the switch.
        /// Clearing the handles makes BuildMarkers allocate a new marker buffer, and IsDirty makes
        /// UpdateLayout rebuild the main mesh under the new style.
        /// </summary>
        public override void SetStyle(BufferManager style)
        {
            Style.ReleaseMesh(curveBuffer); Style.ReleaseMesh(markerBuffer);
            curveBuffer = markerBuffer = default(BufferSlice);
            IsDirty = true;
            base.SetStyle(style);
            UpdateLayout();
        }

        protected override PathNode CreateEmpty()
        {
            return new DuctSegment(StringDecoder.DecodeString2(417595552), Style);
        }

        /// <summary>
        /// A duct needs at least two points, because PlaceLeaders and BuildCurves read the first
        /// two and the last two. With one point or none it returns false without finishing.
        /// </summary>
        public override bool Finish()
        {
            if (Points.Count <= 1) return false;
            base.Finish();
            RefreshGeometry();
            return true;
        }

        /// <summary>
        /// Invalidate defers to the base and always reports success. No indexed properties are
        /// exposed: GetCount returns zero, GetValue returns null, and GetLabel returns one fixed
        /// string for any id.
        /// </summary>
        public override bool Invalidate(int id, object value)
        {
            base.Invalidate(id, value);
            return true;
        }

        public override object GetValue(int id)
        {
            return null;
        }

        public override string GetLabel(int id)
        {
            return StringDecoder.DecryptString4(1188681552);
        }

        public override int GetCount()
        {
            return 0;
        }

        /// <summary>
        /// Returns a single polyline holding a deep copy of the points, so callers cannot change
        /// the duct's own list through it.
        /// </summary>
        public override List<Polyline3D> GetSegments()
        {
            List<Polyline3D> segments = new List<Polyline3D>();
            segments.Add(Points.DeepCopy());
            return segments;
        }

        /// <summary>
        /// Returns one group with a straight piece for each pair of neighbouring points. Three
        /// points give two pieces; a single point gives an empty group.
        /// </summary>
        public override List<List<CurveSegment>> GetSegmentGroups()
        {
            List<List<CurveSegment>> groups = new List<List<CurveSegment>>();
            List<CurveSegment> group = new List<CurveSegment>();
            groups.Add(group);
            for (int i = 0; i < Points.Count - 1; i++)
                group.Add(new CurveSegment(Point3DExtensions.ToPoint(Points[i]), Point3DExtensions.ToPoint(Points[i + 1])));

            return groups;
        }

        /// <summary>
        /// Allocates a new main mesh sized to the point count and fills it, then sums the segment
        /// lengths into Opacity. For points (0,0), (3,4), (3,10) that sum is 5 + 6 = 11. Leaders
        /// are placed before the base refresh so they follow the new points.
        /// </summary>
        protected override void RefreshGeometry()
        {
            Key = Style.AllocateMesh(Points.Count, Style.Device2().BufferUsageCode(), false);
            Style.UploadData<ColoredVertex>(Key, this.BuildVertices());
            Opacity = 0;
            for (int i = 0; i < Points.Count - 1; i++)
                Opacity += Point3DExtensions.Distance3D(Points[i], Points[i + 1]);
            if (autoPlaceLeaders)
                PlaceLeaders();
            base.RefreshGeometry();
        }

        /// <summary>
        /// Does nothing of its own until Initialized. A dirty duct gets a new main mesh; otherwise
        /// the vertices are written into the existing mesh, and if that upload throws, the mesh is
        /// released and rebuilt. The length sum, leader buffer and stroke outlines are then
        /// recomputed, and Scale records the zoom they were built for, which Render and OnReset
        /// compare against.
        /// </summary>
        protected override void UpdateLayout()
        {
            if (Initialized)
            {
                if (IsDirty)
                {
                    Style.ReleaseMesh(Key);
                    this.RefreshGeometry();
                }
                else
                {
                    try
                    {
                        Style.UploadIndexData<ColoredVertex>(Key, this.BuildVertices());
                    }
                    catch
                    {
                        Style.ReleaseMesh(Key);
                        this.RefreshGeometry();
                    }
                }
                Opacity = 0;
                for (int i = 0; i < Points.Count - 1; i++)
                    Opacity += Point3DExtensions.Distance3D(Points[i], Points[i + 1]);
                this.BuildMarkers();
                this.BuildCurves();
                Scale = Style.Device2().CurrentCamera().GetZoomFactor();
            }
            base.UpdateLayout();
        }

        /// <summary>
        /// Recomputes the bounds and clears IsDirty as a side effect, so every upload path also
        /// refreshes Bounds; each point becomes one vertex in ActiveColor.
        /// </summary>
        ColoredVertex[] BuildVertices()
        {
            this.ComputeBounds2();
            IsDirty = false;
            int count = Points.Count;
            ColoredVertex[] vertices = new ColoredVertex[count];
            for (int i = 0; i < Points.Count; i++)
                vertices[i] = new ColoredVertex(Points[i], ActiveColor);
            return vertices;
        }

        /// <summary>
        /// Render relies on a fixed vertex order: 0-1 are the start leader line, 2-3 the end leader
        /// line, 4-6 the start arrowhead and 7-9 the end arrowhead. Each arrowhead is passed the
        /// tip first and the tail second, so it points toward the duct.
        /// </summary>
        void BuildMarkers()
        {
            arrowPolygons.Clear();
            List<ColoredVertex> vertices = new List<ColoredVertex>();
            vertices.AddRange(this.CreateLineVertices(startTail, startTip));
            vertices.AddRange(this.CreateLineVertices(endTail, endTip));
            vertices.AddRange(this.CreateArrowhead(startTip, startTail));
            vertices.AddRange(this.CreateArrowhead(endTip, endTail));
            ColoredVertex[] data = vertices.ToArray();
            // The first build allocates the buffer at ten vertices; later builds write in place,
            // since the vertex count stays the same.
            if (markerBuffer.IsEmpty)
            {
                markerBuffer = Style.AllocateMesh(data.Length, Style.Device2().BufferUsageCode(), false);
                Style.UploadData<ColoredVertex>(markerBuffer, data);
            }
            else
                Style.UploadIndexData<ColoredVertex>(markerBuffer, data);
        }

        /// <summary>
        /// Needs at least two points. For the start, it finds the point offsetDistance along the
        /// first segment; the tip is halfway there, and the tail lies offsetDistance from the tip
        /// at 90 degrees to the segment bearing. The end uses the bearing from its offset toward
        /// the last point. Both bearings then run in the duct's forward direction, so both tails
        /// land on the same side.
        /// </summary>
        void PlaceLeaders()
        {
            Point3D point = Points.First();
            Point3D offset = Point3DExtensions.OffsetTowards(point, Points[1], offsetDistance);
            startTip = Point3DExtensions.Midpoint(point, offset);
            startTail = Point3DExtensions.OffsetByPolar(startTip, Point3DExtensions.Bearing(point, offset) + 90, offsetDistance);
            point = Points[Points.Count - 1];
            offset = Point3DExtensions.OffsetTowards(point, Points[Points.Count - 2], offsetDistance);
            this.endTip = Point3DExtensions.Midpoint(point, offset);
            this.endTail = Point3DExtensions.OffsetByPolar(this.endTip, Point3DExtensions.Bearing(offset, point) + 90, offsetDistance);
        }

        /// <summary>
        /// Returns two vertices in ActiveColor, forming one line-list segment.
        /// </summary>
        protected virtual ColoredVertex[] CreateLineVertices(Point3D from, Point3D to)
        {
            ColoredVertex[] vertices = new ColoredVertex[2];
            vertices[0] = new ColoredVertex(from, ActiveColor);
            vertices[1] = new ColoredVertex(to, ActiveColor);
            return vertices;
        }

        /// <summary>
        /// Builds two arrowheads that share the tip and have a base 3 units back toward the tail.
        /// One is a PDF polygon with half-width UnitScale, stored in arrowPolygons; the other is a
        /// screen triangle with half-width 1.5 UnitScale, which is returned. With UnitScale 1, a
        /// tip at (0,0) and a tail at (10,0) give a base at (3,0), with corners 1 or 1.5 to either
        /// side.
        /// </summary>
        private ColoredVertex[] CreateArrowhead(Point3D tip, Point3D tail)
        {
            const double arrowLength = 3;
            double bearing = Point3DExtensions.Bearing(tip, tail);
            Point3D basePoint = Point3DExtensions.OffsetTowards(tip, tail, arrowLength * CurveGeometry.UnitScale);
            arrowPolygons.Add(new PdfSharp.Drawing.
                XPoint[]{this.ToXPoint(tip),
                this.ToXPoint(Point3DExtensions.OffsetByPolar(basePoint, bearing + 90, CurveGeometry.UnitScale)),
                this.ToXPoint(Point3DExtensions.OffsetByPolar(basePoint, bearing - 90, CurveGeometry.UnitScale)),
                });
            return new ColoredVertex[]{new ColoredVertex(tip, ActiveColor) , 
                new ColoredVertex(Point3DExtensions.OffsetByPolar(basePoint, bearing + 90, 1.5* CurveGeometry.UnitScale), ActiveColor),
                new ColoredVertex(Point3DExtensions.OffsetByPolar(basePoint, bearing - 90, 1.5* CurveGeometry.UnitScale), ActiveColor),
                };
        }

        /// <summary>
        /// Builds the list of pieces, then turns each piece into a stroke outline of width 2.0
        /// scaled by the camera's pixel size, so the outlines must be rebuilt whenever the zoom
        /// changes.
        /// </summary>
        void BuildCurves()
        {
            curves.Clear();
            if (Points.Count > 1)
            {
                Polygon2 curve = new Polygon2();
                curves.Add(curve);
                // Each end gets one piece running 10 units along its segment. Each inner vertex
                // gets a polygon holding a piece from 2.5 units before the vertex to the vertex
                // and another from the vertex to 2.5 units after it. A three-point duct therefore
                // yields three polygons.
                curve.Add(new ArcSegment(Points[0], Point3DExtensions.OffsetTowards(Points[0], Points[1], 10 * CurveGeometry.UnitScale), null));
                curve = new Polygon2();
                curves.Add(curve);
                curve.Add(new ArcSegment(Points.Last(), Point3DExtensions.OffsetTowards(Points.Last(), Points[Points.Count - 2], 10 * CurveGeometry.UnitScale), null));
                for (int i = 1; i < Points.Count - 1; i++)
                {
                    curve = new Polygon2();
                    curves.Add(curve);
                    curve.Add(new ArcSegment(Point3DExtensions.OffsetTowards(Points[i], Points[i - 1], 2.5 * CurveGeometry.UnitScale),
                        Points[i], null));
                    curve.Add(new ArcSegment(Points[i],
                        Point3DExtensions.OffsetTowards(Points[i], Points[i + 1], 2.5 * CurveGeometry.UnitScale), null));
                }
            }
            ColoredVertex[] data;
            StrokeGeometry stroke = new StrokeGeometry();
            stroke.SetScale(Style.Device2().CurrentCamera().GetPixelSize());
            stroke.SetFlipped(true);
            List<ColoredVertex> vertices = new List<ColoredVertex>();
            foreach (Polygon2 item in curves)
            {
                List<Point3D> outline = stroke.CreateStrokeOutline(item, 2.0);
                vertices.AddRange(this.CreateControlPoints(outline));
            }
            data = vertices.ToArray();
            // Unlike the marker buffer, this one is released and reallocated every time, because
            // the outline vertex count can change with the points and with the zoom.
            Style.ReleaseMesh(curveBuffer);
            curveBuffer = Style.AllocateMesh(data.Length, Style.Device2().BufferUsageCode(), false);
            Style.UploadData<ColoredVertex>(curveBuffer, data);
        }

        /// <summary>
        /// On first use it builds the markers in the order the class relies on, with the two tails
        /// ahead of any vertex marker. Later calls only refresh the existing markers, and only when
        /// the zoom differs from the Scale saved at the last layout.
        /// </summary>
        protected override void OnReset()
        {
            if (Children.Count == 0)
            {
                Children.Add(new ShapeMarker(startTail, Style));
                Children.Add(new ShapeMarker(endTail, Style));
                ShapeMarker marker = null;
                for (int i = 0; i < Points.Count; i++)
                {
                    marker = new ShapeMarker(Points[i], Style);
                    marker.SetTag(i);
                    Children.Add(marker);
                }
                for (int i = 0; i < Points.Count - 1; i++)
                {
                    marker = new ShapeMarker(Point3DExtensions.Midpoint(Points[i], Points[i + 1]), Style);
                    marker.SetTag(-1);
                    Children.Add(marker);
                }
                return;
            }
            if (Scale == Style.Device2().CurrentCamera().GetZoomFactor()) return;
            Scale = Style.Device2().CurrentCamera().GetZoomFactor();
            foreach (ShapeMarker marker in Children) marker.Refresh();
        }

        /// <summary>
        /// Bounds cover the vertices and both tails but not the tips. If the SortKeyComparer call
        /// returns zero, or the height is zero, the box grows by one pixel size on each side so
        /// that a flat box still has area. ClipBounds is emptied before the base bounds update.
        /// </summary>
        protected override void ComputeBounds2()
        {
            List<Point3D> points = new List<Point3D>(Points);
            points.Add(startTail);
            points.Add(endTail);
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (Point3D point in points)
            {
                if (point.X < minX) minX = point.X;
                if (point.X > maxX) maxX = point.X;
                if (point.Y < minY) minY = point.Y;
                if (point.Y > maxY) maxY = point.Y;
            }
            Bounds = new Rect(minX, minY, maxX - minX, maxY - minY);
            if (SortKeyComparer.GetRectEdge(ref Bounds, 33, 55) == 0 || Bounds.Height == 0)
                Bounds.Inflate(Style.Device2().CurrentCamera().GetPixelSize(), Style.Device2().CurrentCamera().GetPixelSize());
            ClipBounds = Rect.Empty;
            UpdateBounds();
        }

        /// <summary>
        /// If the zoom has moved since the last layout, the layout is rebuilt first so the outlines
        /// match the current pixel size. The marker draws follow the BuildMarkers layout: lines
        /// start at vertex 0 and triangles at vertex 4.
        /// </summary>
        public override void Render()
        {
            base.Render();
            if (Scale != Style.Device2().CurrentCamera().GetZoomFactor())
                UpdateLayout();
            Style.SetIndexData(curveBuffer, Style.Device2().TriangleListCode());
            Style.SetVertexRange(markerBuffer, Style.Device2().LineListCode(), 0, 2);
            Style.SetVertexRange(markerBuffer, Style.Device2().TriangleListCode(), 4, 2);
        }

        /// <summary>
        /// A point hits when it is within DefaultScale of a tail or a vertex. Along a leader or
        /// segment, the test uses the triangle inequality: the sum of the distances to both ends
        /// equals the length only on the segment and grows away from it. That difference, passed
        /// through ArcSegment.ApplyTrig, must be under a tenth of DefaultScale. An empty point list
        /// never hits.
        /// </summary>
        public override bool ContainsPoint(Point3D point)
        {
            if (Points.Count > 0)
            {
                if (Point3DExtensions.Distance3D(startTail, point) < PathNode.DefaultScale) return true;
                if (Point3DExtensions.Distance3D(endTail, point) < PathNode.DefaultScale) return true;
                if (ArcSegment.ApplyTrig(Point3DExtensions.Distance3D(startTail, startTip) - (Point3DExtensions.Distance3D(point, startTail) + Point3DExtensions.Distance3D(point, startTip)), 762, 686) < PathNode.DefaultScale / 10) return true;
                if (ArcSegment.ApplyTrig(Point3DExtensions.Distance3D(endTail, endTip) - (Point3DExtensions.Distance3D(point, endTail) + Point3DExtensions.Distance3D(point, endTip)), 76, 24) < PathNode.DefaultScale / 10) return true;
                Point3D previous = Points.First();
                if (Point3DExtensions.Distance3D(previous, point) < PathNode.DefaultScale) return true;
                for (int i = 1; i < Points.Count; i++)
                {
                    Point3D current = Points[i];
                    if (Point3DExtensions.Distance3D(current, point) < PathNode.DefaultScale) return true;
                    if (ArcSegment.ApplyTrig(Point3DExtensions.Distance3D(previous, current) - (Point3DExtensions.Distance3D(point, previous) + Point3DExtensions.Distance3D(point, current)), 893, 809) < PathNode.DefaultScale / 10)
                        return true;
                    previous = current;
                }
            }
            return false;
        }

        public override void OnUnloaded()
        {
            dragging = false;
            base.OnUnloaded();
        }

        /// <summary>
        /// Indices follow the marker order. A dragged tail does not move freely: the running drag
        /// position is compared with the tail and with its mirror across the end segment's line.
        /// When the mirror is nearer, both tails flip sides together.
        /// </summary>
        public override void OnPointChanged(int index, Point3D delta)
        {
            if (index == 0)
            {
                if (!dragging)
                {
                    dragging = true;
                    this.dragPosition = Point3DExtensions.Copy(startTail);
                }
                this.dragPosition.X += delta.X;
                this.dragPosition.Y += delta.Y;
                Point3D mirrored = new SlopeLine(Points[0], Points[1]).ReflectPoint(startTail);
                if (Point3DExtensions.Distance3D(this.dragPosition, mirrored) < Point3DExtensions.Distance3D(this.dragPosition, startTail))
                {
                    startTail = mirrored;
                    Children[0].SetPosition(mirrored);
                    endTail = new SlopeLine(Points[Points.Count - 1], Points[Points.Count - 2]).ReflectPoint(endTail);
                    Children[1].SetPosition(endTail);
                }
            }
            else if (index == 1)
            {
                if (!dragging)
                {
                    dragging = true;
                    dragPosition = Point3DExtensions.Copy(endTail);
                }
                dragPosition.X += delta.X;
                dragPosition.Y += delta.Y;
                Point3D mirrored = new SlopeLine(Points[Points.Count - 1], Points[Points.Count - 2]).ReflectPoint(endTail);
                if (Point3DExtensions.Distance3D(dragPosition, mirrored) < Point3DExtensions.Distance3D(dragPosition, endTail))
                {
                    endTail = mirrored;
                    Children[1].SetPosition(mirrored);
                    startTail = new SlopeLine(Points[0], Points[1]).ReflectPoint(startTail);
                    Children[0].SetPosition(startTail);
                }
            }
            else
            {
                // Midpoint markers carry tag -1 and move the whole shape through base.Rebuild;
                // vertex markers carry their point index.
                int pointIndex = (int)Children[index].GetTag();
                if (pointIndex < 0)
                {
                    base.Rebuild(delta, true);
                }
                else
                {
                    Point3D position = Children[index].GetPosition();
                    position.X += delta.X;
                    position.Y += delta.Y;
                    Children[index].SetPosition(position);
                    // Vertex markers start at child index 2. Moving either of the first two
                    // vertices changes the first segment, so the start tip is recomputed and the
                    // tail takes whichever perpendicular candidate is nearer its old spot, keeping
                    // its side. The last two vertices update the end leader the same way.
                    int vertex = index - 2;
                    if (vertex == 0 || vertex == 1)
                    {
                        Point3D first = Points.First();
                        Point3D offset = Point3DExtensions.OffsetTowards(first, Points[1], offsetDistance);
                        startTip = Point3DExtensions.Midpoint(first, offset);
                        Point3D left = Point3DExtensions.OffsetByPolar(startTip, Point3DExtensions.Bearing(first, offset) + 90, offsetDistance);
                        Point3D right = Point3DExtensions.OffsetByPolar(startTip, Point3DExtensions.Bearing(first, offset) - 90, offsetDistance);
                        startTail = Point3DExtensions.Distance3D(left, startTail) < Point3DExtensions.Distance3D(right, startTail) ? left : right;
                        Children[0].SetPosition(startTail);
                    }
                    if (vertex == Points.Count - 1 || vertex == Points.Count - 2)
                    {
                        Point3D last = Points[Points.Count - 1];
                        Point3D offset = Point3DExtensions.OffsetTowards(last, Points[Points.Count - 2], offsetDistance);
                        endTip = Point3DExtensions.Midpoint(last, offset);
                        Point3D left = Point3DExtensions.OffsetByPolar(endTip, Point3DExtensions.Bearing(offset, last) + 90, offsetDistance);
                        Point3D right = Point3DExtensions.OffsetByPolar(endTip, Point3DExtensions.Bearing(offset, last) - 90, offsetDistance);
                        endTail = Point3DExtensions.Distance3D(left, endTail) < Point3DExtensions.Distance3D(right, endTail) ? left : right;
                        Children[1].SetPosition(endTail);
                    }
                    // Midpoint markers are removed and rebuilt from the updated points; the loop
                    // index steps back after each removal so that no marker is skipped.
                    Points[pointIndex] = position;
                    for (int i = 0; i < Children.Count; i++)
                    {
                        if (Children[i].GetTag() != null && (int)Children[i].GetTag() == -1)
                        {
                            Children.RemoveAt(i--);
                        }
                    }
                    for (int i = 0; i < Points.Count - 1; i++)
                    {
                        ShapeMarker midpoint = new ShapeMarker(Point3DExtensions.Midpoint(Points[i], Points[i + 1]), Style);
                        midpoint.SetTag(-1);
                        Children.Add(midpoint);
                    }
                }
            }
            this.UpdateLayout();
            base.OnPointChanged(index, delta);
        }

        /// <summary>
        /// Sets the point directly and moves the marker whose tag equals that index; if no marker
        /// matches, only the point changes. Leaders are not recomputed here.
        /// </summary>
        protected override void OnPointMoved(int index, Point3D point)
        {
            Points[index] = point;
            int i = 0;
            for (i = 0; i < Children.Count; i++)
            {
                // Children with a null tag, such as the leader markers, are skipped.
                if (Children[i].GetTag() != null && (int)Children[i].GetTag() == index)
                    break;
            }
            if (i < Children.Count)
            {
                Children[i].SetPosition(point);
            }
            this.UpdateLayout();
            base.OnPointMoved(index, point);
        }

        /// <summary>
        /// Builds the markers if none exist yet. Indices 0 and 1, the tails, return an empty list,
        /// and -1 returns every marker position. Any other index whose marker is not a midpoint
        /// returns the positions of the vertex markers only, skipping tails and midpoints. A
        /// midpoint index returns an empty list.
        /// </summary>
        public override List<Point3D> GetPoints(int index)
        {
            if (Children.Count == 0) this.OnReset();
            List<Point3D> result = new List<Point3D>();
            if (index == 0)
            {
                return result;
            }
            if (index == 1)
            {
                return result;
            }
            int position = 0;
            foreach (ShapeMarker marker in Children)
            {
                if (index == -1)
                {
                    if (position != index)
                        result.Add(marker.GetPosition());
                }
                else if ((int)Children[index].GetTag() != -1 && position != 0 && position != 1
                    && (int)Children[position].GetTag() != -1)
                {
                    result.Add(marker.GetPosition());
                }
                position++;
            }
            return result;
        }

        /// <summary>
        /// Shifts all four leader points by the offset in X and Y, sets their Z to zero, and always
        /// allows the point.
        /// </summary>
        protected override bool CanAddPoint(Point3D offset)
        {
            startTail = new Point3D(startTail.X + offset.X, startTail.Y + offset.Y, 0);
            startTip = new Point3D(startTip.X + offset.X, startTip.Y + offset.Y, 0);
            this.endTail = new Point3D(this.endTail.X + offset.X, this.endTail.Y + offset.Y, 0);
            this.endTip = new Point3D(this.endTip.X + offset.X, this.endTip.Y + offset.Y, 0);
            return true;
        }

        /// <summary>
        /// Routes each named property to the point list or to one of the four leader points, and
        /// ignores unknown names. Reading any property turns off automatic placement, so loaded
        /// leaders survive RefreshGeometry.
        /// </summary>
        protected override void ReadCustomProperty(System.IO.BinaryReader reader, string name, Document2 document)
        {
            if (name == StringDecoder.DecryptString4(1188681500))
                PointListExtensions.ReadPoints(Points, reader);
            else if (name == StringDecoder.DecodeString(1390533133))
                startTail = BinaryExtensions.ReadPoint3D(reader);
            else if (name == StringDecoder.DecodeString2(417595629))
                startTip = BinaryExtensions.ReadPoint3D(reader);
            else if (name == StringDecoder.DecryptString(428062926))
                this.endTail = BinaryExtensions.ReadPoint3D(reader);
            else if (name == StringDecoder.ResolveCachedString(1265197008))
                this.endTip = BinaryExtensions.ReadPoint3D(reader);
            this.autoPlaceLeaders = false;
        }

        /// <summary>
        /// Writes the points under a property name, then each leader point as a named value;
        /// ReadCustomProperty matches these entries by name.
        /// </summary>
        protected override void WriteExtra(System.IO.BinaryWriter writer)
        {
            ResourceDisposer.WritePropertyName(writer, StringDecoder.DecodeString(1390533145), 534, 547);
            PointListExtensions.WritePoints(this.Points, writer);
            BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeString2(417595628), startTail);
            BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeString(1390533132), startTip);
            BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecryptString4(1188681503), this.endTail);
            BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecryptString3(871140304), this.endTip);
        }

        /// <summary>
        /// Draws only when the area contains or intersects Bounds. Curve pieces use a 0.7 mm pen; a
        /// piece whose first and last points coincide is stroked as a closed polygon, and any other
        /// as an open polyline. Leader lines use a 0.35 mm pen, and arrowheads are filled with
        /// FillColor using the winding rule.
        /// </summary>
        protected override void OnDraw(XGraphics gfx, double zoom, GraphicsUnit unit, double scale, Rect area)
        {
            if (Route.RectContains(ref area, Bounds, 334, 323) || RectOverlap.Intersects(ref area, Bounds, 31, 84))
            {
                PdfSharp.Drawing.XPen pen = new PdfSharp.Drawing.XPen(
                    MarkupNode.CreateColor(VectorExtensions.GetAlpha(ref FillColor, 28, 13), ColorBrushList.GetColorChannel(ref FillColor, 62, 126), SurfaceModel.GetGreen(ref FillColor, 602, 603), ColorBrushList.GetColorChannel(ref FillColor, 441, 504), 884, 851),
                    (double)ColorOptions.ToDoubleValue(ItemCollection2.MillimetersToXUnit(0.7, 694, 705), 683, 715));
                foreach (Polygon2 curve in curves)
                {
                    List<Point3D> points = curve.ToPoints();
                    if (points.Count > 0)
                    {
                        PdfSharp.Drawing.XPoint[] pdfPoints = new PdfSharp.Drawing.XPoint[points.Count];
                        int i = 0;
                        foreach (Point3D point in points)
                            pdfPoints[i++] = this.ToPdfPointFromXY(point.X, point.Y, unit, scale);
                        if (DimensionAnnotation.ArePointsEqual(pdfPoints[0], pdfPoints[pdfPoints.Length - 1], 971, 952))
                            AngleMath.StrokePolygon(gfx, pen, pdfPoints, 206, 197);
                        else
                            BoolValueEditor.DrawPolyline(gfx, pen, pdfPoints, 911, 1012);
                    }
                }
                pen = new PdfSharp.Drawing.XPen(
                    MarkupNode.CreateColor(VectorExtensions.GetAlpha(ref FillColor, 287, 270), ColorBrushList.GetColorChannel(ref FillColor, 539, 603), SurfaceModel.GetGreen(ref FillColor, 594, 595), ColorBrushList.GetColorChannel(ref FillColor, 584, 521), 39, 0),
                    (double)ColorOptions.ToDoubleValue(ItemCollection2.MillimetersToXUnit(0.35, 999, 912), 801, 833));
                ValueEditor.DrawConnector(gfx, pen, this.ToPdfPointFrom3D(startTail, unit, scale), this.ToPdfPointFrom3D(startTip, unit, scale), 379, 271);
                ValueEditor.DrawConnector(gfx, pen, this.ToPdfPointFrom3D(endTail, unit, scale), this.ToPdfPointFrom3D(endTip, unit, scale), 25, 109);
                PdfSharp.Drawing.XBrush brush = new PdfSharp.Drawing.XSolidBrush(PdfSharp.Drawing.XColor.FromArgb(FillColor.A, FillColor.R, FillColor.G, FillColor.B));
                foreach (PdfSharp.Drawing.XPoint[] polygon in arrowPolygons)
                {
                    PdfSharp.Drawing.XPoint[] pdfPolygon = new PdfSharp.Drawing.XPoint[polygon.Length];
                    for (int k = 0; k < pdfPolygon.Length; k++)
                        pdfPolygon[k] = this.ToPdfPointFromXPoint(polygon[k], unit, scale);
                    gfx.DrawPolygon(brush, pdfPolygon, XFillMode.Winding);
                }
            }
        }

        /// <summary>
        /// Draws the same content as OnDraw.
        /// </summary>
        protected override void DrawContents(XGraphics gfx, double zoom, GraphicsUnit unit, double scale, Rect area)
        {
            this.OnDraw(gfx, zoom, unit, scale, area);
        }

        /// <summary>
        /// With inPlace, it reflects the points and leader data on this instance, raises OnChanged
        /// and returns the instance itself. Otherwise it resets a clone, refills it with reflected
        /// points, gives it reflected leaders and finishes it. Finish returns false without
        /// refreshing when there are fewer than two points.
        /// </summary>
        public override PathNode CloneWithTransform(SlopeLine mirror, bool inPlace)
        {
            if (inPlace)
            {
                for (int i = 0; i < this.GetPointSet().Count; i++)
                    this.GetPointSet()[i] = mirror.ReflectPoint(this.GetPointSet()[i]);
                this.dragPosition = mirror.ReflectPoint(this.dragPosition);
                startTail = mirror.ReflectPoint(startTail);
                startTip = mirror.ReflectPoint(startTip);
                this.endTail = mirror.ReflectPoint(this.endTail);
                this.endTip = mirror.ReflectPoint(this.endTip);
                this.OnChanged(System.EventArgs.Empty);
                return this;
            }
            this.NotifyRedrawn();
            DuctSegment copy = (DuctSegment)this.Clone();

            copy.Reset();
            foreach (Point3D point in this.GetPointSet())
            {
                copy.AddPoint2(mirror.ReflectPoint(point));
            }
            copy.dragPosition = mirror.ReflectPoint(this.dragPosition);
            copy.startTail = mirror.ReflectPoint(startTail);
            copy.startTip = mirror.ReflectPoint(startTip);
            copy.endTail = mirror.ReflectPoint(this.endTail);
            copy.endTip = mirror.ReflectPoint(this.endTip);
            copy.Finish();
            this.OnChanged(System.EventArgs.Empty);
            return copy;
        }
    }
}
