namespace Geometry {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Media.Media3D;

    /// <summary>
    /// ShapeGroup2 as the item-based documents know it: a drawing layer holding DrawingItems, with
    /// the layer's title, tint, visibility, enabled flag, zoom and line-style profile (ModelBase
    /// keeps its layers as ShapeGroup2). Moved over from the other version's layer class
    /// (ShapeGroup2.LinkedListLayer.cs, left out), whose items stand here in a linked list.
    /// </summary>
    public partial class ShapeGroup2 : IEnumerable<DrawingItem> {
        private LinkedList<DrawingItem> layerItems = new LinkedList<DrawingItem>();
        private string title;
        private System.Windows.Media.Color tint;
        private bool visible;
        private bool enabled;
        private ModelBase owner;
        private bool notifyRemoval;
        private double zoom;
        private double zoomLevel;
        private Profile selection;
        private int serial;
        private object tag;
        private DrawingDocument context = null;
        private ChangeHandler itemAdding;
        private ChangeHandler itemRemoving;
        private ChangeHandler itemReplaced;
        private ChangeHandler itemSorted;
        private EventHandler refreshed;
        private EventHandler closing;

        /// <summary>
        /// Handlers are added and removed with a compare-exchange loop so concurrent calls cannot
        /// lose an update. The loop retries whenever another thread changed the field in between.
        /// </summary>
        public void AddItemAddingHandler(ChangeHandler value) {
            ChangeHandler Value_old;
            ChangeHandler Value_assumed;
            ChangeHandler newValue;
            Value_old = this.itemAdding;
            do {
                Value_assumed = Value_old;
                newValue = ((ChangeHandler)(Delegate.Combine(Value_assumed, value)));
                Value_old = System.Threading.Interlocked.CompareExchange<ChangeHandler>(ref this.itemAdding, newValue, Value_assumed);
            } while ((object)Value_old != Value_assumed);
        }

        public void RemoveItemAddingHandler(ChangeHandler value) {
            ChangeHandler Value_old;
            ChangeHandler Value_assumed;
            ChangeHandler newValue;
            Value_old = this.itemAdding;
            do {
                Value_assumed = Value_old;
                newValue = ((ChangeHandler)(Delegate.Remove(Value_assumed, value)));
                Value_old = System.Threading.Interlocked.CompareExchange<ChangeHandler>(ref this.itemAdding, newValue, Value_assumed);
            } while ((object)Value_old != Value_assumed);
        }

        public void AddItemRemovingHandler(ChangeHandler value) {
            ChangeHandler Value_old;
            ChangeHandler Value_assumed;
            ChangeHandler newValue;
            Value_old = this.itemRemoving;
            do {
                Value_assumed = Value_old;
                newValue = ((ChangeHandler)(Delegate.Combine(Value_assumed, value)));
                Value_old = System.Threading.Interlocked.CompareExchange<ChangeHandler>(ref this.itemRemoving, newValue, Value_assumed);
            } while ((object)Value_old != Value_assumed);
        }

        public void RemoveItemRemovingHandler(ChangeHandler value) {
            ChangeHandler Value_old;
            ChangeHandler Value_assumed;
            ChangeHandler newValue;
            Value_old = this.itemRemoving;
            do {
                Value_assumed = Value_old;
                newValue = ((ChangeHandler)(Delegate.Remove(Value_assumed, value)));
                Value_old = System.Threading.Interlocked.CompareExchange<ChangeHandler>(ref this.itemRemoving, newValue, Value_assumed);
            } while ((object)Value_old != Value_assumed);
        }


        public void AddItemReplacedHandler(ChangeHandler value) {
            ChangeHandler Value_old;
            ChangeHandler Value_assumed;
            ChangeHandler newValue;
            Value_old = this.itemReplaced;
            do {
                Value_assumed = Value_old;
                newValue = ((ChangeHandler)(Delegate.Combine(Value_assumed, value)));
                Value_old = System.Threading.Interlocked.CompareExchange<ChangeHandler>(ref this.itemReplaced, newValue, Value_assumed);
            } while ((object)Value_old != Value_assumed);
        }

