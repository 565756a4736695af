using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// The names the property windows (FixedPasteWindow, InputSetting, BinaryMeshEditor,
    /// ItemSelector, ItemEditorWindow, ObjectView, DataTable) ask a BaseRecordSource for its
    /// eight IFontProvider members by: the property count, a property's name, value and font,
    /// the setter, the flag that says fonts are given, and the two index lists (rows pinned by
    /// index, rows passed to SetPinnedIndices).
    /// </summary>
    public static class BaseRecordSourceNames
    {
        public static int GetSlotCount(this BaseRecordSource source) { return source.GetCount(); }

        public static int GetPrecision(this BaseRecordSource source) { return source.GetCount(); }

        public static string GetSlotName(this BaseRecordSource source, int index) { return source.GetLabel(index); }

        public static string GetSettingKey(this BaseRecordSource source, int index) { return source.GetLabel(index); }

        public static object GetSlotValue(this BaseRecordSource source, int index) { return source.GetValue(index); }

        public static object GetSettingValue(this BaseRecordSource source, int index) { return source.GetValue(index); }

        public static bool SetSlot(this BaseRecordSource source, int index, object value) { return source.SetValue(index, value); }

        public static bool SetProperty(this BaseRecordSource source, int index, object value) { return source.SetValue(index, value); }

        public static bool ApplyProperty(this BaseRecordSource source, int index, object value) { return source.SetValue(index, value); }

        public static FontFamily GetSlotFont(this BaseRecordSource source, int index) { return source.GetFontFamily(index); }

        public static bool IsSlotReadOnly(this BaseRecordSource source) { return source.IsModified(); }

        public static bool HasFonts(this BaseRecordSource source) { return source.IsModified(); }

        public static bool HasFontFamily(this BaseRecordSource source) { return source.IsModified(); }

        public static bool IsRotatable(this BaseRecordSource source) { return source.IsModified(); }

        public static bool IsPropertySupported(this BaseRecordSource source) { return source.IsModified(); }

        public static bool IsTemporary(this BaseRecordSource source) { return source.IsModified(); }

        public static int[] GetSlots(this BaseRecordSource source) { return source.GetIndexList(); }

        public static int[] GetPinnedRows(this BaseRecordSource source) { return source.GetIndexList(); }

        public static int[] GetLevelIndices(this BaseRecordSource source) { return source.GetIndexList(); }

        public static int[] GetDisplayOrder(this BaseRecordSource source) { return source.GetIndexList(); }

        public static int[] GetSlotOffsets(this BaseRecordSource source) { return source.FormatHelper(); }

        public static int[] GetPinnedIndices(this BaseRecordSource source) { return source.FormatHelper(); }

        public static int[] GetGroupIds(this BaseRecordSource source) { return source.FormatHelper(); }

        public static int[] GetExtendedOrder(this BaseRecordSource source) { return source.FormatHelper(); }
    }
}
