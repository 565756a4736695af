/*
 * Edits a path node's points (move, translate, matrix transform, mirror), updates its display
 * color, finds the nearest child edge under a point, and reads and writes its identity properties
 * in a binary format. Most geometry edits call NotifyRedrawn before changing Points; the full
 * rebuild then clears dirty flags, bounds and Children, calls OnReset, recomputes bounds with
 * ComputeBounds2 and raises OnChanged. Serialize writes named key/value pairs and then an end
 * marker. Deserialize reads keys until one of two end markers and hands unknown keys to
 * ReadCustomProperty. Parent and sibling links are stored as ids and turned back into references
 * by ResolveReferences. Many virtual members here return false, true or empty lists, or do
 * nothing, until a subclass overrides them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class PathNode : IDisposable, ICloneable, BaseRecordSource
    {
        /// <summary>
        /// Returns each slice in Annotations to Style.ReleaseMesh, then clears and nulls the list,
        /// so a second call stops at the null check.
        /// </summary>
        private void ClearSegments()
        {
            if (Annotations == null)
                return;
            foreach (BufferSlice slice in Annotations)
                Style.ReleaseMesh(slice);
            Annotations.Clear();
            Annotations = null;
        }

        /// <summary>
        /// Makes one vertex per point, in list order, all in the current ActiveColor; an empty list
        /// gives an empty array.
        /// </summary>
        protected ColoredVertex[] CreateControlPoints(List<Point3D> points)
        {
            int index = 0;
            ColoredVertex[] vertices = new ColoredVertex[points.Count];
            foreach (Point3D point in points)
                vertices[index++] = new ColoredVertex(point, ActiveColor);
            return vertices;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public virtual bool IsVisible()
        {
            return true;
        }

        public virtual bool ContainsPoint(Point3D point)
        {
            return false;
        }

        /// <summary>
        /// Picks ActiveColor by priority: highlighted uses EndColor, then hovered uses
        /// DefaultFillColor, otherwise FillColor. If the color did not change, nothing is redrawn.
        /// </summary>
        protected virtual void ApplyColorState()
        {
            Color previous = ActiveColor;
            if (IsHighlighted)
                ActiveColor = EndColor;
            else if (IsHovered)
                ActiveColor = DefaultFillColor;
            else
                ActiveColor = FillColor;
            if (previous == ActiveColor)
                return;
            PrepareUpdate();
            // A node with a non-empty Outline, or with Scale2 above 1.0, is fully redrawn;
            // otherwise only a node without children updates its layout.
            if ((Outline != null && Outline.Values().Length > 0) || Scale2 > 1.0)
            {
                DrawElements();
                return;
            }
            if (!HasChildren())
                UpdateLayout();
        }

        protected virtual void PrepareUpdate()
        {
        }

        /// <summary>
        /// Returns -1 when the node is not highlighted. If Children is empty, OnReset runs first.
        /// Every child's dirty flag is cleared, and among the children that contain the point the
        /// one closest by Distance3D wins. The comparison is strict, so on a tie the earlier index
        /// stays. Example: children 0 and 2 contain the point at distances 5 and 3, so the result
        /// is 2.
        /// </summary>
        public int FindNearestEdge(Point3D point)
        {
            if (!IsHighlighted)
                return -1;
            if (Children.Count == 0)
                OnReset();
            int nearest = -1;
            Point3D nearestPosition = default(Point3D);
            double nearestDistance = 0.0;
            for (int i = 0; i < Children.Count; i++)
            {
                Children[i].SetDirty(false);
                if (!Children[i].ContainsPoint(point))
                    continue;
                if (nearest == -1)
                {
                    nearest = i;
                    nearestPosition = Children[i].GetPosition();
                    nearestDistance = Point3DExtensions.Distance3D(nearestPosition, point);
                    Children[i].SetDirty(true);
                }
                else
                {
                    double distance = Point3DExtensions.Distance3D(Children[i].GetPosition(), point);
                    if (distance < nearestDistance)
                    {
                        nearest = i;
                        nearestPosition = Children[i].GetPosition();
                        nearestDistance = distance;
                        Children[i].SetDirty(true);
                    }
                }
            }
            return nearest;
        }

        /// <summary>
        /// True as soon as any point from GetPoints(-1) lies strictly closer than the device's snap
        /// distance; no points gives false.
        /// </summary>
        public bool IsNear(Point3D point)
        {
            List<Point3D> points = GetPoints(-1);
            foreach (Point3D candidate in points)
            {
                if (Point3DExtensions.Distance3D(candidate, point) < Style.Device2().GetOptions().SnapDistance())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The default only invalidates; the index and point are ignored here.
        /// </summary>
        public virtual void OnPointChanged(int index, Point3D point)
        {
            Invalidate2();
        }

        /// <summary>
        /// Z is forced to 0 before OnPointMoved, so the moved point always lies in the XY plane.
        /// The redraw notice and invalidation happen only when IsEnabled2 is set.
        /// </summary>
        public void MovePoint(int index, Point3D point)
        {
            if (IsEnabled2)
                NotifyRedrawn();
            OnPointMoved(index, new Point3D(point.X, point.Y, 0.0));
            if (IsEnabled2)
                Invalidate2();
        }

        protected virtual void OnPointMoved(int index, Point3D point)
        {
        }

        /// <summary>
        /// DirtyRect keeps the Bounds seen at the last call. Bounds are recomputed only when they
        /// differ from it, so repeated calls with unchanged bounds skip UpdateBounds. OnChanged is
        /// raised on every call.
        /// </summary>
        public virtual void Invalidate2()
        {
            IsDirty2 = true;
            if (Bounds != DirtyRect)
            {
                ClipBounds = Rect.Empty;
                UpdateBounds();
            }
            OnChanged(EventArgs.Empty);
            DirtyRect = Bounds;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int EdgeCount()
        {
            return Children.Count;
        }

        /// <summary>
        /// The default ignores the second point and translates the node by the first.
        /// </summary>
        public virtual void ResetWithPoints(Point3D first, Point3D second)
        {
            Rebuild(first, true);
        }

        /// <summary>
        /// Adds offset to every point when CanAddPoint allows it, which it does by default; e.g.
        /// (1,2,0) with offset (10,0,0) becomes (11,2,0). With full set, the node's derived state
        /// is rebuilt. OnChanged is raised in both cases.
        /// </summary>
        public void Rebuild(Point3D offset, bool full = true)
        {
            NotifyRedrawn();
            if (CanAddPoint(offset))
            {
                for (int i = 0; i < Points.Count; i++)
                {
                    Point3D point = Points[i];
                    Points[i] = new Point3D(point.X + offset.X, point.Y + offset.Y, point.Z + offset.Z);
                }
            }
            if (full)
            {
                IsDirty = false;
                IsDirty2 = true;
                Bounds = Rect.Empty;
                Bounds3D = Rect3D.Empty;
                UpdateLayout();
                Children.Clear();
                OnReset();
                // Bounds is emptied again after OnReset so that ComputeBounds2 starts from empty
                // bounds.
                Bounds = Rect.Empty;
                ClipBounds = Rect.Empty;
                ComputeBounds2();
            }
            OnChanged(EventArgs.Empty);
        }

        protected virtual bool CanAddPoint(Point3D point)
        {
            return true;
        }

        public virtual void OnLoaded()
        {
        }

        public virtual void OnUnloaded()
        {
        }

        /// <summary>
        /// The matrix is stored in Transform even when CanTransform rejects it, and points are
        /// transformed in place. Before Initialized, only Transform and the points change: there is
        /// no redraw notice, rebuild or OnChanged.
        /// </summary>
        public void ApplyTransform(Matrix3D matrix)
        {
            Transform = matrix;
            if (Initialized)
                NotifyRedrawn();
            if (CanTransform(matrix))
            {
                for (int i = 0; i < Points.Count; i++)
                    Points[i] = matrix.Transform(Points[i]);
            }
            if (!Initialized)
                return;
            IsDirty = false;
            IsDirty2 = true;
            Bounds = Rect.Empty;
            Bounds3D = Rect3D.Empty;
            UpdateLayout();
            Children.Clear();
            OnReset();
            Bounds = Rect.Empty;
            ClipBounds = Rect.Empty;
            ComputeBounds2();
            OnChanged(EventArgs.Empty);
        }

        protected virtual bool CanTransform(Matrix3D matrix)
        {
            return true;
        }

        protected virtual bool CanTransform(Matrix matrix)
        {
            return true;
        }

        /// <summary>
        /// Reflects the node's points across mirror. With inPlace, the point set is changed
        /// directly and this node is returned. Otherwise a clone is reset and refilled with the
        /// reflected points, detached from its parent and pending parent, finished and returned. In
        /// both paths an arc node's Mirrored flag is toggled, and OnChanged is raised on this node.
        /// </summary>
        public virtual PathNode CloneWithTransform(SlopeLine mirror, bool inPlace = false)
        {
            tag = Registry;
            NotifyRedrawn();
            if (inPlace)
            {
                for (int i = 0; i < GetPointSet().Count; i++)
                    GetPointSet()[i] = mirror.ReflectPoint(GetPointSet()[i]);
                if (GetAnchor() == ShapeKind.Arc)
                    ((ArcNode)this).SetMirrored(!((ArcNode)this).Mirrored());
                OnChanged(EventArgs.Empty);
                return this;
            }
            NotifyRedrawn();
            PathNode copy = (PathNode)Clone();
            copy.Reset();
            foreach (Point3D point in GetPointSet())
                copy.AddPoint2(mirror.ReflectPoint(point));
            if (copy.GetAnchor() == ShapeKind.Arc)
                ((ArcNode)copy).SetMirrored(!((ArcNode)copy).Mirrored());
            copy.SetPendingParent(null);
            copy.SetParent(null);
            copy.Finish();
            OnChanged(EventArgs.Empty);
            return copy;
        }

        /// <summary>
        /// Joins the first letter of Anchor's name, Depth, and the first and last points, with
        /// decoded separator strings between them.
        /// </summary>
        public override string ToString()
        {
            return string.Concat(new object[]
            {
                Anchor.ToString()[0].ToString(),
                StringDecoder.DecryptString(428062885),
                Depth,
                StringDecoder.DecodeText(1401822804),
                Points.First(),
                StringDecoder.DecodeString3(1596659246),
                Points.Last()
            });
        }

        protected virtual void LoadFromRecord(TaggedBinaryStore store)
        {
        }

        /// <summary>
        /// Reads Depth only when the store's current name matches the decoded key, and passes it to
        /// CadObject.ReserveIdentifiers; a null name does nothing.
        /// </summary>
        protected virtual void ReadIdentity(TaggedBinaryStore store)
        {
            string name;
            if ((name = store.GetCurrentName()) == null)
                return;
            if (name == StringDecoder.DecryptString4(1188681581))
            {
                Depth = store.ReadInt32();
                CadObject.ReserveIdentifiers(Depth);
            }
        }

        protected virtual void ReadExtra(TaggedBinaryStore store)
        {
        }

        /// <summary>
        /// An id of -1 means no link. Lookups go through Registry by id, so the referenced nodes
        /// must already be registered. Nodes that are not hit-testable are skipped.
        /// </summary>
        public void ResolveReferences()
        {
            if (!IsHitTestable())
                return;
            if (ParentId != -1)
                parent = Registry.FindById(ParentId, true);
            if (SiblingId != -1)
                Next = Registry.FindById(SiblingId, true);
        }

        /// <summary>
        /// Each known key is followed by its value. A subclass's ReadCustomProperty must read
        /// exactly its key's value, or the next ReadString would not land on a key. Reading stops
        /// at either of two decoded end keys, and bounds are then recomputed.
        /// </summary>
        public void Deserialize(BinaryReader reader, Document2 document)
        {
            IsBatching = true;
            string key = reader.ReadString();
            while (key != StringDecoder.DecodeString(1390533221) && key != StringDecoder.DecodeString2(417595547))
            {
                if (key == StringDecoder.DecryptString2(920046949))
                    Name = reader.ReadString();
                else if (key == StringDecoder.DecryptString3(871140302))
                    Depth = reader.ReadInt32();
                else if (key == StringDecoder.DecryptString(428062938))
                    ParentId = reader.ReadInt32();
                else if (key == StringDecoder.DecodeText(1401822805))
                    SiblingId = reader.ReadInt32();
                else if (key == StringDecoder.DecodeString(1390533226))
                    IsEnabled = reader.ReadBoolean();
                else if (key == StringDecoder.DecryptString2(920046948))
                    FillColor = BinaryExtensions.ReadColor(reader);
                else
                    ReadCustomProperty(reader, key, document);
                key = reader.ReadString();
            }
            ComputeBounds2();
        }

        protected virtual void ReadCustomProperty(BinaryReader reader, string key, Document2 document)
        {
        }

        /// <summary>
        /// Parent and sibling links are written as their Depth values, which ResolveReferences
        /// later passes to FindById. Absent links are written as -1.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            ParentId = parent != null ? parent.Depth : -1;
            SiblingId = Next != null ? Next.Depth : -1;
            BinaryExtensions.WriteNamedString(writer, StringDecoder.DecodeText(1401822806), Name);
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString3(1596659247), Depth);
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString2(920046951), ParentId);
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.ResolveCachedString(1265196961), SiblingId);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString(428062939), IsEnabled);
            // FillColor is written only when the node is disabled.
            if (!IsEnabled)
                BinaryExtensions.WriteNamedColor(writer, StringDecoder.DecodeString4(978986967), FillColor);
            WriteExtra(writer);
            // The end marker comes after the subclass's extra data, so Deserialize's loop ends
            // only after reading every property.
            writer.Write(StringDecoder.DecodeString3(1596659232));
        }

        protected virtual void WriteExtra(BinaryWriter writer)
        {
        }

        /// <summary>
        /// The base node never reports a hit; subclasses supply the geometry test.
        /// </summary>
        public virtual bool HitTest(Point3D point)
        {
            return false;
        }

        /// <summary>
        /// The base node reports no intersections with another node.
        /// </summary>
        public virtual List<Point3D> GetIntersectionPoints(PathNode other)
        {
            return new List<Point3D>();
        }

        /// <summary>
        /// The base node offers no snap points for any mode.
        /// </summary>
        public virtual List<Point3D> GetSnapPoints(PathNode other, int mode)
        {
            return new List<Point3D>();
        }

        /// <summary>
        /// The base node has no neighbors, so recursive is ignored here.
        /// </summary>
        public virtual List<PathNode> FindNeighbors(Point3D point, bool recursive = true)
        {
            return new List<PathNode>();
        }
    }
}
