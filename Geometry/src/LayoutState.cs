using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace Geometry
{
    public partial class LayoutState : LayoutBase
    {
        /// <summary>
        /// Bounding box
        /// </summary>
        private Rect Bounds;

        public override Rect3D ComputeBounds()
        {
            Rect3D bounds;
            if (ErrorReporter.IsEmptyRect(ref this.Bounds, 99, 101))
            {
                // With empty bounds, a fixed empty box is returned instead of one built from
                // Bounds.
                bounds = PageSelectionWindow.GetEmptyBounds(944, 984);
            }
            else
            {
                // The box is flat: Z and depth are both zero, and X, Y, width and height come from
                // the 2D Bounds.
                bounds = new Rect3D(FolderNode.ReadRectEdge(ref this.Bounds, 220, 158), ScriptHost2.GetRectY(ref this.Bounds, 794, 813), 0, this.Bounds.Width, this.Bounds.Height, 0);
            }
            return bounds;
        }

        private bool IsDirty = false;
        public bool IsVisible
        {
            get { return IsDirty; }
            set { this.IsDirty = value; }
        }

        private bool WasDirty = false;

        private ItemOwner Pages;
        public ItemOwner GetStyles()
        {
            return Pages;
        }

        private Shape2 anchor;
        private PathOffsetter currentLoop;
        private List<PointList> segments;
        private List<List<PathSegment>> closedLoops;
        private List<List<PathSegment>> faceGroups;

        // selected element
        private Shape2 currentElement;
        public Shape2 GetSelected()
        {
            return currentElement;
        }
        private List<Shape2> PendingItems;
        public List<Shape2> GetChildren()
        {
            return PendingItems;
        }
        private List<Shape2> Items;

        public LayoutState()
            : base()
        {
            // Both flags start false, so a new document begins neither dirty nor with a saved
            // dirty state.
            IsDirty = WasDirty = false;
            defaultColor = TerrainRenderer.PickNamedColor(419, 497);
            Pages = new ItemOwner();
            PendingItems = new List<Shape2>();
            Items = new List<Shape2>();
        }
        /// <summary>
        /// Bounding box calculation
        /// </summary>
        protected override void UpdateBounds()
        {
            Bounds = groupList.GetBounds2D();
        }
        /// <summary>
        /// Create a new line
        /// </summary>
        /// <param name="layerName"></param>
        /// <param name="x0"></param>
        /// <param name="y0"></param>
        /// <param name="x1"></param>
        /// <param name="y1"></param>
        /// <returns></returns>
        public AngledLine AddLine(string layerName, double x0, double y0, double x1, double y1)
        {
            // A shape takes its two points, is committed and only then gets its renderer. The same
            // order is used by every Add method here.
            AngledLine line = new AngledLine(layerName, this.geometryManager, true);
            line.AddCoordinate(x0, y0, 0d);
            line.AddCoordinate(x1, y1, 0d);
            line.Commit();

            line.Renderer(this.GetDrawingGroup());
            return line;
        }
        /// <summary>
        /// Create a new line
        /// </summary>
        /// <param name="ptStart"></param>
        /// <param name="ptEnd"></param>
        /// <returns></returns>
        public AngledLine AddLineBetween(Point3D ptStart, Point3D ptEnd)
        {
            return this.AddLine(StringDecoder.DecodeString2(673209530), ptStart.X, ptStart.Y, ptEnd.X, ptEnd.Y);
        }
        /// <summary>
        /// Create a new round handle
        /// </summary>
        /// <param name="ptCenter"></param>
        /// <param name="dRadius"></param>
        /// <returns></returns>
        public RoundHandle AddAnnotationAt(Point3D ptCenter, double dRadius)
        {
            return this.AddAnnotation(StringDecoder.ResolveString2(2082973737), ptCenter.X, ptCenter.Y, dRadius);
        }
        /// <summary>
        /// Create a new round handle
        /// </summary>
        /// <param name="layerName"></param>
        /// <param name="xCenter"></param>
        /// <param name="yCenter"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        public RoundHandle AddAnnotation(string layerName, double xCenter, double yCenter, double radius)
        {
            RoundHandle handle = new RoundHandle(layerName, this.geometryManager, true);
            handle.AddCoordinate(xCenter, yCenter, 0d);
            // The radius is set before Commit so the committed handle already carries it.
            handle.Radius = radius;
            handle.Commit();

            handle.Renderer(this.GetDrawingGroup());
            return handle;
        }
        /// <summary>
        /// Create a new three-point arc
        /// </summary>
        /// <param name="p0"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="flipped"></param>
        /// <returns></returns>
        public ArcShape3 AddPolygon(Point3D p0, Point3D p1, Point3D p2, bool flipped)
        {
            // The points are added as p0, p2, p1, not in parameter order. Swapping the last two
            // calls hands the arc a different point sequence and so a different arc.
            ArcShape3 arc = new ArcShape3(StringDecoder.DecodeString5(1122166639), this.geometryManager, true);
            arc.AddPoint(p0);
            arc.AddPoint(p2);
            arc.AddPoint(p1);
            arc.IsFlipped = flipped;
            arc.Commit();

            arc.Renderer(this.GetDrawingGroup());
            return arc;
        }
        /// <summary>
        /// Attach a shape to the document; a two-point shape becomes a line
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        public Shape2 AttachChild(Shape2 shape)
        {
            // A shape with exactly two points is swapped for a new AngledLine holding copies of
            // those points. Callers must use the returned shape, because the argument itself is
            // then neither committed nor given a renderer.
            if (shape.Points2().Count == 2)
            {
                AngledLine line = new AngledLine(StringDecoder.Decode(1825513560), this.geometryManager, true);
                line.Points2().AddRange(shape.Points2());
                shape = line;
            }

            shape.Commit();
            shape.Renderer(this.GetDrawingGroup());
            return shape;
        }

        private void ReleaseNode(Shape2 node)
        {
        }

        /// <summary>
        /// Override when the document fires an event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnChildAttached(object sender, EntityEventArgs e)
        {
            base.OnChildAttached(sender, e);

            // Drawable kinds go to PendingItems and text laid along a path goes to Items. Any other
            // kind is added to neither list but is still added to attachedShapes and subscribed.
            ShapeKind kind = e.Target().Layout();
            if (kind == ShapeKind.Rectangle || kind == ShapeKind.Polyline || kind == ShapeKind.Line
                || kind == ShapeKind.Arc || kind == ShapeKind.Circle || kind == ShapeKind.Spline)
            {
                PendingItems.Add(e.Target());
            }
            if (kind == ShapeKind.Drill)
            {
                Items.Add(e.Target());
            }

            // When TotalShapeCount is above 1, the new shape's box is merged into Bounds. Otherwise Bounds is
            // replaced outright, so a stale or empty box is never unioned with the first shape.
            if (TotalShapeCount > 1)
            {
                GeometryBuffer2.UnionRect(ref Bounds, e.Target().Bounds2(), 376, 345);
            }
            else
            {
                Bounds = e.Target().Bounds2();
            }

            attachedShapes.Add(e.Target());
            e.Target().AddChanged(new EventHandler(this.OnNodeChanged));
            e.Target().AddRendered(new EventHandler(this.OnChildChanged));

            this.ReleaseNode(e.Target());
            this.NotifyChanged(EventArgs.Empty);
        }
        /// <summary>
        /// Override when the document fires an event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnChildChanged(object sender, EventArgs e)
        {
            base.OnChildChanged(sender, e);
            Shape2 node = (Shape2)sender;
            // A node without its own renderer is reported to the renderer returned by GetDrawingGroup, the same
            // one new shapes receive.
            if (node.Renderer() != null)
                node.Renderer().OnElementRemoved(node);
            else
                this.GetDrawingGroup().OnElementRemoved(node);
        }
        /// <summary>
        /// Override when the document fires an event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnChildDetached(object sender, EntityEventArgs e)
        {
            base.OnChildDetached(sender, e);
            ShapeKind kind = e.Target().Layout();
            if (kind == ShapeKind.Rectangle || kind == ShapeKind.Polyline || kind == ShapeKind.Line
                || kind == ShapeKind.Arc || kind == ShapeKind.Circle || kind == ShapeKind.Spline)
            {
                if (PendingItems.Contains(e.Target()))
                    PendingItems.Remove(e.Target());
            }
            if (kind == ShapeKind.Drill)
            {
                if (Items.Contains(e.Target()))
                    Items.Remove(e.Target());
            }

            // A new EventHandler for the same instance and method compares equal to the one added
            // on attach, so these removals match the earlier subscriptions.
            e.Target().RemoveChanged(new EventHandler(this.OnNodeChanged));
            e.Target().RemoveRendered(new EventHandler(this.OnChildChanged));

            this.NotifyChanged(EventArgs.Empty);
        }
        /// <summary>
        /// Override when the document fires an event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnNodeChanged(object sender, EventArgs e)
        {
            base.OnNodeChanged(sender, e);
            // Change handling runs only while NotificationsEnabled is set. Bounds is rebuilt only for nodes that
            // report NeedsRedraw, while the notification and the move report happen for every
            // changed node.
            if (NotificationsEnabled)
            {
                Shape2 node = (Shape2)sender;
                if (node.NeedsRedraw())
                {
                    Bounds = groupList.GetBounds2D();
                    this.ReleaseNode(node);
                }

                this.NotifyChanged(EventArgs.Empty);

                if (node.Renderer() != null)
                    node.Renderer().OnElementMoved(node);
                else
                    this.GetDrawingGroup().OnElementMoved(node);
            }
        }
        /// <summary>
        /// Load a file
        /// </summary>
        /// <param name="filename"></param>
        public override void LoadFrom(string filename)
        {
            this.SetFileName(PathHelper.GetNameWithExtension(filename));
            this.RaiseActivated(EventArgs.Empty);
            // IsDirty is cleared before the loaders run and set to WasDirty afterwards, so shapes
            // attached during loading do not leave the document in their own state.
            IsDirty = false;
            // Each extension test is independent, so a file whose extension matches more than one
            // decoded string would be loaded by each matching loader in turn.
            if (MeshBuilder.StringEquals(Encoder.ToLowerInvariant(PathHelper.GetFileExtension(filename), 846, 786), StringDecoder.DecodeString2(673209638), 9, 34))
            {
                this.TraceLoad(filename);
            }
            if (MeshBuilder.StringEquals(Encoder.ToLowerInvariant(PathHelper.GetFileExtension(filename), 685, 753), StringDecoder.DecodeString2(673209633), 589, 614))
            {
                this.TraceUpdate(filename);
            }
            if (MeshBuilder.StringEquals(Encoder.ToLowerInvariant(PathHelper.GetFileExtension(filename), 415, 451), StringDecoder.DecodeString2(673209632), 380, 343))
            {
                this.TraceRender(filename);
            }

            IsDirty = WasDirty;
            // Bounds is recomputed in one pass after loading instead of trusting the per-shape
            // unions made while shapes were attached.
            Bounds = groupList.GetBounds2D();

            this.GetViewHost().EnterSelectMode();
            // The guard avoids indexing an empty groupList when the file contributed no element groups.
            if (groupList.Count > 0)
            {
                activeGroup = groupList[0];
            }
            this.RedrawAll();
        }
        /// <summary>
        /// Import a file and log the elapsed time
        /// </summary>
        /// <param name="sFilename"></param>
        private void TraceLoad(string sFilename)
        {
            DateTime start = RectangleShape.CurrentTime(627, 552);
            DrawingImporter importer = new DrawingImporter(this, geometryManager);
            // Forward slashes are turned into backslashes before the path is handed to the
            // importer.
            sFilename = sFilename.Replace('/', '\\');
            importer.IsCollecting = true;
            importer.Load(sFilename);
            // The elapsed time is logged as separate pieces. For example, 62.345 s is logged as
            // minutes 1, then the seconds part, then Milliseconds 345, which is always in the
            // range 0 to 999.
            TimeSpan elapsed = TimeMath.Elapsed(RectangleShape.CurrentTime(37, 126), start, 433, 393);
            Logger.WriteLog(new object[] {
                string.Concat(new object[] {
                    StringDecoder.Decode(1825513952),
                    PanelExtensions.GetMinutes(ref elapsed, 353, 262),
                    StringDecoder.DecodeString5(1122166645),
                    PointMath2.SecondsOf(ref elapsed, 442, 407),
                    StringDecoder.Decode(1825513679),
                    elapsed.Milliseconds }) });
        }
        /// <summary>
        /// Import a file and log the elapsed time
        /// </summary>
        /// <param name="sFilename"></param>
        private void TraceUpdate(string sFilename)
        {

            DateTime start = RectangleShape.CurrentTime(499, 424);
            ScriptPlotter plotter = new ScriptPlotter(this, geometryManager);
            sFilename = sFilename.Replace('/', '\\');
            plotter.RunScript(sFilename);
            TimeSpan elapsed = TimeMath.Elapsed(RectangleShape.CurrentTime(935, 1020), start, 536, 544);
            Logger.WriteLog(new object[] {
                string.Concat(new object[] {
                    StringDecoder.ResolveString2(2082974105),
                    PanelExtensions.GetMinutes(ref elapsed, 909, 1002),
                    StringDecoder.DecodeString4(877434108),
                    PointMath2.SecondsOf(ref elapsed, 384, 429),
                    StringDecoder.ResolveString2(2082973761),
                    elapsed.Milliseconds }) });
        }
        /// <summary>
        /// Import a file and log the elapsed time
        /// </summary>
        /// <param name="sFilename"></param>
        private void TraceRender(string sFilename)
        {
            DateTime start = RectangleShape.CurrentTime(140, 215);
            SvgReader reader = new SvgReader(this, geometryManager);
            sFilename = sFilename.Replace('/', '\\');
            reader.Import(sFilename);
            TimeSpan elapsed = TimeMath.Elapsed(RectangleShape.CurrentTime(120, 35), start, 946, 906);
            Logger.WriteLog(new object[] {
                string.Concat(new object[] {
                    StringDecoder.DecodeString5(1122166479),
                    PanelExtensions.GetMinutes(ref elapsed, 662, 753),
                    StringDecoder.Decode(1825513679),
                    PointMath2.SecondsOf(ref elapsed, 178, 159),
                    StringDecoder.DecodeString5(1122166645),
                    elapsed.Milliseconds }) });
        }
        /// <summary>
        /// Unlink a node from its neighbours
        /// </summary>
        /// <param name="node"></param>
        public void DetachNode(Shape2 node)
        {
            // Links run both ways, so the neighbours' back references are cleared first. Otherwise
            // Parent.Sibling and Sibling.Parent would still point at the detached node.
            if (node.Parent() != null)
            {
                node.Parent().Sibling(null);
            }
            if (node.Sibling() != null)
            {
                node.Sibling().Parent(null);
            }

            node.Parent(null);
            node.Sibling(null);
        }
        /// <summary>
        /// Unlink nodes from their neighbours
        /// </summary>
        /// <param name="nodes"></param>
        public void DetachAll(List<Shape2> nodes)
        {
            // Each node is unlinked in the same way as in DetachNode. Within a chain, links
            // already cleared by an earlier node are simply skipped by the null checks.
            foreach (Shape2 node in nodes)
            {
                if (node.Parent() != null)
                {
                    node.Parent().Sibling(null);
                }
                if (node.Sibling() != null)
                {
                    node.Sibling().Parent(null);
                }

                node.Parent(null);
                node.Sibling(null);
            }
        }
        /// <summary>
        /// Sort the shapes of all element groups
        /// </summary>
        /// <param name="tolerance"></param>
        public void Relayout(double tolerance)
        {
            LinkedList<Shape2> shapes = new LinkedList<Shape2>();
            foreach (ElementGroup group in groupList)
            {
                shapes = new LinkedList<Shape2>(Enumerable.Union(shapes, group));
            }
            // A tolerance of zero or less falls through to SortSegments. Only a positive tolerance
            // uses the tolerance-based sort.
            if (tolerance > 0)
            {
                this.SortWithinTolerance(Enumerable.ToList(shapes), tolerance, false);
            }
            else
            {
                this.SortSegments(Enumerable.ToList(shapes), false);
            }
        }

    }
}
