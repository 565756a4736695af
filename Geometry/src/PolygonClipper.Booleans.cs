/*
 * Runs boolean combinations over polygon contours. Paths are converted to linked ShapeChain form,
 * combined pairwise through clipping calls, and converted back, with empty paths dropped on the
 * way in and out. MergeContours, RemoveOverlaps and NormalizeContours each sort their contours by
 * insertion on values FolderNode.ReadRectEdge reads from each Bounds. They then replace the first
 * chain of each pair that IsSameAs accepts with the clip's first piece and drop the second. The
 * pair helpers set IsReversed on the chains they receive before clipping, so callers' chains come
 * back with changed flags.
 */
using System.Windows;
using System.Collections.Generic;

namespace Geometry {
  public partial class PolygonClipper {
    /// <summary>
    /// The input lists are only read; the result holds one path per non-empty chain that
    /// MergeContours returns.
    /// </summary>
    public static List<SegmentPath> UnionShapes(List<SegmentPath> insidePolys, List<SegmentPath> outsidePolys) {
      List<ShapeChain> iPolyLTree = new List<ShapeChain>();
      foreach (SegmentPath poly in insidePolys) {
        if (poly.Count > 0) iPolyLTree.Add(poly.ToLinkedPath());
      }

      List<ShapeChain> oPolyLTree = new List<ShapeChain>();
      foreach (SegmentPath poly in outsidePolys) {
        if (poly.Count > 0) oPolyLTree.Add(poly.ToLinkedPath());
      }

      List<ShapeChain> outParentChildPolytree = MergeContours(iPolyLTree, oPolyLTree);
      List<SegmentPath> output = new List<SegmentPath>();
      foreach (ShapeChain poly in outParentChildPolytree) {
        if (poly.Count > 0) output.Add(poly.ToVertexList());
      }

      return output;
    }
    public static List<ShapeChain> MergeContours(List<ShapeChain> insideContours, List<ShapeChain> outsideContours) {
      // Copying the lists means the sorting and removals below never reorder the caller's lists,
      // though the chains themselves are shared.
      var inside = new List<ShapeChain>(insideContours);
      var outside = new List<ShapeChain>(outsideContours);

      var sortedOutside = new List<ShapeChain>();
      // Either list may be empty; element 0 is read only when there is one.
      if (outside.Count > 0) sortedOutside.Add(outside[0]);

      // Insertion sort: a candidate goes in front of the first entry where its ReadRectEdge value
      // is below that entry's, else at the end. For values 5, 3, 5, the list grows as [5], then
      // [3,5], then [3,5,5], so the later 5 lands after the equal one.
      for (var i = 1; i < outside.Count; i++) {
        var candidate = outside[i];
        var append = true; var j = 0;
        for (; j < sortedOutside.Count; j++) {
          var candidateBounds = candidate.Bounds;
          var sortedBounds = sortedOutside[j].Bounds;
          if (FolderNode.ReadRectEdge(ref candidateBounds, 985, 923) < FolderNode.ReadRectEdge(ref sortedBounds, 977, 915)) {
            sortedOutside.Insert(j, candidate); append = false; break;
          }
        }
        if (append) sortedOutside.Add(candidate);
      }

      var sortedInside = new List<ShapeChain>();
      if (inside.Count > 0) sortedInside.Add(inside[0]);

      for (var k = 1; k < inside.Count; k++) {
        var candidate = inside[k];
        var append = true; var j = 0;
        for (; j < sortedInside.Count; j++) {
          var candidateBounds = candidate.Bounds;
          var sortedBounds = sortedInside[j].Bounds;
          if (FolderNode.ReadRectEdge(ref candidateBounds, 972, 910) < FolderNode.ReadRectEdge(ref sortedBounds, 750, 684)) {
            sortedInside.Insert(j, candidate); append = false; break;
          }
        }
        if (append) sortedInside.Add(candidate);
      }

      // After a merge, n-- makes the loop re-read the outside entry that slid into slot n. Pieces
      // beyond the first join the end of sortedInside, so the outer loop visits them later.
      // Outside chains never merged are returned after all inside ones.
      for (var m = 0; m < sortedInside.Count; m++) {
        for (var n = 0; n < sortedOutside.Count; n++) {
          if (sortedInside[m].IsSameAs(sortedOutside[n])) {
            var pieces = IntersectContours(sortedInside[m], sortedOutside[n]);
            if (pieces != null && pieces.Count > 0) {
              sortedInside[m] = pieces[0];
              for (var p = 1; p < pieces.Count; p++) sortedInside.Add(pieces[p]);
              sortedOutside.RemoveAt(n--); //because it's now incorporated into sortedInside[m]
            }
          }
        }
      }

      var combined = new List<ShapeChain>();
      combined.AddRange(sortedInside); combined.AddRange(sortedOutside);
      return combined;
    }

    /// <summary>
    /// The first chain is marked reversed and the second not, and both are passed to ClipPolygons.
    /// </summary>
    public static List<ShapeChain> IntersectContours(ShapeChain first, ShapeChain second) {

      first.IsReversed = true; second.IsReversed = false;
      return ClipPolygons(first, second);
    }

