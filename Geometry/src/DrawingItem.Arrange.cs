/*
 * Chains open drawing items end to end, starting from a given item, and returns them in path
 * order. The start item, or its copy, goes in first. If the start is a kind treated as closed, it
 * is returned alone. Otherwise the loop repeatedly scans the caller's items and joins any item
 * whose endpoint meets the chain's head or tail within tolerance, flipping it when needed. Each
 * joined item is removed from the caller's list and the scan restarts. Copies get Finish called at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Windows.Media;


namespace Geometry
{
	public partial class DrawingItem : IDisposable, ICloneable, ItemSource
	{
		/// <summary>
		/// The caller's items list is changed: joined items, items sharing the start's Id and
		/// degenerate items are removed, while closed items stay. With clone false, the original
		/// objects are added and may be flipped in place.
		/// </summary>
		public static List<DrawingItem> Arrange(DrawingItem start, List<DrawingItem> items, bool clone = true)
		{
			List<DrawingItem> result = new List<DrawingItem>();
			if (clone)
			{
				DrawingItem copy = (DrawingItem)start.Clone2();
				if (copy != null)
				{
					result.Add(copy);
				}
			}
			else if (start != null)
			{
				result.Add(start);
			}

			// A closed start cannot be extended, so the result holds only the start item.
			if (start is CircleShape)
			{
				return result;
			}
			if (start is PolylineItem)
			{
				if (((PolylineItem)start).GetIsClosed())
				{
					return result;
				}
			}
			else if (start is SplineShape)
			{
				if (((SplineShape)start).IsClosed)
				{
					return result;
				}
			}
			else if (start is ChainSegment)
			{
				return result;
			}
			else if (start is LabelShape)
			{
				return result;
			}
			else if (start is HatchItem)
			{
				return result;
			}
			else if (start is DrawingGroup)
			{
				return result;
			}
			else if (start is FillRegion)
			{
				return result;
			}
			else if (start is PipeRoute)
			{
				return result;
			}
			else if (start is LinearDimension)
			{
				return result;
			}
			else if (start is LabeledDimension)
			{
				return result;
			}
			else if (start is ArcShape4)
			{
				if (((ArcShape4)start).IsFullCircle())
				{
					return result;
				}
			}

			// first and last track the chain's head and tail, so items can attach at either end.
			DrawingItem first = start;
			DrawingItem last = start;
			for (int index = 0; index < items.Count; index++)
			{
				DrawingItem item = items[index];
				// This mirrors the start check; closed kinds are skipped but left in items.
				bool closed = false;
				if (item is CircleShape)
				{
					closed = true;
				}
				else if (item is PolylineItem)
				{
					closed = ((PolylineItem)item).GetIsClosed();
				}
				else if (item is SplineShape)
				{
					closed = ((SplineShape)item).IsClosed;
				}
				else if (item is ChainSegment)
				{
					closed = true;
				}
				else if (item is LabelShape)
				{
					closed = true;
				}
				else if (item is HatchItem)
				{
					closed = true;
				}
				else if (item is DrawingGroup)
				{
					closed = true;
				}
				else if (item is FillRegion)
				{
					closed = true;
				}
				else if (item is PipeRoute)
				{
					closed = true;
				}
				else if (item is LinearDimension)
				{
					closed = true;
				}
				else if (item is LabeledDimension)
				{
					closed = true;
				}
				else if (item is ArcShape4)
				{
					closed = ((ArcShape4)item).IsFullCircle();
				}
				if (closed)
				{
					continue;
				}

				if (item.Id == start.Id)
				{
					// Setting index to -1 makes the loop increment restart the scan at 0. This is
					// needed because removal shifts the list, and a new head or tail can connect
					// items that were skipped earlier.
					items.RemoveAt(index);
					index = -1;
					continue;
				}

				Point3D itemStart = item.Points.StartPoint();
				Point3D itemEnd = item.Points.EndPoint();
				Point3D lastEnd = last.Points.EndPoint();
				Point3D firstStart = first.Points.StartPoint();
				// For arcs, the endpoints come from the first stroke instead of Points.
				if (item is ArcShape4)
				{
					PointList stroke = ((ArcShape4)item).GetStrokes()[0];
					itemStart = stroke.StartPoint();
					itemEnd = stroke.EndPoint();
				}
				if (last is ArcShape4)
				{
					lastEnd = ((ArcShape4)last).GetStrokes()[0].EndPoint();
				}
				if (first is ArcShape4)
				{
					firstStart = ((ArcShape4)first).GetStrokes()[0].StartPoint();
				}

				// Items with fewer than two points are dropped unless they are partial arcs.
				if (!(item.Points.Count > 1 || item is ArcShape4 && !((ArcShape4)item).IsFullCircle()))
				{
					items.RemoveAt(index);
					index = -1;
					continue;
				}

				// The four cases are: start meets tail, so append; end meets tail, so flip then
				// append; start meets head, so flip then prepend; end meets head, so prepend. For
				// example, if the tail ends at (5,0,0) and the item runs from (8,0,0) to (5,0,0),
				// the second case flips it, and the new tail ends at (8,0,0).
				if (VectorMath.Distance(itemStart, lastEnd) < Tolerances.Epsilon)
				{
					if (clone)
					{
						item = (DrawingItem)item.Clone2();
					}
					result.Add(item);
					last = item;
					items.RemoveAt(index);
					index = -1;
					continue;
				}
				if (VectorMath.Distance(itemEnd, lastEnd) < Tolerances.Epsilon)
				{
					if (clone)
					{
						item = (DrawingItem)item.Clone2();
					}
					item.Flip();
					result.Add(item);
					last = item;
					items.RemoveAt(index);
					index = -1;
					continue;
				}
				if (VectorMath.Distance(itemStart, firstStart) < Tolerances.Epsilon)
				{
					if (clone)
					{
						item = (DrawingItem)item.Clone2();
					}
					item.Flip();
					first = item;
					result.Insert(0, item);
					items.RemoveAt(index);
					index = -1;
					continue;
				}
				if (VectorMath.Distance(itemEnd, firstStart) < Tolerances.Epsilon)
				{
					if (clone)
					{
						item = (DrawingItem)item.Clone2();
					}
					result.Insert(0, item);
					first = item;
					items.RemoveAt(index);
					index = -1;
					continue;
				}
			}
			// Finish runs only on the copies, and only after chaining is complete.
			if (clone)
			{
				foreach (DrawingItem current in result)
				{
					current.Finish();
				}
			}
			return result;
		}
	}
}
