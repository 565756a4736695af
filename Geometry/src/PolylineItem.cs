/*
 * Models an editable polyline drawing item. It keeps an ordered point list in the inherited Points
 * and a private closed flag, and turns them into GPU vertices, drag handles, property-list
 * entries, PDF strokes and serialized records. Edits come in through TryUpdate, SetIsClosed,
 * OnPointChanged or OnPointMoved, which change Points or closed and then call UpdateLayout.
 * UpdateLayout either rewrites the existing vertex mesh or, when IsDirty is set, drops it and
 * rebuilds it in Refresh. Handles keep the index of their point in Tag, and hit tests,
 * intersections and splitting walk consecutive point pairs, adding the last-to-first segment when
 * closed. A few static helpers at the end forward a call only when two integer arguments XOR to
 * one fixed value.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Media.Media3D;
    using PririTra.Script;
    using PdfSharp.Drawing;

    /// <summary>A class representing a polyline object in cad.</summary>
    public class PolylineItem : DrawingItem
    {

        /// <summary>Is polyline closed.</summary>
        private bool closed;

        /// <summary>Whether the single points are listed in the property list.</summary>
        private bool showPoints;

        /// <summary>Returns whether the polyline is closed.</summary>
        public bool GetIsClosed()
        {
            // Reads the private flag, not the inherited IsClosed property, which SetIsClosed and
            // Finish set to a different value.
            return closed;
        }

        /// <summary>Closes or opens the polyline.</summary>
        /// <param name="value">open or close the polyline</param>
        public void SetIsClosed(bool value)
        {
            // Returning early when nothing changes leaves IsDirty untouched, so the mesh is not
            // rebuilt for a no-op.
            if (closed == value)
                return;
            closed = value;
            // The vertex count depends on closed, because BuildVertices adds one vertex when
            // closed, so the existing mesh would have the wrong size. IsDirty makes UpdateLayout
            // drop the mesh and call Refresh.
            IsDirty = true;
            // IsClosed ends up true only for an open polyline whose first and last points differ.
            // A closed one, or an open one whose ends coincide, gets false.
            if (closed)
                IsClosed = false;
            else if (PathBuilder2.PointsEqual(Points.First(), Points.Last(), 306, 334))
                IsClosed = false;
            else
                IsClosed = true;
            // UpdateLayout only touches the mesh when HasMatrix is set, so an item without a mesh
            // just records the new flag here.
            UpdateLayout();
        }

        /// <summary>
        /// Takes a fresh index from the shared context and sets the item kind to Polyline before
        /// the label is checked.
        /// </summary>
        public PolylineItem(string name, VertexBufferManager manager, bool initDefaultConfig = true) : base(name, manager, initDefaultConfig)
        {
            Index = manager.Context.NextIndex();
            Style = ElementKind.Polyline;
            IsClosed = true;
            // When Label still equals a particular decoded text, it is replaced by a label that
            // SplineShape.SelectString builds from a localized text, another decoded text and the
            // next number from ModelBase.NextNumber().
            if (ArcSegment.StringsEqual(Label, StringDecoder.DecodeString2(1906432652), 918, 996))
                Label = SplineShape.SelectString(Localizer.Creator.Get(StringDecoder.ResolveString(1017064728)), StringDecoder.ResolveString(1017064589), ModelBase.NextNumber().ToString(), 785, 874);
            IsClosed = true;
        }

        /// <summary>Creates a copy of the polyline settings</summary>
        protected override object CreateInstance(bool initDefaultConfig = true)
        {
            // Only the closed flag is copied into the new instance here. Points is not touched by
            // this method.
            var newitem = new PolylineItem(StringDecoder.Decrypt(957506102), Context, initDefaultConfig);
            newitem.closed = closed;
            return newitem;
        }

        /// <summary>Copies the polyline specific data from another item</summary>
        protected override void CopyExtras(DrawingItem iSrc)
        {
            // A source of any other item type is ignored and closed keeps its value.
            if (!(iSrc is PolylineItem))
                return;
            var src = (PolylineItem) iSrc;
            closed = src.closed;
        }

        /// <summary>Creates a new polyline</summary>
        protected override DrawingItem CreateEmpty()
        {
            // Unlike CreateInstance, nothing is copied, so the new item starts with closed false.
            return new PolylineItem(StringDecoder.DecryptString2(687115555), Context, true);
        }

        /// <summary>Finishes the creation of the polyline</summary>
        public override bool Finish()
        {
            // A polyline needs at least two points. With zero or one point, nothing is finished or
            // refreshed and the caller gets false.
            if (Points.Count <= 1)
                return false;
            // Coinciding end points close the polyline automatically. For example, (0,0), (5,0),
            // (5,5), (0,0) becomes closed, and GetStrokes then adds no extra closing point because
            // the ends already match.
            if (PathBuilder2.PointsEqual(Points[0], Points[Points.Count - 1], 485, 409))
                closed = true;
            // Same rule as SetIsClosed. After the step above, IsClosed is true only when the ends
            // differ and the polyline was not already closed.
            if (closed)
                IsClosed = false;
            else if (PathBuilder2.PointsEqual(Points.First(), Points.Last(), 60, 64))
                IsClosed = false;
            else
                IsClosed = true;
            // Refresh runs after the base finish and builds the mesh and the summed length from
            // the final points and closed flag.
            base.Finish();
            Refresh();
            return true;
        }

        /// <summary>Called when one of the properties of the polyline changes</summary>
        /// <param name="i">Information about which property has changed</param>
        /// <param name="data">New value</param>
        public override bool TryUpdate(int i, object data)
        {
            // Property indices match GetValue and GetName: 0 closed, 1 HasCache, 2 StrokeColor, 3
            // point count, 4 showPoints. From 5 on, each index is a point, so index i edits
            // Points[i - 5].
            switch (i) {
                case 0:
                    SetIsClosed((bool) data);
                    break;
                case 1:
                    // Setting the same value is rejected with false before anything is
                    // invalidated.
                    if (HasCache == (bool) data)
                        return false;
                    // OnInvalidated before the change, and OnChanged plus UpdateLayout after it,
                    // bracket the update only while a mesh exists (HasMatrix).
                    if (HasMatrix)
                        OnInvalidated();
                    HasCache = (bool) data;
                    // Changing this flag also resets the stroke color to the layer's tint when the
                    // item has a layer, overwriting any color set through index 2.
                    if (Layer != null)
                        StrokeColor = Layer.GetTint();
                    if (HasMatrix) {
                        OnChanged(EventArgs.Empty);
                        UpdateLayout();
                    }
                    // This index and index 4 return false without calling base.TryUpdate, unlike
                    // the other indices.
                    return false;
                case 2:
                    // The color is only applied when ColorsDiffer reports a change. Either way,
                    // base.TryUpdate still runs and true is returned.
                    if (ColorPickerControl2.ColorsDiffer(ValueConverter.ToColor(data), StrokeColor, 376, 285)) {
                        if (HasMatrix)
                            OnInvalidated();
                        StrokeColor = ValueConverter.ToColor(data);
                        if (HasMatrix) {
                            OnChanged(EventArgs.Empty);
                            UpdateLayout();
                        }
                    }
                    break;
                case 3:
                    // The point count is display only, so a write changes nothing here apart from
                    // reaching base.TryUpdate.
                    break;
                case 4:
                    // Changes how many entries GetCount reports. The caller gets false and the
                    // base is not told.
                    showPoints = (bool) data;
                    return false;
                default:
                    // For example, with three points, i = 6 moves Points[1], and the current point
                    // is passed to ValueConverter2.ToPoint along with the data. Negative indices
                    // reach base.TryUpdate with nothing changed here.
                    if (i > 4)
                        MovePoint(i - 5, ValueConverter2.ToPoint(data, Points[i - 5]));
                    break;
            }
            base.TryUpdate(i, data);
            return true;
        }

        /// <summary>Return the value of a property in the property list</summary>
        public override object GetValue(int i)
        {
            // These indices must stay in step with TryUpdate and GetName. Entries from 5 on return
            // the point at i - 5.
            switch (i) {
                case 0:
                    return closed;
                case 1:
                    return HasCache;
                case 2:
                    return StrokeColor;
                case 3:
                    return Points.Count;
                case 4:
                    return showPoints;
                default:
                    if (i > 4)
                        return Points[i - 5];
                    return null;
            }
        }

        /// <summary>Returns the name of a property in the property list</summary>
        public override string GetName(int i)
        {
            // Every point entry from 5 on shares one name, and negative indices give null.
            switch (i) {
                case 0:
                    return StringDecoder.DecodeString5(1434660785);
                case 1:
                    return StringDecoder.DecryptString2(687115595);
                case 2:
                    return StringDecoder.DecodeString(540082083);
                case 3:
                    return StringDecoder.DecryptString(1890623826);
                case 4:
                    return StringDecoder.Decrypt(957506529);
                default:
                    if (i > 4)
                        return StringDecoder.Decrypt(957506528);
                    return null;
            }
        }

        /// <summary>Returns how many properties will be shown in the property list</summary>
        public override int GetCount()
        {
            // Point entries only appear when showPoints is on. With four points the list has 9
            // entries, and indices 5 to 8 map to Points[0] to Points[3].
            if (showPoints)
                return Points.Count + 5;
            else
                return 5;
        }

        /// <summary>Return a list of cells of the property list</summary>
        public override int[] GetCounts()
        {
            // A closed polyline reports a single entry of 2, and an open one an empty array.
            if (closed)
                return new int[] { 2 } ;
            else
                return new int[0];
        }

        /// <summary>Returns the segment indices of the polyline</summary>
        public override int[] GetSegmentIndices()
        {
            // An open polyline reports the fixed array { 2 }, while a closed one defers to the
            // base implementation.
            if (!closed) {
                return new int[] { 2 } ;
            }
            return base.GetSegmentIndices();
        }

        /// <summary>Returns the point list of the polyline, closed if the polyline is closed</summary>
        public override List<PointList> GetStrokes()
        {
            var res = new List<PointList>();
            if (closed) {
                var path = new PointList();
                path.AddRange(Points.Copy());
                // A closed square stored as four points yields a five-point path that ends on a
                // copy of the first point; if the stored ends already coincide, nothing is added.
                // BinaryIO, AsList and RenderFallback see the closing segment through this.
                if (PathTrace.PointsDiffer(Points.First(), Points.Last(), 101, 1))
                    path.Add(VectorMath.Copy(Points[0]));
                res.Add(path);
            } else {
                // An open polyline yields its points as a single path.
                res.Add(Points.Copy());
            }
            return res;
        }

        /// <summary>Returns the list of edges of the polyline</summary>
        public override List<List<Edge>> GetStrokeGroups()
        {
            // Always returns one group. n points give n - 1 edges in 2D, plus the last-to-first
            // edge when closed, which is added even when those ends already coincide.
            var res = new List<List<Edge>>();
            var framepart = new List<Edge>();
            res.Add(framepart);
            for (int cnt = 0; cnt < Points.Count - 1; cnt++) {
                framepart.Add(new Edge(VectorMath.ToPoint2D(Points[cnt]),
                                            VectorMath.ToPoint2D(Points[cnt + 1])));
            }
            if (closed) {//line from last to first
                framepart.Add(new Edge(VectorMath.ToPoint2D(Points.Last()), VectorMath.ToPoint2D(Points.First())));
            }
            return res;
        }

        /// <summary>Rebuilds the vertex buffer and the length of the polyline</summary>
        protected override void Refresh()
        {
            // BuildVertices also recomputes the bounds and clears IsDirty.
            ColoredVertex[] res = BuildVertices();
            // A mesh is created only for at least two vertices. Otherwise Layers and rotation keep
            // their previous values.
            if (res.Length > 1) {
                // The point mesh is sized to the current vertex count, which is why a change in
                // that count needs this full rebuild instead of the in-place write in
                // UpdateLayout.
                Layers = Context.CreatePointMesh(res.Length, Context.Context.GetVertexFormat(), false);
                Context.SetVertexData<ColoredVertex>(Layers, res);
                // rotation accumulates the summed segment lengths of the stored points, without
                // the closing segment. For example, (0,0), (3,0), (3,4) give 3 + 4 = 7.
                rotation = 0d;
                for (int cnt = 0; cnt < Points.Count - 1; cnt++)
                    rotation += VectorMath.Distance(Points[cnt], Points[cnt + 1]);
            }
            base.Refresh();
        }

        /// <summary>Updates the vertex buffer and the length of the polyline</summary>
        protected override void UpdateLayout()
        {
            // Without HasMatrix there is no mesh to update, and only the base layout runs.
            if (HasMatrix) {
                if (IsDirty) {
                    // A dirty item may have a different vertex count, so the old mesh is removed
                    // and a new one is built.
                    Context.RemoveMesh(Layers);
                    Refresh();
                } else {
                    ColoredVertex[] vertices = BuildVertices();
                    if (vertices.Length > 1) {
                        try {
                            // The existing mesh is rewritten in place. If that write throws, the
                            // mesh is removed and rebuilt instead.
                            Context.SetIndexData<ColoredVertex>(Layers, vertices);
                        } catch {
                            Context.RemoveMesh(Layers);
                            Refresh();
                        }
                    }
                }
                // Computed here as well because the in-place path does not go through Refresh. The
                // value is the same sum Refresh computes.
                rotation = 0d;
                for (int cnt = 0; cnt < Points.Count - 1; cnt++)
                    rotation += VectorMath.Distance(Points[cnt], Points[cnt + 1]);
            }
            base.UpdateLayout();
        }

        /// <summary>Builds the vertices of the polyline, repeating the first point if closed</summary>
        private ColoredVertex[] BuildVertices()
        {
            // Bounds are refreshed and IsDirty is cleared every time vertices are built, so every
            // caller of this method brings both up to date.
            ComputeBounds();
            IsDirty = false;
            int count = Points.Count;
            // Closed adds one slot for the repeated first point. Four points give five vertices,
            // and the last one equals Points[0].
            if (closed)
                count++;
            var result = new ColoredVertex[count];
            for (int cnt = 0; cnt < Points.Count; cnt++)
                result[cnt] = new ColoredVertex(Points[cnt], CurrentColor);
            if (closed)
                result[count - 1] = new ColoredVertex(Points[0], CurrentColor);
            return result;
        }

        /// <summary>Creates the drag handles, skipping points that lie too close together at the current zoom</summary>
        protected override void OnChildrenChanged()
        {
            // Handles are only created when none exist. Otherwise the branch below rebuilds them,
            // but only after a zoom change.
            if (Handles.Count == 0 && Points.Count > 0) {
                // The minimum handle distance in drawing units shrinks as zoom grows. For example,
                // marker size 4 at zoom 2 gives 1 / 2 * 4 * 2.5 = 5.
                double spacing = 1d / Zoom * RingMarker.MarkerSize() * 2.5;
                Point3D pos = Points.First();
                var blk = new RingMarker(pos, Context);
                // Each handle's Tag holds the index of its point, which OnPointChanged,
                // OnPointMoved and SplitAt use to map handles back to Points.
                blk.Tag(0);
                Handles.Add(blk);
                for (int cnt = 0; cnt < Points.Count - 1; cnt++) {
                    // Point 0 is compared with itself and skipped while spacing is positive. A
                    // later point gets a handle only when it is at least spacing away from the
                    // previous handle, so points closer than that get none.
                    if (VectorMath.Distance(Points[cnt], pos) >= spacing) {
                        blk = new RingMarker(Points[cnt], Context);
                        blk.Tag(cnt);
                        Handles.Add(blk);
                        pos = Points[cnt];
                    }
                }
                // The last point always gets a handle, even when it lies closer than spacing to
                // the previous one.
                blk = new RingMarker(Points.Last(), Context);
                blk.Tag(Points.Count - 1);
                Handles.Add(blk);
                return;
            }
            // On a zoom change the handles are cleared and the method calls itself, which then
            // takes the creation branch with the new spacing.
            if (Zoom != Context.Context.View().GetZoom()) {
                Zoom = Context.Context.View().GetZoom();
                Handles.Clear();
                OnChildrenChanged();
            }
        }

        /// <summary>Creates a drag handle for every point</summary>
        private void RebuildHandles()
        {
            // Unlike OnChildrenChanged, every point gets a handle and the old handles are
            // disposed, so with two or more points each handle's index equals its Tag and its
            // point index.
            RingMarker blk;
            Point3D pos = Points.First();
            foreach (var item in Handles) {
                item.Dispose();
            }
            Handles.Clear();
            blk = new RingMarker(pos, Context);
            blk.Tag(0);
            Handles.Add(blk);
            for (int cnt = 1; cnt < Points.Count - 1; cnt++) {
                blk = new RingMarker(Points[cnt], Context);
                blk.Tag(cnt);
                Handles.Add(blk);
            }
            blk = new RingMarker(Points.Last(), Context);
            blk.Tag(Points.Count - 1);
            Handles.Add(blk);
        }

        /// <summary>Checks if a position is near the path of points (polyline)</summary>
        public override bool HitTest(Point3D pos)
        {
            // An empty polyline never hits.
            if (Points.Count <= 0)
                return false;
            Point3D opos = Points.First();
            // A vertex counts as hit within AltScale in the plane, before any segment is tested.
            if (VectorMath.PlanarDistance(opos, pos) < DrawingItem.AltScale) {
                return true;
            }
            for (int cnt = 1; cnt < Points.Count; cnt++) {
                Point3D point = Points[cnt];
                if (VectorMath.PlanarDistance(point, pos) < DrawingItem.AltScale) {
                    return true;
                }
                // The distance to a segment is only measured when IsWithinBounds accepts the
                // position against that segment with the BaseScale margin.
                if (Tolerances.IsWithinBounds(opos, point, pos, DrawingItem.BaseScale)) {
                    double dist = Tolerances.DistanceToSegment(pos, opos, point);
                    // Each measured distance is logged together with the threshold.
                    Logger2.Log(new object[] { dist, DrawingItem.AltScale });
                    if (dist < DrawingItem.AltScale) {
                        return true;
                    }
                }
                // opos carries the previous point forward, so each iteration tests the segment
                // that ends at point.
                opos = point;
            }
            // The closing segment is only tested when closed and the ends differ. Unlike the loop
            // above, it has no IsWithinBounds check first.
            if (closed && PathTrace.PointsDiffer(Points.First(), Points.Last(), 706, 678)) {
                double dist = Tolerances.DistanceToSegment(pos, Points.First(), Points.Last());
                if (dist < DrawingItem.AltScale) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Moves the point of a drag handle by an offset</summary>
        /// <param name="pos">Index of the handle</param>
        /// <param name="newpos">Offset to add</param>
        public override void OnPointChanged(int pos, Point3D newpos)
        {
            // Here pos is a handle index, not a point index; the handle's Tag gives the point.
            base.OnPointChanged(pos, newpos);
            int cnt = (int) Handles[pos].Tag();
            Point3D org = Points[cnt];
            // newpos is an offset whose X and Y are added to the point. For example, point (2,3)
            // plus offset (1,-1) becomes (3,2), and Z is left as it was.
            ChartSeries3D.SetAxis(ref org, CurvePath.ExtractX(ref org, 928, 965) + CurvePath.ExtractX(ref newpos, 343, 306), 849, 873);
            org.Y = ImageLibrary.GetY(ref org, 560, 615) + ImageLibrary.GetY(ref newpos, 12, 91);
            Points[cnt] = org;
            // The handle follows the point before the mesh is updated.
            Handles[pos].MoveTo(org);
            UpdateLayout();
        }

        /// <summary>Moves a point in the path to a new position</summary>
        protected override void OnPointMoved(int pos, Point3D newpos)
        {
            // Here pos is a point index and newpos an absolute position.
            Points[pos] = newpos;
            for (int cnt = 0; cnt < Handles.Count; cnt++) {
                // Only the first handle tagged with this index moves. A point that got no handle
                // because of spacing moves without one.
                if ((int) Handles[cnt].Tag() == pos) {
                    Handles[cnt].MoveTo(newpos);
                    break;
                }
            }
            // The mesh is updated before the base is told about the move.
            UpdateLayout();
            base.OnPointMoved(pos, newpos);
        }

        /// <summary>Returns the handle positions except the given one, plus the middle of every long segment</summary>
        public override List<Point3D> GetPoints(int i)
        {
            // Handles are created on demand, so the list is not empty just because they were never
            // built.
            if (Handles.Count == 0)
                OnChildrenChanged();
            var res = new List<Point3D>();
            int cnt = 0;
            foreach (var item in Handles) {
                // i is a handle index, and the handle at that position is left out.
                if (cnt != i) {
                    res.Add(item.GetPosition());
                }
                cnt++;
            }
            for (cnt = 0; cnt < Points.Count - 1; cnt++) {
                // Midpoints are added only for segments longer than ten times DefaultScale. With
                // DefaultScale 1, a 12-unit segment adds its midpoint and an 8-unit one does not.
                // The closing segment is not considered.
                if (VectorMath.Distance(Points[cnt], Points[cnt + 1]) > DrawingItem.DefaultScale * 10d) {
                    res.Add(VectorMath.Midpoint(Points[cnt], Points[cnt + 1]));
                }
            }
            return res;
        }

        /// <summary>Reverses the direction of the path</summary>
        public override void Flip()
        {
            // OnInvalidated runs before the points are replaced and OnUpdated after, bracketing
            // the change.
            OnInvalidated();
            PointList temp = Points;
            // A new list is assigned instead of reversing in place, so the old list object keeps
            // its original order.
            Points = new PointList();
            for (int cnt = temp.Count - 1; cnt >= 0; cnt--)
                Points.Add(temp[cnt]);
            OnUpdated();
            base.Flip();
        }

        /// <summary>Reads the polyline data from a record</summary>
        protected override void OnRecordApplied(IPropertyBag reader)
        {
            // Reading continues while the reader's depth stays at least the starting depth, and
            // only nodes of type 0 are examined.
            int depth = reader.Depth();
            do {
                reader.Read();
                if (reader.NodeType() != 0)
                    continue;
                string name = reader.Name();
                if (name != null && ArcSegment.StringsEqual(name, StringDecoder.DecodeString2(1906432701), 286, 364)) {
                    closed = reader.ReadBoolean();
                } else if (name != null && ArcSegment.StringsEqual(name, StringDecoder.DecodeString(540081717), 147, 225)) {
                    // Points are read until the depth falls below that of the points element. They
                    // are appended, so any points already in the list stay in front.
                    int pointsDepth = reader.Depth();
                    do {
                        reader.Read();
                        if (reader.Depth() >= pointsDepth)
                            Points.Add(reader.ReadPoint());
                    } while (reader.Depth() >= pointsDepth);
                } else {
                    // Any other element is handed to ReadId.
                    ReadId(reader);
                }
            } while (reader.Depth() >= depth);
        }

        /// <summary>Writes the polyline data to a record</summary>
        protected override void OnRecordRead(IPropertyBag writer)
        {
            // closed is written as a value, then all points inside one element. OnRecordApplied
            // reads both back by name.
            writer.WriteValue(StringDecoder.DecryptString(1890623835), closed);
            writer.BeginElement(StringDecoder.DecodeString5(1434660398));
            foreach (Point3D item in Points) {
                writer.WritePoint(item);
            }
            writer.EndElement();
        }

        /// <summary>Used to load data from a binary disk file</summary>
        protected override void OnLoadProperty(BinaryReader reader, string name, DrawingDocument document)
        {
            // A null name is ignored, and so is a name that matches neither key.
            if (name == null)
                return;
            if (ArcSegment.StringsEqual(name, StringDecoder.Decrypt(957506539), 330, 312)) {
                closed = ElementList.ReadFlag(reader, 802, 778);
                return;
            }
            if (ArcSegment.StringsEqual(name, StringDecoder.ResolveString(1017064731), 190, 204)) {
                // PathMath.ReadPoints reads into the existing Points list.
                PathMath.ReadPoints(Points, reader);
            }
        }

        /// <summary>Save polyline specific data to a binary file</summary>
        protected override void OnSave(BinaryWriter writer)
        {
            BinaryHelper.WriteProperty(writer, StringDecoder.DecodeString5(1434660417), closed);
            // The points label uses the same decoded key that OnLoadProperty matches before
            // reading points, which keeps writing and loading paired.
            RouteGenerator.WriteLabel(writer, StringDecoder.ResolveString(1017064731), 423, 427);
            PathMath.WritePoints(Points, writer);
        }

        /// <summary>Checks if a position lies on any of the segments of the polyline</summary>
        public override bool BinaryIO(Point3D pos)
        {
            // Uses GetStrokes, so the closing segment of a closed polyline is included.
            foreach (PointList tri in GetStrokes()) {
                for (int cnt = 0; cnt < tri.Count - 1; cnt++) {
                    if (VectorMath.Distance(tri[cnt], pos) < DrawingItem.DefaultSpacing) {
                        return true;
                    }
                    if (VectorMath.Distance(tri[cnt + 1], pos) < DrawingItem.DefaultSpacing) {
                        return true;
                    }
                    // A point P on segment AB satisfies |PA| + |PB| = |AB|, and the check accepts
                    // a difference below DefaultSpacing. With A (0,0), B (4,0) and P (2,0) the
                    // sums match; P (2,3) gives 4 against about 7.21.
                    if (DrillToolpath2.Abs(VectorMath.Distance(tri[cnt], tri[cnt + 1]) - (VectorMath.Distance(pos, tri[cnt]) + VectorMath.Distance(pos, tri[cnt + 1])), 404, 393) < DrawingItem.DefaultSpacing) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>Returns the points where the polyline crosses another item</summary>
        public override List<Point3D> GetIntersectionPoints(DrawingItem line)
        {
            var result = new List<Point3D>();
            // For a line, the supporting line of each segment is intersected with the other line.
            // The result is kept only when BinaryIO of both items accepts it.
            if (line.Transform == ElementKind.Line) {
                Line2 other = new Line2(line.Points[0], line.Points[1]);
                // The closing segment of a closed polyline is tested only in this branch, not in
                // the two below.
                for (int cnt = 0; cnt < Points.Count - 1; cnt++) {
                    Point3D crs = other.IntersectWith(new Line2(Points[cnt], Points[cnt + 1]));
                    if (BinaryIO(crs) && line.BinaryIO(crs)) {
                        result.Add(crs);
                    }
                }
                if (closed && Points.First() != Points.Last()) {
                    Point3D crs = other.IntersectWith(new Line2(Points.Last(), Points.First()));
                    if (BinaryIO(crs) && line.BinaryIO(crs)) {
                        result.Add(crs);
                    }
                }
            } else if (line.Transform == ElementKind.Circle || line.Transform == ElementKind.Arc) {
                Point3D rayOrigin;
                double rayLength;
                // Circles and arcs both go to IntersectCircle as a center and a length: GetCenter
                // and GetRadius for a circle, Center and Angle for an arc.
                if (line.Transform == ElementKind.Circle) {
                    rayOrigin = ((CircleShape) line).GetCenter();
                    rayLength = ((CircleShape) line).GetRadius();
                } else {
                    rayOrigin = ((ArcItem) line).Center;
                    rayLength = ((ArcItem) line).Angle;
                }
                for (int i = 0; i < Points.Count - 1; i++) {
                    Line2 s = new Line2(Points[i], Points[i + 1]);
                    // Candidates that BinaryIO of either item rejects are dropped.
                    Point3D[] intersections = s.IntersectCircle(rayOrigin, rayLength);
                    foreach (Point3D pt in intersections) {
                        if (BinaryIO(pt) && line.BinaryIO(pt)) {
                            result.Add(pt);
                        }
                    }
                }
            } else {
                // Any other item is walked segment by segment through its strokes, and every one
                // of its segments is paired with each segment of this polyline.
                foreach (PointList path in line.GetStrokes()) {
                    for (int p = 0; p < path.Count - 1; p++) {
                        Rect pathBounds = new Rect(VectorMath.ToPoint2D(path[p]), VectorMath.ToPoint2D(path[p + 1]));
                        Line2 s1 = new Line2(path[p], path[p + 1]);
                        for (int t = 0; t < Points.Count - 1; t++) {
                            Rect ownBounds = new Rect(VectorMath.ToPoint2D(Points[t]), VectorMath.ToPoint2D(Points[t + 1]));
                            // A pair is skipped unless at least one of these CompareRects checks
                            // on the two segments' bounding rectangles succeeds.
                            if (!XamlGeneratedNamespace.GeneratedInternalTypeHelper.CompareRects(ref pathBounds, ownBounds, 677, 652)
                                && !XamlGeneratedNamespace.GeneratedInternalTypeHelper.CompareRects(ref ownBounds, pathBounds, 586, 611)
                                && !XamlGeneratedNamespace.GeneratedInternalTypeHelper.CompareRects(ref pathBounds, ownBounds, 685, 647)) {
                                continue;
                            }
                            Point3D crs = s1.IntersectWith(new Line2(Points[t], Points[t + 1]));
                            if (BinaryIO(crs) && line.BinaryIO(crs)) {
                                result.Add(crs);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>Returns where the first (index 0) or the last segment of the polyline, extended, meets another item</summary>
        /// <param name="index">0 for the first segment, above 0 for the last segment</param>
        public override List<Point3D> GetEdgePoints(DrawingItem line, int index)
        {
            // None and Text items use the base behavior.
            if (line.Transform == ElementKind.None || line.Transform == ElementKind.Text)
                return base.GetEdgePoints(line, index);
            // Unlike GetIntersectionPoints, results are not filtered by BinaryIO, so points on the
            // extension of the chosen segment beyond its ends are returned too.
            var resu = new List<Point3D>();
            if (line.Transform == ElementKind.Line) {
                // The first segment needs two points and the last segment three, so with exactly
                // two points an index above 0 returns nothing.
                if (Points.Count > 1 && index == 0) {
                    Line2 tmp = new Line2(Points[0], Points[1]);
                    resu.Add(tmp.IntersectWith(new Line2(line.Points[0], line.Points[1])));
                }
                if (Points.Count > 2 && index > 0) {
                    resu.Add(new Line2(Points[Points.Count - 2], Points[Points.Count - 1]).IntersectWith(new Line2(line.Points[0], line.Points[1])));
                }
            } else if (line.Transform == ElementKind.Circle || line.Transform == ElementKind.Arc) {
                Point3D rayOrigin;
                double rayLength;
                if (line.Transform == ElementKind.Circle) {
                    rayOrigin = ((CircleShape) line).GetCenter();
                    rayLength = ((CircleShape) line).GetRadius();
                } else {
                    rayOrigin = ((ArcItem) line).Center;
                    rayLength = ((ArcItem) line).Angle;
                }
                if (Points.Count > 1 && index == 0) {
                    Line2 tmp = new Line2(Points[0], Points[1]);
                    resu.AddRange(tmp.IntersectCircle(rayOrigin, rayLength));
                }
                if (Points.Count > 2 && index > 0) {
                    resu.AddRange(new Line2(Points[Points.Count - 2], Points[Points.Count - 1]).IntersectCircle(rayOrigin, rayLength));
                }
            } else {
                if (Points.Count > 1 && index == 0) {
                    Line2 tmp = new Line2(Points[0], Points[1]);
                    // Every segment of every stroke of the other item contributes one intersection
                    // with the extended first segment.
                    foreach (PointList path in line.GetStrokes()) {
                        for (int cnt = 0; cnt < path.Count - 1; cnt++) {
                            resu.Add(tmp.IntersectWith(new Line2(path[cnt], path[cnt + 1])));
                        }
                    }
                }
                if (Points.Count > 2 && index > 0) {
                    Line2 tmp = new Line2(Points[Points.Count - 2], Points[Points.Count - 1]);
                    foreach (PointList path in line.GetStrokes()) {
                        for (int cnt = 0; cnt < path.Count - 1; cnt++) {
                            resu.Add(tmp.IntersectWith(new Line2(path[cnt], path[cnt + 1])));
                        }
                    }
                }
            }
            return resu;
        }

        /// <summary>Splits the polyline into two items at a point</summary>
        public override List<DrawingItem> SplitAt(Point3D point, bool checkbrd = true)
        {
            // A point that does not hit the polyline goes to the base split.
            if (!HitTest(point)) {
                return base.SplitAt(point, true);
            }
            double dist = double.MaxValue;
            Point3D splitPoint = Points.First();
            // Projections onto the first and last segments are used below to detect a split at an
            // end. This needs at least two points.
            Point3D first = new Line2(Points[0], Points[1]).ProjectPoint(point);
            Point3D last = new Line2(Points[Points.Count - 2], Points[Points.Count - 1]).ProjectPoint(point);
            // Handles are rebuilt one per point, so FindNearestIndex yields a handle whose Tag is
            // the point index.
            RebuildHandles();
            int handle = FindNearestIndex(point);
            // Near the first or last handles, a point whose projection falls within DefaultSpacing
            // of an end goes to the base split instead of being split here.
            if (handle <= 0 || handle >= Handles.Count - 2) {
                if (VectorMath.Distance(first, Points.First()) <= DrawingItem.DefaultSpacing
                    || VectorMath.Distance(last, Points.Last()) <= DrawingItem.DefaultSpacing) {
                    return base.SplitAt(point, true);
                }
            }
            int tmpcnt = 0;
            // With checkbrd on and the nearest handle on an interior point, the split lands
            // exactly on that point, and tmpcnt is the segment ending there. For points A, B, C, D
            // and the handle of C, tmpcnt is 1, result1 gets A, B, C and result2 gets C, D.
            if (checkbrd && handle > -1 && (int) Handles[handle].Tag() > 0 && (int) Handles[handle].Tag() < Points.Count - 1) {
                splitPoint = Handles[handle].GetPosition();
                tmpcnt = (int) Handles[handle].Tag() - 1;
            } else {
                // Otherwise each segment is scored through ComputeAngleOrMin from the projection
                // distance (only when the projection lies on the segment) and the distances to
                // both ends. The lowest score wins, and its projection becomes the split point.
                for (int cnt = 0; cnt < Points.Count - 1; cnt++) {
                    Point3D projected = new Line2(Points[cnt], Points[cnt + 1]).ProjectPoint(point);
                    double distance = VectorMath.Distance(point, projected);
                    double best = double.MaxValue;
                    if (Tolerances.IsOnSegment(Points[cnt], Points[cnt + 1], projected)) {
                        best = PolygonShape.ComputeAngleOrMin(best, distance, 635, 608);
                    }
                    best = PolygonShape.ComputeAngleOrMin(VectorMath.Distance(point, Points[cnt]), best, 846, 853);
                    best = PolygonShape.ComputeAngleOrMin(VectorMath.Distance(point, Points[cnt + 1]), best, 644, 671);
                    if (best < dist) {
                        dist = best;
                        splitPoint = projected;
                        tmpcnt = cnt;
                    }
                }
            }
            DrawingItem result1 = new PolylineItem(StringDecoder.DecodeString2(1906432652), Context, true);
            DrawingItem result2 = new PolylineItem(StringDecoder.DecryptString(1890623625), Context, true);
            for (int cnt = 0; cnt < tmpcnt + 1; cnt++) {
                result1.AddPoint(Points[cnt]);
            }
            // The split point is appended only when it differs from the last copied point, so no
            // duplicate vertex is added.
            if (PathTrace.PointsDiffer(Points[tmpcnt], splitPoint, 339, 311)) {
                result1.AddPoint(splitPoint);
            }
            // Likewise, result2 does not start with the split point when it equals its first
            // copied point.
            if (PathTrace.PointsDiffer(Points[tmpcnt + 1], splitPoint, 516, 608)) {
                result2.AddPoint(splitPoint);
            }
            for (int cnt = tmpcnt + 1; cnt < Points.Count; cnt++) {
                result2.AddPoint(Points[cnt]);
            }
            // A piece with exactly two points is replaced by an LineItem item holding the same
            // points.
            if (result1.Points.Count == 2) {
                var line1 = new LineItem(StringDecoder.DecodeString5(1434660460), Context, true);
                line1.Points.AddRange(result1.Points);
                result1 = line1;
            }
            if (result2.Points.Count == 2) {
                var line2 = new LineItem(StringDecoder.ResolveString(1017064632), Context, true);
                line2.Points.AddRange(result2.Points);
                result2 = line2;
            }
            // Both pieces are finished even with fewer than two points, in which case Finish
            // returns false and the piece is dropped below.
            result1.Finish();
            result2.Finish();
            // The two pieces are linked to each other through Anchor and Parent.
            result1.Anchor = result2;
            result2.Parent = result1;
            var res = new List<DrawingItem>();
            if (result1.Points.Count > 1) {
                res.Add(result1);
            }
            if (result2.Points.Count > 1) {
                res.Add(result2);
            }
            return res;
        }

        /// <summary>Breaks the polyline into single line items that replace it in its layer</summary>
        public override List<DrawingItem> AsList()
        {
            // Each segment from GetStrokes becomes its own two-point LineItem, so a closed
            // triangle gives three lines, the closing one included.
            var res = new List<DrawingItem>();
            var paths = GetStrokes();
            foreach (PointList path in paths) {
                for (int i = 0; i < path.Count - 1; i++) {
                    var open = new LineItem(StringDecoder.DecodeString2(1906432652), Context, true);
                    open.AddPoint(path[i]);
                    open.AddPoint(path[i + 1]);
                    res.Add(open);
                }
            }
            // The polyline is removed from its layer only when at least one line was made. Each
            // line then gets that layer assigned and is finished.
            if (res.Count > 0) {
                ShapeGroup2 source = Layer;
                if (source != null)
                    source.RemoveItem(this);
                foreach (DrawingItem item in res) {
                    item.Layer = source;
                    item.Finish();
                }
            }
            return res;
        }

        /// <summary>Draws the polyline into a PDF page</summary>
        protected override void RenderFallback(XGraphics dc, double resolution, TORVITRO.GraphicsUnit unit, double ratio, Rect clip)
        {
            // Drawing is skipped unless one of the two CompareRects checks of the clip rectangle
            // against Bounds succeeds.
            if (!XamlGeneratedNamespace.GeneratedInternalTypeHelper.CompareRects(ref clip, Bounds, 19, 58)
                && !XamlGeneratedNamespace.GeneratedInternalTypeHelper.CompareRects(ref clip, Bounds, 930, 904)) {
                return;
            }
            // The pen takes the alpha, red, green and blue channels of the stroke color and uses
            // resolution as its width.
            var pen = new XPen(ColorFactory.FromArgb(Gauge.GetAlpha(ref StrokeColor, 878, 774), ColorChannelReader.GetRed(ref StrokeColor, 187, 167), ConcaveSurface.GetGreen(ref StrokeColor, 957, 972), Polygon3D.GetBlue(ref StrokeColor, 1002, 995), 512, 517), resolution);
            var paths = GetStrokes();
            if (paths.Count > 0) {
                foreach (PointList path in paths) {
                    var points = new XPoint[path.Count];
                    int cnt = 0;
                    foreach (var point in path) {
                        Point3D pt = point;
                        // Only X and Y reach the page, converted by ToPageCoords with unit and
                        // ratio.
                        points[cnt++] = ToPageCoords(CurvePath.ExtractX(ref pt, 278, 371), ImageLibrary.GetY(ref pt, 333, 282), unit, ratio);
                    }
                    // Strokes whose first and last page points match, as every closed stroke from
                    // GetStrokes does, are drawn as polygons, and the others as open lines.
                    if (points[0] == points[points.Length - 1]) {
                        dc.DrawPolygon(pen, points);
                    } else  {
                        dc.DrawLines(pen, points);
                    }
                }
            }
        }

        /// <summary>
        /// The static constructor runs once, before the type is first used, so StringDecoder is
        /// initialized before any text in this class is decoded.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        static PolylineItem()
        {
            StringDecoder.Initialize();
        }

        /// <summary>Reads a value from a registry key</summary>
        internal static object ReadRegistryValue(global::Microsoft.Win32.RegistryKey instance, string value, int b, int n)
        {
            // The call goes through only when n XOR b equals 48, for example b = 16 and n = 32.
            // Any other pair returns null without reading the key.
            switch (n ^ b) {
                case 48:
                    return instance.GetValue(value);
                default:
                    return null;
            }
        }

        /// <summary>Compares two objects</summary>
        internal static bool ValuesEqual(object instance, object other, int b, int n)
        {
            // Any pair that does not XOR to 100 returns false without calling Equals.
            switch (n ^ b) {
                case 100:
                    return instance.Equals(other);
                default:
                    return false;
            }
        }

        /// <summary>Edits a value with a type editor</summary>
        internal static object EditValueWith(global::System.Drawing.Design.UITypeEditor instance, global::System.IServiceProvider provider, object value, int n, int b)
        {
            // The XOR is taken as b ^ n, and only 88 calls the editor. Otherwise null is returned
            // and EditValue is not called.
            switch (b ^ n) {
                case 88:
                    return instance.EditValue(provider, value);
                default:
                    return null;
            }
        }

        /// <summary>Read a binary int</summary>
        internal static int ReadInteger(BinaryReader reader, int b, int n)
        {
            // For any pair that does not XOR to 20 the result is 0 and nothing is read, so the
            // stream position stays where it was.
            switch (n ^ b) {
                case 20:
                    return reader.ReadInt32();
                default:
                    return 0;
            }
        }

        /// <summary>Creates an off-center perspective matrix</summary>
        internal static global::SlimDX.Matrix CreatePerspectiveMatrix(float left, float right, float bottom, float top, float nearPlaneDistance, float farPlaneDistance, int b, int n)
        {
            // Only 99 builds the left-handed off-center perspective matrix. Any other pair gives a
            // default-constructed Matrix.
            switch (n ^ b) {
                case 99:
                    return global::SlimDX.Matrix.PerspectiveOffCenterLH(left, right, bottom, top, nearPlaneDistance, farPlaneDistance);
                default:
                    return new global::SlimDX.Matrix();
            }
        }
    }
}
