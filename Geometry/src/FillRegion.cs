/*
 * Gathers closed drawing items, links them into chains and turns each chain into a point contour,
 * then fills the contours both as a GPU mesh and as PDF paths. AddItem and AddItems store the
 * accepted items. RebuildChains groups them with DrawingItem.GroupChains, hooks the layers of the
 * chained items and builds contours with BuildStrokes. UpdateLayout then tessellates the nested
 * contours into vertex and index buffers, which Refresh2 binds and Render expands into triangles.
 * Layer events prune chains and set changedDuringBatch, so BeginBatch and EndBatch can defer
 * relayout. Loaded documents give only item ZOrder ids, which Refresh resolves against the layer.
 */
namespace Geometry
{
    using PdfSharp.Drawing;
    using SlimDX;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Media.Media3D;

    public class FillRegion : DrawingItem, IEntityContainer
    {
        /// <summary>
        /// Source items, with no duplicates and without the kinds AddItem rejects. OnSave stores
        /// their ZOrder values, and when the list becomes empty the region removes itself from its
        /// layer.
        /// </summary>
        private List<DrawingItem> items;
        /// <summary>
        /// Output of DrawingItem.GroupChains, one inner list per chain. Layer event handlers remove
        /// members from these lists in place without regrouping.
        /// </summary>
        private List<List<DrawingItem>> chains;
        /// <summary>
        /// Passed to GroupChains, so a change affects only the next RebuildChains. OnLoadProperty
        /// forces it true for documents older than version 2005.
        /// </summary>
        private bool joinChains;
        /// <summary>
        /// ZOrder ids read by OnLoadProperty. Refresh resolves them through the layer once and then
        /// sets this back to null.
        /// </summary>
        private int[] pendingIds;
        /// <summary>
        /// One point list per chain, with empty lists removed. Bounds, outline meshes, tessellation
        /// and PDF rendering all read these in list order, and that order sets the vertex
        /// numbering.
        /// </summary>
        private List<PointList> contours;
        /// <summary>
        /// Layers that already carry this region's three change handlers. The Contains check in
        /// SubscribeLayer keeps a layer from being hooked twice.
        /// </summary>
        private List<ShapeGroup2> subscribedLayers;
        /// <summary>
        /// True between BeginBatch and EndBatch. While it is set, UpdateLayout does nothing.
        /// </summary>
        private bool batchUpdating;
        /// <summary>
        /// Set by the layer event handlers when a chain member is touched, so that EndBatch knows a
        /// relayout is due.
        /// </summary>
        private bool changedDuringBatch;
        private bool fillEnabled;
        /// <summary>
        /// One buffer per primitive run from the tessellator. ClearTessellation releases them, and
        /// a non-empty list makes ResetState skip the next rebuild.
        /// </summary>
        private List<BufferBase> indexBuffers;
        private BufferManager bufferManager;
        /// <summary>
        /// Tessellator index arrays, one per polygon group, kept parallel to primitiveRuns.
        /// </summary>
        private List<int[]> triangleIndices;
        /// <summary>
        /// Run tables, one per polygon group, made of (index count, primitive type) pairs. Type 0
        /// is a fan, 1 a strip and 2 a triangle list.
        /// </summary>
        private List<int[]> primitiveRuns;
        /// <summary>
        /// Total number of points across all contours. Vertices from combinedVertices are numbered
        /// after this many contour vertices.
        /// </summary>
        private int vertexCount;
        /// <summary>
        /// x, y, z triples the tessellator adds for combined vertices. ClearTessellation resets it
        /// to an empty array, not null, so code that reads its Length still works.
        /// </summary>
        private double[] combinedVertices;
        /// <summary>
        /// Colored line meshes drawn for the contour outlines, one per contour that has at least
        /// two points.
        /// </summary>
        private List<ResourceHandle> outlineMeshes;
        /// <summary>
        /// One-shot flag set by ResetState. The next UpdateLayout clears it and returns without
        /// rebuilding.
        /// </summary>
        private bool skipRebuild;

        /// <summary>
        /// Write-only. The new value is used only when RebuildChains next runs GroupChains.
        /// </summary>
        public bool JoinChains
        {
            set
            {
                this.joinChains = value;
            }
        }

        // The callers' name for JoinChains, as HatchItem names its own chain flag.
        public void SetMirrored(bool value)
        {
            this.JoinChains = value;
        }

        /// <summary>
        /// Hides the base member. It is true only when the region holds no items.
        /// </summary>
        public new bool NeedsRedraw
        {
            get
            {
                return (this.items.Count == 0);
            }
        }

        /// <summary>
        /// Hides the base member and returns the live item list itself, so changes made through it
        /// skip AddItem's filtering.
        /// </summary>
        public new List<DrawingItem> Name
        {
            get
            {
                return this.items;
            }
        }

