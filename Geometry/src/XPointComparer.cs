/*
 * Orders Polygon2 values by the X coordinate of the first point of each one's element 0, and adds
 * static helpers that attach a scroll handler, remove a delegate and set a material's ambient
 * color.
 */
using System.Collections;
using System.Collections.Generic;

namespace Geometry
{
	public class XPointComparer : IComparer<Polygon2>
	{
		public int Compare(Polygon2 triangle1, Polygon2 triangle2)
		{
			var position1 = triangle1[0].GetFirstPoint();
			var position2 = triangle2[0].GetFirstPoint();

			if (position1.X < position2.X)
			{
				return -1;
			}

			var position3 = triangle1[0].GetFirstPoint();
			var position4 = triangle2[0].GetFirstPoint();

			if (position3.X > position4.X)
			{
				return 1;
			}

			// Reached only when neither X is smaller than the other, so for example X values of 3
			// and 3 compare equal.
			return 0;
		}

		internal static void AddScrollHandler(System.Windows.Controls.Primitives.ScrollBar scrollBar, System.Windows.Controls.Primitives.ScrollEventHandler handler, int key1, int key2)
		{
			scrollBar.Scroll += handler;
		}

		internal static System.Delegate RemoveDelegate(System.Delegate source, System.Delegate value, int key1, int key2)
		{
			return System.Delegate.Remove(source, value);
		}

		internal static void SetAmbientColor(ref SlimDX.Direct3D9.Material material, SlimDX.Color4 color, int key1, int key2)
		{
			material.Ambient = color;
		}
	}
}
