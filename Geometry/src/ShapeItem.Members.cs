namespace Geometry
{
    public partial class ShapeItem
    {
        // The property-source slots under the item's own names, in the order the item declares them.
        bool IFontProvider.SetValue(int index, object value) { return this.ApplyValue(index, value); }

        int IFontProvider.GetCount() { return this.GetTypeCode(); }

        bool IFontProvider.IsModified() { return this.IsLocked(); }

        int[] IFontProvider.GetIndexList() { return this.GetSelectedIndices(); }

        int[] IFontProvider.FormatHelper() { return this.GetHiddenIndices(); }

        internal static string GetNodeName(Assimp.ManagedAssimp.Node node, int key1, int key2)
        {
            return node.mName;
        }
    }
}
