/*
 * Generates a cutter contact path for each layer by sampling concentric rings around the part
 * centre, dropping the cutter footprint onto the layer's gridded edges and recording the highest
 * contact per sample. For each layer it resets the mesher, computes a cut height, caches the grid
 * dimensions and cell lists into instance fields, then walks every ring point and chains the
 * resulting contacts into contours appended through the mesher. Ring-wide segment groups are
 * offset by currentValue, clamped at origin.Z and folded into depth. Progress is reported and the
 * UI pumped roughly every 100 ms, and isBusy brackets the whole run.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class AnimatedPanel : Shape3D
	{
		private void BuildContours()
		{
			// start and safety drive the progress throttle: once more than safety milliseconds
			// pass, a progress notice is sent and start is reset.
			int start = Environment.TickCount;
			int safety = 100;
			isBusy = true;
			theme.Configure(theme.GetDiameter(), 1d);
			// A zero diameter stops the run before any layer is touched, so isBusy is cleared here
			// as well.
			if (theme.GetDiameter() == 0d)
			{
				MessageBox.Show("choose a cutter");
				isBusy = false;
				return;
			}
			// depth later becomes the lowest Z over all ring segment groups of all layers, so it
			// starts at the largest double.
			depth = double.MaxValue;
			double dia = theme.GetDiameter();
			double dia2 = dia * 2;

			foreach (GridMesher cuts in layers)
			{
				canvas.GetDocument().NotifyNamedChange("Tool path calculation is active for : " + name + StringDecoder.DecodeString3(1540053431) + Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053400)));

				DelayHelper.Wait(250);
				cuts.ClearPatches();
				double maxZ = elevation;
				cuts.Tolerance(baseLevel);
				cuts.Tolerance(origin.Z);

				cuts.Solids().Clear();
				cuts.Regions().Clear();
				cuts.Regions().AddRange(attachedNodes);

				maxZ = cuts.ComputeCutHeight(dia, maxZ, alignment2);

				Rect r = cuts.TotalBounds2D();
				Rect3D size_r = cuts.TotalBounds3D();
				// These cached values feed the cell lookup below: offset is the cell edge length
				// and startIndex and endIndex bound the index window.
				offset = cuts.CellSize();
				startIndex = cuts.ColumnCount();
				endIndex = cuts.RowCount();
				segmentLinks = cuts.CellLists();
				gridCells = cuts.SegmentGroups();
				cuts.FillColor(color);
				cuts.ClearPatches();
				canvas.GetDocument().NotifyNamedChange(StringDecoder.DecodeString3(1540053436) + name + StringDecoder.DecodeString(540082051) + Localizer.Creator.Translate(StringDecoder.DecodeString(540082049)));

				Contour k = null;
				Point3D last = new Point3D(r.X, r.Y, size_r.Z + size_r.SizeZ + 1d);
				Point3D prev_pt = new Point3D();
				double xctr = 0d;
				double yctr = 0d;
				// Ring radii run from the cutter radius outward in steps of minimum. For example,
				// with dia 6, labelSize 1, minimum 2, lineWidth 0.5, maximum 20 and offsetY 10,
				// radius starts at max(3, 2.5) = 3, radiusEnd is max(10, 5) + 0.5 = 10.5, and
				// rings are made at 3, 5, 7 and 9.
				double radiusEnd = Math.Max(maximum / 2d, offsetY / 2d) + lineWidth;

				canvas.GetView().ResetProgress();
				List<List<double[]>> rings = new List<List<double[]>>();
				double radius = Math.Max(theme.GetDiameter() / 2d, labelSize + minimum - lineWidth);
				while (radius < radiusEnd)
				{
					rings.Add(Tolerances.CreateRing(0d, 0d, radius, maxZ));
					radius += minimum;
				}

				// total counts every ring point so that done / total gives the completion
				// fraction. For example, 50 of 200 points reports 25.
				double done = 0d;
				double total = 0d;
				foreach (List<double[]> ring in rings)
				{
					total += ring.Count;
				}
				canvas.GetDocument().NotifyNamedChange(StringDecoder.Decrypt(957506117) + name + StringDecoder.DecodeString6(224054109) + Localizer.Creator.Translate(StringDecoder.ResolveString(1017064655)) + StringDecoder.DecodeString3(1540053424));

				List<Point3D[]> preview = new List<Point3D[]>(1000);

				foreach (List<double[]> ring in rings)
				{
					List<List<Contour>> piles = cuts.AddSegmentGroup();
					k = cuts.AppendSegment(k);
					foreach (double[] pos in ring)
					{
						++done;
						// A suspension only leaves the current ring; later rings are still
						// visited.
						if (Shape3D.IsSuspended)
						{
							break;
						}
						// Ring points are relative to the centre, so they are shifted by origin
						// plus half of maximum and offsetY.
						xctr = pos[0] + origin.X + maximum / 2d;
						yctr = pos[1] + origin.Y + offsetY / 2d;
						bool found = false;
						List<Point3D> footprint = theme.GetFootprint(new Point3D(xctr, yctr, 0d));
						Point3D contact = prev_pt;
						preview.Clear();

						prev_pt = new Point3D(xctr, yctr, last.Z);
						foreach (Point3D pt2 in footprint)
						{
							// A vertical probe from 10 above the grid's top to 10 below its bottom
							// is intersected with the edges under each footprint point.
							Point3D pt = new Point3D(pt2.X, pt2.Y, cuts.OriginZ() + cuts.SizeZ() + 10d);
							Point3D pt2d = new Point3D(pt2.X, pt2.Y, cuts.OriginZ() - 10d);
							// The point maps to a single cell. For example, with r.X 0, offset 2
							// and pt2.X 5, rowIdx is 2 and rowc is min(startIndex, 3), so only
							// index 2 is scanned.
							int rowIdx = Math.Max(0, (int)((pt2.X - r.X) / offset));
							int colIdx = Math.Max(0, (int)((pt2.Y - r.Top) / offset));
							int rowc = Math.Min(startIndex, rowIdx + 1);
							int colc = Math.Min(endIndex, colIdx + 1);

							bool allFilled = true;
							for (int jj = rowIdx; jj < rowc; ++jj)
							{
								for (int kk = colIdx; kk < colc; ++kk)
								{
									if (!cuts.CellFilled()[jj][kk])
									{
										allFilled = false;
										break;
									}
								}
							}

							for (int jj = rowIdx; jj < rowc; ++jj)
							{
								for (int kk = colIdx; kk < colc; ++kk)
								{
									if (segmentLinks[jj] != null && segmentLinks[jj][kk] != null)
									{
										Point3D highest = new Point3D();
										bool hit = false;
										foreach (Edge2 z2 in segmentLinks[jj][kk])
										{
											Rect rr1 = z2.GetBounds();
											// Points lying on an edge's left, right or top bound
											// are skipped, and so are points outside it.
											if (pt2.X == rr1.Right || pt2.X == rr1.X || pt2.Y == rr1.Y)
											{
												continue;
											}
											Rect rr2 = z2.GetBounds();
											if (!rr2.Contains(pt2.X, pt2.Y))
											{
												continue;
											}
											if (!z2.Intersect(pt, pt2d, ref prev_pt))
											{
												continue;
											}
											if (!hit)
											{
												highest = prev_pt;
											}
											else if (highest.Z < prev_pt.Z)
											{
												highest = prev_pt;
											}
											hit = true;
											// In a filled cell the first hit ends the edge scan.
											if (cuts.CellFilled()[jj][kk])
											{
												break;
											}
										}
										if (hit)
										{
											preview.Add(new Point3D[] { pt2, highest });
										}
									}
									if (Environment.TickCount - start > safety)
									{
										canvas.GetDocument().NotifyNamedChange(StringDecoder.Decrypt(957506117) + name + StringDecoder.DecodeString6(224054109) + Localizer.Creator.Translate(StringDecoder.ResolveString(1017064655)) + StringDecoder.DecodeString3(1540053405) + (int)(done / total * 100d) + StringDecoder.DecodeString4(1467998905));
										Diagnostics2.Pump();
										start = Environment.TickCount;
									}
									// When every cell under the point is filled and a hit exists,
									// scanning of further cells stops.
									if (allFilled && preview.Count > 0)
									{
										break;
									}
								}
								if (allFilled && preview.Count > 0)
								{
									break;
								}
							}
						}

						// Picks the contact: a higher hit replaces the current one unless its
						// footprint point rises more than the hit does. For example, with contact
						// Z 5 and best Z 0, a hit at 8 with footprint Z 2 is taken, because 2 is
						// at most 3.
						if (preview.Count > 0)
						{
							found = true;
							Point3D best = preview[0][0];
							contact = new Point3D(xctr, yctr, preview[0][1].Z);
							for (int n = 1; n < preview.Count; n++)
							{
								if (preview[n][1].Z > contact.Z)
								{
									if (preview[n][0].Z > best.Z)
									{
										if (preview[n][0].Z - best.Z <= preview[n][1].Z - contact.Z)
										{
											contact = new Point3D(xctr, yctr, preview[n][1].Z);
											best = preview[n][0];
										}
									}
									else
									{
										contact = new Point3D(xctr, yctr, preview[n][1].Z);
										best = preview[n][0];
									}
								}
							}
						}

						// With nothing hit, isEnabled places the contact at origin.Z; otherwise a
						// non-empty contour is closed and a new one started.
						if (!found && isEnabled)
						{
							contact = new Point3D(xctr, yctr, origin.Z);
							found = true;
						}

						if (!found)
						{
							if (k.Count > 0)
							{
								k = cuts.AppendSegment(k);
							}
							continue;
						}

						// A new contour begins with a zero-length edge. A Z jump above twice the
						// diameter is split at a corner. For example, with dia 3, going from Z 10
						// to 2 moves across at 10 and then straight down.
						if (k.Count == 0)
						{
							k.Add(new ArcEdge(contact, contact, null));
						}
						else if (Math.Abs(last.Z - contact.Z) > dia2)
						{
							if (last.Z > contact.Z)
							{
								Point3D corner = new Point3D(contact.X, contact.Y, last.Z);
								k.Add(new ArcEdge(last, corner, null));
								k.Add(new ArcEdge(corner, contact, null));
							}
							else if (last.Z < contact.Z)
							{
								Point3D corner = new Point3D(last.X, last.Y, contact.Z);
								k.Add(new ArcEdge(last, corner, null));
								k.Add(new ArcEdge(corner, contact, null));
							}
						}
						else
						{
							k.Add(new ArcEdge(last, contact, null));
						}
						last = contact;
					}

					// Each segment's start, end and arc centre Z, raised by currentValue, are
					// passed to the setters; straight segments have no centre.
					if (currentValue > 0d)
					{
						foreach (List<Contour> rows in piles)
						{
							foreach (Contour path_segs in rows)
							{
								foreach (ArcEdge path_seg in path_segs)
								{
									path_seg.SetStartX(path_seg.StartPoint().Z + currentValue);
									path_seg.SetEndX(path_seg.EndPoint().Z + currentValue);
									if (!path_seg.IsLine())
									{
										path_seg.SetCenterX(path_seg.Center().Z + currentValue);
									}
								}
							}
						}
					}

					// Segment points below origin.Z are raised to it.
					foreach (List<Contour> rows in piles)
					{
						foreach (Contour path_segs in rows)
						{
							foreach (ArcEdge path_seg in path_segs)
							{
								if (path_seg.StartPoint().Z < origin.Z)
								{
									path_seg.SetStartX(origin.Z);
								}
								if (path_seg.EndPoint().Z < origin.Z)
								{
									path_seg.SetEndX(origin.Z);
								}
							}
						}
					}

					foreach (List<Contour> rows in piles)
					{
						foreach (Contour path_segs in rows)
						{
							foreach (ArcEdge path_seg in path_segs)
							{
								depth = Math.Min(depth, path_seg.StartPoint().Z);
								depth = Math.Min(depth, path_seg.EndPoint().Z);
							}
						}
					}

					// The current contour is appended only when it holds edges, so empty contours
					// are not added.
					cuts.AddSegmentGroups(piles);
					if (k.Count > 0)
					{
						cuts.AppendSegment(k);
					}
				}

				// Empty contours are removed from every grid cell. The n-- keeps the index on the
				// element that shifts into the removed slot.
				foreach (List<List<Contour>> grid in gridCells)
				{
					for (int i = 0; i < grid.Count; i++)
					{
						List<Contour> cell = grid[i];
						for (int n = 0; n < cell.Count; n++)
						{
							if (cell[n].Count == 0)
							{
								cell.RemoveAt(n--);
							}
						}
					}
				}
				cuts.ReleaseCells();
			}
			// Completion clears both flags before the document is notified.
			isBusy = false;
			isDirty = false;
			canvas.GetDocument().NotifyChange();
		}
	}
}
