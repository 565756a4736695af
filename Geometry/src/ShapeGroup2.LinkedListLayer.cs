/*
 * Keeps an ordered layer of drawing items as a linked list, together with layer-wide settings:
 * title, tint, visibility, enabled flag, zoom and line-style profile. Changes to tint, zoom and
 * profile are pushed into the items already held, and each item picks up the layer's values as it
 * is added. AddItem, RemoveItem, AddRange and ReplaceAll mark the owning model modified and raise
 * the matching change handlers. The last three also cut Parent/Anchor links in both directions.
 * Settings are read and written by index, written out by GetTitle(BinaryWriter), and items are
 * built by kind through CreateItem or CreateItemOfKind. RefreshDependents should run once every
 * layer of the owner is filled, because it resolves stored parent and anchor ids across all of
 * them.
 */
namespace Geometry {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Media.Media3D;

    /// <summary>
    /// Layer of DrawingItems that is itself a LinkedList, so list order is drawing and
    /// serialization order. It exposes its settings as indexed properties and raises change events
    /// for the items it holds.
    /// </summary>
    [DefaultMember("Item")]
    public class ShapeGroup2 :
    System.Collections.Generic.LinkedList<DrawingItem>,
    System.IDisposable,
    IPathElement,
    System.ICloneable {
        private string title;
        private System.Windows.Media.Color tint;
        private bool visible;
        private bool enabled;
        /// <summary>
        /// Model that owns this layer. Most methods dereference it without a null check, so it must
        /// be set for the layer to be usable.
        /// </summary>
        private ModelBase owner;
        /// <summary>
        /// Gate read by OnItemRemoving: while false, the itemRemoving handlers are not raised.
        /// AddRange turns it off only around clearing an item's Layer and then turns it back on.
        /// </summary>
        private bool notifyRemoval;
        /// <summary>
        /// Raw zoom value. zoomLevel next to it is derived from it by SetZoom and is always handed
        /// to items together with it.
        /// </summary>
        private double zoom;
        private double zoomLevel;
        private Profile selection;
        /// <summary>
        /// Taken from ModelBase.NextSerial in the constructor. Clone and CloneWithTitle overwrite
        /// it with the source layer's value, so a copy shares the serial of its source.
        /// </summary>
        private int serial;
        /// <summary>
        /// Written to the stream as an extra label only when non-null.
        /// </summary>
        private object tag;
        private DrawingDocument context = null;
        private ChangeHandler itemAdding;
        private ChangeHandler itemRemoving;
        private ChangeHandler itemMoving;
        private ChangeHandler itemReplaced;
        private ChangeHandler itemSorted;
        private EventHandler invalidated;
        private EventHandler refreshed;

        /// <summary>
        /// Adds a handler without a lock. It reads the field, builds the combined delegate and
        /// swaps it in with CompareExchange only if the field still holds the value read; if
        /// another thread changed it meanwhile, the loop retries with the newer value. Every
        /// Add/Remove method below follows this pattern for its own field.
        /// </summary>
        public void AddItemAddingHandler(ChangeHandler value) {
            ChangeHandler Value_old;
            ChangeHandler Value_assumed;
            ChangeHandler newValue;
            Value_old = this.itemAdding;
            do {
                Value_assumed = Value_old;
                newValue = ((ChangeHandler)(Delegate.Combine(Value_assumed, (Delegate)value)));
                Value_old = System.Threading.Interlocked.CompareExchange<ChangeHandler>(ref this.itemAdding, newValue, Value_assumed);
            } while ((object)Value_old != Value_assumed);
        }

        /// <summary>
        /// Lock-free removal by the same compare-and-retry loop. Removing a handler that was never
        /// added leaves the delegate as it was.
        /// </summary>
        public void RemoveItemAddingHandler(ChangeHandler value) {
            ChangeHandler Value_old;
            ChangeHandler Value_assumed;
            ChangeHandler newValue;
            Value_old = this.itemAdding;
            do {
                Value_assumed = Value_old;
                newValue = ((ChangeHandler)(Delegate.Remove(Value_assumed, (Delegate)value)));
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
                newValue = ((ChangeHandler)(Delegate.Combine(Value_assumed, (Delegate)value)));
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
                newValue = ((ChangeHandler)(Delegate.Remove(Value_assumed, (Delegate)value)));
                Value_old = System.Threading.Interlocked.CompareExchange<ChangeHandler>(ref this.itemRemoving, newValue, Value_assumed);
            } while ((object)Value_old != Value_assumed);
        }

        public void AddItemMovingHandler(ChangeHandler value) {
            ChangeHandler Value_old;
            ChangeHandler Value_assumed;
            ChangeHandler newValue;
            Value_old = this.itemMoving;
            do {
                Value_assumed = Value_old;
                newValue = ((ChangeHandler)(Delegate.Combine(Value_assumed, (Delegate)value)));
                Value_old = System.Threading.Interlocked.CompareExchange<ChangeHandler>(ref this.itemMoving, newValue, Value_assumed);
            } while ((object)Value_old != Value_assumed);
        }

        public void RemoveItemMovingHandler(ChangeHandler value) {
            ChangeHandler Value_old;
            ChangeHandler Value_assumed;
            ChangeHandler newValue;
            Value_old = this.itemMoving;
            do {
                Value_assumed = Value_old;
                newValue = ((ChangeHandler)(Delegate.Remove(Value_assumed, (Delegate)value)));
                Value_old = System.Threading.Interlocked.CompareExchange<ChangeHandler>(ref this.itemMoving, newValue, Value_assumed);
            } while ((object)Value_old != Value_assumed);
        }

        public void AddItemReplacedHandler(ChangeHandler value) {
            ChangeHandler Value_old;
            ChangeHandler Value_assumed;
            ChangeHandler newValue;
            Value_old = this.itemReplaced;
            do {
                Value_assumed = Value_old;
                newValue = ((ChangeHandler)(Delegate.Combine(Value_assumed, (Delegate)value)));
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
                newValue = ((ChangeHandler)(Delegate.Remove(Value_assumed, (Delegate)value)));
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
                newValue = ((ChangeHandler)(Delegate.Combine(Value_assumed, (Delegate)value)));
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
                newValue = ((ChangeHandler)(Delegate.Remove(Value_assumed, (Delegate)value)));
                Value_old = System.Threading.Interlocked.CompareExchange<ChangeHandler>(ref this.itemSorted, newValue, Value_assumed);
            } while ((object)Value_old != Value_assumed);
        }

        public void AddInvalidatedHandler(EventHandler value) {
            EventHandler Value_old;
            EventHandler Value_assumed;
            EventHandler newValue;
            Value_old = this.invalidated;
            do {
                Value_assumed = Value_old;
                newValue = ((EventHandler)(Delegate.Combine(Value_assumed, (Delegate)value)));
                Value_old = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.invalidated, newValue, Value_assumed);
            } while ((object)Value_old != Value_assumed);
        }

