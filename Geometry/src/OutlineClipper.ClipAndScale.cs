/*
 * Splits two closed outlines into pieces at the points where their arc segments cross, and scales
 * polygon paths up or down by a tolerance factor. ClipContours turns both outlines into linked
 * node lists and then makes two passes over every segment pair whose bounding boxes touch. The
 * first pass nudges axis-aligned segments of the first outline that overlap the second outline.
 * The second pass records paired crossing nodes. The lists are then split into contours at leaf
 * nodes, and empty contours and zero-length segments are dropped. OffsetPath and ScalePath apply
 * reciprocal factors to each segment.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class OutlineClipper
    {
        /// <summary>
        /// Returns null rather than an empty list when no crossing is found. Segments of the first
        /// outline are edited in place, so the outline passed as first can come back changed.
        /// </summary>
        public static List<Outline2> ClipContours(Outline2 first, Outline2 second)
        {
            // Set only in the second pass, and only when a crossing lies on both segments.
            bool intersected = false;
            List<Outline2> result = new List<Outline2>();

            LinkedList<GraphNode> firstNodes = ToSegmentList(first), secondNodes = ToSegmentList(second);

            for (LinkedListNode<GraphNode> outer = firstNodes.First; outer != null; outer = outer.Next)
            {
                GraphNode outerNode = outer.Value;
                for (LinkedListNode<GraphNode> inner = secondNodes.First; inner != null; inner = inner.Next)
                {
                    GraphNode innerNode = inner.Value;

                    // The pair is tested as near if either box contains the other or the two boxes
                    // intersect. Later tests run only when earlier ones fail, and bounds is
                    // re-read before each test because it is passed by reference.
                    Rect bounds = outerNode.Payload.GetBounds();
                    bool near = Route.RectContains(ref bounds, innerNode.Payload.GetBounds(), 611, 622);
                    if (!near)
                    {
                        bounds = innerNode.Payload.GetBounds();
                        near = Route.RectContains(ref bounds, outerNode.Payload.GetBounds(), 533, 536);
                    }
                    if (!near)
                    {
                        bounds = outerNode.Payload.GetBounds();
                        near = RectHelper.IntersectsWith(ref bounds, innerNode.Payload.GetBounds(), 352, 299);
                    }
                    if (!near)
                        continue;

                    ArcSegment segment = outerNode.Payload;
                    ArcSegment other = innerNode.Payload;
                    // Only overlapping pairs are adjusted. Other near pairs go on to the crossing
                    // search in the second pass without being changed.
                    if (!segment.OverlapsWith(other))
                        continue;

                    FileLogger.Acknowledge(StringDecoder.ResolveCachedString(1265196780));

                    Point3D start = segment.GetStartPoint();
                    Point3D end = segment.GetEndPoint();
                    // A segment whose start and end share an X value is moved sideways by twice
                    // CurveGeometry.Tolerance. For example, with a tolerance of 0.01, X = 5
                    // becomes 5.02 at both ends.
                    if (ScriptPanel2.ReadPointX(ref start, 29, 56) == ScriptPanel2.ReadPointX(ref end, 1016, 989))
                    {
                        segment.SetStartPoint(new Point3D(
                            ScriptPanel2.ReadPointX(ref start, 708, 737) + CurveGeometry.Tolerance * 2d,
                            PropertyEditorWindow.ReadPointY(ref start, 358, 342),
                            PageSummaryComparer.GetZ(ref start, 540, 625)));
                        segment.SetEndPoint(new Point3D(
                            ScriptPanel2.ReadPointX(ref end, 477, 504) + CurveGeometry.Tolerance * 2d,
                            PropertyEditorWindow.ReadPointY(ref end, 404, 420),
                            PageSummaryComparer.GetZ(ref end, 235, 134)));

                        // The neighbours are re-joined so the outline stays closed. At the head of
                        // the list, the previous segment is the last one, and at the tail, the
                        // next segment is the first one.
                        if (outer.Previous != null)
                            outer.Previous.Value.Payload.SetEndPoint(segment.GetStartPoint());
                        else
                            firstNodes.Last.Value.Payload.SetEndPoint(segment.GetStartPoint());

                        if (outer.Next != null)
                            outer.Next.Value.Payload.SetStartPoint(segment.GetEndPoint());
                        else
                            firstNodes.First.Value.Payload.SetStartPoint(segment.GetEndPoint());
                    }

                    // The points are read again because the X shift above may have replaced them.
                    // A segment can therefore be shifted on both axes in one visit.
                    start = segment.GetStartPoint();
                    end = segment.GetEndPoint();
                    // Same adjustment as the X case, applied when start and end share a Y value.
                    // It moves the segment up by twice the tolerance and re-joins its neighbours
                    // in the same way.
                    if (PropertyEditorWindow.ReadPointY(ref start, 51, 3) == PropertyEditorWindow.ReadPointY(ref end, 513, 561))
                    {
                        segment.SetStartPoint(new Point3D(
                            ScriptPanel2.ReadPointX(ref start, 279, 306),
                            PropertyEditorWindow.ReadPointY(ref start, 282, 298) + CurveGeometry.Tolerance * 2d,
                            PageSummaryComparer.GetZ(ref start, 171, 198)));
                        segment.SetEndPoint(new Point3D(
                            ScriptPanel2.ReadPointX(ref end, 701, 664),
                            PropertyEditorWindow.ReadPointY(ref end, 368, 320) + CurveGeometry.Tolerance * 2d,
                            PageSummaryComparer.GetZ(ref end, 593, 572)));

                        if (outer.Previous != null)
                            outer.Previous.Value.Payload.SetEndPoint(segment.GetStartPoint());
                        else
                            firstNodes.Last.Value.Payload.SetEndPoint(segment.GetStartPoint());

                        if (outer.Next != null)
                            outer.Next.Value.Payload.SetStartPoint(segment.GetEndPoint());
                        else
                            firstNodes.First.Value.Payload.SetStartPoint(segment.GetEndPoint());
                    }
                }
            }

            // This second pass runs after all nudges are done, so crossings are computed on the
            // adjusted geometry.
            for (LinkedListNode<GraphNode> outer = firstNodes.First; outer != null; outer = outer.Next)
            {
                GraphNode outerNode = outer.Value;
                for (LinkedListNode<GraphNode> inner = secondNodes.First; inner != null; inner = inner.Next)
                {
                    GraphNode innerNode = inner.Value;

                    Rect bounds = outerNode.Payload.GetBounds();
                    bool near = Route.RectContains(ref bounds, innerNode.Payload.GetBounds(), 941, 928);
                    if (!near)
                    {
                        bounds = innerNode.Payload.GetBounds();
                        near = Route.RectContains(ref bounds, outerNode.Payload.GetBounds(), 397, 384);
                    }
                    if (!near)
                    {
                        bounds = outerNode.Payload.GetBounds();
                        near = RectHelper.IntersectsWith(ref bounds, innerNode.Payload.GetBounds(), 452, 399);
                    }
                    if (!near)
                        continue;

                    ArcSegment firstSegment = outerNode.Payload;
                    ArcSegment secondSegment = innerNode.Payload;
                    // IntersectWith may return points outside either segment's extent, so each
                    // point is filtered below.
                    Point3D[] points = firstSegment.IntersectWith(secondSegment);
                    for (int index = 0; index < points.Length; index++)
                    {
                        Point3D point = points[index];
                        bool onFirst = firstSegment.ContainsPoint(point);
                        bool onSecond = secondSegment.ContainsPoint(point);
                        bool nearFirstEnd = firstSegment.IsNearEndPoint(point);
                        bool nearSecondEnd = secondSegment.IsNearEndPoint(point);

                        // A point is skipped only when it is near an end point of both segments,
                        // such as where two segments meet corner to corner. It is kept if it is
                        // near an end of just one of them.
                        if (onFirst && onSecond && !(nearFirstEnd && nearSecondEnd))
                        {
                            GraphNode firstCut = new GraphNode(outer, point);
                            GraphNode secondCut = new GraphNode(inner, point);
                            // Each of the two cut nodes points at the other through Parent, which
                            // links the matching cut in the opposite outline.
                            firstCut.Parent = secondCut;
                            secondCut.Parent = firstCut;
                            intersected = true;
                        }
                    }
                }
            }

            if (!intersected)
            {
                return null;
            }

            // Each node list is processed against the other outline. Both calls finish before any
            // splitting starts.
            InsertIntersections(firstNodes, second);
            InsertIntersections(secondNodes, first);
            result.AddRange(SplitContours(firstNodes));
            result.AddRange(SplitContours(secondNodes));
            RemoveEmptyContours(result);
            return result;
        }

        /// <summary>
        /// A new contour begins at each leaf node, unless the current contour is still empty. For
        /// nodes A, B(leaf), C, D(leaf), the result is [A], [B, C], [D]. A leading leaf therefore
        /// does not create an empty contour.
        /// </summary>
        protected static List<Outline2> SplitContours(LinkedList<GraphNode> nodes)
        {
            List<Outline2> contours = new List<Outline2>();

            Outline2 current = new Outline2();
            foreach (GraphNode node in nodes)
            {
                if (current.Count != 0 && node.IsLeaf)
                {
                    contours.Add(current);
                    current = new Outline2();
                }
                current.AddLast(node.Payload);
            }

            // Adds the final run, which has no leaf after it to close it.
            if (current.Count > 0)
                contours.Add(current);

            return contours;
        }

        protected static void RemoveEmptyContours(List<Outline2> contours)
        {
            for (int index = 0; index < contours.Count; index++)
            {
                if (contours[index].Count == 0)
                {
                    // Decrementing the index after removal makes the loop recheck the same
                    // position, which now holds the following contour, so no element is skipped.
                    contours.RemoveAt(index--);
                }
            }

            // Segments are removed only after empty contours are gone, so a contour left with no
            // segments by this step is not dropped.
            foreach (Outline2 contour in contours)
                RemoveZeroVertices(contour);
        }

        /// <summary>
        /// Drops segments whose length is exactly zero. Very short but non-zero segments are kept.
        /// </summary>
        protected static void RemoveZeroVertices(Outline2 contour)
        {
            LinkedListNode<ArcSegment> node = contour.First;

            while (node != null)
            {
                if (node.Value.GetLength() == 0d)
                {
                    // Next must be read before Remove, because a node taken out of a LinkedList no
                    // longer links to its former neighbours.
                    LinkedListNode<ArcSegment> next = node.Next;
                    contour.Remove(node);
                    node = next;
                }
                else
                    node = node.Next;
            }
        }

        /// <summary>
        /// Creates a temporary instance so the instance method can be called from static code.
        /// </summary>
        public static void OffsetPaths(List<Polygon2> paths)
        {
            OutlineClipper cleaner = new OutlineClipper();
            cleaner.OffsetEach(paths);
        }

        public void OffsetEach(List<Polygon2> paths)
        {
            foreach (var path in paths)
            {
                OffsetPath(path);
            }
        }

        public void OffsetPath(Polygon2 path)
        {
            foreach (var segment in path)
            {
                // Each segment is scaled by MinimumTolerance, the reciprocal of the factor
                // ScalePath uses.
                segment.Scale(MinimumTolerance);
            }
        }

        public static void ScalePaths(List<Polygon2> paths)
        {
            OutlineClipper clipper = new OutlineClipper();
            clipper.ScaleEach(paths);
        }

        public void ScaleEach(List<Polygon2> paths)
        {
            foreach (Polygon2 path in paths)
            {
                ScalePath(path);
            }
        }

        /// <summary>
        /// Static wrapper for a single path that works the same way as ScalePaths.
        /// </summary>
        public static void ScalePathStatic(Polygon2 path)
        {
            OutlineClipper clipper = new OutlineClipper();
            clipper.ScalePath(path);
        }

        public void ScalePath(Polygon2 path)
        {
            for (int index = 0; index < path.Count; index++)
            {
                // Scaling by 1 / MinimumTolerance reverses OffsetPath's factor. For example, a
                // tolerance of 0.5 gives a factor of 2.
                path[index].Scale(1d / MinimumTolerance);
            }
        }
    }
}
