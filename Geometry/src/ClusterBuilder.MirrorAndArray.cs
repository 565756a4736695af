/*
 * Bulk edits on lists of drawing items: transforming each item by a line through the centre of
 * their combined bounds, repeating copies in rotated rings or a rectangular grid, and turning
 * grouped shapes into merged contours that replace the originals. Every operation that changes the
 * drawing wraps its edits between StartUndoRecord and StopUndoRecord. Several also bracket their
 * edits with BeginUpdate and EndUpdate, unless a nested caller has already done so. Combined
 * bounds are built as the union of each item's ComputeBounds2 rectangle. New or replacement items
 * are passed to ClusterByThreshold with GetScale().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows;
namespace Geometry
{
    public partial class ClusterBuilder : ModelBase
    {
        /// <summary>
        /// Transforms every item by a vertical line through the horizontal centre of the combined
        /// bounds, then calls Reset2 on it. With nested true, the caller owns the
        /// BeginUpdate/EndUpdate bracket, and layer_end is skipped.
        /// </summary>
        public void AddPanels(List<DrawingItem> items, bool nested = false)
        {
            // An empty list returns before any undo record is opened, so no empty undo step is
            // recorded.
            if (items.Count == 0) return;

            StartUndoRecord();
            if (!nested)
            {
                BeginUpdate();
                layer_end();
            }
            Rect bounds = items[0].ComputeBounds2();
            for (int i = 1; i < items.Count; i++)
            {
                bounds.Union(items[i].ComputeBounds2());
            }

            // Example: Left 10 and Width 40 give x = 30, so the line runs from (30, 0) to (30,
            // Height); its y range starts at 0, not at bounds.Top.
            Line2 move = new Line2(bounds.Left + bounds.Width / 2, 0, bounds.Left + bounds.Width / 2, bounds.Height);

            foreach (var item in items)
            {
                item.Transformed(move, true);
                item.Reset2();
            }
            if (!nested)
            {
                EndUpdate();
            }
            StopUndoRecord();
        }
        public void AddDefaultPanels(bool nested = false)
        {
            // Passes the current selection to AddStrips, the horizontal-line variant, not to
            // AddPanels.
            AddStrips(selection, nested);
        }
        public void AddStrips(List<DrawingItem> items, bool nested = false)
        {
            if (items.Count == 0) return;
            StartUndoRecord();
            if (!nested)
            {
                BeginUpdate();
                layer_end();
            }
            Rect bounds = items[0].ComputeBounds2();
            for (int i = 1; i < items.Count; i++)
            {
                bounds.Union(items[i].ComputeBounds2());
            }

            // Horizontal line through the vertical centre: Top 5 and Height 20 give y = 15,
            // spanning x from 0 to Width.
            Line2 move = new Line2(0, bounds.Top + bounds.Height / 2, bounds.Width, bounds.Top + bounds.Height / 2);

            foreach (var item in items)
            {
                item.Transformed(move, true);
                item.Reset2();
            }
            if (!nested)
            {
                EndUpdate();
            }
            StopUndoRecord();
        }
        /// <summary>
        /// Builds count-1 rings, each rotated by 360/count degrees about the Z axis through center.
        /// Each ring is copied from the previous ring, so the rotations add up: with count 4 the
        /// rings sit at 90, 180 and 270 degrees. The loop runs only when count is at least 2.
        /// </summary>
        public void RepeatRotated(List<DrawingItem> items, Point3D center, int count)
        {
            StartUndoRecord();
            double r2 = 360d / count;
            var previousRing = items;
            List<DrawingItem> clons = new List<DrawingItem>();
            var m = Matrix3D.Identity;
            Quaternion qu2 = new Quaternion(new Vector3D(0, 0, 1), r2);
            // One matrix serves every ring because each ring is rotated relative to the one before
            // it, not relative to the originals.
            m.RotateAt(qu2, center);

            for (int i = 0; i < count - 1; i++)
            {
                clons.Clear();
                foreach (var ib in previousRing)
                {
                    var ic = ib;
                    var cl = (DrawingItem)ic.CreateCopy(false);
                    cl.ApplyTransform(m);
                    clons.Add(cl);
                    cl.Layer = ic.Layer;
                    // A copy keeps its source's layer but takes that layer's colour, not the
                    // source's own colour.
                    cl.Color = ic.Layer.GetColor();
                    cl.Reset2();
                }
                ClusterByThreshold(clons, GetScale(), true);
                // This clears the caller's list, which aliases previousRing; when the call returns, the list
                // holds only the last ring of copies, not the originals.
                previousRing.Clear();
                previousRing.AddRange(clons);
            }
            StopUndoRecord();
        }
        /// <summary>
        /// Copies the items into every grid cell except (0, 0), which the originals already occupy.
        /// A cell's offset is ((Width+spacingX)*ix, (Height+spacingY)*iy): a 10x5 bounds with
        /// spacings 2 and 1 puts cell (2, 1) at (24, 6).
        /// </summary>
        public void TileGrid(List<DrawingItem> items, int columns, double spacingX, int rows, double spacingY)
        {
            if (items.Count == 0) return;
            StartUndoRecord();
            Rect bounds = items[0].ComputeBounds2();
            //get bounds
            for (int i = 1; i < items.Count; i++)
            {
                bounds.Union(items[i].ComputeBounds2());
            }
            var clons = new List<DrawingItem>();
            newsketchxy();
            BeginUpdate();
            int u = 0;
            for (int iy = 0; iy < rows; iy++)
            {
                for (int ix = 0; ix < columns; ix++)
                {
                    if (ix == 0 && iy == 0) continue;
                    // Each non-origin cell gets its own entitysetnow call, with a counter that
                    // starts at 0.
                    entitysetnow((u++).ToString());
                    var move = new Point3D((bounds.Width + spacingX) * ix, (bounds.Height + spacingY) * iy, 0);

                    foreach (var ib in items)
                    {
                        var ic = ib;
                        var cl = (DrawingItem)ic.CreateCopy(false);
                        cl.Translate3(move, true);
                        cl.Layer = ic.Layer;
                        cl.Color = ic.Layer.GetColor();
                        cl.Reset2();
                        clons.Add(cl);
                    }
                }
            }
            // All grid copies are clustered together in one call after both loops finish.
            ClusterByThreshold(clons, GetScale(), true);
            layer_end();
            EndUpdate();
            StopUndoRecord();
        }
        public void Reset()
        {

        }

        /// <summary>
        /// Keeps lines, polylines, circles, rectangles, ellipses, arcs and composite items whose
        /// NeedsRedraw list is not empty. It groups them, turns the groups into contours, clips
        /// them with EdgeMode.Outer and merges them. Each resulting contour becomes a new ItemGroup
        /// holding its converted figure.
        /// </summary>
        public override List<DrawingItem> Subdivide(List<DrawingItem> items)
        {
            StartUndoRecord();
            BeginUpdate();
            var Decompose = new List<DrawingItem>();
            for (int i = 0; i < items.Count; i++)
            {
                var kind = items[i].Transform;
                if (kind != ElementKind.Line
                    && kind != ElementKind.Polyline
                    && kind != ElementKind.Circle
                    && kind != ElementKind.Rectangle
                    && kind != ElementKind.Ellipse
                    && kind != ElementKind.Arc)
                {
                    if (kind != ElementKind.Composite) continue;
                    // Composites with nothing in NeedsRedraw are left out and stay in the drawing.
                    if (((ItemGroup)items[i]).NeedsRedraw.Count <= 0) continue;
                }
                Decompose.Add(items[i]);
            }
            List<List<DrawingItem>> recs = SplitIntoGroups(Decompose);
            List<Contour> rect = ToPolylines(recs);
            rect = MeshExtensions.ClipToPlane(rect, EdgeMode.Outer);
            rect = MeshExtensions.MergePolygons(rect);
            var tbn = new List<DrawingItem>();
            for (int i = 0; i < rect.Count; i++)
            {
                var ir = rect[i];
                var en = new ItemGroup(StringDecoder.DecodeString5(1434660460), document, true);
                en.NeedsRedraw.AddRange(ConvertFigure(ir));
                tbn.Add(en);
                
            }
            RefreshView();

            for (int i = 0; i < recs.Count; i++)
            {
                var ir = recs[i];
                // Only the grouped originals are removed; items filtered out above remain.
                RemoveItems(ir);
            }
            for (int i = 0; i < tbn.Count; i++)
            {
                var ir = tbn[i];
                // Replacement groups take the current layer and its colour.
                ir.Color = GetCurrentLayer().GetColor();
                ir.Finish();
                ir.Layer = GetCurrentLayer();
            }
            ClusterByThreshold(tbn, GetScale(), true);
            StopUndoRecord();
            EndUpdate();
            return tbn;
        }

        /// <summary>
        /// Merges every contour from the grouped items into the first one, converts the result to
        /// drawing items, removes the source groups, and restyles the new items to the current
        /// layer.
        /// </summary>
        public override List<DrawingItem> Tessellate(List<DrawingItem> items)
        {
            StartUndoRecord();
            List<DrawingItem> Decompose = null;
            // SplitIntoGroups receives a new list holding the same items, not the caller's list.
            List<DrawingItem> clon_of_items = new List<DrawingItem>(items);
            var recs = SplitIntoGroups(clon_of_items);
            var tbr = ToPolylines(recs);
          
            // With no contours, the undo record is closed and an empty list is returned before
            // anything is removed.
            if (tbr.Count == 0)
            {
                StopUndoRecord();
                return new List<DrawingItem>();
            }
            var ntb = new List<Contour>();
            // The first contour is the base that all remaining contours merge into.
            ntb.Add(tbr[0]);
            tbr.RemoveAt(0);
            tbr = BoundsMerger.MergeGroups(ntb, tbr);
            Decompose = ConvertToContours(tbr);
            RefreshView();
            // Originals are removed only after the merged replacements have been built.
            foreach (var ir in recs)
            {
                RemoveItems(ir);
            }
            foreach (var item in Decompose)
            {
                
                    item.Color = GetCurrentLayer().GetColor();
                    item.Finish();
                
                item.Layer = GetCurrentLayer();
            }
            ClusterByThreshold(Decompose, GetScale(), true);
            StopUndoRecord();
            return Decompose;
        }
    }
}
