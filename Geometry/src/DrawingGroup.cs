/*
 * Fills a region bounded by drawing items with an image, either stretched over the region's bounds
 * or repeated at the image's own resolution. Items enter through AddChild, RebuildOutlines groups
 * them into chains and strokes them into outlines, and UpdateLayout then finds or loads the image
 * and tessellates the outlines into vertex and index buffers that Refresh2 draws with the image
 * bound. The group listens to the layers of its chained items, so removals, replacements and sorts
 * mark it dirty, and it takes itself out of its layer once no children remain. Render rasterizes
 * the same fill into a bitmap for PDF output, and OnSave and OnLoadProperty store the child ids
 * and embed the image bytes. The dirty flag, together with BeginBatch and EndBatch, decides when
 * the costly rebuild runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;
using SlimDX;

namespace Geometry
{
    public class DrawingGroup : DrawingItem, IEntityContainer, IFileBacked
    {
        /// <summary>
        /// Items that bound the fill. AddChild keeps out null items, several element kinds and
        /// duplicates, so this list holds each accepted item at most once.
        /// </summary>
        private List<DrawingItem> children;

        /// <summary>
        /// Connected runs of items that DrawingItem.GroupChains builds from children in
        /// RebuildOutlines. The layer event handlers match entries here by ZOrder, not by
        /// reference.
        /// </summary>
        private List<List<DrawingItem>> chains;

        /// <summary>
        /// Passed to DrawingItem.GroupChains, so a change only takes effect on the next
        /// RebuildOutlines. On load it is forced to true for documents below version 2005.
        /// </summary>
        private bool closed;

        /// <summary>
        /// Child ZOrder ids read from a file. They are resolved against the layer on the next
        /// Refresh and then set back to null, so they are resolved only once.
        /// </summary>
        private int[] pendingIds;

        /// <summary>
        /// Stroked outlines built from chains, with empty ones removed. They feed the bounds, the
        /// fill vertices, the tessellator and the highlight meshes.
        /// </summary>
        private List<PointList> outlines;

        /// <summary>
        /// Layers whose item events this group has subscribed to. AttachLayer adds each layer only
        /// once, and DetachLayers unsubscribes from all of them before clearing the list.
        /// </summary>
        private List<ShapeGroup2> layers;

        /// <summary>
        /// While set, UpdateLayout returns at once; EndBatch clears it.
        /// </summary>
        private bool batching;

        /// <summary>
        /// Marks that the outlines, tessellation or image must be rebuilt. UpdateLayout does
        /// nothing while it is false and clears it when it finishes.
        /// </summary>
        private bool dirty;

        private bool enabled;

        /// <summary>
        /// Outer regions with their holes in Children, built by Render from the figures in bitmap
        /// coordinates and read pixel by pixel by StretchImage and TileImage.
        /// </summary>
        private List<ShapeGroup3> regions;

        /// <summary>
        /// One index buffer for each primitive run the tessellator returned, all from bufferManager
        /// and all released in ReleaseMeshes.
        /// </summary>
        private List<BufferBase> indexBuffers;

        private BufferManager bufferManager;

        /// <summary>
        /// Parallel to primitiveLists, with one entry per outer contour group: the flat index array
        /// that the tessellator produced for that group.
        /// </summary>
        private List<int[]> indexLists;

        /// <summary>
        /// For each group, pairs of (index count, primitive kind) that CreateIndexBuffers walks two
        /// values at a time.
        /// </summary>
        private List<int[]> primitiveLists;

        /// <summary>
        /// Total point count over all outlines. Tessellator vertex ids are positions in the
        /// outlines laid end to end, so ids from 0 to vertexCount - 1 are outline points.
        /// </summary>
        private int vertexCount;

        /// <summary>
        /// x, y, z triples of vertices the tessellator created, which are written after the outline
        /// vertices. ReleaseMeshes resets it to an empty array, not to null.
        /// </summary>
        private double[] extraVertices;

        /// <summary>
        /// Coloured line meshes of the outlines built by get_Transform. Refresh2 gives them the
        /// outline style when the group has no matrix.
        /// </summary>
        private List<ResourceHandle> outlineMeshes;

        private string imagePath;

        /// <summary>
        /// Stretch maps the image once over the bounds; Tile repeats it at its DPI. The constructor
        /// starts with Stretch.
        /// </summary>
        private SourceMode mode;

        private bool extraOption;

        private ImageAsset image;

        private bool resetPending;

        /// <summary>
        /// Set while UpdateLayout or a mode change rebuilds buffers, so that Refresh2 does not draw
        /// half-built data.
        /// </summary>
        private bool updating;

        private string documentFolder;

        /// <summary>
        /// Raw image bytes embedded in the saved file. They are filled on load and, unless the
        /// image path has a particular prefix, re-read from disk on save.
        /// </summary>
        private byte[] imageData;

        [System.Runtime.CompilerServices.SpecialName]
        public void SetClosed(bool value)
        {
            closed = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool get_NeedsRedraw()
        {
            return children.Count == 0;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public List<DrawingItem> get_Name()
        {
            return children;
        }

        public DrawingGroup(string name, VertexBufferManager context, bool register = true)
            : base(name, context, register)
        {
            // Takes the next index from the shared context. The style TextureFill marks the item
            // as an image fill.
            Index = context.Context.NextIndex();
            Style = ElementKind.TextureFill;
            IsClosed = false;
            // When the label equals a particular decoded value, it is replaced with a translated,
            // numbered label that uses ModelBase.NextNumber.
            if (Label == StringDecoder.DecodeString3(1540053451))
            {
                Label = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432714)), StringDecoder.DecodeString2(1906432659), ModelBase.NextNumber().ToString(), 892, 775);
            }
            children = new List<DrawingItem>();
            chains = new List<List<DrawingItem>>();
            outlines = new List<PointList>();
            layers = new List<ShapeGroup2>();
            this.enabled = true;
            outlineMeshes = new List<ResourceHandle>();
            indexBuffers = new List<BufferBase>();
            indexLists = new List<int[]>();
            primitiveLists = new List<int[]>();
            // Index buffers for the fill come from this manager, and ReleaseMeshes hands them back
            // to it.
            bufferManager = context.Context.GetBufferManager();
            imagePath = StringDecoder.DecodeString5(1434660460);
            image = null;
            this.dirty = true;
            mode = SourceMode.Stretch;
            documentFolder = StringDecoder.DecodeString(540082149);
            this.extraOption = false;
        }

        protected override object CreateInstance(bool copy = true)
        {
            // The copy shares the same child item objects, added through AddChild so the same
            // filters apply, and the layers list is copied as is.
            DrawingGroup group = new DrawingGroup(StringDecoder.DecodeString4(1467998781), Context, copy);
            group.enabled = enabled;
            group.closed = closed;
            group.imagePath = imagePath;
            group.mode = mode;
            group.extraOption = extraOption;
            foreach (DrawingItem item in children)
            {
                group.AddChild(item);
            }
            group.layers.AddRange(layers);
            return group;
        }

        protected override void CopyExtras(DrawingItem source)
        {
            // Any source that is not a DrawingGroup is ignored. Otherwise the settings are copied
            // and the source's children are added on top of the existing ones, with duplicates
            // skipped by AddChild.
            if (!(source is DrawingGroup))
            {
                return;
            }
            DrawingGroup group = (DrawingGroup)(object)source;
            enabled = group.enabled;
            closed = group.closed;
            imagePath = group.imagePath;
            mode = group.mode;
            extraOption = group.extraOption;
            foreach (DrawingItem item in group.children)
            {
                AddChild(item);
            }
        }

        public override void Dispose()
        {
            // The fill mesh and index buffers go first, then the outline highlight meshes, and the
            // base class is disposed last.
            this.ReleaseMeshes();
            if (outlineMeshes != null)
            {
                foreach (ResourceHandle item in outlineMeshes)
                {
                    Context.RemoveMesh(item);
                }
                outlineMeshes.Clear();
            }
            base.Dispose();
        }

        private void ReleaseMeshes()
        {
            // Set to an empty array so that later reads of extraVertices.Length in RebuildVertices
            // and CreateIndexBuffers still work before the next tessellation.
            extraVertices = new double[0];
            primitiveLists.Clear();
            indexLists.Clear();
            // Layers here is the fill mesh handle created in RebuildVertices.
            Context.RemoveMesh(Layers);
            foreach (BufferBase item in indexBuffers)
            {
                bufferManager.ReleaseBuffer(item);
            }
            indexBuffers.Clear();
            bufferManager.DisposeAll();
        }

        protected override DrawingItem CreateEmpty()
        {
            return new DrawingGroup(StringDecoder.DecodeString2(1906432652), Context, true);
        }

        /// <summary>
        /// Rebuilds outlines once after all items are added, rather than once per item.
        /// RebuildOutlines does nothing without a matrix, so in that case the chains tested next
        /// are the ones from before.
        /// </summary>
        public void AppendChildren(List<DrawingItem> items)
        {
            foreach (DrawingItem item in items)
            {
                AddChild(item);
            }
            this.RebuildOutlines();
            if (chains.Count > 0)
            {
                // Rebuilds the coloured outline meshes from the new outlines.
                get_Transform();
            }
        }

        /// <summary>
        /// Adds one boundary item without any rebuild; it only sets dirty. Items whose Transform is
        /// None, Text, Image, Dimension, Engraving, Toolpath or Hatch are ignored without notice,
        /// as are null items and items already present.
        /// </summary>
        public void AddChild(DrawingItem item)
        {
            if (item == null)
            {
                return;
            }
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
            if (item.Transform == ElementKind.Dimension)
            {
                return;
            }
            if (item.Transform == ElementKind.Engraving)
            {
                return;
            }
            if (item.Transform == ElementKind.Toolpath)
            {
                return;
            }
            if (item.Transform == ElementKind.Hatch)
            {
                return;
            }
            if (children.Contains(item))
            {
                return;
            }
            children.Add(item);
            dirty = true;
        }

        private void AttachLayers()
        {
            // Walks every item of every chain so that each distinct layer involved gets subscribed
            // once.
            foreach (List<DrawingItem> chain in chains)
            {
                foreach (DrawingItem item in chain)
                {
                    AttachLayer(item);
                }
            }
        }

        private void DetachLayers()
        {
            foreach (ShapeGroup2 layer in layers)
            {
                // Each of the three handlers added in AttachLayer is removed here before the list
                // is cleared.
                layer.RemoveItemRemovingHandler(new ChangeHandler(this.OnItemRemoving));
                layer.RemoveItemReplacedHandler(new ChangeHandler(this.OnItemReplaced));
                layer.RemoveItemSortedHandler(new ChangeHandler(this.OnItemSorted));
            }
            layers.Clear();
        }

        private void AttachLayer(DrawingItem item)
        {
            // Skips null items, items without a layer and layers already tracked, which keeps one
            // subscription per layer.
            if (item == null || item.Layer == null || layers.Contains(item.Layer))
            {
                return;
            }
            ShapeGroup2 layer = item.Layer;
            layers.Add(layer);
            layer.AddItemRemovingHandler(new ChangeHandler(this.OnItemRemoving));
            layer.AddItemReplacedHandler(new ChangeHandler(this.OnItemReplaced));
            layer.AddItemSortedHandler(new ChangeHandler(this.OnItemSorted));
        }

        /// <summary>
        /// Runs when a layer removes an item. In each chain the first item whose ZOrder matches the
        /// removed element is dropped. If the element was a direct child, the chain's new first
        /// item takes its place in children. For example, chain [A, B, C] with child A becomes [B,
        /// C], with B as the child.
        /// </summary>
        private void OnItemRemoving(object sender, ArcEventArgs e)
        {
            foreach (List<DrawingItem> chain in chains)
            {
                for (int i = 0; i < chain.Count; i++)
                {
                    DrawingItem item = chain[i];
                    if (item.ZOrder != e.GetElement().ZOrder)
                    {
                        continue;
                    }
                    chain.Remove(item);
                    if (children.Contains(e.GetElement()))
                    {
                        children.Remove(e.GetElement());
                        if (chain.Count > 0 && !children.Contains(chain[0]))
                        {
                            children.Add(chain[0]);
                        }
                    }
                    dirty = true;
                    break;
                }
            }
            // With no children left, the group clears dirty, stops listening to its layers and
            // removes itself from its own layer.
            if (children.Count == 0 && Layer != null)
            {
                this.dirty = false;
                this.DetachLayers();
                Layer.RemoveItem(this);
            }
        }

        private void OnItemReplaced(object sender, ArcEventArgs e)
        {
            // When already dirty a rebuild is pending anyway, so the scan is skipped.
            if (dirty)
            {
                return;
            }
            foreach (List<DrawingItem> chain in chains)
            {
                foreach (DrawingItem item in chain)
                {
                    // A replaced item only marks the group dirty when its ZOrder matches a chained
                    // item. The chains themselves are left unchanged.
                    if (item.ZOrder != e.GetElement().ZOrder)
                    {
                        continue;
                    }
                    dirty = true;
                    break;
                }
                if (dirty)
                {
                    break;
                }
            }
            if (children.Count == 0 && Layer != null)
            {
                this.dirty = false;
                this.DetachLayers();
                Layer.RemoveItem(this);
            }
        }

        /// <summary>
        /// Applies the same removal as OnItemRemoving to every element the sort event reports, in
        /// every chain.
        /// </summary>
        private void OnItemSorted(object sender, ArcEventArgs e)
        {
            foreach (List<DrawingItem> chain in chains)
            {
                foreach (DrawingItem element in e.GetElements())
                {
                    for (int i = 0; i < chain.Count; i++)
                    {
                        DrawingItem item = chain[i];
                        if (item.ZOrder != element.ZOrder)
                        {
                            continue;
                        }
                        chain.Remove(item);
                        if (children.Contains(element))
                        {
                            children.Remove(element);
                            if (chain.Count > 0 && !children.Contains(chain[0]))
                            {
                                children.Add(chain[0]);
                            }
                        }
                        dirty = true;
                        break;
                    }
                }
            }
            if (children.Count == 0 && Layer != null)
            {
                this.dirty = false;
                this.DetachLayers();
                Layer.RemoveItem(this);
            }
        }

        /// <summary>
        /// Rebuilds chains, layer subscriptions and outlines from children, but only when the item
        /// has a matrix. Handlers are detached before the chains are replaced and attached again
        /// afterwards, so layers that no longer take part stop raising events here.
        /// </summary>
        private void RebuildOutlines()
        {
            if (!HasMatrix)
            {
                return;
            }
            this.DetachLayers();
            chains.Clear();
            if (children.Count > 0)
            {
                chains = DrawingItem.GroupChains(children, closed);
            }
            this.AttachLayers();
            outlines = this.BuildStrokes(chains);
            int i = 0;
            // The i-- after RemoveAt cancels the i++, so the element that moves into slot i is
            // checked too. For example, counts [3, 0, 0, 5] leave [3, 5].
            while (i < outlines.Count)
            {
                if (outlines[i].Count == 0)
                {
                    outlines.RemoveAt(i--);
                }
                i++;
            }
        }

        private string GetModeName(SourceMode value)
        {
            // Returns the translated display names for the two modes and null for any other value.
            switch (value)
            {
                case SourceMode.Stretch:
                    return Localizer.Creator.Translate(StringDecoder.DecodeString(540082109));
                case SourceMode.Tile:
                    return Localizer.Creator.Translate(StringDecoder.DecryptString(1890623688));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reverse of the display names. Any text that matches neither compared string falls back
        /// to Stretch.
        /// </summary>
        private SourceMode ParseMode(string text)
        {
            if (text == Localizer.Creator.Translate(StringDecoder.DecryptString2(687115646)))
            {
                return SourceMode.Stretch;
            }
            if (text == Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053389)))
            {
                return SourceMode.Tile;
            }
            return SourceMode.Stretch;
        }

        /// <summary>
        /// Row 0 sets the image path, and only a changed path triggers a layout. Row 1 receives the
        /// array from GetValue, whose first element is the chosen mode name. A mode change only
        /// rebuilds vertices, since only texture coordinates depend on it, and updating keeps
        /// Refresh2 from drawing in the meantime. The method always reports success.
        /// </summary>
        public override bool TryUpdate(int index, object value)
        {
            switch (index)
            {
                case 0:
                    {
                        string text = (string)value;
                        if (text != imagePath)
                        {
                            imagePath = text;
                            dirty = true;
                            this.UpdateLayout();
                        }
                        break;
                    }
                case 1:
                    mode = this.ParseMode(((Array)value).GetValue(0).ToString());
                    dirty = true;
                    this.updating = true;
                    this.RebuildVertices();
                    this.updating = false;
                    break;
            }
            if (Context != null && HasMatrix)
            {
                Context.Context.Invalidate();
            }
            return true;
        }

        public override object GetValue(int index)
        {
            if (index == 0)
            {
                // Paths inside the application image folder are shown as a fixed decoded string
                // instead of the full path.
                if (imagePath.StartsWith(AppInfo.ImageFolder()))
                {
                    return StringDecoder.DecryptString(1890623625);
                }
                return imagePath;
            }
            // Three entries: the current mode's name first, which TryUpdate reads back as element
            // 0, then both choices.
            string[] modeNames = new string[3];
            modeNames[0] = this.GetModeName(mode);
            modeNames[1] = this.GetModeName(SourceMode.Stretch);
            modeNames[2] = this.GetModeName(SourceMode.Tile);
            return modeNames;
        }

        public override string GetName(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString3(1540053390);
                case 1:
                    return StringDecoder.ResolveString(1017064689);
                default:
                    return StringDecoder.DecodeString6(224054228);
            }
        }

        /// <summary>
        /// Two properties: the image path (row 0) and the fill mode (row 1).
        /// </summary>
        public override int GetCount()
        {
            return 2;
        }

        /// <summary>
        /// Only row 0, the image path, is a file link row.
        /// </summary>
        public bool IsEnabled(int index)
        {
            if (index != 0)
            {
                return false;
            }
            return true;
        }

        public bool CanEdit(int index)
        {
            return false;
        }

        /// <summary>
        /// Shows a file dialog. The path is taken only when ShowDialog returned true; false or null
        /// leaves everything unchanged.
        /// </summary>
        public void get_Points()
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = StringDecoder.Decrypt(957506153);
            bool? flag = openFileDialog.ShowDialog();
            if (flag.GetValueOrDefault() && flag.HasValue)
            {
                imagePath = openFileDialog.FileName;
                dirty = true;
                this.UpdateLayout();
            }
        }

        /// <summary>
        /// Bounds start from the rect returned by EmptyRect. The first outline with points seeds
        /// them, and every outline is then unioned in using only X, Y, SizeX and SizeY of its 3D
        /// box, so Z is dropped.
        /// </summary>
        protected override void ComputeBounds()
        {
            this.Bounds = PririTra.Script.Face3D.EmptyRect(861, 888);
            if (outlines == null)
            {
                return;
            }
            for (int i = 0; i < outlines.Count; i++)
            {
                if (this.Bounds.IsEmpty && outlines[i].Count > 0)
                {
                    Rect3D first = VectorMath.GetBounds(outlines[i]);
                    this.Bounds = new Rect(first.X, first.Y, first.SizeX, first.SizeY);
                }
                Rect3D box = VectorMath.GetBounds(outlines[i]);
                this.Bounds = Rect.Union(this.Bounds, new Rect(box.X, box.Y, box.SizeX, box.SizeY));
            }
        }

        protected override void Refresh()
        {
            List<DrawingItem> list;
            // The ids from the file can only be resolved once the item sits in a layer. AddChild
            // drops any lookups that come back null.
            if (pendingIds != null)
            {
                list = new List<DrawingItem>();
                for (int i = 0; i < pendingIds.Length; i++)
                {
                    list.Add(this.Layer.FindItemById(pendingIds[i], true));
                }
                this.AppendChildren(list);
                pendingIds = null;
            }
            // Forces a full layout even when nothing was marked, and this must happen before
            // base.Refresh runs.
            this.dirty = true;
            this.UpdateLayout();
            base.Refresh();
        }

        /// <summary>
        /// Rebuilds everything needed to draw. It returns early while batching, while IsLoaded is
        /// true, when the image path equals a particular decoded value, or when nothing is dirty.
        /// </summary>
        protected override void UpdateLayout()
        {
            if (batching)
            {
                return;
            }
            if (IsLoaded)
            {
                return;
            }
            if (imagePath == StringDecoder.DecodeString(540082149))
            {
                return;
            }
            if (!this.dirty)
            {
                return;
            }
            this.updating = true;
            // The cached image is kept while its path still matches. Otherwise an image already
            // registered in the context with the same path is reused, and only when none exists is
            // a new one loaded, initialized and registered so that other groups can share it.
            if (image == null || image.GetPath() != imagePath)
            {
                image = null;
                foreach (ImageAsset asset in Context.Context.Images())
                {
                    if (asset.GetPath() == imagePath)
                    {
                        image = asset;
                        break;
                    }
                }
                if (image == null)
                {
                    image = Context.Context.LoadImage(imagePath);
                    image.Initialize();
                    Context.Context.Images().Add(image);
                }
            }
            this.RebuildOutlines();
            // Tessellation needs a matrix, children, chains and a layer. Without them only the
            // outlines are rebuilt, but dirty is still cleared.
            if (this.HasMatrix && children.Count > 0 && chains.Count > 0 && this.Layer != null)
            {
                this.TessellateOutlines();
                this.ComputeBounds();
            }
            this.dirty = false;
            this.updating = false;
        }

        /// <summary>
        /// Replaces the coloured outline meshes; nothing happens while IsLoaded is true.
        /// </summary>
        protected void get_Transform()
        {
            if (IsLoaded)
            {
                return;
            }
            foreach (ResourceHandle item in outlineMeshes)
            {
                Context.RemoveMesh(item);
            }
            outlineMeshes.Clear();
            foreach (PointList outline in outlines)
            {
                // Outlines with fewer than two points cannot form a line and get no mesh.
                if (outline.Count <= 1)
                {
                    continue;
                }
                outlineMeshes.Add(Context.CreateColoredMesh(outline, DrawingItem.HighlightColor));
            }
        }

        /// <summary>
        /// Frees the previous fill, then splits the outlines into groups made of an outer contour
        /// and the outlines it encloses, tessellates each group separately, and stores its index
        /// and primitive arrays. Vertices and index buffers are built from these results at the
        /// end.
        /// </summary>
        private void TessellateOutlines()
        {
            this.ReleaseMeshes();
            if (outlines.Count == 0)
            {
                return;
            }
            List<double> combined = new List<double>();
            vertexCount = 0;
            foreach (PointList outline in outlines)
            {
                vertexCount += outline.Count;
            }
            Tesselator.Instance.ReserveVertices(vertexCount);
            List<PointList> remaining = new List<PointList>(outlines);
            // The first remaining outline becomes the outer one and collects every outline it
            // encloses. If a later outline encloses the current outer one, the current one joins
            // the group and the enclosing one moves to the front as the new outer, and the scan
            // starts over. For A inside B and C inside B, starting with A gives the group [B, A,
            // C].
            while (remaining.Count > 0)
            {
                List<PointList> group = new List<PointList>();
                PointList outer = remaining[0];
                int index = 1;
                while (index < remaining.Count)
                {
                    if (PathMath.Encloses(outer, remaining[index]))
                    {
                        group.Add(remaining[index]);
                        remaining.RemoveAt(index);
                        index--;
                    }
                    else if (PathMath.Encloses(remaining[index], outer))
                    {
                        group.Add(outer);
                        remaining.Remove(outer);
                        // After outer is removed from slot 0, the enclosing outline has shifted
                        // down one place to index - 1.
                        outer = remaining[index = index - 1];
                        remaining.Remove(outer);
                        remaining.Insert(0, outer);
                        index = 0;
                    }
                    index++;
                }
                group.Insert(0, outer);
                remaining.Remove(outer);
                // Each contour's position in outlines fixes its first vertex id: the sum of the
                // counts of earlier outlines. With counts [5, 4, 6], the contour at position 2
                // starts at id 9.
                int[] positions = new int[group.Count];
                for (int i = 0; i < group.Count; i++)
                {
                    positions[i] = outlines.IndexOf(group[i]);
                }
                Tesselator.Instance.StartPolygon();
                for (int j = 0; j < group.Count; j++)
                {
                    int vertex = 0;
                    for (int l = 0; l < positions[j]; l++)
                    {
                        vertex += outlines[l].Count;
                    }
                    Tesselator.Instance.StartContour();
                    // Every point except the last is passed. Ids still equal the point's place in
                    // the outlines laid end to end, which matches the vertex order RebuildVertices
                    // writes.
                    for (int m = 0; m < group[j].Count - 1; m++)
                    {
                        Point3D point = group[j][m];
                        double[] coordinates = new double[3];
                        coordinates[0] = point.X;
                        coordinates[1] = point.Y;
                        Tesselator.Instance.AddVertexCoords(coordinates, vertex++);
                    }
                    Tesselator.Instance.FinishContour();
                }
                Tesselator.Instance.FinishPolygon();
                Tesselator.Instance.Tessellate();
                // Vertices the tessellator added are collected across all groups as x, y, z
                // triples.
                if (Tesselator.Instance.CombinedCoords.Length > 0)
                {
                    combined.AddRange(Tesselator.Instance.CombinedCoords);
                }
                // Indices holds the flat index array, and Indexes holds the (count, kind) pairs
                // describing how to split it.
                int[] indices = Tesselator.Instance.Indices;
                int[] primitives = Tesselator.Instance.Indexes;
                primitiveLists.Add(primitives);
                indexLists.Add(indices);
            }
            if (combined.Count > 0)
            {
                extraVertices = combined.ToArray();
            }
            // Vertices are written before the index buffers are created.
            this.RebuildVertices();
            CreateIndexBuffers();
        }

        /// <summary>
        /// Creates one index buffer per (count, kind) pair. Kinds 0, 1 and 2 become triangle list,
        /// strip and fan. Each run starts after the counts of the pairs before it, so [6, 0, 4, 2]
        /// gives a 6-index list from offset 0 and a 4-index fan from offset 6.
        /// </summary>
        private void CreateIndexBuffers()
        {
            // All vertices the indices can address: outline points plus the created vertices,
            // stored three doubles each.
            int total = vertexCount + extraVertices.Length / 3;
            for (int listIndex = 0; listIndex < primitiveLists.Count; listIndex++)
            {
                int[] primitives = primitiveLists[listIndex];
                int[] indices = indexLists[listIndex];
                for (int e = 0; e < primitives.Length; e += 2)
                {
                    int type = 0;
                    if (primitives[e + 1] == 0)
                    {
                        type = Context.Context.TriangleListType();
                    }
                    if (primitives[e + 1] == 1)
                    {
                        type = Context.Context.TriangleStripType();
                    }
                    if (primitives[e + 1] == 2)
                    {
                        type = Context.Context.TriangleFanType();
                    }
                    int start = 0;
                    for (int k = 0; k < e; k += 2)
                    {
                        start += primitives[k];
                    }
                    // 16-bit indices are used only while the vertex count stays under 32767, the
                    // largest positive short. Past that, 32-bit buffers are created.
                    if (total < 32767)
                    {
                        BufferBase buffer = bufferManager.CreateBuffer(primitives[e], type, true);
                        short[] data = new short[primitives[e]];
                        for (int l = 0; l < data.Length; l++)
                        {
                            data[l] = (short)indices[start + l];
                        }
                        buffer.SetData<short>(data);
                        indexBuffers.Add(buffer);
                    }
                    else
                    {
                        BufferBase buffer2 = bufferManager.CreateBuffer(primitives[e], type, false);
                        int[] data2 = new int[primitives[e]];
                        for (int l = 0; l < data2.Length; l++)
                        {
                            data2[l] = indices[start + l];
                        }
                        buffer2.SetData<int>(data2);
                        indexBuffers.Add(buffer2);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the fill mesh. Bounds are recomputed first because Stretch texture coordinates
        /// divide by them. With no vertices at all, no mesh is created.
        /// </summary>
        private void RebuildVertices()
        {
            Context.RemoveMesh(Layers);
            this.ComputeBounds();
            int meshSize = vertexCount;
            if (extraVertices != null)
            {
                meshSize += extraVertices.Length;
            }
            if (meshSize <= 0)
            {
                return;
            }
            Layers = Context.CreateLineMesh(meshSize, Context.Context.TexturedVertexFormat(), true);
            // Outline vertices go in outline order, then the created vertices, which is the
            // numbering the tessellator used.
            foreach (PointList outline in outlines)
            {
                Context.SetVertexData<PositionTextureLayout>(Layers, this.BuildVertices(outline));
            }
            if (extraVertices != null && extraVertices.Length > 0)
            {
                Context.SetVertexData<PositionTextureLayout>(Layers, this.BuildExtraVertices(extraVertices));
            }
        }

        /// <summary>
        /// Builds position and texture coordinate pairs for one outline. Stretch maps the bounds
        /// onto the range 0 to 1; a point 25 from the left edge of 100-wide bounds gets u 0.25.
        /// </summary>
        private PositionTextureLayout[] BuildVertices(PointList points)
        {
            PositionTextureLayout[] vertices = new PositionTextureLayout[points.Count];
            double width = Bounds.Width;
            double height = Bounds.Height;
            if (mode == SourceMode.Stretch)
            {
                for (int i = 0; i < vertices.Length; i++)
                {
                    Point3D point = points[i];
                    vertices[i] = new PositionTextureLayout(new Vector3((float)point.X, (float)point.Y, 0f), new Vector2((float)((point.X - Bounds.Left) / width), (float)((Bounds.Top - point.Y) / height)));
                }
                return vertices;
            }
            // Tile divides by the image size in pixels and multiplies by its DPI, so one repeat
            // spans the image's physical size. When UnitFactor is 1 the DPI is divided by 25.4 to
            // get dots per millimetre. A 300-pixel image at 300 DPI gives about 11.81, so u
            // reaches 1 after about 25.4 units.
            double dpiX = (image.GetImage().Source as BitmapSource).DpiX;
            double dpiY = (image.GetImage().Source as BitmapSource).DpiY;
            if (Tolerances.UnitFactor == 1d)
            {
                dpiX /= 25.4;
                dpiY /= 25.4;
            }
            for (int j = 0; j < vertices.Length; j++)
            {
                Point3D point = points[j];
                vertices[j] = new PositionTextureLayout(new Vector3((float)point.X, (float)point.Y, 0f), new Vector2((float)((point.X - Bounds.Left) / image.GetWidth() * dpiX), (float)((Bounds.Top - point.Y) / image.GetHeight() * dpiY)));
            }
            return vertices;
        }

        /// <summary>
        /// Same mapping as BuildVertices for the flat triples of created vertices. Stretch keeps
        /// their z, while Tile sets z to 0.
        /// </summary>
        private PositionTextureLayout[] BuildExtraVertices(double[] values)
        {
            PositionTextureLayout[] vertices = new PositionTextureLayout[values.Length / 3];
            double width = Bounds.Width;
            double height = Bounds.Height;
            if (mode == SourceMode.Stretch)
            {
                for (int i = 0; i < vertices.Length; i++)
                {
                    vertices[i] = new PositionTextureLayout(new Vector3((float)values[i * 3], (float)values[i * 3 + 1], (float)values[i * 3 + 2]), new Vector2((float)((values[i * 3] - Bounds.Left) / width), (float)((Bounds.Top - values[i * 3 + 1]) / height)));
                }
                return vertices;
            }
            double dpiX = (image.GetImage().Source as BitmapSource).DpiX;
            double dpiY = (image.GetImage().Source as BitmapSource).DpiY;
            if (Tolerances.UnitFactor == 1d)
            {
                dpiX /= 25.4;
                dpiY /= 25.4;
            }
            double x = 0.0;
            double y = 0.0;
            for (int j = 0; j < vertices.Length; j++)
            {
                x = values[j * 3];
                y = values[j * 3 + 1];
                vertices[j] = new PositionTextureLayout(new Vector3((float)values[j * 3], (float)values[j * 3 + 1], 0f), new Vector2((float)((x - Bounds.Left) / image.GetWidth() * dpiX), (float)((Bounds.Top - y) / image.GetHeight() * dpiY)));
            }
            return vertices;
        }

        /// <summary>
        /// When the image is loaded, no rebuild is running, a matrix exists and either CompareRects
        /// check against DefaultBounds passes, the image is bound to slot 0 and each index buffer
        /// is applied to the fill mesh. Otherwise, and only without a matrix, the outline meshes
        /// get the outline style.
        /// </summary>
        public override void Refresh2()
        {
            Rect bounds = DrawingItem.DefaultBounds;
            if (image != null && !this.updating && this.HasMatrix
                && (XamlGeneratedNamespace.GeneratedInternalTypeHelper.CompareRects(ref bounds, Bounds, 464, 505) || XamlGeneratedNamespace.GeneratedInternalTypeHelper.CompareRects(ref bounds, Bounds, 521, 547)))
            {
                image.Bind(0);
                foreach (BufferBase buffer in indexBuffers)
                {
                    Context.ApplyIndexSource(Layers, buffer);
                }
                image.Unbind(0);
                return;
            }
            if (!this.HasMatrix)
            {
                foreach (ResourceHandle mesh in outlineMeshes)
                {
                    Context.SetIndexRange(mesh, Context.Context.OutlineStyle());
                }
            }
        }

        protected override void ResetState()
        {
            resetPending = true;
            base.ResetState();
        }

        /// <summary>
        /// Rasterizes the fill for a PDF page and draws it at the bounds' page position and size.
        /// It returns at once when both CompareRects checks against the area fail.
        /// </summary>
        public override void Render(XGraphics graphics, TORVITRO.GraphicsUnit unit, double scale, Rect area)
        {
            Canvas = graphics;
            if (!XamlGeneratedNamespace.GeneratedInternalTypeHelper.CompareRects(ref area, Bounds, 755, 730) && !XamlGeneratedNamespace.GeneratedInternalTypeHelper.CompareRects(ref area, Bounds, 77, 103))
            {
                return;
            }
            System.Drawing.Bitmap bitmap = null;
            XPoint origin = this.ToPageCoords(Bounds.X, Bounds.Y, unit, scale);
            double width = this.ToPoints(Bounds.Width, unit);
            double height = this.ToPoints(Bounds.Height, unit);
            if (mode == SourceMode.Stretch)
            {
                // For Stretch, the target has the page size in points, is pre-filled with one
                // colour, and receives the source image scaled to the same size.
                System.Drawing.Bitmap source = new System.Drawing.Bitmap(image.GetPath(), false);
                bitmap = new System.Drawing.Bitmap((int)width, (int)height);
                for (int i = 0; i < bitmap.Width; i++)
                {
                    for (int j = 0; j < bitmap.Height; j++)
                    {
                        bitmap.SetPixel(i, j, FormatHelper.FillColor(184, 138));
                    }
                }
                source = new System.Drawing.Bitmap(source, (int)width, (int)height);
                List<Contour> figures = this.BuildFigures(chains, false);
                foreach (Contour contour in figures)
                {
                    foreach (ArcEdge edge in contour)
                    {
                        // Figure points are moved into page coordinates relative to the bounds'
                        // origin so they line up with bitmap pixels. Arc radii are measured again
                        // because the conversion scales distances.
                        XPoint p = this.ToPageCoords(edge.StartPoint().X, edge.StartPoint().Y, unit, scale);
                        edge.AssignStart(new Point3D(p.X - origin.X, p.Y - origin.Y, 0.0));
                        XPoint p2 = this.ToPageCoords(edge.EndPoint().X, edge.EndPoint().Y, unit, scale);
                        edge.AssignEnd(new Point3D(p2.X - origin.X, p2.Y - origin.Y, 0.0));
                        XPoint p3 = this.ToPageCoords(edge.Center().X, edge.Center().Y, unit, scale);
                        edge.AssignCenter(new Point3D(p3.X - origin.X, p3.Y - origin.Y, 0.0));
                        if (edge.IsArc || edge.IsLargeArc)
                        {
                            edge.Radius = VectorMath.Distance(edge.Center(), edge.StartPoint());
                        }
                    }
                }
                regions = BoundsMerger.WrapItems(figures);
                this.StretchImage(bitmap, source, bitmap.Width, bitmap.Height);
            }
            else
            {
                System.Drawing.Bitmap tile = new System.Drawing.Bitmap(image.GetPath(), false);
                double scaleX = (image.GetImage().Source as BitmapSource).DpiX;
                double scaleY = (image.GetImage().Source as BitmapSource).DpiY;
                if (Tolerances.UnitFactor == 1d)
                {
                    scaleX /= 25.4;
                    scaleY /= 25.4;
                }
                // The bitmap gets the tile's size times this ratio. When image.GetWidth() equals
                // the tile's pixel width, that is Bounds.Width times dots per unit, for example 50
                // mm at about 11.81 per mm giving about 590 pixels.
                scaleX = Bounds.Width / image.GetWidth() * scaleX;
                scaleY = Bounds.Height / image.GetHeight() * scaleY;
                bitmap = new System.Drawing.Bitmap((int)(tile.Width * scaleX), (int)(tile.Height * scaleY));
                List<Contour> figures = this.BuildFigures(chains, false);
                foreach (Contour contour in figures)
                {
                    foreach (ArcEdge edge in contour)
                    {
                        Point3D start = edge.StartPoint();
                        // Figure coordinates are mapped linearly from the bounds to the bitmap's
                        // pixel range.
                        edge.AssignStart(new Point3D((start.X - Bounds.Left) * bitmap.Width / Bounds.Width, (start.Y - Bounds.Top) * bitmap.Height / Bounds.Height, 0.0));
                        Point3D end = edge.EndPoint();
                        edge.AssignEnd(new Point3D((end.X - Bounds.Left) * bitmap.Width / Bounds.Width, (end.Y - Bounds.Top) * bitmap.Height / Bounds.Height, 0.0));
                        if (edge.IsArc || edge.IsLargeArc)
                        {
                            Point3D center = edge.Center();
                            edge.AssignCenter(new Point3D((center.X - Bounds.Left) * bitmap.Width / Bounds.Width, (center.Y - Bounds.Top) * bitmap.Height / Bounds.Height, 0.0));
                            edge.Radius = VectorMath.Distance(edge.Center(), edge.StartPoint());
                        }
                    }
                }
                regions = BoundsMerger.WrapItems(figures);
                this.TileImage(bitmap, tile);
            }
            XImage xImage = XImageGdi.FromGdiPlusImage(bitmap);
            graphics.DrawImage(xImage, origin.X, origin.Y, width, height);
        }

        /// <summary>
        /// Copies a source pixel only where the point lies inside a region. A point that SplitAt
        /// places in one of a region's holes skips that region but can still match another region.
        /// </summary>
        private void StretchImage(System.Drawing.Bitmap target, System.Drawing.Bitmap source, double width, double height)
        {
            int countdown = 100;
            double scaleX = target.Width / source.Width;
            double scaleY = target.Height / source.Height;
            for (int row = 0; row < height; row++)
            {
                // Every 100 rows, Diagnostics2.DoEvents is called during this long pixel loop.
                if (countdown-- == 0)
                {
                    countdown = 100;
                    Diagnostics2.DoEvents();
                }
                int y = (int)(row * scaleY);
                for (int column = 0; column < width; column++)
                {
                    int x = (int)(column * scaleX);
                    // Pixels outside either bitmap are skipped.
                    if (x >= target.Width || y >= target.Height || x >= source.Width || y >= source.Height)
                    {
                        continue;
                    }
                    bool inside = false;
                    foreach (ShapeGroup3 region in regions)
                    {
                        bool inHole = false;
                        foreach (ShapeGroup3 hole in region.Children)
                        {
                            if (hole.SplitAt(new Point3D(x, y, 0.0)))
                            {
                                inHole = true;
                                break;
                            }
                        }
                        if (inHole)
                        {
                            continue;
                        }
                        if (region.SplitAt(new Point3D(x, y, 0.0)))
                        {
                            inside = true;
                            break;
                        }
                    }
                    if (inside)
                    {
                        System.Drawing.Color color = source.GetPixel(x, y);
                        target.SetPixel(x, y, color);
                    }
                }
            }
        }

        /// <summary>
        /// Fills every pixel inside the regions from the source, repeated: repeated subtraction
        /// wraps x and y into the tile, so with a 64-pixel tile, x 130 reads column 2. Source rows
        /// are read from the bottom up.
        /// </summary>
        private void TileImage(System.Drawing.Bitmap target, System.Drawing.Bitmap source)
        {
            int countdown = 100;
            for (int y = 0; y < target.Height; y++)
            {
                if (countdown-- == 0)
                {
                    countdown = 100;
                    Diagnostics2.DoEvents();
                }
                for (int x = 0; x < target.Width; x++)
                {
                    bool inside = false;
                    foreach (ShapeGroup3 region in regions)
                    {
                        bool inHole = false;
                        foreach (ShapeGroup3 hole in region.Children)
                        {
                            if (hole.SplitAt(new Point3D(x, y, 0.0)))
                            {
                                inHole = true;
                                break;
                            }
                        }
                        if (inHole)
                        {
                            continue;
                        }
                        if (region.SplitAt(new Point3D(x, y, 0.0)))
                        {
                            inside = true;
                            break;
                        }
                    }
                    if (!inside)
                    {
                        continue;
                    }
                    int sourceX = x;
                    while (sourceX >= source.Width)
                    {
                        sourceX -= source.Width;
                    }
                    int sourceY = y;
                    while (sourceY >= source.Height)
                    {
                        sourceY -= source.Height;
                    }
                    System.Drawing.Color pixel = source.GetPixel(sourceX, source.Height - sourceY - 1);
                    target.SetPixel(x, y, pixel);
                }
            }
            // Rotate180FlipX is the same as a vertical flip, so the row filled at y ends up at
            // Height - 1 - y.
            target.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipX);
        }

        /// <summary>
        /// Called once for each stored property name, and each branch reads exactly the bytes its
        /// property wrote.
        /// </summary>
        protected override void OnLoadProperty(BinaryReader reader, string name, DrawingDocument document)
        {
            documentFolder = PathHelper2.GetDirectory(document.GetPath());
            if (name == StringDecoder.Decrypt(957506163))
            {
                closed = reader.ReadBoolean();
            }
            else if (name == StringDecoder.DecryptString2(687115633))
            {
                imagePath = reader.ReadString();
            }
            else if (name == StringDecoder.DecryptString(1890623689))
            {
                reader.ReadBoolean();
            }
            else if (name == StringDecoder.DecodeString5(1434660397))
            {
                mode = (SourceMode)reader.ReadInt32();
            }
            else if (name == StringDecoder.DecodeString(540082112))
            {
                extraOption = reader.ReadBoolean();
            }
            else if (name == StringDecoder.Decrypt(957506152))
            {
                // A count followed by that many ZOrder ids, which Refresh resolves later.
                pendingIds = new int[reader.ReadInt32()];
                for (int i = 0; i < pendingIds.Length; i++)
                {
                    pendingIds[i] = reader.ReadInt32();
                }
            }
            else if (name == StringDecoder.DecryptString2(687115632))
            {
                // Relies on the image path property having been read earlier, as OnSave writes it
                // first. A path that splits into two parts on '|' names the file in its second
                // part.
                imageData = reader.ReadBytes(reader.ReadInt32());
                string[] pathParts = imagePath.Split('|');
                if (pathParts.Length == 2)
                {
                    foreach (ImageAsset current in Context.Context.Images())
                    {
                        // An image already loaded under that name, or under that name inside the
                        // application image folder, is reused and its path adopted.
                        if (current.GetPath() == pathParts[1]
                            || current.GetPath() == SplineShape.SelectString(AppInfo.ImageFolder(), StringDecoder.DecodeString4(1467998783), pathParts[1], 911, 1012))
                        {
                            image = current;
                            imagePath = current.GetPath();
                        }
                    }
                    if (image == null)
                    {
                        string text = string.Concat(AppInfo.ImageFolder(), StringDecoder.DecodeString(540082168), pathParts[1]);
                        // The combined path must resolve inside the image folder. Otherwise an
                        // InvalidDataException is thrown before any bytes are written.
                        if (!IsInsideFolder(AppInfo.ImageFolder(), text))
                        {
                            throw new InvalidDataException();
                        }
                        FileHelper.WriteAllBytes(text, imageData);
                        image = Context.Context.LoadImage(text);
                        image.Initialize();
                        Context.Context.Images().Add(image);
                        imagePath = text;
                    }
                }
            }
            // Runs after every property. For documents below version 2005, closed ends up true
            // whatever was read.
            if (DrawingDocument.Version < 2005)
            {
                closed = true;
            }
        }

        /// <summary>
        /// Resolves the folder, or the current directory when it is null or empty, to a full path
        /// ending in exactly one separator, so a folder named img does not match img2. It then
        /// checks the resolved path as a case-insensitive prefix; img/../a.png resolves outside and
        /// fails.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Properties written here are read back by OnLoadProperty, in the order path, then child
        /// ids, then image data.
        /// </summary>
        protected override void OnSave(BinaryWriter writer)
        {
            string text = StringDecoder.DecodeString6(224054166);
            // An image stored directly in the application image folder is saved by its file name
            // only. Any other path is flattened into one name, so D:\my pics\a.png becomes
            // D__my_pics_a.png.
            if (PathHelper2.GetDirectory(imagePath) == AppInfo.ImageFolder())
            {
                text = string.Concat(text, PathHelper2.GetFileName(imagePath));
            }
            else
            {
                text = string.Concat(text, imagePath.Replace(':', '_').Replace('\\', '_').Replace(' ', '_'));
            }
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString6(224054165), closed);
            BinaryHelper.WriteString(writer, StringDecoder.DecodeString5(1434660398), text);
            BinaryHelper.WriteInt(writer, StringDecoder.DecodeString(540082103), (int)mode);
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString2(1906432709), extraOption);
            BinaryHelper.WriteInt(writer, StringDecoder.DecryptString2(687115635), children.Count);
            // Raw ZOrder values follow the count, and load reads them into pendingIds.
            foreach (DrawingItem current in children)
            {
                writer.Write(current.ZOrder);
            }
            // Bytes are re-read from the file on disk unless the path starts with a particular
            // decoded prefix, in which case the bytes loaded earlier are written again.
            if (!image.GetPath().StartsWith(StringDecoder.ResolveString(1017064688)))
            {
                imageData = FileHelper.ReadAllBytes(image.GetPath());
            }
            writer.Write(StringDecoder.DecodeString(540082125));
            writer.Write(imageData.Length);
            writer.Write(imageData);
        }

        /// <summary>
        /// Suppresses UpdateLayout and clears dirty, so only changes made during the batch trigger
        /// the rebuild in EndBatch.
        /// </summary>
        public void BeginBatch()
        {
            batching = true;
            dirty = false;
        }

        /// <summary>
        /// Runs at most one UpdateLayout for everything changed since BeginBatch.
        /// </summary>
        public void EndBatch()
        {
            if (batching)
            {
                batching = false;
            }
            if (dirty)
            {
                UpdateLayout();
            }
            dirty = false;
        }

        /// <summary>
        /// Returns the live chains list, not a copy.
        /// </summary>
        public List<List<DrawingItem>> get_Anchor()
        {
            return chains;
        }

        /// <summary>
        /// lockTaken behaves as in Monitor.Enter, so a caller should exit only when it is true.
        /// </summary>
        internal static void EnterLock(object target, ref bool lockTaken, int first, int second)
        {
            System.Threading.Monitor.Enter(target, ref lockTaken);
        }

        /// <summary>
        /// Reads the whole file into memory with the given encoding.
        /// </summary>
        internal static string[] ReadLines(string path, Encoding encoding, int first, int second)
        {
            return File.ReadAllLines(path, encoding);
        }

        internal static void SetLineWidth(SlimDX.Direct3D9.Line line, float width, int first, int second)
        {
            line.Width = width;
        }

        internal static void SetParity(SerialPort port, Parity parity, int first, int second)
        {
            port.Parity = parity;
        }

        internal static void AddHandler(EventInfo eventInfo, object target, Delegate handler, int first, int second)
        {
            eventInfo.AddEventHandler(target, handler);
        }

        // The property editor asks IFileBacked which rows open a file (IsLinkItem, also named
        // IsEnabled) and which are group rows (IsGroupItem, also named IsVisible).
        bool IFileBacked.IsLinkItem(int index)
        {
            return this.IsEnabled(index);
        }

        bool IFileBacked.IsGroupItem(int index)
        {
            return this.CanEdit(index);
        }

        /// <summary>
        /// Like IsGroupItem, this is false for every row, because CanEdit always returns false.
        /// </summary>
        bool IFileBacked.IsVisible(int index)
        {
            return this.CanEdit(index);
        }
    }
}
