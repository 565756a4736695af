/*
 * Builds, shows and saves pocket-milling tool paths from a set of selected source path nodes. The
 * sources are split into node groups. RefreshAll then runs ComputeToolPaths, which gives the group
 * polygons to a PolygonClipper; the clipper streams partial results through OnClipperChanged into
 * meshes and toolPaths. BuildPocketPaths and BuildFinishPaths then order and orient the offset and
 * outline results, and RenderSegments turns toolPaths into buffer meshes and direction arrows.
 * Handlers on the layers that host the nodes keep sources and groups in step when shapes change.
 * Five extra indexed properties and key-matched ReadState/WriteState expose and save the settings
 * and results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class ChartModel : ShapeElement, IChartContainer
    {
        /// <summary>
        /// Lookup from saved state keys to the case numbers in ReadState. It is built once, on the
        /// first keyed read, and shared by every instance.
        /// </summary>
        private static Dictionary<string, int> stateKeys;

        /// <summary>
        /// Selected source nodes, kept free of duplicates by AddPoint. WriteState saves them by
        /// z-order.
        /// </summary>
        private List<PathNode> sources;
        /// <summary>
        /// Source nodes split into connected groups by PathNode.SplitPaths. Layer subscriptions are
        /// made for the nodes in these groups.
        /// </summary>
        private List<List<PathNode>> nodeGroups;
        /// <summary>
        /// Polylines drawn by RenderSegments. They are filled piece by piece in OnClipperChanged
        /// during a compute, or rebuilt from pocket and finish paths when the direction changes.
        /// </summary>
        private List<Polyline3D> toolPaths;
        /// <summary>
        /// Meshes allocated from bufferManager. Each one must go back through ReleaseMesh before
        /// the list is cleared or dropped.
        /// </summary>
        private List<BufferSlice> pathMeshes;
        private List<ArrowShape> arrows;
        private List<Polygon2> pocketPaths;
        private List<Polygon2> finishPaths;
        private List<Polygon2> offsetPaths;
        private List<Polygon2> outlinePaths;
        private bool toolSettingsStored;
        private bool clockwise;
        /// <summary>
        /// User step-over and radius used when useToolSettings is false. The first compute seeds
        /// them from the effective tool values.
        /// </summary>
        private double storedStepOver;
        private double storedRadius;
        private bool isVisible;
        private bool useToolSettings;
        private bool includeOutline;
        private double toolRadius;
        private double stepOver;
        private bool isComputing;
        private List<Polygon2> leftOutlines;
        private List<Polygon2> rightOutlines;
        private List<Layer3> layers;
        private MillTool tool;
        private PolygonClipper clipper;
        private double finishAllowance;
        private double finishStepOver;
        /// <summary>
        /// Value of PathShape.GetRandomSeed at the last UI pump. OnClipperChanged pumps again only
        /// once a later value exceeds it by more than 250.
        /// </summary>
        private int lastPumpTime;

        [System.Security.SecuritySafeCritical]
        static ChartModel()
        {
            // The decoder is set up here, before the constructor and ReadState fetch keys and
            // names through it.
            StringDecoder.Initialize();
        }

        public override bool get_IsVisible()
        {
            return this.isVisible;
        }

        public override void set_IsVisible(bool value)
        {
            SetIsVisible(value);
        }

        public override bool HasNoSegments()
        {
            return this.sources.Count == 0;
        }

        public override List<PathNode> GetSegments()
        {
            return this.sources;
        }

        public ChartModel(BufferManager bufferManager)
            : base(bufferManager)
        {
            this.state = ChartState.Pocket;
            // The direction flag starts from a stored boolean setting and is true when that
            // setting is absent.
            clockwise = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString4(978986977), true);
            this.sources = new List<PathNode>();
            nodeGroups = new List<List<PathNode>>();
            toolPaths = new List<Polyline3D>();
            pathMeshes = new List<BufferSlice>();
            arrows = new List<ArrowShape>();
            isVisible = true;
            useToolSettings = true;
            includeOutline = true;
            this.offsetPaths = new List<Polygon2>();
            this.outlinePaths = new List<Polygon2>();
            // The display name joins translated text, a separator and a fresh workbook id, so new
            // instances get distinct names.
            this.name = ShapeBody.JoinThree(DocumentManager.Instance.Translate((object)StringDecoder.DecodeString4(978986803)), StringDecoder.DecodeString4(978986992), Workbook.NextId().ToString(), 255, 135);
            layers = new List<Layer3>();
        }

        public override void Dispose()
        {
            // Layer handlers are removed first so that no layer event reaches this object after
            // its buffers are gone.
            this.DetachLayers();
            base.Dispose();
            if (this.toolPaths != null)
            {
                foreach (Polyline3D path in this.toolPaths)
                {
                    path.Clear();
                }
                this.toolPaths = null;
            }
            // The meshes and arrows are released before the lists are set to null. Releasing them
            // afterwards would skip them.
            this.ReleaseBuffers();
            this.pathMeshes = null;
            this.arrows = null;
        }

        /// <summary>
        /// Returns every mesh to the buffer manager and disposes every arrow. Unlike Dispose, it
        /// leaves empty, reusable lists behind.
        /// </summary>
        private void ReleaseBuffers()
        {
            if (this.pathMeshes != null)
            {
                foreach (BufferSlice mesh in this.pathMeshes)
                {
                    this.bufferManager.ReleaseMesh(mesh);
                }
                this.pathMeshes.Clear();
            }
            if (this.arrows != null)
            {
                foreach (ArrowShape arrow in this.arrows)
                {
                    arrow.Dispose();
                }
                this.arrows.Clear();
            }
        }

        protected override ShapeElement CreateCopy()
        {
            // Only a fresh instance on the same buffer manager is made here; no fields are carried
            // over.
            return new ChartModel(this.bufferManager);
        }

        /// <summary>
        /// Adds the given nodes without duplicates and marks the shape highlighted. It then draws
        /// the raw source groups as polylines at once, with no offsetting, so the selection shows
        /// before any compute.
        /// </summary>
        public override void LoadSources(List<PathNode> nodes)
        {
            foreach (PathNode node in nodes)
            {
                this.AddPoint(node);
            }
            this.highlighted = true;
            this.RebuildGroups();
            if (this.nodeGroups.Count > 0)
            {
                // The polylines come straight from the groups, so the preview follows the source
                // outlines. RenderSegments colours them with HighlightColor because highlighted
                // was just set.
                this.toolPaths = this.ToPolylines(this.nodeGroups);
                this.RenderSegments();
            }
        }

        public override void Reset()
        {
            this.DetachLayers();
            this.sources.Clear();
        }

        /// <summary>
        /// Identity check by Contains. Adding the same node twice leaves a single entry.
        /// </summary>
        public void AddPoint(PathNode node)
        {
            if (!(this.sources.Contains(node)))
            {
                this.sources.Add(node);
            }
        }

        /// <summary>
        /// AttachLayer skips layers already in the list, so calling this again adds no second set
        /// of handlers.
        /// </summary>
        private void AttachLayers()
        {
            foreach (List<PathNode> group in this.nodeGroups)
            {
                foreach (PathNode node in group)
                {
                    this.AttachLayer(node);
                }
            }
        }

        private void DetachLayers()
        {
            foreach (Layer3 layer in this.layers)
            {
                layer.remove_Removed(new ChangeHandler2(this.OnShapeRemoved));
                layer.remove_Replaced(new ChangeHandler2(this.OnShapeReplaced));
                layer.remove_Changed(new ChangeHandler2(this.OnShapesChanged));
            }
            this.layers.Clear();
        }

        /// <summary>
        /// Nodes without a host canvas are ignored. Each host layer gets the three handlers once,
        /// however many of its nodes are in the groups.
        /// </summary>
        private void AttachLayer(PathNode node)
        {
            if (node != null)
            {
                if (node.GetHostCanvas() != null)
                {
                    if (!(this.layers.Contains(node.GetHostCanvas())))
                    {
                        Layer3 layer = node.GetHostCanvas();
                        this.layers.Add(layer);
                        layer.add_Removed(new ChangeHandler2(this.OnShapeRemoved));
                        layer.add_Replaced(new ChangeHandler2(this.OnShapeReplaced));
                        layer.add_Changed(new ChangeHandler2(this.OnShapesChanged));
                    }
                }
            }
        }

        /// <summary>
        /// Removes the shape from the first group that holds it and stops there. If the shape was a
        /// source, the group's new first node takes its place in sources, so the group keeps a seed
        /// for the next RebuildGroups.
        /// </summary>
        private void OnShapeRemoved(object sender, ShapeEventArgs e)
        {
            foreach (List<PathNode> group in this.nodeGroups)
            {
                if (group.Contains(e.GetShape()))
                {
                    group.Remove(e.GetShape());
                    if (this.sources.Contains(e.GetShape()))
                    {
                        this.sources.Remove(e.GetShape());
                        if (group.Count > 0 && !this.sources.Contains(group[0]))
                        {
                            this.sources.Add(group[0]);
                        }
                    }
                    // Whether a recompute is flagged comes from a stored boolean setting, which
                    // defaults to true.
                    this.needsUpdate = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString2(417595443), true);
                    this.operation.OnShapeChanged(this);
                    break;
                }
            }
            // Once no sources remain there is nothing to mill, so the pending update is cancelled
            // and the container is told the shape changed.
            if (this.sources.Count == 0)
            {
                this.needsUpdate = false;
                base.GetContainer().NotifyChanged(this);
            }
        }

        /// <summary>
        /// Nodes are matched to the replaced shape by z-order, which serves as the node identity
        /// here and in WriteState. A match only marks the sources as modified.
        /// </summary>
        private void OnShapeReplaced(object sender, ShapeEventArgs e)
        {
            if (e.GetShape() != null)
            {
                foreach (List<PathNode> group in this.nodeGroups)
                {
                    foreach (PathNode node in group)
                    {
                        if (node.GetZOrder() == e.GetShape().GetZOrder())
                        {
                            this.sourceModified = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks every changed shape against every group. Each match is dropped from its group and
        /// from sources, the update flag is set from a stored setting, and the operation is
        /// notified.
        /// </summary>
        private void OnShapesChanged(object sender, ShapeEventArgs e)
        {
            foreach (List<PathNode> group in this.nodeGroups)
            {
                foreach (PathNode node in e.GetShapes())
                {
                    PathNode match = this.FindMatchingNode(node, group);
                    if (match != null)
                    {
                        group.Remove(match);
                        if (this.sources.Contains(node))
                        {
                            this.sources.Remove(node);
                        }
                        this.needsUpdate = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString3(871140348), true);
                        if (this.operation != null)
                        {
                            this.operation.OnShapeChanged(this);
                        }
                    }
                }
            }
            // Same empty-sources handling as in OnShapeRemoved.
            if (this.sources.Count == 0)
            {
                this.needsUpdate = false;
                base.GetContainer().NotifyChanged(this);
            }
        }

        private void SetIsVisible(bool value)
        {
            if (this.isVisible != value)
            {
                this.isVisible = value;
            }
        }

        protected override void ApplyDefaults()
        {
            this.UpdateState();
            base.ApplyDefaults();
        }

        /// <summary>
        /// Reloads tool values only when the operation's tool object has changed and is not null.
        /// Example: GetSafeHeight 6 and GetLabel 0 give a radius of 3 and a step-over of 3 × 0.85 =
        /// 2.55. A label of 10 is capped to 6.
        /// </summary>
        public override void UpdateState()
        {
            if (this.operation != null)
            {
                ToolOperation currentTool = this.operation.GetTool();
                if ((object)this.tool != (object)currentTool && currentTool != null)
                {
                    this.tool = (MillTool)currentTool;
                    this.toolRadius = this.tool.GetSafeHeight() / 2;
                    this.stepOver = this.tool.GetLabel();
                    if (this.stepOver == 0)
                    {
                        this.stepOver = this.toolRadius * 0.85;
                    }
                    if (this.stepOver > this.tool.GetSafeHeight())
                    {
                        this.stepOver = this.tool.GetSafeHeight();
                    }
                    this.finishAllowance = this.operation.GetFinishAllowance();
                    this.finishStepOver = this.operation.GetFinishStepOver();
                }
            }
            base.UpdateState();
        }

        /// <summary>
        /// Reacts only to a changed finish allowance while not suspended. The finish step-over is
        /// refreshed with it, and the recompute request is gated by a stored boolean setting that
        /// defaults to true.
        /// </summary>
        public override void UpdateState2()
        {
            if (!this.isSuspended && this.finishAllowance != this.operation.GetFinishAllowance())
            {
                this.finishAllowance = this.operation.GetFinishAllowance();
                this.finishStepOver = this.operation.GetFinishStepOver();
                if (PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.ResolveCachedString(1265196806), true))
                {
                    this.RequestUpdate();
                }
            }
            base.UpdateState2();
        }

        /// <summary>
        /// Refreshes the clipper left from the last compute, if any, and sets the shared
        /// NodeMerger.Changed flag.
        /// </summary>
        protected override void ResetPlotter()
        {
            if (this.clipper != null)
            {
                this.clipper.Refresh();
            }
            NodeMerger.Changed = true;
        }

        /// <summary>
        /// Draws every path mesh once for each array copy of the operation, stepping by the X and Y
        /// spacing. Lighting is switched off while drawing and its previous state is put back
        /// afterwards.
        /// </summary>
        public override void UpdateGeometry()
        {
            if (this.isShown && !this.isSuspended && (this.operation != null))
            {
                this.isDrawing = true;
                bool lighting = this.bufferManager.Device2().IsLightingEnabled();
                this.bufferManager.Device2().SetLightingEnabled(false);
                double offsetX = 0;
                double offsetY = 0;
                // Example: two copies in X and two in Y with spacings 10 and 20 draw at (0,0),
                // (0,20), (10,0) and (10,20).
                for (int copyX = 0; copyX < this.operation.GetCopiesX(); copyX++)
                {
                    offsetY = 0;
                    for (int copyY = 0; copyY < this.operation.GetCopiesY(); copyY++)
                    {
                        // Each copy gets its own translation inside a push/pop pair, so the offset
                        // never carries into the next copy or the caller.
                        this.bufferManager.Device2().PushMatrix();
                        this.bufferManager.Device2().Translate(offsetX, offsetY, 0);
                        this.bufferManager.Device2().ApplyWorld();
                        foreach (BufferSlice mesh in this.pathMeshes)
                        {
                            this.bufferManager.SetIndexData(mesh, this.bufferManager.Device2().GetWorldMatrix());
                        }
                        this.bufferManager.Device2().PopMatrix();
                        offsetY = offsetY + this.operation.GetSpacingY();
                        // With zero spacing every copy would land on the origin. The loop stops
                        // after the first draw there, so two zero spacings draw a single copy.
                        if (offsetX == 0 && offsetY == 0)
                        {
                            break;
                        }
                    }
                    offsetX = offsetX + this.operation.GetSpacingX();
                    if (offsetX == 0 && offsetY == 0)
                    {
                        break;
                    }
                }
                this.bufferManager.Device2().SetLightingEnabled(lighting);
                this.isDrawing = false;
            }
        }

        /// <summary>
        /// Draws the direction arrows only when showDirection is set. The meshes are drawn by
        /// UpdateGeometry.
        /// </summary>
        public override void Invalidate()
        {
            if (this.isShown && !this.isSuspended)
            {
                this.isDrawing = true;
                if (this.showDirection)
                {
                    foreach (ArrowShape arrow in this.arrows)
                    {
                        arrow.Draw();
                    }
                }
                this.isDrawing = false;
            }
        }

        /// <summary>
        /// Full recompute. It regroups the sources, runs the clipper unless suspended, renders and
        /// resubscribes to the layers. While locked it does nothing, and it logs the name and the
        /// elapsed time.
        /// </summary>
        protected override void RefreshAll()
        {
            if (this.isLocked)
            {
                return;
            }
            FileLogger.Write(new object[] { ShapeBody.JoinThree(StringDecoder.ResolveCachedString(1265196828), this.name, StringDecoder.DecodeString(1390533200), 362, 274) });
            DateTime started = LabeledItem.GetNow(444, 389);
            if (!this.isSuspended)
            {
                this.operation.GetWorkbook().Notify(this.name);
            }
            this.highlighted = false;
            this.DetachLayers();
            this.nodeGroups.Clear();
            if (this.operation != null)
            {
                // The tool is fetched again here because BuildPocketPaths and BuildFinishPaths
                // read its mode.
                this.tool = (MillTool)this.operation.GetTool();
            }
            this.RebuildGroups();
            if (this.nodeGroups.Count > 0)
            {
                // isComputing tells RenderSegments to keep the meshes that OnClipperChanged has
                // already built, instead of rebuilding them from toolPaths.
                this.isComputing = true;
                if (!this.isSuspended)
                {
                    this.ComputeToolPaths();
                }
                else
                {
                    // While suspended the clipper is not run. The old buffers are dropped so that
                    // RenderSegments rebuilds them from the current toolPaths.
                    this.ReleaseBuffers();
                }
                if (!this.isSuspended)
                {
                    this.operation.GetWorkbook().Notify(this.name);
                }
                this.RenderSegments();
                this.isComputing = false;
                // RebuildGroups has already subscribed, and AttachLayer skips layers it knows, so
                // this call adds no duplicate handlers.
                this.AttachLayers();
            }
            TimeSpan elapsed = PaperFrame.Subtract(LabeledItem.GetNow(387, 442), started, 407, 447);
            // Logs the elapsed time as hours, minutes, seconds and milliseconds with text
            // separators.
            FileLogger.Write(new object[] { StringDecoder.DecryptString4(1188681505) + ClearableTextBox.GetHours(ref elapsed, 339, 311) + StringDecoder.DecryptString2(920046913) + ExportOptions.GetMinutes(ref elapsed, 76, 94) + StringDecoder.DecryptString4(1188681514) + GeometryBuilder.GetSeconds(ref elapsed, 163, 162) + StringDecoder.DecryptString2(920046913) + elapsed.Milliseconds });
            if (!this.isSuspended)
            {
                this.operation.GetWorkbook().HideAll();
            }
        }

        /// <summary>
        /// Drops the old layer subscriptions before regrouping, so layers that host no grouped node
        /// stop sending events. The isVisible flag is passed to SplitPaths.
        /// </summary>
        private void RebuildGroups()
        {
            this.DetachLayers();
            this.nodeGroups.Clear();
            if (this.sources.Count > 0)
            {
                this.nodeGroups = PathNode.SplitPaths(this.sources, this.isVisible);
            }
            this.AttachLayers();
        }

        protected override void RenderSegments()
        {
            // Rebuilds meshes and arrows from toolPaths when suspended, or when meshes exist and
            // no compute is running. During a compute the streamed meshes are kept.
            if (this.isSuspended || (this.pathMeshes != null && !this.isComputing))
            {
                foreach (BufferSlice mesh in this.pathMeshes)
                {
                    this.bufferManager.ReleaseMesh(mesh);
                }
                this.pathMeshes.Clear();
                foreach (ArrowShape arrow in this.arrows)
                {
                    arrow.Dispose();
                }
                this.arrows.Clear();
                foreach (Polyline3D path in this.toolPaths)
                {
                    // Polylines with fewer than two points get no mesh; AddArrows skips them too.
                    if (path.Count > 1)
                    {
                        this.pathMeshes.Add(this.bufferManager.CreateMeshFromPoints(path, this.highlighted ? ShapeElement.HighlightColor : this.color));
                    }
                    this.AddArrows(path);
                }
            }
            base.RenderSegments();
        }

        /// <summary>
        /// Recolours the existing meshes and arrows in place instead of rebuilding their geometry.
        /// </summary>
        protected override void UpdateColors()
        {
            foreach (BufferSlice mesh in this.pathMeshes)
            {
                this.bufferManager.SetVertexColor(mesh, this.displayColor);
            }
            foreach (ArrowShape arrow in this.arrows)
            {
                arrow.SetColor(this.displayColor);
            }
            base.UpdateColors();
        }

        /// <summary>
        /// Puts one arrow at the middle segment of a path, pointing toward that segment's end.
        /// Example: 5 points give first = 1 and second = 2, so the arrow sits halfway between
        /// points 1 and 2. With 2 or 3 points it uses points 0 and 1.
        /// </summary>
        private void AddArrows(Polyline3D path)
        {
            if (path.Count > 1)
            {
                int first = path.Count / 2 - 1;
                int second = first + 1;
                if (first < 0)
                {
                    first = 0;
                }
                if (second >= path.Count)
                {
                    first -= 1;
                }
                second = first + 1;
                if (this.arrows == null)
                {
                    this.arrows = new List<ArrowShape>();
                }
                this.arrows.Add(new ArrowShape(Point3DExtensions.Midpoint(path[first], path[second]), path[second], this.highlighted ? ShapeElement.HighlightColor : this.color, this.bufferManager));
            }
        }

        /// <summary>
        /// Runs one full offset pass. It clears the old meshes, arrows and paths, settles the
        /// radius and step-over, runs the clipper with streaming output, and then builds ordered
        /// pocket and finish paths with their arrows.
        /// </summary>
        private void ComputeToolPaths()
        {
            if (this.operation != null)
            {
                this.operation.GetWorkbook().ShowAll();
            }
            if (this.pathMeshes == null)
            {
                this.pathMeshes = new List<BufferSlice>();
            }
            foreach (BufferSlice mesh in this.pathMeshes)
            {
                this.bufferManager.ReleaseMesh(mesh);
            }
            this.pathMeshes.Clear();
            if (this.arrows != null)
            {
                foreach (ArrowShape arrow in this.arrows)
                {
                    arrow.Dispose();
                }
            }
            else
            {
                this.arrows = new List<ArrowShape>();
            }
            this.arrows.Clear();
            if (this.toolPaths == null)
            {
                this.toolPaths = new List<Polyline3D>();
            }
            this.toolPaths.Clear();
            this.operation.GetWorkbook().Filter().Device2().Render();
            // The stored values come first, so user-set values apply when useToolSettings is off.
            // The block below overrides them from the tool otherwise.
            this.toolRadius = this.storedRadius;
            this.stepOver = this.storedStepOver;
            if (this.useToolSettings)
            {
                this.tool = (MillTool)this.operation.GetTool();
                this.toolRadius = this.tool.GetSafeHeight() / 2;
                this.stepOver = this.tool.GetLabel();
                if (this.stepOver == 0)
                {
                    this.stepOver = this.toolRadius * 0.85;
                }
                if (this.stepOver > this.tool.GetSafeHeight())
                {
                    this.stepOver = this.tool.GetSafeHeight();
                }
            }
            // Fallback chain for a step-over still at zero: use the radius, and if that is also
            // zero, use 6.
            if (this.stepOver == 0)
            {
                this.stepOver = this.toolRadius;
            }
            if (this.stepOver == 0)
            {
                this.stepOver = 6;
            }
            // Only the first compute copies the effective values into the stored ones. Later
            // computes keep whatever the user set.
            if (!this.toolSettingsStored)
            {
                this.storedRadius = this.toolRadius;
                this.storedStepOver = this.stepOver;
                this.toolSettingsStored = true;
            }
            double step = this.stepOver;
            double firstStep = this.stepOver;
            // A positive finish allowance replaces the step-over as the first step given to the
            // clipper. Example: allowance 0.5 with step-over 2.55 passes 0.5 and then 2.55.
            if (this.finishAllowance > 0)
            {
                firstStep = this.finishAllowance;
            }
            this.lastPumpTime = PathShape.GetRandomSeed(95, 72);
            this.offsetPaths.Clear();
            this.outlinePaths.Clear();
            this.clipper = new PolygonClipper();
            // The handler is attached only for the Arrange call, so partial results arrive in
            // OnClipperChanged while it runs. It is detached right after.
            this.clipper.add_Changed(new BuildHandler(this.OnClipperChanged));
            List<Polygon2> polygons = this.ToPolygons(this.nodeGroups);
            MeshExtensions.ApplyFlagToAll(polygons, this.clockwise);
            // The clipper gets the tool diameter (twice the radius) and the outline flag.
            // outlinePaths is taken from its scratch outline.
            this.offsetPaths.AddRange(this.clipper.Arrange(polygons, this.toolRadius * 2, firstStep, step, this.includeOutline));
            this.outlinePaths.AddRange(this.clipper.get_ScratchOutline());
            this.clipper.remove_Changed(new BuildHandler(this.OnClipperChanged));
            this.leftOutlines = this.clipper.get_LeftOutline();
            this.rightOutlines = this.clipper.get_RightOutline();
            this.operation.GetWorkbook().Filter().Device2().Render();
            this.BuildPocketPaths();
            this.BuildFinishPaths();
            // Arrows are added only for pocket and finish paths. The streamed toolPaths get none
            // until the next RenderSegments.
            foreach (Polygon2 path in this.pocketPaths)
            {
                this.AddArrows(path.ToPoints());
            }
            foreach (Polygon2 path in this.finishPaths)
            {
                this.AddArrows(path.ToPoints());
            }
        }

        /// <summary>
        /// Handles each partial result from the clipper. Every non-empty path is turned to the
        /// chosen direction and given a mesh at once, so progress shows while Arrange runs.
        /// </summary>
        private void OnClipperChanged(object sender, ItemListEventArgs e)
        {
            List<Polyline3D> paths = MeshExtensions.ConvertToKeys(e.Items);
            foreach (Polyline3D path in paths)
            {
                if (path.Count > 0)
                {
                    if (this.clockwise)
                    {
                        PointListExtensions.EnsureClockwise(path);
                    }
                    else
                    {
                        PointListExtensions.EnsureCounterClockwise(path);
                    }
                    if (this.pathMeshes != null)
                    {
                        this.pathMeshes.Add(this.bufferManager.CreateMeshFromPoints(path, this.highlighted ? ShapeElement.HighlightColor : this.color));
                    }
                }
            }
            // At most once per 250 units of the GetRandomSeed value, the view is rendered and
            // pending UI events are processed, so the window stays responsive during long offsets.
            if (PathShape.GetRandomSeed(348, 331) - this.lastPumpTime > 250)
            {
                this.operation.GetWorkbook().Filter().Device2().Render();
                DispatcherPump.DoEvents();
                this.lastPumpTime = PathShape.GetRandomSeed(298, 317);
            }
            this.toolPaths.AddRange(paths);
        }

        /// <summary>
        /// Orders the offset paths into pocket paths and sets whether their list is reversed. It
        /// shows a status text with short delays around the work.
        /// </summary>
        private void BuildPocketPaths()
        {
            bool reverse = this.clockwise;
            this.operation.GetWorkbook().Notify(DocumentManager.Instance.Translate((object)StringDecoder.DecodeString4(978986802)));
            TimerHelper.Delay(100);
            if (ShapeElement.KeepSourceOrder)
            {
                this.pocketPaths = new List<Polygon2>();
                this.pocketPaths.AddRange(MeshExtensions.ProjectItems(this.offsetPaths));
            }
            else
            {
                // Without KeepSourceOrder, reversal follows the tool mode. Climb uses the
                // direction flag, Conventional its opposite, and Default always reverses. For
                // non-Default modes the result is flipped again when the operation is not climb
                // milling. Example: clockwise, Conventional and no climb give false, which flips
                // to true.
                List<SceneNode> groups = PolygonClipper.WrapGroups(MeshExtensions.ProjectItems(this.offsetPaths));
                if (this.tool.GetIsActive() == LayoutKind.Climb)
                {
                    reverse = this.clockwise;
                }
                if (this.tool.GetIsActive() == LayoutKind.Conventional)
                {
                    reverse = !this.clockwise;
                }
                if (this.tool.GetIsActive() == LayoutKind.Default)
                {
                    reverse = true;
                }
                if (!this.operation.IsClimbMilling() && this.tool.GetIsActive() != LayoutKind.Default)
                {
                    reverse = !reverse;
                }
                this.pocketPaths = PolygonClipper.FlattenWrappers(groups, true);
            }
            if (reverse)
            {
                this.pocketPaths.Reverse();
            }
            // Merging runs after any reversal, so it sees the final order. IsClosed2 is then
            // called on every path with the direction flag.
            MeshExtensions.MergeNearestPoints(this.pocketPaths);
            foreach (Polygon2 path in this.pocketPaths)
            {
                path.IsClosed2(this.clockwise);
            }
            TimerHelper.Delay(100);
            this.operation.GetWorkbook().HideAll();
        }

        /// <summary>
        /// Orders the outline paths into finish paths. With KeepSourceOrder they stay in source
        /// order; otherwise they are flattened with a climb flag.
        /// </summary>
        private void BuildFinishPaths()
        {
            this.operation.GetWorkbook().Notify(DocumentManager.Instance.Translate((object)StringDecoder.DecodeString3(1596659331)));
            TimerHelper.Delay(100);
            if (ShapeElement.KeepSourceOrder)
            {
                this.finishPaths = new List<Polygon2>();
                this.finishPaths.AddRange(MeshExtensions.ProjectItems(this.outlinePaths));
            }
            else
            {
                List<SceneNode> groups = PolygonClipper.WrapGroups(MeshExtensions.ProjectItems(this.outlinePaths));
                // Starts from the operation's climb setting and inverts it for Conventional tools.
                bool climb = this.operation.IsClimbMilling();
                if (this.tool.GetIsActive() == LayoutKind.Conventional)
                {
                    climb = !this.operation.IsClimbMilling();
                }
                this.finishPaths = PolygonClipper.FlattenWrappersWithFlags(groups, climb, true);
            }
            MeshExtensions.MergeNearestPoints(this.finishPaths);
            // IsClosed2 with the direction flag is applied to finish paths only in Default mode.
            if (this.tool.GetIsActive() == LayoutKind.Default)
            {
                foreach (Polygon2 path in this.finishPaths)
                {
                    path.IsClosed2(this.clockwise);
                }
            }
            TimerHelper.Delay(100);
            this.operation.GetWorkbook().HideAll();
        }

        /// <summary>
        /// Indices 3 and 4 (stored radius and step-over) go into this list when tool settings are
        /// used, and into GetExtendedOrder otherwise. Each index appears in exactly one of the two
        /// lists.
        /// </summary>
        public override int[] GetDisplayOrder()
        {
            if (this.useToolSettings)
            {
                return new int[] { 3, 4 };
            }
            else
            {
                return base.GetDisplayOrder();
            }
        }

        public override int[] GetExtendedOrder()
        {
            List<int> order = new List<int>();
            if (!this.useToolSettings)
            {
                order.AddRange(new int[] { 3, 4 });
            }
            order.AddRange(base.GetExtendedOrder());
            return order.ToArray();
        }

        /// <summary>
        /// Indices 0 to 4 are this class's own properties; any other index goes to the base.
        /// </summary>
        public override object GetPropertyValue(int index)
        {
            switch (index)
            {
                case 0:
                    return this.clockwise;
                case 1:
                    return this.includeOutline;
                case 2:
                    return this.useToolSettings;
                case 3:
                    return this.storedRadius;
                case 4:
                    return this.storedStepOver;
                default:
                    return base.GetPropertyValue(index);
            }
        }

        public override string GetPropertyName(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString2(417595442);
                case 1:
                    return StringDecoder.ResolveCachedString(1265196807);
                case 2:
                    return StringDecoder.DecodeString3(1596659317);
                case 3:
                    return StringDecoder.DecodeString4(978986801);
                case 4:
                    return StringDecoder.DecryptString4(1188681677);
                default:
                    return base.GetPropertyName(index);
            }
        }

        public override int GetPropertyCount()
        {
            return 5 + base.GetPropertyCount();
        }

        /// <summary>
        /// Applies an indexed property and decides whether a recompute is needed. Indices 3 and 4
        /// are handled here only while tool settings are off; otherwise they fall through to the
        /// base.
        /// </summary>
        public override bool SetProperty(int index, object value)
        {
            double newValue = default(double);
            switch (index)
            {
                case 0:
                    // A direction change reorders and reorients the existing offset and outline
                    // results without rerunning the clipper. This needs offsetPaths and
                    // outlinePaths from an earlier compute or load.
                    this.clockwise = (bool)value;
                    this.BuildPocketPaths();
                    this.BuildFinishPaths();
                    this.toolPaths = MeshExtensions.ConvertToKeys(this.pocketPaths);
                    this.toolPaths.AddRange(MeshExtensions.ConvertToKeys(this.finishPaths));
                    this.RenderSegments();
                    return true;
                case 1:
                    this.includeOutline = (bool)value;
                    this.needsUpdate = true;
                    this.RequestUpdate();
                    return true;
                case 2:
                    this.useToolSettings = (bool)value;
                    this.ApplyToolSettings();
                    // A recompute is requested only when the effective tool values differ from the
                    // stored ones.
                    if (this.storedRadius != this.toolRadius || this.storedStepOver != this.stepOver)
                    {
                        this.RequestUpdate();
                    }
                    return false;
                case 3:
                    if (!this.useToolSettings)
                    {
                        // The value is converted with the current stored radius as fallback and
                        // passed through ArcSegment.ApplyTrig. A recompute follows only if the
                        // result differs from the stored radius.
                        newValue = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.storedRadius), 799, 843);
                        if (newValue != this.storedRadius)
                        {
                            this.storedRadius = newValue;
                            this.needsUpdate = true;
                            this.RequestUpdate();
                        }
                        return true;
                    }
                    break;
                case 4:
                    if (!this.useToolSettings)
                    {
                        // Same handling as index 3, using the stored step-over as fallback.
                        newValue = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.storedStepOver), 899, 983);
                        if (newValue != this.storedStepOver)
                        {
                            this.storedStepOver = newValue;
                            this.needsUpdate = true;
                            this.RequestUpdate();
                        }
                        return true;
                    }
                    break;
            }
            return base.SetProperty(index, value);
        }

        /// <summary>
        /// Reloads the radius and step-over from the tool when tool settings are on, capping the
        /// step-over at GetSafeHeight. The zero fallbacks apply either way. Example: radius 3 with
        /// label 0 gives 2.55; radius 0 with label 0 gives 6.
        /// </summary>
        private void ApplyToolSettings()
        {
            if (this.useToolSettings)
            {
                if (this.operation != null)
                {
                    this.tool = (MillTool)this.operation.GetTool();
                    this.toolRadius = this.tool.GetSafeHeight() / 2;
                    this.stepOver = this.tool.GetLabel();
                    if (this.stepOver > this.tool.GetSafeHeight())
                    {
                        this.stepOver = this.tool.GetSafeHeight();
                    }
                }
            }
            if (this.stepOver == 0 && this.toolRadius != 0)
            {
                this.stepOver = this.toolRadius * 0.85;
            }
            if (this.stepOver == 0 && this.toolRadius == 0)
            {
                this.stepOver = 6;
            }
        }

        /// <summary>
        /// Reads one saved value per call. The key selects the field through stateKeys, and unknown
        /// or null keys read nothing.
        /// </summary>
        protected override void ReadState(BinaryReader reader, string key, Document2 document)
        {
            int index;
            if (key != null)
            {
                if (stateKeys == null)
                {
                    Dictionary<string, int> keys = new Dictionary<string, int>(15);
                    keys.Add(StringDecoder.DecodeString3(1596659287), 0);
                    keys.Add(StringDecoder.DecryptString4(1188681676), 1);
                    keys.Add(StringDecoder.ResolveCachedString(1265196804), 2);
                    keys.Add(StringDecoder.DecodeString4(978986800), 3);
                    keys.Add(StringDecoder.DecodeString2(417595445), 4);
                    keys.Add(StringDecoder.DecodeString3(1596659347), 5);
                    keys.Add(StringDecoder.DecryptString4(1188681679), 6);
                    keys.Add(StringDecoder.ResolveCachedString(1265196805), 7);
                    keys.Add(StringDecoder.DecodeString4(978986979), 8);
                    keys.Add(StringDecoder.DecodeString2(417595444), 9);
                    keys.Add(StringDecoder.DecryptString(428062724), 10);
                    keys.Add(StringDecoder.ResolveCachedString(1265196858), 11);
                    keys.Add(StringDecoder.DecryptString2(920046916), 12);
                    keys.Add(StringDecoder.DecodeString3(1596659332), 13);
                    keys.Add(StringDecoder.DecodeText(1401822965), 14);
                    stateKeys = keys;
                }
                if (stateKeys.TryGetValue(key, out index))
                {
                    switch (index)
                    {
                        case 0:
                            this.clockwise = SceneElement.ReadFlag(reader, 248, 209);
                            break;
                        case 1:
                            this.storedStepOver = ValueChangedArgs.ReadDoubleValue(reader, 686, 724);
                            break;
                        case 2:
                            this.storedRadius = ValueChangedArgs.ReadDoubleValue(reader, 496, 394);
                            break;
                        case 3:
                            this.isVisible = SceneElement.ReadFlag(reader, 945, 920);
                            break;
                        case 4:
                            this.useToolSettings = SceneElement.ReadFlag(reader, 233, 192);
                            break;
                        case 5:
                            this.includeOutline = SceneElement.ReadFlag(reader, 726, 767);
                            break;
                        case 6:
                            this.toolRadius = ValueChangedArgs.ReadDoubleValue(reader, 33, 91);
                            break;
                        case 7:
                            this.stepOver = ValueChangedArgs.ReadDoubleValue(reader, 266, 368);
                            break;
                        case 8:
                            this.finishAllowance = ValueChangedArgs.ReadDoubleValue(reader, 903, 1021);
                            break;
                        case 9:
                            this.finishStepOver = ValueChangedArgs.ReadDoubleValue(reader, 535, 621);
                            break;
                        case 10:
                            this.toolPaths = new List<Polyline3D>();
                            PolylineExtensions.ReadPolylines(this.toolPaths, reader);
                            break;
                        case 11:
                            this.offsetPaths = new List<Polygon2>();
                            MeshExtensions.ReadItems(this.offsetPaths, reader);
                            break;
                        case 12:
                            this.pocketPaths = new List<Polygon2>();
                            MeshExtensions.ReadItems(this.pocketPaths, reader);
                            // offsetPaths is rebuilt from the loaded pocket paths so that a later
                            // direction change can reorder them without a compute.
                            this.offsetPaths = MeshExtensions.ProjectItems(this.pocketPaths);
                            break;
                        case 13:
                            this.finishPaths = new List<Polygon2>();
                            MeshExtensions.ReadItems(this.finishPaths, reader);
                            // Likewise, outlinePaths is rebuilt from the loaded finish paths for
                            // BuildFinishPaths.
                            this.outlinePaths = MeshExtensions.ProjectItems(this.finishPaths);
                            break;
                        case 14:
                            {
                                // Reads a count followed by node ids written as z-order in
                                // WriteState. Each id is looked up in the workbook's node index,
                                // so the operation must already be set.
                                int count = MainWindow2.ReadInt(reader, 602, 624);
                                for (int i = 0; i < count; i++)
                                {
                                    int id = reader.ReadInt32();
                                    this.AddPoint(this.operation.GetWorkbook().Layout().GetNodeIndex().FindNode(id));
                                }
                                break;
                            }
                    }
                }
            }
            // Files older than version 2006 always load with isVisible set to true, whatever was
            // read.
            if (Document2.FileVersion < 2006u)
            {
                this.isVisible = true;
            }
        }

        /// <summary>
        /// Writes settings and results as named entries for ReadState to match by key. Pocket paths
        /// are always written under a tag, finish paths only when present, and sources as a count
        /// followed by their z-orders.
        /// </summary>
        protected override void WriteState(BinaryWriter writer)
        {
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.ResolveCachedString(1265197001), this.clockwise);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString(428062725), this.storedStepOver);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString2(417595447), this.storedRadius);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString(1390533220), this.isVisible);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString4(1188681678), this.useToolSettings);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString3(871140154), this.includeOutline);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString4(978986807), this.toolRadius);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeText(1401822920), this.stepOver);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString3(1596659333), this.finishAllowance);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString2(920046981), this.finishStepOver);
            PolylineExtensions.WriteNamedPolylines(writer, StringDecoder.ResolveCachedString(1265197040), this.toolPaths);
            ResourceDisposer.WriteTag(writer, StringDecoder.DecryptString(428062951), 323, 374);
            MeshExtensions.WriteItems(this.pocketPaths, writer);
            if (this.finishPaths != null)
            {
                ResourceDisposer.WriteTag(writer, StringDecoder.DecryptString4(1188681688), 707, 758);
                MeshExtensions.WriteItems(this.finishPaths, writer);
            }
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString(1390533317), this.sources.Count);
            foreach (PathNode node in this.sources)
            {
                IntWriter.Write(writer, node.GetZOrder(), 979, 1001);
            }
        }

        /// <summary>
        /// Collects the pocket paths, plus the finish paths when the finish allowance is not zero.
        /// Each one goes through TransformSegments with y and TransformPath into the given
        /// rectangle.
        /// </summary>
        public override List<Polygon2> GenerateHatchLines(double x, double y, double width, double height)
        {
            List<Polygon2> result = new List<Polygon2>();
            List<Polygon2> paths = new List<Polygon2>();
            if (this.pocketPaths != null)
            {
                paths.AddRange(MeshExtensions.ProjectItems(this.pocketPaths));
            }
            if (this.finishAllowance != 0)
            {
                paths.AddRange(MeshExtensions.ProjectItems(this.finishPaths));
            }
            foreach (Polygon2 path in paths)
            {
                path.TransformSegments(y);
                result.Add(this.TransformPath(path, x, y, width, height));
            }
            return result;
        }

        /// <summary>
        /// Same transform as GenerateHatchLines, but applied to the finish paths only.
        /// </summary>
        public override List<Polygon2> GetSegmentsAlternate(double x, double y, double width, double height)
        {
            List<Polygon2> result = new List<Polygon2>();
            List<Polygon2> paths = new List<Polygon2>();
            if (this.finishPaths != null)
            {
                paths.AddRange(MeshExtensions.ProjectItems(this.finishPaths));
            }
            foreach (Polygon2 path in paths)
            {
                path.TransformSegments(y);
                result.Add(this.TransformPath(path, x, y, width, height));
            }
            return result;
        }

        /// <summary>
        /// Returns the live group list, so changes made by the caller affect this shape.
        /// </summary>
        public List<List<PathNode>> GetGroups2()
        {
            return this.nodeGroups;
        }

        internal static void SetIntegralHeight(System.Windows.Forms.ListBox listBox, bool value, int key1, int key2)
        {
            listBox.IntegralHeight = value;
        }

        internal static bool ColorsDiffer(Color first, Color second, int key1, int key2)
        {
            return first != second;
        }

        internal static bool Point3DEquals(Point3D first, Point3D second, int key1, int key2)
        {
            return first == second;
        }

        /// <summary>
        /// Returns the error's line when key1 XOR key2 equals 5 and its column otherwise. Example:
        /// keys 2 and 7 give the line.
        /// </summary>
        internal static int GetSyntaxErrorCoordinate(Microsoft.Scripting.SyntaxErrorException error, int key1, int key2)
        {
            if ((key2 ^ key1) == 5)
            {
                return error.Line;
            }
            return error.Column;
        }

        internal static void RemoveRowAt(System.Windows.Controls.RowDefinitionCollection rows, int index, int key1, int key2)
        {
            rows.RemoveAt(index);
        }

        internal static void SetPageUnit(System.Drawing.Graphics graphics, System.Drawing.GraphicsUnit unit, int key1, int key2)
        {
            graphics.PageUnit = unit;
        }
    }
}
