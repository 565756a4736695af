/*
 * Fills the area enclosed by a set of boundary path elements with an image, either stretched once
 * over the bounds or repeated as tiles. Boundary elements are collected in elements and joined by
 * RebuildPaths into paths and outlines. Tessellate turns the outlines into triangles,
 * UploadVertices fills one dynamic mesh, BuildIndexBuffers adds one index buffer per primitive
 * run, and Render draws them with the image. Events from the boundary elements' layers set the
 * dirty flag or detach the element once no boundary is left, and UpdateLayout rebuilds only when
 * dirty and not suspended. For PDF output, Draw rasterizes the regions into a GDI bitmap pixel by
 * pixel, while ReadCustomProperty and WriteExtra persist the settings, the boundary ids and the
 * embedded image bytes.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Media3D;
    using PdfSharp.Drawing;

    /// <summary>
    ///   Bitmap Element
    /// </summary>
    public class Sketch : PathNode, IChartContainer, IOptionDescriber
    {
        /// <summary>
        ///   All 'sub elements' which bound this bitmap
        /// </summary>
        private List<PathNode> elements;

        /// <summary>
        ///   All 'sub elements' joined into paths.
        /// </summary>
        private List<List<PathNode>> paths;

        /// <summary>
        /// Passed to PathNode.SplitPaths when joining elements. It is set by SetFlipped, copied on
        /// clone, persisted as a named bool, and forced to true when reading files whose version is
        /// below 2005.
        /// </summary>
        private bool closePaths;

        /// <summary>
        ///   Ids of the boundary elements, resolved after loading
        /// </summary>
        private int[] pendingElementIds;

        /// <summary>
        ///   Outlines with which the image will be 'constructed'.
        /// </summary>
        private List<Polyline3D> outlines;

        /// <summary>
        ///   Layers whose changes are observed.
        /// </summary>
        private List<Layer3> layers;

        /// <summary>
        /// Set by Suspend and cleared by Resume; while it is true, UpdateLayout returns without
        /// rebuilding.
        /// </summary>
        private bool suspended;

        /// <summary>
        ///   Determines whether the element has to be rebuilt
        /// </summary>
        private bool dirty;

        /// <summary>
        /// Set to true in the constructor and copied to clones and copied-into instances.
        /// </summary>
        private bool ignoreScale;

        /// <summary>
        /// Outline trees built by Draw from the converted paths. The pixel copy loops treat the
        /// Children of each node as holes.
        /// </summary>
        private List<OutlineNode> regions;

        /// <summary>
        /// One buffer per primitive run made by BuildIndexBuffers. Render applies each one against
        /// the mesh under Key, and ReleaseBuffers returns them to bufferFactory.
        /// </summary>
        private List<BufferBase> indexBuffers;

        private BufferFactory bufferFactory;

        /// <summary>
        /// The flat index array from the tesselator for each polygon group, kept in parallel with
        /// primitiveCounts.
        /// </summary>
        private List<int[]> indexLists;

        /// <summary>
        /// For each polygon group, pairs of (index count, primitive code 0, 1 or 2), in the same
        /// order as the runs in the matching indexLists entry.
        /// </summary>
        private List<int[]> primitiveCounts;

        /// <summary>
        ///   Number of created points
        /// </summary>
        private int vertexCount;

        /// <summary>
        /// Vertices created by the tesselator, stored as x, y, z triples. They follow the outline
        /// vertices in the mesh, so their ids start at vertexCount.
        /// </summary>
        private double[] tessellatedCoords;

        /// <summary>
        /// Line meshes, one for each outline with at least two points, built by GetPointSet. Render
        /// issues them only while the element is not initialized.
        /// </summary>
        private List<BufferSlice> outlineMeshes;

        /// <summary>
        ///   File name of the bitmap.
        /// </summary>
        private string imagePath;

        /// <summary>
        /// Stretch maps the image once over Bounds. Any other value repeats it according to the
        /// image's DPI.
        /// </summary>
        private BitmapMode mode;

        /// <summary>
        /// Copied on clone and persisted as a named bool; no other code in this class reads it.
        /// </summary>
        private bool optionFlag;

        /// <summary>
        /// Image asset from the device's image list. It is reused whenever another asset has the
        /// same source, so several sketches can share one loaded image.
        /// </summary>
        private ImageAsset image;

        /// <summary>
        ///   Specifies, if bitmap is rotated
        /// </summary>
        private bool rotated;

        /// <summary>
        /// True while UpdateLayout or a mode change rebuilds the vertex data; Render skips the
        /// textured draw during that time.
        /// </summary>
        private bool updating;

        /// <summary>
        /// Taken from the leading part of the document's file name on each ReadCustomProperty call.
        /// </summary>
        private string documentDirectory;

        /// <summary>
        /// Raw image file bytes. They are filled on read from the embedded block, or on write from
        /// the image source file.
        /// </summary>
        private byte[] imageData;

        /// <summary>
        /// Only stores the value; it takes effect at the next RebuildPaths.
        /// </summary>
        public void SetFlipped(bool value)
        {
            this.closePaths = value;
        }

        /// <summary>
        ///   Whether the list is empty.
        /// </summary>
        public bool IsInitialized()
        {
            // True only when no boundary element has been accepted by AddItem yet.
            return this.elements.Count == 0;
        }

        /// <summary>
        /// Returns the field itself, so any change a caller makes to the list bypasses AddItem's
        /// filtering and does not set dirty.
        /// </summary>
        public List<PathNode> IsRedrawPending()
        {
            return this.elements;
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="Sketch" /> class.
        /// </summary>
        /// <param name="name">
        ///   Name of the element
        /// </param>
        /// <param name="manager">
        ///   Buffer manager of the scene
        /// </param>
        /// <param name="create">
        ///   Whether a new shape should be created
        /// </param>
        public Sketch(string name, BufferManager manager, bool create = true)
            : base(name, manager, create)
        {
            this.Index = manager.Device2().NextIndex();
            this.Anchor = ShapeKind.Bitmap;
            this.CanHitTest = false;
            // When the given name equals a decoded default, the name is replaced by a localized
            // text, a decoded separator and the value returned by CadObject.IncrementLiveCount.
            if (this.Name == StringDecoder.DecryptString4(1188681552))
            {
                this.Name = DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659295)) + StringDecoder.DecodeString3(1596659207) + CadObject.IncrementLiveCount().ToString();
            }

            this.elements = new List<PathNode>();
            this.paths = new List<List<PathNode>>();
            this.outlines = new List<Polyline3D>();
            this.layers = new List<Layer3>();
            this.ignoreScale = true;
            this.outlineMeshes = new List<BufferSlice>();
            this.indexBuffers = new List<BufferBase>();
            this.indexLists = new List<int[]>();
            this.primitiveCounts = new List<int[]>();
            // Index buffers are both created and released through this factory, which comes from
            // the scene's device.
            this.bufferFactory = manager.Device2().GetBufferFactory();
            // UpdateLayout returns early while imagePath still equals the decoded value that
            // documentDirectory also starts with below.
            this.imagePath = StringDecoder.DecryptString(428062858);
            this.image = null;
            // Starts dirty so that the first UpdateLayout after a path is set performs a full
            // build.
            this.dirty = true;
            this.mode = BitmapMode.Stretch;
            this.documentDirectory = StringDecoder.DecodeText(1401822842);
            this.optionFlag = false;
        }

        /// <summary>
        ///   Clones the element.
        /// </summary>
        /// <param name="cloneChildren">
        ///   if set to <c>true</c> [clone children].
        /// </param>
        protected override object CreateInstance(bool cloneChildren = true)
        {
            // Passes this.Style as the buffer manager and cloneChildren as the create flag.
            // Boundary elements are shared by reference and go through AddItem. Paths, outlines,
            // buffers and the image are not copied, and the copy starts dirty. The layer list is
            // copied, but no handlers are attached. Removing a handler that was never added leaves
            // a C# event unchanged, so the copy's first RebuildPaths detaches harmlessly and then
            // subscribes for real.
            Sketch copy = new Sketch(StringDecoder.DecodeString4(978986909), this.Style, cloneChildren);
            copy.ignoreScale = this.ignoreScale;
            copy.closePaths = this.closePaths;
            copy.imagePath = this.imagePath;
            copy.mode = this.mode;
            copy.optionFlag = this.optionFlag;
            foreach (PathNode element in this.elements)
            {
                copy.AddItem(element);
            }

            copy.layers.AddRange(this.layers);
            return copy;
        }

        /// <summary>
        /// Ignores sources that are not Sketch instances. Unlike CreateInstance, this does not copy
        /// the layer list. Source elements are appended to any already present, and AddItem drops
        /// duplicates.
        /// </summary>
        protected override void OnCopied(PathNode source)
        {
            Sketch other = source as Sketch;
            if (other == null)
            {
                return;
            }

            this.ignoreScale = other.ignoreScale;
            this.closePaths = other.closePaths;
            this.imagePath = other.imagePath;
            this.mode = other.mode;
            this.optionFlag = other.optionFlag;
            foreach (PathNode element in other.elements)
            {
                this.AddItem(element);
            }
        }

        public override void Dispose()
        {
            // Index buffers and the main mesh are released first, then the outline line meshes,
            // and only after that the base cleanup runs.
            this.ReleaseBuffers();
            if (this.outlineMeshes != null)
            {
                foreach (BufferSlice mesh in this.outlineMeshes)
                {
                    this.Style.ReleaseMesh(mesh);
                }

                this.outlineMeshes.Clear();
            }

            base.Dispose();
        }

        private void ReleaseBuffers()
        {
            // Resets the coordinates to an empty array rather than null, so BuildIndexBuffers can
            // still read Length.
            this.tessellatedCoords = new double[0];
            this.primitiveCounts.Clear();
            this.indexLists.Clear();
            this.Style.ReleaseMesh(this.Key);
            foreach (BufferBase buffer in this.indexBuffers)
            {
                this.bufferFactory.Release(buffer);
            }

            this.indexBuffers.Clear();
            // Each buffer is returned to the factory individually before the factory disposes
            // everything it still holds.
            this.bufferFactory.DisposeAll();
        }

        protected override PathNode CreateEmpty()
        {
            return new Sketch(StringDecoder.DecodeString3(1596659218), this.Style, true);
        }

        /// <summary>
        ///   Adds the specified elements.
        /// </summary>
        /// <param name="items">
        ///   The elements.
        /// </param>
        public void AddItems(List<PathNode> items)
        {
            // Each item goes through AddItem's filtering. Paths are then rebuilt immediately, and
            // outline line meshes are created only when at least one path results. Before
            // initialization, RebuildPaths does nothing, so the paths from earlier stay in place.
            foreach (PathNode item in items)
            {
                this.AddItem(item);
            }

            this.RebuildPaths();
            if (this.paths.Count > 0)
            {
                this.GetPointSet();
            }
        }

        /// <summary>
        ///   Add the specified element.
        /// </summary>
        /// <param name="item">
        ///   The element.
        /// </param>
        public void AddItem(PathNode item)
        {
            // Null items, items already present, and items whose anchor is None, Text, Dimension,
            // Leader, Hatch, Image or Group are ignored silently. An accepted item only marks
            // dirty; the paths are not rebuilt until RebuildPaths runs.
            if (item == null || item.GetAnchor() == ShapeKind.None || item.GetAnchor() == ShapeKind.Text || item.GetAnchor() == ShapeKind.Dimension || item.GetAnchor() == ShapeKind.Leader || item.GetAnchor() == ShapeKind.Hatch || item.GetAnchor() == ShapeKind.Image || item.GetAnchor() == ShapeKind.Group || this.elements.Contains(item))
            {
                return;
            }

            this.elements.Add(item);
            this.dirty = true;
        }

        /// <summary>
        ///   Observes the layers of all path elements.
        /// </summary>
        private void SubscribeLayers()
        {
            // Covers every element of every joined path. SubscribeLayer skips layers that are
            // already recorded, so each layer gets one set of handlers.
            foreach (List<PathNode> path in this.paths)
            {
                foreach (PathNode element in path)
                {
                    this.SubscribeLayer(element);
                }
            }
        }

        /// <summary>
        ///   Stops observing the layers.
        /// </summary>
        private void UnsubscribeLayers()
        {
            // Removes all three handlers from each recorded layer and forgets the layers.
            // RebuildPaths runs this before replacing the paths so that no layer keeps stale or
            // doubled handlers.
            foreach (Layer3 layer in this.layers)
            {
                layer.Removed -= new ChangeHandler2(this.OnLayerRemoved);
                layer.Replaced -= new ChangeHandler2(this.OnLayerReplaced);
                layer.Changed -= new ChangeHandler2(this.OnLayerChanged);
            }

            this.layers.Clear();
        }

        /// <summary>
        ///   Observes the layer of a scene element.
        /// </summary>
        /// <param name="element">
        ///   The element.
        /// </param>
        private void SubscribeLayer(PathNode element)
        {
            // Elements without a host canvas are skipped. The layer is recorded before the
            // handlers are attached, so UnsubscribeLayers can detach them later.
            if (element == null || element.GetHostCanvas() == null || this.layers.Contains(element.GetHostCanvas()))
            {
                return;
            }

            Layer3 layer = element.GetHostCanvas();
            this.layers.Add(layer);
            layer.Removed += new ChangeHandler2(this.OnLayerRemoved);
            layer.Replaced += new ChangeHandler2(this.OnLayerReplaced);
            layer.Changed += new ChangeHandler2(this.OnLayerChanged);
        }

        /// <summary>
        ///   Handles removal of a boundary element
        /// </summary>
        /// <param name="sender">
        ///   The sender.
        /// </param>
        /// <param name="e">
        ///   The <see cref="ShapeEventArgs" /> instance containing the event data.
        /// </param>
        private void OnLayerRemoved(object sender, ShapeEventArgs e)
        {
            // Matches path elements to the event's shape by z-order, not by reference. In each
            // path, the first match is removed. If the shape is itself a boundary element, it
            // leaves elements and the path's new first element is added in its place, so the rest
            // of that path keeps an entry in elements. The break stops the scan right after the
            // Remove, so the loop never continues over a shifted index.
            foreach (List<PathNode> path in this.paths)
            {
                for (int i = 0; i < path.Count; i++)
                {
                    PathNode element = path[i];
                    if (element.GetZOrder() != e.GetShape().GetZOrder())
                    {
                        continue;
                    }

                    path.Remove(element);
                    if (this.elements.Contains(e.GetShape()))
                    {
                        this.elements.Remove(e.GetShape());
                        if (path.Count > 0 && !this.elements.Contains(path[0]))
                        {
                            this.elements.Add(path[0]);
                        }
                    }

                    this.dirty = true;
                    break;
                }
            }

            // Once no boundary element is left and a host canvas exists, dirty is cleared, all
            // layer handlers are removed, and the element detaches itself from the canvas.
            if (this.elements.Count != 0 || this.GetHostCanvas() == null)
            {
                return;
            }

            this.dirty = false;
            this.UnsubscribeLayers();
            this.GetHostCanvas().Detach(this);
        }

        /// <summary>
        ///   Handles replacement of a boundary element
        /// </summary>
        /// <param name="sender">
        ///   The sender.
        /// </param>
        /// <param name="e">
        ///   The <see cref="ShapeEventArgs" /> instance containing the event data.
        /// </param>
        private void OnLayerReplaced(object sender, ShapeEventArgs e)
        {
            // When the element is already dirty, nothing happens, not even the empty-boundary
            // check below.
            if (this.dirty)
            {
                return;
            }

            foreach (List<PathNode> path in this.paths)
            {
                foreach (PathNode element in path)
                {
                    // A z-order match only marks dirty; paths and elements are left unchanged. The
                    // break leaves only the inner loop, so the other paths are still visited.
                    if (element.GetZOrder() != e.GetShape().GetZOrder())
                    {
                        continue;
                    }

                    this.dirty = true;
                    break;
                }
            }

            if (this.elements.Count != 0 || this.GetHostCanvas() == null)
            {
                return;
            }

            this.dirty = false;
            this.UnsubscribeLayers();
            this.GetHostCanvas().Detach(this);
        }

        /// <summary>
        ///   Handles changed boundary elements
        /// </summary>
        /// <param name="sender">
        ///   The sender.
        /// </param>
        /// <param name="e">
        ///   The <see cref="ShapeEventArgs" /> instance containing the event data.
        /// </param>
        private void OnLayerChanged(object sender, ShapeEventArgs e)
        {
            // Works like the removal handler, but applies it to every shape in e.GetShapes() and
            // checks each shape against every path.
            foreach (List<PathNode> path in this.paths)
            {
                foreach (PathNode shape in e.GetShapes())
                {
                    for (int i = 0; i < path.Count; i++)
                    {
                        PathNode element = path[i];
                        if (element.GetZOrder() != shape.GetZOrder())
                        {
                            continue;
                        }

                        path.Remove(element);
                        if (this.elements.Contains(shape))
                        {
                            this.elements.Remove(shape);
                            if (path.Count > 0 && !this.elements.Contains(path[0]))
                            {
                                this.elements.Add(path[0]);
                            }
                        }

                        this.dirty = true;
                        break;
                    }
                }
            }

            // Detaches in the same way as the removal handler when the changes have left no
            // boundary element.
            if (this.elements.Count != 0 || this.GetHostCanvas() == null)
            {
                return;
            }

            this.dirty = false;
            this.UnsubscribeLayers();
            this.GetHostCanvas().Detach(this);
        }

        /// <summary>
        ///   Joins the elements into paths and builds the outlines.
        /// </summary>
        private void RebuildPaths()
        {
            // Before initialization, the existing paths, outlines and subscriptions are left
            // untouched.
            if (!this.Initialized)
            {
                return;
            }

            // Handlers are removed before the split and added again after it, so the subscribed
            // layers always match the current path elements.
            this.UnsubscribeLayers();
            this.paths.Clear();
            if (this.elements.Count > 0)
            {
                // When elements is empty, paths stays as the cleared list, and BuildSegments gets
                // no paths.
                this.paths = PathNode.SplitPaths(this.elements, this.closePaths);
            }

            this.SubscribeLayers();
            // BuildSegments turns each joined path into one polyline in outlines.
            this.outlines = this.BuildSegments(this.paths);
            int index = 0;
            // Drops empty outlines. Decrementing index before the loop's increment keeps the scan
            // on the item that slid into the removed slot.
            while (index < this.outlines.Count)
            {
                if (this.outlines[index].Count == 0)
                {
                    this.outlines.RemoveAt(index--);
                }

                index++;
            }
        }

        /// <summary>
        /// Returns the localized display text for Stretch or Tile, and null for any other value.
        /// </summary>
        private string GetModeName(BitmapMode value)
        {
            switch (value)
            {
                case BitmapMode.Stretch:
                    return DocumentManager.Instance.GetText(StringDecoder.DecodeText(1401822757));
                case BitmapMode.Tile:
                    return DocumentManager.Instance.GetText(StringDecoder.DecryptString3(871140305));
            }

            return null;
        }

        /// <summary>
        /// Compares the text with localized texts. Any text that is not recognized falls back to
        /// Stretch.
        /// </summary>
        private BitmapMode ParseMode(string text)
        {
            if (text == DocumentManager.Instance.GetText(StringDecoder.DecryptString2(920046960)))
            {
                return BitmapMode.Stretch;
            }

            if (text == DocumentManager.Instance.GetText(StringDecoder.DecryptString4(1188681498)))
            {
                return BitmapMode.Tile;
            }

            return BitmapMode.Stretch;
        }

        /// <summary>
        ///   Sets the specified property.
        /// </summary>
        /// <param name="index">
        ///   The property index.
        /// </param>
        /// <param name="value">
        ///   The property value.
        /// </param>
        public override bool Invalidate(int index, object value)
        {
            // Index 0 replaces the image path and rebuilds only when the path changes. Index 1
            // expects an array whose first entry is the chosen mode text, as produced by
            // GetValue(1). It only re-uploads vertices with new texture coordinates, without
            // tessellating again. Other indices change nothing but still trigger a redraw, and
            // every call returns true.
            switch (index)
            {
                case 0:
                {
                    string text = (string)value;
                    if (text != this.imagePath)
                    {
                        this.imagePath = text;
                        this.dirty = true;
                        this.UpdateLayout();
                    }

                    break;
                }
                case 1:
                {
                    this.mode = this.ParseMode(((Array)value).GetValue(0).ToString());
                    this.dirty = true;
                    // The updating flag brackets the upload so that Render skips the textured draw
                    // while the mesh is being replaced.
                    this.updating = true;
                    this.UploadVertices();
                    this.updating = false;
                    break;
                }
            }

            // Requests a device redraw only when a style exists and the element is initialized.
            if (this.Style != null && this.Initialized)
            {
                this.Style.Device2().Redraw();
            }

            return true;
        }

        /// <summary>
        ///   Returns the property with the given index.
        /// </summary>
        /// <param name="index">
        ///   The property index.
        /// </param>
        public override object GetValue(int index)
        {
            switch (index)
            {
                case 0:
                {
                    // When MatchesAffix succeeds for imagePath against the data directory with
                    // these arguments, a decoded string is returned in place of the path.
                    if (ShapeFileImporter.MatchesAffix(this.imagePath, AppPaths.DataDirectory(), 141, 183))
                    {
                        return StringDecoder.DecryptString3(871140242);
                    }

                    return this.imagePath;
                }
                case 1:
                {
                    // Entry 0 is the current mode and is followed by both choices. Invalidate
                    // reads entry 0 back when the user picks a mode.
                    return new string[]
                    {
                        this.GetModeName(this.mode),
                        this.GetModeName(BitmapMode.Stretch),
                        this.GetModeName(BitmapMode.Tile)
                    };
                }
            }

            return null;
        }

        /// <summary>
        ///   Returns the name of the property with the given index.
        /// </summary>
        /// <param name="index">
        ///   The property index.
        /// </param>
        public override string GetLabel(int index)
        {
            // Indices 0 and 1 get their own decoded labels; any other index gets a shared decoded
            // fallback.
            switch (index)
            {
                case 0:
                {
                    return StringDecoder.DecryptString4(1188681501);
                }
                case 1:
                {
                    return StringDecoder.DecodeString2(417595627);
                }
            }

            return StringDecoder.ResolveCachedString(1265196957);
        }

        /// <summary>
        ///   Returns the number of properties.
        /// </summary>
        public override int GetCount()
        {
            // The properties are the image path at index 0 and the mode at index 1.
            return 2;
        }

        /// <summary>
        /// Only the image path property reports true; the mode and all other indices report false.
        /// </summary>
        public bool CanApply(int index)
        {
            switch (index)
            {
                case 0:
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsSupported(int index)
        {
            // Reports false for every index.
            return false;
        }

        /// <summary>
        ///   Chooses an image.
        /// </summary>
        public void GetViewBounds()
        {
            // Shows an open-file dialog configured by BranchGenerator with a decoded filter
            // argument and the two numbers.
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            BranchGenerator.ConfigureFileDialog(dialog, StringDecoder.DecodeString(1390533139), 52, 7);
            // ShowDialog returns bool?, so comparing with true treats both a cancel and a null
            // result as no selection, and everything stays unchanged.
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            this.imagePath = dialog.FileName;
            this.dirty = true;
            this.UpdateLayout();
        }

        /// <summary>
        /// Bounds becomes the union of the XY extents of all outlines, and Z is ignored. With no
        /// outlines or only empty ones, Bounds stays Rect.Empty.
        /// </summary>
        protected override void ComputeBounds2()
        {
            this.Bounds = Rect.Empty;
            if (this.outlines == null)
            {
                return;
            }

            for (int index = 0; index < this.outlines.Count; index++)
            {
                // The first non-empty outline seeds Bounds and is then unioned with itself, which
                // leaves the result unchanged.
                if (this.Bounds.IsEmpty && this.outlines[index].Count > 0)
                {
                    Rect3D box = Point3DExtensions.BoundingBox(this.outlines[index]);
                    this.Bounds = new Rect(box.X, box.Y, box.SizeX, box.SizeY);
                }

                Rect3D extent = Point3DExtensions.BoundingBox(this.outlines[index]);
                this.Bounds = Rect.Union(this.Bounds, new Rect(extent.X, extent.Y, extent.SizeX, extent.SizeY));
            }
        }

        protected override void RefreshGeometry()
        {
            // Boundary ids read from a file are resolved once through the host canvas, which must
            // exist at this point. FindById results that are null are dropped by AddItem. Clearing
            // the ids afterwards keeps later refreshes from adding the elements again.
            if (this.pendingElementIds != null)
            {
                List<PathNode> list = new List<PathNode>();
                for (int index = 0; index < this.pendingElementIds.Length; index++)
                {
                    list.Add(this.GetHostCanvas().FindById(this.pendingElementIds[index], true));
                }

                this.AddItems(list);
                this.pendingElementIds = null;
            }

            // Forces a full rebuild, even if nothing was flagged before.
            this.dirty = true;
            this.UpdateLayout();
            base.RefreshGeometry();
        }

        protected override void UpdateLayout()
        {
            // Skips the rebuild when suspended, while batching, while imagePath still equals the
            // decoded initial value, or when nothing is dirty.
            if (this.suspended || this.IsBatching || this.imagePath == StringDecoder.DecodeText(1401822842) || !this.dirty)
            {
                return;
            }

            this.updating = true;
            // Reuses a loaded image from the device list with the same source. A new image is
            // created, loaded and registered only when none matches.
            if (this.image == null || this.image.Source() != this.imagePath)
            {
                this.image = null;
                foreach (ImageAsset candidate in this.Style.Device2().Images())
                {
                    if (candidate.Source() == this.imagePath)
                    {
                        this.image = candidate;
                        break;
                    }
                }

                if (this.image == null)
                {
                    this.image = this.Style.Device2().CreateImage(this.imagePath);
                    this.image.Load();
                    this.Style.Device2().Images().Add(this.image);
                }
            }

            this.RebuildPaths();
            // Tessellation needs initialization, at least one element and one path, and a host
            // canvas. Without them, the previous buffers are left in place.
            if (this.Initialized && this.elements.Count > 0 && this.paths.Count > 0 && this.GetHostCanvas() != null)
            {
                this.Tessellate();
                this.ComputeBounds2();
            }

            // Dirty is cleared even when tessellation was skipped, so a later UpdateLayout does
            // nothing until something marks the element dirty again.
            this.dirty = false;
            this.updating = false;
        }

        /// <summary>
        /// Replaces the line meshes with one mesh for each outline that has at least two points,
        /// colored with PathNode.EndColor. Nothing happens during batching.
        /// </summary>
        protected void GetPointSet()
        {
            if (this.IsBatching)
            {
                return;
            }

            foreach (BufferSlice mesh in this.outlineMeshes)
            {
                this.Style.ReleaseMesh(mesh);
            }

            this.outlineMeshes.Clear();
            foreach (Polyline3D outline in this.outlines)
            {
                if (outline.Count <= 1)
                {
                    continue;
                }

                this.outlineMeshes.Add(this.Style.CreateMeshFromPoints(outline, PathNode.EndColor));
            }
        }

        /// <summary>
        /// Groups each outer outline with the outlines that ContainsAll reports inside it. Each
        /// group is fed to the shared tesselator as one polygon, with one contour per outline. The
        /// index runs of each group and any new vertices from all groups are collected, then the
        /// mesh and the index buffers are built.
        /// </summary>
        private void Tessellate()
        {
            this.ReleaseBuffers();
            if (this.outlines.Count == 0)
            {
                return;
            }

            List<double> combined = new List<double>();
            // vertexCount is the total number of points over all outlines. These points are the
            // first vertices in the mesh, in outline order.
            this.vertexCount = 0;
            foreach (Polyline3D outline in this.outlines)
            {
                this.vertexCount += outline.Count;
            }

            Tesselator.Instance.ReserveVertices(this.vertexCount);
            List<Polyline3D> remaining = new List<Polyline3D>(this.outlines);
            while (remaining.Count > 0)
            {
                List<Polyline3D> group = new List<Polyline3D>();
                Polyline3D outer = remaining[0];
                // A candidate for which ContainsAll(outer, candidate) holds joins outer's group
                // and leaves remaining. The i-- keeps the scan on the item that moved into its
                // slot.
                for (int i = 1; i < remaining.Count; i++)
                {
                    if (PointListExtensions.ContainsAll(outer, remaining[i]))
                    {
                        group.Add(remaining[i]);
                        remaining.RemoveAt(i);
                        i--;
                    }
                    else if (PointListExtensions.ContainsAll(remaining[i], outer))
                    {
                        group.Add(outer);
                        remaining.Remove(outer);
                        outer = remaining[--i];
                        remaining.Remove(outer);
                        remaining.Insert(0, outer);
                        i = 0;
                    }
                }

                // Outer is placed first, so it becomes the first contour of the polygon, and it
                // leaves remaining so the next group starts from another outline.
                group.Insert(0, outer);
                remaining.Remove(outer);
                // Each group member's position in outlines is needed to work out where its points
                // start in the mesh.
                int[] positions = new int[group.Count];
                for (int j = 0; j < group.Count; j++)
                {
                    positions[j] = this.outlines.IndexOf(group[j]);
                }

                Tesselator.Instance.StartPolygon();
                for (int j = 0; j < group.Count; j++)
                {
                    // The offset sums the point counts of all outlines before this one, so the
                    // vertex ids match the order UploadVertices writes in. For example, with
                    // outlines of 5 and 4 points, the second outline's ids start at 5.
                    int offset = 0;
                    for (int l = 0; l < positions[j]; l++)
                    {
                        offset += this.outlines[l].Count;
                    }

                    Tesselator.Instance.StartContour();
                    // Only Count - 1 points enter the contour. The last point still occupies a
                    // slot in the mesh and in vertexCount, so the ids of later outlines stay
                    // aligned.
                    for (int m = 0; m < group[j].Count - 1; m++)
                    {
                        Point3D point = group[j][m];
                        Tesselator.Instance.AddVertexCoords(new double[] { point.X, point.Y, 0.0 }, offset++);
                    }

                    Tesselator.Instance.FinishContour();
                }

                Tesselator.Instance.FinishPolygon();
                Tesselator.Instance.Tessellate();
                // Vertices the tesselator creates are gathered across all groups and later stored
                // after the outline points.
                if (Tesselator.Instance.CombinedCoords.Length > 0)
                {
                    combined.AddRange(Tesselator.Instance.CombinedCoords);
                }

                int[] indices = Tesselator.Instance.Indices;
                int[] counts = Tesselator.Instance.Indexes;
                // Each group adds one counts array and one indices array at the same list
                // position. BuildIndexBuffers relies on this pairing.
                this.primitiveCounts.Add(counts);
                this.indexLists.Add(indices);
            }

            // Without new vertices, tessellatedCoords stays the empty array set by ReleaseBuffers.
            if (combined.Count > 0)
            {
                this.tessellatedCoords = combined.ToArray();
            }

            // Vertices are uploaded before the index buffers are built, and both depend on the
            // state set above.
            this.UploadVertices();
            this.BuildIndexBuffers();
        }

        private void BuildIndexBuffers()
        {
            // The total vertex count is the outline points plus the created vertices, three
            // coordinates each. Below 32767, indices are written as 16-bit shorts, and otherwise
            // as 32-bit ints. For example, 40000 outline points force 32-bit buffers.
            int total = this.vertexCount + this.tessellatedCoords.Length / 3;
            for (int listIndex = 0; listIndex < this.primitiveCounts.Count; listIndex++)
            {
                int[] counts = this.primitiveCounts[listIndex];
                int[] indices = this.indexLists[listIndex];
                // counts holds pairs: entry e is the number of indices in a run, and entry e + 1
                // is its kind, where 0 means list, 1 strip and 2 fan. Any other code leaves type
                // at 0.
                for (int e = 0; e < counts.Length; e += 2)
                {
                    int type = 0;
                    if (counts[e + 1] == 0)
                    {
                        type = this.Style.Device2().TriangleListType();
                    }

                    if (counts[e + 1] == 1)
                    {
                        type = this.Style.Device2().TriangleStripType();
                    }

                    if (counts[e + 1] == 2)
                    {
                        type = this.Style.Device2().TriangleFanType();
                    }

                    if (total < 32767)
                    {
                        BufferBase buffer = this.bufferFactory.Create(counts[e], type, true);
                        short[] values = new short[counts[e]];
                        int start = 0;
                        // start sums the index counts of the earlier runs in this group, which
                        // locates this run inside the flat array. With counts {6,0,4,1}, the
                        // second run starts at 6 and takes 4 indices.
                        for (int k = 0; k < e; k += 2)
                        {
                            start += counts[k];
                        }

                        for (int l = 0; l < values.Length; l++)
                        {
                            values[l] = (short)indices[start + l];
                        }

                        buffer.Write(values);
                        this.indexBuffers.Add(buffer);
                    }
                    else
                    {
                        BufferBase buffer = this.bufferFactory.Create(counts[e], type, false);
                        int[] values = new int[counts[e]];
                        int start = 0;
                        for (int s = 0; s < e; s += 2)
                        {
                            start += counts[s];
                        }

                        for (int t = 0; t < values.Length; t++)
                        {
                            values[t] = indices[start + t];
                        }

                        buffer.Write(values);
                        this.indexBuffers.Add(buffer);
                    }
                }
            }
        }

        private void UploadVertices()
        {
            // Frees the previous mesh and refreshes Bounds first, because both texture mappings
            // are computed relative to Bounds.
            this.Style.ReleaseMesh(this.Key);
            this.ComputeBounds2();
            int total = this.vertexCount;
            if (this.tessellatedCoords != null)
            {
                total += this.tessellatedCoords.Length;
            }

            // When the total is zero or negative, no mesh is allocated, and Key keeps the handle
            // that was just released.
            if (total <= 0)
            {
                return;
            }

            this.Key = this.Style.AllocateDynamicMesh(total, this.Style.Device2().VertexFormat(), true);
            // Outline vertices go in first, in outline order, followed by the created vertices.
            // This matches the ids assigned in Tessellate.
            foreach (Polyline3D outline in this.outlines)
            {
                this.Style.UploadData(this.Key, this.BuildOutlineVertices(outline));
            }

            if (this.tessellatedCoords != null && this.tessellatedCoords.Length > 0)
            {
                this.Style.UploadData(this.Key, this.BuildCoordVertices(this.tessellatedCoords));
            }
        }

        /// <summary>
        /// In stretch mode, u runs from 0 at Bounds.Left to 1 at the right edge, and v is (Top - y)
        /// / height. For example, with Left 10 and Width 20, x = 20 gives u = 0.5, and with Top 0
        /// and Height 10, y = 5 gives v = -0.5.
        /// </summary>
        private TexturedVertex[] BuildOutlineVertices(Polyline3D outline)
        {
            TexturedVertex[] vertices = new TexturedVertex[outline.Count];
            double width = this.Bounds.Width;
            double height = this.Bounds.Height;
            if (this.mode == BitmapMode.Stretch)
            {
                for (int i = 0; i < vertices.Length; i++)
                {
                    Point3D point = outline[i];
                    vertices[i] = new TexturedVertex(
                        new SlimDX.Vector3((float)point.X, (float)point.Y, 0f),
                        new SlimDX.Vector2((float)((point.X - this.Bounds.Left) / width), (float)((this.Bounds.Top - point.Y) / height)));
                }
            }
            else
            {
                // Tile mode needs a loaded image whose picture source is a BitmapSource. When
                // CurveGeometry.UnitScale is 1, the per-inch DPI is divided by 25.4 to give dots
                // per millimetre.
                double dpiX = (this.image.Picture().Source as BitmapSource).DpiX;
                double dpiY = (this.image.Picture().Source as BitmapSource).DpiY;
                if (CurveGeometry.UnitScale == 1d)
                {
                    dpiX /= 25.4;
                    dpiY /= 25.4;
                }

                for (int j = 0; j < vertices.Length; j++)
                {
                    Point3D point = outline[j];
                    double x = point.X;
                    double y = point.Y;
                    // u = (x - Left) / image width * dpiX gives the number of repeats. For
                    // example, an image width of 100, dpiX of 10 and x - Left of 50 give u = 5, so
                    // the texture wraps five times.
                    vertices[j] = new TexturedVertex(
                        new SlimDX.Vector3((float)x, (float)y, 0f),
                        new SlimDX.Vector2((float)((x - this.Bounds.Left) / this.image.Width() * dpiX), (float)((this.Bounds.Top - y) / this.image.Height() * dpiY)));
                }
            }

            return vertices;
        }

        /// <summary>
        /// Applies the same two mappings to the created vertices, read as x, y, z triples. Stretch
        /// mode keeps the given z, while tile mode writes z as 0.
        /// </summary>
        private TexturedVertex[] BuildCoordVertices(double[] coords)
        {
            TexturedVertex[] vertices = new TexturedVertex[coords.Length / 3];
            double width = this.Bounds.Width;
            double height = this.Bounds.Height;
            if (this.mode == BitmapMode.Stretch)
            {
                for (int i = 0; i < vertices.Length; i++)
                {
                    vertices[i] = new TexturedVertex(
                        new SlimDX.Vector3((float)coords[i * 3], (float)coords[i * 3 + 1], (float)coords[i * 3 + 2]),
                        new SlimDX.Vector2((float)((coords[i * 3] - this.Bounds.Left) / width), (float)((this.Bounds.Top - coords[i * 3 + 1]) / height)));
                }
            }
            else
            {
                double dpiX = (this.image.Picture().Source as BitmapSource).DpiX;
                double dpiY = (this.image.Picture().Source as BitmapSource).DpiY;
                if (CurveGeometry.UnitScale == 1d)
                {
                    dpiX /= 25.4;
                    dpiY /= 25.4;
                }

                for (int j = 0; j < vertices.Length; j++)
                {
                    double x = coords[j * 3];
                    double y = coords[j * 3 + 1];
                    vertices[j] = new TexturedVertex(
                        new SlimDX.Vector3((float)coords[j * 3], (float)coords[j * 3 + 1], 0f),
                        new SlimDX.Vector2((float)((x - this.Bounds.Left) / this.image.Width() * dpiX), (float)((this.Bounds.Top - y) / this.image.Height() * dpiY)));
                }
            }

            return vertices;
        }

        public override void Render()
        {
            Rect view = PathNode.DefaultBounds;
            // Draws only when an image exists, no rebuild is running, the element is initialized,
            // and Bounds touches PathNode.DefaultBounds. Each index buffer is applied to the mesh
            // under Key between image.Draw(0) and image.Erase(0).
            if (this.image != null && !this.updating && this.Initialized && (view.Contains(this.Bounds) || view.IntersectsWith(this.Bounds)))
            {
                this.image.Draw(0);
                foreach (BufferBase buffer in this.indexBuffers)
                {
                    this.Style.ApplyDescriptor(this.Key, buffer);
                }

                this.image.Erase(0);
                return;
            }

            // Before initialization, only the outline meshes are issued, as line strips.
            if (!this.Initialized)
            {
                foreach (BufferSlice mesh in this.outlineMeshes)
                {
                    this.Style.SetIndexData(mesh, this.Style.Device2().LineStripType());
                }
            }
        }

        protected override void PrepareUpdate()
        {
            // Sets rotated before the base preparation runs.
            this.rotated = true;
            base.PrepareUpdate();
        }

        /// <summary>
        ///   Draws the element.
        /// </summary>
        /// <param name="gfx">
        ///   Graphics object
        /// </param>
        /// <param name="unit">
        ///   Page unit
        /// </param>
        /// <param name="pixelsPerUnit">
        ///   The pixel per unit.
        /// </param>
        /// <param name="viewRect">
        ///   The visible area.
        /// </param>
        public override void Draw(XGraphics gfx, TORVITRO.GraphicsUnit unit, double pixelsPerUnit, Rect viewRect)
        {
            // Canvas is stored before the visibility test. Nothing is drawn when viewRect neither
            // contains nor intersects Bounds.
            this.Canvas = gfx;
            if (!viewRect.Contains(this.Bounds) && !viewRect.IntersectsWith(this.Bounds))
            {
                return;
            }

            Bitmap bitmap = null;
            // The origin is the PDF point of the lower-left corner of Bounds. Width and height are
            // Bounds converted to points, which also gives the pixel size of the stretch bitmap.
            XPoint origin = this.ToPdfPointFromXY(this.Bounds.Left, this.Bounds.Bottom, unit, pixelsPerUnit);
            double width = this.ConvertToPoints(this.Bounds.Width, unit);
            double height = this.ConvertToPoints(this.Bounds.Height, unit);
            if (this.mode == BitmapMode.Stretch)
            {
                // The source image is loaded from file, a target of the truncated point size is
                // filled with transparent pixels, and the source is rescaled to that same size.
                Bitmap source = new Bitmap(this.image.Source(), false);
                bitmap = new Bitmap((int)width, (int)height);
                for (int x = 0; x < bitmap.Width; x++)
                {
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        bitmap.SetPixel(x, y, Color.Transparent);
                    }
                }

                source = new Bitmap(source, (int)width, (int)height);
                // Each segment's start, end and centre are converted to PDF points and shifted by
                // the origin, which puts them in target pixel coordinates. Arc radii are then
                // recomputed from the moved centre and start.
                List<Polygon2> polygons = this.ConvertGroups(this.paths, false);
                foreach (Polygon2 polygon in polygons)
                {
                    foreach (ArcSegment segment in polygon)
                    {
                        Point3D start = segment.GetStartPoint();
                        XPoint point = this.ToPdfPointFromXY(start.X, start.Y, unit, pixelsPerUnit);
                        segment.InitStartPoint(new Point3D(point.X - origin.X, point.Y - origin.Y, 0d));
                        Point3D end = segment.GetEndPoint();
                        point = this.ToPdfPointFromXY(end.X, end.Y, unit, pixelsPerUnit);
                        segment.InitEndPoint(new Point3D(point.X - origin.X, point.Y - origin.Y, 0d));
                        Point3D center = segment.GetCenterPoint();
                        point = this.ToPdfPointFromXY(center.X, center.Y, unit, pixelsPerUnit);
                        segment.InitCenterPoint(new Point3D(point.X - origin.X, point.Y - origin.Y, 0d));
                        if (segment.IsArc || segment.IsLargeArc)
                        {
                            segment.Radius = Point3DExtensions.Distance3D(segment.GetCenterPoint(), segment.GetStartPoint());
                        }
                    }
                }

                // WrapGroups nests the polygons into regions whose children act as holes for the
                // pixel copy.
                this.regions = OutlineClipper.WrapGroups(polygons);
                this.CopyVisiblePixels(bitmap, source, bitmap.Width, bitmap.Height);
            }
            else
            {
                Bitmap tile = new Bitmap(this.image.Source(), false);
                double scaleX = (this.image.Picture().Source as BitmapSource).DpiX;
                double scaleY = (this.image.Picture().Source as BitmapSource).DpiY;
                if (CurveGeometry.UnitScale == 1d)
                {
                    scaleX /= 25.4;
                    scaleY /= 25.4;
                }

                // The scale is the number of tile repeats across Bounds. For example, with a
                // Bounds width of 200, an image width of 100 and a DPI factor of 2, scaleX is 4,
                // and a 50-pixel-wide tile gives a 200-pixel target.
                scaleX = this.Bounds.Width / this.image.Width() * scaleX;
                scaleY = this.Bounds.Height / this.image.Height() * scaleY;
                bitmap = new Bitmap((int)(tile.Width * scaleX), (int)(tile.Height * scaleY));
                List<Polygon2> polygons = this.ConvertGroups(this.paths, false);
                foreach (Polygon2 polygon in polygons)
                {
                    foreach (ArcSegment segment in polygon)
                    {
                        Point3D start = segment.GetStartPoint();
                        // Segment points are mapped linearly from Bounds to bitmap pixels. Centres
                        // are mapped and radii recomputed only for arcs.
                        segment.InitStartPoint(new Point3D((start.X - this.Bounds.Left) * bitmap.Width / this.Bounds.Width, (start.Y - this.Bounds.Top) * bitmap.Height / this.Bounds.Height, 0d));
                        Point3D end = segment.GetEndPoint();
                        segment.InitEndPoint(new Point3D((end.X - this.Bounds.Left) * bitmap.Width / this.Bounds.Width, (end.Y - this.Bounds.Top) * bitmap.Height / this.Bounds.Height, 0d));
                        if (segment.IsArc || segment.IsLargeArc)
                        {
                            Point3D center = segment.GetCenterPoint();
                            segment.InitCenterPoint(new Point3D((center.X - this.Bounds.Left) * bitmap.Width / this.Bounds.Width, (center.Y - this.Bounds.Top) * bitmap.Height / this.Bounds.Height, 0d));
                            segment.Radius = Point3DExtensions.Distance3D(segment.GetCenterPoint(), segment.GetStartPoint());
                        }
                    }
                }

                this.regions = OutlineClipper.WrapGroups(polygons);
                this.CopyTiledPixels(bitmap, tile);
            }

            // The finished bitmap is wrapped for PdfSharp and drawn at the origin, stretched to
            // the point width and height.
            XImage picture = XImageGdi.FromGdiPlusImage(bitmap);
            gfx.DrawImage(picture, origin.X, origin.Y, width, height);
        }

        /// <summary>
        ///   Copies the pixels that lie inside the regions.
        /// </summary>
        private void CopyVisiblePixels(Bitmap target, Bitmap source, double width, double height)
        {
            // ControlHelpers.Initialize is called once every 100 rows.
            int countdown = 100;
            double scaleX = target.Width / source.Width;
            double scaleY = target.Height / source.Height;
            for (int row = 0; row < height; row++)
            {
                if (countdown-- == 0)
                {
                    countdown = 100;
                    ControlHelpers.Initialize();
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

                    bool visible = false;
                    bool inHole = false;
                    // A pixel is visible when some region contains it and none of that region's
                    // children does. A pixel inside a hole of one region can still show through
                    // another region.
                    foreach (OutlineNode region in this.regions)
                    {
                        inHole = false;
                        foreach (OutlineNode hole in region.Children)
                        {
                            if (hole.ContainsPoint(new Point3D(x, y, 0d)))
                            {
                                inHole = true;
                                break;
                            }
                        }

                        if (inHole)
                        {
                            continue;
                        }

                        if (region.ContainsPoint(new Point3D(x, y, 0d)))
                        {
                            visible = true;
                            break;
                        }
                    }

                    if (visible)
                    {
                        // Target and source have the same size here, so the same x and y are
                        // copied across.
                        target.SetPixel(x, y, source.GetPixel(x, y));
                    }
                }
            }
        }

        /// <summary>
        ///   Fills the regions with the repeated tile.
        /// </summary>
        private void CopyTiledPixels(Bitmap target, Bitmap tile)
        {
            // Uses the same 100-row countdown and the same region and hole test as
            // CopyVisiblePixels, but over every target pixel.
            int countdown = 100;
            for (int y = 0; y < target.Height; y++)
            {
                if (countdown-- == 0)
                {
                    countdown = 100;
                    ControlHelpers.Initialize();
                }

                for (int x = 0; x < target.Width; x++)
                {
                    bool visible = false;
                    bool inHole = false;
                    foreach (OutlineNode region in this.regions)
                    {
                        inHole = false;
                        foreach (OutlineNode hole in region.Children)
                        {
                            if (hole.ContainsPoint(new Point3D(x, y, 0d)))
                            {
                                inHole = true;
                                break;
                            }
                        }

                        if (inHole)
                        {
                            continue;
                        }

                        if (region.ContainsPoint(new Point3D(x, y, 0d)))
                        {
                            visible = true;
                            break;
                        }
                    }

                    if (!visible)
                    {
                        continue;
                    }

                    // Repeated subtraction wraps the coordinate into the tile, which equals x %
                    // tile.Width for non-negative x. For example, a tile width of 50 and x = 120
                    // give 20.
                    int tileX = x;
                    while (tileX >= tile.Width)
                    {
                        tileX -= tile.Width;
                    }

                    int tileY = y;
                    while (tileY >= tile.Height)
                    {
                        tileY -= tile.Height;
                    }

                    // Tile rows are read from the bottom, Height - tileY - 1, so each tile is
                    // copied upside down.
                    target.SetPixel(x, y, tile.GetPixel(tileX, tile.Height - tileY - 1));
                }
            }

            // Rotating 180 degrees and then flipping on X amounts to a vertical flip of the whole
            // target.
            target.RotateFlip(RotateFlipType.Rotate180FlipX);
        }

        /// <summary>
        ///   Reads the specified property.
        /// </summary>
        /// <param name="reader">
        ///   The file.
        /// </param>
        /// <param name="key">
        ///   The property name.
        /// </param>
        /// <param name="document">
        ///   The document being read.
        /// </param>
        protected override void ReadCustomProperty(BinaryReader reader, string key, Document2 document)
        {
            // Runs once per stored key, and documentDirectory is reset from the document's file
            // name on every call.
            this.documentDirectory = StringExtensions2.TakeLeadingPart(document.FileName());
            if (key != null)
            {
                if (key == StringDecoder.DecodeString(1390533141))
                {
                    this.closePaths = reader.ReadBoolean();
                }
                else if (key == StringDecoder.DecryptString2(920046963))
                {
                    this.imagePath = reader.ReadString();
                }
                else if (key == StringDecoder.DecryptString3(871140307))
                {
                    // This boolean is read only to advance the stream, and its value is discarded.
                    reader.ReadBoolean();
                }
                else if (key == StringDecoder.DecryptString(428062920))
                {
                    this.mode = (BitmapMode)reader.ReadInt32();
                }
                else if (key == StringDecoder.DecodeText(1401822800))
                {
                    this.optionFlag = reader.ReadBoolean();
                }
                else if (key == StringDecoder.DecodeString(1390533138))
                {
                    // A count followed by that many ids. RefreshGeometry resolves them into
                    // boundary elements later.
                    this.pendingElementIds = new int[reader.ReadInt32()];
                    for (int i = 0; i < this.pendingElementIds.Length; i++)
                    {
                        this.pendingElementIds[i] = reader.ReadInt32();
                    }
                }
                else if (key == StringDecoder.DecryptString2(920046962))
                {
                    // The image bytes are length-prefixed. The path key must already have been
                    // read, because the stored imagePath is split on '|' and its second part is
                    // used. Without exactly two parts, the bytes are only kept.
                    this.imageData = reader.ReadBytes(reader.ReadInt32());
                    string[] parts = this.imagePath.Split(new char[] { '|' });
                    if (parts.Length == 2)
                    {
                        // A loaded image whose source equals the second part, or the data
                        // directory plus a decoded separator plus that part, is reused. The loop
                        // keeps the last match.
                        foreach (ImageAsset candidate in this.Style.Device2().Images())
                        {
                            if (candidate.Source() == parts[1] || candidate.Source() == AppPaths.DataDirectory() + StringDecoder.DecodeString4(978986904) + parts[1])
                            {
                                this.image = candidate;
                                this.imagePath = candidate.Source();
                            }
                        }

                        // With no match, the bytes are written into the data directory under the
                        // original file name, then loaded and registered as a new image.
                        if (this.image == null)
                        {
                            string path = AppPaths.DataDirectory() + StringDecoder.DecodeText(1401822823) + Path.GetFileName(parts[1]);
                            FileUtilities.TryWriteBytes(path, this.imageData);
                            this.image = this.Style.Device2().CreateImage(path);
                            this.image.Load();
                            this.Style.Device2().Images().Add(this.image);
                            this.imagePath = path;
                        }
                    }
                }
            }

            // For file versions before 2005, closePaths is forced on after every key, overriding
            // any value read.
            if (Document2.FileVersion < 2005U)
            {
                this.closePaths = true;
            }
        }

        /// <summary>
        ///   Writes the element's properties.
        /// </summary>
        /// <param name="writer">
        ///   The file.
        /// </param>
        protected override void WriteExtra(BinaryWriter writer)
        {
            // The stored path starts with a decoded prefix. An image in the data directory keeps
            // only the part after the leading one, while any other path is flattened. For example,
            // C:\img a.png becomes C__img_a.png.
            string text = StringDecoder.ResolveCachedString(1265197010);
            if (StringExtensions2.TakeLeadingPart(this.imagePath) == AppPaths.DataDirectory())
            {
                text = text + StringExtensions2.SkipLeadingPart(this.imagePath);
            }
            else
            {
                text = text + this.imagePath.Replace(':', '_').Replace('\\', '_').Replace(' ', '_');
            }

            // Written in this order: closePaths, path, mode, flag, element count, then each
            // element's z-order. RefreshGeometry later passes these values to FindById.
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.ResolveCachedString(1265197011), this.closePaths);
            BinaryExtensions.WriteNamedString(writer, StringDecoder.DecryptString(428062921), text);
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeText(1401822762), (int)this.mode);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString3(1596659280), this.optionFlag);
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString2(920046973), this.elements.Count);
            foreach (PathNode element in this.elements)
            {
                writer.Write(element.GetZOrder());
            }

            // Requires a loaded image. When MatchesAffix fails for its source, the bytes are read
            // again from that file; otherwise the imageData already held is written.
            if (!ShapeFileImporter.MatchesAffix(this.image.Source(), StringDecoder.DecodeString2(417595626), 45, 23))
            {
                this.imageData = FileUtilities.ReadBytes(this.image.Source());
            }

            // The key name comes first, then the byte length and the bytes, matching the ReadInt32
            // and ReadBytes pair in ReadCustomProperty.
            writer.Write(StringDecoder.DecodeText(1401822803));
            writer.Write(this.imageData.Length);
            writer.Write(this.imageData);
        }

        /// <summary>
        ///   Suspends updates of the element
        /// </summary>
        public void Suspend()
        {
            // Clearing dirty here means that only changes flagged while suspended cause a rebuild
            // on Resume.
            this.suspended = true;
            this.dirty = false;
        }

        /// <summary>
        ///   Resumes updates and updates the element if needed
        /// </summary>
        public void Resume()
        {
            // Rebuilds once when something was flagged during suspension, then leaves the element
            // clean.
            this.suspended = false;
            if (this.dirty)
            {
                this.UpdateLayout();
            }

            this.dirty = false;
        }

        /// <summary>
        ///   Returns the joined paths
        /// </summary>
        public List<List<PathNode>> GetParent()
        {
            // Returns the field itself, not a copy, and RebuildPaths may replace it with a new
            // list.
            return this.paths;
        }

        /// <summary>
        /// Through this interface, Commit suspends updates and Revert resumes them.
        /// </summary>
        void IChartContainer.Commit() { this.Suspend(); }
        void IChartContainer.Revert() { this.Resume(); }
        /// <summary>
        /// IsActive and IsBusy delegate to CanApply and IsSupported, so only index 0 reports active
        /// and no index reports busy.
        /// </summary>
        bool IOptionDescriber.IsActive(int index) { return this.CanApply(index); }
        bool IOptionDescriber.IsBusy(int index) { return this.IsSupported(index); }
    }
}
