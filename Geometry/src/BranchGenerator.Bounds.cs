/*
 * Keeps a branch shape's bounding box, panel models and drawn contours in step with its segments
 * and with the document's active tool. ComputeBounds unions the segment bounds and, unless locked,
 * copies the result into the origin and size properties; RefreshPanels then pushes those values
 * into every panel through ArrangePanels and invalidates the view. UpdateState takes the active
 * tool as Source, and the tool's safe height then sets the anchor offset in ArrangePanels.
 * RenderSegments and UpdateColors reapply colors to panels and contours, while
 * ComputeMinimumDistance and FlattenCurve are geometric helpers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class BranchGenerator : ShapeElement
    {
        /// <summary>
        /// Returns without touching bounds or panels when there are no segments. With updateOrigin
        /// false or IsLocked set, only the bounds change, but the panels are still rearranged from
        /// the existing origin and sizes.
        /// </summary>
        private void ComputeBounds(bool updateOrigin)
        {
            int index = 0;
            if (this.segments == null || this.segments.Count <= 0)
                return;

            // Seeds the running box with the first segment so the loop's unions only widen it to
            // take in the rest.
            this.bounds = this.segments[0].GetBounds();
            for (index = 1; index < this.segments.Count; ++index)
                this.bounds.Union(this.segments[index].GetBounds());

            // A locked shape keeps its origin and size even though the bounds were recomputed.
            if (updateOrigin && !this.IsLocked)
            {
                this.origin = new Point3D(this.bounds.X, this.bounds.Y, this.bounds.Z);
                this.BoundsWidth = this.bounds.SizeX;
                this.BoundsHeight = this.bounds.SizeY;
                this.BoundsDepth = this.bounds.SizeZ;
                this.OriginZ = this.bounds.Z;
            }
            this.RefreshPanels();
        }

        /// <summary>
        /// Copies the one shared origin and size into every panel, so all panels cover the same
        /// box. It also records BoundsDepth in StoredDepth; with null segments none of this
        /// happens.
        /// </summary>
        private void ArrangePanels()
        {
            if (this.segments == null)
                return;

            this.IsArranged = true;
            this.StoredDepth = this.BoundsDepth;
            if (this.Source != null)
            {
                // For example, a safe height of 10 gives OffsetX -5 for Left, 5 for Right and 0
                // for Center. With no Source, or any other anchor value, OffsetX keeps its
                // previous value.
                switch (this.Anchor)
                {
                    case AnchorMode.Center:
                        this.OffsetX = 0.0;
                        break;
                    case AnchorMode.Left:
                        this.OffsetX = -this.Source.GetSafeHeight() / 2.0;
                        break;
                    case AnchorMode.Right:
                        this.OffsetX = this.Source.GetSafeHeight() / 2.0;
                        break;
                }
            }

            foreach (SceneModel panel in this.Panels)
            {
                panel.OriginX = this.origin.X;
                panel.OriginY = this.origin.Y;
                panel.OriginZ = this.origin.Z;
                panel.Width = this.BoundsWidth;
                panel.Height = this.BoundsHeight;
                panel.Depth = this.BoundsDepth;
            }
        }

        /// <summary>
        /// Does nothing while the active tool is unchanged, so the offset flag and visibility are
        /// only re-evaluated when the tool switches.
        /// </summary>
        public override void UpdateState()
        {
            if (this.Document == null)
                return;

            ToolOperation tool = this.Document.GetActiveTool();
            if (this.Source == tool)
                return;

            this.Source = (MillTool)tool;
            if (this.Source == null)
                return;
            // A safe height of 8 gives an offset of 2; OffsetChanged is true only when this
            // differs from the value stored on the previous switch.
            double offset = this.Source.GetSafeHeight() * 0.25;
            this.OffsetChanged = offset != this.PreviousOffset;
            this.PreviousOffset = offset;

            // Only clears isVisible: Primary with the tool enabled, or Secondary with it disabled,
            // hides the shape, and any other combination leaves the flag as it was.
            if (this.Source.GetIsActive() == LayoutKind.Primary && this.Source.GetEnabled())
                this.isVisible = false;
            else if (this.Source.GetIsActive() == LayoutKind.Secondary && !this.Source.GetEnabled())
                this.isVisible = false;
        }

        protected override void RenderSegments()
        {
            if (this.IsSuspended)
                return;

            // IsRebuilding is true only while the arrangement, color and contour work runs under
            // the lock; the view invalidation happens after the lock is released.
            lock (this)
            {
                this.IsRebuilding = true;
                this.ArrangePanels();
                if (this.segments != null && this.segments.Count > 0)
                    this.Tint = this.segments[0].GetColor();

                foreach (SceneModel panel in this.Panels)
                {
                    // The color is assigned only when it differs, so unchanged panels are not
                    // written to.
                    if (panel.FillColor != this.DisplayColor)
                        panel.FillColor = this.DisplayColor;
                }

                // Contours are rebuilt only when NeedsRefresh is set; otherwise the existing ones
                // are redrawn in the current display color.
                if (this.NeedsRefresh)
                    this.BuildContours2();

                foreach (BufferSlice contour in this.Contours)
                    this.Canvas.DrawContour(contour, this.DisplayColor);

                this.IsRebuilding = false;
            }
            this.Canvas.GetView().Invalidate();
        }

        /// <summary>
        /// Repeats the color steps of RenderSegments without the lock, panel arrangement or contour
        /// rebuild, then hands over to the base class.
        /// </summary>
        protected override void UpdateColors()
        {
            if (this.segments != null && this.segments.Count > 0)
                this.Tint = this.segments[0].GetColor();

            foreach (SceneModel panel in this.Panels)
            {
                if (panel.FillColor != this.DisplayColor)
                    panel.FillColor = this.DisplayColor;
            }

            foreach (BufferSlice contour in this.Contours)
                this.Canvas.DrawContour(contour, this.DisplayColor);

            base.UpdateColors();
        }

        private void RefreshPanels()
        {
            this.ArrangePanels();
            this.Canvas.GetView().Invalidate();
        }

        /// <summary>
        /// Finds the lowest Z among every segment start point and each polygon's final end point in
        /// the first panel's path groups. It stays at double.MaxValue when there are no panels or
        /// no segments.
        /// </summary>
        private void ComputeMinimumDistance()
        {
            this.MinimumDistance = double.MaxValue;
            if (this.Panels.Count <= 0)
                return;

            foreach (List<List<Polygon2>> group in this.Panels[0].PathGroups)
            {
                foreach (List<Polygon2> polygons in group)
                {
                    foreach (Polygon2 polygon in polygons)
                    {
                        foreach (ArcSegment segment in polygon)
                        {
                            Point3D start = segment.GetStartPoint();
                            if (start.Z < this.MinimumDistance)
                                this.MinimumDistance = segment.GetStartPoint().Z;
                        }

                        // The loop above only sees start points, so the last segment's end is
                        // checked separately; empty polygons are skipped.
                        if (polygon.Count > 0)
                        {
                            Point3D end = polygon[polygon.Count - 1].GetEndPoint();
                            if (end.Z < this.MinimumDistance)
                                this.MinimumDistance = polygon[polygon.Count - 1].GetEndPoint().Z;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a closed, densified loop. Each point is copied in order, and between neighbours
        /// farther apart than resolution the points returned by ResampleCurve are inserted; then
        /// the gap from the last point back to the first is treated the same way. The list must
        /// hold at least one point. For example, with A and B one unit apart and resolution 0.5,
        /// the output is A, resampled points, B, resampled points, A.
        /// </summary>
        private List<Point3D> FlattenCurve(List<Point3D> pts, double resolution)
        {
            Point3D point3D1;
            List<double[]> table3D;
            List<Point3D> point3DList = new List<Point3D>();

            point3DList.Add(pts[0]);
            Point3D before = pts[0];
            for (int index1 = 1; index1 < pts.Count; ++index1)
            {
                point3D1 = pts[index1];
                if (Point3DExtensions.Distance3D(before, point3D1) > resolution)
                {

                    table3D = CurveGeometry.ResampleCurve(new double[3]
                    {
            before.X,
            before.Y,
            before.Z
                    }, new double[3]
                    {
            point3D1.X,
            point3D1.Y,
            point3D1.Z
                    }, resolution);
                    using (List<double[]>.Enumerator enumerator = table3D.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            double[] current = enumerator.Current;
                            point3DList.Add(new Point3D(current[0], current[1], current[2]));
                        }
                    }
                }
                point3DList.Add(point3D1);
                before = point3D1;
            }

            before = pts[pts.Count - 1];
            Point3D first = pts[0];
            if (Point3DExtensions.Distance3D(before, first) > resolution)
            {
                table3D = CurveGeometry.ResampleCurve(new double[3]
                {
            before.X,
            before.Y,
            before.Z
                }, new double[3]
                {
            first.X,
            first.Y,
            first.Z
                }, resolution);
                using (List<double[]>.Enumerator enumerator = table3D.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        double[] current = enumerator.Current;
                        point3DList.Add(new Point3D(current[0], current[1], current[2]));
                    }
                }
                point3DList.Add(first);
            }
            else
            {
                // When the closing gap is within resolution, the last point is appended again
                // rather than the first, so the list ends with it twice.
                point3DList.Add(before);
            }
            return point3DList;
        }
    }
}
