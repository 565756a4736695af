/*
 * Reduces a list of outline clusters in place and tests pairs of outlines for crossings.
 * ReduceClusters drops empty, undersized and single-segment clusters, and optionally those failing
 * checks against the contour's bounds. It then removes any cluster that CanMerge or
 * ResolveCollision matches against the contour's position-sorted chain, and smooths the rest.
 * CanMerge sweeps a vertical line rightward across both outlines and intersects only the segments
 * whose bounds span that line. Both methods poll CancelRequested and return early, leaving
 * clusters partly reduced.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry {
   public partial class OutlineClipper {
      /// <summary>
      /// Returns true only when a segment of one outline crosses a segment of the other at a point
      /// both contain, other than an endpoint of both. False also covers cancellation and bounding
      /// rectangles that fail all three overlap tests.
      /// </summary>
      bool CanMerge(Outline2 first, Outline2 second) {
         Rect firstBounds = first.Bounds;
         Rect secondBounds = second.Bounds;
         if (!Route.RectContains(ref firstBounds, secondBounds, 123, 118)
            && !Route.RectContains(ref secondBounds, firstBounds, 743, 746)
            && !RectHelper.Intersects(ref firstBounds, secondBounds, 921, 978))
            return false;
         double sweepX = AngleMath.Max(NodeComparer.GetRectX(ref firstBounds, 140, 190), NodeComparer.GetRectX(ref secondBounds, 284, 302), 908, 1006);
         Polyline3D.Min(RectMetrics.GetRight(ref firstBounds, 145, 217), RectMetrics.GetRight(ref secondBounds, 496, 440), 93, 23);
         bool found = true;
         Polygon2 firstActive = new Polygon2();
         Polygon2 secondActive = new Polygon2();
         // Each pass tests only segments whose bounds straddle sweepX, then advances sweepX; the
         // loop ends once neither outline has a segment starting to its right.
         while (found) {
            if (CancelRequested)
               return false;
            firstActive.Clear();
            secondActive.Clear();
            foreach (ArcSegment segment in first) {
               Rect bounds = segment.GetBounds();
               if (NodeComparer.GetRectX(ref bounds, 1013, 967) <= sweepX
                  && RectMetrics.GetRight(ref bounds, 546, 618) >= sweepX)
                  firstActive.Add(segment);
            }
            foreach (ArcSegment segment in second) {
               Rect bounds = segment.GetBounds();
               if (NodeComparer.GetRectX(ref bounds, 661, 679) <= sweepX
                  && RectMetrics.GetRight(ref bounds, 344, 272) >= sweepX)
                  secondActive.Add(segment);
            }
            foreach (ArcSegment firstSegment in firstActive) {
               foreach (ArcSegment secondSegment in secondActive) {
                  Point3D[] hits = firstSegment.IntersectWith(secondSegment);
                  for (int n = 0; n < hits.Length; n++) {
                     Point3D hit = hits[n];
                     // A hit at an endpoint of both segments is skipped, so outlines that only
                     // meet at segment ends are not reported.
                     if (firstSegment.IsNearEndPoint(hit) && secondSegment.IsNearEndPoint(hit))
                        continue;
                     if (firstSegment.ContainsPoint(hit) && secondSegment.ContainsPoint(hit))
                        return true;
                  }
               }
            }
            // Each outline offers the first segment, in iteration order, whose left edge exceeds
            // sweepX, and the smaller offer wins; e.g. sweepX 2, first offers 5, second offers 3,
            // so the sweep moves to 3.
            double nextX = 0d;
            found = false;
            foreach (ArcSegment segment in first) {
               Rect bounds = segment.GetBounds();
               if (NodeComparer.GetRectX(ref bounds, 349, 367) > sweepX) {
                  nextX = NodeComparer.GetRectX(ref bounds, 963, 1009);
                  found = true;
                  break;
               }
            }
            foreach (ArcSegment segment in second) {
               Rect bounds = segment.GetBounds();
               if (bounds.X > sweepX) {
                  if (!found || bounds.X < nextX)
                     nextX = bounds.X;
                  found = true;
                  break;
               }
            }
            sweepX = nextX;
         }
         return false;
      }

      public static bool TestMerge(Outline2 first, Outline2 second) {
         OutlineClipper clipper = new OutlineClipper();
         return clipper.AreOverlapping(first, second);
      }

      void ReduceClusters(List<Outline2> clusters, bool clipToContour) {
         FileLogger.Acknowledge(StringDecoder.DecodeString2(417595843));
         // Decrementing i after RemoveAt revisits the index the next element shifted into; every
         // removal loop below relies on this.
         for (int i = 0; i < clusters.Count; i++) {
            if (clusters[i].Count == 0)
               clusters.RemoveAt(i--);
         }
         if (clusters.Count == 0)
            return;
         // A lone cluster whose first segment is a large arc with radius at least half the
         // tolerance is kept as is, skipping all filtering below.
         if (clusters.Count == 1 && clusters[0].First.Value.IsLargeArc && clusters[0].First.Value.Radius >= tolerance / 2d)
            return;
         if (clipToContour) {
            for (int i = 0; i < clusters.Count; i++) {
               Rect bounds = clusters[i].Bounds;
               Rect contourBounds = contour.ComputeBounds();
               if (SortKeyComparer.GetRectEdge(ref bounds, 704, 726) > SortKeyComparer.GetRectEdge(ref contourBounds, 316, 298)) {
                  clusters.RemoveAt(i--);
                  continue;
               }
               contourBounds = contour.ComputeBounds();
               if (TimelineView.GetRectDimension(ref bounds, 390, 433) > TimelineView.GetRectDimension(ref contourBounds, 697, 654)) {
                  clusters.RemoveAt(i--);
                  continue;
               }
               if (Route.RectContains(ref bounds, contour.ComputeBounds(), 776, 773))
                  clusters.RemoveAt(i--);
            }
         }
         if (CancelRequested)
            return;
         // The threshold is tolerance squared times pi over six; with tolerance 3 it is 9π/6 ≈
         // 4.71.
         double minArea = tolerance * tolerance * Math.PI / 6d;
         for (int i = 0; i < clusters.Count; i++) {
            _ = clusters[i].Bounds;
            if (ArcSegment.ApplyTrig(clusters[i].Area(), 391, 467) < minArea)
               clusters.RemoveAt(i--);
         }
         for (int i = 0; i < clusters.Count; i++) {
            if (clusters[i].Count == 1)
               clusters.RemoveAt(i--);
         }
         if (!clipToContour && clusters.Count > 1) {
            List<Outline2> sorted = SortSegments(clusters);
            clusters.Clear();
            clusters.AddRange(sorted);
         }
         // ordered stays index-aligned with clusters: each candidate is appended at index i, so
         // removing index i from both drops the same cluster from each list.
         Outline2 reference = this.SortByPosition(contour.ToChain());
         List<Outline2> ordered = new List<Outline2>();
         for (int i = 0; i < clusters.Count; i++) {
            Outline2 candidate = this.SortByPosition(clusters[i]);
            ordered.Add(candidate);
            ControlHelpers.Initialize();
            // Candidates with 1000 or more segments are kept without the merge test.
            if (candidate.Count >= 1000)
               continue;
            if (this.CanMerge(candidate, reference)) {
               ordered.RemoveAt(i);
               clusters.RemoveAt(i--);
            }
         }
         if (CancelRequested)
            return;
         for (int i = 0; i < clusters.Count; i++) {
            ControlHelpers.Initialize();
            if (ordered[i].Count >= 1000)
               continue;
            // Same size skip and paired removal as above, now for clusters the collision check
            // matches against the reference chain.
            if (this.ResolveCollision(ordered[i], reference, tolerance)) {
               ordered.RemoveAt(i);
               clusters.RemoveAt(i--);
            }
         }
         for (int i = 0; i < clusters.Count; i++)
            this.SmoothPolyline(clusters[i]);
      }
   }
}
