/*
 * Turns a set of contour shapes, optionally draped over triangulated surface inputs, into
 * machining toolpaths and display meshes, and exposes their settings as an indexed property list.
 * LoadSources gathers the source nodes, picks Surface mode when any node has inputs and Offset
 * mode otherwise, and subscribes to the nodes and their host canvases. WriteDiagnostics then
 * regenerates according to the mode. Offset mode stacks offset contours at step-down levels,
 * Follow mode uses the contours as they are, and Surface mode projects them onto facets through a
 * spatial grid that SimplifyPath builds. The paths and meshes persist through WriteState and
 * ReadState, and CollectResults resets the depth state that successive GenerateHatchLines calls
 * advance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class HatchPattern : ShapeElement
    {
        /// <summary>
        /// Nodes the paths are generated from. AddSegment keeps this list free of duplicates, and
        /// layer events remove entries, taking this element out of its container once the list is
        /// empty.
        /// </summary>
        private List<PathNode> sources;
        /// <summary>
        /// Host canvases whose Removed, Replaced and Changed events are subscribed. Each canvas
        /// appears once, and UnsubscribeLayers detaches all of them and clears the list.
        /// </summary>
        private List<Layer3> layers;
        /// <summary>
        /// Toolpaths produced by the last generation, or read back by ReadState. ComputeLowestZ,
        /// GenerateHatchLines and WriteState all work from this list.
        /// </summary>
        private List<Polygon2> paths;
        /// <summary>
        /// Full cut depth below the path heights. GetExtent subtracts it from lowestZ, and
        /// GenerateHatchLines caps currentDepth at it.
        /// </summary>
        private double depth;
        private bool secondaryOption;
        /// <summary>
        /// Display meshes created through bufferManager for the paths. They belong to this element,
        /// and ResetSegments hands each one back before clearing the list.
        /// </summary>
        private List<BufferSlice> meshes;
        private bool closePaths;
        private MillTool tool;
        /// <summary>
        /// Shape ids read by ReadState. While this is non-null, the next WriteDiagnostics resolves
        /// the ids into sources instead of regenerating, then sets the field back to null.
        /// </summary>
        private List<long> loadedIds;
        private BufferManager owner;
        /// <summary>
        /// True while contour or surface generation runs, so RenderSegments skips recolouring
        /// meshes that are still being built.
        /// </summary>
        private bool computing;
        private CutModeKind mode;
        /// <summary>
        /// Smallest Z among path points, or double.MaxValue when there are no paths. ComputeLowestZ
        /// recomputes it, and it is also saved with the state.
        /// </summary>
        private double lowestZ;
        /// <summary>
        /// Union of the 3D bounds of all input facets. Its top plus a margin is where surface probe
        /// rays start and where resampled outlines are lifted.
        /// </summary>
        private Rect3D bounds3D;
        /// <summary>
        /// Union of the 2D facet bounds. The facet grid's cell indexes are measured from its edges.
        /// </summary>
        private Rect bounds2D;
        /// <summary>
        /// Edge length of one square grid cell. SimplifyPath grows it until columns times rows fits
        /// the cell limit.
        /// </summary>
        private double cellSize;
        private int columns;
        private int rows;
        /// <summary>
        /// Spatial index of facets: grid[column][row] lists every facet whose 2D bounds overlap
        /// that cell. Columns and cells are allocated only when a facet lands in them, so either
        /// may be null.
        /// </summary>
        private LinkedList<Facet>[][] grid;
        /// <summary>
        /// Surface output, one group per outline. Each group is a list of bands and each band a
        /// list of polygons. AppendShape always adds to the last band of the last group.
        /// </summary>
        private List<List<List<Polygon2>>> groups;
        /// <summary>
        /// Depth below the stored paths used by the next non-Offset GenerateHatchLines call.
        /// CollectResults seeds it, and each call moves it one step-down deeper, never past depth.
        /// </summary>
        private double currentDepth;
        /// <summary>
        /// Flips on every GenerateHatchLines call, so alternate calls return their paths in reverse
        /// order.
        /// </summary>
        private bool reverseNext;
        private AnchorMode anchor;
        /// <summary>
        /// Signed distance by which contours are outlined before use. A negative value takes the
        /// left outline, a positive value the right, and zero leaves contours as they are.
        /// UpdateOffset sets it from anchor, except in Custom mode.
        /// </summary>
        private double offset;
        /// <summary>
        /// Reference height shown as property 4. LoadSources sets it to the lower Z of the facet
        /// bounds.
        /// </summary>
        private double baseHeight;
        /// <summary>
        /// True when any source node had inputs at the last LoadSources. It adds the mode property
        /// to the display order.
        /// </summary>
        private bool hasSurface;
        private PolygonClipper clipper;

        /// <summary>
        /// Replaces the tool used for offsets and footprints. WriteDiagnostics and UpdateState
        /// overwrite it from the project whenever one is set.
        /// </summary>
        public void SetSweeper(MillTool newTool)
        {
            tool = newTool;
        }

        /// <summary>
        /// Offset mode is the only mode reported as not closed. CanMove and CanFinish make the same
        /// test.
        /// </summary>
        public override bool IsClosed()
        {
            return mode != CutModeKind.Offset;
        }

        /// <summary>
        /// Refreshes lowestZ from the current paths and returns the bottom of the cut. For example,
        /// lowestZ -4 with depth 2 gives -6. With no paths, lowestZ stays double.MaxValue.
        /// </summary>
        public override double GetExtent()
        {
            ComputeLowestZ();
            return lowestZ - depth;
        }

        public override bool CanMove()
        {
            return mode != CutModeKind.Offset;
        }

        public override bool CanFinish()
        {
            return mode != CutModeKind.Offset;
        }

        //constructor
        public HatchPattern(BufferManager inOwner)
            : base(inOwner)
        {
            // Defaults are closed paths, Follow mode, no anchor and zero depth until LoadSources
            // or ReadState change them.
            chartState = ChartState.Hatch;
            closePaths = true;
            loadedIds = null;
            canEdit = false;
            owner = inOwner;
            // The display name joins a translated label, a separator and the next workbook id, so
            // each new element gets a distinct suffix.
            name = DocumentManager.Instance.Translate(StringDecoder.DecodeString4(978986984)) +
                StringDecoder.DecodeString4(978986992) + Workbook.NextId().ToString();

            sources = new List<PathNode>();
            layers = new List<Layer3>();
            paths = new List<Polygon2>();
            meshes = new List<BufferSlice>();
            depth = 0d;
            mode = CutModeKind.Follow;
            anchor = AnchorMode.None;
            clipper = new PolygonClipper();
        }

        /// <summary>
        /// Detaches from every source and canvas before the meshes are released. Removing handlers
        /// with freshly created delegates works because delegates compare equal when they wrap the
        /// same method on the same target.
        /// </summary>
        public override void Dispose()
        {
            foreach (PathNode node in sources)
            {
                node.UnsubscribeChanged(new EventHandler(OnSourceChanged));
            }
            UnsubscribeLayers();
            ResetSegments();

            base.Dispose();
        }

        /// <summary>
        /// Each mesh is returned to bufferManager before the list is cleared, so no slice is
        /// dropped while it is still allocated there.
        /// </summary>
        public override void ResetSegments()
        {
            foreach (BufferSlice slice in meshes)
            {
                bufferManager.ReleaseMesh(slice);
            }

            meshes.Clear();

            base.ResetSegments();
        }

        public override BufferManager GetOwner()
        {
            return base.GetOwner();
        }

        public override void AttachOwner(BufferManager newOwner)
        {
            base.AttachOwner(newOwner);
        }

        /// <summary>
        /// The copy starts from default settings; only the buffer manager is carried over here.
        /// </summary>
        protected override ShapeElement CreateCopy()
        {
            return new HatchPattern(bufferManager);
        }

        /// <summary>
        /// Maps a mode to its translated label. Any mode other than Offset or Surface is labelled
        /// as Follow.
        /// </summary>
        private string ModeText(CutModeKind cutMode)
        {
            switch (cutMode)
            {
                case CutModeKind.Offset:
                    return DocumentManager.Instance.Translate(StringDecoder.DecodeString2(417595614));
                case CutModeKind.Surface:
                    return DocumentManager.Instance.Translate(StringDecoder.ResolveCachedString(1265197031));
                default:
                    return DocumentManager.Instance.Translate(StringDecoder.DecodeString3(1596659310));
            }
        }

        /// <summary>
        /// Reverses ModeText on translated labels. Text that matches neither the Offset nor the
        /// Surface label yields Follow.
        /// </summary>
        private CutModeKind ParseMode(string text)
        {
            if (text == DocumentManager.Instance.Translate(StringDecoder.DecodeString3(1596659311)))
            {
                return CutModeKind.Offset;
            }
            else if (text == DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533168)))
            {
                return CutModeKind.Surface;
            }
            else
            {
                return CutModeKind.Follow;
            }
        }

        /// <summary>
        /// Lists the property indexes to show, in order. Depth (2) appears only for Offset or
        /// Follow, 3 and 4 always, the mode list (0) only with surface inputs, the anchor list (5)
        /// only in Follow, and offset (6) unless the anchor is Custom. For example, Follow with no
        /// surface and anchor None gives 2, 3, 4, 5, 6.
        /// </summary>
        public override int[] GetDisplayOrder()
        {
            List<int> order = new List<int>();

            if (mode == CutModeKind.Offset || mode == CutModeKind.Follow)
            {
                order.Add(2);
            }
            order.Add(3);
            order.Add(4);

            if (hasSurface)
            {
                order.Add(0);
            }

            if (mode == CutModeKind.Follow)
            {
                order.Add(5);
            }

            if (anchor != AnchorMode.Custom)
            {
                order.Add(6);
            }

            return order.ToArray();
        }

        /// <summary>
        /// With no anchor, the base class display order is used. Any other anchor shows only the
        /// offset property.
        /// </summary>
        public override int[] GetExtendedOrder()
        {
            if (anchor == AnchorMode.None)
            {
                return base.GetDisplayOrder();
            }

            int[] order = new int[1];
            order[0] = 6;
            return order;
        }

        /// <summary>
        /// Indexes match GetPropertyName and SetProperty. List properties return arrays whose first
        /// entry is the current choice, followed by the selectable choices.
        /// </summary>
        public override object GetPropertyValue(int index)
        {
            switch (index)
            {
                case 0:
                    // Surface is not among the selectable choices, so it is reached only through
                    // LoadSources or ReadState.
                    return new string[] { ModeText(mode),
                        ModeText(CutModeKind.Follow),
                        ModeText(CutModeKind.Offset)
                    };
                case 1:
                    return closePaths;
                case 2:
                    return depth;
                case 3:
                    return secondaryOption;
                case 4:
                    return baseHeight;
                case 5:
                    return new string[] { DocumentManager.Instance.Translate(AnchorText()),
                        DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822739)),
                        DocumentManager.Instance.Translate(StringDecoder.DecryptString(428062949)),
                        DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140097)),
                        DocumentManager.Instance.Translate(StringDecoder.DecryptString2(920046941))
                    };
                case 6:
                    return offset;
                default:
                    return base.GetPropertyValue(index);
            }
        }

        public override string GetPropertyName(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString4(978986991);
                case 1:
                    return StringDecoder.DecryptString4(1188681513);
                case 2:
                    return StringDecoder.DecodeString2(417595601);
                case 3:
                    return StringDecoder.ResolveCachedString(1265197028);
                case 4:
                    return StringDecoder.DecodeString3(1596659296);
                case 5:
                    return StringDecoder.DecodeString4(978986990);
                case 6:
                    return StringDecoder.DecryptString4(1188681519);
                default:
                    return base.GetPropertyName(index);
            }
        }

        /// <summary>
        /// Seven own properties, indexes 0 to 6. Higher indexes fall through to the base class in
        /// the switches.
        /// </summary>
        public override int GetPropertyCount()
        {
            return 7;
        }

        public override bool SetProperty(int index, object value)
        {
            switch (index)
            {
                case 0:
                    {
                        // The editor sends the choice list back, and only its first entry, the
                        // selected label, is read. Generation is scheduled only when the mode
                        // actually changes.
                        CutModeKind newMode = ParseMode(((string[])value)[0]);
                        if (newMode != mode)
                        {
                            mode = newMode;
                            ScheduleUpdate();
                        }
                        return false;
                    }
                case 1:
                    closePaths = (bool)value;
                    return true;
                case 2:
                    {
                        // The current depth is the fallback when the value cannot be converted. A
                        // changed depth triggers regeneration only in Offset mode.
                        double newDepth = ValueConverter.ToDouble(value, depth);
                        if (newDepth != depth)
                        {
                            depth = newDepth;
                            if (mode == CutModeKind.Offset)
                            {
                                WriteDiagnostics();
                            }
                        }
                        return false;
                    }
                case 3:
                    secondaryOption = (bool)value;
                    // Regenerates immediately on every set, even when the value is unchanged.
                    WriteDiagnostics();
                    return false;
                case 4:
                    {
                        double newHeight = CadObject.EvaluateOrDefault(value, baseHeight);
                        if (newHeight != baseHeight)
                        {
                            baseHeight = newHeight;
                        }
                        return false;
                    }
                case 5:
                    {
                        // The list comes back as an array. A null selection, or the one text
                        // compared here, leaves the anchor as it is.
                        string text = (string)((Array)value).GetValue(0);
                        if (text != null && text != StringDecoder.DecodeString(1390533207))
                        {
                            AnchorMode newAnchor = ParseAnchor(text);
                            if (newAnchor != anchor)
                            {
                                anchor = newAnchor;
                                // A new anchor recomputes offset from the tool at once, while a
                                // Custom anchor keeps the current offset.
                                UpdateOffset();
                            }
                        }
                        return false;
                    }
                case 6:
                    {
                        double newOffset = CadObject.EvaluateOrDefault(value, offset);
                        if (newOffset != offset)
                        {
                            offset = newOffset;
                        }
                        return false;
                    }
                default:
                    return base.SetProperty(index, value);
            }
        }

        /// <summary>
        /// Returns the untranslated label for the current anchor; the caller translates it. Any
        /// value outside the four named anchors falls to the last label.
        /// </summary>
        private string AnchorText()
        {
            switch (anchor)
            {
                case AnchorMode.None:
                    return StringDecoder.DecryptString3(871140106);
                case AnchorMode.Inside:
                    return StringDecoder.ResolveCachedString(1265197029);
                case AnchorMode.Outside:
                    return StringDecoder.DecryptString3(871140097);
                case AnchorMode.Custom:
                    return StringDecoder.ResolveCachedString(1265196826);
                default:
                    return StringDecoder.DecodeString3(1596659218);
            }
        }

        /// <summary>
        /// Compares against translated labels. Text matching none of Inside, Outside or Custom
        /// gives None.
        /// </summary>
        private AnchorMode ParseAnchor(string text)
        {
            if (text == DocumentManager.Instance.Translate(StringDecoder.DecodeString2(417595600)))
            {
                return AnchorMode.Inside;
            }
            else if (text == DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822740)))
            {
                return AnchorMode.Outside;
            }
            else if (text == DocumentManager.Instance.Translate(StringDecoder.DecodeString2(417595603)))
            {
                return AnchorMode.Custom;
            }
            else
            {
                return AnchorMode.None;
            }
        }

        /// <summary>
        /// Adds the nodes to the existing sources, rebuilds the canvas subscriptions and chooses
        /// the mode from the data. Surface is chosen when any node has inputs, otherwise Offset,
        /// overriding whatever mode was set before. isLoaded is set last.
        /// </summary>
        public override void LoadSources(List<PathNode> nodes)
        {
            // Canvas subscriptions are dropped first because SubscribeSources below re-adds the
            // canvases of all sources, including earlier ones.
            UnsubscribeLayers();
            hasSurface = false;

            foreach (PathNode node in nodes)
            {
                AddSegment(node);
                if (node.GetInputs().Count > 0)
                {
                    hasSurface = true;
                }
            }

            List<Facet> facets = new List<Facet>();
            foreach (PathNode node in sources)
            {
                foreach (Layer2 layer in node.GetInputs())
                {
                    facets.AddRange(layer);
                }
            }

            // baseHeight is taken from the lower Z of the union of all facet bounds. With no
            // facets, both bounds3D and baseHeight keep their earlier values.
            if (facets.Count > 0)
            {
                bounds3D = facets[0].ComputeBounds3D();
                foreach (Facet facet in facets)
                {
                    bounds3D.Union(facet.ComputeBounds3D());
                }
                baseHeight = bounds3D.Z;
            }

            if (hasSurface)
            {
                mode = CutModeKind.Surface;
            }
            else
            {
                mode = CutModeKind.Offset;
            }

            SubscribeSources();
            isLoaded = true;
        }

        /// <summary>
        /// Keeps sources free of duplicates. The node is not subscribed here; SubscribeSources does
        /// that later.
        /// </summary>
        public void AddSegment(PathNode node)
        {
            if (!sources.Contains(node))
            {
                sources.Add(node);
            }
        }

        private void SubscribeSources()
        {
            foreach (PathNode node in sources)
            {
                Subscribe(node);
            }
        }

        private void UnsubscribeLayers()
        {
            foreach (Layer3 layer in layers)
            {
                layer.Removed -= new ShapeEventHandler(OnLayerRemoved);
                layer.Replaced -= new ShapeEventHandler(OnLayerReplaced);
                layer.Changed -= new ShapeEventHandler(OnLayerChanged);
            }

            layers.Clear();
        }

        /// <summary>
        /// Subscribes to the node's change event on every call, but to each host canvas only once,
        /// so a canvas shared by several nodes gets one set of handlers.
        /// </summary>
        private void Subscribe(PathNode node)
        {
            if (node == null)
            {
                return;
            }

            node.SubscribeChanged(new EventHandler(OnSourceChanged));

            if (node.GetHostCanvas() == null || layers.Contains(node.GetHostCanvas()))
            {
                return;
            }

            Layer3 layer = node.GetHostCanvas();
            layers.Add(layer);
            layer.Removed += new ShapeEventHandler(OnLayerRemoved);
            layer.Replaced += new ShapeEventHandler(OnLayerReplaced);
            layer.Changed += new ShapeEventHandler(OnLayerChanged);
        }

        /// <summary>
        /// Removes the shape from the sources and stops listening to it. When no sources remain,
        /// the element takes itself out of its container.
        /// </summary>
        private void OnLayerRemoved(object sender, ShapeEventArgs e)
        {
            if (sources.Contains(e.GetShape()))
            {
                e.GetShape().UnsubscribeChanged(new EventHandler(OnSourceChanged));
                sources.Remove(e.GetShape());
            }

            if (sources.Count == 0)
            {
                base.GetContainer().RemoveElement(this);
            }
        }

        /// <summary>
        /// Marks the element dirty when the replaced shape is one of the sources. Nothing is
        /// regenerated here.
        /// </summary>
        private void OnLayerReplaced(object sender, ShapeEventArgs e)
        {
            if (e.GetShape() != null && sources.Contains(e.GetShape()))
            {
                isDirty = true;
            }
        }

        /// <summary>
        /// Drops every listed shape that is a source, without detaching its change handler. The
        /// element removes itself once no source is left.
        /// </summary>
        private void OnLayerChanged(object sender, ShapeEventArgs e)
        {
            foreach (PathNode node in e.GetShapes())
            {
                if (sources.Contains(node))
                {
                    sources.Remove(node);
                }
            }

            if (sources.Count == 0)
            {
                base.GetContainer().RemoveElement(this);
            }
        }

        private void OnSourceChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Draws the meshes once for each cell of the project's array layout by translating the
        /// device matrix. Lighting is turned off while drawing and its earlier state restored
        /// afterwards.
        /// </summary>
        public override void UpdateGeometry()
        {
            if (!isVisible || !isGenerated || project == null)
            {
                return;
            }

            var device = bufferManager.Device2();
            bool lighting = device.IsLightingEnabled();
            device.SetLighting(false);

            double offsetX = 0d;
            double offsetY = 0d;

            for (int column = 0; column < project.GetArrayColumns(); column++)
            {
                offsetY = 0d;

                for (int row = 0; row < project.GetArrayRows(); row++)
                {
                    device.PushMatrix();
                    device.Translate(offsetX, offsetY, 0d);
                    device.ApplyMatrix();

                    foreach (BufferSlice slice in meshes)
                    {
                        bufferManager.SetIndexData(slice, device.CurrentMode());
                    }

                    device.PopMatrix();

                    offsetY += project.GetArraySpacingY();
                    // When offsetX and offsetY are both still zero after a step, as with zero
                    // spacing on both axes, the loops stop. The meshes are then drawn once instead
                    // of once per array cell at the same place.
                    if (offsetX == 0d && offsetY == 0d)
                    {
                        break;
                    }
                }

                offsetX += project.GetArraySpacingX();
                if (offsetX == 0d && offsetY == 0d)
                {
                    break;
                }
            }

            device.SetLighting(lighting);
        }

        /// <summary>
        /// Refreshes the outline clipper only; the generated paths and meshes are untouched.
        /// </summary>
        protected override void ResetPlotter()
        {
            clipper.Refresh();
        }

        /// <summary>
        /// The tool is brought in line with the project before the base defaults apply, since
        /// UpdateState may switch closePaths off.
        /// </summary>
        protected override void ApplyDefaults()
        {
            UpdateState();
            base.ApplyDefaults();
        }

        /// <summary>
        /// Regenerates the paths, then recolours the meshes and invalidates the display.
        /// </summary>
        protected override void RefreshAll()
        {
            WriteDiagnostics();
            RenderSegments();
        }

        /// <summary>
        /// Derives offset from the anchor. Inside and Outside use half the tool's GetSafeHeight
        /// with a negative and a positive sign, None gives zero, and Custom keeps the user's value.
        /// For example, GetSafeHeight 6 with Inside gives -3. Without a tool nothing changes.
        /// </summary>
        private void UpdateOffset()
        {
            if (tool == null)
            {
                return;
            }

            switch (anchor)
            {
                case AnchorMode.None:
                    offset = 0d;
                    break;
                case AnchorMode.Inside:
                    offset = -tool.GetSafeHeight() / 2d;
                    break;
                case AnchorMode.Outside:
                    offset = tool.GetSafeHeight() / 2d;
                    break;
            }
        }

        /// <summary>
        /// Runs either the post-load path or a full regeneration. After ReadState, loadedIds is
        /// turned back into subscribed sources and, in Offset mode, the level meshes are rebuilt
        /// from the loaded paths. Otherwise the tool is fetched again and the mode's generator runs
        /// under a lock, framed by timing log entries and workbook notifications.
        /// </summary>
        protected override void WriteDiagnostics()
        {
            if (loadedIds != null)
            {
                foreach (long id in loadedIds)
                {
                    // Ids are cast back to int for the lookup, matching the Int32 values ReadState
                    // reads.
                    AddSegment(project.GetWorkbook().Layout().Parts.GetShape((int)id));
                }

                SubscribeSources();

                if (mode == CutModeKind.Offset)
                {
                    GenerateLevels();
                }

                // Cleared before rendering, so the next call regenerates normally.
                loadedIds = null;
                RenderSegments();
                isGenerated = true;
                return;
            }

            FileLogger.Write(new object[] { StringDecoder.DecryptString2(920046940) + name + StringDecoder.DecodeString2(417595602) });
            DateTime started = DateTime.Now;
            if (project != null)
                project.GetWorkbook().Notify(name);
            clipper.Reset();

            if (project != null)
            {
                project.GetWorkbook().ShowAll();
                tool = (MillTool)project.GetTool();
            }

            // The lock on this instance is the same one RenderSegments takes, so recolouring
            // cannot interleave with rebuilding paths and meshes.
            lock (this)
            {
                UpdateOffset();

                // Without a tool or a project nothing is generated, but isGenerated is still set
                // below.
                if (tool != null && project != null)
                {
                    // Offset mode needs at least one source. Follow and Surface also run with no
                    // sources and then end up with no paths.
                    if (sources.Count > 0 && mode == CutModeKind.Offset)
                    {
                        GenerateContourPaths();
                    }

                    if (mode == CutModeKind.Follow)
                    {
                        GenerateFollowPaths();
                    }

                    if (mode == CutModeKind.Surface)
                    {
                        GenerateSurfacePaths();
                    }

                    ComputeLowestZ();
                }
            }

            TimeSpan elapsed = DateTime.Now - started;
            FileLogger.Write(new object[] { string.Concat(new object[] {
                StringDecoder.DecryptString3(871140096), elapsed.Hours,
                StringDecoder.ResolveCachedString(1265196949), elapsed.Minutes,
                StringDecoder.DecryptString3(871140103), elapsed.Seconds,
                StringDecoder.ResolveCachedString(1265196949), elapsed.Milliseconds }) });
            if (project != null)
                project.GetWorkbook().HideAll();

            isGenerated = true;
        }

        /// <summary>
        /// Acts only when the project's tool differs from the current one. It adopts the new tool
        /// and turns closePaths off when the tool is Standard and enabled, or Reversed and
        /// disabled; other combinations leave closePaths as it is.
        /// </summary>
        public override void UpdateState()
        {
            if (project == null)
            {
                return;
            }

            ToolOperation current = project.GetTool();
            if (tool == current)
            {
                return;
            }

            tool = (MillTool)current;
            if (tool == null)
            {
                return;
            }
            tool.GetSafeHeight();

            if (tool.GetIsActive() == LayoutKind.Standard)
            {
                if (((ToolOperation)tool).GetEnabled())
                {
                    closePaths = false;
                }
            }
            else if (tool.GetIsActive() == LayoutKind.Reversed)
            {
                if (!((ToolOperation)tool).GetEnabled())
                {
                    closePaths = false;
                }
            }
        }

        /// <summary>
        /// Recolouring is skipped while a generation is running, but the device is invalidated in
        /// every case.
        /// </summary>
        protected override void RenderSegments()
        {
            if (!computing)
            {
                lock (this)
                {
                    UpdateOffset();

                    foreach (BufferSlice slice in meshes)
                    {
                        bufferManager.SetVertexColor(slice, color);
                    }
                }
            }

            bufferManager.Device2().Invalidate();
        }

        /// <summary>
        /// Applies the element colour to every mesh before the base class updates its own colours.
        /// </summary>
        protected override void UpdateColors()
        {
            foreach (BufferSlice slice in meshes)
            {
                bufferManager.SetVertexColor(slice, color);
            }

            base.UpdateColors();
        }

        /// <summary>
        /// Builds Offset-mode paths. Contours from contour-set sources are flattened to Z 0,
        /// outlined or trimmed by offset, placed at the project top and simplified. GenerateLevels
        /// then stacks them into meshes at each step-down level.
        /// </summary>
        private void GenerateContourPaths()
        {
            ResetSegments();
            computing = true;

            // The tool's offset is applied before its GetSafeHeight is read. A zero result shows a
            // message and aborts with no meshes, since ResetSegments has already run.
            tool.ApplyOffset(tool.GetSafeHeight(), 1d);
            if (tool.GetSafeHeight() == 0d)
            {
                MultiSelectTreeView.ShowMessage(StringDecoder.DecryptString2(920046943), 25, 29);
                computing = false;
                return;
            }

            paths.Clear();
            List<Polygon2> contours = new List<Polygon2>();

            foreach (PathNode node in sources)
            {
                if (node.GetAnchor() == ShapeKind.ContourSet)
                {
                    contours.AddRange(MeshExtensions.ProjectItems(((ContourSet)node).GetViewBounds()));
                }
            }

            foreach (Polygon2 contour in contours)
            {
                contour.TransformSegments(0d);
            }

            // Closed contours are outlined by the clipper, with the side chosen by the sign of
            // offset. Open contours are shortened at a negative offset and lengthened at both ends
            // at a positive one, by distances derived from offset.
            if (offset != 0d)
            {
                MeshExtensions.ApplyFlagToAll(contours, closePaths);

                foreach (Polygon2 contour in contours)
                {
                    if (SceneryClosed(contour))
                    {
                        if (offset < 0d)
                        {
                            clipper.AppendLeftOutline(contour, -offset);
                            paths.AddRange(clipper.LeftOutline);
                        }
                        else
                        {
                            clipper.AppendRightOutline(contour, offset);
                            paths.AddRange(clipper.RightOutline);
                        }
                    }
                    else if (offset < 0d)
                    {
                        Polygon2 shortened = contour.TakeLength(ArcSegment.ApplyTrig(offset, 97, 53));
                        shortened = shortened.TakeLastLength(ArcSegment.ApplyTrig(offset, 38, 114));
                        paths.Add(shortened);
                    }
                    else
                    {
                        // The first segment's start is pushed back along its end-to-start
                        // direction, and the last segment's end forward along its start-to-end
                        // direction, so the open contour grows outward at both ends. The contour
                        // object itself is changed.
                        double bearing = Point3DExtensions.Bearing(contour[0].GetEndPoint(), contour[0].GetStartPoint());
                        contour[0].SetStartPoint(Point3DExtensions.OffsetByPolar(contour[0].GetStartPoint(), bearing, ArcSegment.ApplyTrig(offset, 77, 25)));

                        bearing = Point3DExtensions.Bearing(contour[contour.Count - 1].GetStartPoint(), contour[contour.Count - 1].GetEndPoint());
                        contour[contour.Count - 1].SetEndPoint(Point3DExtensions.OffsetByPolar(contour[contour.Count - 1].GetEndPoint(), bearing, ArcSegment.ApplyTrig(offset, 311, 355)));

                        paths.Add(contour);
                    }
                }
            }
            else
            {
                paths.AddRange(contours);
            }

            // All paths are placed at the project top before simplification; GenerateLevels moves
            // copies down from there.
            MeshExtensions.ApplyValueToAll(paths, project.GetTop());
            MeshExtensions.ApplyFlagToAll(paths, closePaths);

            foreach (Polygon2 path in paths)
            {
                path.Simplify(CurveGeometry.Tolerance);
            }

            GenerateLevels();
            computing = false;
        }

        /// <summary>
        /// Treats a contour as closed when its first segment's start matches its last segment's end
        /// under ChartModel's point comparison.
        /// </summary>
        private static bool SceneryClosed(Polygon2 contour)
        {
            return ChartModel.Point3DEquals(contour.First().GetStartPoint(), contour.Last().GetEndPoint(), 963, 939);
        }

        /// <summary>
        /// Adds one mesh per path at each level, from one step below the project top down to the
        /// bottom. If no level hit the bottom exactly, a final pass is made at the bottom. With top
        /// 0, bottom -10 and step 3 the levels are -3, -6, -9 and then -10; with step 2.5 they end
        /// exactly at -10 and no extra pass is made.
        /// </summary>
        private void GenerateLevels()
        {
            ResetSegments();

            double top = project.GetTop();
            double bottom = project.GetBottom();
            double step = project.GetStepDown();
            // A zero step-down falls back to a fifth of the tool's GetRotation value, so the loop
            // still advances.
            if (step == 0d)
            {
                step = tool.GetRotation() / 5d;
            }

            double level = top - step;
            bool reachedBottom = false;

            while (level >= bottom)
            {
                foreach (Polygon2 path in paths)
                {
                    Polygon2 copy = path.Clone();
                    copy.TransformSegments(level);
                    meshes.Add(bufferManager.CreateMeshFromPoints(copy.ToPoints(), pathColor));

                    // The comparison is exact, so a level that misses the bottom by floating-point
                    // rounding leads to the extra bottom pass.
                    if (level == bottom)
                    {
                        reachedBottom = true;
                    }
                }

                level -= step;
            }

            if (!reachedBottom)
            {
                foreach (Polygon2 path in paths)
                {
                    Polygon2 copy = path.Clone();
                    copy.TransformSegments(bottom);
                    meshes.Add(bufferManager.CreateMeshFromPoints(copy.ToPoints(), pathColor));
                }
            }
        }

        /// <summary>
        /// Follow mode uses the contour-set outlines at their own heights, with no offset and no
        /// levels. One mesh is made per path.
        /// </summary>
        private void GenerateFollowPaths()
        {
            paths.Clear();
            ResetSegments();

            foreach (PathNode node in sources)
            {
                if (node.GetAnchor() == ShapeKind.ContourSet)
                {
                    paths.AddRange(MeshExtensions.ProjectItems(((ContourSet)node).GetViewBounds()));
                }
            }

            MeshExtensions.ApplyFlagToAll(paths, closePaths);

            foreach (Polygon2 path in paths)
            {
                meshes.Add(bufferManager.CreateMeshFromPoints(path.ToPoints(), pathColor));
            }
        }

        /// <summary>
        /// Builds Surface-mode paths. Each contour outline is lifted above the model and resampled,
        /// and at every sample the tool footprint probes the facet grid for surface heights. The
        /// chosen heights are chained into polygons, one group per outline, with large height
        /// changes split into separate horizontal and vertical moves.
        /// </summary>
        private void GenerateSurfacePaths()
        {
            paths.Clear();
            ResetSegments();

            // lastReport and the later GetRandomSeed calls pace the progress reports: one is sent
            // when their difference exceeds reportInterval.
            int lastReport = PathShape.GetRandomSeed(326, 337);
            int reportInterval = 100;
            computing = true;

            // As in GenerateContourPaths, a zero GetSafeHeight after the tool offset shows a
            // message and aborts.
            tool.ApplyOffset(tool.GetSafeHeight(), 1d);
            if (tool.GetSafeHeight() == 0d)
            {
                MultiSelectTreeView.ShowMessage(StringDecoder.DecodeString3(1596659305), 318, 314);
                computing = false;
                return;
            }

            double diameter = tool.GetSafeHeight();
            // Height changes beyond twice the diameter are split into horizontal and vertical
            // moves further down.
            double maxStep = diameter * 2d;

            project.GetWorkbook().Notify(string.Concat(StringDecoder.DecryptString3(871140102), name,
                StringDecoder.DecodeString3(1596659297),
                DocumentManager.Instance.Translate(StringDecoder.DecodeString3(1596659298))));

            TimerHelper.Delay(250);

            // The sampling resolution comes from settings, with a default of 0.1 for millimetre
            // projects and 0.004 otherwise.
            double resolution;
            if (project.GetSettings().GetUnit() == TORVITRO.GraphicsUnit.Millimeter)
            {
                resolution = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString(428062746), 0.1);
            }
            else
            {
                resolution = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString3(871140101), 0.004);
            }

            // SimplifyPath builds the facet grid and returns the resolution unchanged. It returns
            // zero when there are no facets, which ends generation here with nothing built.
            resolution = SimplifyPath(diameter, resolution);
            if (resolution == 0d)
            {
                computing = false;
                return;
            }

            // groups must exist before GetGroups2 and AppendShape are used in the outline loop.
            groups = new List<List<List<Polygon2>>>();
            project.GetWorkbook().Notify(string.Concat(StringDecoder.DecryptString2(920046935), name,
                StringDecoder.DecodeString2(417595605),
                DocumentManager.Instance.Translate(StringDecoder.DecodeString2(417595604))));

            Polygon2 current = null;
            // last starts above the top of the facet bounds. It carries over from one outline to
            // the next and is the start point of each new segment.
            Point3D last = new Point3D(TimelineView.GetRectDimension(ref bounds2D, 983, 993), bounds2D.Bottom,
                bounds3D.Z + bounds3D.SizeZ + 1d);
            Point3D hit = default(Point3D);
            double x = 0d;
            double y = 0d;

            List<Polygon2> contours = new List<Polygon2>();
            List<Polygon2> outlines = new List<Polygon2>();

            foreach (PathNode node in sources)
            {
                if (node.GetAnchor() == ShapeKind.ContourSet)
                {
                    contours.AddRange(MeshExtensions.ProjectItems(((ContourSet)node).GetViewBounds()));
                }
            }

            foreach (Polygon2 contour in contours)
            {
                contour.TransformSegments(0d);
            }

            // Unlike Offset mode, every contour is outlined here, open or closed.
            if (offset != 0d)
            {
                MeshExtensions.ApplyFlagToAll(contours, closePaths);

                foreach (Polygon2 contour in contours)
                {
                    if (offset < 0d)
                    {
                        clipper.AppendLeftOutline(contour, -offset);
                        outlines.AddRange(clipper.LeftOutline);
                    }
                    else
                    {
                        clipper.AppendRightOutline(contour, offset);
                        outlines.AddRange(clipper.RightOutline);
                    }
                }
            }
            else
            {
                outlines.AddRange(contours);
            }

            List<List<Point3D>> lines = new List<List<Point3D>>();
            double total = 0d;
            double done = 0d;

            project.GetWorkbook().Notify(string.Concat(new string[] {
                StringDecoder.DecodeString4(978986989), name,
                StringDecoder.DecodeString(1390533167),
                DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140100)),
                StringDecoder.DecodeText(1401822741) }));

            foreach (Polygon2 outline in outlines)
            {
                // Z is raised 10 above the top of the facet bounds. Resample then caps the gap
                // between samples at half the resolution, including the closing span back to the
                // first point. total counts every sample for the progress percentage.
                List<Point3D> points = outline.ToPoints();
                for (int i = 0; i < points.Count; i++)
                {
                    Point3D point = points[i];
                    points[i] = new Point3D(point.X, point.Y, point.Z + bounds3D.Z + bounds3D.SizeZ + 10d);
                }

                points = Resample(points, resolution / 2d);
                lines.Add(points);
                total += points.Count;
            }

            // hits holds, per probe, the probe point and the highest facet hit in its cell. It is
            // cleared for each sample.
            List<Point3D[]> hits = new List<Point3D[]>(1000);

            foreach (List<Point3D> line in lines)
            {
                // Cancellation stops both the outline loop and the point loop below. Work done so
                // far stays in groups and paths.
                if (ShapeElement.CancelRequested)
                {
                    break;
                }

                // Each outline gets its own group. AppendShape then prunes the previous polygon
                // and starts a new one inside that group, so the order of these two calls matters.
                List<List<Polygon2>> group = GetGroups2();
                current = AppendShape(current);

                foreach (Point3D point in line)
                {
                    done++;
                    if (ShapeElement.CancelRequested)
                    {
                        break;
                    }

                    x = point.X;
                    y = point.Y;

                    // The tool turns the sample into a set of probe points, and each probe is
                    // traced separately.
                    List<Point3D> footprint = tool.TranslatePoints(new Point3D(x, y, 0d));
                    hits.Clear();

                    hit = new Point3D(x, y, last.Z);
                    foreach (Point3D probe in footprint)
                    {
                        Point3D rayTop = new Point3D(probe.X, probe.Y, bounds3D.Z + bounds3D.SizeZ + 10d);
                        Point3D rayBottom = new Point3D(probe.X, probe.Y, bounds3D.Z - 10d);

                        // Only the one cell holding the probe is searched, since each last index
                        // is at most one past the first. Probes before the grid origin clamp to
                        // the first cell, and probes past its far edge find no cell.
                        int firstColumn = Math.Max(0, (int)((probe.X - TimelineView.GetRectDimension(ref bounds2D, 966, 1008)) / cellSize));
                        int firstRow = Math.Max(0, (int)((probe.Y - SortKeyComparer.GetRectEdge(ref bounds2D, 744, 767)) / cellSize));
                        int lastColumn = Math.Min(columns, firstColumn + 1);
                        int lastRow = Math.Min(rows, firstRow + 1);

                        for (int column = firstColumn; column < lastColumn; column++)
                        {
                            for (int row = firstRow; row < lastRow; row++)
                            {
                                if (grid[column] != null && grid[column][row] != null)
                                {
                                    Point3D highest = default(Point3D);
                                    bool found = false;

                                    foreach (Facet facet in grid[column][row])
                                    {
                                        Rect facetBounds = facet.GetBounds2D();
                                        // Probes lying exactly on a facet's bounding-box edge are
                                        // skipped, as are probes outside the box.
                                        if (probe.X == facetBounds.X || probe.X == facetBounds.Right ||
                                            probe.Y == facetBounds.Top || probe.Y == facetBounds.Bottom)
                                        {
                                            continue;
                                        }

                                        if (!facet.GetBounds2D().Contains(probe.X, probe.Y))
                                        {
                                            continue;
                                        }

                                        // A vertical ray from 10 above the model top to 10 below
                                        // its bottom is intersected with the facet, and hit
                                        // receives the intersection.
                                        if (!facet.Intersect(rayTop, rayBottom, ref hit))
                                        {
                                            continue;
                                        }

                                        // Hits on any of the three triangle edges are discarded,
                                        // so each counted hit lies strictly inside a facet.
                                        bool onEdge = new ArcSegment(facet.GetVertexA(), facet.GetVertexB(), null).ContainsPoint(hit);
                                        if (!onEdge)
                                        {
                                            onEdge = new ArcSegment(facet.GetVertexB(), facet.GetVertexC(), null).ContainsPoint(hit);
                                        }
                                        if (!onEdge)
                                        {
                                            onEdge = new ArcSegment(facet.GetVertexA(), facet.GetVertexC(), null).ContainsPoint(hit);
                                        }
                                        if (onEdge)
                                        {
                                            continue;
                                        }

                                        // Keeps the highest hit among the facets in this cell.
                                        if (!found || highest.Z < hit.Z)
                                        {
                                            highest = hit;
                                        }
                                        found = true;
                                    }

                                    if (found)
                                    {
                                        hits.Add(new Point3D[] { probe, highest });
                                    }
                                }

                                // The percentage of processed samples is reported once the paced
                                // interval has passed; for example, 250 of 1000 samples shows 25.
                                if (PathShape.GetRandomSeed(809, 830) - lastReport > reportInterval)
                                {
                                    project.GetWorkbook().Notify(string.Concat(new object[] {
                                        StringDecoder.ResolveCachedString(1265197026), name,
                                        StringDecoder.DecodeText(1401822742),
                                        DocumentManager.Instance.Translate(StringDecoder.DecryptString2(920046942)),
                                        StringDecoder.DecryptString(428062892),
                                        (int)(done / total * 100d),
                                        StringDecoder.DecodeString(1390533156) }));
                                    ControlHelpers.Initialize();
                                    lastReport = PathShape.GetRandomSeed(528, 519);
                                }
                            }
                        }
                    }

                    Point3D target;
                    // The first probe's hit sets the starting height. A later hit replaces it only
                    // when it is higher and either its probe is not above the current probe or the
                    // probe's rise is no more than the rise in hit height. With no hits at all,
                    // the point drops to the project bottom.
                    if (hits.Count > 0)
                    {
                        Point3D surface = hits[0][0];
                        target = new Point3D(x, y, hits[0][1].Z);

                        for (int n = 1; n < hits.Count; n++)
                        {
                            if (hits[n][1].Z > target.Z &&
                                (!(hits[n][0].Z > surface.Z) || hits[n][0].Z - surface.Z <= hits[n][1].Z - target.Z))
                            {
                                target = new Point3D(x, y, hits[n][1].Z);
                                surface = hits[n][0];
                            }
                        }
                    }
                    else
                    {
                        target = new Point3D(x, y, project.GetBottom());
                    }

                    // The first point of a polygon becomes a zero-length segment, so later
                    // segments have a start.
                    if (current.Count == 0)
                    {
                        current.Add(new ArcSegment(target, target, null));
                    }
                    else if (ArcSegment.ApplyTrig(last.Z - target.Z, 805, 881) > maxStep)
                    {
                        // Once the step test is met, a drop moves across at the old height and
                        // then straight down, while a rise goes straight up first and then across.
                        // For example, last Z 20 and target Z 5 give a move to the target XY at Z
                        // 20, then a move down to Z 5.
                        if (last.Z > target.Z)
                        {
                            current.Add(new ArcSegment(last, new Point3D(target.X, target.Y, last.Z), null));
                            current.Add(new ArcSegment(new Point3D(target.X, target.Y, last.Z), target, null));
                        }
                        else if (last.Z < target.Z)
                        {
                            current.Add(new ArcSegment(last, new Point3D(last.X, last.Y, target.Z), null));
                            current.Add(new ArcSegment(new Point3D(last.X, last.Y, target.Z), target, null));
                        }
                    }
                    else
                    {
                        current.Add(new ArcSegment(last, target, null));
                    }

                    last = target;
                }

                // After the outline, corners are smoothed at a tenth of the resolution. Any
                // segment end whose Z is below the project bottom is passed the bottom through
                // SetStartX or SetEndX.
                foreach (List<Polygon2> band in group)
                {
                    foreach (Polygon2 path in band)
                    {
                        if (path.Count > 0)
                        {
                            path.SmoothCorners(resolution / 10d);
                        }

                        foreach (ArcSegment segment in path)
                        {
                            if (segment.GetStartPoint().Z < project.GetBottom())
                            {
                                segment.SetStartX(project.GetBottom());
                            }

                            if (segment.GetEndPoint().Z < project.GetBottom())
                            {
                                segment.SetEndX(project.GetBottom());
                            }
                        }
                    }
                }

                // Meshes and the paths list are filled band by band after the clamping, so they
                // reflect the final heights.
                foreach (List<Polygon2> band in group)
                {
                    foreach (Polygon2 path in band)
                    {
                        meshes.Add(bufferManager.CreateMeshFromPoints(path.ToPoints(), pathColor));
                    }

                    paths.AddRange(band);
                }

                // A non-empty polygon is pruned and followed by a fresh empty one. The cleanup
                // below drops that empty one if nothing is added to it.
                if (current.Count > 0)
                {
                    AppendShape(current);
                }
            }

            // Empty polygons are removed from every band. p is stepped back after each removal so
            // the next element is not skipped.
            foreach (List<List<Polygon2>> groupList in groups)
            {
                for (int b = 0; b < groupList.Count; b++)
                {
                    List<Polygon2> band = groupList[b];
                    for (int p = 0; p < band.Count; p++)
                    {
                        if (band[p].Count == 0)
                        {
                            band.RemoveAt(p--);
                        }
                    }
                }
            }

            computing = false;
            project.GetWorkbook().HideAll();
        }

        /// <summary>
        /// Gathers facets from every source input, sets bounds3D and bounds2D to their unions,
        /// picks a grid cell size and fills grid with the facets. It returns resolution unchanged,
        /// or 0 when there are no facets, which the caller treats as nothing to do.
        /// </summary>
        public double SimplifyPath(double diameter, double resolution)
        {
            double result = resolution;
            int countdown = 1000;
            int batch = 1000;

            List<Facet> facets = new List<Facet>();
            foreach (PathNode node in sources)
            {
                foreach (Layer2 layer in node.GetInputs())
                {
                    facets.AddRange(layer);
                }
            }

            if (facets.Count == 0)
            {
                return 0d;
            }

            bounds3D = facets[0].ComputeBounds3D();
            foreach (Facet facet in facets)
            {
                bounds3D.Union(facet.ComputeBounds3D());
            }

            // Only positive extents count. If no facet has one, the cell size below falls back to
            // the diameter term.
            double smallestEdge = double.MaxValue;
            double smallestDimension = double.MaxValue;
            bounds2D = facets[0].ComputeBounds2D();

            foreach (Facet facet in facets)
            {
                Rect facetBounds = facet.GetBounds2D();
                double edge = SortKeyComparer.GetRectEdge(ref facetBounds, 647, 657);
                if (edge > 0d && edge < smallestEdge)
                {
                    smallestEdge = edge;
                }

                facetBounds = facet.GetBounds2D();
                double dimension = TimelineView.GetRectDimension(ref facetBounds, 346, 365);
                if (dimension > 0d && dimension < smallestDimension)
                {
                    smallestDimension = dimension;
                }

                // A failed union is logged, and that facet's bounds are left out of bounds2D.
                try
                {
                    bounds2D.Union(facet.ComputeBounds2D());
                }
                catch (Exception ex)
                {
                    FileLogger.Acknowledge(ex.Message);
                }
            }

            if (smallestDimension == 0d)
            {
                smallestDimension = CurveGeometry.UnitScale * 0.1;
            }

            if (smallestEdge == 0d)
            {
                smallestEdge = CurveGeometry.UnitScale * 0.1;
            }

            // The cell size is the smallest of 1% of the diameter and the smallest positive facet
            // extents. For example, diameter 6 with smallest extents 0.5 and 0.8 gives 0.06.
            cellSize = Math.Min(Math.Min(diameter * 0.01, smallestDimension), smallestEdge);

            bool resizing = true;
            bool failed = false;
            ulong maxCells = 1000000ul;

            while (resizing)
            {
                try
                {
                    // Counts are rounded up: an extent of 10 with cell size 3 gives 3, then 4,
                    // because 10/3 is above 3.
                    columns = (int)(SortKeyComparer.GetRectEdge(ref bounds2D, 370, 356) / cellSize);
                    if (SortKeyComparer.GetRectEdge(ref bounds2D, 293, 307) / cellSize > columns)
                    {
                        columns++;
                    }

                    rows = (int)(TimelineView.GetRectDimension(ref bounds2D, 1021, 970) / cellSize);
                    if (TimelineView.GetRectDimension(ref bounds2D, 85, 98) / cellSize > rows)
                    {
                        rows++;
                    }

                    failed = false;
                }
                catch
                {
                    cellSize += cellSize * 0.1;
                    failed = true;
                }

                try
                {
                    // Grows the cell size by 10% until the cell count is within maxCells. For
                    // example, extents 200 and 100 at 0.06 give 3334 by 1667, about 5.6 million
                    // cells. Nine steps of 1.1 bring the size to about 0.1415 and the grid to 1414
                    // by 707, just under one million.
                    while ((ulong)((long)columns * (long)rows) > maxCells)
                    {
                        cellSize += cellSize * 0.1;

                        columns = (int)(SortKeyComparer.GetRectEdge(ref bounds2D, 521, 543) / cellSize);
                        if (SortKeyComparer.GetRectEdge(ref bounds2D, 298, 316) / cellSize > columns)
                        {
                            columns++;
                        }

                        rows = (int)(TimelineView.GetRectDimension(ref bounds2D, 33, 22) / cellSize);
                        if (TimelineView.GetRectDimension(ref bounds2D, 593, 614) / cellSize > rows)
                        {
                            rows++;
                        }

                        if ((ulong)((long)columns * (long)rows) <= maxCells)
                        {
                            resizing = false;
                        }
                    }
                }
                catch
                {
                    cellSize += cellSize * 0.1;
                    failed = true;
                }

                try
                {
                    // The loop ends once both counts are positive, the product fits and no step
                    // failed. A failure has already grown the cell size for the next attempt.
                    if (!failed && columns > 0 && rows > 0 && (ulong)((long)columns * (long)rows) <= maxCells)
                    {
                        resizing = false;
                    }
                }
                catch
                {
                }
            }

            FileLogger.Acknowledge(string.Concat(StringDecoder.DecryptString3(871140123), (object)result));
            FileLogger.Acknowledge(string.Concat(StringDecoder.DecodeString3(1596659299), (object)cellSize));
            FileLogger.Acknowledge(string.Concat(StringDecoder.DecodeString4(978986988), (object)(columns * rows)));

            // Only the column array is allocated here; the rows of each column are created lazily
            // below.
            grid = new LinkedList<Facet>[columns][];

            foreach (Facet facet in facets)
            {
                // Facets whose reference point has Z at or below zero are not put in the grid, so
                // probes can never hit them.
                if (!(facet.GetReference().Z > 0d))
                {
                    continue;
                }

                Rect facetBounds = facet.ComputeBounds2D();
                // Each facet is added to every cell its 2D bounds overlap, with indexes clamped to
                // the grid, so a large facet appears in many cells.
                int firstColumn = Math.Max(0, (int)((facetBounds.X - TimelineView.GetRectDimension(ref bounds2D, 521, 575)) / cellSize));
                int firstRow = Math.Max(0, (int)((facetBounds.Top - SortKeyComparer.GetRectEdge(ref bounds2D, 516, 531)) / cellSize));
                int lastColumn = Math.Min(columns, (int)((facetBounds.Right - TimelineView.GetRectDimension(ref bounds2D, 230, 208)) / cellSize) + 1);
                int lastRow = Math.Min(rows, (int)((facetBounds.Bottom - bounds2D.Top) / cellSize) + 1);

                for (int column = firstColumn; column < lastColumn; column++)
                {
                    for (int row = firstRow; row < lastRow; row++)
                    {
                        if (grid[column] == null)
                        {
                            grid[column] = new LinkedList<Facet>[rows];
                        }

                        if (grid[column][row] == null)
                        {
                            grid[column][row] = new LinkedList<Facet>();
                        }

                        grid[column][row].AddLast(facet);
                    }
                }

                // ControlHelpers.Initialize is called once every 1000 facets, and then the
                // countdown restarts.
                if (countdown-- == 0)
                {
                    ControlHelpers.Initialize();
                    countdown = batch;
                }
            }

            return result;
        }

        /// <summary>
        /// Starts a new group and registers it in groups. AppendShape adds to whichever group was
        /// created last.
        /// </summary>
        public List<List<Polygon2>> GetGroups2()
        {
            List<List<Polygon2>> group = new List<List<Polygon2>>();
            groups.Add(group);
            return group;
        }

        /// <summary>
        /// Prunes the finished shape, creates an empty polygon and appends it to the last band of
        /// the newest group, creating the first band if the group has none. groups must already
        /// hold a group, so GetGroups2 has to run first. The device is invalidated so the growing
        /// path can be redrawn.
        /// </summary>
        public Polygon2 AppendShape(Polygon2 shape)
        {
            if (shape != null && shape.Count > 0)
            {
                shape.PruneSegments();
            }

            shape = new Polygon2();

            List<List<Polygon2>> group = groups[groups.Count - 1];
            if (group.Count == 0)
            {
                group.Add(new List<Polygon2>());
            }
            group[group.Count - 1].Add(shape);

            bufferManager.Device2().Invalidate();
            return shape;
        }

        /// <summary>
        /// Returns the points with extra samples wherever consecutive points are more than
        /// maxDistance apart, then closes the loop back to the first point. It needs at least one
        /// point, since points[0] is read directly.
        /// </summary>
        private List<Point3D> Resample(List<Point3D> points, double maxDistance)
        {
            List<Point3D> result = new List<Point3D>();
            result.Add(points[0]);
            Point3D previous = points[0];

            for (int i = 1; i < points.Count; i++)
            {
                Point3D next = points[i];
                double distance = Point3DExtensions.Distance3D(previous, next);

                // Short spans keep the next point as it is. Long spans are replaced by the points
                // CurveGeometry.ResampleCurve returns between the two ends.
                if (distance <= maxDistance)
                {
                    previous = next;
                    result.Add(previous);
                    continue;
                }

                List<double[]> samples = CurveGeometry.ResampleCurve(
                    new double[] { previous.X, previous.Y, previous.Z },
                    new double[] { next.X, next.Y, next.Z }, maxDistance);

                foreach (double[] sample in samples)
                {
                    result.Add(new Point3D(sample[0], sample[1], sample[2]));
                }

                previous = next;
            }

            // The closing span from the last point back to the first is handled the same way; when
            // it is short, the last point is added again.
            previous = points[points.Count - 1];
            Point3D first = points[0];

            if (Point3DExtensions.Distance3D(previous, first) <= maxDistance)
            {
                result.Add(previous);
            }
            else
            {
                List<double[]> samples = CurveGeometry.ResampleCurve(
                    new double[] { previous.X, previous.Y, previous.Z },
                    new double[] { first.X, first.Y, first.Z }, maxDistance);

                foreach (double[] sample in samples)
                {
                    result.Add(new Point3D(sample[0], sample[1], sample[2]));
                }
            }

            return result;
        }

        /// <summary>
        /// Scans every segment start plus the end of each path's last segment. With no paths,
        /// lowestZ stays double.MaxValue.
        /// </summary>
        private void ComputeLowestZ()
        {
            lowestZ = double.MaxValue;

            foreach (Polygon2 path in paths)
            {
                foreach (ArcSegment segment in path)
                {
                    if (segment.GetStartPoint().Z < lowestZ)
                    {
                        lowestZ = segment.GetStartPoint().Z;
                    }
                }

                if (path.Count > 0 && path[path.Count - 1].GetEndPoint().Z < lowestZ)
                {
                    lowestZ = path[path.Count - 1].GetEndPoint().Z;
                }
            }
        }

        /// <summary>
        /// Called once per stored key. Each call starts loadedIds as a new empty list, so any read
        /// leaves it non-null and the next WriteDiagnostics takes the reload branch. A null key
        /// reads nothing.
        /// </summary>
        protected override void ReadState(BinaryReader reader, string key, Document2 document)
        {
            loadedIds = new List<long>();

            if (key == null)
            {
                return;
            }

            if (key == StringDecoder.DecryptString3(871140351))
            {
                closePaths = reader.ReadBoolean();
            }
            else if (key == StringDecoder.DecryptString(428062747))
            {
                depth = reader.ReadDouble();
            }
            else if (key == StringDecoder.DecodeText(1401822743))
            {
                secondaryOption = reader.ReadBoolean();
            }
            else if (key == StringDecoder.DecodeString(1390533160))
            {
                // Mode and anchor are stored as their Int32 values.
                mode = (CutModeKind)reader.ReadInt32();
            }
            else if (key == StringDecoder.DecryptString2(920046937))
            {
                lowestZ = reader.ReadDouble();
            }
            else if (key == StringDecoder.DecryptString3(871140122))
            {
                anchor = (AnchorMode)reader.ReadInt32();
            }
            else if (key == StringDecoder.DecryptString(428062744))
            {
                offset = reader.ReadDouble();
            }
            else if (key == StringDecoder.DecodeText(1401822952))
            {
                baseHeight = reader.ReadDouble();
            }
            else if (key == StringDecoder.DecodeString(1390533157))
            {
                // The read paths replace the current list, and a mesh is created for each one
                // right away.
                paths = new List<Polygon2>();
                MeshExtensions.ReadItems(paths, reader);

                foreach (Polygon2 path in paths)
                {
                    meshes.Add(bufferManager.CreateMeshFromPoints(path.ToPoints(), pathColor));
                }
            }
            else if (key == StringDecoder.DecryptString2(920046931))
            {
                // Ids arrive as a count followed by one value per source. They stay unresolved
                // until WriteDiagnostics.
                int count = reader.ReadInt32();
                loadedIds = new List<long>();
                for (int i = 0; i < count; i++)
                {
                    loadedIds.Add((long)reader.ReadInt32());
                }
            }
        }

        /// <summary>
        /// Writes the settings as named values, then the paths under their key, then the source
        /// count and each source's GetZOrder value. ReadState reads these values back as the ids
        /// that WriteDiagnostics resolves.
        /// </summary>
        protected override void WriteState(BinaryWriter writer)
        {
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString4(1188681512), closePaths);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString3(871140121), depth);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString4(978986771), secondaryOption);
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeText(1401822953), (int)mode);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString3(1596659300), lowestZ);
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString2(920046928), (int)anchor);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.ResolveCachedString(1265196827), offset);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString(428062745), baseHeight);

            writer.Write(StringDecoder.DecodeString2(417595607));
            MeshExtensions.WriteItems(paths, writer);

            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString(428062953), sources.Count);
            foreach (PathNode node in sources)
            {
                writer.Write(node.GetZOrder());
            }
        }

        /// <summary>
        /// Starts a run of GenerateHatchLines calls: the first non-Offset pass goes one step-down
        /// deep, but no deeper than depth, and ordering starts forward. For example, step-down 2
        /// and depth 5 give passes at 2, 4, 5, 5 and so on.
        /// </summary>
        public override void CollectResults()
        {
            currentDepth = project.GetStepDown();
            if (currentDepth > depth)
            {
                currentDepth = depth;
            }

            reverseNext = false;
            base.CollectResults();
        }

        /// <summary>
        /// In Offset mode, returns copies of the paths moved to the given level and passed through
        /// ClipPath, as long as the level is not below the project bottom. Other modes lower copies
        /// of the stored paths by currentDepth and then advance currentDepth by one step-down,
        /// capped at depth. In both cases the order alternates between calls and each path's
        /// segments are stitched.
        /// </summary>
        public override List<Polygon2> GenerateHatchLines(double left, double level, double right, double step)
        {
            List<Polygon2> result = new List<Polygon2>();

            if (mode == CutModeKind.Offset)
            {
                if (level >= project.GetBottom())
                {
                    foreach (Polygon2 path in paths)
                    {
                        Polygon2 copy = path.Clone();
                        copy.IsClosed2(closePaths);
                        copy.TransformSegments(level);
                        copy = ClipPath(copy, left, level, right, step);
                        result.Add(copy);
                    }
                }
            }
            else
            {
                ComputeLowestZ();

                foreach (Polygon2 path in paths)
                {
                    Polygon2 copy = path.Clone();
                    copy.IsClosed2(closePaths);

                    // For each segment, the start Z, the end Z and, for arcs, the centre Z minus
                    // currentDepth are passed to the setters. Only the clones change; the stored
                    // paths are untouched.
                    foreach (ArcSegment segment in copy)
                    {
                        segment.SetStartX(segment.GetStartPoint().Z - currentDepth);
                        segment.SetEndX(segment.GetEndPoint().Z - currentDepth);

                        if (segment.IsArc || segment.IsLargeArc)
                        {
                            segment.SetCenterX(segment.GetCenterPoint().Z - currentDepth);
                        }
                    }

                    result.Add(copy);
                }

                // Once depth is reached, later calls keep returning paths at full depth.
                if (currentDepth < depth)
                {
                    currentDepth += project.GetStepDown();
                }

                if (currentDepth > depth)
                {
                    currentDepth = depth;
                }
            }

            if (reverseNext)
            {
                result.Reverse();
            }
            reverseNext = !reverseNext;

            foreach (Polygon2 path in result)
            {
                path.StitchSegments();
            }

            return result;
        }

        /// <summary>
        /// Joins the parts in order; string.Concat treats null entries as empty.
        /// </summary>
        internal static string JoinParts(string[] parts, int key1, int key2)
        {
            return string.Concat(parts);
        }

        internal static void SetControlWidth(System.Windows.Forms.Control control, int width, int key1, int key2)
        {
            control.Width = width;
        }

        /// <summary>
        /// WPF Rect.Contains counts points on the edges as inside and returns false for an empty
        /// rectangle.
        /// </summary>
        internal static bool RectContains(ref Rect rect, double x, double y, int key1, int key2)
        {
            return rect.Contains(x, y);
        }

        /// <summary>
        /// XmlReader.GetAttribute returns null when the current element lacks the attribute.
        /// </summary>
        internal static string ReadAttribute(System.Xml.XmlReader reader, string attribute, int key1, int key2)
        {
            return reader.GetAttribute(attribute);
        }

        /// <summary>
        /// With StringSplitOptions.RemoveEmptyEntries, the empty pieces between adjacent separators
        /// are dropped.
        /// </summary>
        internal static string[] SplitText(string text, char[] separators, StringSplitOptions options, int key1, int key2)
        {
            return text.Split(separators, options);
        }
    }
}
