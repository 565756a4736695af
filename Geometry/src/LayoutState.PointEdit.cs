/*
 * Handles point editing, grouping and composite handling for the layout. The two Edit methods
 * build a one-point shape, show it in a modal OverlayWindow and, once it is confirmed, save undo
 * state, commit the shape and add it. The three Apply methods gather the selection into the shared
 * currentElement, replacing it with a new container whenever its kind differs. GetPoints or
 * GetPointsAndNotify then finishes that container, returns the connection points found by
 * CollectPointsFromGroups and sets currentElement back to null. BuildElementTree and
 * FilterElements move elements into and out of CompositeShape containers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Media;

namespace Geometry
{
    public partial class LayoutState : LayoutBase
    {

        /// <summary>
        /// Creates a TextShape that holds only the given point and lets the user edit it in a
        /// dialog. Nothing reaches the layout unless the dialog is confirmed and the MatchesName
        /// check passes.
        /// </summary>
        public void EditNewPoint(Point3D point)
        {
            TextShape shape = new TextShape(StringDecoder.DecodeString2(673209530), document, true);
            shape.AddPoint(point);

            OverlayWindow dialog = new OverlayWindow();
            dialog.LoadSource(shape);

            dialog.ShowDialog();

            // DialogResult is a nullable bool, so a dialog closed without any result counts as
            // cancelled, just like false.
            if (dialog.DialogResult == true)
            {
                if (Drill2.MatchesName(shape.NeedsRedraw(), StringDecoder.DecryptString(65597238), 486, 449))
                {
                    // The undo snapshot is taken before Commit so that undoing removes the new
                    // shape. The renderer is attached before the view is refreshed and the element
                    // is added.
                    this.SaveUndoState();
                    shape.Commit();
                    shape.Renderer(this.GetRenderer());
                    this.RefreshView();
                    this.OnSelectionChanged();
                    this.AddElement(shape);
                }
            }
        }

        /// <summary>
        /// Follows the same dialog, commit and add sequence as EditNewPoint, but builds a Drill2
        /// and checks its Label instead.
        /// </summary>
        public void EditExistingPoint(Point3D point)
        {
            Drill2 drill = new Drill2(StringDecoder.ResolveString2(2082973737), document, true);
            drill.AddPoint(point);

            OverlayWindow dialog = new OverlayWindow();
            dialog.LoadSource(drill);

            dialog.ShowDialog();

            if (dialog.DialogResult == true)
            {
                if (Drill2.MatchesName(drill.Label, StringDecoder.DecodeString2(673209530), 424, 399))
                {
                    this.SaveUndoState();
                    drill.Commit();
                    drill.Renderer(this.GetRenderer());
                    this.RefreshView();
                    this.OnSelectionChanged();
                    this.AddElement(drill);
                }
            }
        }

        public void RemoveSelectedElement()
        {
            // Needs at least two selected items, with a drill first. A shorter selection does
            // nothing.
            if (selection.Count < 2 || selection[0].Layout() != ShapeKind.Drill)
                return;

            Drill2 drill = (Drill2)selection[0];
            Shape2 parent = selection[1];

            // A drill cannot become the parent of another drill, and a second item of kind None is
            // ignored. Any other kind becomes the drill's Parent, and the selection itself is left
            // as it is.
            if (parent.Layout() == ShapeKind.Drill)
                return;

            if (parent.Layout() != ShapeKind.None)
            {
                drill.Parent = parent;
            }
        }

        /// <summary>
        /// Each call adds the current selection to one SheetPart, so repeated calls gather into the
        /// same part. A new part is created only when currentElement is null or holds another kind,
        /// and only then is a ColorChanged notification raised.
        /// </summary>
        public void ApplyCurrentChange()
        {
            if (currentElement == null || currentElement.Layout() != ShapeKind.SheetPart)
            {
                currentElement = new SheetPart(StringDecoder.Decode(1825513560), document, true);

                ColorChangedArgs args = new ColorChangedArgs();
                args.Text=global::Geometry.TextFormatter.Format(
                    global::Geometry.Localizer.ResourceLookup.Get(StringDecoder.ResolveString2(2082974104)),
                    StringDecoder.ResolveString2(2082973935),
                    global::Geometry.Localizer.ResourceLookup.Get(StringDecoder.ResolveString2(2082974111)),99,11);
                args.IsRefresh = true;
                args.ReplaceValue = true;
                args.UseAnimation = true;
                
                this.RaiseColorChanged(args);
            }

            ((SheetPart)currentElement).AddChildren(this.GetSelection());
            this.OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Works like ApplyCurrentChange but for ShapeGroup. Switching from a SheetPart or
        /// ShapeGroup2 drops the old container without finishing it.
        /// </summary>
        public void ApplyCurrentTransform()
        {
            if (currentElement == null || currentElement.Layout() != ShapeKind.Group)
            {
                currentElement = new ShapeGroup(StringDecoder.DecodeString3(1419167300), document, true);

                ColorChangedArgs args = new ColorChangedArgs();
                args.Text=global::Geometry.TextFormatter.Format(
                    global::Geometry.Localizer.ResourceLookup.Get(StringDecoder.DecodeString5(1122166472)),
                    StringDecoder.DecodeString5(1122166705),
                    global::Geometry.Localizer.ResourceLookup.Get(StringDecoder.DecodeString5(1122166473)),1021,917);
                args.IsRefresh = true;
                args.ReplaceValue = true;
                args.UseAnimation = true;

                this.RaiseColorChanged(args);
            }

            ((ShapeGroup)currentElement).AddChildren(this.GetSelection());
            this.OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Works like ApplyCurrentChange but for ShapeGroup2, and the selection is added through
        /// AddShapes.
        /// </summary>
        public void ApplyCurrentStyle()
        {
            if (currentElement == null || currentElement.Layout() != ShapeKind.Group2)
            {
                currentElement = new ShapeGroup2(StringDecoder.DecryptString(65597238), document, true);

                ColorChangedArgs args = new ColorChangedArgs();
                args.Text=global::Geometry.TextFormatter.Format(
                    global::Geometry.Localizer.ResourceLookup.Get(StringDecoder.ResolveString(1296867143)),
                    StringDecoder.ResolveString(1296866824),
                    global::Geometry.Localizer.ResourceLookup.Get(StringDecoder.ResolveString(1296867142)),270,358);
                args.IsRefresh = true;
                args.ReplaceValue = true;
                args.UseAnimation = true;
                
                this.RaiseColorChanged(args);
            }

            ((ShapeGroup2)currentElement).AddShapes(this.GetSelection());
            this.OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Drops the container gathered by the Apply methods without committing it or refreshing
        /// the view.
        /// </summary>
        public void ClearCurrentElement()
        {
            currentElement = null;
        }

        /// <summary>
        /// Finishes currentElement with the false setting of its kind-specific flag, while
        /// GetPointsAndNotify passes true. The container is committed only when NeedsRedraw is
        /// false and no connection points were found. It is cleared in every case, and the method
        /// returns null when there is no container.
        /// </summary>
        public List<Point3D> GetPoints()
        {
            List<Point3D> points = null;

            if (currentElement != null)
            {
                bool commit = true;

                this.SaveUndoState();
                if (currentElement.Layout() == ShapeKind.SheetPart)
                {
                    ((SheetPart)currentElement).SetMirrored(false);
                    commit = !((SheetPart)currentElement).NeedsRedraw();
                    points = this.CollectPointsFromGroups( ((SheetPart)currentElement).Sibling());
                }
                else if (currentElement.Layout() == ShapeKind.Group)
                {
                    ((ShapeGroup)currentElement).SetClosed(false);
                    commit = !((ShapeGroup)currentElement).NeedsRedraw();
                    points = this.CollectPointsFromGroups(((ShapeGroup)currentElement).Sibling());
                }
                else if (currentElement.Layout() == ShapeKind.Group2)
                {
                    ((ShapeGroup2)currentElement).IsCurved(false);
                    commit = !((ShapeGroup2)currentElement).NeedsRedraw();
                    points = this.CollectPointsFromGroups(((ShapeGroup2)currentElement).Sibling());
                }

                if (commit)
                {
                    // Any pair returned by CollectPointsFromGroups stops the commit, and the
                    // points go back to the caller instead.
                    if (points.Count == 0)
                    {
                        currentElement.Renderer(this.GetRenderer());

                        if (currentElement.Layout() == ShapeKind.Group2)
                            ((ShapeGroup2)currentElement).Points2();

                        currentElement.Commit();
                    }
                }

                this.RefreshView();

                currentElement = null;
            }

            return points;
        }

        /// <summary>
        /// Same sequence as GetPoints, except that SetMirrored, SetClosed or IsCurved receives
        /// true.
        /// </summary>
        public List<Point3D> GetPointsAndNotify()
        {
            List<Point3D> points = null;

            if (currentElement != null)
            {
                bool commit = true;

                this.SaveUndoState();
                if (currentElement.Layout() == ShapeKind.SheetPart)
                {
                    ((SheetPart)currentElement).SetMirrored(true);
                    commit = !((SheetPart)currentElement).NeedsRedraw();
                    points = this.CollectPointsFromGroups( ((SheetPart)currentElement).Sibling());
                }
                else if (currentElement.Layout() == ShapeKind.Group)
                {
                    ((ShapeGroup)currentElement).SetClosed(true);
                    commit = !((ShapeGroup)currentElement).NeedsRedraw();
                    points = this.CollectPointsFromGroups(((ShapeGroup)currentElement).Sibling());
                }
                else if (currentElement.Layout() == ShapeKind.Group2)
                {
                    ((ShapeGroup2)currentElement).IsCurved(true);
                    commit = !((ShapeGroup2)currentElement).NeedsRedraw();
                    points = this.CollectPointsFromGroups(((ShapeGroup2)currentElement).Sibling());
                }

                if (commit)
                {
                    if (points.Count == 0)
                    {
                        currentElement.Renderer(this.GetRenderer());

                        if (currentElement.Layout() == ShapeKind.Group2)
                            ((ShapeGroup2)currentElement).Points2();

                        currentElement.Commit();
                    }
                }

                this.RefreshView();

                currentElement = null;
            }

            return points;
        }

        /// <summary>
        /// Returns points in pairs. Inside a group, each open element whose MinPoint ArePointsEqual
        /// matches to the previous open element's MaxPoint adds that pair. A group with two or more
        /// elements also adds its first MinPoint and last MaxPoint when those match. For example, a
        /// line A ending at (1,0,0) followed by a line B starting there adds ((1,0,0),(1,0,0)). If
        /// B also ends where A starts, a second pair is added, giving four points. An empty list of
        /// groups returns an empty list.
        /// </summary>
        public List<Point3D> CollectPointsFromGroups(List<List<Shape2>> groups)
        {
            List<Point3D> points = new List<Point3D>();

            // lastEnd is never reset between groups; hasPrevious is, so the first open element of
            // a group is not compared with it.
            Point3D lastEnd = new Point3D();
            bool hasPrevious;

            foreach (List<Shape2> group in groups)
            {
                hasPrevious = false;
                foreach (Shape2 element in group)
                {
                    // Closed kinds leave hasPrevious and lastEnd alone, so the first open element
                    // of a group is never compared with the previous group's end.
                    if (element.Layout() == ShapeKind.Circle
                        || element.Layout() == ShapeKind.Ellipse
                        || element.Layout() == ShapeKind.Rectangle
                        || element.Layout() == ShapeKind.Drill
                        || element.Layout() == ShapeKind.None)
                    {
                        continue;
                    }

                    if (element.Layout() == ShapeKind.Polyline && ((PolylineShape)element).IsClosed())
                    {
                        continue;
                    }

                    if (element.Layout() == ShapeKind.Spline && ((SplineCurve)element).GetIsClosed())
                    {
                        continue;
                    }

                    // Only the pair is recorded here. lastEnd moves on whether or not the points
                    // matched.
                    if (hasPrevious && ScriptEditorControl.ArePointsEqual(element.MinPoint(), lastEnd, 925, 1008))
                    {
                        points.Add(lastEnd);
                        points.Add(element.MinPoint());
                    }

                    lastEnd = element.MaxPoint();
                    hasPrevious = true;
                }

                // The closing check looks at the first and last elements of any kind, closed kinds
                // included, so a group that holds only circles can still add a pair.
                if (group.Count <= 1)
                    continue;

                if (!ScriptEditorControl.ArePointsEqual(group[0].MinPoint(), group[group.Count - 1].MaxPoint(), 210, 191))
                {
                    continue;
                }
                
                points.Add(group[0].MinPoint());
                points.Add(group[group.Count - 1].MaxPoint());
            }

            return points;
        }

        /// <summary>
        /// Wraps the whole current selection in a new CompositeShape.
        /// </summary>
        public Shape2 GetRootElement()
        {
           return this.BuildElementTree(selection);
        }

        public Shape2 BuildElementTree(List<Shape2> items)
        {
            this.BeginUpdate();

            // The list is copied first, so the composite's contents and the removal loop do not
            // depend on later changes to items.
            List<Shape2> elements = new List<Shape2>(items);

            CompositeShape composite = new CompositeShape(StringDecoder.ResolveString3(1195819591), document, true);
            composite.NeedsRedraw().AddRange(elements);

            // The elements are taken off the layout before the composite is committed, so each one
            // then lives only inside the composite.
            this.RemoveElements(elements);
            composite.Renderer(this.GetRenderer());
            composite.Commit();

            this.EndUpdate();

            return composite;
        }

        public List<Shape2> GetElements()
        {
            return this.FilterElements(selection);
        }

        /// <summary>
        /// Unpacks only the CompositeShape items. Each child takes its composite's renderer and is
        /// returned, while items of any other kind are left in place and are not returned. An empty
        /// input skips the update, undo and rendering steps and returns an empty list.
        /// </summary>
        public List<Shape2> FilterElements(List<Shape2> items)
        {
            List<Shape2> elements = new List<Shape2>(items);
            List<Shape2> result = new List<Shape2>();

            if (elements.Count > 0)
            {
                this.BeginUpdate();
                this.SaveUndoState();
                // Rendering stays off while children are reassigned and composites are removed,
                // and it is turned back on before the single refresh.
                this.GetView().SetRenderingEnabled(false);

                List<Shape2> composites = new List<Shape2>();
                foreach (Shape2 element in elements)
                {
                    if (element.Layout() != ShapeKind.Composite)
                        continue;

                    composites.Add(element);
                }

                foreach (CompositeShape composite in composites)
                {
                    // On a composite, NeedsRedraw returns the child list, the same list
                    // BuildElementTree fills.
                    foreach (Shape2 child in composite.NeedsRedraw())
                    {
                        child.Renderer(composite.Renderer());
                        result.Add(child);
                    }
                }

                this.RemoveElements(composites);

                this.GetView().SetRenderingEnabled(true);
                this.RefreshView();
                this.EndUpdate();
            }

            return result;
        }
    }
}