        /// <summary>
        /// Takes the next index from the context and marks the element as a filled group. If the
        /// label equals a fixed string, it is replaced with a generated label that includes
        /// ModelBase.NextNumber().
        /// </summary>
        public FillRegion(string name, VertexBufferManager context, bool register = true) : base(name, context, register)
        {
            base.Index = context.Context.NextIndex();
            base.Style = ElementKind.FilledGroup;
            base.IsClosed = false;
            if (base.Label == StringDecoder.DecodeString3(1540053451))
            {
                base.Label = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432702)), StringDecoder.DecodeString2(1906432659), ModelBase.NextNumber().ToString(), 511, 388);
            }
            // Every list is created here, so later methods use them without null checks. Only
            // Dispose tests outlineMeshes for null.
            this.items = new List<DrawingItem>();
            this.chains = new List<List<DrawingItem>>();
            this.contours = new List<PointList>();
            this.subscribedLayers = new List<ShapeGroup2>();
            this.fillEnabled = true;
            this.outlineMeshes = new List<ResourceHandle>();
            this.indexBuffers = new List<BufferBase>();
            this.triangleIndices = new List<int[]>();
            this.primitiveRuns = new List<int[]>();
            // The buffer manager comes from the shared context, and ClearTessellation calls
            // DisposeAll on it.
            this.bufferManager = context.Context.GetBufferManager();
        }

        /// <summary>
        /// Builds a new region that carries over the flags and passes each item through AddItem.
        /// The item objects themselves are shared with this region, and no chains or tessellation
        /// are built for the copy here.
        /// </summary>
        protected override object CreateInstance(bool register = true)
        {
            FillRegion copy = new FillRegion(StringDecoder.DecodeString4(1467998781), base.Context, register) {
                fillEnabled = this.fillEnabled,
                joinChains = this.joinChains
            };
            foreach (DrawingItem item in this.items)
            {
                copy.AddItem(item);
            }
            copy.subscribedLayers.AddRange(this.subscribedLayers);
            return copy;
        }

        /// <summary>
        /// Does anything only when the source is a FillRegion. Its items are appended to the
        /// current ones, and AddItem drops any duplicates.
        /// </summary>
        protected override void CopyExtras(DrawingItem source)
        {
            if (source is FillRegion)
            {
                FillRegion group = (FillRegion) source;
                this.fillEnabled = group.fillEnabled;
                this.joinChains = group.joinChains;
                foreach (DrawingItem item in group.items)
                {
                    this.AddItem(item);
                }
            }
        }

        /// <summary>
        /// Releases the fill mesh and index buffers through ClearTessellation first, then removes
        /// each outline mesh before base disposal.
        /// </summary>
        public override void Dispose()
        {
            this.ClearTessellation();
            if (this.outlineMeshes != null)
            {
                foreach (ResourceHandle handle in this.outlineMeshes)
                {
                    base.Context.RemoveMesh(handle);
                }
                this.outlineMeshes.Clear();
            }
            base.Dispose();
        }

        /// <summary>
        /// Drops all tessellation results and GPU fill resources while leaving contours and chains
        /// as they are. Each index buffer is released one by one before the manager-wide
        /// DisposeAll.
        /// </summary>
        private void ClearTessellation()
        {
            this.combinedVertices = new double[0];
            this.primitiveRuns.Clear();
            this.triangleIndices.Clear();
            base.Context.RemoveMesh(base.Layers);
            foreach (BufferBase buffer in this.indexBuffers)
            {
                this.bufferManager.ReleaseBuffer(buffer);
            }
            this.bufferManager.DisposeAll();
            this.indexBuffers.Clear();
        }

        protected override DrawingItem CreateEmpty()
        {
            return new FillRegion(StringDecoder.DecodeString2(1906432652), base.Context, true);
        }

        /// <summary>
        /// Adds every item and then rebuilds the chains once for the whole batch. Outline meshes
        /// are recreated only if at least one chain came out, but RebuildChains does nothing when
        /// there is no matrix.
        /// </summary>
        public void AddItems(List<DrawingItem> newItems)
        {
            using (List<DrawingItem>.Enumerator enumerator = newItems.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    DrawingItem item = enumerator.Current;
                    this.AddItem(item);
                }
            }
            this.RebuildChains();
            if (this.chains.Count > 0)
            {
                this.get_Points();
            }
        }

        /// <summary>
        /// Rejects null and the None, Text, Image, Group, Toolpath, Engraving and Model kinds,
        /// judged by the Transform value. It skips items already present by reference and triggers
        /// no rebuild.
        /// </summary>
        public void AddItem(DrawingItem item)
        {
            if (item != null)
            {
                if (item.Transform == ElementKind.None)
                {
                    return;
                }
                if (item.Transform == ElementKind.Text)
                {
                    return;
                }
                if (item.Transform == ElementKind.Image)
                {
                    return;
                }
                if (item.Transform == ElementKind.Group)
                {
                    return;
                }
                if (item.Transform == ElementKind.Toolpath)
                {
                    return;
                }
                if (item.Transform == ElementKind.Engraving)
                {
                    return;
                }
                if (item.Transform == ElementKind.Model)
                {
                    return;
                }
                if (!this.items.Contains(item))
                {
                    this.items.Add(item);
                }
            }
        }

        /// <summary>
        /// Hooks the layer of every item in every chain. Layers shared by several items are hooked
        /// only once.
        /// </summary>
        private void SubscribeLayers()
        {
            using (List<List<DrawingItem>>.Enumerator enumerator = this.chains.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    using (List<DrawingItem>.Enumerator enumerator2 = enumerator.Current.GetEnumerator())
                    {
                        while (enumerator2.MoveNext())
                        {
                            DrawingItem item = enumerator2.Current;
                            this.SubscribeLayer(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches all three handlers from each hooked layer and empties the list, so that
        /// RebuildChains can hook a fresh set of layers.
        /// </summary>
        private void UnsubscribeLayers()
        {
            using (List<ShapeGroup2>.Enumerator enumerator = this.subscribedLayers.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ShapeGroup2 layer = enumerator.Current;
                    layer.RemoveItemRemovingHandler(new ChangeHandler(this.OnItemRemoving));
                    layer.RemoveItemReplacedHandler(new ChangeHandler(this.OnItemReplaced));
                    layer.RemoveItemSortedHandler(new ChangeHandler(this.OnItemsSorted));
                }
            }
            this.subscribedLayers.Clear();
        }

        /// <summary>
        /// Ignores null items, items with no layer and layers already in the list. Otherwise it
        /// records the layer and attaches the removing, replaced and sorted handlers.
        /// </summary>
        private void SubscribeLayer(DrawingItem item)
        {
            if (((item != null) && (item.Layer != null)) && !this.subscribedLayers.Contains(item.Layer))
            {
                ShapeGroup2 layer = item.Layer;
                this.subscribedLayers.Add(layer);
                layer.AddItemRemovingHandler(new ChangeHandler(this.OnItemRemoving));
                layer.AddItemReplacedHandler(new ChangeHandler(this.OnItemReplaced));
                layer.AddItemSortedHandler(new ChangeHandler(this.OnItemsSorted));
            }
        }

        /// <summary>
        /// Finds the removed element in each chain by ZOrder rather than by reference and removes
        /// only the first match in that chain. If the element was a stored item, the chain's new
        /// first member is added to items so the chain stays represented. For example, items [A]
        /// with chain [A,B] becomes items [B] with chain [B] once A is removed.
        /// </summary>
        private void OnItemRemoving(object sender, ArcEventArgs e)
        {
            using (List<List<DrawingItem>>.Enumerator enumerator = this.chains.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    List<DrawingItem> current = enumerator.Current;
                    int index = 0;
                    while (index < current.Count)
                    {
                        DrawingItem item = current[index];
                        if (item.ZOrder == e.GetElement().ZOrder)
                        {
                            current.Remove(item);
                            if (this.items.Contains(e.GetElement()))
                            {
                                this.items.Remove(e.GetElement());
                                if (current.Count > 0 && !this.items.Contains(current[0]))
                                {
                                    this.items.Add(current[0]);
                                }
                            }
                            // Only marks the change. The chains are regrouped later, in EndBatch
                            // through UpdateLayout.
                            this.changedDuringBatch = true;
                            break;
                        }
                        index++;
                    }
                }
            }
            // A region with no items left unhooks every layer and removes itself from its own
            // layer. It clears the flag first so no relayout follows.
            if ((this.items.Count == 0) && (this.Layer != null))
            {
                this.changedDuringBatch = false;
                this.UnsubscribeLayers();
                this.Layer.RemoveItem(this);
            }
        }

        /// <summary>
        /// Returns at once if a change is already pending. Otherwise it only marks a change when
        /// the replaced element's ZOrder matches a chain member, and leaves chains and items
        /// untouched.
        /// </summary>
        private void OnItemReplaced(object sender, ArcEventArgs e)
        {
            if (this.changedDuringBatch)
            {
                return;
            }
            using (List<List<DrawingItem>>.Enumerator enumerator = this.chains.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    using (List<DrawingItem>.Enumerator enumerator2 = enumerator.Current.GetEnumerator())
                    {
                        while (enumerator2.MoveNext())
                        {
                            if (enumerator2.Current.ZOrder == e.GetElement().ZOrder)
                            {
                                this.changedDuringBatch = true;
                                break;
                            }
                        }
                    }
                }
            }
            if ((this.items.Count == 0) && (this.Layer != null))
            {
                this.changedDuringBatch = false;
                this.UnsubscribeLayers();
                this.Layer.RemoveItem(this);
            }
        }

        /// <summary>
        /// Applies the same removal rule as OnItemRemoving to every element in the event, matching
        /// by ZOrder and removing only the first match in each chain.
        /// </summary>
        private void OnItemsSorted(object sender, ArcEventArgs e)
        {
            using (List<List<DrawingItem>>.Enumerator enumerator = this.chains.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    List<DrawingItem> current = enumerator.Current;
                    using (List<DrawingItem>.Enumerator enumerator2 = e.GetElements().GetEnumerator())
                    {
                        while (enumerator2.MoveNext())
                        {
                            DrawingItem item = enumerator2.Current;
                            int index = 0;
                            while (index < current.Count)
                            {
                                DrawingItem member = current[index];
                                if (member.ZOrder == item.ZOrder)
                                {
                                    current.Remove(member);
                                    if (this.items.Contains(item))
                                    {
                                        this.items.Remove(item);
                                        if (current.Count > 0 && !this.items.Contains(current[0]))
                                        {
                                            this.items.Add(current[0]);
                                        }
                                    }
                                    this.changedDuringBatch = true;
                                    break;
                                }
                                index++;
                            }
                        }
                    }
                }
            }
            if ((this.items.Count == 0) && (this.Layer != null))
            {
                this.changedDuringBatch = false;
                this.UnsubscribeLayers();
                this.Layer.RemoveItem(this);
            }
        }

        /// <summary>
        /// Does nothing without a matrix. It unhooks all layers before regrouping, so layers whose
        /// items left the chains are no longer hooked, then hooks the new set and rebuilds the
        /// contours.
        /// </summary>
        private void RebuildChains()
        {
            if (!base.HasMatrix)
            {
                return;
            }
            this.UnsubscribeLayers();
            this.chains.Clear();
            if (this.items.Count > 0)
            {
                this.chains = DrawingItem.GroupChains(this.items, this.joinChains);
            }
            this.SubscribeLayers();
            this.contours = this.BuildStrokes(this.chains);
            // The i-- makes the loop check the element that shifts into the removed slot. For
            // example, counts [0,0,3] end as [3].
            for (int i = 0; i < this.contours.Count; i++)
            {
                if (this.contours[i].Count == 0)
                {
                    this.contours.RemoveAt(i--);
                }
            }
        }

        /// <summary>
        /// Index 0 sets HasCache and index 1 sets StrokeColor, and both return false once handled
        /// here. Any other index goes to the base, and the method then returns true. A change that
        /// actually differs is wrapped in OnInvalidated and OnChanged, and get_Transform then
        /// recolors the meshes.
        /// </summary>
        public override bool TryUpdate(int index, object value)
        {
            switch (index)
            {
                case 0:
                    if (this.HasCache != ((bool) value))
                    {
                        if (base.HasMatrix)
                        {
                            this.OnInvalidated();
                        }
                        this.HasCache = (bool) value;
                        if (this.Layer != null)
                        {
                            // Setting HasCache also takes the layer's tint as the stroke color.
                            this.StrokeColor = this.Layer.GetTint();
                        }
                        if (base.HasMatrix)
                        {
                            this.OnChanged(EventArgs.Empty);
                            this.get_Transform();
                        }
                    }
                    return false;

                case 1:
                    if (ValueConverter.ToColor(value) != this.StrokeColor)
                    {
                        if (base.HasMatrix)
                        {
                            this.OnInvalidated();
                        }
                        this.StrokeColor = ValueConverter.ToColor(value);
                        if (base.HasMatrix)
                        {
                            this.OnChanged(EventArgs.Empty);
                            this.get_Transform();
                        }
                    }
                    return false;
            }
            base.TryUpdate(index, value);
            return true;
        }

        public override object GetValue(int index)
        {
            switch (index)
            {
                case 0:
                    return this.HasCache;

                case 1:
                    return this.StrokeColor;
            }
            return null;
        }

        public override string GetName(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString2(1906432718);

                case 1:
                    return StringDecoder.DecodeString4(1467998835);
            }
            return StringDecoder.DecodeString3(1540053451);
        }

        public override int GetCount()
        {
            return 2;
        }

        /// <summary>
        /// With HasCache set it returns an empty array, otherwise a single 1. GetSegmentIndices
        /// below uses the same condition the other way round.
        /// </summary>
        public override int[] GetCounts()
        {
            if (this.HasCache)
            {
                return new int[0];
            }
            return new int[] { 1 };
        }

        public override int[] GetSegmentIndices()
        {
            if (!this.HasCache)
            {
                return new int[] { 1 };
            }
            return base.GetSegmentIndices();
        }

        /// <summary>
        /// Projects each contour's 3D bounds onto XY and drops Z. The first non-empty contour seeds
        /// the rectangle and the rest are unioned in. With no contours the result stays Rect.Empty.
        /// </summary>
        protected override void ComputeBounds()
        {
            this.Bounds = Rect.Empty;
            if (this.contours != null)
            {
                for (int i = 0; i < this.contours.Count; i++)
                {
                    Rect3D rect3d;
                    if (this.Bounds.IsEmpty && (this.contours[i].Count > 0))
                    {
                        rect3d = VectorMath.GetBounds(this.contours[i]);
                        this.Bounds = new Rect(rect3d.X, rect3d.Y, rect3d.SizeX, rect3d.SizeY);
                    }
                    rect3d = VectorMath.GetBounds(this.contours[i]);
                    this.Bounds = Rect.Union(this.Bounds, new Rect(rect3d.X, rect3d.Y, rect3d.SizeX, rect3d.SizeY));
                }
            }
        }

        /// <summary>
        /// Resolves the loaded ids through the layer once, so a Layer is needed whenever pendingIds
        /// is set. It then lets AddItems rebuild the chains before UpdateLayout runs.
        /// </summary>
        protected override void Refresh()
        {
            if (this.pendingIds != null)
            {
                List<DrawingItem> list = new List<DrawingItem>();
                for (int i = 0; i < this.pendingIds.Length; i++)
                {
                    list.Add(this.Layer.FindItemById(this.pendingIds[i], true));
                }
                this.AddItems(list);
            }
            this.pendingIds = null;
            this.UpdateLayout();
            base.Refresh();
        }

        /// <summary>
        /// Does nothing during a batch or while IsLoaded is set. A pending skipRebuild from
        /// ResetState is used up here instead of rebuilding.
        /// </summary>
        protected override void UpdateLayout()
        {
            if (this.batchUpdating || base.IsLoaded)
            {
                return;
            }
            if (this.skipRebuild)
            {
                this.skipRebuild = false;
                return;
            }
            this.RebuildChains();
            if (!base.HasMatrix)
            {
                return;
            }
            if (this.items.Count <= 0)
            {
                return;
            }
            if (this.chains.Count <= 0)
            {
                return;
            }
            if (this.Layer == null)
            {
                return;
            }
            // Tessellation comes before ComputeBounds, and both rely on the contours that
            // RebuildChains just built.
            this.TessellateContours();
            this.ComputeBounds();
        }

        /// <summary>
        /// Unless IsLoaded is set, replaces all outline meshes with new ones in the highlight
        /// color. Contours with fewer than two points are skipped because a line needs two.
        /// </summary>
        protected void get_Points()
        {
            if (!base.IsLoaded)
            {
                foreach (ResourceHandle handle in this.outlineMeshes)
                {
                    base.Context.RemoveMesh(handle);
                }
                this.outlineMeshes.Clear();
                foreach (PointList contour in this.contours)
                {
                    if (contour.Count > 1)
                    {
                        this.outlineMeshes.Add(base.Context.CreateColoredMesh(contour, DrawingItem.HighlightColor));
                    }
                }
            }
        }

        /// <summary>
        /// Recolors the outline meshes and, when Layers.Remaining is positive, the fill mesh with
        /// CurrentColor. It locks on this, the same lock Refresh2 takes while binding buffers.
        /// </summary>
        protected void get_Transform()
        {
            if (!base.IsLoaded)
            {
                lock (this)
                {
                    foreach (ResourceHandle handle in this.outlineMeshes)
                    {
                        base.Context.FillColor(handle, this.CurrentColor);
                    }
                    if (this.Layers.Remaining > 0)
                    {
                        base.Context.FillColor(this.Layers, this.CurrentColor);
                    }
                }
            }
        }

        /// <summary>
        /// Splits the contours into polygon groups, each an outer contour followed by the contours
        /// it contains, and runs the tessellator once per group. Each group stores its own index
        /// array and run table. After an early return on no contours, all buffers stay released and
        /// nothing is filled.
        /// </summary>
        private void TessellateContours()
        {
            this.ClearTessellation();
            List<double> combined = new List<double>();
            if (this.contours.Count == 0)
            {
                return;
            }
            this.vertexCount = 0;
            foreach (PointList contour in this.contours)
            {
                this.vertexCount += contour.Count;
            }
            Tesselator.Instance.ReserveVertices(this.vertexCount);
            List<PointList> remaining = new List<PointList>(this.contours);
            while (remaining.Count > 0)
            {
                List<PointList> group = new List<PointList>();
                PointList outer = remaining[0];
                // Contours inside outer join the group in place. If a contour contains outer,
                // outer becomes a member of the group and the containing contour, which moved to
                // index - 1 once outer was removed, becomes the new outer at the front. The scan
                // then restarts from index 1. For example, [B,A] with A containing B gives the
                // group [A,B].
                for (int index = 1; index < remaining.Count; index++)
                {
                    if (PathMath.Contains(outer, remaining[index]))
                    {
                        group.Add(remaining[index]);
                        remaining.RemoveAt(index);
                        index--;
                    }
                    else if (PathMath.Contains(remaining[index], outer))
                    {
                        group.Add(outer);
                        remaining.Remove(outer);
                        outer = remaining[index - 1];
                        remaining.Remove(outer);
                        remaining.Insert(0, outer);
                        index = 0;
                    }
                }
                group.Insert(0, outer);
                remaining.Remove(outer);
                int[] order = new int[group.Count];
                for (int i = 0; i < group.Count; i++)
                {
                    // Vertex numbers must match positions in the shared vertex buffer, so each
                    // group member is looked up in the full contour list.
                    order[i] = this.contours.IndexOf(group[i]);
                }
                Tesselator.Instance.StartPolygon();
                for (int j = 0; j < group.Count; j++)
                {
                    // offset is the sum of point counts of all earlier contours. For counts
                    // [5,4,6], contour 2 starts at vertex 9.
                    int offset = 0;
                    for (int l = 0; l < order[j]; l++)
                    {
                        offset += this.contours[l].Count;
                    }
                    Tesselator.Instance.StartContour();
                    // Every point except the last is passed. The vertex buffer still holds the
                    // last point, but no index refers to it.
                    for (int m = 0; m < (group[j].Count - 1); m++)
                    {
                        Point3D point = group[j][m];
                        double[] coordinates = new double[3];
                        coordinates[0] = point.X;
                        coordinates[1] = point.Y;
                        Tesselator.Instance.AppendVertex(coordinates, offset++);
                    }
                    Tesselator.Instance.FinishContour();
                }
                Tesselator.Instance.FinishPolygon();
                Tesselator.Instance.Tessellate();
                // Combined vertices from all groups are collected into one list, which ends up
                // after the contour vertices in the vertex buffer.
                if (Tesselator.Instance.CombinedCoords.Length > 0)
                {
                    combined.AddRange(Tesselator.Instance.CombinedCoords);
                }
                int[] indices = Tesselator.Instance.Indices;
                int[] runs = Tesselator.Instance.Indexes;
                this.primitiveRuns.Add(runs);
                this.triangleIndices.Add(indices);
            }
            if (combined.Count > 0)
            {
                this.combinedVertices = combined.ToArray();
            }
            this.BuildVertexBuffer();
            this.BuildIndexBuffers();
        }

        private void BuildIndexBuffers()
        {
            // total counts contour vertices plus combined triples.
            int total = this.vertexCount + this.combinedVertices.Length / 3;
            for (int run = 0; run < this.primitiveRuns.Count; run++)
            {
                int[] runs = this.primitiveRuns[run];
                int[] indices = this.triangleIndices[run];
                // Each pair is (index count, primitive type), and a run's start is the sum of the
                // counts before it. For runs {6,0,9,2}, the second buffer is a triangle list of
                // indices 6 to 14. A type outside 0 to 2 leaves primitive at 0.
                for (int index = 0; index < runs.Length; index += 2)
                {
                    int primitive = 0;
                    if (runs[index + 1] == 0)
                    {
                        primitive = base.Context.Context.GetTriangleFanType();
                    }
                    if (runs[index + 1] == 1)
                    {
                        primitive = base.Context.Context.GetTriangleStripType();
                    }
                    if (runs[index + 1] == 2)
                    {
                        primitive = base.Context.Context.GetTriangleListType();
                    }
                    // total counts the vertices. Below 0x7fff the indices are written as 16-bit
                    // values, otherwise as 32-bit values.
                    if (total < 0x7fff)
                    {
                        BufferBase buffer = this.bufferManager.CreateBuffer(runs[index], primitive, true);
                        short[] shortIndices = new short[runs[index]];
                        int start = 0;
                        for (int i = 0; i < index; i += 2)
                        {
                            start += runs[i];
                        }
                        for (int j = 0; j < shortIndices.Length; j++)
                        {
                            shortIndices[j] = (short) indices[start + j];
                        }
                        buffer.Write<short>(shortIndices);
                        this.indexBuffers.Add(buffer);
                    }
                    else
                    {
                        BufferBase buffer = this.bufferManager.CreateBuffer(runs[index], primitive, false);
                        int[] destinationArray = new int[runs[index]];
                        int start = 0;
                        for (int k = 0; k < index; k += 2)
                        {
                            start += runs[k];
                        }
                        for (int m = 0; m < destinationArray.Length; m++)
                        {
                            destinationArray[m] = indices[start + m];
                        }
                        buffer.Write<int>(destinationArray);
                        this.indexBuffers.Add(buffer);
                    }
                }
            }
        }

        /// <summary>
        /// Recreates the fill mesh. It writes the contours in list order and then the combined
        /// vertices, the order that TessellateContours assumed when it numbered vertices.
        /// </summary>
        private void BuildVertexBuffer()
        {
            base.Context.RemoveMesh(this.Layers);
            int count = this.vertexCount;
            if (this.combinedVertices != null)
            {
                count += this.combinedVertices.Length;
            }
            if (count > 0)
            {
                this.Layers = base.Context.CreatePointMesh(count, base.Context.Context.VertexFormat, true);
                foreach (PointList contour in this.contours)
                {
                    base.Context.SetVertexData<ColoredVertex>(this.Layers, this.ToVertices(contour));
                }
                if ((this.combinedVertices != null) && (this.combinedVertices.Length > 0))
                {
                    base.Context.SetVertexData<ColoredVertex>(this.Layers, this.ToVertices(this.combinedVertices));
                }
            }
        }

        /// <summary>
        /// Flattens a contour to z = 0 and gives every vertex CurrentColor, so a color change means
        /// rebuilding or calling FillColor.
        /// </summary>
        private ColoredVertex[] ToVertices(PointList contour)
        {
            ColoredVertex[] vertices = new ColoredVertex[contour.Count];
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = new ColoredVertex(new Vector3((float) contour[i].X, (float) contour[i].Y, 0f), this.CurrentColor);
            }
            return vertices;
        }

        /// <summary>
        /// Reads consecutive x, y, z triples. Unlike the contour overload it keeps z, and any
        /// trailing values short of a full triple are ignored.
        /// </summary>
        private ColoredVertex[] ToVertices(double[] coordinates)
        {
            ColoredVertex[] vertices = new ColoredVertex[coordinates.Length / 3];
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = new ColoredVertex(new Vector3((float) coordinates[i * 3], (float) coordinates[(i * 3) + 1], (float) coordinates[(i * 3) + 2]), this.CurrentColor);
            }
            return vertices;
        }

        /// <summary>
        /// Under the lock shared with get_Transform, binds every index buffer to the fill mesh when
        /// there is a matrix and the bounds meet DefaultBounds. Without a matrix it sets each
        /// outline mesh to a line strip instead. With a matrix but outside the bounds it binds
        /// nothing.
        /// </summary>
        public override void Refresh2()
        {
            Rect viewBounds = DrawingItem.DefaultBounds;
            lock (this)
            {
                if (base.HasMatrix && viewBounds.IntersectsWith(this.Bounds))
                {
                    foreach (BufferBase buffer in this.indexBuffers)
                    {
                        base.Context.ApplyIndexSource(this.Layers, buffer);
                    }
                }
                else if (!base.HasMatrix)
                {
                    foreach (ResourceHandle handle in this.outlineMeshes)
                    {
                        base.Context.SetIndexRange(handle, base.Context.Context.GetLineStripType());
                    }
                }
            }
        }

        /// <summary>
        /// When a tessellation already exists, the next UpdateLayout keeps it rather than
        /// rebuilding. Colors are refreshed either way.
        /// </summary>
        protected override void ResetState()
        {
            if (this.indexBuffers.Count > 0)
            {
                this.skipRebuild = true;
            }
            this.get_Transform();
        }

        /// <summary>
        /// Redraws the stored tessellation as a PDF fill. It rebuilds the point list in
        /// vertex-buffer order, contour points first and then the combined vertices with z dropped,
        /// and turns each primitive run into triangles in one winding-filled path per run.
        /// </summary>
        public override void Render(XGraphics graphics, TORVITRO.GraphicsUnit unit, double scale, Rect area)
        {
            this.Canvas = graphics;
            if (area.IntersectsWith(this.Bounds))
            {
                XSolidBrush brush = new XSolidBrush(XColor.FromArgb(this.StrokeColor.A, this.StrokeColor.R, this.StrokeColor.G, this.StrokeColor.B));
                PointList points = new PointList();
                using (List<PointList>.Enumerator enumerator = this.contours.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        PointList current = enumerator.Current;
                        points.AddRange(current);
                    }
                }
                // Needs combinedVertices non-null, which ClearTessellation ensures with an empty
                // array.
                for (int i = 0; i < this.combinedVertices.Length; i += 3)
                {
                    points.Add(new Point3D(this.combinedVertices[i], this.combinedVertices[i + 1], 0.0));
                }
                int total = 0;
                for (int k = 0; k < this.primitiveRuns.Count; k++)
                {
                    int[] runs = this.primitiveRuns[k];
                    int[] indexData = this.triangleIndices[k];
                    total += runs.Length;
                    for (int run = 0; run < runs.Length; run += 2)
                    {
                        int[] indices = new int[runs[run]];
                        if (total < 0x7fff)
                        {
                            int start = 0;
                            for (int j = 0; j < run; j += 2)
                            {
                                start += runs[j];
                            }
                            for (int n = 0; n < indices.Length; n++)
                            {
                                indices[n] = indexData[start + n];
                            }
                        }
                        else
                        {
                            int start = 0;
                            for (int j = 0; j < run; j += 2)
                            {
                                start += runs[j];
                            }
                            for (int n = 0; n < indices.Length; n++)
                            {
                                indices[n] = indexData[start + n];
                            }
                        }
                        XGraphicsPath path = new XGraphicsPath();
                        path.FillMode = XFillMode.Winding;
                        path.StartFigure();
                        // A fan shares the first index, so indices [0,1,2,3] become triangles
                        // (0,1,2) and (0,2,3).
                        if (runs[run + 1] == 0)
                        {
                            XPoint start = this.ToPageCoords(points[indices[0]].X, points[indices[0]].Y, unit, scale);
                            for (int w = 1; w < (indices.Length - 1); w++)
                            {
                                XPoint[] triangle = new XPoint[] { start, this.ToPageCoords(points[indices[w]].X, points[indices[w]].Y, unit, scale), this.ToPageCoords(points[indices[w + 1]].X, points[indices[w + 1]].Y, unit, scale) };
                                path.AddPolygon(triangle);
                            }
                        }
                        else if (runs[run + 1] == 1)
                        {
                            // A strip uses each sliding triple, so [0,1,2,3] becomes (0,1,2) and
                            // (1,2,3).
                            XPoint[] strip = new XPoint[3];
                            for (int z = 2; z < indices.Length; z++)
                            {
                                strip[0] = this.ToPageCoords(points[indices[z - 2]].X, points[indices[z - 2]].Y, unit, scale);
                                strip[1] = this.ToPageCoords(points[indices[z - 1]].X, points[indices[z - 1]].Y, unit, scale);
                                strip[2] = this.ToPageCoords(points[indices[z]].X, points[indices[z]].Y, unit, scale);
                                path.AddPolygon(strip);
                            }
                        }
                        else if (runs[run + 1] == 2)
                        {
                            // A list takes consecutive triples, and any trailing indices short of
                            // a triple are dropped.
                            for (int z = 2; z < indices.Length; z += 3)
                            {
                                XPoint[] triangle = new XPoint[3];
                                triangle[0] = this.ToPageCoords(points[indices[z - 2]].X, points[indices[z - 2]].Y, unit, scale);
                                triangle[1] = this.ToPageCoords(points[indices[z - 1]].X, points[indices[z - 1]].Y, unit, scale);
                                triangle[2] = this.ToPageCoords(points[indices[z]].X, points[indices[z]].Y, unit, scale);
                                path.AddPolygon(triangle);
                            }
                        }
                        path.CloseFigure();
                        graphics.DrawPath(brush, path);
                    }
                }
            }
        }

        /// <summary>
        /// Reads either the chain flag or the item id list, which is an Int32 count followed by
        /// that many Int32 ZOrder values, as OnSave writes them. The ids are only stored here and
        /// are resolved later in Refresh.
        /// </summary>
        protected override void OnLoadProperty(BinaryReader reader, string name, DrawingDocument document)
        {
            string str = name;
            if (str != null)
            {
                if (str == StringDecoder.Decrypt(957506163))
                {
                    this.joinChains = reader.ReadBoolean();
                }
                else if (str == StringDecoder.ResolveString(1017064587))
                {
                    this.pendingIds = new int[reader.ReadInt32()];
                    for (int i = 0; i < this.pendingIds.Length; i++)
                    {
                        this.pendingIds[i] = reader.ReadInt32();
                    }
                }
            }
            // Runs after every property, so older documents always end up with joinChains true,
            // whatever was read.
            if (DrawingDocument.Version < 2005)
            {
                this.joinChains = true;
            }
        }

        /// <summary>
        /// Writes the flag, then the item count under the id-list name, then one raw ZOrder per
        /// item. Chains, contours and tessellation are not saved and are rebuilt after loading.
        /// </summary>
        protected override void OnSave(BinaryWriter writer)
        {
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString5(1434660407), this.joinChains);
            BinaryHelper.WriteInt(writer, StringDecoder.ResolveString(1017064587), this.items.Count);
            using (List<DrawingItem>.Enumerator enumerator = this.items.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    DrawingItem current = enumerator.Current;
                    writer.Write(current.ZOrder);
                }
            }
        }

        /// <summary>
        /// Starts deferring relayout and clears any earlier change mark, so only changes made
        /// during the batch count.
        /// </summary>
        public void BeginBatch()
        {
            this.batchUpdating = true;
            this.changedDuringBatch = false;
        }

        /// <summary>
        /// Relays out only if a layer event marked a change during the batch, then clears the mark.
        /// </summary>
        public void EndBatch()
        {
            this.batchUpdating = false;
            if (this.changedDuringBatch)
            {
                this.UpdateLayout();
            }
            this.changedDuringBatch = false;
        }

        /// <summary>
        /// Returns the live chain list, not a copy, so changes to it reach the region directly.
        /// </summary>
        public List<List<DrawingItem>> get_Anchor()
        {
            return this.chains;
        }

        /// <summary>
        /// Runs before the first instance or static access, so the decoder is ready for the
        /// constructor's label strings.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        static FillRegion()
        {
            StringDecoder.Initialize();
        }
    }
}
