/*
 * Sorts its items like the other lists and wraps reading a WinForms mouse position, a bitmap's
 * horizontal DPI and building a SlimDX translation matrix.
 */
using System;

namespace Geometry
{
	[System.Reflection.DefaultMember("Item")]
	public class MouseLocationList : ChangeNotifyingCollection
	{
		public override void Sort()
		{
			base.Sort();
			if (List.Count <= 1)
			{
				return;
			}
			Array items = ToArray();
			Sample.SortArray(items, new NumericComparer(), 849, 799);
			Clear();
			CopyTo(items);
		}

		internal static System.Drawing.Point GetLocation(System.Windows.Forms.MouseEventArgs args, int code1, int code2)
		{
			// MouseEventArgs.Location is in the client coordinates of the control that raised the
			// event.
			return args.Location;
		}

		internal static double GetDpiX(System.Windows.Media.Imaging.BitmapSource source, int code1, int code2)
		{
			return source.DpiX;
		}

		internal static SlimDX.Matrix CreateTranslation(SlimDX.Vector3 offset, int code1, int code2)
		{
			return SlimDX.Matrix.Translation(offset);
		}
	}
}
