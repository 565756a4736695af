/*
 * Nests shapes by containment: a shape inside another moves into that shape's Children, then each
 * Children list is nested the same way, recursively.
 */
using System.Collections.Generic;

namespace Geometry
{
	public static partial class ShapeExtensions
	{
		public static void MergeAdjacentShapes(this List<ShapeGroup3> shapes)
		{
			if (shapes.Count == 0) return;
			for (int i = 0; i < shapes.Count - 1; i++)
			{
				for (int j = i + 1; j < shapes.Count; j++)
				{
					if (shapes[i].IsInside(shapes[j]))
					{
						shapes[i].Children.Add(shapes[j]);
						shapes.RemoveAt(j--);
					}
					else if (shapes[j].IsInside(shapes[i]))
					{
						shapes[j].Children.Add(shapes[i]);
						shapes.RemoveAt(i);
						// Removing shape i shifts the list, so after i++ the scan restarts at 0.
						i = -1;
						break;
					}
					Diagnostics2.PumpMessages();
				}
			}
			foreach (ShapeGroup3 shape in shapes)
			{
				MergeAdjacentShapes(shape.Children);
			}
		}
	}
}
