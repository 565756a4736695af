/*
 * Turns selections of path nodes into transformed or combined geometry: translated in place,
 * mirrored across the centre of their bounds, copied around a point or across a grid, or merged
 * and subtracted into new shapes. Bounds come from folding each node's ComputeBounds into the
 * first node's rectangle. The mirror and array methods bracket their work with OnRendered and
 * OnMeasured, and the shape-building methods also call OnMeasured on their early exits. Duplicates
 * take the source node's host canvas and that canvas's colour, then go through ImproveOrderWithin
 * at the builder's unit scale.
 */
namespace Geometry
{
    public partial class CurvePathBuilder : CadObject
    {
        /// <summary>
        /// Moves every given node by offset, then invalidates the builder's active nodes and starts
        /// a background load. With silent set, layout invalidation, progress messages and the final
        /// Invalidate are skipped, but suspension and measuring still run.
        /// </summary>
        public void ApplyLayout(System.Collections.Generic.List<PathNode> nodes, System.Windows.Media.Media3D.Point3D offset, bool silent = false)
        {
            this.RequestRender();
            if (!silent)
                this.InvalidateLayout();
            this.SuspendUpdates();
            int done = 0;
            foreach (PathNode node in nodes)
            {
                node.Rebuild(offset, true);
                ControlHelpers.Initialize();
                // Progress is the count of nodes handled so far over PendingCount, as a
                // percentage, so 3 done of 12 pending reports 25. The PendingCount check keeps the
                // division from running with a zero divisor.
                if (!silent && PendingCount > 0)
                    this.InvalidateMessageWithFlag(global::Geometry.PageEnumerator.ConcatValues((object)(int)((double)done++ / (double)PendingCount * 100d), StringDecoder.DecodeString(1390533528), 178, 252), false);
            }
            foreach (PathNode node in activeNodes)
                node.Invalidate();
            this.StartBackgroundLoad();
            if (!silent)
                this.Invalidate();
            this.RequestMeasure();
        }

        /// <summary>
        /// Mirrors the current selection across a vertical line through the middle of its bounds.
        /// </summary>
        public void ArrangeRoot(bool silent = false)
        {
            this.ArrangeList(Selected, silent);
        }

        public void ArrangeList(System.Collections.Generic.List<PathNode> nodes, bool silent = false)
        {
            // An empty list returns before OnRendered, so no OnRendered or OnMeasured call is made
            // for it.
            if (nodes.Count == 0)
                return;
            this.OnRendered();
            if (!silent)
            {
                this.InvalidateLayout();
                this.SuspendUpdates();
            }
            // Starts from the first node's bounds and grows the rectangle to cover each later
            // node, which is why the empty list is rejected above.
            System.Windows.Rect bounds = nodes[0].ComputeBounds();
            for (int index = 1; index < nodes.Count; index++)
                VectorExtensions.ExpandToInclude(ref bounds, nodes[index].ComputeBounds(), 596, 534);
            // Both endpoints share one x, the rectangle's x plus half of GetRectEdge, so the line
            // is vertical. For x 10 and edge 40 it sits at x 30 and runs from y 0 to the
            // GetRectDimension value.
            SlopeLine mirror = new SlopeLine(NodeComparer.GetRectX(ref bounds, 475, 489) + SortKeyComparer.GetRectEdge(ref bounds, 584, 606) / 2d, 0d, NodeComparer.GetRectX(ref bounds, 219, 233) + SortKeyComparer.GetRectEdge(ref bounds, 936, 958) / 2d, TimelineView.GetRectDimension(ref bounds, 597, 610));
            foreach (PathNode node in nodes)
            {
                // The mirror is applied to each node itself, not to a separate copy, and the node
                // is then invalidated so it redraws.
                node.CloneWithTransform(mirror, true);
                node.Invalidate();
            }
            if (!silent)
                this.Invalidate();
            this.OnMeasured();
        }

        /// <summary>
        /// Same as ArrangeRoot, but the mirror line is horizontal.
        /// </summary>
        public void ArrangeRootAlt(bool silent = false)
        {
            this.ArrangeListAlt(Selected, silent);
        }

        public void ArrangeListAlt(System.Collections.Generic.List<PathNode> nodes, bool silent = false)
        {
            if (nodes.Count == 0)
                return;
            this.OnRendered();
            if (!silent)
            {
                this.InvalidateLayout();
                this.SuspendUpdates();
            }
            System.Windows.Rect bounds = nodes[0].ComputeBounds();
            for (int index = 1; index < nodes.Count; index++)
                VectorExtensions.ExpandToInclude(ref bounds, nodes[index].ComputeBounds(), 915, 977);
            // Both endpoints share one y, the top plus half of GetRectDimension, so the line is
            // horizontal. For top 5 and dimension 20 it runs at y 15 from x 0 to the GetRectEdge
            // value.
            SlopeLine mirror = new SlopeLine(0d, SuggestionTextBox.RectTop(ref bounds, 505, 471) + TimelineView.GetRectDimension(ref bounds, 983, 992) / 2d, SortKeyComparer.GetRectEdge(ref bounds, 377, 367), SuggestionTextBox.RectTop(ref bounds, 352, 334) + TimelineView.GetRectDimension(ref bounds, 870, 849) / 2d);
            foreach (PathNode node in nodes)
            {
                node.CloneWithTransform(mirror, true);
                node.Invalidate();
            }
            if (!silent)
                this.Invalidate();
            this.OnMeasured();
        }

