/*
 * Turns the child being built into gap points, groups and ungroups selected items, loads a model
 * from a binary stream and rebuilds derived state. BuildPointList closes the active child and
 * passes its chains to CollectEndpoints; the child is finished only when that yields no gap
 * points. BuildGroup and MergeChains each wrap their item moves in one undo group. Deserialize
 * reads tagged sections until a terminator tag, then runs AfterLoad on every loaded item.
 * Recalculate finishes items, recounts them, sets the next z-order and refreshes bounds, sharing
 * layers, itemCount and ModelBase.maxZOrder with Deserialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ClusterBuilder : ModelBase
    {
        /// <summary>
        /// Returns null when there is no active child or its kind is not one of the three handled
        /// below, an empty list when the child's chains have no gaps, and otherwise point pairs
        /// marking each gap.
        /// </summary>
        public List<Point3D> BuildPointList()
        {
            List<Point3D> list = null;
            bool noRedrawNeeded = false;

            if (activeChild != null)
            {
                noRedrawNeeded = true;
                // Paired with EndUpdate below, which runs whichever branch was taken.
                BeginUpdate();
                if (activeChild.Transform == ElementKind.SheetPart)
                {
                    ((HatchItem)activeChild).SetMirrored(true);
                    // The child is finished below only when its NeedsRedraw is false and no gap
                    // points were found.
                    noRedrawNeeded = !((HatchItem)activeChild).NeedsRedraw;
                    list = CollectEndpoints(((HatchItem)activeChild).Anchor);
                }
                else if (activeChild.Transform == ElementKind.ShapeGroup)
                {
                    ((FillRegion)activeChild).SetMirrored(true);
                    noRedrawNeeded = !((FillRegion)activeChild).NeedsRedraw;
                    list = CollectEndpoints(((FillRegion)activeChild).get_Anchor());
                }
                else if (activeChild.Transform == ElementKind.DrawingGroup)
                {
                    ((DrawingGroup)activeChild).SetClosed(true);
                    noRedrawNeeded = !((DrawingGroup)activeChild).NeedsRedraw;
                    list = CollectEndpoints(((DrawingGroup)activeChild).get_Anchor());
                }

                if (noRedrawNeeded)
                {
                    // If no branch above matched, list is still null here and nothing is finished.
                    if (list != null && list.Count == 0)
                    {
                        // A gap-free child takes the active layer before Finish, so it lands on
                        // the layer in use now.
                        activeChild.Layer = GetActiveLayer();
                        if (activeChild.Transform == ElementKind.DrawingGroup)
                        {
                            var points = (activeChild as DrawingGroup).Points;
                        }
                        activeChild.Finish();
                    }
                }

                EndUpdate();
                // Cleared in every case, so a later call returns null until a new child becomes
                // active.
                activeChild = null;
            }
            return list;
        }

        /// <summary>
        /// Builds a flat list of point pairs, treating MinCorner as an item's start and MaxCorner
        /// as its end. A pair is added between consecutive open items whose end and start
        /// PathTrace.PointsDiffer reports as different. A chain of more than one item also adds its
        /// first start and last end when those differ. For A (0,0)-(1,0) then B (1,0)-(1,1), no
        /// inner pair is added, but (0,0) and (1,1) are added as the chain's open ends.
        /// </summary>
        public List<Point3D> CollectEndpoints(List<List<DrawingItem>> chains)
        {
            var checkForCircle = false;

            // The origin default is never compared, because checkForCircle stays false until an
            // item sets lastPoint.
            Point3D lastPoint = new Point3D();
            List<Point3D> list = new List<Point3D>();
            foreach (var pair in chains)
            {
                checkForCircle = false;
                foreach (var seq in pair)
                {
                    // Text, dimensions, images, hatches, untyped items and closed polylines or
                    // splines add no endpoints and leave lastPoint as it was.
                    bool skip = seq.Transform == ElementKind.Text
                        || seq.Transform == ElementKind.Dimension
                        || seq.Transform == ElementKind.Image
                        || seq.Transform == ElementKind.Hatch
                        || seq.Transform == ElementKind.None
                        || (seq.Transform == ElementKind.Polyline3D && (seq as PolylineItem).GetIsClosed())
                        || (seq.Transform == ElementKind.Spline && (seq as SplineShape).IsClosed);

                    if (!skip)
                    {
                        // checkForCircle is set after every open item, so the first open item of
                        // each chain is never compared with the previous chain's end.
                        if (checkForCircle && PathTrace.PointsDiffer(seq.MinCorner, lastPoint, 843, 815))
                        {
                            list.Add(lastPoint);
                            list.Add(seq.MinCorner);
                        }
                        // The next open item in this chain is checked against this end point.
                        lastPoint = seq.MaxCorner;
                        checkForCircle = true;
                    }
                }

                // Uses the chain's first and last items as they stand, whether or not the loop
                // above skipped them.
                if (pair.Count > 1 && PathTrace.PointsDiffer(pair[0].MinCorner, pair[pair.Count - 1].MaxCorner, 909, 1001))
                {
                    list.Add(pair[0].MinCorner);
                    list.Add(pair[pair.Count - 1].MaxCorner);
                }
            }

            return list;
        }

        /// <summary>
        /// Groups the current selection.
        /// </summary>
        public DrawingItem BuildRootGroup()
        {
            return BuildGroup(selectedItems);
        }
        /// <summary>
        /// Works on a copy, so any change RemoveItems makes to source cannot alter the items added
        /// to the group. Removing the items and finishing the group share one undo group.
        /// </summary>
        public DrawingItem BuildGroup(List<DrawingItem> source)
        {
            BeginUndoGroup();
            var n = new List<DrawingItem>(source);
            var result = new ItemGroup(StringDecoder.DecodeString(540082149), canvas, true);
            // For an ItemGroup, NeedsRedraw holds the member items.
            result.NeedsRedraw.AddRange(n);
            RemoveItems(n);
            result.Layer = GetActiveLayer();
            result.Finish();
            EndUndoGroup();

            return result;
        }

        /// <summary>
        /// Ungroups the current selection.
        /// </summary>
        public List<DrawingItem> GetMergedChains()
        {
            return MergeChains(selectedItems);
        }
        /// <summary>
        /// Only Composite items are ungrouped; other items in source are left alone and are not
        /// returned. Each member takes its group's layer, and the emptied groups are removed. An
        /// empty source returns an empty list without opening an undo group.
        /// </summary>
        public List<DrawingItem> MergeChains(List<DrawingItem> source)
        {
            var n = new List<DrawingItem>(source);
            var result = new List<DrawingItem>();
            if (n.Count > 0)
            {
                BeginUndoGroup();
                BeginUpdate();
                // Redraw is held off while groups are removed and is turned back on before
                // EndUpdate.
                GetRenderer().SetRedraw(false);

                var list = new List<DrawingItem>();
                foreach (DrawingItem seq in n)
                    if (seq.Transform == ElementKind.Composite)
                        list.Add(seq);

                // The cast relies on every Composite item being an ItemGroup.
                foreach (ItemGroup item in list)
                    foreach (DrawingItem item2 in item.NeedsRedraw)
                    {
                        item2.Layer = item.Layer;
                        result.Add(item2);
                    }

                RemoveItems(list);
                GetRenderer().SetRedraw(true);
                EndUpdate();
                EndUndoGroup();
            }

            return result;
        }

        /// <summary>
        /// Data for version 2002 begins with layer data before any tags. After that, tags are read
        /// until either terminator; a tag that matches no branch reads nothing more. Items are
        /// unsuspended only after all sections have been read.
        /// </summary>
        public void Deserialize(BinaryReader reader, DrawingDocument document)
        {
            ModelBase.ResetLoadState();
            // needsRedraw is held false while the first layer block loads, then restored from
            // savedSuppressRefresh.
            needsRedraw = false;
            if (DrawingDocument.Version == 2002u) layers.Load(reader, document);
            needsRedraw = savedSuppressRefresh;

            itemCount = 0;

            // Each old entry's drawing is disposed before the list is cleared and then refilled by
            // a tagged section.
            foreach (PrintSettings entry in entries)
            {
                entry.DisposeDrawing();
            }

            entries.Clear();
            var tag = LineRenderer.ReadText(reader, 113, 101);
            while (Gauge.NotEquals(tag, StringDecoder.DecodeString2(1906432795), 947, 987)
                && Gauge.NotEquals(tag, StringDecoder.DecodeString(540081729), 550, 590))
            {
                if (tag != null && ArcSegment.StringsEqual(tag, StringDecoder.DecryptString2(687115413), 759, 645))
                {
                    ModelBase.formatVersion = Polyline3D.ReadInteger(reader, 116, 96);
                }
                else if (tag != null && ArcSegment.StringsEqual(tag, StringDecoder.DecodeString5(1434660796), 748, 670))
                {
                    layers.Load(reader, document);
                    // A layer section found among the tags sets the format version to 1, replacing
                    // any value read earlier.
                    ModelBase.formatVersion = 1;
                }
                else if (tag != null && ArcSegment.StringsEqual(tag, StringDecoder.Decrypt(957506543), 396, 510))
                {
                    if (zoomView != null)
                    {
                        zoomView.GetView().ReadState(reader);
                    }
                    else
                    {
                        // Without a zoom view the state is still read into a throwaway view, so
                        // the reader moves past that section.
                        ViewBase view = new ZoomView(null);
                        view.ReadState(reader);
                    }
                }
                else if (tag != null && ArcSegment.StringsEqual(tag, StringDecoder.DecryptString(1890623836), 678, 724))
                {
                    entries.ReadFrom(reader);
                }

                tag = LineRenderer.ReadText(reader, 1008, 996);
            }

            foreach (ShapeGroup2 layer in layers)
            {
                foreach (DrawingItem seq in layer)
                {
                    seq.AfterLoad();
                    seq.IsSuspended = false;
                }
            }

            // Bounds are taken once every item has run AfterLoad.
            bounds = layers.GetExtents();
        }

        /// <summary>
        /// Plain items are finished inside the layer loop. Group-like kinds are finished later from
        /// finishedContours.
        /// </summary>
        public override void Recalculate()
        {
            itemCount = 0;

            // The next z-order is at least 257. With items at ZOrder 10 and 300, maxZOrder becomes
            // 300, then 301 after the increment. With none above 256, it ends at 257.
            ModelBase.maxZOrder = 256;
            foreach (ShapeGroup2 layer in layers)
            {
                foreach (DrawingItem item in layer)
                {
                    if (item.Transform != ElementKind.ShapeGroup
                        && item.Transform != ElementKind.DrawingGroup
                        && item.Transform != ElementKind.SheetPart
                        && item.Transform != ElementKind.Block
                        && item.Transform != ElementKind.Insert
                        && item.Transform != ElementKind.Cluster)
                    {
                        item.Finish();
                    }

                    if (ModelBase.maxZOrder < item.ZOrder)
                    {
                        ModelBase.maxZOrder = item.ZOrder;
                    }
                    // Counts every item in every layer, including those not finished here.
                    itemCount++;
                }
            }

            ModelBase.maxZOrder++;

            // Only attached renderables are reset.
            foreach (ChainSegment item2 in renderables)
            {
                if (item2.IsAttached) item2.Reset2();
            }

            // Sheet parts, drawing groups, shape groups and blocks are finished and reset; inserts
            // and clusters are only finished.
            foreach (DrawingItem item3 in finishedContours)
            {
                if (item3.Transform == ElementKind.SheetPart)
                {
                    item3.Finish();
                    item3.Reset2();
                }

                if (item3.Transform == ElementKind.DrawingGroup)
                {
                    item3.Finish();
                    item3.Reset2();
                }

                if (item3.Transform == ElementKind.ShapeGroup)
                {
                    item3.Finish();
                    item3.Reset2();
                }

                if (item3.Transform == ElementKind.Block)
                {
                    item3.Finish();
                    item3.Reset2();
                }

                if (item3.Transform == ElementKind.Insert)
                {
                    item3.Finish();
                }

                if (item3.Transform == ElementKind.Cluster)
                {
                    item3.Finish();
                }
            }

            // Computed last, so the extents include every item finished above.
            bounds = layers.GetExtents();
        }
    }
}
