/*
 * Carries a target with its row index, plus an optional extra value and column index, all fixed at
 * construction; only the payload can change afterward. Two static helpers assign a row to an
 * element inside a WPF Grid and set the effects reported by a drag event.
 */
using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
	public class PlacementInfo
	{
		private object target;
		private object payload;
		private int rowIndex;
		private object extra;
		private int columnIndex;

		public object Target
		{
			get { return this.target; }
		}

		public object Payload
		{
			get { return this.payload; }
			set { this.payload = value; }
		}

		public int RowIndex
		{
			get { return rowIndex; }
		}

		public object Extra
		{
			get { return this.extra; }
		}

		public int ColumnIndex
		{
			get { return columnIndex; }
		}

		/// <summary>
		/// Constructors that take no extra or columnIndex leave them at null and 0.
		/// </summary>
		public PlacementInfo(object target, int rowIndex)
		{
			this.target = target;
			this.rowIndex = rowIndex;
		}

		public PlacementInfo(object target, int rowIndex, object extra)
		{
			this.target = target;
			this.rowIndex = rowIndex;
			this.extra = extra;
		}

		public PlacementInfo(object target, int rowIndex, object extra, int columnIndex)
		{
			this.target = target;
			this.rowIndex = rowIndex;
			this.extra = extra;
			this.columnIndex = columnIndex;
		}

		internal static void PlaceInRow(UIElement element, int row, int c, int d)
		{
			// Sets the Grid.Row attached property, which only affects layout when the element's
			// parent is a Grid.
			Grid.SetRow(element, row);
		}

		internal static void ApplyDragEffect(DragEventArgs args, DragDropEffects effects, int c, int d)
		{
			args.Effects = effects;
		}
	}
}
