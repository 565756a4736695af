/*
 * Joins two open shapes end to end when their endpoints lie within a tolerance, and rebuilds GPU
 * vertex segments for a shape's outline. Connect records a link through the anchor and linkedEnd
 * fields and the Parent and Sibling calls, may snap an end point with ApplyPointOffset, and flips
 * link direction along a chain with SwapNeighbours. Invalidate and SwapNeighbours clear
 * annotations, mark the shape initialized and call RefreshIfNeeded, which builds meshes when Style
 * has dash values or ScaleX is above 1 and releases them otherwise. BuildMeshes dashes each
 * segment from GetSegments, offsets it by ScaleX and uploads the vertices to Context.
 */
using System;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Collections.Generic;
using System.Windows.Media;
using Geometry;
using System.Windows;
using System.Drawing.Design;

namespace Geometry
{
    public partial class Shape2 : IDisposable, ICloneable, ItemNode
    {

        /// <summary>
        /// Nothing happens unless this shape has HoveredFlag set. A null target or this shape
        /// itself takes the detach path; otherwise the target must also be hovered, and a shape
        /// already holding both anchor and linkedEnd accepts no new link.
        /// </summary>
        public virtual void Connect(Shape2 other, double tolerance)
        {
            if (!HoveredFlag)
            {
                return;
            }
            Shape2 target = other;
            // Passing this shape as its own target is treated like passing null, so it detaches
            // existing links instead of linking the shape to itself.
            if (this == other)
            {
                target = null;
            }

            if (target == null)
            {
                // The anchor link is cleared on both sides when this shape has a Parent and the
                // ArePointsEqual check on the anchor's last point and this shape's first point
                // passes.
                if (this.Parent() != null)
                {
                    if (ScriptEditorControl.ArePointsEqual(anchor.Points.LastPoint(), Points.FirstPoint(), 779, 870))
                    {
                        anchor.linkedEnd = null;
                        anchor = null;
                    }
                }

                if (linkedEnd == null)
                {
                    return;
                }
                // The end link survives only while linkedEnd's first point still equals this
                // shape's last point exactly; otherwise both back-references are cleared, so
                // neither shape keeps a one-sided link.
                if (linkedEnd.Points.FirstPoint() == Points.LastPoint())
                {
                    return;
                }

                linkedEnd.anchor = null;
                linkedEnd = null;
                return;
            }

            if (anchor != null && linkedEnd != null)
            {
                return;
            }

            if (!target.HoveredFlag)
            {
                return;
            }

            // Start-to-start case: target has no Parent and the two first points are within
            // tolerance. SwapNeighbours first reverses this shape's own links, so it can then
            // point forward to target as its Sibling. If PointMath.Distance returns 0.5 and
            // tolerance is 0.5, the <= test passes.
            if (target.Parent() == null && PointMath.Distance(Points.FirstPoint(), target.Points2().FirstPoint()) <= tolerance)
            {
                this.SwapNeighbours();

                // When the check passes, this shape's last point is moved onto target's first
                // point.
                if (ScriptEditorControl.ArePointsEqual(Points.LastPoint(), target.Points2().FirstPoint(), 166, 203))
                {
                    this.ApplyPointOffset(Points.Count - 1, target.Points2().FirstPoint());
                }

                target.Parent(this);
                this.Sibling(target);

                // Walks the Parent chain reversing each shape's links as well, so the whole chain
                // keeps one direction; the loop stops at null or on returning to this shape, which
                // keeps a closed chain from looping forever.
                var current = this.Parent();
                while (current != null && current != this)
                {
                    current.SwapNeighbours();
                    current = current.Parent();
                }
            }
            else if (target.Sibling() == null && PointMath.Distance(Points.LastPoint(), target.Points2().LastPoint()) <= tolerance)
            {
                // End-to-end case, tried only when the start-to-start case did not apply: target
                // has no Sibling and the two last points are within tolerance. This shape is
                // reversed and then hangs after target.
                this.SwapNeighbours();

                if (ScriptEditorControl.ArePointsEqual(Points.FirstPoint(), target.Points2().LastPoint(), 656, 765))
                {
                    this.ApplyPointOffset(0, target.Points2().LastPoint());
                }

                target.Sibling(this);
                this.Parent(target);

                // Same reversal as above, but following the Sibling chain.
                var current = Sibling();
                while (current != null && current != this)
                {
                    current.SwapNeighbours();
                    current = current.Sibling();
                }
            }

            // Runs after either case above: if target's linkedEnd is free and this shape's first
            // point is within tolerance of target's last point, this shape becomes target's
            // continuation.
            if (target.linkedEnd == null && PointMath.Distance(Points.FirstPoint(), target.Points.LastPoint()) <= tolerance)
            {
                if (ScriptEditorControl.ArePointsEqual(Points.FirstPoint(), target.Points2().LastPoint(), 52, 89))
                {
                    this.ApplyPointOffset(0, target.Points2().LastPoint());
                }

                target.linkedEnd = this;
                this.Parent(target);
            }

            // The final end-to-start check runs only while target still has no Parent; a Parent
            // set by an earlier branch ends the method here.
            if (target.Parent() != null)
            {
                return;
            }

            if (!(PointMath.Distance(Points.LastPoint(), target.Points.FirstPoint()) <= tolerance))
            {
                return;
            }

            if (ScriptEditorControl.ArePointsEqual(Points.LastPoint(), target.Points2().FirstPoint(), 463, 418))
            {
                this.ApplyPointOffset(Points.Count - 1, target.Points2().FirstPoint());
            }

            target.Parent(this);
            this.Sibling(target);
        }


