/*
 * Rebuilds the pieces of a contour from a list of marker entries, one per crossing position.
 * Unlocked entries that sit on an endpoint of a locked or dirty entry's segment are dropped first,
 * and the rest are sorted. Each unlocked, clean entry splits its segment at its position, and the
 * contour edges up to the next marker are copied in as disabled pieces. Tiny disabled pieces are
 * then merged with the next disabled piece, and each piece is renumbered by its place in the list.
 * The passed infos list is changed in place by the removals and the sort.
 */
using System;
using System.Collections.Generic;

namespace Geometry
{
	public partial class Contour : List<ArcEdge>
	{
		private List<Contour.ContourInfo> MergeSpans(Contour contour, List<Contour.ContourInfo> infos)
		{
			List<Contour.ContourInfo> list = new List<Contour.ContourInfo>();
			for (int i = 0; i < infos.Count; i++)
			{
				if (infos[i].Locked || infos[i].Dirty)
				{
					for (int j = 0; j < infos.Count; j++)
					{
						if (i != j)
						{
							if (!infos[j].Locked)
							{
								if (PathBuilder2.PointsEqual(infos[j].Position, infos[i].Segment.StartPoint(), 839, 827)
									|| PathBuilder2.PointsEqual(infos[j].Position, infos[i].Segment.EndPoint(), 872, 788))
								{
									// Removing j shifts later entries down by one, so i is
									// decremented when j < i to keep it on the same entry, and j
									// is decremented so the shifted entry gets checked.
									infos.RemoveAt(j);
									if (j < i)
									{
										i--;
									}
									j--;
								}
							}
						}
					}
				}
			}
			infos.Sort(new EntryComparer());
			bool extendLastTail = false;
			for (int l = 0; l < infos.Count; l++)
			{
				bool wasSplit = false;
				if (infos[l].Locked || infos[l].Dirty)
				{
					list.Add(infos[l]);
				}
				else
				{
					Contour.ContourInfo info = null;
					// Large-arc halves are rebuilt from their endpoints with a null third
					// argument.
					Contour parts = infos[l].Segment.SplitAtPoint(infos[l].Position);
					if (parts[0].IsLargeArc)
					{
						parts[0] = new ArcEdge(parts[0].StartPoint(), parts[0].EndPoint(), null);
					}
					if (parts[1].IsLargeArc)
					{
						parts[1] = new ArcEdge(parts[1].StartPoint(), parts[1].EndPoint(), null);
					}
					// The previous entry was split on this same edge, so its disabled tail is
					// reused as an enabled piece that ends at this position.
					if (extendLastTail)
					{
						info = list[list.Count - 1];
						info.Segment.AssignEnd(infos[l].Position);
						info.Enabled = true;
						info.Frozen = false;
						info.Parent = infos[l].Parent;
					}
					else
					{
						info = new Contour.ContourInfo();
						info.Segment = parts[0];
						info.Segment.AssignStart(infos[l].Segment.StartPoint());
						info.Position = info.Segment.StartPoint();
						info.Parent = infos[l].Parent;
						list.Add(info);
					}
					info = new Contour.ContourInfo();
					info.Segment = parts[1];
					info.Enabled = false;
					info.Frozen = true;
					info.Position = info.Segment.StartPoint();
					list.Add(info);
					wasSplit = true;
					extendLastTail = true;
				}
				int markerEdge = infos[l].Index;
				int nextMarkerEdge = (l == infos.Count - 1) ? infos[0].Index : infos[l + 1].Index;

				// For sorted indices 3, 3, 5, the first split on edge 3 skips copying edges, so
				// the second entry extends its tail.
				if (wasSplit && l != infos.Count - 1 && infos[l].Index == infos[l + 1].Index)
				{
					continue;
				}

				extendLastTail = false;
				// For marker 5 and next marker 8, edges 6 and 7 are copied. With next marker 2 on
				// a 10-edge contour, edges 6 to 9 and then 0 and 1 are copied. The last entry
				// pairs with the first, which closes the loop.
				if (markerEdge + 1 <= nextMarkerEdge)
				{
					for (int p = markerEdge + 1; p < nextMarkerEdge; p++)
					{
						Contour.ContourInfo r = new Contour.ContourInfo();
						r.Segment = contour[p];
						r.Enabled = false;
						r.Position = r.Segment.StartPoint();
						list.Add(r);
					}
				}
				else
				{
					for (int p = markerEdge + 1; p < contour.Count; p++)
					{
						Contour.ContourInfo r = new Contour.ContourInfo();
						r.Segment = contour[p];
						r.Enabled = false;
						r.Position = r.Segment.StartPoint();
						list.Add(r);
					}
					int s = 0;
					while (s < nextMarkerEdge)
					{
						Contour.ContourInfo t = new Contour.ContourInfo();
						t.Segment = contour[s];
						t.Enabled = false;
						t.Position = t.Segment.StartPoint();
						list.Add(t);
						s++;
					}
				}
			}
			int u = 0;
			while (u < list.Count)
			{
				// A near-zero disabled, unlocked piece takes over the end point of the following
				// disabled, unlocked piece, wrapping to index 0, and that piece is removed.
				if (list[u].Segment.Length() < Tolerances.Epsilon)
				{
					if (!list[u].Enabled && !list[u].Locked)
					{
						int v = u + 1;
						if (v == list.Count)
						{
							v = 0;
						}
						if (!list[v].Enabled && !list[v].Locked)
						{
							list[u].Segment.AssignEnd(list[v].Segment.EndPoint());
							list.RemoveAt(v);
						}
					}
				}
				u++;
			}
			for (int pieceIndex = 0; pieceIndex < list.Count; pieceIndex++)
			{
				list[pieceIndex].Index = pieceIndex;
			}
			return list;
		}
	}
}
