namespace Geometry
{
	/// <summary>
	/// The property-source slots the editors use, filled by the shape's own members.
	/// </summary>
	public partial class Shape2
	{
		bool IFontProvider.SetValue(int index, object value) { return this.TryUpdate(index, value); }

		object IFontProvider.GetValue(int index) { return this.GetAttribute(index); }

		bool IFontProvider.IsModified() { return this.HasFill(); }

		int[] IFontProvider.GetIndexList() { return this.GetOutlineIndices(); }

		int[] IFontProvider.FormatHelper() { return this.GetFaceIndices(); }

		/// <summary>
		/// The group that draws the shape.
		/// </summary>
		public ElementGroup GetGroup()
		{
			return this.Renderer();
		}

		public ShapeKind GetKind()
		{
			return this.Layout();
		}
	}
}
