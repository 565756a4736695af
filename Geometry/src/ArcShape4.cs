/*
 * Models an elliptical arc or full ellipse as a drawing item, defined by a center in Points[0],
 * two axis lengths, a rotation held in Weight (degrees) and a start and end sweep angle held in
 * radians. ComputeOutline samples these values into the outline point list, which is the shared
 * state behind bounds, rendering vertices, hit tests, strokes, handles, splitting and PDF output.
 * Property edits mark the item dirty, and UpdateLayout then either rebuilds outline and mesh
 * through Refresh or only re-uploads vertices. Handles let the user drag the center or a quadrant
 * point, and the item saves and loads its values through record and binary streams.
 */
using TORVITRO;
using PdfSharp.Drawing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry {
    public class ArcShape4 : DrawingItem {
        /// <summary>
        /// Full axis length; ComputeOutline uses half of it as the y radius.
        /// </summary>
        private double width;
        /// <summary>
        /// Full axis length; ComputeOutline uses half of it as the x radius, and the quadrant
        /// handles and PDF ellipse use it the same way.
        /// </summary>
        private double height;
        /// <summary>
        /// Sampled arc points, rotated by Weight about the center; cleared and refilled by
        /// ComputeOutline and moved in place by CanAddPoint and CanTransform.
        /// </summary>
        private PointList outline;
        /// <summary>
        /// Sweep start in radians; TryUpdate and GetValue convert to and from degrees at the
        /// property boundary.
        /// </summary>
        private double startAngle;
        private double endAngle;

        public double GetWidth() {
            return width;
        }

        /// <summary>
        /// Sets IsDirty only when the value actually changes, so repeated identical sets do not
        /// force a rebuild on the next UpdateLayout.
        /// </summary>
        public void SetWidth(double value) {
            if (width != value) {
                width = value;
                IsDirty = true;
            }
        }

        public double GetHeight() {
            return height;
        }

        public void SetHeight(double value) {
            if (height != value) {
                height = value;
                IsDirty = true;
            }
        }

        /// <summary>
        /// Takes radians, unlike the degree values accepted by TryUpdate index 4.
        /// </summary>
        public void SetStartAngle(double value) {
            if (this.startAngle != value) {
                this.startAngle = value;
                IsDirty = true;
            }
        }

        public void SetEndAngle(double value) {
            if (this.endAngle != value) {
                this.endAngle = value;
                IsDirty = true;
            }
        }

        /// <summary>
        /// Converts both angles to degrees and reduces only values of 360 or more, so the default 0
        /// to 2π sweep gives 0 and 360, then 0 and 0, and counts as full. Negative angles are not
        /// raised, so -90 and 270 compare unequal.
        /// </summary>
        public bool IsFullCircle() {
            double start = Tolerances.ToDegrees(startAngle);
            double end = Tolerances.ToDegrees(endAngle);
            while (start >= 360d) {
                start -= 360d;
            }
            while (end >= 360d) {
                end -= 360d;
            }
            return start == end;
        }

        /// <summary>
        /// Bounds come only from the sampled outline; an empty outline returns Rect.Empty.
        /// </summary>
        public override Rect ComputeBounds2() {
            // Only X and Y of each point are used; Z is ignored.
            if (outline.Count == 0) {
                return Rect.Empty;
            }
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (Point3D point in outline) {
                if (point.X < minX) {
                    minX = point.X;
                }
                if (point.X > maxX) {
                    maxX = point.X;
                }
                if (point.Y < minY) {
                    minY = point.Y;
                }
                if (point.Y > maxY) {
                    maxY = point.Y;
                }
            }
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Defaults give a full sweep from 0 to 2π with width 10 and height 20; the outline stays
        /// empty until ComputeOutline runs.
        /// </summary>
        public ArcShape4(string name, VertexBufferManager context, bool attach = true) : base(name, context, attach) {
            Index = context.Context.NextIndex();
            Style = ElementKind.Ellipse;
            outline = new PointList();
            width = 10d;
            height = 20d;
            this.startAngle = 0d;
            this.endAngle = 6.283185307179586;
            // When the incoming label equals a decoded string, a default label is built from
            // translated text plus a number from ModelBase.NextNumber().
            if (Label == StringDecoder.DecodeString2(1906432652)) {
                Label = Localizer.Creator.Translate(StringDecoder.ResolveString(1017064750)) + StringDecoder.ResolveString(1017064589) + ModelBase.NextNumber().ToString();
            }
            IsClosed = false;
        }

        /// <summary>
        /// Copies the five geometric values onto a new item built with the same context; Points and
        /// outline are not copied here.
        /// </summary>
        protected override object CreateInstance(bool attach = true) {
            ArcShape4 copy = new ArcShape4(StringDecoder.DecodeString5(1434660460), Context, attach);
            copy.width = width;
            copy.height = height;
            copy.Weight = Weight;
            copy.startAngle = this.startAngle;
            copy.endAngle = this.endAngle;
            return copy;
        }

        /// <summary>
        /// Sources of any other type are ignored and leave this item unchanged.
        /// </summary>
        protected override void CopyExtras(DrawingItem source) {
            if (!(source is ArcShape4)) {
                return;
            }
            ArcShape4 other = (ArcShape4)source;
            width = other.width;
            height = other.height;
            Weight = other.Weight;
            this.startAngle = other.startAngle;
            this.endAngle = other.endAngle;
        }

        protected override DrawingItem CreateEmpty() {
            return new ArcShape4(StringDecoder.DecodeString(540082149), Context, true);
        }

        /// <summary>
        /// Applies one edited property by index, using the same index order as GetValue and
        /// GetName; every path except index 6 ends by marking the item dirty, calling
        /// base.TryUpdate and returning true, including unknown indexes.
        /// </summary>
        public override bool TryUpdate(int index, object value) {
            switch (index) {
            case 0:
                Points[0] = ValueConverter2.ToPoint3D(value, Points[0]);
                break;
            case 1:
                // The value is made positive and a result of zero restores the previous size, so
                // -5 becomes 5 and 0 is rejected.
                double previousWidth = width;
                width = Math.Abs(ModelBase.ToDouble(value, width));
                if (width == 0d) {
                    width = previousWidth;
                }
                break;
            case 2:
                double previousHeight = height;
                height = Math.Abs(ModelBase.ToDouble(value, height));
                if (height == 0d) {
                    height = previousHeight;
                }
                break;
            case 3:
                // Rotation is reduced by whole turns until it is 360 or less and 360 itself
                // becomes 0, so 725 gives 5 and 720 gives 0; negative values pass through
                // unchanged.
                double angle = ModelBase.ToDouble(value, Weight);
                while (angle > 360d) {
                    angle -= 360d;
                }
                if (angle == 360d) {
                    angle = 0d;
                }
                // Only a real change invalidates, sets Weight, raises the update and re-lays out,
                // so an equal value triggers no redraw.
                if (Weight != angle) {
                    OnInvalidated();
                    Weight = angle;
                    OnUpdated();
                    IsDirty = true;
                    UpdateLayout();
                }
                break;
            case 4:
                // Input is in degrees and the fallback is the current angle in degrees; it is
                // stored in radians, so 90 becomes about 1.5708.
                double start = ModelBase.ToDouble(value, Tolerances.ToDegrees(this.startAngle));
                start = Tolerances.ToRadians(start);
                if (start != this.startAngle) {
                    OnInvalidated();
                    this.startAngle = start;
                    OnUpdated();
                }
                break;
            case 5:
                double end = ModelBase.ToDouble(value, Tolerances.ToDegrees(this.endAngle));
                end = Tolerances.ToRadians(end);
                if (end != this.endAngle) {
                    OnInvalidated();
                    this.endAngle = end;
                    OnUpdated();
                }
                break;
            case 6:
                // Returns false without reaching the common dirty flag and base call, both when
                // the flag is unchanged and after toggling it.
                if (HasCache == (bool)value) {
                    return false;
                }
                if (HasMatrix) {
                    OnInvalidated();
                }
                HasCache = (bool)value;
                // Toggling the flag resets StrokeColor to the layer tint when a layer exists.
                if (Layer != null) {
                    StrokeColor = Layer.GetTint();
                }
                if (HasMatrix) {
                    OnChanged(EventArgs.Empty);
                }
                return false;
            case 7:
                // Invalidation, change notification and re-layout happen only when HasMatrix is
                // set; the color itself is always stored.
                if (ValueConverter.ToColor(value) != StrokeColor) {
                    if (HasMatrix) {
                        OnInvalidated();
                    }
                    StrokeColor = ValueConverter.ToColor(value);
                    if (HasMatrix) {
                        OnChanged(EventArgs.Empty);
                        UpdateLayout();
                    }
                }
                break;
            }
            IsDirty = true;
            base.TryUpdate(index, value);
            return true;
        }

        /// <summary>
        /// Returns values in TryUpdate's units, angles back in degrees; unknown indexes give null.
        /// </summary>
        public override object GetValue(int index) {
            switch (index) {
            case 0:
                return Points.First();
            case 1:
                return width;
            case 2:
                return height;
            case 3:
                return Weight;
            case 4:
                return Tolerances.ToDegrees(this.startAngle);
            case 5:
                return Tolerances.ToDegrees(this.endAngle);
            case 6:
                return HasCache;
            case 7:
                return StrokeColor;
            }
            return null;
        }

        /// <summary>
        /// Property labels for the same eight indexes, with a separate string for any other index.
        /// </summary>
        public override string GetName(int index) {
            switch (index) {
            case 0:
                return StringDecoder.ResolveString(1017064721);
            case 1:
                return StringDecoder.DecodeString6(224053872);
            case 2:
                return StringDecoder.DecodeString2(1906432791);
            case 3:
                return StringDecoder.DecodeString4(1467999228);
            case 4:
                return StringDecoder.DecodeString3(1540053095);
            case 5:
                return StringDecoder.ResolveString(1017064720);
            case 6:
                return StringDecoder.DecodeString6(224054149);
            case 7:
                return StringDecoder.DecodeString2(1906432702);
            }
            return StringDecoder.DecodeString4(1467998781);
        }

        /// <summary>
        /// Must stay equal to the number of cases handled by GetValue, GetName and TryUpdate.
        /// </summary>
        public override int GetCount() {
            return 8;
        }

        /// <summary>
        /// When HasCache is set, only index 7 is reported; otherwise the base list is used.
        /// </summary>
        public override int[] GetCounts() {
            if (HasCache) {
                int[] indexes = new int[1];
                indexes[0] = 7;
                return indexes;
            }
            return base.GetCounts();
        }

        /// <summary>
        /// Reports index 7 alone when HasCache is clear, the opposite condition to GetCounts.
        /// </summary>
        public override int[] GetSegmentIndices() {
            if (!HasCache) {
                int[] indexes = new int[1];
                indexes[0] = 7;
                return indexes;
            }
            return base.GetSegmentIndices();
        }

        /// <summary>
        /// Computes the outline lazily if it is empty and returns it as the single stroke, through
        /// outline.Clone().
        /// </summary>
        public override List<PointList> GetStrokes() {
            List<PointList> strokes = new List<PointList>();
            if (outline.Count == 0) {
                this.ComputeOutline();
            }
            strokes.Add(outline.Clone());
            return strokes;
        }

        /// <summary>
        /// Builds one group of edges between consecutive outline points, so n points give n-1
        /// edges; unlike GetStrokes it does not compute an empty outline, which gives an empty
        /// group.
        /// </summary>
        public override List<List<Edge>> GetStrokeGroups() {
            List<List<Edge>> groups = new List<List<Edge>>();
            List<Edge> edges = new List<Edge>();
            groups.Add(edges);
            for (int i = 0; i < outline.Count - 1; i++) {
                edges.Add(new Edge(VectorMath.ToPoint(outline[i]), VectorMath.ToPoint(outline[i + 1])));
            }
            return groups;
        }

        /// <summary>
        /// Rebuilds the outline, drops the old mesh and creates a new one only when there are at
        /// least two vertices.
        /// </summary>
        protected override void Refresh() {
            NeedsUpdate = true;
            this.ComputeOutline();
            Context.RemoveMesh(Layers);
            ColoredVertex[] vertices = this.BuildVertices();
            if (vertices.Length > 1) {
                Layers = Context.CreatePointMesh(vertices.Length, Context.Context.GetVertexFormat(), true);
                Context.SetVertexData<ColoredVertex>(Layers, vertices);
                // rotation is reset and then accumulates the summed length of the outline
                // segments.
                rotation = 0d;
                for (int i = 0; i < outline.Count - 1; i++) {
                    rotation += VectorMath.Distance(outline[i], outline[i + 1]);
                }
            }
            // IsClosed is set to the negation of IsFullCircle's result before the base refresh.
            IsClosed = !IsFullCircle();
            base.Refresh();
        }

        protected override void UpdateLayout() {
            if (HasMatrix) {
                // A dirty item or disposed mesh needs the full rebuild; otherwise only the vertex
                // data is re-sent, and any exception from that upload falls back to Refresh.
                if (IsDirty || Layers.IsDisposed()) {
                    this.Refresh();
                } else {
                    try {
                        Context.SetIndexData<ColoredVertex>(Layers, this.BuildVertices());
                    } catch {
                        this.Refresh();
                    }
                }
            }
            base.UpdateLayout();
        }

        /// <summary>
        /// Samples the ellipse from startAngle toward endAngle; non-positive width or height leaves
        /// the outline empty and skips the handle update and dirty reset.
        /// </summary>
        private void ComputeOutline() {
            outline.Clear();
            Point3D center = Points[0];
            if (width <= 0d || height <= 0d) {
                return;
            }
            double radiusX = height / 2d;
            double radiusY = width / 2d;
            double fineStep = DrawingItem.DefaultScale / 3d;
            double coarseStep = DrawingItem.DefaultScale;
            double step;
            double end = this.endAngle;
            // Raises the end by whole turns until it is not below the start, so a start of 3π/2
            // and an end of π/2 sweep to 5π/2.
            while (this.startAngle > end) {
                end += 6.283185307179586;
            }
            double angle = this.startAngle;
            while (angle <= end) {
                Point3D point = new Point3D(center.X + radiusX * Math.Cos(angle), center.Y + radiusY * Math.Sin(angle), 0d);
                if (Weight != 0d) {
                    outline.Add(VectorMath.RotateAround(center, Weight, point));
                } else {
                    outline.Add(point);
                }
                // Sampling alternates between a step of a third of DefaultScale and a full
                // DefaultScale, depending on which of the listed ranges the current angle falls
                // in.
                if ((angle > 0d && angle < 30d) || angle > 330d || (angle > 150d && angle < 210d)) {
                    step = fineStep;
                } else {
                    step = coarseStep;
                }
                angle += step;
            }
            // The loop can stop short of the end angle, so the exact end point is appended,
            // rotated about the center like the sampled points.
            Point3D endPoint = new Point3D(center.X + radiusX * Math.Cos(this.endAngle), center.Y + radiusY * Math.Sin(this.endAngle), 0d);
            outline.Add(VectorMath.RotateAround(center, Weight, endPoint));
            if (this.startAngle == 0d && this.endAngle == 6.2831854820251465) {
                outline.Add(outline.First());
            }
            // Refreshes handles before clearing IsDirty, so OnChildrenChanged still sees the dirty
            // state.
            OnChildrenChanged();
            IsDirty = false;
        }

        /// <summary>
        /// Bounds are recomputed first when NeedsUpdate is set; then each outline point becomes one
        /// vertex in CurrentColor.
        /// </summary>
        private ColoredVertex[] BuildVertices() {
            if (NeedsUpdate) {
                ComputeBoundsFor(outline);
            }
            ColoredVertex[] vertices = new ColoredVertex[outline.Count];
            for (int i = 0; i < outline.Count; i++) {
                vertices[i] = new ColoredVertex(outline[i], CurrentColor);
            }
            return vertices;
        }

        /// <summary>
        /// With no handles it creates them; otherwise it only updates existing handles when the
        /// camera zoom changed or the item is dirty.
        /// </summary>
        protected override void OnChildrenChanged() {
            if (Handles.Count == 0) {
                bool full = this.startAngle == 0d && this.endAngle == 6.283185307179586;
                double start = Tolerances.ToDegrees(this.startAngle);
                double end = Tolerances.ToDegrees(this.endAngle);
                // Handles 0 to 3 sit at the axis ends at -Weight, plus 90, 180 and 270 degrees, at
                // half height or half width; each is added for a full sweep or when its degree
                // value lies between start and end.
                Point3D point = VectorMath.PolarOffset(Points.First(), -Weight, height / 2d);
                if (full || (start <= 360d && end >= 360d)) {
                    Handles.Add(new RingMarker(point, Context, 0));
                }
                point = VectorMath.PolarOffset(Points.First(), -Weight + 90d, width / 2d);
                if (full || (start <= 270d && end >= 270d)) {
                    Handles.Add(new RingMarker(point, Context, 1));
                }
                point = VectorMath.PolarOffset(Points.First(), -Weight + 180d, height / 2d);
                if (full || (start <= 180d && end >= 180d)) {
                    Handles.Add(new RingMarker(point, Context, 2));
                }
                point = VectorMath.PolarOffset(Points.First(), -Weight + 270d, width / 2d);
                if (full || (start <= 90d && end >= 90d)) {
                    Handles.Add(new RingMarker(point, Context, 3));
                }
                // The center handle, tag 4, is always added; tags 5 and 6 mark the outline's first
                // and last points when the sweep does not begin at 0 or end at 2π.
                Handles.Add(new RingMarker(Points.First(), Context, 4));
                if (this.startAngle != 0d) {
                    Handles.Add(new RingMarker(outline.First(), Context, 5));
                }
                if (this.endAngle != 6.283185307179586) {
                    Handles.Add(new RingMarker(outline.Last(), Context, 6));
                }
                return;
            }
            if (Zoom != Context.Context.Camera().GetZoom() || IsDirty) {
                Zoom = Context.Context.Camera().GetZoom();
                foreach (RingMarker handle in Handles) {
                    handle.Update();
                }
            }
        }

        /// <summary>
        /// CachedBounds is cleared after ComputeBoundsFor so ComputeBounds3 starts from an empty
        /// cache.
        /// </summary>
        protected override void ComputeBounds() {
            ComputeBoundsFor(outline);
            CachedBounds = Rect.Empty;
            this.ComputeBounds3();
        }

        /// <summary>
        /// Walks the outline segments, using IsNearSegment with BaseScale as a first filter and
        /// then requiring the exact distance to be under AltScale; an empty outline never hits.
        /// </summary>
        public override bool HitTest(Point3D point) {
            if (outline.Count > 0) {
                Point3D previous = outline.First();
                for (int i = 1; i < outline.Count; i++) {
                    Point3D current = outline[i];
                    if (Tolerances.IsNearSegment(previous, current, point, DrawingItem.BaseScale)) {
                        double distance = Tolerances.DistanceToSegment(point, previous, current);
                        object[] values = new object[2];
                        values[0] = distance;
                        values[1] = DrawingItem.AltScale;
                        Logger2.Debug(values);
                        if (distance < DrawingItem.AltScale) {
                            return true;
                        }
                    }
                    previous = current;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the positions of all handles except the one at index, counted in Handles order.
        /// </summary>
        public override List<Point3D> GetPoints(int index) {
            List<Point3D> points = new List<Point3D>();
            int i = 0;
            foreach (RingMarker handle in Handles) {
                if (i != index) {
                    points.Add(handle.GetPosition());
                }
                i = i + 1;
            }
            return points;
        }

        /// <summary>
        /// Tag 4 moves the whole item; tags 0 to 3 reset the rotation from the dragged point's
        /// angle and set the matching axis to twice its distance from the center.
        /// </summary>
        public override void OnPointChanged(int index, Point3D offset) {
            base.OnPointChanged(index, offset);
            RingMarker handle = Handles[index];
            if ((int)handle.Tag() == 4) {
                this.Translate3(offset, true);
                return;
            }
            if ((int)handle.Tag() < 4) {
                // The new handle position is the old one plus the drag offset; for tag 1 the
                // rotation is that angle negated plus 90, so the dragged quadrant ends up under
                // the cursor.
                Point3D target = VectorMath.Add(Handles[index].GetPosition(), (Vector3D)offset);
                double angle = VectorMath.Angle(Points.First(), target);
                double distance = VectorMath.Distance(Points.First(), target);
                if ((int)handle.Tag() == 0) {
                    Weight = -angle;
                    height = 2d * distance;
                } else if ((int)handle.Tag() == 1) {
                    Weight = -angle + 90d;
                    width = 2d * distance;
                } else if ((int)handle.Tag() == 2) {
                    Weight = -angle + 180d;
                    height = 2d * distance;
                } else if ((int)handle.Tag() == 3) {
                    Weight = -angle + 270d;
                    width = 2d * distance;
                }
            }
            // Handles are cleared so OnChildrenChanged rebuilds them at their new positions before
            // the layout update.
            Handles.Clear();
            this.OnChildrenChanged();
            IsDirty = true;
            this.UpdateLayout();
        }

        /// <summary>
        /// Reads child elements until the reader returns above the starting depth; center, width,
        /// height and rotation are matched by name, and unnamed or unmatched elements go to ReadId.
        /// </summary>
        protected override void OnRecordApplied(IPropertyBag record) {
            int depth = record.Depth();
            do {
                record.Read();
                if (record.NodeType() == RecordNodeType.Element) {
                    string name = record.Name();
                    if (name == null) {
                        this.ReadId(record);
                    } else if (name == StringDecoder.DecryptString2(687115647)) {
                        Points.Add(record.ReadPoint());
                    } else if (name == StringDecoder.DecodeString2(1906432790)) {
                        width = record.ReadDouble();
                    } else if (name == StringDecoder.DecodeString(540081740)) {
                        height = record.ReadDouble();
                    } else if (name == StringDecoder.DecodeString4(1467998880)) {
                        Weight = record.ReadDouble();
                    } else {
                        this.ReadId(record);
                    }
                }
            } while (record.Depth() >= depth);
        }

        /// <summary>
        /// Writes center, width, height and rotation; the sweep angles are not part of this record.
        /// </summary>
        protected override void OnRecordRead(IPropertyBag record) {
            record.Write(StringDecoder.DecodeString(540081739), Points.First());
            record.Write(StringDecoder.DecodeString2(1906432790), width);
            record.Write(StringDecoder.DecodeString3(1540053088), height);
            record.Write(StringDecoder.DecodeString6(224054043), Weight);
        }

        /// <summary>
        /// Angles are read in the radians OnSave wrote; the boolean property is read and discarded
        /// to keep the stream aligned.
        /// </summary>
        protected override void OnLoadProperty(BinaryReader reader, string name, DrawingDocument document) {
            if (name == StringDecoder.DecryptString2(687115647)) {
                Points.Add(BinaryHelper.ReadPoint(reader));
            } else if (name == StringDecoder.DecryptString(1890623833)) {
                width = reader.ReadDouble();
            } else if (name == StringDecoder.DecodeString5(1434660788)) {
                height = reader.ReadDouble();
            } else if (name == StringDecoder.DecodeString(540082136)) {
                Weight = reader.ReadDouble();
            } else if (name == StringDecoder.Decrypt(957506057)) {
                this.startAngle = reader.ReadDouble();
            } else if (name == StringDecoder.DecryptString2(687115498)) {
                this.endAngle = reader.ReadDouble();
            } else if (name == StringDecoder.DecryptString(1890623724)) {
                reader.ReadBoolean();
            }
        }

        /// <summary>
        /// Writes six named values in order: center, width, height, rotation and both angles in
        /// radians.
        /// </summary>
        protected override void OnSave(BinaryWriter writer) {
            BinaryHelper.WritePoint(writer, StringDecoder.Decrypt(957506539), Points[0]);
            BinaryHelper.WriteDouble(writer, StringDecoder.ResolveString(1017064723), width);
            BinaryHelper.WriteDouble(writer, StringDecoder.Decrypt(957506538), height);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString3(1540053089), Weight);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecryptString(1890623689), this.startAngle);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString4(1467999227), this.endAngle);
        }

        /// <summary>
        /// Shifts every outline point by the offset and clears the cached bounds before recomputing
        /// them, then always returns true.
        /// </summary>
        protected override bool CanAddPoint(Point3D offset) {
            for (int i = 0; i < outline.Count; i++) {
                Point3D point = outline[i];
                outline[i] = new Point3D(point.X + offset.X, point.Y + offset.Y, point.Z + offset.Z);
            }
            CachedBounds = Rect.Empty;
            ComputeBoundsFor(outline);
            return true;
        }

        /// <summary>
        /// Transforms the outline directly, then derives the new rotation by transforming the
        /// center and a point half the height along the old rotation and measuring the angle
        /// between them.
        /// </summary>
        protected override bool CanTransform(Matrix3D matrix) {
            for (int i = 0; i < outline.Count; i++) {
                outline[i] = matrix.Transform(outline[i]);
            }
            Point3D center = VectorMath.Copy(Points.First());
            Point3D axisPoint = VectorMath.PolarOffset(Points.First(), Weight, height / 2d);
            center = matrix.Transform(center);
            axisPoint = matrix.Transform(axisPoint);
            Weight = VectorMath.Angle(center, axisPoint);
            CachedBounds = Rect.Empty;
            ComputeBoundsFor(outline);
            return true;
        }

        /// <summary>
        /// Mirroring reflects the rotation about the axis angle and the sweep angles, swapping
        /// start and end; Reset2 then rebuilds from the new values.
        /// </summary>
        public override DrawingItem Transformed(Line2 axis, bool copy) {
            // The start angle is saved because the result's angles are computed from this item's
            // values after the base call.
            double start = this.startAngle;
            ArcShape4 result = (ArcShape4)base.Transformed(axis, copy);
            // Rotation is reflected about the axis angle: a slope of 1 gives 45 degrees, so Weight
            // becomes 90 minus Weight, and a vertical axis gives 180 minus Weight.
            result.Weight = 2d * (axis.IsVertical ? 90d : Tolerances.ToDegrees(Math.Atan(axis.Slope))) - result.Weight;
            // The sweep is mirrored and reversed, so 0 to π/2 becomes 3π/2 to 2π.
            result.startAngle = 6.283185307179586 - this.endAngle;
            result.endAngle = 6.283185307179586 - start;
            result.Reset2();
            return result;
        }

        /// <summary>
        /// A point counts as on the arc if it is near a vertex, near the segment by the
        /// triangle-sum test, or near its projection between the segment's ends.
        /// </summary>
        public override bool BinaryIO(Point3D point) {
            List<PointList> strokes = this.GetStrokes();
            foreach (PointList stroke in strokes) {
                for (int i = 0; i < stroke.Count - 1; i++) {
                    if (VectorMath.Distance(stroke[i], point) < DrawingItem.DefaultSpacing) {
                        return true;
                    }

                    if (VectorMath.Distance(stroke[i + 1], point) < DrawingItem.DefaultSpacing) {
                        return true;
                    }

                    // For a point on the segment the two partial distances add up to the segment
                    // length, so with ends (0,0) and (4,0) and point (1,0) the difference is 4 -
                    // (1 + 3) = 0.
                    double difference = VectorMath.Distance(stroke[i], stroke[i + 1]) - (VectorMath.Distance(point, stroke[i]) + VectorMath.Distance(point, stroke[i + 1]));
                    if (Math.Abs(difference) < DrawingItem.DefaultSpacing) {
                        return true;
                    }

                    var projected = new Line2(stroke[i], stroke[i + 1]).ProjectPoint(point);
                    if (VectorMath.Distance(projected, point) < DrawingItem.DefaultSpacing
                        && Math.Abs(VectorMath.Distance(stroke[i], projected) + VectorMath.Distance(projected, stroke[i + 1]) - VectorMath.Distance(stroke[i], stroke[i + 1])) < DrawingItem.DefaultSpacing) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Intersects each linked segment with the other item and keeps only candidates that both
        /// items accept as lying on themselves.
        /// </summary>
        public override List<Point3D> GetIntersectionPoints(DrawingItem other) {
            List<DrawingItem> segments = this.LinkSegments();
            List<Point3D> points = new List<Point3D>();
            foreach (DrawingItem item in segments) {
                List<Point3D> candidates = item.GetIntersectionPoints(other);
                foreach (Point3D candidate in candidates) {
                    if (this.BinaryIO(candidate) && other.BinaryIO(candidate)) {
                        points.Add(candidate);
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// When the point hits the arc, each linked segment is split there without recursing and
        /// all pieces are returned; otherwise the base split runs.
        /// </summary>
        public override List<DrawingItem> SplitAt(Point3D point, bool recurse = true) {
            if (this.HitTest(point)) {
                List<DrawingItem> segments = this.LinkSegments();

                List<DrawingItem> parts = new List<DrawingItem>();

                foreach (DrawingItem item in segments) {
                    parts.AddRange(item.SplitAt(point, false));
                }
                return parts;
            }
            return base.SplitAt(point, true);
        }

        /// <summary>
        /// Replaces the arc with one line item per outline segment, so n points give n-1 lines,
        /// moving them into this item's layer.
        /// </summary>
        public override List<DrawingItem> AsList() {
            List<DrawingItem> items = new List<DrawingItem>();
            List<PointList> strokes = this.GetStrokes();
            foreach (PointList stroke in strokes) {
                for (int i = 0; i < stroke.Count - 1; i++) {
                    LineItem segment = new LineItem(StringDecoder.DecodeString4(1467998781), Context, true);
                    segment.AddPoint(stroke[i]);
                    segment.AddPoint(stroke[i + 1]);
                    items.Add(segment);
                }
            }
            // The arc is removed from its layer only when at least one segment was produced.
            if (items.Count > 0) {
                ShapeGroup2 layer = this.Layer;
                layer.RemoveItem(this);
                foreach (DrawingItem item in items) {
                    item.Layer = layer;
                    item.Finish();
                }
            }
            return items;
        }

        /// <summary>
        /// Draws to a PDF page, skipping items whose bounds lie wholly outside the clip rectangle.
        /// </summary>
        protected override void RenderFallback(XGraphics graphics, double penWidth, GraphicsUnit unit, double scale, Rect clip) {
            if (!clip.Contains(Bounds) && !clip.IntersectsWith(Bounds)) {
                return;
            }
            XPen pen = new XPen(XColor.FromArgb(StrokeColor.A, StrokeColor.R, StrokeColor.G, StrokeColor.B), penWidth);
            // A full sweep is drawn as a native ellipse rotated by -Weight about the center, with
            // y flipped against the page height divided by scale; height spans the x extent and
            // width the y extent, matching ComputeOutline.
            if (this.startAngle == 0d && this.endAngle == 6.283185307179586) {
                Point3D first = Points[0];
                XSize pageSize = graphics.PageSize;
                Point3D center = new Point3D(first.X, this.FromPoints(pageSize.Height / scale, unit) - Points[0].Y, 0d);
                // Save and Restore keep the rotation from affecting later drawing on the same
                // page.
                graphics.Save();
                graphics.RotateAtTransform(-Weight, this.ToPageCoords(Points[0].X, Points[0].Y, unit, scale));
                graphics.DrawEllipse(pen, this.ToPoints(center.X - height / 2d, unit), this.ToPoints(center.Y - width / 2d, unit), this.ToPoints(height, unit), this.ToPoints(width, unit));
                graphics.Restore();
            } else {
                List<PointList> strokes = this.GetStrokes();
                if (strokes.Count > 0) {
                    foreach (PointList stroke in strokes) {
                        XPoint[] points = new XPoint[stroke.Count];
                        int i = 0;
                        foreach (Point3D point in stroke) {
                            points[i++] = this.ToPageCoords(point.X, point.Y, unit, scale);
                        }
                        // A stroke whose first and last page points coincide is drawn as a
                        // polygon; otherwise as open lines.
                        if (points[0] == points[points.Length - 1]) {
                            graphics.DrawPolygon(pen, points);
                        } else {
                            graphics.DrawLines(pen, points);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the font's Size; neither key parameter is read.
        /// </summary>
        internal static double GetFontSize(System.Drawing.Font font, int key1, int key2)
        {
            return font.Size;
        }

        /// <summary>
        /// Converts the vector to a point with the same coordinates; neither key parameter is read.
        /// </summary>
        internal static Point3D ToPoint3D(Vector3D vector, int key1, int key2)
        {
            return (Point3D)vector;
        }
    }
}
