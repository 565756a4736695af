/*
 * Fills a set of outline items with the line families of a fill pattern and keeps that fill
 * current as the outlines change. AddBoundary filters and stores outline items, and
 * RegroupBoundaries chains them and subscribes to the removal, replacement and sort events of the
 * layers that own them. UpdateLayout then rebuilds the fill in order: release old meshes, regroup,
 * build one contour list per pattern entry, turn those contours into dashed, widened meshes and
 * outlines, and recompute bounds. The layer event handlers remove deleted outlines, flag pending
 * changes for Resume, and remove the hatch from its layer once no outline is left. Loading keeps
 * outline ids until Refresh resolves them, saving writes the pattern, outline z-orders and
 * contours, and Render draws the stored outlines to a PDF page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Geometry
{
    public class HatchItem : DrawingItem, IEntityContainer
    {
        /// <summary>
        /// The fill pattern in use. Its Count sets how many slots routes, outlines and meshes get,
        /// so slot i of each array always belongs to entry i of this pattern.
        /// </summary>
        private FillPattern section;

        /// <summary>
        /// Outline items picked by AddBoundary, with no repeats. NeedsRedraw reports true while
        /// this list is empty, and the layer handlers shrink it as outline items are deleted.
        /// </summary>
        private List<DrawingItem> boundaries;

        /// <summary>
        /// Chains built from boundaries by GroupChains. They are rebuilt on every RegroupBoundaries
        /// that has a matrix, and the layer handlers remove items from them in place.
        /// </summary>
        private List<List<DrawingItem>> boundaryGroups;

        /// <summary>
        /// One contour list per pattern entry, filled by BuildRoutes or read back by
        /// OnLoadProperty.
        /// </summary>
        private List<Contour>[] routes;

        /// <summary>
        /// For each pattern entry, the point lists that back the meshes of the same slot. Render
        /// draws from these, not from the meshes.
        /// </summary>
        private List<List<Point3D>>[] outlines;

        /// <summary>
        /// For each pattern entry, the handles of the meshes built by BuildMeshes. A null slot
        /// means nothing is built for that entry yet.
        /// </summary>
        private List<ResourceHandle>[] meshes;

        /// <summary>
        /// Passed to GroupChains when chaining outlines. Loading a document older than version 2005
        /// forces it to true.
        /// </summary>
        private bool isMirrored;

        /// <summary>
        /// Z-order values read at load time and not yet turned into items. Refresh resolves them
        /// through the layer and then clears this array.
        /// </summary>
        private int[] pendingIds;

        /// <summary>
        /// Meshes built from strokes in the highlight color. SyncPanels replaces them and Dispose
        /// removes them.
        /// </summary>
        private List<ResourceHandle> highlightMeshes;

        /// <summary>
        /// Point lists built from the boundary chains in AddBoundaries and used by SyncPanels.
        /// </summary>
        private List<PointList> strokes;

        /// <summary>
        /// Distinct layers whose three change events this hatch handles. DetachLayers unsubscribes
        /// and empties this list.
        /// </summary>
        private List<ShapeGroup2> layers;

        /// <summary>
        /// While true, UpdateLayout does nothing. Suspend sets it and Resume clears it.
        /// </summary>
        private bool isSuspended;

        /// <summary>
        /// Set by the layer handlers when a chained item changes. Resume only lays out again when
        /// this flag is set.
        /// </summary>
        private bool hasPendingChanges;

        private bool isEnabled;

        /// <summary>
        /// Set by get_Points and ResetState. The next UpdateLayout clears it and returns without
        /// rebuilding, so a recolor does not also cause a full rebuild.
        /// </summary>
        private bool skipNextLayout;

        /// <summary>
        /// Only stores the flag. It takes effect at the next RegroupBoundaries that has a matrix.
        /// </summary>
        public void SetMirrored(bool value)
        {
            isMirrored = value;
        }

        public bool NeedsRedraw
        {
            get { return boundaries.Count == 0; }
        }

        /// <summary>
        /// Returns the live boundaries list itself. Anything added to it directly skips the kind
        /// filter and the duplicate check in AddBoundary.
        /// </summary>
        public List<DrawingItem> Name
        {
            get { return boundaries; }
        }

        public HatchItem(string name, VertexBufferManager context, bool attach = true) : base(name, context, attach)
        {
            Index = context.Context.GetLineListType();
            Style = ElementKind.SheetPart;
            IsClosed = false;
            // When the label taken from the base equals a fixed string, it is replaced by a
            // generated name. That name is built from a translated text, a second fixed text and
            // the next model id.
            if (ArcSegment.StringsEqual(Label, StringDecoder.DecodeString3(1540053451), 670, 748))
            {
                Label = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432712)), StringDecoder.DecodeString2(1906432659), ModelBase.NextId().ToString(), 493, 406);
            }
            boundaries = new List<DrawingItem>();
            boundaryGroups = new List<List<DrawingItem>>();
            section = PatternLibrary.Instance.FindSection(StringDecoder.DecodeString4(1467998832));
            highlightMeshes = new List<ResourceHandle>();
            strokes = new List<PointList>();
            layers = new List<ShapeGroup2>();
            isEnabled = true;
        }

        /// <summary>
        /// The copy shares the same FillPattern object. Outlines go through AddBoundary again, so
        /// filtering and duplicate checks repeat, while groups, routes and meshes are not carried
        /// over and need a fresh layout. Layer entries are added directly and not through
        /// AttachLayer.
        /// </summary>
        protected override object CreateInstance(bool attach = true)
        {
            HatchItem copy = new HatchItem(StringDecoder.DecodeString4(1467998781), Context, attach);
            copy.isEnabled = isEnabled;
            copy.section = section;
            copy.isMirrored = isMirrored;
            foreach (DrawingItem item in boundaries)
            {
                copy.AddBoundary(item);
            }
            copy.layers.AddRange(layers);
            return copy;
        }

        /// <summary>
        /// Does nothing for sources that are not hatches. Outlines from the source are added on top
        /// of the ones already held, and AddBoundary drops any repeats.
        /// </summary>
        protected override void CopyExtras(DrawingItem source)
        {
            if (!(source is HatchItem))
            {
                return;
            }
            HatchItem other = (HatchItem)source;
            section = other.section;
            isEnabled = other.isEnabled;
            isMirrored = other.isMirrored;
            foreach (DrawingItem item in other.boundaries)
            {
                this.AddBoundary(item);
            }
        }

        /// <summary>
        /// ReleaseMeshes removes the pattern meshes and leaves empty slot arrays behind. The
        /// highlight meshes are removed separately before the base is disposed.
        /// </summary>
        public override void Dispose()
        {
            this.ReleaseMeshes();
            if (this.highlightMeshes != null)
            {
                foreach (ResourceHandle mesh in this.highlightMeshes)
                {
                    this.Context.RemoveMesh(mesh);
                }
                this.highlightMeshes.Clear();
            }
            base.Dispose();
        }

        protected override DrawingItem CreateEmpty()
        {
            return new HatchItem(StringDecoder.DecryptString(1890623625), this.Context, true);
        }

        /// <summary>
        /// Adds each item through the same filter, then regroups. Strokes and highlight meshes are
        /// rebuilt only when at least one chain exists. Without a matrix, RegroupBoundaries leaves
        /// the old chains in place, so the strokes come from those.
        /// </summary>
        public void AddBoundaries(List<DrawingItem> items)
        {
            foreach (DrawingItem item in items)
            {
                AddBoundary(item);
            }
            RegroupBoundaries();
            if (boundaryGroups.Count > 0)
            {
                strokes = BuildStrokes(boundaryGroups);
                SyncPanels();
            }
        }

        /// <summary>
        /// Null items are ignored. Items whose Transform kind has no usable outline are rejected:
        /// none, groups, sheet parts, images, text, other hatches and dimensions. As a result, a
        /// hatch can never bound another hatch.
        /// </summary>
        public void AddBoundary(DrawingItem item)
        {
            if (item == null)
            {
                return;
            }
            ElementKind kind = item.Transform;
            if (kind == ElementKind.None
                || kind == ElementKind.Group
                || kind == ElementKind.SheetPart
                || kind == ElementKind.Image
                || kind == ElementKind.Text
                || kind == ElementKind.Hatch
                || kind == ElementKind.Dimension)
            {
                return;
            }
            // Contains keeps any item from being listed twice. This matters because the layer
            // handlers remove only one entry for each match.
            if (!boundaries.Contains(item))
            {
                boundaries.Add(item);
            }
        }

        /// <summary>
        /// AttachLayer ignores layers it already holds, so a layer shared by many chained items
        /// gets one set of handlers.
        /// </summary>
        private void AttachGroupHandlers()
        {
            foreach (List<DrawingItem> group in boundaryGroups)
            {
                foreach (DrawingItem item in group)
                {
                    AttachLayer(item);
                }
            }
        }

        /// <summary>
        /// Unsubscribes the same three handlers that AttachLayer adds, for every tracked layer,
        /// then forgets the layers.
        /// </summary>
        private void DetachLayers()
        {
            foreach (ShapeGroup2 layer in this.layers)
            {
                layer.RemoveItemRemovingHandler(new ChangeHandler(this.OnItemRemoving));
                layer.RemoveItemReplacedHandler(new ChangeHandler(this.OnItemReplaced));
                layer.RemoveItemSortedHandler(new ChangeHandler(this.OnItemsSorted));
            }
            this.layers.Clear();
        }

        /// <summary>
        /// Items with no layer are skipped. A layer already in the list is not subscribed twice.
        /// </summary>
        private void AttachLayer(DrawingItem item)
        {
            if (item == null || item.Layer == null || this.layers.Contains(item.Layer))
            {
                return;
            }
            ShapeGroup2 layer = item.Layer;
            this.layers.Add(layer);
            layer.AddItemRemovingHandler(new ChangeHandler(this.OnItemRemoving));
            layer.AddItemReplacedHandler(new ChangeHandler(this.OnItemReplaced));
            layer.AddItemSortedHandler(new ChangeHandler(this.OnItemsSorted));
        }

        /// <summary>
        /// Matches by ZOrder, not by reference, and removes at most one item per chain. When the
        /// removed element was a listed outline, the chain's new first item takes its place. For
        /// example, with chain [A,B,C] and outlines [A], removing A gives chain [B,C] and outlines
        /// [B].
        /// </summary>
        private void OnItemRemoving(object sender, ArcEventArgs e)
        {
            foreach (List<DrawingItem> group in this.boundaryGroups)
            {
                for (int i = 0; i < group.Count; i++)
                {
                    DrawingItem item = group[i];
                    if (item.ZOrder != e.GetElement().ZOrder)
                    {
                        continue;
                    }
                    group.Remove(item);
                    if (boundaries.Contains(e.GetElement()))
                    {
                        boundaries.Remove(e.GetElement());
                        if (group.Count > 0 && !boundaries.Contains(group[0]))
                        {
                            boundaries.Add(group[0]);
                        }
                    }
                    hasPendingChanges = true;
                    break;
                }
            }
            // With no outline left, the hatch drops its event subscriptions and removes itself
            // from its own layer. The pending flag is cleared first, so a later Resume does not
            // lay out a removed item.
            if (boundaries.Count == 0 && this.Layer != null)
            {
                hasPendingChanges = false;
                DetachLayers();
                this.Layer.RemoveItem(this);
            }
        }

        /// <summary>
        /// Only marks that a chained item changed and leaves the rebuild to Resume. It returns at
        /// once when a change is already pending, and break leaves only the inner loop.
        /// </summary>
        private void OnItemReplaced(object sender, ArcEventArgs e)
        {
            if (this.hasPendingChanges)
            {
                return;
            }
            foreach (List<DrawingItem> group in boundaryGroups)
            {
                foreach (DrawingItem item in group)
                {
                    if (item.ZOrder == e.GetElement().ZOrder)
                    {
                        hasPendingChanges = true;
                        break;
                    }
                }
            }
            // This handler never changes boundaries, so this branch runs only when the list was
            // already empty.
            if (boundaries.Count == 0 && this.Layer != null)
            {
                hasPendingChanges = false;
                DetachLayers();
                this.Layer.RemoveItem(this);
            }
        }

        /// <summary>
        /// Works like OnItemRemoving, but for every element the event carries and with no early
        /// exit. A match is removed from its chain, the outline list is patched with the chain's
        /// first item, and the pending flag is set.
        /// </summary>
        private void OnItemsSorted(object sender, ArcEventArgs e)
        {
            foreach (List<DrawingItem> group in this.boundaryGroups)
            {
                foreach (DrawingItem sorted in e.GetElements())
                {
                    for (int i = 0; i < group.Count; i++)
                    {
                        DrawingItem item = group[i];
                        if (item.ZOrder != sorted.ZOrder)
                        {
                            continue;
                        }
                        group.Remove(item);
                        if (boundaries.Contains(sorted))
                        {
                            boundaries.Remove(sorted);
                            if (group.Count > 0 && !boundaries.Contains(group[0]))
                            {
                                boundaries.Add(group[0]);
                            }
                        }
                        hasPendingChanges = true;
                    }
                }
            }
            if (boundaries.Count == 0 && this.Layer != null)
            {
                hasPendingChanges = false;
                DetachLayers();
                this.Layer.RemoveItem(this);
            }
        }

        /// <summary>
        /// Does nothing without a matrix. Otherwise all layer subscriptions are dropped before the
        /// chains are rebuilt, so layers whose items left the chains stop notifying. Subscriptions
        /// are then made again from the new chains.
        /// </summary>
        private void RegroupBoundaries()
        {
            if (!this.HasMatrix)
            {
                return;
            }
            this.DetachLayers();
            boundaryGroups.Clear();
            if (boundaries.Count > 0)
            {
                // GroupChains returns a new list object, so a reference taken earlier through
                // Anchor no longer sees the current chains.
                boundaryGroups = DrawingItem.GroupChains(boundaries, isMirrored);
            }
            this.AttachGroupHandlers();
        }

        /// <summary>
        /// Indexed setter matching GetValue and GetName: 0 is the pattern, 1 is HasCache and 2 is
        /// StrokeColor. Cases 1 and 2 return false even after a change and skip the redraw request.
        /// Case 0 and unknown indices fall through to the redraw request and return true.
        /// </summary>
        public override bool TryUpdate(int index, object value)
        {
            switch (index)
            {
                case 0:
                    // The value is the array from GetValue, and its element 0 is read as the
                    // pattern name.
                    this.SetSectionByName((string)SplashWindow.GetElement((Array)value, 0, 558, 540));
                    break;
                case 1:
                    {
                        if (this.HasCache == (bool)value)
                        {
                            return false;
                        }
                        // OnInvalidated comes before the change and OnChanged after it, both only
                        // with a matrix. get_Points then recolors the meshes and sets the skip
                        // flag, so no rebuild follows.
                        if (this.HasMatrix)
                        {
                            this.OnInvalidated();
                        }
                        this.HasCache = (bool)value;
                        // Toggling HasCache resets the stroke color to the layer's tint.
                        if (this.Layer != null)
                        {
                            this.StrokeColor = this.Layer.GetTint();
                        }
                        if (this.HasMatrix)
                        {
                            this.OnChanged(EventArgs.Empty);
                            this.get_Points();
                        }
                        return false;
                    }
                case 2:
                    {
                        // An equal color leaves everything untouched and returns false.
                        if (!ColorPickerControl2.ColorsDiffer(ValueConverter.ToColor(value), StrokeColor, 585, 556))
                        {
                            return false;
                        }
                        if (this.HasMatrix)
                        {
                            this.OnInvalidated();
                        }
                        StrokeColor = ValueConverter.ToColor(value);
                        if (this.HasMatrix)
                        {
                            this.OnChanged(EventArgs.Empty);
                            this.get_Points();
                        }
                        return false;
                    }
            }
            if (Context != null && this.HasMatrix)
            {
                Context.Context.RequestRedraw();
            }
            return true;
        }

        /// <summary>
        /// Case 0 builds a list one longer than the library. The current pattern name goes at slot
        /// 0 and the library names follow in order. For example, with three library patterns the
        /// result is [current, p0, p1, p2]. When no pattern is set, slot 0 takes the name found
        /// under a fixed lookup string.
        /// </summary>
        public override object GetValue(int index)
        {
            switch (index)
            {
                case 0:
                    {
                        string[] sectionNames = new string[PatternLibrary.Instance.Count + 1];
                        int i = 1;
                        while (i < sectionNames.Length)
                        {
                            sectionNames[i] = PatternLibrary.Instance[i - 1].Name;
                            i++;
                        }
                        if (section != null)
                        {
                            sectionNames[0] = section.Name;
                        }
                        else
                        {
                            sectionNames[0] = PatternLibrary.Instance.FindSection(StringDecoder.DecodeString2(1906432715)).Name;
                        }
                        return sectionNames;
                    }
                case 1:
                    return this.HasCache;
                case 2:
                    return this.StrokeColor;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Display names for indices 0 to 2, plus one fixed name for any other index.
        /// </summary>
        public override string GetName(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString(540082110);
                case 1:
                    return StringDecoder.DecryptString(1890623691);
                case 2:
                    return StringDecoder.Decrypt(957506158);
                default:
                    return StringDecoder.DecodeString5(1434660460);
            }
        }

        /// <summary>
        /// Matches the three cases handled by GetValue and TryUpdate.
        /// </summary>
        public override int GetCount()
        {
            return 3;
        }

        /// <summary>
        /// Gives the one-element array {2} when HasCache is set and an empty array otherwise.
        /// </summary>
        public override int[] GetCounts()
        {
            if (this.HasCache)
            {
                return new int[1]
                {
                    2,
                };
            }
            return new int[0];
        }

        /// <summary>
        /// Gives {2} when HasCache is set and otherwise defers to the base.
        /// </summary>
        public override int[] GetSegmentIndices()
        {
            if (!this.HasCache)
            {
                return base.GetSegmentIndices();
            }
            return new int[1]
            {
                2,
            };
        }

        private void SetSectionByName(string name)
        {
            this.SetSection(PatternLibrary.Instance.FindSection(name));
        }

        /// <summary>
        /// Reacts only when the pattern reference changes. It lays out again before raising
        /// OnChanged, so listeners see the rebuilt fill.
        /// </summary>
        private void SetSection(FillPattern value)
        {
            if (this.section != value)
            {
                this.section = value;
                this.UpdateLayout();
                this.OnChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Recolors existing meshes in place. The skip flag makes the next UpdateLayout a no-op.
        /// </summary>
        protected override void ResetState()
        {
            this.skipNextLayout = true;
            this.get_Points();
        }

        /// <summary>
        /// Starts from empty bounds and stays empty when no routes exist. While the bounds are
        /// still empty, the first contour of a non-empty family seeds them, and every contour is
        /// then merged in by union.
        /// </summary>
        protected override void ComputeBounds()
        {
            this.Bounds = PririTra.Script.Face3D.GetEmptyBounds(628, 593);
            if (this.routes == null)
            {
                return;
            }
            for (int i = 0; i < this.routes.Length; i++)
            {
                if (ConfigSyncClient.IsRectEmpty(ref this.Bounds, 991, 996) && this.routes[i].Count > 0)
                {
                    this.Bounds = this.routes[i][0].ComputeBounds();
                }
                foreach (Contour contour in this.routes[i])
                {
                    this.Bounds = ControlEnabler.UnionRects(this.Bounds, contour.ComputeBounds(), 437, 469);
                }
            }
        }

        /// <summary>
        /// Turns loaded z-order values into items once, through the layer, which must be set by
        /// now. Ids that resolve to null are dropped by AddBoundary. The layout is rebuilt before
        /// the base refresh.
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
                this.AddBoundaries(list);
                this.pendingIds = null;
            }
            this.UpdateLayout();
            base.Refresh();
        }

        /// <summary>
        /// Skipped while suspended or loaded, or once after a recolor. Old meshes are released only
        /// when outlines exist, and that release also sizes the slot arrays to the current pattern.
        /// The build below runs only in that same case, so BuildMeshes always finds arrays of
        /// matching length.
        /// </summary>
        protected override void UpdateLayout()
        {
            if (this.isSuspended || this.IsLoaded)
            {
                return;
            }
            if (this.skipNextLayout)
            {
                this.skipNextLayout = false;
                return;
            }
            if (boundaries.Count > 0)
            {
                this.ReleaseMeshes();
            }
            this.RegroupBoundaries();
            if (!this.HasMatrix || boundaries.Count <= 0 || boundaryGroups.Count <= 0 || this.Layer == null)
            {
                return;
            }
            // Routes are built first because BuildMeshes reads them, and bounds come last because
            // they are computed from the routes.
            BuildRoutes();
            this.BuildMeshes();
            this.ComputeBounds();
        }

        /// <summary>
        /// Removes all existing highlight meshes and creates one for each stroke with at least two
        /// points, in the highlight color. Nothing is done while the item is loaded.
        /// </summary>
        protected void SyncPanels()
        {
            if (this.IsLoaded)
            {
                return;
            }
            foreach (ResourceHandle mesh in this.highlightMeshes)
            {
                this.Context.RemoveMesh(mesh);
            }
            this.highlightMeshes.Clear();
            foreach (PointList stroke in this.strokes)
            {
                if (stroke.Count > 1)
                {
                    this.highlightMeshes.Add(this.Context.CreateColoredMesh(stroke, DrawingItem.HighlightColor));
                }
            }
        }

        /// <summary>
        /// Unless loaded, it paints the highlight meshes and every built pattern mesh with
        /// CurrentColor while holding the item's lock. The lock is released only if it was actually
        /// taken. The skip flag is set in every case.
        /// </summary>
        protected void get_Points()
        {
            if (!this.IsLoaded)
            {
                bool lockTaken = false;
                try
                {
                    DrawingGroup.EnterLock(this, ref lockTaken, 343, 358);
                    foreach (ResourceHandle mesh in this.highlightMeshes)
                    {
                        this.Context.FillColor(mesh, this.CurrentColor);
                    }
                    // This loop is bounded by section.Count and by meshes, which was sized when it
                    // was last released, so a section changed without a release is no problem.
                    for (int i = 0; this.meshes != null && i < this.section.Count && i < this.meshes.Length; i++)
                    {
                        if (this.meshes[i] == null)
                        {
                            continue;
                        }
                        for (int j = 0; j < this.meshes[i].Count; j++)
                        {
                            this.Context.FillColor(this.meshes[i][j], this.CurrentColor);
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        FileInfoHelper.ExitLock(this, 758, 735);
                    }
                }
            }
            this.skipNextLayout = true;
        }

        /// <summary>
        /// Builds one contour list for each pattern entry from the chained outlines. Shifting is
        /// turned off when the only outline is a circle and allowed otherwise. Compact layout and
        /// centre alignment apply to every entry.
        /// </summary>
        private void BuildRoutes()
        {
            this.Bounds = PririTra.Script.Face3D.GetEmptyBounds(357, 320);
            this.routes = new List<Contour>[this.section.Count];
            RouteGenerator generator = new RouteGenerator();
            if (this.boundaries.Count == 1 && this.boundaries[0].Transform == ElementKind.Circle)
            {
                generator.SetAllowShift(false);
            }
            else
            {
                generator.SetAllowShift(true);
            }
            // The figures built from the chains are added to the generator's kept collection
            // before any entry is generated.
            generator.Kept().AddRange(this.BuildFigures(this.boundaryGroups, true));
            generator.SetCompactLayout(true);
            generator.SetAlignCenter(true);
            for (int i = 0; i < this.section.Count; i++)
            {
                // FillPattern spacing and step are stored in millimetres. For any non-millimetre
                // drawing they are divided by 25.4, so a 2.54 mm spacing becomes 0.1 inch.
                if (this.Layer.GetOwner().GetUnit() != TORVITRO.GraphicsUnit.Millimeter)
                {
                    this.routes[i] = generator.BuildBranchRoutes(this.section[i].GetSpacing() / 25.4, this.section[i].GetStep() / 25.4, this.section[i].GetAngle());
                }
                else
                {
                    this.routes[i] = generator.BuildBranchRoutes(this.section[i].GetSpacing(), this.section[i].GetStep(), this.section[i].GetAngle());
                }
            }
        }

        /// <summary>
        /// For each pattern entry, it removes and reuses that slot's meshes and outline lists, or
        /// creates them when missing. Each route figure is then split into dashed or solid paths,
        /// widened into an outline and uploaded as a mesh. The mesh list and the outline list grow
        /// together, so their indices stay paired.
        /// </summary>
        private void BuildMeshes()
        {
            for (int i = 0; i < this.section.Count; i++)
            {
                if (this.meshes[i] != null)
                {
                    foreach (ResourceHandle mesh in this.meshes[i])
                    {
                        this.Context.RemoveMesh(mesh);
                    }
                    this.meshes[i].Clear();
                }
                else
                {
                    this.meshes[i] = new List<ResourceHandle>();
                }
                if (this.outlines[i] != null)
                {
                    this.outlines[i].Clear();
                }
                else
                {
                    this.outlines[i] = new List<List<Point3D>>();
                }
                foreach (PointList figure in MeshExtensions.ToPointLists(this.routes[i]))
                {
                    OffsetPathBuilder builder = new OffsetPathBuilder();
                    // The offset comes from the view's pick tolerance, so it follows the current
                    // view.
                    builder.SetOffset(this.Context.Context.GetView().PickTolerance());
                    builder.SetClosed(true);
                    double[] dashes = (double[])ArrayCloner.Clone(this.section[i].GetPattern().DashPattern(), 399, 479);
                    double width = this.section[i].GetWidth();
                    // Dashes and width are converted from millimetres only for inch drawings. For
                    // example, a 0.5 width becomes about 0.0197.
                    if (this.Layer.GetOwner().GetUnit() == TORVITRO.GraphicsUnit.Inch)
                    {
                        for (int j = 0; j < dashes.Length; j++)
                        {
                            dashes[j] /= 25.4;
                        }
                        width /= 25.4;
                    }
                    // Paths are dashed only when the pattern is not solid.
                    List<Contour> paths = builder.BuildPaths(figure, dashes, !this.section[i].GetPattern().IsSolid());
                    foreach (Contour path in paths)
                    {
                        List<Point3D> outline = builder.BuildOutline(path, width);
                        ColoredVertex[] vertices = this.CreateControlPoints(outline);
                        // Outlines that give fewer than two vertices get no mesh and no stored
                        // outline.
                        if (vertices.Length <= 1)
                        {
                            continue;
                        }
                        ResourceHandle mesh = this.Context.CreatePointMesh(vertices.Length, this.Context.Context.GetVertexFormat(), false);
                        this.Context.SetVertexData<ColoredVertex>(mesh, vertices);
                        this.meshes[i].Add(mesh);
                        this.outlines[i].Add(outline);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the same dashed paths as BuildMeshes, with the same inch conversion of dashes,
        /// but without widening or meshes. It needs routes to be set.
        /// </summary>
        public List<Contour> Rotation
        {
            get
            {
                List<Contour> result = new List<Contour>();
                for (int i = 0; i < this.routes.Length; i++)
                {
                    foreach (PointList figure in MeshExtensions.ToPointLists(this.routes[i]))
                    {
                        OffsetPathBuilder builder = new OffsetPathBuilder();
                        builder.SetOffset(this.Context.Context.GetView().PickTolerance());
                        builder.SetClosed(true);
                        double[] dashes = (double[])ArrayCloner.Clone(this.section[i].GetPattern().DashPattern(), 275, 323);
                        if (this.Layer.GetOwner().GetUnit() == TORVITRO.GraphicsUnit.Inch)
                        {
                            for (int j = 0; j < dashes.Length; j++)
                            {
                                dashes[j] /= 25.4;
                            }
                        }
                        result.AddRange(builder.BuildPaths(figure, dashes, !this.section[i].GetPattern().IsSolid()));
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Removes every built mesh and clears both slot arrays. It then allocates fresh arrays
        /// sized to the current pattern, so afterwards each slot exists and is null. A two-entry
        /// pattern, for example, leaves two empty slots in each array.
        /// </summary>
        private void ReleaseMeshes()
        {
            if (this.outlines != null)
            {
                for (int i = 0; i < this.meshes.Length; i++)
                {
                    if (this.meshes[i] == null)
                    {
                        continue;
                    }
                    foreach (ResourceHandle mesh in this.meshes[i])
                    {
                        this.Context.RemoveMesh(mesh);
                    }
                    this.meshes[i].Clear();
                    this.meshes[i] = null;
                }
            }
            if (this.outlines != null)
            {
                for (int i = 0; i < this.outlines.Length; i++)
                {
                    if (this.outlines[i] != null)
                    {
                        this.outlines[i].Clear();
                        this.outlines[i] = null;
                    }
                }
            }
            this.outlines = new List<List<Point3D>>[this.section.Count];
            this.meshes = new List<ResourceHandle>[this.section.Count];
        }

        /// <summary>
        /// With a matrix, nothing happens unless the bounds meet the default visible rectangle. A
        /// zoom change calls Reset2 once if any entry is at least 0.7 wide. Entries wider than 0.7
        /// draw as triangle lists and the rest as line lists, so exactly 0.7 triggers the reset but
        /// still draws as lines. Without a matrix, only the highlight meshes switch to line strips.
        /// </summary>
        public override void Refresh2()
        {
            Rect visible = DrawingItem.DefaultBounds;

            if (this.HasMatrix)
            {
                if (!XamlGeneratedNamespace.GeneratedInternalTypeHelper.RectsIntersect(ref visible, this.Bounds, 753, 728))
                {
                    return;
                }
                if (this.Zoom != this.Context.Context.GetView().GetZoom())
                {
                    this.Zoom = this.Context.Context.GetView().GetZoom();
                    for (int i = 0; i < this.section.Count; i++)
                    {
                        if (this.section[i].GetWidth() >= 0.7)
                        {
                            this.Reset2();
                            break;
                        }
                    }
                }
                if (this.meshes == null)
                {
                    return;
                }
                for (int i = 0; i < this.section.Count; i++)
                {
                    int indexRange = this.Context.Context.GetLineListType();
                    if (this.section[i].GetWidth() > 0.7)
                    {
                        indexRange = this.Context.Context.GetTriangleListType();
                    }
                    if (this.meshes[i] == null)
                    {
                        continue;
                    }
                    for (int j = 0; j < this.meshes[i].Count; j++)
                    {
                        if (!this.meshes[i][j].IsDisposed())
                        {
                            this.Context.SetIndexRange(this.meshes[i][j], indexRange);
                        }
                    }
                }
                return;
            }
            foreach (ResourceHandle mesh in this.highlightMeshes)
            {
                this.Context.SetIndexRange(mesh, this.Context.Context.GetLineStripType());
            }
        }

        /// <summary>
        /// Draws nothing when the bounds miss the clip rectangle. Entries narrower than 0.7 draw
        /// their outlines as lines, using a pen whose width is converted from millimetres. Wider
        /// entries read each outline as a triangle list and fill one polygon per three points.
        /// </summary>
        public override void Render(XGraphics graphics, TORVITRO.GraphicsUnit unit, double scale, Rect clip)
        {
            this.Canvas = graphics;
            if (!XamlGeneratedNamespace.GeneratedInternalTypeHelper.RectsIntersect(ref clip, this.Bounds, 395, 418))
            {
                return;
            }
            for (int i = 0; i < this.outlines.Length; i++)
            {
                if (this.outlines[i] == null)
                {
                    continue;
                }
                if (this.section[i].GetWidth() < 0.7)
                {
                    XPen pen = new XPen(ColorFactory.FromArgb(Gauge.GetAlpha(ref this.StrokeColor, 216, 176), ColorChannelReader.GetRed(ref this.StrokeColor, 543, 515), ConcaveSurface.GetGreen(ref this.StrokeColor, 1002, 923), PririTra.Script.Polygon3D.GetBlue(ref this.StrokeColor, 245, 252), 402, 407), Vector3Extensions.ToDouble(SceneRenderer.MillimeterToXUnit(this.section[i].GetWidth(), 704, 662), 260, 332));
                    foreach (List<Point3D> outline in this.outlines[i])
                    {
                        if (outline.Count <= 0)
                        {
                            continue;
                        }
                        XPoint[] points = new XPoint[outline.Count];
                        int n = 0;
                        foreach (Point3D point in outline)
                        {
                            Point3D current = point;
                            points[n++] = this.ToPageCoords(CurvePath.ExtractX(ref current, 152, 253), ImageLibrary.GetY(ref current, 8, 95), unit, scale);
                        }
                        // An outline whose first and last page points are equal is drawn as one
                        // closed shape. Any other outline is drawn one segment at a time.
                        if (NaNHelper.PointsEqual(points[0], points[points.Length - 1], 747, 663))
                        {
                            ChainSegment.DrawOutline(graphics, pen, points, 909, 926);
                        }
                        else
                        {
                            for (int j = 0; j < points.Length - 1; j++)
                            {
                                ValueEditor.DrawConnector(graphics, pen, points[j], points[j + 1], 94, 24);
                            }
                        }
                    }
                }
                else
                {
                    XSolidBrush brush = new XSolidBrush(ColorFactory.FromArgb(Gauge.GetAlpha(ref this.StrokeColor, 577, 553), ColorChannelReader.GetRed(ref this.StrokeColor, 422, 442), ConcaveSurface.GetGreen(ref this.StrokeColor, 29, 108), PririTra.Script.Polygon3D.GetBlue(ref this.StrokeColor, 586, 579), 749, 744));
                    foreach (List<Point3D> triangles in this.outlines[i])
                    {
                        for (int k = 0; k < triangles.Count; k += 3)
                        {
                            XPoint[] triangle = new XPoint[3];
                            Point3D first = triangles[k];
                            triangle[0] = this.ToPageCoords(CurvePath.ExtractX(ref first, 884, 785), ImageLibrary.GetY(ref first, 800, 887), unit, scale);
                            Point3D second = triangles[k + 1];
                            triangle[1] = this.ToPageCoords(CurvePath.ExtractX(ref second, 232, 141), second.Y, unit, scale);
                            Point3D third = triangles[k + 2];
                            triangle[2] = this.ToPageCoords(third.X, third.Y, unit, scale);
                            graphics.DrawPolygon(brush, triangle, XFillMode.Winding);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles four keys: the mirror flag, the pattern, the outline ids and the routes. A
        /// loaded pattern is swapped for the library entry of the same name when one exists, and is
        /// otherwise added to the library and used.
        /// </summary>
        protected override void OnLoadProperty(BinaryReader reader, string key, DrawingDocument document)
        {
            if (key != null)
            {
                if (ArcSegment.StringsEqual(key, StringDecoder.ResolveString(1017064591), 95, 45))
                {
                    this.isMirrored = ElementList.ReadFlag(reader, 773, 813);
                }
                else if (ArcSegment.StringsEqual(key, StringDecoder.DecodeString5(1434660403), 780, 894))
                {
                    FillPattern loaded = new FillPattern();
                    loaded.Read(reader);
                    if (PatternLibrary.Instance.FindSection(loaded.Name) != null)
                    {
                        this.SetSection(PatternLibrary.Instance.FindSection(loaded.Name));
                    }
                    else
                    {
                        PatternLibrary.Instance.Add(loaded);
                        this.SetSection(loaded);
                    }
                }
                else if (ArcSegment.StringsEqual(key, StringDecoder.DecodeString6(224054167), 47, 93))
                {
                    // Only the ids are kept here. They become items in Refresh, once the layer can
                    // look them up.
                    this.pendingIds = new int[ReadCount(reader, 322, 342)];
                    for (int i = 0; i < this.pendingIds.Length; i++)
                    {
                        this.pendingIds[i] = Polyline3D.ReadInteger(reader, 435, 423);
                    }
                }
                else if (ArcSegment.StringsEqual(key, StringDecoder.DecryptString2(687115647), 379, 265))
                {
                    this.routes = new List<Contour>[ReadCount(reader, 678, 690)];
                    for (int i = 0; i < this.routes.Length; i++)
                    {
                        this.routes[i] = new List<Contour>();
                        MeshExtensions.ReadElements(this.routes[i], reader);
                    }
                }
            }
            // Runs on every call, whatever the key, so documents older than version 2005 always
            // end up mirrored.
            if (DrawingDocument.Version < 2005u)
            {
                this.isMirrored = true;
            }
        }

        /// <summary>
        /// Rejects negative counts and, on seekable streams, counts larger than the bytes left. For
        /// example, a count of 50 with 10 bytes left throws InvalidDataException. On non-seekable
        /// streams only the sign is checked.
        /// </summary>
        private static int ReadCount(BinaryReader reader, int key1, int key2)
        {
            int count = Polyline3D.ReadInteger(reader, key1, key2);
            Stream stream = reader.BaseStream;
            if (count < 0 || (stream.CanSeek && count > stream.Length - stream.Position))
            {
                throw new InvalidDataException();
            }
            return count;
        }

        /// <summary>
        /// Writes, in order: the mirror flag, a label and the pattern, then the outline count
        /// followed by each outline's ZOrder, then the route count and each route list. Routes must
        /// exist by the time this is called.
        /// </summary>
        protected override void OnSave(BinaryWriter writer)
        {
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString5(1434660407), this.isMirrored);
            RouteGenerator.WriteLabel(writer, StringDecoder.ResolveString(1017064590), 950, 954);
            this.section.Write(writer);
            BinaryHelper.WriteInt(writer, StringDecoder.DecodeString5(1434660396), this.boundaries.Count);
            foreach (DrawingItem item in this.boundaries)
            {
                PrioritizedPlacement.WriteInt(writer, item.ZOrder, 171, 228);
            }
            BinaryHelper.WriteInt(writer, StringDecoder.DecodeString3(1540053479), this.routes.Length);
            for (int i = 0; i < this.routes.Length; i++)
            {
                MeshExtensions.WriteElements(this.routes[i], writer);
            }
        }

        /// <summary>
        /// Clears the pending flag, so only changes flagged while suspended lead to a layout on
        /// Resume.
        /// </summary>
        public void Suspend()
        {
            this.isSuspended = true;
            this.hasPendingChanges = false;
        }

        /// <summary>
        /// Lays out again only if a layer handler flagged a change during the suspension, then
        /// clears the flag.
        /// </summary>
        public void Resume()
        {
            this.isSuspended = false;
            if (this.hasPendingChanges)
            {
                this.UpdateLayout();
            }
            this.hasPendingChanges = false;
        }

        // The batch slots of IEntityContainer are Suspend and Resume.
        void IEntityContainer.BeginBatch()
        {
            this.Suspend();
        }

        void IEntityContainer.EndBatch()
        {
            this.Resume();
        }

        /// <summary>
        /// Returns the live chain list, which RegroupBoundaries replaces with a new object when it
        /// runs with a matrix.
        /// </summary>
        public List<List<DrawingItem>> Anchor
        {
            get { return this.boundaryGroups; }
        }

        /// <summary>
        /// Runs once before the type is first used, so StringDecoder is initialized before any
        /// constructor or member calls it.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        static HatchItem()
        {
            StringDecoder.Initialize();
        }

        internal static void SetHandshake(SerialPort port, Handshake handshake, int key1, int key2)
        {
            port.Handshake = handshake;
        }

        internal static void SetCreator(PdfDocumentInformation information, string creator, int key1, int key2)
        {
            information.Creator = creator;
        }
    }
}
