/*
 * Fills a set of outline shapes with an image, either stretched over their bounds or tiled at the
 * image's resolution. Shapes arrive through AddShape/AddShapes, or as ids read in ReadExtra and
 * resolved in RefreshGeometry. RefreshIfNeeded then finds or loads the image, BuildGroups splits
 * the members into paths and outlines, and Tessellate turns the outlines into triangles, textured
 * vertices and index buffers. The isDirty flag is set by mutators and by the element-group change
 * handlers, and isBatching holds refreshes back until Finish. Draw rasterises the same fill into a
 * bitmap for PDF output, and OnSave/ReadExtra store the settings, member z-indices and raw image
 * bytes.
 */
namespace Geometry
{
    using PdfSharp.Drawing;
    using SlimDX;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Security;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Media3D;

    public partial class ShapeGroup2 : Shape2, ContainerNode, IValueProvider
    {
        /// <summary>
        /// Member shapes as accepted by AddShape: no null, none of the filtered kinds, and no entry
        /// twice.
        /// </summary>
        private List<Shape2> shapes;
        /// <summary>
        /// Connected paths produced by Shape2.SplitPaths from the members. The change handlers
        /// search these lists, not the member list, so a shape reached only through a path still
        /// triggers updates.
        /// </summary>
        private List<List<Shape2>> shapeGroups;
        private bool isCurved;
        /// <summary>
        /// Ids read from a saved document. RefreshGeometry resolves them to shapes once and then
        /// sets this back to null.
        /// </summary>
        private int[] pendingShapeIds;
        /// <summary>
        /// Point lists built from the path groups with every empty list removed. Their order fixes
        /// the vertex offsets used in Tessellate and the upload order in UploadVertices, so both
        /// must see the same list.
        /// </summary>
        private List<PointList> outlines;
        /// <summary>
        /// Element groups whose three change handlers are attached. The Contains check in HookShape
        /// relies on this list to attach each group only once.
        /// </summary>
        private List<ElementGroup> hookedGroups;
        /// <summary>
        /// While true, RefreshIfNeeded does nothing; RequestRebuild sets it and Finish clears it.
        /// </summary>
        private bool isBatching;
        /// <summary>
        /// Marks that outlines, tessellation or image may be stale. RefreshIfNeeded only does work
        /// while it is set and clears it when done.
        /// </summary>
        private bool isDirty;
        private bool fillEnabled;
        private List<SceneNode> fillRegions;
        /// <summary>
        /// One index buffer per tessellator output range, taken from bufferPool and handed back in
        /// ClearBuffers.
        /// </summary>
        private List<BufferBase> indexBuffers;
        private BufferPool bufferPool;
        /// <summary>
        /// Parallel to contourInfos, with one entry per tessellated polygon: the raw index array
        /// returned by the tessellator.
        /// </summary>
        private List<int[]> triangleIndices;
        /// <summary>
        /// Flat pairs of (index count, primitive code) per polygon. CreateIndexBuffers cuts the
        /// matching triangleIndices entry into ranges using these pairs.
        /// </summary>
        private List<int[]> contourInfos;
        /// <summary>
        /// Sum of the point counts of all outlines. Vertices added by the tessellator are counted
        /// separately in extraCoordinates.
        /// </summary>
        private int vertexCount;
        /// <summary>
        /// Flat x,y,z triplets for vertices the tessellator adds at intersections. They are
        /// uploaded after all outline points.
        /// </summary>
        private double[] extraCoordinates;
        /// <summary>
        /// Line-strip segments, one per outline with at least two points, rebuilt by Layout.
        /// </summary>
        private List<BufferSlot> outlineSegments;
        private string imagePath;
        private ImageSourceKind imageKind;
        /// <summary>
        /// Copied and saved with the group; nothing else here reads it.
        /// </summary>
        private bool optionFlag;
        private ImageResource image;
        private bool hasChanged;
        /// <summary>
        /// True while vertices are being rebuilt, so UpdateLayout skips the textured draw in the
        /// meantime.
        /// </summary>
        private bool isUpdating;
        private string documentFolder;
        /// <summary>
        /// Raw image file bytes: read from the document in ReadExtra, or re-read from disk in
        /// OnSave.
        /// </summary>
        private byte[] imageData;

        /// <summary>
        /// Only stored here. The new value reaches SplitPaths on the next BuildGroups call.
        /// </summary>
        public void IsCurved(bool value)
        {
            this.isCurved = value;
        }

        /// <summary>
        /// Returns true exactly when the group has no member shapes.
        /// </summary>
        public bool NeedsRedraw()
        {
            return (this.shapes.Count == 0);
        }

        /// <summary>
        /// Returns the live member list itself. Adding through it skips the kind filter, the
        /// duplicate check and the dirty flag in AddShape.
        /// </summary>
        public List<Shape2> Name()
        {
            return this.shapes;
        }