        /// <summary>
        /// Builds count minus one rotated copies of the nodes about center on the z axis. For count
        /// 4 the step is 90 degrees and the copies land at 90, 180 and 270.
        /// </summary>
        public void RadialArrange(System.Collections.Generic.List<PathNode> nodes, System.Windows.Media.Media3D.Point3D center, int count)
        {
            this.OnRendered();
            double angle = 360d / count;
            // source is the caller's list, so after the loop that list holds the last ring of
            // copies instead of the originals.
            System.Collections.Generic.List<PathNode> source = nodes;
            System.Collections.Generic.List<PathNode> copies = new System.Collections.Generic.List<PathNode>();
            System.Windows.Media.Media3D.Matrix3D rotation = global::Geometry.ControlExtensions.GetIdentityMatrix(339, 280);
            System.Windows.Media.Media3D.Quaternion step = new System.Windows.Media.Media3D.Quaternion(new System.Windows.Media.Media3D.Vector3D(0d, 0d, 1d), angle);
            // The rotation matrix is built once and turns by one step about center. Each pass
            // rotates the previous pass's copies, so the angles add up.
            StrokeRenderer.RotateMatrixAt(ref rotation, step, center, 425, 445);
            for (int copyIndex = 0; copyIndex < count - 1; copyIndex++)
            {
                copies.Clear();
                foreach (PathNode original in source)
                {
                    PathNode copy = (PathNode)original.Duplicate(false);
                    copy.ApplyTransform(rotation);
                    copies.Add(copy);
                    copy.ApplyHostCanvas(original.GetHostCanvas());
                    copy.SetFillColor(original.GetHostCanvas().GetColor());
                    copy.Invalidate();
                }
                this.ImproveOrderWithin(copies, this.GetUnitScale(), true);
                // Replacing source with this pass's copies is what makes the next pass rotate from
                // the newest ring rather than the originals.
                source.Clear();
                source.AddRange((System.Collections.Generic.IEnumerable<PathNode>)copies);
            }
            this.OnMeasured();
        }

