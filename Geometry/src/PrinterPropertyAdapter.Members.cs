namespace Geometry
{
    public partial class PrinterPropertyAdapter
    {
        // The property-source slots under the adapter's own names.
        bool IFontProvider.SetValue(int index, object value) { return this.SetPropertyValue(index, value); }

        object IFontProvider.GetValue(int index) { return this.GetPropertyValue(index); }

        string IFontProvider.GetLabel(int index) { return this.GetPropertyText(index); }

        int IFontProvider.GetCount() { return this.GetPropertyCount(); }

        bool IFontProvider.IsModified() { return this.IsReadOnly(); }

        int[] IFontProvider.GetIndexList() { return this.GetHiddenIndices(); }

        int[] IFontProvider.FormatHelper() { return this.GetDependentIndices(); }

        internal static PdfSharp.Drawing.XSize ComputePageSize(PdfSharp.Drawing.XGraphics graphics, int key1, int key2)
        {
            return graphics.PageSize;
        }
    }
}