        /// <summary>
        /// Every collection starts empty and isDirty starts true, so the first RefreshIfNeeded does
        /// a full build once an image path is set.
        /// </summary>
        public ShapeGroup2(string name, GeometryManager context, bool register = true) : base(name, context, register)
        {
            // Each group takes the next shape index from the device and is tagged with the Image
            // layout kind.
            Index = context.Device().NextShapeIndex();
            LayoutState = ShapeKind.Image;
            HoveredFlag = false;
            // When Label equals the stored constant, it is replaced by a localized prefix, a
            // separator and a running number from LayoutBase.NextNumber.
            if (Label == StringDecoder.DecodeString2(673209530))
            {
                Label = string.Concat(Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167241)), StringDecoder.DecodeString3(1419167315), LayoutBase.NextNumber().ToString());
            }
            this.shapes = new List<Shape2>();
            this.shapeGroups = new List<List<Shape2>>();
            this.outlines = new List<PointList>();
            this.hookedGroups = new List<ElementGroup>();
            this.fillEnabled = true;
            this.outlineSegments = new List<BufferSlot>();
            this.indexBuffers = new List<BufferBase>();
            this.triangleIndices = new List<int[]>();
            this.contourInfos = new List<int[]>();
            // The pool belongs to this group: ClearBuffers empties it with DisposeAll and Dispose
            // releases through it.
            this.bufferPool = context.Device().CreateBufferPool();
            this.imagePath = StringDecoder.DecryptString(65597238);
            this.image = null;
            this.isDirty = true;
            this.imageKind = ImageSourceKind.Stretch;
            this.documentFolder = StringDecoder.ResolveString2(2082973737);
            this.optionFlag = false;
        }

        /// <summary>
        /// Builds a copy that shares the same member shape objects and settings. Members go through
        /// AddShape, so the same filter applies. Groups are not split here; the copy's isDirty
        /// stays true until its own refresh.
        /// </summary>
        protected override object CreateInstance(bool register = true)
        {
            ShapeGroup2 copy = new ShapeGroup2(StringDecoder.ResolveString3(1195819591), Context, register);
            copy.fillEnabled = this.fillEnabled;
            copy.isCurved = this.isCurved;
            copy.imagePath = this.imagePath;
            copy.imageKind = this.imageKind;
            copy.optionFlag = this.optionFlag;
            foreach (Shape2 shape in this.shapes)
            {
                copy.AddShape(shape);
            }
            // Copies the hooked group list as is, without attaching the copy's own handlers.
            copy.hookedGroups.AddRange(this.hookedGroups);
            return copy;
        }

        /// <summary>
        /// Sources of any other type are ignored. The other group's members are added to the
        /// current ones without clearing them first, and AddShape skips duplicates.
        /// </summary>
        protected override void OnCopied(Shape2 source)
        {
            if (!(source is ShapeGroup2))
            {
                return;
            }
            ShapeGroup2 other = (ShapeGroup2) source;
            this.fillEnabled = other.fillEnabled;
            this.isCurved = other.isCurved;
            this.imagePath = other.imagePath;
            this.imageKind = other.imageKind;
            this.optionFlag = other.optionFlag;
            foreach (Shape2 shape in other.shapes)
            {
                this.AddShape(shape);
            }
        }

        /// <summary>
        /// Releases tessellation buffers and the vertex segment first, then every outline line
        /// segment, and only then base disposal.
        /// </summary>
        public override void Dispose()
        {
            this.ClearBuffers();
            if (this.outlineSegments != null)
            {
                foreach (BufferSlot segment in this.outlineSegments)
                {
                    Context.ReleaseSegment(segment);
                }
                this.outlineSegments.Clear();
            }
            base.Dispose();
        }

        /// <summary>
        /// Resets every tessellation output. Tessellate calls this first, so a rebuild replaces
        /// buffers instead of adding to them.
        /// </summary>
        private void ClearBuffers()
        {
            // An empty array rather than null, so CreateIndexBuffers can read Length after a run
            // that produced no extra vertices.
            this.extraCoordinates = new double[0];
            this.contourInfos.Clear();
            this.triangleIndices.Clear();
            Context.ReleaseSegment(Brush);
            foreach (BufferBase buffer in this.indexBuffers)
            {
                this.bufferPool.Release(buffer);
            }
            this.indexBuffers.Clear();
            // Each buffer goes back to the pool before the pool disposes all it holds.
            this.bufferPool.DisposeAll();
        }

        /// <summary>
        /// Returns a new, empty, registered group; no settings or members are carried over.
        /// </summary>
        protected override Shape2 CreateSnapshot()
        {
            return new ShapeGroup2(StringDecoder.DecodeString3(1419167300), Context, true);
        }

        /// <summary>
        /// Adds each shape, then splits into paths once for the whole batch. Outline line segments
        /// are rebuilt only when at least one path results.
        /// </summary>
        public void AddShapes(List<Shape2> items)
        {
            foreach (Shape2 shape in items)
            {
                this.AddShape(shape);
            }
            this.BuildGroups();
            if (this.shapeGroups.Count > 0)
            {
                this.Layout();
            }
        }

        /// <summary>
        /// Only admits the shape; nothing is split or tessellated here. A later BuildGroups,
        /// through AddShapes or RefreshIfNeeded, picks it up.
        /// </summary>
        public void AddShape(Shape2 shape)
        {
            if (shape == null)
            {
                return;
            }
            // Shapes of the seven listed kinds are ignored without notice.
            if (shape.Layout() == ShapeKind.None
                || shape.Layout() == ShapeKind.Text
                || shape.Layout() == ShapeKind.Dimension
                || shape.Layout() == ShapeKind.Hatch
                || shape.Layout() == ShapeKind.Drill
                || shape.Layout() == ShapeKind.Marker
                || shape.Layout() == ShapeKind.Group)
            {
                return;
            }
            if (this.shapes.Contains(shape))
            {
                return;
            }
            this.shapes.Add(shape);
            this.isDirty = true;
        }

        /// <summary>
        /// Walks every shape in every path group, so shapes that reach the group only through a
        /// path are watched too.
        /// </summary>
        private void HookAllShapes()
        {
            foreach (List<Shape2> group in this.shapeGroups)
            {
                foreach (Shape2 shape in group)
                {
                    this.HookShape(shape);
                }
            }
        }

        /// <summary>
        /// Detaches the same three handler pairings that HookShape attached (modified, moved,
        /// resized), then forgets all groups.
        /// </summary>
        private void UnhookAll()
        {
            foreach (ElementGroup group in this.hookedGroups)
            {
                group.RemoveModifiedHandler(new ChangeHandler(this.OnElementRemoved));
                group.RemoveMovedHandler(new ChangeHandler(this.OnElementChanged));
                group.RemoveResizedHandler(new ChangeHandler(this.OnElementsRemoved));
            }
            this.hookedGroups.Clear();
        }

        /// <summary>
        /// Subscribes to the shape's element group once. Shapes without a renderer are skipped, and
        /// a group already in hookedGroups is not subscribed a second time.
        /// </summary>
        private void HookShape(Shape2 shape)
        {
            if (shape == null)
            {
                return;
            }
            if (shape.Renderer() == null)
            {
                return;
            }
            if (this.hookedGroups.Contains(shape.Renderer()))
            {
                return;
            }
            ElementGroup group = shape.Renderer();
            this.hookedGroups.Add(group);
            group.AddModifiedHandler(new ChangeHandler(this.OnElementRemoved));
            group.AddMovedHandler(new ChangeHandler(this.OnElementChanged));
            group.AddResizedHandler(new ChangeHandler(this.OnElementsRemoved));
        }

        /// <summary>
        /// Handler for the modified event. Shapes are matched by ZIndex, not by reference, and only
        /// the first match in each path list is removed. If the target was a member, the first
        /// shape left in that list takes its place. Example: paths [[A,B,C]], members [A]; when A
        /// is removed, the path becomes [B,C] and the members become [B].
        /// </summary>
        private void OnElementRemoved(object sender, EntityEventArgs args)
        {
            foreach (List<Shape2> list in this.shapeGroups)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    Shape2 shape = list[i];
                    if (shape.ZIndex() != args.Target().ZIndex())
                    {
                        continue;
                    }
                    list.Remove(shape);
                    if (this.shapes.Contains(args.Target()))
                    {
                        this.shapes.Remove(args.Target());
                        if (list.Count > 0 && !this.shapes.Contains(list[0]))
                        {
                            this.shapes.Add(list[0]);
                        }
                    }
                    this.isDirty = true;
                    break;
                }
            }
            // Once no members remain, the group clears its flag, drops every subscription and
            // removes itself from its renderer.
            if (this.shapes.Count == 0 && this.Renderer() != null)
            {
                this.isDirty = false;
                this.UnhookAll();
                this.Renderer().RemoveElement(this);
            }
        }

        /// <summary>
        /// Handler for the moved event. If a rebuild is already pending it stops early; otherwise
        /// it marks the group dirty when any path holds a shape with the target's ZIndex.
        /// </summary>
        private void OnElementChanged(object sender, EntityEventArgs args)
        {
            if (this.isDirty)
            {
                return;
            }
            foreach (List<Shape2> list in this.shapeGroups)
            {
                foreach (Shape2 shape in list)
                {
                    if (shape.ZIndex() != args.Target().ZIndex())
                    {
                        continue;
                    }
                    this.isDirty = true;
                    break;
                }
            }
            if (this.shapes.Count == 0 && this.Renderer() != null)
            {
                this.isDirty = false;
                this.UnhookAll();
                this.Renderer().RemoveElement(this);
            }
        }

        /// <summary>
        /// Handler for the resized event, which carries several entities. For each path list and
        /// each removed entity, the first shape with the same ZIndex is removed, using the same
        /// substitution of members as OnElementRemoved.
        /// </summary>
        private void OnElementsRemoved(object sender, EntityEventArgs args)
        {
            foreach (List<Shape2> list in this.shapeGroups)
            {
                foreach (Shape2 removed in args.Entities())
                {
                    int index = 0;
                    while (index < list.Count)
                    {
                        Shape2 shape = list[index];
                        if (shape.ZIndex() != removed.ZIndex())
                        {
                            index++;
                        }
                        else
                        {
                            list.Remove(shape);
                            if (this.shapes.Contains(removed))
                            {
                                this.shapes.Remove(removed);
                                if (list.Count > 0 && !this.shapes.Contains(list[0]))
                                {
                                    this.shapes.Add(list[0]);
                                }
                            }
                            this.isDirty = true;
                            break;
                        }
                    }
                }
            }
            if (this.shapes.Count == 0 && this.Renderer() != null)
            {
                this.isDirty = false;
                this.UnhookAll();
                this.Renderer().RemoveElement(this);
            }
        }

        /// <summary>
        /// Does nothing while the group is disabled, so paths, hooks and outlines keep their
        /// previous state. Otherwise it unhooks everything before re-splitting, so groups no longer
        /// in use stop calling back. It then hooks the new paths and rebuilds the outlines.
        /// </summary>
        private void BuildGroups()
        {
            if (!Enabled)
            {
                return;
            }
            this.UnhookAll();
            this.shapeGroups.Clear();
            if (this.shapes.Count > 0)
            {
                this.shapeGroups = Shape2.SplitPaths(this.shapes, this.isCurved);
            }
            this.HookAllShapes();
            this.outlines = this.BuildSegments(this.shapeGroups);
            for (int outlineIndex = 0; outlineIndex < this.outlines.Count; outlineIndex++)
            {
                if (this.outlines[outlineIndex].Count == 0)
                {
                    // Empty outlines are removed so bounds and tessellation never see zero-point
                    // contours; outlineIndex-- retests the shifted element.
                    this.outlines.RemoveAt(outlineIndex--);
                }
            }
        }

        /// <summary>
        /// Localized display text for each of the two fill kinds; any other value gives null.
        /// </summary>
        private string GetKindText(ImageSourceKind kind)
        {
            switch (kind)
            {
                case ImageSourceKind.Stretch:
                    return Localizer.ResourceLookup.GetString(StringDecoder.ResolveString2(2082973821));

                case ImageSourceKind.Tile:
                    return Localizer.ResourceLookup.GetString(StringDecoder.Decode(1825513494));
            }
            return null;
        }

        /// <summary>
        /// Maps display text back to a kind. Any text that matches neither known string falls back
        /// to Stretch.
        /// </summary>
        private ImageSourceKind ParseKind(string text)
        {
            if (text == Localizer.ResourceLookup.GetString(StringDecoder.DecodeString(1266591390)))
            {
                return ImageSourceKind.Stretch;
            }
            if (text == Localizer.ResourceLookup.GetString(StringDecoder.DecodeString2(673209598)))
            {
                return ImageSourceKind.Tile;
            }
            return ImageSourceKind.Stretch;
        }

        /// <summary>
        /// Property setter. Index 0 is the image path: a changed path marks the group dirty and
        /// refreshes at once. Index 1 expects an array whose first element is the chosen kind text,
        /// as GetAttribute returns it. Any other index changes nothing. A redraw is requested
        /// whenever a context exists and the group is enabled, and the method always returns true.
        /// </summary>
        public override bool TryUpdate(int index, object value)
        {
            switch (index)
            {
                case 0:
                {
                    string str = (string) value;
                    if (str != this.imagePath)
                    {
                        this.imagePath = str;
                        this.isDirty = true;
                        this.RefreshIfNeeded();
                    }
                    break;
                }
                case 1:
                    // A new kind only changes texture coordinates, so vertices are re-uploaded
                    // without re-tessellating. isUpdating brackets the upload to keep UpdateLayout
                    // from drawing half-built data, and isDirty is left set.
                    this.imageKind = this.ParseKind(Convert.ToString(((Array) value).GetValue(0)));
                    this.isDirty = true;
                    this.isUpdating = true;
                    this.UploadVertices();
                    this.isUpdating = false;
                    break;
            }
            if (Context != null && Enabled)
            {
                Context.Device().Redraw();
            }
            return true;
        }

        /// <summary>
        /// Property getter. A path inside the cache folder is shown as a stored constant instead of
        /// the real path. Index 1 returns the current kind text first, followed by both choices.
        /// </summary>
        public override object GetAttribute(int index)
        {
            switch (index)
            {
                case 0:
                    if (this.imagePath.StartsWith(AppPaths.CacheFolder()))
                    {
                        return StringDecoder.Decode(1825513560);
                    }
                    return this.imagePath;

                case 1:
                {
                    string[] strArray = new string[3];
                    strArray[0] = this.GetKindText(this.imageKind);
                    strArray[1] = this.GetKindText(ImageSourceKind.Stretch);
                    strArray[2] = this.GetKindText(ImageSourceKind.Tile);
                    return strArray;
                }
            }
            return null;
        }

        public override string GetLabel(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString2(673209593);

                case 1:
                    return StringDecoder.DecodeString4(877433988);
            }
            // Indexes other than 0 and 1 get a fallback label.
            return StringDecoder.DecodeString5(1122166639);
        }

        /// <summary>
        /// Two properties: index 0 (image path) and index 1 (fill kind).
        /// </summary>
        public override int GetCount()
        {
            return 2;
        }

        /// <summary>
        /// Used as IValueProvider.IsHidden, so only index 0 reports true.
        /// </summary>
        public bool IsSupported(int index)
        {
            return index == 0;
        }

        /// <summary>
        /// Used as IValueProvider.IsReadOnly, so no index is read-only.
        /// </summary>
        public bool CanConvert(int index)
        {
            return false;
        }

        /// <summary>
        /// Lets the user pick an image file. Only a confirmed dialog changes the path and triggers
        /// a refresh; a cancelled or closed dialog changes nothing.
        /// </summary>
        public void Points2()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = StringDecoder.ResolveString(1296866994);
            bool? nullable = dialog.ShowDialog();
            if ((nullable.GetValueOrDefault() == true) && nullable.HasValue)
            {
                this.imagePath = dialog.FileName;
                this.isDirty = true;
                this.RefreshIfNeeded();
            }
        }

        /// <summary>
        /// Bounds is the 2D union of each outline's 3D bounding box. The first non-empty outline
        /// seeds the rectangle. Example: boxes (0,0,10,5) and (8,2,4,6) give (0,0,12,8). With no
        /// outlines, Bounds stays Rect.Empty.
        /// </summary>
        protected override void ComputeBounds()
        {
            Bounds = Rect.Empty;
            if (this.outlines != null)
            {
                for (int i = 0; i < this.outlines.Count; i++)
                {
                    if (Bounds.IsEmpty && this.outlines[i].Count > 0)
                    {
                        Rect3D first = PointMath.GetBounds(this.outlines[i]);
                        Bounds = new Rect(first.X, first.Y, first.SizeX, first.SizeY);
                    }
                    Rect3D box = PointMath.GetBounds(this.outlines[i]);
                    Bounds = Rect.Union(Bounds, new Rect(box.X, box.Y, box.SizeX, box.SizeY));
                }
            }
        }

        /// <summary>
        /// Resolves the saved member ids through the renderer exactly once; any lookups that return
        /// null are dropped by AddShape. It then forces a full refresh before the base update.
        /// Renderer() must be non-null while ids are pending.
        /// </summary>
        protected override void RefreshGeometry()
        {
            if (this.pendingShapeIds != null)
            {
                List<Shape2> found = new List<Shape2>();
                for (int i = 0; i < this.pendingShapeIds.Length; i++)
                {
                    found.Add(this.Renderer().FindElementById(this.pendingShapeIds[i], true));
                }
                this.AddShapes(found);
                this.pendingShapeIds = null;
            }
            this.isDirty = true;
            this.RefreshIfNeeded();
            base.RefreshGeometry();
        }

        /// <summary>
        /// Guard order: batching, InitializedFlag, an image path equal to the stored constant, and
        /// finally no pending change. Any of these stops the refresh before anything is touched.
        /// </summary>
        protected override void RefreshIfNeeded()
        {
            if (this.isBatching)
            {
                return;
            }
            if (InitializedFlag)
            {
                return;
            }
            if (this.imagePath == StringDecoder.ResolveString2(2082973737))
            {
                return;
            }
            if (!this.isDirty)
            {
                return;
            }
            this.isUpdating = true;
            // An existing image resource with the same path is reused. Otherwise the image is
            // loaded and added to the device's shared list, so other groups with that path find
            // it.
            if (this.image == null || this.image.GetPath() != this.imagePath)
            {
                this.image = null;
                foreach (ImageResource resource in Context.Device().GetImageResources())
                {
                    if (resource.GetPath() != this.imagePath)
                    {
                        continue;
                    }
                    this.image = resource;
                    break;
                }
                if (this.image == null)
                {
                    this.image = Context.Device().LoadImage(this.imagePath);
                    this.image.LoadImageSource();
                    Context.Device().GetImageResources().Add(this.image);
                }
            }
            this.BuildGroups();
            // Tessellation needs an enabled group with members, paths and a renderer. If any is
            // missing, isDirty is still cleared, so nothing is rebuilt until the next change marks
            // it again.
            if (Enabled && this.shapes.Count > 0 && this.shapeGroups.Count > 0 && this.Renderer() != null)
            {
                this.Tessellate();
                this.ComputeBounds();
            }
            this.isDirty = false;
            this.isUpdating = false;
        }

        /// <summary>
        /// Replaces the outline line segments: old ones are released first, and outlines of fewer
        /// than two points get none. Skipped entirely when InitializedFlag is set.
        /// </summary>
        protected void Layout()
        {
            if (InitializedFlag)
            {
                return;
            }
            foreach (BufferSlot segment in this.outlineSegments)
            {
                Context.ReleaseSegment(segment);
            }
            this.outlineSegments.Clear();
            foreach (PointList outline in this.outlines)
            {
                if (outline.Count > 1)
                {
                    this.outlineSegments.Add(Context.CreateColoredSegment(outline, Shape2.DefaultStroke));
                }
            }
        }

        /// <summary>
        /// Triangulates the outlines one polygon at a time. Each outer contour is passed together
        /// with every contour it encloses, so the enclosed ones become holes. Vertex ids given to
        /// the tessellator are offsets into the concatenation of all outlines, matching the upload
        /// order in UploadVertices.
        /// </summary>
        private void Tessellate()
        {
            this.ClearBuffers();
            if (this.outlines.Count == 0)
            {
                return;
            }
            List<double> combined = new List<double>();
            this.vertexCount = 0;
            foreach (PointList outline in this.outlines)
            {
                this.vertexCount += outline.Count;
            }
            Tesselator.instance.ReserveVertices(this.vertexCount);
            List<PointList> remaining = new List<PointList>(this.outlines);
            while (remaining.Count > 0)
            {
                List<PointList> polygon = new List<PointList>();
                PointList outer = remaining[0];
                // Scans the remaining contours against the current outer one. Enclosed contours
                // move into this polygon.
                for (int i = 1; i < remaining.Count; i++)
                {
                    if (ClickBinder2.Encloses(outer, remaining[i]))
                    {
                        polygon.Add(remaining[i]);
                        remaining.RemoveAt(i);
                        i--;
                    }
                    else if (ClickBinder2.Encloses(remaining[i], outer))
                    {
                        polygon.Add(outer);
                        remaining.Remove(outer);
                        outer = remaining[i - 1];
                        remaining.Remove(outer);
                        remaining.Insert(0, outer);
                        i = 0;
                    }
                }
                polygon.Insert(0, outer);
                remaining.Remove(outer);
                int[] outlineIndexes = new int[polygon.Count];
                for (int j = 0; j < polygon.Count; j++)
                {
                    outlineIndexes[j] = this.outlines.IndexOf(polygon[j]);
                }
                Tesselator.instance.StartPolygon();
                for (int m = 0; m < polygon.Count; m++)
                {
                    int offset = 0;
                    // The offset is the sum of the point counts of all outlines before this one.
                    // Example: counts [5,4,6] give outline 2 an offset of 9.
                    for (int r = 0; r < outlineIndexes[m]; r++)
                    {
                        offset += this.outlines[r].Count;
                    }
                    Tesselator.instance.StartContour();
                    // Only the first Count-1 points are passed, yet offsets are counted from full
                    // outline sizes. Ids therefore keep matching the uploaded vertex array, which
                    // holds every point. Example: 6 points at offset 9 yield ids 9 to 13.
                    for (int s = 0; s < polygon[m].Count - 1; s++)
                    {
                        Point3D point = polygon[m][s];
                        double[] coords = new double[3];
                        coords[0] = point.X;
                        coords[1] = point.Y;
                        Tesselator.instance.AppendVertex(coords, offset++);
                    }
                    Tesselator.instance.FinishContour();
                }
                Tesselator.instance.FinishPolygon();
                // Each polygon's results are read straight after it finishes. The new coordinates
                // are collected for all polygons, while indices and contour pairs are stored per
                // polygon in matching positions.
                Tesselator.instance.ReadResults();
                if (Tesselator.instance.CombinedCoords.Length > 0)
                {
                    combined.AddRange(Tesselator.instance.CombinedCoords);
                }
                int[] indices = Tesselator.instance.Indices;
                int[] contours = Tesselator.instance.ContourIndexes;
                this.contourInfos.Add(contours);
                this.triangleIndices.Add(indices);
            }
            if (combined.Count > 0)
            {
                this.extraCoordinates = combined.ToArray();
            }
            this.UploadVertices();
            this.CreateIndexBuffers();
        }

        /// <summary>
        /// Cuts each polygon's index array into ranges from its (count, code) pairs and uploads
        /// each range as its own buffer. Code 0 is a triangle list, 1 a strip and 2 a fan; any
        /// other code leaves the primitive at 0.
        /// </summary>
        private void CreateIndexBuffers()
        {
            // Total vertex count: outline points plus one vertex per x,y,z triplet added by the
            // tessellator.
            int total = this.vertexCount + this.extraCoordinates.Length / 3;
            for (int contourIndex = 0; contourIndex < this.contourInfos.Count; contourIndex++)
            {
                int[] contours = this.contourInfos[contourIndex];
                int[] indices = this.triangleIndices[contourIndex];
                for (int e = 0; e < contours.Length; e += 2)
                {
                    int primitive = 0;
                    if (contours[e + 1] == 0)
                    {
                        primitive = Context.Device().TriangleListType();
                    }
                    if (contours[e + 1] == 1)
                    {
                        primitive = Context.Device().TriangleStripType();
                    }
                    if (contours[e + 1] == 2)
                    {
                        primitive = Context.Device().TriangleFanType();
                    }
                    // A range starts at the sum of the counts before it. Example: pairs [6,0,4,1]
                    // give 6 list indices from 0, then 4 strip indices from 6.
                    int start = 0;
                    for (int p = 0; p < e; p += 2)
                    {
                        start += contours[p];
                    }
                    // Below 32767 vertices, 16-bit indices are used.
                    if (total < 32767)
                    {
                        BufferBase buffer = this.bufferPool.Create(contours[e], primitive, true);
                        short[] data = new short[contours[e]];
                        for (int r = 0; r < data.Length; r++)
                        {
                            data[r] = (short) indices[start + r];
                        }
                        buffer.Write<short>(data);
                        this.indexBuffers.Add(buffer);
                    }
                    else
                    {
                        BufferBase buffer = this.bufferPool.Create(contours[e], primitive, false);
                        int[] data = new int[contours[e]];
                        for (int y = 0; y < data.Length; y++)
                        {
                            data[y] = indices[start + y];
                        }
                        buffer.Write<int>(data);
                        this.indexBuffers.Add(buffer);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the textured vertex segment. Bounds are recomputed first because texture
        /// coordinates are measured from them. If there is nothing to upload, no segment is
        /// created.
        /// </summary>
        private void UploadVertices()
        {
            Context.ReleaseSegment(Brush);
            this.ComputeBounds();
            int count = this.vertexCount;
            if (this.extraCoordinates != null)
            {
                count += this.extraCoordinates.Length;
            }
            if (count <= 0)
            {
                return;
            }
            Brush = Context.CreateIndexSegment(count, Context.Device().TexturedVertexFormat(), true);
            // Outline points are uploaded first, in outline order, then the tessellator's extra
            // vertices. This is the order the offsets in Tessellate and the index buffers assume.
            foreach (PointList outline in this.outlines)
            {
                Context.UploadData<TexturedVertex>(Brush, this.BuildVertices(outline));
            }
            if (this.extraCoordinates != null && this.extraCoordinates.Length > 0)
            {
                Context.UploadData<TexturedVertex>(Brush, this.BuildVertices(this.extraCoordinates));
            }
        }

        /// <summary>
        /// Draws the textured fill when an image exists, no rebuild is running, the group is
        /// enabled and its bounds lie in or touch DefaultBounds. The image is bound, every index
        /// buffer is drawn against the vertex segment, and the image is then unbound.
        /// </summary>
        public override void UpdateLayout()
        {
            Rect view = Shape2.DefaultBounds;
            if (this.image != null && !this.isUpdating && Enabled && (view.Contains(Bounds) || view.IntersectsWith(Bounds)))
            {
                this.image.Draw(0);
                foreach (BufferBase buffer in this.indexBuffers)
                {
                    Context.SetElementRange(Brush, buffer);
                }
                this.image.DrawWithoutTexture(0);
                return;
            }
            // An enabled group that fails the visibility test draws nothing. The outline segments
            // are set to line strips only when the group is disabled.
            if (Enabled)
            {
                return;
            }
            foreach (BufferSlot segment in this.outlineSegments)
            {
                Context.SetTopology(segment, Context.Device().LineStripType());
            }
        }

        /// <summary>
        /// Records that a change happened before passing it to the base class.
        /// </summary>
        protected override void OnChanging()
        {
            this.hasChanged = true;
            base.OnChanging();
        }

        /// <summary>
        /// Rasterises the fill for PDF output at the group's page size. Nothing is drawn when the
        /// bounds neither lie inside nor cross the clip. Both modes map the path arcs into bitmap
        /// pixel space, build fill regions with holes from them, and copy only the pixels inside.
        /// The result is placed at the top-left page point with the width and height in points.
        /// </summary>
        public override void Draw(PdfSharp.Drawing.XGraphics gfx, TORVITRO.GraphicsUnit unit, double scale, Rect clip)
        {
            Graphics = gfx;
            if (!clip.Contains(Bounds) && !clip.IntersectsWith(Bounds))
            {
                return;
            }
            Bitmap bitmap = null;
            XPoint origin = this.ToPagePoint(Bounds.Left, Bounds.Top, unit, scale);
            double width = this.ToPoints(Bounds.Width, unit);
            double height = this.ToPoints(Bounds.Height, unit);
            if (this.imageKind == ImageSourceKind.Stretch)
            {
                // Stretch: the source is resized to exactly the target's pixel size. Arc points
                // are converted to page points and made relative to the origin. Radii are
                // recomputed from the moved centre and start point, because scaling can change
                // them.
                Bitmap source = new Bitmap(this.image.GetPath(), false);
                bitmap = new Bitmap((int) width, (int) height);
                for (int x = 0; x < bitmap.Width; x++)
                {
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        bitmap.SetPixel(x, y, System.Drawing.Color.Transparent);
                    }
                }
                source = new Bitmap(source, (int) width, (int) height);
                List<SegmentPath> paths = this.BuildPolygons(this.shapeGroups, false);
                foreach (SegmentPath path in paths)
                {
                    foreach (Arc2 arc in path)
                    {
                        XPoint start = this.ToPagePoint(arc.StartPoint.X, arc.StartPoint.Y, unit, scale);
                        arc.SetStartPoint(new Point3D(start.X - origin.X, start.Y - origin.Y, 0d));
                        XPoint end = this.ToPagePoint(arc.EndPoint.X, arc.EndPoint.Y, unit, scale);
                        arc.SetEndPoint(new Point3D(end.X - origin.X, end.Y - origin.Y, 0d));
                        XPoint center = this.ToPagePoint(arc.CenterPoint.X, arc.CenterPoint.Y, unit, scale);
                        arc.SetCenterPoint(new Point3D(center.X - origin.X, center.Y - origin.Y, 0d));
                        if (arc.IsCurved || arc.IsClosed)
                        {
                            arc.Radius = PointMath.Distance(arc.CenterPoint, arc.StartPoint);
                        }
                    }
                }
                this.fillRegions = PolygonClipper.WrapAll(paths);
                this.CopyInsidePixels(bitmap, source, bitmap.Width, bitmap.Height);
            }
            else
            {
                // Tile: the target grows so the tile keeps its physical size. Example: bounds
                // width 50, image width 100 and 10 dots per unit give a scale of 5, so a 200-pixel
                // tile yields a 1000-pixel target.
                Bitmap tile = new Bitmap(this.image.GetPath(), false);
                double scaleX = (this.image.GetImage().Source as BitmapSource).DpiX;
                double scaleY = (this.image.GetImage().Source as BitmapSource).DpiY;
                // When UnitFactor is 1, dividing by 25.4 turns dots per inch into dots per
                // millimetre, the same conversion BuildVertices uses.
                if (CurveMath.UnitFactor == 1d)
                {
                    scaleX /= 25.4;
                    scaleY /= 25.4;
                }
                scaleX = Bounds.Width / this.image.GetWidth() * scaleX;
                scaleY = Bounds.Height / this.image.GetHeight() * scaleY;
                bitmap = new Bitmap((int) (tile.Width * scaleX), (int) (tile.Height * scaleY));
                List<SegmentPath> paths = this.BuildPolygons(this.shapeGroups, false);
                foreach (SegmentPath path in paths)
                {
                    foreach (Arc2 arc in path)
                    {
                        // Maps arcs proportionally from Bounds into target pixels. The centre is
                        // moved and the radius recomputed only for curved or closed arcs.
                        arc.SetStartPoint(new Point3D((arc.StartPoint.X - Bounds.Left) * bitmap.Width / Bounds.Width,
                            (arc.StartPoint.Y - Bounds.Top) * bitmap.Height / Bounds.Height, 0d));
                        arc.SetEndPoint(new Point3D((arc.EndPoint.X - Bounds.Left) * bitmap.Width / Bounds.Width,
                            (arc.EndPoint.Y - Bounds.Top) * bitmap.Height / Bounds.Height, 0d));
                        if (arc.IsCurved || arc.IsClosed)
                        {
                            arc.SetCenterPoint(new Point3D((arc.CenterPoint.X - Bounds.Left) * bitmap.Width / Bounds.Width,
                                (arc.CenterPoint.Y - Bounds.Top) * bitmap.Height / Bounds.Height, 0d));
                            arc.Radius = PointMath.Distance(arc.CenterPoint, arc.StartPoint);
                        }
                    }
                }
                this.fillRegions = PolygonClipper.WrapAll(paths);
                this.CopyTiledPixels(bitmap, tile);
            }
            XImage xImage = XImageGdi.FromGdiPlusImage(bitmap);
            gfx.DrawImage(xImage, origin.X, origin.Y, width, height);
        }

        /// <summary>
        /// Copies each source pixel whose position falls inside a fill region and outside every
        /// child of that region. A point inside one region's hole still counts if another region
        /// contains it. Draw passes a source resized to the target's size, so both scale ratios are
        /// 1 there.
        /// </summary>
        private void CopyInsidePixels(Bitmap target, Bitmap source, double width, double height)
        {
            int counter = 100;
            double scaleX = target.Width / source.Width;
            double scaleY = target.Height / source.Height;
            for (int i = 0; i < height; i++)
            {
                // The counter runs from 100 down to 0, so BoundsMath.DoEvents is called once every
                // 101 rows.
                if (counter-- == 0)
                {
                    counter = 100;
                    BoundsMath.DoEvents();
                }
                int y = (int) (i * scaleY);
                for (int k = 0; k < width; k++)
                {
                    int x = (int) (k * scaleX);
                    if (x >= target.Width)
                    {
                        continue;
                    }
                    if (y >= target.Height)
                    {
                        continue;
                    }
                    if (x >= source.Width)
                    {
                        continue;
                    }
                    if (y >= source.Height)
                    {
                        continue;
                    }
                    bool inside = false;
                    bool inHole = false;
                    foreach (SceneNode region in this.fillRegions)
                    {
                        inHole = false;
                        foreach (SceneNode hole in region.Children)
                        {
                            if (!hole.IsPointInside(new Point3D(x, y, 0.0)))
                            {
                                continue;
                            }
                            inHole = true;
                            break;
                        }
                        if (inHole)
                        {
                            continue;
                        }
                        if (!region.IsPointInside(new Point3D(x, y, 0.0)))
                        {
                            continue;
                        }
                        inside = true;
                        break;
                    }
                    if (!inside)
                    {
                        continue;
                    }
                    Color pixel = source.GetPixel(x, y);
                    target.SetPixel(x, y, pixel);
                }
            }
        }

        /// <summary>
        /// Fills the target with the tile repeated in both directions, copying only pixels inside a
        /// fill region and outside its holes. Hit tests run in the same pixel space the arcs were
        /// mapped into.
        /// </summary>
        private void CopyTiledPixels(Bitmap target, Bitmap source)
        {
            int counter = 100;
            for (int i = 0; i < target.Height; i++)
            {
                if (counter-- == 0)
                {
                    counter = 100;
                    BoundsMath.DoEvents();
                }
                for (int j = 0; j < target.Width; j++)
                {
                    if (j >= target.Width)
                    {
                        continue;
                    }
                    if (i >= target.Height)
                    {
                        continue;
                    }
                    bool inside = false;
                    bool inHole = false;
                    foreach (SceneNode region in this.fillRegions)
                    {
                        inHole = false;
                        foreach (SceneNode hole in region.Children)
                        {
                            if (!hole.IsPointInside(new Point3D(j, i, 0.0)))
                            {
                                continue;
                            }
                            inHole = true;
                            break;
                        }
                        if (inHole)
                        {
                            continue;
                        }
                        if (!region.IsPointInside(new Point3D(j, i, 0.0)))
                        {
                            continue;
                        }
                        inside = true;
                        break;
                    }
                    if (!inside)
                    {
                        continue;
                    }
                    // Repeated subtraction wraps the position into the tile. Example: tile width
                    // 64 and j 150 give column 22.
                    int left = j;
                    while (left >= source.Width)
                    {
                        left -= source.Width;
                    }
                    int top = i;
                    while (top >= source.Height)
                    {
                        top -= source.Height;
                    }
                    // Source rows are read bottom-up. The final Rotate180FlipX flips the whole
                    // target vertically, after all hit tests have run in the unflipped
                    // coordinates.
                    Color pixel = source.GetPixel(left, source.Height - top - 1);
                    target.SetPixel(j, i, pixel);
                }
            }
            target.RotateFlip(RotateFlipType.Rotate180FlipX);
        }

        /// <summary>
        /// Starts a batch: refreshes stop, and the flag is cleared so that only changes made during
        /// the batch cause work in Finish.
        /// </summary>
        public void RequestRebuild()
        {
            this.isBatching = true;
            this.isDirty = false;
        }

        /// <summary>
        /// Ends the batch and refreshes once if something was marked. If RefreshIfNeeded returns
        /// early, the mark is dropped here anyway.
        /// </summary>
        public void Finish()
        {
            this.isBatching = false;
            if (this.isDirty)
            {
                this.RefreshIfNeeded();
            }
            this.isDirty = false;
        }

        /// <summary>
        /// Returns the live path-group lists, not a copy.
        /// </summary>
        public List<List<Shape2>> Sibling()
        {
            return this.shapeGroups;
        }

        /// <summary>
        /// Reads one keyed entry per call. The document folder is recorded on every call.
        /// Unrecognised keys read nothing, and one key's boolean is read and discarded.
        /// </summary>
        protected override void ReadExtra(BinaryReader reader, string key, DrillDocument document)
        {
            this.documentFolder = Path.GetDirectoryName(document.GetFilePath());
            if (key != null)
            {
                if (key == StringDecoder.ResolveString(1296866984))
                {
                    this.isCurved = reader.ReadBoolean();
                }
                else if (key == StringDecoder.DecodeString(1266591389))
                {
                    this.imagePath = reader.ReadString();
                }
                else if (key == StringDecoder.Decode(1825513493))
                {
                    reader.ReadBoolean();
                }
                else if (key == StringDecoder.DecryptString(65597301))
                {
                    this.imageKind = (ImageSourceKind) reader.ReadInt32();
                }
                else if (key == StringDecoder.ResolveString2(2082973820))
                {
                    this.optionFlag = reader.ReadBoolean();
                }
                else if (key == StringDecoder.ResolveString(1296866993))
                {
                    // A count followed by that many ints. RefreshGeometry later looks these up by
                    // id.
                    this.pendingShapeIds = new int[reader.ReadInt32()];
                    for (int i = 0; i < this.pendingShapeIds.Length; i++)
                    {
                        this.pendingShapeIds[i] = reader.ReadInt32();
                    }
                }
                else if (key == StringDecoder.DecodeString(1266591388))
                {
                    // The stored path must already have been read and must split at '|' into
                    // exactly two parts, the second being a file name; OnSave writes the reference
                    // before the bytes. A shared resource with that name, directly or inside the
                    // cache folder, is reused.
                    this.imageData = reader.ReadBytes(reader.ReadInt32());
                    string[] parts = this.imagePath.Split(new char[] { '|' });
                    if (parts.Length == 2)
                    {
                        foreach (ImageResource resource in Context.Device().GetImageResources())
                        {
                            if (resource.GetPath() == parts[1]
                                || resource.GetPath() == string.Concat(AppPaths.CacheFolder(), StringDecoder.ResolveString3(1195819589), parts[1]))
                            {
                                this.image = resource;
                                this.imagePath = resource.GetPath();
                            }
                        }
                        string path = string.Concat(AppPaths.CacheFolder(), StringDecoder.ResolveString2(2082973748), parts[1]);
                        // Only when no resource matched and the target path resolves inside the
                        // cache folder are the bytes written to disk, loaded and added to the
                        // shared list.
                        if (this.image == null && IsInsideFolder(path, AppPaths.CacheFolder()))
                        {
                            FileHelper.WriteAllBytes(path, this.imageData);
                            this.image = Context.Device().LoadImage(path);
                            this.image.LoadImageSource();
                            Context.Device().GetImageResources().Add(this.image);
                            this.imagePath = path;
                        }
                    }
                }
            }
            // Checked after every key, so documents below version 2005 always load with isCurved
            // true, whatever was stored.
            if (DrillDocument.VersionNumber < 2005u)
            {
                this.isCurved = true;
            }
        }

        /// <summary>
        /// Compares full paths case-insensitively against the folder plus one trailing separator.
        /// Example: "C:\cache2\x" is not inside "C:\cache", and a path with ".." segments that
        /// leaves the folder fails once GetFullPath resolves them. An empty folder means the
        /// current directory.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes keyed entries for the flags, the image reference, the kind and the member count.
        /// These are followed by the raw member z-indices and the image bytes. this.image must be
        /// set before saving.
        /// </summary>
        protected override void OnSave(BinaryWriter writer)
        {
            string reference = StringDecoder.DecodeString5(1122166570);
            // Images directly in the cache folder are referenced by file name only. Other paths
            // are flattened. Example: "C:\My Pics\a.png" becomes "C__My_Pics_a.png".
            if (Path.GetDirectoryName(this.imagePath) == AppPaths.CacheFolder())
            {
                reference = string.Concat(reference, Path.GetFileName(this.imagePath));
            }
            else
            {
                reference = string.Concat(reference, this.imagePath.Replace(':', '_').Replace('\\', '_').Replace(' ', '_'));
            }
            PointSerializer.WriteBool(writer, StringDecoder.DecodeString5(1122166571), this.isCurved);
            PointSerializer.WriteString(writer, StringDecoder.DecryptString(65597298), reference);
            PointSerializer.WriteInt(writer, StringDecoder.ResolveString2(2082973703), (int) this.imageKind);
            PointSerializer.WriteBool(writer, StringDecoder.DecodeString3(1419167240), this.optionFlag);
            PointSerializer.WriteInt(writer, StringDecoder.DecodeString(1266591387), this.shapes.Count);
            foreach (Shape2 shape in this.shapes)
            {
                writer.Write(shape.ZIndex());
            }
            // Bytes are re-read from disk unless the image path starts with the stored prefix. In
            // that case the bytes kept from ReadExtra are written again.
            if (!this.image.GetPath().StartsWith(StringDecoder.DecodeString4(877434107)))
            {
                this.imageData = FileHelper.ReadAllBytes(this.image.GetPath());
            }
            writer.Write(StringDecoder.ResolveString2(2082973709));
            writer.Write(this.imageData.Length);
            writer.Write(this.imageData);
        }

        /// <summary>
        /// Builds vertices with texture coordinates measured from Bounds. Stretch: u = (x - Left) /
        /// Width and v = (Top - y) / Height. Example: Left 10, Top 20, size 40×10 and point (30,25)
        /// give u 0.5 and v -0.5.
        /// </summary>
        private TexturedVertex[] BuildVertices(PointList points)
        {
            TexturedVertex[] vertices = new TexturedVertex[points.Count];
            double width = Bounds.Width;
            double height = Bounds.Height;
            if (this.imageKind == ImageSourceKind.Stretch)
            {
                for (int i = 0; i < vertices.Length; i++)
                {
                    Point3D point = points[i];
                    vertices[i] = new TexturedVertex(new Vector3((float) point.X, (float) point.Y, 0f),
                        new Vector2((float) ((point.X - Bounds.Left) / width), (float) ((Bounds.Top - point.Y) / height)));
                }
                return vertices;
            }
            // Tile: coordinates grow by the image's dots per unit, so u passes 1 every
            // GetWidth()/dpiX units of x. Example: width 100 at 10 dots per unit makes x - Left =
            // 20 give u = 2.
            double dpiX = (this.image.GetImage().Source as BitmapSource).DpiX;
            double dpiY = (this.image.GetImage().Source as BitmapSource).DpiY;
            if (CurveMath.UnitFactor == 1d)
            {
                dpiX /= 25.4;
                dpiY /= 25.4;
            }
            for (int k = 0; k < vertices.Length; k++)
            {
                double x = points[k].X;
                double y = points[k].Y;
                vertices[k] = new TexturedVertex(new Vector3((float) points[k].X, (float) points[k].Y, 0f),
                    new Vector2((float) ((x - Bounds.Left) / this.image.GetWidth() * dpiX), (float) ((Bounds.Top - y) / this.image.GetHeight() * dpiY)));
            }
            return vertices;
        }

        /// <summary>
        /// Same mapping for flat x,y,z triplets. Stretch keeps each z value, while tile sets z to
        /// 0.
        /// </summary>
        private TexturedVertex[] BuildVertices(double[] coords)
        {
            TexturedVertex[] vertices = new TexturedVertex[coords.Length / 3];
            double width = Bounds.Width;
            double height = Bounds.Height;
            if (this.imageKind == ImageSourceKind.Stretch)
            {
                for (int i = 0; i < vertices.Length; i++)
                {
                    vertices[i] = new TexturedVertex(new Vector3((float) coords[i * 3], (float) coords[(i * 3) + 1], (float) coords[(i * 3) + 2]),
                        new Vector2((float) ((coords[i * 3] - Bounds.Left) / width), (float) ((Bounds.Top - coords[(i * 3) + 1]) / height)));
                }
                return vertices;
            }
            double dpiX = (this.image.GetImage().Source as BitmapSource).DpiX;
            double dpiY = (this.image.GetImage().Source as BitmapSource).DpiY;
            if (CurveMath.UnitFactor == 1d)
            {
                dpiX /= 25.4;
                dpiY /= 25.4;
            }
            for (int k = 0; k < vertices.Length; k++)
            {
                double x = coords[k * 3];
                double y = coords[(k * 3) + 1];
                vertices[k] = new TexturedVertex(new Vector3((float) coords[k * 3], (float) coords[(k * 3) + 1], 0f),
                    new Vector2((float) ((x - Bounds.Left) / this.image.GetWidth() * dpiX), (float) ((Bounds.Top - y) / this.image.GetHeight() * dpiY)));
            }
            return vertices;
        }

        /// <summary>
        /// Runs Bootstrap.Initialize once, before the type is first used.
        /// </summary>
        [SecuritySafeCritical]
        static ShapeGroup2()
        {
            Bootstrap.Initialize();
        }

        // The tree node's batch slots: updates held, then a refresh once the batch ends.

        void ContainerNode.BeginBatch() { this.RequestRebuild(); }

        /// <summary>
        /// Ends the batch through Finish, running any refresh held back during it.
        /// </summary>
        void ContainerNode.RefreshSelection() { this.Finish(); }

        /// <summary>
        /// Hidden maps to IsSupported, so only index 0 reports hidden.
        /// </summary>
        bool IValueProvider.IsHidden(int index) { return this.IsSupported(index); }

        /// <summary>
        /// Read-only maps to CanConvert, which is false for every index.
        /// </summary>
        bool IValueProvider.IsReadOnly(int index) { return this.CanConvert(index); }
    }
}