        /// <summary>
        /// Base versions return a new empty list on every call; derived shapes can override them.
        /// </summary>
        public virtual List<RenderBatch> GetEdges()
        {
            return new List<RenderBatch>();
        }
        public virtual List<RenderBatch> GetHoles()
        {
            return new List<RenderBatch>();
        }
        public virtual List<RenderBatch> GetSeams()
        {
            return new List<RenderBatch>();
        }
        /// <summary>
        /// A non-null Style with at least one value, or ScaleX above 1, builds meshes; otherwise
        /// segments are released. With Style null and ScaleX 1, ReleaseMeshes runs.
        /// </summary>
        protected virtual void RefreshGeometry()
        {
            if (Style != null && Style.Values().Length > 0)
            {
                this.BuildMeshes();
                return;
            }

            if (ScaleX > 1)
            {
                this.BuildMeshes();
                return;
            }


            this.ReleaseMeshes();
            return;
        }

        protected virtual void RefreshIfNeeded()
        {
            // A disabled shape keeps whatever meshes it has; nothing is built or released.
            if (!Enabled)
            {
                return;
            }


            if (Style != null && Style.Values().Length > 0)
            {
                this.BuildMeshes();
                return;
            }

            if (ScaleX > 1)
            {
                this.BuildMeshes();
                return;
            }


            this.ReleaseMeshes();
        }

        protected virtual void OnReset()
        {

        }

        /// <summary>
        /// Bounds are computed before RefreshIfNeeded, and listeners are notified only after both
        /// have run.
        /// </summary>
        public virtual void Invalidate()
        {

            IsInitialized = true;
            Annotations.Clear();
            ClipRect = PointCloudReader.CreateEmptyRect(399, 466);

            this.ComputeBounds();
            this.RefreshIfNeeded();
            this.OnChanged(EventArgs.Empty);
        }

        public virtual void SwapNeighbours()
        {


            // Only this shape's two fields are exchanged; neighbours keep their own fields, which
            // is why Connect walks the chain and swaps each one.
            Shape2 previous = anchor;
            anchor = linkedEnd;
            linkedEnd = previous;
            

            Annotations.Clear();

            IsInitialized = true;
            
            this.RefreshIfNeeded();
            this.OnChanged();
            
        }



        protected virtual void ComputeBounds()
        {

            // Extremes start at opposite limits so the first point sets all four; with no points
            // the loop is skipped and they stay at these limits.
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;

            foreach (var current in Points)
            {
                Point3D point = current;
                if (CoordinateReader.ReadX(ref point, 404, 499) < minX)
                {
                    minX = CoordinateReader.ReadX(ref point, 352, 263);
                }
                if (CoordinateReader.ReadX(ref point, 639, 536) > maxX)
                {
                    maxX = CoordinateReader.ReadX(ref point, 793, 894);
                }
                if (MainWindow.ReadPointY(ref point, 749, 707) < minY)
                {
                    minY = MainWindow.ReadPointY(ref point, 388, 426);
                }
                if (MainWindow.ReadPointY(ref point, 762, 724) > maxY)
                {
                    maxY = MainWindow.ReadPointY(ref point, 507, 469);
                }
            }
            // If any call in this block throws, the catch rebuilds Bounds with Math.Abs and skips
            // the inflation.
            try
            {
                Bounds = new Rect(minX, minY, MeshBuilder.AbsoluteValue(maxX - minX, 267, 273), MeshBuilder.AbsoluteValue(maxY - minY, 177, 171));
                if (!ErrorReporter.IsRectEmpty(ref Bounds, 581, 579))
                {
                    // A non-empty Bounds with a zero dimension, as from points on one line, is
                    // inflated by the device tolerance so it has an area; Inflate changes the
                    // Bounds field in place.
                    if (ViewItem.ReadRectEdge(ref Bounds, 956, 964) == 0 || SplashWindow.GetRectHeight(ref Bounds, 1018, 991) == 0)
                    {
                        Bounds.Inflate(Context.Device().Settings().Tolerance(), Context.Device().Settings().Tolerance());
                    }
                }
            }
            catch
            {
                Bounds = new Rect(minX, minY, Math.Abs(maxX - minX), Math.Abs(maxY - minY));
            }
            ClipRect = Rect.Empty;

            this.UpdateBounds();
        }

