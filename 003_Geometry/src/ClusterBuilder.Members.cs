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
            return this.Ⴜ();
        }

        public bool IsProcessing()
        {
            return this.Ⴜ();
        }

        public bool IsBlocked()
        {
            return this.Ⴜ();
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
            return this.ႤႳ();
        }

        public void ႨႰ()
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
        /// The same manager under the names the pieces make their items with (LayoutBase's
        /// context and document are version A's buffer pool and geometry manager).
        /// </summary>
        private new VertexBufferManager context { get { return vertexManager; } }

        private new VertexBufferManager document { get { return vertexManager; } }
    }
}
