/*
 * Merges overlapping outlines and drops duplicated arcs. MergeRegions turns the non-empty polygons
 * into outlines, passes them to CombineOverlapping and turns the non-empty results back into
 * polygons. CombineOverlapping copies the input and sorts it by the left value of each outline's
 * bounds. It then clips every pair that SameAs matches and drops large arcs that repeat the center
 * and radius of another arc. The arc pass runs on the merged list, so it sees any pieces that
 * clipping produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Geometry
{
    /// <summary>
    /// Combines overlapping outlines.
    /// </summary>
    public partial class OutlineClipper
    {

        /// <summary>
        /// Converts the polygons into outlines, combines the overlapping ones and converts the result back into polygons.
        /// </summary>
        /// <param name="polygons">The polygons.</param>
        /// <returns></returns>
        public static List<Polygon2> MergeRegions(List<Polygon2> polygons)
        {
            // A single polygon comes back as the same list instance with no conversion. An empty
            // list still runs through and yields a new empty list.
            if (polygons.Count == 1)
                return polygons;

            List<Outline2> outlines = new List<Outline2>();

            foreach (Polygon2 polygon in polygons)
            {
                // Empty polygons are dropped before conversion, so the result can hold fewer
                // polygons than the input.
                if (polygon.Count > 0)
                    outlines.Add(polygon.ToChain());
            }

            outlines = CombineOverlapping(outlines);

            List<Polygon2> result = new List<Polygon2>();

            foreach (Outline2 outline in outlines)
            {
                if (outline.Count > 0)
                    result.Add(outline.ToSegmentList());
            }

            return result;
        }

        /// <summary>
        /// Sorts the outlines by the left edge of their bounds and combines the ones that overlap. Then removes large arcs that duplicate another arc with the same center and radius, and removes empty outlines.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public static List<Outline2> CombineOverlapping(List<Outline2> input)
        {
            // Working on a copy means the caller's list keeps its own order and length.
            List<Outline2> source = new List<Outline2>(input);
            List<Outline2> result = new List<Outline2>();

            if (source.Count > 1)
            {
                // This is an insertion sort. Each outline goes before the first placed outline
                // whose left value is greater, or at the end if there is none, so equal values
                // keep their input order. For example, left values 5, 2, 8 build [5], then [2, 5],
                // then [2, 5, 8].
                List<Outline2> ordered = new List<Outline2>();
                ordered.Add(source[0]);

                int index = 1;

                while (index < source.Count)
                {
                    Outline2 outline = source[index];
                    bool append = true;

                    for (int position = 0; position < ordered.Count; position++)
                    {
                        Rect bounds = outline.Bounds;
                        double left = NodeComparer.GetRectX(ref bounds, 249, 203);
                        Rect otherBounds = ordered[position].Bounds;

                        if (left < NodeComparer.GetRectX(ref otherBounds, 981, 999))
                        {
                            ordered.Insert(position, outline);
                            append = false;
                            break;
                        }
                    }

                    if (append)
                        ordered.Add(outline);

                    index++;
                }

                int first = 0;

                // The loop bound reads ordered.Count on every pass, so pieces appended during
                // clipping are also compared with the later outlines.
                while (first < ordered.Count - 1)
                {
                    int second = first + 1;

                    while (second < ordered.Count)
                    {
                        if (ordered[first].SameAs(ordered[second]))
                        {
                            List<Outline2> clipped = ClipContours(ordered[first], ordered[second]);

                            if (clipped != null)
                            {
                                if (clipped.Count > 0)
                                {
                                    // The first clipped piece replaces ordered[first] and any
                                    // extra pieces go to the end of the list. A null or empty clip
                                    // result leaves both outlines as they were.
                                    ordered[first] = clipped[0];

                                    for (int part = 1; part < clipped.Count; part++)
                                    {
                                        ordered.Add(clipped[part]);
                                    }

                                    // Post-decrementing second removes the consumed outline, and
                                    // the following increment then lands on the element that
                                    // shifted into its slot.
                                    ordered.RemoveAt(second--);
                                }
                            }

                            ControlHelpers.Initialize();
                        }

                        ControlHelpers.Initialize();
                        second++;
                    }
                    first++;
                }

                result.AddRange(ordered);
            }
            else
            {
                result.AddRange(source);
            }

            // A segment whose IsLargeArc is set goes only into largeArcs, even if IsArc is also
            // set. Any other arc goes into arcs.
            List<ArcSegment> largeArcs = new List<ArcSegment>();
            List<ArcSegment> arcs = new List<ArcSegment>();
            List<ArcSegment> duplicates = new List<ArcSegment>();

            foreach (Outline2 outline in result)
            {
                LinkedListNode<ArcSegment> node = outline.First;

                while (node != null)
                {
                    if (node.Value.IsLargeArc)
                    {
                        largeArcs.Add(node.Value);
                    }
                    else if (node.Value.IsArc)
                    {
                        arcs.Add(node.Value);
                    }
                    node = node.Next;
                }
            }

            for (int current = 0; current < largeArcs.Count; current++)
            {
                ArcSegment arc = largeArcs[current];

                foreach (ArcSegment other in arcs)
                {
                    // A large arc counts as a duplicate only when an arc in the other list has a
                    // matching center and exactly the same radius, since the doubles are compared
                    // with ==.
                    if (ChartModel.Point3DEquals(arc.GetCenterPoint(), other.GetCenterPoint(), 636, 532))
                    {
                        if (arc.Radius == other.Radius)
                        {
                            duplicates.Add(arc);
                            // Removing the arc and stepping current back keeps the loop on the
                            // element that moved into its place. The break stops the scan after
                            // the first match.
                            largeArcs.RemoveAt(current--);
                            break;
                        }
                    }
                }
            }

            // Each duplicate removes only the first node that holds it, searching the outlines in
            // order. The search then moves on to the next duplicate.
            while (duplicates.Count > 0)
            {
                ArcSegment duplicate = duplicates[0];
                duplicates.RemoveAt(0);

                bool removed = false;

                foreach (Outline2 outline in result)
                {
                    LinkedListNode<ArcSegment> node = outline.First;

                    while (node != null)
                    {
                        if (node.Value != duplicate)
                        {
                            node = node.Next;
                        }
                        else
                        {
                            removed = true;
                            outline.Remove(node);
                            node = null;
                        }
                    }

                    if (removed)
                        break;
                }
            }

            // This call comes after arc removal, so outlines emptied by that removal are covered
            // as well.
            RemoveEmptyContours(result);

            return result;
        }
    }
}
