/*
 * Builds and maintains a drawing made of path shapes. It creates line and arc children, tracks
 * curve-like and point children as they start and stop, and keeps a 2D bounding rectangle in step
 * with them. Files are loaded through OnLabelChanged, which picks a reader by extension, or
 * through LoadGerber, which turns each parsed polygon into a composite shape and reports progress.
 * Both load paths clear dirty during the import and then set it from savedDirty. They then
 * recompute bounds from Parts, clear History, make the first part active and reattach children.
 * Child events keep activeNodes, staleNodes, PendingItems and bounds consistent, and commit or
 * refresh shapes on their host canvas.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

#endregion

namespace Geometry
{
    public partial class CurvePathBuilder : CadObject
    {

        #region 变量
        /// <summary>
        /// Exposed read-only through Entries; starts as an empty RecordList.
        /// </summary>
        RecordList entries;
        /// <summary>
        /// 2D extent of the children; GetBounds turns it into a flat Rect3D, or Rect3D.Empty while
        /// it is empty.
        /// </summary>
        Rect bounds;
        bool dirty;
        /// <summary>
        /// Set to false in the constructor and copied into dirty at the end of each load.
        /// </summary>
        bool savedDirty;
        PathNode activeElement;
        /// <summary>
        /// Children of kind Spline, Polyline, Line, Arc, Circle or Ellipse, added when they start
        /// and removed when they stop.
        /// </summary>
        List<PathNode> activeNodes;
        /// <summary>
        /// Children of kind Point, kept the same way as activeNodes.
        /// </summary>
        List<PathNode> staleNodes;
        /// <summary>
        /// Defaults to true and can only be written from outside, through IsClosed.
        /// </summary>
        bool isClosed;
        bool isBusy;
        List<PathNode> lastSegments;
        List<PathNode> orderedSegments;
        bool lastFlag;
        #endregion

        #region 属性
        public override Rect3D GetBounds()
        {
            if (bounds.IsEmpty)
            {
                return Rect3D.Empty;
            }
            else
            {
                // The rectangle lies in the z = 0 plane with zero depth; bounds (10, 20, 30, 40)
                // gives origin (10, 20, 0) and size 30 x 40 x 0, since Top equals Y for a WPF
                // Rect.
                return new Rect3D(bounds.X, bounds.Top, 0, bounds.Width, bounds.Height, 0);
            }
        }

        public bool Dirty
        {
            get { return dirty; }
            set { dirty = value; }
        }

        public RecordList Entries
        {
            get
            {
                return entries;
            }
        }

        public PathNode ActiveElement
        {
            get
            {
                return activeElement;
            }
        }

        public List<PathNode> ActiveNodes
        {
            get
            {
                return activeNodes;
            }
        }

        public bool IsClosed
        {
            set
            {
                isClosed = value;
            }
        }

        #endregion

        #region 构造函数
        public CurvePathBuilder()
        {
            dirty = savedDirty = false;
            FillColor = StrokeRenderer.SelectNamedColor(628, 583);
            entries = new RecordList();
            activeNodes = new List<PathNode>();
            staleNodes = new List<PathNode>();
            isBusy = false;
            isClosed = true;
            lastSegments = new List<PathNode>();
        }
        #endregion

        #region public

        protected override void OnWorkFinished()
        {
            // Once the base work completes, bounds are taken afresh from all Parts rather than
            // grown child by child.
            bounds = Parts.GetBounds();
        }

        /// <summary>
        /// 创建元素
        /// </summary>
        /// <param name="name"></param>
        /// <param name="startX"></param>
        /// <param name="startY"></param>
        /// <param name="endX"></param>
        /// <param name="endY"></param>
        /// <returns></returns>
        public SweepShape CreateElement(string name, double startX, double startY, double endX, double endY)
        {
            // Builds a two-point segment at z = 0, finishes it, and places it on the current
            // ActiveChild before returning it.
            var els = new SweepShape(name, Style, true);
            els.AddCoordinates(startX, startY, 0);
            els.AddCoordinates(endX, endY, 0);
            els.Finish();
            els.ApplyHostCanvas(ActiveChild);
            return els;
        }

        /// <summary>
        /// 创建元素
        /// </summary>
        /// <param name="pstart"></param>
        /// <param name="pend"></param>
        /// <returns></returns>
        public SweepShape CreateElement(Point3D pstart, Point3D pend)
        {
            // Drops the Z of both points and uses a fixed name for the segment.
            return CreateElement(StringDecoder.DecodeText(1401822842), pstart.X, pstart.Y, pend.X, pend.Y);
        }

        public ArcShape CreateElement(Point3D pstart, Point3D pmiddle, Point3D pend, bool clockwise)
        {
            var els = new ArcShape(StringDecoder.DecodeText(1401822842), Style, true);
            // Points go in as start, end, then middle, not in parameter order, and clockwise is
            // passed to SetMirrored.
            els.AddPoint2(pstart);
            els.AddPoint2(pend);
            els.AddPoint2(pmiddle);
            els.SetMirrored(clockwise);
            els.Finish();
            els.ApplyHostCanvas(ActiveChild);
            return els;
        }

        protected override void HandleChildStarted(object sender, ShapeEventArgs e)
        {
            base.HandleChildStarted(sender, e);

            PathNode shape = e.GetShape();
            ShapeKind kind = shape.GetAnchor();

            // Only curve-like kinds go into activeNodes and only points into staleNodes; any other
            // kind is in neither list but is still added to PendingItems, subscribed and tracked
            // below.
            if (kind == ShapeKind.Spline || kind == ShapeKind.Polyline || kind == ShapeKind.Line
                || kind == ShapeKind.Arc || kind == ShapeKind.Circle || kind == ShapeKind.Ellipse)
            {
                activeNodes.Add(shape);
            }
            if (kind == ShapeKind.Point)
            {
                staleNodes.Add(shape);
            }

            // With PendingCount at 1 or less the bounds are replaced by this shape's layout
            // bounds; otherwise they grow in place, since bounds is a struct field. For example,
            // (0,0,10,10) united with (5,5,10,10) gives (0,0,15,15).
            if (PendingCount > 1)
            {
                bounds.Union(shape.GetLayoutBounds());
            }
            else
            {
                bounds = shape.GetLayoutBounds();
            }

            PendingItems.Add(shape);
            // Changed is routed to HandleChildChanged and Redrawn to HandleChildFinished;
            // HandleChildStopped removes both.
            shape.SubscribeChanged(new EventHandler(HandleChildChanged));
            shape.SubscribeRedrawn(new EventHandler(HandleChildFinished));

            TrackNode(shape);
            OnChanged(EventArgs.Empty);
        }

        protected override void HandleChildFinished(object sender, EventArgs e)
        {
            base.HandleChildFinished(sender, e);
            PathNode ele = (PathNode)sender;

            // A shape is committed to its own host canvas when it has one, otherwise to
            // ActiveChild.
            if (ele.GetHostCanvas() != null)
            {
                ele.GetHostCanvas().CommitShape(ele);
            }
            else
            {
                ActiveChild.CommitShape(ele);
            }
        }

        protected override void HandleChildStopped(object sender, ShapeEventArgs e)
        {
            base.HandleChildStopped(sender, e);

            PathNode shape = e.GetShape();
            ShapeKind kind = shape.GetAnchor();

            if (kind == ShapeKind.Spline || kind == ShapeKind.Polyline || kind == ShapeKind.Line
                || kind == ShapeKind.Arc || kind == ShapeKind.Circle || kind == ShapeKind.Ellipse)
            {
                if (activeNodes.Contains(shape))
                {
                    activeNodes.Remove(shape);
                }
            }
            if (kind == ShapeKind.Point)
            {
                if (staleNodes.Contains(shape))
                {
                    staleNodes.Remove(shape);
                }
            }

            // New delegate instances unsubscribe the earlier ones, because delegates compare equal
            // when target and method match.
            shape.UnsubscribeChanged(new EventHandler(HandleChildChanged));
            shape.UnsubscribeRedrawn(new EventHandler(HandleChildFinished));
            OnChanged(EventArgs.Empty);
        }

        protected override void HandleChildChanged(object sender, EventArgs e)
        {
            base.HandleChildChanged(sender, e);

            // Nothing beyond the base call happens unless UpdateSuspended is true.
            if (UpdateSuspended)
            {
                PathNode ele = (PathNode)sender;
                if (ele.IsRedrawPending())
                {
                    // Bounds are recomputed over all Parts, not united with this shape, so a shape
                    // that shrank also shrinks the total.
                    bounds = Parts.GetBounds();
                    TrackNode(ele);
                }
                OnChanged(EventArgs.Empty);
                // Unlike HandleChildFinished, there is no ActiveChild fallback here; a shape
                // without a host canvas is not refreshed.
                if (ele.GetHostCanvas() != null)
                {
                    ele.GetHostCanvas().RefreshShape(ele);
                }
            }
        }

        /// <summary>
        /// Treats path as a file to open: shows its parent folder, closes the current content, then
        /// runs the reader chosen by the lowercased extension.
        /// </summary>
        public override void OnLabelChanged(string path)
        {
            InvalidateMessage(StringExtensions2.GetParent(path));
            OnClosed(EventArgs.Empty);
            dirty = false;

            string extension = StringExtensions2.SanitizeTail(path).ToLower();
            // The three extension checks are independent; if none matches, no reader runs, but the
            // reset steps below still happen.
            if (extension == StringDecoder.DecodeString3(1596659632))
            {
                LoadScript(path);
            }
            if (extension == StringDecoder.DecodeString3(1596659633))
            {
                ImportShapeFile(path);
            }
            if (extension == StringDecoder.DecodeString3(1596659634))
            {
                ImportSvg(path);
            }

            // Reset after import: dirty is set from savedDirty, bounds come from Parts, and undo
            // history is emptied.
            dirty = savedDirty;
            bounds = Parts.GetBounds();
            History.Clear();
            if (Parts.Count > 0)
            {
                // The first part becomes active only when there is one; otherwise ActiveChild is
                // left unchanged.
                ActiveChild = Parts[0];
            }
            AttachChildren();
            Invalidate();
        }

        /// <summary>
        /// Same sequence as OnLabelChanged for a Gerber file, using DefaultFormat and refreshing
        /// Parts before taking their bounds.
        /// </summary>
        public void LoadGerber(string path)
        {
            InvalidateMessage(StringExtensions2.GetParent(path));
            OnClosed(EventArgs.Empty);
            dirty = false;
            ParseGerber(path, DefaultFormat);
            dirty = savedDirty;

            Parts.Refresh();
            bounds = Parts.GetBounds();
            History.Clear();
            if (Parts.Count > 0)
            {
                ActiveChild = Parts[0];
            }
            AttachChildren();
            Invalidate();
        }

        /// <summary>
        /// Clears links in both directions: the parent's pending-parent link and the pending
        /// parent's parent link are cut before the node's own two links.
        /// </summary>
        public void UnlinkNode(PathNode ele)
        {
            if (ele.GetParent() != null)
            {
                ele.GetParent().SetPendingParent(null);
            }
            if (ele.GetPendingParent() != null)
            {
                ele.GetPendingParent().SetParent(null);
            }
            ele.SetParent(null);
            ele.SetPendingParent(null);
        }

        /// <summary>
        /// Same unlinking as UnlinkNode for each node; the neighbours are reached through the
        /// node's links, so those must be cut before the node's own are nulled.
        /// </summary>
        public void UnlinkNodes(List<PathNode> nodes)
        {
            foreach (PathNode ele in nodes)
            {
                if (ele.GetParent() != null)
                {
                    ele.GetParent().SetPendingParent(null);
                }
                if (ele.GetPendingParent() != null)
                {
                    ele.GetPendingParent().SetParent(null);
                }
                ele.SetParent(null);
                ele.SetPendingParent(null);
            }
        }

        #endregion

        #region private
        private void TrackNode(PathNode ele)
        {
        }

        private void LoadScript(string path)
        {
            var start = DateTime.Now;
            CadScriptReader reader = new CadScriptReader(this, Style);
            // Forward slashes are turned into backslashes before the reader sees the path.
            path = path.Replace('/', '\\');
            // Blocks are exploded into separate shapes while loading.
            reader.SetExplodeBlocks(true);
            reader.Load(path);

            var ts = DateTime.Now - start;

            // The elapsed TimeSpan is logged in its Minutes, Seconds and Milliseconds parts; 65.2
            // s logs 1, 5 and 200.
            FileLogger.Write(new object[] { StringDecoder.DecodeString2(417595663) + ts.Minutes + StringDecoder.DecodeText(1401822905) + ts.Seconds + StringDecoder.DecodeString2(417595644) + ts.Milliseconds });
        }

        private void ImportShapeFile(string path)
        {
            var start = DateTime.Now;
            // Same timing and path handling as LoadScript, using the shape-file importer.
            ShapeFileImporter reader = new ShapeFileImporter(this, Style);
            path = path.Replace('/', '\\');
            reader.Import(path);

            var ts = DateTime.Now - start;

            FileLogger.Write(new object[] { StringDecoder.DecryptString4(1188681468) + ts.Minutes + StringDecoder.DecryptString2(920046913) + ts.Seconds + StringDecoder.DecryptString4(1188681514) + ts.Milliseconds });
        }

        private void ImportSvg(string path)
        {
            var start = DateTime.Now;
            // Same timing and path handling as LoadScript, using the SVG importer.
            SvgImporter reader = new SvgImporter(this, Style);
            path = path.Replace('/', '\\');
            reader.ParseDocument(path);

            var ts = DateTime.Now - start;

            FileLogger.Write(new object[] { StringDecoder.DecodeText(1401823187) + ts.Minutes + StringDecoder.DecodeString2(417595644) + ts.Seconds + StringDecoder.DecodeText(1401822905) + ts.Milliseconds });
        }

        private void ParseGerber(string path, Document2 format)
        {
            var start = DateTime.Now;
            GerberParser parser = new GerberParser();
            InvalidateMessage(StringDecoder.DecryptString2(920046748));
            ((PageLoader)parser).TryLoad(path);
            // The progress handler is attached only after TryLoad has run.
            parser.Changed += new EventHandler(OnParseProgress);
            // The format takes on the unit read from the file.
            format.SetUnit(parser.MeasureUnit);

            List<PathNode> figures = new List<PathNode>();
            int lastTick = Environment.TickCount;
            // First pass: each polygon becomes one CompositeShape holding the elements
            // BuildElements makes from it.
            foreach (Polygon2 polygon in parser.BuildSummaries())
            {
                CompositeShape composite = new CompositeShape(StringDecoder.DecryptString(428062858), Style, true);
                composite.IsInitialized.AddRange(BuildElements(polygon));
                figures.Add(composite);

                // About every 250 ms of TickCount, ControlHelpers.Initialize is called during the
                // long loops.
                if (Environment.TickCount - lastTick > 250)
                {
                    lastTick = Environment.TickCount;
                    ControlHelpers.Initialize();
                }
            }

            InvalidateMessage(StringDecoder.DecryptString3(871139923));
            int index = 0;
            // Second pass: each figure is finished, initialized and placed on ActiveChild.
            foreach (PathNode figure in figures)
            {
                index++;
                figure.Finish();
                figure.Initialize();
                figure.ApplyHostCanvas(ActiveChild);

                if (Environment.TickCount - lastTick > 250)
                {
                    lastTick = Environment.TickCount;
                    // Percent shown is the truncated share of figures done; figure 37 of 200 gives
                    // 18.5, shown as 18.
                    InvalidateMessage(string.Concat(StringDecoder.DecodeString4(978986532), (int)(index * 100d / figures.Count), StringDecoder.DecodeString2(417595662)));
                    ControlHelpers.Initialize();
                }
            }

            // Runs after every figure has been placed on the canvas.
            StartBackgroundLoad();

            var ts = DateTime.Now - start;

            FileLogger.Write(new object[] { StringDecoder.ResolveCachedString(1265196577) + ts.Minutes + StringDecoder.DecryptString3(871140103) + ts.Seconds + StringDecoder.ResolveCachedString(1265196949) + ts.Milliseconds });
        }

        private void OnParseProgress(object sender, EventArgs e)
        {
            GerberParser parser = (GerberParser)sender;
            // Progress is PageCount as a truncated percentage of LineCount; 150 of 600 shows 25.
            InvalidateMessage(string.Concat(StringDecoder.DecodeText(1401823188), (int)(parser.PageCount * 100d / parser.LineCount), StringDecoder.DecryptString3(871139922)));
        }
        #endregion

    }
}
