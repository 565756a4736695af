using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ClusterBuilder
    {
        internal static void AttachPreviewMouseUp(System.Windows.UIElement element, System.Windows.Input.MouseButtonEventHandler handler, int key1, int key2)
        {
            element.PreviewMouseUp += handler;
        }

        internal static void SetTop(System.Windows.Window window, double top, int key1, int key2)
        {
            window.Top = top;
        }

        // The canvas's calls

        /// <summary>
        /// True while an operation runs; the canvas then leaves the mouse alone.
        /// </summary>
        public bool IsFrozen()
        {
            return this.IsOperationRunning();
        }

        public bool IsProcessing()
        {
            return this.IsOperationRunning();
        }

        public bool IsBlocked()
        {
            return this.IsOperationRunning();
        }

        /// <summary>
        /// Adds an item to the selection; EndSelectionChange tells the listeners once all changes
        /// are made.
        /// </summary>
        public void AddToSelection(DrawingItem item)
        {
            if (!selectedItems.Contains(item))
                selectedItems.Add(item);
        }

        public void RemoveFromSelection(DrawingItem item)
        {
            selectedItems.Remove(item);
        }

        public void SelectItem(DrawingItem item)
        {
            this.AddToSelection(item);
        }

        public void ToggleItem(DrawingItem item)
        {
            if (selectedItems.Contains(item))
                selectedItems.Remove(item);
            else
                selectedItems.Add(item);
        }

        /// <summary>
        /// A rectangle selection is bracketed so the listeners see it as one change.
        /// </summary>
        public void BeginSelectionChange()
        {
            BeginUpdate();
        }

        public void EndSelectionChange()
        {
            EndUpdate();
            OnSelectionChanged();
        }

        /// <summary>
        /// The layer a finished path's segments are looked up in.
        /// </summary>
        public ShapeGroup2 GetSegmentQuery()
        {
            return this.GetTargetLayer();
        }

        public void RequestRedraw()
        {
            this.Refresh();
        }

        /// <summary>
        /// No item stays marked as under the pointer.
        /// </summary>
        public void ClearHover()
        {
            foreach (DrawingItem item in items)
                item.IsFrozen = false;
        }

        /// <summary>
        /// The item extended to the closest curve while the pointer moves.
        /// </summary>
        public DrawingItem InsertAt(DrawingItem item, Point3D point, bool split)
        {
            return this.FindClosestNode(item, point, split);
        }

        /// <summary>
        /// Opens the update bracket of a press; the canvas closes it with EndUpdate, as
        /// CanvasController does around its press with the layout's BeginUpdate and EndUpdate.
        /// </summary>
        public void UpdateHover()
        {
            this.BeginUpdate();
        }

        /// <summary>
        /// Drops the offset preview's cache (the chain offset last and its outliner), so the next
        /// offset is built afresh, as LayoutState.EndInteraction does for its own offsets.
        /// </summary>
        public void ResetPreview()
        {
            lastOuter = null;
            layerCutter = null;
        }

        /// <summary>
        /// The offset contours, under the name the fillet tool calls them by.
        /// </summary>
        public List<DrawingItem> CreateOffset(double height, Point3D origin, bool nested)
        {
            return this.SliceAtHeight(height, origin, nested);
        }

        /// <summary>
        /// Makes the offset contours just made the selection, as LayoutState.ApplyContours does.
        /// </summary>
        public void ApplySlices(List<DrawingItem> slices)
        {
            selectedItems.Clear();
            selectedItems.AddRange(slices);
            OnSelectionChanged();
        }

        /// <summary>
        /// A committed offset starts from an empty selection, as LayoutState.ExtractContours does.
        /// </summary>
        public void ClearResults()
        {
            this.ClearSelection();
        }

        /// <summary>
        /// Item changes stop reaching the bounds, the layer and the listeners until tracking is
        /// turned on again, as the PathNode document's twin of BuildContours2 switches its change
        /// events off before it rebuilds.
        /// </summary>
        public void ResetState()
        {
            isTracking = false;
        }

        /// <summary>
        /// The grid copy runs with change tracking off; layer_end turns it on again.
        /// </summary>
        private void newsketchxy()
        {
            isTracking = false;
        }

        /// <summary>
        /// The grid copy's progress, the number of the copy being made, in the status bar.
        /// </summary>
        private void entitysetnow(string text)
        {
            this.SetStatus(text);
        }

        /// <summary>
        /// The converted contours without degenerate and repeated items.
        /// </summary>
        public List<DrawingItem> ToDrawingItems(List<DrawingItem> items)
        {
            return this.RemoveDuplicates(items);
        }

        /// <summary>
        /// A load ends with the bounds taken again from the items it placed.
        /// </summary>
        private void FinishLoad()
        {
            this.RefreshBounds();
        }

        public void DeselectAll()
        {
            this.ClearSelection();
        }

        /// <summary>
        /// An undo point before the canvas builds on the drawing, as CanvasController's twin takes
        /// with LayoutState.PrepareSnapshot (LayoutBase.Prepare is the shared numbering's).
        /// </summary>
        public new void Prepare()
        {
            this.SaveUndoState();
        }

        public void ClearMarks()
        {
            this.ClearHover();
        }

        public DrawingDocument2 InsertDocument(DrawingDocument2 document)
        {
            return this.RegisterDocument(document);
        }

        /// <summary>
        /// True while items are selected; the canvas then draws the selection's handles.
        /// </summary>
        public bool HasSelection()
        {
            return selectedItems.Count > 0;
        }

        /// <summary>
        /// The drawing's contour items, which the tools snap to.
        /// </summary>
        public List<DrawingItem> GetGuides()
        {
            return finishedContours;
        }

        /// <summary>
        /// The manager the drawing's items are made on.
        /// </summary>
        public VertexBufferManager GetDocument()
        {
            return vertexManager;
        }

        /// <summary>
        /// The canvas the drawing is shown on: SelectionCanvas hands itself over when it takes the
        /// drawing, as version A's views do with SetViewer. OperationSet draws its preview there.
        /// </summary>
        private StyledTextControl canvasView;

        public void SetCanvasView(StyledTextControl value)
        {
            canvasView = value;
        }

        public StyledTextControl GetCanvasView()
        {
            return canvasView;
        }

        /// <summary>
        /// The view's buffer manager (made again after a device reset) becomes the drawing's, and
        /// every item of every layer is handed it and builds its meshes again, as
        /// LayoutBase.SetGeometry does for version A's shapes.
        /// </summary>
        public void SetVertexManager(VertexBufferManager manager)
        {
            vertexManager = manager;
            foreach (ShapeGroup2 layer in layers)
            {
                foreach (DrawingItem item in layer)
                    item.Document = manager;
            }
        }

        /// <summary>
        /// The same manager under the names the pieces make their items with (LayoutBase's
        /// context and document are version A's buffer pool and geometry manager).
        /// </summary>
        private new VertexBufferManager context { get { return vertexManager; } }

        private new VertexBufferManager document { get { return vertexManager; } }

        private VertexBufferManager canvas { get { return vertexManager; } }

        private VertexBufferManager vertexBuffers { get { return vertexManager; } }

        private VertexBufferManager viewPort { get { return vertexManager; } }

        private VertexBufferManager style { get { return vertexManager; } }

        /// <summary>
        /// The host whose view a drawing file's view section is read into.
        /// </summary>
        private D3DFontHost zoomView { get { return host; } }

        /// <summary>
        /// The drawing document whose unit a reload sets, as the PathNode document's twin keeps its
        /// default format. Nothing in the build sets it yet.
        /// </summary>
        private DrawingDocument drawingDocument;

        /// <summary>
        /// The layout mode written with the drawing, which Deserialize reads back into formatVersion.
        /// </summary>
        private static int CurrentVersion { get { return formatVersion; } }

        /// <summary>
        /// The item layers, which the clustering walks.
        /// </summary>
        private new ElementCollection Groups { get { return layers; } }
    }
}
