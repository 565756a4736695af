/*
 * Collects path elements as children of one group, splits them into connected branches and, for
 * each entry of the current route profile, lays the branches out into outline polygons that are
 * stroked into meshes for screen rendering and into point lists for PDF drawing. The route entry
 * count sizes the outlines, meshPoints and meshModels arrays, and entry i of each array belongs to
 * route entry i. UpdateLayout is the main rebuild path: ReleaseModels reallocates the arrays,
 * BuildBranches regroups the children, BuildMeshes fills the outlines, BuildModels strokes them
 * and ComputeBounds2 unions their bounds. Event handlers on the children's layers mark an update
 * as pending, which Resume consumes, and Suspend and Resume are also what the IChartContainer
 * Commit and Revert calls map to. Children are saved by their z-order values and resolved back
 * into elements through FindById when geometry is refreshed after loading.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Media.Media3D;

    using TORVITRO;

    using PdfSharp.Drawing;

    /// <summary>
    /// A Group of CadElements.
    /// </summary>
    public class MeshGroup : PathNode, IChartContainer
    {
        /// <summary>
        /// The route profile applied to the branches.
        /// </summary>
        private Route route;

        /// <summary>
        /// All child elements.
        /// </summary>
        private List<PathNode> children;

        /// <summary>
        /// The connected branches built from the child elements.
        /// </summary>
        private List<List<PathNode>> branches;

        /// <summary>
        /// The outlines laid out per route entry.
        /// </summary>
        private List<Polygon2>[] outlines;

        /// <summary>
        /// The mesh points per route entry.
        /// </summary>
        private List<List<Point3D>>[] meshPoints;

        /// <summary>
        /// The render models per route entry.
        /// </summary>
        private List<BufferSlice>[] meshModels;

        /// <summary>
        /// Flag passed on when splitting the children into branches.
        /// </summary>
        private bool splitByReference;

        /// <summary>
        /// The child ids read from the file.
        /// </summary>
        private int[] childIds;

        /// <summary>
        /// The tube models for rendering.
        /// </summary>
        private List<BufferSlice> tubeModels;

        /// <summary>
        /// The generated tubes.
        /// </summary>
        private List<Polyline3D> tubes;

        /// <summary>
        /// The layers whose events are handled.
        /// </summary>
        private List<Layer3> hostLayers;

        /// <summary>
        /// Whether updates are suspended.
        /// </summary>
        private bool suspended;

        /// <summary>
        /// Whether an update is pending.
        /// </summary>
        private bool updatePending;

        /// <summary>
        /// Flag copied along with the group.
        /// </summary>
        private bool generateBranches;

        /// <summary>
        /// Whether the next layout update is skipped.
        /// </summary>
        private bool skipNextLayout;

        /// <summary>
        /// Sets the flag used when splitting the children into branches.
        /// </summary>
        /// <param name="value">The flag value.</param>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetEnabled3(bool value)
        {
            // The flag is read only when BuildBranches passes it to PathNode.SplitPaths and when
            // the group is saved, so a new value affects the branches only after the next rebuild.
            this.splitByReference = value;
        }

        /// <summary>
        /// Gets whether or not the group has no children.
        /// </summary>
        /// <returns>Whether or not the group has no children.</returns>
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsInitialized()
        {
            // Returns true exactly when the child list is empty, so it turns false as soon as one
            // child passes the AddChild filters.
            return this.children.Count == 0;
        }

        /// <summary>
        /// Gets the child elements.
        /// </summary>
        /// <returns>The child elements.</returns>
        [System.Runtime.CompilerServices.SpecialName]
        public List<PathNode> IsRedrawPending()
        {
            // Returns the live child list itself, so anything added to it directly skips the
            // AddChild filters and the duplicate check.
            return this.children;
        }

        /// <summary>
        /// Initializes a new instance of the MeshGroup class.
        /// </summary>
        /// <param name="name">The name of the element.</param>
        /// <param name="style">The buffer manager of the element.</param>
        /// <param name="attach">Passed on to the base element.</param>
        public MeshGroup(string name, BufferManager style, bool attach = true)
            : base(name, style, attach)
        {
            // The element starts with the device's default technique as its Index and is marked as
            // a group that takes no part in hit testing.
            this.Index = style.Device2().DefaultTechnique();
            this.Anchor = ElementKind.Group;
            this.CanHitTest = false;
            // Only when the name equals this exact literal is it replaced, by a translated caption
            // followed by " type " and the value returned from CadObject.IncrementLiveCount.
            if (this.Name == "voltatlankapucsnalkul")
            {
                this.Name = DocumentManager.Catalog.Translate(StringDecoder.DecodeString3(1596659293)) + " type " + CadObject.IncrementLiveCount().ToString();
            }

            this.children = new List<PathNode>();
            this.branches = new List<List<PathNode>>();
            // The initial route is whatever the profile collection returns for the empty name, and
            // GetValue copes with a null route.
            this.route = ProfileCollection.Instance.FindByName("");
            this.tubeModels = new List<BufferSlice>();
            this.tubes = new List<Polyline3D>();
            this.hostLayers = new List<Layer3>();
            this.generateBranches = true;
        }

        /// <summary>
        /// Used to clone the group.
        /// </summary>
        /// <param name="attach">Passed on to the new group.</param>
        /// <returns>The new group.</returns>
        protected override object CreateInstance(bool attach = true)
        {
            // The copy shares this group's route and child element objects rather than duplicating
            // them, and the children pass through AddChild so the same filters apply. The layers
            // are listed for the copy, but no handlers of the copy are subscribed to them here.
            MeshGroup copy = new MeshGroup("can", this.Style, attach);

            copy.generateBranches = this.generateBranches;

            copy.route = this.route;
            copy.splitByReference = this.splitByReference;
            foreach (PathNode child in this.children)
            {
                copy.AddChild(child);
            }

            copy.hostLayers.AddRange(this.hostLayers);
            return copy;
        }

        /// <summary>
        /// Updates a copy of the element.
        /// </summary>
        /// <param name="source">The element copy.</param>
        protected override void OnCopied(PathNode source)
        {
            // Sources that are not MeshGroups leave this element unchanged.
            if (!(source is MeshGroup))
            {
                return;
            }

            MeshGroup group = (MeshGroup)source;
            this.route = group.route;
            this.generateBranches = group.generateBranches;
            this.splitByReference = group.splitByReference;
            // Children are appended to any existing ones, and AddChild skips duplicates, so
            // copying from the same source twice does not double the list.
            foreach (PathNode child in group.children)
            {
                this.AddChild(child);
            }
        }

        /// <summary>
        /// Disposes the group.
        /// </summary>
        public override void Dispose()
        {
            // ReleaseModels frees the per-route meshes and also reallocates empty arrays sized to
            // the route. The tube meshes are handed back to the buffer manager separately before
            // the base element is disposed.
            this.ReleaseModels();
            if (this.tubeModels != null)
            {
                foreach (BufferSlice model in this.tubeModels)
                {
                    this.Style.ReleaseMesh(model);
                }

                this.tubeModels.Clear();
            }

            base.Dispose();
        }

        /// <summary>
        /// Used to clone the element.
        /// </summary>
        /// <returns>The new element.</returns>
        protected override PathNode CreateEmpty()
        {
            return new MeshGroup("ianeesanmalni", this.Style);
        }

        /// <summary>
        /// Used to add a list of child elements.
        /// </summary>
        /// <param name="items">The list of child elements to add.</param>
        public void AddChildren(List<PathNode> items)
        {
            // Each item is filtered by AddChild, then the branches are rebuilt once for the whole
            // batch. Tubes are regenerated and their meshes recreated only when at least one
            // branch results.
            foreach (PathNode item in items)
            {
                this.AddChild(item);
            }

            // BuildBranches returns early while the element is not Initialized, so the children
            // are kept but the branches and tubes stay as they were until a later layout update.
            this.BuildBranches();

            if (this.branches.Count > 0)
            {
                this.tubes = this.BuildSegments(this.branches);
                this.FlushPending();
            }
        }

        /// <summary>
        /// Same as AddChildren, including the branch rebuild and tube refresh.
        /// </summary>
        public void SetItems(List<PathNode> items)
        {
            this.AddChildren(items);
        }

        /// <summary>
        /// Used to add a child element.
        /// </summary>
        /// <param name="item">The child element to add.</param>
        public void AddChild(PathNode item)
        {
            // Rejects null and every element kind that cannot form a path: None, Label, Group,
            // Dimension, Image, Hatch and Mesh. Adding another MeshGroup is therefore silently
            // ignored. No branch rebuild happens here, so callers must go through AddChildren or
            // UpdateLayout for the change to show.
            if (item == null)
            {
                return;
            }

            if (item.GetAnchor() == ElementKind.None)
            {
                return;
            }

            if (item.GetAnchor() == ElementKind.Label)
            {
                return;
            }

            if (item.GetAnchor() == ElementKind.Group)
            {
                return;
            }

            if (item.GetAnchor() == ElementKind.Dimension)
            {
                return;
            }

            if (item.GetAnchor() == ElementKind.Image)
            {
                return;
            }

            if (item.GetAnchor() == ElementKind.Hatch)
            {
                return;
            }

            if (item.GetAnchor() == ElementKind.Mesh)
            {
                return;
            }

            // Duplicates are checked with List.Contains, so the same element added twice is stored
            // once.
            if (this.children.Contains(item))
            {
                return;
            }

            this.children.Add(item);
        }

        /// <summary>
        /// Attaches the handlers to the layers of all branch elements.
        /// </summary>
        private void AttachBranchHandlers()
        {
            // Subscribes to the layer of every node in every branch, and AttachHandlers makes sure
            // each layer is subscribed only once.
            foreach (List<PathNode> branch in this.branches)
            {
                foreach (PathNode node in branch)
                {
                    this.AttachHandlers(node);
                }
            }
        }

        /// <summary>
        /// Removes all handlers from the layers.
        /// </summary>
        private void DetachPointHandlers()
        {
            // All three handlers are removed from each recorded layer and the list is emptied.
            // BuildBranches calls this before reattaching, because AttachHandlers only checks the
            // list, so skipping the detach would subscribe the same layer twice.
            foreach (Layer3 layer in this.hostLayers)
            {
                layer.Removed -= new ChangeHandler2(this.OnItemRemoved);
                layer.Replaced -= new ChangeHandler2(this.OnItemReplaced);
                layer.Changed -= new ChangeHandler2(this.OnItemsChanged);
            }

            this.hostLayers.Clear();
        }

        /// <summary>
        /// Attaches the handlers to the layer of a child element.
        /// </summary>
        /// <param name="node">The element whose layer is handled.</param>
        private void AttachHandlers(PathNode node)
        {
            if (node == null)
            {
                return;
            }

            // Nodes that are not placed on a layer have no events to watch and are skipped.
            if (node.GetHostCanvas() == null)
            {
                return;
            }

            // A layer already in the list is not subscribed again, so one event runs each handler
            // only once for this group.
            if (this.hostLayers.Contains(node.GetHostCanvas()))
            {
                return;
            }

            Layer3 layer = node.GetHostCanvas();
            this.hostLayers.Add(layer);
            layer.Removed += new ChangeHandler2(this.OnItemRemoved);
            layer.Replaced += new ChangeHandler2(this.OnItemReplaced);
            layer.Changed += new ChangeHandler2(this.OnItemsChanged);
        }

        /// <summary>
        /// Handles the removal of an element.
        /// </summary>
        /// <param name="sender">The sender, not used.</param>
        /// <param name="e">The event arguments, contains the removed element.</param>
        private void OnItemRemoved(object sender, ShapeEventArgs e)
        {
            // Nodes are matched by z-order, the same value that WriteExtra saves as the child id.
            // In each branch the first match is removed, and the break means at most one node per
            // branch goes. The rebuild is deferred: only updatePending is set, and Resume consumes
            // it.
            foreach (List<PathNode> branch in this.branches)
            {
                for (int i = 0; i < branch.Count; i++)
                {
                    PathNode node = branch[i];
                    if (node.GetZOrder() != e.GetShape().GetZOrder())
                    {
                        continue;
                    }

                    branch.Remove(node);
                    // When the removed shape was itself a child, the first remaining node of its
                    // branch is promoted to a child so the branch is still represented when the
                    // branches are next split.
                    if (this.children.Contains(e.GetShape()))
                    {
                        this.children.Remove(e.GetShape());

                        if (branch.Count > 0 && !this.children.Contains(branch[0]))
                        {
                            this.children.Add(branch[0]);
                        }
                    }

                    this.updatePending = true;
                    break;
                }
            }

            // Once the last child is gone and the group sits on a canvas, the pending update is
            // dropped, all layer subscriptions are removed and the group detaches itself from its
            // canvas.
            if (this.children.Count == 0 && this.GetHostCanvas() != null)
            {
                this.updatePending = false;
                this.DetachPointHandlers();
                this.GetHostCanvas().Detach(this);
            }
        }

        /// <summary>
        /// Handles the replacement of an element.
        /// </summary>
        /// <param name="sender">The sender, not used.</param>
        /// <param name="e">The event arguments, contains the replaced element.</param>
        private void OnItemReplaced(object sender, ShapeEventArgs e)
        {
            // Once an update is pending, further replacements add nothing, because the rebuild
            // covers them anyway.
            if (this.updatePending)
            {
                return;
            }

            foreach (List<PathNode> branch in this.branches)
            {
                foreach (PathNode node in branch)
                {
                    // A replaced shape only marks the group as pending. The break leaves the
                    // current branch, but the outer loop still scans the remaining branches.
                    if (node.GetZOrder() == e.GetShape().GetZOrder())
                    {
                        this.updatePending = true;
                        break;
                    }
                }
            }

            // The same cleanup as after a removal: an empty group on a canvas unsubscribes and
            // detaches itself.
            if (this.children.Count == 0 && this.GetHostCanvas() != null)
            {
                this.updatePending = false;
                this.DetachPointHandlers();
                this.GetHostCanvas().Detach(this);
            }
        }

        /// <summary>
        /// Handles a change of several elements.
        /// </summary>
        /// <param name="sender">The sender, not used.</param>
        /// <param name="e">The event arguments, contains the changed elements.</param>
        private void OnItemsChanged(object sender, ShapeEventArgs e)
        {
            // Applies the removal logic to every shape in the event. There is no break, so the
            // scan continues through the rest of the branch after a match.
            foreach (List<PathNode> branch in this.branches)
            {
                List<PathNode> shapes = e.GetShapes();

                foreach (PathNode shape in shapes)
                {
                    for (int i = 0; i < branch.Count; i++)
                    {
                        PathNode node = branch[i];
                        if (node.GetZOrder() != shape.GetZOrder())
                        {
                            continue;
                        }

                        branch.Remove(node);
                        // As with a single removal, a removed child is replaced in the child list
                        // by its branch's first remaining node.
                        if (this.children.Contains(shape))
                        {
                            this.children.Remove(shape);

                            if (branch.Count > 0 && !this.children.Contains(branch[0]))
                            {
                                this.children.Add(branch[0]);
                            }
                        }

                        this.updatePending = true;
                    }
                }
            }

            // An empty group on a canvas clears the pending flag, unsubscribes and detaches
            // itself.
            if (this.children.Count == 0 && this.GetHostCanvas() != null)
            {
                this.updatePending = false;
                this.DetachPointHandlers();
                this.GetHostCanvas().Detach(this);
            }
        }

        /// <summary>
        /// Generates the connected branches from the child elements.
        /// </summary>
        private void BuildBranches()
        {
            // Before the element is Initialized the existing branches and layer subscriptions are
            // left untouched.
            if (!this.Initialized)
            {
                return;
            }

            // Handlers are detached before the branches are replaced because the set of watched
            // layers comes from the branch nodes. With no children the branches stay empty and no
            // layer is watched.
            this.DetachPointHandlers();
            this.branches.Clear();
            if (this.children.Count > 0)
            {
                this.branches = PathNode.SplitPaths(this.children, this.splitByReference);
            }

            this.AttachBranchHandlers();
        }

        /// <summary>
        /// Updates the properties.
        /// </summary>
        /// <param name="index">The property to update.</param>
        /// <param name="value">The value of the property.</param>
        /// <returns>Whether or not a redraw was requested.</returns>
        public override bool Invalidate(int index, object value)
        {
            // Property 0 expects an array whose element 0 is a route name, matching the string
            // array GetValue returns. Properties 1 and 2 notify and recolor on their own and
            // return false. Property 0 and unknown indices fall through to a redraw request and
            // return true.
            switch (index)
            {
                case 0:
                    string name = (string)((Array)value).GetValue(0);
                    this.SetRouteByName(name);
                    break;
                case 1:
                    // An unchanged value returns at once without any notification.
                    if (this.IsEnabled == (bool)value)
                    {
                        return false;
                    }

                    // NotifyRedrawn runs before the state changes and OnChanged runs after it.
                    // GetViewBounds then recolors the models and sets skipNextLayout, so the next
                    // layout pass does not rebuild the geometry.
                    if (this.Initialized)
                    {
                        this.NotifyRedrawn();
                    }

                    this.IsEnabled = (bool)value;
                    // Toggling property 1 also resets the fill color to the host canvas's fill
                    // color when the group is on a canvas.
                    if (this.GetHostCanvas() != null)
                    {
                        this.FillColor = this.GetHostCanvas().FillColor;
                    }

                    if (this.Initialized)
                    {
                        this.OnChanged(EventArgs.Empty);
                        this.GetViewBounds();
                    }

                    return false;
                case 2:
                    // The incoming value is converted with AlignmentHelper.ToColor both for the
                    // comparison and for the assignment.
                    if (AlignmentHelper.ToColor(value) == this.FillColor)
                    {
                        return false;
                    }

                    if (this.Initialized)
                    {
                        this.NotifyRedrawn();
                    }

                    this.FillColor = AlignmentHelper.ToColor(value);
                    if (this.Initialized)
                    {
                        this.OnChanged(EventArgs.Empty);
                        this.GetViewBounds();
                    }

                    return false;
                default:
                    break;
            }

            // A redraw is requested only when a buffer manager exists and the element is
            // Initialized.
            if (this.Style != null && this.Initialized)
            {
                this.Style.Device2().RequestRedraw();
            }

            return true;
        }

        /// <summary>
        /// Gets the value of a property.
        /// </summary>
        /// <param name="index">The property to get.</param>
        /// <returns>The value of the property.</returns>
        public override object GetValue(int index)
        {
            switch (index)
            {
                case 0:
                    // Slot 0 holds the current route name and slots 1 to n list every profile name
                    // in collection order. For example, with profiles A and B and route B the
                    // result is [B, A, B]. Invalidate reads slot 0 back.
                    string[] names = new string[ProfileCollection.Instance.Count + 1];
                    int i;
                    for (i = 1; i < names.Length; i++)
                    {
                        names[i] = ProfileCollection.Instance[i - 1].Name;
                    }

                    if (this.route == null)
                    {
                        names[0] = ProfileCollection.Instance.FindByName("").Name;
                    }
                    else
                    {
                        names[0] = this.route.Name;
                    }

                    return names;
                case 1:
                    return this.IsEnabled;
                case 2:
                    return this.FillColor;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the name of a property.
        /// </summary>
        /// <param name="index">The property to get.</param>
        /// <returns>The name of the property.</returns>
        public override string GetLabel(int index)
        {
            // Labels are fixed per index. Index 0 has an empty label and unknown indices get ".".
            switch (index)
            {
                case 0:
                    return "";
                case 1:
                    return "tűpontok";
                case 2:
                    return "csoport";
                default:
                    return ".";
            }
        }

        /// <summary>
        /// Gets the number of properties.
        /// </summary>
        /// <returns>The number of properties.</returns>
        public override int GetCount()
        {
            // Three properties, indices 0 to 2, matching GetValue, GetLabel and Invalidate.
            return 3;
        }

        /// <summary>
        /// Gets the property indices.
        /// </summary>
        /// <returns>The property indices.</returns>
        public override int[] GetIndices()
        {
            // Only index 2 is listed, and only while property 1 is true. Otherwise the result is
            // an empty array.
            if (this.IsEnabled)
            {
                return new int[] { 2 };
            }
            else
            {
                return new int[0];
            }
        }

        /// <summary>
        /// Gets the property flags.
        /// </summary>
        /// <returns>The property flags.</returns>
        public override int[] GetFlags()
        {
            // While property 1 is false, a single flag of value 2 replaces the base flags.
            if (this.IsEnabled)
            {
                return base.GetFlags();
            }

            int[] flags = new int[1];
            flags[0] = 2;
            return flags;
        }

        /// <summary>
        /// Sets the current route.
        /// </summary>
        /// <param name="name">The name of the route to set.</param>
        private void SetRouteByName(string name)
        {
            // The name is resolved through the profile collection and handled like a direct route
            // assignment.
            this.SetRoute(ProfileCollection.Instance.FindByName(name));
        }

        /// <summary>
        /// Sets the current route.
        /// </summary>
        /// <param name="value">The route to set.</param>
        private void SetRoute(Route value)
        {
            // Assigning the same route object does nothing.
            if (value == this.route)
            {
                return;
            }

            this.route = value;
            // The skip flag is cleared first so a skip left by GetViewBounds or PrepareUpdate
            // cannot swallow this rebuild. The layout is then redone for the new route's entries,
            // and listeners are notified.
            this.skipNextLayout = false;
            this.UpdateLayout();
            this.OnChanged(EventArgs.Empty);
        }

        protected override void PrepareUpdate()
        {
            // Together with GetViewBounds, which sets the same flag, this makes the next
            // UpdateLayout only recolor the existing models rather than rebuild them.
            this.skipNextLayout = true;
            this.GetViewBounds();
        }

        /// <summary>
        /// Bounds become the union of every outline polygon across all route entries, seeded with
        /// the first polygon found. Without outlines the bounds stay empty.
        /// </summary>
        protected override void ComputeBounds2()
        {
            this.Bounds = Rect.Empty;
            if (this.outlines == null)
            {
                return;
            }

            for (int i = 0; i < this.outlines.Length; i++)
            {
                if (this.Bounds.IsEmpty && this.outlines[i].Count > 0)
                {
                    this.Bounds = this.outlines[i][0].ComputeBounds();
                }

                foreach (Polygon2 outline in this.outlines[i])
                {
                    this.Bounds = Rect.Union(this.Bounds, outline.ComputeBounds());
                }
            }
        }

        /// <summary>
        /// Resolves the children read from the file and updates the group.
        /// </summary>
        protected override void RefreshGeometry()
        {
            // Ids read from the file are resolved on the host canvas, and unresolved ids that come
            // back null are dropped by AddChild. Clearing childIds afterwards makes the resolution
            // run only once.
            if (this.childIds != null)
            {
                List<PathNode> items = new List<PathNode>();
                for (int i = 0; i < this.childIds.Length; i++)
                {
                    items.Add(this.GetHostCanvas().FindById(this.childIds[i], true));
                }

                this.AddChildren(items);
                this.childIds = null;
            }

            // The layout is rebuilt after the children are in place, then the base refresh runs.
            this.UpdateLayout();
            base.RefreshGeometry();
        }

        /// <summary>
        /// Rebuilds the branches and meshes.
        /// </summary>
        protected override void UpdateLayout()
        {
            // The rebuild is held back while suspended or batching. A set skipNextLayout flag is
            // consumed here, so it cancels exactly one call.
            if (this.suspended)
            {
                return;
            }

            if (this.IsBatching)
            {
                return;
            }

            if (this.skipNextLayout)
            {
                this.skipNextLayout = false;
                return;
            }

            // ReleaseModels also allocates fresh meshPoints and meshModels arrays sized to the
            // current route. BuildModels indexes them by route entry, so this must precede it.
            if (this.children.Count > 0)
            {
                this.ReleaseModels();
            }

            this.BuildBranches();
            // When there is nothing to lay out, or no canvas to read the unit from, the method
            // stops. The outlines and Bounds then keep their previous values.
            if (!this.Initialized || this.children.Count <= 0 || this.branches.Count <= 0 || this.GetHostCanvas() == null)
            {
                return;
            }

            // The order matters: BuildMeshes clears Bounds and fills the outlines, BuildModels
            // strokes those outlines, and ComputeBounds2 recomputes Bounds from them.
            this.BuildMeshes();
            this.BuildModels();
            this.ComputeBounds2();
        }

        /// <summary>
        /// Does nothing while batching. Otherwise every old tube mesh is released and one mesh in
        /// PathNode.EndColor is created per tube with at least two points, so a single-point tube
        /// gets no mesh.
        /// </summary>
        protected void FlushPending()
        {
            if (this.IsBatching)
            {
                return;
            }

            foreach (BufferSlice model in this.tubeModels)
            {
                this.Style.ReleaseMesh(model);
            }

            this.tubeModels.Clear();
            foreach (Polyline3D tube in this.tubes)
            {
                if (tube.Count > 1)
                {
                    this.tubeModels.Add(this.Style.CreateMeshFromPoints(tube, PathNode.EndColor));
                }
            }
        }

        protected void GetViewBounds()
        {
            // Recolors all tube and route meshes to ActiveColor under a lock on this group. The
            // loop stops at the smaller of the route count and the array length, so it tolerates a
            // route that changed before the arrays were reallocated.
            if (!this.IsBatching)
            {
                lock (this)
                {
                    foreach (BufferSlice model in this.tubeModels)
                    {
                        this.Style.SetVertexColor(model, this.ActiveColor);
                    }

                    if (this.meshModels != null)
                    {
                        for (int i = 0; i < this.route.Count && i < this.meshModels.Length; i++)
                        {
                            if (this.meshModels[i] != null)
                            {
                                for (int j = 0; j < this.meshModels[i].Count; j++)
                                {
                                    this.Style.SetVertexColor(this.meshModels[i][j], this.ActiveColor);
                                }
                            }
                        }
                    }
                }
            }

            // The flag is set even while batching, so the next UpdateLayout is skipped either way.
            this.skipNextLayout = true;
        }

        private void BuildMeshes()
        {
            this.Bounds = Rect.Empty;

            // One outline list per route entry. Snapping is off only when the group holds exactly
            // one child and that child is a Circle.
            this.outlines = new List<Polygon2>[this.route.Count];
            OrthogonalRouter router = new OrthogonalRouter();

            if (this.children.Count == 1)
            {
                if (this.children[0].GetAnchor() == ElementKind.Circle)
                {
                    router.SetSnapping(false);
                }
                else
                {
                    router.SetSnapping(true);
                }
            }
            else
            {
                router.SetSnapping(true);
            }

            // One router is loaded once with the branch outlines and then reused for every route
            // entry.
            router.LeftOutline.AddRange(this.ConvertGroups(this.branches, true));
            router.SetSkipCollisions(true);
            router.SetCompact(true);

            for (int i = 0; i < this.route.Count; i++)
            {
                // Route values are used as they are for millimetre documents and divided by 25.4
                // for any other unit. For example, a spacing of 5 becomes about 0.197.
                if (this.GetHostCanvas().Owner.Unit == GraphicsUnit.Millimeter)
                {
                    this.outlines[i] = router.LayoutGroups(this.route[i].Spacing(), this.route[i].Offset(), this.route[i].Angle());
                }
                else
                {
                    this.outlines[i] = router.LayoutGroups(this.route[i].Spacing() / 25.4, this.route[i].Offset() / 25.4, this.route[i].Angle());
                }
            }
        }

        private void BuildModels()
        {
            // After ReleaseModels every entry is null, so new lists are created. The release
            // branch covers arrays that still hold meshes from an earlier pass.
            for (int i = 0; i < this.route.Count; i++)
            {
                if (this.meshModels[i] == null)
                {
                    this.meshModels[i] = new List<BufferSlice>();
                }
                else
                {
                    foreach (BufferSlice model in this.meshModels[i])
                    {
                        this.Style.ReleaseMesh(model);
                    }

                    this.meshModels[i].Clear();
                }

                if (this.meshPoints[i] == null)
                {
                    this.meshPoints[i] = new List<List<Point3D>>();
                }
                else
                {
                    this.meshPoints[i].Clear();
                }

                // Each outline polygon is converted to a polyline before dashing.
                foreach (Polyline3D line in MeshExtensions.ConvertToKeys(this.outlines[i]))
                {
                    StrokeGeometry stroke = new StrokeGeometry();
                    // Stroking is scaled by the view's current pixel size.
                    stroke.SetScale(this.Style.Device2().View().PixelSize());
                    stroke.SetFlipped(true);
                    // The dash values are cloned so the unit conversion below does not alter the
                    // route's shared line style.
                    double[] dashes = (double[])this.route[i].LineStyle().Values().Clone();
                    double thickness = this.route[i].Thickness();
                    // Here only Inch documents convert, by dividing by 25.4, whereas BuildMeshes
                    // converts for any non-millimetre unit.
                    if (this.GetHostCanvas().Owner.Unit == GraphicsUnit.Inch)
                    {
                        for (int j = 0; j < dashes.Length; j++)
                        {
                            dashes[j] /= 25.4;
                        }

                        thickness /= 25.4;
                    }

                    // The third argument is true for non-solid line styles, so the line is split
                    // into dash pieces. Each piece is then stroked to the route entry's thickness.
                    List<Polygon2> pieces = stroke.ApplyDashPattern(line, dashes, !this.route[i].LineStyle().IsSolid());
                    foreach (Polygon2 piece in pieces)
                    {
                        List<Point3D> points = stroke.CreateStrokeOutline(piece, thickness);
                        ColoredVertex[] vertices = this.CreateControlPoints(points);
                        // Pieces yielding fewer than two vertices get no mesh. A model and its
                        // points are added together, so meshModels[i] and meshPoints[i] stay
                        // index-aligned for Draw.
                        if (vertices.Length <= 1)
                        {
                            continue;
                        }

                        BufferSlice model = this.Style.AllocateMesh(vertices.Length, this.Style.Device2().VertexFormat(), false);
                        this.Style.UploadData<ColoredVertex>(model, vertices);
                        this.meshModels[i].Add(model);
                        this.meshPoints[i].Add(points);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the dashed pieces of every route entry's outlines without thickness stroking,
        /// converting the dashes for Inch documents as BuildModels does. The outlines must already
        /// exist, from BuildMeshes or from a loaded file.
        /// </summary>
        public List<Polygon2> GetAngle()
        {
            List<Polygon2> result = new List<Polygon2>();
            for (int i = 0; i < this.outlines.Length; i++)
            {
                foreach (Polyline3D line in MeshExtensions.ConvertToKeys(this.outlines[i]))
                {
                    StrokeGeometry stroke = new StrokeGeometry();
                    stroke.SetScale(this.Style.Device2().View().PixelSize());
                    stroke.SetFlipped(true);
                    double[] dashes = (double[])this.route[i].LineStyle().Values().Clone();
                    if (this.GetHostCanvas().Owner.Unit == GraphicsUnit.Inch)
                    {
                        for (int j = 0; j < dashes.Length; j++)
                        {
                            dashes[j] /= 25.4;
                        }
                    }

                    result.AddRange(stroke.ApplyDashPattern(line, dashes, !this.route[i].LineStyle().IsSolid()));
                }
            }

            return result;
        }

        /// <summary>
        /// meshPoints and meshModels are assigned only at the end of this method, so they are null
        /// or set together, and checking one covers both.
        /// </summary>
        private void ReleaseModels()
        {
            if (this.meshPoints != null)
            {
                for (int i = 0; i < this.meshModels.Length; i++)
                {
                    if (this.meshModels[i] == null)
                    {
                        continue;
                    }

                    foreach (BufferSlice model in this.meshModels[i])
                    {
                        this.Style.ReleaseMesh(model);
                    }

                    this.meshModels[i].Clear();
                    this.meshModels[i] = null;
                }

                for (int i = 0; i < this.meshPoints.Length; i++)
                {
                    if (this.meshPoints[i] == null)
                    {
                        continue;
                    }

                    this.meshPoints[i].Clear();
                    this.meshPoints[i] = null;
                }
            }

            // The fresh arrays have one empty slot per current route entry, ready for BuildModels.
            this.meshPoints = new List<List<Point3D>>[this.route.Count];
            this.meshModels = new List<BufferSlice>[this.route.Count];
        }

        public override void Render()
        {
            // Before the element is Initialized only the tube meshes are drawn, with the tube
            // technique. Afterwards, anything outside the default view bounds is culled.
            Rect view = PathNode.DefaultBounds;
            if (!this.Initialized)
            {
                foreach (BufferSlice tube in this.tubeModels)
                {
                    this.Style.SetIndexData(tube, this.Style.Device2().TubeTechnique());
                }

                return;
            }

            if (!view.Contains(this.Bounds) && !view.IntersectsWith(this.Bounds))
            {
                return;
            }

            // A zoom change is stored, and if any route entry is at least 0.7 thick the element is
            // invalidated once.
            if (this.Scale != this.Style.Device2().View().Zoom())
            {
                this.Scale = this.Style.Device2().View().Zoom();
                for (int i = 0; i < this.route.Count; i++)
                {
                    if (this.route[i].Thickness() >= 0.7)
                    {
                        this.Invalidate();
                        break;
                    }
                }
            }

            if (this.meshModels == null)
            {
                return;
            }

            for (int i = 0; i < this.route.Count; i++)
            {
                // The technique is chosen per route entry. For example, thickness 0.5 uses the
                // default technique and 1.0 uses the fill technique, while exactly 0.7 stays on
                // the default.
                int technique = this.Style.Device2().DefaultTechnique();
                if (this.route[i].Thickness() > 0.7)
                {
                    technique = this.Style.Device2().FillTechnique();
                }

                if (this.meshModels[i] == null)
                {
                    continue;
                }

                for (int j = 0; j < this.meshModels[i].Count; j++)
                {
                    // Empty buffer slices are not submitted.
                    if (this.meshModels[i][j].IsEmpty)
                    {
                        continue;
                    }

                    this.Style.SetIndexData(this.meshModels[i][j], technique);
                }
            }
        }

        /// <summary>
        /// Renders the element onto a graphics object.
        /// </summary>
        /// <param name="gfx">The graphics object.</param>
        /// <param name="unit">Measurement type unit.</param>
        /// <param name="scale">The display scale.</param>
        /// <param name="clip">The rectangle that is drawn, used for clipping.</param>
        public override void Draw(XGraphics gfx, GraphicsUnit unit, double scale, Rect clip)
        {
            // The graphics object is stored on the element before clipping. Nothing is drawn
            // outside the clip or before any meshes have been built.
            this.Canvas = gfx;
            if (!clip.Contains(this.Bounds) && !clip.IntersectsWith(this.Bounds))
            {
                return;
            }

            if (this.meshPoints == null)
            {
                return;
            }

            for (int i = 0; i < this.meshPoints.Length; i++)
            {
                if (this.meshPoints[i] == null)
                {
                    continue;
                }

                // Entries thinner than 0.7 are drawn as lines with a pen whose width is the
                // thickness taken as millimetres. A point list whose first and last points
                // coincide is drawn as a polygon outline, and any other list as consecutive
                // segments.
                if (this.route[i].Thickness() < 0.7)
                {
                    XPen pen = new XPen(XColor.FromArgb(this.FillColor.A, this.FillColor.R, this.FillColor.G, this.FillColor.B), (double)XUnit.FromMillimeter(this.route[i].Thickness()));
                    foreach (List<Point3D> points in this.meshPoints[i])
                    {
                        if (points.Count <= 0)
                        {
                            continue;
                        }

                        XPoint[] pdfPoints = new XPoint[points.Count];

                        int k = 0;
                        foreach (Point3D point in points)
                        {
                            pdfPoints[k++] = this.ToPdfPointFromXY(point.X, point.Y, unit, scale);
                        }

                        if (pdfPoints[0] == pdfPoints[pdfPoints.Length - 1])
                        {
                            gfx.DrawPolygon(pen, pdfPoints);
                            continue;
                        }

                        for (int j = 0; j < pdfPoints.Length - 1; j++)
                        {
                            gfx.DrawLine(pen, pdfPoints[j], pdfPoints[j + 1]);
                        }
                    }
                }
                else
                {
                    // Thicker entries treat each point list as a triangle list, three points per
                    // triangle, filled with the winding rule. For example, 6 points give 2
                    // triangles.
                    XSolidBrush brush = new XSolidBrush(XColor.FromArgb(this.FillColor.A, this.FillColor.R, this.FillColor.G, this.FillColor.B));
                    foreach (List<Point3D> points in this.meshPoints[i])
                    {
                        for (int j = 0; j < points.Count; j += 3)
                        {
                            XPoint[] triangle = new XPoint[3];

                            triangle[0] = this.ToPdfPointFromXY(points[j].X, points[j].Y, unit, scale);
                            triangle[1] = this.ToPdfPointFromXY(points[j + 1].X, points[j + 1].Y, unit, scale);
                            triangle[2] = this.ToPdfPointFromXY(points[j + 2].X, points[j + 2].Y, unit, scale);

                            gfx.DrawPolygon(brush, triangle, XFillMode.Winding);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deserializes a named property of the group.
        /// </summary>
        /// <param name="reader">The stream to deserialize from.</param>
        /// <param name="name">The name of the property.</param>
        /// <param name="document">The document being loaded.</param>
        protected override void ReadCustomProperty(BinaryReader reader, string name, Document2 document)
        {
            if (name != null)
            {
                // Each recognised property name selects one part of the saved group state, and
                // unknown names are ignored.
                if (name == StringDecoder.DecodeString2(417595625))
                {
                    this.splitByReference = reader.ReadBoolean();
                }
                else if (name == StringDecoder.DecryptString(428062922))
                {
                    // When a profile with the loaded name already exists, the existing one becomes
                    // the route and the loaded copy is discarded. Otherwise the loaded profile is
                    // registered in the collection first.
                    Route loaded = new Route();
                    loaded.ReadItems(reader);
                    if (ProfileCollection.Instance.FindByName(loaded.Name) == null)
                    {
                        ProfileCollection.Instance.Add(loaded);
                        this.SetRoute(loaded);
                    }
                    else
                    {
                        this.SetRoute(ProfileCollection.Instance.FindByName(loaded.Name));
                    }
                }
                else if (name == StringDecoder.ResolveCachedString(1265197021))
                {
                    // Only the ids are stored here, as a count followed by the values. They are
                    // resolved into elements later, in RefreshGeometry, once the canvas exists.
                    this.childIds = new int[reader.ReadInt32()];
                    for (int i = 0; i < this.childIds.Length; i++)
                    {
                        this.childIds[i] = reader.ReadInt32();
                    }
                }
                else if (name == StringDecoder.DecryptString2(920046961))
                {
                    // The outline count is read first, then one polygon list per route entry.
                    this.outlines = new List<Polygon2>[reader.ReadInt32()];
                    for (int i = 0; i < this.outlines.Length; i++)
                    {
                        this.outlines[i] = new List<Polygon2>();
                        MeshExtensions.ReadItems(this.outlines[i], reader);
                    }
                }
            }

            // This check runs on every call, so for files whose FileVersion is below 2005 the flag
            // ends up true whatever was read.
            if (Document2.FileVersion < 2005u)
            {
                this.splitByReference = true;
            }
        }

        /// <summary>
        /// Serializes the flag, the route, the child ids and the outlines.
        /// </summary>
        /// <param name="writer">The stream to serialize to.</param>
        protected override void WriteExtra(BinaryWriter writer)
        {
            // The write order is the flag, the route, the child count followed by each child's
            // z-order, and the outline count followed by each outline list. The z-orders are what
            // RefreshGeometry later resolves with FindById.
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString(428062934), this.splitByReference);
            // The route key is written as a bare string followed directly by the route's own item
            // data.
            writer.Write(StringDecoder.DecodeString2(417595624));
            this.route.WriteItems(writer);
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString(428062923), this.children.Count);
            foreach (PathNode child in this.children)
            {
                writer.Write(child.GetZOrder());
            }

            // One outline list is written per entry of the outlines array, matching how loading
            // recreates the array from the saved count.
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString4(1188681589), this.outlines.Length);
            for (int i = 0; i < this.outlines.Length; i++)
            {
                MeshExtensions.WriteItems(this.outlines[i], writer);
            }
        }

        /// <summary>
        /// Clears any pending update, so Resume rebuilds only for events that arrive after this
        /// call.
        /// </summary>
        public void Suspend()
        {
            this.suspended = true;
            this.updatePending = false;
        }

        /// <summary>
        /// Layer events during suspension only set the pending flag. For example, two removals
        /// while suspended lead to a single UpdateLayout here.
        /// </summary>
        public void Resume()
        {
            this.suspended = false;
            if (this.updatePending)
            {
                this.UpdateLayout();
            }

            this.updatePending = false;
        }

        /// <summary>
        /// Returns the live branch list, which BuildBranches replaces on every rebuild.
        /// </summary>
        public List<List<PathNode>> GetParent()
        {
            return this.branches;
        }

        /// <summary>
        /// Only the style is applied, and the two key arguments are not used.
        /// </summary>
        internal static void SetBorderStyle(System.Windows.Forms.Panel panel, System.Windows.Forms.BorderStyle style, int key1, int key2)
        {
            panel.BorderStyle = style;
        }

        /// <summary>
        /// Returns Directory.GetFiles for the path and pattern. The key arguments are not used.
        /// </summary>
        internal static string[] FindFiles(string path, string pattern, int key1, int key2)
        {
            return Directory.GetFiles(path, pattern);
        }

        /// <summary>
        /// Commit suspends layout updates and Revert resumes them, running any pending rebuild.
        /// </summary>
        void IChartContainer.Commit() { this.Suspend(); }
        void IChartContainer.Revert() { this.Resume(); }
    }
}
