/*
 * Joins drawing items into end-to-end chains whose endpoints meet within Tolerances.Epsilon.
 * ChainSegments grows one chain from a start item by attaching, flipping and removing matching
 * entries of a candidate list. CollectSegments gathers line, curve and shape items from visible
 * layers as a search pool. GroupChains walks a list of items, builds a chain from each by calling
 * Arrange against either that visible-layer pool or the items not yet used as starts, and may
 * reverse each chain before collecting it. ChainSegments removes what it uses from the candidate
 * list it is given, so a caller reusing that list sees only what was left.
 */
using Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Media.Media3D;
namespace Geometry
{
    public partial class DrawingItem : IDisposable, ICloneable, ItemSource
    {
        /// <summary>
        /// Grows a chain from start by scanning candidates for an open item whose endpoint lies
        /// within Tolerances.Epsilon of the chain's free end (last) or free start (first). The
        /// candidates list is changed in place: matched items, items sharing start's Id and
        /// degenerate items are removed. With clone true, start and each attached item are copied
        /// by Clone2 before any Flip, so the originals keep their direction; with clone false the
        /// caller's own objects are flipped and returned.
        /// </summary>
        public static List<DrawingItem> ChainSegments(DrawingItem start, List<DrawingItem> candidates, bool clone = true)
        {
            List<DrawingItem> chain = new List<DrawingItem>();
            if (clone)
            {
                DrawingItem copy = (DrawingItem)start.Clone2();
                if (copy != null)
                {
                    chain.Add(copy);
                }
            }
            else if (start != null)
            {
                chain.Add(start);
            }

            // Closed or non-path starts (circles, closed polylines and splines, full-circle arcs,
            // labels, hatches, groups, fills, routes and dimensions) cannot be extended, so the
            // chain holds only start.
            if (start is CircleShape)
                return chain;
            if (start is PolylineItem && ((PolylineItem)start).GetIsClosed())
                return chain;
            if (start is SplineShape && ((SplineShape)start).IsClosed)
                return chain;
            if (start is ChainSegment)
                return chain;
            if (start is LabelShape)
                return chain;
            if (start is HatchItem)
                return chain;
            if (start is DrawingGroup)
                return chain;
            if (start is FillRegion)
                return chain;
            if (start is PipeRoute)
                return chain;
            if (start is LinearDimension)
                return chain;
            if (start is LabeledDimension)
                return chain;
            if (start is ArcShape4 && ((ArcShape4)start).IsFullCircle())
                return chain;

            // first and last track the two open ends of the chain; they begin as the uncloned
            // start, whose endpoints equal those of its copy.
            DrawingItem first = start;
            DrawingItem last = start;
            int index = 0;
            while (index < candidates.Count)
            {
                DrawingItem item = candidates[index];
                // Same exclusion list as for start; these items stay in candidates and are only
                // stepped over.
                if (item is CircleShape
                    || (item is PolylineItem && ((PolylineItem)item).GetIsClosed())
                    || (item is SplineShape && ((SplineShape)item).IsClosed)
                    || item is ChainSegment
                    || item is LabelShape
                    || item is HatchItem
                    || item is DrawingGroup
                    || item is FillRegion
                    || item is PipeRoute
                    || item is LinearDimension
                    || item is LabeledDimension
                    || (item is ArcShape4 && ((ArcShape4)item).IsFullCircle()))
                {
                    index++;
                    continue;
                }

                // start may itself appear in candidates; removing it keeps it from being joined
                // onto its own ends.
                if (item.Id == start.Id)
                {
                    candidates.RemoveAt(index);
                    index = 0;
                    continue;
                }

                Point3D itemStart = item.Points.GetStart();
                Point3D itemEnd = item.Points.GetEnd();
                Point3D lastEnd = last.Points.GetEnd();
                Point3D firstStart = first.Points.GetStart();
                // For ArcShape4 the endpoints come from the first stroke of GetStrokes rather than
                // from Points, for the item and for either chain end.
                if (item is ArcShape4)
                {
                    PointList itemStroke = ((ArcShape4)item).GetStrokes()[0];
                    itemStart = itemStroke.GetStart();
                    itemEnd = itemStroke.GetEnd();
                }
                if (last is ArcShape4)
                {
                    PointList lastStroke = ((ArcShape4)last).GetStrokes()[0];
                    lastEnd = lastStroke.GetEnd();
                }
                if (first is ArcShape4)
                {
                    PointList firstStroke = ((ArcShape4)first).GetStrokes()[0];
                    firstStart = firstStroke.GetStart();
                }
                // Items with at most one point have no span to join and are dropped, except an arc
                // that is not a full circle, whose ends were taken from its stroke above.
                if (item.Points.Count <= 1)
                {
                    if (!(item is ArcShape4) || ((ArcShape4)item).IsFullCircle())
                    {
                        candidates.RemoveAt(index);
                        index = 0;
                        continue;
                    }
                }

                // Four tests in fixed order: item start on chain end (append as is), item end on
                // chain end (flip, then append), item start on chain start (flip, then prepend),
                // item end on chain start (prepend as is). Example: the chain ends at (5,0) and
                // the item runs (8,0) to (5,0); the first test fails, the second matches, Flip
                // makes it run (5,0) to (8,0), and the chain end becomes (8,0).
                if (VectorMath.Distance(itemStart, lastEnd) < Tolerances.Epsilon)
                {
                    if (clone)
                    {
                        item = (DrawingItem)item.Clone2();
                    }
                    chain.Add(item);
                    last = item;
                    candidates.RemoveAt(index);
                    // After any join the scan restarts at 0, because an item passed over earlier
                    // may now touch the new end.
                    index = 0;
                    continue;
                }
                if (VectorMath.Distance(itemEnd, lastEnd) < Tolerances.Epsilon)
                {
                    if (clone)
                    {
                        item = (DrawingItem)item.Clone2();
                    }
                    item.Flip();
                    chain.Add(item);
                    last = item;
                    candidates.RemoveAt(index);
                    index = 0;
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
                    chain.Insert(0, item);
                    candidates.RemoveAt(index);
                    index = 0;
                    continue;
                }
                if (VectorMath.Distance(itemEnd, firstStart) < Tolerances.Epsilon)
                {
                    if (clone)
                    {
                        item = (DrawingItem)item.Clone2();
                    }
                    chain.Insert(0, item);
                    first = item;
                    candidates.RemoveAt(index);
                    index = 0;
                    continue;
                }

                // No endpoint matched; the item stays for a later pass. The loop ends only after a
                // full pass with no join or removal.
                index++;
            }

            return chain;
        }

