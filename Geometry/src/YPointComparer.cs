/*
 * Orders Polygon2 values by the Y coordinate of the first point of each one's element 0: smaller Y
 * gives -1, larger gives 1, and equal gives 0.
 */
using System.Collections;
using System.Collections.Generic;

namespace Geometry
{
	public partial class YPointComparer : IComparer<Polygon2>
	{
		public int Compare(Polygon2 faces1, Polygon2 faces2)
		{
			var point1 = faces1[0].GetFirstPoint();
			var point2 = faces2[0].GetFirstPoint();

			if (point1.Y < point2.Y)
			{
				return -1;
			}

			var point3 = faces1[0].GetFirstPoint();
			var point4 = faces2[0].GetFirstPoint();

			if (point3.Y > point4.Y)
			{
				return 1;
			}

			return 0;
		}
	}
}
