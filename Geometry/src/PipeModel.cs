/*
 * Keeps a set of picked path nodes, splits them into chains, and offsets those chains into
 * toolpath polygons over one or more passes. It then turns the polygons into 3D polylines, each
 * with a mesh and a direction arrow, and manages the ramp builders, tab shapes and route overlays
 * it registers with the project. Handlers on the host layers of its nodes keep the segment list in
 * step when shapes are removed, replaced or changed. Settings are read and written through
 * property indexes 0 to 11 and saved as named state entries. GenerateHatchLines produces the
 * polygon levels for a given depth and cuts tabs into them where tabs apply.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class PipeModel : ShapeElement
    {
        /// <summary>
        /// Maps each persisted state key to a case number from 0 to 14. It is shared by every
        /// instance and built on the first ReadState call that gets a non-null key.
        /// </summary>
        private static Dictionary<string, int> stateKeys;

        /// <summary>
        /// Source nodes picked for this element. AddSegment keeps duplicates out, and the layer
        /// handlers remove entries and report ElementEmptied when it becomes empty.
        /// </summary>
        private System.Collections.Generic.List<PathNode> segments;

        /// <summary>
        /// Fallback direction for offset polygons, used when there is no tool or the tool's kind is
        /// neither Climb nor Conventional. It is property index 0.
        /// </summary>
        private bool defaultDirection;

        /// <summary>
        /// Segments grouped by PathNode.SplitPaths. Only RebuildChains replaces it, and the layer
        /// handlers read and trim it.
        /// </summary>
        private System.Collections.Generic.List<System.Collections.Generic.List<PathNode>> chains;

        /// <summary>
        /// Polylines that are drawn. RenderSegments makes one mesh for each, and one arrow for each
        /// that has at least two points.
        /// </summary>
        private System.Collections.Generic.List<Polyline3D> outlines;

        /// <summary>
        /// Mesh slices owned by bufferManager. They must be handed back through ReleaseMesh, which
        /// RenderSegments and Dispose do before dropping them.
        /// </summary>
        private System.Collections.Generic.List<BufferSlice> meshes;

        private System.Collections.Generic.List<ArrowShape> arrows;

        /// <summary>
        /// Chooses the offset side: while it equals leftSide, OffsetNode offsets to the left, and
        /// otherwise to the right. It is property index 1.
        /// </summary>
        private bool offsetInside;

        /// <summary>
        /// Offset distance of the first pass. UpdateState sets it to half the tool's safe height,
        /// and SetProperty ignores values that are not positive.
        /// </summary>
        private double stepOver;

        private bool showPassOptions;

        /// <summary>
        /// Stored as the inverse of IsVisible, and passed negated into SplitPaths when chains are
        /// rebuilt.
        /// </summary>
        private bool hidden;

        /// <summary>
        /// Regenerate falls back to a full RequestRebuild while this list is empty.
        /// </summary>
        private System.Collections.Generic.List<System.Collections.Generic.List<CurveSegment>> curveGroups;

        /// <summary>
        /// Result of ComputeOffsets, or the saved copy read by ReadState. Ramp builders, tabs,
        /// overlays and cachedPaths refer to entries by their position in this list.
        /// </summary>
        private System.Collections.Generic.List<Polygon2> offsetPaths;

        private double toolSize;

        private System.Collections.Generic.List<PathBuilder> rampBuilders;

        private double rampLength;

        private bool rampReverse;

        /// <summary>
        /// Per-depth source polygons filled lazily by GenerateHatchLines. CollectResults sets it to
        /// null so the next call builds it again.
        /// </summary>
        private System.Collections.Generic.List<Polygon2> cachedPaths;

        private double rampDepth;

        /// <summary>
        /// Zero means no tabs. SetProperty stores the absolute value computed by
        /// GeometryBuilder.ComputeAbsolute.
        /// </summary>
        private int tabCount;

        private double tabWidth;

        private double tabHeight;

        private System.Collections.Generic.List<PolygonShape> tabs;

        private System.Collections.Generic.List<RouteOverlay> overlays;

        private System.Collections.Generic.List<Layer3> layers;

        /// <summary>
        /// Recursion state of OffsetNode. It flips at each nesting level and is put back once the
        /// children are done.
        /// </summary>
        private bool leftSide;

        private MillTool tool;

        /// <summary>
        /// Number of offset passes. SetProperty rejects values below 1, and the constructor starts
        /// it at 1.
        /// </summary>
        private int passCount;

        /// <summary>
        /// Offset distance of every pass after the first.
        /// </summary>
        private double passStepOver;

        /// <summary>
        /// Only reads offsetInside and changes no state.
        /// </summary>
        public bool ClearConnectors()
        {
            return offsetInside;
        }

        /// <summary>
        /// Goes through ApplyInside, so a rebuild is requested only when the value actually changes
        /// and the element is already built.
        /// </summary>
        public void SetActive(bool value)
        {
            this.ApplyInside(value);
        }

        public override bool IsVisible
        {
            get
            {
                return !this.hidden;
            }
            set
            {
                this.hidden = !value;
            }
        }

        /// <summary>
        /// Writes hidden directly, so SetLocked(true) has the same effect as setting IsVisible to
        /// false.
        /// </summary>
        public void SetLocked(bool value)
        {
            this.hidden = value;
        }

        public override bool HasNoSegments()
        {
            return this.segments.Count == 0;
        }

        /// <summary>
        /// Returns the live list. Callers that change it change this element's segments.
        /// </summary>
        public override System.Collections.Generic.List<PathNode> GetSegments()
        {
            return this.segments;
        }

        /// <summary>
        /// Step-over, tool size, ramp depth and tab height stay at 0 here. UpdateState fills them
        /// once a tool is current.
        /// </summary>
        public PipeModel(BufferManager owner)
            : base(owner)
        {
            this.kind = ChartState.Pipe;
            // The fallback direction comes from a stored application setting and is true when the
            // setting is absent.
            this.defaultDirection = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString3(871140346), true);
            this.segments = new System.Collections.Generic.List<PathNode>();
            this.chains = new System.Collections.Generic.List<System.Collections.Generic.List<PathNode>>();
            this.layers = new System.Collections.Generic.List<Layer3>();
            this.hidden = false;
            this.outlines = new System.Collections.Generic.List<Polyline3D>();
            this.meshes = new System.Collections.Generic.List<BufferSlice>();
            this.arrows = new System.Collections.Generic.List<ArrowShape>();
            this.offsetInside = true;
            this.curveGroups = new System.Collections.Generic.List<System.Collections.Generic.List<CurveSegment>>();
            this.rampLength = 0.0;
            this.rampBuilders = new System.Collections.Generic.List<PathBuilder>();
            this.rampReverse = false;
            this.tabCount = 0;
            this.tabWidth = 1.0;
            this.tabs = new System.Collections.Generic.List<PolygonShape>();
            this.overlays = new System.Collections.Generic.List<RouteOverlay>();
            this.showPassOptions = true;
            // The display name joins a catalog string, a second string and the next workbook id,
            // so each new instance gets its own number.
            this.name = ShapeBody.JoinThree(DocumentManager.Catalog.GetString((object)StringDecoder.DecodeString4(978986806)), StringDecoder.DecodeString4(978986992), Workbook.NextId().ToString(), 255, 135);
            this.passCount = 1;
        }

        /// <summary>
        /// Layer handlers are detached first so removal events cannot reach this element while it
        /// is being torn down. The lists are set to null afterwards, and RenderSegments skips its
        /// work when meshes is null.
        /// </summary>
        public override void Dispose()
        {
            this.DetachLayers();
            base.Dispose();
            if (this.outlines != null)
            {
                foreach (Polyline3D outline in this.outlines)
                {
                    outline.Clear();
                }
                this.outlines = null;
            }
            if (this.meshes != null)
            {
                foreach (BufferSlice current in this.meshes)
                {
                    this.bufferManager.ReleaseMesh(current);
                }
                this.meshes = null;
            }
            if (this.arrows != null)
            {
                foreach (ArrowShape current2 in this.arrows)
                {
                    current2.Dispose();
                }
                this.arrows = null;
            }
            this.ClearEdges();
            this.ClearMarkers();
            this.IsReady();
        }

        /// <summary>
        /// Takes each ramp builder out of the project's chart elements before disposing it, then
        /// empties the list. ClearMarkers and IsReady do the same for tabs and overlays.
        /// </summary>
        public void ClearEdges()
        {
            foreach (ChartElement current in this.rampBuilders)
            {
                this.project.ChartElements().Remove(current);
                current.Dispose();
            }
            this.rampBuilders.Clear();
        }

        public void ClearMarkers()
        {
            foreach (ChartElement current in this.tabs)
            {
                this.project.ChartElements().Remove(current);
                current.Dispose();
            }
            this.tabs.Clear();
        }

        public void IsReady()
        {
            foreach (ChartElement current in this.overlays)
            {
                this.project.ChartElements().Remove(current);
                current.Dispose();
            }
            this.overlays.Clear();
        }

        public override BufferManager GetOwner()
        {
            return base.GetOwner();
        }

        /// <summary>
        /// Every attachment is moved to the new owner before the base class switches, so they share
        /// the context. Each list is checked for null because Dispose leaves some fields null.
        /// </summary>
        public override void AttachOwner(BufferManager owner)
        {
            if (this.overlays != null)
                foreach (ChartElement current in this.overlays)
                {
                    current.SetContext(owner);
                }
            if (this.tabs != null)
                foreach (ChartElement current2 in this.tabs)
                {
                    current2.SetContext(owner);
                }
            if (this.rampBuilders != null)
                foreach (ChartElement current3 in this.rampBuilders)
                {
                    current3.SetContext(owner);
                }
            base.AttachOwner(owner);
        }

        /// <summary>
        /// Only the buffer manager carries over. Segments and settings are not copied here.
        /// </summary>
        protected override ShapeElement CreateCopy()
        {
            return new PipeModel(this.bufferManager);
        }

        /// <summary>
        /// Outlines here come straight from the chains through BuildOutlines, not from offsets.
        /// This lets the picked paths show before RefreshAll computes the toolpath.
        /// </summary>
        public override void LoadSources(System.Collections.Generic.List<PathNode> sources)
        {
            foreach (PathNode current in sources)
            {
                this.AddSegment(current);
            }
            this.selected = true;
            this.RebuildChains();
            if (this.chains.Count > 0)
            {
                this.outlines = this.BuildOutlines(this.chains);
                this.RenderSegments();
            }
        }

        /// <summary>
        /// Handlers are detached before the segments are cleared. The chains stay as they are until
        /// the next RebuildChains.
        /// </summary>
        public override void Reset()
        {
            this.DetachLayers();
            this.segments.Clear();
        }

        /// <summary>
        /// List.Contains is a linear scan, so the list holds each node at most once, and adding n
        /// nodes costs about n squared comparisons.
        /// </summary>
        public void AddSegment(PathNode segment)
        {
            if (!this.segments.Contains(segment))
            {
                this.segments.Add(segment);
            }
        }

        private void SubscribeChains()
        {
            foreach (System.Collections.Generic.List<PathNode> current in this.chains)
            {
                foreach (PathNode current2 in current)
                {
                    this.SubscribeLayer(current2);
                }
            }
        }

        private void DetachLayers()
        {
            foreach (Layer3 current in this.layers)
            {
                current.Removed -= new ShapeEventHandler(this.OnShapeRemoved);
                current.Replaced -= new ShapeEventHandler(this.OnShapeReplaced);
                current.Changed -= new ShapeEventHandler(this.OnShapesChanged);
            }
            this.layers.Clear();
        }

        /// <summary>
        /// Each host layer is subscribed once and recorded in layers, so DetachLayers can later
        /// remove exactly the handlers added here. A null node or a null host is ignored.
        /// </summary>
        private void SubscribeLayer(PathNode segment)
        {
            if (segment != null)
            {
                if (segment.GetHostCanvas() != null)
                {
                    if (!this.layers.Contains(segment.GetHostCanvas()))
                    {
                        Layer3 layer = segment.GetHostCanvas();
                        this.layers.Add(layer);
                        layer.Removed += new ShapeEventHandler(this.OnShapeRemoved);
                        layer.Replaced += new ShapeEventHandler(this.OnShapeReplaced);
                        layer.Changed += new ShapeEventHandler(this.OnShapesChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Nodes are matched by Z order rather than by reference. In each chain the loop stops
        /// after the first match. If the removed shape was itself a segment, the chain's new first
        /// node is added to segments, so the rest of the chain keeps a source node.
        /// </summary>
        private void OnShapeRemoved(object sender, ShapeEventArgs e)
        {
            foreach (System.Collections.Generic.List<PathNode> current in this.chains)
            {
                for (int i = 0; i < current.Count; i++)
                {
                    PathNode node = current[i];
                    if (node.GetZOrder() == e.GetShape().GetZOrder())
                    {
                        current.Remove(node);
                        if (this.segments.Contains(e.GetShape()))
                        {
                            this.segments.Remove(e.GetShape());
                            if (current.Count > 0 && !this.segments.Contains(current[0]))
                            {
                                this.segments.Add(current[0]);
                            }
                        }
                        // Whether a rebuild stays pending after a removal comes from a stored
                        // setting and is true when the setting is absent.
                        this.pendingUpdate = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString3(1596659321), true);
                        if (this.project != null)
                        {
                            this.project.ElementChanged(this);
                        }
                        break;
                    }
                }
            }
            // This check runs even when nothing matched. If the element was already empty,
            // ElementEmptied is still called here when there is a project.
            if (this.segments.Count == 0 && this.project != null)
            {
                // pendingUpdate is cleared before ElementEmptied, so an empty element is not left
                // waiting for a rebuild.
                this.pendingUpdate = false;
                this.project.ElementEmptied(this);
            }
        }

        /// <summary>
        /// Sets modified when any chain node shares the shape's Z order. The break leaves only the
        /// inner loop, so later chains are still scanned, but they can only set the flag to true
        /// again.
        /// </summary>
        private void OnShapeReplaced(object sender, ShapeEventArgs e)
        {
            if (e.GetShape() == null)
            {
                return;
            }
            foreach (System.Collections.Generic.List<PathNode> current in this.chains)
            {
                foreach (PathNode node in current)
                {
                    if (node.GetZOrder() == e.GetShape().GetZOrder())
                    {
                        this.modified = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// For every pair of chain and changed shape, this removes the matching node and the
        /// segment entry, then calls ElementChanged. With 2 chains and 3 shapes, ElementChanged
        /// runs 6 times, whether or not anything matched.
        /// </summary>
        private void OnShapesChanged(object sender, ShapeEventArgs e)
        {
            foreach (System.Collections.Generic.List<PathNode> current in this.chains)
            {
                foreach (PathNode shape in e.GetShapes())
                {
                    PathNode match = this.FindMatching(shape, current);
                    if (match != null)
                    {
                        current.Remove(match);
                    }
                    if (this.segments.Contains(shape))
                    {
                        this.segments.Remove(shape);
                    }
                    this.pendingUpdate = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString4(978986767), true);
                    if (this.project != null)
                    {
                        this.project.ElementChanged(this);
                    }
                }
            }
            if (this.segments.Count == 0)
            {
                if (this.project != null)
                {
                    this.pendingUpdate = false;
                    this.project.ElementEmptied(this);
                }
            }
        }

        private void ApplyInside(bool value)
        {
            if (this.offsetInside != value)
            {
                this.offsetInside = value;
                if (this.isBuilt)
                {
                    this.RequestRebuild();
                }
            }
        }

        /// <summary>
        /// Tool values are taken first so that base.ApplyDefaults sees the derived sizes.
        /// </summary>
        protected override void ApplyDefaults()
        {
            this.UpdateState();
            base.ApplyDefaults();
        }

        /// <summary>
        /// This only acts when the current tool is non-null and a different object from the stored
        /// one, so earlier user edits survive until the tool changes. With a safe height of 6:
        /// stepOver and passStepOver become 3, toolSize 6, tabWidth 12 and tabHeight 6.
        /// </summary>
        public override void UpdateState()
        {
            if (this.project != null)
            {
                ToolOperation current = this.project.CurrentTool();
                if ((object)this.tool != (object)current && current != null)
                {
                    this.tool = (MillTool)current;
                    this.stepOver = this.tool.GetSafeHeight() / 2.0;
                    this.passStepOver = this.stepOver;
                    this.rampLength = this.tool.Clone();
                    this.toolSize = this.tool.GetSafeHeight();
                    // When tool.Clone() gives 0, reverse ramping is off and the ramp depth is the
                    // safe height. Otherwise both values come from the tool.
                    if (this.tool.Clone() == 0.0)
                    {
                        this.rampReverse = false;
                        this.rampDepth = this.tool.GetSafeHeight();
                    }
                    else
                    {
                        this.rampReverse = this.tool.GetReverse();
                        this.rampDepth = this.tool.GetBaseCount();
                    }
                    this.tabWidth = this.toolSize * 2.0;
                    this.tabHeight = this.toolSize;
                }
            }
            base.UpdateState();
        }

        /// <summary>
        /// Repeats the drawn geometry on a grid of RepeatCountX by RepeatCountY cells. Each cell
        /// pushes a translation, gives the meshes that transform and shifts the bounds of each
        /// attachment. Immediate mode is turned off for the batch and restored afterwards.
        /// </summary>
        public override void UpdateGeometry()
        {
            if (this.renderEnabled && this.project != null)
            {
                this.isUpdating = true;
                bool immediate = this.bufferManager.Device2().GetImmediateMode();
                this.bufferManager.Device2().SetImmediateMode(false);
                double offsetX = 0.0;
                double offsetY = 0.0;
                for (int column = 0; column < this.project.RepeatCountX(); column++)
                {
                    offsetY = 0.0;
                    for (int row = 0; row < this.project.RepeatCountY(); row++)
                    {
                        this.bufferManager.Device2().PushTransform();
                        this.bufferManager.Device2().Translate(offsetX, offsetY, 0.0);
                        this.bufferManager.Device2().ApplyTransform();
                        foreach (BufferSlice current in this.meshes)
                        {
                            this.bufferManager.SetIndexData(current, this.bufferManager.Device2().CurrentTransform());
                        }
                        foreach (ChartElement builder in this.rampBuilders)
                        {
                            System.Windows.Rect bounds = builder.GetBounds();
                            PropertyBag4.OffsetRect(ref bounds, offsetX, offsetY, 362, 316);
                            builder.UpdateBounds(bounds);
                        }
                        foreach (ChartElement tab in this.tabs)
                        {
                            System.Windows.Rect bounds = tab.GetBounds();
                            PropertyBag4.OffsetRect(ref bounds, offsetX, offsetY, 444, 490);
                            tab.UpdateBounds(bounds);
                        }
                        foreach (ChartElement overlay in this.overlays)
                        {
                            System.Windows.Rect bounds = overlay.GetBounds();
                            PropertyBag4.OffsetRect(ref bounds, offsetX, offsetY, 387, 469);
                            overlay.UpdateBounds(bounds);
                        }
                        this.bufferManager.Device2().PopTransform();
                        offsetY += this.project.RepeatSpacingY();
                        // Once a cell leaves both offsets at 0, both loops stop. With zero spacing
                        // in X and Y, only the first cell is drawn. With an X spacing of 10, the
                        // break fires at column 0 only, and column 1 sits at offset 10.
                        if (offsetX == 0.0 && offsetY == 0.0)
                        {
                            break;
                        }
                    }
                    offsetX += this.project.RepeatSpacingX();
                    if (offsetX == 0.0 && offsetY == 0.0)
                    {
                        break;
                    }
                }
                this.bufferManager.Device2().SetImmediateMode(immediate);
                this.isUpdating = false;
            }
        }

        /// <summary>
        /// Arrow bounds are checked again only once the element is built.
        /// </summary>
        public override void Invalidate()
        {
            if (this.renderEnabled)
            {
                this.isUpdating = true;
                if (this.isBuilt)
                {
                    foreach (ArrowShape current in this.arrows)
                    {
                        current.ValidateBounds();
                    }
                }
                this.isUpdating = false;
            }
        }

        /// <summary>
        /// When loading, the offsets and outlines were already read by ReadState, and so were the
        /// attachments. That is why offsets are recomputed and attachments cleared and rebuilt only
        /// when not loading.
        /// </summary>
        protected override void RefreshAll()
        {
            FileLogger.Write(new object[]
                {
                    ShapeBody.JoinThree(StringDecoder.DecodeString4(978986783), this.name, StringDecoder.DecryptString2(920047030), 407, 495)
                });
            System.DateTime started = LabeledItem.GetNow(339, 362);
            if (!this.isLoading)
            {
                this.project.GetWorkbook().Notify(this.name);
            }
            if (this.project != null)
            {
                this.tool = (MillTool)this.project.CurrentTool();
            }
            // Chains must be rebuilt before the offsets, because ComputeOffsets reads this.chains.
            this.RebuildChains();
            if (this.chains.Count > 0 && this.isBuilt)
            {
                if (!this.isLoading)
                {
                    this.ComputeOffsets();
                    this.outlines = this.BuildOutlinePolylines();
                }
                this.RenderSegments();
                if (!this.isLoading)
                {
                    this.ClearEdges();
                    this.ClearMarkers();
                    this.IsReady();
                    this.UpdateAttachments();
                }
            }
            // The elapsed time is logged as hours, minutes, seconds and milliseconds, separated by
            // decoded strings.
            System.TimeSpan elapsed = PaperFrame.Subtract(LabeledItem.GetNow(76, 117), started, 163, 139);
            FileLogger.Write(new object[]
                {
                    StringDecoder.ResolveCachedString(1265196859) + ClearableTextBox.GetHours(ref elapsed, 95, 59) + StringDecoder.DecryptString3(871140103) + ExportOptions.GetMinutes(ref elapsed, 348, 334) + StringDecoder.ResolveCachedString(1265196949) + GeometryBuilder.GetSeconds(ref elapsed, 298, 299) + StringDecoder.DecryptString3(871140103) + elapsed.Milliseconds
                });
            if (!this.isLoading)
            {
                this.project.GetWorkbook().HideAll();
            }
        }

        /// <summary>
        /// Handlers are unsubscribed before the chains change and subscribed again afterwards, so
        /// only layers of nodes in the current chains hold handlers. The negated hidden flag is
        /// passed to SplitPaths.
        /// </summary>
        private void RebuildChains()
        {
            this.DetachLayers();
            this.chains.Clear();
            if (this.segments.Count > 0)
            {
                this.chains = PathNode.SplitPaths(this.segments, !this.hidden);
            }
            this.SubscribeChains();
        }

        /// <summary>
        /// Everything drawn is rebuilt: old meshes are released, arrows are disposed, and each
        /// outline gets a fresh mesh and arrow in the selection color or the base color.
        /// Attachments are reset to the base color.
        /// </summary>
        protected override void RenderSegments()
        {
            if (this.meshes != null)
            {
                foreach (BufferSlice current in this.meshes)
                {
                    this.bufferManager.ReleaseMesh(current);
                }
                this.meshes.Clear();
                foreach (ArrowShape current2 in this.arrows)
                {
                    current2.Dispose();
                }
                this.arrows.Clear();
                foreach (Polyline3D current3 in this.outlines)
                {
                    this.meshes.Add(this.bufferManager.CreateMeshFromPoints(current3, this.selected ? ShapeElement.SelectionColor : this.baseColor));
                    this.AddArrows(current3);
                }
                foreach (ChartElement current4 in this.rampBuilders)
                {
                    current4.SetColor(this.baseColor);
                }
                foreach (ChartElement current5 in this.tabs)
                {
                    current5.SetColor(this.baseColor);
                }
                foreach (ChartElement current6 in this.overlays)
                {
                    current6.SetColor(this.baseColor);
                }
                base.RenderSegments();
            }
        }

        /// <summary>
        /// Applies displayColor to meshes, arrows and all three kinds of attachment, then to the
        /// base class.
        /// </summary>
        protected override void UpdateColors()
        {
            foreach (BufferSlice current in this.meshes)
            {
                this.bufferManager.SetVertexColor(current, this.displayColor);
            }
            foreach (ArrowShape current2 in this.arrows)
            {
                current2.SetColor(this.displayColor);
            }
            foreach (ChartElement current3 in this.rampBuilders)
            {
                current3.SetColor(this.displayColor);
            }
            foreach (ChartElement current4 in this.tabs)
            {
                current4.SetColor(this.displayColor);
            }
            foreach (ChartElement current5 in this.overlays)
            {
                current5.SetColor(this.displayColor);
            }
            base.UpdateColors();
        }

        /// <summary>
        /// Places the arrow on the middle segment, from the segment's midpoint toward its end
        /// point. With 5 points the arrow uses points 1 and 2. With 4 points it also uses 1 and 2.
        /// With 2 points it uses 0 and 1.
        /// </summary>
        private void AddArrows(Polyline3D points)
        {
            if (points.Count > 1)
            {
                int start = points.Count / 2 - 1;
                int end = start + 1;
                if (start < 0)
                {
                    start = 0;
                }
                if (end >= points.Count)
                {
                    start--;
                }
                end = start + 1;
                this.arrows.Add(new ArrowShape(Point3DExtensions.Midpoint(points[start], points[end]), points[end], this.selected ? ShapeElement.SelectionColor : this.baseColor, this.bufferManager));
            }
        }

        /// <summary>
        /// Chain polygons are nested into a tree by WrapGroups, and each root is offset
        /// recursively, starting on the left side. If more than one path results, the paths are
        /// nested again and flattened depth-first with parents before children. The final Reverse
        /// then puts each node's descendants before the node itself.
        /// </summary>
        private void ComputeOffsets()
        {
            System.Collections.Generic.List<Polygon2> polygons = this.CollectPolygons(this.chains);
            System.Collections.Generic.List<SceneNode> list = PolygonClipper.WrapGroups(polygons);
            this.offsetPaths = new System.Collections.Generic.List<Polygon2>();
            this.leftSide = true;
            foreach (SceneNode node in list)
            {
                this.OffsetNode(node);
            }
            if (this.offsetPaths.Count > 1)
            {
                list = PolygonClipper.WrapGroups(this.offsetPaths);
                this.offsetPaths.Clear();
                foreach (SceneNode node2 in list)
                {
                    this.CollectPaths(node2);
                }
            }
            this.offsetPaths.Reverse();
        }

        /// <summary>
        /// Adds the node before its children, which gives a pre-order list.
        /// </summary>
        public void CollectPaths(SceneNode node)
        {
            this.offsetPaths.Add(node.ToSegmentList());
            foreach (SceneNode child in node.Children)
            {
                this.CollectPaths(child);
            }
        }

        /// <summary>
        /// Each pass offsets the results of the previous pass, so the distances add up. With
        /// passCount 3, stepOver 3 and passStepOver 2, the loops lie 3, 5 and 7 from the source.
        /// Every pass's output goes into list, so all rings are kept.
        /// </summary>
        private void OffsetNode(SceneNode node)
        {
            System.Collections.Generic.List<Polygon2> list = new System.Collections.Generic.List<Polygon2>();
            System.Collections.Generic.List<SceneNode> list2 = new System.Collections.Generic.List<SceneNode>();
            list2.Add(node);
            for (int pass = 0; pass < this.passCount; pass++)
            {
                double distance;
                if (pass == 0)
                {
                    distance = this.stepOver;
                }
                else
                {
                    distance = this.passStepOver;
                }
                // The loop count is taken once before the loop while the front of the list is
                // removed and results are added to the end. A pass therefore processes only the
                // loops present when it started.
                int loopCount = list2.Count;
                for (int i = 0; i < loopCount; i++)
                {
                    SceneNode current = list2[0];
                    list2.RemoveAt(0);
                    System.Collections.Generic.List<Polygon2> list3 = new System.Collections.Generic.List<Polygon2>();
                    MeshSlicer slicer = new MeshSlicer();
                    System.Collections.Generic.List<Polygon2> list4 = null;
                    // The left offset is used exactly when offsetInside equals leftSide. For
                    // example, an outside offset on a left level goes right.
                    if (this.offsetInside)
                    {
                        if (this.leftSide)
                        {
                            list4 = slicer.OffsetLeft(current.ToSegmentList(), distance);
                        }
                        else
                        {
                            list4 = slicer.OffsetRight(current.ToSegmentList(), distance);
                        }
                    }
                    else if (this.leftSide)
                    {
                        list4 = slicer.OffsetRight(current.ToSegmentList(), distance);
                    }
                    else
                    {
                        list4 = slicer.OffsetLeft(current.ToSegmentList(), distance);
                    }
                    list3.AddRange(list4);
                    list.AddRange(list3);
                    System.Collections.Generic.List<Polygon2> list5 = new System.Collections.Generic.List<Polygon2>();
                    System.Collections.Generic.List<SceneNode> list6 = new System.Collections.Generic.List<SceneNode>();
                    // Closed results are nested again into groups for the next pass, while each
                    // open result becomes a node of its own.
                    foreach (Polygon2 path in list3)
                    {
                        if (path.IsClosedLoop())
                        {
                            list5.Add(path);
                        }
                        else
                        {
                            list6.Add(new SceneNode(path.ToChain()));
                        }
                    }
                    list2.AddRange(PolygonClipper.WrapGroups(list5));
                    list2.AddRange(list6);
                }
                List<Outline2> list7 = new System.Collections.Generic.List<Outline2>();
                foreach (SceneNode current2 in list2)
                {
                    list7.Add((Outline2)current2);
                }
                // With more than one loop, the nodes are sorted and regrouped into bands before
                // the next pass reads them.
                if (list7.Count > 1)
                {
                    list7 = PolygonClipper.SortSegments(list7);
                    list2 = PolygonClipper.WrapBands(list7);
                }
            }
            // Climb starts from offsetInside and Conventional from its opposite. Either is flipped
            // on a right-side level and flipped again when the project is not climb. For example,
            // Climb with an inside offset on a right level in a non-climb project gives true, then
            // false, then true.
            bool clockwise = this.defaultDirection;
            if (this.tool != null)
            {
                switch (this.tool.GetIsActive())
                {
                    case LayoutKind.Climb:
                        clockwise = this.offsetInside;
                        if (!this.leftSide)
                        {
                            clockwise = !clockwise;
                        }
                        if (!this.project.IsClimb())
                        {
                            clockwise = !clockwise;
                        }
                        break;
                    case LayoutKind.Conventional:
                        clockwise = !this.offsetInside;
                        if (!this.leftSide)
                        {
                            clockwise = !clockwise;
                        }
                        if (!this.project.IsClimb())
                        {
                            clockwise = !clockwise;
                        }
                        break;
                }
            }
            // Each polygon from every pass receives the chosen direction, and a second flag that
            // is true exactly when this level was offset to the left.
            foreach (Polygon2 current3 in list)
            {
                current3.IsClosed2(clockwise);
                current3.IsClosed(this.offsetInside == this.leftSide);
            }
            this.offsetPaths.AddRange(list);
            // Children are offset toward the opposite side. leftSide is restored afterwards so
            // that sibling nodes use the same side as their parent.
            bool previous = this.leftSide;
            this.leftSide = !this.leftSide;
            foreach (SceneNode child in node.Children)
            {
                this.OffsetNode(child);
            }
            this.leftSide = previous;
        }

        /// <summary>
        /// Removes each point equal to the next one. The i-- makes the same index be compared again
        /// after a removal, so a run of A, A, A, B becomes A, B.
        /// </summary>
        private System.Collections.Generic.List<Polyline3D> BuildOutlinePolylines()
        {
            System.Collections.Generic.List<Polyline3D> result = MeshExtensions.ConvertToKeys(this.offsetPaths);
            foreach (Polyline3D current in result)
            {
                for (int i = 0; i < current.Count - 1; i++)
                {
                    if (ChartModel.Point3DEquals(current[i], current[i + 1], 799, 887))
                    {
                        current.RemoveAt(i--);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Overlays exist only while rampLength is 0, and ramps only while it is positive, so the
        /// two never coexist.
        /// </summary>
        private void UpdateOverlays()
        {
            if (this.rampLength > 0.0)
            {
                this.IsReady();
            }
            else
            {
                this.overlays = this.BuildOverlays(this.overlays, this.offsetPaths);
            }
        }

        private void UpdateRamps()
        {
            if (this.rampLength > 0.0)
            {
                this.rampBuilders = this.BuildRamps(this.rampBuilders, this.offsetPaths, this.rampLength, this.rampDepth, this.offsetInside, this.rampReverse);
                return;
            }
            this.ClearEdges();
        }

        private void UpdateTabs()
        {
            if (this.tabCount > 0)
            {
                this.tabs = this.BuildTabs(this.tabs, this.offsetPaths, this.tabCount, this.tabWidth, this.toolSize);
                return;
            }
            this.ClearMarkers();
        }

        /// <summary>
        /// Runs in the order ramps, overlays, tabs. It then treats the workbook as a
        /// ToolpathGenerator and calls Sheets2.
        /// </summary>
        private void UpdateAttachments()
        {
            this.UpdateRamps();
            this.UpdateOverlays();
            this.UpdateTabs();
            ToolpathGenerator generator = this.project.GetWorkbook() as ToolpathGenerator;
            generator.Sheets2();
        }

        /// <summary>
        /// Redraws from the existing offsetPaths without recomputing the offsets.
        /// </summary>
        private void Regenerate()
        {
            if (this.curveGroups.Count == 0)
            {
                this.RequestRebuild();
                return;
            }
            this.outlines = this.BuildOutlinePolylines();
            this.RenderSegments();
            this.UpdateAttachments();
        }

        /// <summary>
        /// Adds indexes 3 and 4 while ramps are on, 6 and 7 while tabs are on, and 10 and 11 while
        /// pass options are off. The base class's indexes come after these.
        /// </summary>
        public override int[] GetExtendedOrder()
        {
            List<int> list = new System.Collections.Generic.List<int>();
            if (this.rampLength > 0.0)
            {
                list.AddRange(new int[]
                    {
                        3,
                        4
                    });
            }
            if (this.tabCount > 0)
            {
                list.AddRange(new int[]
                    {
                        6,
                        7
                    });
            }
            if (!this.showPassOptions)
            {
                list.Add(10);
                list.Add(11);
            }
            list.AddRange(base.GetExtendedOrder());
            return list.ToArray();
        }

        /// <summary>
        /// Indexes 0 to 11 belong to this class. Any other index goes to the base class unchanged,
        /// not shifted by 12.
        /// </summary>
        public override object GetPropertyValue(int index)
        {
            switch (index)
            {
                case 0:
                    return this.defaultDirection;
                case 1:
                    return this.offsetInside;
                case 2:
                    return this.rampLength;
                case 3:
                    return this.rampReverse;
                case 4:
                    return this.rampDepth;
                case 5:
                    return this.tabCount;
                case 6:
                    return this.tabWidth;
                case 7:
                    return this.tabHeight;
                case 8:
                    return this.passCount;
                case 9:
                    return this.showPassOptions;
                case 10:
                    return this.stepOver;
                case 11:
                    return this.passStepOver;
                default:
                    return base.GetPropertyValue(index);
            }
        }

        public override string GetPropertyName(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString4(978986805);
                case 1:
                    return StringDecoder.DecryptString4(1188681515);
                case 2:
                    return StringDecoder.DecodeString2(417595426);
                case 3:
                    return StringDecoder.ResolveCachedString(1265196816);
                case 4:
                    return StringDecoder.DecodeString3(1596659346);
                case 5:
                    return StringDecoder.DecodeString4(978987005);
                case 6:
                    return StringDecoder.DecryptString4(1188681665);
                case 7:
                    return StringDecoder.DecodeString2(417595635);
                case 8:
                    return StringDecoder.ResolveCachedString(1265196856);
                case 9:
                    return StringDecoder.DecodeString3(1596659334);
                case 10:
                    return StringDecoder.DecodeString4(978986806);
                case 11:
                    return StringDecoder.DecryptString4(1188681677);
                default:
                    return base.GetPropertyName(index);
            }
        }

        public override int GetPropertyCount()
        {
            return 12 + base.GetPropertyCount();
        }

        /// <summary>
        /// The (bool) casts need a boxed bool and throw InvalidCastException for any other type.
        /// Cases 0, 1, 3, 4, 6, 7, 10 and 11 return true. Cases 2, 5, 8 and 9 return false, even
        /// after they apply a value.
        /// </summary>
        public override bool SetProperty(int index, object value)
        {
            switch (index)
            {
                case 0:
                    this.defaultDirection = (bool)value;
                    this.Regenerate();
                    return true;
                case 1:
                    this.offsetInside = (bool)value;
                    this.RequestRebuild();
                    if (this.project != null)
                    {
                        this.project.ElementChanged(this);
                    }
                    return true;
                case 2:
                    {
                        double num = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.rampLength), 945, 997);
                        if (num != this.rampLength)
                        {
                            // When ramps are turned on from a length of 0 and tool.Clone() gives
                            // 0, the ramp depth is reset to the tool's safe height.
                            if (this.rampLength == 0.0 && this.tool.Clone() == 0.0)
                            {
                                this.rampDepth = this.tool.GetSafeHeight();
                            }
                            this.rampLength = num;
                            this.Regenerate();
                        }
                        return false;
                    }
                case 3:
                    this.rampReverse = (bool)value;
                    this.ClearEdges();
                    this.RequestRebuild();
                    return true;
                case 4:
                    {
                        double num = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.rampDepth), 233, 189);
                        if (num != this.rampDepth)
                        {
                            this.rampDepth = num;
                            this.ClearEdges();
                            this.RenderSegments();
                            this.UpdateAttachments();
                        }
                        return true;
                    }
                case 5:
                    {
                        int num2 = GeometryBuilder.ComputeAbsolute(ValueConverter.ToInt32(value, this.tabCount), 726, 736);
                        if (num2 != this.tabCount)
                        {
                            this.tabCount = num2;
                            // Tab sizes that are still 0 are taken from the tool: a tool size of 6
                            // gives a width of 12 and a height of 6.
                            if (this.tabWidth == 0.0)
                            {
                                this.tabWidth = this.toolSize * 2.0;
                            }
                            if (this.tabHeight == 0.0)
                            {
                                this.tabHeight = this.toolSize;
                            }
                            this.ClearMarkers();
                            this.Regenerate();
                        }
                        return false;
                    }
                case 6:
                    {
                        double num = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.tabWidth), 33, 117);
                        if (num != this.tabWidth)
                        {
                            this.tabWidth = num;
                            this.ClearMarkers();
                            this.RenderSegments();
                            this.UpdateAttachments();
                        }
                        return true;
                    }
                case 7:
                    {
                        double num = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.tabHeight), 266, 350);
                        // Only positive values are kept, and nothing is rebuilt. The new height
                        // takes effect the next time GenerateHatchLines runs.
                        if (num != this.tabHeight && num > 0.0)
                        {
                            this.tabHeight = num;
                        }
                        return true;
                    }
                case 8:
                    {
                        int num2 = GeometryBuilder.ComputeAbsolute(ValueConverter.ToInt32(value, this.passCount), 903, 945);
                        if (num2 < 1)
                        {
                            return false;
                        }
                        // A changed count removes overlays, ramps and tabs before the rebuild,
                        // because all of them refer to offsetPaths by position.
                        if (num2 != this.passCount)
                        {
                            this.passCount = num2;
                            this.IsReady();
                            this.ClearEdges();
                            this.ClearMarkers();
                            this.RequestRebuild();
                        }
                        return false;
                    }
                case 9:
                    this.showPassOptions = (bool)value;
                    this.RequestRebuild();
                    return false;
                case 10:
                    {
                        double num = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.stepOver), 535, 579);
                        if (num != this.stepOver && num > 0.0)
                        {
                            this.stepOver = num;
                            this.RequestRebuild();
                        }
                        return true;
                    }
                case 11:
                    {
                        // Negative input is made positive, so -2 is stored as 2. Zero is ignored.
                        double num = System.Math.Abs(ValueConverter.ToDouble(value, this.passStepOver));
                        if (num != this.passStepOver && num > 0.0)
                        {
                            this.passStepOver = num;
                            this.RequestRebuild();
                        }
                        return true;
                    }
                default:
                    return base.SetProperty(index, value);
            }
        }

        /// <summary>
        /// A null key, or a key not found in stateKeys, is skipped without reading anything. Cases
        /// 12 to 14 index offsetPaths, so the offset paths (case 11) must be read before them.
        /// WriteState writes them in that order.
        /// </summary>
        protected override void ReadState(System.IO.BinaryReader reader, string key, Document2 source)
        {
            if (key != null)
            {
                int num;
                if (PipeModel.stateKeys == null)
                {
                    System.Collections.Generic.Dictionary<string, int> dictionary = new System.Collections.Generic.Dictionary<string, int>(15);
                    dictionary.Add(StringDecoder.DecodeString3(1596659280), 0);
                    dictionary.Add(StringDecoder.DecryptString4(1188681664), 1);
                    dictionary.Add(StringDecoder.ResolveCachedString(1265196857), 2);
                    dictionary.Add(StringDecoder.DecodeString4(978986804), 3);
                    dictionary.Add(StringDecoder.DecodeString2(417595643), 4);
                    dictionary.Add(StringDecoder.DecodeString3(1596659236), 5);
                    dictionary.Add(StringDecoder.DecryptString4(1188681523), 6);
                    dictionary.Add(StringDecoder.ResolveCachedString(1265197001), 7);
                    dictionary.Add(StringDecoder.DecodeString4(978986983), 8);
                    dictionary.Add(StringDecoder.DecodeString2(417595449), 9);
                    dictionary.Add(StringDecoder.DecryptString(428062724), 10);
                    dictionary.Add(StringDecoder.ResolveCachedString(1265196858), 11);
                    dictionary.Add(StringDecoder.DecryptString2(920046980), 12);
                    dictionary.Add(StringDecoder.DecodeString3(1596659314), 13);
                    dictionary.Add(StringDecoder.DecodeText(1401822921), 14);
                    PipeModel.stateKeys = dictionary;
                }
                if (PipeModel.stateKeys.TryGetValue(key, out num))
                {
                    switch (num)
                    {
                        case 0:
                            {
                                this.offsetInside = reader.ReadBoolean();
                                return;
                            }
                        case 1:
                            {
                                this.stepOver = ValueChangedArgs.ReadDoubleValue(reader, 323, 313);
                                return;
                            }
                        case 2:
                            {
                                this.passCount = reader.ReadInt32();
                                return;
                            }
                        case 3:
                            {
                                this.passStepOver = ValueChangedArgs.ReadDoubleValue(reader, 979, 937);
                                return;
                            }
                        case 4:
                            {
                                this.showPassOptions = reader.ReadBoolean();
                                return;
                            }
                        case 5:
                            {
                                this.hidden = reader.ReadBoolean();
                                return;
                            }
                        case 6:
                            {
                                this.rampLength = ValueChangedArgs.ReadDoubleValue(reader, 279, 365);
                                return;
                            }
                        case 7:
                            {
                                this.defaultDirection = reader.ReadBoolean();
                                return;
                            }
                        // Cases 8 and 9 both look nodes up by id with FindNode. WriteState stores
                        // each segment's Z order value as that id.
                        case 8:
                            {
                                int id = reader.ReadInt32();
                                this.AddSegment(this.project.GetWorkbook().Layout().Nodes().FindNode(id));
                                return;
                            }
                        case 9:
                            {
                                int count = reader.ReadInt32();
                                int num2 = 0;
                                while (num2 < count)
                                {
                                    this.AddSegment(this.project.GetWorkbook().Layout().Nodes().FindNode(reader.ReadInt32()));
                                    num2++;
                                }
                                return;
                            }
                        case 10:
                            {
                                this.outlines = new System.Collections.Generic.List<Polyline3D>();
                                PolylineExtensions.ReadPolylines(this.outlines, reader);
                                return;
                            }
                        case 11:
                            {
                                this.offsetPaths = new System.Collections.Generic.List<Polygon2>();
                                MeshExtensions.ReadItems(this.offsetPaths, reader);
                                return;
                            }
                        case 12:
                            {
                                // The count is always present. Length, reverse flag, depth and
                                // tool size follow only when the count is positive. Builder i is
                                // bound to offsetPaths[i] by position.
                                int count = reader.ReadInt32();
                                if (count > 0)
                                {
                                    this.rampLength = ValueChangedArgs.ReadDoubleValue(reader, 525, 631);
                                    this.rampReverse = reader.ReadBoolean();
                                    this.rampDepth = ValueChangedArgs.ReadDoubleValue(reader, 812, 854);
                                    this.toolSize = ValueChangedArgs.ReadDoubleValue(reader, 177, 203);
                                    int i = 0;
                                    while (i < count)
                                    {
                                        PathBuilder builder = new PathBuilder(this.bufferManager);
                                        builder.SetSegments(this.offsetPaths[i]);
                                        builder.Load(reader);
                                        this.rampBuilders.Add(builder);
                                        builder.SetTag(this);
                                        this.project.ChartElements().Add(builder);
                                        i++;
                                    }
                                }
                                return;
                            }
                        case 13:
                            {
                                int count = reader.ReadInt32();
                                if (count > 0)
                                {
                                    this.tabCount = reader.ReadInt32();
                                    this.tabWidth = ValueChangedArgs.ReadDoubleValue(reader, 944, 970);
                                    this.tabHeight = ValueChangedArgs.ReadDoubleValue(reader, 41, 83);
                                    int i = 0;
                                    while (i < count)
                                    {
                                        PolygonShape tab = new PolygonShape(this.bufferManager);
                                        // Each tab is loaded before it is bound, because
                                        // DragIndex, which selects its offset path, is read from
                                        // the tab's own saved data.
                                        tab.Load(reader);
                                        tab.Segments(this.offsetPaths[tab.DragIndex()]);
                                        this.tabs.Add(tab);
                                        tab.SetTag(this);
                                        tab.RebuildBuffers();
                                        this.project.ChartElements().Add(tab);
                                        i++;
                                    }
                                }
                                return;
                            }
                        case 14:
                            {
                                int count = reader.ReadInt32();
                                int num3 = 0;
                                while (num3 < count)
                                {
                                    RouteOverlay overlay = new RouteOverlay(this.bufferManager);
                                    // The route is set before LoadState, so each overlay loads
                                    // against offset path number num3.
                                    overlay.Route = this.offsetPaths[num3];
                                    overlay.LoadState(reader);
                                    this.overlays.Add(overlay);
                                    overlay.SetTag(this);
                                    this.project.ChartElements().Add(overlay);
                                    num3++;
                                }
                                return;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Values are written as named entries. Outlines are always written, and offset paths only
        /// when they exist. The ramp, tab and overlay blocks each start with a count.
        /// </summary>
        protected override void WriteState(System.IO.BinaryWriter writer)
        {
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeText(1401822800), this.offsetInside);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString3(1596659335), this.stepOver);
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString2(920046983), this.passCount);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.ResolveCachedString(1265196862), this.passStepOver);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString(428062955), this.showPassOptions);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString2(417595446), this.hidden);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString(1390533316), this.rampLength);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString4(1188681512), this.defaultDirection);
            PolylineExtensions.WriteNamedPolylines(writer, StringDecoder.DecodeString4(978986811), this.outlines);
            if (this.offsetPaths != null)
            {
                MeshExtensions.WriteNamedItems(writer, StringDecoder.DecryptString(428062964), this.offsetPaths);
            }
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString2(417595431), this.rampBuilders.Count);
            // The ramp count is always written, and builder data is written only when that count
            // is above zero. Reading depends on the count being above zero, so the two
            // checks must agree.
            if (this.rampBuilders.Count > 0)
            {
                MeshSlicer.WriteDouble(writer, this.rampLength, 496, 396);
                MeasureInputWindow.WriteFlag(writer, this.rampReverse, 238, 165);
                MeshSlicer.WriteDouble(writer, this.rampDepth, 692, 712);
                MeshSlicer.WriteDouble(writer, this.toolSize, 464, 428);
                using (System.Collections.Generic.List<PathBuilder>.Enumerator enumerator = this.rampBuilders.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        enumerator.Current.Save(writer);
                    }
                }
            }
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString3(1596659314), this.tabs.Count);
            // The tab count written here is the number of tab shapes, and the body is written only
            // when that count is above zero. Reading depends on that count, so the two must agree.
            if (this.tabs.Count > 0)
            {
                IntWriter.WriteInt(writer, this.tabCount, 361, 339);
                MeshSlicer.WriteDouble(writer, this.tabWidth, 851, 815);
                MeshSlicer.WriteDouble(writer, this.tabHeight, 584, 564);
                using (System.Collections.Generic.List<PolygonShape>.Enumerator enumerator2 = this.tabs.GetEnumerator())
                {
                    while (enumerator2.MoveNext())
                    {
                        PolygonShape current = enumerator2.Current;
                        current.Save(writer);
                    }
                }
            }
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString4(1188681527), this.overlays.Count);
            if (this.overlays.Count > 0)
            {
                using (System.Collections.Generic.List<RouteOverlay>.Enumerator enumerator3 = this.overlays.GetEnumerator())
                {
                    while (enumerator3.MoveNext())
                    {
                        enumerator3.Current.SaveState(writer);
                    }
                }
            }
            // Segments are saved last, as a count followed by the Z order of each node.
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeText(1401822965), this.segments.Count);
            foreach (PathNode current2 in this.segments)
            {
                writer.Write(current2.GetZOrder());
            }
        }

        /// <summary>
        /// Setting the cache to null makes the next GenerateHatchLines call rebuild its source
        /// polygons.
        /// </summary>
        public override void CollectResults()
        {
            this.cachedPaths = null;
        }

        /// <summary>
        /// Source polygons come from the ramp builders when there are any, and otherwise from the
        /// overlays. Tabs are cut only when tabCount is positive and depth lies below the surface
        /// height plus tabHeight. With a surface of 10 and a tab height of 3, a depth of 12 cuts
        /// tabs and a depth of 13 does not.
        /// </summary>
        public override System.Collections.Generic.List<Polygon2> GenerateHatchLines(double top, double depth, double spacing, double angle)
        {
            System.Collections.Generic.List<Polygon2> list = new System.Collections.Generic.List<Polygon2>();
            if (this.rampBuilders.Count != 0)
            {
                if (this.cachedPaths == null)
                {
                    this.cachedPaths = this.CollectBuilderPaths(this.rampBuilders, this.offsetPaths);
                }
            }
            else
            {
                if (this.cachedPaths == null)
                {
                    this.cachedPaths = new System.Collections.Generic.List<Polygon2>();
                    foreach (RouteOverlay current in this.overlays)
                    {
                        this.cachedPaths.Add(current.IsActive().SplitAt(current.IsVisible(), current.GetTag()));
                    }
                }
                if (this.tabCount > 0 && depth < this.project.SurfaceHeight() + this.tabHeight)
                {
                    double tabTop = this.project.SurfaceHeight() + this.tabHeight;
                    for (int i = 0; i < this.offsetPaths.Count; i++)
                    {
                        // cachedPaths must hold one entry per offset path, in the same order. The
                        // entry is cloned, so the cache stays unchanged on this branch.
                        Polygon2 path = this.cachedPaths[i].Clone();
                        bool clockwise = this.defaultDirection;
                        if (this.tool.GetIsActive() != LayoutKind.None)
                        {
                            clockwise = path.HasSingleSegment();
                        }
                        // A single large arc is split into two half arcs through the point 2 ×
                        // radius to the left of its start. A start at (10, 0) with radius 5 uses
                        // the opposite point (0, 0).
                        if (path.Count == 1 && path[0].IsLargeArc)
                        {
                            Polygon2 circle = new Polygon2();
                            Point3D start = path[0].GetStartPoint();
                            circle.Add(new ArcSegment(path[0].GetStartPoint(), path[0].GetCenterPoint(), new Point3D(ScriptPanel2.ReadPointX(ref start, 1005, 968) - path[0].Radius * 2.0, PropertyEditorWindow.ReadPointY(ref start, 862, 878), PageSummaryComparer.GetZ(ref start, 849, 828)), clockwise, null));
                            Point3D opposite = path[0].GetStartPoint();
                            circle.Add(new ArcSegment(new Point3D(ScriptPanel2.ReadPointX(ref opposite, 441, 412) - path[0].Radius * 2.0, PropertyEditorWindow.ReadPointY(ref opposite, 403, 419), PageSummaryComparer.GetZ(ref opposite, 375, 282)), path[0].GetCenterPoint(), path[0].GetStartPoint(), clockwise, null));
                            path = circle;
                        }
                        path.TransformSegments(depth);
                        System.Collections.Generic.List<PolygonShape> pathTabs = new System.Collections.Generic.List<PolygonShape>();
                        foreach (PolygonShape tab in this.tabs)
                        {
                            // Tabs are matched to this path by object identity. Short-lived copies
                            // are positioned at the tab's X and Y at this depth and disposed once
                            // ApplyTabs has used them.
                            if ((object)tab.IsActive() == (object)this.offsetPaths[i])
                            {
                                PolygonShape copy = new PolygonShape(this.bufferManager);
                                copy.Segments(path);
                                Point3D position = tab.CurrentPoint();
                                copy.BeginDrag(new Point3D(ScriptPanel2.ReadPointX(ref position, 850, 887), PropertyEditorWindow.ReadPointY(ref position, 865, 849), depth), this.tabWidth, this.toolSize);
                                pathTabs.Add(copy);
                            }
                        }
                        if (pathTabs.Count > 0)
                        {
                            list.AddRange(this.ApplyTabs(pathTabs, path, depth, tabTop));
                            foreach (PolygonShape copy in pathTabs)
                            {
                                copy.Dispose();
                            }
                        }
                        else
                        {
                            list.Add(path);
                        }
                    }
                    // The first polygon in the whole list is levelled from top, and every later
                    // one from the tab top.
                    System.Collections.Generic.List<Polygon2> levels = new System.Collections.Generic.List<Polygon2>();
                    bool first = true;
                    foreach (Polygon2 current2 in list)
                    {
                        if (first)
                        {
                            levels.Add(this.BuildLevel(current2, top, depth, spacing, angle));
                            first = false;
                        }
                        else
                        {
                            levels.Add(this.BuildLevel(current2, tabTop, depth, spacing, angle));
                        }
                    }
                    return levels;
                }
            }
            // On this branch the cached polygons themselves are moved to the given depth, not
            // clones.
            foreach (Polygon2 current3 in this.cachedPaths)
            {
                current3.TransformSegments(depth);
                list.Add(this.BuildLevel(current3, top, depth, spacing, angle));
            }
            return list;
        }

        /// <summary>
        /// Returns the live chain list, which RebuildChains replaces on each refresh.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.List<PathNode>> GetGroups()
        {
            return this.chains;
        }

        /// <summary>
        /// StringDecoder.Initialize runs once, before the type's static members are first used.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        static PipeModel()
        {
            StringDecoder.Initialize();
        }

        internal static bool ColorsDiffer(System.Drawing.Color first, System.Drawing.Color second, int key1, int key2)
        {
            return first != second;
        }

        /// <summary>
        /// Returns -1, 0 or 1. Math.Sign throws ArithmeticException for NaN. key1 and key2 are not
        /// used.
        /// </summary>
        internal static int SignOf(double value, int key1, int key2)
        {
            return System.Math.Sign(value);
        }
    }
}