        public void RemoveItemReplacedHandler(ChangeHandler value) {
            ChangeHandler Value_old;
            ChangeHandler Value_assumed;
            ChangeHandler newValue;
            Value_old = this.itemReplaced;
            do {
                Value_assumed = Value_old;
                newValue = ((ChangeHandler)(Delegate.Remove(Value_assumed, value)));
                Value_old = System.Threading.Interlocked.CompareExchange<ChangeHandler>(ref this.itemReplaced, newValue, Value_assumed);
            } while ((object)Value_old != Value_assumed);
        }

        public void AddItemSortedHandler(ChangeHandler value) {
            ChangeHandler Value_old;
            ChangeHandler Value_assumed;
            ChangeHandler newValue;
            Value_old = this.itemSorted;
            do {
                Value_assumed = Value_old;
                newValue = ((ChangeHandler)(Delegate.Combine(Value_assumed, value)));
                Value_old = System.Threading.Interlocked.CompareExchange<ChangeHandler>(ref this.itemSorted, newValue, Value_assumed);
            } while ((object)Value_old != Value_assumed);
        }

        public void RemoveItemSortedHandler(ChangeHandler value) {
            ChangeHandler Value_old;
            ChangeHandler Value_assumed;
            ChangeHandler newValue;
            Value_old = this.itemSorted;
            do {
                Value_assumed = Value_old;
                newValue = ((ChangeHandler)(Delegate.Remove(Value_assumed, value)));
                Value_old = System.Threading.Interlocked.CompareExchange<ChangeHandler>(ref this.itemSorted, newValue, Value_assumed);
            } while ((object)Value_old != Value_assumed);
        }


        public void AddClosingHandler(EventHandler value) {
            EventHandler Value_old;
            EventHandler Value_assumed;
            EventHandler newValue;
            Value_old = this.closing;
            do {
                Value_assumed = Value_old;
                newValue = ((EventHandler)(Delegate.Combine(Value_assumed, value)));
                Value_old = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.closing, newValue, Value_assumed);
            } while ((object)Value_old != Value_assumed);
        }

