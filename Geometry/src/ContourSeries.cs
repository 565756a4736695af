/*
 * Slices a set of source render batches into horizontal layers and builds, for each layer, contour
 * paths plus parallel fill lines spaced by lineSpacing, which can be turned 90 degrees. Contour
 * and fill paths are kept as index-paired per-layer lists and are also uploaded as colored
 * segments into per-color buffer lists, which are released before they are rebuilt. Parameter
 * edits only set needsRegenerate or needsFillUpdate. The rebuild happens in Recalculate, which
 * calls GenerateLayers under a lock. Slice then emits the layers bottom-up with the fill lines in
 * a zigzag order, and the binary read/write code persists spacing, height, both layer lists and
 * the source identifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows;
using System.IO;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
namespace Geometry
{
    public class ContourSeries : SketchElement
    {
        /// <summary>
        /// Batches being sliced, filled from sourceIds in Recalculate; GenerateLayers reads the
        /// first element, so it must not run on an empty list.
        /// </summary>
        private List<RenderBatch> sources;
        /// <summary>
        /// One list of fill paths per slice, paired by index with contourLayers; Slice reads an
        /// entry only while the layer index is below this count.
        /// </summary>
        private List<List<SegmentPath>> fillLayers;
        private List<List<SegmentPath>> contourLayers;
        /// <summary>
        /// Segment slots grouped by the FillColor that was current when each slot was created;
        /// every slot is handed back to Material on release.
        /// </summary>
        private Dictionary<Color, List<BufferSlot>> fillBuffers;
        private Dictionary<Color, List<BufferSlot>> contourBuffers;
        /// <summary>
        /// Distance between fill lines passed to BuildLayoutFromTree; OnRemoved resets it to a
        /// quarter of the mill tool diameter.
        /// </summary>
        private double lineSpacing;
        /// <summary>
        /// Z step between successive slices in GenerateLayers.
        /// </summary>
        private double layerHeight;
        private bool showContours;
        private bool showFill;
        private bool rotateFill;
        /// <summary>
        /// Tool matched by the stroke's tool name; while it is null, Recalculate skips generation.
        /// </summary>
        private MillTool tool;
        /// <summary>
        /// Set while persisted groups are read so that UpdateBounds does nothing during loading.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// Identifiers read from the file; they are non-null only until the next Recalculate
        /// resolves them into sources.
        /// </summary>
        private List<long> sourceIds;
        private GeometryManager geometryManager;
        private bool isUpdating;
        /// <summary>
        /// Set when layerHeight changes and set at construction, so the first generation builds
        /// every slice.
        /// </summary>
        private bool needsRegenerate;
        /// <summary>
        /// Set when only the fill must be rebuilt from the stored contour layers, keeping the
        /// contours as they are.
        /// </summary>
        private bool needsFillUpdate;
        public override bool IsPrintable() { return true; }
        public override bool IsHidden() { return true; }
        public ContourSeries(GeometryManager manager)
            : base(manager)
        {
            this.Kind = OperationKind.Contour;
            this.layerHeight = 0.5;
            this.fillLayers = new List<List<SegmentPath>>();
            this.contourLayers = new List<List<SegmentPath>>();
            this.sourceIds = null;
            CanDelete = true;
            this.geometryManager = manager;
            // The label joins a translated text, a separator and the next page identifier.
            this.Label = SyntaxColorizer.JoinThree(Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973856)), StringDecoder.ResolveString2(2082973810), PageManager.NextId().ToString(), 269, 273);
            this.layerHeight = CurveMath.DefaultSpacing;
            this.lineSpacing = CurveMath.DefaultSpacing;
            this.fillBuffers = new Dictionary<Color, List<BufferSlot>>();
            this.contourBuffers = new Dictionary<Color, List<BufferSlot>>();
            this.showContours = false;
            this.showFill = true;
            this.rotateFill = false;
            // Starting with needsRegenerate set makes the first GenerateLayers call slice
            // everything.
            this.needsRegenerate = true;
            this.needsFillUpdate = false;
        }
        /// <summary>
        /// OnCreated releases both buffer sets before base disposal, so the segments go back to
        /// Material while this object still holds them.
        /// </summary>
        public override void Dispose()
        {
            OnCreated();
            base.Dispose();
        }
        /// <summary>
        /// Releases every fill and contour slot and empties both layer lists; GenerateLayers calls
        /// it before a full re-slice.
        /// </summary>
        public override void OnCreated()
        {
            ReleaseFillBuffers();
            ReleaseContourBuffers();
            base.OnCreated();
        }
        /// <summary>
        /// Returns each fill slot to Material and clears fillLayers, leaving the contour side
        /// untouched, which the fill-only rebuild depends on.
        /// </summary>
        private void ReleaseFillBuffers()
        {
            foreach (KeyValuePair<Color, List<BufferSlot>> entry in this.fillBuffers)
            {
                foreach (BufferSlot slot in entry.Value)
                {
                    this.Material.ReleaseSegment(slot);
                }
            }
            this.fillBuffers.Clear();
            this.fillLayers.Clear();
        }
        /// <summary>
        /// Contour counterpart of ReleaseFillBuffers; it clears contourLayers, which also drives
        /// the fill pairing and what Slice emits.
        /// </summary>
        private void ReleaseContourBuffers()
        {
            foreach (KeyValuePair<Color, List<BufferSlot>> entry in this.contourBuffers)
            {
                foreach (BufferSlot slot in entry.Value)
                {
                    this.Material.ReleaseSegment(slot);
                }
            }
            this.contourBuffers.Clear();
            this.contourLayers.Clear();
        }
        public override GeometryManager Material2()
        {
            return base.Material2();
        }

        public override void Material2(GeometryManager value)
        {
            base.Material2(value);
        }
        /// <summary>
        /// The new series gets the constructor defaults on the same manager.
        /// </summary>
        protected override SketchElement CreateInstance()
        {
            return new ContourSeries(this.Material);
        }
        /// <summary>
        /// While showFill is false the array holds 4, the rotateFill parameter index; otherwise it
        /// is empty.
        /// </summary>
        public override int[] GetIndices()
        {
            List<int> indices = new List<int>();
            if (!this.showFill)
            {
                indices.Add(4);
            }
            return indices.ToArray();
        }
        /// <summary>
        /// Indices 0 to 4 map to height, spacing, fill, contours and rotation, matching ParamCount;
        /// other indices go to the base class.
        /// </summary>
        public override object GetParam(int index)
        {
            switch (index)
            {
                case 0:
                    return this.layerHeight;
                case 1:
                    return this.lineSpacing;
                case 2:
                    return this.showFill;
                case 3:
                    return this.showContours;
                case 4:
                    return this.rotateFill;
                default:
                    return base.GetParam(index);
            }
        }
        public override string GetParamName(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString5(1122166778);
                case 1:
                    return StringDecoder.DecodeString3(1419167440);
                case 2:
                    return StringDecoder.ResolveString3(1195819753);
                case 3:
                    return StringDecoder.DecodeString2(673209370);
                case 4:
                    return StringDecoder.DecodeString4(877434061);
                default:
                    return base.GetParamName(index);
            }
        }
        public override int ParamCount()
        {
            return 5;
        }
        /// <summary>
        /// Every case handled here returns false; only the default case returns what the base class
        /// gives.
        /// </summary>
        public override bool TrySetParam(int index, object value)
        {
            switch (index)
            {
                case 0:
                    {
                        // The absolute value is taken and zero is ignored. For example, -0.3
                        // becomes 0.3, and if that differs from the stored height it is stored and
                        // a full regenerate is flagged.
                        double newValue = Math.Abs(ValueConverter2.ToDouble(value, this.layerHeight));
                        if (newValue > 0.0)
                        {
                            if (newValue != this.layerHeight)
                            {
                                this.layerHeight = newValue;
                                // A new height changes where the slices fall, so every layer must
                                // be re-sliced, not only the fill.
                                needsRegenerate = true;
                                return false;
                            }
                        }
                        return false;
                    }
                case 1:
                    {
                        double newValue = Math.Abs(ValueConverter2.ToDouble(value, this.lineSpacing));
                        if (newValue > 0.0)
                        {
                            if (newValue != this.lineSpacing)
                            {
                                this.lineSpacing = newValue;
                                // Spacing only affects fill lines, so the contours are kept and
                                // only the fill is rebuilt.
                                this.needsFillUpdate = true;
                                return false;
                            }
                        }
                        return false;
                    }
                case 2:
                    // The cast throws InvalidCastException if value is not a boxed bool.
                    this.showFill = (bool)value;
                    this.needsFillUpdate = true;
                    // With no contour layers yet there is nothing to refill, so only UpdateLinks
                    // runs, which reaches UpdateBounds and invalidates the device.
                    if (this.contourLayers.Count == 0)
                    {
                        this.UpdateLinks();
                    }
                    return false;
                case 3:
                    // showContours is read only by Slice and OnEditBegin, so no rebuild flag is
                    // needed.
                    this.showContours = (bool)value;
                    return false;
                case 4:
                    this.rotateFill = (bool)value;
                    this.needsFillUpdate = true;
                    return false;
                default:
                    return base.TrySetParam(index, value);
            }
        }
        /// <summary>
        /// Runs only for a visible, dirty series. It turns lighting off while line topology is set
        /// on the slots stored under the current FillColor, then restores the previous lighting
        /// state; slots stored under other colors are left as they are.
        /// </summary>
        public override void OnEditBegin()
        {
            if (!this.IsVisible || !this.IsDirty)
                return;
            List<BufferSlot> slots = null;
            bool lightingEnabled = this.Material.Device().GetLightingEnabled();
            this.Material.Device().SetLightingEnabled(false);
            if (this.showFill)
            {
                if (this.fillBuffers.TryGetValue(this.FillColor, out slots))
                {
                    foreach (BufferSlot slot in slots)
                    {
                        this.Material.SetTopology(slot, this.Material.Device().LineTopology());
                    }
                }
            }
            if (this.showContours)
            {
                if (this.contourBuffers.TryGetValue(this.FillColor, out slots))
                {
                    foreach (BufferSlot slot in slots)
                    {
                        this.Material.SetTopology(slot, this.Material.Device().LineTopology());
                    }
                }
            }
            this.Material.Device().SetLightingEnabled(lightingEnabled);
        }
        protected override void RefreshState()
        {
            // OnRemoved runs first so that tool and lineSpacing follow the stroke's current tool
            // before the base refresh.
            this.OnRemoved();
            base.RefreshState();
        }
        public override void UpdateLinks()
        {
            this.UpdateBounds();
        }
        /// <summary>
        /// Has two modes. When ids are pending from a load, they are resolved into sources and
        /// generation is skipped. Otherwise a named refresh is requested, events are pumped while
        /// isUpdating is set, and layers are generated under the lock. IsDirty ends up true in both
        /// modes.
        /// </summary>
        public override void Recalculate()
        {
            if (sourceIds != null)
            {
                this.sources = this.Stroke.GetPageManager().FindElementsByIds(sourceIds);
                sourceIds = null;
                UpdateBounds();
            }
            else
            {
                Logger.Log(new object[] { SyntaxColorizer.JoinThree(StringDecoder.ResolveString2(2082973764), this.Label, StringDecoder.DecodeString5(1122166753), 925, 897) });
                DateTime start = DateTime.Now;
                this.Stroke.GetPageManager().RequestNamedRefresh(this.Label);
                // Pumping pending events keeps the dispatcher running while waiting for isUpdating
                // to clear.
                while (isUpdating)
                {
                    Initializer.ProcessPendingEvents();
                }
                // Locks the same object as UpdateBounds, so generation and the bounds update
                // cannot interleave.
                lock (this)
                {
                    // The count check guards the first-element read in GenerateLayers; without a
                    // mill tool nothing is generated.
                    if (IsDirty && this.sources.Count > 0 && tool != null)
                    {
                        GenerateLayers();
                    }
                }
                // The elapsed time is logged as hours, minutes, seconds and milliseconds.
                TimeSpan elapsed = DateTime.Now - start;
                Logger.Log(new object[] { StringDecoder.ResolveString3(1195819719) + Document3.GetTimeSpanHours(ref elapsed, 604, 616) + StringDecoder.DecryptString(65597192) + PanelExtensions.GetMinutes(ref elapsed, 92, 59) + StringDecoder.ResolveString3(1195819718) + PointMath2.GetSeconds(ref elapsed, 661, 696) + StringDecoder.DecryptString(65597192) + elapsed.Milliseconds });
                this.Stroke.GetPageManager().RequestSilentRefresh();
            }
            IsDirty = true;
        }
        /// <summary>
        /// If the tool found by the stroke's name is the same object as before, it returns early
        /// and a spacing set by hand is kept. A new mill tool resets spacing to a quarter of its
        /// diameter, for example 6 gives 1.5; a non-mill match leaves tool null and the spacing
        /// unchanged.
        /// </summary>
        public override void OnRemoved()
        {
            if (this.Stroke == null)
                return;
            CamOperation found = ToolLibrary.Instance.FindByName(this.Stroke.GetToolName());
            if (found == tool)
                return;
            tool = found as MillTool;
            if (tool == null)
                return;
            lineSpacing = 0.25d * tool.Diameter;
        }
        /// <summary>
        /// Redraws the object.
        /// </summary>
        protected override void UpdateBounds()
        {
            // While loading, no invalidation is issued.
            if (isLoading)
                return;
            lock (this)
            {
                isUpdating = true;
                isUpdating = false;
            }
            this.Material.Device().Invalidate();
        }
        /// <summary>
        /// Does nothing unless one of the two flags is set. It first unions the bounds of all
        /// sources so that the slice range covers every batch.
        /// </summary>
        private void GenerateLayers()
        {
            if (!this.needsRegenerate && !this.needsFillUpdate)
                return;

            Rect3D bounds = this.sources[0].ComputeBounds();
            foreach (RenderBatch batch in this.sources)
            {
                bounds.Union(batch.ComputeBounds());
            }

            if (this.needsRegenerate)
            {
                this.OnCreated();
                // z starts at one depth value taken from the bounds and steps by layerHeight while
                // it stays below the sum of the two depth values. For example, if these are 0 and
                // 2 with height 0.5, slices fall at 0, 0.5, 1 and 1.5; 2 is excluded because the
                // test is strict.
                double z = MeshBuilder.GetDepth(ref bounds, 0, 118);
                while (z < MeshBuilder.GetDepth(ref bounds, 252, 138) + StateChangedEventArgs.GetDepth(ref bounds, 932, 950))
                {
                    Point3D slice = new Point3D(0, 0, z);
                    Vector3D dir = new Vector3D(0, 0, 1);
                    // Projects the polygons at a plane through the slice height with a +Z normal.
                    List<SegmentPath> sketch = ShapeExtensions.ProjectPolygons(sources, slice, dir);
                    // ScaleAll is applied with 0 before grouping and layout, and with the slice
                    // height afterwards, so the layout works on the flattened paths and the
                    // results are then placed at z.
                    PanelExtensions.ScaleAll(sketch, 0);
                    sketch = PolygonClipper.BuildGroups(sketch);
                    DockLayout layout = new DockLayout();
                    layout.SetVisible(true);
                    layout.SetMerged(true);
                    layout.GetMainCurves().AddRange(sketch);
                    // The fill direction turns 90 degrees when rotateFill is set; the fill-only
                    // rebuild below uses the same choice.
                    double rotZ = 0;
                    if (rotateFill)
                    {
                        rotZ = 90;
                    }
                    layout.BuildLayoutFromTree(0, lineSpacing, rotZ);
                    PanelExtensions.ScaleAll(sketch, z);
                    // AddContourLayer stores nothing for a slice that yields no paths.
                    AddContourLayer(sketch);
                    PanelExtensions.ScaleAll(layout.GetOtherSegments(), z);
                    // A fill layer is added only when this slice produced a contour layer, which
                    // keeps the two lists paired by index.
                    if (this.fillLayers.Count < this.contourLayers.Count)
                    {
                        AddFillLayer(layout.GetOtherSegments());
                    }
                    this.Material.Device().Invalidate();
                    // The view is invalidated and pending events are processed after each slice,
                    // so the invalidation can be handled between slices.
                    BoundsMath.ProcessPendingEvents();
                    z += layerHeight;
                }
                // Both flags are cleared because the fill was just built with the current spacing
                // and rotation.
                this.needsRegenerate = false;
                this.needsFillUpdate = false;
            }

            if (!this.needsFillUpdate)
                return;
            // Fill-only path: the old fill slots are released and the fill is rebuilt from each
            // stored contour layer.
            ReleaseFillBuffers();
            this.Material.Device().Invalidate();
            // When showFill is off, fillLayers stays empty after the release, and Slice emits no
            // fill.
            if (showFill)
            {
                foreach (List<SegmentPath> contours in contourLayers)
                {
                    // The layer height is read back from the first point of the first path, so
                    // each stored layer must start with a path that has a segment.
                    Point3D start = contours[0][0].StartPoint;
                    double layerZ = ArcShape3.ExtractZ(ref start, 264, 361);
                    PanelExtensions.ScaleAll(contours, 0);
                    DockLayout layout = new DockLayout();
                    layout.SetVisible(true);
                    layout.SetMerged(true);
                    layout.GetMainCurves().AddRange(contours);
                    double rotZ = 0;
                    if (rotateFill)
                    {
                        rotZ = 90;
                    }
                    layout.BuildLayoutFromTree(0, lineSpacing, rotZ);
                    PanelExtensions.ScaleAll(contours, layerZ);
                    PanelExtensions.ScaleAll(layout.GetOtherSegments(), layerZ);
                    AddFillLayer(layout.GetOtherSegments());
                }
            }
            this.needsFillUpdate = false;
        }
        /// <summary>
        /// Creates one slot per non-empty path through AddFillBuffer, then stores the list as the
        /// next fill layer.
        /// </summary>
        private void AddFillLayer(List<SegmentPath> paths)
        {
            foreach (SegmentPath path in paths)
            {
                this.AddFillBuffer(path);
            }

            // Empty paths get no buffer but are removed before the layer is stored. An empty list
            // is still stored, so fill layers stay paired by index with the contour layers.
            if (paths.Count > 0)
            {
                for (int index = 0; index < paths.Count; index++)
                {
                    // The post-decrement followed by the loop's increment re-checks the element
                    // that shifted into the removed position.
                    if (paths[index].Count == 0)
                        paths.RemoveAt(index--);
                }
            }
            fillLayers.Add(paths);
        }
        /// <summary>
        /// Creates the slot list for FillColor on first use; an empty path gets no slot but still
        /// triggers an invalidate.
        /// </summary>
        private void AddFillBuffer(SegmentPath path)
        {
            List<BufferSlot> slots = null;
            if (!this.fillBuffers.TryGetValue(this.FillColor, out slots))
            {
                slots = new List<BufferSlot>();
                this.fillBuffers[this.FillColor] = slots;
            }
            if (path.Count > 0)
            {
                slots.Add(this.Material.CreateColoredSegment(path.ToPoints(), this.FillColor));
            }
            this.Material.Device().Invalidate();
        }
        /// <summary>
        /// Unlike the fill side, a layer is stored only when it had paths at all, so an empty slice
        /// leaves no contour layer and GenerateLayers adds no fill for it.
        /// </summary>
        private void AddContourLayer(List<SegmentPath> paths)
        {
            foreach (SegmentPath path in paths)
            {
                this.AddContourBuffer(path);
            }
            if (paths.Count > 0)
            {
                for (int index = 0; index < paths.Count; index++)
                {
                    if (paths[index].Count == 0)
                        paths.RemoveAt(index--);
                }
                contourLayers.Add(paths);
            }
        }
        private void AddContourBuffer(SegmentPath path)
        {
            List<BufferSlot> slots = null;
            if (!this.contourBuffers.TryGetValue(this.FillColor, out slots))
            {
                slots = new List<BufferSlot>();
                this.contourBuffers[this.FillColor] = slots;
            }
            if (path.Count > 0)
            {
                slots.Add(this.Material.CreateColoredSegment(path.ToPoints(), this.FillColor));
            }
            this.Material.Device().Invalidate();
        }
        #region properties load-save

        /// <summary>
        /// Dispatches on the key. Pending ids are kept for Recalculate to resolve. One key's groups
        /// are read only to move the reader past them. Fill and contour groups are rebuilt into
        /// slots using the stroke color. IsDirty is set after any key.
        /// </summary>
        protected override void OnReadExtra(BinaryReader reader, string key, DrillDocument document)
        {
            if (key == StringDecoder.DecodeString3(1419167443))
            {
                this.lineSpacing = PageSettings2.ReadDoubleValue(reader, 188, 171);
            }
            else if (key == StringDecoder.DecodeString5(1122166545))
            {
                this.layerHeight = PageSettings2.ReadDoubleValue(reader, 288, 311);
            }
            else if (key == StringDecoder.DecodeString4(877434081))
            {
                this.isLoading = true;
                // These groups are read into a local list and dropped; isLoading stays set only
                // while they are read.
                List<List<SegmentPath>> skipped = new List<List<SegmentPath>>();
                PanelExtensions.ReadPanelGroups(skipped, reader);
                this.isLoading = false;
            }
            else if (key == StringDecoder.DecodeString2(673209388))
            {
                int count = SmoothingFilter.ReadInt(reader, 593, 563);
                this.sourceIds = new List<long>();
                for (int index = 0; index < count; index++)
                    this.sourceIds.Add(reader.ReadInt64());
            }
            else if (key == StringDecoder.ResolveString3(1195819752))
            {
                this.FillColor = this.Stroke.GetColor();
                List<List<SegmentPath>> groups = new List<List<SegmentPath>>();
                PanelExtensions.ReadPanelGroups(groups, reader);
                foreach (List<SegmentPath> sketch in groups)
                    AddFillLayer(sketch);
            }
            else if (key == StringDecoder.ResolveString2(2082973863))
            {
                this.FillColor = this.Stroke.GetColor();
                List<List<SegmentPath>> groups = new List<List<SegmentPath>>();
                PanelExtensions.ReadPanelGroups(groups, reader);
                foreach (List<SegmentPath> sketch in groups)
                    AddContourLayer(sketch);
            }
            this.IsDirty = true;
        }
        /// <summary>
        /// Writes spacing and height, then the contour groups before the fill groups, then the
        /// count and timestamps of sources; it needs sources to be non-null.
        /// </summary>
        protected override void OnWriteExtra(BinaryWriter writer)
        {
            PointSerializer.WriteDouble(writer, StringDecoder.DecryptString(65597317), this.lineSpacing);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString4(877433908), this.layerHeight);
            PageSettings2.WriteString(writer, StringDecoder.ResolveString(1296866887), 895, 819);
            PanelExtensions.WritePanelGroups(this.contourLayers, writer);
            PageSettings2.WriteString(writer, StringDecoder.DecodeString4(877433899), 343, 283);
            PanelExtensions.WritePanelGroups(this.fillLayers, writer);
            PointSerializer.WriteInt(writer, StringDecoder.DecryptString(65597314), this.sources.Count);
            foreach (RenderBatch batch in this.sources)
            {
                // Each batch is written as a 64-bit value, which loading reads back with ReadInt64
                // into sourceIds.
                CompositeShape.WriteLong(writer, batch.Timestamp(), 340, 345);
            }
        }

        #endregion
        #region Generate Polygons

        /// <summary>
        /// For each contour layer it emits the contours, sorted when fill is off, followed by the
        /// paired fill ordered with a direction that alternates per layer. For example, layer 0
        /// runs forward and layer 1 runs backward, so consecutive layers start from opposite ends.
        /// </summary>
        public override List<SegmentPath> Slice(double first, double second, double third, double fourth)
        {
            List<SegmentPath> result = new List<SegmentPath>();
            bool forward = true;
            for (int layer = 0; layer < contourLayers.Count; layer++)
            {
                if (showContours)
                {
                    if (showFill)
                    {
                        result.AddRange(this.contourLayers[layer]);
                    }
                    else
                    {
                        result.AddRange(this.SortPaths(this.contourLayers[layer]));
                    }
                }
                if (showFill && layer < this.fillLayers.Count)
                {
                    List<SegmentPath> ordered;
                    if (rotateFill)
                    {
                        ordered = this.OrderVerticalLines(this.fillLayers[layer], forward);
                    }
                    else
                    {
                        ordered = this.OrderHorizontalLines(this.fillLayers[layer], forward);
                    }
                    forward = !forward;
                    result.AddRange(ordered);
                }
            }
            return result;
        }
        /// <summary>
        /// First turns every path to run left to right, which changes the shared path objects. It
        /// then sorts by Y, reverses the list when going backward, and groups consecutive paths
        /// with the same start Y into rows sorted by X. Every second row is reversed in order and
        /// direction, so rows at y 0 with A and B, and at y 1 with C, give A, B, then C running
        /// right to left.
        /// </summary>
        private List<SegmentPath> OrderHorizontalLines(List<SegmentPath> paths, bool forward)
        {
            List<SegmentPath> remaining = new List<SegmentPath>(paths);
            foreach (SegmentPath path in remaining)
            {
                if (path[0].StartPoint.X > path[path.Count - 1].EndPoint.X)
                {
                    path.ReverseSegments(true);
                }
            }
            remaining.Sort(new PointYComparer());
            if (!forward)
            {
                remaining.Reverse();
            }
            List<SegmentPath> result = new List<SegmentPath>();
            bool reverseRow = false;
            while (remaining.Count > 0)
            {
                List<SegmentPath> row = new List<SegmentPath>();
                SegmentPath firstPath = remaining[0];
                row.Add(firstPath);
                remaining.RemoveAt(0);
                int index = 0;
                while (true)
                {
                    if (index >= remaining.Count)
                        break;
                    // Only consecutive paths join a row, since the scan stops at the first
                    // mismatch; this relies on the Y sort done earlier.
                    if (Math.Abs(remaining[index][0].StartPoint.Y - firstPath[0].StartPoint.Y) < CurveMath.Tolerance)
                    {
                        row.Add(remaining[index]);
                        remaining.RemoveAt(index--);
                        index++;
                    }
                    else
                        break;
                }
                row.Sort(new PointXComparer());
                if (reverseRow)
                {
                    row.Reverse();
                    foreach (SegmentPath path in row)
                    {
                        path.ReverseSegments(true);
                    }
                }
                reverseRow = !reverseRow;
                result.AddRange(row);
            }
            return result;
        }
        /// <summary>
        /// Vertical counterpart of the horizontal ordering: paths are normalized bottom to top,
        /// grouped into columns by start X within the tolerance, and every second column is
        /// reversed in order and direction.
        /// </summary>
        private List<SegmentPath> OrderVerticalLines(List<SegmentPath> paths, bool forward)
        {
            List<SegmentPath> remaining = new List<SegmentPath>(paths);
            foreach (SegmentPath path in remaining)
            {
                if (path[0].StartPoint.Y > path[path.Count - 1].EndPoint.Y)
                {
                    path.ReverseSegments(true);
                }
            }
            remaining.Sort(new PointXComparer());
            if (!forward)
            {
                remaining.Reverse();
            }
            List<SegmentPath> result = new List<SegmentPath>();
            bool reverseColumn = false;
            while (remaining.Count > 0)
            {
                List<SegmentPath> column = new List<SegmentPath>();
                SegmentPath firstPath = remaining[0];
                column.Add(firstPath);
                remaining.RemoveAt(0);
                int index = 0;
                while (true)
                {
                    if (index >= remaining.Count)
                        break;
                    // The scan stops at the first path whose start X differs from the column's
                    // first path, so grouping depends on the preceding X sort.
                    if (Math.Abs(remaining[index][0].StartPoint.X - firstPath[0].StartPoint.X) < CurveMath.Tolerance)
                    {
                        column.Add(remaining[index]);
                        remaining.RemoveAt(index--);
                        index++;
                    }
                    else
                        break;
                }
                column.Sort(new PointYComparer());
                if (reverseColumn)
                {
                    column.Reverse();
                    foreach (SegmentPath path in column)
                    {
                        path.ReverseSegments(true);
                    }
                }
                reverseColumn = !reverseColumn;
                result.AddRange(column);
            }
            return result;
        }
        #endregion

        /// <summary>
        /// The brush of the values in the G-code view.
        /// </summary>
        internal static System.Windows.Media.SolidColorBrush GetLineBrush(int key1, int key2)
        {
            return System.Windows.Media.Brushes.Blue;
        }
    }
}
