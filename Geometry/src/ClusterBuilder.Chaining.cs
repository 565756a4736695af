/*
 * Joins drawing items whose endpoints meet into chains, and sorts items into connected groups.
 * ComputeClusters merges the items of every group and hands them to one of two methods.
 * ClusterNodes clears old links with DisconnectAll and then links neighbours through Parent and
 * Anchor. ClusterByThreshold closes small gaps by moving endpoints together. Both chaining methods
 * work only on items with HasChanged set, grow one chain at a time from both ends, and wrap the
 * work in BeginChange and EndChange unless quiet. GroupByKind and SplitIntoGroups pick items by
 * ElementKind and collect the lists DrawingItem.Arrange builds from each seed not yet placed.
 */
using System.Collections.Generic;
using System.Linq;

namespace Geometry
{
    public partial class ClusterBuilder : ModelBase
    {
        /// <summary>
        /// Clears both of the item's links and the opposite link on each neighbour, so the
        /// neighbours no longer point back. The neighbour's field is cleared without checking that
        /// it referred to this item.
        /// </summary>
        public void Unlink(DrawingItem item)
        {
            if (item.Parent != null)
            {
                item.Parent.Anchor = null;
            }
            if (item.Anchor != null)
            {
                item.Anchor.Parent = null;
            }
            item.Parent = null;
            item.Anchor = null;
        }

        /// <summary>
        /// Applies the same clearing as Unlink to each item in turn, so a neighbour outside the
        /// list still loses its back-link to a listed item.
        /// </summary>
        public void DisconnectAll(List<DrawingItem> items)
        {
            foreach (DrawingItem item in items)
            {
                if (item.Parent != null)
                {
                    item.Parent.Anchor = null;
                }
                if (item.Anchor != null)
                {
                    item.Anchor.Parent = null;
                }
                item.Parent = null;
                item.Anchor = null;
            }
        }

        public void ComputeClusters(double tolerance)
        {
            var items = new LinkedList<DrawingItem>();
            foreach (ShapeGroup2 group in Groups)
            {
                // Union keeps the first occurrence of each item, so an item held by two groups is
                // processed once.
                items = new LinkedList<DrawingItem>(items.Union(group));
            }
            // A positive tolerance selects gap closing by distance. Zero or a negative value falls
            // back to the linking pass in ClusterNodes.
            if (tolerance > 0)
            {
                this.ClusterByThreshold(items.ToList(), tolerance, false);
                return;
            }
            this.ClusterNodes(items.ToList(), false);
        }

        public void ClusterNodes(List<DrawingItem> items, bool quiet = false)
        {
            // An empty or single-item list has nothing to chain, so no change bracket is opened.
            if (items.Count < 2)
            {
                return;
            }
            if (!quiet)
            {
                this.BeginChange();
            }
            // Every passed item loses its old links, changed or not, before any new link is made.
            this.DisconnectAll(items);

            var pending = new List<DrawingItem>();
            foreach (DrawingItem item in items)
            {
                if (item.HasChanged)
                {
                    pending.Add(item);
                }
            }

            while (pending.Count > 0)
            {
                // Each outer pass seeds a new chain. The field first tracks its start item and
                // current tracks its end item, and both begin at the seed.
                DrawingItem current = pending[0];
                DrawingItem first = current;
                pending.RemoveAt(0);
                if (!quiet)
                {
                    // The status shows how many items are still unplaced.
                    this.SetStatus(pending.Count.ToString());
                }

                for (int index = 0; index < pending.Count; index++)
                {
                    // Flip runs before the link test just below, so an item whose MaxCorner met
                    // the chain end is tested again after flipping.
                    if (PathBuilder2.PointsEqual(pending[index].MaxCorner, current.MaxCorner, 669, 737))
                    {
                        pending[index].Flip();
                    }
                    // A match appends the item after current and makes it the new end of the
                    // chain.
                    if (PathBuilder2.PointsEqual(pending[index].MinCorner, current.MaxCorner, 184, 196))
                    {
                        current.Anchor = pending[index];
                        pending[index].Parent = current;
                        current = pending[index];
                        pending.RemoveAt(index);
                        // Setting index to -1 restarts the scan at 0 after the increment, because
                        // the new end may meet items the scan already passed.
                        index = -1;
                        continue;
                    }
                    if (PathBuilder2.PointsEqual(pending[index].MinCorner, first.MinCorner, 328, 308))
                    {
                        pending[index].Flip();
                    }
                    // A match here prepends the item before first and makes it the new start,
                    // mirroring the append above.
                    if (PathBuilder2.PointsEqual(pending[index].MaxCorner, first.MinCorner, 611, 543))
                    {
                        first.Parent = pending[index];
                        pending[index].Anchor = first;
                        first = pending[index];
                        pending.RemoveAt(index);
                        index = -1;
                    }
                }

                // Once no more items attach, a chain whose ends meet is closed by linking its end
                // back to its start. For a lone seed, first and current are the same item.
                if (PathBuilder2.PointsEqual(first.MinCorner, current.MaxCorner, 526, 626))
                {
                    first.Parent = current;
                    current.Anchor = first;
                }
                // Covers the closing case in the opposite orientation, where the start's MaxCorner
                // meets the end's MinCorner.
                if (PathBuilder2.PointsEqual(first.MaxCorner, current.MinCorner, 763, 647))
                {
                    first.Anchor = current;
                    current.Parent = first;
                }
            }

            if (!quiet)
            {
                this.EndChange();
            }
        }

