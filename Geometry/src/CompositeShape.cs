/*
 * Groups several Shape2 objects into one shape that is moved, transformed, mirrored, drawn,
 * hit-tested and saved as a unit, and keeps its own rotation point. Most overrides pass a call on
 * to every child in list order. The zoom, interpolation, settings and visibility setters also
 * update the base state. RefreshGeometry and RefreshIfNeeded sort the children into Sibling()
 * chains, gather their points into Points and recompute bounds. OnChanged rebuilds Annotations so
 * that its last entry is a handle at the rotation point, which SetPoint, OnPointChanged and
 * GetPoints read back. OnSave writes one keyed record per child, then the rotation point and the
 * point list, and ReadExtra reads them back key by key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using PdfSharp.Drawing;
using System.Windows.Forms;

using TORVITRO;

namespace Geometry
{
    public class CompositeShape : Shape2
    {
        // --- methods specific to this class ---

        private List<Shape2> children;        // list of visual elements belonging to this visual
        /// <summary>
        /// Get geometry's list.
        /// </summary>
        /// <returns></returns>
        public new List<Shape2> NeedsRedraw()
        {
            // Returns the live children list rather than a copy, so CreateInstance and OnCopied
            // add cloned children straight into it.
            return children;
        }

        /// <summary>
        /// Pivot of the group. RefreshGeometry treats (0,0) as unset and replaces it with the
        /// bounds centre. Moving, transforming and mirroring keep it in step with the children, and
        /// OnChanged turns it into the last handle.
        /// </summary>
        private Point3D rotationPoint;            // location of rotation point
        /// <summary>
        /// Get VisualGroup's offset.
        /// </summary>
        /// <returns></returns>
        public Point3D Name
        {
            // Exposes the rotation point under this property name; it can only be set through
            // SetPosition or the internal moves.
            get { return rotationPoint; }
        }
        /// <summary>
        /// Set VisualGroup's offset.
        /// </summary>
        /// <returns></returns>
        public void SetPosition(Point3D position)
        {
            // Only stores the value; no children are moved, and the handles keep their old
            // position until OnChanged runs again.
            rotationPoint = position;
        }

        public override double Zoom()
        {
            // The getter only delegates; the group keeps no zoom of its own beyond the base value.
            return base.Zoom();
        }

        public override void Zoom(double value)
        {
            // Children get the new zoom before the base, so any base reaction already sees updated
            // children.
            foreach (Shape2 child in this.children)
                child.Zoom(value);
            base.Zoom(value);
        }

        public override Section2 Interpolation()
        {
            return base.Interpolation();
        }

        public override void Interpolation(Section2 value)
        {
            // Same pattern as Zoom: each child first, then the base.
            foreach (Shape2 child in this.children)
                child.Interpolation(value);
            base.Interpolation(value);
        }

        public override GeometryManager Settings()
        {
            return base.Settings();
        }

        public override void Settings(GeometryManager value)
        {
            // Every child is moved onto the same GeometryManager as the group before the base
            // stores it.
            foreach (Shape2 child in this.children)
                child.Settings(value);
            base.Settings(value);
        }

        public override bool IsVisible()
        {
            return base.IsVisible();
        }

        public override void IsVisible(bool value)
        {
            // Unlike the other setters, the base flag is set before the children are updated.
            base.IsVisible(value);
            foreach (Shape2 child in this.children)
                child.IsVisible(value);
        }


        // --- constructors ---

        // constructor
        public CompositeShape(string name, GeometryManager manager, bool initialize = true)
            : base(name, manager, initialize)
        {
            // The drawing primitive index comes from the manager's device, so the manager must
            // already have a device when a group is built.
            this.Index = manager.Device().LineStripPrimitive();
            base.LayoutState = ShapeKind.Composite;
            base.HoveredFlag = false;
            // Starts with no children; they arrive through NeedsRedraw().Add, ReadExtra or
            // Duplicate.
            this.children = new List<Shape2>();
            // When the label equals this literal, it is replaced with translated text plus a
            // number taken from LayoutBase.TakeNextNumber, so each such new group gets a distinct
            // numbered label.
            if (this.Label == "ان جديد")
                this.Label = Localizer.ResourceLookup.GetTranslation(StringDecoder.DecodeString(1266591378)) + StringDecoder.DecodeString(1266591377) + LayoutBase.TakeNextNumber().ToString();
        }


        // --- methods included in base class ---


        // it makes exact copy of the visual
        protected override object CreateInstance(bool initialize = true)
        {
            // Deep copy: the clone gets its own Clone of each child, so later edits to the copy do
            // not touch this group's children.
            CompositeShape myclone = new CompositeShape("نسخة جديدة", this.Context, initialize);
            foreach (Shape2 child in children)
            {
                myclone.NeedsRedraw().Add((Shape2)child.Clone());
            }
            // The rotation point is a struct and is copied by value, so the clone keeps the same
            // pivot.
            myclone.rotationPoint = this.rotationPoint;
            return myclone;
        }

        // copies parameters of existing visual
        protected override void OnCopied(Shape2 source)
        {
            // Copying from a non-group is ignored, leaving the current children untouched.
            if (!(source is CompositeShape))
                return;
            CompositeShape myg = (CompositeShape)source;
            // Existing children are dropped before the copies go in, so repeated copies do not
            // pile up duplicates.
            this.NeedsRedraw().Clear();
            foreach (Shape2 child in myg.children)
            {
                this.NeedsRedraw().Add((Shape2)child.Clone());
            }
            this.rotationPoint = myg.rotationPoint;
        }

        // create new empty group visual
        protected override Shape2 CreateSnapshot()
        {
            // Returns an empty group on the same context; no children or rotation point are
            // carried over.
            return new CompositeShape("مجموع جديد", this.Context, true);
        }


        // methods concerning properties -----------------------------------------

        public override bool TryUpdate(int index, object value)
        {
            // Index 0 is the selection flag and index 1 is the fill colour, matching GetAttribute,
            // GetLabel and GetCount.
            switch (index)
            {
                case 0:
                    // Setting the same selection value is a no-op that returns false.
                    if (this.IsSelected == (bool)value)
                        return false;
                    // OnRendered is called before the value changes, and OnChanged and
                    // RefreshIfNeeded after it, only while the shape is enabled.
                    if (this.Enabled)
                        this.OnRendered();
                    this.IsSelected = (bool)value;
                    // When a renderer is attached, the fill colour follows the renderer's current
                    // colour after the selection change.
                    if (this.Renderer() != null)
                        this.FillColor2 = this.Renderer().GetColor();
                    if (this.Enabled)
                    {
                        this.OnChanged(EventArgs.Empty);
                        this.RefreshIfNeeded();
                    }
                    // Index 0 returns false whether or not the value changed. Index 1 and every
                    // other index reach the final return true.
                    return false;

                case 1:
                    // The incoming value is converted to a colour and compared first, so an equal
                    // colour causes no redraw and no child update.
                    if (DelegateRemover.ConvertToColor(value) != this.FillColor2)
                    {
                        if (this.Enabled)
                            this.OnRendered();
                        this.FillColor2 = DelegateRemover.ConvertToColor(value);
                        // The new colour is pushed into every child so the members render in the
                        // group's colour.
                        foreach (Shape2 child in this.children)
                        {
                            child.Color(this.FillColor2);
                        }
                        if (this.Enabled)
                        {
                            this.OnChanged(EventArgs.Empty);
                            this.RefreshIfNeeded();
                        }
                        this.RefreshIfNeeded();
                    }
                    break;
            }
            return true;
        }


        public override object GetAttribute(int index)
        {
            switch (index)
            {
                case 0:
                    // Returns the boxed selection flag; the index rules are the same as in
                    // TryUpdate.
                    return this.IsSelected;

                case 1:
                    return this.FillColor2;

                default:
                    return null;
            }
        }

        public override string GetLabel(int index)
        {
            switch (index)
            {
                case 0:
                    // Labels are fixed literals; any index other than 0 or 1 falls through to the
                    // default label.
                    return "خط";

                case 1:
                    return "نسخة العنصر";

                default:
                    return "شامل الأسلوب";
            }
        }

        public override int GetCount()
        {
            // Only indices 0 and 1 are exposed as attributes.
            return 2;
        }

        public override int[] GetOutlineIndices()
        {
            // While selected, only attribute 1, the colour, is outlined; otherwise the base
            // decides.
            if (this.IsSelected)
            {
                int[] indices = new int[1];
                indices[0] = 1;
                return indices;
            }
            return base.GetOutlineIndices();
        }


        // methods concerning Visual's list ---------------------------------------

        /// <summary>
        /// True, if at least one visual is under indicated point.
        /// </summary>
        /// <param name="point3d"></param>
        /// <returns></returns>
        public override bool HitTest(Point3D point3d)
        {
            // A hit on any child stops the child scan, but the rotation point handle is still
            // tested after the loop.
            bool result = false;

            // check points of visuals in list
            foreach (Shape2 child in this.children)
            {
                if (child.HitTest(point3d))
                {
                    result = true;
                    break;
                }
            }

            // check rotation point

            if (this.FindNearestIndex(point3d) != -1)
                return true;

            return result;
        }
        /// <summary>
        /// Returns all points of this VisualGroup. 
        /// </summary>
        /// <returns></returns>
        public override List<Point3D> GetPoints(int count)
        {
            // The children's points come first in child order, followed by one extra point: the
            // origin of the last annotation, which OnChanged places at the rotation point.
            List<Point3D> result = new List<Point3D>();
            foreach (Shape2 child in this.children)
            {
                result.AddRange(child.GetPoints(count));
            }
            // Reads the last annotation, so Annotations must hold at least one entry when this
            // runs.
            result.Add(this.Annotations[this.Annotations.Count - 1].Origin());
            return result;
        }

        /// <summary>
        /// Moves a point of the visual; moving the rotation point moves the whole group
        /// </summary>
        /// <returns></returns>
        public override void SetPoint(int index, Point3D point)
        {
            // The last annotation is the rotation point handle. Dragging it, or any handle sitting
            // at the same origin, goes through Reset(point, true) before the base moves the point.
            int last = this.Annotations.Count - 1;
            if (index == last || this.Annotations[index].Origin() == this.Annotations[last].Origin())
                this.Reset(point, true);
            base.SetPoint(index, point);
        }


        // ------------------------------------------------------------------

        public override void UpdateLayout()
        {
            // The group has no layout of its own; it only asks each child to lay itself out.
            foreach (Shape2 child in this.children)
            {
                child.UpdateLayout();
            }
        }


        // --- methods specific to this class ---


        /// <summary>
        /// Draws visual in graphics.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="pageUnit"></param>
        /// <param name="pagescale"></param>
        /// <param name="visibleClipBounds">Panel clip bounds</param>
        public override void Draw(XGraphics g, GraphicsUnit pageUnit, double pagescale, Rect visibleClipBounds)
        {
            // Drawing is purely the children in list order, so later children paint over earlier
            // ones; the rotation point is not drawn here.
            foreach (Shape2 child in this.children)
            {
                child.Draw(g, pageUnit, pagescale, visibleClipBounds);
            }
        }

        public override void SetScale(double scaleX, double scaleY)
        {
            // Children are scaled before the base scale is applied.
            foreach (Shape2 child in this.children)
            {
                child.SetScale(scaleX, scaleY);
            }
            base.SetScale(scaleX, scaleY);
        }

        // orders the visuals so that connected ones follow each other
        private void SortChildren()
        {
            // Chain order: each shape is followed by the run of shapes its Sibling() reaches,
            // until the chain returns to its start, ends, or reaches a shape already placed.
            List<Shape2> remaining = new List<Shape2>(this.children);
            // Example: children [A, C, B] where A.Sibling() is B, B.Sibling() is null and
            // C.Sibling() is A. A is taken and followed by B, then the chain ends. C is taken
            // next, and its sibling A is already placed, so the order becomes [A, B, C].
            this.children.Clear();
            while (remaining.Count > 0)
            {
                Shape2 first = remaining[0];
                remaining.RemoveAt(0);
                Shape2 next = first.Sibling();
                this.children.Add(first);
                // Stops at a null sibling, at a loop back to the chain's first shape, or at a
                // shape already placed, so each child is added once.
                while (next != null && next != first && remaining.Contains(next))
                {
                    this.children.Add(next);
                    remaining.Remove(next);
                    next = next.Sibling();
                }
            }
        }


        /// <summary>
        /// Moves the visual by given offset
        /// </summary>
        protected override bool CanAddPoint(Point3D point3d)
        {
            // The argument is treated as an offset: each child is reset by it and the rotation
            // point is shifted by the same amount.
            foreach (Shape2 child in this.children)
            {
                child.Reset(point3d, true);
            }

            // Example: a rotation point of (5,3) moved by (2,-1) becomes (7,2). Z is always
            // written as 0.
            this.rotationPoint = new Point3D(
                point3d.X + this.rotationPoint.X, point3d.Y + this.rotationPoint.Y, 0);

            // Points, handles and bounds are rebuilt before change listeners are told, so
            // listeners see the moved geometry.
            this.RefreshIfNeeded();
            this.OnChanged(EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// transforms the visual
        /// </summary>
        protected override bool CanTransform(Matrix3D matrix)
        {
            foreach (Shape2 child in this.children)
            {
                // Each child applies the matrix itself, and the rotation point goes through the
                // same matrix so it stays fixed relative to the children.
                child.ApplyTransform(matrix);
            }
            this.rotationPoint = matrix.Transform(this.rotationPoint);
            this.RefreshIfNeeded();
            this.OnChanged(EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Invertes the visual
        /// </summary>
        public override Shape2 Duplicate(Line2 line, bool inPlace = false)
        {
            // if we are inverting in place, we invert all visuals themselves
            if (inPlace)
            {
                // In place, each child mirrors itself across the line and the group returns
                // itself.
                foreach (Shape2 child in this.children)
                {
                    child.Duplicate(line, true);
                }
                // The rotation point is reflected across the same line so it keeps its place
                // relative to the mirrored children.
                this.rotationPoint =
                line.Reflect(this.rotationPoint);

                return this;
            }

            // if not, we generate list of inverted visuals
            CompositeShape invertedVisual = new CompositeShape(StringDecoder.DecodeString4(877434034), this.Context, true);
            foreach (Shape2 child in this.children)
            {
                invertedVisual.children.Add(child.Duplicate(line, false));
            }
            invertedVisual.rotationPoint =
            line.Reflect(this.rotationPoint);
            // Commit on the new group commits each mirrored child and then its base before the
            // copy is returned.
            invertedVisual.Commit();

            return invertedVisual;
        }


        // methods concerning COMMON properties ---------------------------------------


        /// <summary>
        /// True, if at least one visual is under indicated point.
        /// </summary>
        /// <param name="Point3d"></param>
        /// <returns></returns>
        public override bool Contains(Point3D Point3d)
        {
            // check points of visuals in list
            foreach (Shape2 child in this.children)
            {
                // Returns on the first child that contains the point; the rotation point handle is
                // not considered here, unlike HitTest.
                if (child.Contains(Point3d))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns all points of this VisualGroup. 
        /// </summary>
        /// <returns></returns>
        public override List<Point3D> GetSnapPoints(Shape2 shape)
        {
            // Concatenates the children's snap points in child order; the group adds none of its
            // own.
            List<Point3D> result = new List<Point3D>();
            foreach (Shape2 child in this.children)
            {
                result.AddRange(child.GetSnapPoints(shape));
            }
            return result;
        }

        /// <summary>
        /// Returns all points of this VisualGroup. 
        /// </summary>
        /// <returns></returns>
        public override List<Point3D> GetSnapPointsFor(Shape2 shape, int mode)
        {
            // Same as GetSnapPoints but passes the mode to each child.
            List<Point3D> result = new List<Point3D>();
            foreach (Shape2 child in this.children)
            {
                result.AddRange(child.GetSnapPointsFor(shape, mode));
            }
            return result;
        }

        /// <summary>
        /// Returns all visuals from list that are under given point
        /// </summary>
        public override List<Shape2> FindShapesAt(Point3D point, bool deep = true)
        {
            // Only children's results are returned, so the group itself never appears in its own
            // result list.
            List<Shape2> result = new List<Shape2>();
            foreach (Shape2 child in this.children)
            {
                result.AddRange(child.FindShapesAt(point, deep));
            }
            return result;
        }

        /// <summary>
        /// returns all selected visuals from list 
        /// </summary>
        public override List<Shape2> ChainElements()
        {
            // Flattens each child's chain elements into one list in child order.
            List<Shape2> result = new List<Shape2>();
            foreach (Shape2 child in this.children)
            {
                result.AddRange(child.ChainElements());
            }
            return result;
        }

        /// <summary>
        /// returns all selected visuals from list 
        /// </summary>
        public override List<Shape2> AsList()
        {
            // Flattens the children, so nested groups are expanded to their members.
            List<Shape2> result = new List<Shape2>();
            foreach (Shape2 child in this.children)
            {
                result.AddRange(child.AsList());
            }
            return result;
        }

        // passes the group's colour on to its visuals
        protected override void UpdateColor()
        {
            // Only the first child's colour is compared with the group's. If it already matches,
            // no child is updated, even when later children differ.
            base.UpdateColor();
            if (this.children.Count > 0 && this.children[0].Color() != this.FillColor)
            {
                foreach (Shape2 child in this.children)
                {
                    child.Color(this.FillColor);
                }
            }
        }


        // calculates bounds
        public override bool Commit()
        {
            // The hover flag is cleared and every child committed before the base commit computes
            // the group's result.
            this.HoveredFlag = false;
            foreach (Shape2 child in this.children)
            {
                child.Commit();
            }
            return base.Commit();
        }

        /// <summary>
        /// collects points of the grouped visuals
        /// </summary>
        protected override void RefreshGeometry()
        {
            // Children are reordered into Sibling() chains first, so Points and Annotations follow
            // the chained order.
            this.SortChildren();
            this.Points.Clear();
            this.Annotations.Clear();

            foreach (Shape2 child in this.children)
            {
                // Points and Annotations are rebuilt from scratch from the children. No rotation
                // point handle is appended here; OnChanged adds it.
                this.Points.AddRange(child.Points2());
                this.Annotations.AddRange(child.Items());
            }

            // set bounds and, if not set yet, the rotation point
            this.ComputeBounds();
            // (0,0) is taken as not yet set. Example: bounds with Left 2, Width 6, Top 1 and
            // Height 4 give a rotation point of (5,3). A pivot placed exactly at the origin is
            // replaced the same way.
            if (this.rotationPoint.X == 0 && this.rotationPoint.Y == 0)
            {
                this.rotationPoint = new Point3D(
                    this.ComputeBounds2().Left + this.ComputeBounds2().Width / 2,
                    this.ComputeBounds2().Top + this.ComputeBounds2().Height / 2, 0);
            }
        }

        // collects handle points of the grouped visuals
        protected override void OnChanged()
        {
            // Rebuilds the handle list. Each arc gives its own items 0 and 2, each other shape
            // gives one new handle per point, and the last handle is always the rotation point.
            this.Annotations.Clear();
            foreach (Shape2 child in this.children)
            {
                // Each child is redrawn before its points or items are read, so the handles
                // reflect the child's current geometry.
                child.Redraw();
                if (child.Layout() == ShapeKind.Arc)
                {
                    this.Annotations.Add(child.Items()[0]);
                    this.Annotations.Add(child.Items()[2]);
                }
                else
                {
                    foreach (Point3D point3d in child.Points2())
                    {
                        this.Annotations.Add(new ResizeAdorner(point3d, this.Context));
                    }
                }
            }

            // The rotation point handle must stay last, because SetPoint, OnPointChanged and
            // GetPoints find it by taking the final index.
            this.Annotations.Add(new ResizeAdorner(this.rotationPoint, this.Context));
        }

        /// <summary>
        /// recalculates points of visual
        /// </summary>
        public override void Invalidate()
        {
            // Children are invalidated before the base so the base recalculation sees fresh child
            // data.
            foreach (Shape2 child in this.children)
            {
                child.Invalidate();
            }
            base.Invalidate();
        }

        /// <summary>
        /// recalculates points of visual
        /// </summary>
        protected override void RefreshIfNeeded()
        {
            // Both lists are emptied first. OnChanged then rebuilds the handles, and each child is
            // invalidated before its points are gathered, so Points holds only current child
            // points.
            this.Points.Clear();
            this.Annotations.Clear();
            this.OnChanged();
            foreach (Shape2 child in this.children)
            {
                child.Invalidate();
                this.Points.AddRange(child.Points2());
            }

            // Bounds are recomputed after the points are collected, which keeps them in step with
            // the rebuilt geometry.
            this.ComputeBounds();
        }

        /// <summary>
        /// gets bounds of visual
        /// </summary>
        protected override void ComputeBounds()
        {
            // With no children the bounds stay Rect.Empty and UpdateBounds is not called.
            this.Bounds = Rect.Empty;
            if (this.children.Count <= 0)
                return;

            this.Bounds = this.children[0].Bounds2();
            for (int i = 1; i < this.children.Count; i++)
            {
                // Union grows the box to cover each child's Bounds2 in turn.
                this.Bounds = Rect.Union(this.Bounds, this.children[i].Bounds2());
            }
            this.UpdateBounds();
        }


        // moves the visuals when the rotation point (or a point lying on it) is dragged
        protected override void OnPointChanged(int index, Point3D point)
        {
            // Only the rotation point handle, or a handle at the same origin, moves the group;
            // other handles return without changing anything.
            int last = this.Annotations.Count - 1;
            if (index != last && this.Annotations[index].Origin() != this.Annotations[last].Origin())
                return;

            // Example: bounds with Left 0, Width 10, Top 0 and Height 4 give a centre of (5,2).
            // Dropping at (8,6) gives an offset of (3,4), which every child is reset by.
            Point3D center = new Point3D(
                this.ComputeBounds2().Left + this.ComputeBounds2().Width / 2.0,
                this.ComputeBounds2().Top + this.ComputeBounds2().Height / 2.0, 0);
            Point3D offset = new Point3D(point.X - center.X, point.Y - center.Y, 0);

            foreach (Shape2 geometry in this.children)
            {
                geometry.Reset(offset, true);
            }

            // The new rotation point is the dropped point, and this value is written back into the
            // last handle so the handle list and the field stay the same.
            this.rotationPoint = new Point3D(point.X, point.Y, 0);
            this.Annotations[last].SetOrigin(this.rotationPoint);
        }

        /// <summary>
        /// inverts visual
        /// </summary>
        public override void SwapNeighbours()
        {
            // OnRendered runs before the list is reordered.
            this.OnRendered();

            List<Shape2> La = new List<Shape2>();
            // Walks the list backwards, swapping each child's own neighbours, to build the
            // reversed order.
            int i = children.Count - 1;

            while (i >= 0)
            {
                children[i].SwapNeighbours();
                La.Add(children[i]);

                i--;
            }

            this.children = La;
            // RefreshGeometry runs SortChildren, so the reversed list is then regrouped into
            // Sibling() chains starting from its new first element.
            this.RefreshGeometry();
            this.RaiseChanged();
            base.SwapNeighbours();
        }


        /// <summary>
        /// returns list of visual's listed points. It does not contain doubled points.
        /// </summary>
        public override List<PointList> GetSegments()
        {
            List<PointList> result = new List<PointList>();
            // Children are grouped into connected paths, turned into polygons, and those are
            // converted to point lists.
            List<List<Shape2>> paths = Shape2.FindAllPaths(this.children, false, true);
            List<SegmentPath> segmentPaths = this.BuildPolygons(paths, false);
            result.AddRange(PanelExtensions.ToOutlines(segmentPaths));
            return result;
        }


        /// <summary>
        /// Changing concrete point
        /// </summary>
        public override void SetPoint2(int index, Point3D point)
        {
            // The index is counted across all children's points in order. Example: with children
            // of 3 and 2 points, index 4 sets the second child's point 1. An index past the end
            // changes nothing.
            int counter = 0;
            foreach (Shape2 child in this.children)
            {
                for (int j = 0; j < child.Points2().Count; j++)
                {
                    if (counter++ == index)
                    {
                        child.Points2()[j] = point;
                        return;
                    }
                }
            }
        }


        /// <summary>
        /// Returns size of bounding box for geometry
        /// </summary>
        /// <returns></returns>
        public override Rect ComputeBounds2()
        {
            // A default Rect, zero-sized at the origin, is returned when there are no children,
            // unlike ComputeBounds, which uses Rect.Empty.
            Rect bounds = new Rect();
            if (this.children.Count > 0)
            {
                bounds = this.children[0].ComputeBounds2();
                for (int i = 1; i < this.children.Count; i++)
                    bounds = Rect.Union(bounds, this.children[i].ComputeBounds2());
            }
            return bounds;
        }


        /// <summary>
        /// Returns list of points connected in visual's output list of points.
        /// Polylines that continue each other are joined.
        /// </summary>
        public override List<List<PathSegment>> GetPolylines()
        {
            // The result always starts with one list, so with no paths it holds a single empty
            // polyline.
            List<List<PathSegment>> result = new List<List<PathSegment>>();
            List<PathSegment> current = new List<PathSegment>();
            result.Add(current);

            List<List<Shape2>> paths = Shape2.FindPathsAlternate(this.children, true, false);
            foreach (List<Shape2> path in paths)
            {
                foreach (Shape2 shape in path)
                {
                    foreach (List<PathSegment> polyline in shape.GetPolylines())
                    {
                        // A polyline is joined onto the current one when the current one is empty
                        // or when its start equals the current end. Example: a segment ending at
                        // (1,0) followed by one starting at (1,0) becomes one polyline.
                        if (current.Count == 0)
                        {
                            current.AddRange(polyline);
                        }
                        else if (polyline.Count > 0 && polyline[0].StartPosition() == current[current.Count - 1].EndPosition())
                        {
                            current.AddRange(polyline);
                        }
                        else
                        {
                            // A non-matching polyline becomes the new current list itself, so
                            // later joins append into the list object the child returned.
                            current = polyline;
                            result.Add(current);
                        }
                    }
                }
            }
            return result;
        }

        protected override void ReadExtra(BinaryReader reader, string key, DrillDocument document)
        {
            // A null key carries no record for this class and is ignored.
            if (key == null)
                return;

            // One child record: a ShapeKind stored as an int, then the child's own data. A child
            // of that kind is created on this context and appended, so children come back in file
            // order.
            if (key == "خط نوع")
            {
                Shape2 child = ElementGroup.CreateFromType((ShapeKind)reader.ReadInt32(), this.Context, null);
                child.ReadFrom(reader, document);
                this.children.Add(child);
                return;
            }

            if (key == "الأصل")
            {
                // The rotation point record replaces the current pivot.
                this.rotationPoint = PointSerializer.ReadPointValue(reader);
                return;
            }

            if (key == "مجموع")
            {
                // The point list record is loaded into Points.
                ClickBinder2.LoadPoints(this.Points, reader);
            }
        }

        protected override void OnSave(BinaryWriter writer)
        {
            // Each child is written as the key literal, its layout kind as an int and its own
            // data. ReadExtra matches the same literal and kind to rebuild it.
            foreach (Shape2 child in this.children)
            {
                writer.Write("خط نوع");
                writer.Write((int)child.Layout());
                child.Write(writer);
            }

            // The rotation point is written after all children under the key that ReadExtra checks
            // for the pivot.
            PointSerializer.WriteNamedPoint3D(writer, "الأصل", this.rotationPoint);
            // The point list follows the rotation point record under its own key. The point list
            // is saved with the group.
            writer.Write("مجموع");
            ClickBinder2.SavePoints(this.Points, writer);
        }

        internal static object GetHeader(System.Windows.Controls.HeaderedContentControl control, int key1, int key2)
        {
            // Returns the control's Header as is.
            return control.Header;
        }

        internal static Point3D TransformPoint(ref Matrix3D matrix, Point3D point, int key1, int key2)
        {
            // Applies the matrix to the point with Matrix3D.Transform and returns the result; the
            // matrix is passed by reference and not changed.
            return matrix.Transform(point);
        }

        internal static void WriteLong(BinaryWriter writer, long value, int key1, int key2)
        {
            // BinaryWriter.Write(long) writes the value as eight bytes.
            writer.Write(value);
        }
    }
}
