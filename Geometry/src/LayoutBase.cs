using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;

namespace Geometry
{
    /// <summary>
    /// The base of the 2-D drawing documents (LayoutState) and model documents (AssimpModel):
    /// the groups (layers) holding the shapes, the active group, the selection, change and
    /// update brackets, status and progress, and the numbering shared by all shapes.
    /// Subclasses build their content through the virtual stages.
    /// </summary>
    public abstract class LayoutBase
    {
        // Numbering shared by all documents

        private static int lastId;

        private static int lastNumber;

        private static int lastIndex;

        public static int NextZIndex { get; set; }

        /// <summary>
        /// The layout mode read from the last file.
        /// </summary>
        public static int Mode { get; set; }

        public static int NextId()
        {
            return ++lastId;
        }

        /// <summary>
        /// Keeps id from being handed out again, as when a shape with that id was loaded.
        /// </summary>
        public static void ReserveId(int id)
        {
            if (id > lastId)
                lastId = id;
        }

        public static int NextNumber()
        {
            return ++lastNumber;
        }

        public static int TakeNextNumber()
        {
            return ++lastNumber;
        }

        public static int NextIndex()
        {
            return ++lastIndex;
        }

        /// <summary>
        /// Starts the numbering again, as for a new drawing.
        /// </summary>
        public static void ResetShared()
        {
            lastId = 0;
            lastNumber = 0;
            lastIndex = 0;
            NextZIndex = 0;
        }

        public static void ResetDefaults()
        {
            Mode = 0;
            NextZIndex = 0;
        }

        /// <summary>
        /// Called before a shape is copied: the copy takes the next number in the sequence.
        /// </summary>
        public static void Prepare()
        {
            if (lastNumber < lastId)
                lastNumber = lastId;
        }

        public static DateTime CurrentTime()
        {
            return DateTime.Now;
        }

        public static long CurrentTicks()
        {
            return DateTime.Now.Ticks;
        }

        public static double ToDouble(object value, double defaultValue)
        {
            return ValueConverter.ToDouble(value, defaultValue);
        }

        public static double ParseDouble(object value, double defaultValue)
        {
            return ValueConverter.ToDouble(value, defaultValue);
        }

        public static double ParseLength(object value, double defaultValue)
        {
            return ValueConverter.ToDouble(value, defaultValue);
        }

        /// <summary>
        /// The box around the shapes; empty for no shapes.
        /// </summary>
        public static Rect GetBounds(List<Shape2> shapes)
        {
            Rect bounds = Rect.Empty;
            foreach (Shape2 shape in shapes)
                bounds.Union(shape.Bounds2());
            return bounds;
        }

        // State

        protected GeometryManager geometryManager;

        protected BufferPool context;

        protected GroupList groupList;

        protected ElementGroup activeGroup;

        protected List<Shape2> selectedShapes;

        protected TORVITRO.GraphicsUnit unit;

        protected ColorPickerBase view;

        private ItemOwner pages;

        private bool modified;

        private bool notifying;

        private int updateDepth;

        private int layoutDepth;

        private int undoDepth;

        private bool undoOpened;

        private string statusText;

        private bool progressVisible;

        private ColorChangedArgs progress;

        private EventHandler changed;

        private EventHandler activated;

        private EventHandler styleChanged;

        private EventHandler selectionChanged;

        private EventHandler itemActivated;

        private EventHandler updated;

        private EventHandler invalidated;

        private ColorChangedHandler stateChanged;

        /// <summary>
        /// Raised when shapes are deleted from the document.
        /// </summary>
        public event EventHandler Deleted;

        /// <summary>
        /// Raised when the document is loaded again, as the activated handlers are.
        /// </summary>
        public event EventHandler Closed
        {
            add { activated += value; }
            remove { activated -= value; }
        }

        protected LayoutBase()
        {
            groupList = new GroupList();
            groupList.set_Host(this);
            selectedShapes = new List<Shape2>();
            pages = new ItemOwner();
            notifying = true;
            unit = TORVITRO.GraphicsUnit.Millimeter;
        }

        /// <summary>
        /// The groups of the document: the ItemCollection2 of its layers, with the boxes around
        /// all of them under the names the documents use.
        /// </summary>
        public class GroupList : ItemCollection2
        {
            public Rect GetBounds2D()
            {
                return Bounds();
            }

            public Rect3D GetBounds()
            {
                return Bounds3D();
            }

            public Rect3D GetBounds3D()
            {
                return Bounds3D();
            }

            public Rect3D ComputeBounds()
            {
                return Bounds3D();
            }

            public void AddItemAdded(ChangeCallback handler)
            {
                add_ItemAdded(handler);
            }

            public void AddItemAddedHandler(ChangeCallback handler)
            {
                add_ItemAdded(handler);
            }

            public void RemoveItemAdded(ChangeCallback handler)
            {
                remove_ItemAdded(handler);
            }

            public void RemoveItemAddedHandler(ChangeCallback handler)
            {
                remove_ItemAdded(handler);
            }

            public void AddItemRemoved(ChangeCallback handler)
            {
                add_ItemRemoved(handler);
            }

            public void AddItemRemovedHandler(ChangeCallback handler)
            {
                add_ItemRemoved(handler);
            }

