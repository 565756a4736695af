using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// The names the project tree calls the multi-selection by, and helpers the obfuscator moved
    /// into this class (their two trailing ints are ignored).
    /// </summary>
    public partial class MultiSelectTreeView
    {
        public List<TreeViewItem> SelectedItemList()
        {
            return SelectedItems;
        }

        public void SubscribeSelectionChanged(EventHandler handler)
        {
            SelectionChanged += handler;
        }

        public void SetSingleSelection(TreeViewItem item)
        {
            SelectSingle(item);
        }

        public void ClearAllSelection()
        {
            DeselectAll();
        }

        public List<TreeViewItem> GetSelectedItems()
        {
            return SelectedItems;
        }

        public void AddSelectionChanged(EventHandler handler)
        {
            SelectionChanged += handler;
        }

        public void ClearSelection()
        {
            DeselectAll();
        }

        public void SelectItem(TreeViewItem item)
        {
            SelectSingle(item);
        }

        public void Select(TreeViewItem item)
        {
            SelectSingle(item);
        }

        public void SelectItems(List<TreeViewItem> items)
        {
            SetSelectedItems(items);
        }

        /// <summary>
        /// Selects the row alone and brings it into view: both callers (the layer just added, the
        /// operation just selected) select their row here, where the other version's twins call
        /// SelectItem.
        /// </summary>
        public void RemoveItem(TreeViewItem item)
        {
            SelectSingle(item);
        }

        /// <summary>
        /// The rows are drawn again from the items.
        /// </summary>
        public void Refresh()
        {
            Items.Refresh();
        }

        internal static System.Drawing.Printing.PageSettings GetPageSettings(System.Drawing.Printing.PrintPageEventArgs e, int key1, int key2)
        {
            return e.PageSettings;
        }

        internal static PdfSharp.Pdf.PdfDocumentInformation GetDocumentInfo(PdfSharp.Pdf.PdfDocument document, int key1, int key2)
        {
            return document.Info;
        }

        internal static float GetScaledGreen(ref Color color, int key1, int key2)
        {
            return color.ScG;
        }
    }
}
