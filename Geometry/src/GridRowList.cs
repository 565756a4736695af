/*
 * Sorts its items in two passes and wraps WPF grid row lookup and menu gesture text.
 */
using System;

namespace Geometry
{
	[System.Reflection.DefaultMember("Item")]
	public class GridRowList : ChangeNotifyingCollection
	{
		public override void Sort()
		{
			base.Sort();
			// Zero or one item needs no second pass, so it returns right after the base sort.
			if (List.Count <= 1)
			{
				return;
			}
			Array items = ToArray();
			Sample.SortArray(items, new NumericComparer(), 849, 799);
			Clear();
			CopyTo(items);
		}

		internal static System.Windows.Controls.RowDefinition GetRow(System.Windows.Controls.RowDefinitionCollection rows, int index, int code1, int code2)
		{
			return rows[index];
		}

		internal static void SetGestureText(System.Windows.Controls.MenuItem item, string text, int code1, int code2)
		{
			item.InputGestureText = text;
		}
	}
}