        public void RemoveClosingHandler(EventHandler value) {
            EventHandler Value_old;
            EventHandler Value_assumed;
            EventHandler newValue;
            Value_old = this.closing;
            do {
                Value_assumed = Value_old;
                newValue = ((EventHandler)(Delegate.Remove(Value_assumed, value)));
                Value_old = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.closing, newValue, Value_assumed);
            } while ((object)Value_old != Value_assumed);
        }

        public void AddRefreshedHandler(EventHandler value) {
            EventHandler Value_old;
            EventHandler Value_assumed;
            EventHandler newValue;
            Value_old = this.refreshed;
            do {
                Value_assumed = Value_old;
                newValue = ((EventHandler)(Delegate.Combine(Value_assumed, value)));
                Value_old = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.refreshed, newValue, Value_assumed);
            } while ((object)Value_old != Value_assumed);
        }

        public void RemoveRefreshedHandler(EventHandler value) {
            EventHandler Value_old;
            EventHandler Value_assumed;
            EventHandler newValue;
            Value_old = this.refreshed;
            do {
                Value_assumed = Value_old;
                newValue = ((EventHandler)(Delegate.Remove(Value_assumed, value)));
                Value_old = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.refreshed, newValue, Value_assumed);
            } while ((object)Value_old != Value_assumed);
        }


        public string GetTitle() {
            return this.title;
        }

        public void SetTitle(string value) {
            this.title = value;
            this.OnRefreshed(EventArgs.Empty);
        }

        public System.Windows.Media.Color GetTint() {
            return this.tint;
        }

        public void SetTint(System.Windows.Media.Color value) {
            this.ApplyTint(value);
            this.OnRefreshed(EventArgs.Empty);
        }

        public bool GetVisible() {
            return this.visible;
        }

        public bool GetEnabled() {
            return this.enabled;
        }

        public VertexBufferManager GetHostState() {
            return this.owner.GetBufferManager();
        }

        public ModelBase GetOwner() {
            return this.owner;
        }

        /// <summary>
        /// An empty layer gives Rect3D.Empty. Otherwise the result is the union of all item bounds,
        /// starting from the first item. It stands over the shape's own protected bounds, which
        /// the shape code reaches through Shape2.
        /// </summary>
        public new System.Windows.Media.Media3D.Rect3D GetBounds3D() {
            Rect3D ext = Rect3D.Empty;
            LinkedListNode<DrawingItem> item = null;
            if (this.Count > 0) {
                ext = this.First.Value.GetBounds3D2();
                item = this.First.Next;
                while (item != null) {
                    ext.Union(item.Value.GetBounds3D2());
                    item = item.Next;
                }
                return ext;
            }
            return System.Windows.Media.Media3D.Rect3D.Empty;
        }

        public Profile GetSelection() {
            return this.selection;
        }

        public void SetSelection(Profile value) {
            this.ApplySelection(value);
        }

        public double GetZoom() {
            return this.zoom;
        }

        public int GetSerial() {
            return this.serial;
        }

        public DrawingDocument GetContext() {
            return this.context;
        }

        public void SetContext(DrawingDocument value) {
            this.context = value;
        }


        protected virtual void OnItemAdding(EntityEventArgs e) {
            if (this.itemAdding == null) {
                return;
            }
            this.itemAdding(this, e);
        }

        protected virtual void OnItemRemoving(EntityEventArgs e) {
            if (this.itemRemoving == null) {
                return;
            }
            // The removing event is skipped while notifyRemoval is false. AddRange clears that
            // flag around each item's layer change.
            if (this.notifyRemoval) {
                this.itemRemoving(this, e);
            }
        }

        protected virtual void OnItemReplaced(EntityEventArgs e) {
            if (this.itemReplaced == null) {
                return;
            }
            this.itemReplaced(this, e);
        }


        public void NotifyItemAdding(DrawingItem item) {
            this.OnItemReplaced(ItemArgs(this, item));
        }


        protected virtual void OnItemSorted(EntityEventArgs e) {
            if (this.itemSorted == null) {
                return;
            }
            this.itemSorted(this, e);
        }


        /// <summary>
        /// Before the refreshed event is raised, the host's buffer context is touched whenever a
        /// buffer manager is present.
        /// </summary>
        protected virtual void OnClosing() {
            if (this.closing == null) {
                return;
            }
            SettingsStore.RaiseEvent(this.closing, this, EventArgs.Empty, 372, 278);
        }

        protected void OnRefreshed(EventArgs e) {
            if (this.GetHostState() != null) {
                this.GetHostState().Context.Refresh();
            }
            if (this.refreshed == null) {
                return;
            }
            SettingsStore.RaiseEvent(this.refreshed, this, e, 817, 851);
        }

        /// <summary>
        /// Items are matched by their ZOrder value. With searchAll set, the owner's other layers
        /// are searched too, each with searchAll off so the search cannot bounce between layers
        /// forever. Returns null when nothing matches.
        /// </summary>
        public DrawingItem FindItemById(long id, bool searchAll = true) {
            DrawingItem item = null;
            foreach (DrawingItem entry in this) {
                if (entry.ZOrder == id) {
                    return entry; 
                }
            }
            if (searchAll) {
                foreach (ShapeGroup2 group in this.owner.GetLayers()) {
                    if (group != this) {
                        DrawingItem found = group.FindItemById(id, false);
                        if (found != null) {
                            return found;
                        }
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// A new layer starts visible, with removal notices on and a zoom of 0.35, which gives
        /// level 1.
        /// </summary>
        public ShapeGroup2(ModelBase owner, string title) : this(title, owner.GetGeometryManager(), true) {
            this.owner = owner;
            this.title = title;
            this.visible = true;
            this.tint = SubmitEventArgs.GetColor(949, 967);
            this.notifyRemoval = true;
            this.SetZoom(0.35);
            this.serial = ModelBase.NextSerial();
        }

        public System.Collections.Generic.List<DrawingItem> ToList() {
            System.Collections.Generic.List<DrawingItem> list = new System.Collections.Generic.List<DrawingItem>();
            foreach (DrawingItem item in this) {
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Items are recoloured only if the colour really differs, and only those that report
        /// IsReady. The updates are bracketed with BeginUpdate and EndUpdate so the owner does one
        /// batch before it redraws.
        /// </summary>
        private void ApplyTint(System.Windows.Media.Color color) {
            if (ColorPickerControl2.ColorsDiffer(this.tint, color, 963, 934)) {
                this.owner.SetModified(true);
                this.tint = color;
                this.owner.BeginUpdate();
                foreach (DrawingItem item in this) {
                    if (item.IsReady()) {
                        item.Color = color;
                    }
                }
                this.owner.EndUpdate();
                this.owner.Invalidate();
            }
        }

        /// <summary>
        /// This and the next two methods skip hidden layers entirely.
        /// </summary>
        public void RefreshVisibility() {
            if (this.visible) {
                foreach (DrawingItem item in this) {
                    item.Refresh2();
                }
            }
        }

        public void UpdateItems() {
            if (this.visible) {
                foreach (DrawingItem item in this) {
                    item.Update();
                }
            }
        }

        public void ResetItems() {
            if (this.visible) {
                foreach (DrawingItem item in this) {
                    item.RenderItems();
                }
            }
        }

        /// <summary>
        /// Works the same way in 2D, using each item's Bounds.
        /// </summary>
        public System.Windows.Rect GetBounds() {
            Rect empty = Rect.Empty;
            LinkedListNode<DrawingItem> node = null;
            if (this.Count > 0) {
                empty = this.First.Value.Bounds;
                for (node = this.First.Next; node != null; node = node.Next) {
                    empty.Union(node.Value.Bounds);
                }
                return empty;
            }
            return Rect.Empty;
        }

        public void EndEdits() {
            foreach (DrawingItem item in this) {
                item.InitializeGeometry();
            }
        }

        public void AddItem(DrawingItem item) {
            this.owner.SetModified(true);
            this.layerItems.AddLast(item);
            // Pipe items get a fixed offset pair of 1 and 0.35 and a profile looked up by name, so
            // the layer's zoom and profile never apply to them.
            if (item.Transform == ElementKind.Pipe) {
                item.SetOffset(1, 0.35);
                item.Hatch = ProfileList.Instance.FindByName(StringDecoder.Decrypt(957506535));
            }
            else {
                item.SetOffset(this.zoomLevel, this.zoom);
                item.Hatch = this.selection;
            }
            // This raises the adding event, while NotifyItemAdding raises the replaced event.
            this.OnItemAdding(ItemArgs(this, item));
        }

        /// <summary>
        /// Cuts the two-way link in both directions: the item loses its parent and anchor, and
        /// whatever pointed back at it is cleared too. The removing event fires before the layer is
        /// set to null, so handlers still see the item's old layer.
        /// </summary>
        public void RemoveItem(DrawingItem item) {
            this.owner.SetModified(true);
            this.layerItems.Remove(item);
            DrawingItem old1 = item.Parent;
            DrawingItem old2 = item.Anchor;
            item.Parent = null;
            item.Anchor = null;
            if (old1 != null) {
                old1.Anchor = null;
            }
            if (old2 != null) {
                old2.Parent = null;
            }
            this.OnItemRemoving(ItemArgs(this, item));
            item.Layer = null;
        }

        /// <summary>
        /// Despite the name, this takes each listed item out of the layer and unlinks it. Items not
        /// in the layer are still unlinked and lose their layer.
        /// </summary>

        /// <summary>
        /// Reads tagged fields until one of two end tags is reached. The first tag comes through a
        /// helper, and the rest are read with ReadString. Tags it does not know are skipped without
        /// reading their data, so the tags must match what the writer method below produces.
        /// </summary>
        public void ReadFrom(System.IO.BinaryReader reader, DrawingDocument document) {
            this.context = document;
            string str = LineRenderer.ReadText(reader, 142, 154);
            while (str != StringDecoder.DecryptString2(687115593) && str != StringDecoder.DecodeString2(1906432784)) {
                if (str != null) {
                    if (str == StringDecoder.Decrypt(957506095)) {
                        this.title = LineRenderer.ReadText(reader, 74, 94);
                    }
                    else if (str == StringDecoder.DecryptString2(687115577)) {
                        this.tint = BinaryHelper.ReadColor(reader);
                    }
                    else if (str == StringDecoder.DecryptString(1890623831)) {
                        this.visible = ElementList.ReadFlag(reader, 361, 321);
                    }
                    else if (str == StringDecoder.DecodeString5(1434660791)) {
                        this.enabled = ElementList.ReadFlag(reader, 823, 799);
                    }
                    else if (str == StringDecoder.DecodeString(540081736)) {
                        this.SetZoom(BinaryHelpers.ReadBinaryDouble(reader, 43, 87));
                    }
                    else if (str == StringDecoder.Decrypt(957506534)) {
                        this.serial = Polyline3D.ReadInteger(reader, 241, 229);
                    }
                    else if (str == StringDecoder.DecryptString2(687115500)) {
                        this.tag = LineRenderer.ReadText(reader, 454, 466);
                    }
                    else if (str == StringDecoder.DecryptString(1890623828)) {
                        int count = Polyline3D.ReadInteger(reader, 272, 260);
                        for (int i = 0; i < count; i++) {
                            // Each stored item begins with its kind as an integer. An unknown kind
                            // returns null and that item's data is not read, so the stream falls
                            // out of step with the tags that follow.
                            DrawingItem item = CreateItem((ElementKind)Polyline3D.ReadInteger(reader, 164, 176), this.owner.GetBufferManager());
                            if (item != null) {
                                item.Load(reader, document);
                                item.Layer = this;
                                // The closing event is raised once for each item that loads.
                                this.OnClosing();
                            }
                            // Keeps the UI responsive while large layers load.
                            ThreadHelper.DoEvents();
                        }
                    }
                    else if (str == StringDecoder.DecodeString5(1434660784)) {
                        // A loaded profile is merged with the global list by name: an existing
                        // entry with the same name wins, so every layer shares one instance per
                        // name.
                        Profile profile = new Profile();
                        profile.Read(reader);
                        if (ProfileList.Instance.FindByName(profile.Name) == null) {
                            ProfileList.Instance.Add(profile);
                            this.ApplySelection(profile);
                        }
                        else {
                            this.ApplySelection(ProfileList.Instance.FindByName(profile.Name));
                        }
                    }
                }
                str = reader.ReadString();
            }
        }

        /// <summary>
        /// Writes the layer in the tagged form that the layer reader
        /// (ReadFrom above) reads. The item count is written just before the items, and each item is written as its
        /// kind followed by its own data. It finishes with an end marker.
        /// </summary>
        public void GetTitle(System.IO.BinaryWriter writer) {
            BinaryHelper.WriteString(writer, StringDecoder.DecodeString3(1540053350), this.title);
            BinaryHelper.WriteColor(writer, StringDecoder.DecryptString(1890623541), this.tint);
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString4(1467999224), this.visible);
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString(540081719), this.enabled);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString2(1906432986), this.zoom);
            BinaryHelper.WriteInt(writer, StringDecoder.DecryptString2(687115503), this.serial);
            if (this.tag != null) {
                RouteGenerator.WriteLabel(writer, ImageAsset.ObjectToString(this.tag, 541, 632), 99, 111);
            }
            if (this.selection != null) {
                RouteGenerator.WriteLabel(writer, StringDecoder.DecryptString2(687115502), 551, 555);
                this.selection.Write(writer);
            }
            BinaryHelper.WriteInt(writer, StringDecoder.DecodeString2(1906432787), this.Count);
            foreach (DrawingItem item in this) {
                PrioritizedPlacement.WriteInt(writer, (int)item.Transform, 382, 305);
                item.Save(writer);
                ThreadHelper.DoEvents();
            }
            writer.Write(StringDecoder.DecodeString(540081718));
        }

        /// <summary>
        /// Must run after every layer has been loaded, because parent and anchor ids can point into
        /// other layers. A negative id means no link. An adding event is then raised for each item
        /// once the links are set.
        /// </summary>
        public void RefreshDependents() {
            foreach (DrawingItem item in this) {
                if (item.Depth >= 0) {
                    item.Parent = this.FindItemById(item.Depth, true);
                }
                if (item.EndId >= 0) {
                    item.Anchor = this.FindItemById(item.EndId, true);
                }
            }
            foreach (DrawingItem item2 in this) {
                this.OnItemAdding(ItemArgs(this, item2));
            } 
        }

        /// <summary>
        /// Hidden layers draw nothing. Each item is drawn with the owner's unit.
        /// </summary>
        public void Draw(PdfSharp.Drawing.XGraphics graphics, double scale, System.Windows.Rect clip) {
            if (this.visible) {
                foreach (DrawingItem item in this) {
                    item.Render(graphics, this.owner.GetUnit(), scale, clip);
                }
            }
        }

        /// <summary>
        /// Maps the zoom onto a level of 1, 2 or 3: below 0.7 gives 1, from 0.7 up to under 1.4
        /// gives 2, and 1.4 or more gives 3. For example, 0.35 gives level 1 and 1.5 gives level 3.
        /// Setting the same value again does nothing, so items are not touched.
        /// </summary>
        private void SetZoom(double value) {
            if (this.zoom != value) {
                this.zoom = value;
                this.zoomLevel = 1;
                if (value >= 0.7) {
                    this.zoomLevel = 2;
                    if (value >= 1.4) {
                        this.zoomLevel = 3;
                    }
                }
                // Every item gets the new level and zoom here. AddItem applies the same pair to
                // items added later, except pipes, which keep their own fixed pair.
                foreach (DrawingItem item in this) {
                    item.SetOffset(this.zoomLevel, this.zoom);
                }
            }
        }

        /// <summary>
        /// Setting the same profile again does nothing. Otherwise every item's line style is
        /// replaced, and a null profile clears them.
        /// </summary>
        private void ApplySelection(Profile profile) {
            if (profile == this.selection) {
                return;
            }
            if (profile == null) {
                foreach (DrawingItem item in this) {
                    item.Hatch = null;
                }
            }
            else {
                foreach (DrawingItem item2 in this) {
                    item2.Hatch = profile;
                }
            }
            this.selection = profile;
        }

        /// <summary>
        /// The handlers take EntityEventArgs; the layer's notices carry the layer and the item in
        /// the DrawingItem slots it inherits from ArcEventArgs.
        /// </summary>
        private static EntityEventArgs ItemArgs(ShapeGroup2 layer, DrawingItem item) {
            EntityEventArgs e = new EntityEventArgs(null, null, false);
            e.SetContext(layer);
            e.SetElement(item);
            return e;
        }

        public int Count {
            get { return this.layerItems.Count; }
        }

        public LinkedListNode<DrawingItem> First {
            get { return this.layerItems.First; }
        }

        public LinkedListNode<DrawingItem> Last {
            get { return this.layerItems.Last; }
        }

        public IEnumerator<DrawingItem> GetEnumerator() {
            return this.layerItems.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return this.layerItems.GetEnumerator();
        }

        // The tint under the names other callers use.
        public System.Windows.Media.Color GetColor() {
            return this.GetTint();
        }

        public System.Windows.Media.Color GetLayerColor() {
            return this.GetTint();
        }

        /// <summary>
        /// A changed item is announced with the replaced event, as NotifyItemAdding does.
        /// </summary>
        public void UpdateItem(DrawingItem item) {
            this.NotifyItemAdding(item);
        }

        // The removing, sorted (several items removed) and replaced (item changed) handlers under
        // the names the drill operations use.
        public void AddItemRemoved(ChangeHandler value) {
            this.AddItemRemovingHandler(value);
        }

        public void RemoveItemRemoved(ChangeHandler value) {
            this.RemoveItemRemovingHandler(value);
        }

        public void AddItemsRemoved(ChangeHandler value) {
            this.AddItemSortedHandler(value);
        }

        public void RemoveItemsRemoved(ChangeHandler value) {
            this.RemoveItemSortedHandler(value);
        }

        public void AddItemChanged(ChangeHandler value) {
            this.AddItemReplacedHandler(value);
        }

        public void RemoveItemChanged(ChangeHandler value) {
            this.RemoveItemReplacedHandler(value);
        }

        // The layer's name under the name the layer lists and the canvas read it by (the group's
        // own Name() hands out its shapes).
        public string GetName() {
            return this.Label;
        }

        /// <summary>
        /// Static factory for items with no layer, by the kind stored in a file (moved over from
        /// the left-out ShapeGroup2.LinkedListLayer.cs, on the DrawingItem classes built under their own names;
        /// the layer and track kinds, whose classes stay out of the build, are not made here).
        /// </summary>
        public static DrawingItem CreateItem(ElementKind kind, VertexBufferManager document, BufferManager viewPort = null) {
            switch (kind) {
            case ElementKind.Line:
                return new LineEntity(StringDecoder.Decrypt(957506102), document, true);

            case ElementKind.Arc:
                return new LineItem(StringDecoder.ResolveString(1017064632), document, true);

            case ElementKind.Polyline:
                return new PolylineItem(StringDecoder.DecryptString2(687115555), document, true);

            case ElementKind.ArcSegment:
                return new ArcItem(StringDecoder.DecodeString6(224054228), document, true);

            case ElementKind.Circle:
                return new CircleShape(StringDecoder.DecodeString5(1434660460), document, true);

            case ElementKind.Ellipse:
                return new ArcShape4(StringDecoder.DecodeString(540082149), document, true);

            case ElementKind.Spline:
                return new SplineShape(StringDecoder.DecodeString2(1906432652), document, true);

            case ElementKind.Label:
                // Files older than version 2002 store labels as chain segments.
                if (DrawingDocument.Version >= 2002) {
                    return new LabelShape(StringDecoder.DecodeString5(1434660460), document, true);
                }
                return new ChainSegment(StringDecoder.ResolveString(1017064632), document, true);

            case ElementKind.Chain:
                return new ChainSegment(StringDecoder.DecodeString6(224054228), document, true);

            case ElementKind.Composite:
                return new ItemGroup(StringDecoder.DecryptString2(687115555), document, true);

            case ElementKind.Sheet:
                return new HatchItem(StringDecoder.DecodeString2(1906432652), document, true);

            case ElementKind.Text:
                return new LinearDimension(StringDecoder.DecodeString(540082149), document, true);

            case ElementKind.Dimension:
                return new LabeledDimension(StringDecoder.DecodeString4(1467998781), document, true);

            case ElementKind.Pipe:
                return new PipeRoute(StringDecoder.DecodeString3(1540053451), document, true);

            case ElementKind.AngleDimension:
                return new AngleDimensionItem(StringDecoder.DecryptString(1890623625), document, true);

            case ElementKind.Group:
                return new FillRegion(StringDecoder.Decrypt(957506102), document, true);

            case ElementKind.Block:
                return new DrawingGroup(StringDecoder.ResolveString(1017064632), document, true);

            case ElementKind.Surface:
                return new SurfaceModel(StringDecoder.DecryptString(1890623625), document, true);
            }
            return null;
        }
    }
}
