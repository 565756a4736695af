/*
 * Turns a set of selected path nodes into drill points spaced along their contours, and draws one
 * marker shape for each point. LoadSources and TrackPoint collect unique sources. RegroupSources
 * splits the sources into connected groups and subscribes to the layers that host them. RefreshAll
 * fills in a default spacing from the tool, then calls BuildHoles, which sorts groups into closed
 * and open ones, turns them into outlines (optionally through an OrthogonalRouter), samples points
 * in AddHoles and orders them in SortHoles. Layer events prune groups and sources and ask the job
 * to update, and the element removes itself once no source remains. Indexed properties and
 * ReadState/WriteState expose and persist the same settings, and every change requests a rebuild.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class DrillToolpath2 : ShapeElement
    {
        /// <summary>
        /// Current drill operation. SetOperation and AddHoles copy it onto each marker as a
        /// ShapeState.
        /// </summary>
        TORVITRO.Cam.DrillOperation operation;
        double startDepth;
        double finalDepth;
        double peckDepth;
        /// <summary>
        /// Marker shapes, one per sampled point. This element owns them: DisposeShapes disposes and
        /// drops them before every rebuild.
        /// </summary>
        List<GeometricShape> holeShapes;
        /// <summary>
        /// Distance between holes along an outline. -1 means unset, and RefreshAll replaces it with
        /// a value derived from the tool.
        /// </summary>
        double spacing;
        /// <summary>
        /// Selected source nodes. TrackPoint keeps them unique, and WriteState saves them by
        /// z-order.
        /// </summary>
        List<PathNode> sources;
        /// <summary>
        /// Connected runs of sources produced by PathNode.SplitPaths. Layer events remove nodes
        /// from these lists in place.
        /// </summary>
        List<List<PathNode>> groups;
        /// <summary>
        /// Layers whose Removed, Replaced and Changed events are subscribed. This list is kept so
        /// DetachLayers can unsubscribe exactly those layers.
        /// </summary>
        List<Layer3> layers;
        /// <summary>
        /// Sampled drill points, in machining order once SortHoles has run. The points are
        /// persisted with the element.
        /// </summary>
        List<Point3D> holes;
        bool isVisible;
        bool repeatLayout;
        bool useAlternate;
        bool hasClosedGroups;
        bool evenSpacing;
        bool useRouter;
        /// <summary>
        /// Y band within which SortHoles treats points as one row. Zero or less falls back to
        /// CurveGeometry.Tolerance.
        /// </summary>
        double rowTolerance;

        /// <summary>
        /// Returns the current drill operation.
        /// </summary>
        public TORVITRO.Cam.DrillOperation ClearConnectors()
        {
            return this.operation;
        }

        /// <summary>
        /// Returns the stored start depth.
        /// </summary>
        public double ClearEdges()
        {
            return startDepth;
        }

        public override bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; }
        }

        public override List<PathNode> GetSegments()
        {
            return sources;
        }

        /// <summary>
        /// Starts as a drilling operation with router, alternate routing, repeat layout and even
        /// spacing all on. Spacing starts at the -1 sentinel so the first RefreshAll derives it
        /// from the tool. The name is a translated prefix followed by a fresh Workbook id.
        /// </summary>
        public DrillToolpath2(BufferManager owner)
            : base(owner)
        {
            kind = ChartState.Drill;
            this.operation = TORVITRO.Cam.DrillOperation.Drilling;
            startDepth = 0;
            peckDepth = 0;
            holeShapes = new List<GeometricShape>();
            name = DocumentManager.Catalog.Translate(StringDecoder.DecodeString4(978986760)) + StringDecoder.DecodeString4(978986992) + Workbook.NextId().ToString();
            sources = new List<PathNode>();
            groups = new List<List<PathNode>>();
            layers = new List<Layer3>();
            holes = new List<Point3D>();
            evenSpacing = true;
            spacing = -1;
            useAlternate = true;
            repeatLayout = true;
            useRouter = true;
            rowTolerance = 0;
        }

        /// <summary>
        /// Unsubscribes from the layers first, so no layer event reaches the element while or after
        /// it tears down. The markers are then disposed before the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            this.DetachLayers();
            this.DisposeShapes();
            base.Dispose();
        }

        void DisposeShapes()
        {
            foreach (GeometricShape shape in holeShapes)
            {
                shape.Dispose();
            }
            holeShapes.Clear();
        }

        public override BufferManager GetOwner()
        {
            return base.GetOwner();
        }

        /// <summary>
        /// Passes the new owner on to every marker so they render in the same context as the
        /// element.
        /// </summary>
        public override void AttachOwner(BufferManager owner)
        {
            base.AttachOwner(owner);
            foreach (GeometricShape shape in this.holeShapes)
            {
                shape.SetContext(owner);
            }
        }

        /// <summary>
        /// Creates a fresh instance sharing only the buffer manager; this method copies none of the
        /// settings, sources or holes.
        /// </summary>
        protected override ShapeElement CreateCopy()
        {
            return new DrillToolpath2(this.bufferManager);
        }

        /// <summary>
        /// Duplicates in nodes are skipped by TrackPoint. Markers are recoloured only when
        /// regrouping produced at least one group, and RegroupSources does nothing while
        /// needsRegroup is false.
        /// </summary>
        public override void LoadSources(List<PathNode> nodes)
        {
            foreach (PathNode node in nodes)
            {
                TrackPoint(node);
            }
            isSelected = true;
            RegroupSources();
            if (this.groups.Count > 0)
            {
                RenderSegments();
            }
        }

        /// <summary>
        /// Unsubscribes and forgets the sources, but groups, holes and markers stay until the next
        /// regroup and build.
        /// </summary>
        public override void Reset()
        {
            this.DetachLayers();
            sources.Clear();
        }

        /// <summary>
        /// Uses List.Contains, so a node already present by equality is not added twice.
        /// </summary>
        public void TrackPoint(PathNode node)
        {
            if (sources.Contains(node))
            {
                return;
            }
            sources.Add(node);
        }

        void AttachLayers()
        {
            foreach (List<PathNode> group in groups)
            {
                foreach (PathNode node in group)
                {
                    AttachLayer(node);
                }
            }
        }

        /// <summary>
        /// All three handlers must be removed before the list is cleared, otherwise the
        /// subscriptions could no longer be reached to remove them later.
        /// </summary>
        void DetachLayers()
        {
            foreach (Layer3 layer in layers)
            {
                layer.Removed -= OnLayerShapeRemoved;
                layer.Replaced -= OnLayerShapeReplaced;
                layer.Changed -= OnLayerShapesChanged;
            }
            layers.Clear();
        }

        /// <summary>
        /// Nodes that are null or have no host canvas are ignored. The Contains check ensures each
        /// layer is subscribed once, however many grouped nodes it hosts.
        /// </summary>
        void AttachLayer(PathNode node)
        {
            if (node == null)
            {
                return;
            }
            if (node.GetHostCanvas() == null)
            {
                return;
            }
            if (layers.Contains(node.GetHostCanvas()))
            {
                return;
            }
            Layer3 layer = node.GetHostCanvas();
            layers.Add(layer);
            layer.Removed += OnLayerShapeRemoved;
            layer.Replaced += OnLayerShapeReplaced;
            layer.Changed += OnLayerShapesChanged;
        }

        /// <summary>
        /// Matches the removed shape by z-order rather than by reference. Each group loses at most
        /// one node, because of the break after the first match, and the Remove therefore cannot
        /// disturb the index loop. Once sources is empty, the element takes itself out of its
        /// container.
        /// </summary>
        void OnLayerShapeRemoved(object sender, ShapeEventArgs e)
        {
            foreach (List<PathNode> group in groups)
            {
                for (int i = 0; i < group.Count; i++)
                {
                    PathNode node = group[i];
                    if (node.GetZOrder() != e.GetShape().GetZOrder())
                    {
                        continue;
                    }
                    group.Remove(node);

                    if (sources.Contains(e.GetShape()))
                    {
                        sources.Remove(e.GetShape());
                        // Keeps the group represented in sources. For example, in group [A,B,C]
                        // with A as a source, removing A leaves [B,C] and adds B as a source.
                        if (group.Count > 0 && !this.sources.Contains(group[0]))
                        {
                            this.sources.Add(group[0]);
                        }
                    }
                    // The auto-update flag is read again from the property bag, with true as the
                    // default when the setting is absent.
                    autoUpdate = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString4(978986767), true);
                    if (job != null)
                    {
                        job.Update(this);
                    }
                    break;
                }
            }
            if (sources.Count == 0)
            {
                autoUpdate = false;
                // autoUpdate is cleared before the removal so the container does not trigger an
                // update of an element that is going away.
                base.GetContainer().RemoveShape(this);
            }
        }

        /// <summary>
        /// Only flags the element for refresh when some grouped node shares the replaced shape's
        /// z-order; no geometry is rebuilt here. The break leaves only the inner loop, so later
        /// groups are still scanned.
        /// </summary>
        void OnLayerShapeReplaced(object sender, ShapeEventArgs e)
        {
            if (e.GetShape() == null)
            {
                return;
            }
            foreach (List<PathNode> group in this.groups)
            {
                foreach (PathNode node in group)
                {
                    if (node.GetZOrder() != e.GetShape().GetZOrder())
                    {
                        continue;
                    }
                    needsRefresh = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Batch version of OnLayerShapeRemoved. For every group and every changed shape, the first
        /// node with the same z-order is dropped, and the source is handed over to the group's new
        /// first node.
        /// </summary>
        void OnLayerShapesChanged(object sender, ShapeEventArgs e)
        {
            PathNode node;
            foreach (List<PathNode> group in groups)
            {
                foreach (PathNode shape in e.GetShapes())
                {
                    for (int i = 0; i < group.Count; i++)
                    {
                        node = group[i];
                        if (node.GetZOrder() != shape.GetZOrder())
                        {
                            continue;
                        }
                        group.Remove(node);
                        if (sources.Contains(shape))
                        {
                            sources.Remove(shape);
                            if (group.Count > 0 && !this.sources.Contains(group[0]))
                            {
                                this.sources.Add(group[0]);
                            }
                        }
                        autoUpdate = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString3(1596659321), true);
                        if (job != null)
                        {
                            job.Update(this);
                        }
                        break;
                    }
                }
            }
            if (sources.Count == 0)
            {
                autoUpdate = false;
                base.GetContainer().RemoveShape(this);
            }
        }

        /// <summary>
        /// Applies the job's column-by-row repeat grid to the markers, offsetting each marker's
        /// bounds by the running X and Y offsets. It runs only for repeated elements with a job.
        /// Auto-render is switched off around the loop and then restored to its previous value.
        /// </summary>
        public override void UpdateGeometry()
        {
            if (!isRepeated)
            {
                return;
            }
            if (job == null)
            {
                return;
            }
            isUpdating = true;
            bool autoRender = bufferManager.Device2().IsAutoRender();
            bufferManager.Device2().SetAutoRender(false);
            double offsetX = 0;
            double offsetY = 0;
            for (int column = 0; column < job.GetColumnCount(); column++)
            {
                offsetY = 0;
                for (int row = 0; row < job.GetRowCount(); row++)
                {
                    bufferManager.Device2().ResetTransform();
                    bufferManager.Device2().Translate(offsetX, offsetY, 0);
                    bufferManager.Device2().PushTransform();
                    foreach (GeometricShape shape in holeShapes)
                    {
                        Rect bounds = shape.GetBounds();
                        bounds.Offset(offsetX, offsetY);
                        shape.UpdateBounds(bounds);
                    }
                    bufferManager.Device2().PopTransform();
                    offsetY += job.GetRowSpacing();
                    // With zero row and column spacing every cell would land on the same spot. For
                    // example, with both spacings 0, the first row iteration leaves both offsets
                    // at 0 and breaks, then the column loop breaks too, so exactly one cell is
                    // processed.
                    if (offsetX == 0 && offsetY == 0)
                    {
                        break;
                    }
                }
                offsetX += job.GetColumnSpacing();
                if (offsetX == 0 && offsetY == 0)
                {
                    break;
                }
            }
            bufferManager.Device2().SetAutoRender(autoRender);
            isUpdating = false;
        }

        /// <summary>
        /// Restyles every marker even when the operation is unchanged; BuildHoles relies on this to
        /// style freshly created markers. Operations without a case, such as Target, leave marker
        /// states as they are. The job is updated only when the value actually changes.
        /// </summary>
        void SetOperation(TORVITRO.Cam.DrillOperation newOperation)
        {
            foreach (GeometricShape shape in holeShapes)
            {
                switch (newOperation)
                {
                    case TORVITRO.Cam.DrillOperation.Drilling:
                        shape.SetState(ShapeState.Drill);
                        break;
                    case TORVITRO.Cam.DrillOperation.Tapping:
                        shape.SetState(ShapeState.Tap);
                        break;
                    case TORVITRO.Cam.DrillOperation.Boring:
                        shape.SetState(ShapeState.Bore);
                        break;
                    case TORVITRO.Cam.DrillOperation.Manual:
                        shape.SetState(ShapeState.Manual);
                        break;
                    case TORVITRO.Cam.DrillOperation.PeckDrilling:
                        shape.SetState(ShapeState.PeckDrill);
                        break;
                }
            }
            if (this.operation == newOperation)
            {
                return;
            }
            this.operation = newOperation;
            if (job == null)
            {
                return;
            }
            job.Update(this);
        }

        /// <summary>
        /// Steps run in a fixed order: log start, begin host work, regroup, default the spacing,
        /// build holes, recolour, end host work, log end. Host work is begun and ended only when
        /// the element is not cancelled and a job exists.
        /// </summary>
        protected override void RefreshAll()
        {
            object[] startMessage = new object[] { StringDecoder.DecodeText(1401822964) + this.name + StringDecoder.ResolveCachedString(1265196802) };
            FileLogger.Write(startMessage);
            if (!isCancelled && job != null)
            {
                job.GetHost().BeginWork(this.name);
            }
            RegroupSources();
            // Only the -1 sentinel is replaced, so a spacing set by the user or loaded from a file
            // is kept. For example, a tool safe height of 2 gives spacing 10 and rowTolerance 3.
            // With no job, spacing becomes 10 and rowTolerance is left unchanged.
            if (!isCancelled && this.spacing == -1)
            {
                this.spacing = 10;
                if (job != null)
                {
                    // The job's tool is cast to MillTool.
                    MillTool tool = (MillTool)job.GetTool();
                    this.spacing = tool.GetSafeHeight() * 5;
                    rowTolerance = tool.GetSafeHeight() * 1.5;
                }
            }
            BuildHoles();
            RenderSegments();
            if (!isCancelled && job != null)
            {
                job.GetHost().EndWork();
            }
            object[] endMessage = new object[] { StringDecoder.DecryptString(428062954) };
            FileLogger.Write(endMessage);
        }

        /// <summary>
        /// Selected elements show the shared selection colour, and all others show their own
        /// colour.
        /// </summary>
        protected override void RenderSegments()
        {
            foreach (GeometricShape shape in holeShapes)
            {
                shape.SetColor(isSelected ? ShapeElement.SelectedColor : color);
            }
        }

        /// <summary>
        /// Markers take the display colour before the base class updates its own colours.
        /// </summary>
        protected override void UpdateColors()
        {
            foreach (GeometricShape shape in holeShapes)
            {
                shape.SetColor(displayColor);
            }
            base.UpdateColors();
        }

        /// <summary>
        /// Rebuilds the points from scratch each time: old markers and points are discarded first.
        /// SetOperation and colouring run even when there are no groups.
        /// </summary>
        void BuildHoles()
        {
            this.DisposeShapes();
            holes.Clear();
            if (groups.Count > 0)
            {
                List<List<PathNode>> closedGroups = new List<List<PathNode>>();
                List<List<PathNode>> openGroups = new List<List<PathNode>>();
                foreach (List<PathNode> group in groups)
                {
                    // Groups can be emptied in place by layer events and are skipped here.
                    if (group.Count <= 0)
                    {
                        continue;
                    }
                    // The first node decides: a circle, a closed path, a closed spline or an arc
                    // with equal angles makes the whole group closed.
                    ElementKind elementKind = group[0].GetAnchor();
                    if (elementKind == ElementKind.Circle
                        || (elementKind == ElementKind.Path && (group[0] as PathShape).IsClosed())
                        || (elementKind == ElementKind.Spline && (group[0] as SplineCurve).IsClosed)
                        || (elementKind == ElementKind.Arc && (group[0] as ArcShape2).AnglesEqual()))
                    {
                        closedGroups.Add(group);
                    }
                    else if (group.Count == 1)
                    {
                        openGroups.Add(group);
                    }
                    else if (group.Count > 1)
                    {
                        Polyline3D first = group[0].GetSegments()[0];
                        List<Polyline3D> lastSegments = group[group.Count - 1].GetSegments();
                        Polyline3D last = lastSegments[lastSegments.Count - 1];
                        // A multi-node chain counts as closed only when the first point of its
                        // first segment exactly equals the last point of its last segment. There
                        // is no tolerance, so a tiny gap makes the chain open.
                        if (first[0] == last[last.Count - 1])
                        {
                            closedGroups.Add(group);
                        }
                        else
                        {
                            openGroups.Add(group);
                        }
                    }
                }

                hasClosedGroups = closedGroups.Count > 0;
                if (hasClosedGroups)
                {
                    if (useRouter)
                    {
                        // Closed contours go through the router, and the resulting outlines come
                        // from its ScratchOutline. The first BuildRoutes argument is 0 with repeat
                        // layout on, and the spacing otherwise.
                        OrthogonalRouter router = new OrthogonalRouter();
                        router.SetSnapping(true);
                        router.LeftOutline.AddRange(this.BuildClosedContours(closedGroups));
                        router.SetUseAlternate(useAlternate);
                        router.SetAllowDetour(false);
                        router.SetSkipCollisions(true);
                        router.SetRepeatLayout(repeatLayout);
                        router.SetSpreadLabels(false);
                        router.BuildRoutes(repeatLayout ? 0 : this.spacing, this.spacing);
                        foreach (Polygon2 outline in router.ScratchOutline)
                        {
                            AddHoles(outline);
                        }
                    }
                    else
                    {
                        foreach (Polygon2 outline in this.BuildClosedContours(closedGroups))
                        {
                            AddHoles(outline);
                        }
                    }
                }

                // Open groups never go through the router. Each open group is expanded by
                // BuildOpenContours into its own outlines.
                foreach (List<PathNode> group in openGroups)
                {
                    foreach (Polygon2 outline in this.BuildOpenContours(group))
                    {
                        AddHoles(outline);
                    }
                }
                SortHoles();
            }
            SetOperation(this.operation);
            foreach (GeometricShape shape in holeShapes)
            {
                shape.SetColor(isSelected ? ShapeElement.SelectedColor : color);
            }
        }

        /// <summary>
        /// Gated by needsRegroup. Subscriptions are dropped before the groups are rebuilt and
        /// restored afterwards, so they match the new groups. With no sources, groups stays empty
        /// and no layer is subscribed.
        /// </summary>
        void RegroupSources()
        {
            if (needsRegroup == false)
            {
                return;
            }

            this.DetachLayers();
            groups.Clear();
            if (sources.Count > 0)
            {
                groups = PathNode.SplitPaths(sources, isVisible);
            }
            this.AttachLayers();
        }

        /// <summary>
        /// Nothing is sampled without a job.
        /// </summary>
        void AddHoles(Polygon2 outline)
        {
            if (job == null)
            {
                return;
            }
            Polygon2 path = outline;
            double step = this.spacing;
            // With even spacing, a step that does not divide the outline length is widened so the
            // points divide it exactly. For example, length 100 and spacing 30 give a count of
            // 3.33, so the step becomes 100 / 3 ≈ 33.33.
            if (evenSpacing == true)
            {
                double count = path.ComputeLength() / step;
                if ((count - (int)count) > 0)
                {
                    double wholeCount = (int)count;
                    step = path.ComputeLength() / wholeCount;
                }
            }
            // The sampled points are appended to holes, and one marker is created for each point.
            // Each marker is styled for the current operation, stored and activated.
            List<Point3D> points = path.GetIntersections(step);
            holes.AddRange(points);

            foreach (Point3D point in points)
            {
                GeometricShape shape = new GeometricShape(point, color, bufferManager);
                switch (this.operation)
                {
                    case TORVITRO.Cam.DrillOperation.Drilling:
                        shape.SetState(ShapeState.Drill);
                        break;
                    case TORVITRO.Cam.DrillOperation.Tapping:
                        shape.SetState(ShapeState.Tap);
                        break;
                    case TORVITRO.Cam.DrillOperation.Boring:
                        shape.SetState(ShapeState.Bore);
                        break;
                    case TORVITRO.Cam.DrillOperation.Manual:
                        shape.SetState(ShapeState.Manual);
                        break;
                    case TORVITRO.Cam.DrillOperation.PeckDrilling:
                        shape.SetState(ShapeState.PeckDrill);
                        break;
                }
                this.holeShapes.Add(shape);
                shape.Activate();
            }
        }

        /// <summary>
        /// Orders holes in a serpentine pattern: consecutive points are grouped into rows, and
        /// alternate rows are sorted by ascending and then descending X. Only consecutive points
        /// can share a row, and a row's reference Y is the Y of its first point.
        /// </summary>
        void SortHoles()
        {
            List<Point3D> row = new List<Point3D>();
            List<List<Point3D>> rows = new List<List<Point3D>>();
            if (holes.Count == 0)
            {
                return;
            }
            Point3D first = holes[0];
            double rowY = first.Y;
            rows.Add(row);
            double tolerance;
            // For example, with tolerance 1, the points (0,0), (10,0.5), (5,20) and (15,20) form
            // rows [(0,0),(10,0.5)] and [(5,20),(15,20)]. The second row is reversed, giving
            // (0,0), (10,0.5), (15,20), (5,20).
            if (this.rowTolerance <= 0)
            {
                tolerance = CurveGeometry.Tolerance;
            }
            else
            {
                tolerance = this.rowTolerance;
            }
            foreach (Point3D point in holes)
            {
                if (Math.Abs(point.Y - rowY) < tolerance)
                {
                    row.Add(point);
                }
                else
                {
                    row = new List<Point3D>();
                    rows.Add(row);
                    row.Add(point);
                    rowY = point.Y;
                }
            }
            bool descending = false;
            this.holes.Clear();
            foreach (List<Point3D> sortedRow in rows)
            {
                if (descending)
                {
                    sortedRow.Sort(new PointXDescendingComparer());
                }
                else
                {
                    sortedRow.Sort(new PointXComparer());
                }
                descending = !descending;
                holes.AddRange(sortedRow);
            }
        }

        /// <summary>
        /// When the router is used, property indices 2 and 3 (alternate routing and repeat layout)
        /// are placed before the base order.
        /// </summary>
        public override int[] GetExtendedOrder()
        {
            List<int> order = new List<int>();
            if (useRouter)
            {
                order.AddRange(new int[] { 2, 3 });
            }
            order.AddRange(base.GetExtendedOrder());
            return order.ToArray();
        }

        /// <summary>
        /// Indices 0–5 match GetPropertyName and SetProperty, and GetPropertyCount reports these
        /// six plus the base count. Index 0 returns an array whose first entry labels the current
        /// operation, followed by the selectable operation labels.
        /// </summary>
        public override object GetPropertyValue(int index)
        {
            switch (index)
            {
                case 0:
                    return new string[]
                        {
                            DocumentManager.Catalog.Translate(StringDecoder.ResolveCachedString(1265197055) + this.operation.ToString().ToUpper()),
                            DocumentManager.Catalog.Translate(StringDecoder.DecodeString2(417595599) + TORVITRO.Cam.DrillOperation.Manual.ToString().ToUpper()),
                            DocumentManager.Catalog.Translate(StringDecoder.DecodeString2(417595599) + TORVITRO.Cam.DrillOperation.Drilling.ToString().ToUpper()),
                            DocumentManager.Catalog.Translate(StringDecoder.DecryptString2(920046914) + TORVITRO.Cam.DrillOperation.PeckDrilling.ToString().ToUpper()),
                            DocumentManager.Catalog.Translate(StringDecoder.DecryptString2(920046914) + TORVITRO.Cam.DrillOperation.Tapping.ToString().ToUpper()),
                            DocumentManager.Catalog.Translate(StringDecoder.DecodeString4(978987006) + TORVITRO.Cam.DrillOperation.Boring.ToString().ToUpper()),
                            DocumentManager.Catalog.Translate(StringDecoder.DecodeString(1390533176) + TORVITRO.Cam.DrillOperation.Target.ToString().ToUpper())
                        };
                case 1:
                    return this.useRouter;
                case 2:
                    return this.useAlternate;
                case 3:
                    return this.repeatLayout;
                case 4:
                    return this.evenSpacing;
                case 5:
                    return this.spacing;
                default:
                    return base.GetPropertyValue(index);
            }
        }

        public override string GetPropertyName(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString2(417595598);
                case 1:
                    return StringDecoder.ResolveCachedString(1265196803);
                case 2:
                    return StringDecoder.DecodeString3(1596659328);
                case 3:
                    return StringDecoder.DecodeString4(978986766);
                case 4:
                    return StringDecoder.DecryptString4(1188681674);
                case 5:
                    return StringDecoder.DecodeString2(417595454);
                default:
                    return base.GetPropertyName(index);
            }
        }

        public override int GetPropertyCount()
        {
            return 6 + base.GetPropertyCount();
        }

        /// <summary>
        /// Every handled index requests a rebuild after changing state and returns false, and other
        /// indices go to the base. For index 0, the first array element is compared with each
        /// translated operation label, and each match calls SetOperation.
        /// </summary>
        public override bool SetProperty(int index, object value)
        {
            switch (index)
            {
                case 0:
                    {
                        string selected = (string)((Array)value).GetValue(0);
                        if (selected.Equals(DocumentManager.Catalog.Translate(StringDecoder.DecryptString2(920046914) + TORVITRO.Cam.DrillOperation.Drilling.ToString().ToUpper())))
                        {
                            this.SetOperation(TORVITRO.Cam.DrillOperation.Drilling);
                        }
                        if (selected.Equals(DocumentManager.Catalog.Translate(StringDecoder.DecodeString2(417595599) + TORVITRO.Cam.DrillOperation.PeckDrilling.ToString().ToUpper())))
                        {
                            this.SetOperation(TORVITRO.Cam.DrillOperation.PeckDrilling);
                        }
                        if (selected.Equals(DocumentManager.Catalog.Translate(StringDecoder.DecryptString(428062966) + TORVITRO.Cam.DrillOperation.Manual.ToString().ToUpper())))
                        {
                            this.SetOperation(TORVITRO.Cam.DrillOperation.Manual);
                        }
                        if (selected.Equals(DocumentManager.Catalog.Translate(StringDecoder.ResolveCachedString(1265197055) + TORVITRO.Cam.DrillOperation.Tapping.ToString().ToUpper())))
                        {
                            this.SetOperation(TORVITRO.Cam.DrillOperation.Tapping);
                        }
                        if (selected.Equals(DocumentManager.Catalog.Translate(StringDecoder.DecodeString(1390533176) + TORVITRO.Cam.DrillOperation.Boring.ToString().ToUpper())))
                        {
                            this.SetOperation(TORVITRO.Cam.DrillOperation.Boring);
                        }
                        if (selected == DocumentManager.Catalog.Translate(StringDecoder.DecodeString4(978987006) + TORVITRO.Cam.DrillOperation.Target.ToString().ToUpper()))
                        {
                            this.SetOperation(TORVITRO.Cam.DrillOperation.Target);
                        }
                        this.RequestRebuild();
                        return false;
                    }
                case 1:
                    this.useRouter = (bool)value;
                    this.RequestRebuild();
                    return false;

                case 2:
                    this.useAlternate = (bool)value;
                    this.RequestRebuild();
                    return false;

                case 3:
                    this.repeatLayout = (bool)value;
                    this.RequestRebuild();
                    return false;

                case 4:
                    this.evenSpacing = (bool)value;
                    this.RequestRebuild();
                    return false;

                case 5:
                    {
                        // Values that cannot be converted become 0. Zero or negative spacing is
                        // ignored without a rebuild.
                        double newSpacing = ValueConverter.ToDouble(value, 0);
                        if (newSpacing > 0)
                        {
                            this.spacing = newSpacing;
                            this.RequestRebuild();
                        }
                        return false;
                    }
                default:
                    return base.SetProperty(index, value);
            }
        }

        /// <summary>
        /// Called once per named field. Each branch reads the same type that WriteState wrote for
        /// that field.
        /// </summary>
        protected override void ReadState(BinaryReader reader, string key, Document2 document)
        {
            if (key == StringDecoder.DecodeString(1390533323))
            {
                this.operation = (TORVITRO.Cam.DrillOperation)reader.ReadInt32();
            }
            else if (key == StringDecoder.DecryptString2(920046963))
            {
                this.startDepth = reader.ReadDouble();
            }
            else if (key == StringDecoder.DecryptString3(871140132))
            {
                this.finalDepth = reader.ReadDouble();
            }
            else if (key == StringDecoder.DecryptString(428062726))
            {
                this.peckDepth = reader.ReadDouble();
            }
            else if (key == StringDecoder.DecodeText(1401822800))
            {
                this.spacing = reader.ReadDouble();
            }
            else if (key == StringDecoder.DecodeString(1390533322))
            {
                this.evenSpacing = reader.ReadBoolean();
            }
            else if (key == StringDecoder.DecryptString2(920046962))
            {
                this.useRouter = reader.ReadBoolean();
            }
            else if (key == StringDecoder.DecryptString3(871140155))
            {
                this.repeatLayout = reader.ReadBoolean();
            }
            else if (key == StringDecoder.DecryptString(428062923))
            {
                this.useAlternate = reader.ReadBoolean();
            }
            else if (key == StringDecoder.DecodeText(1401822965))
            {
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    int id = reader.ReadInt32();
                    // Source ids are resolved through the job's host document layer, so this field
                    // needs a job to be present.
                    this.TrackPoint(job.GetHost().GetDocument().GetLayer().FindShape(id));
                }
            }
            else if (key == StringDecoder.DecodeString4(978986765))
            {
                PointListExtensions.ReadPoints(this.holes, reader);
            }

            // This check runs after every key, not once per load. For these four operations, any
            // loaded sources cause the job colour to be applied (when there is a job) and a
            // rebuild to be requested.
            if (this.operation == TORVITRO.Cam.DrillOperation.Drilling
                || this.operation == TORVITRO.Cam.DrillOperation.Boring
                || this.operation == TORVITRO.Cam.DrillOperation.Manual
                || this.operation == TORVITRO.Cam.DrillOperation.Tapping)
            {
                if (sources.Count > 0)
                {
                    if (job != null)
                    {
                        this.color = job.GetColor();
                    }
                    this.RequestRebuild();
                }
            }
        }

        /// <summary>
        /// Writes named settings, then the source count followed by each source's z-order, which
        /// ReadState resolves back with FindShape. The points go last, after a separate marker
        /// string.
        /// </summary>
        protected override void WriteState(BinaryWriter writer)
        {
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString3(871140339), (int)this.operation);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString4(978986912), startDepth);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeText(1401822966), finalDepth);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString3(1596659329), peckDepth);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString2(920047034), spacing);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.ResolveCachedString(1265196800), this.evenSpacing);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString(428062727), useRouter);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString2(417595441), this.repeatLayout);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString(1390533138), this.useAlternate);
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString4(1188681695), sources.Count);
            foreach (PathNode node in sources)
            {
                writer.Write(node.GetZOrder());
            }
            writer.Write(StringDecoder.DecodeText(1401822967));
            PointListExtensions.WritePoints(holes, writer);
        }

        /// <summary>
        /// This element collects no results.
        /// </summary>
        public override void CollectResults()
        {
        }

        /// <summary>
        /// Drill toolpaths produce no hatch lines, so an empty list is returned.
        /// </summary>
        public override List<Polygon2> GenerateHatchLines(double left, double top, double right, double bottom)
        {
            return new List<Polygon2>();
        }

        /// <summary>
        /// Returns the element's own holes list, not a copy, so callers see later rebuilds and any
        /// edits they make affect the element.
        /// </summary>
        public List<Point3D> GetGroups2()
        {
            return holes;
        }
    }
}
