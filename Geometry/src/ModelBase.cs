using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// LayoutBase as the item-based documents (ClusterBuilder, ItemArranger) of the other
    /// versions know it. Version A itself reaches LayoutBase's shared numbering under this name
    /// (AssimpModel counts its z-order through ModelBase.MaxZIndex, as LayoutState does through
    /// LayoutBase.NextZIndex), and a folder is built on either (FolderNode takes a LayoutBase, its
    /// other-version copy a ModelBase). So this is LayoutBase, with the numbering under the names
    /// those documents use, and the layers, items, selection and virtual stages of documents that
    /// hold DrawingItems in ShapeGroup2 layers.
    /// </summary>
    public abstract class ModelBase : LayoutBase
    {
        // The shared numbering under the names used here

        public static int MaxZIndex { get { return NextZIndex; } set { NextZIndex = value; } }

        public static int maxZOrder { get { return NextZIndex; } set { NextZIndex = value; } }

        public static int NextZOrder { get { return NextZIndex; } set { NextZIndex = value; } }

        /// <summary>
        /// The layout mode read from the last file.
        /// </summary>
        public static int formatVersion { get { return Mode; } set { Mode = value; } }

        /// <summary>
        /// A file is read with the numbering started again, as LayoutState.Load does.
        /// </summary>
        public static void BeginLoad()
        {
            ResetShared();
        }

        public static void BeginRead()
        {
            ResetShared();
        }

        public static void ResetLoadState()
        {
            ResetShared();
        }

        /// <summary>
        /// Called before an item is copied with its id kept.
        /// </summary>
        public static void Touch()
        {
            Prepare();
        }

        public static int GetNextDrawID()
        {
            return NextId();
        }

        /// <summary>
        /// Keeps a loaded id from being handed out again.
        /// </summary>
        public static void RegisterId(int id)
        {
            ReserveId(id);
        }

        public static double ConvertLength(object value, double defaultValue)
        {
            return ParseLength(value, defaultValue);
        }

        public static double ToLength(object value, double defaultValue)
        {
            return ParseLength(value, defaultValue);
        }

        // State of the item-based documents

        protected new ElementCollection layers;

        protected List<DrawingItem> items;

        protected List<DrawingItem> selectedItems;

        protected DrawingItem currentItem;

        protected ShapeGroup2 targetLayer;

        protected int itemCount;

        protected bool isTracking;

        protected D3DFontHost host;

        protected VertexBufferManager vertexManager;

        private int operationDepth;

        private ActionHandler editRequested;

        private EventHandler boundsChanged;

        private EventHandler loadStarted;

        private EventHandler loadFinished;

        // The same state under the names the documents' pieces use

        /// <summary>
        /// The default colour of new items (LayoutBase's shape colour).
        /// </summary>
        protected System.Windows.Media.Color lineColor { get { return defaultColor; } set { defaultColor = value; } }

        protected List<DrawingItem> elements { get { return items; } }

        protected int elementCount { get { return itemCount; } }

        protected LayoutBase documentState { get { return GetState(); } }

        public void RebuildItems()
        {
            Rebuild();
        }

        protected ModelBase()
        {
            layers = new ElementCollection();
            layers.SetOwner(this);
            items = new List<DrawingItem>();
            selectedItems = new List<DrawingItem>();
            // Changes are tracked from the start, as the PathNode document starts with its
            // change events on.
            isTracking = true;
        }

        // Layers

        public ShapeGroup2 AddGroup(ShapeGroup2 group)
        {
            layers.Add(group);
            if (targetLayer == null)
                targetLayer = group;
            OnChanged();
            return group;
        }

        public new void RemoveGroup(string name)
        {
            ShapeGroup2 group = layers.FindByName(name);
            if (group == null)
                return;
            layers.Remove(group);
            if (targetLayer == group)
                targetLayer = layers.Count > 0 ? layers[0] : null;
            OnChanged();
        }

        /// <summary>
        /// Adds a new item layer of the name: the item layer, not LayoutBase's shape group of the
        /// same name (as the item documents add CreateLayer's layer).
        /// </summary>
        public new ShapeGroup2 AddGroup(string name)
        {
            return AddGroup(CreateLayer(name));
        }

        public ShapeGroup2 CreateLayer(string name)
        {
            return new ShapeGroup2(name, GetGeometryManager(), true);
        }

        public ShapeGroup2 AddLayer(ShapeGroup2 group)
        {
            return AddGroup(group);
        }

        /// <summary>
        /// The first layer, which every document has.
        /// </summary>
        public ShapeGroup2 DefaultLayer()
        {
            return layers[0];
        }

        /// <summary>
        /// The layer new items go to.
        /// </summary>
        public ShapeGroup2 GetLayer()
        {
            return targetLayer;
        }

        public ShapeGroup2 GetTargetLayer()
        {
            return targetLayer;
        }

        /// <summary>
        /// The layer new items go to, under the names the documents' pieces and views use: the
        /// item layer, not LayoutBase's shape group of the same names.
        /// </summary>
        public new ShapeGroup2 GetCurrentLayer()
        {
            return targetLayer;
        }

        public new ShapeGroup2 GetActiveLayer()
        {
            return targetLayer;
        }

        public new ShapeGroup2 GetActiveGroup()
        {
            return targetLayer;
        }

        /// <summary>
        /// Lays the layers out again and redraws.
        /// </summary>
        public void RefreshLayers()
        {
            layers.UpdateAll();
            RefreshLayout();
        }

        public D3DFontHost GetRenderer()
        {
            return host;
        }

        /// <summary>
        /// The item layers under the names the loaders and items read them by: the item layers,
        /// not LayoutBase's shape groups of the same names.
        /// </summary>
        public new ElementCollection GetGroups()
        {
            return layers;
        }

        public new ElementCollection GetLayers()
        {
            return layers;
        }

        public ElementCollection GetItemLayers()
        {
            return layers;
        }

        /// <summary>
        /// The manager the items are made and drawn on.
        /// </summary>
        public VertexBufferManager GetBufferManager()
        {
            return vertexManager;
        }

        /// <summary>
        /// A new layer's number, from the shared id numbering, as version A's ElementGroup takes its id.
        /// </summary>
        public static int NextSerial()
        {
            return NextId();
        }

        /// <summary>
        /// The box around the items; empty for no items.
        /// </summary>
        public static System.Windows.Rect GetBounds(List<DrawingItem> items)
        {
            System.Windows.Rect bounds = System.Windows.Rect.Empty;
            foreach (DrawingItem item in items)
                bounds.Union(item.Bounds);
            return bounds;
        }

        // Items

        public void AddItem(DrawingItem item)
        {
            items.Add(item);
            itemCount++;
            OnChanged();
        }

        public void AddItems(List<DrawingItem> list)
        {
            foreach (DrawingItem item in list)
                AddItem(item);
        }

        public void RemoveItem(DrawingItem item)
        {
            selectedItems.Remove(item);
            if (items.Remove(item))
                itemCount--;
            if (currentItem == item)
                currentItem = null;
            OnChanged();
        }

        /// <summary>
        /// The list is copied first, as removing may change the list passed in (the selection).
        /// </summary>
        public void RemoveItems(List<DrawingItem> list)
        {
            foreach (DrawingItem item in new List<DrawingItem>(list))
                RemoveItem(item);
        }

        public void ClearItems()
        {
            items.Clear();
            selectedItems.Clear();
            currentItem = null;
            itemCount = 0;
            OnChanged();
        }

        public void UpdateItem(DrawingItem item)
        {
            if (item == currentItem || items.Contains(item))
                OnChanged();
        }

        public void UpdateItems(List<DrawingItem> list)
        {
            foreach (DrawingItem item in list)
                UpdateItem(item);
        }

        public List<DrawingItem> GetItemList()
        {
            return items;
        }

        /// <summary>
        /// The items selected in the view.
        /// </summary>
        public List<DrawingItem> GetSelectedDrawingItems()
        {
            return selectedItems;
        }

        /// <summary>
        /// The selected items under the names the documents' pieces use: the item selection, not
        /// LayoutBase's shape selection of the same names.
        /// </summary>
        public new List<DrawingItem> GetSelection()
        {
            return selectedItems;
        }

        protected new List<DrawingItem> selection { get { return selectedItems; } }

        public new void ClearSelection()
        {
            selectedItems.Clear();
            OnSelectionChanged();
        }

        // Brackets

        public void BeginOperation()
        {
            operationDepth++;
            BeginUndoGroup();
        }

        /// <summary>
        /// Ends an operation, also one broken off early.
        /// </summary>
        public void EndOperation()
        {
            if (operationDepth > 0)
                operationDepth--;
            EndUndoGroup();
        }

        /// <summary>
        /// True while an operation runs; the view then leaves the mouse alone.
        /// </summary>
        public bool IsOperationRunning()
        {
            return operationDepth > 0;
        }

        public void BeginChange()
        {
            BeginUndoGroup();
        }

        public void EndChange()
        {
            EndUndoGroup();
        }

        public void StartUndoRecord()
        {
            BeginUndoGroup();
        }

        public void StopUndoRecord()
        {
            EndUndoGroup();
        }

        /// <summary>
        /// Marks the point an undo goes back to: the items as they are now.
        /// </summary>
        public void SaveUndoState()
        {
            BeginUndoGroup();
            EndUndoGroup();
        }

        public void BeginTransaction()
        {
            BeginUndoGroup();
        }

        public void CommitTransaction()
        {
            EndUndoGroup();
        }

        public void SuspendUpdates()
        {
            BeginUpdate();
        }

        public void ResumeUpdates()
        {
            EndUpdate();
        }

        public void BeginReload()
        {
            BeginUpdate();
        }

        /// <summary>
        /// Item changes reach the bounds, the layers and the listeners again (see ClusterBuilder's
        /// OnChildUpdated), as the PathNode document's SuspendUpdates turns its change events back on.
        /// </summary>
        public void layer_end()
        {
            isTracking = true;
        }

        public void UpdateView()
        {
            RefreshView();
        }

        /// <summary>
        /// Drops the item being built, so the next tool starts afresh.
        /// </summary>
        public void ResetTool()
        {
            currentItem = null;
            isTracking = false;
        }

        // Events

        public void AddEditRequested(ActionHandler handler) { editRequested += handler; }

        public void RemoveEditRequested(ActionHandler handler) { editRequested -= handler; }

        public void AddBoundsChanged(EventHandler handler) { boundsChanged += handler; }

        public void RemoveBoundsChanged(EventHandler handler) { boundsChanged -= handler; }

        public void AddLoadStarted(EventHandler handler) { loadStarted += handler; }

        public void AddLoadFinished(EventHandler handler) { loadFinished += handler; }

        /// <summary>
        /// Asks the window to record or carry out an edit.
        /// </summary>
        public void RequestEdit(EditRequestArgs args)
        {
            if (editRequested != null)
                editRequested(this, args);
        }

        protected void OnBoundsChanged(EventArgs e)
        {
            if (boundsChanged != null)
                boundsChanged(this, e);
        }

        protected void OnLoadStarted(EventArgs e)
        {
            if (loadStarted != null)
                loadStarted(this, e);
        }

        protected void OnLoadFinished()
        {
            if (loadFinished != null)
                loadFinished(this, EventArgs.Empty);
        }

        // Notifications from the layers and items

        protected virtual void OnChildAttached(object sender, EventArgs e)
        {
            OnChanged();
        }

        protected virtual void OnChildUpdated(object sender, EventArgs e)
        {
            OnChanged();
        }

        protected virtual void OnChildrenAdded(object sender, ArcEventArgs e)
        {
            OnChanged();
        }

        protected virtual void OnChildrenRemoved(object sender, ArcEventArgs e)
        {
            OnChanged();
        }

        protected virtual void OnItemAttached(object sender, ArcEventArgs e)
        {
            OnChanged();
        }

        protected virtual void OnItemDetached(object sender, ArcEventArgs e)
        {
            OnChanged();
        }

        protected virtual void OnItemDisposed(object sender, EventArgs e)
        {
            OnChanged();
        }

        protected virtual void OnItemUpdated(object sender, EventArgs e)
        {
            OnChanged();
        }

        // Content stages the subclasses fill in

        public virtual void LoadFile(string path)
        {
            Load(path);
        }

        public virtual void Undo()
        {
            BeginUndo();
            Commit();
        }

        public virtual void Redo()
        {
            BeginRedo();
            Commit();
        }

        public virtual void ComputeLimits()
        {
            UpdateBounds();
        }

        protected virtual void RefreshBounds()
        {
            UpdateBounds();
        }

        public virtual Rect3D GetBounds3D()
        {
            return layers.GetBounds3D();
        }

        public virtual Rect3D Bounds()
        {
            return layers.GetBounds3D();
        }

        public Rect3D GetBoundingBox3D()
        {
            return this.GetBounds3D();
        }

        /// <summary>
        /// The buffers the items are drawn with.
        /// </summary>
        public virtual BufferManager Layer()
        {
            return null;
        }

        /// <summary>
        /// The stages below turn a list of items into the list drawn or written; the base passes
        /// the list on unchanged.
        /// </summary>
        public virtual List<DrawingItem> Arrange(List<DrawingItem> items)
        {
            return items;
        }

        public virtual List<DrawingItem> ArrangeRotated(List<DrawingItem> items)
        {
            return items;
        }

        public virtual List<DrawingItem> BuildLayout(List<DrawingItem> items)
        {
            return items;
        }

        public virtual List<DrawingItem> BuildStackedLayout(List<DrawingItem> items)
        {
            return items;
        }

        public virtual List<DrawingItem> BuildGroupedLayout(List<DrawingItem> items)
        {
            return items;
        }

        public virtual List<DrawingItem> CreateElements(List<DrawingItem> source)
        {
            return source;
        }

        public virtual List<DrawingItem> Subdivide(List<DrawingItem> items)
        {
            return items;
        }

        public virtual List<DrawingItem> Tessellate(List<DrawingItem> items)
        {
            return items;
        }
    }
}