            public void RemoveItemRemoved(ChangeCallback handler)
            {
                remove_ItemRemoved(handler);
            }

            public void RemoveItemRemovedHandler(ChangeCallback handler)
            {
                remove_ItemRemoved(handler);
            }

            public bool ContainsName(string name)
            {
                return Contains(name);
            }

            public bool HasName(string name)
            {
                return Contains(name);
            }

            public void ReadFrom(BinaryReader reader, DrillDocument document)
            {
                Load(reader, document);
            }

            public void WriteTo(BinaryWriter writer)
            {
                Save(writer);
            }

            public void Read(BinaryReader reader, DrillDocument document)
            {
                Load(reader, document);
            }

            public void Write(BinaryWriter writer)
            {
                Save(writer);
            }

            /// <summary>The shape saved under this id (its ZIndex), or null.</summary>
            public Shape2 FindShapeById(int id)
            {
                return FindElementByKey(id);
            }

            /// <summary>Refreshes each group, so their bounds are current (see ResetLayout).</summary>
            public void UpdateBounds()
            {
                ResetLayout();
            }

            /// <summary>
            /// Before a draw: every shape of the visible groups is invalidated.
            /// </summary>
            public void Update()
            {
                Refresh();
            }

            /// <summary>
            /// Before a draw, when the handles of the selection are shown: the adorners of every
            /// shape of the visible groups are measured.
            /// </summary>
            public void Expand()
            {
                Validate();
            }

            /// <summary>
            /// The shape whose ZIndex is the saved id, or null.
            /// </summary>
            public Shape2 Find(int id)
            {
                return FindElementByKey(id);
            }

            public Shape2 FindShape(int id)
            {
                return FindElementByKey(id);
            }

            public Shape2 FindByZOrder(int zOrder)
            {
                return FindElementByKey(zOrder);
            }

            public Shape2 FindById(int id)
            {
                return FindElementByKey(id);
            }

            public Shape2 GetById(int id)
            {
                return FindElementByKey(id);
            }

            public Shape2 FindItem(int id)
            {
                return FindElementByKey(id);
            }
        }

        // The same state under the names the subclasses use

        protected GeometryManager document { get { return geometryManager; } }

        protected GeometryManager owner { get { return geometryManager; } }

        protected GeometryManager activeLayer { get { return geometryManager; } }

        protected GeometryManager DefaultStyle { get { return geometryManager; } }

        protected GeometryManager CurrentSettings { get { return geometryManager; } }

        protected GroupList groups { get { return groupList; } }

        protected GroupList layers { get { return groupList; } }

        protected GroupList Layers { get { return groupList; } }

        protected List<Shape2> selection { get { return selectedShapes; } }

        protected List<Shape2> Selection { get { return selectedShapes; } }

        protected List<Shape2> SelectedShapes { get { return selectedShapes; } }

        protected TORVITRO.GraphicsUnit units { get { return unit; } }

        protected ElementGroup CurrentGroup()
        {
            return ActiveOrDefault();
        }

        protected ElementGroup ActiveLayer()
        {
            return ActiveOrDefault();
        }

        // Managers

        /// <summary>
        /// The groups, in which shapes are found by their saved ids.
        /// </summary>
        public GroupList Elements()
        {
            return groupList;
        }

        public GroupList GetRoot()
        {
            return groupList;
        }

        /// <summary>
        /// A document made to read a file gets the geometry manager of the view it is shown in.
        /// </summary>
        public void SetContext(GeometryManager value)
        {
            geometryManager = value;
        }

        /// <summary>
        /// The page becomes the active one: its listeners are told.
        /// </summary>
        public void Activate()
        {
            RaiseActivated();
        }

        public GeometryManager GetGeometryManager()
        {
            return geometryManager;
        }

        public GeometryManager GetSettings()
        {
            return geometryManager;
        }

        /// <summary>
        /// The geometry manager new shapes of the document are made with.
        /// </summary>
        public GeometryManager GetContext()
        {
            return geometryManager;
        }

        public virtual BufferPool GetBufferPool()
        {
            return context;
        }

        /// <summary>
        /// The view the document is shown in: the controller whose Target it is (CanvasController
        /// for a drawing, SceneViewport for a model) hands itself over when it takes the document.
        /// </summary>
        public void SetViewer(ColorPickerBase value)
        {
            view = value;
        }

        public ColorPickerBase GetView()
        {
            return view;
        }

        public ColorPickerBase GetViewport()
        {
            return view;
        }

        public ColorPickerBase GetLayout()
        {
            return view;
        }

        /// <summary>
        /// The document's own state holder: it carries the modified flag.
        /// </summary>
        public LayoutBase GetState()
        {
            return this;
        }

        public LayoutBase GetOptions()
        {
            return this;
        }

        /// <summary>
        /// Marks the document as changed by an import.
        /// </summary>
        public void SetFlag(bool value)
        {
            SetModified(value);
        }

        public void SetModified(bool value)
        {
            modified = value;
        }

        public TORVITRO.GraphicsUnit GetUnit()
        {
            return unit;
        }

        public void SetUnit(TORVITRO.GraphicsUnit value)
        {
            unit = value;
            Redraw();
        }

