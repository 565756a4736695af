/*
 * Runs the builder's selection commands: editing a new outline in a dialog, applying an outline to
 * another shape, building one of three view elements, collecting gap points from it, and grouping
 * or ungrouping composite shapes. The field activeElement is the shared state. Each Show*View
 * method creates it or reuses it and adds the current selection to it. CollectPoints or
 * CollectPointsAlt then finishes it when it qualifies and always clears it. ExtractEndpoints
 * reports where open items in a path fail to meet. CreateGroupFrom wraps items in a
 * CompositeShape, and FilterItems lifts the children back out of composites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class CurvePathBuilder : CadObject
    {
        /// <summary>
        /// Seeds a new NativeOutline with the given point and shows it in a modal dialog. The
        /// method stops unless the dialog returns true and CrossShape.IsDifferent accepts the
        /// outline's shape name. Only an accepted outline is finished, placed and selected, and
        /// only then are its values published.
        /// </summary>
        public void EditSelection(Point3D point)
        {
            var complet = new NativeOutline(StringDecoder.DecryptString(428062858), Style, true);
            complet.AddPoint2(point);
            var app = new DialogWindow();
            app.SetSource(complet);
            app.ShowDialog();

            // DialogResult is a nullable bool, so both a cancelled (false) and an unset (null)
            // result end the method here.
            if (app.DialogResult != true)
                return;
            if (!CrossShape.IsDifferent(complet.GetShapeName(), StringDecoder.DecodeText(1401822842), 798, 888))
                return;

            InvalidateLayout();
            complet.Finish();
            // The outline is finished and attached to the ActiveChild canvas before SelectItem, so
            // the item that gets selected is the one already placed.
            complet.ApplyHostCanvas(ActiveChild);
            Invalidate();
            InvalidateGeometry();
            SelectItem(complet);

            // Seven measurements of the finished outline are copied into the shared PropertyBag2
            // instance, where any other code reading that bag will see them.
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString2(920046751), complet.GetWidth());
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeText(1401823189), complet.GetHeight());
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString3(871139920), complet.GetDepth());
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeString(1390533530), complet.GetProfile());
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeString4(978986538), complet.GetAngle());
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString4(1188681457), complet.GetThickness());
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeString2(417595648), complet.GetOffset());
        }

        /// <summary>
        /// Reads Selected[0] and Selected[1], so it needs at least two selected items. The first
        /// must be an Outline, and the second must be neither an Outline nor None. If any check
        /// fails, nothing changes.
        /// </summary>
        public void ApplyFromSelection()
        {
            if (Selected[0].GetAnchor() != ShapeKind.Outline)
                return;

            // The cast depends on the Outline check above.
            var complet = (NativeOutline)Selected[0];
            PathNode target = Selected[1];
            if (target.GetAnchor() == ShapeKind.Outline)
                return;
            if (target.GetAnchor() == ShapeKind.None)
                return;

            complet.ApplyTo(target);
        }

        /// <summary>
        /// Reuses activeElement if it is already a Mesh. Otherwise it replaces activeElement with a
        /// new MeshGroup and raises OnInvalidated with a visible, enabled, closable Hit. The Hit's
        /// title is built by ReplaceText from catalog texts. Repeated calls add each new selection
        /// to the same MeshGroup.
        /// </summary>
        public void ShowPrimaryView(bool enable = true)
        {
            // An element of another kind is replaced here without being finished or placed.
            if (activeElement == null || activeElement.GetAnchor() != ShapeKind.Mesh)
            {
                activeElement = new MeshGroup(StringDecoder.DecryptString2(920046895), Style, true);
                var arg = new Hit();
                arg.Title = TextRendererBase.ReplaceText(
                    DocumentManager.Catalog.GetText(StringDecoder.DecryptString(428063023)),
                    StringDecoder.DecryptString(428062822),
                    DocumentManager.Catalog.GetText(StringDecoder.DecryptString(428063008)), 768, 883);
                arg.Visible = true;
                arg.Enabled = true;
                arg.Closable = true;
                OnInvalidated(arg);
            }

            var mesh = (MeshGroup)activeElement;
            mesh.SetEnabled3(enable);
            mesh.AddChildren(Selected);
            OnUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Follows the same pattern as ShowPrimaryView, but it keeps a ShapeGroup2 whose kind is
        /// Group.
        /// </summary>
        public void ShowSecondaryView(bool enable = true)
        {
            if (activeElement == null || activeElement.GetAnchor() != ShapeKind.Group)
            {
                activeElement = new ShapeGroup2(StringDecoder.DecodeString2(417595552), Style, true);
                var arg = new Hit();
                arg.Title = TextRendererBase.ReplaceText(
                    DocumentManager.Catalog.GetText(StringDecoder.DecryptString4(1188681469)),
                    StringDecoder.DecryptString4(1188681630),
                    DocumentManager.Catalog.GetText(StringDecoder.DecryptString4(1188681456)), 476, 431);
                arg.Visible = true;
                arg.Enabled = true;
                arg.Closable = true;
                OnInvalidated(arg);
            }

            var group = (ShapeGroup2)activeElement;
            group.SetEnabled3(enable);
            group.AddChildren(Selected);
            OnUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Follows the same pattern for a Sketch, except that the flag goes to SetFlipped and the
        /// selection is added through AddItems.
        /// </summary>
        public void ShowTertiaryView(bool enable = true)
        {
            if (activeElement == null || activeElement.GetAnchor() != ShapeKind.Sketch)
            {
                activeElement = new Sketch(StringDecoder.DecryptString3(871140242), Style, true);
                var arg = new Hit();
                arg.Title = TextRendererBase.ReplaceText(
                    DocumentManager.Catalog.GetText(StringDecoder.DecodeText(1401823185)),
                    StringDecoder.DecodeText(1401822902),
                    DocumentManager.Catalog.GetText(StringDecoder.DecodeText(1401823190)), 506, 393);
                arg.Visible = true;
                arg.Enabled = true;
                arg.Closable = true;
                OnInvalidated(arg);
            }

            var sketch = (Sketch)activeElement;
            sketch.SetFlipped(enable);
            sketch.AddItems(Selected);
            OnUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Drops the element without finishing it; a later CollectPoints then returns null.
        /// </summary>
        public void ClearActiveElement()
        {
            activeElement = null;
        }

        /// <summary>
        /// Ends the current view element. Whichever of the three kinds it is, the method passes
        /// false to its flag, notes whether it is initialized, and collects gap points from its
        /// parent lists. Null is returned when no element exists.
        /// </summary>
        public List<Point3D> CollectPoints()
        {
            List<Point3D> points = null;
            if (activeElement != null)
            {
                bool incomplete = true;
                InvalidateLayout();

                if (activeElement.GetAnchor() == ShapeKind.Mesh)
                {
                    var mesh = (MeshGroup)activeElement;
                    mesh.SetEnabled3(false);
                    incomplete = !mesh.IsInitialized();
                    points = ExtractEndpoints(mesh.GetParent());
                }
                if (activeElement.GetAnchor() == ShapeKind.Group)
                {
                    var group = (ShapeGroup2)activeElement;
                    group.SetEnabled3(false);
                    incomplete = !group.IsInitialized;
                    points = ExtractEndpoints(group.GetParent());
                }
                if (activeElement.GetAnchor() == ShapeKind.Sketch)
                {
                    var sketch = (Sketch)activeElement;
                    sketch.SetFlipped(false);
                    incomplete = !sketch.IsInitialized();
                    points = ExtractEndpoints(sketch.GetParent());
                }

                // points is only null when the element is none of the three kinds; in that case
                // nothing is finished. An empty result from an element that is not initialized
                // means there were no gaps, so the element is placed on the canvas and finished
                // instead of being dropped.
                if (incomplete && points != null && points.Count == 0)
                {
                    // Only reached for an uninitialized element with no gaps. For example, a
                    // MeshGroup whose IsInitialized() is false and whose lists all join up is
                    // placed and finished. If IsInitialized() is true, the mesh is only cleared,
                    // not finished. A Sketch also gets GetViewBounds before Finish.
                    activeElement.ApplyHostCanvas(ActiveChild);
                    if (activeElement.GetAnchor() == ShapeKind.Sketch)
                        ((Sketch)activeElement).GetViewBounds();
                    activeElement.Finish();
                }
                // Runs whether or not the element was finished.
                Invalidate();
            }

            // Cleared on every path, so each element is collected at most once.
            activeElement = null;
            return points;
        }

        /// <summary>
        /// Matches CollectPoints step for step, except that it passes true instead of false to
        /// SetEnabled3 or SetFlipped before collecting.
        /// </summary>
        public List<Point3D> CollectPointsAlt()
        {
            List<Point3D> points = null;
            if (activeElement != null)
            {
                bool incomplete = true;
                InvalidateLayout();

                if (activeElement.GetAnchor() == ShapeKind.Mesh)
                {
                    var mesh = (MeshGroup)activeElement;
                    mesh.SetEnabled3(true);
                    incomplete = !mesh.IsInitialized();
                    points = ExtractEndpoints(mesh.GetParent());
                }
                if (activeElement.GetAnchor() == ShapeKind.Group)
                {
                    var group = (ShapeGroup2)activeElement;
                    group.SetEnabled3(true);
                    incomplete = !group.IsInitialized;
                    points = ExtractEndpoints(group.GetParent());
                }
                if (activeElement.GetAnchor() == ShapeKind.Sketch)
                {
                    var sketch = (Sketch)activeElement;
                    sketch.SetFlipped(true);
                    incomplete = !sketch.IsInitialized();
                    points = ExtractEndpoints(sketch.GetParent());
                }

                if (incomplete && points != null && points.Count == 0)
                {
                    activeElement.ApplyHostCanvas(ActiveChild);
                    if (activeElement.GetAnchor() == ShapeKind.Sketch)
                        ((Sketch)activeElement).GetViewBounds();
                    activeElement.Finish();
                }
                Invalidate();
            }

            activeElement = null;
            return points;
        }

        /// <summary>
        /// Returns points in pairs, so the count is always even. Within each inner list, open items
        /// are chained. When an open item's min point differs from the previous open item's max
        /// point, that max point and min point are added. Text, Dimension, Image, Outline and None
        /// items, and closed Path or Spline items, take no part in the chain.
        /// </summary>
        public List<Point3D> ExtractEndpoints(List<List<PathNode>> groups)
        {
            bool composition = false;
            Point3D shakal = new Point3D();
            var text = new List<Point3D>();
            foreach (var tiredness in groups)
            {
                // Resetting the flag per list keeps a gap from being reported between the last
                // item of one list and the first of the next.
                composition = false;
                foreach (var basket in tiredness)
                {
                    ShapeKind kind = basket.GetAnchor();
                    bool skipped = kind == ShapeKind.Text
                        || kind == ShapeKind.Dimension
                        || kind == ShapeKind.Image
                        || kind == ShapeKind.Outline
                        || kind == ShapeKind.None
                        || (kind == ShapeKind.Path && ((PathShape)basket).IsClosed())
                        || (kind == ShapeKind.Spline && ((SplineCurve)basket).IsClosed);

                    if (!skipped)
                    {
                        // Set after each open item, so a gap is only checked against an open
                        // item before it in the same list.
                        if (composition && ItemEditorWindow.PointsDiffer(basket.GetMinPoint(), shakal, 917, 993))
                        {
                            text.Add(shakal);
                            text.Add(basket.GetMinPoint());
                        }
                        shakal = basket.GetMaxPoint();
                        composition = true;
                    }
                }

                // This closure check uses the first and last items as they stand, including
                // skipped kinds, and only for lists with more than one item. Example: [A 0→1, B
                // 1→5] has no inner gap, but 0 and 5 differ, so 0 and 5 are added.
                if (tiredness.Count > 1
                    && ItemEditorWindow.PointsDiffer(tiredness[0].GetMinPoint(), tiredness[tiredness.Count - 1].GetMaxPoint(), 257, 373))
                {
                    text.Add(tiredness[0].GetMinPoint());
                    text.Add(tiredness[tiredness.Count - 1].GetMaxPoint());
                }
            }
            return text;
        }

        public PathNode CreateGroup()
        {
            // Groups the whole current selection.
            return CreateGroupFrom(Selected);
        }

        /// <summary>
        /// Copies the items into the new CompositeShape's IsInitialized collection, removes them
        /// from the builder, then places and finishes the group. Working from the copy keeps the
        /// group's contents fixed even if removal changes the caller's list.
        /// </summary>
        public PathNode CreateGroupFrom(List<PathNode> items)
        {
            RequestRender();
            var composition = new List<PathNode>(items);
            var group = new CompositeShape(StringDecoder.ResolveCachedString(1265196957), Style, true);
            group.IsInitialized.AddRange(composition);
            RemoveItemsFrom(composition);
            group.ApplyHostCanvas(ActiveChild);
            group.Finish();
            RequestMeasure();
            return group;
        }

        public List<PathNode> GetFilteredItems()
        {
            return FilterItems(Selected);
        }

        /// <summary>
        /// Ungroups. Each Composite item's children are re-hosted on that composite's own canvas
        /// and returned, and the composites are then removed. Items that are not composites are
        /// neither returned nor removed. Example: [C1 with children a and b, x] returns [a, b].
        /// </summary>
        public List<PathNode> FilterItems(List<PathNode> items)
        {
            var source = new List<PathNode>(items);
            var untrans = new List<PathNode>();
            // An empty input returns before any render, layout or history call is made.
            if (source.Count <= 0)
                return untrans;

            RequestRender();
            InvalidateLayout();
            // History stays switched off from here until every child is re-hosted and every
            // composite is removed.
            History.SetEnabled(false);

            var composites = new List<PathNode>();
            foreach (PathNode i in source)
                if (i.GetAnchor() == ShapeKind.Composite)
                    composites.Add(i);

            // The CompositeShape cast depends on the Composite filter above.
            foreach (CompositeShape composite in composites)
                foreach (var child in composite.IsInitialized)
                {
                    child.ApplyHostCanvas(composite.GetHostCanvas());
                    untrans.Add(child);
                }

            RemoveItemsFrom(composites);
            History.SetEnabled(true);
            Invalidate();
            RequestMeasure();
            return untrans;
        }
    }
}
