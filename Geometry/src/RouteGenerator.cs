using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The route and hatch line generator of the contour-based document version: the Contour form
    /// of DockLayout (and of OrthogonalRouter of the polygon-based version), with the same options
    /// under its own names. The routing itself is DockLayout's; the contours go in and come out as
    /// segment paths, edge for edge.
    /// </summary>
    public class RouteGenerator : BoundsMerger
    {
        private List<Contour> keptContours = new List<Contour>();

        private bool allowShift = false;

        private bool useSmoothing = true;

        private double spreadPercent = 50;

        private bool mirrorLayout = false;

        private bool keepLanes = false;

        private bool compactLayout = false;

        private bool routeLoops = false;

        private bool alignCenter = false;

        private bool enableCorners = true;

        private List<Contour> discardedContours = new List<Contour>();

        private List<Contour> pendingContours = new List<Contour>();

        private List<Contour> queuedContours = new List<Contour>();

        private DockLayout layout = null;

        /// <summary>
        /// The contours to route; callers fill this list before building.
        /// </summary>
        public new List<Contour> Kept()
        {
            return this.keptContours;
        }

        public void SetAllowShift(bool value)
        {
            this.allowShift = value;
        }

        public void SetUseSmoothing(bool value)
        {
            this.useSmoothing = value;
        }

        public void SetSpreadPercent(double value)
        {
            this.spreadPercent = value;
        }

        public void SetMirrorLayout(bool value)
        {
            this.mirrorLayout = value;
        }

        public void SetKeepLanes(bool value)
        {
            this.keepLanes = value;
        }

        public void SetCompactLayout(bool value)
        {
            this.compactLayout = value;
        }

        public void SetRouteLoops(bool value)
        {
            this.routeLoops = value;
        }

        public void SetAlignCenter(bool value)
        {
            this.alignCenter = value;
        }

        public void SetEnableCorners(bool value)
        {
            this.enableCorners = value;
        }

        /// <summary>
        /// The hole contours of the last build (filled only with route loops on).
        /// </summary>
        public new List<Contour> Discarded()
        {
            return this.discardedContours;
        }

        /// <summary>
        /// The outer contours of the last build (filled only with route loops on).
        /// </summary>
        public new List<Contour> Pending()
        {
            return this.pendingContours;
        }

        /// <summary>
        /// The routes of the last build.
        /// </summary>
        public new List<Contour> Queued()
        {
            return this.queuedContours;
        }

        protected override void OnReset()
        {
            // Stops a running layout; nothing to stop before the first build.
            if (this.layout != null)
            {
                this.layout.Refresh();
            }
        }

        /// <summary>
        /// Uses the same spacing for the outer and the inner offset.
        /// </summary>
        public List<Contour> BuildRoutes(double spacing, double step)
        {
            return this.BuildRoutesWithSpacing(spacing, spacing, step);
        }

        public List<Contour> BuildRoutesWithSpacing(double outerSpacing, double innerSpacing, double lineSpacing)
        {
            this.CreateLayout();

            // The layout's progress reports reach this generator's Changed listeners as contours.
            BuildHandler forward = delegate(object sender, ItemListEventArgs e)
            {
                this.OnSegmentsChanged(ToContours(e.Items));
            };
            this.layout.AddChangeHandler(forward);
            List<SegmentPath> routes = this.layout.BuildLayout(outerSpacing, innerSpacing, lineSpacing);
            this.layout.RemoveChangeHandler(forward);
            return this.CollectResults(routes);
        }

        /// <summary>
        /// Hatches the kept contours as they are: lines at the given angle, step apart, starting
        /// startOffset from the top edge (DockLayout.BuildLayoutFromTree).
        /// </summary>
        public List<Contour> BuildBranchRoutes(double startOffset, double step, double angle)
        {
            this.CreateLayout();
            BuildHandler forward = delegate(object sender, ItemListEventArgs e)
            {
                this.OnSegmentsChanged(ToContours(e.Items));
            };
            this.layout.AddChangeHandler(forward);
            List<SegmentPath> routes = this.layout.BuildLayoutFromTree(startOffset, step, angle);
            this.layout.RemoveChangeHandler(forward);
            return this.CollectResults(routes);
        }

        private void CreateLayout()
        {
            this.layout = new DockLayout();
            this.layout.SetCollapsed(this.allowShift);
            this.layout.SetEnabled(this.useSmoothing);
            this.layout.SetSpacing(this.spreadPercent);
            this.layout.SetLocked(this.mirrorLayout);
            this.layout.SetFloating(this.keepLanes);
            this.layout.SetVisible(this.compactLayout);
            this.layout.SetDirty(this.routeLoops);
            this.layout.SetMerged(this.alignCenter);
            this.layout.SetInitialized(this.enableCorners);
            this.layout.GetMainCurves().AddRange(ToPaths(this.keptContours));
        }

        private List<Contour> CollectResults(List<SegmentPath> routes)
        {
            this.discardedContours = ToContours(this.layout.GetAltCurves());
            this.pendingContours = ToContours(this.layout.GetPendingSegments());
            this.queuedContours = ToContours(this.layout.GetOtherSegments());
            return ToContours(routes);
        }

        private static List<SegmentPath> ToPaths(List<Contour> contours)
        {
            List<SegmentPath> paths = new List<SegmentPath>(contours.Count);
            foreach (Contour contour in contours)
            {
                SegmentPath path = new SegmentPath(contour.Count);
                foreach (ArcEdge edge in contour)
                {
                    if (edge.IsArc)
                    {
                        path.Add(new Arc2(edge.StartPoint(), edge.Center(), edge.EndPoint(), edge.IsClockwise, edge.Tag()));
                    }
                    else
                    {
                        path.Add(new Arc2(edge.StartPoint(), edge.EndPoint(), edge.Tag()));
                    }
                }
                path.SetIsClosed(contour.IsClosed);
                path.SetTag(contour.Tag);
                paths.Add(path);
            }
            return paths;
        }

        private static List<Contour> ToContours(List<SegmentPath> paths)
        {
            List<Contour> contours = new List<Contour>(paths.Count);
            foreach (SegmentPath path in paths)
            {
                Contour contour = new Contour(path.Count);
                foreach (Arc2 segment in path)
                {
                    if (segment.IsCurved)
                    {
                        contour.Add(new ArcEdge(segment.StartPoint, segment.CenterPoint, segment.EndPoint, segment.IsClockwise, segment.Tag));
                    }
                    else
                    {
                        contour.Add(new ArcEdge(segment.StartPoint, segment.EndPoint, segment.Tag));
                    }
                }
                contour.IsClosed = path.GetIsClosed();
                contour.Tag = path.GetTag();
                contours.Add(contour);
            }
            return contours;
        }

        /// <summary>
        /// Writes a section or tag name as a length-prefixed string.
        /// </summary>
        internal static void WriteLabel(BinaryWriter writer, string label, int key1, int key2)
        {
            writer.Write(label);
        }

        internal static double ReadSizeX(ref Rect3D rect, int key1, int key2)
        {
            return rect.SizeX;
        }
    }
}