        public void SetNotifying(bool value)
        {
            notifying = value;
        }

        public void SetAutoRefresh(bool value)
        {
            notifying = value;
        }

        public void SetAutoRedraw(bool value)
        {
            notifying = value;
        }

        public bool GetAutoRedraw()
        {
            return notifying;
        }

        /// <summary>
        /// The print pages of the document; the drawing's are the pages its reader and page
        /// dialog fill (LayoutState overrides this).
        /// </summary>
        public virtual ItemOwner GetPages()
        {
            return pages;
        }

        public bool IsNotifying()
        {
            return notifying;
        }

        // Groups

        public GroupList GetGroups()
        {
            return groupList;
        }

        public GroupList Groups()
        {
            return groupList;
        }

        public GroupList GetLayers()
        {
            return groupList;
        }

        public GroupList GetItems()
        {
            return groupList;
        }

        public GroupList GetGroupList()
        {
            return groupList;
        }

        public ElementGroup GetActiveGroup()
        {
            return ActiveOrDefault();
        }

        public ElementGroup ActiveGroup()
        {
            return ActiveOrDefault();
        }

        public ElementGroup GetCurrentLayer()
        {
            return ActiveOrDefault();
        }

        public ElementGroup GetActiveLayer()
        {
            return ActiveOrDefault();
        }

        /// <summary>
        /// The group new shapes are drawn into.
        /// </summary>
        public ElementGroup GetRenderer()
        {
            return ActiveOrDefault();
        }

        /// <summary>
        /// The active group, whose shapes the tree shows checked.
        /// </summary>
        public ElementGroup GetCheckedGroup()
        {
            return ActiveOrDefault();
        }

        public void SetCurrentLayer(ElementGroup group)
        {
            activeGroup = group;
            Raise(itemActivated);
            Raise(styleChanged);
        }

        public void SetActiveGroup(ElementGroup group)
        {
            SetCurrentLayer(group);
        }

        public void SetActiveLayer(ElementGroup group)
        {
            SetCurrentLayer(group);
        }

        public ElementGroup GetCurrentGroup()
        {
            return ActiveOrDefault();
        }

        public void SelectGroup(ElementGroup group)
        {
            SetCurrentLayer(group);
        }

        /// <summary>
        /// Drops the named group. The group list's reader calls this for the first group before it
        /// reads a file's groups, so the default group a reset leaves does not stay beside them
        /// (the other version's reader drops its layers through SelectNamedItem the same way).
        /// </summary>
        public void SelectLayer(string name)
        {
            RemoveGroup(name);
        }

        /// <summary>
        /// Adds the group unless the document holds it already, as a group made by CreateGroup.
        /// The document hears the shapes the group takes and gives up, and the group list raises
        /// ItemAdded (the layers panel adds its row, the window hooks its undo recording).
        /// </summary>
        public ElementGroup AddGroup(ElementGroup group)
        {
            if (!groupList.Contains(group))
            {
                group.AddAddedHandler(new ChangeHandler(OnChildAttached));
                group.AddModifiedHandler(new ChangeHandler(OnChildDetached));
                group.AddResizedHandler(new ChangeHandler(OnChildrenDetached));
                groupList.AddItem(group);
            }
            if (activeGroup == null)
                activeGroup = group;
            OnChanged();
            return group;
        }

