/*
 * Splits a contour of line and arc edges where it meets or crosses itself, and rebuilds the pieces
 * as closed loops. Combine first changes this contour's own edge list: it drops zero-length edges,
 * fixes the orientation, snaps nearly coincident ends and splits overlapping continuous edges. It
 * then records crossing entries for every two edges whose bounds overlap, links the two entries of
 * each crossing to each other, and walks the entries into loops. Depending on the EdgeMode, the
 * loops are then sorted into outer and inner groups by how their entries link. A saved tick value
 * is checked in each long loop so the view is refreshed while the work runs.
 */
namespace Geometry
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Media.Media3D;

	public partial class Contour : System.Collections.Generic.List<ArcEdge>
	{
		/// <summary>
		/// Returns an empty list when there are no edges or no crossings are found. Returns a
		/// one-element list holding this contour itself when it is a single large arc. The edge
		/// list is changed in place before the crossing search, so callers see the cleaned and
		/// split edges afterwards even when the result is empty.
		/// </summary>
		public System.Collections.Generic.List<Contour> Combine(EdgeMode mode)
		{
			// Saved tick value; each loop below refreshes the view and resets it once more than
			// 250 ticks have passed since it was last set.
			int lastTick = Win32Api.Gdi.GetTickCount(199, 219);
			var result = new System.Collections.Generic.List<Contour>();
			if (this.Count == 0)
			{
				return result;
			}
			if (this.Count == 1)
			{
				// A single edge that is not a large arc falls through to the general path below.
				if (this[0].IsLargeArc)
				{
					result.Add(this);
					return result;
				}
			}

			// Drop edges without length.
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i].Length() == 0.0)
				{
					// Decrementing i keeps the index on the edge that moved into the removed slot,
					// so runs of consecutive zero-length edges are all removed.
					this.RemoveAt(i--);
				}
			}

			this.EnsureOrientation(true);

			// Snap nearly touching ends together and split overlapping edges.
			for (int d = 0; d < this.Count - 1; d++)
			{
				for (int e = d + 1; e < this.Count; e++)
				{
					// Both edges are read afresh on each inner step because the splitting below
					// can replace the entries at d and e.
					ArcEdge previous = this[d];
					ArcEdge next = this[e];
					try
					{
						// Each of the four checks handles one pairing of ends: when the two ends
						// differ but lie closer than Tolerances.Epsilon, next's end is moved onto
						// previous's. The neighbouring edge that shares that end of next is moved
						// with it so the chain stays connected. For next's end, the edge after it
						// is used, wrapping to index 0 when next is the last edge.
						if (PathTrace.PointsDiffer(previous.StartPoint(), next.StartPoint(), 133, 225)
							&& VectorMath.Distance(previous.StartPoint(), next.StartPoint()) < Tolerances.Epsilon)
						{
							next.AssignStart(previous.StartPoint());
							if (e > 0)
							{
								this[e - 1].AssignEnd(next.StartPoint());
							}
							else
							{
								this[this.Count - 1].AssignEnd(next.StartPoint());
							}
						}

						if (PathTrace.PointsDiffer(previous.StartPoint(), next.EndPoint(), 82, 54)
							&& VectorMath.Distance(previous.StartPoint(), next.EndPoint()) < Tolerances.Epsilon)
						{
							next.AssignEnd(previous.StartPoint());
							if (e < this.Count - 1)
							{
								this[e + 1].AssignStart(next.EndPoint());
							}
							else
							{
								this[0].AssignStart(next.EndPoint());
							}
						}

						if (PathTrace.PointsDiffer(previous.EndPoint(), next.EndPoint(), 970, 942)
							&& VectorMath.Distance(previous.EndPoint(), next.EndPoint()) < Tolerances.Epsilon)
						{
							next.AssignEnd(previous.EndPoint());
							if (e < this.Count - 1)
							{
								this[e + 1].AssignStart(next.EndPoint());
							}
							else
							{
								this[0].AssignStart(next.EndPoint());
							}
						}

						if (PathTrace.PointsDiffer(previous.EndPoint(), next.StartPoint(), 906, 1006)
							&& VectorMath.Distance(previous.EndPoint(), next.StartPoint()) < Tolerances.Epsilon)
						{
							next.AssignStart(previous.EndPoint());
							if (e > 0)
							{
								this[e - 1].AssignEnd(next.StartPoint());
							}
							else
							{
								this[this.Count - 1].AssignEnd(next.StartPoint());
							}
						}
					}
					catch (Exception ex)
					{
						// A failure while snapping is logged, and the pair still goes on to the
						// split check below.
						Logger.Error(MotionDevice.DescribeException(ex, 674, 641));
					}

					// Only pairs that are continuous with each other and intersect are split; each
					// edge is cut at whichever end of the other edge lies strictly inside it.
					if (previous.IsContinuousWith(next) && previous.Intersects(next))
					{
						var firstParts = new Contour();
						var secondParts = new Contour();
						firstParts.Add(previous);
						secondParts.Add(next);
						// SplitAtPoint's pieces are appended and the cut edge is removed; l--
						// makes the loop test the piece that now sits at l, so pieces are checked
						// again against the other end point.
						for (int l = 0; l < firstParts.Count; l++)
						{
							if (firstParts[l].ContainsPoint(next.StartPoint())
								&& PathTrace.PointsDiffer(firstParts[l].StartPoint(), next.StartPoint(), 371, 279)
								&& PathTrace.PointsDiffer(firstParts[l].EndPoint(), next.StartPoint(), 760, 668))
							{
								firstParts.AddRange(firstParts[l].SplitAtPoint(next.StartPoint()));
								firstParts.RemoveAt(l);
								l--;
							}
							else if (firstParts[l].ContainsPoint(next.EndPoint())
								&& PathTrace.PointsDiffer(firstParts[l].StartPoint(), next.EndPoint(), 538, 638)
								&& PathTrace.PointsDiffer(firstParts[l].EndPoint(), next.EndPoint(), 287, 379))
							{
								firstParts.AddRange(firstParts[l].SplitAtPoint(next.EndPoint()));
								firstParts.RemoveAt(l);
								l--;
							}
						}
						for (int m = 0; m < secondParts.Count; m++)
						{
							if (secondParts[m].ContainsPoint(previous.StartPoint())
								&& PathTrace.PointsDiffer(secondParts[m].StartPoint(), previous.StartPoint(), 820, 848)
								&& PathTrace.PointsDiffer(secondParts[m].EndPoint(), previous.StartPoint(), 266, 366))
							{
								secondParts.AddRange(secondParts[m].SplitAtPoint(previous.StartPoint()));
								secondParts.RemoveAt(m);
								m--;
							}
							else if (secondParts[m].ContainsPoint(previous.EndPoint())
								&& PathTrace.PointsDiffer(secondParts[m].StartPoint(), previous.EndPoint(), 245, 145)
								&& PathTrace.PointsDiffer(secondParts[m].EndPoint(), previous.EndPoint(), 190, 218))
							{
								secondParts.AddRange(secondParts[m].SplitAtPoint(previous.EndPoint()));
								secondParts.RemoveAt(m);
								m--;
							}
						}
						if (firstParts.Count > 1)
						{
							this.InsertRange(d + 1, firstParts);
							// The original edge at d is replaced by its pieces. Stepping d back
							// makes the outer loop look again at the first piece; at index 0 the
							// inner loop is ended so that d is not used below 0.
							this.RemoveAt(d--);
							if (d == -1)
							{
								e = this.Count;
							}
						}
						// The second edge is looked up again by reference because inserting the
						// first edge's pieces shifts its index. Setting e to Count afterwards ends
						// the inner loop for this d.
						if (secondParts.Count > 1)
						{
							e = this.IndexOf(next);
							this.InsertRange(e + 1, secondParts);
							this.RemoveAt(e);
							e = this.Count;
						}
					}

					if (Win32Api.Gdi.GetTickCount(626, 622) - lastTick > 250)
					{
						ViewRefresher.Refresh();
						lastTick = Win32Api.Gdi.GetTickCount(281, 261);
					}
				}
			}

			// Collect the points where edges meet or cross.
			var crossings = new System.Collections.Generic.List<ContourInfo>();
			bool hasCrossings = false;
			for (int s = 0; s < this.Count - 1; s++)
			{
				for (int t = s + 1; t < this.Count; t++)
				{
					ArcEdge first = this[s];
					ArcEdge second = this[t];
					// The overlap test is tried with first's bounds as the ref argument and then
					// with second's; the pair counts as overlapping if any call reports so.
					Rect bounds = first.Bounds();
					bool overlap = XamlGeneratedNamespace.GeneratedInternalTypeHelper.RectsIntersect(ref bounds, second.Bounds(), 156, 182);
					if (!overlap)
					{
						bounds = first.Bounds();
						overlap = XamlGeneratedNamespace.GeneratedInternalTypeHelper.RectsIntersect(ref bounds, second.Bounds(), 511, 470);
					}
					if (!overlap)
					{
						bounds = second.Bounds();
						overlap = XamlGeneratedNamespace.GeneratedInternalTypeHelper.RectsIntersect(ref bounds, first.Bounds(), 344, 369);
					}

					if (overlap)
					{
						// IsEqualTo is true when the edges differ, so overlapping edges that are
						// identical are recorded as a locked pair at their start points but do not
						// by themselves count as a crossing.
						if (!first.IsEqualTo(second))
						{
							// Locked entries are placed at the edges' start points. During the
							// walk, a run of Locked entries is taken in list order.
							var firstInfo = new ContourInfo();
							firstInfo.Locked = true;
							firstInfo.Segment = first;
							firstInfo.Position = first.StartPoint();
							firstInfo.Index = s;
							var secondInfo = new ContourInfo();
							secondInfo.Locked = true;
							secondInfo.Segment = second;
							secondInfo.Position = second.StartPoint();
							secondInfo.Index = t;
							// The shared new ContourInfo only marks the two entries as a pair; the
							// linking loop below replaces it with a reference to the partner
							// entry.
							firstInfo.Parent = new ContourInfo();
							secondInfo.Parent = firstInfo.Parent;
							crossings.Add(firstInfo);
							crossings.Add(secondInfo);
						}
						else if (first.MatchesEndpoints(second))
						{
							// Pairs with matching endpoints become Dirty entries. These are never
							// chosen as loop starts, and during the walk they jump to their
							// partner's index.
							var firstInfo = new ContourInfo();
							var secondInfo = new ContourInfo();
							firstInfo.Segment = first;
							firstInfo.Position = first.StartPoint();
							firstInfo.Parent = new ContourInfo();
							firstInfo.Index = s;
							firstInfo.Dirty = true;
							secondInfo.Segment = second;
							secondInfo.Position = second.StartPoint();
							secondInfo.Parent = firstInfo.Parent;
							secondInfo.Index = t;
							secondInfo.Dirty = true;
							crossings.Add(firstInfo);
							crossings.Add(secondInfo);
							hasCrossings = true;
						}
						else
						{
							// For the remaining overlapping pairs, an intersection point is kept
							// only if it lies inside both edges and is an endpoint of neither.
							Point3D[] points = first.GetIntersections(second);
							for (int i = 0; i < points.Length; i++)
							{
								Point3D point = points[i];
								bool onFirst = first.ContainsPoint(point);
								bool onSecond = second.ContainsPoint(point);
								bool endOfFirst = first.IsEndpoint(point);
								bool endOfSecond = second.IsEndpoint(point);

								// A point where an arc only touches a line is no crossing.
								if (onFirst && onSecond && !endOfFirst && !endOfSecond)
								{
									// Tangency test: the vector from the point to the arc's centre
									// is dotted with the vector from the point to the line's
									// start, and a near-zero result means the line is
									// perpendicular to the radius. Example: centre (0,1), point
									// (0,0), line start (2,0) gives 0·2 + 1·0 = 0, so onFirst
									// becomes false and the point is dropped.
									if (first.IsArc && second.IsLine())
									{
										Point3D anchor = first.Center();
										double centerX = CurvePath.ExtractX(ref anchor, 79, 42) - CurvePath.ExtractX(ref point, 12, 105);
										anchor = first.Center();
										double centerY = ImageLibrary.GetY(ref anchor, 17, 70) - ImageLibrary.GetY(ref point, 435, 484);
										anchor = second.StartPoint();
										double startX = CurvePath.ExtractX(ref anchor, 77, 40) - CurvePath.ExtractX(ref point, 781, 872);
										anchor = second.StartPoint();
										double startY = ImageLibrary.GetY(ref anchor, 285, 330) - ImageLibrary.GetY(ref point, 907, 988);
										if (DrillToolpath2.Absolute(centerX * startX + centerY * startY, 143, 146) < Tolerances.Epsilon)
										{
											onFirst = false;
										}
									}
									else if (first.IsLine() && second.IsArc)
									{
										Point3D anchor = second.Center();
										double centerX = CurvePath.ExtractX(ref anchor, 549, 576) - CurvePath.ExtractX(ref point, 27, 126);
										anchor = second.Center();
										double centerY = ImageLibrary.GetY(ref anchor, 222, 137) - ImageLibrary.GetY(ref point, 932, 1011);
										anchor = first.StartPoint();
										double startX = CurvePath.ExtractX(ref anchor, 463, 426) - CurvePath.ExtractX(ref point, 854, 819);
										anchor = first.StartPoint();
										double startY = ImageLibrary.GetY(ref anchor, 540, 587) - ImageLibrary.GetY(ref point, 706, 661);
										if (DrillToolpath2.Absolute(centerX * startX + centerY * startY, 866, 895) < Tolerances.Epsilon)
										{
											onFirst = false;
										}
									}
								}

								if (onFirst && onSecond && !endOfFirst && !endOfSecond)
								{
									var firstInfo = new ContourInfo();
									var secondInfo = new ContourInfo();
									firstInfo.Segment = first;
									firstInfo.Position = point;
									firstInfo.Parent = new ContourInfo();
									firstInfo.Index = s;
									secondInfo.Segment = second;
									secondInfo.Position = point;
									secondInfo.Parent = firstInfo.Parent;
									secondInfo.Index = t;
									crossings.Add(firstInfo);
									crossings.Add(secondInfo);
									hasCrossings = true;
								}
							}
						}
					}

					if (Win32Api.Gdi.GetTickCount(791, 779) - lastTick > 250)
					{
						ViewRefresher.Refresh();
						lastTick = Win32Api.Gdi.GetTickCount(173, 177);
					}
				}
			}

			// Only Dirty pairs and kept intersection points set hasCrossings; Locked pairs alone
			// lead to an empty result.
			if (!hasCrossings)
			{
				return result;
			}

			// Link the two sides of every crossing to each other.
			crossings = this.MergeSpans(this, crossings);
			foreach (ContourInfo first in crossings)
			{
				foreach (ContourInfo second in crossings)
				{
					// The same entry, entries without a Parent and entries with a different marker
					// are skipped. The two entries sharing a marker then point at each other, and
					// no third entry shares the new Parent, so each pair is linked once.
					if (ReferenceEquals(first, second) || first.Parent == null || !ReferenceEquals(first.Parent, second.Parent))
					{
						continue;
					}
					first.Parent = second;
					second.Parent = first;
					if (Win32Api.Gdi.GetTickCount(830, 802) - lastTick > 250)
					{
						ViewRefresher.Refresh();
						lastTick = Win32Api.Gdi.GetTickCount(736, 764);
					}
				}
			}

			// Walk the crossings into closed loops.
			while (true)
			{
				System.Collections.Generic.List<ContourInfo> infos = crossings;
				bool found = false;
				int start = 0;
				// A walk starts at the first entry that is neither Dirty nor already Selected;
				// when no such entry remains, loop building ends.
				for (start = 0; start < crossings.Count; start++)
				{
					if (!crossings[start].Dirty && !crossings[start].Selected)
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					break;
				}

				int index = start;
				var loop = new Contour();
				// tag collects the crossing entries a loop passes through; the nesting sort below
				// reads these lists.
				loop.tag = new System.Collections.Generic.List<ContourInfo>();
				do
				{
					// Disabled entries only add their edge.
					if (!infos[index].Enabled)
					{
						loop.Add(infos[index].Segment);
						infos[index].Selected = true;
					}
					else if (infos[index].Locked)
					{
						// A run of Locked entries is taken in list order, wrapping at the end. The
						// index-- undoes the shared index++ below, so the next step starts right
						// after the run.
						while (infos[index].Locked)
						{
							(loop.tag as System.Collections.Generic.List<ContourInfo>).Add(infos[index]);
							loop.Add(infos[index].Segment);
							infos[index].Selected = true;
							index++;
							if (index == infos.Count)
							{
								index = 0;
							}
						}
						index--;
					}
					else if (infos[index].Dirty)
					{
						// A Dirty entry jumps to its partner's index and marks the partner as
						// taken.
						index = infos[index].Parent.Index;
						infos[index].Selected = true;
						if (index == infos.Count)
						{
							index = 0;
						}
					}
					else
					{
						// At an enabled crossing, the walk adds this side's edge and continues
						// from the entry after the partner, so the loop turns onto the other edge
						// at each crossing. Example: if entries 0 and 3 are partners, the walk
						// goes from 0 to index 4.
						while (infos[index].Enabled && !infos[index].Selected)
						{
							(loop.tag as System.Collections.Generic.List<ContourInfo>).Add(infos[index]);
							loop.Add(infos[index].Segment);
							infos[index].Selected = true;
							index = infos[index].Parent.Index + 1;
							if (index == infos.Count)
							{
								index = 0;
							}
						}
						if (!infos[index].Selected)
						{
							loop.Add(infos[index].Segment);
							infos[index].Selected = true;
						}
					}

					index++;
					if (index == infos.Count)
					{
						index = 0;
					}

					if (Win32Api.Gdi.GetTickCount(375, 363) - lastTick > 250)
					{
						ViewRefresher.Refresh();
						lastTick = Win32Api.Gdi.GetTickCount(551, 571);
					}

					if (loop.Count > crossings.Count || infos[index].Selected)
					{
						Logger.Break();
					}
					// A loop closes when the walk returns to its start, or reaches an entry
					// already taken, or when its first start and last end meet within Epsilon. The
					// do-while also stops once the loop holds as many edges as there are entries.
					if (index == start && infos == crossings)
					{
						break;
					}
					if (infos[index].Selected)
					{
						break;
					}
					if (VectorMath.Distance(loop[0].StartPoint(), loop[loop.Count - 1].EndPoint()) < Tolerances.Epsilon)
					{
						break;
					}
				}
				while (loop.Count < crossings.Count);

				// Walks that collected no edge add no loop.
				if (loop.Count > 0)
				{
					result.Add(loop);
				}
			}

			foreach (Contour contour in result)
			{
				// Normals are computed for every loop before the nesting sort.
				contour.ComputeNormal();
			}

			// Sort the loops into outer ones and the ones nested in them.
			System.Collections.Generic.List<Contour> outer = null;
			System.Collections.Generic.List<Contour> inner = null;
			// With EdgeMode.None or at most one loop, all loops are returned without sorting.
			if (mode == EdgeMode.None || result.Count <= 1)
			{
				mode = EdgeMode.None;
			}
			else
			{
				// Picks the loop with the smallest SelectRectEdge value over its bounds. On a tie,
				// judged by further SelectRectEdge calls, the loop with the greater value wins.
				// This loop seeds the outer group.
				int best = 0;
				for (int i = 1; i < result.Count; i++)
				{
					Rect bounds = result[i].ComputeBounds();
					double value = SerialController.SelectRectEdge(ref bounds, 84, 50);
					bounds = result[best].ComputeBounds();
					if (value < SerialController.SelectRectEdge(ref bounds, 103, 1))
					{
						best = i;
					}
					else
					{
						bounds = result[i].ComputeBounds();
						double same = SerialController.SelectRectEdge(ref bounds, 786, 884);
						bounds = result[best].ComputeBounds();
						if (same == SerialController.SelectRectEdge(ref bounds, 757, 659))
						{
							bounds = result[i].ComputeBounds();
							double larger = SerialController.SelectRectEdge(ref bounds, 990, 953);
							bounds = result[best].ComputeBounds();
							if (larger > SerialController.SelectRectEdge(ref bounds, 787, 884))
							{
								best = i;
							}
						}
					}
				}

				outer = new System.Collections.Generic.List<Contour>();
				inner = new System.Collections.Generic.List<Contour>();
				outer.Add(result[best]);
				// Repeats until every loop is in a group. A loop with an entry whose Parent
				// belongs to an outer loop becomes inner. One linked to an inner loop becomes
				// outer, and an unlinked one also becomes outer.
				while (result.Count > inner.Count + outer.Count)
				{
					foreach (Contour candidate in result)
					{
						if (outer.Contains(candidate) || inner.Contains(candidate))
						{
							continue;
						}

						bool linked = false;
						foreach (Contour other in outer)
						{
							foreach (ContourInfo info in other.tag as System.Collections.Generic.List<ContourInfo>)
							{
								foreach (ContourInfo candidateInfo in candidate.tag as System.Collections.Generic.List<ContourInfo>)
								{
									if (ReferenceEquals(info, candidateInfo.Parent))
									{
										inner.Add(candidate);
										linked = true;
									}
									if (linked)
									{
										break;
									}
								}
								if (linked)
								{
									break;
								}
							}
						}
						if (linked)
						{
							continue;
						}

						foreach (Contour other in inner)
						{
							foreach (ContourInfo info in other.tag as System.Collections.Generic.List<ContourInfo>)
							{
								foreach (ContourInfo candidateInfo in candidate.tag as System.Collections.Generic.List<ContourInfo>)
								{
									if (ReferenceEquals(info, candidateInfo.Parent))
									{
										outer.Add(candidate);
										linked = true;
									}
									if (linked)
									{
										break;
									}
								}
								if (linked)
								{
									break;
								}
							}
						}
						if (!linked)
						{
							outer.Add(candidate);
						}
					}
				}
			}

			// Outer or Inner replaces the result with that group; any other mode returns all
			// loops.
			switch (mode)
			{
				case EdgeMode.Outer:
					result = outer;
					break;
				case EdgeMode.Inner:
					result = inner;
					break;
			}
			return result;
		}
	}
}
