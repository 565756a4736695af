/*
 * Models a drilling cut that sits on a contour path and turns it into two render meshes, a
 * wireframe bounds cuboid and an outline segment. A start point is placed on the contour, either
 * by a length along it (UpdateAngle) or by snapping a picked point (CanAddPoint). UpdateEndPoint
 * then offsets an end point sideways from the contour by the stored length. RefreshIfNeeded turns
 * the start and end points, diameter, depth and top height into triangles. It either clips the
 * shape against the contour or builds a full-depth channel, and isActive picks how the clip points
 * are found. OnInvalidate later uploads the built buffers. Save and load go through keyed values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Drill operation shape with six editable attributes, mesh building and keyed save and load;
    /// most setters only store values, and the mesh changes only when RefreshIfNeeded runs.
    /// </summary>
    public class DrillOperation2 : Shape2
    {
        #region Private Members...
        /// <summary>
        /// When true, the top is clipped to the contour and walls are added around it; when false,
        /// a sloped channel is built down to topZ - depth.
        /// </summary>
        bool trimToContour;
        /// <summary>
        /// Main mesh; GetEdges returns it, and Intersects hit-tests only against it.
        /// </summary>
        RenderBatch primaryMesh;
        /// <summary>
        /// Bottom and wall faces; bounds include it only when it holds faces, and OnInvalidate
        /// uploads it only then.
        /// </summary>
        RenderBatch secondaryMesh;
        /// <summary>
        /// Faces copied by clones and transformed with the shape; RefreshIfNeeded never fills this
        /// list.
        /// </summary>
        List<MeshFace> faces;
        /// <summary>
        /// Contour outline segment; RefreshIfNeeded releases it and creates a new one, and
        /// OnInvalidate sets its topology.
        /// </summary>
        BufferSlot outlineSlot;
        /// <summary>
        /// Wireframe cuboid around Bounds3D; ComputeBounds disposes and rebuilds it.
        /// </summary>
        CuboidModel boundsModel;
        /// <summary>
        /// Path the operation is placed on; startPoint is located on it, and BuildOutline and
        /// IntersectSegment clip against clones of it.
        /// </summary>
        SegmentPath contour;
        /// <summary>
        /// Full width across the axis; each side corner is offset by half of it.
        /// </summary>
        double diameter;
        /// <summary>
        /// Subtracted from topZ to give the Z of every low point.
        /// </summary>
        double depth;
        /// <summary>
        /// Distance from startPoint to endPoint, perpendicular to the contour at the start point.
        /// </summary>
        double length;
        /// <summary>
        /// Z given to the four top corners in RefreshIfNeeded.
        /// </summary>
        double topZ;
        /// <summary>
        /// Point on the contour where the operation starts; it is moved by IsNear, UpdateAngle and
        /// CanAddPoint.
        /// </summary>
        Point3D startPoint;
        /// <summary>
        /// Computed by UpdateEndPoint; its Z always equals startPoint's Z.
        /// </summary>
        Point3D endPoint;
        /// <summary>
        /// Set by OnActivated and cleared by OnDeactivated; while true, RefreshIfNeeded finds clip
        /// points with IntersectSegment instead of BuildOutline.
        /// </summary>
        bool isActive;
        /// <summary>
        /// Set by CanAddPoint when the final start point differs from the snapped target;
        /// OnDeactivated acts on it once and then clears it.
        /// </summary>
        bool pendingRemove;
        /// <summary>
        /// Length along the contour last given to UpdateAngle; it is stored even when the contour
        /// check makes UpdateAngle return early.
        /// </summary>
        double position;
        #endregion
        public SegmentPath Points2() { return contour; }
        public void SetContour(SegmentPath value) { contour = value; }
        public void SetDiameter(double value) { diameter = value; }
        public void SetDepth(double value) { depth = value; }
        /// <summary>
        /// Writes the length field, the offset distance UpdateEndPoint uses; nothing is rebuilt
        /// here.
        /// </summary>
        public void SetArcRadius(double value) { length = value; }
        public void SetTopZ(double value) { topZ = value; }
        public double Layout() { return position; }
        /// <summary>
        /// Goes through UpdateAngle, so the start and end points move only when the value differs
        /// from the stored position.
        /// </summary>
        public void SetAngle(double value) { UpdateAngle(value); }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of element.</param>
        public DrillOperation2(string name, GeometryManager manager, BufferPool pool, bool enabled = true) : base(name, manager, pool, enabled)
        {
            // Both meshes are attached to the same manager and pool passed to the base shape.
            LayoutState = ShapeKind.DrillOperation;
            faces = new List<MeshFace>();
            primaryMesh = new RenderBatch();
            primaryMesh.Attach(manager, pool);
            secondaryMesh = new RenderBatch();
            secondaryMesh.Attach(manager, pool);

            // A label equal to this fixed string is replaced by translated text, a separator and
            // the next number from LayoutBase.TakeNextNumber, so each new default shape gets its
            // own label.
            if (Label == StringDecoder.DecodeString5(1122166639))
                Label = Localizer.ResourceLookup.GetTranslation(StringDecoder.DecodeString2(673209582)) + StringDecoder.DecodeString2(673209475) + LayoutBase.TakeNextNumber().ToString();
        }

        public override void Dispose()
        {
            // Meshes, bounds model and outline segment are released before the base shape disposes
            // itself.
            ReleaseResources();

            base.Dispose();
        }
        /// <summary>
        /// Clears both meshes, disposes the cuboid and releases the outline segment; OnCopied
        /// reuses it before taking another shape's data.
        /// </summary>
        void ReleaseResources()
        {
            if (primaryMesh != null) { primaryMesh.Reset(); }

            if (secondaryMesh != null) { secondaryMesh.Reset(); }

            if (boundsModel != null) { boundsModel.Dispose(); }

            if (primaryMesh != null) { Context.ReleaseSegment(outlineSlot); }
        }
        protected override object CreateInstance(bool enabled)
        {
            // The constructor gives the copy its own fresh primary mesh, which stays empty until
            // the copy is rebuilt; only the secondary mesh and the contour are cloned.
            DrillOperation2 copy = new DrillOperation2(StringDecoder.ResolveString2(2082973737), Context, StyleContext, enabled);

            copy.secondaryMesh = secondaryMesh.Clone();

            copy.contour = contour.Clone();
            // The copy's new list gets the same face elements, appended with AddRange.
            copy.faces.AddRange(faces);

            copy.trimToContour = this.trimToContour;
            copy.diameter = diameter;
            copy.depth = depth;
            copy.length = length;
            copy.topZ = this.topZ;
            copy.startPoint = startPoint;
            copy.endPoint = endPoint;
            copy.isActive = isActive;
            copy.pendingRemove = pendingRemove;
            copy.position = position;

            return copy;
        }
        /// <summary>
        /// Loads another drill operation's state into this instance, then calls Commit and the base
        /// handler in that order.
        /// </summary>
        protected override void OnCopied(Shape2 source)
        {
            DrillOperation2 other = (DrillOperation2)source;
            // Frees this instance's current meshes and segment before the other shape's secondary
            // mesh and contour are cloned in.
            ReleaseResources();
            secondaryMesh = other.secondaryMesh.Clone();

            this.contour = other.contour.Clone();
            // AddRange appends, so any faces already in this list stay ahead of the copied ones.
            faces.AddRange(other.faces);
            this.trimToContour = other.trimToContour;
            diameter = other.diameter;
            depth = other.depth;
            length = other.length;

            this.topZ = other.topZ;
            startPoint = other.startPoint;
            endPoint = other.endPoint;
            isActive = other.isActive;
            pendingRemove = other.pendingRemove;
            position = other.position;
            Commit();
            base.OnCopied(source);
        }
        /// <summary>
        /// Returns a blank enabled instance on the same context and style; none of this shape's
        /// geometry is carried over.
        /// </summary>
        protected override Shape2 CreateSnapshot()
        { return new DrillOperation2(StringDecoder.ResolveString(1296867048), Context, StyleContext, true); }

        /// <summary>
        /// Labels for attribute slots 0 to 5, in the same order GetAttribute and TryUpdate use; any
        /// other index gets the default text.
        /// </summary>
        public override string GetLabel(int index)
        {
            switch (index)
            {
                case 0: return StringDecoder.DecodeString3(1419167233);
                case 1: return StringDecoder.ResolveString3(1195819542);
                case 2: return StringDecoder.DecodeString2(673209577);
                case 3: return StringDecoder.DecodeString4(877434096);
                case 4: return StringDecoder.DecodeString5(1122166578);
                case 5: return StringDecoder.DecodeString3(1419167330);
                default: return StringDecoder.ResolveString3(1195819591);
            }
        }
        /// <summary>
        /// Slot order: trim flag, diameter, length, depth, selection, fill color; any other index
        /// returns null.
        /// </summary>
        public override object GetAttribute(int index)
        {
            switch (index)
            {
                case 0: return trimToContour;
                case 1: return diameter;
                case 2: return length;
                case 3: return depth;
                case 4: return IsSelected;
                case 5: return FillColor2;
                default: return null;
            }
        }
        /// <summary>
        /// Applies one attribute edit. Each numeric slot changes only when the new value differs.
        /// It then calls IsNear(startPoint) so endPoint is recomputed from the new setting before
        /// the mesh is rebuilt. Slot 4 returns false early and skips the shared tail. Every other
        /// index, unknown ones included, marks the shape, calls the base update, rebuilds again and
        /// returns true.
        /// </summary>
        public override bool TryUpdate(int index, object value)
        {
            switch (index)
            {
                // Casts straight to bool, so a value of another type throws; the flag only
                // switches which RefreshIfNeeded branch builds the mesh.
                case 0: { trimToContour = (bool)value; RefreshIfNeeded(); Context.Device().RequestRedraw(); break; }
                case 1:
                    {
                        // The current diameter is passed as the second argument to
                        // ConvertToDouble, and the result goes through MeshBuilder.AbsoluteValue
                        // before it is compared.
                        double newDiameter = MeshBuilder.AbsoluteValue(ValueConverter2.ConvertToDouble(value, diameter), 467, 457);

                        if (newDiameter != diameter)
                        {
                            diameter = newDiameter;
                            IsNear(startPoint);

                            RefreshIfNeeded();
                            Context.Device().RequestRedraw();
                        }

                        break;
                    }
                case 2:
                    {
                        // Converted the same way as the diameter; the new length becomes the
                        // offset UpdateEndPoint uses when IsNear runs below.
                        double newLength = MeshBuilder.AbsoluteValue(ValueConverter2.ConvertToDouble(value, length), 381, 359);

                        if (newLength != length)
                        {
                            length = newLength;
                            IsNear(startPoint);

                            RefreshIfNeeded();
                            Context.Device().RequestRedraw();
                        }

                        break;
                    }
                case 3:
                    {
                        // Depth sets how far below topZ the low points sit once the mesh is
                        // rebuilt.
                        double newDepth = MeshBuilder.AbsoluteValue(ValueConverter2.ConvertToDouble(value, depth), 853, 847);

                        if (newDepth != depth)
                        {
                            depth = newDepth;
                            IsNear(startPoint);

                            RefreshIfNeeded();
                            Context.Device().RequestRedraw();
                        }

                        break;
                    }
                case 4:
                    {
                        // Returns false both when the selection is unchanged and after changing
                        // it, so this slot never reaches the shared tail below.
                        if (IsSelected == (bool)value) { return false; }

                        // OnRendered runs before the flag changes and OnChanged runs after it, and
                        // only while the shape is enabled.
                        if (Enabled) { OnRendered(); }
                        IsSelected = (bool)value;
                        // When a renderer exists, the fill color follows its group color as
                        // selection changes.
                        if (Renderer() != null) { FillColor2 = Renderer().GetGroupColor(); }

                        if (Enabled) { OnChanged(EventArgs.Empty); RefreshIfNeeded(); }

                        return false;
                    }
                case 5:
                    {
                        // The color is replaced only when Validator.IsDifferentColor reports a
                        // difference from the current FillColor2.
                        if (Validator.IsDifferentColor(DelegateRemover.ConvertToColor(value), FillColor2, 792, 775))
                        {
                            if (Enabled) { OnRendered(); }
                            FillColor2 = DelegateRemover.ConvertToColor(value);
                            if (Enabled) { OnChanged(EventArgs.Empty); RefreshIfNeeded(); }
                        }

                        break;
                    }
            }

            IsInitialized = true;
            RedrawPending = true;

            base.TryUpdate(index, value);
            RefreshIfNeeded();
            return true;
        }
        public override int GetCount() { return 6; }
        /// <summary>
        /// Selection swaps the two index sets: a selected shape outlines slot 5 and uses the base
        /// face indices, and an unselected one does the reverse.
        /// </summary>
        public override int[] GetOutlineIndices()
        { return IsSelected ? new int[] { 5 } : base.GetOutlineIndices(); }
        public override int[] GetFaceIndices()
        { return IsSelected ? base.GetFaceIndices() : new int[] { 5 }; }

        /// <summary>
        /// Only the primary mesh is returned; the secondary mesh is not listed as an edge batch.
        /// </summary>
        public override List<RenderBatch> GetEdges()
        {
            List<RenderBatch> edges = new List<RenderBatch>();
            edges.Add(primaryMesh);
            return edges;
        }

        /// <summary>
        /// Puts startPoint at the given point and recomputes endPoint from the contour segment that
        /// FindSegmentIndex returns for it. It returns early for a null or empty contour and for a
        /// contour made of one open segment, and then leaves startPoint unchanged.
        /// </summary>
        public void IsNear(Point3D point)
        {
            if (contour == null) { return; }
            if (contour.Count == 0) { return; }
            if (contour.Count == 1 && !contour[0].IsClosed) { return; }

            startPoint = point;
            int segmentIndex = contour.FindSegmentIndex(startPoint);
            UpdateEndPoint(segmentIndex);
        }
        /// <summary>
        /// Moves startPoint to the point at the given length along the contour; FindPointAtLength
        /// writes startPoint through the ref and returns the segment index UpdateEndPoint needs.
        /// </summary>
        public void UpdateAngle(double value)
        {
            if (position != value)
            {
                position = value;
                if (contour == null) { return; }
                if (contour.Count == 0) { return; }
                if (contour.Count == 1 && !contour[0].IsClosed) { return; }

                int segmentIndex = contour.FindPointAtLength(value, ref startPoint);
                UpdateEndPoint(segmentIndex);
            }
        }
        /// <summary>
        /// Sets endPoint perpendicular to the contour at startPoint, pointing away from the
        /// contour's inside, then rebuilds. An index of -1 leaves endPoint as it was, but
        /// RefreshIfNeeded still runs.
        /// </summary>
        void UpdateEndPoint(int segmentIndex)
        {
            if (segmentIndex != -1)
            {
                double angle = 0;

                // For a circle or arc, the bearing from the center to startPoint minus 90 gives
                // the tangent direction; for a straight segment, the tangent is the segment's own
                // bearing.
                if (contour[segmentIndex].IsClosed || contour[segmentIndex].IsCurved)
                    angle = PointMath.BearingTo(contour[segmentIndex].CenterPoint, startPoint) - 90;
                else
                    angle = PointMath.BearingTo(contour[segmentIndex].StartPoint, contour[segmentIndex].EndPoint);

                // The end point is first placed on the +90 side at the full length.
                endPoint = PointMath.PolarOffset(startPoint, angle + 90, length);
                // A probe at one tenth of the length, e.g. 5 for a length of 50, checks which side
                // the +90 offset points to; if it is inside the contour, the opposite side is
                // used, but only when that side is outside.
                Point3D probe = PointMath.PolarOffset(startPoint, angle + 90, length / 10);
                if (contour.Surrounds(probe))
                {
                    Point3D opposite = PointMath.PolarOffset(startPoint, angle - 90, length);
                    if (!contour.Surrounds(opposite)) { endPoint = opposite; }
                }

                // endPoint takes startPoint's Z, so the axis lies level.
                ItemListView.SetDepth(ref endPoint, ArcShape3.ExtractZ(ref startPoint, 561, 592), 885, 837);
            }

            RefreshIfNeeded();
        }

        public override void OnActivated()
        {
            isActive = true;

            base.OnActivated();
        }
        /// <summary>
        /// A move left pending by CanAddPoint raises the change and detaches the renderer once; the
        /// flag is then cleared and the mesh is rebuilt with isActive already false.
        /// </summary>
        public override void OnDeactivated()
        {
            isActive = false;

            if (pendingRemove)
            {
                RaiseChanged(); DetachRenderer();
            }

            pendingRemove = false;
            RefreshIfNeeded();

            base.OnDeactivated();
        }
        /// <summary>
        /// Rebuilds all geometry from startPoint, endPoint, diameter, depth and topZ, then updates
        /// bounds, the cuboid and the outline segment. The four corners lie half the diameter to
        /// each side of the two axis points, at height topZ. Which contour clip and which face set
        /// are used depends on isActive and trimToContour.
        /// </summary>
        protected override void RefreshIfNeeded()
        {
            double angle = PointMath.BearingTo(startPoint, endPoint);

            // Only values of 360 or more are folded, e.g. 370 becomes 10; negative bearings are
            // left as they are.
            while (angle >= 360) { angle -= 360; }

            // With a diameter of 8, each corner sits 4 units to the left (+90) or right (-90) of
            // its axis point.
            Point3D endLeft = PointMath.PolarOffset(endPoint, angle + 90, diameter / 2);
            Point3D startLeft = PointMath.PolarOffset(startPoint, angle + 90, diameter / 2);
            Point3D endRight = PointMath.PolarOffset(endPoint, angle - 90, diameter / 2);
            Point3D startRight = PointMath.PolarOffset(startPoint, angle - 90, diameter / 2);

            ItemListView.SetDepth(ref endLeft, topZ, 233, 217);
            ItemListView.SetDepth(ref startLeft, topZ, 184, 136);
            ItemListView.SetDepth(ref endRight, topZ, 842, 890);
            ItemListView.SetDepth(ref startRight, topZ, 388, 436);

            Point3D first = default(Point3D), last = default(Point3D);

            bool built = false;
            if (!isActive)
            {
                // The contour part between the left edge's hit and the right edge's hit; it is
                // empty when either edge misses, and then neither mesh is rebuilt here.
                SegmentPath outline = BuildOutline(endLeft, startLeft, endRight, startRight);

                if (outline.Count > 0)
                {
                    if (trimToContour)
                    {
                        first = outline.GetFirst().StartPoint; last = outline.GetLast().EndPoint;
                        // When both ends of the clipped outline are the same point, the start
                        // corners are used as the cut points and the outline is stretched to them,
                        // so the closing arcs don't start and end at one spot.
                        if (ScriptEditorControl.ArePointsEqual(first, last, 505, 405)) { first = startLeft; last = startRight; outline.GetFirst().SetStartPoint(startLeft); outline.GetLast().SetEndPoint(startRight); }

                        // These three arcs close the trimmed outline from the last cut point
                        // through the far corners, so ToPolylines gets a closed loop to turn into
                        // triangles.
                        outline.Add(new Arc2(last, endRight, null));
                        outline.Add(new Arc2(endRight, endLeft, null));
                        outline.Add(new Arc2(endLeft, first, null));
                        // Each polyline is read as one triangle from its first three points,
                        // facing +Z.
                        List<Point3D[]> triangles = outline.ToPolylines();

                        // This branch locks the mesh, as the other branches do.
                        lock (primaryMesh)
                        {
                            // Reset and Clear run inside the lock, so the old faces are never
                            // mixed with the new ones.
                            primaryMesh.Reset();
                            primaryMesh.Clear();
                            foreach (Point3D[] triangle in triangles) { primaryMesh.Add(new MeshFace(triangle[0], triangle[1], triangle[2], new Point3D(0, 0, 1))); }
                            primaryMesh.ApplyColor(FillColor2);
                            primaryMesh.RebuildBuffers();
                        }
                        built = true;
                    }
                    else
                    {
                        first = outline.GetFirst().StartPoint;
                        last = outline.GetLast().EndPoint;
                        // The same start-corner fallback as the trimmed branch, but here the
                        // outline is not changed because only the two end points are used.
                        if (ScriptEditorControl.ArePointsEqual(first, last, 236, 128)) { first = startLeft; last = startRight; }

                        // Low copies keep X and Y and sit at topZ - depth, e.g. Z -5 for topZ 0
                        // and depth 5.
                        Point3D lowEndLeft = new Point3D(CoordinateReader.GetXCoordinate(ref endLeft, 590, 553), MainWindow.ReadPointY(ref endLeft, 351, 369), topZ - depth);
                        Point3D lowEndRight = new Point3D(CoordinateReader.GetXCoordinate(ref endRight, 808, 847), MainWindow.ReadPointY(ref endRight, 1005, 963), topZ - depth);
                        Point3D lowFirst = new Point3D(CoordinateReader.GetXCoordinate(ref first, 197, 162), MainWindow.ReadPointY(ref first, 560, 542), topZ - depth);
                        Point3D lowLast = new Point3D(CoordinateReader.GetXCoordinate(ref last, 139, 236), MainWindow.ReadPointY(ref last, 811, 773), topZ - depth);

                        lock (primaryMesh)
                        {
                            primaryMesh.Reset();
                            primaryMesh.Clear();
                            // Four triangles fan out from the axis points startPoint and endPoint
                            // to the low points, giving sloped faces on both sides.
                            primaryMesh.Add(new MeshFace(startPoint, lowEndLeft, endPoint));
                            primaryMesh.Add(new MeshFace(lowEndLeft, startPoint, lowFirst));
                            primaryMesh.Add(new MeshFace(startPoint, endPoint, lowEndRight));
                            primaryMesh.Add(new MeshFace(lowEndRight, lowLast, startPoint));
                            primaryMesh.ApplyColor(FillColor2);
                            primaryMesh.RebuildBuffers();
                        }

                        lock (secondaryMesh)
                        {
                            secondaryMesh.Reset();
                            secondaryMesh.Clear();
                            // Two bottom triangles facing -Z span the four low points, and a third
                            // joins endPoint to the low far corners.
                            secondaryMesh.Add(new MeshFace(lowFirst, lowLast, lowEndLeft, new Point3D(0, 0, -1)));
                            secondaryMesh.Add(new MeshFace(lowLast, lowEndLeft, lowEndRight, new Point3D(0, 0, -1)));
                            secondaryMesh.Add(new MeshFace(endPoint, lowEndLeft, lowEndRight));
                            secondaryMesh.ApplyColor(FillColor2);
                            // Only this branch attaches the secondary mesh again, to the current
                            // context and style, before its buffers are rebuilt.
                            secondaryMesh.Attach(Context, StyleContext);
                            secondaryMesh.RebuildBuffers();
                        }
                    }
                }
            }
            else
            {
                // While active, each side edge is cut against the contour near its end corner; a
                // side with no hit falls back to its start corner.
                bool foundFirst = false;
                bool foundLast = false;
                first = IntersectSegment(endLeft, startLeft, ref foundFirst);
                last = IntersectSegment(endRight, startRight, ref foundLast);
                if (!foundFirst) { first = startLeft; }
                if (!foundLast) { last = startRight; }

                // The top is the quad first, last, endLeft, endRight split into two +Z triangles;
                // walls are added further down.
                if (trimToContour)
                {
                    lock (primaryMesh)
                    {
                        primaryMesh.Reset();
                        primaryMesh.Clear();
                        primaryMesh.Add(new MeshFace(first, last, endLeft, new Point3D(0, 0, 1)));
                        primaryMesh.Add(new MeshFace(last, endLeft, endRight, new Point3D(0, 0, 1)));
                        primaryMesh.ApplyColor(FillColor2);
                        primaryMesh.RebuildBuffers();
                    }
                    built = true;
                }
                else
                {
                    // The untrimmed channel while active matches the inactive one, but the cut
                    // points here come from IntersectSegment.
                    Point3D lowEndLeft = new Point3D(CoordinateReader.GetXCoordinate(ref endLeft, 20, 115), MainWindow.ReadPointY(ref endLeft, 976, 1022), topZ - depth);
                    Point3D lowEndRight = new Point3D(CoordinateReader.GetXCoordinate(ref endRight, 573, 602), MainWindow.ReadPointY(ref endRight, 634, 596), topZ - depth);
                    Point3D lowFirst = new Point3D(CoordinateReader.GetXCoordinate(ref first, 153, 254), MainWindow.ReadPointY(ref first, 935, 905), topZ - depth);
                    Point3D lowLast = new Point3D(CoordinateReader.GetXCoordinate(ref last, 118, 17), MainWindow.ReadPointY(ref last, 276, 314), topZ - depth);

                    lock (primaryMesh)
                    {
                        primaryMesh.Reset();
                        primaryMesh.Clear();
                        primaryMesh.Add(new MeshFace(startPoint, lowEndLeft, endPoint));
                        primaryMesh.Add(new MeshFace(lowEndLeft, startPoint, lowFirst));
                        primaryMesh.Add(new MeshFace(startPoint, endPoint, lowEndRight));
                        primaryMesh.Add(new MeshFace(lowEndRight, lowLast, startPoint));
                        primaryMesh.ApplyColor(FillColor2);
                        primaryMesh.RebuildBuffers();
                    }

                    lock (secondaryMesh)
                    {
                        secondaryMesh.Reset();
                        secondaryMesh.Clear();
                        secondaryMesh.Add(new MeshFace(lowFirst, lowLast, lowEndLeft, new Point3D(0, 0, -1)));
                        secondaryMesh.Add(new MeshFace(lowLast, lowEndLeft, lowEndRight, new Point3D(0, 0, -1)));
                        secondaryMesh.Add(new MeshFace(endPoint, lowEndLeft, lowEndRight));
                        secondaryMesh.ApplyColor(FillColor2);
                        secondaryMesh.RebuildBuffers();
                    }
                }
            }

            // Runs after either trimmed branch and replaces the secondary mesh with two bottom
            // triangles and six wall triangles: the far end between the end corners, the left side
            // from first to endLeft and the right side from endRight to last.
            if (built)
            {
                Point3D lowEndLeft = new Point3D(CoordinateReader.GetXCoordinate(ref endLeft, 637, 538), MainWindow.ReadPointY(ref endLeft, 246, 216), topZ - depth);
                Point3D lowEndRight = new Point3D(CoordinateReader.GetXCoordinate(ref endRight, 429, 458), MainWindow.ReadPointY(ref endRight, 816, 798), topZ - depth);
                Point3D lowFirst = new Point3D(CoordinateReader.GetXCoordinate(ref first, 783, 872), MainWindow.ReadPointY(ref first, 684, 642), topZ - depth);
                Point3D lowLast = new Point3D(CoordinateReader.GetXCoordinate(ref last, 867, 772), MainWindow.ReadPointY(ref last, 233, 199), topZ - depth);

                lock (secondaryMesh)
                {
                    secondaryMesh.Reset();
                    secondaryMesh.Clear();
                    secondaryMesh.Add(new MeshFace(lowFirst, lowLast, lowEndLeft, new Point3D(0, 0, -1)));
                    secondaryMesh.Add(new MeshFace(lowLast, lowEndLeft, lowEndRight, new Point3D(0, 0, -1)));
                    secondaryMesh.Add(new MeshFace(endLeft, lowEndRight, endRight));
                    secondaryMesh.Add(new MeshFace(lowEndRight, endLeft, lowEndLeft));
                    secondaryMesh.Add(new MeshFace(first, lowEndLeft, endLeft));
                    secondaryMesh.Add(new MeshFace(lowEndLeft, first, lowFirst));
                    secondaryMesh.Add(new MeshFace(endRight, lowLast, last));
                    secondaryMesh.Add(new MeshFace(lowLast, endRight, lowEndRight));
                    secondaryMesh.ApplyColor(FillColor2);
                    secondaryMesh.RebuildBuffers();
                }
            }

            // Bounds start from the primary mesh and include the secondary mesh only when it has
            // faces; the cuboid is then rebuilt from the result.
            Bounds3D = primaryMesh.ComputeBounds();
            if (secondaryMesh.Count > 0) { Bounds3D.Union(secondaryMesh.ComputeBounds()); }
            ComputeBounds();
            Enabled = true;
            // The outline segment is replaced only for a non-empty contour, so an empty one keeps
            // the previous segment.
            if (contour.Count > 0)
            {
                PointList outlinePoints = contour.AsPointList();
                Context.ReleaseSegment(outlineSlot);
                outlineSlot = Context.CreateColoredSegment(outlinePoints, FillColor2);
            }

            base.RefreshIfNeeded();
        }
        /// <summary>
        /// The previous cuboid is disposed before a new one is built, so at most one is held.
        /// </summary>
        protected override void ComputeBounds()
        {
            if (boundsModel != null) { boundsModel.Dispose(); }
            boundsModel = CuboidModel.BuildCuboid(Context, Bounds3D, RenderMode.Wireframe, LayerRegistry.PackArgb(Shape2.DefaultStroke));
        }
        /// <summary>
        /// Returns the point where start to end crosses the contour that lies nearest to end, and
        /// sets found. The contour is cloned first, so SetClockwise never reorders the stored path.
        /// With no hits, found is false and the result is the default point.
        /// </summary>
        public Point3D IntersectSegment(Point3D start, Point3D end, ref bool found)
        {
            Point3D result = default(Point3D);
            SegmentPath path = contour.Clone();
            Line2 line = new Line2(start, end);
            path.SetClockwise(false);
            List<Point3D> hits = path.IntersectPoints(line);

            found = false;
            if (hits.Count > 0)
            {
                int previous = 0;
                result = hits[previous];
                double nearestDistance = PointMath.DistanceBetween(result, end);
                for (int i = 1; i < hits.Count; i++)
                {
                    // A hit is only a candidate when it lies more than CurveMath.PointEpsilon from the
                    // current best hit, so near-duplicate points where segments meet are skipped.
                    if (PointMath.DistanceBetween(hits[previous], hits[i]) > CurveMath.PointEpsilon)
                    {
                        double distance = PointMath.DistanceBetween(end, hits[i]);
                        if (distance < nearestDistance)
                        {
                            nearestDistance = distance;
                            result = hits[i];
                            previous = i;
                        }
                    }
                }

                found = true;
            }

            return result;
        }
        /// <summary>
        /// Returns the stretch of the contour running forward from the first line's hit to the
        /// second line's hit. Each hit is the one nearest its line's second point, kept with its
        /// segment index. The result is empty if either line misses. The path is cloned and set
        /// counter-clockwise, so the stored contour's direction never changes and the walk always
        /// goes the same way.
        /// </summary>
        public SegmentPath BuildOutline(Point3D firstStart, Point3D firstEnd, Point3D secondStart, Point3D secondEnd)
        {
            SegmentPath path = contour.Clone();
            path.SetClockwise(false);
            int firstIndex = 0;
            List<int> firstIndices = new List<int>();
            bool foundFirst = false;
            bool foundSecond = false;
            Line2 line = new Line2(firstStart, firstEnd);

            List<Point3D> hits = path.IntersectWithIndices(line, firstIndices);
            Point3D firstHit = default(Point3D);
            if (hits.Count > 0)
            {
                firstHit = hits[0];
                firstIndex = firstIndices[0];
                double nearestDistance = PointMath.DistanceBetween(firstHit, firstEnd);
                for (int i = 1; i < hits.Count; i++)
                {
                    double distance = PointMath.DistanceBetween(firstEnd, hits[i]);
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        firstHit = hits[i];
                        firstIndex = firstIndices[i];
                    }
                }

                foundFirst = true;
            }

            line = new Line2(secondStart, secondEnd);
            int secondIndex = 0;
            List<int> secondIndices = new List<int>();
            hits = path.IntersectWithIndices(line, secondIndices);
            Point3D secondHit = default(Point3D);
            if (hits.Count > 0)
            {
                secondHit = hits[0];
                secondIndex = secondIndices[0];
                double nearestDistance = PointMath.DistanceBetween(secondHit, secondEnd);
                for (int i = 1; i < hits.Count; i++)
                {
                    double distance = PointMath.DistanceBetween(secondEnd, hits[i]);
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        secondHit = hits[i];
                        secondIndex = secondIndices[i];
                    }
                }

                foundSecond = true;
            }

            // Both cut points are needed; callers see an empty path and skip building.
            if (!foundFirst || !foundSecond) { return new SegmentPath(); }

            SegmentPath result = new SegmentPath();
            SegmentPath parts;
            // Both hits on one segment: if the second hit lies on the part after the first, only
            // the piece between them is returned. Otherwise the code drops to the wrap-around
            // branch and goes all the way around the path.
            if (firstIndex == secondIndex)
            {
                parts = path[firstIndex].SplitAt(firstHit);
                Arc2 tail = parts.Count > 1 ? parts[1] : parts[0];
                if (tail.ContainsPoint(secondHit)) { result.Add(tail.SplitAt(secondHit)[0]); return result; }
            }
            // Forward case, e.g. hits on segments 1 and 3: the tail of 1, all of 2, then the head
            // of 3.
            if (firstIndex < secondIndex)
            {
                parts = path[firstIndex].SplitAt(firstHit);
                // SplitAt gives one part when the hit does not split the segment, and then the
                // whole segment is used.
                if (parts.Count > 1) { result.Add(parts[1]); }
                else { result.Add(parts[0]); }

                for (int i = firstIndex + 1; i < secondIndex; i++) { result.Add(path[i]); }

                parts = path[secondIndex].SplitAt(secondHit);
                result.Add(parts[0]);
            }
            else
            {
                parts = path[firstIndex].SplitAt(firstHit);
                if (parts.Count > 1) { result.Add(parts[1]); }
                else { result.Add(parts[0]); }

                for (int i = firstIndex + 1; i < path.Count; i++) { result.Add(path[i]); }
                for (int i = 0; i < secondIndex; i++) { result.Add(path[i]); }

                parts = path[secondIndex].SplitAt(secondHit);
                result.Add(parts[0]);
            }

            return result;
        }
        /// <summary>
        /// Uploads rebuilt mesh buffers under the same locks the builders use. When a layout is
        /// needed, the cuboid and outline topology are refreshed with lighting turned off, and the
        /// previous lighting state is restored afterwards.
        /// </summary>
        protected override void OnInvalidate()
        {
            lock (primaryMesh) { primaryMesh.UpdateBuffer(); }
            if (secondaryMesh.Count > 0) { lock (secondaryMesh) { secondaryMesh.UpdateBuffer(); } }
            if (NeedsLayout && boundsModel != null)
            {
                bool state = Context.Device().GetLighting();
                Context.Device().SetLighting(false);
                boundsModel.Refresh();

                Context.SetTopology(outlineSlot, Context.Device().LineStripPrimitiveType());
                Context.Device().SetLighting(state);
            }
            base.OnInvalidate();
        }

        /// <summary>
        /// Hit-tests a ray against the primary mesh only and reports the smallest distance from
        /// start; distance stays at Double.MaxValue when nothing is hit.
        /// </summary>
        public override bool Intersects(Point3D start, Point3D end, ref double distance)
        {
            distance = Double.MaxValue;
            bool hit = false;
            Point3D point = new Point3D();
            foreach (MeshFace face in primaryMesh) { if (face.IntersectRay(start, end, ref point)) { hit = true; double current = PointMath.DistanceBetween(start, point); if (current < distance) { distance = current; } } }
            return hit;
        }
        /// <summary>
        /// Moves the operation to a picked point. The point keeps startPoint's Z and is snapped to
        /// the nearest point on any contour segment. A closed circle takes the nearer crossing of
        /// the line to its center. An arc takes only crossings that lie on the arc. A straight
        /// segment takes the projection only when it falls on the segment. With an empty contour,
        /// the target stays as picked.
        /// </summary>
        protected override bool CanAddPoint(Point3D point)
        {
            Point3D target = new Point3D(CoordinateReader.GetXCoordinate(ref point, 844, 811), MainWindow.ReadPointY(ref point, 714, 740), ArcShape3.ExtractZ(ref startPoint, 1004, 909));

            if (contour.Count > 0)
            {
                Point3D nearest = startPoint;
                double nearestDistance = Double.MaxValue;
                for (int i = 0; i < contour.Count; i++)
                {
                    Point3D candidate = default(Point3D);
                    bool found = false;

                    if (contour[i].IsClosed)
                    {
                        Point3D[] hits = new Line2(target, contour[i].CenterPoint).IntersectCircle(contour[i].CenterPoint, contour[i].Radius);

                        if (hits.Length == 1)
                        {
                            ItemListView.SetDepth(ref hits[0], ArcShape3.ExtractZ(ref target, 130, 227), 252, 204); candidate = hits[0]; found = true;
                        }
                        else if (hits.Length == 2)
                        {
                            ItemListView.SetDepth(ref hits[0], ArcShape3.ExtractZ(ref target, 205, 172), 818, 770); ItemListView.SetDepth(ref hits[1], ArcShape3.ExtractZ(ref target, 595, 562), 135, 183);

                            // Of the two circle crossings, the one nearer the target is used; on a
                            // tie the second is taken.
                            if (PointMath.DistanceBetween(hits[0], target) < PointMath.DistanceBetween(hits[1], target)) { candidate = hits[0]; found = true; }
                            else { candidate = hits[1]; found = true; }
                        }
                    }
                    else if (contour[i].IsCurved)
                    {
                        Point3D[] hits = new Line2(target, contour[i].CenterPoint).IntersectCircle(contour[i].CenterPoint, contour[i].Radius);

                        if (hits.Length == 1)
                        {
                            ItemListView.SetDepth(ref hits[0], ArcShape3.ExtractZ(ref target, 164, 197), 889, 841);
                            if (contour[i].ContainsPoint(hits[0])) { candidate = hits[0]; found = true; }
                        }
                        else if (hits.Length == 2)
                        {
                            ItemListView.SetDepth(ref hits[0], ArcShape3.ExtractZ(ref target, 838, 807), 895, 847); ItemListView.SetDepth(ref hits[1], ArcShape3.ExtractZ(ref target, 733, 700), 183, 135);

                            PointList inside = new PointList();
                            if (contour[i].ContainsPoint(hits[0])) { inside.Add(hits[0]); }
                            if (contour[i].ContainsPoint(hits[1])) { inside.Add(hits[1]); }

                            // Crossings that fall outside the arc's span are dropped; if none
                            // remain, this arc adds no candidate.
                            if (inside.Count == 1)
                            {
                                candidate = inside[0]; found = true;
                            }
                            else if (inside.Count == 2)
                            {
                                if (PointMath.DistanceBetween(inside[0], target) < PointMath.DistanceBetween(inside[1], target)) { candidate = inside[0]; found = true; }
                                else { candidate = inside[1]; found = true; }
                            }
                        }
                    }
                    else
                    {
                        candidate = new Line2(contour[i].StartPoint, contour[i].EndPoint).ProjectPoint(target);
                        ItemListView.SetDepth(ref candidate, ArcShape3.ExtractZ(ref target, 118, 23), 313, 265);
                        found = contour[i].ContainsPoint(candidate);
                    }

                    if (found)
                    {
                        double distance = PointMath.DistanceBetween(candidate, target);

                        if (distance < nearestDistance)
                        { nearest = candidate; nearestDistance = distance; }
                    }
                }

                target = nearest;
            }

            // The step from the old start to the snapped target is taken before startPoint moves,
            // so the ray below can shift endPoint by the same step.
            Vector3D direction = ArcHelper.VectorBetween(startPoint, target, 510, 429);
            startPoint = target;
            Point3D rayStart = new Point3D(CoordinateReader.GetXCoordinate(ref target, 947, 980), MainWindow.ReadPointY(ref target, 916, 954), ArcShape3.ExtractZ(ref startPoint, 381, 284));
            // The ray runs from the target to endPoint moved by the step; the contour crossing
            // nearest the target becomes the new start through IsNear.
            Point3D rayEnd = endPoint + new Vector3D(ConvertHelper.GetVectorX(ref direction, 639, 517), RecordListParser.ReadVectorY(ref direction, 443, 490), startPoint.Z);

            List<Point3D> contourHits = contour.IntersectPoints(new Line2(rayStart, rayEnd));
            Point3D closest = default(Point3D);
            if (contourHits.Count > 0)
            {
                closest = contourHits[0];
                double closestDistance = PointMath.DistanceBetween(closest, rayStart);
                for (int i = 1; i < contourHits.Count; i++)
                {
                    double distance = PointMath.DistanceBetween(contourHits[i], rayStart);
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        closest = contourHits[i];
                    }
                }
            }

            IsNear(closest);

            // When IsNear moves the start away from the snapped target, the move is marked pending
            // so OnDeactivated finishes it; the method returns true either way.
            if (startPoint != target)
            {
                pendingRemove = true;

                OnRendered();
            }

            return true;
        }
        /// <summary>
        /// Transforms the contour segments, both axis points, the face list and both meshes in
        /// place, then rebuilds before passing the matrix to the base shape.
        /// </summary>
        protected override bool CanTransform(Matrix3D matrix)
        {
            foreach (Arc2 segment in contour) { segment.Transform(matrix); }
            startPoint = CompositeShape.TransformPoint(ref matrix, startPoint, 700, 685); endPoint = CompositeShape.TransformPoint(ref matrix, endPoint, 750, 767);
            foreach (MeshFace face in faces) { face.Transform(matrix); }
            primaryMesh.Transform(matrix); secondaryMesh.Transform(matrix);
            RefreshIfNeeded();
            return base.CanTransform(matrix);
        }
        /// <summary>
        /// Reads one keyed value per call, and keys it does not recognise are ignored. A contour
        /// key replaces the contour with a new path read straight from the stream.
        /// </summary>
        protected override void ReadExtra(BinaryReader reader, String key, DrillDocument document)
        {
            if (key == StringDecoder.DecryptString(65597253)) { diameter = PageSettings2.ReadDoubleValue(reader, 56, 47); }
            else if (key == StringDecoder.ResolveString2(2082973806)) { depth = PageSettings2.ReadDoubleValue(reader, 228, 243); }
            else if (key == StringDecoder.ResolveString(1296866948)) { length = PageSettings2.ReadDoubleValue(reader, 576, 599); }
            else if (key == StringDecoder.DecodeString(1266591393)) { topZ = PageSettings2.ReadDoubleValue(reader, 422, 433); }
            else if (key == StringDecoder.Decode(1825513510)) { startPoint = PointSerializer.ReadPointValue(reader); }
            else if (key == StringDecoder.DecryptString(65597250)) { endPoint = PointSerializer.ReadPointValue(reader); }
            else if (key == StringDecoder.ResolveString2(2082973805)) { trimToContour = PririTra.Script.Drill.ReadBoolValue(reader, 421, 472); }
            else if (key == StringDecoder.ResolveString(1296866955)) { position = reader.ReadDouble(); }
            else if (key == StringDecoder.DecodeString(1266591392)) { contour = new SegmentPath(); contour.Read(reader); }
        }
        /// <summary>
        /// Writes each value under its own key, matching the keys ReadExtra checks, then a key
        /// string followed by the raw contour data that ReadExtra reads after its contour key.
        /// </summary>
        protected override void OnSave(BinaryWriter writer)
        {
            PointSerializer.WriteNamedDouble(writer, StringDecoder.DecodeString4(877434103), diameter);
            PointSerializer.WriteNamedDouble(writer, StringDecoder.ResolveString(1296866954), depth);
            PointSerializer.WriteNamedDouble(writer, StringDecoder.DecodeString2(673209576), length);
            PointSerializer.WriteNamedDouble(writer, StringDecoder.Decode(1825513509), topZ);
            PointSerializer.WriteNamedPoint3D(writer, StringDecoder.ResolveString3(1195819545), startPoint);
            PointSerializer.WriteNamedPoint3D(writer, StringDecoder.ResolveString2(2082973804), endPoint);
            PointSerializer.WriteNamedBool(writer, StringDecoder.DecodeString3(1419167232), trimToContour);
            PointSerializer.WriteNamedDouble(writer, StringDecoder.DecodeString(1266591407), position);
            PageSettings2.WriteString(writer, StringDecoder.DecodeString5(1122166579), 364, 288);
            contour.Write(writer);
        }
        /// <summary>
        /// Returns info.NewSize unchanged; the two integer arguments are not used.
        /// </summary>
        internal static Size GetNewSize(SizeChangedInfo info, int first, int second)
        {
            return info.NewSize;
        }
    }
}
