/*
 * Groups drawing elements into chains of connected pieces. TraceNodes grows one chain from a start
 * element by attaching list elements whose endpoints touch either end of the chain, and it removes
 * each attached or discarded element from the list it is given. SplitPaths expands group nodes
 * into their members with FlattenChildren. It then takes one element at a time, passes it with a
 * candidate list to OrderPath, and keeps each non-empty chain. When useLayers is set, the
 * candidates come from every visible layer through FlattenNodes; otherwise they are the input
 * elements not yet taken.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{

    public partial class PathNode : IDisposable, ICloneable, BaseRecordSource
    {

        /// <summary>
        /// Returns the chain in path order: elements attached at the front are inserted at index 0
        /// and elements attached at the back are appended. With copy set, clones are added and the
        /// originals are only removed from nodes.
        /// </summary>
        public static List<PathNode> TraceNodes(PathNode start, List<PathNode> nodes, bool copy = true)
        {
            List<PathNode> result = new List<PathNode>();
            // If Clone2 returns null, the result starts empty but tracing still continues from the
            // original start.
            if (copy)
            {
                PathNode clone = (PathNode)start.Clone2();
                if (clone != null)
                    result.Add(clone);
            }
            else if (start != null)
                result.Add(start);

            // A start of any of these kinds returns at once, holding at most itself. These are
            // balls, closed shapes and splines, outlines, text, meshes, sketches, groups, duct
            // segments, dimensions, and ellipses whose AnglesEqual holds.
            if (start is BallNode)
                return result;
            if (start is PathShape && ((PathShape)start).IsClosed())
                return result;
            if (start is SplineNode && ((SplineNode)start).IsClosed)
                return result;
            if (start is NativeOutline)
                return result;
            if (start is TextElement)
                return result;
            if (start is MeshGroup)
                return result;
            if (start is Sketch)
                return result;
            if (start is PathGroup)
                return result;
            if (start is DuctSegment)
                return result;
            if (start is MeasureAnnotation)
                return result;
            if (start is RadialDimension)
                return result;
            if (start is EllipseNode && ((EllipseNode)start).AnglesEqual())
                return result;

            // first and last are the elements at the two ends of the chain. They change only when
            // a piece is inserted at the front or appended at the back.
            PathNode first = start;
            PathNode last = start;
            for (int index = 0; index < nodes.Count; index++)
            {
                PathNode node = nodes[index];
                // Candidates of the same kinds are skipped but left in nodes, so they stay
                // available to the caller.
                if (node is BallNode)
                    continue;
                if (node is PathShape && ((PathShape)node).IsClosed())
                    continue;
                if (node is SplineNode && ((SplineNode)node).IsClosed)
                    continue;
                if (node is NativeOutline)
                    continue;
                if (node is TextElement)
                    continue;
                if (node is MeshGroup)
                    continue;
                if (node is Sketch)
                    continue;
                if (node is PathGroup)
                    continue;
                if (node is DuctSegment)
                    continue;
                if (node is MeasureAnnotation)
                    continue;
                if (node is RadialDimension)
                    continue;
                if (node is EllipseNode && ((EllipseNode)node).AnglesEqual())
                    continue;

                // Elements sharing the start's Depth are dropped without being added, which
                // removes the start itself if it is in the list.
                if (node.Depth == start.Depth)
                {
                    nodes.RemoveAt(index);
                    index = -1;
                    continue;
                }

                // The endpoints of both the candidate and the chain ends are read fresh on every
                // pass, because first and last move as pieces attach.
                Point3D nodeStart = node.GetPointSet().First();
                Point3D nodeEnd = node.GetPointSet().Last();
                Point3D pathEnd = last.GetPointSet().Last();
                Point3D pathStart = first.GetPointSet().First();
                // For an ellipse, the ends of its first segment are used instead of its point set.
                if (node is EllipseNode)
                {
                    Polyline3D segment = (node as EllipseNode).GetSegments()[0];
                    nodeStart = segment.First();
                    nodeEnd = segment.Last();
                }
                if (last is EllipseNode)
                {
                    Polyline3D segment = (last as EllipseNode).GetSegments()[0];
                    pathEnd = segment.Last();
                }
                if (first is EllipseNode)
                {
                    Polyline3D segment = (first as EllipseNode).GetSegments()[0];
                    pathStart = segment.First();
                }

                // Elements with fewer than two points are discarded. An ellipse whose AnglesEqual
                // is false is kept anyway, since its endpoints came from its segment above.
                if (node.Points.Count <= 1 && !(node is EllipseNode && !(node as EllipseNode).AnglesEqual()))
                {
                    nodes.RemoveAt(index);
                    index = -1;
                    continue;
                }

                // The four tests run in order and the first match wins. Take a chain from (0,0,0)
                // to (5,0,0): a piece from (5,0,0) to (5,3,0) passes this test and is appended
                // unchanged. A piece from (5,3,0) to (5,0,0) fails here, passes the next test, and
                // is swapped before appending.
                if (Point3DExtensions.Distance3D(nodeStart, pathEnd) < CurveGeometry.Tolerance)
                {
                    if (copy)
                        node = (PathNode)node.Clone2();
                    result.Add(node);
                    last = node;
                    nodes.RemoveAt(index);
                    // Setting index to -1 makes the loop increment restart the scan at 0, since
                    // the new end may now meet an element that was passed over earlier.
                    index = -1;
                }
                else if (Point3DExtensions.Distance3D(nodeEnd, pathEnd) < CurveGeometry.Tolerance)
                {
                    if (copy)
                        node = (PathNode)node.Clone2();
                    node.SwapNeighbors();
                    result.Add(node);
                    last = node;
                    nodes.RemoveAt(index);
                    index = -1;
                }
                else if (Point3DExtensions.Distance3D(nodeStart, pathStart) < CurveGeometry.Tolerance)
                {
                    if (copy)
                        node = (PathNode)node.Clone2();
                    node.SwapNeighbors();
                    first = node;
                    result.Insert(0, node);
                    nodes.RemoveAt(index);
                    index = -1;
                }
                else if (Point3DExtensions.Distance3D(nodeEnd, pathStart) < CurveGeometry.Tolerance)
                {
                    if (copy)
                        node = (PathNode)node.Clone2();
                    result.Insert(0, node);
                    first = node;
                    nodes.RemoveAt(index);
                    index = -1;
                }
            }

            return result;
        }

        /// <summary>
        /// Collects the elements of visible layers whose anchor is one of the listed kinds. Groups
        /// are kept whole here; FlattenChildren expands them later.
        /// </summary>
        public static List<PathNode> FlattenNodes(List<Layer3> layers)
        {
            List<PathNode> result = new List<PathNode>();
            foreach (Layer3 layer in layers)
            {
                if (!layer.IsVisible)
                    continue;
                foreach (PathNode node in layer)
                {
                    if (node.GetAnchor() == ElementKind.Line
                        || node.GetAnchor() == ElementKind.Circle
                        || node.GetAnchor() == ElementKind.Arc
                        || node.GetAnchor() == ElementKind.Ellipse
                        || node.GetAnchor() == ElementKind.Polyline
                        || node.GetAnchor() == ElementKind.Spline
                        || node.GetAnchor() == ElementKind.Rectangle
                        || node.GetAnchor() == ElementKind.Group)
                        result.Add(node);
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces each Group-anchored node with its members, as returned by IsInitialized,
        /// recursing so nested groups of any depth are expanded. The original order is kept.
        /// </summary>
        private static List<PathNode> FlattenChildren(List<PathNode> nodes)
        {
            List<PathNode> result = new List<PathNode>();
            foreach (PathNode node in nodes)
            {
                if (node.GetAnchor() == ElementKind.Group)
                {
                    result.AddRange(FlattenChildren((node as GroupNode).IsInitialized()));
                    continue;
                }
                result.Add(node);
            }

            return result;
        }

        /// <summary>
        /// Returns one list per chain; empty input gives an empty result.
        /// </summary>
        public static List<List<PathNode>> SplitPaths(List<PathNode> nodes, bool useLayers)
        {
            List<List<PathNode>> result = new List<List<PathNode>>();
            if (nodes.Count <= 0)
                return result;
            if (useLayers)
            {
                // A null first element or one without a host canvas gives an empty result, because
                // the layer list is read through that element's canvas owner.
                if (nodes[0] == null)
                    return result;
                if (nodes[0].GetHostCanvas() == null)
                    return result;
                List<Layer3> layers = nodes[0].GetHostCanvas().Owner.GetLayers();
                List<PathNode> pending = new List<PathNode>(FlattenChildren(nodes));
                List<PathNode> candidates = FlattenNodes(layers);
                candidates = FlattenChildren(candidates);
                while (pending.Count > 0)
                {
                    PathNode node = pending[0];
                    pending.RemoveAt(0);
                    bool isNew = true;
                    // A pending element is skipped when any chain already built holds a member
                    // with the same Depth, so each element starts at most one chain.
                    foreach (List<PathNode> path in result)
                    {
                        foreach (PathNode member in path)
                        {
                            if (member.Depth != node.Depth)
                                continue;
                            isNew = false;
                            break;
                        }
                        if (!isNew)
                            break;
                    }

                    if (!isNew)
                        continue;
                    // The same candidates list is passed to OrderPath on every iteration.
                    List<PathNode> chain = OrderPath(node, candidates, true);
                    if (chain.Count > 1)
                    {
                        // A chain of two or more is reversed when Point3DEquals, called with 75
                        // and 35, finds the first element's min point equal to the second
                        // element's max point.
                        if (ChartModel.Point3DEquals(chain[0].GetMinPoint(), chain[1].GetMaxPoint(), 75, 35))
                        {
                            chain.Reverse();
                        }
                    }
                    if (chain.Count > 0)
                        result.Add(chain);
                }

                return result;
            }

            // Without layers, remaining is both the work queue and the candidate list handed to
            // OrderPath.
            List<PathNode> remaining = new List<PathNode>(FlattenChildren(nodes));
            while (remaining.Count > 0)
            {
                PathNode node = remaining[0];
                remaining.RemoveAt(0);
                List<PathNode> chain = OrderPath(node, remaining, true);
                if (chain.Count > 1)
                {
                    // This test mirrors the layered branch but passes 199 and 175 to
                    // Point3DEquals.
                    if (ChartModel.Point3DEquals(chain[0].GetMinPoint(), chain[1].GetMaxPoint(), 199, 175))
                    {
                        chain.Reverse();
                    }
                }
                if (chain.Count > 0)
                    result.Add(chain);
            }

            return result;
        }
    }
}