        /// <summary>
        /// The active group. As the other version's document takes its active layer, a group no
        /// longer in the document gives way to the first one, and a document without groups (new
        /// or cleared) first gets a default group, named as the model names its own.
        /// </summary>
        private ElementGroup ActiveOrDefault()
        {
            if (activeGroup == null || !groupList.Contains(activeGroup))
            {
                if (groupList.Count == 0)
                    AddGroup(new ElementGroup(this, CuboidModel.Concat(Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296866947)), StringDecoder.ResolveString(1296866946), 59, 80)));
                activeGroup = groupList[0];
            }
            return activeGroup;
        }

        /// <summary>
        /// The group of that name, made and added when the document has none, as the other
        /// version's CreateItem and the page list's CreatePage: a drawing import finds the layers
        /// its records made, and a layer name given twice stays one layer.
        /// </summary>
        public ElementGroup CreateGroup(string name)
        {
            ElementGroup group = groupList.FindByName(name);
            if (group != null)
                return group;
            return AddGroup(new ElementGroup(this, name));
        }

        public ElementGroup AddLayer(string name)
        {
            return CreateGroup(name);
        }

        public ElementGroup AddLayer(ElementGroup group)
        {
            return AddGroup(group);
        }

        /// <summary>
        /// The group becomes the active one: the layers tree calls this for the layer it has just
        /// added and selected (RemoveNodeTree), where the other version's twin sets its active
        /// layer.
        /// </summary>
        public void RemoveGroup(ElementGroup group)
        {
            SetCurrentLayer(group);
        }

        /// <summary>
        /// Takes the group out of the document; the group list raises ItemRemoved (the layers
        /// panel drops the row, the window unhooks its undo recording).
        /// </summary>
        private void DropGroup(ElementGroup group)
        {
            foreach (Shape2 shape in group)
                selectedShapes.Remove(shape);
            group.RemoveAddedHandler(new ChangeHandler(OnChildAttached));
            group.RemoveModifiedHandler(new ChangeHandler(OnChildDetached));
            group.RemoveResizedHandler(new ChangeHandler(OnChildrenDetached));
            groupList.RemoveItem(group);
            if (activeGroup == group)
                activeGroup = groupList.Count > 0 ? groupList[0] : null;
            OnChanged();
        }

        public void RemoveGroup(string name)
        {
            ElementGroup group = groupList.FindByName(name);
            if (group != null)
                DropGroup(group);
        }

        public void DeleteGroup(string name)
        {
            RemoveGroup(name);
        }

        public void RemoveLayer(string name)
        {
            RemoveGroup(name);
        }

        /// <summary>
        /// No shape of any group stays selected. The automatic contours call this before they are
        /// made from the drawing's shapes, which stay where they are (the contours keep them by
        /// their ids).
        /// </summary>
        public void ClearGroups()
        {
            ClearSelection();
        }

        /// <summary>
        /// Drops the groups, each as RemoveGroup(name) does, and leaves one default group, the active
        /// one, as the other version's Reset ends with EnsureDefaultLayer: the callers read
        /// GetLayers()[0] right after.
        /// </summary>
        public void ResetLayers()
        {
            while (groupList.Count > 0)
                DropGroup(groupList[0]);
            ActiveOrDefault();
        }

        public void SetColor(Color color)
        {
            defaultColor = color;
        }

        /// <summary>
        /// Moves the group one place towards the start: { old index, new index }.
        /// </summary>
        public int[] MoveGroupUp(ElementGroup group)
        {
            int index = groupList.IndexOf(group);
            if (index > 0)
            {
                groupList.RemoveAt(index);
                groupList.Insert(index - 1, group);
                OnChanged();
                return new int[] { index, index - 1 };
            }
            return new int[] { index, index };
        }

        public int[] MoveGroupDown(ElementGroup group)
        {
            int index = groupList.IndexOf(group);
            if (index >= 0 && index < groupList.Count - 1)
            {
                groupList.RemoveAt(index);
                groupList.Insert(index + 1, group);
                OnChanged();
                return new int[] { index, index + 1 };
            }
            return new int[] { index, index };
        }

        // Shapes

        public List<Shape2> GetShapes()
        {
            List<Shape2> shapes = new List<Shape2>();
            foreach (ElementGroup group in groupList)
                shapes.AddRange(group);
            return shapes;
        }

        public List<Shape2> GetVisibleShapes()
        {
            List<Shape2> shapes = new List<Shape2>();
            foreach (ElementGroup group in groupList)
            {
                if (group.GetIsVisible())
                    shapes.AddRange(group);
            }
            return shapes;
        }

        public int GetCount()
        {
            int count = 0;
            foreach (ElementGroup group in groupList)
                count += group.Count;
            return count;
        }

        /// <summary>
        /// The shapes a paste puts into the drawing: copies under new ids, as the other version's
        /// paste copies what it read (SplitByKind), so no pasted shape shares the saved id of the
        /// shape it was copied from or of an earlier paste.
        /// </summary>
        public List<Shape2> FilterShapes(List<Shape2> shapes)
        {
            List<Shape2> result = new List<Shape2>();
            foreach (Shape2 shape in shapes)
                result.Add((Shape2)shape.Clone());
            return result;
        }

        /// <summary>
        /// Adds the shapes to the selection, as the other version's SelectRange: a paste selects
        /// the shapes it put into the active group.
        /// </summary>
        public void AddShapes(List<Shape2> shapes)
        {
            Select(shapes);
        }

        /// <summary>
        /// Takes the shapes out of their groups, each group once with its own shapes (as the
        /// other version's RemoveSelected hands each layer its run), inside one undo bracket, so
        /// a delete is one undo step.
        /// </summary>
        public void DeleteShapes(List<Shape2> shapes)
        {
            BeginUndoGroup();
            foreach (ElementGroup group in new List<ElementGroup>(groupList))
            {
                List<Shape2> own = shapes.FindAll(shape => shape.Renderer() == group);
                if (own.Count > 0)
                    group.RemoveElements(own);
            }
            foreach (Shape2 shape in shapes)
                selectedShapes.Remove(shape);
            OnChanged();
            EndUndoGroup();
            OnSelectionChanged();
            if (Deleted != null)
                Deleted(this, EventArgs.Empty);
        }

        protected void RemoveShapes(List<Shape2> shapes)
        {
            DeleteShapes(shapes);
        }

        /// <summary>
        /// Drops the selection, as the other version's paste and delete key do before and after.
        /// </summary>
        public void RemoveSelection()
        {
            ClearSelection();
        }

        /// <summary>
        /// Drops the selection before a new one is made (the other version's ClearSelection in
        /// its invert-selection and select-layer commands).
        /// </summary>
        public void ClearAll()
        {
            ClearSelection();
        }

        /// <summary>
        /// The shapes of the active group, which the select-layer command selects.
        /// </summary>
        public List<Shape2> GetInitialShapes()
        {
            return ActiveOrDefault().ToList();
        }

        public void RestoreShapes(List<Shape2> shapes)
        {
            AddShapes(shapes);
        }

        /// <summary>
        /// Moves each selected shape one place towards the end of its group, over the next one.
        /// </summary>
        public bool MoveShapeUp(Shape2 shape)
        {
            foreach (ElementGroup group in groupList)
            {
                LinkedListNode<Shape2> node = group.Find(shape);
                if (node != null)
                {
                    if (node.Next == null)
                        return false;
                    LinkedListNode<Shape2> next = node.Next;
                    group.Remove(node);
                    group.AddAfter(next, node);
                    OnChanged();
                    return true;
                }
            }
            return false;
        }

        public bool MoveShapeDown(Shape2 shape)
        {
            foreach (ElementGroup group in groupList)
            {
                LinkedListNode<Shape2> node = group.Find(shape);
                if (node != null)
                {
                    if (node.Previous == null)
                        return false;
                    LinkedListNode<Shape2> previous = node.Previous;
                    group.Remove(node);
                    group.AddBefore(previous, node);
                    OnChanged();
                    return true;
                }
            }
            return false;
        }

        public void MoveForward()
        {
            foreach (Shape2 shape in new List<Shape2>(selectedShapes))
                MoveShapeUp(shape);
        }

        public void MoveBackward()
        {
            foreach (Shape2 shape in new List<Shape2>(selectedShapes))
                MoveShapeDown(shape);
        }

        /// <summary>
        /// Puts the selected shapes last in their groups, so they are drawn on top.
        /// </summary>
        public void MoveToFront()
        {
            foreach (Shape2 shape in new List<Shape2>(selectedShapes))
            {
                foreach (ElementGroup group in groupList)
                {
                    if (group.Remove(shape))
                    {
                        group.AddLast(shape);
                        break;
                    }
                }
            }
            OnChanged();
        }

        public void MoveToBack()
        {
            foreach (Shape2 shape in new List<Shape2>(selectedShapes))
            {
                foreach (ElementGroup group in groupList)
                {
                    if (group.Remove(shape))
                    {
                        group.AddFirst(shape);
                        break;
                    }
                }
            }
            OnChanged();
        }

        // Selection

        public List<Shape2> GetSelection()
        {
            return selectedShapes;
        }

        public List<Shape2> GetSelectedShapes()
        {
            return selectedShapes;
        }

        public List<Shape2> GetSelectedItems()
        {
            return selectedShapes;
        }

        public List<Shape2> GetSelectionList()
        {
            return selectedShapes;
        }

        /// <summary>
        /// The selection, which a press on the canvas tests: the only selected shape keeps the
        /// selection and gives up a vertex near the cursor (the other version's canvas reads its
        /// selected items there).
        /// </summary>
        public List<Shape2> GetHits()
        {
            return selectedShapes;
        }

        /// <summary>
        /// A selected shape carries the mark IsVisible, which the canvas tests before it selects
        /// or deselects one (as the other version's document marks its selected items).
        /// </summary>
        public void Select(Shape2 shape)
        {
            if (!selectedShapes.Contains(shape))
                selectedShapes.Add(shape);
            shape.IsVisible(true);
            OnSelectionChanged();
        }

        public void SelectShape(Shape2 shape)
        {
            Select(shape);
        }

        public void Select(List<Shape2> shapes)
        {
            foreach (Shape2 shape in shapes)
            {
                if (!selectedShapes.Contains(shape))
                    selectedShapes.Add(shape);
                shape.IsVisible(true);
            }
            OnSelectionChanged();
        }

        public void SelectShapes(List<Shape2> shapes)
        {
            Select(shapes);
        }

        /// <summary>
        /// Makes shapes the selection.
        /// </summary>
        public void SetSelection(List<Shape2> shapes)
        {
            Unmark();
            Select(shapes);
        }

        public void SelectAll()
        {
            Unmark();
            Select(GetVisibleShapes());
        }

        public void ClearSelection()
        {
            Unmark();
            OnSelectionChanged();
        }

        private void Unmark()
        {
            foreach (Shape2 shape in selectedShapes)
                shape.IsVisible(false);
            selectedShapes.Clear();
        }

        public void ResetSelection()
        {
            ClearSelection();
        }

        protected void RefreshSelection()
        {
            selectedShapes.RemoveAll(shape => !ContainsShape(shape));
            OnSelectionChanged();
        }

        private bool ContainsShape(Shape2 shape)
        {
            foreach (ElementGroup group in groupList)
            {
                if (group.Contains(shape))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The views draw the new selection.
        /// </summary>
        protected virtual void OnSelectionChanged()
        {
            if (notifying)
            {
                Raise(selectionChanged);
                Raise(invalidated);
            }
        }

        // Updates

        public void BeginUpdate()
        {
            updateDepth++;
        }

        /// <summary>
        /// Redraws once the outermost bracket closes.
        /// </summary>
        public void EndUpdate()
        {
            if (updateDepth > 0)
                updateDepth--;
            if (updateDepth == 0)
                Redraw();
        }

        public void SuspendLayout()
        {
            layoutDepth++;
        }

        public void ResumeLayout()
        {
            if (layoutDepth > 0)
                layoutDepth--;
            if (layoutDepth == 0)
                RefreshLayout();
        }

        protected void SuspendRedraw()
        {
            BeginUpdate();
        }

        protected void ResumeRedraw()
        {
            EndUpdate();
        }

        /// <summary>
        /// Lays the groups out again and redraws.
        /// </summary>
        public void RefreshLayout()
        {
            UpdateBounds();
            Redraw();
        }

        public void Redraw()
        {
            if (updateDepth > 0 || !notifying)
                return;
            foreach (ElementGroup group in groupList)
                group.RefreshAll();
            Invalidate();
        }

        public void Refresh()
        {
            Redraw();
        }

        public void RefreshView()
        {
            Redraw();
        }

        /// <summary>
        /// Tells the views to draw the document again. It raises neither Changed nor Updated: a
        /// redraw changes nothing, so it opens no undo step and marks nothing modified.
        /// </summary>
        public void Invalidate()
        {
            if (notifying)
                Raise(invalidated);
        }

        public void OnInvalidate()
        {
            Invalidate();
        }

        protected virtual void UpdateBounds()
        {
        }

        public virtual Rect3D ComputeBounds()
        {
            return groupList.Bounds3D();
        }

        public virtual Rect3D GetBounds()
        {
            return groupList.Bounds3D();
        }

        // Undo

        /// <summary>
        /// The outermost bracket raises Changed, on which the window opens its undo batch, and its
        /// end raises Updated, on which the window closes it, so what the bracket does is one undo
        /// step (the other version's main window opens and closes the batch on its document's
        /// RequestRender and RequestMeasure the same way).
        /// </summary>
        public void BeginUndoGroup()
        {
            if (undoDepth++ == 0 && notifying)
            {
                undoOpened = true;
                Raise(changed);
            }
        }

        public void EndUndoGroup()
        {
            if (undoDepth > 0)
                undoDepth--;
            if (undoDepth == 0)
            {
                SetModified(true);
                CloseUndoGroup();
            }
        }

        /// <summary>
        /// Updated follows each Changed the bracket raised, even when notifications went off in
        /// between, so the window's batch never stays open.
        /// </summary>
        private void CloseUndoGroup()
        {
            if (undoOpened)
            {
                undoOpened = false;
                Raise(updated);
            }
        }

        public void BeginUndoCollection()
        {
            BeginUndoGroup();
        }

        public void EndCollection()
        {
            EndUndoGroup();
        }

        protected void BeginUndoStep()
        {
            BeginUndoGroup();
        }

        protected void EndUndoStep()
        {
            EndUndoGroup();
        }

        /// <summary>
        /// An undo or redo step has been replayed (the window calls this after the history has
        /// put shapes back or taken them away, as the other version's OnUndone): the bounds are
        /// taken again from the shapes. Notifications stay as they are; the window switches the
        /// drawing's off around the replay itself.
        /// </summary>
        public void BeginUndo()
        {
            UpdateBounds();
        }

        public void BeginRedo()
        {
            UpdateBounds();
        }

        /// <summary>
        /// Ends an edit: notifications go out again and the views are told to draw. The document
        /// is not marked changed (PDF and print end an edit before they export an unchanged
        /// drawing).
        /// </summary>
        public void Commit()
        {
            notifying = true;
            Invalidate();
        }

        public void Complete()
        {
            Commit();
            Redraw();
        }

        /// <summary>
        /// Breaks off the running operation: brackets still open are closed.
        /// </summary>
        public void Stop()
        {
            updateDepth = 0;
            layoutDepth = 0;
            undoDepth = 0;
            CloseUndoGroup();
            notifying = true;
            progressVisible = false;
            Redraw();
        }

        public void CancelOperation()
        {
            Stop();
        }

        public void BeginMove()
        {
            BeginUpdate();
        }

        public void EndMove()
        {
            EndUpdate();
        }

        // Copy, cut and delete of the selection

        /// <summary>
        /// The selected shapes, which the main window copies, cuts and deletes.
        /// </summary>
        public List<Shape2> GetCodeLines()
        {
            return selectedShapes;
        }

        /// <summary>
        /// A line the post processor reports while it runs, shown as the status.
        /// </summary>
        public void WriteLine(string line)
        {
            SetStatus(line);
        }

        /// <summary>
        /// Copies of the shapes, so later edits do not change what was copied.
        /// </summary>
        public IEnumerable<object> ToObjects(IEnumerable items)
        {
            List<object> result = new List<object>();
            foreach (Shape2 item in items)
                result.Add(item.Clone());
            return result;
        }

        /// <summary>
        /// Deletes the selected shapes.
        /// </summary>
        public void Export()
        {
            DeleteShapes(new List<Shape2>(selectedShapes));
        }

        // Drawing

        /// <summary>
        /// Draws every visible shape on a PDF page at the given scale.
        /// </summary>
        public void Draw(XGraphics graphics, double scale, Rect area)
        {
            foreach (ElementGroup group in groupList)
            {
                if (!group.GetIsVisible())
                    continue;
                foreach (Shape2 shape in group)
                    shape.Draw(graphics, unit, scale, area);
            }
        }

        // Status and progress

        public void SetStatus(string text)
        {
            statusText = text;
        }

        public void ShowStatus(string text)
        {
            statusText = text;
        }

        public void ClearStatus()
        {
            statusText = null;
        }

        public void ShowProgress()
        {
            progressVisible = true;
        }

        public void HideProgress()
        {
            progressVisible = false;
        }

        public void ReportProgress(ColorChangedArgs args)
        {
            progress = args;
            progressVisible = true;
            if (stateChanged != null)
                stateChanged(this, args);
        }

        // Events

        public void AddChangedHandler(EventHandler handler) { changed += handler; }

        public void RemoveChangedHandler(EventHandler handler) { changed -= handler; }

        public void AddActivatedHandler(EventHandler handler) { activated += handler; }

        public void RemoveActivatedHandler(EventHandler handler) { activated -= handler; }

        public void AddStyleChangedHandler(EventHandler handler) { styleChanged += handler; }

        public void RemoveStyleChangedHandler(EventHandler handler) { styleChanged -= handler; }

        public void AddSelectionChanged(EventHandler handler) { selectionChanged += handler; }

        public void RemoveSelectionChanged(EventHandler handler) { selectionChanged -= handler; }

        public void AddItemActivated(EventHandler handler) { itemActivated += handler; }

        public void RemoveItemActivated(EventHandler handler) { itemActivated -= handler; }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected void OnChanged()
        {
            SetModified(true);
            if (notifying)
            {
                Raise(changed);
                Raise(updated);
            }
        }

        public void RaiseActivated()
        {
            Raise(activated);
        }

        public void RedrawAll()
        {
            Redraw();
        }

        public void UpdateAndRedraw()
        {
            RefreshLayout();
        }

        // Notifications from the groups and shapes

        // A group's Added event reaches OnChildAttached and its Modified event OnChildDetached
        // (AddGroup subscribes them); the drawing overrides these two, the model the two they
        // hand on to (OnCollectionChanged, OnItemsRemoved).

        protected virtual void OnChildAttached(object sender, EntityEventArgs e)
        {
            OnCollectionChanged(sender, e);
        }

        protected virtual void OnChildDetached(object sender, EntityEventArgs e)
        {
            OnItemsRemoved(sender, e);
        }

        /// <summary>
        /// Shapes a group gave up at once (its Resized event) leave the document one by one.
        /// </summary>
        private void OnChildrenDetached(object sender, EntityEventArgs e)
        {
            foreach (Shape2 shape in e.Entities())
                OnChildDetached(sender, new EntityEventArgs((ElementGroup)sender, shape, false));
        }

        protected virtual void OnChildChanged(object sender, EventArgs e)
        {
            OnChanged();
        }

        protected virtual void OnChildRemoved(object sender, EventArgs e)
        {
            OnChanged();
        }

        protected virtual void OnChildBoundsChanged(object sender, EventArgs e)
        {
            UpdateBounds();
        }

        protected virtual void OnCollectionChanged(object sender, EntityEventArgs e)
        {
            OnChanged();
        }

        protected virtual void OnItemsRemoved(object sender, EntityEventArgs e)
        {
            selectedShapes.Remove(e.Target());
            OnChanged();
        }

        protected virtual void OnNodeChanged(object sender, EventArgs e)
        {
            OnChanged();
        }

        // Content stages the subclasses fill in

        /// <summary>
        /// Opens a file into the document; the subclass that reads files does the reading.
        /// </summary>
        public virtual void Load(string fileName)
        {
            LoadFrom(fileName);
        }

        /// <summary>
        /// Reads a file into the document. The base holds nothing to read: a document fresh from
        /// a file starts unmodified.
        /// </summary>
        public virtual void LoadFrom(string fileName)
        {
            SetModified(false);
        }

        public virtual void Rebuild()
        {
            RefreshLayout();
        }

        public virtual void Recalculate()
        {
            UpdateBounds();
        }

        public virtual void Render()
        {
            Redraw();
        }

        public virtual void RenderMirrored()
        {
            Redraw();
        }

        /// <summary>
        /// The stages below turn a list of shapes into the list drawn or written; the base passes
        /// the list on unchanged.
        /// </summary>
        public virtual List<Shape2> BuildItems(List<Shape2> items)
        {
            return items;
        }

        public virtual List<Shape2> LayoutLayers(List<Shape2> shapes)
        {
            return shapes;
        }

        public virtual List<Shape2> LayoutTwoPass(List<Shape2> shapes)
        {
            return shapes;
        }

        public virtual List<Shape2> Subdivide(List<Shape2> items)
        {
            return items;
        }

        public virtual List<Shape2> SubdivideDeep(List<Shape2> items)
        {
            return items;
        }

        public virtual List<Shape2> SubdivideFlat(List<Shape2> items)
        {
            return items;
        }

        public virtual List<Shape2> Transform(List<Shape2> source)
        {
            return source;
        }

        public virtual List<Shape2> TransformMerged(List<Shape2> source)
        {
            return source;
        }

        // The same state under the names the documents' other pieces use

        /// <summary>
        /// The shapes attached to the document, in the order they came.
        /// </summary>
        protected List<Shape2> attachedShapes = new List<Shape2>();

        protected List<Shape2> children { get { return attachedShapes; } }

        /// <summary>
        /// The number of shapes in the document's groups.
        /// </summary>
        protected int TotalShapeCount { get { return GetCount(); } }

        protected int childCount { get { return GetCount(); } }

        /// <summary>
        /// True while change notifications go out.
        /// </summary>
        protected bool NotificationsEnabled { get { return notifying; } }

        protected bool isLoaded { get { return notifying; } }

        /// <summary>
        /// The default colour of new shapes.
        /// </summary>
        protected Color defaultColor;

        protected GeometryManager geometry
        {
            get { return geometryManager; }
            set { geometryManager = value; }
        }

        protected GeometryManager GraphicsContext { get { return geometryManager; } }

        // The selected shapes, which edits and transforms apply to

        protected List<Shape2> shapes { get { return selectedShapes; } }

        protected List<Shape2> drawables { get { return selectedShapes; } }

        protected List<Shape2> Shapes { get { return selectedShapes; } }

        protected List<Shape2> items { get { return selectedShapes; } }

        protected List<Shape2> meshShapes { get { return selectedShapes; } }

        // The current group, which new shapes go to

        public ElementGroup GetDrawingGroup()
        {
            return ActiveOrDefault();
        }

        protected ElementGroup CurrentLayer()
        {
            return ActiveOrDefault();
        }

        protected ElementGroup GetGroup()
        {
            return ActiveOrDefault();
        }

        protected ElementGroup OwnerGroup()
        {
            return ActiveOrDefault();
        }

        public ElementGroup DefaultGroup()
        {
            return ActiveOrDefault();
        }

        protected ElementGroup CurrentRenderer { get { return ActiveOrDefault(); } }

        protected ElementGroup defaultRenderer { get { return ActiveOrDefault(); } }

        public ElementGroup AddGroup(string name)
        {
            return AddLayer(name);
        }

        // Notifications under the names the documents' other pieces use

        protected void OnChanged(EventArgs e)
        {
            OnChanged();
        }

        public void NotifyChanged(EventArgs e)
        {
            OnChanged();
        }

        public void NotifyChanged()
        {
            OnChanged();
        }

        protected void RaiseChanged()
        {
            OnChanged();
        }

        public void RaiseActivated(EventArgs e)
        {
            RaiseActivated();
        }

        protected void OnSelectionChanged(EventArgs e)
        {
            OnSelectionChanged();
        }

        protected void OnSelectedChanged()
        {
            OnSelectionChanged();
        }

        /// <summary>
        /// The box around the shapes changed: the listeners draw the document again.
        /// </summary>
        protected void OnBoundsChanged(EventArgs e)
        {
            Invalidate();
        }

        // Progress under the names the documents' other pieces use

        protected void StartProgress()
        {
            ShowProgress();
        }

        public void EndProgress()
        {
            HideProgress();
        }

        public void ReportProgress(string text)
        {
            ColorChangedArgs args = new ColorChangedArgs();
            args.Text = text;
            ReportProgress(args);
        }

        // Subscriptions under the names the controller uses: the redraws (Invalidate and the
        // selection), the content (changed) and the document being loaded again (activated).

        public void UnsubscribeInvalidated(EventHandler handler) { invalidated -= handler; }

        public void SubscribeInvalidated(EventHandler handler) { invalidated += handler; }

        public void UnsubscribeChanged(EventHandler handler) { RemoveChangedHandler(handler); }

        public void SubscribeChanged(EventHandler handler) { AddChangedHandler(handler); }

        public void UnsubscribeActivated(EventHandler handler) { RemoveActivatedHandler(handler); }

        public void SubscribeActivated(EventHandler handler) { AddActivatedHandler(handler); }

        /// <summary>
        /// The geometry manager new shapes are made with.
        /// </summary>
        public void SetGeometryManager(GeometryManager manager)
        {
            SetGeometry(manager);
        }

        /// <summary>
        /// A new geometry manager (the view's device state, made again after a device reset) is
        /// handed to every shape, which drops its adorners and builds its geometry again.
        /// </summary>
        public void SetGeometry(GeometryManager manager)
        {
            geometryManager = manager;
            foreach (ElementGroup group in groupList)
            {
                foreach (Shape2 shape in group)
                    shape.Settings(manager);
            }
        }

        public void SetStatus(string text, bool refresh)
        {
            SetStatus(text);
        }

        public void ShowStatus(string text, bool refresh)
        {
            SetStatus(text, refresh);
        }

        // Subscriptions under the names the views and the main window use

        public void AddUpdatedHandler(EventHandler handler) { updated += handler; }

        public void RemoveUpdatedHandler(EventHandler handler) { updated -= handler; }

        public void AddChanged(EventHandler handler) { AddChangedHandler(handler); }

        public void RemoveChanged(EventHandler handler) { RemoveChangedHandler(handler); }

        public void AddInvalidated(EventHandler handler) { invalidated += handler; }

        public void RemoveInvalidated(EventHandler handler) { invalidated -= handler; }

        public void AddReloaded(EventHandler handler) { AddActivatedHandler(handler); }

        public void RemoveReloaded(EventHandler handler) { RemoveActivatedHandler(handler); }

        public void AddStateChanged(ColorChangedHandler handler) { stateChanged += handler; }

        public void RemoveStateChanged(ColorChangedHandler handler) { stateChanged -= handler; }
    }
}
