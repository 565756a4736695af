/*
 * A composite shape that holds a list of child PathNodes and passes most operations on to each
 * child in turn, then updates its own base state. Those operations include style, thickness,
 * outline, visibility, drawing, hit tests, transforms and snapping. It keeps an extra anchor point
 * that moves with translations, transforms and reflections, and it shows that anchor as the last
 * handle in Children. Group geometry is rebuilt from the children: RefreshGeometry first reorders
 * them into connected chains, then collects their points and handles and recomputes bounds. Seven
 * numbered properties are read through GetValue, labelled through GetLabel and applied through
 * Invalidate(int, object), which scales or shifts the children around the bounding box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;
using TORVITRO;

namespace Geometry
{
    /// <summary>
    /// вложенная фигура
    /// </summary>
    public class GroupNode : PathNode
    {
        /// <summary>
        /// Child shapes in their current order. Order matters to SetPoint's flat indexing, to the
        /// chaining in GetSegmentGroups and to the reversal in SwapNeighbors. The list is handed
        /// out by reference through IsInitialized.
        /// </summary>
        private List<PathNode> figures;
        /// <summary>
        /// Anchor point of the group. RefreshGeometry treats (0,0) as unset and replaces it with
        /// the bounds center.
        /// </summary>
        private Point3D startpoint;

        [System.Security.SecuritySafeCritical]
        static GroupNode()
        {
            // Runs once before the type is first used, so the decoder is ready before the
            // constructor and GetLabel call it.
            StringDecoder.Initialize();
        }

        /// <summary>
        /// Returns the live child list, not a copy. Adding to it does not update Points, Children
        /// or bounds until RefreshGeometry or UpdateLayout runs.
        /// </summary>
        public new List<PathNode> IsInitialized()
        {
            return figures;
        }

        public override double GetThickness()
        {
            return base.GetThickness();
        }

        public override void SetThickness(double thickness)
        {
            // Children are set first and the base second, so the group and every child end up
            // holding the same value. SetOutline and SetStyle follow the same pattern.
            foreach (PathNode item in figures)
            {
                item.SetThickness(thickness);
            }
            base.SetThickness(thickness);
        }

        public override Section2 GetOutline()
        {
            return base.GetOutline();
        }

        public override void SetOutline(Section2 outline)
        {
            foreach (PathNode item in figures)
            {
                item.SetOutline(outline);
            }
            base.SetOutline(outline);
        }

        public override BufferManager GetStyle()
        {
            return base.GetStyle();
        }

        public override void SetStyle(BufferManager style)
        {
            foreach (PathNode item in figures)
            {
                item.SetStyle(style);
            }
            base.SetStyle(style);
        }

        public new Point3D IsRedrawPending()
        {
            return startpoint;
        }

        /// <summary>
        /// Replaces the anchor only; the children are not shifted and the anchor handle in Children
        /// is not moved until the handles are rebuilt.
        /// </summary>
        public void SetOffset(Point3D offset)
        {
            startpoint = offset;
        }

        public override int GetZOrder()
        {
            return Depth;
        }

        public override void SetZOrder(int order)
        {
            // The passed order goes to the group's own Depth. Each child is given a fresh value
            // from CadObject.NextIdentifier instead.
            Depth = order;
            foreach (PathNode item in figures)
            {
                item.SetZOrder(CadObject.NextIdentifier());
            }
        }

        public GroupNode(string n, BufferManager b, bool c = true)
            : base(n, b, c)
        {
            // The index comes from the style's device. Hit testing starts disabled, and Finish
            // sets it to false again.
            Index = b.Device2().NextIndex();
            Anchor = ShapeKind.Composite;
            CanHitTest = false;
            figures = new List<PathNode>();
            // When the given name equals one specific decoded default, it is replaced by a
            // translated prefix, a separator and a running count from
            // CadObject.IncrementLiveCount, so groups created with the default name get distinct
            // names.
            if (Name == StringDecoder.DecryptString(428062858))
                Name = DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140318))
                    + StringDecoder.DecryptString3(871140317) + CadObject.IncrementLiveCount().ToString();
        }

        protected override object CreateInstance(bool l = true)
        {
            // Each child is deep-copied through Clone, so the copy shares no child instances with
            // this group. Point3D is a struct, so the anchor assignment copies the value.
            var clone = new GroupNode(StringDecoder.ResolveCachedString(1265196957), Style, l);

            foreach (PathNode item in figures)
            {
                clone.IsInitialized().Add((PathNode)item.Clone());
            }

            clone.startpoint = startpoint;

            return clone;
        }

        /// <summary>
        /// Copies only from another GroupNode and ignores other kinds. Existing children are
        /// dropped first, so repeated copies do not accumulate.
        /// </summary>
        protected override void OnCopied(PathNode c)
        {
            if (!(c is GroupNode))
                return;

            GroupNode fig = (GroupNode)c;

            // The list is cleared first, so copying twice from the same source leaves one set of
            // children, not two.
            this.IsInitialized().Clear();
            foreach (PathNode item in fig.figures)
            {
                this.IsInitialized().Add((PathNode)item.Clone());
            }

            startpoint = fig.startpoint;
        }

        protected override PathNode CreateEmpty()
        {
            return new GroupNode(StringDecoder.DecodeString4(978986909), Style, true);
        }

        /// <summary>
        /// при изменении параметров возможно придется изменить положение фигуры
        /// </summary>
        public override bool Invalidate(int i, object o)
        {
            Rect bounds;
            Point3D center;
            Point3D moved;
            Matrix3D scale;

            // Indices match GetValue and GetLabel: 0 width, 1 height, 2 X, 3 Y, 4 center, 5
            // IsEnabled, 6 FillColor. Cases 0 to 5 return false, while case 6 and unknown indices
            // return true.
            switch (i)
            {
                case 0:
                    bounds = ComputeBounds();
                    // The current width is the fallback when o cannot be evaluated. An unchanged
                    // width returns without any edit, and a zero width also stops here, which
                    // keeps the division below from running with zero.
                    double width = CadObject.EvaluateOrDefault(o, bounds.Width);
                    if (width == bounds.Width || bounds.Width == 0)
                        return false;
                    // The scale is about the origin, so the center is remembered and restored
                    // afterwards. Example: X=10, W=20 gives center 20. A new width of 40 gives
                    // factor 2, so the bounds become X=20, W=40 with center 40. Translating by -20
                    // puts the center back at 20.
                    center = new Point3D(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0);
                    scale = Matrix3D.Identity;
                    scale.Scale(new Vector3D(width / bounds.Width, 1, 1));
                    // NotifyRedrawn before the change and NotifyChanged after it bracket the edit.
                    // The height case below uses the same sequence.
                    NotifyRedrawn();
                    CanTransform(scale);
                    bounds = ComputeBounds();
                    moved = new Point3D(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0);
                    CanAddPoint(new Point3D(center.X - moved.X, center.Y - moved.Y, 0));
                    NotifyChanged();
                    return false;
                case 1:
                    bounds = ComputeBounds();
                    double height = CadObject.EvaluateOrDefault(o, bounds.Height);
                    if (height == bounds.Height || bounds.Height == 0)
                        return false;
                    // Same center-preserving scale as case 0, applied on the Y axis only.
                    center = new Point3D(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0);
                    scale = Matrix3D.Identity;
                    scale.Scale(new Vector3D(1, height / bounds.Height, 1));
                    NotifyRedrawn();
                    CanTransform(scale);
                    bounds = ComputeBounds();
                    moved = new Point3D(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0);
                    CanAddPoint(new Point3D(center.X - moved.X, center.Y - moved.Y, 0));
                    NotifyChanged();
                    return false;
                case 2:
                    bounds = ComputeBounds();
                    // Moves the group horizontally by the difference from the current left edge.
                    // Example: X goes from 10 to 25, so the children are translated by (15,0,0).
                    double x = CadObject.EvaluateOrDefault(o, bounds.X);
                    if (x == bounds.X)
                        return false;
                    NotifyRedrawn();
                    CanAddPoint(new Point3D(x - bounds.X, 0, 0));
                    NotifyChanged();
                    return false;
                case 3:
                    bounds = ComputeBounds();
                    // For a Rect, Top equals Y, so this compares against the same value that
                    // GetValue(3) returns.
                    double y = CadObject.EvaluateOrDefault(o, bounds.Top);
                    if (y == bounds.Top)
                        return false;
                    NotifyRedrawn();
                    CanAddPoint(new Point3D(0, y - bounds.Top, 0));
                    NotifyChanged();
                    return false;
                case 4:
                    bounds = ComputeBounds();
                    center = new Point3D(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0);
                    // The current center is the fallback. Only X and Y are compared, and any Z in
                    // the new value is ignored.
                    var gc = ValueConverter.ToPoint3DOrDefault(o, center);

                    if (center.X != gc.X || center.Y != gc.Y)
                    {
                        Point3D pp = new Point3D(gc.X - center.X, gc.Y - center.Y, 0);
                        NotifyRedrawn();
                        CanAddPoint(pp);
                        NotifyChanged();
                    }
                    return false;
                case 5:
                    // A value that is not a bool makes this cast throw InvalidCastException. An
                    // unchanged value returns before anything is touched.
                    if (IsEnabled == (bool)o)
                        return false;
                    if (Initialized)
                        NotifyRedrawn();
                    IsEnabled = (bool)o;
                    // When a host canvas exists, the group takes its fill color from that canvas
                    // after the flag changes.
                    if (GetHostCanvas() != null)
                        FillColor = GetHostCanvas().FillColor;
                    if (Initialized)
                    {
                        OnChanged(EventArgs.Empty);
                        UpdateLayout();
                    }
                    return false;
                case 6:
                    // Returns true even when the color is unchanged. Otherwise the new color is
                    // pushed to every child before the layout is refreshed.
                    if (ColorParser.ToColor(o) == FillColor)
                        return true;
                    if (Initialized)
                        NotifyRedrawn();
                    FillColor = ColorParser.ToColor(o);
                    foreach (PathNode item in figures)
                    {
                        item.SetFillColor(FillColor);
                    }
                    if (Initialized)
                    {
                        OnChanged(EventArgs.Empty);
                        UpdateLayout();
                    }
                    // This runs whether or not the node is initialized, so an initialized node
                    // gets its layout updated twice.
                    UpdateLayout();
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Each value is computed from fresh children bounds on every call. An unknown index
        /// returns null.
        /// </summary>
        public override object GetValue(int n)
        {
            Rect bounds;
            switch (n)
            {
                case 0:
                    return ComputeBounds().Width;
                case 1:
                    return ComputeBounds().Height;
                case 2:
                    return ComputeBounds().X;
                case 3:
                    return ComputeBounds().Y;
                case 4:
                    bounds = ComputeBounds();
                    return new Point3D(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0);
                case 5:
                    return IsEnabled;
                case 6:
                    return FillColor;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns a decoded display label for each property index. The same indices are used by
        /// GetValue and Invalidate.
        /// </summary>
        public override string GetLabel(int n)
        {
            switch (n)
            {
                case 0:
                    return StringDecoder.DecryptString2(920046964);
                case 1:
                    return StringDecoder.DecodeText(1401822754);
                case 2:
                    return StringDecoder.DecryptString3(871140316);
                case 3:
                    return StringDecoder.DecodeString(1390533137);
                case 4:
                    return StringDecoder.DecryptString(428062933);
                case 5:
                    return StringDecoder.DecryptString2(920046967);
                case 6:
                    return StringDecoder.DecodeText(1401822755);
                default:
                    return StringDecoder.DecryptString3(871140242);
            }
        }

        public override int GetCount()
        {
            // Matches the seven property indices 0 to 6 handled above.
            return 7;
        }

        public override int[] GetIndices()
        {
            // While IsEnabled is set, only index 6 (fill color) is offered. Otherwise the base set
            // applies.
            if (IsEnabled)
            {
                return new int[] { 6 };
            }
            return base.GetIndices();
        }

        public override bool ContainsPoint(Point3D p)
        {
            // True as soon as any child contains p. Otherwise the result falls back to an edge
            // search on the group itself, where -1 means no edge was found.
            foreach (PathNode item in figures)
            {
                if (item.ContainsPoint(p))
                    return true;
            }

            return FindNearestEdge(p) != -1;
        }

        public override List<Point3D> GetPoints(int n)
        {
            List<Point3D> cloned = new List<Point3D>();

            foreach (PathNode item in figures)
            {
                cloned.AddRange(item.GetPoints(n));
            }

            // The last handle is the anchor marker that OnReset adds at the end. If Children is
            // empty, index -1 throws ArgumentOutOfRangeException.
            cloned.Add(Children[Children.Count - 1].GetPosition());

            return cloned;
        }

        public override void OnPointChanged(int n, Point3D p)
        {
            // Only the anchor handle, or a handle sitting exactly on the anchor's position,
            // triggers Rebuild with p for the group. The base handler runs in every case.
            if (n == Children.Count - 1
                || Children[n].GetPosition() == Children[Children.Count - 1].GetPosition())
            {
                Rebuild(p, true);
            }

            base.OnPointChanged(n, p);
        }

        public override void Render()
        {
            foreach (PathNode item in figures)
            {
                item.Render();
            }
        }

        public override void Draw(XGraphics graph, GraphicsUnit unit, double bs, Rect rb)
        {
            foreach (PathNode item in figures)
            {
                item.Draw(graph, unit, bs, rb);
            }
        }

        public override void SetScale(double s, double x)
        {
            foreach (PathNode item in figures)
            {
                item.SetScale(s, x);
            }
            base.SetScale(s, x);
        }

        /// <summary>
        /// Regroups children into chains by following GetPendingParent from each unvisited child. A
        /// chain ends when it comes back to its first element, when a child has no parent, or when
        /// it reaches a node that is not among the children left to place. The result keeps each
        /// connected run together.
        /// </summary>
        private void FigureToRectangleContour()
        {
            // Works on a copy so that figures can be refilled in chain order. Example: children A,
            // B, C where A's pending parent is C, C's is B and B's is null. The trace adds A, then
            // C, then B, giving A, C, B.
            List<PathNode> temp = new List<PathNode>(figures);
            figures.Clear();

            while (temp.Count > 0)
            {
                PathNode first = temp[0];
                temp.RemoveAt(0);
                PathNode cur = first.GetPendingParent();
                figures.Add(first);

                // cur != first stops a closed loop from going round again. The Contains check
                // stops at nodes already placed or outside this group, and it makes the regrouping
                // quadratic in the child count.
                while (cur != null && cur != first && temp.Contains(cur))
                {
                    figures.Add(cur);
                    temp.Remove(cur);
                    cur = cur.GetPendingParent();
                }
            }
        }

        /// <summary>
        /// p is treated as a translation offset. Every child is rebuilt by p, the anchor is shifted
        /// by the same amount, and then the layout and change event follow. As shown, it always
        /// returns true.
        /// </summary>
        protected override bool CanAddPoint(Point3D p)
        {
            foreach (PathNode item in figures)
            {
                item.Rebuild(p, true);
            }
            startpoint = new Point3D(p.X + startpoint.X, p.Y + startpoint.Y, 0);
            UpdateLayout();
            OnChanged(EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// The same matrix is applied to each child and to the anchor. Matrix3D.Transform on a
        /// Point3D includes the translation part of the matrix.
        /// </summary>
        protected override bool CanTransform(Matrix3D m)
        {
            foreach (PathNode item in figures)
            {
                item.ApplyTransform(m);
            }
            startpoint = m.Transform(startpoint);
            UpdateLayout();
            OnChanged(EventArgs.Empty);

            return true;
        }

        public override PathNode CloneWithTransform(SlopeLine line, bool inPlace = false)
        {
            // In place, each child and the anchor are reflected, and this group is returned.
            // Otherwise a new group is filled with reflected copies of the children and finished
            // before being returned.
            if (inPlace)
            {
                foreach (PathNode item in figures)
                {
                    item.CloneWithTransform(line, true);
                }
                startpoint = line.ReflectPoint(startpoint);
                return this;
            }

            var clone = new GroupNode(StringDecoder.DecodeString3(1596659218), Style, true);
            foreach (PathNode item in figures)
            {
                clone.figures.Add(item.CloneWithTransform(line, false));
            }
            clone.startpoint = line.ReflectPoint(startpoint);
            clone.Finish();
            return clone;
        }

        public override bool HitTest(Point3D p)
        {
            // True if any child is hit. An empty group returns false, and unlike ContainsPoint
            // there is no edge fallback.
            foreach (PathNode item in figures)
            {
                if (item.HitTest(p))
                    return true;
            }

            return false;
        }

        public override List<Point3D> GetIntersectionPoints(PathNode other)
        {
            // Child results are concatenated in child order without removing duplicates. The next
            // four methods aggregate in the same way.
            List<Point3D> result = new List<Point3D>();
            foreach (PathNode item in figures)
            {
                result.AddRange(item.GetIntersectionPoints(other));
            }
            return result;
        }

        public override List<Point3D> GetSnapPoints(PathNode other, int n)
        {
            List<Point3D> result = new List<Point3D>();
            foreach (PathNode item in figures)
            {
                result.AddRange(item.GetSnapPoints(other, n));
            }
            return result;
        }

        public override List<PathNode> FindNeighbors(Point3D p, bool b = true)
        {
            List<PathNode> result = new List<PathNode>();
            foreach (PathNode item in figures)
            {
                result.AddRange(item.FindNeighbors(p, b));
            }
            return result;
        }

        public override List<PathNode> SplitIntoSegments()
        {
            List<PathNode> result = new List<PathNode>();
            foreach (PathNode item in figures)
            {
                result.AddRange(item.SplitIntoSegments());
            }
            return result;
        }

        public override List<PathNode> AsList()
        {
            List<PathNode> result = new List<PathNode>();
            foreach (PathNode item in figures)
            {
                result.AddRange(item.AsList());
            }
            return result;
        }

        public override bool GetIsVisible()
        {
            return base.GetIsVisible();
        }

        public override void SetIsVisible(bool s)
        {
            // Base first, then the children, the reverse of the order the other setters use.
            base.SetIsVisible(s);
            foreach (PathNode item in figures)
            {
                item.SetIsVisible(s);
            }
        }

        protected override void ApplyColorState()
        {
            base.ApplyColorState();

            // Only the first child's color is compared; when it already equals ActiveColor, no
            // child is updated.
            if (figures.Count > 0 && figures[0].GetFillColor() != ActiveColor)
            {
                foreach (PathNode item in figures)
                {
                    item.SetFillColor(ActiveColor);
                }
            }
        }

        public override bool Finish()
        {
            // Hit testing on the group itself stays off, and the children are finished before the
            // base.
            CanHitTest = false;
            foreach (PathNode item in figures)
            {
                item.Finish();
            }
            return base.Finish();
        }

        protected override void RefreshGeometry()
        {
            // Reordering comes first, so Points and Children follow chain order. If the anchor is
            // still (0,0), it becomes the bounds center; for example, bounds X=0, Y=0, W=10, H=4
            // give (5,2). An anchor truly placed at the origin is replaced in the same way.
            FigureToRectangleContour();
            Points.Clear();
            Children.Clear();

            foreach (PathNode item in figures)
            {
                Points.AddRange(item.GetPointSet());
                Children.AddRange(item.GetChildren());
            }

            ComputeBounds2();

            if (startpoint.X == 0 && startpoint.Y == 0)
            {
                Rect r = ComputeBounds();
                startpoint = new Point3D(r.X + r.Width / 2, r.Top + r.Height / 2, 0);
            }
        }

        protected override void OnReset()
        {
            // Builds the handles. An arc child contributes its own handles 0 and 2, so it needs at
            // least three. Any other child gets a new marker per point. The anchor marker is added
            // last, which is why other methods treat Children.Count - 1 as the anchor.
            Children.Clear();

            foreach (PathNode item in figures)
            {
                item.Reset2();
                if (item.GetAnchor() == ShapeKind.Arc)
                {
                    Children.Add(item.GetChildren()[0]);
                    Children.Add(item.GetChildren()[2]);
                }
                else
                {
                    foreach (Point3D p in item.GetPointSet())
                    {
                        Children.Add(new ShapeMarker(p, Style));
                    }
                }
            }

            Children.Add(new ShapeMarker(startpoint, Style));
        }

        public override void Invalidate()
        {
            foreach (PathNode item in figures)
            {
                item.Invalidate();
            }
            base.Invalidate();
        }

        protected override void UpdateLayout()
        {
            // Rebuilds handles through OnReset, invalidates each child, collects its points and
            // recomputes bounds. Unlike RefreshGeometry, it does not reorder the children or
            // default the anchor.
            Points.Clear();
            Children.Clear();
            OnReset();

            foreach (PathNode item in figures)
            {
                item.Invalidate();
                Points.AddRange(item.GetPointSet());
            }

            ComputeBounds2();
        }

        protected override void ComputeBounds2()
        {
            // An empty group keeps Rect.Empty and skips UpdateBounds. Note that ComputeBounds
            // returns a zero-size Rect at the origin in that case, not Rect.Empty.
            Bounds = Rect.Empty;
            if (figures.Count > 0)
            {
                Bounds = figures[0].GetLayoutBounds();
                for (int i = 1; i < figures.Count; i++)
                {
                    Bounds = Rect.Union(Bounds, figures[i].GetLayoutBounds());
                }
                UpdateBounds();
            }
        }

        protected override void OnPointMoved(int n, Point3D p)
        {
            // Handles other than the anchor, and not at the anchor's position, are ignored here.
            if (n != Children.Count - 1
                && Children[n].GetPosition() != Children[Children.Count - 1].GetPosition())
            {
                return;
            }

            Rect r = ComputeBounds();
            Point3D center = new Point3D(r.X + r.Width / 2, r.Top + r.Height / 2, 0);
            // The shift moves the bounds center onto p. Example: center (5,2) and p (8,6) give
            // shift (3,4), and an anchor at (5,2) moves to (8,6) along with its handle.
            Point3D shift = new Point3D(p.X - center.X, p.Y - center.Y, 0);

            foreach (PathNode item in figures)
            {
                item.Rebuild(shift, true);
            }

            startpoint = new Point3D(startpoint.X + shift.X, startpoint.Y + shift.Y, 0);
            Children[Children.Count - 1].SetPosition(startpoint);
        }

        public override void SwapNeighbors()
        {
            NotifyRedrawn();
            List<PathNode> reversed = new List<PathNode>();
            // Each child reverses its own direction and the child order is reversed.
            // RefreshGeometry then regroups the children into chains from this reversed order.
            for (int i = figures.Count - 1; i >= 0; i--)
            {
                figures[i].SwapNeighbors();
                reversed.Add(figures[i]);
            }
            figures = reversed;
            RefreshGeometry();
            NotifyChanged();
            base.SwapNeighbors();
        }

        public override List<Polyline3D> GetSegments()
        {
            List<Polyline3D> list = new List<Polyline3D>();
            // The children are grouped, converted to polygons and then to polylines, with the
            // flags passed as shown.
            List<List<PathNode>> groups = PathNode.BuildGroups(figures, false, true);
            List<Polygon2> polygons = ConvertGroups(groups, false);
            list.AddRange(MeshExtensions.ConvertToKeys(polygons));
            return list;
        }

        public override void SetPoint(int n, Point3D p)
        {
            var counter = 0;
            foreach (PathNode item in figures)
            {
                for (int i = 0; i < item.GetPointSet().Count; i++)
                {
                    if (counter++ == n)
                    {
                        item.GetPointSet()[i] = p;
                        return;
                    }
                }
            }
        }

        public override Rect ComputeBounds()
        {
            Rect r = default(Rect);
            if (figures.Count > 0)
            {
                r = figures[0].ComputeBounds();
                for (int i = 1; i < figures.Count; i++)
                {
                    r = Rect.Union(r, figures[i].ComputeBounds());
                }
            }
            return r;
        }

        public override List<List<CurveSegment>> GetSegmentGroups()
        {
            List<List<CurveSegment>> result = new List<List<CurveSegment>>();
            List<CurveSegment> current = new List<CurveSegment>();
            // Starts with one empty run. A child's segment list is appended when the current run
            // is empty or when its first start point exactly equals the run's last end point;
            // otherwise it starts a new run. Example: a run ending at (1,0) takes a list starting
            // at (1,0), but a list starting at (2,0) opens a new run.
            result.Add(current);

            List<List<PathNode>> groups = PathNode.BuildGroupsStrict(figures, true, false);
            foreach (List<PathNode> group in groups)
            {
                foreach (PathNode item in group)
                {
                    foreach (List<CurveSegment> segments in item.GetSegmentGroups())
                    {
                        if (current.Count == 0
                            || (segments.Count > 0
                                && segments[0].GetStartPoint() == current[current.Count - 1].GetEndPoint()))
                        {
                            current.AddRange(segments);
                        }
                        else
                        {
                            current = segments;
                            result.Add(current);
                        }
                    }
                }
            }

            return result;
        }

        protected override void ReadCustomProperty(BinaryReader reader, string name, Document2 document)
        {
            // A null name is ignored, as is any name that matches none of the three records.
            if (name == null)
                return;

            if (name == StringDecoder.DecryptString3(871140307))
            {
                // A child record holds an int shape kind followed by the child's own data. The
                // kind selects the type that Layer3.Create builds before Deserialize fills it in,
                // and the child is appended in read order.
                PathNode figure = Layer3.Create((ShapeKind)reader.ReadInt32(), Style, null);
                figure.Deserialize(reader, document);
                figures.Add(figure);
            }
            else if (name == StringDecoder.DecryptString4(1188681589))
            {
                startpoint = BinaryExtensions.ReadPoint3D(reader);
            }
            else if (name == StringDecoder.DecodeString(1390533145))
            {
                PointListExtensions.ReadPoints(Points, reader);
            }
        }

        protected override void WriteExtra(BinaryWriter writer)
        {
            // Each child is written as a name string, its kind as an int and then its own
            // serialized data. The children come first, then the named anchor (under the same
            // decoded name the reader checks), then a points record.
            foreach (PathNode item in figures)
            {
                writer.Write(StringDecoder.DecryptString2(920046966));
                writer.Write((int)item.GetAnchor());
                item.Serialize(writer);
            }

            BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecryptString4(1188681589), startpoint);
            writer.Write(StringDecoder.DecryptString3(871140314));
            PointListExtensions.WritePoints(Points, writer);
        }

        internal static object GetHeader(HeaderedContentControl control, int key1, int key2)
        {
            return control.Header;
        }

        /// <summary>
        /// Formats with exactly two arguments through string.Format; a format item above {1} throws
        /// FormatException.
        /// </summary>
        internal static string FormatText(string format, object arg0, object arg1, int key1, int key2)
        {
            return string.Format(format, arg0, arg1);
        }
    }
}
