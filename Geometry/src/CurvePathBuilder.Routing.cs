/*
 * Splits, offsets and reorders the path nodes held in the builder's layers and selection.
 * RouteFrom finds the nodes under a point, picks the crossing of the first two hits nearest that
 * point, and swaps each hit that can be split there for its pieces on the same layer.
 * CollectSegments turns the selection into polygons and offsets them toward the side holding a
 * probe point. It keeps its inputs and output in lastSegments, lastFlag, lastOffset and
 * orderedSegments, so a repeat call with the same inputs reuses the last result. OrderSegments
 * merges nodes into ordered polylines and puts them back on layers, and ProcessPath rebuilds every
 * node around a point while history is off.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class CurvePathBuilder : CadObject
    {
        /// <summary>
        /// Starts as NaN, and NaN never equals any offset, so the first CollectSegments call always
        /// rebuilds. Any call passing NaN also always rebuilds.
        /// </summary>
        private double lastOffset = double.NaN;

        public void RouteFrom(Point3D point)
        {
            this.RequestRender();
            // Only visible, unlocked layers are searched, and nodes of the seven excluded kinds
            // are skipped even when they contain the point.
            List<PathNode> hits = new List<PathNode>();
            foreach (Layer3 layer in this.Parts)
            {
                if (layer.IsVisible)
                {
                    if (!layer.IsLocked)
                    {
                        foreach (PathNode node in layer)
                        {
                            if (node.ContainsPoint(point))
                                if (ShapeKind.Dimension != node.GetAnchor() && ShapeKind.Leader != node.GetAnchor()
                                    && ShapeKind.Hatch != node.GetAnchor() && ShapeKind.Image != node.GetAnchor()
                                    && ShapeKind.Text != node.GetAnchor() && ShapeKind.Group != node.GetAnchor() && ShapeKind.Block != node.GetAnchor())
                                    hits.Add(node);
                        }
                    }
                }
            }

            Point3D splitPoint = point;
            // With two or more hits, the split point becomes the crossing of the first two hits
            // nearest the given point. For example, crossings at distances 5 and 2 give the second
            // one. With fewer hits or no crossing, the given point is used unchanged.
            if (hits.Count > 1)
            {
                PathNode first = hits[0];
                PathNode second = hits[1];
                List<Point3D> crossings = first.GetIntersectionPoints(second);
                if (crossings.Count > 0)
                {
                    splitPoint = crossings[0];
                    for (int i = 1; i < crossings.Count; ++i)
                    {
                        if (Point3DExtensions.Distance3D(crossings[i], point) < Point3DExtensions.Distance3D(splitPoint, point))
                            splitPoint = crossings[i];
                    }
                }
            }

            for (int i = 0; i < hits.Count; ++i)
            {
                PathNode hit = hits[i];
                // Pieces returned here are not added to hits, so they are never split again in
                // this call.
                List<PathNode> parts = hit.FindNeighbors(splitPoint, true);
                if (parts.Count > 0)
                {
                    Layer3 host = hit.GetHostCanvas();
                    hit.ApplyHostCanvas(null);
                    hits.Remove(hit);
                    foreach (PathNode part in parts)
                        part.ApplyHostCanvas(host);
                    // The hit has been removed, which shifts the later entries down, so setting i
                    // to -1 makes the next ++i restart the scan at index 0. The loop ends after a
                    // full pass in which no hit splits.
                    i = -1;
                }
            }

            ClearSelection();
            RequestMeasure();
        }

        public List<PathNode> CollectSegments(double offset, Point3D side, bool deferRedraw)
        {
            List<PathNode> result = new List<PathNode>();
            if (this.isBusy)
                return result;
            if (this.Selected.Count <= 0)
                return result;
            this.isBusy = true;
            if (deferRedraw)
                this.RequestRender();
            List<List<PathNode>> groups;
            List<Polygon2> polygons = new List<Polygon2>();
            if (this.isClosed)
            {
                // Closed figures are split into separate paths before flattening. Open selections
                // are converted directly.
                groups = PathNode.SplitPaths(this.Selected, true);
                polygons = this.FlattenSegments(groups);
            }
            else
                polygons = this.ConvertFigure(this.Selected);

            if (polygons.Count == 0)
            {
                this.isBusy = false;
                return result;
            }

            // The offset is rebuilt only when the selection, the chosen side or the offset distance
            // differs from the last call. Otherwise the cached result from that call is returned.
            bool changed = false;
            // The selection counts as changed when its size differs or any selected node is
            // missing from lastSegments. Order does not matter.
            if (this.lastSegments.Count != this.Selected.Count)
                changed = true;
            else
            {
                foreach (PathNode node in this.Selected)
                {
                    if (!this.lastSegments.Contains(node))
                    {
                        changed = true;
                        break;
                    }
                }
            }

            // Only the first polygon decides the side. Inside chooses OffsetLeft and outside
            // chooses OffsetRight for every chain.
            bool inside = polygons[0].ContainsPoint(side);
            if (inside != this.lastFlag)
                changed = true;
            if (offset != this.lastOffset)
                changed = true;
            if (changed)
            {
                List<Polygon2> chains = new List<Polygon2>();
                if (!this.isClosed)
                {
                    // Each open polygon is cut into runs of end-to-start connected segments. For
                    // example, A→B, B→C, D→E gives the chains [A→B, B→C] and [D→E], so each run is
                    // offset on its own.
                    foreach (Polygon2 polygon in polygons)
                    {
                        Polygon2 chain = new Polygon2();
                        chains.Add(chain);
                        foreach (ArcSegment segment in polygon)
                        {
                            if (chain.Count > 0)
                            {
                                if (ChartModel.Point3DEquals(chain.Last().GetEndPoint(), segment.GetStartPoint(), 141, 229))
                                    chain.Add(segment);
                                else
                                {
                                    chain = new Polygon2();
                                    chains.Add(chain);
                                    chain.Add(segment);
                                }
                            }
                            else
                            {
                                chain.Add(segment);
                            }
                        }
                    }
                }
                else
                    chains = polygons;
                List<Polygon2> offsetPolygons = new List<Polygon2>();
                MeshSlicer slicer = new MeshSlicer();
                if (inside)
                {
                    foreach (Polygon2 leftChain in chains)
                        offsetPolygons.AddRange(slicer.OffsetLeft(leftChain, offset));
                }
                else
                {
                    foreach (Polygon2 rightChain in chains)
                        offsetPolygons.AddRange(slicer.OffsetRight(rightChain, offset));
                }

                result.AddRange(this.BuildPolylines(offsetPolygons));
                // The new nodes and the inputs that produced them are cached here, so an unchanged
                // call returns these same node objects.
                this.orderedSegments = result;
                this.lastSegments.Clear();
                this.lastSegments.AddRange(this.Selected);
                this.lastFlag = inside;
                this.lastOffset = offset;
            }
            else
            {
                result.AddRange(this.orderedSegments);
            }

            // With deferRedraw set, the nodes are returned without a fill color and without
            // Finish.
            if (deferRedraw)
            {
                this.RequestMeasure();
                this.isBusy = false;
                return result;
            }

            // A cached result passes through this loop again on each repeat call, so Finish runs
            // on those nodes more than once.
            foreach (PathNode created in result)
            {
                created.SetFillColor(StrokeRenderer.SelectNamedColor(261, 318));
                created.Finish();
            }
            this.isBusy = false;
            return result;
        }

        public List<PathNode> GetRoutes()
        {
            return this.OrderSegments(this.Selected);
        }

        public List<PathNode> OrderSegments(List<PathNode> nodes)
        {
            List<PathNode> copy, ordered;
            // The work is done on a copy of nodes, so the caller's list is not the one passed to
            // grouping.
            this.InvalidateLayout();
            this.ResumeUpdates();
            this.RequestRender();
            copy = new List<PathNode>(nodes);

            List<List<PathNode>> groups = this.GroupConnected(copy);
            List<Polygon2> polygons = this.FlattenSegments(groups);

            // The flattened polygons are split, merged into regions, rebuilt as polylines and then
            // merged where they match, in that order.
            polygons = MeshExtensions.SplitByCriteria(polygons, ItemFilter.None);
            polygons = PolygonClipper.MergeRegions(polygons);
            ordered = this.MergeMatching(this.BuildPolylines(polygons));

            // The source groups are removed before the new nodes are placed, so only the ordered
            // nodes stay on the layers.
            foreach (List<PathNode> group in groups)
                this.RemoveItemsFrom(group);

            foreach (PathNode node in ordered)
            {
                node.SetFillColor(this.ActiveChild.FillColor);
                node.Finish();
                // A node whose tag holds a layer goes back to that layer, and any other node goes
                // to ActiveChild. The tag is cleared afterwards in either case.
                if (node.GetTag() is Layer3)
                    node.ApplyHostCanvas((Layer3)node.GetTag());
                else
                    node.ApplyHostCanvas(this.ActiveChild);
                node.SetTag(null);
            }

            this.RequestMeasure();
            this.SuspendUpdates();
            this.Invalidate();
            return ordered;
        }

        /// <summary>
        /// With quiet set, layout invalidation, progress messages and the final Invalidate are
        /// skipped. The rebuild and RequestMeasure still run.
        /// </summary>
        public void ProcessPath(Point3D point, bool quiet = false)
        {
            this.RequestRender();
            if (!quiet)
                this.InvalidateLayout();
            this.SuspendUpdates();
            int done = 0;
            // History is off while every node is rebuilt and is turned back on after the active
            // nodes are invalidated.
            this.History.SetEnabled(false);
            foreach (Layer3 layer in this.Parts)
            {
                foreach (PathNode node in layer)
                {
                    node.Rebuild(point, true);
                    ControlHelpers.Initialize();
                    if (quiet)
                        continue;
                    // The PendingCount check avoids a division by zero. The post-increment makes
                    // the first message show 0, and done=3 with PendingCount=12 gives 25. In quiet
                    // mode done never increments.
                    if (this.PendingCount > 0)
                        this.InvalidateMessageWithFlag(((int)((double)(done++) / this.PendingCount * 100)).ToString() + StringDecoder.DecodeString3(1596659580), false);
                }
            }

            // activeNodes are invalidated only after every layer's nodes have been rebuilt.
            foreach (PathNode active in this.activeNodes)
            {
                active.Invalidate();
            }

            this.History.SetEnabled(true);
            this.StartBackgroundLoad();
            if (!quiet)
                this.Invalidate();
            this.RequestMeasure();
        }
    }
}
