/*
 * Links path nodes end to end and rebuilds their drawable geometry and bounds. ConnectTo compares
 * this node's endpoints with another node's within a tolerance, snaps the nearer endpoint onto the
 * other's, records the link in both directions, and uses SwapNeighbors to flip link direction
 * along a chain when the ends meet head to head or tail to tail. SwapNeighbors and Invalidate both
 * end in UpdateLayout, which either rebuilds the stroke meshes through RebuildElements or clears
 * the segments. ComputeBounds2 and ComputeBoundsFor keep Bounds as a 2D box over the X and Y of
 * the points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Geometry;
using PririTra.Script;

namespace Geometry {
    public partial class PathNode : IDisposable, ICloneable, BaseRecordSource
    {
        /// <summary>
        /// Passing this node itself as other detaches it: the parent and Next links are dropped
        /// wherever the shared endpoints no longer agree. Otherwise a link is made when endpoints
        /// lie within tolerance, and exactly equal to tolerance counts as a match. For example,
        /// ends 0.3 apart with tolerance 0.5 are joined and snapped together. Nodes that cannot be
        /// hit-tested are never linked or unlinked.
        /// </summary>
        public virtual void ConnectTo(PathNode other, double tolerance) {
            if (!CanHitTest)
                return;
            PathNode node;
            if (other == this)
                node = null;
            else
                node = other;
            if (node == null) {
                if (GetParent() != null)
                    if (ItemEditorWindow.PointsDiffer(parent.Points.Last(), Points.First(), 212, 160)) {
                        parent.Next = null;
                        parent = null;
                    }
                if (Next != null)
                    if (Next.Points.First() != Points.Last()) {
                        Next.parent = null;
                        Next = null;
                    }
                return;
            }
            // A node that already has both a parent and a Next is fully linked and accepts no new
            // connection.
            if (parent != null && Next != null)
                return;
            if (!node.CanHitTest)
                return;
            // First point meets first point, so the two ends face each other. This node's links
            // are flipped, its last point is snapped, and the rest of its parent chain is flipped
            // too.
            if (node.GetParent() == null && Point3DExtensions.Distance3D(Points.First(), node.GetPointSet().First()) <= tolerance) {
                SwapNeighbors();
                if (ItemEditorWindow.PointsDiffer(Points.Last(), node.GetPointSet().First(), 900, 1008))
                    MovePoint(Points.Count - 1, node.GetPointSet().First());
                node.SetParent(this);
                SetPendingParent(node);
                // The walk stops at null or on returning to this node, so a closed loop of nodes
                // cannot make it run forever.
                for (PathNode current = GetParent(); current != null && current != this; current = current.GetParent())
                    current.SwapNeighbors();
            } else if (node.GetPendingParent() == null && Point3DExtensions.Distance3D(Points.Last(), node.GetPointSet().Last()) <= tolerance) {
                SwapNeighbors();
                if (ItemEditorWindow.PointsDiffer(Points.First(), node.GetPointSet().Last(), 955, 975))
                    MovePoint(0, node.GetPointSet().Last());
                node.SetPendingParent(this);
                SetParent(node);
                for (PathNode current = GetPendingParent(); current != null && current != this; current = current.GetPendingParent())
                    current.SwapNeighbors();
            }
            // Plain head-to-tail case: this node's first point follows node's last point, so node
            // becomes the parent and this node becomes its Next.
            if (node.Next == null)
                if (Point3DExtensions.Distance3D(Points.First(), node.Points.Last()) <= tolerance) {
                    if (ItemEditorWindow.PointsDiffer(Points.First(), node.GetPointSet().Last(), 69, 49))
                        MovePoint(0, node.GetPointSet().Last());
                    node.Next = this;
                    SetParent(node);
                }
            // If node already has a parent by now, it cannot also take this node as its
            // predecessor, so the tail-to-head check below is skipped.
            if (node.GetParent() != null)
                return;
            if (Point3DExtensions.Distance3D(Points.Last(), node.Points.First()) <= tolerance) {
                if (ItemEditorWindow.PointsDiffer(Points.Last(), node.GetPointSet().First(), 188, 200))
                    MovePoint(Points.Count - 1, node.GetPointSet().First());
                node.SetParent(this);
                SetPendingParent(node);
            }
        }

        /// <summary>
        /// Each call returns a new empty list, so a caller that changes the list does not change
        /// the node. Subclasses override it to supply real inputs.
        /// </summary>
        public virtual List<Layer2> GetInputs() {
            return new List<Layer2>();
        }

        public virtual List<Layer2> GetOutputs() {
            return new List<Layer2>();
        }

        public virtual List<Layer2> GetAnchors() {
            return new List<Layer2>();
        }

        /// <summary>
        /// Segments are rebuilt when an Outline with at least one value exists or when Scale2
        /// exceeds 1. With no Outline and a Scale2 of 1, the segments are cleared instead, while a
        /// Scale2 of 2 forces a rebuild.
        /// </summary>
        protected virtual void RefreshGeometry() {
            if (Outline != null)
                if (Outline.Values().Length > 0) {
                    RebuildElements();
                    return;
                }
            if (Scale2 > 1) {
                RebuildElements();
                return;
            }
            ClearSegments();
        }

        /// <summary>
        /// Same decision as RefreshGeometry, but it does nothing until the node is Initialized.
        /// </summary>
        protected virtual void UpdateLayout() {
            if (!Initialized)
                return;
            if (Outline != null)
                if (Outline.Values().Length > 0) {
                    RebuildElements();
                    return;
                }
            if (Scale2 > 1) {
                RebuildElements();
                return;
            }
            ClearSegments();
        }

        protected virtual bool HasChildren() {
            return false;
        }

        /// <summary>
        /// The steps run in order so that bounds are recomputed before layout, and layout is
        /// finished before OnChanged lets listeners read the new state.
        /// </summary>
        public virtual void Invalidate() {
            IsDirty = true;
            Children.Clear();
            ClipBounds = Layer3.ComputeBounds(570, 522);
            ComputeBounds2();
            UpdateLayout();
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Reverses link direction by exchanging parent and Next, then drops the cached children
        /// and lays the node out again.
        /// </summary>
        public virtual void SwapNeighbors() {
            PathNode previous = parent;
            parent = Next;
            Next = previous;
            Children.Clear();
            IsDirty = true;
            UpdateLayout();
            OnReset();
        }

        /// <summary>
        /// Only X and Y take part in the bounds, so Z is ignored.
        /// </summary>
        protected virtual void ComputeBounds2() {
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (Point3D point in Points) {
                if (point.X < minX)
                    minX = point.X;
                if (point.X > maxX)
                    maxX = point.X;
                if (point.Y < minY)
                    minY = point.Y;
                if (point.Y > maxY)
                    maxY = point.Y;
            }
            // WPF's Rect constructor throws on a negative width or height. The catch then builds
            // the box from the absolute extents instead.
            try {
                Bounds = new Rect(minX, minY, ArcSegment.ApplyTrig(maxX - minX, 852, 768), ArcSegment.ApplyTrig(maxY - minY, 701, 745));
                // A perfectly horizontal or vertical path has zero height or width. It is widened
                // by one camera pixel on each side so that it still has area: points (0,0) and
                // (5,0) with pixel size p give a width of 5+2p and a height of 2p.
                if (!Bounds.IsEmpty)
                    if (Bounds.Width == 0 || Bounds.Height == 0)
                        Bounds.Inflate(Style.Device2().CurrentCamera().GetPixelSize(), Style.Device2().CurrentCamera().GetPixelSize());
            } catch {
                Bounds = new Rect(minX, minY, Math.Abs(maxX - minX), Math.Abs(maxY - minY));
            }
            ClipBounds = Rect.Empty;
            UpdateBounds();
        }

        /// <summary>
        /// Fewer than two points give Rect.Empty, which also avoids calling Inflate on an empty
        /// Rect, since WPF throws for that.
        /// </summary>
        protected virtual void ComputeBoundsFor(Polyline3D points) {
            if (points.Count > 1) {
                double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
                foreach (Point3D point in points) {
                    if (point.X < minX)
                        minX = point.X;
                    if (point.X > maxX)
                        maxX = point.X;
                    if (point.Y < minY)
                        minY = point.Y;
                    if (point.Y > maxY)
                        maxY = point.Y;
                }
                Bounds = new Rect(minX, minY, ArcSegment.ApplyTrig(maxX - minX, 41, 125), ArcSegment.ApplyTrig(maxY - minY, 797, 841));
                if (Bounds.Width == 0 || Bounds.Height == 0)
                    Bounds.Inflate(Style.Device2().CurrentCamera().GetPixelSize(), Style.Device2().CurrentCamera().GetPixelSize());
            } else
                Bounds = Rect.Empty;
            UpdateBounds();
        }

        /// <summary>
        /// Public entry point to the protected OnReset hook, which is empty here and is meant to be
        /// overridden.
        /// </summary>
        public void Reset2() {
            OnReset();
        }

        protected virtual void OnReset() {
        }

        protected virtual Rect3D GetBounds3D2() {
            return Circle.GetEmptyBounds(111, 87);
        }

        /// <summary>
        /// Recolours the uploaded slices with ActiveColor. Before the first rebuild Annotations is
        /// null and nothing is drawn.
        /// </summary>
        protected virtual void DrawElements() {
            if (Annotations != null) {
                foreach (BufferSlice slice in Annotations) {
                    Style.SetVertexColor(slice, ActiveColor);
                }
            }
        }

        /// <summary>
        /// Annotations and Contours are filled in step, so index i in both lists refers to the same
        /// dash.
        /// </summary>
        private void RebuildElements() {
            if (Annotations == null)
                Annotations = new List<BufferSlice>();
            else {
                // Each old mesh slice is handed back to Style before the list is cleared, so the
                // rebuild does not keep stale allocations.
                foreach (BufferSlice slice in Annotations)
                    Style.ReleaseMesh(slice);
                Annotations.Clear();
            }
            if (Contours == null)
                Contours = new List<List<Point3D>>();
            else
                Contours.Clear();
            foreach (Polyline3D segment in this.GetSegments()) {
                StrokeGeometry stroke = new StrokeGeometry();
                stroke.SetScale(Style.Device2().CurrentCamera().GetPixelSize());
                stroke.SetFlipped(true);
                List<Polygon2> dashes = null;
                // Without an Outline, an empty dash pattern is passed in. With one, its values are
                // used and the flag comes from whether it is locked.
                if (Outline == null)
                    dashes = stroke.ApplyDashPattern(segment, new double[0], true);
                else
                    dashes = stroke.ApplyDashPattern(segment, Outline.Values(), !Outline.IsLocked());
                foreach (Polygon2 dash in dashes) {
                    List<Point3D> outline = stroke.CreateStrokeOutline(dash, Scale2);
                    ColoredVertex[] vertices = this.CreateControlPoints(outline);
                    // Dashes that produce fewer than two vertices are dropped from both lists.
                    if (vertices.Length > 1) {
                        BufferSlice slice = Style.AllocateMesh(vertices.Length, Style.Device2().BufferUsageCode(), false);
                        Style.UploadData<ColoredVertex>(slice, vertices);
                        Annotations.Add(slice);
                        Contours.Add(outline);
                    }
                }
            }
        }
    }
}
