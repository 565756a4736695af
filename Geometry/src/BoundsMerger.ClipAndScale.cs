namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media.Media3D;

    public partial class BoundsMerger
    {
        /// <summary>
        /// Sets the shared factor used by both scaling directions: Scale is 100, so upscaling
        /// multiplies segments by 100 and downscaling multiplies them by 1/100, and a round trip
        /// such as 3.5 to 350 and back to 3.5 is exact up to floating-point rounding.
        /// </summary>
        static BoundsMerger()
        {
            Scale = 100d;
            ScaleFactor = 0d;
        }

        /// <summary>
        /// Works in two passes over every pairing of a segment from the first outline with one from
        /// the second. The first pass nudges axis-aligned segments that are continuous with a
        /// segment of the other outline. The second pass finds proper crossings and links them in
        /// pairs. If any crossing is found, both node lists are processed and cut into separate
        /// outlines.
        /// </summary>
        public static List<Outline> ClipContours(Outline first, Outline second)
        {

            bool found = false;
            List<Outline> result = new List<Outline>();
            LinkedList<GraphNode> firstNodes = WrapVertices(first);
            LinkedList<GraphNode> secondNodes = WrapVertices(second);

            for (LinkedListNode<GraphNode> node = firstNodes.First; node != null; node = node.Next)
            {
                GraphNode outer = node.Value;
                for (LinkedListNode<GraphNode> other = secondNodes.First; other != null; other = other.Next)
                {
                    GraphNode inner = other.Value;

                    // check bounds
                    Rect outerBounds = outer.Segment.Bounds();
                    Rect innerBounds = inner.Segment.Bounds();
                    // Skips pairs whose bounding boxes are disjoint, so the costlier continuity
                    // and intersection tests run only where the segments could touch.
                    if (!outerBounds.Contains(innerBounds) && !innerBounds.Contains(outerBounds) && !outerBounds.IntersectsWith(innerBounds)) { continue; }

                    ArcEdge segment = outer.Segment;
                    ArcEdge otherSegment = inner.Segment;
                    if (!segment.IsContinuousWith(otherSegment)) { continue; }

                    Logger2.Log(StringDecoder.ResolveString(1017064917));

                    // A segment whose start and end share an X value has both ends moved by twice
                    // Epsilon in X. For example, (5,0)-(5,10) becomes (5+2e,0)-(5+2e,10). The
                    // neighbouring segments' shared endpoints are then updated so the contour
                    // stays connected. Previous ?? Last and Next ?? First wrap around, which
                    // treats the list as a closed ring.
                    if (segment.StartPoint().X == segment.EndPoint().X)
                    {
                        Point3D start = segment.StartPoint();
                        segment.StartPoint(new Point3D(start.X + Tolerances.Epsilon * 2d, start.Y, start.Z));
                        Point3D end = segment.EndPoint();
                        segment.EndPoint(new Point3D(end.X + Tolerances.Epsilon * 2d, end.Y, end.Z));

                        (node.Previous ?? firstNodes.Last).Value.Segment.EndPoint(segment.StartPoint());
                        (node.Next ?? firstNodes.First).Value.Segment.StartPoint(segment.EndPoint());
                    }

                    // Handles equal Y values the same way. This check runs after the X shift, so a
                    // segment whose ends match in both coordinates is moved along both axes.
                    if (segment.StartPoint().Y == segment.EndPoint().Y)
                    {
                        Point3D start = segment.StartPoint();
                        segment.StartPoint(new Point3D(start.X, start.Y + Tolerances.Epsilon * 2d, start.Z));
                        Point3D end = segment.EndPoint();
                        segment.EndPoint(new Point3D(end.X, end.Y + Tolerances.Epsilon * 2d, end.Z));

                        (node.Previous ?? firstNodes.Last).Value.Segment.EndPoint(segment.StartPoint());
                        (node.Next ?? firstNodes.First).Value.Segment.StartPoint(segment.EndPoint());
                    }
                }
            }

            // Runs only after every nudge is done, so intersections are computed against the
            // shifted geometry.
            for (LinkedListNode<GraphNode> node = firstNodes.First; node != null; node = node.Next)
            {
                GraphNode outer = node.Value;
                for (LinkedListNode<GraphNode> other = secondNodes.First; other != null; other = other.Next)
                {
                    GraphNode inner = other.Value;

                    // check bounds
                    Rect outerBounds = outer.Segment.Bounds();
                    Rect innerBounds = inner.Segment.Bounds();
                    if (!outerBounds.Contains(innerBounds) && !innerBounds.Contains(outerBounds) && !outerBounds.IntersectsWith(innerBounds)) { continue; }

                    //get intersection points
                    ArcEdge segment = outer.Segment;
                    ArcEdge otherSegment = inner.Segment;

                    Point3D[] points = segment.GetIntersections(otherSegment);
                    //check if they're corners
                    foreach (Point3D point in points)
                    {
                        bool onFirst = segment.ContainsPoint(point);
                        bool onSecond = otherSegment.ContainsPoint(point);
                        bool isFirstEnd = segment.IsEndpoint(point);
                        bool isSecondEnd = otherSegment.IsEndpoint(point);

                        // Accepts a point only if it lies on both segments and is not an endpoint
                        // of both at once. A shared corner of two touching outlines therefore does
                        // not count as a crossing.
                        if (onFirst && onSecond && !(isFirstEnd && isSecondEnd))
                        {
                            var firstCrossing = new GraphNode(node, point);
                            var secondCrossing = new GraphNode(other, point);
                            // Links the two crossing nodes to each other through Parent, so each
                            // node can reach its counterpart on the other outline.
                            firstCrossing.Parent = secondCrossing; secondCrossing.Parent = firstCrossing;
                            found = true;
                        }
                    }
                }
            }

            // Callers get null, not an empty list, when the outlines never properly cross.
            if (!found) { return null; } else
            {
                InsertIntersections(firstNodes, second);
                InsertIntersections(secondNodes, first);
                result.AddRange(ChainContours(firstNodes));
                result.AddRange(ChainContours(secondNodes));
                RemoveEmptyContours(result);
            }
            return result;

        }

        /// <summary>
        /// Walks the nodes in order and starts a new outline at each node marked IsChild. The very
        /// first node always goes into the current outline, even if it is a child. For example,
        /// nodes A, B(child), C, D(child) give [A], [B, C], [D].
        /// </summary>
        protected static List<Outline> ChainContours(LinkedList<GraphNode> nodes)
        {
            //convert the seg list back into paths
            List<Outline> outlines = new List<Outline>();
            Outline current = new Outline();
            foreach (GraphNode node in nodes)
            {
                if (current.Count != 0)
                {
                    if (node.IsChild)
                    {
                        outlines.Add(current);
                        current = new Outline();
                        current.AddLast(node.Segment);
                    }
                    else
                    {
                        current.AddLast(node.Segment);
                    }
                }
                else
                {
                    current.AddLast(node.Segment);
                }

            }

            // Keeps the final run, which no later child node would otherwise close.
            if (current.Count > 0)
            {
                outlines.Add(current);
            }

            return outlines;
        }

        /// <summary>
        /// Removes empty outlines before trimming zero-length segments. An outline that becomes
        /// empty only in the trimming step is therefore left in the list.
        /// </summary>
        protected static void RemoveEmptyContours(List<Outline> outlines)
        {
            int index;
            for (index = 0; index < outlines.Count; index++)
            {
                if (outlines[index].Count == 0)
                {
                    // The post-decrement makes the loop re-check this index, which now holds the
                    // outline that moved down into the removed slot.
                    outlines.RemoveAt(index--);
                }
            }

            foreach (Outline outline in outlines) {
                RemoveDegenerateSegments(outline);
            }
        }

        protected static void RemoveDegenerateSegments(Outline outline)
        {
            LinkedListNode<ArcEdge> node;
            LinkedListNode<ArcEdge> next;
            for (node = outline.First; node != null; node = next)
            {
                // Next is read before Remove, because a node detached from a LinkedList no longer
                // points to its successor.
                next = node.Next;
                // Only segments whose length is exactly zero are dropped; very short segments
                // stay.
                if (node.Value.Length() != 0) { continue; }


                outline.Remove(node);
            }
        }

        /// <summary>
        /// Creates a throwaway instance only to reach the instance method, since the factor it
        /// applies is static.
        /// </summary>
        public static void ScalePolylines(List<Contour> contours)
        {
            BoundsMerger merger = new BoundsMerger();
            merger.ScaleEachPolyline(contours);
        }

        public void ScaleEachPolyline(List<Contour> contours)
        {
            foreach (Contour contour in contours)
            {
                ScalePolylineSegments(contour);
            }
        }

        public void ScalePolylineSegments(Contour contour)
        {
            foreach (ArcEdge segment in contour)
            {
                // Each segment is scaled in place, so the contours passed in are changed rather
                // than copied.
                segment.Scale(Scale);
            }
        }


        public static void DownscalePolylines(List<Contour> contours)
        {
            BoundsMerger merger = new BoundsMerger();
            merger.DownscaleEachPolyline(contours);
        }

        public void DownscaleEachPolyline(List<Contour> contours)
        {
            foreach (Contour contour in contours)
            {
                DownscalePolylineSegments(contour);
            }
        }

        public static void DownscalePolyline(Contour contour)
        {
            BoundsMerger merger = new BoundsMerger();
            merger.DownscalePolylineSegments(contour);
        }

        public void DownscalePolylineSegments(Contour contour)
        {
            for (int index = 0; index < contour.Count; index++)
            {
                // 1 / Scale is computed in floating point because Scale holds a double, so
                // dividing by 100 gives 0.01 rather than an integer result.
                contour[index].Scale(1 / Scale);
            }
        }
    }
}
