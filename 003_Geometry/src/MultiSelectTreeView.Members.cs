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
