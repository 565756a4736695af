namespace Geometry
{
	/// <summary>
	/// The names the main window and the dialogs call the property list by.
	/// </summary>
	public partial class OutlinePanel
	{
		/// <summary>
		/// The width of the caption column, which the main window saves and restores.
		/// </summary>
		public double Scale
		{
			get { return ColumnSplit; }
			set { ColumnSplit = value; }
		}

		public double CaptionWidth
		{
			get { return ColumnSplit; }
		}

		public double ColumnWidth
		{
			get { return ColumnSplit; }
			set { ColumnSplit = value; }
		}

		public double Zoom
		{
			get { return ColumnSplit; }
			set { ColumnSplit = value; }
		}

		/// <summary>
		/// Scrolls the list so the row at index is the first one shown.
		/// </summary>
		public void Select(int index)
		{
			SetScrollIndex(index);
		}
	}
}