    public static List<SegmentPath> SimplifyShapes(List<SegmentPath> input) {
      // A one-path input is returned as the same list object, unconverted, even if that path is
      // empty.
      if (input.Count == 1) return input;
      List<ShapeChain> chains = new List<ShapeChain>();
      foreach (SegmentPath path in input) if (path.Count > 0) chains.Add(path.ToLinkedPath());
      chains = RemoveOverlaps(chains);
      List<SegmentPath> paths = new List<SegmentPath>();
      foreach (ShapeChain path in chains) if (path.Count > 0) paths.Add(path.ToVertexList());
      return paths;
    }

    public static List<ShapeChain> RemoveOverlaps(List<ShapeChain> shapes) {
      var source = new List<ShapeChain>(shapes);
      var result = new List<ShapeChain>();
      if (source.Count > 0) {
        var sorted = new List<ShapeChain>();
        sorted.Add(source[0]);
        for (var i = 1; i < source.Count; i++) {
          var candidate = source[i];
          var append = true; var j = 0;
          for (; j < sorted.Count; j++) {
            var candidateBounds = candidate.Bounds;
            var sortedBounds = sorted[j].Bounds;
            if (FolderNode.ReadRectEdge(ref candidateBounds, 271, 333) < FolderNode.ReadRectEdge(ref sortedBounds, 587, 521)) {
              sorted.Insert(j, candidate); append = false; break;
            }
          }
          if (append) sorted.Add(candidate);
        }
        // The bound is re-read on each pass, so pieces appended during a merge are also compared.
        // After a merge, sorted[k] holds the new shape and later m values are tested against it,
        // while m-- re-checks the entry that moved into slot m.
        for (var k = 0; k < sorted.Count - 1; k++)
        {
          for (var m = k+1; m < sorted.Count; m++)
          {
            if (sorted[k].IsSameAs(sorted[m]))
            {
              var pieces = UniteContours(sorted[k], sorted[m]);
              if (pieces != null && pieces.Count > 0)
              {
                sorted[k] = pieces[0];
                for (var p = 1; p < pieces.Count; p++) sorted.Add(pieces[p]);
                sorted.RemoveAt(m--); //sorted[m] because it's now incorporated into sorted[k]
              }
            }
          }
        }
        result.AddRange(sorted);
      }
      return result;
    }

    public static List<ShapeChain> UniteContours(ShapeChain first, ShapeChain second) {
      // Both chains are marked reversed before Clip, unlike IntersectContours, which leaves the
      // second one unreversed.
      first.IsReversed = true; second.IsReversed = true;
      return Clip(first, second);
    }

    public static List<SegmentPath> NormalizeShapes(List<SegmentPath> input) {
      // Same flow as SimplifyShapes, but pairs are combined by NormalizeContours.
      if (input.Count == 1) return input;
      List<ShapeChain> chains = new List<ShapeChain>();
      foreach (SegmentPath path in input) if (path.Count > 0) chains.Add(path.ToLinkedPath());
      chains = NormalizeContours(chains);
      List<SegmentPath> paths = new List<SegmentPath>();
      foreach (ShapeChain path in chains) if (path.Count > 0) paths.Add(path.ToVertexList());
      return paths;
    }

    public static List<ShapeChain> NormalizeContours(List<ShapeChain> shapes) {
      var source = new List<ShapeChain>(shapes);
      var result = new List<ShapeChain>();
      if (source.Count > 0) {
        var sorted = new List<ShapeChain>();
        sorted.Add(source[0]);
        for (var i = 1; i < source.Count; i++) {
          var candidate = source[i];
          var append = true; var j = 0;
          for (; j < sorted.Count; j++) {
            var candidateBounds = candidate.Bounds;
            var sortedBounds = sorted[j].Bounds;
            if (FolderNode.ReadRectEdge(ref candidateBounds, 734, 668) < FolderNode.ReadRectEdge(ref sortedBounds, 268, 334)) {
              sorted.Insert(j, candidate); append = false; break;
            }
          }
          if (append) sorted.Add(candidate);
        }
        // When DifferenceContours yields an empty list, the pair is left as it was and the scan
        // moves on.
        for (var k = 0; k < sorted.Count - 1; k++)
        {
          for (var m = k+1; m < sorted.Count; m++)
          {
            if (sorted[k].IsSameAs(sorted[m]))
            {
              var pieces = DifferenceContours(sorted[k], sorted[m]);
              if (pieces != null && pieces.Count > 0)
              {
                sorted[k] = pieces[0];
                for (var p = 1; p < pieces.Count; p++) sorted.Add(pieces[p]);
                sorted.RemoveAt(m--); //because it's now incorporated into sorted[k]
              }
            }
          }
        }
        result.AddRange(sorted);
      }
      return result;
    }
    /// <summary>
    /// Two clips run with the flags swapped between them, and their pieces are joined,
    /// first-against-second pieces before second-against-first ones. On return, first has
    /// IsReversed false and second true.
    /// </summary>
    public static List<ShapeChain> DifferenceContours(ShapeChain first, ShapeChain second) {
      first.IsReversed = true; second.IsReversed = false;
      var pieces = Clip(first, second);
      second.IsReversed = true; first.IsReversed = false;
      // If either clip gives null, an empty list comes back.
      if (pieces == null) return new List<ShapeChain>();
      var rest = Clip(second, first);
      // A null second clip also discards the first clip's pieces, so the caller keeps both chains
      // unchanged.
      if (rest == null) return new List<ShapeChain>();
      pieces.AddRange(rest);
      return pieces;
    }
  }
}
