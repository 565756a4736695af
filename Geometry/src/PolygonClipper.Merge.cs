/*
 * Decides whether two shape chains touch and prunes a list of chains against the instance's
 * lastCurve. ShouldMerge and CanJoin make copies through SortedCopy, then hand them to
 * OverlapsFully or TestOverlap. OverlapsFully sweeps an x position across both chains and tests
 * only the arcs that span it. MergeSegments filters the list in place through a fixed series of
 * passes and can stop early when isClosed is set. It reads the shared fields offsetDistance,
 * isClosed and lastCurve.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry {
	public partial class PolygonClipper {
		private bool ShouldMerge(ShapeChain first, ShapeChain second) {
			ShapeChain sortedFirst, sortedSecond;
			Rect firstBounds = first.Bounds;
			Rect secondBounds = second.Bounds;
			// The result is false unless one of the RectContains calls or the RectsIntersect call
			// succeeds; only then are the copies made.
			if (!GraphLayer.RectContains(ref firstBounds, secondBounds, 636, 577)) {
				if (!GraphLayer.RectContains(ref secondBounds, firstBounds, 131, 190)) {
					if (!ActionPanel.RectsIntersect(ref firstBounds, secondBounds, 100, 104)) {
						return false;
					}
				}
			}
			sortedFirst = this.SortedCopy(first);
			sortedSecond = this.SortedCopy(second);
			return this.OverlapsFully(sortedFirst, sortedSecond);
		}
		private bool OverlapsFully(ShapeChain first, ShapeChain second) {
			double scanX;
			bool found;
			SegmentPath firstHits, secondHits;
			Point3D[] points;
			double nextX;
			Rect firstBounds = first.Bounds;
			Rect secondBounds = second.Bounds;
			if (!GraphLayer.RectContains(ref firstBounds, secondBounds, 242, 207)) {
				if (!GraphLayer.RectContains(ref secondBounds, firstBounds, 174, 147)) {
					if (!ActionPanel.RectsIntersect(ref firstBounds, secondBounds, 422, 426)) {
						return false;
					}
				}
			}
			// The sweep starts at the larger of the two ReadRectEdge values.
			scanX = Interpolator.Max(FolderNode.ReadRectEdge(ref firstBounds, 745, 683), FolderNode.ReadRectEdge(ref secondBounds, 969, 907), 484, 490);
			PanelExtensions.Atan2OrMin(RenderBatch.GetRightEdge(ref firstBounds, 86, 25), RenderBatch.GetRightEdge(ref secondBounds, 984, 919), 843, 839);
			found = true;
			firstHits = new SegmentPath();
			secondHits = new SegmentPath();
			// Each pass tests only arcs whose bounds span scanX. The loop ends when no arc lies
			// past scanX, or when isClosed becomes set.
			while (found && !isClosed) {
				firstHits.Clear();
				secondHits.Clear();
				foreach (Arc2 arc in first) {
					Rect left = arc.Bounds;
					if (FolderNode.ReadRectEdge(ref left, 74, 8) <= scanX) {
						Rect right = arc.Bounds;
						if (RenderBatch.GetRightEdge(ref right, 118, 57) >= scanX) {
							firstHits.Add(arc);
						}
					}
				}
				foreach (Arc2 arc in second) {
					Rect left = arc.Bounds;
					if (FolderNode.ReadRectEdge(ref left, 928, 994) <= scanX) {
						Rect right = arc.Bounds;
						if (RenderBatch.GetRightEdge(ref right, 719, 640) >= scanX) {
							secondHits.Add(arc);
						}
					}
				}
				foreach (Arc2 firstArc in firstHits) {
					foreach (Arc2 secondArc in secondHits) {
						points = firstArc.IntersectWith(secondArc);
						foreach (Point3D point in points) {
							// A point that is an endpoint of both arcs is skipped, so chains that
							// only share a vertex do not count as overlapping.
							if (firstArc.IsEndpoint(point) && secondArc.IsEndpoint(point)) {
								continue;
							}
							if (firstArc.ContainsPoint(point) && secondArc.ContainsPoint(point)) {
								return true;
							}
						}
					}
				}
				// The next scanX comes from the first arc in each chain, in iteration order, that
				// lies past scanX. The second chain's value wins only if it is smaller than the
				// first chain's.
				nextX = 0;
				found = false;
				foreach (Arc2 arc in first) {
					Rect bounds = arc.Bounds;
					if (FolderNode.ReadRectEdge(ref bounds, 1023, 957) > scanX) {
						bounds = arc.Bounds;
						nextX = FolderNode.ReadRectEdge(ref bounds, 524, 590);
						found = true;
						break;
					}
				}
				foreach (Arc2 arc in second) {
					if (arc.Bounds.X > scanX) {
						if (!found || arc.Bounds.X < nextX) {
							nextX = arc.Bounds.X;
						}
						found = true;
						break;
					}
				}
				scanX = nextX;
			}
			return false;
		}
		public static bool Merge(ShapeChain first, ShapeChain second) {
			// A new instance is used, so fields from any other clipper play no part in the result.
			PolygonClipper clipper = new PolygonClipper();
			return clipper.ShouldMerge(first, second);
		}
		/// <summary>
		/// removes any empty shapes. Note that we assume that only single sub shapes are pumped in.
		/// </summary>
		private void MergeSegments(List<ShapeChain> chains, bool checkBounds) {
			// Every removal uses RemoveAt(i--), which visits the same index again after the list
			// shifts down.
			double minArea;
			Logger.Log(StringDecoder.DecodeString2(673209827));
			for (int i = 0; i < chains.Count; i++) {
				if (chains[i].Count == 0) {
					chains.RemoveAt(i--);
				}
			}
			if (chains.Count == 1) {
				if (chains[0].First.Value.IsClosed) {
					// A lone closed first segment is kept untouched if its Radius is at least half
					// of offsetDistance. For example, with offsetDistance 4, a radius of 2 returns
					// at once.
					if (chains[0].First.Value.Radius >= offsetDistance / 2) {
						return;
					}
				}
			}
			// A chain is dropped if its ReadRectEdge value or its height is larger than
			// lastCurve's, or if the RectContains check on lastCurve's bounds succeeds.
			if (checkBounds) {
				for (int i = 0; i < chains.Count; i++) {
					Rect bounds = chains[i].Bounds;
					double edge = ViewItem.ReadRectEdge(ref bounds, 834, 826);
					Rect lastBounds = lastCurve.GetBounds();
					if (edge > ViewItem.ReadRectEdge(ref lastBounds, 623, 535)) {
						chains.RemoveAt(i--);
						continue;
					}
					bounds = chains[i].Bounds;
					double height = SplashWindow.GetRectHeight(ref bounds, 885, 848);
					lastBounds = lastCurve.GetBounds();
					if (height > SplashWindow.GetRectHeight(ref lastBounds, 959, 922)) {
						chains.RemoveAt(i--);
						continue;
					}
					bounds = chains[i].Bounds;
					if (GraphLayer.RectContains(ref bounds, lastCurve.GetBounds(), 143, 178)) {
						chains.RemoveAt(i--);
					}
				}
			}
			if (isClosed) {
				return;
			}
			// With offsetDistance 3, minArea is 9·π/6 ≈ 4.71. Chains whose absolute area is
			// smaller than this are removed.
			minArea = offsetDistance * offsetDistance * Math.PI / 6;
			//scan for anomalous small shapes
			for (int i = 0; i < chains.Count; i++) {
				if (MeshBuilder.AbsoluteValue(chains[i].ComputeArea(), 398, 404) < minArea) {
					chains.RemoveAt(i--);
				}
			}
			for (int i = 0; i < chains.Count; i++) {
				if (chains[i].Count != 2) continue;
				if (!chains[i].First.Value.IsCurved || !chains[i].Last.Value.IsCurved) continue;
				// With offsetDistance 1, two curved segments whose arc midpoints are 1.5 apart are
				// removed, because 1.5 is less than 2.
				if (PointMath.Distance(chains[i].First.Value.ArcMidpoint, chains[i].Last.Value.ArcMidpoint) < offsetDistance * 2) {
					chains.RemoveAt(i--);
				}
			}
			// Chains that still have exactly one segment are removed here.
			for (int i = 0; i < chains.Count; i++) {
				if (chains[i].Count != 1) {
					continue;
				}
				chains.RemoveAt(i--);
			}
			if (!checkBounds) {
				if (chains.Count > 1) {
					// The list is replaced by the consolidated chains only when checkBounds is
					// false and more than one chain remains.
					var merged = Consolidate(chains);
					chains.Clear();
					chains.AddRange(merged);
				}
			}
			ShapeChain lastChain = lastCurve.ToLinkedPath();
			ShapeChain sortedLast = this.SortedCopy(lastChain);
			List<ShapeChain> sortedChains = new List<ShapeChain>();
			foreach (var chain in chains) {
				this.SimplifySegment(chain);
			}
			// sortedChains is filled at the same index as chains, and each removal takes out both
			// entries. This keeps the two lists aligned for the second pass.
			for (int i = 0; i < chains.Count; i++) {
				ShapeChain sorted = this.SortedCopy(chains[i]);
				sortedChains.Add(sorted);
				BoundsMath.Tick();
				// Chains with 1000 or more segments skip the overlap test and are always kept.
				if (sorted.Count >= 1000) {
					continue;
				}
				if (this.OverlapsFully(sorted, sortedLast)) {
					sortedChains.RemoveAt(i);
					chains.RemoveAt(i--);
				}
			}
			if (isClosed) {
				return;
			}
			for (int i = 0; i < chains.Count; i++) {
				BoundsMath.Tick();
				if (sortedChains[i].Count >= 1000) {
					continue;
				}
				// Chains that survived the first pass are checked again with TestOverlap, using
				// offsetDistance as the tolerance.
				if (this.TestOverlap(sortedChains[i], sortedLast, offsetDistance)) {
					sortedChains.RemoveAt(i);
					chains.RemoveAt(i--);
				}
			}
		}
		private bool CanJoin(ShapeChain first, ShapeChain second, double tolerance) {
			// Unlike ShouldMerge, this applies no bounds check first, and the caller supplies the
			// tolerance.
			ShapeChain sortedFirst = this.SortedCopy(first);
			ShapeChain sortedSecond = this.SortedCopy(second);
			return this.TestOverlap(sortedFirst, sortedSecond, tolerance);
		}
	}
}