        /// <summary>
        /// Zero or one point yields Rect.Empty, and UpdateBounds is still called so dependents see
        /// the change.
        /// </summary>
        protected virtual void MeasurePoints(PointList points)
        {
            if (points.Count <= 1)
            {
                Bounds = Rect.Empty;
                this.UpdateBounds();

                return;
            }
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;

            foreach (var current in points)
            {
                Point3D point = current;
                if (CoordinateReader.ReadX(ref point, 170, 205) < minX)
                {
                    minX = CoordinateReader.ReadX(ref point, 535, 624);
                }
                if (CoordinateReader.ReadX(ref point, 424, 463) > maxX)
                {
                    maxX = CoordinateReader.ReadX(ref point, 190, 217);
                }
                if (MainWindow.ReadPointY(ref point, 919, 953) < minY)
                {
                    minY = MainWindow.ReadPointY(ref point, 920, 950);
                }
                if (MainWindow.ReadPointY(ref point, 468, 506) > maxY)
                {
                    maxY = MainWindow.ReadPointY(ref point, 775, 809);
                }

            }

            Bounds = new Rect(minX, minY, MeshBuilder.AbsoluteValue(maxX - minX, 859, 833), MeshBuilder.AbsoluteValue(maxY - minY, 337, 331));
            // Example: a Bounds 4 wide and 0 high with tolerance 0.1 becomes 4.2 by 0.2, shifted
            // 0.1 left and up. Unlike ComputeBounds, there is no try/catch and ClipRect is left as
            // it was.
            if (Bounds.Width == 0 || Bounds.Height == 0)
            {
                Bounds.Inflate(Context.Device().Settings().Tolerance(), Context.Device().Settings().Tolerance());
            }

            this.UpdateBounds();

        }
        /// <summary>
        /// Raises OnChanged only; bounds and meshes are not rebuilt.
        /// </summary>
        public void Redraw()
        {
            this.OnChanged();
        }
        protected virtual void OnChanged()
        {

        }

        protected virtual Rect3D GetBounds3D()
        {
            return PageSelectionWindow.GetEmptyBounds(1013, 925);
        }

        /// <summary>
        /// Earlier slots are handed back to Context before the list is cleared, so none are dropped
        /// from the list without being released.
        /// </summary>
        private void BuildMeshes()
        {

            if (Segments == null)
            {
                Segments = new List<BufferSlot>();
            }
            else
            {

                foreach (var slot in Segments)
                {
                    Context.ReleaseSegment(slot);
                }
                Segments.Clear();
            }
            if (Polylines == null)
            {
                Polylines = new List<List<Point3D>>();
            }
            else
            {
                Polylines.Clear();
            }

            foreach (var segment in this.GetSegments())
            {
                // A new generator is made for each segment, with its distance set to the device
                // tolerance and closed set to true.
                OffsetGenerator generator = new OffsetGenerator();
                generator.SetDistance(Context.Device().Settings().Tolerance());
                generator.SetClosed(true);
                List<SegmentPath> paths = null;
                // Without a Style, Dash gets an empty pattern and true; with one, it gets the
                // Style's values and the negation of IsLocked.
                if (this.Style == null)
                {
                    paths = generator.Dash(segment, new double[0], true);
                }
                else
                {
                    paths = generator.Dash(segment, this.Style.Values(), !this.Style.IsLocked());
                }
                foreach (var path in paths)
                {
                    var outline = generator.BuildOffset(path, ScaleX);
                    var vertices = this.CreateNodes(outline);
                    // Outlines that give fewer than two vertices are skipped together, so entry i
                    // of Segments and entry i of Polylines always come from the same outline.
                    if (vertices.Length <= 1)
                    {
                        continue;
                    }
                    var slot = Context.CreateVertexSegment(vertices.Length, Context.Device().VertexFormat(), false);
                    Context.UploadData<ColoredVertex>(slot, vertices);
                    Segments.Add(slot);
                    Polylines.Add(outline);
                }

            }

        }

        /// <summary>
        /// Segments is set to null after release, so a later BuildMeshes allocates a new list.
        /// </summary>
        private void ReleaseMeshes()
        {
            if (Segments != null)
            {
                foreach (var slot in Segments)
                {
                    Context.ReleaseSegment(slot);
                }
                Segments.Clear();
                Segments = null;
            }

        }

    }

}
