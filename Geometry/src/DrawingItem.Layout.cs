/*
 * Links closed drawing items end to end within a tolerance, recomputes an item's 2D bounds from
 * its points, and rebuilds or releases the meshes used to draw its strokes. Insert snaps this
 * item's endpoints onto a neighbour and sets the Parent/Anchor and Previous/Next links, flipping
 * items when their directions disagree. Flip, Reset2, Refresh and UpdateLayout all lead to the
 * same choice: build stroke meshes when the hatch has a non-empty dash pattern or Scale exceeds 1,
 * otherwise release them. Annotations holds the mesh handles and Polylines the matching outlines,
 * filled in step so equal indices correspond.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class DrawingItem
    {
        /// <summary>
        /// Insert
        /// </summary>
        /// <param name="item">DrawingItem</param>
        /// <param name="tolerance">double</param>
        public virtual void Insert(DrawingItem item, double tolerance)
        {
            // Only closed items take part in linking; an open item ignores every call.
            if (!IsClosed) return;
            if (item == this)
            {
                // Passing this item is treated like passing null, so an item never links to
                // itself.
                item = null;
            }
            DrawingItem other = item;
            if (other == null)
            {
                // Passing null (or this item) detaches the neighbours instead of linking.
                if (Parent != null && Previous.Points.EndPoint() != Points.StartPoint())
                {
                    Previous.Next = null;
                    Previous = null;
                }
                // The Next link is dropped only when the endpoints differ exactly, not within the
                // tolerance.
                if (Next != null && Next.Points.StartPoint() != Points.EndPoint())
                {
                    Next.Previous = null;
                    Next = null;
                }
                return;
            }
            // An item already linked on both sides accepts no new neighbour.
            if (Previous != null && Next != null)
            {
                return;
            }
            if (!other.IsClosed)
            {
                return;
            }
            // Start meets start: this item is flipped so its end faces the other's start, and its
            // last point is snapped there. With tolerance 0.5, starts at (0,0) and (0.3,0) are 0.3
            // apart, so this branch runs and the last point moves to (0.3,0).
            if (other.Parent == null && VectorMath.Distance(Points.StartPoint(), other.Points.StartPoint()) <= tolerance)
            {
                Flip();
                if (Points.EndPoint() != other.Points.StartPoint())
                {
                    MovePoint(Points.Count - 1, other.Points.StartPoint());
                }
                other.Parent = this;
                Anchor = other;
                // Each item up the Parent chain is flipped too, so the chain keeps one direction;
                // stopping on reaching this item ends the walk if the chain loops back.
                DrawingItem current = Parent;
                while (current != null && current != this)
                {
                    current.Flip();
                    current = current.Parent;
                }
            }
            else if (other.Anchor == null && VectorMath.Distance(Points.EndPoint(), other.Points.EndPoint()) <= tolerance)
            {
                // End meets end: the mirror case, where this item is flipped and its first point
                // snapped onto the other's end.
                Flip();
                if (Points.StartPoint() != other.Points.EndPoint())
                {
                    MovePoint(0, other.Points.EndPoint());
                }
                other.Anchor = this;
                Parent = other;
                DrawingItem current = Anchor;
                while (current != null && current != this)
                {
                    current.Flip();
                    current = current.Anchor;
                }
            }
            // This check is separate from the branches above and can also run after one of them,
            // chaining this item after the other when that one has no Next yet.
            if (other.Next == null && VectorMath.Distance(Points.StartPoint(), other.Points.EndPoint()) <= tolerance)
            {
                if (Points.StartPoint() != other.Points.EndPoint())
                {
                    MovePoint(0, other.Points.EndPoint());
                }
                other.Next = this;
                Parent = other;
            }
            // Once the other item has a Parent, including one set just above, the end-to-start
            // link is not tried.
            if (other.Parent != null)
            {
                return;
            }
            if (VectorMath.Distance(Points.EndPoint(), other.Points.StartPoint()) <= tolerance)
            {
                if (Points.EndPoint() != other.Points.StartPoint())
                {
                    MovePoint(Points.Count - 1, other.Points.StartPoint());
                }
                other.Parent = this;
                Anchor = other;
            }
        }
        /// <summary>
        /// GetInputs
        /// </summary>
        /// <returns>List &lt; FaceGroup &gt;</returns>
        public virtual List<FaceGroup> GetInputs()
        {
            // The base item has no inputs, outputs or links; each call returns a new empty list.
            return new List<FaceGroup>();
        }
        /// <summary>
        /// GetOutputs
        /// </summary>
        /// <returns>List &lt; FaceGroup &gt;</returns>
        public virtual List<FaceGroup> GetOutputs()
        {
            return new List<FaceGroup>();
        }
        /// <summary>
        /// GetLinks
        /// </summary>
        /// <returns>List &lt; FaceGroup &gt;</returns>
        public virtual List<FaceGroup> GetLinks()
        {
            return new List<FaceGroup>();
        }
        /// <summary>
        /// Refresh
        /// </summary>
        protected virtual void Refresh()
        {
            // Strokes are built when a hatch has a non-empty dash pattern or Scale is above 1; for
            // example Scale 1 with no hatch releases the meshes instead.
            if (Hatch != null && Hatch.DashPattern().Length > 0)
            {
                BuildStrokes();
                return;
            }
            if (Scale > 1)
            {
                BuildStrokes();
                return;
            }
            ClearFaces();
        }
        /// <summary>
        /// UpdateLayout
        /// </summary>
        protected virtual void UpdateLayout()
        {
            // Same choice as Refresh, but nothing happens at all while the item has no matrix.
            if (!HasMatrix) return;
            if (Hatch != null && Hatch.DashPattern().Length > 0)
            {
                BuildStrokes();
                return;
            }
            if (Scale > 1)
            {
                BuildStrokes();
                return;
            }
            ClearFaces();
        }
        /// <summary>
        /// CanUpdate
        /// </summary>
        /// <returns>bool</returns>
        protected virtual bool CanUpdate()
        {
            return false;
        }
        /// <summary>
        /// Reset2
        /// </summary>
        public virtual void Reset2()
        {
            // Bounds are recomputed before the layout is rebuilt, and the change event is raised
            // last so listeners see the finished state.
            IsDirty = true;
            Handles.Clear();
            CachedBounds = Rect.Empty;
            this.ComputeBounds();
            this.UpdateLayout();
            this.OnChanged(EventArgs.Empty);
        }
        /// <summary>
        /// Flip
        /// </summary>
        public virtual void Flip()
        {
            DrawingItem previous;

            // Swaps the Previous and Next links, then clears handles and rebuilds the layout for
            // the new direction.
            previous = Previous;
            Previous = Next;
            Next = previous;
            Handles.Clear();
            IsDirty = true;
            this.UpdateLayout();
            this.OnChildrenChanged();
        }
        /// <summary>
        /// ComputeBounds
        /// </summary>
        protected virtual void ComputeBounds()
        {
            // Only X and Y are used; Z does not affect the 2D bounds. Points (1,5) and (4,2) give
            // a rectangle at (1,2) with width 3 and height 3.
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            foreach (Point3D point in Points)
            {
                if (point.X < minX) minX = point.X;
                if (point.X > maxX) maxX = point.X;
                if (point.Y < minY) minY = point.Y;
                if (point.Y > maxY) maxY = point.Y;
            }
            try
            {
                Bounds = new Rect(
                    minX,
                    minY,
                    Math.Abs(maxX - minX),
                    Math.Abs(maxY - minY));
                // A zero-width or zero-height result, such as a horizontal line, is grown by the
                // display's pick tolerance on every side so it still has area.
                if (!Bounds.IsEmpty && (Bounds.Width == 0 || Bounds.Height == 0))
                {
                    Bounds.Inflate(Context.Context.Display().PickTolerance(), Context.Context.Display().PickTolerance());
                }
            }
            catch
            {
                Bounds = new Rect(minX, minY, Math.Abs(maxX - minX), Math.Abs(maxY - minY));
            }
            // The cached bounds are cleared so they are derived again from the new Bounds.
            CachedBounds = Rect.Empty;
            this.ComputeBounds3();
        }
        /// <summary>
        /// ComputeBoundsFor
        /// </summary>
        /// <param name="points">PointList</param>
        protected virtual void ComputeBoundsFor(PointList points)
        {
            // Fewer than two points give empty bounds, though the 3D bounds are still updated.
            if (points.Count <= 1)
            {
                Bounds = Rect.Empty;
                this.ComputeBounds3();
                return;
            }
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            foreach (Point3D point in points)
            {
                if (point.X < minX) minX = point.X;
                if (point.X > maxX) maxX = point.X;
                if (point.Y < minY) minY = point.Y;
                if (point.Y > maxY) maxY = point.Y;
            }
            Bounds = new Rect(
                minX,
                minY,
                Math.Abs(maxX - minX),
                Math.Abs(maxY - minY));
            // With at least two points the rectangle is not empty, so only the flat case is
            // checked.
            if (Bounds.Width == 0 || Bounds.Height == 0)
            {
                Bounds.Inflate(Context.Context.Display().PickTolerance(), Context.Context.Display().PickTolerance());
            }
            this.ComputeBounds3();
        }
        /// <summary>
        /// RefreshView
        /// </summary>
        public void RefreshView()
        {
            // Forwards to OnChildrenChanged, which does nothing in the base class.
            this.OnChildrenChanged();
        }
        /// <summary>
        /// OnChildrenChanged
        /// </summary>
        protected virtual void OnChildrenChanged()
        {
        }
        /// <summary>
        /// GetBounds3D
        /// </summary>
        protected virtual Rect3D GetBounds3D()
        {
            return Rect3D.Empty;
        }
        /// <summary>
        /// BuildStrokes
        /// </summary>
        private void BuildStrokes()
        {
            // Meshes from the last build are removed from the context before the list is cleared,
            // so their handles are not lost while still allocated.
            if (Annotations == null)
            {
                Annotations = new List<ResourceHandle>();
            }
            else
            {
                foreach (ResourceHandle handle in Annotations)
                {
                    Context.RemoveMesh(handle);
                }
                Annotations.Clear();
            }
            if (Polylines == null)
            {
                Polylines = new List<List<Point3D>>();
            }
            else
            {
                Polylines.Clear();
            }
            foreach (PointList stroke in this.GetStrokes())
            {
                // Each stroke gets its own builder, offset by the pick tolerance and treated as
                // closed.
                OffsetPathBuilder builder = new OffsetPathBuilder();
                builder.SetOffset(Context.Context.Display().PickTolerance());
                builder.SetClosed(true);
                List<Contour> contours = null;
                // Without a hatch the paths use no dash pattern; with one, the third argument is
                // true only for a non-solid hatch.
                if (Hatch == null)
                {
                    contours = builder.BuildPaths(stroke, new double[] { }, true);
                }
                else
                {
                    contours = builder.BuildPaths(stroke, Hatch.DashPattern(), !Hatch.IsSolid());
                }
                foreach (Contour contour in contours)
                {
                    List<Point3D> outline = builder.BuildOutline(contour, Scale);
                    ColoredVertex[] vertices = this.CreateControlPoints(outline);
                    // Outlines yielding fewer than two vertices are skipped, adding neither a mesh
                    // nor an outline, which keeps Annotations and Polylines the same length.
                    if (vertices.Length > 1)
                    {
                        ResourceHandle mesh = Context.CreatePointMesh(vertices.Length, Context.Context.LineFormat(), false);
                        Context.SetVertexData<ColoredVertex>(mesh, vertices);
                        Annotations.Add(mesh);
                        Polylines.Add(outline);
                    }
                }
            }
        }
        /// <summary>
        /// ClearFaces
        /// </summary>
        private void ClearFaces()
        {
            // Annotations is set to null after release, so the next BuildStrokes starts a new
            // list; Polylines is left as it was.
            if (Annotations == null)
                return;
            foreach (ResourceHandle handle in Annotations)
            {
                Context.RemoveMesh(handle);
            }
            Annotations.Clear();
            Annotations = null;
        }
    }
}