        /// <summary>
        /// Unlike ClusterNodes, this sets no Parent or Anchor links and does not call
        /// DisconnectAll. Neighbours are joined by moving one endpoint onto the other.
        /// </summary>
        public void ClusterByThreshold(List<DrawingItem> items, double tolerance, bool quiet = false)
        {
            if (items.Count < 2)
            {
                return;
            }
            if (!quiet)
            {
                this.BeginChange();
            }

            var pending = new List<DrawingItem>();
            foreach (DrawingItem item in items)
            {
                if (item.HasChanged)
                {
                    pending.Add(item);
                }
            }

            while (pending.Count > 0)
            {
                DrawingItem current = pending[0];
                DrawingItem first = current;
                pending.RemoveAt(0);
                if (!quiet)
                {
                    this.SetStatus(pending.Count.ToString());
                }

                for (int index = 0; index < pending.Count; index++)
                {
                    // Distances are compared with <=, so a gap exactly equal to tolerance still
                    // joins. With tolerance 0.5, ends at (10,0) and (10.3,0.4) are sqrt(0.09+0.16)
                    // = 0.5 apart and are joined.
                    if (VectorMath.Distance(pending[index].MaxCorner, current.MaxCorner) <= tolerance)
                    {
                        pending[index].Flip();
                    }
                    if (VectorMath.Distance(pending[index].MinCorner, current.MaxCorner) <= tolerance)
                    {
                        // When the chain end is an ArcItem, the incoming item's first point moves
                        // to the arc's last point and the arc keeps its shape. Otherwise the chain
                        // end's last point moves onto the incoming item's MinCorner.
                        if (current is ArcItem)
                        {
                            pending[index].MovePoint(0, current.Points.LastPoint());
                        }
                        else
                        {
                            current.MovePoint(current.Points.Count - 1, pending[index].MinCorner);
                        }
                        current = pending[index];
                        pending.RemoveAt(index);
                        index = -1;
                        continue;
                    }
                    if (VectorMath.Distance(pending[index].MinCorner, first.MinCorner) <= tolerance)
                    {
                        pending[index].Flip();
                    }
                    if (VectorMath.Distance(pending[index].MaxCorner, first.MinCorner) <= tolerance)
                    {
                        // This mirrors the end side: when the item being prepended is an arc,
                        // first's point 0 moves instead, so the arc is left unchanged.
                        if (pending[index] is ArcItem)
                        {
                            first.MovePoint(0, pending[index].Points.LastPoint());
                        }
                        else
                        {
                            pending[index].MovePoint(pending[index].Points.Count - 1, first.MinCorner);
                        }
                        first = pending[index];
                        pending.RemoveAt(index);
                        index = -1;
                    }
                }

                // Closing the loop moves the end item's last point with no ArcItem check, unlike
                // the joins inside the scan.
                if (VectorMath.Distance(first.MinCorner, current.MaxCorner) <= tolerance)
                {
                    current.MovePoint(current.Points.Count - 1, first.MinCorner);
                }
                if (VectorMath.Distance(first.MaxCorner, current.MinCorner) <= tolerance)
                {
                    first.MovePoint(first.Points.Count - 1, current.MinCorner);
                }
            }

            if (!quiet)
            {
                this.EndChange();
            }
        }

        public void GroupByKind(List<DrawingItem> items)
        {
            // Bezier and Ellipse items are not selected here, unlike in SplitIntoGroups.
            var selected = new List<DrawingItem>();
            foreach (DrawingItem item in items)
            {
                if (item.Transform == ElementKind.Line
                    || item.Transform == ElementKind.Path
                    || item.Transform == ElementKind.Arc
                    || item.Transform == ElementKind.Polygon
                    || item.Transform == ElementKind.Polyline
                    || item.Transform == ElementKind.Spline)
                {
                    selected.Add(item);
                }
            }

            // Arrange searches segments gathered from every group, not only from the passed items.
            List<DrawingItem> segments = DrawingItem.CollectSegments(Groups);
            var result = new List<DrawingItem>();
            while (selected.Count > 0)
            {
                // Each pass arranges from the first remaining item. The seed is removed even if
                // Arrange leaves it out, so the list shrinks on every pass and the loop ends.
                List<DrawingItem> arranged = DrawingItem.Arrange(selected[0], segments, false);
                selected.RemoveAt(0);
                foreach (DrawingItem item in arranged)
                {
                    selected.Remove(item);
                }
                result.AddRange(arranged);
            }
            // The model receives the arranged items in pass order, each pass's list following the
            // previous one.
            this.UpdateItems(result);
        }

        public List<List<DrawingItem>> SplitIntoGroups(List<DrawingItem> items)
        {
            var selected = new List<DrawingItem>();
            foreach (DrawingItem item in items)
            {
                if (item.Transform == ElementKind.Line
                    || item.Transform == ElementKind.Bezier
                    || item.Transform == ElementKind.Path
                    || item.Transform == ElementKind.Arc
                    || item.Transform == ElementKind.Ellipse
                    || item.Transform == ElementKind.Polygon
                    || item.Transform == ElementKind.Polyline
                    || item.Transform == ElementKind.Spline)
                {
                    selected.Add(item);
                }
            }

            // Arrange searches a copy of every passed item, including kinds that were not selected
            // as seeds.
            var all = new List<DrawingItem>(items);
            var groups = new List<List<DrawingItem>>();
            while (selected.Count > 0)
            {
                List<DrawingItem> arranged = DrawingItem.Arrange(selected[0], all, false);
                selected.RemoveAt(0);
                foreach (DrawingItem item in arranged)
                {
                    selected.Remove(item);
                }
                groups.Add(arranged);
            }
            // The model is not changed here, and an input with no selectable kind yields an empty
            // list.
            return groups;
        }
    }
}
