using System.Collections.Generic;

namespace Geometry
{
    /// <summary>
    /// The names the G-code writer and the toolpath list call the operation's members by; each
    /// hands on to the member that does the work.
    /// </summary>
    public partial class Shape3D
    {
        public bool HasLayers()
        {
            return UsesTabs();
        }

        public int GetFinishLayerCount()
        {
            return GetPassCount();
        }

        public List<Contour> CreateFinishLayers(int count, double first, double second, double third, double fourth)
        {
            return CreateOffsetLayers(count, first, second, third, fourth);
        }

        public bool UsesRampEntry()
        {
            return IsEnabled();
        }

        public void ResetToolpath()
        {
            ResetState();
        }

        public void GenerateToolpaths()
        {
            Refresh();
        }

        /// <summary>
        /// The chain entry that is the given item, or null when the chain does not hold it.
        /// </summary>
        protected DrawingItem FindMatchingItem(DrawingItem item, List<DrawingItem> chain)
        {
            return chain.Contains(item) ? item : null;
        }

        // The property-source slots, under the names this class gives them.
        bool IFontProvider.SetValue(int index, object value)
        {
            return SetPropertyValue(index, value);
        }

        object IFontProvider.GetValue(int index)
        {
            return GetItem(index);
        }

        int IFontProvider.GetCount()
        {
            return GetPropertyCount();
        }

        bool IFontProvider.IsModified()
        {
            return IsCustomizable();
        }

        int[] IFontProvider.GetIndexList()
        {
            return GetIndices();
        }

        int[] IFontProvider.FormatHelper()
        {
            return GetExtendedOrder();
        }
    }
}