        public void RemoveInvalidatedHandler(EventHandler value) {
            EventHandler Value_old;
            EventHandler Value_assumed;
            EventHandler newValue;
            Value_old = this.invalidated;
            do {
                Value_assumed = Value_old;
                newValue = ((EventHandler)(Delegate.Remove(Value_assumed, (Delegate)value)));
                Value_old = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.invalidated, newValue, Value_assumed);
            } while ((object)Value_old != Value_assumed);
        }

        public void AddRefreshedHandler(EventHandler value) {
            EventHandler Value_old;
            EventHandler Value_assumed;
            EventHandler newValue;
            Value_old = this.refreshed;
            do {
                Value_assumed = Value_old;
                newValue = ((EventHandler)(Delegate.Combine(Value_assumed, (Delegate)value)));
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
                newValue = ((EventHandler)(Delegate.Remove(Value_assumed, (Delegate)value)));
                Value_old = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.refreshed, newValue, Value_assumed);
            } while ((object)Value_old != Value_assumed);
        }

        public string GetTitle() {
            return this.title;
        }

        /// <summary>
        /// Stores the title with no change check, so the refreshed event fires even when the value
        /// is the same.
        /// </summary>
        public void SetTitle(string value) {
            this.title = value;
            this.OnRefreshed(EventArgs.Empty);
        }

        public System.Windows.Media.Color GetTint() {
            return this.tint;
        }

        /// <summary>
        /// ApplyTint updates items only when the colour really differs, but refreshed is raised on
        /// every call.
        /// </summary>
        public void SetTint(System.Windows.Media.Color value) {
            this.ApplyTint(value);
            this.OnRefreshed(EventArgs.Empty);
        }

        public bool GetVisible() {
            return this.visible;
        }

        /// <summary>
        /// Invalidates the owner and then raises the invalidated event through AddShape. Items are
        /// not touched here; the visible flag is instead checked by RefreshVisibility, UpdateItems,
        /// ResetItems and Draw.
        /// </summary>
        public void SetVisible(bool value) {
            this.visible = value;
            this.owner.Invalidate();
            this.AddShape(EventArgs.Empty);
        }

        public bool GetEnabled() {
            return this.enabled;
        }

        public void SetEnabled(bool value) {
            this.enabled = value;
            this.OnRefreshed(EventArgs.Empty);
        }

        /// <summary>
        /// Buffer manager of the owning model, shared by every item this layer creates.
        /// </summary>
        public VertexBufferManager GetHostState() {
            return this.owner.GetBufferManager();
        }

        public ModelBase GetOwner() {
            return this.owner;
        }

        /// <summary>
        /// Unions the 3D bounds of all items, starting from the first item's box. For example,
        /// items spanning (0,0,0)-(1,1,1) and (2,0,0)-(3,1,1) give (0,0,0)-(3,1,1). An empty layer
        /// returns Rect3D.Empty.
        /// </summary>
        public System.Windows.Media.Media3D.Rect3D GetBounds3D() {
            Rect3D ext = Rect3D.Empty;
            LinkedListNode<DrawingItem> item = null;
            if (this.Count > 0) {
                ext = base.First.Value.GetBounds3D2();
                item = base.First.Next;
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

        /// <summary>
        /// Goes through ApplySelection, so the new profile is also pushed into every item's
        /// LineStyle.
        /// </summary>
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

        /// <summary>
        /// The four On... raisers below do nothing when no handler is attached. Subclasses may
        /// override them to change how each event is raised.
        /// </summary>
        protected virtual void OnItemAdding(ArcEventArgs e) {
            if (this.itemAdding == null) {
                return;
            }
            this.itemAdding(this, e);
        }

        /// <summary>
        /// Removal handlers fire only while notifyRemoval is true, so AddRange can clear an item's
        /// Layer without raising removal handlers.
        /// </summary>
        protected virtual void OnItemRemoving(ArcEventArgs e) {
            if (this.itemRemoving == null) {
                return;
            }
            if (this.notifyRemoval) {
                this.itemRemoving(this, e);
            }
        }

        protected virtual void OnItemReplaced(ArcEventArgs e) {
            if (this.itemReplaced == null) {
                return;
            }
            this.itemReplaced(this, e);
        }

        protected virtual void OnItemMoving(ArcEventArgs e) {
            if (this.itemMoving == null) {
                return;
            }
            this.itemMoving(this, e);
        }

        public void NotifyItemAdding(DrawingItem item) {
            this.OnItemReplaced(new ArcEventArgs(this, item, false));
        }

        public void NotifyItemMoving(DrawingItem item) {
            this.OnItemMoving(new ArcEventArgs(this, item, false));
        }

        protected virtual void OnItemSorted(ArcEventArgs e) {
            if (this.itemSorted == null) {
                return;
            }
            this.itemSorted(this, e);
        }

        /// <summary>
        /// Raises the invalidated event, not a shape addition; SetVisible is its caller here. The
        /// call goes through SettingsStore.RaiseEvent rather than invoking the delegate directly.
        /// </summary>
        protected void AddShape(EventArgs e) {
            if (this.invalidated == null) {
                return;
            }
            SettingsStore.RaiseEvent(this.invalidated, this, e, 611, 513);
        }

        /// <summary>
        /// Before raising refreshed, calls Context().Values() on the owner's buffer manager when
        /// one exists. A null host state simply skips that step.
        /// </summary>
        protected void OnRefreshed(EventArgs e) {
            if (this.GetHostState() != null) {
                this.GetHostState().Context().Values();
            }
            if (this.refreshed == null) {
                return;
            }
            SettingsStore.RaiseEvent(this.refreshed, this, e, 817, 851);
        }

        /// <summary>
        /// Looks up an item whose ZOrder equals id, first in this layer and then, if searchAll is
        /// set, in every other layer of the owner. Those nested searches pass false, so they never
        /// fan out again. The result is null when nothing matches, and the first match in list
        /// order wins.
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
        /// Only visible and notifyRemoval are set true; enabled stays false. SetZoom(0.35) takes
        /// effect because zoom starts at 0, giving zoomLevel 1 (0.35 is below 0.7). The list is
        /// still empty, so no item is updated.
        /// </summary>
        public ShapeGroup2(ModelBase owner, string title) {
            this.owner = owner;
            this.title = title;
            this.visible = true;
            this.tint = SubmitEventArgs.GetColor(949, 967);
            this.notifyRemoval = true;
            this.SetZoom(0.35);
            this.serial = ModelBase.NextSerial();
        }

        /// <summary>
        /// Disposes every item but leaves them in the list.
        /// </summary>
        public virtual void Dispose() {
            foreach (DrawingItem item in this) {
                item.Dispose();
            }
        }

        /// <summary>
        /// Snapshot in list order; later changes to the layer do not affect the returned list.
        /// </summary>
        public System.Collections.Generic.List<DrawingItem> ToList() {
            System.Collections.Generic.List<DrawingItem> list = new System.Collections.Generic.List<DrawingItem>();
            foreach (DrawingItem item in this) {
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Copies the settings, selection and serial into a new layer for the same owner. The items
        /// are not copied, so the result is empty. The copy's zoom and zoomLevel are set directly,
        /// bypassing SetZoom.
        /// </summary>
        public object Clone() {
            ShapeGroup2 copy = new ShapeGroup2(this.owner, this.title);
            copy.visible = this.visible;
            copy.tint = this.tint;
            copy.enabled = this.enabled;
            copy.zoom = this.zoom;
            copy.zoomLevel = this.zoomLevel;
            copy.selection = this.selection;
            copy.serial = this.serial;
            return copy;
        }

        /// <summary>
        /// Same as Clone except that the copy receives the given title.
        /// </summary>
        public object CloneWithTitle(string title) {
            ShapeGroup2 copy = new ShapeGroup2(this.owner, title);
            copy.visible = this.visible;
            copy.tint = this.tint;
            copy.enabled = this.enabled;
            copy.zoom = this.zoom;
            copy.zoomLevel = this.zoomLevel;
            copy.selection = this.selection;
            copy.serial = this.serial;
            return copy;
        }

        /// <summary>
        /// Returns {2, 3} only when the owner is an ItemArranger, otherwise an empty array. A new
        /// array is built on each call.
        /// </summary>
        public virtual int[] GetSizeHints() {
            if (this.owner is ItemArranger) {
                return new int[] {
                    2,
                    3
                };
            }
            return new int[0];
        }

        public virtual int[] GetDefaultSizeHints() {
            return new int[0];
        }

        /// <summary>
        /// Value for each settings row. Index 0 is the tint and index 1 the enabled flag. Index 2
        /// is a string array whose first entry is the formatted current zoom, followed by fixed
        /// choices. Index 3 is an array of profile names whose slot 0 holds the current choice. Any
        /// other index gives null.
        /// </summary>
        public object GetPropertyByIndex(int index) {
            switch (index) {
            case 0:
                return this.tint;

            case 1:
                return this.enabled;

            case 2:
                return new string[] {
                    SyntaxColorizer.ConcatStrings(SphereMeshBuilder.FormatValue(ref this.zoom, StringDecoder.DecodeString3(1540053090), 1003, 948), StringDecoder.DecodeString3(1540053091), 860, 836),
                    StringDecoder.Decrypt(957506533),
                    StringDecoder.DecodeString(540081738),
                    StringDecoder.DecodeString5(1434660789),
                    StringDecoder.DecryptString(1890623830),
                    StringDecoder.DecryptString2(687115501),
                    StringDecoder.Decrypt(957506532),
                    StringDecoder.DecodeString(540081737),
                    StringDecoder.DecodeString5(1434660790),
                    StringDecoder.DecodeString2(1906432785)
                };

            case 3:
                {
                    // One more slot than there are profiles. Slots 1..n hold every profile name in
                    // list order, and slot 0 is filled below with the current one. With three
                    // profiles the array has four entries.
                    string[] names = new string[ProfileList.Instance.Count + 1];
                    for (int i = 1; i < names.Length; i++) {
                        names[i] = ProfileList.Instance[i - 1].GetName();
                    }
                    if (this.selection != null) {
                        names[0] = this.selection.GetName();
                    }
                    else {
                        // Without a selection, slot 0 shows a default profile found by name. That
                        // lookup result is dereferenced, so the name must exist in ProfileList.
                        names[0] = ProfileList.Instance.FindByName(StringDecoder.DecodeString4(1467999226)).GetName();
                    }
                    return names;
                }
            }
            return null;
        }

        /// <summary>
        /// Key names for the same indexes as GetPropertyByIndex and TrySetProperty. Any other index
        /// falls back to one shared name.
        /// </summary>
        public string GetKeyName(int index) {
            switch (index) {
            case 0:
                return StringDecoder.DecodeString2(1906432702);

            case 1:
                return StringDecoder.DecodeString4(1467999225);

            case 2:
                return StringDecoder.DecodeString3(1540053116);

            case 3:
                return StringDecoder.ResolveString(1017064722);
            }
            return StringDecoder.DecodeString6(224054228);
        }

        public int GetFormatVersion() {
            return 4;
        }

        /// <summary>
        /// Applies an edited settings row by index and always returns true, even for an unknown
        /// index, which is ignored. Cases 0, 2 and 3 expect the shapes that GetPropertyByIndex
        /// produces for the same index, and a value of another type throws on the cast.
        /// </summary>
        public bool TrySetProperty(int index, object value) {
            switch (index) {
            case 0:
                // A tint arriving as text is converted to a Color first; any other value must
                // already be a Color.
                if (value is string) {
                    this.SetTint(ValueConverter.ToColor(value));
                }
                else {
                    this.SetTint((System.Windows.Media.Color) value);
                }
                break;

            case 1:
                this.enabled = (bool) value;
                this.OnRefreshed(EventArgs.Empty);
                break;

            case 2: {
                    // When the value is not an array, num stays equal to the current zoom. SetZoom
                    // then does nothing, yet refreshed is still raised.
                    double num = this.zoom;
                    if (value is Array) {
                        string str = (string)SplashWindow.GetElement((Array)value, 0, 371, 321);
                        // Strips a fixed suffix from the first element before parsing. Unparseable
                        // text yields 0 through the fallback argument.
                        str = PathHelper2.RemoveSuffix(str, StringDecoder.DecodeString4(1467998816));
                        num = ValueConverter2.ToDouble(str, 0d);
                    }
                    this.SetZoom(num);
                    this.OnRefreshed(EventArgs.Empty);
                    break;
                }
            case 3: {
                    // Only the first element of the array is used, as the profile name.
                    string str = (string)SplashWindow.GetElement((Array)value, 0, 8, 58);
                    this.SelectProfileByName(str);
                    this.OnRefreshed(EventArgs.Empty);
                    break;
                }
            }
            return true;
        }

        public bool HasChildren() {
            return false;
        }

        public System.Windows.Media.FontFamily GetFontFamily(int index) {
            return null;
        }

        /// <summary>
        /// Does nothing unless the colour differs from the stored tint. When it does, the model is
        /// marked modified and the colour is stored. Only items whose IsReady is true get the new
        /// Color, inside a BeginUpdate/EndUpdate pair so the owner can batch the changes, and then
        /// the owner is invalidated.
        /// </summary>
        private void ApplyTint(System.Windows.Media.Color color) {
            if (ColorPickerControl2.ColorsDiffer(this.tint, color, 963, 934)) {
                this.owner.SetModified(true);
                this.tint = color;
                this.owner.BeginUpdate();
                foreach (DrawingItem item in this) {
                    if (item.IsReady) {
                        item.Color = color;
                    }
                }
                this.owner.EndUpdate();
                this.owner.Invalidate();
            }
        }

        /// <summary>
        /// RefreshVisibility, UpdateItems and ResetItems walk the items only while the layer is
        /// visible; a hidden layer leaves its items untouched.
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
        /// 2D counterpart of GetBounds3D, built from each item's Bounds. An empty layer returns
        /// Rect.Empty.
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

        /// <summary>
        /// Calls InitializeGeometry on each item, in list order.
        /// </summary>
        public void EndEdits() {
            foreach (DrawingItem item in this) {
                item.InitializeGeometry();
            }
        }

        /// <summary>
        /// Appends the item and gives it the layer's line settings. A Pipe item is instead given a
        /// fixed offset (1, 0.35), which is the zoomLevel SetZoom gives for 0.35, and a fixed
        /// profile looked up by name. The itemAdding handlers run only after the item is already in
        /// the list.
        /// </summary>
        public void AddItem(DrawingItem item) {
            this.owner.SetModified(true);
            this.AddLast(item);
            if (item.Transform == ElementKind.Pipe) {
                item.SetOffset(1, 0.35);
                item.LineStyle = ProfileList.Instance.FindByName(StringDecoder.Decrypt(957506535));
            }
            else {
                item.SetOffset(this.zoomLevel, this.zoom);
                item.LineStyle = this.selection;
            }
            this.OnItemAdding(new ArcEventArgs(this, item, false));
        }

        /// <summary>
        /// Takes the item out of the list and breaks its links in both directions: the item's
        /// Parent loses its Anchor, and the item's Anchor loses its Parent. Removal handlers then
        /// run while item.Layer still points here, and the Layer is cleared last.
        /// </summary>
        public void RemoveItem(DrawingItem item) {
            this.owner.SetModified(true);
            this.Remove(item);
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
            this.OnItemRemoving(new ArcEventArgs(this, item, false));
            item.Layer = null;
        }

        /// <summary>
        /// Despite taking a list to add, this removes each listed item from the layer and unlinks
        /// its Parent and Anchor the same way RemoveItem does. It then raises a single itemSorted
        /// event carrying the whole list, instead of one removal event per item.
        /// </summary>
        public void AddRange(System.Collections.Generic.List<DrawingItem> items) {
            this.owner.SetModified(true);
            System.Collections.Generic.List<DrawingItem>.Enumerator enumerator = items.GetEnumerator();
            try {
                while (enumerator.MoveNext()) {
                    DrawingItem current = enumerator.Current;
                    this.Remove(current);
                    DrawingItem parent = current.Parent;
                    DrawingItem anchor = current.Anchor;
                    current.Parent = null;
                    current.Anchor = null;
                    // notifyRemoval is off only while Layer is set to null, so a removal raised
                    // during that assignment does not reach the itemRemoving handlers.
                    this.notifyRemoval = false;
                    current.Layer = null;
                    this.notifyRemoval = true;
                    if (parent != null) {
                        parent.Anchor = null;
                    }
                    if (anchor != null) {
                        anchor.Parent = null;
                    }
                }
            } finally {
                enumerator.Dispose();
            }
            this.OnItemSorted(new ArcEventArgs(items));
        }

        /// <summary>
        /// Empties the layer from the front, unlinking each item as RemoveItem does but without
        /// per-item removal events. It then invalidates the owner once and raises itemSorted with a
        /// snapshot of all removed items.
        /// </summary>
        public void ReplaceAll() {
            this.owner.SetModified(true);
            // The copy is taken before the loop empties the list, so the event still carries every
            // removed item.
            System.Collections.Generic.List<DrawingItem> list = new System.Collections.Generic.List<DrawingItem>(this);
            while (this.First != null) {
                DrawingItem first = this.First.Value;
                this.Remove(first);
                DrawingItem old1 = first.Parent;
                DrawingItem old2 = first.Anchor;
                first.Parent = null;
                first.Anchor = null;
                first.Layer = null;
                if (old1 != null) {
                    old1.Anchor = null;
                }
                if (old2 != null) {
                    old2.Parent = null;
                }
            }
            this.owner.Invalidate();
            this.OnItemSorted(new ArcEventArgs(list));
        }

        public override string ToString() {
            return this.title;
        }

        /// <summary>
        /// Writes the layer's settings in a fixed order: title, tint, visible, enabled, zoom,
        /// serial, the optional tag, the optional selection profile, the item count and then each
        /// item. zoomLevel is not written, since SetZoom derives it from zoom.
        /// </summary>
        public void GetTitle(System.IO.BinaryWriter writer) {
            BinaryHelper.WriteString(writer, StringDecoder.DecodeString3(1540053350), this.title);
            BinaryHelper.WriteColor(writer, StringDecoder.DecryptString(1890623541), this.tint);
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString4(1467999224), this.visible);
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString(540081719), this.enabled);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString2(1906432986), this.zoom);
            BinaryHelper.WriteInt(writer, StringDecoder.DecryptString2(687115503), (int)this.serial);
            if (this.tag != null) {
                RouteGenerator.WriteLabel(writer, ImageAsset.ObjectToString(this.tag, 541, 632), 99, 111);
            }
            if (this.selection != null) {
                RouteGenerator.WriteLabel(writer, StringDecoder.DecryptString2(687115502), 551, 555);
                this.selection.Write(writer);
            }
            // The count comes before the items, and each item is preceded by its ElementKind as an
            // int, the same key CreateItem switches on.
            BinaryHelper.WriteInt(writer, StringDecoder.DecodeString2(1906432787), this.Count);
            foreach (DrawingItem item in this) {
                PrioritizedPlacement.WriteInt(writer, (int)item.Transform, 382, 305);
                item.Save(writer);
                // Lets pending UI events run between items.
                ThreadHelper.DoEvents();
            }
            writer.Write(StringDecoder.DecodeString(540081718));
        }

        /// <summary>
        /// Resolves each item's stored parent and anchor ids into references; an id below 0 means
        /// no link. The search runs across all layers of the owner. All links are resolved in the
        /// first pass before the second pass raises itemAdding for every item, so handlers see
        /// fully linked items.
        /// </summary>
        public void RefreshDependents() {
            foreach (DrawingItem item in this) {
                if (item.ParentZOrder >= 0) {
                    item.Parent = this.FindItemById(item.ParentZOrder, true);
                }
                if (item.AnchorZOrder >= 0) {
                    item.Anchor = this.FindItemById(item.AnchorZOrder, true);
                }
            }
            foreach (DrawingItem item2 in this) {
                this.OnItemAdding(new ArcEventArgs(this, item2, false));
            } 
        }

        /// <summary>
        /// Builds an empty item of the given kind bound to the owner's buffer manager. The Layer
        /// and Track kinds cast the owner to ItemArranger, which throws if it is another kind of
        /// model. An unlisted kind returns null.
        /// </summary>
        private DrawingItem CreateItemOfKind(ElementKind kind) {
            switch (kind) {
            case ElementKind.Line:
                return new LineEntity(StringDecoder.DecodeString6(224054228), this.owner.GetBufferManager(), true);

            case ElementKind.Arc:
                return new ArcShape2(StringDecoder.DecryptString2(687115555), this.owner.GetBufferManager(), true);

            case ElementKind.Polyline:
                return new Polyline3D(StringDecoder.DecodeString4(1467998781), this.owner.GetBufferManager(), true);

            case ElementKind.ArcSegment:
                return new ArcShape3(StringDecoder.DecodeString(540082149), this.owner.GetBufferManager(), true);

            case ElementKind.Circle:
                return new CircleShape(StringDecoder.DecodeString2(1906432652), this.owner.GetBufferManager(), true);

            case ElementKind.Ellipse:
                return new ArcShape4(StringDecoder.DecodeString3(1540053451), this.owner.GetBufferManager(), true);

            case ElementKind.Spline:
                return new SplineShape(StringDecoder.DecryptString(1890623625), this.owner.GetBufferManager(), true);

            case ElementKind.Label:
                // Document version 2002 or later builds a LabelShape for a label kind; older
                // versions get a ChainSegment.
                if (DrawingDocument.Version >= 2002) {
                    return new LabelShape(StringDecoder.DecodeString2(1906432652), this.owner.GetBufferManager(), true);
                }
                return new ChainSegment(StringDecoder.DecryptString2(687115555), this.owner.GetBufferManager(), true);

            case ElementKind.Chain:
                return new ChainSegment(StringDecoder.DecodeString(540082149), this.owner.GetBufferManager(), true);

            case ElementKind.Layer:
                return new SceneLayer(StringDecoder.DecodeString2(1906432652), this.owner.GetBufferManager(), ((ItemArranger)this.owner).Layer(), true);

            case ElementKind.Composite:
                return new CompositeShape(StringDecoder.DecodeString4(1467998781), this.owner.GetBufferManager(), true);

            case ElementKind.Sheet:
                return new SheetPart(StringDecoder.DecryptString(1890623625), this.owner.GetBufferManager(), true);

            case ElementKind.Text:
                return new TextLabel(StringDecoder.DecodeString3(1540053451), this.owner.GetBufferManager(), true);

            case ElementKind.Dimension:
                return new LabeledDimension(StringDecoder.Decrypt(957506102), this.owner.GetBufferManager(), true);

            case ElementKind.Pipe:
                return new PipeRoute(StringDecoder.DecodeString5(1434660460), this.owner.GetBufferManager(), true);

            case ElementKind.AngleDimension:
                return new AngleDimension(StringDecoder.ResolveString(1017064632), this.owner.GetBufferManager(), true);

            case ElementKind.Group:
                return new ShapeGroup(StringDecoder.DecodeString6(224054228), this.owner.GetBufferManager(), true);

            case ElementKind.Block:
                return new DrawingGroup(StringDecoder.DecryptString2(687115555), this.owner.GetBufferManager(), true);

            case ElementKind.Track:
                return new TrackSurface(StringDecoder.DecryptString(1890623625), this.owner.GetBufferManager(), ((ItemArranger)this.owner).Layer(), true);

            case ElementKind.Surface:
                return new SurfaceModel(StringDecoder.ResolveString(1017064632), this.owner.GetBufferManager(), true);
            }
            return null;
        }

        /// <summary>
        /// Static variant of CreateItemOfKind for callers without a layer. The Layer and Track
        /// kinds take viewPort, which may stay null, instead of the owner's arranger layer. An
        /// unlisted kind returns null.
        /// </summary>
        public static DrawingItem CreateItem(ElementKind kind, VertexBufferManager document, BufferManager viewPort = null) {
            switch (kind) {
            case ElementKind.Line:
                return new LineEntity(StringDecoder.Decrypt(957506102), document, true);

            case ElementKind.Arc:
                return new ArcShape2(StringDecoder.ResolveString(1017064632), document, true);

            case ElementKind.Polyline:
                return new Polyline3D(StringDecoder.DecryptString2(687115555), document, true);

            case ElementKind.ArcSegment:
                return new ArcShape3(StringDecoder.DecodeString6(224054228), document, true);

            case ElementKind.Circle:
                return new CircleShape(StringDecoder.DecodeString5(1434660460), document, true);

            case ElementKind.Ellipse:
                return new ArcShape4(StringDecoder.DecodeString(540082149), document, true);

            case ElementKind.Spline:
                return new SplineShape(StringDecoder.DecodeString2(1906432652), document, true);

            case ElementKind.Label:
                if (DrawingDocument.Version >= 2002) {
                    return new LabelShape(StringDecoder.DecodeString5(1434660460), document, true);
                }
                return new ChainSegment(StringDecoder.ResolveString(1017064632), document, true);

            case ElementKind.Chain:
                return new ChainSegment(StringDecoder.DecodeString6(224054228), document, true);

            case ElementKind.Layer:
                return new SceneLayer(StringDecoder.DecodeString5(1434660460), document, viewPort, true);

            case ElementKind.Composite:
                return new CompositeShape(StringDecoder.DecryptString2(687115555), document, true);

            case ElementKind.Sheet:
                return new SheetPart(StringDecoder.DecodeString2(1906432652), document, true);

            case ElementKind.Text:
                return new TextLabel(StringDecoder.DecodeString(540082149), document, true);

            case ElementKind.Dimension:
                return new LabeledDimension(StringDecoder.DecodeString4(1467998781), document, true);

            case ElementKind.Pipe:
                return new PipeRoute(StringDecoder.DecodeString3(1540053451), document, true);

            case ElementKind.AngleDimension:
                return new AngleDimension(StringDecoder.DecryptString(1890623625), document, true);

            case ElementKind.Group:
                return new ShapeGroup(StringDecoder.Decrypt(957506102), document, true);

            case ElementKind.Block:
                return new DrawingGroup(StringDecoder.ResolveString(1017064632), document, true);

            case ElementKind.Track:
                return new TrackSurface(StringDecoder.Decrypt(957506102), document, viewPort, true);

            case ElementKind.Surface:
                return new SurfaceModel(StringDecoder.DecryptString(1890623625), document, true);
            }
            return null;
        }

        /// <summary>
        /// Renders each item to the PDF graphics in list order, passing the owner's unit, the scale
        /// and the clip. A hidden layer draws nothing.
        /// </summary>
        public void Draw(PdfSharp.Drawing.XGraphics graphics, double scale, System.Windows.Rect clip) {
            if (this.visible) {
                foreach (DrawingItem item in this) {
                    item.Render(graphics, this.owner.GetUnit(), scale, clip);
                }
            }
        }

        /// <summary>
        /// Runs only when the value changes. zoomLevel is 1 below 0.7, 2 from 0.7 to below 1.4, and
        /// 3 from 1.4 up; for example, 1.0 gives level 2. Every item then receives the new level
        /// and zoom.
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
                foreach (DrawingItem item in this) {
                    item.SetOffset(this.zoomLevel, this.zoom);
                }
            }
        }

        /// <summary>
        /// A reserved name leaves item null, which clears the selection. Any other name is looked
        /// up in ProfileList and applied.
        /// </summary>
        private void SelectProfileByName(string name) {
            Profile item = null;
            if (Gauge.NotEquals(name, StringDecoder.DecodeString2(1906432786), 581, 557)) {
                item = ProfileList.Instance.FindByName(name);
            }
            this.ApplySelection(item);
        }

        /// <summary>
        /// A no-op when the same profile instance is already selected. Otherwise every item's
        /// LineStyle is set to the profile, or to null when clearing, before the field is updated.
        /// </summary>
        private void ApplySelection(Profile profile) {
            if (profile == this.selection) {
                return;
            }
            if (profile == null) {
                foreach (DrawingItem item in this) {
                    item.LineStyle = null;
                }
            }
            else {
                foreach (DrawingItem item2 in this) {
                    item2.LineStyle = profile;
                }
            }
            this.selection = profile;
        }

        /// <summary>
        /// Runs StringDecoder.Initialize once before the type is first used, so the decoded strings
        /// used throughout the class are available.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        static ShapeGroup2() {
            StringDecoder.Initialize();
        }
    }
}
