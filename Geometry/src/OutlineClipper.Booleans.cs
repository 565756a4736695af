/*
 * Runs boolean operations on lists of outlines: subtracting holes from polygons (SubtractPolygons)
 * and repeatedly combining overlapping outlines in one set (Simplify, SimplifyAlternate). The
 * Polygon2 entry points convert each non-empty polygon to an Outline2 chain, run a list-level
 * pass, and convert each non-empty outline back. Each list-level pass first sorts its outlines by
 * Bounds.X, then pairs outlines that pass SameAs and replaces them with the pieces returned by the
 * pairwise operation. The pairwise helpers set IsClockwise on both operands before calling
 * ClipPolygons or CombinePolylines, so the orientation of the passed outlines is changed by every
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Geometry {
    public partial class OutlineClipper {

        /// <summary>
        /// Empty polygons are dropped on the way in and empty outlines on the way out, so the
        /// result can have fewer entries than polygons plus holes.
        /// </summary>
        public static List<Polygon2> SubtractPolygons(List<Polygon2> polygons, List<Polygon2> holes) {
            var outlines = new List<Outline2>();
            foreach (Polygon2 polygon in polygons) {
                if (polygon.Count <= 0) { continue; }
                outlines.Add(polygon.ToChain());
            }

            var holeOutlines = new List<Outline2>();
            foreach (var polygon in holes) {
                if (polygon.Count <= 0) { continue; }
                holeOutlines.Add(polygon.ToChain());
            }

            outlines = MergeEdges(outlines, holeOutlines);

            // make output
            var result = new List<Polygon2>();
            foreach (var outline in outlines) {
                if (outline.Count <= 0) { continue; }
                result.Add(outline.ToSegmentList());
            }
            return result;
        }
        /// <summary>
        /// Holes that pair with no outline are not dropped; they are appended after the outlines in
        /// the returned list.
        /// </summary>
        public static List<Outline2> MergeEdges(List<Outline2> outlines, List<Outline2> holes) {

            var outlineList = new List<Outline2>(outlines);
            var holeList = new List<Outline2>(holes);
            var result = new List<Outline2>();
            var sortedHoles = new List<Outline2>();

            // add first element if there are any elements
            if (holeList.Count > 0) { sortedHoles.Add(holeList[0]); }

            // Insertion sort by Bounds.X: a hole is placed before the first entry with a strictly
            // larger X, so ties keep input order. For example, X values 5, 2, 5 give 2, 5, 5 with
            // the earlier 5 first.
            for (var index = 1; index < holeList.Count; index++) {
                var hole = holeList[index];

                var append = true;
                for (var position = 0; position < sortedHoles.Count; position++) {
                    if (hole.Bounds.X >= sortedHoles[position].Bounds.X) {
                        continue;
                    }
                    else {
                        sortedHoles.Insert(position, hole);
                        append = false;
                        break;
                    }
                }
                if (append) {
                    sortedHoles.Add(hole);
                }
            }

            // add first element if there are any elements
            var sortedOutlines = new List<Outline2>();
            if (outlineList.Count > 0) { sortedOutlines.Add(outlineList[0]); }

            // Same stable insertion sort as for the holes, applied to the outlines.
            for (var index = 1; index < outlineList.Count; index++) {
                var outline = outlineList[index];
                var append = true;
                for (var position = 0; position < sortedOutlines.Count; position++) {
                    if (outline.Bounds.X >= sortedOutlines[position].Bounds.X) {
                        continue;
                    }
                    else {
                        sortedOutlines.Insert(position, outline);
                        append = false;
                        break;
                    }
                }
                if (append) {
                    sortedOutlines.Add(outline);
                }
            }

            // subtract overlapping holes
            for (var outer = 0; outer < sortedOutlines.Count; outer++) {
                // When a hole is consumed, the outline at this index has been replaced, and the
                // remaining holes are tested against the new piece.
                for (var inner = 0; inner < sortedHoles.Count; inner++) {
                    if (!sortedOutlines[outer].SameAs(sortedHoles[inner])) { continue; }
                    var pieces = SubtractSegments(sortedOutlines[outer], sortedHoles[inner]);
                    // A null or empty result leaves both the outline and the hole untouched, so
                    // the hole is kept and later returned in the result.
                    if (pieces == null) { continue; }
                    if (pieces.Count <= 0) { continue; }
                    // The first piece takes the outline's slot. Extra pieces go to the end of
                    // sortedOutlines, and the outer loop re-reads Count, so they are tested
                    // against the remaining holes too.
                    sortedOutlines[outer] = pieces[0];
                    for (var piece = 1; piece < pieces.Count; piece++) {
                        sortedOutlines.Add(pieces[piece]);
                    }
                    // The post-decrement keeps inner on the same index after removal, so the hole
                    // that moved into this slot is not skipped.
                    sortedHoles.RemoveAt(inner--);
                }
            }

            result.AddRange(sortedOutlines);
            result.AddRange(sortedHoles);
            return result;
        }
        /// <summary>
        /// ClipPolygons receives the outline marked clockwise and the hole marked counterclockwise.
        /// These flags stay set on both objects after the call.
        /// </summary>
        public static List<Outline2> SubtractSegments(Outline2 outline, Outline2 hole) {
            outline.IsClockwise = true;
            hole.IsClockwise = false;

            return ClipPolygons(outline, hole);
        }

        public static List<Polygon2> Simplify(List<Polygon2> polygons) {
            // A single-element input is returned as the same list instance, without dropping an
            // empty polygon or converting it.
            if (polygons.Count == 1) { return polygons; }
            var outlines = new List<Outline2>();
            foreach (Polygon2 polygon in polygons) {
                if (polygon.Count <= 0) { continue; }
                outlines.Add(polygon.ToChain());
            }
            outlines = CollapseRuns(outlines);

            // make output
            var result = new List<Polygon2>();
            foreach (var outline in outlines) {
                if (outline.Count <= 0) { continue; }
                result.Add(outline.ToSegmentList());
            }
            return result;
        }
        /// <summary>
        /// Returns an empty list for empty input. Otherwise it sorts stably by Bounds.X and folds
        /// each SameAs pair into the earlier outline.
        /// </summary>
        public static List<Outline2> CollapseRuns(List<Outline2> outlines) {
            // convert to list
            var outlineList = new List<Outline2>(outlines);
            var result = new List<Outline2>();

            // add first element if there are any elements
            if (outlineList.Count > 0) {
                var sorted = new List<Outline2>();
                sorted.Add(outlineList[0]);
                //---

                for (var index = 1; index < outlineList.Count; index++) {
                    var outline = outlineList[index];

                    var append = true;
                    for (var position = 0; position < sorted.Count; position++) {
                        if (outline.Bounds.X >= sorted[position].Bounds.X) {
                            continue;
                        }
                        else {
                            sorted.Insert(position, outline);
                            append = false;
                            break;
                        }
                    }
                    if (append) {
                        sorted.Add(outline);
                    }
                }

                // order solution
                for (var first = 0; first < sorted.Count - 1; first++) {
                    for (var second = first + 1; second < sorted.Count; second++) {
                        if (!sorted[first].SameAs(sorted[second])) { continue; }
                        var pieces = IntersectSegments(sorted[first], sorted[second]);
                        if (pieces == null) { continue; }
                        if (pieces.Count <= 0) { continue; }
                        // Pieces beyond the first are appended to the end of sorted, so the loops,
                        // which re-read Count, also pair them with the outlines before and after
                        // them.
                        sorted[first] = pieces[0];
                        for (var piece = 1; piece < pieces.Count; piece++) {
                            sorted.Add(pieces[piece]);
                        }
                        // The partner is removed and second is stepped back, so the outline that
                        // moves into its slot is still checked.
                        sorted.RemoveAt(second--);
                    }
                }

                result.AddRange(sorted);
            }

            return result;
        }
        /// <summary>
        /// Both operands are marked clockwise before CombinePolylines. This differs from
        /// SubtractSegments, where the second operand is counterclockwise.
        /// </summary>
        public static List<Outline2> IntersectSegments(Outline2 first, Outline2 second) {
            first.IsClockwise = true;
            second.IsClockwise = true;

            return CombinePolylines(first, second);
        }

        public static List<Polygon2> SimplifyAlternate(List<Polygon2> polygons) {
            // Same shape as Simplify but routes through CollapseRunsAlternate, which pairs
            // outlines with SymmetricDifference.
            if (polygons.Count == 1) { return polygons; }
            // convert to list
            var outlines = new List<Outline2>();
            foreach (Polygon2 polygon in polygons) {
                if (polygon.Count <= 0) { continue; }
                outlines.Add(polygon.ToChain());
            }
            outlines = CollapseRunsAlternate(outlines);

            // make output
            var result = new List<Polygon2>();
            foreach (var outline in outlines) {
                if (outline.Count <= 0) { continue; }
                result.Add(outline.ToSegmentList());
            }
            return result;
        }
        /// <summary>
        /// Same stable sort and pairing loop as CollapseRuns. The only difference is that each
        /// SameAs pair is folded with SymmetricDifference.
        /// </summary>
        public static List<Outline2> CollapseRunsAlternate(List<Outline2> outlines) {
            // convert to list
            var outlineList = new List<Outline2>(outlines);
            var result = new List<Outline2>();

            // add first element if there are any elements
            if (outlineList.Count > 0) {
                var sorted = new List<Outline2>();
                sorted.Add(outlineList[0]);
                //---

                for (var index = 1; index < outlineList.Count; index++) {
                    var outline = outlineList[index];

                    var append = true;
                    for (var position = 0; position < sorted.Count; position++) {
                        if (outline.Bounds.X >= sorted[position].Bounds.X) {
                            continue;
                        }
                        else {
                            sorted.Insert(position, outline);
                            append = false;
                            break;
                        }
                    }
                    if (append) {
                        sorted.Add(outline);
                    }
                }

                // order solution
                for (var first = 0; first < sorted.Count - 1; first++) {
                    for (var second = first + 1; second < sorted.Count; second++) {
                        if (!sorted[first].SameAs(sorted[second])) { continue; }
                        // On a null or empty result both outlines stay in the list unchanged.
                        var pieces = SymmetricDifference(sorted[first], sorted[second]);
                        if (pieces == null) { continue; }
                        if (pieces.Count <= 0) { continue; }
                        sorted[first] = pieces[0];
                        for (var piece = 1; piece < pieces.Count; piece++) {
                            sorted.Add(pieces[piece]);
                        }
                        sorted.RemoveAt(second--);
                    }
                }

                result.AddRange(sorted);
            }

            return result;
        }
        /// <summary>
        /// Calls CombinePolylines twice with the orientation roles swapped and concatenates the two
        /// piece lists. After the call, second is left clockwise and first counterclockwise.
        /// </summary>
        public static List<Outline2> SymmetricDifference(Outline2 first, Outline2 second) {
            first.IsClockwise = true;
            second.IsClockwise = false;
            var pieces = CombinePolylines(first, second);
            second.IsClockwise = true;
            first.IsClockwise = false;
            // If the first pass returns null, the second pass is not run and an empty list is
            // returned. The caller then keeps both outlines.
            if (pieces != null) {
                pieces.AddRange(CombinePolylines(second, first));
                return pieces;
            }
            else {
                return new List<Outline2>();
            }
        }

    }
}
