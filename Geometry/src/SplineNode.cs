/*
 * Maintains an editable spline shape and derives everything else from its control points. Those
 * are the inherited Points; the curve itself lives in curvePoints. RebuildCurve samples the curve
 * with the generator chosen by SplineKind, and RefreshGeometry uploads it, plus the control
 * polygon for Bezier and B-spline kinds, into GPU meshes owned by Style. The same cached curve
 * drives bounds, hit tests, intersection and snap queries, splitting into two-point parts, and PDF
 * output. Property edits arrive through indexed Invalidate/GetValue slots (0 kind, 1 closed, 2
 * enabled, 3 fill colour, 4 and up control points). State is saved and loaded through a tagged
 * record format and a keyed binary format.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using TORVITRO;
    using PririTra;
    using PdfSharp.Drawing;

    public class SplineNode : PathNode
    {
        /// <summary>
        /// Selects the curve generator in RebuildCurve. Changing it through this property alone
        /// does not mark the node dirty; Invalidate slot 0 does.
        /// </summary>
        private SplineType splineKind;
        /// <summary>
        /// Sampled curve produced from the control points. It is kept separate from Points so
        /// control points stay editable, and it is regenerated whenever IsDirty is handled.
        /// </summary>
        private Polyline3D curvePoints;
        /// <summary>
        /// Mesh key for the control polygon. It is only allocated and drawn when showControlPolygon
        /// is set.
        /// </summary>
        private BufferSlice controlPolygonBuffer;
        /// <summary>
        /// Set by each Build* generator: true for the default (Bezier) and B-spline kinds, false
        /// for the interpolating kinds. RefreshGeometry reads it only after RebuildCurve, so it
        /// always matches the current kind.
        /// </summary>
        private bool showControlPolygon;
        /// <summary>
        /// When true, the curve treats the first control point as repeated at the end, and the
        /// control polygon gains a closing edge.
        /// </summary>
        private bool isClosed;

        public SplineType SplineKind
        {
            get { return this.splineKind; }
            set { this.splineKind = value; }
        }

        public bool IsClosed
        {
            get { return this.isClosed; }
            // A no-op when the value does not change. Otherwise the node is marked dirty and hit
            // testing is disabled for a closed spline, or for an open one whose first and last
            // points coincide. UpdateLayout then regenerates the geometry if the node is
            // initialized.
            set
            {
                if (this.isClosed == value)
                    return;
                this.isClosed = value;
                this.IsDirty = true;
                if (this.isClosed)
                    this.CanHitTest = false;
                else if (ChartModel.Point3DEquals(this.Points.First(), this.Points.Last(), 642, 746))
                    this.CanHitTest = false;
                else
                    this.CanHitTest = true;
                this.UpdateLayout();
            }
        }

        /// <summary>
        /// Returns the 2D extent of the sampled curve, not of the control points; Z is ignored.
        /// Example: curve points (1,5) and (3,2) give minX 1, minY 2, maxX 3, maxY 5, so Rect(1, 2,
        /// 2, 3).
        /// </summary>
        public override Rect ComputeBounds()
        {
            Point3D point = new Point3D();
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            foreach (Point3D current in this.curvePoints)
            {
                point = current;
                if (ScriptPanel2.ReadPointX(ref point, 80, 117) < minX)
                    minX = ScriptPanel2.ReadPointX(ref point, 363, 334);
                if (ScriptPanel2.ReadPointX(ref point, 65, 100) > maxX)
                    maxX = ScriptPanel2.ReadPointX(ref point, 930, 903);
                if (PropertyEditorWindow.ReadPointY(ref point, 282, 298) < minY)
                    minY = PropertyEditorWindow.ReadPointY(ref point, 138, 186);
                if (PropertyEditorWindow.ReadPointY(ref point, 290, 274) > maxY)
                    maxY = point.Y;
            }

            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// New splines default to Bezier and take a fresh index from the buffer manager's device.
        /// When the supplied name equals a specific decoded string, it is replaced by a catalog
        /// text, another decoded string and the next live count, so such nodes get numbered names.
        /// </summary>
        public SplineNode(string name, BufferManager bufferManager, bool attach = true)
            : base(name, bufferManager, attach)
        {
            this.Index = bufferManager.Device2().NextIndex();
            this.Anchor = ShapeKind.Spline;
            this.splineKind = SplineType.Bezier;
            this.curvePoints = new Polyline3D();
            this.CanHitTest = true;
            if (!PolylineVisual3D.StringEquals(this.Name, StringDecoder.DecryptString(428062858), 187, 209))
                return;
            this.Name = DocumentManager.Catalog.GetString(StringDecoder.DecryptString3(871139949)) + StringDecoder.DecryptString3(871140317) + CadObject.IncrementLiveCount().ToString();
        }

        /// <summary>
        /// The clone takes this node's Style as its buffer manager and copies only the closed flag
        /// and spline kind. Points and other state are left to the caller or the base class.
        /// </summary>
        protected override object CreateInstance(bool attach = true)
        {
            return new SplineNode(StringDecoder.DecodeString2(417595552), this.Style, attach)
            {
                isClosed = this.isClosed,
                splineKind = this.splineKind
            };
        }

        /// <summary>
        /// Carries the spline-specific settings across when the source is also a spline; other
        /// PathNode kinds contribute nothing here.
        /// </summary>
        protected override void OnCopied(PathNode source)
        {
            if (source is SplineNode)
            {
                SplineNode other = (SplineNode)source;
                isClosed = other.isClosed;
                splineKind = other.splineKind;
            }
        }

        protected override PathNode CreateEmpty()
        {
            return new SplineNode(StringDecoder.DecodeString3(1596659218), this.Style, true);
        }

        /// <summary>
        /// Applies an edit to one property slot. Slots 0, 1, 3 and point slots fall through to the
        /// tail, which marks the node dirty, calls the base and returns true. Slot 2 returns false
        /// both when the value is unchanged and after applying it, skipping that tail. For slot 0
        /// the value is a SplineType array whose first element is the chosen kind, the same layout
        /// GetValue produces.
        /// </summary>
        public override bool Invalidate(int index, object value)
        {
            switch (index)
            {
                case 0:
                    this.splineKind = (value as SplineType[])[0];
                    break;
                case 1:
                    this.IsClosed = (bool)value;
                    break;
                case 2:
                    // When the enabled state changes, the redraw notice is sent before the state
                    // flips. The host canvas fill colour is then adopted before change events and
                    // relayout.
                    if (this.IsEnabled == (bool)value)
                        return false;
                    if (this.Initialized)
                        this.NotifyRedrawn();
                    this.IsEnabled = (bool)value;
                    if (this.GetHostCanvas() != null)
                        this.FillColor = this.GetHostCanvas().FillColor;
                    if (this.Initialized)
                    {
                        this.OnChanged(EventArgs.Empty);
                        this.UpdateLayout();
                    }

                    return false;
                case 3:
                    // The colour is only replaced when it differs from the current fill. Identical
                    // values skip notifications but still reach the dirty/base tail below.
                    if (ChartModel.ColorsDiffer(ColorValue.FromObject(value), this.FillColor, 614, 526))
                    {
                        if (this.Initialized)
                            this.NotifyRedrawn();
                        this.FillColor = ColorValue.FromObject(value);
                        if (this.Initialized)
                        {
                            this.OnChanged(EventArgs.Empty);
                            this.UpdateLayout();
                        }
                    }

                    break;
                default:
                    // Slots above 3 map to control points: slot 6 moves Points[2]. If the value
                    // cannot be converted, the point's current position is used.
                    if (index > 3)
                        this.MovePoint(index - 4, ValueConverter.ToPoint3DOrDefault(value, this.Points[index - 4]));
                    break;
            }

            this.IsDirty = true;
            base.Invalidate(index, value);
            return true;
        }

        public override object GetValue(int index)
        {
            switch (index)
            {
                case 0:
                    // The first element is the current kind; the remaining entries are the fixed
                    // values offered alongside it.
                    return new SplineType[4]
                    {
                        this.splineKind,
                        default(SplineType),
                        SplineType.BSpline,
                        SplineType.NaturalCubic
                    };
                case 1:
                    return this.isClosed;
                case 2:
                    return this.IsEnabled;
                case 3:
                    return this.FillColor;
                default:
                    return index <= 3 ? null : this.Points[index - 4];
            }
        }

        public override string GetLabel(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecryptString3(871139948);
                case 1:
                    return StringDecoder.DecodeString(1390533518);
                case 2:
                    return StringDecoder.DecryptString(428063058);
                case 3:
                    return StringDecoder.DecryptString2(920047027);
                default:
                    return index <= 3 ? null : StringDecoder.DecryptString2(920046819);
            }
        }

        /// <summary>
        /// The logical count is Points.Count + 4: four fixed slots, then one per control point. It
        /// is passed together with 50 through MarkerComparer.MinOf.
        /// </summary>
        public override int GetCount()
        {
            return MarkerComparer.MinOf(50, this.Points.Count + 4, 240, 142);
        }

        public override int[] GetIndices()
        {
            // Only an enabled spline reports slot 3 (fill colour). A disabled one instead reports
            // slot 3 from GetFlags, otherwise defers to the base.
            return !this.IsEnabled ? new int[0] : new int[1] { 3 };
        }

        public override int[] GetFlags()
        {
            return !this.IsEnabled ? new int[1] { 3 } : base.GetFlags();
        }

        /// <summary>
        /// Lazily regenerates the curve if it has never been built. It returns a deep copy, so
        /// callers can change the result without touching the cached curve.
        /// </summary>
        public override List<Polyline3D> GetSegments()
        {
            List<Polyline3D> list = new List<Polyline3D>();
            if (this.curvePoints.Count == 0)
                this.RebuildCurve();
            list.Add(this.curvePoints.DeepCopy());
            return list;
        }

        /// <summary>
        /// Produces a single group of consecutive curve segments, plus a closing segment from last
        /// to first when closed. Unlike GetSegments it does not rebuild an empty curve, so an
        /// unbuilt spline yields an empty group.
        /// </summary>
        public override List<List<CurveSegment>> GetSegmentGroups()
        {
            List<List<CurveSegment>> segmentGroups = new List<List<CurveSegment>>();
            List<CurveSegment> segments = new List<CurveSegment>();
            segmentGroups.Add(segments);
            for (int index = 0; index < this.curvePoints.Count - 1; ++index)
                segments.Add(new CurveSegment(Point3DExtensions.ToPoint(this.curvePoints[index]), Point3DExtensions.ToPoint(this.curvePoints[index + 1])));
            if (this.isClosed)
                segments.Add(new CurveSegment(Point3DExtensions.ToPoint(this.curvePoints.Last()), Point3DExtensions.ToPoint(this.curvePoints.First())));
            return segmentGroups;
        }

        /// <summary>
        /// Finishing needs at least two control points. A spline whose first and last points
        /// coincide is turned into a closed one before hit testing is decided, and geometry is
        /// built after the base has finished.
        /// </summary>
        public override bool Finish()
        {
            if (this.Points.Count <= 1)
                return false;
            if (ChartModel.Point3DEquals(this.Points[0], this.Points[this.Points.Count - 1], 600, 560))
                this.isClosed = true;
            if (this.isClosed || ChartModel.Point3DEquals(this.Points.First(), this.Points.Last(), 284, 372))
                this.CanHitTest = false;
            else
                this.CanHitTest = true;
            base.Finish();
            this.RefreshGeometry();
            return true;
        }

        /// <summary>
        /// Rebuilds the curve, releases the old curve mesh and uploads a new one. Upload only
        /// happens when there are at least two vertices, since a single point cannot form a line
        /// strip.
        /// </summary>
        protected override void RefreshGeometry()
        {
            this.IsDirty2 = true;
            this.RebuildCurve();
            this.Style.ReleaseMesh(this.Key);
            ColoredVertex[] vertices = this.BuildCurveVertices();
            if (vertices.Length > 1)
            {
                this.Key = this.Style.AllocateMesh(vertices.Length, this.Style.Device2().DefaultFormat(), true);
                this.Style.UploadData(this.Key, vertices);
                if (this.showControlPolygon)
                {
                    // The control polygon buffer size must match BuildControlVertices: one vertex
                    // per control point, plus one closing vertex when closed.
                    int count = this.Points.Count;
                    if (this.isClosed)
                        ++count;
                    this.Style.ReleaseMesh(this.controlPolygonBuffer);
                    this.controlPolygonBuffer = this.Style.AllocateMesh(count, this.Style.Device2().DefaultFormat(), true);
                    this.Style.UploadData(this.controlPolygonBuffer, this.BuildControlVertices());
                }
            }

            // Opacity is filled with the total polyline length of the curve. Example: (0,0,0) to
            // (3,4,0) to (3,4,12) gives 5 + 12 = 17.
            this.Opacity = 0.0;
            for (int index = 0; index < this.curvePoints.Count - 1; ++index)
                this.Opacity += Point3DExtensions.Distance3D(this.curvePoints[index], this.curvePoints[index + 1]);
            base.RefreshGeometry();
        }

        /// <summary>
        /// A dirty node is fully regenerated. Otherwise only vertex data is re-uploaded into the
        /// existing mesh, for example after a colour change. If that upload throws, a full
        /// regeneration replaces the mesh.
        /// </summary>
        protected override void UpdateLayout()
        {
            if (this.Initialized)
            {
                if (this.IsDirty)
                {
                    this.RefreshGeometry();
                }
                else
                {
                    try
                    {
                        this.Style.UploadIndexData(this.Key, this.BuildCurveVertices());
                    }
                    catch
                    {
                        this.RefreshGeometry();
                    }
                }

                if (this.showControlPolygon)
                    this.Style.UploadIndexData(this.controlPolygonBuffer, this.BuildControlVertices());
            }

            base.UpdateLayout();
        }

        /// <summary>
        /// Closed splines get Points[0] appended temporarily so the generator sees the loop, and it
        /// is removed again afterwards. Removal must come after generation, or saved and edited
        /// control points would gain a duplicate. A kind matching none of the branches leaves the
        /// curve empty.
        /// </summary>
        private void RebuildCurve()
        {
            this.curvePoints.Clear();
            if (this.isClosed)
                this.Points.Add(this.Points[0]);
            if (this.splineKind == default(SplineType))
                this.BuildDefaultCurve();
            else if (this.splineKind == SplineType.BSpline)
                this.BuildBSpline();
            else if (this.splineKind == SplineType.CatmullRom)
                this.BuildCatmullRom();
            else if (this.splineKind == SplineType.Lagrange)
                this.BuildLagrange();
            else if (this.splineKind == SplineType.NaturalCubic)
                this.BuildNaturalCubic();
            if (this.isClosed)
                this.Points.RemoveAt(this.Points.Count - 1);
            this.IsDirty = false;
        }

        /// <summary>
        /// Bounds are recomputed first when IsDirty2 is set. Every curve point is then paired with
        /// the current ActiveColor.
        /// </summary>
        private ColoredVertex[] BuildCurveVertices()
        {
            if (this.IsDirty2)
                this.ComputeBoundsFor(this.curvePoints);
            ColoredVertex[] vertices = new ColoredVertex[this.curvePoints.Count];
            for (int index = 0; index < this.curvePoints.Count; ++index)
                vertices[index] = new ColoredVertex(this.curvePoints[index], this.ActiveColor);
            return vertices;
        }

        /// <summary>
        /// Example for a closed spline with P0, P1, P2: the vertices are P0, P1, P2, P0, so the
        /// polygon draws its closing edge.
        /// </summary>
        private ColoredVertex[] BuildControlVertices()
        {
            int length = this.Points.Count;
            if (this.isClosed)
                ++length;
            ColoredVertex[] vertices = new ColoredVertex[length];
            for (int index = 0; index < this.Points.Count; ++index)
                vertices[index] = new ColoredVertex(this.Points[index], PathNode.MidColor);
            if (this.isClosed)
                vertices[length - 1] = new ColoredVertex(this.Points[0], PathNode.MidColor);
            return vertices;
        }

        /// <summary>
        /// On the first call one marker is created per control point, tagged with its point index;
        /// OnPointChanged later reads that tag. Later calls only refresh markers when the camera
        /// zoom differs from the cached Scale.
        /// </summary>
        protected override void OnReset()
        {
            if (this.Children.Count == 0)
            {
                for (int index = 0; index < this.Points.Count; ++index)
                {
                    ShapeMarker marker = new ShapeMarker(this.Points[index], this.Style);
                    marker.SetTag(index);
                    this.Children.Add(marker);
                }

                return;
            }

            if (this.Scale == this.Style.Device2().Camera.Zoom())
                return;
            this.Scale = this.Style.Device2().Camera.Zoom();
            foreach (ShapeMarker marker in this.Children)
                marker.Refresh();
        }

        /// <summary>
        /// Bounds come from the sampled curve; clip bounds come from Layer3 before the base updates
        /// them.
        /// </summary>
        protected override void ComputeBounds2()
        {
            this.ComputeBoundsFor(this.curvePoints);
            this.ClipBounds = Layer3.ComputeBounds(384, 432);
            this.UpdateBounds();
        }

        /// <summary>
        /// The control polygon is drawn on top of the base rendering only for a highlighted spline
        /// with a visible polygon and a host canvas.
        /// </summary>
        public override void Render()
        {
            base.Render();
            if (this.IsHighlighted && this.showControlPolygon && this.GetHostCanvas() != null)
                this.Style.SetIndexData(this.controlPolygonBuffer, this.Style.Device2().NextIndex());
        }

        /// <summary>
        /// Walks the curve segment by segment. For each segment whose box test passes,
        /// CurveGeometry.ParabolaCoefficient gives a value that is compared with DefaultHeight; the
        /// first match returns true. An empty curve contains nothing.
        /// </summary>
        public override bool ContainsPoint(Point3D point)
        {
            if (this.curvePoints.Count <= 0)
                return false;
            Point3D previous = this.curvePoints.First();
            for (int index = 1; index < this.curvePoints.Count; ++index)
            {
                Point3D current = this.curvePoints[index];
                if (CurveGeometry.IsWithinBoundingBox(previous, current, point, PathNode.DefaultScale))
                {
                    double distance = CurveGeometry.ParabolaCoefficient(point, previous, current);
                    FileLogger.LogAll(new object[2]
                    {
                        distance,
                        DefaultHeight
                    });
                    if (distance < PathNode.DefaultHeight)
                        return true;
                }

                previous = current;
            }

            return false;
        }

        /// <summary>
        /// The marker's tag, not its position in Children, selects the control point. Only X and Y
        /// of the offset are added, so Z is kept. The node is then marked dirty and relaid out.
        /// </summary>
        public override void OnPointChanged(int index, Point3D offset)
        {
            base.OnPointChanged(index, offset);
            int pointIndex = (int)this.Children[index].GetTag();
            Point3D point = this.Points[pointIndex];
            SpinningShape.SetX(ref point, ScriptPanel2.ReadPointX(ref point, 897, 932) + ScriptPanel2.ReadPointX(ref offset, 778, 815), 514, 515);
            PririTra.Script.Layer.SetPointY(ref point, PropertyEditorWindow.ReadPointY(ref point, 415, 431) + PropertyEditorWindow.ReadPointY(ref offset, 99, 83), 931, 945);
            this.Points[pointIndex] = point;
            this.Children[index].SetPosition(point);
            this.IsDirty = true;
            this.UpdateLayout();
        }

        /// <summary>
        /// The child guard covers the period before OnReset has created markers, when there may be
        /// fewer children than points.
        /// </summary>
        protected override void OnPointMoved(int index, Point3D point)
        {
            this.Points[index] = point;
            if (index < this.Children.Count)
                this.Children[index].SetPosition(point);
            this.IsDirty = true;
            this.UpdateLayout();
            base.OnPointMoved(index, point);
        }

        /// <summary>
        /// Returns every marker position except the one at the given index, in marker order.
        /// </summary>
        public override List<Point3D> GetPoints(int index)
        {
            List<Point3D> source = new List<Point3D>();
            int markerIndex = 0;
            foreach (ShapeMarker marker in this.Children)
            {
                if (markerIndex != index)
                    source.Add(marker.GetPosition());
                ++markerIndex;
            }

            return source;
        }

        /// <summary>
        /// Reverses the direction of the spline by rebuilding Points in reverse order. The geometry
        /// is unchanged, but first and last swap, which affects snapping and neighbour queries that
        /// use the end legs.
        /// </summary>
        public override void SwapNeighbors()
        {
            this.NotifyRedrawn();
            Polyline3D oldPoints = this.Points;
            this.Points = new Polyline3D();
            for (int index = oldPoints.Count - 1; index >= 0; --index)
                this.Points.Add(oldPoints[index]);
            this.NotifyChanged();
            base.SwapNeighbors();
            this.Invalidate();
        }

        private void BuildDefaultCurve()
        {
            this.showControlPolygon = true;
            this.curvePoints.AddRange(Tolerances.Bezier(this.Points));
        }

        private void BuildBSpline()
        {
            this.showControlPolygon = true;
            this.curvePoints.AddRange(Tolerances.BSpline(this.Points));
        }

        private void BuildCatmullRom()
        {
            this.showControlPolygon = false;
            this.curvePoints.AddRange(Tolerances.CatmullRom(this.Points));
        }

        private void BuildLagrange()
        {
            this.showControlPolygon = false;
            this.curvePoints.AddRange(Tolerances.Lagrange(this.Points));
        }

        private void BuildNaturalCubic()
        {
            this.showControlPolygon = false;
            this.curvePoints.AddRange(Tolerances.NaturalCubic(this.Points));
        }

        /// <summary>
        /// Reads entries until the record's depth falls below the depth at entry. A null name and
        /// any unrecognised name are handed to ReadIdentity. The points entry is a nested section
        /// read until its depth drops, so points are appended to any already present.
        /// </summary>
        protected override void LoadFromRecord(TaggedBinaryStore record)
        {
            int depth = record.GetDepth();
            do
            {
                record.ReadNext();
                if (record.GetValueKind() == 0)
                {
                    string name = record.GetCurrentName();
                    if (name == null)
                    {
                        this.ReadIdentity(record);
                    }
                    else if (PolylineVisual3D.StringEquals(name, StringDecoder.ResolveCachedString(1265196637), 936, 962))
                    {
                        this.splineKind = (SplineType)record.ReadInt32();
                    }
                    else if (PolylineVisual3D.StringEquals(name, StringDecoder.DecryptString2(920046961), 62, 84))
                    {
                        this.isClosed = record.ReadBoolean();
                    }
                    else if (PolylineVisual3D.StringEquals(name, StringDecoder.DecodeString3(1596659255), 850, 824))
                    {
                        int pointsDepth = record.GetDepth();
                        while (true)
                        {
                            record.ReadNext();
                            if (record.GetDepth() < pointsDepth)
                                break;
                            this.Points.Add(record.ReadPoint3D());
                            if (record.GetDepth() < pointsDepth)
                                break;
                        }
                    }
                    else
                    {
                        this.ReadIdentity(record);
                    }
                }
            }
            while (record.GetDepth() >= depth);
        }

        /// <summary>
        /// Writes the kind as an integer and the closed flag, then a header, every control point
        /// and an end marker. This is the nested shape that LoadFromRecord consumes.
        /// </summary>
        protected override void ReadExtra(TaggedBinaryStore record)
        {
            record.WriteNamedValue(StringDecoder.DecodeString3(1596659273), (int)this.splineKind);
            record.WriteNamedValue(StringDecoder.DecryptString4(1188681589), this.isClosed);

            record.WriteHeader(StringDecoder.ResolveCachedString(1265196980));
            foreach (Point3D point in this.Points)
                record.WritePoint3D(point);
            record.WriteEnd();
        }

        /// <summary>
        /// Matches the key against the kind, closed and points keys; a null or unmatched key is
        /// ignored. The kind is read as an integer and cast without range checking.
        /// </summary>
        protected override void ReadCustomProperty(BinaryReader reader, string key, Document2 document)
        {
            if (key == null)
                return;
            if (PolylineVisual3D.StringEquals(key, StringDecoder.DecodeString4(978986953), 55, 93))
                this.splineKind = (SplineType)MainWindow2.ReadInt(reader, 729, 755);
            else if (PolylineVisual3D.StringEquals(key, StringDecoder.DecryptString3(871139924), 570, 592))
                this.isClosed = reader.ReadBoolean();
            else if (PolylineVisual3D.StringEquals(key, StringDecoder.DecryptString4(1188681500), 285, 375))
                PointListExtensions.ReadPoints(this.Points, reader);
        }

        /// <summary>
        /// Writes the kind, the closed flag, a tag and then the control point list, in that order.
        /// </summary>
        protected override void WriteExtra(BinaryWriter writer)
        {
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString4(1188681497), (int)this.splineKind);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString3(871139924), this.isClosed);

            ResourceDisposer.WriteTag(writer, StringDecoder.DecodeString4(978986586), 435, 390);

            PointListExtensions.WritePoints(this.Points, writer);
        }

        /// <summary>
        /// Shifts every cached curve point by the offset in all three axes and recomputes bounds.
        /// The control points themselves are not moved here.
        /// </summary>
        protected override bool CanAddPoint(Point3D offset)
        {
            for (int index = 0; index < this.curvePoints.Count; ++index)
            {
                Point3D point = this.curvePoints[index];
                this.curvePoints[index] = new Point3D(
                    ScriptPanel2.ReadPointX(ref point, 565, 528) + ScriptPanel2.ReadPointX(ref offset, 377, 348),
                    PropertyEditorWindow.ReadPointY(ref point, 771, 819) + PropertyEditorWindow.ReadPointY(ref offset, 212, 228),
                    PageSummaryComparer.GetZ(ref point, 1013, 920) + PageSummaryComparer.GetZ(ref offset, 570, 599));
            }

            this.ClipBounds = Rect.Empty;
            this.ComputeBoundsFor(this.curvePoints);
            return true;
        }

        /// <summary>
        /// The control points are always transformed. Once initialized, curves with fewer than 10
        /// samples are regenerated, and longer ones have their cached samples transformed directly
        /// to avoid resampling. Every path returns false.
        /// </summary>
        protected override bool CanTransform(Matrix3D matrix)
        {
            for (int index = 0; index < this.Points.Count; ++index)
                this.Points[index] = ValueCollection.TransformPoint(this.Points[index], matrix, 530, 586);
            if (!this.Initialized)
                return false;
            if (this.curvePoints.Count < 10)
            {
                this.RefreshGeometry();
            }
            else
            {
                for (int index = 0; index < this.curvePoints.Count; ++index)
                    this.curvePoints[index] = ValueCollection.TransformPoint(this.curvePoints[index], matrix, 224, 184);
            }

            this.ClipBounds = Layer3.ComputeBounds(940, 924);
            this.ComputeBoundsFor(this.curvePoints);
            return false;
        }

        /// <summary>
        /// A point hits when it lies within DefaultRotation of a segment's endpoint, or when
        /// ApplyTrig of the segment length minus the detour through the point falls below that
        /// tolerance. On segment (0,0)-(4,0) the point (2,0) gives 4 - (2 + 2) = 0.
        /// </summary>
        public override bool HitTest(Point3D point)
        {
            foreach (Polyline3D polyline in this.GetSegments())
            {
                for (int index = 0; index < polyline.Count - 1; ++index)
                {
                    if (Point3DExtensions.Distance3D(polyline[index], point) < PathNode.DefaultRotation)
                        return true;
                    if (Point3DExtensions.Distance3D(polyline[index + 1], point) < PathNode.DefaultRotation)
                        return true;
                    if (ArcSegment.ApplyTrig(Point3DExtensions.Distance3D(polyline[index], polyline[index + 1]) - (Point3DExtensions.Distance3D(point, polyline[index]) + Point3DExtensions.Distance3D(point, polyline[index + 1])), 325, 273) < PathNode.DefaultRotation)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Intersects the other shape piece by piece after splitting, keeping only candidates that
        /// both this spline and the other shape accept in HitTest.
        /// </summary>
        public override List<Point3D> GetIntersectionPoints(PathNode other)
        {
            List<PathNode> list = this.SplitIntoSegments();
            List<Point3D> intersections = new List<Point3D>();
            foreach (PathNode part in list)
            {
                List<Point3D> candidates = part.GetIntersectionPoints(other);
                foreach (Point3D point in candidates)
                {
                    if (this.HitTest(point) && other.HitTest(point))
                        intersections.Add(point);
                }
            }

            return intersections;
        }

        /// <summary>
        /// Point and text shapes use the plain intersection path. Otherwise the spline must yield
        /// exactly one polyline. snapIndex 0 extends the first curve segment, and positive values
        /// extend the last one. That extended line is intersected with a line, a circle or arc, or
        /// each segment of the other shape.
        /// </summary>
        public override List<Point3D> GetSnapPoints(PathNode other, int snapIndex)
        {
            if (other.GetAnchor() == ShapeKind.Point || other.GetAnchor() == ShapeKind.Text)
                return base.GetIntersectionPoints(other);
            List<Point3D> result = new List<Point3D>();
            List<Polyline3D> segments = this.GetSegments();
            if (segments.Count != 1)
                return result;
            Polyline3D polyline = segments[0];
            if (other.GetAnchor() == ShapeKind.Line)
            {
                if (polyline.Count > 1 && snapIndex == 0)
                {
                    SlopeLine firstLine = new SlopeLine(polyline[0], polyline[1]);
                    SlopeLine otherLine = new SlopeLine(other.GetPointSet()[0], other.GetPointSet()[1]);
                    result.Add(firstLine.IntersectWith(otherLine));
                }

                if (polyline.Count > 2 && snapIndex > 0)
                {
                    SlopeLine lastLine = new SlopeLine(polyline[polyline.Count - 2], polyline[polyline.Count - 1]);
                    SlopeLine otherLine = new SlopeLine(other.GetPointSet()[0], other.GetPointSet()[1]);
                    result.Add(lastLine.IntersectWith(otherLine));
                }

                return result;
            }

            if (other.GetAnchor() == ShapeKind.Circle || other.GetAnchor() == ShapeKind.Arc)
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
                    // The arc's radius is taken from its Rotation() value.
                    radius = ((ArcNode)other).Rotation();
                }

                if (polyline.Count > 1 && snapIndex == 0)
                {
                    SlopeLine firstLine = new SlopeLine(polyline[0], polyline[1]);
                    result.AddRange(firstLine.IntersectCircle(center, radius));
                }

                if (polyline.Count > 2 && snapIndex > 0)
                {
                    SlopeLine lastLine = new SlopeLine(polyline[polyline.Count - 2], polyline[polyline.Count - 1]);
                    result.AddRange(lastLine.IntersectCircle(center, radius));
                }

                return result;
            }

            if (polyline.Count > 1 && snapIndex == 0)
            {
                SlopeLine firstLine = new SlopeLine(polyline[0], polyline[1]);
                foreach (Polyline3D otherPoints in other.GetSegments())
                {
                    for (int index = 0; index < otherPoints.Count - 1; ++index)
                    {
                        SlopeLine otherLine = new SlopeLine(otherPoints[index], otherPoints[index + 1]);
                        result.Add(firstLine.IntersectWith(otherLine));
                    }
                }
            }

            if (polyline.Count > 2 && snapIndex > 0)
            {
                SlopeLine lastLine = new SlopeLine(polyline[polyline.Count - 2], polyline[polyline.Count - 1]);
                foreach (Polyline3D otherPoints in other.GetSegments())
                {
                    for (int index = 0; index < otherPoints.Count - 1; ++index)
                    {
                        SlopeLine otherLine = new SlopeLine(otherPoints[index], otherPoints[index + 1]);
                        result.Add(lastLine.IntersectWith(otherLine));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Needs at least two control points. When the point lies on the curve and its projections
        /// onto the first and last control legs are both farther than DefaultRotation from the
        /// endpoints, the spline is split. Neighbours are then gathered from the parts without
        /// further recursion.
        /// </summary>
        public override List<PathNode> FindNeighbors(Point3D point, bool recursive = true)
        {
            if (this.ContainsPoint(point))
            {
                Point3D start = new SlopeLine(this.Points[0], this.Points[1]).ProjectPoint(point);
                Point3D end = new SlopeLine(this.Points[this.Points.Count - 2], this.Points[this.Points.Count - 1]).ProjectPoint(point);
                if (Point3DExtensions.Distance3D(start, this.Points.First()) > PathNode.DefaultRotation
                    && Point3DExtensions.Distance3D(end, this.Points.Last()) > PathNode.DefaultRotation)
                {
                    List<PathNode> list = this.SplitIntoSegments();
                    List<PathNode> neighbors = new List<PathNode>();
                    foreach (PathNode part in list)
                        neighbors.AddRange(part.FindNeighbors(point, false));
                    return neighbors;
                }
            }

            return base.FindNeighbors(point, true);
        }

        /// <summary>
        /// Replaces the spline with one two-point part per curve segment. When any part is created
        /// this node is detached from its host canvas, and each part is attached to that canvas and
        /// finished. An empty result leaves the spline in place.
        /// </summary>
        public override List<PathNode> AsList()
        {
            List<PathNode> list = new List<PathNode>();
            List<Polyline3D> polylines = this.GetSegments();
            foreach (Polyline3D points in polylines)
            {
                for (int index = 0; index < points.Count - 1; ++index)
                {
                    SweepShape part = new SweepShape(StringDecoder.DecodeText(1401822842), this.Style, true);
                    part.AddPoint2(points[index]);
                    part.AddPoint2(points[index + 1]);
                    list.Add(part);
                }
            }

            if (list.Count > 0)
            {
                Layer3 layer = this.GetHostCanvas();
                layer.Detach(this);
                foreach (PathNode node in list)
                {
                    node.ApplyHostCanvas(layer);
                    node.Finish();
                }
            }

            return list;
        }

        /// <summary>
        /// Nothing is drawn when the clip neither contains nor intersects the bounds. The pen
        /// colour is built from the fill colour's channels, and only X and Y of each curve point
        /// are converted to PDF coordinates.
        /// </summary>
        protected override void OnDraw(
            XGraphics graphics,
            double thickness,
            GraphicsUnit unit,
            double scale,
            Rect clip)
        {
            if (!Route.RectContains(ref clip, this.Bounds, 1006, 995)
                && !RectBounds.Intersects(ref clip, this.Bounds, 657, 730))
                return;
            XPen pen = new XPen(MarkupNode.CreateColor(VectorExtensions.GetAlpha(ref this.FillColor, 662, 647),
                                    ColorBrushList.GetColorChannel(ref this.FillColor, 589, 525),
                                    SurfaceModel.GetGreen(ref this.FillColor, 448, 449),
                                    ColorBrushList.GetColorChannel(ref this.FillColor, 347, 282), 690, 661), thickness);
            List<Polyline3D> polylines = this.GetSegments();
            if (polylines.Count <= 0)
                return;
            foreach (Polyline3D points in polylines)
            {
                XPoint[] pdfPoints = new XPoint[points.Count];
                int index = 0;
                foreach (Point3D current in points)
                {
                    Point3D point = current;
                    pdfPoints[index++] = this.ToPdfPointFromXY(ScriptPanel2.ReadPointX(ref point, 135, 162),
                        PropertyEditorWindow.ReadPointY(ref point, 463, 511), unit, scale);
                }

                // A polyline that ends where it starts is drawn as a polygon; any other is drawn
                // as an open line.
                if (pdfPoints[0] == pdfPoints[pdfPoints.Length - 1])
                    graphics.DrawPolygon(pen, pdfPoints);
                else
                    graphics.DrawLines(pen, pdfPoints);
            }
        }

        internal static System.Windows.Forms.Keys GetKeyCode(System.Windows.Forms.KeyEventArgs args, int first, int second)
        {
            return args.KeyCode;
        }

        internal static UIElement GetChild(System.Windows.Controls.Decorator decorator, int first, int second)
        {
            return decorator.Child;
        }

        internal static void SetFontFamily(System.Windows.Controls.Control control, FontFamily fontFamily, int first, int second)
        {
            control.FontFamily = fontFamily;
        }

        internal static System.Windows.Size GetNewSize(SizeChangedInfo info, int first, int second)
        {
            return info.NewSize;
        }
    }
}