        /// <summary>
        /// Copies the node set into a rows by columns grid, with the originals staying in the first
        /// cell.
        /// </summary>
        public void ArrangeGrid(System.Collections.Generic.List<PathNode> nodes, int columns, double spacingX, int rows, double spacingY)
        {
            if (nodes.Count == 0)
                return;
            this.OnRendered();
            System.Windows.Rect bounds = nodes[0].ComputeBounds();
            // The union of all node bounds sets the cell pitch, so the whole set moves as one
            // block.
            for (int index = 1; index < nodes.Count; index++)
                VectorExtensions.ExpandToInclude(ref bounds, nodes[index].ComputeBounds(), 590, 524);
            System.Collections.Generic.List<PathNode> copies = new System.Collections.Generic.List<PathNode>();
            this.ResumeUpdates();
            this.InvalidateLayout();
            int cell = 0;
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    // Cell (0,0) is skipped because the originals already fill it, which gives
                    // rows times columns minus one copies of the set.
                    if (column == 0 && row == 0)
                        continue;
                    int current = cell++;
                    this.InvalidateMessage(current.ToString());
                    // Each cell is offset by the bounds size plus the spacing, times its index.
                    // With edge 20, spacingX 5 and column 2, x is 50. Rows work the same way with
                    // GetRectDimension and spacingY.
                    System.Windows.Media.Media3D.Point3D offset = new System.Windows.Media.Media3D.Point3D((SortKeyComparer.GetRectEdge(ref bounds, 514, 532) + spacingX) * column, (TimelineView.GetRectDimension(ref bounds, 549, 530) + spacingY) * row, 0d);
                    foreach (PathNode original in nodes)
                    {
                        PathNode copy = (PathNode)original.Duplicate(false);
                        copy.Rebuild(offset, true);
                        copy.ApplyHostCanvas(original.GetHostCanvas());
                        copy.SetFillColor(original.GetHostCanvas().GetColor());
                        copy.Invalidate();
                        copies.Add(copy);
                    }
                }
            }
            this.ImproveOrderWithin(copies, this.GetUnitScale(), true);
            this.SuspendUpdates();
            this.Invalidate();
            this.OnMeasured();
        }

        public void ResetState()
        {
        }

        /// <summary>
        /// Joins the drawable curve nodes into closed outlines and rebuilds each outline as one new
        /// composite shape.
        /// </summary>
        public override System.Collections.Generic.List<PathNode> FilterNodes(System.Collections.Generic.List<PathNode> nodes)
        {
            this.OnRendered();
            this.InvalidateLayout();
            System.Collections.Generic.List<PathNode> candidates = new System.Collections.Generic.List<PathNode>();
            for (int index = 0; index < nodes.Count; index++)
            {
                // Only these curve kinds qualify. Composites count only when their IsInitialized
                // list is not empty, and other nodes are left untouched and are not removed.
                if (nodes[index].GetAnchor() == ShapeKind.Line
                    || nodes[index].GetAnchor() == ShapeKind.Ellipse
                    || nodes[index].GetAnchor() == ShapeKind.Circle
                    || nodes[index].GetAnchor() == ShapeKind.Polyline
                    || nodes[index].GetAnchor() == ShapeKind.Bezier
                    || nodes[index].GetAnchor() == ShapeKind.Arc)
                {
                    candidates.Add(nodes[index]);
                }
                else if (nodes[index].GetAnchor() == ShapeKind.Composite
                    && (nodes[index] as CompositeShape).IsInitialized().Count > 0)
                {
                    candidates.Add(nodes[index]);
                }
            }
            // Connected candidates are grouped, flattened to polygons, filtered with
            // ItemFilter.Closed and merged, before any shapes are built.
            System.Collections.Generic.List<System.Collections.Generic.List<PathNode>> groups = this.GroupConnected(candidates);
            System.Collections.Generic.List<Polygon2> outlines = this.FlattenSegments(groups);
            outlines = MeshExtensions.SplitByCriteria(outlines, ItemFilter.Closed);
            outlines = MeshExtensions.MergeConnected(outlines);
            System.Collections.Generic.List<PathNode> result = new System.Collections.Generic.List<PathNode>();
            foreach (Polygon2 outline in outlines)
            {
                CompositeShape shape = new CompositeShape(StringDecoder.DecryptString3(871140242), Style, true);
                shape.IsInitialized.AddRange((System.Collections.Generic.IEnumerable<PathNode>)this.BuildElements(outline));
                result.Add((PathNode)shape);
            }
            this.ClearSelection();
            // Only nodes that ended up in a connected group are removed. The new shapes then take
            // the active child's colour and canvas.
            foreach (System.Collections.Generic.List<PathNode> group in groups)
                this.RemoveItemsFrom(group);
            foreach (PathNode shape in result)
            {
                shape.SetFillColor(this.ActiveChild.GetColor());
                shape.Finish();
                shape.ApplyHostCanvas(this.ActiveChild);
            }
            this.ImproveOrderWithin(result, this.GetUnitScale(), true);
            this.OnMeasured();
            this.Invalidate();
            return result;
        }

        /// <summary>
        /// Flattens the connected groups and subtracts every other outline from the first one,
        /// returning polylines for the outcome.
        /// </summary>
        public override System.Collections.Generic.List<PathNode> FilterPrimitives(System.Collections.Generic.List<PathNode> nodes)
        {
            this.OnRendered();
            System.Collections.Generic.List<PathNode> items = new System.Collections.Generic.List<PathNode>((System.Collections.Generic.IEnumerable<PathNode>)nodes);
            System.Collections.Generic.List<System.Collections.Generic.List<PathNode>> groups = this.GroupConnected(items);
            System.Collections.Generic.List<Polygon2> outlines = this.FlattenSegments(groups);
            // With no outlines it returns an empty list and leaves the inputs in place, still
            // calling OnMeasured to close the OnRendered call.
            if (outlines.Count == 0)
            {
                this.OnMeasured();
                return new System.Collections.Generic.List<PathNode>();
            }
            System.Collections.Generic.List<Polygon2> first = new System.Collections.Generic.List<Polygon2>();
            // The first outline is the base and all remaining outlines are cut from it, so the
            // order of the flattened groups decides which shape survives.
            first.Add(outlines[0]);
            outlines.RemoveAt(0);
            outlines = PolygonClipper.SubtractPolygons(first, outlines);
            System.Collections.Generic.List<PathNode> result = this.BuildPolylines(outlines);
            this.ClearSelection();
            foreach (System.Collections.Generic.List<PathNode> group in groups)
                this.RemoveItemsFrom(group);
            foreach (PathNode shape in result)
            {
                shape.SetFillColor(this.ActiveChild.GetColor());
                shape.Finish();
                shape.ApplyHostCanvas(this.ActiveChild);
            }
            this.ImproveOrderWithin(result, this.GetUnitScale(), true);
            this.OnMeasured();
            return result;
        }
    }
}