        /// <summary>
        /// Collects items from visible layers whose Transform is Line, Polyline, Circle, Spline,
        /// Arc, Ellipse, Polygon or Rectangle; hidden layers are skipped and items are added
        /// without copying.
        /// </summary>
        public static List<DrawingItem> CollectSegments(System.Collections.Generic.List<ShapeGroup2> layers)
        {
            List<DrawingItem> segments = new List<DrawingItem>();
            foreach (ShapeGroup2 layer in layers)
            {
                if (layer.GetVisible())
                {
                    foreach (DrawingItem item in layer)
                    {
                        if (item.Transform == ElementKind.Line
                            || item.Transform == ElementKind.Polyline
                            || item.Transform == ElementKind.Circle
                            || item.Transform == ElementKind.Spline
                            || item.Transform == ElementKind.Arc
                            || item.Transform == ElementKind.Ellipse
                            || item.Transform == ElementKind.Polygon
                            || item.Transform == ElementKind.Rectangle)
                        {
                            segments.Add(item);
                        }
                    }
                }
            }
            return segments;
        }

        /// <summary>
        /// Builds one chain per starting item. When searchDrawing is true, items must be non-empty
        /// because items[0] is read, and if that item's Layer is null the result is an empty list.
        /// </summary>
        public static List<List<DrawingItem>> GroupChains(List<DrawingItem> items, bool searchDrawing)
        {
            List<List<DrawingItem>> chains = new List<List<DrawingItem>>();

            if (searchDrawing)
            {
                if (items[0].Layer != null)
                {
                    // The pool comes from every visible layer owned by the first item's layer
                    // owner, so a chain can take in drawing items that are not in items.
                    List<ShapeGroup2> layers = items[0].Layer.GetOwner().GetLayers();
                    List<DrawingItem> remaining = new List<DrawingItem>(items);
                    List<DrawingItem> segments = CollectSegments(layers);
                    while (remaining.Count > 0)
                    {
                        DrawingItem start = remaining[0];
                        remaining.RemoveAt(0);
                        bool notChained = true;
                        // A start whose Id already appears in any built chain is skipped, so an
                        // item taken up by an earlier chain does not seed a second one.
                        foreach (List<DrawingItem> existing in chains)
                        {
                            foreach (DrawingItem item in existing)
                            {
                                if (item.Id == start.Id)
                                {
                                    notChained = false;
                                    break;
                                }
                            }
                            if (!notChained)
                                break;
                        }
                        if (notChained)
                        {
                            List<DrawingItem> chain = Arrange(start, segments, true);
                            if (chain.Count > 1)
                            {
                                // When PathBuilder2.PointsEqual reports a match between the first
                                // item's MinCorner and the second item's MaxCorner, the chain
                                // order is reversed.
                                if (PathBuilder2.PointsEqual(chain[0].MinCorner, chain[1].MaxCorner, 0x13E, 0x142))
                                {
                                    chain.Reverse();
                                }
                            }
                            // Empty results from Arrange are not stored.
                            if (chain.Count > 0)
                            {
                                chains.Add(chain);
                            }
                        }
                    }
                }
                return chains;
            }
            else
            {
                // Here the pool is the remaining list itself, so any items Arrange removes from it
                // never become starts of their own chains; no Id check against earlier chains is
                // made.
                List<DrawingItem> remaining = new List<DrawingItem>(items);
                while (remaining.Count > 0)
                {
                    DrawingItem start = remaining[0];

                    remaining.RemoveAt(0);
                    List<DrawingItem> chain = Arrange(start, remaining, true);
                    if (chain.Count > 1)
                    {
                        if (PathBuilder2.PointsEqual(chain[0].MinCorner, chain[1].MaxCorner, 0x2A1, 0x2DD))
                        {
                            chain.Reverse();
                        }
                    }
                    if (chain.Count > 0)
                    {
                        chains.Add(chain);
                    }
                }
                return chains;
            }
        }
    }
}
