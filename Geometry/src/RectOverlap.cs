using System.Windows;

namespace Geometry
{
	internal static class RectOverlap
	{
		/// <summary>
		/// True when the bounds overlap the area; callers test containment first.
		/// </summary>
		internal static bool Intersects(ref Rect area, Rect bounds, int key1, int key2)
		{
			return area.IntersectsWith(bounds);
		}
	}
}
