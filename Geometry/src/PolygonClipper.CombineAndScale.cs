/*
 * Combines two closed chains of arcs into a list of rings, and scales contours up or down by a
 * fixed weight. Combine turns both chains into linked lists of Vertex2. It then nudges
 * axis-aligned arcs of the first list that overlap arcs of the second. Next it records each
 * crossing point between the two lists as a pair of Vertex2 linked through Parent. If any crossing
 * exists, the crossings are inserted, SplitRings cuts each list into rings at attached vertices,
 * and RemoveEmptyRings drops empty rings and zero-length arcs; ScaleContour and UnscaleContour
 * apply DefaultWeight, which the static constructor sets to 100, and its reciprocal.
 */
namespace Geometry
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media.Media3D;

    public partial class PolygonClipper
    {
        /// <summary>
        /// Returns null when no arc of first crosses an arc of second at a point that is not an
        /// endpoint of both. Otherwise it returns the rings from both lists together. Arcs of the
        /// first list may have their endpoints moved in place, and their neighbouring arcs are
        /// updated to match.
        /// </summary>
        public static List<ShapeChain> Combine(ShapeChain first, ShapeChain second)
        {
            // Set to true only in the second pass, when a real crossing is recorded.
            bool found = false;
            List<ShapeChain> result = new List<ShapeChain>();
            LinkedList<Vertex2> firstList = ToLinkedList(first);
            LinkedList<Vertex2> secondList = ToLinkedList(second);

            for (LinkedListNode<Vertex2> node = firstList.First; node != null; node = node.Next)
            {
                Vertex2 vertex = node.Value;
                for (LinkedListNode<Vertex2> otherNode = secondList.First; otherNode != null; otherNode = otherNode.Next)
                {
                    Vertex2 other = otherNode.Value;
                    // Cheap filter: a pair is skipped unless one bounding box contains the other
                    // or the two boxes intersect. Only then does the exact arc test run.
                    Rect bounds = vertex.Node.Bounds;
                    bool touching = GraphLayer.RectContains(ref bounds, other.Node.Bounds, 695, 650);
                    if (!touching)
                    {
                        Rect otherBounds = other.Node.Bounds;
                        touching = GraphLayer.RectContains(ref otherBounds, vertex.Node.Bounds, 507, 454);
                    }
                    if (!touching)
                    {
                        bounds = vertex.Node.Bounds;
                        touching = ActionPanel.RectsIntersect(ref bounds, other.Node.Bounds, 36, 40);
                    }
                    if (!touching)
                    {
                        continue;
                    }

                    Arc2 arc = vertex.Node;
                    Arc2 otherArc = other.Node;
                    // Only arcs that overlap the other arc, not arcs that merely cross it, get
                    // nudged below.
                    if (!arc.OverlapsArc(otherArc))
                    {
                        continue;
                    }

                    Logger.LogMessage(StringDecoder.DecodeString4(877434252));
                    Point3D start = arc.StartPoint;
                    Point3D end = arc.EndPoint;
                    // Equal X at both ends means a vertical piece, so it is shifted sideways along
                    // X by twice CurveMath.PointEpsilon.
                    if (CoordinateReader.GetXCoordinate(ref start, 846, 809) == CoordinateReader.GetXCoordinate(ref end, 64, 39))
                    {
                        // With PointEpsilon e, an arc from (3,0) to (3,5) becomes (3+2e,0) to
                        // (3+2e,5); Y and Z are copied unchanged.
                        start = arc.StartPoint;
                        arc.StartPoint = new Point3D(CoordinateReader.GetXCoordinate(ref start, 901, 994) + CurveMath.PointEpsilon * 2d, MainWindow.ReadPointY(ref start, 946, 924), ArcShape3.ExtractZ(ref start, 772, 869));
                        end = arc.EndPoint;
                        arc.EndPoint = new Point3D(CoordinateReader.GetXCoordinate(ref end, 507, 412) + CurveMath.PointEpsilon * 2d, MainWindow.ReadPointY(ref end, 19, 61), ArcShape3.ExtractZ(ref end, 267, 362));
                        // Moving both ends would open gaps in the ring, so the previous arc's end
                        // and the next arc's start are set to the new points. At the ends of the
                        // list the ring wraps: the first arc's predecessor is the last arc, and
                        // the last arc's successor is the first.
                        if (node.Previous != null)
                        {
                            node.Previous.Value.Node.EndPoint = arc.StartPoint;
                        }
                        else
                        {
                            firstList.Last.Value.Node.EndPoint = arc.StartPoint;
                        }
                        if (node.Next != null)
                        {
                            node.Next.Value.Node.StartPoint = arc.EndPoint;
                        }
                        else
                        {
                            firstList.First.Value.Node.StartPoint = arc.EndPoint;
                        }
                    }

                    // The endpoints are read again because the X shift may have replaced them. A
                    // piece with equal Y at both ends is then shifted along Y by the same 2e, with
                    // the same neighbour fix-up.
                    start = arc.StartPoint;
                    end = arc.EndPoint;
                    if (MainWindow.ReadPointY(ref start, 995, 973) == MainWindow.ReadPointY(ref end, 398, 416))
                    {
                        start = arc.StartPoint;
                        arc.StartPoint = new Point3D(CoordinateReader.GetXCoordinate(ref start, 715, 684), MainWindow.ReadPointY(ref start, 926, 944) + CurveMath.PointEpsilon * 2d, ArcShape3.ExtractZ(ref start, 21, 116));
                        end = arc.EndPoint;
                        arc.EndPoint = new Point3D(CoordinateReader.GetXCoordinate(ref end, 265, 366), MainWindow.ReadPointY(ref end, 719, 737) + CurveMath.PointEpsilon * 2d, ArcShape3.ExtractZ(ref end, 892, 797));
                        if (node.Previous != null)
                        {
                            node.Previous.Value.Node.EndPoint = arc.StartPoint;
                        }
                        else
                        {
                            firstList.Last.Value.Node.EndPoint = arc.StartPoint;
                        }
                        if (node.Next != null)
                        {
                            node.Next.Value.Node.StartPoint = arc.EndPoint;
                        }
                        else
                        {
                            firstList.First.Value.Node.StartPoint = arc.EndPoint;
                        }
                    }
                }
            }

            // This pass runs only after all nudging is done, so intersections are computed with
            // the moved endpoints.
            for (LinkedListNode<Vertex2> node = firstList.First; node != null; node = node.Next)
            {
                Vertex2 vertex = node.Value;
                for (LinkedListNode<Vertex2> otherNode = secondList.First; otherNode != null; otherNode = otherNode.Next)
                {
                    Vertex2 other = otherNode.Value;
                    Rect bounds = vertex.Node.Bounds;
                    bool touching = GraphLayer.RectContains(ref bounds, other.Node.Bounds, 660, 681);
                    if (!touching)
                    {
                        Rect otherBounds = other.Node.Bounds;
                        touching = GraphLayer.RectContains(ref otherBounds, vertex.Node.Bounds, 222, 227);
                    }
                    if (!touching)
                    {
                        bounds = vertex.Node.Bounds;
                        touching = ActionPanel.RectsIntersect(ref bounds, other.Node.Bounds, 358, 362);
                    }
                    if (!touching)
                    {
                        continue;
                    }

                    Arc2 arc = vertex.Node;
                    Arc2 otherArc = other.Node;
                    // Candidate points are checked again below, so a point returned here that
                    // misses either arc is ignored.
                    Point3D[] points = arc.IntersectWith(otherArc);
                    for (int i = 0; i < points.Length; i++)
                    {
                        Point3D point = points[i];
                        bool onArc = arc.ContainsPoint(point);
                        bool onOther = otherArc.ContainsPoint(point);
                        bool endOfArc = arc.IsEndpoint(point);
                        bool endOfOther = otherArc.IsEndpoint(point);
                        // A point counts only if it lies on both arcs and is not an endpoint of
                        // both at once. Two arcs that just meet end to end therefore record no
                        // crossing, while a point that is an endpoint of only one of them does.
                        if (onArc && onOther && !(endOfArc && endOfOther))
                        {
                            Vertex2 vertexA = new Vertex2(node, point);
                            Vertex2 vertexB = new Vertex2(otherNode, point);
                            // Each new vertex points at its partner through Parent, so the
                            // crossing can be reached from either list.
                            vertexA.Parent = vertexB;
                            vertexB.Parent = vertexA;
                            found = true;
                        }
                    }
                }
            }

            if (!found)
            {
                // The caller gets null, not an empty list, when the chains never cross.
                return null;
            }

            // This runs for both lists, each paired with the chain it was not built from. It
            // happens before splitting, because SplitRings cuts where vertices report IsAttached.
            InsertIntersections(firstList, second);
            InsertIntersections(secondList, first);
            result.AddRange(SplitRings(firstList));
            result.AddRange(SplitRings(secondList));
            RemoveEmptyRings(result);
            return result;
        }

        /// <summary>
        /// Walks the vertices in order and starts a new ring at every attached vertex, unless the
        /// current ring is still empty. Example: A, B(attached), C, D(attached) gives [A], [B, C],
        /// [D]. An empty list gives no rings.
        /// </summary>
        protected static List<ShapeChain> SplitRings(LinkedList<Vertex2> vertices)
        {
            List<ShapeChain> rings = new List<ShapeChain>();
            ShapeChain ring = new ShapeChain();
            foreach (Vertex2 vertex in vertices)
            {
                // The Count check keeps an attached first vertex from producing an empty leading
                // ring.
                if (ring.Count != 0 && vertex.IsAttached)
                {
                    rings.Add(ring);
                    ring = new ShapeChain();
                }
                ring.AddLast(vertex.Node);
            }
            if (ring.Count > 0)
            {
                rings.Add(ring);
            }
            return rings;
        }

        protected static void RemoveEmptyRings(List<ShapeChain> rings)
        {
            for (int i = 0; i < rings.Count; i++)
            {
                if (rings[i].Count == 0)
                {
                    // Decrementing i makes the loop recheck the same index. After a removal the
                    // next ring slides into that slot; for counts [0,0,3], both empty rings are
                    // removed.
                    rings.RemoveAt(i--);
                }
            }
            foreach (ShapeChain ring in rings)
            {
                RemoveDegenerateVertices(ring);
            }
        }

        protected static void RemoveDegenerateVertices(ShapeChain chain)
        {
            LinkedListNode<Arc2> node = chain.First;
            while (node != null)
            {
                // Only an arc of exactly zero length is dropped; very short arcs stay.
                if (node.Value.Length == 0d)
                {
                    // Next is saved before Remove, because a node taken out of a LinkedList
                    // reports null for Next.
                    LinkedListNode<Arc2> next = node.Next;
                    chain.Remove(node);
                    node = next;
                }
                else
                {
                    node = node.Next;
                }
            }
        }

        public static void ScaleAll(List<SegmentPath> paths)
        {
            // A fresh instance is used only to reach the instance method; the weight it applies is
            // static.
            new PolygonClipper().ScaleContours(paths);
        }

        public void ScaleContours(List<SegmentPath> paths)
        {
            foreach (SegmentPath path in paths)
            {
                this.ScaleContour(path);
            }
        }

        public void ScaleContour(SegmentPath path)
        {
            foreach (Arc2 segment in path)
            {
                // Each segment is scaled in place by DefaultWeight, which is 100 unless changed
                // elsewhere.
                segment.Scale(DefaultWeight);
            }
        }

        public static void UnscaleAll(List<SegmentPath> paths)
        {
            new PolygonClipper().UnscaleContours(paths);
        }

        public void UnscaleContours(List<SegmentPath> paths)
        {
            foreach (SegmentPath path in paths)
            {
                this.UnscaleContour(path);
            }
        }

        public static void UnscaleSingle(SegmentPath path)
        {
            new PolygonClipper().UnscaleContour(path);
        }

        public void UnscaleContour(SegmentPath path)
        {
            for (int i = 0; i < path.Count; i++)
            {
                // The factor is the reciprocal of the one ScaleContour uses, 1.0/100 = 0.01, so
                // the two factors multiply to 1.
                path[i].Scale(1.0 / DefaultWeight);
            }
        }

        static PolygonClipper()
        {
            // These static defaults are set once, before any scaling call reads DefaultWeight.
            DefaultWeight = 100d;
            DefaultSpacing = 0d;
        }
    }
}
