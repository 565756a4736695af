/*
 * Turns a list of path nodes into connected chains of segments. BuildChains converts lines, arcs,
 * circles, polylines and sampled curves into ArcSegment objects. It hands each segment to
 * AppendLink or AppendCoords, which extend the current chain when the new piece starts where that
 * chain ends, and otherwise open a new one. FlattenJoints orders nodes greedily into one
 * end-to-end run, and Detach links or unlinks neighbouring nodes by matching their end points.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class PathNode : IDisposable, ICloneable, BaseRecordSource
    {
        /// <summary>
        /// Returns the chains in creation order; chains built for a group node's children are
        /// appended after the chains that exist at that moment.
        /// </summary>
        protected List<Polygon2> BuildChains(List<PathNode> nodes)
        {
            List<Polygon2> chains = new List<Polygon2>();
            // An empty chain is seeded so that current is never null; if it never receives a
            // segment, the cleanup loop below removes it.
            Polygon2 current = new Polygon2();
            chains.Add(current);
            foreach (PathNode node in nodes)
            {
                switch (node.GetAnchor())
                {
                    case ShapeKind.Line:
                        {
                            current = this.AppendLink(chains, current, new ArcSegment(node.GetPointSet()[0], node.GetPointSet()[1], null));
                            break;
                        }
                    case ShapeKind.Arc:
                        {
                            // The third point and the Mirrored flag go to the arc overload, so
                            // arcs join chains the same way lines do.
                            current = this.AppendLink(chains, current, new ArcSegment(node.GetPointSet()[0], node.GetPointSet()[1], node.GetPointSet()[2], ((ArcNode)node).Mirrored(), null));
                            break;
                        }
                    case ShapeKind.Circle:
                        {
                            BallNode ball = (BallNode)node;
                            Point3D center = ball.GetCenter();
                            // Start and end points are both the centre's X reading plus the
                            // radius, with the centre's Y and Z readings, and the segment is built
                            // with the true flag.
                            double startX = ScriptPanel2.ReadPointX(ref center, 98, 71) + ball.GetRadius();
                            double startY = PropertyEditorWindow.ReadPointY(ref center, 3, 51);
                            double startZ = PageSummaryComparer.GetZ(ref center, 323, 302);
                            double centerX = ScriptPanel2.ReadPointX(ref center, 335, 362);
                            double centerY = PropertyEditorWindow.ReadPointY(ref center, 464, 480);
                            double centerZ = PageSummaryComparer.GetZ(ref center, 838, 811);
                            double endX = ScriptPanel2.ReadPointX(ref center, 606, 635) + ball.GetRadius();
                            double endY = PropertyEditorWindow.ReadPointY(ref center, 356, 340);
                            double endZ = PageSummaryComparer.GetZ(ref center, 161, 204);
                            current = this.AppendLink(chains, current, new ArcSegment(startX, startY, startZ, centerX, centerY, centerZ, endX, endY, endZ, true, null));
                            break;
                        }
                    case ShapeKind.Spline:
                    case ShapeKind.Ellipse:
                    case ShapeKind.Text:
                        {
                            foreach (Polyline3D segment in node.GetSegments())
                                current = this.AppendCoords(chains, current, segment);
                            break;
                        }
                    case ShapeKind.Polyline:
                        {
                            // Each consecutive pair of points becomes a line segment, so N points
                            // give N-1 segments; for example, four points give three segments, or
                            // four when the shape is closed.
                            for (int i = 0; i < node.GetPointSet().Count - 1; i++)
                            {
                                current = this.AppendLink(chains, current, new ArcSegment(node.GetPointSet()[i], node.GetPointSet()[i + 1], null));
                            }
                            if (((PathShape)node).IsClosed())
                                current = this.AppendLink(chains, current, new ArcSegment(node.GetPointSet()[node.GetPointSet().Count - 1], node.GetPointSet()[0], null));
                            break;
                        }
                    case ShapeKind.Group:
                        {
                            // current is not reassigned here, so a node after the group still
                            // tries to join the chain that was open before the group.
                            chains.AddRange(this.BuildChains(((GroupNode)node).IsInitialized()));
                            break;
                        }
                }
            }
            for (int i = 0; i < chains.Count; i++)
            {
                if (chains[i].Count == 0)
                    chains.RemoveAt(i--);
            }
            return chains;
        }
        private List<PathNode> FlattenJoints(List<PathNode> nodes)
        {
            // Works on a copy so that removing matched nodes never shortens the caller's list.
            List<PathNode> remaining = new List<PathNode>(nodes);
            List<PathNode> result = new List<PathNode>();
            if (remaining.Count == 0) return remaining;
            PathNode first = remaining[0];
            remaining.RemoveAt(0);
            result.Add(first);
            // A circle, a closed shape, a closed spline or a NativeOutline cannot be continued, so
            // the result holds only the first node.
            if (first is BallNode) return result;
            if (first is PathShape && ((PathShape)first).IsClosed()) return result;
            if (first is SplineNode && ((SplineNode)first).IsClosed) return result;
            if (first is NativeOutline) return result;
            PathNode last = first;
            int index = 0;
            // Greedy scan: whenever a node attaches to the running end, the scan restarts at index
            // 0, because the new end may match nodes that were skipped earlier. Nodes that never
            // attach are left out of the result.
            while (index < remaining.Count)
            {
                PathNode candidate = remaining[index];
                if (Point3DExtensions.Distance3D(candidate.GetMinPoint(), last.GetMaxPoint()) < CurveGeometry.Tolerance)
                {
                    candidate = (PathNode)candidate.Clone2();
                    // The clone's first point is snapped to the exact previous end, which removes
                    // the gap of up to Tolerance between them.
                    candidate.Points[0] = last.GetMaxPoint();
                    result.Add(candidate);
                    last = candidate;
                    remaining.RemoveAt(index);
                    index = 0;
                    continue;
                }
                if (Point3DExtensions.Distance3D(candidate.GetMaxPoint(), last.GetMaxPoint()) < CurveGeometry.Tolerance)
                {
                    candidate = (PathNode)candidate.Clone2();
                    // The candidate's max point touched the running end, so SwapNeighbors is
                    // applied to the clone before its first point is snapped.
                    candidate.SwapNeighbors();
                    candidate.Points[0] = last.GetMaxPoint();
                    result.Add(candidate);
                    last = candidate;
                    remaining.RemoveAt(index);
                    index = 0;
                    continue;
                }
                index++;
            }
            return result;
        }
        /// <summary>
        /// Returns the chain that received the segment; callers must keep it as current so that
        /// later segments test against its last end.
        /// </summary>
        private Polygon2 AppendLink(List<Polygon2> chains, Polygon2 current, ArcSegment segment)
        {
            if (current.Count == 0)
            {
                current.Add(segment);
                return current;
            }
            // Joins only when the last segment's end point and the new segment's start point
            // compare equal under Point3DEquals; otherwise the segment starts a new chain, which
            // is registered in chains.
            if (ChartModel.Point3DEquals(current[current.Count - 1].GetEndPoint(), segment.GetStartPoint(), 594, 570))
            {
                current.Add(segment);
                return current;
            }
            Polygon2 chain = new Polygon2();
            chain.Add(segment);
            chains.Add(chain);
            return chain;
        }
        private Polygon2 AppendCoords(List<Polygon2> chains, Polygon2 current, Polyline3D points)
        {
            Polygon2 chain = new Polygon2();
            // The polyline's points are first converted into a separate chain, so the whole run is
            // either merged into current or kept as its own chain.
            chain.AppendPoints(points, null);
            if (current.Count == 0)
                current.AddRange(chain);
            else if (ChartModel.Point3DEquals(current[current.Count - 1].GetEndPoint(), chain[0].GetStartPoint(), 627, 539))
                current.AddRange(chain);
            else
            {
                chains.Add(chain);
                return chain;
            }
            return current;
        }
        /// <summary>
        /// Returns the point unchanged; subclasses can override it to map points.
        /// </summary>
        public virtual Point3D Transform2(Point3D point)
        {
            return point;
        }
        public virtual void Detach(PathNode other)
        {
            // Nodes whose CanHitTest is false are never linked or unlinked.
            if (!CanHitTest) return;
            // Passing this counts the same as passing null and means unlink only.
            PathNode target = other == this ? null : other;
            if (target == null)
            {
                // The parent link is dropped when the parent's last point differs from this node's
                // first point; the Next link below is dropped when Next's first point is not
                // exactly equal to this node's last point.
                if (GetParent() != null && ItemEditorWindow.PointsDiffer(parent.Points.Last(), Points.First(), 821, 833))
                {
                    parent.Next = null;
                    parent = null;
                }
                if (Next != null && Next.Points.First() != Points.Last())
                {
                    Next.parent = null;
                    Next = null;
                }
                return;
            }
            // A node that already has both a parent and a Next takes no new links.
            if (parent != null && Next != null) return;
            if (!target.CanHitTest) return;
            // Start-to-start match: this node goes through SwapNeighbors before it is linked. Each
            // node up the parent chain is then passed to SwapNeighbors, and the walk stops at null
            // or on returning to this node, so a ring of nodes cannot loop forever.
            if (target.GetParent() == null && ChartModel.Point3DEquals(Points.First(), target.GetPointSet().First(), 1020, 916))
            {
                SwapNeighbors();
                target.SetParent(this);
                SetPendingParent(target);
                PathNode walker = GetParent();
                while (walker != null && walker != this)
                {
                    walker.SwapNeighbors();
                    walker = walker.GetParent();
                }
            }
            else if (target.GetPendingParent() == null && ChartModel.Point3DEquals(Points.Last(), target.GetPointSet().Last(), 972, 932))
            {
                SwapNeighbors();
                target.SetPendingParent(this);
                SetParent(target);
                PathNode walker = GetPendingParent();
                while (walker != null && walker != this)
                {
                    walker.SwapNeighbors();
                    walker = walker.GetPendingParent();
                }
            }
            // A plain end-to-start join that is checked even after the swaps above: the target's
            // end meeting this node's start makes this node the target's Next.
            if (target.Next == null && ChartModel.Point3DEquals(Points.First(), target.Points.Last(), 900, 1004))
            {
                target.Next = this;
                SetParent(target);
            }
            if (target.GetParent() == null && ChartModel.Point3DEquals(Points.Last(), target.Points.First(), 1008, 920))
            {
                target.SetParent(this);
                SetPendingParent(target);
            }
        }
    }
}
