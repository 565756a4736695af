/*
 * Sorts its items in two passes, then wraps SlimDX line drawing with a transform and starting a
 * WPF dispatcher timer.
 */
using System;

namespace Geometry
{
	[System.Reflection.DefaultMember("Item")]
	public class LineDrawList : ChangeNotifyingCollection
	{
		public override void Sort()
		{
			base.Sort();
			if (List.Count <= 1)
			{
				return;
			}
			// The snapshot is taken before Clear empties the collection, and NumericComparer
			// orders it for the second pass.
			Array items = ToArray();
			Sample.SortArray(items, new NumericComparer(), 849, 799);
			Clear();
			CopyTo(items);
		}

		internal static SlimDX.Result DrawLine(SlimDX.Direct3D9.Line line, SlimDX.Vector3[] vertices, SlimDX.Matrix transform, SlimDX.Color4 color, int code1, int code2)
		{
			return line.DrawTransformed(vertices, transform, color);
		}

		internal static void StartTimer(System.Windows.Threading.DispatcherTimer timer, int code1, int code2)
		{
			timer.Start();
		}
	}
}
