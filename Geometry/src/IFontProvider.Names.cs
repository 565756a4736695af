
namespace Geometry
{
	/// <summary>
	/// The property editors ask a property source (IFontProvider, ItemNode, IPathElement) for its
	/// eight members under names of their own. These map each of those names onto the member it
	/// stands for: the property count, a property's name, value and font, the setter, the flag
	/// that says fonts are given, and the two index lists (rows to hide, rows to select).
	/// </summary>
	public static class IFontProviderNames
	{
		public static int GetFieldCount(this IFontProvider source) { return source.GetCount(); }

		public static int ParamCount(this IFontProvider source) { return source.GetCount(); }

		public static int GetPropertyCount(this IFontProvider source) { return source.GetCount(); }

		public static int GetDisplayOrder(this IFontProvider source) { return source.GetCount(); }

		public static int GetVersion(this IFontProvider source) { return source.GetCount(); }

		public static string GetName(this IFontProvider source, int index) { return source.GetLabel(index); }

		public static string GetFieldName(this IFontProvider source, int index) { return source.GetLabel(index); }

		public static string GetParamName(this IFontProvider source, int index) { return source.GetLabel(index); }

		public static string GetPropertyName(this IFontProvider source, int index) { return source.GetLabel(index); }

		public static string GetParameterName(this IFontProvider source, int index) { return source.GetLabel(index); }

		public static string GetPropertyText(this IFontProvider source, int index) { return source.GetLabel(index); }

		public static object GetField(this IFontProvider source, int index) { return source.GetValue(index); }

		public static object GetParam(this IFontProvider source, int index) { return source.GetValue(index); }

		public static object GetPropertyValue(this IFontProvider source, int index) { return source.GetValue(index); }

		public static object GetParameter(this IFontProvider source, int index) { return source.GetValue(index); }

		public static object GetAttribute(this IFontProvider source, int index) { return source.GetValue(index); }

		public static object GetDefaultValue(this IFontProvider source, int index) { return source.GetValue(index); }

		public static bool TrySetField(this IFontProvider source, int index, object value) { return source.SetValue(index, value); }

		public static bool TrySetValue(this IFontProvider source, int index, object value) { return source.SetValue(index, value); }

		public static bool TrySetProperty(this IFontProvider source, int index, object value) { return source.SetValue(index, value); }

		public static bool SetValueAt(this IFontProvider source, int index, object value) { return source.SetValue(index, value); }

		public static bool SetPropertyValue(this IFontProvider source, int index, object value) { return source.SetValue(index, value); }

		public static bool SetParameter(this IFontProvider source, int index, object value) { return source.SetValue(index, value); }

		public static bool TryUpdate(this IFontProvider source, int index, object value) { return source.SetValue(index, value); }

		public static bool IsLocked(this IFontProvider source) { return source.IsModified(); }

		public static bool IsReadOnly(this IFontProvider source) { return source.IsModified(); }

		public static bool IsAutoSized(this IFontProvider source) { return source.IsModified(); }

		public static bool HasFontFamilies(this IFontProvider source) { return source.IsModified(); }

		public static bool HasFill(this IFontProvider source) { return source.IsModified(); }

		public static bool IsInteractive(this IFontProvider source) { return source.IsModified(); }

		public static bool IsReady(this IFontProvider source) { return source.IsModified(); }

		public static int[] GetHiddenIndices(this IFontProvider source) { return source.GetIndexList(); }

		public static int[] GetIndices(this IFontProvider source) { return source.GetIndexList(); }

		public static int[] GetDependencies(this IFontProvider source) { return source.GetIndexList(); }

		public static int[] GetOutlineIndices(this IFontProvider source) { return source.GetIndexList(); }

		public static int[] GetCounts(this IFontProvider source) { return source.GetIndexList(); }

		public static int[] GetDependentIndices(this IFontProvider source) { return source.FormatHelper(); }

		public static int[] GetCodes(this IFontProvider source) { return source.FormatHelper(); }

		public static int[] GetExcludedIds(this IFontProvider source) { return source.FormatHelper(); }

		public static int[] GetFaceIndices(this IFontProvider source) { return source.FormatHelper(); }

		public static int[] GetSegmentIndices(this IFontProvider source) { return source.FormatHelper(); }
	}
}
